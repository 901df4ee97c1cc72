/*
 * Derives a scrollbar thumb's height and position from the track, content and viewport sizes and
 * the scroll offset. The bar is hidden when the content fits inside the viewport.
 */
namespace FjordInfo;

/// <summary>
/// Relative thumb geometry for a bounded two-axis map. The map-owned scrolling
/// widget supplies the content extent; rendering and hit testing reuse this
/// result instead of duplicating geometry in the menu chain.
/// </summary>
internal readonly record struct FishAlmanacScrollbarMetrics(
    bool IsVisible,
    int ThumbY,
    int ThumbHeight,
    int MaximumOffset)
{
    internal static FishAlmanacScrollbarMetrics Create(
        int trackHeight,
        int contentExtent,
        int viewportExtent,
        int offset,
        int minimumThumbHeight = 24)
    {
        trackHeight = System.Math.Max(1, trackHeight);
        contentExtent = System.Math.Max(0, contentExtent);
        viewportExtent = System.Math.Max(1, viewportExtent);

        int maximumOffset = System.Math.Max(
            0,
            contentExtent - viewportExtent);
        // When nothing can scroll, the bar is hidden and the thumb fills the whole track.
        if (maximumOffset == 0)
        {
            return new FishAlmanacScrollbarMetrics(
                false,
                0,
                trackHeight,
                0);
        }

        // The thumb height is the track scaled by the viewport's share of the content, raised to
        // the minimum thumb height but never past the track. Track 200, content 1000 and viewport
        // 250 give 50; content 10000 would give 5, which is raised to 24.
        int thumbHeight = System.Math.Clamp(
            (int)System.Math.Round(
                trackHeight
                    * viewportExtent
                    / (double)System.Math.Max(1, contentExtent)),
            System.Math.Min(
                trackHeight,
                System.Math.Max(1, minimumThumbHeight)),
            trackHeight);

        int clampedOffset = System.Math.Clamp(
            offset,
            0,
            maximumOffset);
        int travel = trackHeight - thumbHeight;
        // The offset maps linearly onto the travel the thumb leaves free: with the 50-pixel thumb,
        // offset 375 of 750 gives a Y of 75.
        int thumbY = (int)System.Math.Round(
            travel * clampedOffset / (double)maximumOffset);

        return new FishAlmanacScrollbarMetrics(
            true,
            thumbY,
            thumbHeight,
            maximumOffset);
    }
}
