/*
 * Displays one day's food log as a grid of food, meal and water buttons. The buttons sit under
 * breakfast, lunch, snack and dinner headers, with totals for each section, a fasting note and a
 * daily summary. The navigation handlers change LocalUser.Instance.CurrentLog and then call
 * Refresh, which rebuilds the whole grid from that log and the user's eaten foods. Grouped foods
 * are keyed by strings of an integer, a colon and a server ID, which are resolved through
 * FoodDatabase into Meal objects. Other handlers start meal creation, weight entry and date
 * picking, delete the latest day, and limit selfies for users without Lite.
 */
using UnityEngine;
using UnityEngine.UI;
using Parse;
using UnityEngine.Analytics;
using System;
using System.Collections.Generic;

public class FoodLogWindow : UIState
{
    public EatenFoodButton FoodButtonPrefab;
    public MealButton MealButtonPrefab;
    /// <summary>
    /// Group keys from today's food that resolve to a Meal. RefreshFood rebuilds this list on each
    /// pass, and AddFoodsToLabel reads it to decide which meal buttons to create.
    /// </summary>
    public List<string> Meals = new List<string>();
    /// <summary>
    /// ImportedCalories, CalorieMessage, FastedMessage and the four headers are permanent children
    /// of FoodGrid, so RefreshFood skips them when it clears the grid.
    /// </summary>
    public GameObject ImportedCalories;
    public GameObject CalorieMessage;
    public GameObject FastedMessage;

    /// <summary>
    /// Each section has a header, a totals text and a backer rectangle. AddFoodsToLabel resizes the
    /// backer to fit the number of buttons in that section.
    /// </summary>
    public GameObject BreakfastHeader;
    public Text BreakfastInfoText;
    public RectTransform BreakfastBacker;

    public GameObject LunchHeader;
    public Text LunchInfoText;
    public RectTransform LunchBacker;

    public GameObject SnackHeader;
    public Text SnackInfoText;
    public RectTransform SnackBacker;

    public GameObject DinnerHeader;
    public Text DinnerInfoText;
    public RectTransform DinnerBacker;

    /// <summary>
    /// The first child of FoodGrid at Awake. It is never destroyed on refresh, and it is moved to
    /// the end of the grid after all sections are built.
    /// </summary>
    Transform m_createMealButton;

    public Button PrevDayButton;
    public RectTransform FoodGrid;
    public Text CurrentDayText;
    public Text CurrentDateText;
    public Text SummaryText;
    public GameObject NoFoodMessage;
    public Button DeleteButton;

    /// <summary>
    /// Format template read from SummaryText at Awake. It is filled with calories, carbs, fat and
    /// protein as arguments 0 to 3.
    /// </summary>
    string m_formattableSummary = string.Empty;
    /// <summary>
    /// The breakfast backer's starting height and y position, used as the baseline when resizing
    /// all four backers.
    /// </summary>
    float m_OriginalBackerSizeY;
    float m_OriginalBackerPosY;

    int m_waitingOnDay;

    protected override void Awake()
    {
        base.Awake();

        // Captured before any refresh resizes the backer, so later sizes are always computed from
        // the untouched layout.
        m_OriginalBackerSizeY = BreakfastBacker.sizeDelta.y;
        m_OriginalBackerPosY = BreakfastBacker.anchoredPosition.y;
        Debug.LogError(m_OriginalBackerPosY + " vs " + BreakfastBacker.sizeDelta.y);

        // The authored text is kept as the template, because after the first refresh SummaryText
        // holds the filled string.
        m_formattableSummary = SummaryText.text;

        m_createMealButton = FoodGrid.transform.GetChild(0);
    }

    /// <summary>
    /// When the app resumes and this window isn't suppressed, it pops back to the default state.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        if (!paused && !Supressed)
        {
            PopToDefault();
        }
    }

    /// <summary>
    /// Runs each time the window becomes visible again. Without a current log it falls back to the
    /// default state; otherwise it hides the banner ad while this screen shows and rebuilds the
    /// view.
    /// </summary>
    protected override void OnUnsupressed()
    {
        base.OnUnsupressed();

        if (LocalUser.Instance == null || LocalUser.Instance.CurrentLog == null)
        {
            PopToDefault();
            return;
        }

        BelmelorNative.Instance.AdsHideBanner();

        // Day 1 has no earlier log, so the back button is disabled there.
        if (LocalUser.Instance.CurrentLog.Day == 1)
        {
            PrevDayButton.interactable = false;
        }else{
            PrevDayButton.interactable = true;
        }

        // Refresh every time we come back to this screen
        Refresh();
        UpdateWeight();
    }

    protected override void OnSupression()
    {
        base.OnSupression();
        BelmelorNative.Instance.AdsShowBanner();
    }

    /// <summary>
    /// Moves one day ahead. On the latest day it asks whether to start a new day instead, since no
    /// later log exists yet.
    /// </summary>
    public void DateForward()
    {
        // A current day past DayCount is only logged, and nothing changes.
        if (LocalUser.Instance.CurrentLog.Day > LocalUser.DayCount)
        {
            Debug.LogError("Current day is " + LocalUser.Instance.CurrentLog.Day + " which is more than " + LocalUser.DayCount);
            return;
        }
        if (LocalUser.Instance.CurrentLog.Day == LocalUser.DayCount)
        {
            Toolbar.Instance.ShowYesNoDialog("Complete today and move to day " + (LocalUser.DayCount + 1) + "?", NextDayResult);
        }
        else
        {
            ChangeDay(LocalUser.Instance.CurrentLog.Day + 1);
            // Any day reached by moving forward is at least day 2, so going back becomes possible.
            PrevDayButton.interactable = true;
        }
    }

    void NextDayResult(int val)
    {
        // Starts the next day only when the dialog reports 2. Refresh then redraws from whatever
        // log is now current.
        if (val == 2)
        {
            LocalUser.Instance.NewDay();
            PrevDayButton.interactable = true;
            Refresh();
        }
    }

    public void DateBackward()
    {
        if(LocalUser.Instance.CurrentLog.Day == 1){
         return;
        }
        ChangeDay(LocalUser.Instance.CurrentLog.Day - 1);

        // Recomputed from the log actually loaded, because ChangeDay leaves the current log
        // untouched when the lookup fails.
        PrevDayButton.interactable = LocalUser.Instance.CurrentLog.Day > 1;
    }

    void ChangeDay(int day)
    {
        // Only a successful lookup switches CurrentLog and refreshes; otherwise the user sees an
        // error and stays on the same day.
        DayLog dl = FoodLogManager.Instance.GetLog(day);
        if ( dl != null)
        {
            LocalUser.Instance.CurrentLog = dl;
            Refresh();
        }
        else {
            Toolbar.Instance.ShowMessage("There was an error retrieving your Day " + day + " log. Please try again and contact support if problems persist.", "OK");
        }
    }

    /// <summary>
    /// Rebuilds the header texts and the food grid from the current log, then clears the loading
    /// state, for example the one DeleteDay starts.
    /// </summary>
    public void Refresh()
    {
        UpdateWeight();

        CurrentDayText.text = "Day " + LocalUser.Instance.CurrentLog.Day + " Log";
        CurrentDateText.text = LocalUser.Instance.CurrentLog.LogDate.ToShortDateString();
        // Only the day equal to DayCount is labelled as the latest.
        if (LocalUser.Instance.CurrentLog.Day == LocalUser.DayCount)
        {
            CurrentDateText.text += " (Latest)";
        }

        RefreshFood();
        IsLoading = false;
    }

    void RefreshFood()
    {
        // Unity's Destroy is deferred to the end of the frame, so children stay in place and
        // indexing by i stays valid during this loop.
        for (int i = 0; i < FoodGrid.transform.childCount; i++)
        {
            if (FoodGrid.transform.GetChild(i).gameObject == CalorieMessage)
                continue;
            if (FoodGrid.transform.GetChild(i).gameObject == FastedMessage)
                continue;
            if (FoodGrid.transform.GetChild(i).gameObject == ImportedCalories)
                continue;
            if (FoodGrid.transform.GetChild(i).gameObject == BreakfastHeader)
                continue;
            if (FoodGrid.transform.GetChild(i).gameObject == LunchHeader)
                continue;
            if (FoodGrid.transform.GetChild(i).gameObject == SnackHeader)
                continue;
            if (FoodGrid.transform.GetChild(i).gameObject == DinnerHeader)
                continue;
			if (FoodGrid.transform.GetChild (i) != m_createMealButton) 
			{
				Destroy (FoodGrid.transform.GetChild (i).gameObject);
			}
        }

        // Hours fasted on this log's date. A value above zero shows the fasting message and also
        // hides the empty-day message and the delete button.
        float totalFasted = FastLogManager.Instance.CalculateFastedHoursForDay(LocalUser.Instance.CurrentLog.LogDate);
        FastedMessage.SetActive(totalFasted > 0);

        if (totalFasted > 0)
        {
            Text t = FastedMessage.GetComponentInChildren<UnityEngine.UI.Text>();
            if (t)
            {
                // Twenty-four hours or more reads as a full day. Otherwise the value shows with
                // one decimal, e.g. 0.5 hours shows as 0.5 because of the leading zero
                // placeholder.
                if (totalFasted >= 24)
                {
                    t.text = "You fasted all day today!";
                }
                else
                {
                    t.text = "Fasted for " + totalFasted.ToString("#0.0") + " hours today.";
                }
            }
        }



        int dailyCals = LocalUser.Instance.CurrentLog.CaloriesBurned;


        List<EatenFood> breakfast = new List<EatenFood>();
        List<EatenFood> lunch = new List<EatenFood>();
        List<EatenFood> snack = new List<EatenFood>();
        List<EatenFood> dinner = new List<EatenFood>();
        List<EatenFood> other = new List<EatenFood>();

        Meals.Clear();

        // Ungrouped foods are split by MealLabel, and unknown labels go to other. Grouped foods
        // only contribute their group key to Meals.
        foreach (EatenFood eater in LocalUser.Instance.FoodEaten)
        {
            if (eater.Group == string.Empty)
            {
                if (eater.MealLabel == "Breakfast")
                {
                    breakfast.Add(eater);
                }
                else if (eater.MealLabel == "Lunch")
                {
                    lunch.Add(eater);
                }
                else if (eater.MealLabel == "Snack")
                {
                    snack.Add(eater);
                }
                else if (eater.MealLabel == "Dinner")
                {
                    dinner.Add(eater);
                }
                else
                {
                    other.Add(eater);
                }
            }

            // Should make sure group meal is really valid
            if (eater.Group != string.Empty && eater.Group != null)
            {
                // The text after the first colon is the meal's server ID; with no colon, IndexOf
                // returns -1 and the whole string is used.
                int groupColonIndex = eater.Group.IndexOf(":");
                string suffix = eater.Group.Substring(groupColonIndex + 1);

                Meal m = FoodDatabase.Instance.GetObject(suffix) as Meal;

                if (m != null)
                {
                    // Each group key is kept once, however many foods share it.
                    if (!Meals.Contains(eater.Group))
                    {
                        Meals.Add(eater.Group);
                    }
                }
                else
                {
                    // A group whose meal can't be found is cleared, so on the next refresh that
                    // food is sorted as ungrouped.
                    eater.Group = string.Empty;
                }
            }
        }

        // Adding a faux-food to toggle quickwater.
        if(LocalUser.Instance.CurrentLog.WaterDrankCups > 0f){
			// When cups were logged, a synthetic quickwater item gets its own button.
			// AddFoodsToLabel skips any real quickwater entries, so this is the only water button.
			EatenFood waterEater = new EatenFood ("quickwater", LocalUser.Instance.CurrentLog.WaterDrankCups);
            EatenFoodButton g = Instantiate(FoodButtonPrefab) as EatenFoodButton;
            g.ConsumedItem = waterEater;
            g.transform.SetParent(FoodGrid);
            g.transform.localScale = Vector3.one;
            g.transform.localPosition = Vector3.zero;

            // The headers are pushed behind the new button so the water button stays above every
            // section.
            BreakfastHeader.transform.SetAsLastSibling();
            LunchHeader.transform.SetAsLastSibling();
            SnackHeader.transform.SetAsLastSibling();
            DinnerHeader.transform.SetAsLastSibling();
        }

        // Do most of the heavy lifting here -- create the buttons for the food eaten

        AddFoodsToLabel(string.Empty, null,other,Meals);

        // Foods with unmatched labels, and meals whose first food has an empty label, were just
        // appended without a backer. Moving the headers last keeps those items above the breakfast
        // section.
        BreakfastHeader.transform.SetAsLastSibling();
        LunchHeader.transform.SetAsLastSibling();
        SnackHeader.transform.SetAsLastSibling();
        DinnerHeader.transform.SetAsLastSibling();

        // Breakfast
        if (breakfast.Count > 0 || Meals.Count > 0)
        {
            // A section shows when it has ungrouped foods or when any meal exists, since a meal's
            // label is only known from its foods. When the section is expanded, AddFoodsToLabel's
            // result hides a header that ended up empty; a collapsed header stays visible.
            BreakfastHeader.SetActive(true);
			int numFood = 0;
            float carbs = 0;
            float fat = 0;
            float protein = 0;
            foreach (EatenFood u in breakfast)
            {
                numFood += u.Calories;
                carbs += u.Carbs;
                fat += u.Fat;
                protein += u.Protein;
            }
            // Totals add the ungrouped foods plus every meal whose first food is labelled
            // Breakfast. For example, a 300 calorie food plus a meal of 200 and 150 shows 650
            // Calories.
            foreach (string s in Meals)
            {
                List<EatenFood> foods = LocalUser.Instance.CurrentLog.GetFoodsInGroup(s);
                if (foods.Count == 0 || foods[0].MealLabel != "Breakfast")
                {
                    continue;
                }
                foreach (EatenFood v in foods)
                {
                    numFood += v.Calories;
                    carbs += v.Carbs;
                    fat += v.Fat;
                    protein += v.Protein;
                }
            }

            if (BreakfastInfoText)
            {
                BreakfastInfoText.text = numFood + " Calories  •  " + carbs + " Carbs  •  " + fat + " Fat  •  " + protein + " Protein";
            }

            // Only an expanded section creates buttons. A collapsed one keeps its totals but hides
            // its backer.
            if (BreakfastHeader.GetComponent<Expandable>().Expanded)
            {
                bool expa = AddFoodsToLabel("Breakfast", BreakfastBacker, breakfast,Meals);
                BreakfastHeader.SetActive(expa);
                BreakfastBacker.gameObject.SetActive(expa);
            }
            else
            {
                BreakfastBacker.gameObject.SetActive(false);
            }

            // The later headers are moved behind the breakfast buttons just created, which keeps
            // each header directly above its own items.
            LunchHeader.transform.SetAsLastSibling();
            SnackHeader.transform.SetAsLastSibling();
            DinnerHeader.transform.SetAsLastSibling();
        }
        else
        {
            BreakfastHeader.SetActive(false);
        }

        // Lunch
        if (lunch.Count > 0 || Meals.Count > 0)
        {
            // Same steps as breakfast except the buttons are built before the totals. The sums
            // match either way, since AddFoodsToLabel doesn't change the lists.
            LunchHeader.SetActive(true);
            if (LunchHeader.GetComponent<Expandable>().Expanded)
            {
                bool expa = AddFoodsToLabel("Lunch", LunchBacker,lunch,Meals);
                LunchHeader.SetActive(expa);
                LunchBacker.gameObject.SetActive(expa);
            }
            else
            {
                LunchBacker.gameObject.SetActive(false);
            }

            int numFood = 0;
            float carbs = 0;
            float fat = 0;
            float protein = 0;
            foreach (EatenFood l in lunch)
            {
                numFood += l.Calories;
                carbs += l.Carbs;
                fat += l.Fat;
                protein += l.Protein;
            }
            foreach (string s in Meals)
            {
                List<EatenFood> foods = LocalUser.Instance.CurrentLog.GetFoodsInGroup(s);
                if (foods.Count == 0 || foods[0].MealLabel != "Lunch")
                {
                    continue;
                }
                foreach (EatenFood m in foods)
                {
                    numFood += m.Calories;
                    carbs += m.Carbs;
                    fat += m.Fat;
                    protein += m.Protein;
                }
            }

            if (LunchInfoText)
            {
                LunchInfoText.text = numFood + " Calories  •  " + carbs + " Carbs  •  " + fat + " Fat  •  " + protein + " Protein";
            }
            SnackHeader.transform.SetAsLastSibling();
            DinnerHeader.transform.SetAsLastSibling();
        }
        else
        {
            LunchHeader.SetActive(false);
        }

        // Snack
        if (snack.Count > 0 || Meals.Count > 0)
        {
            SnackHeader.SetActive(true);
            if (SnackHeader.GetComponent<Expandable>().Expanded)
            {
                bool expa = AddFoodsToLabel("Snack", SnackBacker, snack,Meals);
                SnackHeader.SetActive(expa);
                SnackBacker.gameObject.SetActive(expa);
            }
            else
            {
                SnackBacker.gameObject.SetActive(false);
            }

            int numFood = 0;
            float carbs = 0;
            float fat = 0;
            float protein = 0;
            foreach (EatenFood s in snack)
            {
                numFood += s.Calories;
                carbs += s.Carbs;
                fat += s.Fat;
                protein += s.Protein;
            }
            foreach (string s in Meals)
            {
                List<EatenFood> foods = LocalUser.Instance.CurrentLog.GetFoodsInGroup(s);
                if (foods.Count == 0 || foods[0].MealLabel != "Snack")
                {
                    continue;
                }
                foreach (EatenFood m in foods)
                {
                    numFood += m.Calories;
                    carbs += m.Carbs;
                    fat += m.Fat;
                    protein += m.Protein;
                }
            }

            if (SnackInfoText)
            {
                SnackInfoText.text = numFood + " Calories  •  " + carbs + " Carbs  •  " + fat + " Fat  •  " + protein + " Protein";
            }
            // Only the dinner header follows the snack section, so only it needs moving.
            DinnerHeader.transform.SetAsLastSibling();
        }
        else
        {
            SnackHeader.SetActive(false);
        }

        // Dinner
        if (dinner.Count > 0 || Meals.Count > 0)
        {
            // Dinner is the last section, so no header is moved afterwards.
            DinnerHeader.SetActive(true);
            if (DinnerHeader.GetComponent<Expandable>().Expanded)
            {
                bool expa = AddFoodsToLabel("Dinner", DinnerBacker, dinner,Meals);
                DinnerHeader.SetActive(expa);
                DinnerBacker.gameObject.SetActive(expa);
            }
            else
            {
                DinnerBacker.gameObject.SetActive(false);
            }

            int numFood = 0;
            float carbs = 0;
            float fat = 0;
            float protein = 0;
            foreach (EatenFood b in dinner)
            {
                numFood += b.Calories;
                carbs += b.Carbs;
                fat += b.Fat;
                protein += b.Protein;
            }
            foreach (string s in Meals)
            {
                List<EatenFood> foods = LocalUser.Instance.CurrentLog.GetFoodsInGroup(s);
                if (foods.Count == 0 || foods[0].MealLabel != "Dinner")
                {
                    continue;
                }
                foreach (EatenFood m in foods)
                {
                    numFood += m.Calories;
                    carbs += m.Carbs;
                    fat += m.Fat;
                    protein += m.Protein;
                }
            }

            if (DinnerInfoText)
            {
                DinnerInfoText.text = numFood + " Calories  •  " + carbs + " Carbs  •  " + fat + " Fat  •  " + protein + " Protein";
            }
        }
        else
        {
            DinnerHeader.SetActive(false);
        }

        // The create-meal button always ends the grid, after every section's buttons.
        m_createMealButton.SetAsLastSibling();

        // The summary uses the log's own totals, not the section sums computed above.
        SummaryText.text = string.Format(
                    m_formattableSummary,
                    LocalUser.Instance.CurrentLog.CaloriesEaten,
                    LocalUser.Instance.CurrentLog.CarbsEaten,
                    LocalUser.Instance.CurrentLog.FatEaten,
                    LocalUser.Instance.CurrentLog.ProteinEaten);

        // The empty-day message needs both no fasting and no eaten food.
        NoFoodMessage.SetActive(totalFasted < float.Epsilon && LocalUser.Instance.FoodEaten.Count == 0);

        // Deleting is offered only on the latest day, with no fasting recorded and with the
        // button's parent visible.
        DeleteButton.gameObject.SetActive(totalFasted < float.Epsilon && DeleteButton.transform.parent.gameObject.activeInHierarchy && LocalUser.Instance.CurrentLog.Day == LocalUser.DayCount);
    }

    /// <summary>
    /// Appends buttons to FoodGrid for the given ungrouped foods and for every meal whose first
    /// food carries this label. It then sizes the backer to fit and reports whether any button was
    /// created.
    /// </summary>
    bool AddFoodsToLabel(string label,RectTransform backer, List<EatenFood> foods,List<string> meals){
        bool hasContent = false;
        // Counts the created buttons minus one, so a single button leaves the backer at its
        // original size.
        int iterations = -1;

        foreach (EatenFood eater in foods) 
		{
            if (eater.FoodID == "quickwater")
            {
                continue;
            }
			// Only ungrouped foods get a button of their own here; grouped ones appear under their
			// meal.
			if (eater.Group == string.Empty) {
				EatenFoodButton button = Instantiate(FoodButtonPrefab) as EatenFoodButton;
				button.ConsumedItem = eater;
				button.transform.SetParent(FoodGrid);
				button.transform.localScale = Vector3.one;
				button.transform.localPosition = Vector3.zero;
				hasContent = true;
				iterations ++;
			}
		}

        foreach (string groupString in Meals) 
		{
            if (groupString == string.Empty)
            {
                continue;
            }

            int groupColonIndex = groupString.IndexOf(":", StringComparison.Ordinal);
            // A key such as 3:abc gives id 3 and server ID abc, and the integer goes to the meal
            // button. int.Parse throws if the text before the colon isn't an integer.
            int idInt = int.Parse(groupString.Substring(0, groupColonIndex));
            string serverID = groupString.Substring(groupColonIndex + 1);

            Meal m = FoodDatabase.Instance.GetObject(serverID) as Meal;

            if (m == null)
            {
                continue;
            }

			List<EatenFood> groupFood = LocalUser.Instance.CurrentLog.GetFoodsInGroup (groupString);
			// A meal belongs to the section named by its first food's MealLabel.
			if (groupFood.Count == 0 || groupFood [0].MealLabel != label) {
                continue;
            }

			MealButton mb = Instantiate(MealButtonPrefab) as MealButton;
			mb.transform.SetParent(FoodGrid);
			mb.transform.localScale = Vector3.one;
			mb.transform.localPosition = Vector3.zero;
            mb.SetMeal(m, idInt);
            hasContent = true; 
			iterations++;

            // Counts expanded foods minus one and becomes the meal button's BackerSize. With no
            // expanded foods it stays -1 and Expanded is never set true.
            int otherFoodIters = -1;
			foreach (EatenFood g in groupFood)
			{
                // Only foods flagged Expanded are listed under their meal.
                if (!g.Expanded)
                {
                    continue;
                }
                mb.Expanded = true;
				EatenFoodButton grist = Instantiate(FoodButtonPrefab) as EatenFoodButton;
				grist.ConsumedItem = g;
				grist.transform.SetParent (FoodGrid);
				grist.transform.localScale = Vector3.one;
				grist.transform.localPosition = Vector3.zero;
                hasContent = true;
                otherFoodIters++;
                iterations++;
			}
            mb.BackerSize = otherFoodIters;
        }

        if (backer != null)
        {
			// Each extra button moves the backer down by 55.5 and grows it by 111 from the stored
			// baseline. For example, three buttons give iterations 2, so y drops by 111 and height
			// grows by 222. With no buttons the backer is hidden.
			if (iterations >= 0) 
			{
				backer.anchoredPosition = new Vector2 (backer.anchoredPosition.x, m_OriginalBackerPosY - (55.5f * (iterations)));
				backer.sizeDelta = new Vector2 (backer.sizeDelta.x, m_OriginalBackerSizeY + (111 * (iterations)));
				backer.gameObject.SetActive (true);
			}
			else
			{
				backer.gameObject.SetActive (false);
			}
        }

        return hasContent;
    }

    public void DeleteDay()
    {
        // With only one day there is nothing earlier to fall back to, so nothing happens.
        if (LocalUser.DayCount == 1)
        {
            return;
        }
        DayLog dayToDelete = LocalUser.Instance.CurrentLog;
        int oldDay = dayToDelete.Day;
        LoadingMessage = "Deleting..";

        // The previous day is fetched first, and if it can't be loaded nothing changes. Otherwise
        // DayCount, CurrentLog and CurrentDayID all switch to it before the old log is deleted and
        // dropped from the day cache, so Refresh draws the surviving day.
        DayLog d = FoodLogManager.Instance.GetLog(oldDay - 1);
        if (d == null)
        {
            Toolbar.Instance.ShowMessage("An error occurred deleting this day, please try again later or contact support.", "OK");
            return;
        }

        LocalUser.DayCount = d.Day;
        LocalUser.Instance.CurrentLog = d;
        LocalUser.Instance.CurrentDayID = d.ServerID;

        Debug.LogError("Deleting day " + oldDay + " current log is now " + LocalUser.Instance.CurrentLog.Day);

        FoodLogManager.Instance.DeleteObject(dayToDelete);
        FoodLogManager.Instance.m_dayCache.Remove(oldDay);

        Refresh(); 
    }

    public void ChangeDate()
    {
        // Opens the native date picker at the log's current date; the chosen DateTime arrives in
        // DateChangedIOS.
        BelmelorNative.Instance.PickDate(LocalUser.Instance.CurrentLog.LogDate, DateChangedIOS, null);
    }

    /// <summary>
    /// Takes a numeric timestamp and converts it, then applies the same update as DateChangedIOS.
    /// </summary>
    void DateChanged(long newDate)
    {
        LocalUser.Instance.CurrentLog.LogDate = BelmelorNative.ConvertToDateTime(newDate);

        if (!LocalUser.Instance.CurrentLog.CanSave)
        {
            Debug.LogError("FOOD REVIEW: Can't save LOG!");
        }

        // CanSave is reopened only while no sync is running, but Dirty is set either way.
        if (!LocalUser.Instance.CurrentLog.Syncing)
        {
            LocalUser.Instance.CurrentLog.CanSave = true;
        }
        LocalUser.Instance.CurrentLog.Dirty = true;

        Refresh();
    }

    /// <summary>
    /// Writes the picked date into the current log, flags it dirty and redraws the headers with the
    /// new date.
    /// </summary>
    void DateChangedIOS(DateTime newDate)
    {
        LocalUser.Instance.CurrentLog.LogDate = newDate;

        if (!LocalUser.Instance.CurrentLog.Syncing)
        {
            LocalUser.Instance.CurrentLog.CanSave = true;
        }
        LocalUser.Instance.CurrentLog.Dirty = true;

        Refresh();
    }

    /// <summary>
    /// Builds a Meal from every ungrouped food logged today and opens it in the meal creator. This
    /// window is popped before the creator is pushed.
    /// </summary>
    public void CreateMeal()
    {
        // Early exit condition: users without Lite can't have meals.
        if (!LocalUser.Instance.HasLite)
        {
            Toolbar.Instance.ShowYesNoDialog("Meals let you combine multiple icons into one and are available for Pro members. Would you like to visit the upgrade page?", BuyProCallback);
            return;
        }

        List<EatenFood> mealItems = new List<EatenFood>();
        foreach (EatenFood f in LocalUser.Instance.CurrentLog.FoodToday)
        {
            if (f.Group == string.Empty)
            {
                mealItems.Add(f);
            }
        }
        Meal m = new Meal();
        m.SetFoods(mealItems);

        PopFromStack();

        MealCreatorWindow mcw = Toolbar.Instance.PushMealCreator();

        mcw.LoadMeal(m);
    }

    /// <summary>
    /// On result 2 it records a VisitStore analytics event, then opens the purchase menu. The event
    /// is tagged with the FoodLog source when a UIState is found on this object or its parents.
    /// </summary>
    void BuyProCallback(int val)
    {
        if (val == 2)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            UIState parentState = GetComponentInParent<UIState>();
            if (parentState)
            {
                parameters.Add("Source", "FoodLog");
            }
            UnityEngine.Analytics.Analytics.CustomEvent("VisitStore", parameters);
            Toolbar.Instance.PushIAPMenu();
        }
    }

    public void EditNote()
    {
        Toolbar.Instance.PushNotesPopup();
    }

    /// <summary>
    /// Opens a numeric popup that steps by 0.1. The stored weight is in pounds, so metric users see
    /// it converted to kilograms.
    /// </summary>
    public void EditWeight()
    {
        NumericPopup n = Manager.Push(Toolbar.Instance.NumericPopupPrefab) as NumericPopup;
        n.IncrementAmount = 0.1f;
        n.Message = "Approximate current weight...";
        if (LocalUser.Instance.UsesMetric)
        {
            n.Min = GoalWindow.PoundsToKG(20);
            n.Max = GoalWindow.PoundsToKG(0);
            n.StartingValue = GoalWindow.PoundsToKG(LocalUser.Instance.CurrentLog.WeightRecord);
            n.Label = "KG";
        }else{
            n.Min = 20;
            n.Max = 0;
            n.Label = "Lbs";
            n.StartingValue = LocalUser.Instance.CurrentLog.WeightRecord;
        }

        n.OnClosedCallbackFloat = this.CurrentWeightEntered;
    }

    /// <summary>
    /// WeightRecord is always stored in pounds, with metric input converted first. Only the latest
    /// day also updates the user's current weight, and the start weight follows it when the latest
    /// day is day 1.
    /// </summary>
    void CurrentWeightEntered(float value)
    {
        // Only current day sets the actual start weight...
        if (LocalUser.Instance.CurrentLog.Day == LocalUser.DayCount)
        {
            if (LocalUser.Instance.UsesMetric)
            {
                LocalUser.Instance.CurrentWeightInLbs = GoalWindow.KGToPounds(value);
            }
            else
            {
                LocalUser.Instance.CurrentWeightInLbs = value;
            }
            if (LocalUser.DayCount == 1 || LocalUser.Instance.CurrentLog.Day == 1)
            {
                LocalUser.Instance.StartWeightInLbs = LocalUser.Instance.CurrentWeightInLbs;
            }
        }

        if (LocalUser.Instance.UsesMetric)
        {
            LocalUser.Instance.CurrentLog.WeightRecord = GoalWindow.KGToPounds(value);
        }
        else
        {
            LocalUser.Instance.CurrentLog.WeightRecord = value;
        }

        UpdateWeight();
    }

    void UpdateWeight()
    {
        
    }

    /// <summary>
    /// Each purchase handler removes both event handlers, so only one outcome of a purchase is
    /// handled; success then retries meal creation.
    /// </summary>
    void BelmelorStoreManager_Instance_OnPurchaseFail(object sender, EventArgs e)
    {
        BelmelorStoreManager.Instance.OnPurchaseSuccess -= BelmelorStoreManager_Instance_OnPurchaseSuccess;
        BelmelorStoreManager.Instance.OnPurchaseFail -= BelmelorStoreManager_Instance_OnPurchaseFail;
    }

    void BelmelorStoreManager_Instance_OnPurchaseSuccess(object sender, EventArgs e)
    {
        BelmelorStoreManager.Instance.OnPurchaseSuccess -= BelmelorStoreManager_Instance_OnPurchaseSuccess;
        BelmelorStoreManager.Instance.OnPurchaseFail -= BelmelorStoreManager_Instance_OnPurchaseFail;
        CreateMeal();
    }

    /// <summary>
    /// Lite users, and users without selfies, go straight to the selfie window. Others are blocked
    /// when the last selfie log in the list is under 14 days before DayCount and the current day
    /// has none. For example, DayCount 20 with a last selfie on day 10 gives a 4 day cooldown.
    /// </summary>
    public void SelfieTapped()
    {
        List<DayLog> selfies = LocalUser.Instance.DayLogsWithSelfies;

        if (LocalUser.Instance.HasLite || selfies.Count == 0)
        {
            Toolbar.Instance.PushSelfieWindow();
        }
        else if(LocalUser.DayCount - selfies[selfies.Count-1].Day < 14 && 
            !selfies.Exists(x=>x.Day==LocalUser.Instance.CurrentLog.Day))
        {
            int cooldown = 14 - (LocalUser.DayCount - selfies[selfies.Count - 1].Day);
            Toolbar.Instance.ShowYesNoDialog("Free users are only allowed to take selfie's once every 2 weeks. You can take another selfie in " + cooldown + " days."
                + "Would you like to visit the upgrade page and take one today?", ShouldUpgrade);
        }
        else
        {
            Toolbar.Instance.PushSelfieWindow();
        }
    }

    void ShouldUpgrade(int val)
    {
        // Opens the purchase menu only when the dialog reports 2.
        if (val == 2)
        {
            Toolbar.Instance.PushIAPMenu();
        }
    }

    /// <summary>
    /// Turns off HealthKit use for the current log and redraws.
    /// </summary>
    public void IgnoreHealthKit()
    {
        LocalUser.Instance.CurrentLog.UseHealthKit = false;
        Refresh();
    }
}
