/*
 * Shared text-layout helpers: line spacing from a measured font height, finding fixed detail
 * labels in a line, turning location identifiers into spaced names, greedy wrapping with a
 * caller-supplied measure, and scroll clamping. All methods are static and keep no state, so a
 * sizing pass and a drawing pass that use the same inputs get the same results.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FjordInfo;

/// <summary>
/// Pure rich-text layout rules shared by the Fish Almanac's drawing and
/// source-text geometry passes.
/// </summary>
internal static class FishAlmanacText
{
    private static readonly string[] DetailLabels =
    {
        "Locations:",
        "Difficulty:",
        "Movement:",
        "Season:",
        "Time:",
        "Weather:",
        "Catch:",
        "Fishing level:",
        "Unique catch:",
        "Price:",
        "Smoked:",
        "Full pond",
        "Mid pond",
        "Small pond",
    };

    /// <summary>
    /// Distance between baselines. Drawing snaps this into whole source
    /// pixels and geometry uses the identical value, preventing line overlap
    /// or animated text steps.
    /// </summary>
    internal static int LineAdvance(
        int measuredFontHeight,
        int gap = 2)
    {
        // A measured height of 28 with the default gap gives 30. Heights below 1 count as 1, and
        // negative gaps count as 0.
        return System.Math.Max(1, measuredFontHeight)
            + System.Math.Max(0, gap);
    }

    /// <summary>
    /// Stardew's rich-text helper advances by twice its nominal measured
    /// height.
    /// </summary>
    internal static int DrawingLineHeight(int measuredFontHeight)
    {
        return System.Math.Max(1, measuredFontHeight)
            * 2;
    }

    internal static System.Collections.Generic
        .IReadOnlyList<(int start, int length)> FindDetailLabelRanges(
            string line)
    {
        // Collects (start, length) pairs for every occurrence of any label in DetailLabels.
        // Matching is ordinal, so letter case must agree exactly.
        var ranges = new List<(int start, int length)>();

        foreach (string label in DetailLabels)
        {
            int search = 0;
            while (search < line.Length)
            {
                int start = line.IndexOf(
                    label,
                    search,
                    System.StringComparison.Ordinal);
                if (start < 0)
                {
                    break;
                }

                // A match counts only at the start of the line or after whitespace, so "xTime:" is
                // not reported.
                bool wholeWord = start == 0
                    || char.IsWhiteSpace(line[start - 1]);

                if (wholeWord)
                {
                    ranges.Add((start, label.Length));
                }

                // Searching again after the match keeps occurrences of the same label from
                // overlapping.
                search = start + label.Length;
            }
        }

        // Ranges are gathered one label at a time, so sorting by start puts them back in
        // left-to-right order.
        return ranges
            .OrderBy(range => range.start)
            .ToArray();
    }

    internal static string HumanizeLocationName(string value)
    {
        const string generatedPrefix = "Custom_";

        // The Custom_ prefix is removed wherever it appears, in any letter case, and underscores
        // become spaces before the capital-letter pass.
        value = value.Replace(
                generatedPrefix,
                "",
                System.StringComparison.OrdinalIgnoreCase)
            .Replace('_', ' ')
            .Trim();

        var result = new System.Collections.Generic.List<char>(
            value.Length + 8);

        for (int index = 0; index < value.Length; index++)
        {
            char character = value[index];
            // A space goes before a capital that follows a lowercase letter, or that ends a run of
            // capitals before a lowercase letter. So "NPCHouse" becomes "NPC House" and
            // "SecretWoods" becomes "Secret Woods", and no space is added after an existing one.
            bool canSplitUppercase = index > 0
                && char.IsUpper(character)
                && (
                    char.IsLower(value[index - 1])
                    || (
                        char.IsUpper(value[index - 1])
                            && index + 1 < value.Length
                            && char.IsLower(value[index + 1])
                    )
                )
                && result.Count > 0
                && result[result.Count - 1] != ' ';

            if (canSplitUppercase)
            {
                result.Add(' ');
            }

            result.Add(character);
        }

        return new string(result.ToArray());
    }

    /// <summary>
    /// Greedy paragraph wrapping using the same measurement callback for the
    /// sizing pass and draw pass. Hard line breaks are preserved.
    /// </summary>
    internal static System.Collections.Generic
        .IReadOnlyList<string> Wrap(
            string value,
            int maxWidth,
            System.Func<string, int> measure)
    {
        maxWidth = System.Math.Max(1, maxWidth);
        var result = new System.Collections.Generic.List<string>();

        // Null text wraps to a single empty line. Carriage returns are dropped so that every line
        // ending splits on newline, and blank paragraphs stay as empty lines.
        foreach (string paragraph in (value ?? "")
            .Replace(
                "\r",
                "",
                System.StringComparison.Ordinal)
            .Split('\n'))
        {
            string remaining = paragraph.Trim();

            if (remaining.Length == 0)
            {
                result.Add("");
                continue;
            }

            while (remaining.Length > 0)
            {
                if (measure(remaining) <= maxWidth)
                {
                    result.Add(remaining);
                    break;
                }

                // Binary search for the longest prefix that measure reports as fitting, which
                // assumes longer prefixes never measure narrower. The low bound stays at 1 even
                // when one character is too wide, so each pass uses up at least one character.
                int low = 1;
                int high = remaining.Length;
                while (low < high)
                {
                    int middle = (low + high + 1) / 2;

                    if (measure(
                        remaining.Substring(0, middle)) <= maxWidth)
                    {
                        low = middle;
                    }
                    else
                    {
                        high = middle - 1;
                    }
                }

                int breakAt = low;
                // The last whitespace in the fitting prefix or just after it is the break, so a
                // word that ends exactly at the width stays on the line.
                int searchFrom = System.Math.Min(breakAt, remaining.Length - 1);
                // The backward search covers indices 0 through searchFrom. At one unit per
                // character and width 11, "Lake fish at dawn" fits up to "Lake fish a" and breaks
                // at the space at index 9, giving "Lake fish" and then "at dawn".
                int preferredSpace = remaining.LastIndexOfAny(
                    new char[] { ' ', '\t' },
                    searchFrom,
                    searchFrom + 1);

                // Because the remaining text is trimmed, a space at index 0 cannot occur; when
                // there is no space, the word is cut at the fitted length.
                if (preferredSpace > 0)
                {
                    breakAt = preferredSpace;
                }

                string line = remaining.Substring(0, breakAt).TrimEnd();
                if (line.Length == 0)
                {
                    line = remaining.Substring(0, 1);
                    breakAt = 1;
                }

                result.Add(line);
                remaining = remaining.Substring(breakAt).TrimStart();
            }
        }

        return result;
    }

    internal static int ClampScroll(
        int requested,
        int contentHeight,
        int viewportHeight)
    {
        // Content of 900 in a 300 viewport allows offsets from 0 to 600; content shorter than the
        // viewport pins the offset to 0.
        int maximum = System.Math.Max(
            0,
            contentHeight - System.Math.Max(1, viewportHeight));

        return System.Math.Clamp(requested, 0, maximum);
    }
}
