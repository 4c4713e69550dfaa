using System;

/// <summary>
/// The utilities of enumeration
/// </summary>
public static class EnumUtils
{
    /// <summary>
    /// Stringify method.
    /// enum could not be referenced in Generic type, and it requires ValueTypes assertion.
    /// if converting the string is failed, return false. else return true.
    /// </summary>
    public static bool stringToEnum<T>(string strValue, out T enumValue)
    {
        try
        {
            // Parsing ignores case. A null string throws ArgumentNullException, which is not
            // caught; a name that is not in the enum gives ArgumentException, which makes this
            // return false.
            enumValue = (T)Enum.Parse(typeof(T), strValue, true);
        }
        catch (ArgumentException)
        {
            enumValue = default(T);
            return false;
        }
        return true;
    }

    public static int enumCount<T>()
    {
        // Counts names, so aliases with the same value each count.
        return Enum.GetNames(typeof(T)).Length;
    }

    public static int enumToInt<T>(T enumValue)
    {
        return Convert.ToInt32(enumValue);
    }

    public static bool enumToInt<T>(T enumValue, out int intValue)
    {
        try
        {
            intValue = Convert.ToInt32(enumValue);
        }
        catch (ArgumentException)
        {
            intValue = 0;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Any int is accepted, even one matching no member; it does not fail.
    /// </summary>
    public static T intToEnum<T>(this int intValue)
    {        
        return (T)Enum.ToObject(typeof(T), intValue);
    }

    /// <summary>
    /// Fails only when T is not an enum; an unmatched value still succeeds.
    /// </summary>
    public static bool intToEnum<T>(int intValue, out T enumValue)
    {
        try
        {
            enumValue =  (T)Enum.ToObject(typeof(T), intValue);
        }
        catch (ArgumentException)
        {
            enumValue = default(T);
            return false;
        }

        return true;
    }

    public static string[] EnumArrayToStringArray<T>(T[] input)
    {
        string[] results = new string[input.Length];
        int index = 0;
        foreach (T value in input)
        {
            results[index++] = value.ToString();
        }
        return results;
    }
}
