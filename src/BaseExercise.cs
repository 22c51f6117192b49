/*
 * Holds one exercise's descriptive fields and goal numbers, and turns them into Base64 JSON text
 * and back. Descriptive values live in the keyed store of SaveableSyncObject through Get and Set,
 * while the Goal values and Sprite are plain properties outside it. Clone round-trips an exercise
 * through Serialize and DeSerialize, then marks the copy with the source ID so its descriptive
 * getters read the matching ExerciseDatabase entry instead of the copy's own store. The icon is
 * resolved after Load or registration, and equality and ordering use ID and DisplayName.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using System;

/// <summary>
/// Serializes an exercise.
/// Contains the information for an exercise, e.g. name, description, etc.
/// </summary>
public class BaseExercise : SaveableSyncObject, IComparer<BaseExercise>, IComparer, IComparable<BaseExercise>
{
	/// <summary>
	/// Raised by LoadIcon once Sprite holds the resolved icon; it fires on every LoadIcon call,
	/// including those from Load and from registration.
	/// </summary>
	public event EventHandler OnUpdated;

    /// <summary>
    /// Empty on every new instance; only Clone sets it. While it is non-empty, the DisplayName,
    /// Category, Group, UseDistance, UsesBodyWeight and Description getters ignore this object's
    /// store and read ExerciseDatabase.Instance.GetBase(ID), though their setters still write to
    /// this object's store.
    /// </summary>
    private string m_parentServerID = string.Empty;

    public BaseExercise()
        : base()
    {
        // Assign default values (null/0 might cause errors)
        this.PublicRead = true;
        this.PublicWrite = true;
        // Each self-assignment passes the getter's default, such as an empty DisplayName or
        // UseDistance true, through the setter, so Set is given a value for that key.
        this.DisplayName = this.DisplayName;
        this.Category = this.Category;
        this.UseDistance = this.UseDistance;
        this.InstanceID = -1;
        this.UsesBodyWeight = this.UsesBodyWeight;
        this.GoalIncrement = 5;
        this.GoalSets = 3;
        this.GoalReps = 5;
        this.GoalWeight = 45;
        this.GoalDistance = 1;
        this.GoalMinutes = 10;
        this.GoalIntensity = 1;
    }

    public string ID { get { return UniqueID; } }

    public int InstanceID { get; set; }
    public int GoalIncrement { get; set; }
    public int GoalSets { get; set; }
    public int GoalReps { get; set; }
    public float GoalWeight { get; set; }
    public float GoalDistance { get; set; }
    public float GoalMinutes { get; set; }
    public float GoalIntensity { get; set; }

    public string DisplayName
    {
        // For a clone, GetBase(ID) is looked up on every read, so the value follows the database
        // entry; this relies on the clone carrying the source's ID through the serialized "ID"
        // field.
        get { return (m_parentServerID == string.Empty) ? (string)this.Get("DisplayName", string.Empty) : ExerciseDatabase.Instance.GetBase(ID).DisplayName; }
        set { this.Set("DisplayName", value); }
    }

    public string Category
    {
        get { return (m_parentServerID == string.Empty) ? (string)this.Get("Category", string.Empty) : ExerciseDatabase.Instance.GetBase(ID).Category; }
        set { this.Set("Category", value); }
    }

    public string Group
    {
        get { return (m_parentServerID == string.Empty) ? (string)this.Get("Group", string.Empty) : ExerciseDatabase.Instance.GetBase(ID).Group; }
        set { this.Set("Group", value); }
    }

    public bool UseDistance
    {
        get { return (m_parentServerID == string.Empty) ? (bool)this.Get("UseDistance", true) : ExerciseDatabase.Instance.GetBase(ID).UseDistance; }
        set { this.Set("UseDistance", value); }
    }

    public bool UsesBodyWeight
    {
        get { return (m_parentServerID == string.Empty) ? (bool)this.Get("UsesBodyWeight", false) : ExerciseDatabase.Instance.GetBase(ID).UsesBodyWeight; }
        set { this.Set("UsesBodyWeight", value); }
    }

    public bool BasicExercise
    {
        get { return (bool)this.Get("BasicExercise", false); }
        set { this.Set("BasicExercise", value); }
    }

    public string Description
    {
        get { return (m_parentServerID == string.Empty) ? (string)this.Get("Description", string.Empty) : ExerciseDatabase.Instance.GetBase(ID).Description; }
        set { this.Set("Description", value); }
    }

    public Sprite Sprite { get; set; }

    public string Serialize()
    {
        JSONClass save = new JSONClass();

        save.Add("ID", JSON.Node(UniqueID));

        save.Add("InstanceID", JSON.Node(InstanceID));
        save.Add("DisplayName", JSON.Node(DisplayName));
        // DeSerialize reads the same "Cateogry" key, so both sides must keep identical spelling or
        // Category comes back empty.
        save.Add("Cateogry", JSON.Node(Category));
        save.Add("UseDistance", JSON.Node(UseDistance));
        save.Add("Group", JSON.Node(Group));
        save.Add("BasicExercise", JSON.Node(BasicExercise));

        // Only ID, InstanceID, DisplayName, Category, UseDistance, Group and BasicExercise are
        // written; UsesBodyWeight, Description and the Goal values are not, so a round trip drops
        // them.
        return save.SaveToBase64();
    }

    public static BaseExercise DeSerialize(string data)
    {
        BaseExercise exercise = new BaseExercise();

        JSONClass base64 = JSONNode.LoadFromBase64(data) as JSONClass;
        if (base64 == null)
            return exercise;

        exercise.UniqueID              = base64["ID"].Value;
        exercise.InstanceID            = base64["InstanceID"].AsInt;
        exercise.DisplayName           = base64["DisplayName"].Value;
        exercise.Category              = base64["Cateogry"].Value;
        exercise.UseDistance           = base64["UseDistance"].AsBool;
        exercise.BasicExercise         = base64["BasicExercise"].AsBool;
        exercise.Group                 = base64["Group"];

        // A fresh exercise starts with GoalDistance 1, so this zeroes it for non-distance
        // exercises; a clone of an exercise with UseDistance false therefore gets GoalDistance 0.
        if (!exercise.UseDistance && exercise.GoalDistance == 1)
            exercise.GoalDistance = 0f;

        return exercise;
    }

    public BaseExercise Clone()
    {
        // The round trip gives the clone the same UniqueID, so setting m_parentServerID makes its
        // descriptive getters resolve to the database entry for that ID. GoalDistance and
        // GoalIntensity are not copied here and keep the values DeSerialize left.
        BaseExercise clone = BaseExercise.DeSerialize(Serialize());
        clone.m_parentServerID = this.ID;
        clone.Sprite = this.Sprite;
        clone.GoalIncrement = this.GoalIncrement;
        clone.GoalSets = this.GoalSets;
        clone.GoalReps = this.GoalReps;
        clone.GoalWeight = this.GoalWeight;
        clone.GoalMinutes = this.GoalMinutes;
        return clone;
    }

    public BaseExercise CloneWeight(int increment, int sets, int reps, float weight = 0f)
    {
        BaseExercise blueprint = this.Clone();
        blueprint.GoalIncrement = increment;
        blueprint.GoalSets      = sets;
        blueprint.GoalReps      = reps;
        // A weight of 0 or less keeps the cloned GoalWeight: CloneWeight(5, 3, 8) keeps the
        // source's weight, while CloneWeight(5, 3, 8, 95f) sets 95.
        if (weight > 0)
            blueprint.GoalWeight = weight;
        return blueprint;
    }

    public BaseExercise CloneCardio(float distance)
    {
        BaseExercise blueprint = Clone();
        blueprint.GoalDistance = distance;
        return blueprint;
    }

    /// <summary>
    /// An int argument picks this overload: CloneCardio(20) sets 20 minutes, while CloneCardio(20f)
    /// sets a distance of 20.
    /// </summary>
    public BaseExercise CloneCardio(int minutes)
    {
        BaseExercise blueprint = Clone();
        blueprint.GoalMinutes = minutes;
        return blueprint;
    }

    public BaseExercise CloneCardio(float distance, int minutes)
    {
        BaseExercise blueprint = Clone();
        blueprint.GoalDistance = distance;
        blueprint.GoalMinutes  = minutes;
        return blueprint;
    }

    public override bool Equals(object obj)
    {
        if (obj is BaseExercise)
        {
            BaseExercise other = (BaseExercise)obj;

            return (other.ID == ID);
        }
        else
        {
            return base.Equals(obj);
        }
    }

    public override int GetHashCode()
    {
        return (ID == null) ? 0 : ID.GetHashCode();
    }

    public override void Load()
    {
        base.Load();

        LoadIcon();
    }

    public override void NotifyRegistrationComplete(SyncObject obj, bool failed)
    {
        base.NotifyRegistrationComplete(obj, failed);

        LoadIcon();
    }

    public void LoadIcon()
    {
        Sprite exerciseIcon = new Sprite();

        // Lookup keys are lower-cased with spaces removed, so "Bench Press" becomes "benchpress".
        // The search tries the name, then the Group key made the same way, then the "jumping"
        // sprite.
        string iconName = DisplayName.ToLower().Replace(" ", string.Empty);

        if (!IconManager.Instance.GetSpriteByName(iconName, out exerciseIcon))
        {
            string groupName = Group.ToLower().Replace(" ", string.Empty);

            if (!IconManager.Instance.GetSpriteByName(groupName, out exerciseIcon))
            {
                IconManager.Instance.GetSpriteByName("jumping", out exerciseIcon);
            }
        }
	    
		// Load picture associated with group or exercise name
        Sprite = exerciseIcon;

		//Notify we just got our icon.
		if (OnUpdated != null) {
			// Listeners run after Sprite is assigned above, so reading Sprite inside a handler
			// sees the new icon.
			OnUpdated (this, EventArgs.Empty);
		}
    }

    public int Compare(BaseExercise x, BaseExercise y)
    {
        return x.DisplayName.CompareTo(y.DisplayName);
    }

    public int Compare(object x, object y)
    {
        // Mixed or non-exercise arguments compare as 0, so a sort treats them as equal.
        return (x is BaseExercise && y is BaseExercise) ? Compare(x as BaseExercise, y as BaseExercise) : 0;
    }

    public int CompareTo(BaseExercise other)
    {
        // A null other or a null own DisplayName both return -1, which places this exercise first.
        if (other == null)
            return -1;

        if (DisplayName == null)
            return -1;

        return DisplayName.CompareTo(other.DisplayName);
    }
}
