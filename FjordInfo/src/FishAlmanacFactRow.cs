/*
 * Holds one almanac fact as a left and right text pair.
 */
namespace FjordInfo;

internal readonly record struct FishAlmanacFactRow(string Left, string Right);
