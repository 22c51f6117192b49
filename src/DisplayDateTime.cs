/*
 * Static helpers that turn hours, DateTimes and TimeSpans into zero-padded display strings,
 * applying the daylight savings offset and the clock and calendar preferences read from LocalUser.
 * Under10StringCheck is the shared padding used by the other methods here and by CustomTimeScreen.
 */
using System;
using UnityEngine;

public class DisplayDateTime : MonoBehaviour
{
    /// <summary>
    /// The setting is matched only as the exact strings "+1 Hour" and "-1 Hour"; any other value
    /// leaves the hour alone. Shifting wraps within 0 to 23, so 23 with +1 becomes 0 and reads am,
    /// and 11 with +1 becomes 12 and reads pm.
    /// </summary>
    public static string CheckAMPM(int timeHour_)
    {
        if (LocalUser.Instance.DaylightSavings == "+1 Hour")
        {
            timeHour_++;

            if (timeHour_ > 23)
            {
                timeHour_ = 0;
            }
        }
        else if (LocalUser.Instance.DaylightSavings == "-1 Hour")
        {
            timeHour_--;

            if (timeHour_ < 0)
            {
                timeHour_ = 23;
            }
        }

        return (timeHour_ < 12) ? "am" : "pm";
    }

    /// <summary>
    /// Returns only the prefix, so callers append the number themselves; any value under 10,
    /// negatives included, gets a "0".
    /// </summary>
    public static string Under10StringCheck(int value_)
    {
        if (value_ < 10) return "0";

        return string.Empty;
    }

    public static string DateTimeToClockFormat(DateTime dateTime_, string colonStyle_, bool threeFields_ = false)
    {
        if (LocalUser.Instance.DaylightSavings == "+1 Hour")
        {
            dateTime_ = dateTime_.AddHours(1);
        }
        else if (LocalUser.Instance.DaylightSavings == "-1 Hour")
        {
            dateTime_ = dateTime_.AddHours(-1);
        }
        
        int hours_ = dateTime_.Hour;
        int minutes_ = dateTime_.Minute;
        int seconds_ = dateTime_.Second;

        string stampString_ = colonStyle_ + Under10StringCheck(minutes_) + minutes_;

        // Twelve-hour mode maps 13 to 23 onto 1 to 11 and maps 0 onto 12, while 12 stays 12; no am
        // or pm suffix is added here.
        if (LocalUser.Instance.TwelveHourFormat)
        {
            if (hours_ > 12)
            {
                hours_ -= 12;
            }
            else if (hours_ == 0)
            {
                hours_ = 12;
            }
        }

        if (threeFields_)
        {
            stampString_ += colonStyle_ + Under10StringCheck(seconds_) + seconds_;
        }

        // Hours are prefixed last so that the twelve-hour value is used: 14:05:09 with ":",
        // twelve-hour mode and threeFields_ gives 02:05:09.
        stampString_ = Under10StringCheck(hours_) + hours_ + stampString_;

        return stampString_;
    }

    /// <summary>
    /// Uses the Hours component, so whole days are dropped unless requested. For 1 day 2 h 3 m 4 s
    /// with ":" the result is 02:03; with threeFields_ it is 02:03:04; with threeFields_ and
    /// includeDays_ it is 01:02:03, where days replace the seconds. includeDays_ on its own has no
    /// effect.
    /// </summary>
    public static string TimeSpanToClockFormat(TimeSpan timeSpan_, string colonStyle_, bool threeFields_ = false, bool includeDays_ = false)
    {
        int days_ = timeSpan_.Days;
        int hours_ = timeSpan_.Hours;
        int minutes_ = timeSpan_.Minutes;
        int seconds_ = timeSpan_.Seconds;

        string stampString_ = Under10StringCheck(hours_) + hours_ + colonStyle_ + Under10StringCheck(minutes_) + minutes_;

        if (threeFields_)
        {
            if (includeDays_)
            {
                stampString_ = Under10StringCheck(days_) + days_ + colonStyle_ + stampString_;
            }
            else
            {
                stampString_ += colonStyle_ + Under10StringCheck(seconds_) + seconds_;
            }
        }

        return stampString_;
    }

    public static string DateToCalendarFormat(DateTime dateTime_, bool includeYear_ = false, bool fourYearFormat_ = false)
    {
        // DateTime.MinValue stands for no date and yields dashes in the same shape as the
        // requested format.
        if (dateTime_ != DateTime.MinValue)
        {
            if (LocalUser.Instance.DaylightSavings == "+1 Hour")
            {
                dateTime_ = dateTime_.AddHours(1);
            }
            else if (LocalUser.Instance.DaylightSavings == "-1 Hour")
            {
                dateTime_ = dateTime_.AddHours(-1);
            }

            string stringMonth = Under10StringCheck(dateTime_.Month) + dateTime_.Month;
            string stringDay = Under10StringCheck(dateTime_.Day) + dateTime_.Day;
            
            // Only the exact setting "mm/dd/yyyy" puts the month first; any other value gives
            // day/month.
            if(LocalUser.Instance.CalendarFormat == "mm/dd/yyyy")
            {
                stringMonth += "/" + stringDay;
            }
            else
            {
                stringMonth = stringDay + "/" + stringMonth;
            }

            if (includeYear_)
            {
                stringMonth += "/";
                if (fourYearFormat_)
                {
                    stringMonth += dateTime_.Year;
                }
                else
                {
                    // The short year is the year minus 2000, padded with a zero when under 10.
                    int getYear_ = dateTime_.Year - 2000;

                    stringMonth += Under10StringCheck(getYear_) + getYear_;
                }
            }

            return stringMonth;
        }
        else
        {
            if (includeYear_)
            {
                if (fourYearFormat_)
                {
                    return "--/--/----";
                }
                else
                {
                    return "--/--/--";
                }
            }
        }

        return "--/--";
    }
}
