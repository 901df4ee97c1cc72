/*
 * Builds an index from normalized fish item ID to its availability by walking every spawn entry of
 * every location. For each item it gathers the seasons, resolved per spawn by
 * FishAlmanacSeasonPolicy.Resolve, and the display names of its locations. It also records whether
 * any spawn marks the fish as unique and whether any spawn gave no season constraint. The final
 * pass orders seasons from spring to winter and sorts location names case-insensitively.
 */
using StardewValley;
using StardewValley.GameData.Locations;
using StardewValley.TokenizableStrings;

namespace FjordInfo;

internal static class FishAlmanacAvailabilityIndex
{
    internal static IReadOnlyDictionary<string, FishAlmanacAvailability> Build(
        IDictionary<string, LocationData> locationData)
    {
        // Every item that is seen gets an entry here, so the final projection over this dictionary
        // covers all items.
        var seasons = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);
        var locations = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);
        var unique = new HashSet<string>(StringComparer.Ordinal);
        // An item is flagged here if even one of its spawns had no season constraint, even when
        // other spawns do have one.
        var usesFishDataSeasons = new HashSet<string>(StringComparer.Ordinal);

        foreach (var (locationId, data) in locationData)
        {
            if (data.Fish == null)
                continue;

            foreach (var spawn in data.Fish)
            {
                foreach (var itemId in GetItemIds(spawn))
                {
                    if (!seasons.TryGetValue(itemId, out var itemSeasons))
                        seasons[itemId] = itemSeasons = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    var spawnSeasons = FishAlmanacSeasonPolicy.Resolve(spawn.Season?.ToString(), spawn.Condition);
                    itemSeasons.UnionWith(spawnSeasons.Seasons);
                    if (spawnSeasons.UsesFishDataSeasons)
                        usesFishDataSeasons.Add(itemId);
                    if (!locations.TryGetValue(itemId, out var itemLocations))
                        locations[itemId] = itemLocations = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
                    itemLocations.Add(GetLocationName(locationId, data));

                    // One boss spawn or one spawn with a catch limit of 1 is enough to mark the
                    // item unique.
                    if (spawn.IsBossFish || spawn.CatchLimit == 1)
                        unique.Add(itemId);
                }
            }
        }

        return seasons.ToDictionary(
            pair => pair.Key,
            pair => new FishAlmanacAvailability(
                [.. AllSeasons.Where(pair.Value.Contains)],
                locations.TryGetValue(pair.Key, out var sources)
                    ? [.. sources.OrderBy(name => name, StringComparer.CurrentCultureIgnoreCase)]
                    : Array.Empty<string>(),
                unique.Contains(pair.Key),
                usesFishDataSeasons.Contains(pair.Key)),
            StringComparer.Ordinal);
    }

    private static IEnumerable<string> GetItemIds(SpawnFishData spawn)
    {
        // Both the fixed ID and each random candidate count. Blank entries are skipped, and
        // repeated IDs are harmless because the results feed sets.
        if (!string.IsNullOrWhiteSpace(spawn.ItemId))
            yield return NormalizeItemId(spawn.ItemId);
        if (spawn.RandomItemId == null)
            yield break;
        foreach (var itemId in spawn.RandomItemId)
        {
            if (!string.IsNullOrWhiteSpace(itemId))
                yield return NormalizeItemId(itemId);
        }
    }

    private static string NormalizeItemId(string itemId)
    {
        itemId = itemId.Trim();
        // For example, " (O)128 " becomes "128". Other prefixes such as "(F)" are kept.
        return itemId.StartsWith("(O)", StringComparison.Ordinal) ? itemId[3..] : itemId;
    }

    private static string GetLocationName(string locationId, LocationData data)
    {
        // Tries the token-parsed data display name first, then the live location's display name,
        // then the raw ID. Whichever is used passes through HumanizeLocationName.
        var displayName = !string.IsNullOrWhiteSpace(data.DisplayName)
            ? TokenParser.ParseText(data.DisplayName)
            : null;
        if (string.IsNullOrWhiteSpace(displayName))
            displayName = Game1.getLocationFromName(locationId)?.DisplayName;
        return !string.IsNullOrWhiteSpace(displayName)
            ? FishAlmanacText.HumanizeLocationName(displayName)
            : FishAlmanacText.HumanizeLocationName(locationId);
    }

    private static readonly string[] AllSeasons = ["spring", "summer", "fall", "winter"];
}

internal sealed record FishAlmanacAvailability(
    IReadOnlyList<string> Seasons,
    IReadOnlyList<string> Locations,
    bool IsUnique,
    bool UsesFishDataSeasons = false);
