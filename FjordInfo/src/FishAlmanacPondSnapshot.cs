/*
 * Value-type record holding a label and a population count, compared by value.
 */
namespace FjordInfo;

internal readonly record struct FishAlmanacPondSnapshot(
    string Label,
    int Population);
