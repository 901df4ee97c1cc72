namespace FjordInfo;

/// <summary>
/// Row labels for products made from a fish.
/// </summary>
internal static class FishAlmanacProductLabels
{
    /// <summary>
    /// The preserved-roe row reads "Caviar" for caviar (the sturgeon's) and "Aged Roe" otherwise.
    /// </summary>
    internal static string Preserved(string qualifiedItemId)
    {
        return qualifiedItemId == "(O)445" ? "Caviar" : "Aged Roe";
    }
}
