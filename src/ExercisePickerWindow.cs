using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections;
using System.Collections.Generic;

using Parse;

public class ExercisePickerWindow : UIState {
	/// <summary>
	/// The selector prefab.
	/// </summary>
	public ExerciseSelector SelectorPrefab;

	/// <summary>
	/// The name of the category button.
	/// </summary>
	public Text CategoryButtonText;

	/// <summary>
	/// The name of the prevcategory.
	/// </summary>
	public Text PrevCategory;

	/// <summary>
	/// The text for next category.
	/// </summary>
	public Text NextCategory;

	/// <summary>
	/// The grid.
	/// </summary>
	public RectTransform Grid;

	/// <summary>
	/// The filter input.
	/// </summary>
	public InputField FilterInput;

	/// <summary>
	/// My scroll rect.
	/// </summary>
	public ScrollRect MyScrollRect;

	/// <summary>
	/// The cancel button.
	/// </summary>
	public RectTransform CancelButton;

	#region Public Vars
	[HideInInspector]
	public WorkoutChangeEditor ChangeEditor;
	#endregion

	#region Private vars
	private WorkoutBlueprint m_workout;

	private List<ExerciseSelector> m_buttons = new List<ExerciseSelector>();
	private List<string> m_categories = new List<string>();

	private ExerciseLog m_exerciseLog;
	private string m_category = string.Empty;
	private string m_prevCategory = string.Empty;
	private string m_nextCategory = string.Empty;
	private string m_filter = string.Empty;
	private bool m_finished = false;
	#endregion

	#region Delegate methods
	protected override void OnUnsupressed()
	{
		base.OnUnsupressed();
		m_workout = LocalUser.Instance.CurrentWorkout;

		Refresh();
	}

	protected override void OnSupression()
	{
		base.OnSupression();
	}
	#endregion

	#region Unity methods
	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start()
	{
		// Initialize and instantiate all base exercises as selectors.
		List<BaseExercise> bases = ExerciseDatabase.Instance.Exercises;
		foreach (BaseExercise b in bases)
		{
			ExerciseSelector selector = Instantiate(SelectorPrefab);
			selector.transform.SetParent(Grid);
			selector.transform.localPosition = Vector3.zero;
			selector.transform.localScale = Vector3.one;
			selector.SetExercise(b);
			selector.MyWorkout = LocalUser.Instance.CurrentWorkout;
			selector.Refresh();

			m_buttons.Add(selector);
		}

		m_exerciseLog = LocalUser.Instance.CurrentExerciseLog;
		m_workout = LocalUser.Instance.CurrentWorkout;

		// List all exercise categories.
		foreach (string category in ExerciseDatabase.Instance.Categories)
		{
			m_categories.Add(category);
		}
		// The two pseudo-categories sit at indices 0 and 1, so the real categories start at index
		// 2. The screen opens on "The Basics", with its neighbours "All" and the first real
		// category.
		m_categories.Insert(0, "All Categories");
		m_categories.Insert(1, "The Basics");

		m_category = m_categories[1];
		m_prevCategory = "All";
		// This assumes at least one real category exists; otherwise index 2 is out of range.
		m_nextCategory = m_categories[2];

		Refresh();

		if (!SaveSystem.GetBool("HasUsedExercisePicker", false))
		{
			WorkoutToolbar.Instance.ShowMessage("Selecting exercises here adds them in your current Workout.",
				"OK", "Tutorial");
			SaveSystem.SetBool("HasUsedExercisePicker", true);
		}
	}
	#endregion

	#region Public methods
	/// <summary>
	/// Refresh this instance.
	/// </summary>
	public void Refresh()
	{
		CategoryButtonText.text = m_category;
		PrevCategory.text = m_prevCategory;
		NextCategory.text = m_nextCategory;

		foreach (ExerciseSelector selector in m_buttons)
		{
			// A non-empty filter takes precedence over any category. "All Categories" shows
			// everything only when there is no filter.
			if (string.Compare(m_category, "All Categories") == 0 && m_filter == string.Empty)
			{
				selector.gameObject.SetActive(true);
			}
			else if (m_filter != string.Empty)
			{
				// Hyphens become spaces on both sides, so "push-up" and "push up" match each
				// other.
				string filterHolder = m_filter.ToLower().Replace('-', ' ');
				string exerciseName = selector.MyExercise.DisplayName.Replace('-', ' ').ToLower();

				bool resultOne = exerciseName.Contains(filterHolder);
				// Lets jogging-style queries also match running exercises. Any query containing
				// "jo" matches any name containing " run".
				bool resultTwo = ((filterHolder.Contains("jo") && exerciseName.Contains(" run")) || 
					(filterHolder.Contains("jog") && exerciseName.Contains(" run")) ||
					(filterHolder.Contains("jogg") && exerciseName.Contains(" runn")) ||
					(filterHolder.Contains("joggi") && exerciseName.Contains(" runni")) ||
					(filterHolder.Contains("joggin") && exerciseName.Contains(" runnin")) ||
						(filterHolder.Contains("jogging") && exerciseName.Contains("running")));
				// Lets running-style queries also match jogging exercises, in the reverse
				// direction.
				bool resultThree = ((filterHolder.Contains("run") && exerciseName.Contains("jog")) ||
					(filterHolder.Contains("runn") && exerciseName.Contains(" jogg")) ||
					(filterHolder.Contains("runni") && exerciseName.Contains(" runni")) ||
					(filterHolder.Contains("runnin") && exerciseName.Contains(" joggin")) ||
						(filterHolder.Contains("running") && exerciseName.Contains("jogging")));

				selector.gameObject.SetActive(resultOne || resultTwo || resultThree);
			}
			else if (m_category != string.Empty)
			{
				if (m_category == "The Basics")
				{
					// Selectors already selected stay visible in "The Basics", so a choice made
					// elsewhere can still be seen there.
					selector.gameObject.SetActive(selector.MyExercise.BasicExercise || selector.Selected);
				}
				else
				{
					// The "bodyweight" category also includes any exercise that uses body weight,
					// whatever its own category is.
					selector.gameObject.SetActive((selector.MyExercise.Category == m_category) || 
						(m_category == "bodyweight" && selector.MyExercise.UsesBodyWeight));
				}
			}
		}
	}

	/// <summary>
	/// Pushes the category list.
	/// </summary>
	public void PushCategoryList()
	{
		ListSelectionPopup popup = 
			WorkoutToolbar.Instance.PushSelectionPopup("Select Exercise Category");

		NutritionProfile[] profiles = LocalUser.Instance.NutritionProfiles;

		popup.ItemSelectedCallback = CategorySelected;

		foreach (string c in m_categories)
		{
			popup.AddData(c, c, m_category == c);
		}
	}

	private void CategorySelected(object data)
	{
		if (data == null)
		{
			return;
		}

		m_category = data as string;

		// Stepping right and then left leaves the chosen category as current and recomputes its
		// neighbours. The right step has to come first because each step starts from m_category.
		ChangeCategory(false);
		ChangeCategory(true);
	}

	/// <summary>
	/// Changes the category.
	/// </summary>
	/// <param name="moveLeft_">If set to <c>true</c> move left.</param>
	public void ChangeCategory(bool moveLeft_)
	{
		// Set default values for current, previous, and next categories.
		int curIndex = 0;
		int nextCatIndex = -1;
		int prevCatIndex = -1;

		// Previous and next wrap around the list ends. For example, with 5 entries, moving right
		// from index 4 gives current 0, previous 4 and next 1.
		for (int i = 0; i < m_categories.Count; i++) 
		{
			if (string.Compare(m_categories[i], m_category) == 0) 
			{
				curIndex = i;

				if (moveLeft_) 
				{
					// Changes category to the left.
					if (curIndex - 1 >= 0)
					{
						curIndex--;

						if (curIndex == 0)
						{
							prevCatIndex = m_categories.Count - 1;
							nextCatIndex = 1;
						}
						else
						{
							prevCatIndex = curIndex - 1;
							nextCatIndex = curIndex + 1;
						}
					}
					else
					{
						curIndex = m_categories.Count - 1;
						prevCatIndex = m_categories.Count - 2;
						nextCatIndex = 0;
					}
				}
				else 
				{
					// Changes category to the right.
					if (curIndex + 1 < m_categories.Count) 
					{
						curIndex++;

						if (curIndex == m_categories.Count - 1)
						{
							prevCatIndex = m_categories.Count - 2;
							nextCatIndex = 0;
						}
						else
						{
							prevCatIndex = curIndex - 1;
							nextCatIndex = curIndex + 1;
						}
					} 
					else 
					{
						curIndex = 0;
						prevCatIndex = m_categories.Count - 1;
						nextCatIndex = 1;
					}
				}
				break;
			}
		}

		// If m_category is not found in the list, both neighbour indices stay -1 and these lookups
		// go out of range.
		m_category = m_categories[curIndex];
		m_prevCategory = m_categories[prevCatIndex];
		m_nextCategory = m_categories[nextCatIndex];

		// The "All Categories" neighbour is shortened to "All" so it fits the side label.
		if (m_prevCategory.Contains("Categories"))
		{
			m_prevCategory = "All";
		}
		else if (m_nextCategory.Contains("Categories"))
		{
			m_nextCategory = "All";
		}

		Refresh();

		// Scrolls back to the top after each category change.
		MyScrollRect.verticalNormalizedPosition = 1;
	}

	private void Callback(System.Object result)
	{
		m_category = result.ToString();
		Refresh();
	}

	/// <summary>
	/// Changes the filter.
	/// </summary>
	public void ChangeFilter()
	{
		m_filter = FilterInput.text.ToLower();
		Refresh();
	}

	/// <summary>
	/// Clears the filter.
	/// </summary>
	public void ClearFilter()
	{
		// Setting the text is expected to raise the input's change event, which reapplies the
		// filter.
		FilterInput.text = string.Empty;
	} 

	/// <summary>
	/// Saves the close.
	/// </summary>
	public void SaveAndClose()
	{
		// Add each exercise that has been selected by the user.
		List<BaseExercise> addThese = new List<BaseExercise>();

		// add them to the list
		foreach (ExerciseSelector selector in m_buttons)
		{
			if (selector.Selected == true)
			{
				IsLoading = true;
				LoadingMessage = "Saving your exercises...";

				addThese.Add(selector.MyExercise);
			}
		}

		// BreakOut closes the window after 5 seconds even if the adding coroutine has not
		// finished. Whichever ends first runs DoFinish, and the other does nothing.
		if (addThese.Count > 0)
		{
			m_finished = false;
			//check if working inside the exerciselog editor
			if (ChangeEditor == null)
			{
				StartCoroutine(AddExercisesToExerciseLog(addThese));
			}
			else
			{
				StartCoroutine(AddExercisesToWorkoutEditorWindow(addThese));
			}

			StartCoroutine(BreakOut(5));
		}
	}

	/// <summary>
	/// The collections are cleared first, so they hold only this batch. Blueprints are all created
	/// before instances, because each instance is built from the blueprint at the same index.
	/// </summary>
	IEnumerator AddExercisesToExerciseLog(List<BaseExercise> newBaseExercises_)
	{
		yield return null;

		int exBlueprintsMade = 0;
		int exInstancesMade = 0;

		m_exerciseLog.NewExerciseBlueprints.Clear();
		m_exerciseLog.NewExerciseInstances.Clear();

		while (exBlueprintsMade < newBaseExercises_.Count)
		{
			ExerciseBlueprint ex = new ExerciseBlueprint(newBaseExercises_[exBlueprintsMade]);
			ExerciseDatabase.Instance.AddObject(ex);
			m_exerciseLog.NewExerciseBlueprints.Add(ex);
			exBlueprintsMade++;
		}

		while (exInstancesMade < exBlueprintsMade)
		{
			ExerciseInstance exInstance = 
				new ExerciseInstance(m_exerciseLog.NewExerciseBlueprints[exInstancesMade]);
			ExerciseDatabase.Instance.AddObject(exInstance);
			m_exerciseLog.NewExerciseInstances.Add(exInstance);
			exInstancesMade++;
		}

		yield return null;
		m_exerciseLog.UpdateInstanceIDs();

		yield return null;
		m_exerciseLog.Dirty = true;

		yield return null;
		DoFinish();
	}

	IEnumerator AddExercisesToWorkoutEditorWindow(List<BaseExercise> newBaseExercises_)
	{
		yield return null;

		int exBlueprintsMade = 0;
		while (exBlueprintsMade < newBaseExercises_.Count)
		{
			// save blueprint
			ExerciseBlueprint exBlue = new ExerciseBlueprint(newBaseExercises_[exBlueprintsMade]);
			ChangeEditor.AddToCurrentExercises(exBlue);
			exBlue.Register();

			// wait for the exercise to get its filename
			while (string.IsNullOrEmpty(exBlue.Filename))
			{
				yield return null;
			}

			// add it to the editing workout, if online
			if (ConnectionMonitor.IsOnline)
			{
				// wait for this exercise to register with the server
				while (exBlue.Registered == false)
				{
					yield return null;
				}
			}
			else
			{
				exBlue.Dirty = true;
				yield return null; // need to wait a frame to add the exercise to the workout lists
				yield return null;
			}

			exBlueprintsMade++;
		}

		yield return null;
		DoFinish();
	}

	private void DoFinish()
	{
		if (m_finished)
		{
			return;
		}
		m_finished = true;
		IsLoading = false;
		LoadingMessage = string.Empty;
		PopFromStack();
	}

	IEnumerator BreakOut(float waitTime_)
	{
		yield return new WaitForSeconds(waitTime_);
		DoFinish();
	}

	#endregion
}
