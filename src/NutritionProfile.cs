/*
 * Holds a named set of calorie, carb, fat and protein goals. It converts them to and from one
 * string of five fields joined by a separator character.
 */
using UnityEngine;

public class NutritionProfile
{
    private const char SEPERATOR = '▶';
    public NutritionProfile()
    {

    }
    public NutritionProfile(string data)
    {
       LoadFromString(data);
    }
    public string Name { get; set; }
    public int CalorieGoal { get; set; }
    public int CarbGoal { get; set; }
    public int FatGoal { get; set; }
    public int ProteinGoal { get; set; }

    public string ConvertToString()
    {
        string ret = Name + SEPERATOR + CalorieGoal + SEPERATOR + CarbGoal + SEPERATOR + FatGoal + SEPERATOR + ProteinGoal;
        return ret;
    }

    public void LoadFromString(string data)
    {
        // Data that splits into anything other than five fields is logged and ignored, leaving the
        // properties as they were. A non-numeric goal field makes int.Parse throw.
        string[] parts = data.Split(SEPERATOR);

        if(parts.Length != 5)
        {
            Debug.LogError("NutritionProfile data was invalid, only found " + parts.Length + " fields!!");
            Debug.LogError(data);
            return;
        }

        Name = parts[0];
        CalorieGoal = int.Parse(parts[1]);
        CarbGoal = int.Parse(parts[2]);
        FatGoal = int.Parse(parts[3]);
        ProteinGoal = int.Parse(parts[4]);

    }
}
