namespace FjordInfo;

/// <summary>
/// Column sizing driven by the list header labels.
/// </summary>
internal static class FishAlmanacListColumnLabels
{
    private const int CheckboxGap = 4;
    private const int CountZonePadding = 2;
    private const int HeaderPadding = 2;
    private const int MinimumWidth = 24;

    /// <summary>
    /// The "Caught" header spans the checkbox, the gap and the count zone (count width + 2), and
    /// needs its measured width + 2; the count width is what makes up the rest, never below 24.
    /// 60 gives 24.
    /// </summary>
    internal static int MinimumCountWidth(int caughtHeaderWidth)
    {
        int needed = caughtHeaderWidth + HeaderPadding
            - FishAlmanacListRowGeometry.NativeCheckboxSize
            - CheckboxGap
            - CountZonePadding;
        return Math.Max(MinimumWidth, needed);
    }
}
