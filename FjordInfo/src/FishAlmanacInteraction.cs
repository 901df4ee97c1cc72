namespace FjordInfo;

/// <summary>
/// Tile hit-testing for placed furniture.
/// </summary>
internal static class FishAlmanacInteraction
{
    /// <summary>
    /// True when the target tile is in the footprint or under the sprite, which is drawn upward
    /// from the footprint's bottom edge; a 1x2 sprite on a 1x1 footprint at (5, 5) covers (5, 4)
    /// and (5, 5).
    /// </summary>
    internal static bool CoversTile(
        int tileX,
        int tileY,
        int spriteTilesWide,
        int spriteTilesHigh,
        int footprintTilesWide,
        int footprintTilesHigh,
        int targetX,
        int targetY)
    {
        var footprint = new FishAlmanacRect(tileX, tileY, footprintTilesWide, footprintTilesHigh);
        var sprite = new FishAlmanacRect(
            tileX,
            footprint.Bottom - spriteTilesHigh,
            spriteTilesWide,
            spriteTilesHigh);
        return footprint.Contains(targetX, targetY) || sprite.Contains(targetX, targetY);
    }
}
