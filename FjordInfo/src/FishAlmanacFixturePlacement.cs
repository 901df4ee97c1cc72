namespace FjordInfo;

/// <summary>
/// Finds a tile for the validation fixture.
/// </summary>
internal static class FishAlmanacFixturePlacement
{
    /// <summary>
    /// Scans row by row, left to right, for the first tile both tests accept; canPlace runs only
    /// for candidate tiles. Null when none is found.
    /// </summary>
    internal static (int X, int Y)? FindFirst(
        int width,
        int height,
        Func<int, int, bool> candidate,
        Func<int, int, bool> canPlace)
    {
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                if (candidate(x, y) && canPlace(x, y))
                    return (x, y);
            }
        }

        return null;
    }
}
