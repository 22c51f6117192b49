/*
 * Shows one row in the food log for a single meal instance. Its title shows the meal name plus
 * calorie, carb, fat and protein totals, summed from the current day log's foods whose group key
 * is "InstanceID:Meal.ID". Awake records the backer panel's starting size and position, and
 * BackerSize grows the panel from that base while the row is expanded. SetMeal must come before
 * Refresh or MealID, since both read Meal. Toggling, deleting and relabelling write to the current
 * log and then refresh the parent FoodLogWindow.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MealButton : MonoBehaviour
{

	public Text TitleField;
	public Image Icon;

	public RectTransform ExpansionTriangle;
	public RectTransform MealFoodBacker;

	bool m_expanded = false;
	/// <summary>
	/// These baselines are captured once, and every BackerSize change computes from them, so
	/// repeated sets do not add up.
	/// </summary>
	float m_OriginalBackerSizeY;
	float m_OriginalBackerPosY;

	string m_formattedTitle = string.Empty;

	public int InstanceID {get;set;}
	public bool Expanded 
	{ 
		get{ return m_expanded; } 
		// This setter only shows or hides the triangle; BackerSize must be set again for the
		// backer to follow.
		set 
		{ 
			m_expanded = value; 
			ExpansionTriangle.gameObject.SetActive(value);
		}
	}

	int m_backerSize = -1;
	public string MealName
	{
		get
		{
			if(Meal == null)
			{
				return string.Empty;
			}

			return Meal.DisplayName;
		}
	}

	public Meal Meal{ get; private set; }
		
	void Awake()
	{
		m_OriginalBackerPosY = MealFoodBacker.anchoredPosition.y;
		m_OriginalBackerSizeY = MealFoodBacker.sizeDelta.y;
		m_formattedTitle = TitleField.text;
		Expanded = false;
	}

	/// <summary>
	/// Each row adds 110 to the height and moves the panel down 55; a BackerSize of 3 gives the
	/// original height plus 330 and y minus 165. A negative size or a collapsed row hides the
	/// backer.
	/// </summary>
	public int BackerSize
	{
		get{ return m_backerSize; }
		set
		{
			m_backerSize = value;
			if(BackerSize >= 0 && Expanded)
			{	
				MealFoodBacker.sizeDelta = new Vector2(MealFoodBacker.sizeDelta.x,m_OriginalBackerSizeY +(110 * BackerSize));
				MealFoodBacker.anchoredPosition = new Vector2(MealFoodBacker.anchoredPosition.x,m_OriginalBackerPosY -(55 * BackerSize));
				MealFoodBacker.gameObject.SetActive(true);
			}
			else
			{
				MealFoodBacker.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Instance 2 of a meal with ID "m7" gives "2:m7"; ToggleExpansion and Delete build the same
	/// key inline, and Meal must be set.
	/// </summary>
	public string MealID
	{
		get
		{
			return InstanceID + ":" + Meal.ID;
		}
	}

	public void SetMeal(Meal m,int instance)
	{
		Meal = m;
		InstanceID = instance;
		Refresh();
	}

	public int Calories
	{
		get
		{
			if(Meal == null)
			{
				return 0;
			}

			// Each total queries the log on its own, so Refresh makes four lookups; with no meal
			// the total is 0.
			List<EatenFood> foods = LocalUser.Instance.CurrentLog.GetFoodsInGroup(MealID);
			int result = 0;

			foreach (EatenFood f in foods)
			{
				result+= f.Calories;
			}

			return result;
		}
	}

	public float Carbs
	{
		get
		{
			if(Meal == null)
			{
				return 0.0f;
			}

			List<EatenFood> foods = LocalUser.Instance.CurrentLog.GetFoodsInGroup(MealID);
			float result = 0;

			foreach (EatenFood f in foods)
			{
				result+= f.Carbs;
			}

			return result;
		}
	}

	public float Fat
	{
		get
		{
			if(Meal == null)
			{
				return 0.0f;
			}

			List<EatenFood> foods = LocalUser.Instance.CurrentLog.GetFoodsInGroup(MealID);
			float result = 0;

			foreach (EatenFood f in foods)
			{
				result += f.Fat;
			}

			return result;
		}
	}

	public float Protein
	{
		get
		{
			if(Meal == null)
			{
				return 0.0f;
			}

			List<EatenFood> foods = LocalUser.Instance.CurrentLog.GetFoodsInGroup(MealID);
			float result = 0;

			foreach (EatenFood f in foods)
			{
				result += f.Protein;
			}

			return result;
		}
	}

	public void SetName()
	{
		StringPopup sp = Toolbar.Instance.PushStringPopup("Name of your meal...");
		// The popup opens prefilled with the current name.
		sp.StartingString = MealName;
		sp.OnClosedCallback = NameSetCallback;
	}

	void NameSetCallback(string val)
	{
		// An empty name discards the row instead of renaming the meal.
		if(val == string.Empty)
		{
			Destroy(gameObject);
			return;
		}

		Meal.DisplayName = val;
		Meal.Dirty = true;
		Refresh();
	}

	public void Refresh()
	{
		// The title is two lines: the name, then the four totals separated by bullets.
		TitleField.text = MealName + "\r\n" + Calories +" Calories • " + Carbs + " Carbs • " + Fat + " Fat • " + Protein + " Protein";
		
		// The existing icon is kept when the meal has none.
		if(Meal.IconSprite != null)
		{
			Icon.sprite = Meal.IconSprite;
		}
	}

	public void ToggleExpansion()
	{
		// Expanded flips before the null check, and a row with no meal is destroyed instead.
		Expanded = !Expanded;
		Debug.LogError("Expanded = " + Expanded);
		if(Meal == null)
		{
			Destroy(gameObject);
			return;
		}
		LocalUser.Instance.CurrentLog.ExpandToggleGroup(InstanceID + ":" + Meal.ID);
		GetComponentInParent<FoodLogWindow>().Refresh();
	}

	public void Delete()
	{
		if(Meal == null)
		{
			Destroy(gameObject);
			return;
		}
		// Every food in this group is removed from the log before the parent window refreshes.
		LocalUser.Instance.CurrentLog.RemoveFoodsInGroup(InstanceID + ":" + Meal.ID);
		GetComponentInParent<FoodLogWindow>().Refresh();
	}

	public void ChangeMealLabel()
	{
		// The current label is read from the first food only, but a selection rewrites every food
		// in the group; "None" maps to an empty label.
		List<EatenFood> foods = LocalUser.Instance.CurrentLog.GetFoodsInGroup(MealID);
		if(foods.Count > 0)
		{		
			EatenFood first = foods[0];

			ListSelectionPopup list = Toolbar.Instance.PushSelectionPopup("Select New Meal Label");
			
			list.AddData("None", string.Empty, first.MealLabel == string.Empty ? true : false);
			list.AddData("Breakfast", "Breakfast", first.MealLabel == "Breakfast" ? true : false);
			list.AddData("Lunch", "Lunch", first.MealLabel == "Lunch" ? true : false);
			list.AddData("Snack", "Snack", first.MealLabel == "Snack" ? true : false);
			list.AddData("Dinner", "Dinner", first.MealLabel == "Dinner" ? true : false);

			list.ItemSelectedCallback = MealLabelSelected;
		}
	}

	void MealLabelSelected(object value)
	{
		List<EatenFood> foods = LocalUser.Instance.CurrentLog.GetFoodsInGroup(MealID);
		if(foods.Count > 0)
		{	
			// A null value is logged and nothing changes, but the window still refreshes if one is
			// found.
			if(value != null)
			{
				Debug.LogError("NEW MEAL LABEL = " + value.ToString());
				foreach (EatenFood f in foods)
				{
					f.MealLabel = value.ToString();
					LocalUser.Instance.CurrentLog.UpdateFood(f);
				}
			}
			else
			{
				Debug.LogError("ERROR NULL AT MEAL LABEL SELECTED");
			}
		}

		FoodLogWindow flw = GetComponentInParent<FoodLogWindow>();
		if(flw)
		{	
			flw.Refresh();
		}
	}
}
