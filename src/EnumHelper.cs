/*
 * Parses a string into enum T ignoring case; on failure it returns the first value Enum.GetValues
 * lists.
 */
using System;

public class EnumHelper
{
    public static T StringToValue<T>(string val)
    {
        try
        {
            return (T)Enum.Parse(typeof (T), val, true);
        }
        catch (Exception)
        {
        }
        return (T)Enum.GetValues(typeof(T)).GetValue(0);
    }
}
