namespace FjordInfo;

/// <summary>
/// Normalizes one pond-data row. Native min/max fields are independent, so a
/// missing maximum cannot inherit a configured minimum.
/// </summary>
internal static class FishAlmanacPondStack
{
    internal static (int MinStack, int MaxStack) Normalize(
        int configuredMinimum,
        int configuredMaximum,
        int resolvedStack)
    {
        // A missing minimum or maximum each falls back to the resolved stack on its own.
        int resolved = System.Math.Max(1, resolvedStack);
        int minimum = configuredMinimum > 0 ? configuredMinimum : resolved;
        int maximum = configuredMaximum > 0 ? configuredMaximum : resolved;

        return (minimum, System.Math.Max(minimum, maximum));
    }
}
