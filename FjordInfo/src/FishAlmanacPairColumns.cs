/*
 * Splits a width into a left and a right column with a gap between them, and Fits checks that a
 * stored split still lies inside a given width.
 */
namespace FjordInfo;

/// <summary>
/// Container-relative metrics for the data-driven two-column list/detail
/// arrangement. Coordinates are relative to the outer map content.
/// </summary>
internal readonly record struct FishAlmanacPairColumns(
    int LeftX,
    int LeftWidth,
    int RightX,
    int RightWidth)
{
    internal static FishAlmanacPairColumns Create(
        int availableWidth,
        int gap = 24)
    {
        availableWidth = System.Math.Max(1, availableWidth);
        // Capping the gap at the width minus 2 leaves room for a one-pixel column on each side.
        gap = System.Math.Clamp(
            gap,
            0,
            System.Math.Max(0, availableWidth - 2));

        // The odd pixel goes to the right column: width 501 with gap 24 gives a left column of 238
        // at 0 and a right column of 239 at 262.
        int leftWidth = System.Math.Max(
            1,
            (availableWidth - gap) / 2);
        int rightX = leftWidth + gap;

        return new FishAlmanacPairColumns(
            LeftX: 0,
            LeftWidth: leftWidth,
            RightX: rightX,
            RightWidth: System.Math.Max(
                1,
                availableWidth - rightX));
    }

    internal bool Fits(int availableWidth)
    {
        return this.LeftX == 0
            && this.LeftWidth > 0
            && this.RightWidth > 0
            && this.LeftX + this.LeftWidth <= this.RightX
            && this.RightX + this.RightWidth <= availableWidth;
    }
}
