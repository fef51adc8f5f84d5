/*
 * Reads typed values from a string-keyed object dictionary and returns the supplied default when
 * the key is absent. Parse casts the stored value directly, and when the cast fails it retries
 * boxed int and uint values. ParseEnum and ParseList use the same key lookup. GetDescEnum lists an
 * enum's Description texts, or its member names when no member has one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

public class ParseUtils
{
    public static T Parse<T>(string key,Dictionary<string,object> dic,T defaultValue)
    {
        if (!dic.ContainsKey(key))
            return defaultValue;
        
        try
        {
            return (T)dic[key];
        }
        catch(Exception)
        {
            // Unboxing needs the exact type, so a boxed 5 cannot be cast straight to uint; here it
            // is unboxed as int and re-boxed as uint when T is uint.
            if (dic[key] is int)
            {
                int value = (int) dic[key];
                object X = value;
                if (typeof (T) == typeof (uint))
                {
                    X = (uint) value;
                }
                return (T) X;
                
            }
            if (dic[key] is uint)
            {
                uint value = (uint) dic[key];
                object X = value;
                return (T) X;
            }
        }
        // Reached when the stored value is neither int nor uint; this repeats the first cast, so
        // its exception reaches the caller.
        return (T)dic[key];
    }
    
    public static T ParseEnum<T>(string key, Dictionary<string, object> dic, T defaultValue)
    {
        if (!dic.ContainsKey(key))
            return defaultValue;

        string value = Parse<string>(key, dic, String.Empty);

        // A null or empty string falls back to the default; Enum.Parse is case-sensitive and
        // throws on a name it does not know.
        if (!String.IsNullOrEmpty(value))
        {
            return (T)Enum.Parse(typeof(T), value);
        }

        return defaultValue;
    }

    public static List<T> ParseList<T>(string key, Dictionary<string, object> dic, List<T> defaultValue)
    {
        if (!dic.ContainsKey(key))
            return defaultValue;

        List<object> data = dic[key] as List<object>;
        if(data == null)
            return defaultValue;

        var result = new List<T>();

        // Each element is cast to T as it is enumerated, so a single mismatched element throws and
        // no list is returned.
        foreach (T value in data)
            result.Add(value);

        return result;
    }

    public static List<string> GetDescEnum(Type t)
    {
        var result = new List<string>();
        if (!t.IsEnum)
            return result;

        foreach (FieldInfo fi in t.GetFields())
        {
            var attribute = Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute)) as DescriptionAttribute;
            if (attribute != null)
            {
                result.Add(attribute.Description);
            }
        }

        // Member names are used only when no field had a Description; if even one member has one,
        // members without one are left out.
        if (result.Count == 0)
        {
            var an = Enum.GetValues(t);
            foreach (object n in an)
            {
                result.Add(n.ToString());
            }
        }

        return result;
    }
}
