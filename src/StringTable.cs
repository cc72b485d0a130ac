/// <summary>
/// Stand-in for the project's hidden string table. The real strings stay hidden, so each id gives
/// a placeholder made from the id alone: the same for the same id, different for different ids.
/// Consequence: trial text, exception messages and appSettings keys are placeholders, and the
/// symbologies whose patterns are hidden (Code 39, TriOptic, Code 93, EAN-8, UPC-E and
/// Interleaved 2 of 5) find nothing.
/// </summary>
internal static class StringTable
{
    internal static string Get(int id)
    {
        return "[" + id + "]";
    }
}
