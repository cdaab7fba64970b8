/*
 * Extension that joins two texts, adding the separator only when the first text is non-empty.
 */
using UnityEngine;

public static class StringHelpers
{
    public static string AppendWithSeparator(this string oldText, string addText, string separator)
    {
        return string.IsNullOrEmpty(oldText) ? addText : oldText + separator + addText;
    }
}
