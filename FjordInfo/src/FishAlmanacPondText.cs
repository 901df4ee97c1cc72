/*
 * Formats pond facts for display: a daily chance that scales with population, percentages,
 * quantity ranges and fish-count headings.
 */
namespace FjordInfo;

/// <summary>
/// Display formatting for farm-pond facts: produce chance, quantities and
/// population headings.
/// </summary>
internal static class FishAlmanacPondText
{
    internal static float DailyProduceChance(
        float minimum,
        float maximum,
        int population)
    {
        if (minimum >= maximum)
        {
            return System.Math.Clamp(minimum, 0f, 1f);
        }

        // Interpolates by population over 10: minimum 0.15, maximum 0.95 and population 5 give
        // 0.55. Above 10 fish the value passes the maximum, and only the clamp to 1 stops it.
        return System.Math.Clamp(
            minimum + ((maximum - minimum) * System.Math.Max(0, population) / 10f),
            0f,
            1f);
    }

    internal static string Percent(float chance)
    {
        // Shows at most one decimal, so 0.25 prints as 25% and 0.333 as 33.3%.
        return $"{System.Math.Clamp(chance, 0f, 1f) * 100f:0.#}%";
    }

    internal static string Quantity(int minimum, int maximum)
    {
        // The minimum is at least 1 and the maximum at least the minimum, so (3, 1) prints 3 and
        // (2, 5) prints 2-5.
        minimum = System.Math.Max(1, minimum);
        maximum = System.Math.Max(minimum, maximum);
        return minimum == maximum
            ? minimum.ToString()
            : $"{minimum}-{maximum}";
    }

    internal static string Population(int population)
    {
        return population == 1
            ? "1 fish"
            : $"{population} fish";
    }

    internal static string SnapshotHeading(string label, int population)
    {
        return $"{label} ({Population(population)})";
    }
}
