namespace FjordInfo;

/// <summary>
/// Whether the player has caught a fish, and how many times.
/// </summary>
internal readonly record struct FishAlmanacCatchStatus(bool WasCaught, int Count);

/// <summary>
/// Reads a player's catch history, which may key a fish by its qualified or its bare item ID.
/// </summary>
internal static class FishAlmanacCatchHistory
{
    /// <summary>
    /// The qualified key first, then the bare one: "128" and "(O)128" both give "(O)128", "128".
    /// </summary>
    internal static IReadOnlyList<string> CandidateKeys(string itemId)
    {
        return itemId.StartsWith("(O)", StringComparison.Ordinal)
            ? [itemId, itemId[3..]]
            : ["(O)" + itemId, itemId];
    }

    /// <summary>
    /// The catch count is the first value; null or empty gives 0.
    /// </summary>
    internal static int Count(int[]? values)
    {
        return values is { Length: > 0 } ? values[0] : 0;
    }

    /// <summary>
    /// Uses the first candidate key present; with none present the fish is not caught.
    /// </summary>
    internal static FishAlmanacCatchStatus Resolve(string itemId, IReadOnlyDictionary<string, int[]> history)
    {
        foreach (string key in CandidateKeys(itemId))
        {
            if (history is not null && history.TryGetValue(key, out int[] values))
                return new FishAlmanacCatchStatus(true, Count(values));
        }

        return new FishAlmanacCatchStatus(false, 0);
    }
}
