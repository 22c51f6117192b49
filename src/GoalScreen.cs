/*
 * Shows the summary after a fast ends. The just-finished fast's length is animated into three bars
 * (hours, minutes, seconds, or days, hours, minutes for a fast of at least a day), the last six
 * fasts are graphed by hours, and the totals are passed to the records display. Start must call
 * SetPreviousFasts before UpdateRecords and UpdateGraphs, since it fills LastFasts and the totals
 * they read.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;


#pragma warning disable 649, 114
public class GoalScreen : UIState {

    public DisplayFastConstants RecordsParent;
    public MultiBarGrapher BarGraphParent;
    public RectTransform BarDatesParent;

    //Day, Hour, Minute Bar Transforms
    public RectTransform ElapsedBar_01;
    public RectTransform ElapsedBar_02;
    public RectTransform ElapsedBar_03;

    //Day, Hour, Minute Texts
    public Text ElapsedText_01;
    public Text ElapsedText_02;
    public Text ElapsedText_03;

    /// <summary>
    /// Default scales for the bars. ElapsedGraphsAndText replaces them when the fast lasted at
    /// least a day.
    /// </summary>
    int MaxElapsed_01 = 24;
    int MaxElapsed_02 = 60;
    int MaxElapsed_03 = 60;

    string ElapsedLabel_01 = " Hours";
    string ElapsedLabel_02 = " Minutes";
    string ElapsedLabel_03 = " Seconds";

    /// <summary>
    /// Six graph slots ordered oldest to newest, with the most recent fast at index 5.
    /// </summary>
    FastLog[] LastFasts = new FastLog[6];
    FastLog m_activeFastLog;

    SplashManager m_SplashManager;

    TimeSpan TimeElapsed;
    int TotalElapsedTime_01;
    int TotalElapsedTime_02;
    int TotalElapsedTime_03;

    int TotalFastCount;
    double TotalFastTime;

    void Start() {
        //Grabbing our active fast
        m_activeFastLog = LocalUser.Instance.CurrentFast;
        m_SplashManager = SplashManager.Instance;

        //Checking our fasting time
        DateTime startDate = m_activeFastLog.StartDate;
        DateTime endDate = m_activeFastLog.EndDate;
        TimeElapsed = endDate - startDate;

        SetPreviousFasts();

        //Set all of our updateable records
        RecordsParent.UpdateRecords(TotalFastTime, TotalFastCount);

        //Update graphs
        UpdateGraphs();

        //Start our elapsed text and bar grow
        StartCoroutine("ElapsedGraphsAndText");
    }

    /*
     * THe elapsed time grows differently based on day, hour, or minute.
     * It also coordinates the bar grow, with the text growth.
     */
    IEnumerator ElapsedGraphsAndText() {
        TotalElapsedTime_01 = TimeElapsed.Hours;
        TotalElapsedTime_02 = TimeElapsed.Minutes;
        TotalElapsedTime_03 = TimeElapsed.Seconds;

        //Since you can now have days, minutes and seconds, changing the
        //   labels and offsetting the currents based on larger numbers
        if (TimeElapsed.TotalDays >= 1.0) {
            TotalElapsedTime_01 = TimeElapsed.Days;
            TotalElapsedTime_02 = TimeElapsed.Hours;
            TotalElapsedTime_03 = TimeElapsed.Minutes;
            ElapsedLabel_01 = " Days";
            ElapsedLabel_02 = " Hours";
            ElapsedLabel_03 = " Minutes";

            int rounder = 1;
            // The day bar's scale is rounded up to a whole number of weeks. For example, 9 days
            // gives a max of 14, and exactly 7 days gives 7.
            while( (rounder * 7) < TimeElapsed.Days) {
                rounder++;
            }
            MaxElapsed_01 = rounder * 7;
            MaxElapsed_02 = 24;
            MaxElapsed_03 = 60;
        }

        ElapsedText_01.text = "00" + ElapsedLabel_01;
        ElapsedText_02.text = "00" + ElapsedLabel_02;
        ElapsedText_03.text = "00" + ElapsedLabel_03;

        float tempTime_01 = 0.0f;
        if((int)tempTime_01 != TotalElapsedTime_01) {
            while(tempTime_01 <= TotalElapsedTime_01) {
                yield return new WaitForSeconds(0.1f);
                // Eases toward the total plus 5 by a tenth of the gap every 0.1 seconds. The step
                // shrinks as the value nears the total, and the loop ends once ChangeElapsedBar
                // sees the total passed. The three bars animate one after another.
                tempTime_01 = Mathf.Lerp(tempTime_01, TotalElapsedTime_01 + 5, 0.1f); // slowing it at the end

                if(ChangeElapsedBar(ElapsedBar_01, ElapsedText_01, MaxElapsed_01, tempTime_01, TotalElapsedTime_01, ElapsedLabel_01)) {
                    break;
                }
            }
        }
        else {
            // A zero total still draws an empty bar and a "00" label; elapsed 0.1 is measured
            // against the bar's own max, so the bar stays at its starting position.
            ChangeElapsedBar(ElapsedBar_01, ElapsedText_01, MaxElapsed_01, 0.1f, 0.0f, ElapsedLabel_01);
        }

        float tempTime_02 = 0.0f;
        if ((int)tempTime_02 != TotalElapsedTime_02) {
            while (tempTime_02 <= TotalElapsedTime_02) {
                yield return new WaitForSeconds(0.1f);
                tempTime_02 = Mathf.Lerp(tempTime_02, TotalElapsedTime_02 + 5, 0.1f); // slowing it at the end

                if (ChangeElapsedBar(ElapsedBar_02, ElapsedText_02, MaxElapsed_02, tempTime_02, TotalElapsedTime_02, ElapsedLabel_02)) {
                    break;
                }
            }
        }
        else {
            // Same zero-total handling as the first bar.
            ChangeElapsedBar(ElapsedBar_02, ElapsedText_02, MaxElapsed_02, 0.1f, 0.0f, ElapsedLabel_02);
        }

        float tempTime_03 = 0.0f;
        if ((int)tempTime_03 != TotalElapsedTime_03) {
            while (tempTime_03 <= TotalElapsedTime_03) {
                yield return new WaitForSeconds(0.1f);
                tempTime_03 = Mathf.Lerp(tempTime_03, TotalElapsedTime_03 + 5, 0.1f); // slowing it at the end

                if (ChangeElapsedBar(ElapsedBar_03, ElapsedText_03, MaxElapsed_03, tempTime_03, TotalElapsedTime_03, ElapsedLabel_03)) {
                    break;
                }
            }
        }
        else {
            ChangeElapsedBar(ElapsedBar_03, ElapsedText_03, MaxElapsed_03, 0.1f, 0.0f, ElapsedLabel_03);
        }

        // The rating prompt is checked only after all three bars finish.
        CheckRatingPopup();
    }
    
    /*
     * For skipping to the end of the elapsed bar grow.
     */
    public void EndElapsedGrow() {
        StopCoroutine("ElapsedGraphsAndText");
        // Drawing at total + 0.1 makes each bar count as finished and shows its final value at
        // once.
        ChangeElapsedBar(ElapsedBar_01, ElapsedText_01, MaxElapsed_01, TotalElapsedTime_01 + 0.1f, TotalElapsedTime_01, ElapsedLabel_01);
        ChangeElapsedBar(ElapsedBar_02, ElapsedText_02, MaxElapsed_02, TotalElapsedTime_02 + 0.1f, TotalElapsedTime_02, ElapsedLabel_02);
        ChangeElapsedBar(ElapsedBar_03, ElapsedText_03, MaxElapsed_03, TotalElapsedTime_03 + 0.1f, TotalElapsedTime_03, ElapsedLabel_03);
        CheckRatingPopup();
    }

    void CheckRatingPopup()
    {
        if (RatingPopup.ShouldShowPopup())
        {
            m_SplashManager.PushRatingsPopup();
        }
    }

    /*
     * Changing the bar and the text, and telling if it's reached the end of the grow.
     */
    bool ChangeElapsedBar(RectTransform bar_, Text text_, float max_, float elapsed_, float total_, string label_) {
        // ProgressNum is the unfilled fraction of the bar, and the right edge sits at
        // filled*520-500. For example, a max of 24 and elapsed 12 gives 0.5 and x = -240. The
        // label shows elapsed truncated to an int, with the prefix from Under10StringCheck.
        float ProgressNum = (max_ - elapsed_) / max_;
        bar_.offsetMax = new Vector2((1 - ProgressNum) * 520 - 500, -25);
        text_.text = DisplayDateTime.Under10StringCheck((int)elapsed_) + (int)elapsed_ + label_;

        if (elapsed_ > total_) {
            // When the total equals the scale, as with a fast of exactly 7 days, the finished bar
            // is pinned fully open at x = 20.
            if((int)total_ == (int)max_) {
                bar_.offsetMax = new Vector2(20, -25);
            }
            return true;
        }
        else {
            return false;
        }
    }

    #region Previous Fast Functions

    /// <summary>
    /// Each of the six slots needs a matching Text child under BarDatesParent. Placeholder slots
    /// have equal MinValue dates, so their bars plot 0 hours.
    /// </summary>
    void UpdateGraphs() {
        float[] values = new float[6];
        //StartDates and Total Hours
        for(int i = 0; i < LastFasts.Length; i++) {
            Text dateText = BarDatesParent.GetChild(i).GetComponent<Text>();

            TimeSpan timeHolder = LastFasts[i].EndDate - LastFasts[i].StartDate;
            dateText.text = DisplayDateTime.DateToCalendarFormat(LastFasts[i].StartDate, false, false);
            values[i] = (float)timeHolder.TotalHours;
        }

        BarGraphParent.ChangeGraphValues(values);

    }

    void SetPreviousFasts() {
        List<FastLog> fastList = FastLogManager.Instance.GetAll();

        if (fastList.Count >= 2) {
            int countTemp = fastList.Count - 1;
            int countTemp2 = fastList.Count - 2;
            // When the last two logs share a ServerID and StartDate, the older copy is dropped so
            // the fast is not counted twice.
            if (fastList[countTemp].ServerID == fastList[countTemp2].ServerID && fastList[countTemp].StartDate == fastList[countTemp2].StartDate) {
                fastList.RemoveAt(countTemp2);
            }
        }

        TotalFastCount = fastList.Count;
        for (int i = 0; i < LastFasts.Length; i++) {
            // Fills slots from newest to oldest. With 3 fasts, indices 5, 4 and 3 take the newest
            // to oldest, and indices 0 to 2 get empty placeholder logs.
            int calc = fastList.Count - 1 - i;
            int calc2 = 5 - i;

            if (calc < 0) {
                LastFasts[calc2] = new FastLog();
                LastFasts[calc2].StartDate = DateTime.MinValue;
                LastFasts[calc2].EndDate = DateTime.MinValue;
            }
            else {
                LastFasts[calc2] = fastList[calc];
            }
        }

        for(int i = 0; i < TotalFastCount; i++) {
            TimeSpan timeDif = fastList[i].EndDate - fastList[i].StartDate;
            // Sums hours while ignoring seconds; a fast of 1 day 2 hours 30 minutes adds 26.5. The
            // running total is never reset, so this relies on Start calling it once.
            TotalFastTime += timeDif.Days * 24 + timeDif.Hours + timeDif.Minutes / 60.0f;
        }

    }

    #endregion Previous Fast Functions

    #region State Management

    protected override void OnSupression() {
        base.OnSupression();
    }

    protected override void OnUnsupressed() {
        base.OnUnsupressed();
    }

    public void ActivateNewSelect()
    {
        m_SplashManager.PushSelect();
    }

   #endregion State Management
}
