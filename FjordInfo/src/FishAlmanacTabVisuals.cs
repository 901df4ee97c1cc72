namespace FjordInfo;

/// <summary>
/// Filter tab icons, in the same order and with the same IDs as the menu's FilterOptions: all,
/// spring, summer, fall, winter.
/// </summary>
internal static class FishAlmanacTabVisuals
{
    internal static IReadOnlyList<string> IconIds { get; } = ["(O)145", "(O)18", "(O)402", "(O)276", "(O)418"];
}
