/*
 * Immutable records for single pond output entries, and for groups that bundle such entries under
 * one item, label and stack range.
 */
using System.Collections.Generic;
using StardewValley;

namespace FjordInfo;

internal sealed record FishAlmanacPondOutput(
    Item Item,
    string Label,
    int RuleIndex,
    float ResolutionShare,
    int RequiredPopulation,
    int MinStack,
    int MaxStack
);

internal sealed record FishAlmanacPondOutputGroup(
    Item Item,
    string Label,
    int MinStack,
    int MaxStack,
    IReadOnlyList<FishAlmanacPondOutput> Entries
);
