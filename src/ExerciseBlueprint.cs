/*
 * Builds a per-workout copy of an exercise whose goals and step size live in the keyed store, so
 * two copies of one exercise can carry different targets. The constructor copies the source's
 * descriptive values and goals, then picks an increment type and amount from Category, UseDistance
 * and UsesBodyWeight. The Goal properties hide the plain ones of BaseExercise, so code holding the
 * object as a BaseExercise reads and writes the hidden plain values instead. The icon is fetched
 * from the source exercise through MyBaseExerciseID.
 */
using UnityEngine;
using SimpleJSON;

/// <summary>
/// The workout blueprint contains a reference to the exercise this blueprint is created for.
/// Since it's perfectly fine to create two blueprints of the same exercise within the same workout 
/// (e.g. two blueprints of squats, one for 25 lbs, and another for 35 lbs ), each blueprint contains 
/// information unique to only that blueprint.
/// </summary>
public class ExerciseBlueprint : BaseExercise
{
    public ExerciseBlueprint(BaseExercise myBase_) : base()
    {
        // Assign data
        this.PublicRead          = false;
        this.PublicWrite         = false;
        this.Category            = myBase_.Category;
        this.UseDistance         = myBase_.UseDistance;
        this.InstanceID          = myBase_.InstanceID;
        this.UsesBodyWeight      = myBase_.UsesBodyWeight;
        this.UseDistance         = myBase_.UseDistance;
        // IncrementType must come after Category, UseDistance and UsesBodyWeight, which its
        // default reads, and IncrementAmount must come after IncrementType. A Cardio source with
        // UseDistance true gives "Distance" and 0.5; a non-Cardio body-weight source gives "Reps"
        // and 1.0.
        this.IncrementType       = DefaultIncrementType;
        this.IncrementAmount     = DefaultIncrementAmount;
        this.GoalSets            = myBase_.GoalSets;
        this.GoalReps            = myBase_.GoalReps;
        this.GoalWeight          = myBase_.GoalWeight;
        this.GoalDistance        = myBase_.GoalDistance;
        this.GoalMinutes         = myBase_.GoalMinutes;
        this.GoalIntensity       = myBase_.GoalIntensity;
        this.DisplayName         = myBase_.DisplayName;
        this.Description         = myBase_.Description;
        this.MyBaseExerciseID    = myBase_.UniqueID;
    }

    public ExerciseBlueprint() : base()
    {
        // Placeholders for defaults
        this.PublicRead          = false;
        this.PublicWrite         = false;
        // Self-assignments store each getter default; with the empty Category and UsesBodyWeight
        // false, IncrementType becomes "Weight" and IncrementAmount 5.0.
        this.Category            = Category;
        this.UseDistance         = UseDistance;
        this.InstanceID          = InstanceID;
        this.UsesBodyWeight      = UsesBodyWeight;
        this.IncrementType       = IncrementType;
        this.IncrementAmount     = IncrementAmount;
        this.GoalSets            = GoalSets;
        this.GoalReps            = GoalReps;
        this.GoalWeight          = GoalWeight;
        this.GoalDistance        = GoalDistance;
        this.GoalMinutes         = GoalMinutes;
        this.GoalIntensity       = GoalIntensity;
        this.DisplayName         = DisplayName;
        this.Description         = Description;
        this.MyBaseExerciseID    = MyBaseExerciseID;
    }

    public string MyBaseExerciseID { get { return (string)this.Get("MyBaseExerciseID", string.Empty); } set { this.Set("MyBaseExerciseID", value); } }
    /// <summary>
    /// The default argument is built on every read, even when a value is stored, so each get
    /// evaluates DefaultIncrementAmount and, through it, IncrementType.
    /// </summary>
    public float IncrementAmount { get { return (float)this.Get("IncrementAmount", DefaultIncrementAmount); } set { this.Set("IncrementAmount", value); } }
    public string IncrementType { get { return (string)this.Get("IncrementType", DefaultIncrementType); } set { this.Set("IncrementType", value); } }
    public new int GoalSets { get { return (int)this.Get("GoalSets", 3); } set { this.Set("GoalSets", value); } }
    public new int GoalReps { get { return (int)this.Get("GoalReps", 5); } set { this.Set("GoalReps", value); } }
    public new float GoalWeight { get { return (float)this.Get("GoalWeight", 45.0f); } set { this.Set("GoalWeight", value); } }
    public new float GoalDistance { get { return (float)this.Get("GoalDistance", 1.0f); } set { this.Set("GoalDistance", value); } }
    public new float GoalMinutes { get { return (float)this.Get("GoalMinutes", 10.0f); } set { this.Set("GoalMinutes", value); } }
    public new float GoalIntensity { get { return (float)this.Get("GoalIntensity", 1.0f); } set { this.Set("GoalIntensity", value); } }
    /// <summary>
    /// Looks up the database entry on every read. There is no setter here, so setting Sprite
    /// through a BaseExercise reference reaches the hidden base property, not this one.
    /// </summary>
    public new Sprite Sprite { get { return ExerciseDatabase.Instance.GetBase(MyBaseExerciseID).Sprite; } }

    private string DefaultIncrementType
    {
        get
        {
            return (Category == "Cardio") ? (UseDistance) ? "Distance" : "Time"
                                          : (UsesBodyWeight) ? "Reps" : "Weight";
        }
    }

    private float DefaultIncrementAmount
    {
        get
        {
            // Any type other than the four shown gives 0.
            return (IncrementType == "Time") ? 2.5f
                                             : (IncrementType == "Distance") ? 0.5f
                                                                             : (IncrementType == "Reps") ? 1.0f
                                                                                                         : (IncrementType == "Weight") ? 5.0f : 0.0f;
        }
    }
}
