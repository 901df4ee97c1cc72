namespace FjordInfo;

/// <summary>
/// Sizing for text drawn bold, that is twice, one pixel apart.
/// </summary>
internal static class FishAlmanacBoldText
{
    /// <summary>
    /// The second copy sits one pixel right, so the slot needs one pixel more than the text; 40
    /// gives 41.
    /// </summary>
    internal static int RequiredSlotWidth(int measuredWidth)
    {
        return Math.Max(0, measuredWidth) + 1;
    }
}
