/*
 * String helpers: an ordinal character-by-character equality check, and a camel-case converter
 * that splits on spaces, hyphens and underscores.
 */
using System.Globalization;

namespace ExtWebView2.Common;
public static class StringExt
{
    /// <summary>
    /// Compares ordinal char values after the reference, null and length checks. The reverse flag
    /// changes only the scan direction, never the result.
    /// </summary>
    public static bool StringComparison(string? str1, string? str2, bool reverse = false)
    {
        // 处理引用相等性（包括两个null的情况）
        if (ReferenceEquals(str1, str2))
            return true;

        // 处理其中一个为null的情况
        if (str1 == null || str2 == null)
            return false;

        // 比较长度
        if (str1.Length != str2.Length)
            return false;

        int length = str1.Length;

        if (reverse)
        {
            // 反向比较
            for (int i = length - 1; i >= 0; i--)
            {
                if (str1[i] != str2[i])
                    return false;
            }
        }
        else
        {
            // 正向比较
            for (int i = 0; i < length; i++)
            {
                if (str1[i] != str2[i])
                    return false;
            }
        }

        return true;
    }
    
    /// <summary>
    /// Splits on space, '-' and '_', title-cases every word with the current culture, then lowers
    /// the first letter: user_name becomes userName and USER_ID becomes userId.
    /// </summary>
    public static string ToCamelCase(this string input)
    {
        if (string.IsNullOrEmpty(input))
            return input;

        // A single word keeps its inner casing, so UserName becomes userName, whereas the
        // multi-word path lowers the rest of each word.
        var words = input.Split(new[] {' ', '-', '_'}, StringSplitOptions.RemoveEmptyEntries);

        // Only separators: no word is left
        if (words.Length == 0)
            return string.Empty;

        // If there is only one word, make the first letter lowercase
        if (words.Length == 1)
            return char.ToLowerInvariant(words[0][0]) + words[0].Substring(1);

        // Title case each word
        for (var i = 0; i < words.Length; i++)
            words[i] = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(words[i].ToLower());

        // Make the first word lowercase
        return char.ToLowerInvariant(words[0][0]) + words[0].Substring(1) + string.Concat(words, 1, words.Length - 1);
    }
}
