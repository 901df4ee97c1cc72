namespace FjordInfo;

/// <summary>
/// One native pond-output rule with its source precedence and chance.
/// </summary>
internal readonly record struct FishAlmanacPondRule(
    int RequiredPopulation,
    int Precedence,
    float Chance);
