/*
 * Drives the main food-logging screen. It builds a grid of food buttons from FoodDatabase and
 * shows the day's remaining calories, macros, water and banked calories as bars and numbers.
 * Eating, searching, day changes, profiles and fasts all go through LocalUser and Toolbar dialogs.
 * Awake records the bars' designed sizes and subscribes to new foods; Start collapses the info
 * panels, picks the meal and starts LoadFoods, which fills m_orderedButtons and then expands the
 * panels. SortGrid, the Filter setter and both search methods all walk m_orderedButtons in key
 * order, and most log changes end in RefreshValues. Dialog callbacks treat the value 2 as the
 * confirming answer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using SimpleJSON;

public class CalculatorWindow : UIState
{
	/// <summary>
	/// Assigned in Awake only after the server check passes, so it stays null when the screen
	/// reboots instead; the new-food handler checks it and SaveCheck calls through it.
	/// </summary>
	public static CalculatorWindow Instance { get; private set; }
	public GridLayoutGroup FoodGrid;
	public InputField SearchField;
	public Text DayText;
	public Image ExerciseIcon;
	public Text DateField;
	public Text BankText;
	public Text DisplayMessageText;
	public RectTransform CategoryPanel;
	public PortionPanel PortionPanel;
	public Text SyncIndicator;
	public FilterButton FilterButtonPrefab;
	public ScrollRect GridScrollRect;
	public FoodButton FoodButtonPrefab;
	public Animator PiggyAnimator;
	public string CurrentMeal { get; set; }

	#region progress bars
	public Text CalorieText;
	public RectTransform CalorieBar;
	public RectTransform WaterMeter;
	/// <summary>
	/// Full-size reference captured in Awake before any resizing; UpdateBar scales it by the
	/// fraction of the goal, so a bar at 100% returns to its designed size.
	/// </summary>
	private float m_calorieStartHeight;

	public Text CarbText;
	public RectTransform CarbBar;
	public RectTransform DayPanel;
	public RectTransform ProfilePanel;
	public Text ProfileText;
	/// <summary>
	/// Designed width of the carb bar; like the fat and protein widths, it is the 100% length for a
	/// horizontal bar.
	/// </summary>
	private float m_carbStartWidth;

	public Text FatText;
	public RectTransform FatBar;
	private float m_fatStartWidth;

	public Text ProteinText;
	public RectTransform ProteinBar;
	private float m_proteinStartWidth;

	/// <summary>
	/// Designed height of the profile panel, read in Start before the panel is collapsed to zero,
	/// and the target ExpandInfoPanels animates back to.
	/// </summary>
	private float m_profileHeight = 0;
	#endregion progress bars

	/// <summary>
	/// Starts at a value no real filter uses, so the first assignment of any filter, including the
	/// empty one, gets past the setter's equality check and runs the visibility pass.
	/// </summary>
	private string m_filter = "reset";
	/// <summary>
	/// True while a DisplayMessage coroutine owns the message text; later calls wait on it.
	/// </summary>
	private bool m_displaying = false;
    private bool m_editingFood = false;
    private bool m_started = false;
	private Button m_clearTextButton;
	private Button m_performSearchButton;
	/// <summary>
	/// Designed day-panel width captured in Start before collapsing; ExpandInfoPanels animates back
	/// to it.
	/// </summary>
	private float m_infoPanelWidth = 0;

	/// <summary>
	/// Keys are display names, or name plus ID on a clash, so the SortedList's key order is the
	/// on-screen order SortGrid applies; a button whose key can't be made unique is never tracked
	/// here.
	/// </summary>
	private SortedList<string, FoodButton> m_orderedButtons = new SortedList<string, FoodButton>();

	public RectTransform FastInProgressParent;
	public Text FastEndText;

	/// <summary>
	/// Number of trailing dots on the sync label, cycling from 0 to 3; m_dotDelay accumulates frame
	/// time until half a second passes.
	/// </summary>
	private int m_dotCount = 0;
	private float m_dotDelay = 0;

	/// <summary>
	/// Guards RunWebSearch so only one web lookup runs at a time.
	/// </summary>
	private bool m_searching;

	#region MonoBehaviour
	// Use this for initialization
	protected override void Awake ()
	{
		// Without a server instance the screen reboots the UI and returns before Instance is set
		// or the food event is subscribed.
		if(Server.Instance == null)
        {
            UIManager.Reboot();
            UnityEngine.Debug.ClearDeveloperConsole();
            return;
        }

		Instance = this;
		base.Awake ();

		// Each food added to the database later gets its own button through this handler;
		// OnDestroy removes the subscription so the database doesn't keep calling a destroyed
		// window.
		FoodDatabase.Instance.OnItemAdded += FoodDatabase_Instance_OnNewFood;

		// These reads happen before RefreshValues ever resizes the bars, so they hold the
		// full-scale sizes.
		m_calorieStartHeight = CalorieBar.rect.height;
		m_proteinStartWidth = ProteinBar.rect.width;
		m_carbStartWidth = CarbBar.rect.width;
		m_fatStartWidth = FatBar.rect.width;
	}

	void OnDestroy()
	{
				FoodDatabase.Instance.OnItemAdded -= FoodDatabase_Instance_OnNewFood;
	}

	void Start()
	{				
		// Width is read before the collapse below; reading it afterwards would give 0, and
		// ExpandInfoPanels would animate to nothing.
		m_infoPanelWidth = DayPanel.rect.width;

		if(ProfilePanel)
		{
			m_profileHeight = ProfilePanel.rect.height;
            // Outside the "Macros" app the profile panel stays hidden, and ExpandInfoPanels
            // applies the same check before animating it.
            if(UIManager.AppID != "Macros")
            {
                ProfilePanel.gameObject.SetActive(false);
            }
		}

		// Panels start collapsed; ExpandInfoPanels, run at the end of LoadFoods, grows them only
		// while the day panel's width is 0.
		DayPanel.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, 0f);

        if(ProfilePanel)
        {
			ProfilePanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0f);
		}

		// Lets OnUnsupressed skip RefreshValues until this setup has run.
		m_started = true;
		// The clear and search buttons are children of the search field, found by name; both start
		// hidden, and the search methods later show the clear button only while text is present.
		if(SearchField.transform.Find("Clear") != null)
        {
			m_clearTextButton = SearchField.transform.Find ("Clear").GetComponent<Button>();
			m_clearTextButton.gameObject.SetActive (false);
        }
        else
        {
			UnityEngine.Debug.LogError("Could not find Clear button (X) on Search Panel");
        }

		if(SearchField.transform.Find("PerformSearch") != null)
        {
			m_performSearchButton = SearchField.transform.Find ("PerformSearch").GetComponent<Button>();
			m_performSearchButton.gameObject.SetActive (false);
        }
        else
        {
			UnityEngine.Debug.LogError("Could not find PerformSearch button (Magnifying glass) on Search Panel");
        }

		// Search is a Pro feature; RefreshValues and OnUnsupressed switch it back on once the user
		// has Pro.
		SearchField.gameObject.SetActive (LocalUser.Instance.HasPro);

		// Only the hour counts: 4–10 gives Breakfast, 11–15 Lunch, and everything else, including
		// 0–3, Dinner; at 03:59 diff.Hours is 3, so the meal is Dinner.
		var diff =System.DateTime.Now.TimeOfDay;
		if(diff.Hours > 3 && diff.Hours < 11)
        {
			CurrentMeal = "Breakfast";
        }
		else if (diff.Hours >= 11 && diff.Hours < 16)
        {
			CurrentMeal = "Lunch";
        }
        else
        {
			CurrentMeal = "Dinner";
        }

		// Defaults to true and is cleared before the settings menu is pushed, so the goals screen
		// opens once per saved state.
		if(SaveSystem.GetBool("LoadNutritionGoals", true))
        {
			SaveSystem.SetBool("LoadNutritionGoals", false);
			Toolbar.Instance.PushSettingsMenu ();
        }

		// Delayed by 1.5 seconds; ManageDayPrompt returns quietly if the log isn't set yet.
		Invoke ("ManageDayPrompt", 1.5f);
		StartCoroutine (LoadFoods());

		EndOfFastCheck ();
	}

	/// <summary>
	/// Shows the fast banner only for users with fasting Pro and an active fast. It fills the
	/// banner with the fast's end time in local time, as clock time, AM/PM and calendar date; in
	/// every other case the banner is hidden. SaveCheck calls it again after a fast ends.
	/// </summary>
	public void EndOfFastCheck()
	{
		var user = LocalUser.Instance;
		var log = user.CurrentFast;
		bool show = false;

		if(user.HasFastingPro)
        {
			var endDate = System.DateTime.MinValue;
			if(log != null && log.FastActive)
            {
				endDate = log.EndDate.ToLocalTime();

				string dateText = DisplayDateTime.DateTimeToClockFormat(endDate, ":", false) + " " + DisplayDateTime.CheckAMPM(endDate.Hour);
				dateText += ", " + DisplayDateTime.DateToCalendarFormat (endDate, false, false);

				FastEndText.text = dateText;
				show = true;
            }
        }

		FastInProgressParent.gameObject.SetActive (show);
	}

	/// <summary>
	/// On resume only, re-checks the day prompt after half a second, so returning on a later
	/// calendar day can offer a new day.
	/// </summary>
	void OnApplicationPause(bool paused)
    {
        if(!paused)
        {
			Invoke ("ManageDayPrompt", .5f);
        }
    }

	/// <summary>
	/// The new-day prompt needs all of these: viewing the latest day, today's date later than the
	/// log's date, no earlier prompt for this log, and at least one food logged. Otherwise the
	/// rating popup may show instead.
	/// </summary>
	void ManageDayPrompt()
	{
        if(!LocalUser.Instance.LogSet)
        {
            return;
        }

        if(LocalUser.Instance.CurrentLog.Day == LocalUser.DayCount && System.DateTime.Today > LocalUser.Instance.CurrentLog.LogDate && !LocalUser.Instance.CurrentLog.HasPrompted && LocalUser.Instance.CurrentLog.FoodToday.Count > 0)
        {
			// Marked before asking, so the prompt appears at most once per log whichever answer is
			// given.
			LocalUser.Instance.CurrentLog.HasPrompted = true;

			Debug.LogError (LocalUser.Instance.CurrentLog.LogDate.ToShortDateString () + " > " +System.DateTime.Today.ToShortDateString());

            ForceNewDay ();
        }
        else if(RatingPopup.ShouldShowPopup())
        {
            Toolbar.Instance.PushRatingsPopup();
        }
	}

	public void ReloadFood()
    {
		StartCoroutine(LoadFoods());
    }

	/// <summary>
	/// Rebuilds the grid. Existing "Blank" children are reused as a pool, and one button is
	/// assigned per live, non-quick food. Unused pool buttons are destroyed, then the grid is
	/// sorted, refreshed, filtered and expanded a frame apart.
	/// </summary>
	IEnumerator LoadFoods()
	{
		// Waits frame by frame until the grid reference is assigned.
		while(FoodGrid == null)
        {
			yield return null;
        }

		m_orderedButtons.Clear ();
		RefreshValues (false);

		List<FoodButton> pool = new List<FoodButton>();

		for(int i = 0; i < FoodGrid.transform.childCount; i++)
        {
            if (FoodGrid.transform.GetChild(i) == null)
            {
                continue;
            }

			var food = FoodGrid.transform.GetChild (i).GetComponent<FoodButton> ();
			if(food && food.ID == "quickwater")
            {
				// The water button is kept under a key that sorts ahead of alphabetic food names,
				// so it stays first in SortGrid's order.
				m_orderedButtons.Add ("000water", food);
            }
			else if(food && food.name.StartsWith ("Blank"))
            {
				pool.Add (food);
            }
        }

		// Reversed so taking from the end of the list hands out blanks in their original child
		// order.
		pool.Reverse ();

		var all = FoodDatabase.Instance.GetAll ();
		foreach(var f in all)
        {
            if (f == null)
            {
                continue;
            }

			// Quick entries, such as the water button, get no new button here.
			if (f.ID.StartsWith ("quick", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

			if(f.IsDeleted)
            {
				continue;
            }
            
            // When there are more foods than blanks, a fresh prefab instance is made, so the pool
            // is never empty when the next line takes from it.
            if (pool.Count == 0)
            {
                pool.Add(GameObject.Instantiate<FoodButton>(FoodButtonPrefab));
            }

			var newButton = pool [pool.Count - 1];
			pool.RemoveAt (pool.Count - 1);

			newButton.transform.SetParent (FoodGrid.transform);
			newButton.transform.localScale = Vector3.one;
			newButton.transform.localPosition = Vector3.zero;
			newButton.LoadFood (f);

			if(newButton.Food != null)
            {
				// A clash on display name falls back to name plus ID, e.g. a second "Apple" with
				// ID "a1" is keyed "Applea1". If that key also exists, the button stays in the
				// grid but isn't tracked, so sorting and filtering skip it.
				if(m_orderedButtons.ContainsKey(newButton.Food.DisplayName))
                {
					if (!m_orderedButtons.ContainsKey(newButton.Food.DisplayName + newButton.Food.ID))
                    {
						m_orderedButtons.Add (newButton.Food.DisplayName + newButton.Food.ID, newButton);
					}
				}
                else
                {
					m_orderedButtons.Add (newButton.Food.DisplayName, newButton);
                }
            }
		}

		// Blanks left over after every food has a button are destroyed.
		foreach(var f in pool)
        {
			Destroy (f.gameObject);
		}

        yield return null;
        SortGrid();
        yield return null;
		RefreshValues (false);
        // Assigning the filter runs the visibility pass, because m_filter is first set to a
        // different value.
        m_filter = "reset";
        Filter = string.Empty;
        yield return null;
		ExpandInfoPanels ();
	}

	/// <summary>
	/// Coroutines stop when the object is disabled, so a DisplayMessage cut off mid-fade would
	/// otherwise leave the flag set and block every later message.
	/// </summary>
	void OnDisable()
	{
		m_displaying = false;
	}

	public void AppOpened(TimeSpan lastSeenTimespan)
    {
		RefreshValues (false);
		ScrollingLocked = false;
    }

    /// <summary>
    /// Runs when the window becomes the top UI again. It shows the banner ad and fades back in if
    /// something, such as ScanBarcode, faded it out. It refreshes only once Start has run, and asks
    /// once about diet info if that flag is set.
    /// </summary>
    protected override void OnUnsupressed()
    {
        base.OnUnsupressed();
        BelmelorNative.Instance.AdsShowBanner();

		var cg = GetComponent<CanvasGroup> ();
        if(cg && cg.alpha < 1f)
        {
			var ac = GetComponent<AlphaControl> ();
            if(ac)
            {
				ac.FadeIn ();
            }
        }

		if(m_started)
        {
			RefreshValues (false);
        }

		if(SaveSystem.GetBool("PromptForDietInfo", false))
        {
			Toolbar.Instance.ShowYesNoDialog ("Would you like to see more information about the diet before you start?", this.ShowDietInfoResult);
			// Flag cleared right after the dialog is shown, so the question appears once.
			SaveSystem.SetBool ("PromptForDietInfo", false);
		}

		ScrollingLocked = false;

		if(LocalUser.Instance.HasPro)
        {
			SearchField.gameObject.SetActive (true);
        }
    }

	void ShowDietInfoResult(int val)
    {
        if(val == 2)
        {
			Toolbar.Instance.PushTutorial ();
        }
    }

    /// <summary>
    /// Chooses a greeting from the rounded time away: 2 days uses the missed-day text, 1 day the
    /// next-day text, and under half a day with more than 10 minutes the standard text. Longer
    /// absences get nothing, and rounding means 1.6 days counts as 2.
    /// </summary>
    void GreetUser(TimeSpan lastSeenTimespan)
    {
        int numDays = (int)Math.Round(lastSeenTimespan.TotalDays);
        int numMins = (int)Math.Round(lastSeenTimespan.TotalMinutes);
        string data = string.Empty;

        if(numDays == 2)
        {
            if(Parse.ParseConfig.CurrentConfig.TryGetValue<string>("MissedDayGreeting", out data))
            {
                // Remote config holds several greetings separated by semicolons; Random.Range with
                // int bounds excludes the upper bound, so each index is valid. The missed-day text
                // can contain {0}, which is filled with the day count.
                string[] greetings = data.Split(';');
                int n = UnityEngine.Random.Range(0, greetings.Length);
                StartCoroutine (DisplayMessage (string.Format (greetings [n], numDays), 1f));
            }
            else
            {
				StartCoroutine (DisplayMessage ("Let's just pretend you were here yesterday, I won't tell.", 3f));
            }

			
        }
		else if(numDays == 1)
        {
            if (Parse.ParseConfig.CurrentConfig.TryGetValue<string>("NextDayGreeting", out data))
            {
                string[] greetings = data.Split(';');
                int n = UnityEngine.Random.Range(0, greetings.Length);
                StartCoroutine(DisplayMessage(greetings[n], 1f));
            }
            else
            {
                StartCoroutine(DisplayMessage("Welcome back, keep up the good work!", 2f));
            }

        }
		else if(numDays == 0 && numMins > 10)
        {
            if (Parse.ParseConfig.CurrentConfig.TryGetValue<string>("StandardGreeting", out data))
            {
                string[] greetings = data.Split(';');
                int n = UnityEngine.Random.Range(0, greetings.Length);
                StartCoroutine(DisplayMessage(greetings[n], 1f));
            }
            else
            {
                StartCoroutine(DisplayMessage("Hey!", 1f));
            }

        }
    }

	/// <summary>
	/// sender carries the new food itself. Quick items and foods arriving before a log is set are
	/// ignored; other foods get a button keyed as in LoadFoods, and the grid is re-sorted.
	/// </summary>
	void FoodDatabase_Instance_OnNewFood (object sender, EventArgs e)
	{
        if(Instance == null)
        {
            return;
        }

        if (sender == null)
        {
            Debug.LogError("New food was null!!");
            return;
        }

        if(!LocalUser.Instance.LogSet)
        {
            return;
        }

		var cf = sender as BaseFood;
        if(cf.ID.StartsWith("quick", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

		var newButton = Instantiate<FoodButton> (FoodButtonPrefab);
		newButton.LoadFood (cf);

		newButton.transform.SetParent (FoodGrid.transform);
		newButton.transform.localScale = Vector3.one;
		newButton.transform.localPosition = Vector3.zero;

        if(newButton.Food != null)
        {
            if(m_orderedButtons.ContainsKey(newButton.Food.DisplayName))
            {
                if (!m_orderedButtons.ContainsKey(newButton.Food.DisplayName + newButton.Food.ID))
                {
					m_orderedButtons.Add (newButton.Food.DisplayName + newButton.Food.ID, newButton);
				}
            }
            else
            {
				m_orderedButtons.Add (newButton.Food.DisplayName, newButton);
            }
        }

		Filter = Filter;
		SortGrid ();

	}

    /// <summary>
    /// Buttons are placed from sibling index 5 on, in key order, leaving the grid's first five
    /// children where they are.
    /// </summary>
    public void SortGrid()
    {
		var f = Filter;

		int counter = 5;
		foreach(var child in m_orderedButtons.Values)
        {
            if (child == null)
            {
                continue;
            }

			child.transform.SetSiblingIndex (counter);
            counter++;
        }
				
    }

	public void PlayHappyAnim()
    {
		PiggyAnimator.SetTrigger ("Happy");
    }

	public void PlayShakeAnim()
    {
		PiggyAnimator.SetTrigger ("Shake");
    }

    /// <summary>
    /// Meals are split into their component foods, each logged under a shared group tag; other
    /// foods are logged directly. The pig then plays the eating animation if still under goal, or
    /// shakes otherwise. Values animate to their new state, and on day 1 the first food eaten shows
    /// the tutorial once.
    /// </summary>
    public void EatFood(BaseFood food, float portion)
    {
        if(!(food is CustomFood))
        {
            var dict = new Dictionary<string, object>();
            dict.Add("Name", food.DisplayName);
            dict.Add(food.DisplayName, portion);
        }
        
		if(food is Meal)
        {
            var meal = food as Meal;
			// One more than the meal's current instance count, so each eating of the same meal
			// gets a distinct group, e.g. "3:" plus the meal ID for the third.
			int meals = LocalUser.Instance.CurrentLog.GroupInstanceCount (meal.ID) + 1;
			Debug.LogError ("Meal food count is " + meal.FoodCount);
            // Component portions describe the whole recipe, so each is scaled to one serving: a
            // 4-serving meal with 2 portions of an item, eaten at portion 1, logs 2 × 1 × 0.25 =
            // 0.5.
            var uniquePortion = (1f/meal.NumberOfServings);

			List<EatenFood> foods = meal.GetFoods ();
            for(int i = 0; i < foods.Count; i++)
            {
				EatenFood ef = foods [i];

				if(ef.Food == null)
                {
					continue;
                }

				var newFood = new EatenFood (ef.Food, ef.Portion * portion * uniquePortion);
				newFood.Group = meals + ":" + meal.ID;
				LocalUser.Instance.EatFood (newFood);
            }
        }
        else
        {
			LocalUser.Instance.EatFood (food, portion);
        }

		if(LocalUser.Instance.CaloriesEaten < LocalUser.Instance.CalorieGoal)
        {
			PiggyAnimator.SetTrigger ("Eating");
        }
        else
        {
			PlayShakeAnim ();
        }

		RefreshValues (true);
		if (LocalUser.DayCount == 1 && !SaveSystem.GetBool("SeenEatenTutorial", false))
		{
			SaveSystem.SetBool ("SeenEatenTutorial", true);
			Toolbar.Instance.TutorialPanel.gameObject.SetActive (true);
		}
	}

	/// <summary>
	/// Nothing is drawn while the object is inactive or before a log is set. Each bar gets its own
	/// UpdateValue coroutine from the number currently shown to the new remaining amount; the water
	/// meter and day labels are set at once.
	/// </summary>
	public void RefreshValues(bool animate)
	{
		if(gameObject.activeSelf == false)
        {
			return;
        }

        if (!LocalUser.Instance.LogSet)
        {
            return;
        }

        if (LocalUser.Instance.HasPro)
        {
            SearchField.gameObject.SetActive(true);
        }

        if (ProfileText != null && LocalUser.Instance.CurrentProfile != null)
        {
            ProfileText.text = LocalUser.Instance.CurrentProfile.Name;
        }

		StartCoroutine(UpdateValue(CalorieText, LocalUser.Instance.CaloriesLeft, CalorieBar, m_calorieStartHeight, LocalUser.Instance.CalorieGoal, RectTransform.Axis.Vertical, animate));
		StartCoroutine(UpdateValue(CarbText, LocalUser.Instance.CarbsLeft, CarbBar, m_carbStartWidth, LocalUser.Instance.CarbGoal, RectTransform.Axis.Horizontal, animate));
		StartCoroutine(UpdateValue(FatText, LocalUser.Instance.FatLeft, FatBar, m_fatStartWidth, LocalUser.Instance.FatGoal, RectTransform.Axis.Horizontal, animate));
		StartCoroutine(UpdateValue(ProteinText, LocalUser.Instance.ProteinLeft, ProteinBar, m_proteinStartWidth, LocalUser.Instance.ProteinGoal, RectTransform.Axis.Horizontal, animate));

        var drank = LocalUser.Instance.CurrentLog.WaterDrankCups;
        var total = LocalUser.Instance.WaterGoalCups;
        // Water fill is the drunk-to-goal ratio clamped to 0–1 and applied to the parent's height,
        // so drinking past the goal shows an exactly full meter.
        var clamped = Mathf.Clamp(drank / total, 0f, 1f);

        var parentHeight = (WaterMeter.parent as RectTransform).rect.height;
		var drankHeight = parentHeight * clamped;

		WaterMeter.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, drankHeight);

		DayText.text = "Day " + LocalUser.Instance.CurrentLog.Day.ToString();
		DateField.text = LocalUser.Instance.CurrentLog.LogDate.ToShortDateString();
        
		// The bank label must hold an integer, since its number is the starting point for the
		// animation.
		int currentBank = int.Parse(BankText.text);
		int calculatedBank = LocalUser.Instance.CaloriesInBank;

		// On the latest day, calories over goal come out of the bank: a bank of 300 with -120 left
		// shows 180. Past days show the stored bank.
		if(LocalUser.Instance.CurrentLog.Day == LocalUser.DayCount && LocalUser.Instance.CaloriesLeft < 0)
        {
			calculatedBank = LocalUser.Instance.CaloriesInBank + LocalUser.Instance.CaloriesLeft;
        }

		if (animate)
		{
			StartCoroutine (AnimateNumbers (BankText, currentBank, calculatedBank, 2));
		}
		else
		{
			BankText.text = calculatedBank.ToString ();
		}

		// A red date marks a past day being viewed.
		if(LocalUser.DayCount != LocalUser.Instance.CurrentLog.Day)
        {
			DateField.color = Color.red;
        }
		else
		{
			DateField.color = Color.white;
		}

		LocalUser.Instance.TriggerFoodUpdate ();

        if(ExerciseIcon != null)
        {
			ExerciseIcon.gameObject.SetActive (LocalUser.Instance.CurrentLog.CaloriesBurned > 0);
		}
	}

	/// <summary>
	/// Steps by increment each frame until within one increment of the target, then snaps to it:
	/// 100 to 95 by 2 shows 98, 96, then 95.
	/// </summary>
	IEnumerator AnimateNumbers(Text destination, int startVal, int endVal, int increment)
	{
		int val = startVal;
		while(System.Math.Abs(val - endVal) > increment)
		{
			if(val > endVal)
			{
				val -= increment;
			}
			else if(val < endVal)
			{
				val += increment;
			}

			destination.text = val.ToString ();
			yield return null;
		}

		val = endVal;
		destination.text = val.ToString ();
	}

	/// <summary>
	/// Setting a category, "favorites", or empty for all shows the matching tracked buttons and
	/// hides the rest. Foods in the user's hidden list stay hidden under every filter, and setting
	/// the current value again does nothing.
	/// </summary>
	public string Filter
	{
		set
		{
			if(m_filter == value)
			{
				return;
			}

			m_filter = value;
			// For "favorites" this holds the favorite IDs, so buttons match by ID instead of
			// category; for other filters it stays empty.
			var listHack = new List<string> (); // 100% hax

			if (m_filter == "favorites")
			{
				listHack.AddRange(LocalUser.Instance.Favorites);
			}

            var hiddenWords = LocalUser.Instance.HiddenFoods;

			foreach(var fb in m_orderedButtons.Values)
            {
                if(fb == null)
                {
                    continue;
                }
                else if(fb != null && fb.Food != null && hiddenWords.Contains(fb.ID))
                {
					fb.gameObject.SetActive (false);
                }
				else if(fb != null && fb.Food != null)
                { 
					fb.gameObject.SetActive ((m_filter == string.Empty || fb.Food.Category == m_filter || listHack.Contains(fb.Food.ID)));
				}

                if(fb != null)
                {
					fb.UpdateColors ();
                }
			}

            // Jumps back to the top unless a food preview is open, so an open preview isn't
            // scrolled away.
            if(!FoodButton.PreviewOpen)
            {
				GridScrollRect.verticalNormalizedPosition = 1f;
            }

			// Changing cellSize and restoring it makes the GridLayoutGroup mark its layout dirty,
			// so the grid re-lays out around the buttons whose active state just changed.
			var size = FoodGrid.cellSize;
			FoodGrid.cellSize = new Vector2 (FoodGrid.cellSize.x + 1, FoodGrid.cellSize.y);
			FoodGrid.cellSize = size;
		}
		get
		{
			return m_filter;
		}
	}

	/// <summary>
	/// Counts the label from its current number to the new one in steps of 5, resizing the bar to
	/// the fraction of fullValue at each step. When animate is false the loop runs to the end in
	/// one frame, and a label that doesn't parse starts from 0.
	/// </summary>
	IEnumerator UpdateValue(Text txt, int newTextValue, RectTransform bar, float barHeight, float fullValue, RectTransform.Axis axis, bool animate)
	{
		int curValue = 0;
		int.TryParse(txt.text, out curValue);

		if(curValue == newTextValue)
		{
			yield break;
		}

		bool countDown = true;
        try
        {
            // Direction is chosen by size, not sign: from 100 to 87 it counts down 95, 90, 85, and
            // the overshoot is clamped to 87.
            countDown = Mathf.Abs(curValue) > Mathf.Abs(newTextValue);
        }
        catch(Exception e)
        {
            Debug.LogError("ERROR! curValue is " + curValue + " newVal = " + newTextValue);
            Debug.LogError(e.ToString());
        }

		while(curValue != newTextValue)
		{
			if(countDown)
			{
				curValue -= 5;
			}
			else
			{
				curValue += 5;
			}

			if(countDown && curValue < newTextValue)
			{
				curValue = newTextValue;
			}
			else if(!countDown && curValue > newTextValue)
			{
				curValue = newTextValue;
			}

			txt.text = curValue.ToString ();
			// curValue is divided as a float by fullValue; UpdateBar clamps the fraction, so a
			// negative remainder gives an empty bar and more than the goal a full one.
			UpdateBar (bar, barHeight, curValue / fullValue, axis);

			if (animate)
			{
				yield return null;
			}
		}
	}

	public void UpdateBar(RectTransform bar, float startHeight, float percent, RectTransform.Axis axis)
	{
		percent = Mathf.Clamp (percent, 0f, 1f);

		float result = (startHeight * percent);
		bar.SetSizeWithCurrentAnchors(axis, result);
	}

	#endregion

	public float Portion { get; set; }



	/// <summary>
	/// Messages queue: each waits until no other is shown. Fading in and out each reach full change
	/// after 0.45 s of Lerp, but each loop runs a full second because Lerp clamps t at 1, holding
	/// the end alpha for the rest.
	/// </summary>
	public IEnumerator DisplayMessage(string message, float displayTime)
	{
		while(m_displaying)
		{
			yield return null;
		}

		m_displaying = true;
		DisplayMessageText.text = message;

		// A zero display time sets the text and ends without fading, leaving m_displaying set
		// until OnDisable clears it.
		if(displayTime < float.Epsilon)
		{
			yield break;
		}

		DisplayMessageText.canvasRenderer.SetAlpha (0f);
		const float messageFadeTime = 0.45f;

		float time = 0f;

		while(time < 1f)
		{
			float alpha = Mathf.Lerp (0f, 1f, time/messageFadeTime);
			DisplayMessageText.canvasRenderer.SetAlpha (alpha);
			time += Time.deltaTime;
			yield return null;
		}

		yield return new WaitForSeconds (displayTime);

		time = 0f;

		while(time < 1f)
		{
			float alpha = Mathf.Lerp (1f, 0f, time/messageFadeTime);
			DisplayMessageText.canvasRenderer.SetAlpha (alpha);
			time += Time.deltaTime;
			yield return null;
		}

		m_displaying = false;
	}

	/// <summary>
	/// While the user is still marked Virgin it retries every second. All scheduled notifications
	/// are cancelled first, so calling this again replaces reminders rather than adding to them.
	/// </summary>
	void ManageReminders()
	{
		if(LocalUser.Instance.Virgin)
		{
			Invoke ("ManageReminders", 1f);
			return;
		}
		BelmelorNative.Instance.LocalNotificationsCancelAll ();
		int hour = DateTime.Now.Hour;

		if(LocalUser.Instance.RemindDinner)
		{
			DateTime remindTime = DateTime.Today;

			// From 19:00 on, the 21:00 dinner reminder goes to tomorrow; at 20:00 it is set for
			// 21:00 the next day.
			if(hour >= 19)
            {
				remindTime = DateTime.Today.AddDays (1);
            }

			remindTime = remindTime.AddHours (21);
            // The wording depends on whether the user was seen within the last day.
            if(LocalUser.Instance.TimeSinceLastUse.Days < 1)
            {
                ScheduleReminder(remindTime, "Did you enter all of your food today?");
            }
            else
            {
                ScheduleReminder(remindTime, "Friendly reminder to track your dinner calories today.");
            }
		}

		if(LocalUser.Instance.RemindLunch)
        {
			DateTime remindTime = DateTime.Today;

			// Lunch is at 14:00 today before 11:00, otherwise tomorrow.
			if(hour >= 11)
            {
				remindTime = DateTime.Today.AddDays (1);
            }

			remindTime = remindTime.AddHours (14);
			ScheduleReminder (remindTime, "Here's lunchtime reminder to keep track of your food.");
        }

		if(LocalUser.Instance.RemindBreakfast)
        {
			// Breakfast is always set for tomorrow at 10:00.
			DateTime remindTime = DateTime.Today.AddDays(1);
			remindTime = remindTime.AddHours (10);
			ScheduleReminder (remindTime, "Start your day right and remember to track what you eat!");
        }

		if(LocalUser.Instance.RemindSnack)
        {
			DateTime remindTime = DateTime.Today;

			// Snack is at 16:00 today only when the current hour is 0 or 1; from 02:00 on it goes
			// to tomorrow.
			if(hour >= 2)
            {
				remindTime = DateTime.Today.AddDays (1);
            }

			remindTime = remindTime.AddHours (16);
			ScheduleReminder (remindTime, "Did you have any snacks today?");
        }

		// Two reminders at 18:00, three and seven days out; since every run cancels and
		// reschedules, they move forward each time this runs.
		DateTime missMeTime = DateTime.Today.AddDays (3).AddHours (18);
		ScheduleReminder (missMeTime, "We miss you! Build good habits, achieve your goals!");

		DateTime missMeTime2 = DateTime.Today.AddDays (7).AddHours (18);
		ScheduleReminder (missMeTime2, "Haven't seen you in a week! Miss you. :(");
	}

	/// <summary>
	/// Converts the absolute time into a delay from now; nothing is scheduled when the product is
	/// named "Fasting".
	/// </summary>
	void ScheduleReminder(DateTime time, string message)
	{
        if(Application.productName != "Fasting")
        {
			BelmelorNative.Instance.LocalNotificationSend(time.Subtract(DateTime.Now), "Reminder" , message );
        }

    }

	public void UnlockClicked()
	{
		Toolbar.Instance.PushIAPMenu ();
	}

	public void PushCustomFoods()
	{
		Toolbar.Instance.PushCustomFood ();
	}

    /// <summary>
    /// If an older day is on screen, it offers to jump to the latest; otherwise it offers to start
    /// the next day. That offer mentions banking when calories remain and CaloriePercent is below
    /// 0.5.
    /// </summary>
    public void ForceNewDay()
    {
        if(LocalUser.Instance.CurrentLog.Day != LocalUser.DayCount)
        {
            string message = "Are you ready to view today's food (Day " + LocalUser.DayCount + ")?";

			Toolbar.Instance.ShowYesNoDialog(message, MoveToTodayCallback);
        }
        else
        {
			string message = "Are you ready to start day " + (LocalUser.DayCount + 1).ToString () + "?";
			if (LocalUser.Instance.CaloriesLeft > 0 && LocalUser.Instance.CaloriePercent < .5f)
            {
				message += "\r\n\r\nYou'll bank " + LocalUser.Instance.CaloriesLeft + " calories.";
            }
			Toolbar.Instance.ShowYesNoDialog (message, NewDayCallback);
        }
    }

	/// <summary>
	/// Only a confirming answer (2) advances the day.
	/// </summary>
	void NewDayCallback(int value)
	{
		if(value != 2)
        {
			return;
        }

        LocalUser.Instance.NewDay();
        RefreshValues(false);
	}

	/// <summary>
	/// Creates amount new logs one by one: waits for each to register, fills it with random foods
	/// until it holds 10 entries, and waits for it to finish syncing. At the end the latest log
	/// becomes current.
	/// </summary>
	IEnumerator SimulateDays(int amount)
	{
		IsLoading = true;
		LoadingMessage = "Creating Days";
		var foods = FoodDatabase.Instance.GetAll ();

		for (int i = 1; i <= amount; i++)
		{
			LoadingMessage = "Creating Day " + (LocalUser.DayCount + 1);
			var newLog = FoodLogManager.Instance.CreateLog (LocalUser.DayCount + 1);

			// Foods are added only after the log is registered.
			while (!newLog.Registered)
			{
				yield return null;
			}

			while (newLog.FoodToday.Count < 10)
			{
				var rnd = UnityEngine.Random.Range (0, newLog.FoodCount);

				var food = foods [rnd];
				if (food != null)
				{
					newLog.AddFood (new EatenFood (food));
				}
			}

			newLog.Dirty = true;

			// Waiting for the sync keeps the logs created strictly one at a time.
			while (newLog.Dirty || newLog.Syncing)
			{
				yield return null;
			}
		}

		IsLoading = false;
		LocalUser.Instance.CurrentLog = FoodLogManager.Instance.GetLog (LocalUser.DayCount);
		RefreshValues (false);
	}


	/// <summary>
	/// Loads the log numbered by the log count, the latest one; if it can't be found, the UI
	/// reboots.
	/// </summary>
	void MoveToTodayCallback(int value)
    {
        if(value == 2)
        {
			IsLoading = true;
			LoadingMessage = "Retrieving Log...";
			var log = FoodLogManager.Instance.GetLog (FoodLogManager.Instance.GetLogCount ());
			if(log == null)
            {
				IsLoading = false;
                UIManager.Reboot();
				return;
            }

			Debug.LogError ("Found log for day " + log.Day + " id is " + log.ServerID);

			LocalUser.Instance.CurrentLog = log;
            RefreshValues(false);

			IsLoading = false;
		}
    }

    /// <summary>
    /// Per frame, updates the sync label. It shows offline text when the server connection is down,
    /// distinguishing no device network; otherwise the label is active only while the current log
    /// syncs, with trailing dots.
    /// </summary>
    void Update()
	{
        if(SyncIndicator != null && LocalUser.Instance != null && LocalUser.Instance.LogSet)
        {
            if(!ConnectionMonitor.IsOnline)
            {
                if(Application.internetReachability == NetworkReachability.NotReachable)
                {
					SyncIndicator.text = "Working Offline";
                }
                else
                {
					SyncIndicator.text = "Sync Not Available";
                }
                return;
            }

            bool syncing = LocalUser.Instance.CurrentLog.Syncing;
			SyncIndicator.gameObject.SetActive (syncing);

            if(syncing)
            {
                SaveSystem.SetBool("HasResetThisSession", false);

                if (LocalUser.Instance.CurrentLog.Syncing)
                {
                    SyncIndicator.text = "Syncing Data";
                }

                // The label is rebuilt each frame as "Syncing Data" plus m_dotCount dots; the
                // count rises every half second and wraps after 3, cycling 0–3 dots.
                for (int i = 0; i < m_dotCount; i++)
                {
					SyncIndicator.text += ".";
                }

                m_dotDelay += Time.deltaTime;

                if(m_dotDelay > 0.5f)
                {
                    m_dotCount++;
                    m_dotDelay = 0f;
                }

                if(m_dotCount > 3)
                {
                    m_dotCount = 0;
                }
            }
            else if(!LocalUser.Instance.CurrentLog.Registered)
            {
				SyncIndicator.text = "Not Linked";
			}
        }
	}

	/// <summary>
	/// Clears any category first, then shows tracked buttons whose label contains the text,
	/// ignoring case. An empty string is contained in every label, so clearing the box shows every
	/// tracked button and re-sorts.
	/// </summary>
	public void UpdateSearch()
	{
		Filter = string.Empty;

		string search = SearchField.text.ToLower ();

		foreach (var button in m_orderedButtons.Values)
		{
			if(button == null)
			{
				Debug.LogError ("BUTTON WAS NULL!!!");
				continue;
			}
			
			string name = button.DisplayName.text.ToLower();
			bool match = name.Contains(search);
			button.gameObject.SetActive (match);
		}

		m_clearTextButton.gameObject.SetActive (search.Length > 0);
		GridScrollRect.verticalNormalizedPosition = 1f;

        if(search == string.Empty)
        {
			SortGrid ();
        }
	}

	/// <summary>
	/// Matches as UpdateSearch does, but if nothing in the grid matches, a web search starts and
	/// the box is cleared.
	/// </summary>
	public void SearchComplete()
	{
		Filter = string.Empty;

		string search = SearchField.text.ToLower ();

		bool match = false;
		foreach (var button in m_orderedButtons.Values)
		{
			if(button == null)
			{
				Debug.LogError ("BUTTON WAS NULL!!!");
				continue;
			}

			string name = button.DisplayName.text.ToLower();
			bool sub = name.Contains(search);
			button.gameObject.SetActive (sub);

			if(sub)
            {
				match = true;
            }
		}

        if(!match)
        {
			// StartCoroutine runs RunWebSearch up to its first yield right now. If the keyboard is
			// already hidden, the query is read before the field is cleared; if it is still
			// visible, the later check sees an empty field and no request is made.
			StartCoroutine (RunWebSearch ());
			SearchField.text = string.Empty;
        }

		m_clearTextButton.gameObject.SetActive (search.Length > 0);
		GridScrollRect.verticalNormalizedPosition = 1f;
	}

    /// <summary>
    /// Locked means the grid's ScrollRect is disabled.
    /// </summary>
    public bool ScrollingLocked
    {
		get
        {
			return !GridScrollRect.enabled;
        }
		set
        {
			GridScrollRect.enabled = !value;
        }
    }

	/// <summary>
	/// m_searching blocks overlapping lookups; the field is read only after the on-screen keyboard
	/// has closed.
	/// </summary>
	public IEnumerator RunWebSearch()
	{
		if(m_searching)
        {
			yield break;
        }

		m_searching = true;

		while(TouchScreenKeyboard.visible)
		{
			yield return null;
		}

		if(SearchField.text == string.Empty)
		{
			m_searching = false;
			yield break;
		}
		yield return FindFoodValues (SearchField.text);
		m_searching = false;
	}

	/// <summary>
	/// Requests up to 10 matches from a nutrition search web API, with the name URL-escaped. Each
	/// hit's fields become a new CustomFood with a fresh GUID, and the list is offered in a popup.
	/// A transport error only logs; unparsable JSON also returns the UI to its default screen.
	/// </summary>
	IEnumerator FindFoodValues(string name)
	{

		string url = string.Format("https://api.nutritionix.com/v1_1/search/{0}?results=0%3A10&fields=item_name%2Cnf_calories%2Cnf_total_carbohydrate%2Cnf_protein%2Cnf_total_fat%2Cnf_dietary_fiber%2Cnf_serving_size_qty%2Cnf_serving_size_unit%2Citem_id&appId=YOUR_APP_ID&appKey=YOUR_APP_KEY", UnityEngine.WWW.EscapeURL(name));
		
		var w = new UnityEngine.WWW(url);

		yield return w;
		
		if(w.error != null && w.error != string.Empty && w.error.Length > 0)
        {
			UnityEngine.Debug.LogError("Nutritionix Error: " + w.error);
			yield break;
        }

		var parsedData = JSON.Parse (w.text) as JSONClass;
		if(parsedData == null)
        {
			UnityEngine.Debug.LogError("Parsing data error!!");
			UnityEngine.Debug.LogError(w.text);
			PopToDefault();
			yield break;
        }

		var results = new List<BaseFood>();

		// The hits arrive as an array among the top-level children; a hit without a "fields"
		// object is skipped.
		foreach(var child in parsedData.Childs)
        {
			if(child is JSONArray)
            {
				var hits = child as JSONArray;

                foreach(JSONClass hit in hits.Childs)
                {
                    var fields = hit["fields"] as JSONClass;
                    if (fields == null)
                    {
                        continue;
					}
						


					var newFood = new CustomFood ();
					newFood.ID = Guid.NewGuid().ToString();
					newFood.DisplayName = BarcodeScanner.HtmlDecode (fields ["item_name"]);
					newFood.Calories = (int)fields ["nf_calories"].AsFloat;
					newFood.Fat = fields ["nf_total_fat"].AsFloat;
					newFood.Carbs = fields ["nf_total_carbohydrate"].AsFloat;
					newFood.Fiber = fields["nf_dietary_fiber"].AsFloat;
					newFood.Protein = fields ["nf_protein"].AsFloat;

                    newFood.ServingSizeWeight = fields["nf_serving_size_qty"].AsFloat;
                    newFood.ServingSizeLabelWeight = fields["nf_serving_size_unit"].Value;

                    // Missing calories are computed at 9 per gram of fat and 4 per gram of protein
                    // and net carbs: fat 10, protein 20, carbs 30, fiber 5 gives 90 + 80 + 100 =
                    // 270.
                    if (newFood.Calories == 0)
                    {
                        newFood.Calories = (int)(newFood.Fat * 9f + newFood.Protein * 4f + (newFood.Carbs - newFood.Fiber) * 4f);
                    }

					results.Add (newFood);
				}
            }
        }

        if(results.Count > 0)
        {
            Popup popup = Toolbar.Instance.PushPopup("We found " + results.Count + " extra results. Would you like to view them?", "Results Found!");
            // Choosing "View Results" (2) opens the verify window with the list, which the lambda
            // captures.
            popup.Setup("Ignore", "View Results", (int value) => 
            {
                if (value == 2)
                {
                    var vnw = Toolbar.Instance.PushVerifyNutritionWindow();
                    vnw.LoadResults(results);
                }
            });
        }
	}

    /// <summary>
    /// A food with macros but zero calories goes to the nutrition editor. Any other food is
    /// registered as a custom food, and CustomFoodRegistered logs one portion once registration
    /// finishes.
    /// </summary>
    void PickItemResults(object result)
    {
        if(result == null)
        {
            return;
        }

        ClearFilter();

        CustomFood food = result as CustomFood;
        if(food.Fat > 0 || food.Carbs > 0 || food.Protein > 0)
        {
            if(food.Calories == 0)
            {
                var editor = Toolbar.Instance.PushNutritionEditor();
                editor.EditedFood = food;
            }
            else
            {
                Toolbar.Instance.ShowMessage(food.DisplayName + " added to My Foods as a Custom Food.", "OK");
                food.Register(CustomFoodRegistered);
            }
        }
        else
        {
            Toolbar.Instance.ShowMessage(food.DisplayName + " added to My Foods as a Custom Food.", "OK");
            food.Register(CustomFoodRegistered);
        }
    }

    /// <summary>
    /// On success the food is added to the database before one serving of it is eaten.
    /// </summary>
    private void CustomFoodRegistered(SyncObject obj, bool failed)
    {
        if(failed)
        {
            Toolbar.Instance.ShowMessage("There was an error creating this food. Please try again or if problems persist contact support.", "OK");
            return;
        }

		CustomFood food = obj as CustomFood;
        FoodDatabase.Instance.AddObject(food);

		EatFood(food, 1f);
    }

    public void ModifyBank()
	{
		var popup = Manager.Push (Toolbar.Instance.NumericPopupPrefab) as NumericPopup;
		popup.IncrementAmount = 1f;
		// A Max of 0 leaves the popup without an upper limit, so the range is -9999 and up; the
		// current bank is the starting value.
		popup.Max = 0;
        popup.Min = -9999;
		popup.StartingValue = LocalUser.Instance.CaloriesInBank;
		popup.Message = "Modify Banked Calories";
		popup.OnClosedCallback = BankModified;
	}

	/// <summary>
	/// Overwrites the bank with the popup's value and redraws.
	/// </summary>
	void BankModified(int value)
    {
		LocalUser.Instance.CaloriesInBank = value;
		RefreshValues (false);
    }

	/// <summary>
	/// Selects all text in the search box.
	/// </summary>
	public void HighlightFilter()
    {
		SearchField.selectionAnchorPosition = 0;
		SearchField.selectionFocusPosition = SearchField.text.Length;
    }

	public void ClearFilter()
	{
		SearchField.text = string.Empty;
		Filter = string.Empty;
	}

	/// <summary>
	/// Checks Pro, then network, then camera permission; each failure shows a message and stops.
	/// Once the scanner opens, this window fades out, and OnUnsupressed fades it back in.
	/// </summary>
	public void ScanBarcode()
    {
        if(!LocalUser.Instance.HasPro)
        {
			Toolbar.Instance.ShowYesNoDialog ("Our barcode scanner is only available to Pro members. Visit the upgrade page?", this.ShouldUpgradeResult);
			return;
        }
         if(Application.internetReachability == NetworkReachability.NotReachable)
        {
			Toolbar.Instance.ShowMessage ("The barcode scanner only works when you are connected to the internet. Please connect and try again.", "OK");
			return;
        }

        if(!BelmelorNative.Instance.PermissionIsGranted(BelmelorNative.Permissions.CameraPermission))
        {
			Toolbar.Instance.ShowMessage ("The barcode scanner only works with camera permissions enabled. Please go into Settings then tap Apps and allow access.", "OK");
			BelmelorNative.Instance.RequestCameraPermission ();
			return;
		}

		Toolbar.Instance.PushBarcodeScanner ();

		var ac = GetComponent<AlphaControl> ();
		if(ac)
        {
			ac.FadeOut ();
        }
    }

	void ShouldUpgradeResult(int val)
    {
		if (val == 2)
		{
			Toolbar.Instance.PushIAPMenu ();
		}
	}

	public void OpenExercise()
    {
		Application.OpenURL ("ssWorkout://open");
    }

	void PortionUpDown_OnValueChanged (object sender, EventArgs e)
	{
		
	}

	/// <summary>
	/// Runs only while the day panel is collapsed to 0 width, so a repeat call doesn't restart the
	/// animation; the profile panel grows only in the "Macros" app.
	/// </summary>
	public void ExpandInfoPanels()
    {
		
		if(DayPanel.rect.width > 0)
        {
            return;
        }

		StartCoroutine( AnimateTransform (DayPanel, m_infoPanelWidth, RectTransform.Axis.Horizontal, 1f));

        if(ProfilePanel && UIManager.AppID == "Macros")
        {
			StartCoroutine( AnimateTransform (ProfilePanel, m_profileHeight, RectTransform.Axis.Vertical, 1f));
        }
    }

	//Animates a transform's size using Lerp
	//Takes an axis because our HUD has width animations and height animations
	public IEnumerator AnimateTransform (RectTransform xform, float newValue, RectTransform.Axis axis, float time)
	{
		float startValue = 0;
		if(axis == RectTransform.Axis.Horizontal)
		{
			startValue = xform.rect.width;
		}
		else
		{
			startValue = xform.rect.height;
		}

		float t = 0f;
		while(t < 1f)
		{
			float val = Mathf.Lerp (startValue, newValue, t);
			xform.SetSizeWithCurrentAnchors (axis, val);
			// t advances by deltaTime divided by time, so the resize takes about time seconds; the
			// final set after the loop lands exactly on newValue.
			t += Time.deltaTime * (1f / time);
			yield return null;
		}
		xform.SetSizeWithCurrentAnchors (axis, newValue);
	}

    /// <summary>
    /// Needs at least two profiles; otherwise it explains the feature. Profiles with empty names
    /// are left out, and only the first listed one is passed true.
    /// </summary>
    public void PromptForProfile()
    {
        if(LocalUser.Instance.NutritionProfiles == null || LocalUser.Instance.NutritionProfiles.Length <= 1)
        {
			Toolbar.Instance.ShowMessage ("Nutrition profiles let you have a different set of goals on different days. Add more in Settings.", "OK");
            return;
        }

        var popup = Toolbar.Instance.PushSelectionPopup("Choose a nutrition profile..");
        var profiles = LocalUser.Instance.NutritionProfiles;
        popup.ItemSelectedCallback = ProfileSelected;
        bool first = true;
        foreach(var p in profiles)
        {
            if(p.Name == string.Empty)
            {
                continue;
            }

			popup.AddData (p.Name, p, first);
            first = false;
        }
    }

    /// <summary>
    /// A null selection means making a new profile.
    /// </summary>
    private void ProfileSelected(object data)
    {
        if(data == null)
        {
            CreateNewProfile();
            return;
        }

        LocalUser.Instance.SetProfile(data as NutritionProfile);
        RefreshValues(false);
    }

    private void CreateNewProfile()
    {
        Toolbar.Instance.PushStringPopup("Enter Profile Name").OnClosedCallback = NewProfileSet;
    }

    /// <summary>
    /// A taken name re-opens the prompt with the same callback until a new name is given. The new
    /// profile copies the current goals and becomes active.
    /// </summary>
    private void NewProfileSet(string name)
    {
        var profiles = LocalUser.Instance.NutritionProfiles;

        foreach(var p in profiles)
        {
            if (name == p.Name)
            {
                Toolbar.Instance.PushStringPopup("That name already exists. Please pick a new one.").OnClosedCallback = NewProfileSet;
                return;
            }
        }

        NutritionProfile np = new NutritionProfile();
        np.Name = name;
        np.CalorieGoal = LocalUser.Instance.CalorieGoal;
        np.CarbGoal = LocalUser.Instance.CarbGoal;
        np.FatGoal = LocalUser.Instance.FatGoal;
        np.ProteinGoal = LocalUser.Instance.ProteinGoal;

        LocalUser.Instance.AddProfile(np);

        LocalUser.Instance.SetProfile(np);
    }

    /// <summary>
    /// After confirmation, stamps the end time in UTC, marks the fast inactive, shows the loader
    /// and lets SaveCheck save it.
    /// </summary>
    public void EndFast()
    {
		if(LocalUser.Instance.CurrentFast != null && LocalUser.Instance.CurrentFast.FastActive)
        {
			Toolbar.Instance.ShowYesNoDialog ("End your current fast?", (int value)=>
            {
                if(value == 2)
                {
					var f = LocalUser.Instance.CurrentFast;
					f.Set ("EndDate", DateTime.UtcNow);
					f.FastActive = false;

					StartCoroutine(SaveCheck());
					IsLoading = true;
					LoadingMessage = "Saving fast...";
				}
			}, "Fast in Progress");
		}
    }

    /// <summary>
    /// Waits 0.1 s before marking the fast dirty and another 0.75 s before clearing the loader. It
    /// then drops the current fast, so EndOfFastCheck hides the banner.
    /// </summary>
    private IEnumerator SaveCheck()
    {
		yield return new WaitForSeconds (.1f);
		LocalUser.Instance.CurrentFast.Dirty = true;

        yield return new WaitForSeconds(.75f);

		IsLoading = false;
		Toolbar.Instance.ShowMessage ("Your Fast has ended, happy feasting!", "OK");
		LocalUser.Instance.CurrentFast = null; //End fasting
		Instance.EndOfFastCheck ();
    }
}
