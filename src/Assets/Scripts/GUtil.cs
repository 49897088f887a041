/*
 * Extension helpers that turn loosely typed values, such as ArrayList or Hashtable entries, into
 * strings, numbers and bools using invariant culture. Null or unparsable input gives an empty
 * string, zero or false, and Dice100 rolls a percent chance.
 */
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;

public static class GUtil
{
    public static string ToString(this object value)
    {
        return (value == null) ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public static int ToInt(this object value)
    {
        // Truncates toward zero: "2.9" gives 2 and "-2.9" gives -2.
        return (int)ToDouble(value);
    }

    public static float ToFloat(this object value)
    {
        return (float)ToDouble(value);
    }

    public static bool ToBool(this object value)
    {
        if (value is bool)
        {
            return (bool)value;
        }

        string text = ToString(value).Trim();
        // Accepts "true" in any case or any nonzero number: "TRUE" and "0.5" give true, while
        // "yes" gives false.
        return text.Equals("true", StringComparison.OrdinalIgnoreCase) || ToDouble(value) != 0;
    }

    public static ArrayList ToArrayList(this object value)
    {
        return value as ArrayList;
    }

    public static Hashtable ToHashtable(this object value)
    {
        return value as Hashtable;
    }

    public static bool Dice100(float percent)
    {
        return UnityEngine.Random.Range(0.0f, 100.0f) < percent;
    }

    static double ToDouble(object value)
    {
        if (value is bool)
        {
            return (bool)value ? 1 : 0;
        }

        double result;
        return double.TryParse(ToString(value), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
    }
}
