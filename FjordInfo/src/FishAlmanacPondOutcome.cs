/*
 * Immutable data holding an item, a label, a stack range, a chance and an IsNothing flag that
 * defaults to false.
 */
using StardewValley;

namespace FjordInfo;

internal sealed record FishAlmanacPondOutcome(
    Item Item,
    string Label,
    int MinStack,
    int MaxStack,
    float Chance,
    bool IsNothing = false
);
