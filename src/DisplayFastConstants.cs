/*
 * Writes a total and an average fasting time in hours into two labels, each with at most one
 * truncated decimal digit.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisplayFastConstants : MonoBehaviour
{
    public Text AverageText;
    public Text TotalText;

    public void UpdateRecords(double totalFastingTime_, int numberOfFasts_)
    {
        double fullHours_ = totalFastingTime_;
        // When numberOfFasts_ is 0 the average is shown as 0.
        double avgHours_ = numberOfFasts_ > 0 ? (fullHours_ / numberOfFasts_) : 0;

        string k_ = string.Empty;

        // Totals over 10000 hours are shown in thousands with a "k" suffix, while the average is
        // already taken from the unscaled total; 12345.6 hours reads as 12.3k.
        if (fullHours_ > 10000)
        {
            k_ = "k";
            fullHours_ = fullHours_ / 1000;
        }

        string totalDecimal = CalculateDecimal(fullHours_);
        string avgDecimal = CalculateDecimal(avgHours_);
        
        fullHours_ = Mathf.FloorToInt((float)fullHours_);
        avgHours_ = Mathf.FloorToInt((float)avgHours_);

        AverageText.text = avgHours_ + avgDecimal;
        TotalText.text = fullHours_ + totalDecimal + k_;
    }

    /// <summary>
    /// Returns the first decimal digit, truncated, with a leading dot, or an empty string when that
    /// digit is 0; 7.25 gives ".2" and 7.04 gives nothing.
    /// </summary>
    string CalculateDecimal(double fullNumber_)
    {
        string fullString_ = Mathf.FloorToInt((float)(fullNumber_ % 1) * 10).ToString();

        if (fullString_ == "0")
        {
            fullString_ = string.Empty;
        }
        else
        {
            fullString_ = "." + fullString_;
        }

        return fullString_;
    }
}
