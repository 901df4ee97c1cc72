/*
 * Computes the exact chance that each pond reward rule ends up selected for a given population. It
 * walks the rules once in list order, carrying a distribution over which rule is currently
 * selected, and returns one chance per rule in input order.
 */
using System;
using System.Collections.Generic;

namespace FjordInfo;

/// <summary>
/// Exact reward probabilities for ordered native pond-data rules. The dynamic
/// process asks rules from highest precedence to lowest; a skipped high-quality
/// row can expose a lower-quality row.
/// </summary>
internal static class FishAlmanacPondMath
{
    internal static IReadOnlyList<float> EffectiveRewardChances(
        IReadOnlyList<FishAlmanacPondRule> rules,
        int population)
    {
        // Key -1 means no rule is selected yet; the chance of ending with none is left out of the
        // result.
        var states = new Dictionary<int, double> { [-1] = 1d };

        for (int index = 0; index < rules.Count; index++)
        {
            FishAlmanacPondRule rule = rules[index];
            var nextStates = new Dictionary<int, double>();

            foreach (var state in states)
            {
                int selected = state.Key;
                double probability = state.Value;
                // A rule is passed over if the population is too small, or if the current pick's
                // Precedence value is not greater than the rule's own, so equal values keep the
                // earlier pick.
                bool skipped = population < rule.RequiredPopulation
                    || (selected >= 0 && rules[selected].Precedence <= rule.Precedence);

                if (skipped)
                {
                    Add(nextStates, selected, probability);
                    continue;
                }

                // Rule A (precedence 1, chance 0.5) then rule B (precedence 2, chance 0.5) give
                // {none 0.5, A 0.5} after A; B splits only the none branch, ending at A 0.5 and B
                // 0.25.
                double chance = System.Math.Clamp(rule.Chance, 0f, 1f);
                Add(nextStates, selected, probability * (1d - chance));
                Add(nextStates, index, probability * chance);
            }

            states = nextStates;
        }

        var result = new float[rules.Count];
        foreach (var state in states)
        {
            if (state.Key >= 0)
            {
                result[state.Key] = (float)state.Value;
            }
        }

        return result;
    }

    private static void Add(
        IDictionary<int, double> states,
        int selectedIndex,
        double probability)
    {
        // A missing key reads as 0, so paths that reach the same pick are summed.
        states.TryGetValue(selectedIndex, out double current);
        states[selectedIndex] = current + probability;
    }
}
