namespace FjordInfo;

/// <summary>
/// Decides which fish a filter tab lists.
/// </summary>
internal static class FishAlmanacFilters
{
    /// <summary>
    /// "all" takes every fish. A season takes the fish of that season, except year-round fish (all
    /// four seasons), which would crowd every tab and so stand under "all" only.
    /// </summary>
    internal static bool Includes(FishAlmanacEntry entry, string filter)
    {
        if (string.Equals(filter, "all", StringComparison.OrdinalIgnoreCase))
            return true;

        return entry.SeasonKeys.Count < 4
            && entry.SeasonKeys.Contains(filter, StringComparer.OrdinalIgnoreCase);
    }
}
