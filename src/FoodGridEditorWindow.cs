/*
 * Lists every database food except custom and branded ones as editor buttons. Each button starts
 * visible unless its ID is in the user's hidden list. Save collects the IDs switched off, stores
 * them as the new hidden list, refreshes the calculator through its Filter property and closes the
 * window.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine.UI;
using System.Security.Cryptography;

public class FoodGridEditorWindow : UIState
{
	public RectTransform Grid;
	public GridEditorButton EditorButtonPrefab;

	private List<GridEditorButton> m_buttons = new List<GridEditorButton>();

	#region Lifecycle
	
	// Use this for initialization
	void Start () {
		Refresh();
	}

	#endregion

	private void Refresh()
	{
		// clear it out before refresh
		int childCount = Grid.childCount;
		
		// clear out the old list, if there are any
		m_buttons.Clear();
		
		for(int i = 0; i < childCount; i++)
		{
			Destroy(Grid.GetChild(i).gameObject);
		}
		
		List<BaseFood> foods = FoodDatabase.Instance.GetAll();
		foods.Sort();
		
		List<string> hiddenFoods = LocalUser.Instance.HiddenFoods;
		foreach(BaseFood food in foods)
		{
			// Custom and branded foods never get a button, so Save cannot add them to the hidden
			// list.
			if( food is CustomFood || food is BrandedFood )
				continue;
			
			GridEditorButton button = (GridEditorButton)Instantiate(EditorButtonPrefab);
			
			button.transform.SetParent(Grid);
			
			button.transform.localScale = Vector3.one;
			button.transform.localPosition = Vector3.zero;
			
			button.SetFood(food);
			m_buttons.Add(button);
			
			button.IsVisible = !hiddenFoods.Contains(button.ID);
		}
	}
	
	public void Save()
	{
		List<string> hiddenIds = new List<string>();
		foreach(GridEditorButton button in m_buttons)
		{
			if(!button.IsVisible)
				hiddenIds.Add(button.ID);
		}
		
		LocalUser.Instance.HiddenFoods = hiddenIds;

		string oldFilter = CalculatorWindow.Instance.Filter;
		// Setting a different filter and then the old one again makes the calculator rebuild with
		// the new hidden list.
		CalculatorWindow.Instance.Filter = "reset";
		CalculatorWindow.Instance.Filter = oldFilter;
		PopFromStack();
	}
}
