/*
 * Finds a character's first position in a StringBuilder by scanning it character by character,
 * giving -1 when absent.
 */
using System.Text;

//
// Summary:
//     Utility class.
internal sealed class TextSearch
{
    public static int IndexOfChar(StringBuilder builder, char value)
    {
        return IndexOfChar(builder, value, 0);
    }

    /// <summary>
    /// A startIndex at or past the end returns -1.
    /// </summary>
    public static int IndexOfChar(StringBuilder builder, char value, int startIndex)
    {
        for (int length = builder.Length, i = startIndex; i < length; i++)
        {
            if (builder[i] == value)
            {
                return i;
            }
        }
        return -1;
    }
}
