/*
 * Records what the user did for one exercise in a session: time, distance, weight, sets, rep
 * counts, intensity and whether it was skipped, all kept in the keyed store. The blueprint
 * constructor copies identity, descriptive values and goals from an ExerciseBlueprint and links
 * back to it and to its base exercise by ID. RepMax, CaloriesBurned and IsBlank derive results
 * from the stored values. CaloriesBurned also reads the user's weight, goal weight, sex and age
 * from LocalUser and writes its result into CalsBurned.
 */
using UnityEngine;
using SimpleJSON;
using System;

/// <summary>
/// The exercise instance contains a reference to the blueprint this instance is created for.
/// This instance contains inforation on how the user performed on a certain exercise
/// e.g. weights user lifted, reps user did, distance user ran, etc. 
/// </summary>
public class ExerciseInstance : BaseExercise
{
    /// <summary>
    /// Note and Date are plain fields outside the keyed store; Date is local time, while
    /// StartedInstanceDate defaults to UTC.
    /// </summary>
    public string Note = string.Empty;
    public DateTime Date = DateTime.Now;

    public ExerciseInstance(ExerciseBlueprint myBlueprint_) : base()
    {
        this.PublicRead                            = false;
        this.PublicWrite                           = false;
        this.MyBaseExerciseID                      = myBlueprint_.MyBaseExerciseID;
        this.MyBlueprintID                         = myBlueprint_.UniqueID;
        this.DisplayName                           = myBlueprint_.DisplayName;
        this.Description                           = myBlueprint_.Description;
        this.Category                              = myBlueprint_.Category;
        this.InstanceID                            = myBlueprint_.InstanceID;
        this.UsesBodyWeight                        = myBlueprint_.UsesBodyWeight;
        this.UseDistance                           = myBlueprint_.UseDistance;
        // Storing the defaults matters most for StartedInstanceDate: its default is
        // DateTime.UtcNow evaluated on each read, so this assignment fixes it at construction
        // time.
        this.StartedInstanceDate                   = this.StartedInstanceDate;
        this.Time                                  = this.Time;
        this.Distance                              = this.Distance;
        this.Weight                                = this.Weight;
        this.Sets                                  = this.Sets;
        this.CalsBurned                            = this.CalsBurned;
        this.Intensity                             = this.Intensity;
        this.Reps                                  = this.Reps;
        this.Skipped                               = this.Skipped;
        // The blueprint's Goal values are read through its stored properties, but ExerciseInstance
        // does not hide them, so they land in the plain BaseExercise properties.
        this.GoalIncrement                         = myBlueprint_.GoalIncrement;
        this.GoalSets                              = myBlueprint_.GoalSets;
        this.GoalReps                              = myBlueprint_.GoalReps;
        this.GoalWeight                            = myBlueprint_.GoalWeight;
        this.GoalDistance                          = myBlueprint_.GoalDistance;
        this.GoalMinutes                           = myBlueprint_.GoalMinutes;
        this.GoalIntensity                         = myBlueprint_.GoalIntensity;

        // Distance exercises get a distance goal of at least 1.0; a blueprint goal of 0 or a
        // negative value becomes 1.0.
        if (UseDistance && GoalDistance <= 0.0f)
            GoalDistance = 1.0f;
    }

    public ExerciseInstance() : base()
    {
        this.PublicRead                            = false;
        this.PublicWrite                           = false;
        this.MyBaseExerciseID                      = MyBaseExerciseID;
        this.MyBlueprintID                         = MyBlueprintID;
        this.DisplayName                           = DisplayName;
        this.Description                           = Description;
        this.Category                              = Category;
        this.InstanceID                            = InstanceID;
        this.UsesBodyWeight                        = UsesBodyWeight;
        this.UseDistance                           = UseDistance;
        this.StartedInstanceDate                   = StartedInstanceDate;
        this.Time                                  = Time;
        this.Distance                              = Distance;
        this.Weight                                = Weight;
        this.Sets                                  = Sets;
        this.CalsBurned                            = CalsBurned;
        this.Intensity                             = Intensity;
        this.GoalIncrement                         = GoalIncrement;
        this.GoalSets                              = GoalSets;
        this.GoalReps                              = GoalReps;
        this.GoalWeight                            = GoalWeight;
        this.GoalDistance                          = GoalDistance;
        this.GoalMinutes                           = GoalMinutes;
        this.GoalIntensity                         = GoalIntensity;
        this.Reps                                  = Reps;
        this.Skipped                               = Skipped;
    }

    public string MyBaseExerciseID { get { return (string)this.Get("MyBaseExerciseID", string.Empty); } set { this.Set("MyBaseExerciseID", value); } }
    public string MyBlueprintID { get { return (string)this.Get("MyBlueprintID", string.Empty); } set { this.Set("MyBlueprintID", value); } }
    /// <summary>
    /// Hides the base DisplayName so the name always comes from this instance's own store, never
    /// from the database.
    /// </summary>
    public new string DisplayName { get { return (string)this.Get("DisplayName", string.Empty); } set { this.Set("DisplayName", value); } }
    public float Time { get { return (float)this.Get("Time", 0.0f); } set { this.Set("Time", value); } }
    public float Distance { get { return (float)this.Get("Distance", 0.0f); } set { this.Set("Distance", value); } }
    public float Weight { get { return (float)this.Get("Weight", 0.0f); } set { this.Set("Weight", value); } }
    public int Sets { get { return (int)this.Get("Sets", 0); } set { this.Set("Sets", value); } }
    public int CalsBurned { get { return (int)this.Get("CalsBurned", 0); } set { this.Set("CalsBurned", value); } }
    public float Intensity { get { return (float)this.Get("Intensity", 0.0f); } set { this.Set("Intensity", value); } }
    public bool Skipped { get { return (bool)this.Get("Skipped", false); } set { this.Set("Skipped", value); } }
    /// <summary>
    /// Each entry is a rep count stored as text and parsed with int.Parse by RepMax and
    /// CaloriesBurned; a non-numeric entry throws FormatException there.
    /// </summary>
    public string[] Reps { get { return (string[])this.Get("Reps", new string[]{}); } set { this.Set("Reps", value); } }
    public DateTime StartedInstanceDate { get { return (DateTime)this.Get("StartedInstanceDate", DateTime.UtcNow); } set { this.Set("StartedInstanceDate", value); } }

    public int RepMax
    {
        get
        {
            int maxReps = 0;

            foreach(string rep in Reps)
            {
                // Reps of {"5", "8", "6"} give 8; an empty array gives 0.
                if (int.Parse(rep) > maxReps)
                    maxReps = int.Parse(rep);
            }

            return maxReps;
        }
    }

    public int CaloriesBurned
    {
        get
        {
            // Cardio trace: the rate starts at 6 and becomes 7 when Intensity is over 10. It is
            // reset to 8 when the goal weight exceeds the current weight, which drops the
            // intensity step. It gains 1 when the name contains "Running", "Sprint" or "Jump",
            // matched case-sensitively. A 155 lb user with Time 30 and no modifiers gets round(6 ×
            // 30 × 1) = 180, or 230 for a male under 50.
            if (IsCardio)
            {
                float kcalMinutes = 6; // Very low intensity

                // Determine intensity
                if (Intensity > 10) // Vigorous
                    kcalMinutes += 1;

                // Higher intensity for weight loss
                if (LocalUser.Instance.GoalWeightInLbs > LocalUser.Instance.CurrentWeightInLbs)
                    kcalMinutes = 8;

                // Sprinting, running and jumping burn more kcal/min
                if (DisplayName.Contains("Running") || DisplayName.Contains("Sprint") || DisplayName.Contains("Jump"))
                    kcalMinutes++;

                // Modify value by weight, assuming 155 lbs (70 kg) average weight
                float cardioWeightRatio = LocalUser.Instance.CurrentWeightInLbs / 155.0f;

               
                // Calculate calories burned
                int calories = Mathf.RoundToInt(kcalMinutes * Time *  cardioWeightRatio);

                // +50 Calories for males below age 50
                if (LocalUser.Instance.IsMale && LocalUser.Instance.Age < 50)
                    calories += 50;

                // Reading CaloriesBurned also stores the result in CalsBurned, so each read
                // overwrites that saved value.
                CalsBurned = calories;

                return calories;
            }

            //Kcal = 0.028 * sumOfRepNum * bodyWeight  (low weight 10-20 reps)
            //Kcal = 0.039 * sumOfRepNum * bodyWeight  (medium weight 4-10 reps)
            //Kcal = 0.055 * sumOfRepNum * bodyWeight  (high weight 1-4 reps)

            int totalWeightliftingReps = 0;
            foreach (string rep in Reps)
                totalWeightliftingReps += int.Parse(rep);
            // Body weight enters twice, here and in weightRatioScale, so the result grows with the
            // square of body weight.
            float sumBodyWeight = LocalUser.Instance.CurrentWeightInLbs * totalWeightliftingReps;

            float weightRatio = Weight / LocalUser.Instance.CurrentWeightInLbs;
            float workoutIntensity;

      

            // The lifted weight relative to body weight picks the rate: below 0.95 gives 0.028,
            // above 1.05 gives 0.055, and 0.95 through 1.05 gives 0.039.
            if (weightRatio < 0.95f)
            {
                // Low intensity
                workoutIntensity = 0.028f;
            }
            else if (weightRatio > 1.05f)
            {
                // High intensity
                workoutIntensity = 0.055f;
            }
            else
            {
                // mid intensity
                workoutIntensity = 0.039f;
            }

            // Scale based on body weight
            float weightRatioScale = LocalUser.Instance.CurrentWeightInLbs / 155.0f;

            // Trace: a 155 lb user lifting 100 with Reps {"10","10","10"} has 30 reps,
            // sumBodyWeight 4650, ratio 0.645 and rate 0.028, giving round(0.028 × 4650 × 1) =
            // 130, or 180 for a male under 50.
            int burnedCalories = Mathf.RoundToInt(workoutIntensity * sumBodyWeight * weightRatioScale);

            if (LocalUser.Instance.IsMale && LocalUser.Instance.Age < 50)
                burnedCalories += 50;

            CalsBurned = burnedCalories;
            return burnedCalories;
        }
    }

    /// <summary>
    /// Read from the instance's own copy of the category, so it holds after its plan is deleted.
    /// </summary>
    public bool IsCardio
    {
        get
        {
            return Category == "Cardio";
        }
    }

    /// <summary>
    /// Only performance values count; goal values, Skipped and Note are ignored, so a skipped
    /// exercise with nothing entered is still blank.
    /// </summary>
    public bool IsBlank { get { return Time == 0.0f && Distance == 0.0f && Intensity == 0.0f && Sets == 0 && Sets == 0 && Weight == 0.0f && Reps.Length == 0; } }
}
