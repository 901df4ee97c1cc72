using System.Globalization;

namespace FjordInfo;

/// <summary>
/// One Data/Fish entry, rod or crab-pot fish, plus the seasons, locations and one-time-catch flag
/// that the live spawn data adds.
/// </summary>
internal sealed record FishAlmanacEntry(
    string ItemId,
    string InternalName,
    bool IsCrabPot,
    int Difficulty,
    string Behavior,
    string TimeRanges,
    IReadOnlyList<string> DataSeasons,
    string Weather,
    int MinFishingLevel,
    string WaterType)
{
    /// <summary>
    /// Locations text for a fish that no location spawn lists.
    /// </summary>
    internal const string UnknownLocations = "Unknown";

    private static readonly string[] AllSeasons = ["spring", "summer", "fall", "winter"];

    /// <summary>
    /// Lower-case season names in calendar order, without repeats; all four marks a year-round
    /// fish.
    /// </summary>
    internal IReadOnlyList<string> SeasonKeys { get; init; } = DataSeasons;

    /// <summary>
    /// Location names joined by ", ".
    /// </summary>
    internal string Locations { get; init; } = UnknownLocations;

    internal bool IsUnique { get; init; }

    /// <summary>
    /// Reads the raw entry only, with no side effects. Field 1 "trap" marks a crab-pot fish, whose
    /// water type is field 4; a rod fish has difficulty, behavior, times, seasons and weather in
    /// fields 1, 2, 5, 6 and 7 and its minimum fishing level in field 12. Missing fields give ""
    /// or 0.
    /// </summary>
    internal static FishAlmanacEntry Parse(string itemId, string rawFishData)
    {
        string[] fields = (rawFishData ?? "").Split('/');
        string Field(int index) => index < fields.Length ? fields[index].Trim() : "";
        int Number(int index) =>
            int.TryParse(Field(index), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : 0;

        if (Field(1).Equals("trap", StringComparison.OrdinalIgnoreCase))
        {
            // Crab pots catch all year and have no difficulty, time, weather or level.
            return new FishAlmanacEntry(itemId, Field(0), true, 0, "", "", AllSeasons, "", 0, Field(4));
        }

        return new FishAlmanacEntry(
            itemId,
            Field(0),
            false,
            Number(1),
            Field(2),
            Field(5),
            OrderSeasons(Field(6).Split(' ', StringSplitOptions.RemoveEmptyEntries)),
            Field(7),
            Number(12),
            "");
    }

    /// <summary>
    /// Null availability keeps the fish data seasons, "Unknown" locations and not unique; so do the
    /// seasons when some spawn defers to the fish data.
    /// </summary>
    internal FishAlmanacEntry WithAvailability(FishAlmanacAvailability? availability)
    {
        if (availability is null)
            return this with { SeasonKeys = DataSeasons, Locations = UnknownLocations, IsUnique = false };

        string locations = string.Join(
            ", ",
            availability.Locations.Where(name => !string.IsNullOrWhiteSpace(name)));
        return this with
        {
            SeasonKeys = availability.UsesFishDataSeasons ? DataSeasons : OrderSeasons(availability.Seasons),
            Locations = locations.Length > 0 ? locations : UnknownLocations,
            IsUnique = availability.IsUnique,
        };
    }

    /// <summary>
    /// Keeps only the four season names, in calendar order; case is ignored.
    /// </summary>
    private static string[] OrderSeasons(IEnumerable<string> seasons)
    {
        var present = new HashSet<string>(seasons, StringComparer.OrdinalIgnoreCase);
        return [.. AllSeasons.Where(present.Contains)];
    }
}
