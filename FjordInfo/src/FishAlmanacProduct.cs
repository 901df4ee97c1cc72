/*
 * Pairs a game object with a price and a source string.
 */
using StardewValley;

namespace FjordInfo;

internal sealed record FishAlmanacProduct(
    StardewValley.Object Item,
    int Price,
    string Source);
