namespace FjordInfo;

/// <summary>
/// Keeps virtual list scrolling bounded when rows, density, or the map frame
/// change. The provider receives only this clamped window.
/// </summary>
internal static class FishAlmanacNavigation
{
    /// <summary>
    /// The last valid offset leaves a full page of rows visible; e.g. 30 fish, 10 rows allows
    /// offsets 0 to 20.
    /// </summary>
    internal static int ClampListOffset(
        int requested,
        int fishCount,
        int visibleRows)
    {
        // With fewer fish than rows, the maximum is zero so the list cannot scroll.
        int maximumOffset = System.Math.Max(
            0,
            fishCount - System.Math.Max(1, visibleRows));

        return System.Math.Clamp(requested, 0, maximumOffset);
    }
}
