namespace FjordInfo;

/// <summary>
/// The "Label: value" facts shown under a fish's locations, two to a row; the labels are those
/// FishAlmanacText draws bold.
/// </summary>
internal static class FishAlmanacFacts
{
    /// <summary>
    /// A crab-pot fish shows only its season, catch method with water type, and unique flag. An
    /// odd count leaves the last row's Right "".
    /// </summary>
    internal static IReadOnlyList<FishAlmanacFactRow> Create(FishAlmanacEntry entry)
    {
        string season = "Season: " + Seasons(entry.SeasonKeys);
        string unique = "Unique catch: " + (entry.IsUnique ? "Yes" : "No");
        string[] facts = entry.IsCrabPot
            ?
            [
                season,
                "Catch: Crab pot" + (entry.WaterType.Length > 0 ? $" ({entry.WaterType.ToLowerInvariant()})" : ""),
                unique,
            ]
            :
            [
                $"Difficulty: {entry.Difficulty}",
                "Movement: " + OrUnknown(Capitalize(entry.Behavior)),
                season,
                "Time: " + Times(entry.TimeRanges),
                "Weather: " + Weather(entry.Weather),
                "Catch: Fishing rod",
                $"Fishing level: {entry.MinFishingLevel}",
                unique,
            ];

        return facts
            .Chunk(2)
            .Select(pair => new FishAlmanacFactRow(pair[0], pair.Length > 1 ? pair[1] : ""))
            .ToArray();
    }

    /// <summary>
    /// "All seasons" for all four; otherwise capitalized names, e.g. "Spring, Fall".
    /// </summary>
    private static string Seasons(IReadOnlyList<string> seasons)
    {
        if (seasons.Count == 4)
            return "All seasons";
        return OrUnknown(string.Join(", ", seasons.Select(Capitalize)));
    }

    /// <summary>
    /// Reads "start end" pairs, so "600 1100 1900 2600" gives "6am–11am, 7pm–2am"; a trailing
    /// unpaired or non-numeric value is ignored.
    /// </summary>
    private static string Times(string timeRanges)
    {
        int[] times = timeRanges
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(token => int.TryParse(token, out int time) ? time : -1)
            .Where(time => time >= 0)
            .ToArray();
        return OrUnknown(string.Join(
            ", ",
            times.Chunk(2)
                .Where(pair => pair.Length == 2)
                .Select(pair => ClockTime(pair[0]) + "–" + ClockTime(pair[1]))));
    }

    /// <summary>
    /// Game time as a 12-hour clock; 2600 is 2am the next day and 1230 gives "12:30pm".
    /// </summary>
    private static string ClockTime(int time)
    {
        int hour = time / 100 % 24;
        int minute = time % 100;
        int clockHour = hour % 12 == 0 ? 12 : hour % 12;
        string suffix = hour < 12 ? "am" : "pm";
        return minute == 0 ? $"{clockHour}{suffix}" : $"{clockHour}:{minute:00}{suffix}";
    }

    private static string Weather(string weather)
    {
        return weather.Equals("both", StringComparison.OrdinalIgnoreCase)
            ? "Any"
            : OrUnknown(Capitalize(weather));
    }

    private static string Capitalize(string value)
    {
        return value.Length == 0
            ? value
            : char.ToUpperInvariant(value[0]) + value[1..].ToLowerInvariant();
    }

    private static string OrUnknown(string value)
    {
        return value.Length > 0 ? value : "Unknown";
    }
}
