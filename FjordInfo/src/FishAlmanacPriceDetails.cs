using StardewValley;

namespace FjordInfo;

/// <summary>
/// A fish's sell prices for one player at each quality, its roe products, and its pond outputs.
/// </summary>
internal sealed record FishAlmanacPriceDetails(
    IReadOnlyList<FishAlmanacPrice> FishPrices,
    FishAlmanacProduct? Roe,
    FishAlmanacProduct? PreservedRoe,
    FishAlmanacPondDetails Pond)
{
    private static readonly (string Label, int Quality)[] Qualities =
    [
        ("Regular", 0),
        ("Silver", 1),
        ("Gold", 2),
        ("Iridium", 4),
    ];

    /// <summary>
    /// Prices come from the catcher's sellToStorePrice, so that player's professions apply. Roe
    /// rows exist only when the fish's pond makes roe; the sturgeon's preserved roe is caviar
    /// rather than aged roe.
    /// </summary>
    internal static FishAlmanacPriceDetails Create(string fishItemId, long catcherId)
    {
        var objects = ItemRegistry.GetObjectTypeDefinition();
        FishAlmanacPrice[] prices = Qualities
            .Select(tier =>
            {
                var fish = ItemRegistry.Create<StardewValley.Object>("(O)" + fishItemId, quality: tier.Quality);
                // The smoked fish is set to the same quality as the fish it is made from.
                var smoked = objects.CreateFlavoredSmokedFish(fish);
                smoked.Quality = tier.Quality;
                return new FishAlmanacPrice(
                    tier.Label,
                    tier.Quality,
                    fish.sellToStorePrice(catcherId),
                    smoked.sellToStorePrice(catcherId));
            })
            .ToArray();

        var pond = FishAlmanacPondDetails.Create(fishItemId);
        if (!pond.HasRoe)
            return new FishAlmanacPriceDetails(prices, null, null, pond);

        var ingredient = ItemRegistry.Create<StardewValley.Object>("(O)" + fishItemId);
        var roe = objects.CreateFlavoredRoe(ingredient);
        var preserved = ingredient.QualifiedItemId == "(O)698"
            ? ItemRegistry.Create<StardewValley.Object>("(O)445")
            : objects.CreateFlavoredAgedRoe(roe);
        return new FishAlmanacPriceDetails(
            prices,
            new FishAlmanacProduct(roe, roe.sellToStorePrice(catcherId), "Fish pond"),
            new FishAlmanacProduct(preserved, preserved.sellToStorePrice(catcherId), "Preserves jar"),
            pond);
    }
}
