/*
 * Places an item name, a price and a smoked price in one row, separated by gaps, when their
 * combined width fits. Otherwise it stacks them so that each spans the full width at X 0. Fits
 * rechecks a placement against a given width.
 */
namespace FjordInfo;

/// <summary>Resolves fixed-width sell rows without allowing adjacent prices to overlap.</summary>
internal readonly record struct FishAlmanacPriceColumns(
    bool IsStacked,
    int ItemX,
    int ItemWidth,
    int PriceX,
    int PriceWidth,
    int SmokedX,
    int SmokedWidth)
{
    internal static FishAlmanacPriceColumns Create(
        int availableWidth,
        int itemWidth,
        int priceWidth,
        int smokedWidth,
        int gap = 12)
    {
        // Widths are raised to 1 and the gap to 0, so zero or negative inputs still give positive
        // columns.
        availableWidth = System.Math.Max(1, availableWidth);
        itemWidth = System.Math.Max(1, itemWidth);
        priceWidth = System.Math.Max(1, priceWidth);
        smokedWidth = System.Math.Max(1, smokedWidth);
        gap = System.Math.Max(0, gap);
        int required = itemWidth + priceWidth + smokedWidth + gap * 2;
        // For example, widths 200, 80 and 80 with a gap of 12 need 384 pixels. At 400 pixels they
        // sit side by side at X 0, 212 and 304.
        if (required > availableWidth)
        {
            return new FishAlmanacPriceColumns(
                IsStacked: true,
                ItemX: 0,
                ItemWidth: availableWidth,
                PriceX: 0,
                PriceWidth: availableWidth,
                SmokedX: 0,
                SmokedWidth: availableWidth);
        }

        int priceX = itemWidth + gap;
        int smokedX = priceX + priceWidth + gap;
        return new FishAlmanacPriceColumns(
            IsStacked: false,
            ItemX: 0,
            ItemWidth: itemWidth,
            PriceX: priceX,
            PriceWidth: priceWidth,
            SmokedX: smokedX,
            SmokedWidth: smokedWidth);
    }

    /// <summary>
    /// A stacked placement always fits. A side-by-side one fits only if the columns stay in order
    /// and the last ends within availableWidth, which may differ from the width passed to Create.
    /// </summary>
    internal bool Fits(int availableWidth)
    {
        return IsStacked
            || (ItemX + ItemWidth <= PriceX
                && PriceX + PriceWidth <= SmokedX
                && SmokedX + SmokedWidth <= availableWidth);
    }
}
