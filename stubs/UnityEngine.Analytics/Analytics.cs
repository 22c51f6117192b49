// Stands in for UnityEngine.Analytics (Unity Analytics): each event is kept as "analytics" for
// the host to print and a test to read, and answered Ok.
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName)
        {
            return Keep(customEventName, string.Empty);
        }

        public static AnalyticsResult CustomEvent(string customEventName, Vector3 position)
        {
            return Keep(customEventName, position.ToString());
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            return Keep(customEventName, string.Join(", ", eventData.Select(pair => pair.Key + "=" + pair.Value)));
        }

        public static AnalyticsResult SetUserGender(Gender gender)
        {
            return Keep("SetUserGender", gender.ToString());
        }

        public static AnalyticsResult SetUserBirthYear(int birthYear)
        {
            return Keep("SetUserBirthYear", birthYear.ToString());
        }

        static AnalyticsResult Keep(string name, string data)
        {
            Kept.Keep("analytics", name + " " + data);
            // Every call answers Ok here and the event is only kept. Unity Analytics can also
            // return failures such as NotInitialized or TooManyItems.
            return AnalyticsResult.Ok;
        }
    }

    public enum AnalyticsResult
    {
        Ok = 0,
    }

    public enum Gender
    {
        Male = 0,
        Female = 1,
    }
}
