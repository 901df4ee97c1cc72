/*
 * Works out which seasons a spawn entry allows from its explicit season and any LOCATION_SEASON
 * clauses in its comma-separated condition. The explicit season starts the set, and each such
 * clause narrows it by intersection. A negated clause contributes the complement of its seasons.
 * If nothing constrains the entry, the result is an empty list flagged to use fish-data seasons.
 */
namespace FjordInfo;

internal readonly record struct FishAlmanacSpawnSeasons(
    IReadOnlyList<string> Seasons,
    bool UsesFishDataSeasons);

internal static class FishAlmanacSeasonPolicy
{
    internal static FishAlmanacSpawnSeasons Resolve(string? explicitSeason, string? condition)
    {
        HashSet<string>? availableSeasons = ParseSeason(explicitSeason);
        // For example, with no season and the condition "LOCATION_SEASON Here spring summer,
        // !LOCATION_SEASON Here summer", the first clause gives {spring, summer}; "Here" is
        // dropped because it is not a season. The second clause gives {spring, fall, winter}, and
        // the intersection is ["spring"].
        foreach (var clause in (condition ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            var tokens = clause.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (tokens.Length == 0)
                continue;

            var negated = tokens[0].StartsWith('!');
            var queryName = tokens[0].TrimStart('!');
            if (!queryName.Equals("LOCATION_SEASON", StringComparison.OrdinalIgnoreCase))
                continue;

            var querySeasons = tokens.Skip(1)
                .Select(token => token.ToLowerInvariant())
                .Where(token => AllSeasons.Contains(token, StringComparer.Ordinal))
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            // A clause that names no recognized season is ignored rather than emptying the set.
            if (querySeasons.Count == 0)
                continue;
            if (negated)
                querySeasons = AllSeasons.Where(season => !querySeasons.Contains(season)).ToHashSet(StringComparer.OrdinalIgnoreCase);
            if (availableSeasons == null)
                availableSeasons = querySeasons;
            else
                availableSeasons.IntersectWith(querySeasons);
        }

        // Intersections can leave an empty set. That yields an empty list flagged false, which is
        // different from the unconstrained null case.
        return availableSeasons is null
            ? new FishAlmanacSpawnSeasons(Array.Empty<string>(), true)
            : new FishAlmanacSpawnSeasons([.. AllSeasons.Where(availableSeasons.Contains)], false);
    }

    private static HashSet<string>? ParseSeason(string? season)
    {
        if (string.IsNullOrWhiteSpace(season))
            return null;

        season = season.Trim().ToLowerInvariant();
        // An unrecognized explicit season counts as no constraint.
        return AllSeasons.Contains(season, StringComparer.Ordinal)
            ? new HashSet<string>([season], StringComparer.OrdinalIgnoreCase)
            : null;
    }

    private static readonly string[] AllSeasons = ["spring", "summer", "fall", "winter"];
}
