/*
 * Holds one quality level's label, its sale price and its smoked price.
 */
namespace FjordInfo;

internal sealed record FishAlmanacPrice(
    string Label,
    int Quality,
    int Price,
    int SmokedPrice);
