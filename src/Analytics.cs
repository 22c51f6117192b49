/*
 * Static event-tracking entry points that take an event name with optional string key/value data.
 */
using System.Collections.Generic;
public class Analytics
{
    public static void Track(string name)
    {
    }

    public static void Track(string name, string dataName, string data)
    {
        // Wraps the single pair in a dictionary; Dictionary.Add throws if dataName is null.
        Dictionary<string, string> dataDict = new Dictionary<string, string>();
        dataDict.Add(dataName, data);
    }

    public static void Track(string name, Dictionary<string, string> mydata)
    {
    }
}
