/*
 * Copies a dictionary's values into a new list, in the dictionary's enumeration order.
 */
using System.Collections.Generic;

public static class DictionaryExtension
{
    public static List<TValue> ToValuesList<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
    {
        return new List<TValue>(dictionary.Values);
    }
}
