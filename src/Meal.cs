/*
 * A meal is a saved custom food whose contents are a list of eaten foods. The list is stored
 * through Get and Set as an array of serialized strings under "FoodList". Every read deserializes
 * a fresh copy, and every change re-serializes and writes the whole list back. Calories and macros
 * are sums over the contained foods divided by the number of servings. The serving is a fixed
 * one-unit "Serving", and the setters of all these properties discard assigned values.
 */
using Parse;
using System.Collections.Generic;
using UnityEngine;

public class Meal : CustomFood, System.IComparable<Meal>
{
    public Meal() : base()
    {
        // A new meal starts at one serving.
        NumberOfServings = 1;
    }

    override public string ServerClassName
    {
        get { return "Meal"; }
    }
    public int FoodCount
    {
        get
        {
            return FoodList.Count;
        }
    }
    private List<string> FoodList
    {
        get
        {

            // Returns a copy, so changes to the list take effect only when assigned back through
            // the setter, as AddFood does.
            string[] prevData = (string[])Get("FoodList", new string[] { });
            List<string> newData = new List<string>();
            newData.AddRange(prevData);
            return newData;
        }
        set
        {
            Set("FoodList", value.ToArray());
        }
    }

    public List<EatenFood> GetFoods()
    {
        List<EatenFood> newFoods = new List<EatenFood>();
        List<string> data = FoodList;
        foreach (string raw in data)
        {
            // Entries that deserialize to null are dropped, so FoodCount, which counts raw
            // strings, can be larger than the number of foods returned here.
            EatenFood food = EatenFood.DeSerialize(raw);
            if (food != null)
            {
                newFoods.Add(food);

            }
        }

        return newFoods;
    }

    public void SetFoods(List<EatenFood> foods)
    {
        SaveFoods(foods);

    }

    public void AddFood(EatenFood food)
    {
        List<string> data = FoodList;
        data.Add(food.Serialize());
        FoodList = data;
    }
    public void UpdateFood(EatenFood food)
    {
        // Entries are matched by InstanceID and every match is replaced. The list is saved again
        // even when nothing matched.
        List<EatenFood> foods = GetFoods();
        for (int i = 0; i < foods.Count; i++)
        {
            if (foods[i].InstanceID == food.InstanceID)
            {
                foods[i] = food;
                Debug.LogError("ID found");
            }
        }
        SaveFoods(foods);

    }
    public void RemoveFood(EatenFood food)
    {

        List<EatenFood> foods = GetFoods();
        Debug.LogError("Trying to remove " + food.InstanceID);
        // Iterates backwards so RemoveAt does not skip the entry after a removed one. Every entry
        // with the same InstanceID is removed.
        for (int i = foods.Count - 1; i >= 0 ; i--)
        {
            if (foods[i].InstanceID == food.InstanceID)
            {
                foods.RemoveAt(i);
            }
        }
        SaveFoods(foods);

    }
    void SaveFoods(List<EatenFood> foods)
    {
        List<string> newFoodList = new List<string>();
        foreach (EatenFood item in foods)
        {
            newFoodList.Add(item.Serialize());
        }
        FoodList = newFoodList;

    }

    public override int Calories
    {

        get
        {
            int cal = 0;

            List<EatenFood> foods = GetFoods();
            foreach (EatenFood item in foods)
            {
                // Entries with a missing food, or whose FoodID equals this meal's own ID, are left
                // out of the sum.
                if (item != null && item.Food != null && item.FoodID != ID)
                {
                    cal += item.Calories;
                }
                else if (item == null)
                {
                    Debug.LogError("EatenFood is null in meal " + DisplayName);
                }
            }

            // Truncated to whole calories: 450 calories over 2.5 servings gives 180.
            return (int)(cal / NumberOfServings);
        }
        // Assigned values are discarded; calories are always derived from the contents.
        set
        {

        }
    }

    public override float Carbs
    {

        get
        {
            float carb = 0;

            List<EatenFood> foods = GetFoods();
            foreach (EatenFood item in foods)
            {
                if (item != null && item.Food != null && item.FoodID != ID)
                {
                    carb += item.Carbs;
                }
            }

            // Unlike Calories, macros keep fractions: 30 carbs over 2 servings gives 15.
            return carb / NumberOfServings;
        }
        set
        {

        }
    }

    public override float Fat
    {
        get
        {
            float fat = 0;

            List<EatenFood> foods = GetFoods();
            foreach (EatenFood item in foods)
            {
                if (item != null && item.Food != null && item.FoodID != ID)
                {
                    fat += item.Fat;
                }
            }

            return fat / NumberOfServings;
        }
        set
        {
        }
    }

    public override float Protein
    {
        get
        {
            float pro = 0;

            List<EatenFood> foods = GetFoods();
            foreach (EatenFood item in foods)
            {
                if (item != null && item.Food != null && item.FoodID != ID)
                {
                    pro += item.Protein;
                }
            }

            return pro / NumberOfServings;
        }
        set
        {
        }
    }
    public override float ServingSizeWeight
    {
        get
        {
            // A meal's serving weight is fixed at 1, so an eaten meal's portion popup steps by
            // 0.1.
            return 1;
        }

        set
        {
        }
    }

    public override string ServingSizeLabelWeight
    {
        get
        {
            return "Serving";
        }
        set
        {
        }
    }

    public float NumberOfServings
    {
        get {

            // The stored value is passed through ToString and float.Parse, so a float or a double
            // from storage reads the same way. NaN or zero falls back to 1, which keeps the
            // per-serving divisions above finite.
            float ret = float.Parse(Get("NumberOfServings", (object)1.0f).ToString());
            if(float.IsNaN(ret) || ret == 0)
            {
                ret = 1;

            }
            return ret;
        }
        set
        {
            Set("NumberOfServings", value);
        }
    }

    public int CompareTo(Meal other)
    {
        // Sorts meals by display name using the current culture's string comparison.
        return this.DisplayName.CompareTo(other.DisplayName);
    }
}
