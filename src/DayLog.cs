/*
 * Keeps one day's food diary as a synced, saveable record, along with fasting logs and a manager
 * that answers per-day fasting questions. Each eaten item is an EatenFood encoded as a Base64 JSON
 * string, and a DayLog stores these as one string array under a single key. Every read of
 * FoodToday decodes fresh copies, so edits only stick once the whole list is re-encoded through
 * SerializeFoodList. Calorie and macro totals are recomputed on each read by looking every item up
 * in FoodDatabase. The day's water total adds the glasses from FastLogManager.FindLogsForDay, and
 * its setter subtracts them back out. Day and fast photos live as files under the persistent data
 * path and are decrypted with a key built from server IDs before loading into textures.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Belmelor;
using SimpleJSON;

/// <summary>
/// One logged item: a food ID resolved through FoodDatabase on each access, a portion multiplier,
/// an optional group and meal label, and a per-entry GUID that UpdateFood and DeleteFood use to
/// find it.
/// </summary>
[System.Serializable]
public class EatenFood
{
	private bool m_expanded = false;
	public string InstanceID = string.Empty;
	public string FoodID = string.Empty;
	public float Portion = 1.0f;
	public string Group = string.Empty;
	public string MealLabel = string.Empty;

	public EatenFood()
	{
		// Every constructor generates a new InstanceID, so two entries of the same food with the
		// same portion are still told apart.
		InstanceID = System.Guid.NewGuid().ToString();
	}

	public EatenFood(BaseFood food)
	{
		FoodID = food.ID;
		Portion = 1.0f;
		InstanceID = System.Guid.NewGuid().ToString();
	}

	public EatenFood(BaseFood food, float portion)
	{
		if (food != null)
			FoodID = food.ID;
		Portion = portion;
		InstanceID = System.Guid.NewGuid().ToString();
	}

	public EatenFood(string foodID, float portion)
	{
		FoodID = foodID;
		Portion = portion;
		InstanceID = System.Guid.NewGuid().ToString();
	}

	public string DisplayName
	{
		// Falls back to "Unknown" when FoodID has no match in the database, for example after
		// DeSerialize returns an empty entry from bad data.
		get { return Food == null ? "Unknown" : Food.DisplayName; }
	}

	public string GetPortionString()
	{
		return GetPortionString(Portion);
	}

	public string GetPortionString(float multiplier)
	{
		if (Food == null)
			return string.Empty;
		return Food.GetPortionString(multiplier);
	}

    private string ConvertPortionToFraction()
    {
		if (Portion == .75f) return "3/4";
		if (Portion == .50f) return "1/2";
		if (Portion == .33f) return "1/3";
		if (Portion == .25f) return "1/4";

		return string.Empty;
    }

	public BaseFood Food
	{
		// No cached reference: each access does a database lookup, so the nutrition getters below
		// look the food up twice per read.
		get { return FoodDatabase.Instance.GetObject(FoodID); }
	}

	public int Calories
	{
		// Rounds per item, e.g. 250 calories at portion 0.5 gives 125, and 3 calories at 0.5 gives
		// RoundToInt(1.5) = 2.
		get { return Food != null ? Mathf.RoundToInt(Food.Calories * Portion) : 0; }
	}
	
	public float Carbs
	{
		// Formatting to one decimal and parsing back rounds to tenths, e.g. NetCarbs 12.34 at
		// portion 0.5 is 6.17, which becomes 6.2.
		get { return Food != null ? float.Parse((Food.NetCarbs * Portion).ToString("#.0")) : 0.0f; }
	}
	
	public float Fat
	{
		get { return Food != null ? float.Parse((Food.Fat * Portion).ToString("#.0")) : 0.0f; }
	}
	
	public float Protein
	{
		get { return Food != null ? float.Parse((Food.Protein * Portion).ToString("#.0")) : 0.0f; }
	}

	public string Serialize()
	{
		// Stored as a Base64 string of this JSON object; DayLog keeps one such string per entry in
		// its SerializedFood array.
		JSONClass n = new JSONClass();
		n.Value = "EatenFood";
		n.Add("FoodID", JSON.Node(FoodID));
		n.Add("Portion", JSON.Node(Portion));
		n.Add("MealLabel", JSON.Node(MealLabel));
		n.Add("InstanceID", JSON.Node(InstanceID));
		n.Add("Expanded", JSON.Node(Expanded));
		n.Add("Group", JSON.Node(Group));
		
		return n.SaveToBase64();
	}
	
	public static EatenFood DeSerialize(string data)
	{
		// On unreadable data the freshly constructed entry is returned, with an empty FoodID and a
		// new GUID, rather than null.
		EatenFood food = new EatenFood();

		JSONClass n = JSONNode.LoadFromBase64(data) as JSONClass;
		if (n == null)
		{
			Debug.LogError("EatenFood data is invalid!");
			return food;
		}
		food.FoodID = n["FoodID"].Value;
		food.Portion = n["Portion"].AsFloat;
		// Group is read only when present, so entries saved without it keep the empty default and
		// count as ungrouped.
		if (n.HasKey("Group"))
			food.Group = n["Group"].Value;
		food.MealLabel = n["MealLabel"].Value;
		food.InstanceID = n["InstanceID"].Value;
		food.Expanded = n["Expanded"].AsBool;
		// An entry saved without an ID gets a new GUID here; that ID exists only in this decoded
		// copy until the list is written back through SerializeFoodList.
		if (string.IsNullOrEmpty(food.InstanceID))
			food.InstanceID = System.Guid.NewGuid().ToString();

		return food;
	}

	public bool Expanded
	{
		// Ungrouped items always report expanded, whatever was last assigned; the setter still
		// records the value in m_expanded.
		get { return Group == string.Empty ? true : m_expanded; }
		set { m_expanded = value; }
	}
}


/// <summary>
/// A day's diary record keyed by Day. Day becomes the UniqueID, and the Dirty override drops
/// changes whenever CanSave is false, so every write path that must persist sets CanSave or runs
/// after Load.
/// </summary>
public class DayLog : SaveableSyncObject
{
	public bool IsSearching;
	public bool CanSave { get; set; }
	private static Dictionary<int, DayLog> s_cache = new Dictionary<int, DayLog>();
	public bool HasShownCompletionBadge
	{
		// Kept in SaveSystem rather than in the synced data, under a key prefixed by the day
		// number, e.g. day 42 uses "42HasShownCompletionBadge".
		get { return SaveSystem.GetBool(Day + "HasShownCompletionBadge", false); }
		set { SaveSystem.SetBool(Day + "HasShownCompletionBadge", value); }
	}

	public DayLog()
	{
		// Each self-assignment below reads the stored value or its default and writes it back
		// through Set, so every key is present in the object's data. CanSave is still false, so
		// the Dirty marks these setters make are ignored.
		PublicRead = false;
		PublicWrite = false;
		Diet = UIManager.AppID;
		NutritionProfileName = NutritionProfileName;
		CanSave = false;
		HasPrompted = HasPrompted;
		Day = 0;
		LogDate = DateTime.Now.Date;
		BankRecord = BankRecord;
		SerializedFood = new List<string>();
		LastSavedBy = string.Empty;
		WeightRecord = LocalUser.Instance.CurrentWeightInLbs;
		WorkoutID = WorkoutID;
		Notes = Notes;
		HealthKitCalories = HealthKitCalories;
		UseHealthKit = UseHealthKit;
	}

	public DayLog(int day)
	{
		PublicRead = false;
		PublicWrite = false;
		Diet = UIManager.AppID;
		NutritionProfileName = NutritionProfileName;
		CanSave = false;
		HasPrompted = HasPrompted;
		Day = day;
		LogDate = DateTime.Now.Date;
		BankRecord = BankRecord;
		SerializedFood = new List<string>();
		LastSavedBy = string.Empty;
		WeightRecord = LocalUser.Instance.CurrentWeightInLbs;
		WorkoutID = WorkoutID;
		Notes = Notes;
		HealthKitCalories = HealthKitCalories;
		UseHealthKit = UseHealthKit;
	}

	public bool HasPrompted
	{
		get { return (bool)Get("HasPrompted", false); }
		set { Set("HasPrompted", value);  Dirty = true; }
	}

	public string Diet
	{
		get { return (string)Get("Diet", UIManager.AppID); }
		set { Set("Diet", value); Dirty = true; }
	}

	public string NutritionProfileName
	{
		get { return (string)Get("NutritionProfileName", string.Empty); }
		set { Set("NutritionProfileName", value); Dirty = true; }
	}

	public int BankRecord
	{
		get { return (int)Get("BankRecord", 0); }
		// BankRecord, HealthKitCalories, LogDate and WorkoutID setters store without marking
		// Dirty, so changing only these does not schedule a save on its own.
		set { Set("BankRecord", value); } // No need to set dirty
	}

	public float WeightRecord
	{
		get
		{
			// Converting the stored value to a string and parsing it back accepts both a stored
			// number and a stored numeric string, e.g. "172.5" gives 172.5. An empty string gives
			// 0.
			string returnValue = Get("WeightRecord", 0.0f).ToString();
			if (returnValue == string.Empty)
				return 0.0f;
			float value = float.Parse((string)returnValue);
			return value;
		}
		set { Set("WeightRecord", value);  Dirty = true; }
	}

	public int HealthKitCalories
	{
		// Returns the stored count only while UseHealthKit is true, otherwise 0.
		get { return UseHealthKit ? (int)Get("HealthKitCalories", 0) : 0; }
		set { Set("HealthKitCalories", value); } // no need to set dirty.
	}

	public CloudObjectReference Picture
	{
		get { return (CloudObjectReference)Get("Picture", new CloudObjectReference()); }
		set { Set("Picture", (CloudObjectReference)value);  Dirty = true; }
	}

	public string Notes
	{
		get { return (string)Get("Notes", string.Empty); }
		set { Set("Notes", value); Dirty = true; }
	}

	public int CalorieGoal
	{
		get { return (int)Get("CalorieGoal", 2000); }
		set { Set("CalorieGoal", value); Dirty = true; }
	}

	public float CarbPercent
	{
		// The three macro defaults, 0.1, 0.5 and 0.4, add up to 1.0.
		get { return (float)Get("CarbPercent", 0.1f); }
		set { Set("CarbPercent", value);  Dirty = true; }
	}

	public float FatPercent
	{
		get { return (float)Get("FatPercent", 0.5f); }
		set { Set("FatPercent", value);  Dirty = true; }
	}

	public float ProteinPercent
	{
		get { return (float)Get("ProteinPercent", 0.4f); }
		set { Set("ProteinPercent", value);  Dirty = true; }
	}

	public DateTime LogDate
	{
		get { return (DateTime)Get("LogDate", DateTime.Today); }
		set { Set("LogDate", value); }
	}

	public string FileID
	{
		// Name of the local file for this day, e.g. day 42 gives "42.json"; ChangeDayID deletes
		// that file before moving the day.
		get { return Day.ToString() + ".json"; }
	}


	public int Day
	{
		get { return (int)Get("Day", 1); }
		// Setting Day also sets UniqueID to the same number as text, which ties the record's
		// identity to the day; Load and NotifyRegistrationComplete repeat this.
		set { Set("Day", value); UniqueID = value.ToString(); }
	}

	/// <summary>
	/// Distinct non-empty group names in order of first appearance among the day's items.
	/// </summary>
	public List<string> Groups
	{
		get
		{
			// Get list of unique groups
			List<string> groups = new List<string>();
			if (FoodToday == null)
			{
				return groups;
			}
			foreach (EatenFood item in FoodToday)
			{
				if (item == null) continue;
				if (item.Group != string.Empty)
				{
					if (!groups.Contains(item.Group))
						groups.Add(item.Group);
				}
			}
			return groups;
		}
	}

	public int GroupInstanceCount(string name)
	{
		int count = 0;
		// Matches by EndsWith, not equality as the other group methods do, so name "B" counts
		// items in groups "B" and "AB".
		foreach (EatenFood food in FoodToday)
		{
			if (food == null) continue;
			if (food.Group.EndsWith(name))
			{
				count++;
			}
		}
		return count;
	}

	public void ExpandToggleGroup(string id)
	{
		// Do a forced toggle on ALL instances of this group.
		List<EatenFood> list = FoodToday;
		foreach (EatenFood food in list)
		{
			if (food == null) continue;
			if (food.Group == id)
			{
				food.Expanded = !food.Expanded;
			}
		}
		SerializeFoodList(list);
		Dirty = true;
	}

	public List<EatenFood> GetFoodsInGroup(string name)
	{
		List<EatenFood> foods = new List<EatenFood>();
		if (FoodToday == null) return foods;
		foreach (EatenFood item in FoodToday)
		{
			if (item == null) continue;
			if (item.Group == name)
			{
				foods.Add(item);
			}
		}
		return foods;
	}

	public void RemoveFoodsInGroup(string name)
	{
		// Each DeleteFood call decodes and rewrites the whole list again, so removing k items
		// re-encodes the list k times.
		List<EatenFood> foods = GetFoodsInGroup(name);

		// Loop through foods and remove them by instance ID
		foreach (EatenFood food in foods)
		{
			DeleteFood(food);
		}

		Dirty = true;
	}

	public void ChangeDayID(int newDay)
	{
		// Removes the file for the current day before Day changes, because FileID is derived from
		// Day and would point at the new day's file afterwards.
		string path = Path.Combine(Application.persistentDataPath, FileID);
		if (File.Exists(path))
		{
			Debug.LogError("Deleting " + path);
			File.Delete(path);
		}
		Day = newDay;
		Dirty = true;
	}

	public int CaloriesEaten
	{
		get
		{
			if (FoodToday == null) return 0;
			// Sums unrounded values and rounds once, so the result can differ from adding each
			// item's Calories: two items of 3 calories at 0.5 give 3 here but 2 + 2 = 4 item by
			// item.
			float total = 0;
			foreach (EatenFood food in FoodToday)
			{
				if (food == null || food.Food == null) continue;
				total +=food.Food.Calories * food.Portion;
			}
			return Mathf.RoundToInt(total);
		}
	}

	public bool UseHealthKit
	{
		get
		{
			return true;
		}
		set
		{
			Set("UseHealthKit", value);
		}
	}

	public int CaloriesBurned
	{
		get
		{
			// Priority order: a positive HealthKit count wins; otherwise imported workout calories
			// for LogDate, but only when the user has both the workout add-on and import turned
			// on; otherwise 0.
			if (UseHealthKit && HealthKitCalories > 0)
				return HealthKitCalories;

			if (LocalUser.Instance.HasWorkoutPro && LocalUser.Instance.UsesWorkoutImport)
				return ExerciseLogManager.Instance.GetCaloriesBurnedByDate(LogDate);
			return 0;
		}
	}
	
	public float CarbsEaten
	{
		get
		{
			float total = 0.0f;
			
			if (FoodToday == null)
				return 0;
			
			foreach (EatenFood food in FoodToday)
			{
				if (food == null || food.Food == null) continue;
				total +=food.Food.NetCarbs * food.Portion;
			}
			// Rounds the total to tenths the same way EatenFood.Carbs does per item, e.g. a total
			// of 37.46 becomes 37.5.
			float value = float.Parse(total.ToString("####.0"));
			return value;
		}
	}
	
	public float FatEaten
	{
		get
		{
			if (FoodToday == null)
				return 0;
			float total = 0.0f;
			foreach (EatenFood food in FoodToday)
			{
				if (food == null || food.Food == null) continue;
				total +=food.Food.Fat * food.Portion;
			}
			float value = float.Parse(total.ToString("####.0"));
			return value;
		}
	}
	
	public float ProteinEaten
	{
		get
		{
			if (FoodToday == null)
				return 0;

			float total = 0.0f;
			foreach (EatenFood food in FoodToday)
			{
				if (food == null || food.Food == null) continue;
				total += food.Food.Protein * food.Portion;
			}
			
			float value = float.Parse(total.ToString("####.0"));
			return value;
		}
	}

	public float WaterDrankCups
	{
		get
		{
			// Before water was a food item it was stored directly on the  object.
			// now everyone has the same diary, and we need to manually convert this.
			float totalWater = float.Parse(Get("WaterDrankOz", 0.0f).ToString());

			// add up food items for lagacy support.
			if (FoodToday == null) return (int)totalWater;

			// Legacy water entries are counted, then removed from the food list and written back
			// with their cups added to the stored water, so each is counted once.
			List<EatenFood> foods = FoodToday;
			// Collected first and removed afterwards, because removing from foods while iterating
			// over it with foreach would throw.
			List<EatenFood> migrationList = null;
			foreach(EatenFood food in foods)
			{
				if (food == null) continue;
				if (food.FoodID == "quickwater")
				{
					totalWater += food.Portion;
					if (migrationList == null) migrationList = new List<EatenFood>();
					migrationList.Add(food);
				}
			}

			if (migrationList != null)
			{
				for (int i = migrationList.Count - 1; i >= 0; i--)
					foods.Remove(migrationList[i]);
				SerializeFoodList(foods);
				// The stored water now includes the migrated cups, so removing the entries and
				// writing the total keeps later reads from counting them twice.
				Set("WaterDrankOz", totalWater);
				Dirty = true;
			}

			// Fasting glasses are added on every read but never stored here, which is why the
			// setter subtracts them.
			if (LocalUser.Instance.HasFastingPro)
			{
				List<FastLog> logs = FastLogManager.Instance.FindLogsForDay(LogDate);
				foreach (FastLog log in logs)
				{
					totalWater += log.WaterGlasses;
				}
			}
			return totalWater;
		}
		set
		{
			// Example: a value of 8 with 3 glasses on the day's fasts stores 5, and the getter
			// then returns 5 + 3 = 8. A value below the fast glasses stores 0.
			float logWater = 0.0f;
			if (LocalUser.Instance.HasFastingPro)
			{
				List<FastLog> logs = FastLogManager.Instance.FindLogsForDay(LogDate);
				foreach (FastLog log in logs)
				{
					logWater += log.WaterGlasses;
				}
			}
			Set("WaterDrankOz", Mathf.Max(0, value - logWater)); // be sure never to remove water that is logged from elsewhere.
			Dirty = true;
		}
	}

	public CloudFileReference Selfie
	{
		get { return (CloudFileReference)Get("Selfie", new CloudFileReference()); }
		set
		{
			Set("Selfie", (CloudFileReference)value);

			// The selfie is a constant, so we must re-save it with the update.
			string path = Path.Combine(Application.persistentDataPath, Day + ".jpg");
			// Byte arrays of length 2 or less are treated as empty and remove the file from disk.
			if (value.Bytes != null && value.Bytes.Length > 2)
			{
				File.WriteAllBytes(path, value.Bytes);
			}
			else
			{
				File.Delete(path);
			}
			Dirty = true;
		}
	}

	public bool HasSelfie
	{
		get
		{
			string path = Path.Combine(Application.persistentDataPath, Day + ".jpg");
			// A local file is enough. Otherwise a ServerOnly reference needs no bytes, any other
			// set status needs more than one byte, and both still need a non-empty URL.
			if (File.Exists(path))
				return true;
			if (Selfie.Status == CloudFileReference.FileStatus.NotSet)
				return false;
			if (Selfie.Status != CloudFileReference.FileStatus.ServerOnly)
				if (Selfie.Bytes == null || Selfie.Bytes.Length <= 1)
					return false;
			if (Selfie.URL == string.Empty)
				return false;
			
			return true;
		}
	}

	public string SelfieKey
	{
		get{
			// Falls back to StoredServerID when ServerID is empty; the same key decrypts the image
			// in SelfieImage, so a change here makes stored photos unreadable.
			if (ServerID != string.Empty)
				return ServerID + FitnessUser.Instance.ServerID; // player get encrypted so they cannot share pros pictures
			else
				return StoredServerID + FitnessUser.Instance.ServerID; // player get encrypted so they cannot share pros pictures
		}
	}

	public Texture2D SelfieImage
	{
		get
		{
			string path = Path.Combine(Application.persistentDataPath, Day + ".jpg");
			byte[] bytes = null;
			// NEW: if it has been downloaded, read it.
			if (Selfie.Status == CloudFileReference.FileStatus.Syncronized)
			{
				bytes = Selfie.Bytes;
				Debug.LogError("Reading selfie from server");
			}
			else if (File.Exists(path))
			{
				bytes = File.ReadAllBytes(path);
				Debug.LogError("Reading selfie from disk");
			}

			if (bytes == null || bytes.Length <= 1)
			{
				return null; // it doesn't exist anywhere.
			}
			else 
			{
				Texture2D img = new Texture2D(320, 800);
				bytes = Crypto.decrypt(bytes, SelfieKey);
				img.LoadImage(bytes);
				return img;
			}
		}
	}

	public void AddFood(EatenFood food)
	{
		// Water entries never join the food list: their portion, rounded to whole cups, is added
		// through WaterDrankCups, e.g. portion 1.6 adds 2.
		if (food.FoodID == "quickwater")
		{
			WaterDrankCups += Mathf.RoundToInt(food.Portion);
			Dirty = true;
		}
		else
		{
			// Adding food is one of the paths that enables saving, so the Dirty mark below takes
			// effect even before Load has run.
			CanSave = true;
			// SerializedFood returns a copy, so the appended list must be assigned back for the
			// new entry to be stored.
			List<string> foods = SerializedFood;
			foods.Add(food.Serialize());
			SerializedFood = foods;
			Dirty = true;
		}
	}

	public void UpdateFood(EatenFood food)
	{
		Debug.LogError("Looking for ID " + food.InstanceID);
		List<EatenFood> foods = FoodToday;
		// Replaces every entry with a matching InstanceID; with no match the list is written back
		// unchanged and still marked Dirty.
		for (int i = 0; i < foods.Count; i++)
		{
			if (foods[i].InstanceID == food.InstanceID)
			{
				foods[i] = food;
			}
		}
		SerializeFoodList(foods);

		Dirty = true;
	}

	public void DeleteFood(EatenFood food)
	{
		List<EatenFood> foods = FoodToday;
		Debug.LogError("Trying to remove " + food.InstanceID);
		// Walks backwards so RemoveAt does not shift entries that have not yet been checked.
		for (int i = foods.Count - 1; i >= 0; i--)
		{
			if (foods[i].InstanceID == food.InstanceID)
			{
				foods.RemoveAt(i);
			}
		}
		SerializeFoodList(foods);
		Dirty = true;
	}

	/// <summary>
	/// Re-encodes every entry and replaces the stored array; this is the only way edits to decoded
	/// items are persisted.
	/// </summary>
	void SerializeFoodList(List<EatenFood> foods)
	{
		List<string> foodString = new List<string>();
		foreach (EatenFood food in foods)
		{
			foodString.Add(food.Serialize());
		}
		SerializedFood = foodString;
	}

	//
	//  Workout Session ID
	//

	public string WorkoutID
	{
		get { return (string)Get("WorkoutID", string.Empty); }
		set { Set("WorkoutID", value); } // This field is ALWAYS changed based on cache, no need to set dirty.
	}

	private List<string> SerializedFood
	{
		get
		{
			// Returns a new list each time, so callers must assign it back to store changes.
			string[] food = (string[])Get("SerializedFood", new string[0]);
			List<string> ret = new List<string>();
			ret.AddRange(food);
			return ret;
		}
		set { Set("SerializedFood", value.ToArray()); }
	}

	public int FoodCount
	{
		// Counts stored strings without decoding them, so it also counts entries that would fail
		// to decode.
		get { return SerializedFood.Count; }
	}

	public string LastSavedBy
	{
		get { return (string)Get("LastSavedBy", string.Empty); }
		set { Set("LastSavedBy", value); }
	}

	public bool LastSavedByMe
	{
		get { return LastSavedBy == FitnessUser.DeviceID; }
	}

	public List<EatenFood> FoodToday
	{
		get
		{
			// Return a List of EatenFood
			List<EatenFood> foods = new List<EatenFood>();
			
			// get the ssring list
			List<string> serialized = SerializedFood;
			foreach (string data in serialized)
			{
				EatenFood food = EatenFood.DeSerialize(data);
				
				// push it to the list
				foods.Add(food);
			}
			return foods;
		}
	}

	public override bool Dirty
	{
		get
		{
			return base.Dirty;
		}
		set
		{
			// While CanSave is false, assignments to Dirty are discarded, so changes made then are
			// not saved unless something marks Dirty again later.
			if (!CanSave)
			{
				if (Registered)
					Debug.LogError("CanSave was set to false when the object was registered.. that ain't right.");

				return;
			}
			else
			{
				base.Dirty = value;
			}
		}
	}

	public override void Load ()
	{
		// Turning saving off around base.Load keeps the property writes done while loading from
		// marking the record dirty.
		CanSave = false;
		base.Load ();
		CanSave = true;
		UniqueID = Day.ToString();
	}

	public override void NotifyRegistrationComplete (SyncObject obj, bool failed)
	{
		// Special case - LoadOrCreates register 2x - the first time with no ID, and the second time with an ID.
		bool forceDirty = false;
		// Checked before the base call, which can fill in the server ID; an empty ID means this is
		// the first registration, and the record is then forced dirty so it is saved.
		if (string.IsNullOrEmpty(StoredServerID))
			forceDirty = true;
		base.NotifyRegistrationComplete (obj, failed);
		UniqueID = Day.ToString();
		if (forceDirty)
		{
			CanSave = true;
			Dirty = true;
		}
	}
}

//
// Fasting Functions
//
public class FastLog : SaveableSyncObject
{
	/// <summary>
	/// The goal and end are both set to the start plus fastTime_ hours, e.g. a start at 20:00 with
	/// 16 gives 12:00 the next day.
	/// </summary>
	public FastLog(DateTime startingDate_, int fastTime_, float startingWeight_)
	{
		StartDate = startingDate_;
		EndDate = startingDate_.AddHours(fastTime_);
		StartWeight = startingWeight_;
		// Self-assignments store the current value or its default, e.g. -1 for the weights and
		// "00/00" for the dates, so each key exists in the data.
		EndWeight = EndWeight;
		WaterGlasses = WaterGlasses;
		SaltGrams = SaltGrams;
		GoalTime = EndDate;
		FastActive = true;
		BeforeDate = BeforeDate;
		AfterDate = AfterDate;
		PublicRead = false;
		PublicWrite = false;
	}

	public FastLog()
	{
		StartDate = StartDate;
		EndDate = EndDate;
		StartWeight = StartWeight;
		EndWeight = EndWeight;
		WaterGlasses = WaterGlasses;
		SaltGrams = SaltGrams;
		GoalTime = GoalTime;
		FastActive = FastActive;
		BeforeDate = BeforeDate;
		AfterDate = AfterDate;
		PublicRead = false;
		PublicWrite = false;
	}

	public DateTime StartDate
	{
		get { return (DateTime)Get("StartDate", DateTime.UtcNow); }
		set { Set("StartDate", value); }
	}
	
	public DateTime EndDate
	{
		get { return (DateTime)Get("EndDate", DateTime.UtcNow); }
		set { Set("EndDate", value); }
	}
	
	public float StartWeight
	{
		get { return (float)Get("StartWeight", -1.0f); }
		set { Set("StartWeight", value); }
	}
	
	public float EndWeight
	{
		get { return (float)Get("EndWeight", -1.0f); }
		set { Set("EndWeight", value); }
	}
	
	public int Medals
	{
		get { return (int)Get("Medals", 0); }
		set { Set("Medals", value); }
	}
	
	public float WaterGlasses
	{
		get { return (float)Get("WaterGlasses", 0.0f); }
		set { Set("WaterGlasses", value); }
	}
	
	public float SaltGrams
	{
		get { return (float)Get("SaltGrams", 0.0f); }
		set { Set("SaltGrams", value); }
	}
	
	public DateTime GoalTime
	{
		get { return (DateTime)Get("GoalTime", DateTime.UtcNow); }
		set { Set("GoalTime", value); }
	}
	
	public float TotalTime
	{
		get { return (float)Get("TotalTime", 0.0f); }
		set { Set("TotalTime", value); }
	}
	
	public float AverageTime
	{
		get { return (float)Get("AverageTime", 0.0f); }
		set { Set("AverageTime", value); }
	}
	
	public int FastNumber
	{
		get { return (int)Get("FastNumber", 0); }
		set { Set("FastNumber", value); }
	}
	
	public bool FastActive
	{
		get { return (bool)Get("FastActive", true); }
		set { Set("FastActive", value); }
	}
	
	public bool FastFavorite
	{
		get { return (bool)Get("FastFavorite", false); }
		set { Set("FastFavorite", value); }
	}
	
	public CloudFileReference BeforeSelfie
	{
		get { return (CloudFileReference)Get("BeforeSelfie", new CloudFileReference()); }
		// Setting a photo saves the whole log at once, which also writes the photo bytes to disk; an
		// empty photo removes them.
		set { Set("BeforeSelfie", (CloudFileReference)value); if (value.Bytes.Length <= 1) File.Delete(BeforeSelfiePath); Save();}
	}
	
	public CloudFileReference AfterSelfie
	{
		get { return (CloudFileReference)Get("AfterSelfie", new CloudFileReference()); }
		set { Set("AfterSelfie", (CloudFileReference)value); if (value.Bytes.Length <= 1) File.Delete(AfterSelfiePath); Save();}
	}
	
	// Where each photo is kept on the device.
	string BeforeSelfiePath { get { return Path.Combine(Application.persistentDataPath, StartDate.ToLongDateString() + "-Before.jpg"); } }
	/// <summary>
	/// Both photo files are named only by a long date string, so logs whose start (or end) dates
	/// fall on the same day share a file, and changing EndDate later points AfterSelfiePath at a
	/// different file.
	/// </summary>
	string AfterSelfiePath { get { return Path.Combine(Application.persistentDataPath, EndDate.ToLongDateString() + "-After.jpg"); } }

	public bool HasBeforeSelfie
	{
		get
		{
			string path = BeforeSelfiePath;
			if (File.Exists(path))
				return true;
			// Same rules as DayLog.HasSelfie except that no URL is required.
			if (BeforeSelfie.Status == CloudFileReference.FileStatus.NotSet)
				return false;
			if (BeforeSelfie.Status != CloudFileReference.FileStatus.ServerOnly)
				if (BeforeSelfie.Bytes == null || BeforeSelfie.Bytes.Length <= 1)
					return false;
			
			return true;
		}
	}
	
	public bool HasAfterSelfie
	{
		get
		{
			string path = AfterSelfiePath;
			if (File.Exists(path))
				return true;
			if (AfterSelfie.Status == CloudFileReference.FileStatus.NotSet)
				return false;
			if (AfterSelfie.Status != CloudFileReference.FileStatus.ServerOnly)
				if (AfterSelfie.Bytes == null || AfterSelfie.Bytes.Length <= 1)
					return false;
			
			return true;
		}
	}
	
	public string SelfieKey
	{
		get{
			// Uses ServerID only, with no StoredServerID fallback, so the images can only be
			// decrypted while ServerID is the value that was in use when they were encrypted.
			return ServerID + FitnessUser.Instance.ServerID; // player get encrypted so they cannot share pros pictures
		}
	}
	
	public int BeforeSelfieRotation
	{
		get { return (int)Get("BeforeSelfieRotation", 0); }
		set { Set("BeforeSelfieRotation", value); }
	}
	
	public int AfterSelfieRotation
	{
		get { return (int)Get("AfterSelfieRotation", 0); }
		set { Set("AfterSelfieRotation", value); }
	}
	
	public Texture2D BeforeSelfieImage
	{
		get
		{
			string path = BeforeSelfiePath;
			byte[] bytes = null;
			// NEW: if it has been downloaded, read it.
			if (BeforeSelfie.Status == CloudFileReference.FileStatus.Syncronized)
			{
				bytes = BeforeSelfie.Bytes;
				Debug.LogError("Reading selfie from server");
			}
			else if (File.Exists(path))
			{
				bytes = File.ReadAllBytes(path);
				Debug.LogError("Reading selfie from disk");
			}
			else
			{
				Debug.LogError("Neither server or disk before selfie available");
			}
			
			if (bytes == null || bytes.Length <= 1)
			{
				return null; // it doesn't exist anywhere.
			}
			else 
			{
				Texture2D img = new Texture2D(320, 800);
				bytes = Crypto.decrypt(bytes, SelfieKey);
				img.LoadImage(bytes);
				return img;
			}
		}
	}
	
	public Texture2D AfterSelfieImage
	{
		get
		{
			string path = AfterSelfiePath;
			byte[] bytes = null;
			// NEW: if it has been downloaded, read it.
			if (AfterSelfie.Status == CloudFileReference.FileStatus.Syncronized)
			{
				bytes = AfterSelfie.Bytes;
				Debug.LogError("Reading selfie from server");
			}
			else if (File.Exists(path))
			{
				bytes = File.ReadAllBytes(path);
				Debug.LogError("Reading selfie from disk");
			}
			else
			{
				Debug.LogError("Neither server or disk after selfie available");
			}
			
			if (bytes == null || bytes.Length <= 1)
			{
				return null; // it doesn't exist anywhere.
			}
			else 
			{
				Texture2D img = new Texture2D(320, 800);
				bytes = Crypto.decrypt(bytes, SelfieKey);
				img.LoadImage(bytes);
				return img;
			}
		}
	}
	
	protected override void Save()
	{
		// After the base save, each photo with more than one byte is also written to its file, so
		// the selfie setters' call to Save keeps disk and data in step.
		base.Save ();
		
		if (BeforeSelfie.Bytes != null && BeforeSelfie.Bytes.Length > 1)
		{
			Debug.LogError("Saving before image to disk");
			File.WriteAllBytes(BeforeSelfiePath, BeforeSelfie.Bytes);
		}
		if (AfterSelfie.Bytes != null && AfterSelfie.Bytes.Length > 1)
		{
			Debug.LogError("Saving after image to disk");
			File.WriteAllBytes(AfterSelfiePath, AfterSelfie.Bytes);
		}

		// Records this device as the last one to save fasting data.
		LocalUser.Instance.LastTouchedBy = FitnessUser.DeviceID;
	}

	public string BeforeDate
	{
		get { return (string)Get("BeforeDate", "00/00"); }
		set { Set("BeforeDate", value); }
	}
	
	public string AfterDate
	{
		get { return (string)Get("AfterDate", "00/00"); }
		set { Set("AfterDate", value); }
	}
}

public class FastLogManager : SaveableManager<FastLog>
{
	public static FastLogManager Instance
	{
		get;
		private set;
	}

	public FastLogManager ()
	{
	}

	/// <summary>
	/// Instance is set only here, after the base Awake, so it is null until this component has
	/// awoken.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		Instance = this;
	}

	public void LoadAllFromServer()
	{
		LoadAllFromServer(false, string.Empty);
	}

	public override List<FastLog> GetAll()
	{
		// In start order, whatever order the fasts were loaded in.
		List<FastLog> list = base.GetAll();
		// Sorted by start date, earliest first, whatever order the fasts were loaded in.
		list.Sort((a, b) => a.StartDate.CompareTo(b.StartDate));
		return list;
	}
	
	private System.Collections.IEnumerator HoldToRefresh()
	{
		yield return new WaitForEndOfFrame();
		UIManager.Reboot();
	}

	public float CalculateFastedHoursForDay(DateTime matchDay)
	{
		// Fasts are stored in UTC and compared in local time, as the food log's days are.
		matchDay = matchDay.ToLocalTime().Date;
		double fastedTime = 0.0f;
		List<FastLog> list = GetAll();
		foreach (FastLog log in list)
		{
			// An active fast counts up to the current moment.
			DateTime logDate = log.FastActive ? DateTime.Now : log.EndDate.ToLocalTime();
			DateTime startDate = log.StartDate.ToLocalTime();
			
			// don't bother if the day isn't even relevant
			if (matchDay < startDate.Date || matchDay > logDate)
			{
				continue;
			}
			// If the fast starts and ends on the same date, the range check means that date is
			// matchDay, so the whole fast counts.
			if (startDate.Date == logDate.Date)
			{
				// this fast was completed or active in a single matching day
				fastedTime += logDate.Subtract(startDate).TotalHours;
				
			}
			else if (logDate.Date == matchDay)
			{
				// this is a multi-day fast that ended today
				
				// count from the start of the day to the end of the fast.
				fastedTime += logDate.Subtract(matchDay).TotalHours;
			}
			else if (startDate.Date == matchDay)
			{
				// this is a multi-day fast that started today
				
				// count from the fast start to the end of the day.
				fastedTime += matchDay.AddDays(1).Subtract(startDate).TotalHours;
			}
			else
			{
				// this is a multiday log that the day is between
				fastedTime += 24;
			}
		}
		return (float)fastedTime;
	}

	public List<FastLog> FindLogsForDay(DateTime matchDay)
	{
		matchDay = matchDay.ToLocalTime().Date;
		List<FastLog> found = new List<FastLog>();
		List<FastLog> list = GetAll();
		foreach (FastLog log in list)
		{
			// Unlike the hours calculation, this compares whole local dates, so a fast counts for every
			// day from its start date to its end date (or today while active), both ends included.
			DateTime logDate = log.FastActive ? DateTime.Today : log.EndDate.ToLocalTime().Date;
			DateTime startDate = log.StartDate.ToLocalTime().Date;

			if (matchDay == startDate || matchDay == logDate || 
				(matchDay > startDate && matchDay < logDate))
			{
				found.Add(log);
			}
		}
		return found;
	}

	public FastLog LatestLog
	{
		get
		{
			List<FastLog> list = GetAll();
			FastLog last = null;
			foreach (FastLog log in list)
			{
				// Keeps the earlier-listed log on equal start dates and returns null when there
				// are no logs.
				if (last == null || log.StartDate > last.StartDate)
				{
					last = log;
				}
			}
			return last;
		}
	}
}
