/*
 * Works out what a fish pond for one fish can produce each day and at what odds, from the game's
 * pond data. Create reads the raw pond entry, keeps only rewards whose conditions pass for a test
 * fish, and records one rule per kept reward and one output per item it resolves to. Each output's
 * daily chance is the product of the base produce chance, its rule's effective chance at a given
 * population and its share of that rule. Outcomes and DisplaySnapshots build on those chances.
 */
using StardewValley;
using StardewValley.Buildings;
using StardewValley.GameData.FishPonds;
using StardewValley.Internal;

namespace FjordInfo;

internal sealed record FishAlmanacPondDetails(
    bool IsCompatible,
    int MaxPopulation,
    float BaseMinProduceChance,
    float BaseMaxProduceChance,
    IReadOnlyList<FishAlmanacPondRule> Rules,
    IReadOnlyList<FishAlmanacPondOutput> Outputs)
{
    /// <summary>
    /// Uses the same qualified id that Create treats as roe.
    /// </summary>
    internal bool HasRoe => Outputs.Any(output => output.Item.QualifiedItemId is "(O)812");

    /// <summary>
    /// The three factors multiply, so 0.5 produce chance × 0.4 rule chance × 0.5 share gives 0.1;
    /// RuleIndex is the rule's position in Rules, set in Create.
    /// </summary>
    internal float DailyChance(FishAlmanacPondOutput output, int population)
    {
        var effectiveChances = FishAlmanacPondMath.EffectiveRewardChances(Rules, population);
        return FishAlmanacPondText.DailyProduceChance(BaseMinProduceChance, BaseMaxProduceChance, population) *
               effectiveChances[output.RuleIndex] * output.ResolutionShare;
    }

    /// <summary>
    /// Outcomes takes one minus this sum as the chance of producing nothing.
    /// </summary>
    internal float AnyOutputChance(int population)
        => Outputs.Sum(output => DailyChance(output, population));

    /// <summary>
    /// Outputs with the same item id, label and stack range merge into one group, and the group's
    /// first entry supplies the item.
    /// </summary>
    internal IReadOnlyList<FishAlmanacPondOutputGroup> GroupedOutputs()
        => Outputs
            .GroupBy(output => (output.Item.QualifiedItemId, output.Label, output.MinStack, output.MaxStack))
            .Select(group =>
                new FishAlmanacPondOutputGroup(
                    group.First().Item,
                    group.Key.Label,
                    group.Key.MinStack,
                    group.Key.MaxStack,
                    [..group]))
            .ToArray();

    internal float DailyChance(FishAlmanacPondOutputGroup output, int population)
        => output.Entries.Sum(entry => DailyChance(entry, population));

    /// <summary>
    /// The 0.0001 cutoff drops entries too small to show; ties in chance sort by label, ignoring
    /// case.
    /// </summary>
    internal IReadOnlyList<FishAlmanacPondOutcome> Outcomes(int population)
    {
        var outcomes = GroupedOutputs()
            .Select(output =>
                new FishAlmanacPondOutcome(
                    output.Item,
                    output.Label,
                    output.MinStack,
                    output.MaxStack,
                    DailyChance(output, population)))
            .Where(output => output.Chance > 0.0001f)
            .ToList();

        // Clamped at zero so that summed chances above 1 give no negative entry.
        var nothingProb = Math.Max(0f, 1f - AnyOutputChance(population));
        if (nothingProb > 0.0001f)
        {
            outcomes.Add(new FishAlmanacPondOutcome(null, "Nothing", 0, 0, nothingProb, true));
        }

        return outcomes
            .OrderByDescending(output => output.Chance)
            .ThenBy(output => output.Label, StringComparer.CurrentCultureIgnoreCase)
            .ToArray();
    }

    /// <summary>
    /// The full pond is always listed, while mid and small are added only when their rounded
    /// percentages differ from the snapshots already chosen.
    /// </summary>
    internal IReadOnlyList<FishAlmanacPondSnapshot> DisplaySnapshots()
    {
        var fullPond = new FishAlmanacPondSnapshot("Full pond", this.MaxPopulation);
        if (this.MaxPopulation <= 1)
        {
            return [fullPond];
        }

        var fullSignature = SnapshotSignature(this.MaxPopulation);
        const int smallPopulation = 1;
        var smallSignature = SnapshotSignature(smallPopulation);
        var hasDistinctSmallSnapshot = smallSignature != fullSignature;

        // MaxPopulation 10 gives (11)/2 = 5, inside [2, 9]; MaxPopulation 2 gives 1, raised to 2,
        // which matches the full pond and is dropped.
        var midPopulation = Math.Clamp((this.MaxPopulation + 1) / 2, 2, Math.Max(2, this.MaxPopulation - 1));
        var midSignature = SnapshotSignature(midPopulation);
        var hasDistinctMidSnapshot =
            midPopulation > smallPopulation
            && midSignature != fullSignature
            && (!hasDistinctSmallSnapshot || midSignature != smallSignature);

        var snapshots = new List<FishAlmanacPondSnapshot>(1 + (hasDistinctMidSnapshot ? 1 : 0) + (hasDistinctSmallSnapshot ? 1 : 0))
        {
            fullPond,
        };
        if (hasDistinctMidSnapshot)
        {
            snapshots.Add(new FishAlmanacPondSnapshot("Mid pond", midPopulation));
        }
        if (hasDistinctSmallSnapshot)
        {
            snapshots.Add(new FishAlmanacPondSnapshot("Small pond", smallPopulation));
        }

        return snapshots;
    }

    /// <summary>
    /// Compares formatted percentages, so differences below display precision do not create an
    /// extra snapshot.
    /// </summary>
    private string SnapshotSignature(int population)
        => string.Join(
            '|',
            GroupedOutputs()
                .Select(output => FishAlmanacPondText.Percent(DailyChance(output, population)))
                .Prepend(FishAlmanacPondText.Percent(AnyOutputChance(population))));

    internal static FishAlmanacPondDetails Create(string fishItemId)
    {
        var pondData = FishPond.GetRawData(fishItemId);

        if (pondData is null)
        {
            // A fish with no pond entry yields incompatible details with no rules or outputs.
            return new FishAlmanacPondDetails(false, 0, 0f, 0f, [], []);
        }

        // The test fish is the input item for reward conditions and the flavour source for roe.
        var testFish = ItemRegistry.Create<StardewValley.Object>("(O)" + fishItemId);
        var rules = new List<FishAlmanacPondRule>();
        var outputs = new List<FishAlmanacPondOutput>();

        foreach (var reward in pondData.ProducedItems ?? [])
        {
            // Conditions are checked at Game1.currentLocation, so results can change with the
            // player's location.
            if (!GameStateQuery.CheckConditions(reward.Condition, Game1.currentLocation, inputItem: testFish))
            {
                continue;
            }

            // The rule is added before items resolve, so a reward that yields no items still
            // counts in the effective chances.
            var ruleIndex = rules.Count;
            rules.Add(new FishAlmanacPondRule(reward.RequiredPopulation, reward.Precedence, reward.Chance));

            var isRoe = ItemRegistry.QualifyItemId(reward.ItemId) is "(O)812";
            Item[] items = isRoe
                ? [ItemRegistry.GetObjectTypeDefinition().CreateFlavoredRoe(testFish)]
                : ItemQueryResolver
                    .TryResolve(reward, new ItemQueryContext(), ItemQuerySearchMode.AllOfTypeItem)
                    .Select(result => result.Item)
                    .OfType<Item>()
                    .ToArray();
            if (items.Length == 0)
            {
                continue;
            }

            foreach (var item in items)
            {
                // Each resolved item gets an equal share: three items get 1/3 each.
                var normalizedStack = FishAlmanacPondStack.Normalize(reward.MinStack, reward.MaxStack, item.Stack);
                outputs.Add(new FishAlmanacPondOutput(
                    item,
                    isRoe ? "Roe" : item.DisplayName,
                    ruleIndex,
                    1f / items.Length,
                    reward.RequiredPopulation,
                    normalizedStack.MinStack,
                    normalizedStack.MaxStack));
            }
        }

        // A non-positive MaxPopulation falls back to 10.
        var maxPopulation = pondData.MaxPopulation > 0 ? pondData.MaxPopulation : 10;

        return new FishAlmanacPondDetails(
            IsCompatible: true,
            MaxPopulation: maxPopulation,
            BaseMinProduceChance: pondData.BaseMinProduceChance,
            BaseMaxProduceChance: pondData.BaseMaxProduceChance,
            Rules: rules,
            Outputs: outputs);
    }
}
