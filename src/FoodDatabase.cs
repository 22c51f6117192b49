/*
 * Holds food objects of the base type, CustomFood and Meal in the inherited m_uidTable, loaded
 * from disk or server in that order of types. After a disk load, distinct categories are gathered,
 * and the list properties and lookups scan the same table.
 */
using System.Collections.Generic;
using UnityEngine;

public class FoodDatabase : SaveableManager<BaseFood>
{
	public static FoodDatabase Instance { get; private set; }

	public List<string> Categories { get; set; }
	
	protected override void Awake()
	{
		Instance = this;

		Categories = new List<string>();

		base.Awake();
	}

	public override void LoadAllFromDisk()
	{
		base.LoadAllFromDisk();

		LoadAllSubClassFromDisk<CustomFood>();
		LoadAllSubClassFromDisk<Meal>();

		// This runs after both subtype passes, so the gathered categories include custom foods and
		// meals.
		AllFoodDataLoaded();
	}

	public void LoadAllFromServer()
	{
		// Foods
		base.LoadAllFromServer(true, string.Empty);
		LoadAllSubclassFromServer<CustomFood>(false, string.Empty);
		LoadAllSubclassFromServer<Meal>(false, string.Empty);
	}

	public void LoadOwnedFoodsFromServer()
	{
		LoadAllSubclassFromServer<CustomFood>(false, string.Empty);
		LoadAllSubclassFromServer<Meal>(false, string.Empty);
	}

	protected override void OrphanObjectFound(BaseFood obj)
	{
		// Only custom foods and meals lose both server IDs, while an orphaned plain BaseFood keeps
		// them.
		if (obj is CustomFood || obj is Meal)
		{
			obj.StoredServerID = string.Empty;
			obj.ServerID = string.Empty;
		}

		base.OrphanObjectFound(obj);
	}

	public List<CustomFood> CustomFoods
	{
		get
		{
			List<CustomFood> foods = new List<CustomFood>();

			foreach (BaseFood f in m_uidTable.Values)
			{
				if (f == null)
					continue;

				if (f.IsDeleted)
					continue;

				// Meals are left out here even if they also count as CustomFood.
				if (f is CustomFood && !(f is Meal))
					foods.Add(f as CustomFood);
			}
			return foods;
		}
	}

	public List<Meal> Meals
	{
		get
		{
			List<Meal> foods = new List<Meal>();

			foreach (BaseFood f in m_uidTable.Values)
			{
				if (f.IsDeleted)
					continue;

				if (f is Meal)
					foods.Add(f as Meal);
			}
			return foods;
		}
	}

	public BaseFood FindByName(string name)
	{
		foreach (BaseFood f in m_uidTable.Values)
		{
			// The match ignores case, the first hit wins and deleted foods are not skipped.
			if (f.DisplayName.ToLower() == name.ToLower())
				return f;
		}
		return null;
	}

	public CustomFood FindUPC(string upc)
	{
		foreach (BaseFood f in m_uidTable.Values)
		{
			if (f is CustomFood && (f as CustomFood).UPC == upc)
				return f as CustomFood;
		}
		return null;
	}

	/// <summary>
	/// The override is empty, so the base hook runs only from AllFoodDataLoaded, after all three
	/// disk passes.
	/// </summary>
	protected override void AllDataLoaded()
	{

	}

	private void AllFoodDataLoaded()
	{
		base.AllDataLoaded();

		foreach (BaseFood food in m_uidTable.Values)
		{
			// Categories is reset only in Awake, so a reload adds only names not already listed.
			if (Categories.Contains(food.Category))
				continue;

			Categories.Add(food.Category);
		}
	}
	
	
}
