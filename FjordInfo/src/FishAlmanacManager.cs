/*
 * Adds a custom furniture item, its texture, a Fish Shop listing gated on base fishing level 10,
 * and a farm event announcing it, by editing game assets when the game requests them. When the
 * player interacts with a tile, TryOpen looks for the almanac on that tile or on the grab tile and
 * opens the almanac menu with Data/Fish and an availability index built from Data/Locations.
 * MigratePlacedDecorations runs only on the host and rebuilds any placed copy that is not a 1x1
 * decor piece. The remaining methods support validation: one checks the asset edits and many
 * helper types against fixed expectations, and two place or inspect a test copy in the player's
 * home.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Netcode;
using StardewModdingAPI;
using StardewModdingAPI.Events;
using StardewValley;
using StardewValley.Delegates;
using StardewValley.GameData.Locations;
using StardewValley.GameData.Shops;
using StardewValley.Locations;
using StardewValley.Menus;
using StardewValley.Network;
using StardewValley.Objects;

namespace FjordInfo;

/// <summary>
/// Owns the Fisher's Almanac unlock, sale, furniture registration, and multiplayer-safe placement behavior.
/// </summary>
internal sealed class FishAlmanacManager
{
    /// <summary>
    /// The unqualified id keys the Data/Furniture and shop entries. The qualified form adds the
    /// "(F)" furniture prefix and is what placed items are compared against everywhere below.
    /// </summary>
    internal const string ItemId = "garnovex.FjordInfo_FishersAlmanac";
    internal const string QualifiedItemId = "(F)" + ItemId;
    internal const string EventId = "garnovex.FjordInfo.FishersAlmanacVisit";
    /// <summary>
    /// This name is registered as a custom event precondition in the constructor and also appears
    /// in the event key. The level written after it in that key is read by ReadLevel.
    /// </summary>
    internal const string EventPrecondition = "garnovex.FjordInfo_FishersAlmanacUnlocked";
    /// <summary>
    /// The furniture data entry names this asset as its texture, and OnAssetRequested supplies the
    /// PNG under the same name.
    /// </summary>
    internal const string TextureAsset = "Mods\\garnovex.FjordInfo\\FishersAlmanac";
    /// <summary>
    /// The furniture data, the shop entry and the event dialogue all take this price from here.
    /// Validation compares the shop price and the dialogue text against it, so all of them stay in
    /// step.
    /// </summary>
    internal const int Price = 2500;
    /// <summary>
    /// This modData marker identifies almanacs that PlaceValidationFixture placed, so the status
    /// report can tell them apart from copies the player placed.
    /// </summary>
    private const string ValidationFixtureKey = "garnovex.FjordInfo/FishersAlmanacValidationFixture";

    private readonly IModHelper helper;
    private readonly IMonitor monitor;

    /// <summary>
    /// N0 with the invariant culture always gives "2,500g", whatever the player's locale. The event
    /// dialogue and validation's willyOffer check both search for this exact string.
    /// </summary>
    internal static string FormattedPrice => Price.ToString("N0", System.Globalization.CultureInfo.InvariantCulture) + "g";

    internal FishAlmanacManager(IModHelper helper, IMonitor monitor)
    {
        this.helper = helper;
        this.monitor = monitor;
        // The check uses the unmodified skill level, so temporary fishing buffs cannot unlock the
        // event early. It returns false while no player exists.
        Event.RegisterPrecondition(EventPrecondition, static (_, _, args) =>
            Game1.player is not null && Game1.player.GetUnmodifiedSkillLevel(Farmer.fishingSkill) >= ReadLevel(args));
    }

    internal void OnAssetRequested(AssetRequestedEventArgs e)
    {
        if (e.NameWithoutLocale.IsEquivalentTo("Data/Furniture"))
        {
            e.Edit(asset =>
            {
                // Assigning through the indexer overwrites any existing entry, so re-running the
                // edit after a cache reload leaves a single entry. Field 1 is "decor", field 2 is
                // the 1x2 sprite size and field 3 is the 1x1 bounding box. GetValidationStatus
                // checks exactly these three fields.
                asset.AsDictionary<string, string>().Data[ItemId] =
                    $"Fisher's Almanac/decor/1 2/1 1/1/{Price}/2/Fisher's Almanac/0/{TextureAsset}/true";
            });
        }
        else if (e.NameWithoutLocale.IsEquivalentTo(TextureAsset))
        {
            // The PNG is read lazily, only when the game first asks for the texture. Exclusive
            // priority asks SMAPI to treat this mod as the sole provider of the asset.
            e.LoadFrom(() => this.helper.ModContent.Load<Texture2D>("assets/fishers-almanac.png"), AssetLoadPriority.Exclusive);
        }
        else if (e.NameWithoutLocale.IsEquivalentTo("Data/Shops"))
        {
            e.Edit(asset =>
            {
                // If no FishShop entry exists, the edit leaves the data unchanged and no listing
                // is added.
                if (!asset.AsDictionary<string, ShopData>().Data.TryGetValue("FishShop", out ShopData fishShop))
                    return;

                // Any earlier entry matching either id is removed before the fresh one is added,
                // so repeated edits never produce duplicate listings.
                fishShop.Items.RemoveAll(item => item.Id == ItemId || item.ItemId == QualifiedItemId);
                // The edit runs at Late priority, so it acts on the list after normal-priority
                // edits have been applied. The condition is a game state query that requires the
                // current player's base fishing level to be at least 10.
                fishShop.Items.Add(new ShopItemData
                {
                    Id = ItemId,
                    ItemId = QualifiedItemId,
                    Price = Price,
                    Condition = "PLAYER_BASE_FISHING_LEVEL Current 10",
                });
            }, AssetEditPriority.Late);
        }
        else if (e.NameWithoutLocale.IsEquivalentTo("Data/Events/Farm"))
        {
            e.Edit(asset =>
            {
                // "@" is replaced with the farmer's name. The text deliberately closes the speak
                // command's quote and inserts "/pause 400/speak Willy" to split the dialogue into
                // two speeches. Any extra double quote added here would break the event script.
                string dialogue = "Ahoy, @! Reaching Fishing level 10 is no small feat." +
                    "$h#$b#I've put a Fisher's Almanac together for anglers who've mastered the waters. " +
                    "It lists every known catch, along with its habits and difficulty.\"/pause 400/speak Willy \"You'll find it in my shop for " +
                    FormattedPrice + ". Set it down at home and use the action button whenever ye need to plan a trip.$h";
                // The key is the event id plus the precondition with level 10, and ReadLevel
                // returns 10 for it. validation's willyVisit check looks for exactly this prefix.
                // The script positions the farmer and Willy, moves Willy in, shows the dialogue,
                // and moves him out before ending.
                asset.AsDictionary<string, string>().Data[EventId + "/" + EventPrecondition + " 10"] =
                    "none/-1000 -1000/farmer 64 15 2 Willy 64 10 2/skippable/viewport 64 14 true/move Willy 0 3 2/pause 500/" +
                    $"speak Willy \"{dialogue}\"/move Willy 0 -5 0/end";
            });
        }
    }

    /// <summary>
    /// Returns true only when a menu was opened. Checking the clicked tile first and then the grab
    /// tile lets both clicking and facing the almanac open it.
    /// </summary>
    internal bool TryOpen(GameLocation location, Vector2 tile)
    {
        Furniture almanac = FindAt(location, tile);
        Vector2 grabTile = Game1.player.GetGrabTile();
        // The second lookup is skipped when the grab tile is the same tile that was already
        // checked.
        if (almanac is null && grabTile != tile)
            almanac = FindAt(location, grabTile);

        if (almanac is null)
            return false;

        // Both assets are loaded again on every open, so edits made since the last open are
        // reflected in the menu. Assigning activeClickableMenu replaces whatever menu was active.
        var availability = FishAlmanacAvailabilityIndex.Build(
            this.helper.GameContent.Load<Dictionary<string, LocationData>>("Data/Locations"));
        Game1.activeClickableMenu = new FishAlmanacMenu(
            this.helper.GameContent.Load<Dictionary<string, string>>("Data/Fish"),
            availability);

        Game1.playSound("bigSelect");
        return true;
    }

    internal void MigratePlacedDecorations()
    {
        // Only the host changes placed furniture here, and the changes then reach other players
        // through the game's own sync.
        if (!Context.IsWorldReady || !Context.IsMainPlayer)
            return;

        int migrated = 0;
        // ForEachLocation visits every location. Returning true from the callback continues the
        // walk.
        Utility.ForEachLocation(location =>
        {
            foreach (Furniture item in location.furniture)
            {
                if (item.QualifiedItemId != QualifiedItemId)
                    continue;

                // Restore the canonical 1x1 decorative state instead of directly writing to netcode fields.
                if (item.furniture_type.Value != Furniture.decor || item.getTilesWide() != 1 || item.getTilesHigh() != 1)
                {
                    // InitializeAtTile rebuilds the item's type, size and bounds from its current
                    // furniture data at its existing tile.
                    item.InitializeAtTile(item.TileLocation);
                    migrated++;
                }
            }

            return true;
        });

        // A log line is written only when something was converted, and it uses the plural for more
        // than one. For example, 1 gives "item" and 3 gives "items".
        if (migrated > 0)
        {
            this.monitor.Log(
                $"Converted {migrated} placed Fisher's Almanac item{(migrated == 1 ? "" : "s")} to floor decorations. " +
                "Pick up and replace any copy that was previously attached to a wall.",
                LogLevel.Info);
        }
    }

    /// <summary>
    /// The fast path uses the game's own lookup. That lookup can return other furniture, so the
    /// result is accepted only if its id matches; otherwise every placed almanac is tested with
    /// CoversTile.
    /// </summary>
    private static Furniture FindAt(GameLocation location, Vector2 target)
    {
        Furniture exactItem = location.GetFurnitureAt(target);
        if (exactItem?.QualifiedItemId == QualifiedItemId)
            return exactItem;

        // The target coordinates are truncated to whole tile indices.
        int targetX = (int)target.X;
        int targetY = (int)target.Y;
        // The sprite size is the sourceRect divided by 16 pixels per tile, so a 16x32 rect gives 1
        // by 2 tiles, alongside the 1x1 bounding box. Each dimension is clamped to at least 1.
        return location.furniture.FirstOrDefault(item =>
           item.QualifiedItemId == QualifiedItemId
             && FishAlmanacInteraction.CoversTile(
                 (int)item.TileLocation.X,
                 (int)item.TileLocation.Y,
                 Math.Max(1, item.sourceRect.Value.Width / 16),
                 Math.Max(1, item.sourceRect.Value.Height / 16),
                 Math.Max(1, item.getTilesWide()),
                 Math.Max(1, item.getTilesHigh()),
                 targetX,
                 targetY));
    }

    /// <summary>
    /// Requires a loaded player and a loaded small font. State is PASSED only when every flag is
    /// true and Data/Fish is non-empty; each flag is also reported on its own.
    /// </summary>
    internal IDictionary<string, string> GetValidationStatus()
    {
        var furniture = this.helper.GameContent.Load<Dictionary<string, string>>("Data/Furniture");
        var shops = this.helper.GameContent.Load<Dictionary<string, ShopData>>("Data/Shops");
        var events = this.helper.GameContent.Load<Dictionary<string, string>>("Data/Events/Farm");
        var fish = this.helper.GameContent.Load<Dictionary<string, string>>("Data/Fish");
        var availability = FishAlmanacAvailabilityIndex.Build(
            this.helper.GameContent.Load<Dictionary<string, LocationData>>("Data/Locations"));
        ShopData fishShop = shops.TryGetValue("FishShop", out ShopData value) ? value : null;
        ShopItemData shopItem = fishShop?.Items.FirstOrDefault(item => item.Id == ItemId);
        furniture.TryGetValue(ItemId, out string furnitureEntry);
        // A missing entry becomes an empty string, which splits into a single field, so
        // decorativeFloorItem is false.
        string[] furnitureFields = (furnitureEntry ?? "").Split('/');
        bool decorativeFloorItem = furnitureFields.Length > 3
            && furnitureFields[1] == "decor"
            && furnitureFields[2] == "1 2"
            && furnitureFields[3] == "1 1";
        int entriesWithNames = fish.Count(pair => FishAlmanacEntry.Parse(pair.Key, pair.Value).InternalName.Length > 0);
        // Data/Fish keys are object ids, so each one is qualified with "(O)" before the registry
        // lookup.
        int resolvedItems = fish.Keys.Count(id => !ItemRegistry.GetDataOrErrorItem("(O)" + id).IsErrorItem);
        var entries = fish.Select(pair => FishAlmanacEntry.Parse(pair.Key, pair.Value)
            .WithAvailability(availability.TryGetValue(pair.Key, out FishAlmanacAvailability value) ? value : null)).ToArray();
        string[] seasonFilters = ["spring", "summer", "fall", "winter"];
        // Each of the four season tabs must contain at least one fish.
        bool seasonsAreSeparate = seasonFilters
            .All(season => entries.Any(entry => FishAlmanacFilters.Includes(entry, season)));
        // Fish available in all four seasons must appear only under "all" and in no single season
        // tab. At least one such fish must exist for the flag to hold.
        FishAlmanacEntry[] yearRoundEntries = entries.Where(entry => entry.SeasonKeys.Count == 4).ToArray();
        bool yearRoundIsAllOnly = yearRoundEntries.Length > 0
            && yearRoundEntries.All(entry => FishAlmanacFilters.Includes(entry, "all")
                && seasonFilters.All(season => !FishAlmanacFilters.Includes(entry, season)));
        bool seasonTabsUseExpectedIcons =
            FishAlmanacTabVisuals.IconIds.Count == 5
            && FishAlmanacTabVisuals.IconIds.Distinct(StringComparer.Ordinal).Count() == 5
            && FishAlmanacTabVisuals.IconIds.All(id => !ItemRegistry.GetDataOrErrorItem(id).IsErrorItem);

        FishAlmanacEntry legend = entries.FirstOrDefault(entry => entry.ItemId == "163");
        FishAlmanacEntry superCucumber = entries.FirstOrDefault(entry => entry.ItemId == "155");
        // The legend must be unique and spring-only. Its location text must contain letters but no
        // "Area " wording.
        bool legendUsesLiveAvailability = legend is not null
            && legend.IsUnique
            && legend.SeasonKeys.SequenceEqual(["spring"], StringComparer.OrdinalIgnoreCase)
            && !legend.Locations.Contains("Area ", StringComparison.OrdinalIgnoreCase)
            && legend.Locations.Any(char.IsLetter);
        bool superCucumberUsesLiveAvailability = superCucumber is not null
            && superCucumber.SeasonKeys.SequenceEqual(seasonFilters, StringComparer.OrdinalIgnoreCase)
            && superCucumber.Locations.Any(char.IsLetter)
            && !superCucumber.Locations.Contains("Area ", StringComparison.OrdinalIgnoreCase);

        // Prices depend on who caught the fish, so the current player's id is used for every price
        // lookup below.
        long validationCatcherId = Game1.player.UniqueMultiplayerID;
        var catfishPrices = FishAlmanacPriceDetails.Create("128", validationCatcherId);
        // Exactly four quality prices are expected, each non-negative, with smoked prices at least
        // the base price, and base prices non-decreasing from one quality to the next.
        bool currentPlayerQualityPricing = catfishPrices.FishPrices.Count == 4
            && catfishPrices.FishPrices.All(price => price.Price >= 0 && price.SmokedPrice >= price.Price)
            && catfishPrices.FishPrices.Zip(catfishPrices.FishPrices.Skip(1), (left, right) => left.Price <= right.Price)
                .All(value => value);

        bool fishResultsShowRoeAndPreservedRoe = catfishPrices.Roe is { Price: > 0 }
            && catfishPrices.PreservedRoe is { Price: > 0 };

        bool boldTableHasUnifiedColumnWidth = FishAlmanacBoldText.RequiredSlotWidth(40) == 41;
        var sturgeonPrices = FishAlmanacPriceDetails.Create("698", validationCatcherId);
        // The sturgeon's preserved roe must resolve to item (O)445 and have a positive price.
        bool sturgeonUsesCaviarPrices = sturgeonPrices.PreservedRoe?.Item.QualifiedItemId == "(O)445"
            && sturgeonPrices.PreservedRoe.Price > 0;

        // These ids must be resolvable in the loaded content; otherwise the pond checks below
        // fail.
        var expandedCarpPond = FishAlmanacPriceDetails.Create("FlashShifter.StardewValleyExpandedCP_Butterfish", validationCatcherId);
        var expandedStarfishPond = FishAlmanacPriceDetails.Create("FlashShifter.StardewValleyExpandedCP_Starfish", validationCatcherId);
        var expandedLavaEelPond = FishAlmanacPriceDetails.Create("163", validationCatcherId);
        // For the catfish pond at maximum population, outcomes must be sorted by descending
        // chance, sum to 1 within 0.0001, and include an empty "nothing" outcome. For "163", the
        // expected combined chance equals 0.215 + 0.1425 = 0.3575, meaning the two outputs are
        // treated as mutually exclusive on any given day.
        bool stardewValleyExpandedFishPondDataIsLive = catfishPrices.Pond.IsCompatible
            && catfishPrices.Pond.Outputs.Count > 0
            && catfishPrices.Pond.DisplaySnapshots()[0] == new FishAlmanacPondSnapshot("Full pond", catfishPrices.Pond.MaxPopulation)
            && catfishPrices.Pond.Outcomes(catfishPrices.Pond.MaxPopulation)
                .Zip(catfishPrices.Pond.Outcomes(catfishPrices.Pond.MaxPopulation).Skip(1), (left, right) => left.Chance >= right.Chance)
                .All(sorted => sorted)
            && Math.Abs(catfishPrices.Pond.Outcomes(catfishPrices.Pond.MaxPopulation).Sum(output => output.Chance) - 1f) < 0.0001f
            && catfishPrices.Pond.Outcomes(catfishPrices.Pond.MaxPopulation).Any(output => output.IsNothing && output.Item is null)
            && catfishPrices.Pond.Outputs.All(output => output.RequiredPopulation >= 0
                && output.MinStack > 0
                && output.MaxStack >= output.MinStack
                && output.ResolutionShare is > 0f and <= 1f)
            && expandedCarpPond.Pond.IsCompatible
            && expandedCarpPond.Pond.HasRoe
            && expandedCarpPond.Roe is not null
            && expandedCarpPond.Pond.Outputs.Any(output => output.Label == "Roe")
            && expandedStarfishPond.Pond.IsCompatible
            && !expandedStarfishPond.Pond.HasRoe
            && expandedStarfishPond.Roe is null
            && expandedStarfishPond.Pond.Outputs.Count > 0
            && expandedLavaEelPond.Pond.IsCompatible
            && expandedLavaEelPond.Pond.Outputs.Count == 2
            && expandedLavaEelPond.Pond.DisplaySnapshots().SequenceEqual(
                [new FishAlmanacPondSnapshot("Full pond", 1)])
            && Math.Abs(expandedLavaEelPond.Pond.DailyChance(expandedLavaEelPond.Pond.Outputs[0], 1) - 0.215f) < 0.0001f
            && Math.Abs(expandedLavaEelPond.Pond.DailyChance(expandedLavaEelPond.Pond.Outputs[1], 1) - 0.1425f) < 0.0001f
            && Math.Abs(expandedLavaEelPond.Pond.AnyOutputChance(1) - 0.3575f) < 0.0001f;

        // "Tg" covers both ascender and descender height. The result is rounded up and never drops
        // below 1.
        int actualLineHeight = Math.Max(1,
            (int)Math.Ceiling(Game1.smallFont.MeasureString("Tg").Y));
        // Four fixed screen sizes plus the live UI viewport are checked, so layout bugs show up at
        // common resolutions as well as the current one.
        FishAlmanacLayout[] layoutCases =
        [FishAlmanacLayout.Create(640, 360, 16, 5),
         FishAlmanacLayout.Create(800, 480, 32, 5),
         FishAlmanacLayout.Create(1280, 720, 32, 5),
         FishAlmanacLayout.Create(1920, 1080, 48, 5),
         FishAlmanacLayout.Create(Game1.uiViewport.Width, Game1.uiViewport.Height, actualLineHeight, 5)];
        bool deterministicLayout = layoutCases.All(layout => layout.IsContainedAndNonOverlapping());
        FishAlmanacScrollbarMetrics scrollbarMetrics = FishAlmanacScrollbarMetrics.Create(300, fish.Count, 10, 0, 24);
        // Headers must end above their content. Clamping an offset equal to the fish count must
        // give count minus 10; for example, 80 fish gives 70. The scrollbar must be visible
        // whenever more than 10 fish exist.
        bool continuousListScroll = layoutCases.All(layout =>
            layout.DetailHeader.Bottom <= layout.DetailContent.Y
            && layout.ListHeader.Bottom <= layout.ListContent.Y)
            && FishAlmanacNavigation.ClampListOffset(fish.Count, fish.Count, 10) == Math.Max(0, fish.Count - 10)
            && (fish.Count <= 10 || scrollbarMetrics.IsVisible);
        bool alignedFourColumnList = FishAlmanacListColumnLabels.MinimumCountWidth(60) == 24
            && layoutCases.All(layout =>
            {
                // Rows are built inside the list content area and then tested against that same
                // rectangle.
                var rows = FishAlmanacListRowGeometry.Create(
                    new FishAlmanacRect(
                        layout.ListContent.X,
                        layout.ListContent.Y,
                        Math.Max(1, layout.ListContent.Width - 18),
                        layout.RowHeight - 2),
                    64);
                return rows.Fits(new FishAlmanacRect(
                    layout.ListContent.X,
                    layout.ListContent.Y,
                    Math.Max(1, layout.ListContent.Width - 18),
                    layout.RowHeight - 2));
            });
        // Includes alignedFourColumnList, so it fails whenever the list check fails. The history
        // pair [1, 35] for "(O)682" must resolve to caught with a count of 1.
        bool perPlayerCatchHistoryRows = alignedFourColumnList
            && FishAlmanacCatchHistory.CandidateKeys("128")[0] == "(O)128"
            && FishAlmanacCatchHistory.Count([1, 20]) == 1
            && FishAlmanacCatchHistory.Resolve("682", new Dictionary<string, int[]>
            {
                ["(O)682"] = [1, 35],
            }) == new FishAlmanacCatchStatus(true, 1);
        bool willyVisit = events.Keys.Any(key => key.StartsWith(EventId + "/" + EventPrecondition + " 10", StringComparison.Ordinal));
        bool willyOffer = events.Values.Any(value => value.Contains(FormattedPrice, StringComparison.Ordinal));
        // When shopItem is null, the first shop comparison is false and short-circuits, so
        // shopItem.Price is read only when shopItem exists.
        bool passed = decorativeFloorItem
            && shopItem?.ItemId == QualifiedItemId
            && shopItem.Price == Price
            && shopItem.Condition == "PLAYER_BASE_FISHING_LEVEL Current 10"
            && willyVisit
            && willyOffer
            && fish.Count > 0
            && entriesWithNames == fish.Count
            && resolvedItems == fish.Count
            && seasonsAreSeparate
            && yearRoundIsAllOnly
            && seasonTabsUseExpectedIcons
            && legendUsesLiveAvailability
            && superCucumberUsesLiveAvailability
            && currentPlayerQualityPricing
            && fishResultsShowRoeAndPreservedRoe
            && boldTableHasUnifiedColumnWidth
            && sturgeonUsesCaviarPrices
            && stardewValleyExpandedFishPondDataIsLive
            && deterministicLayout
            && continuousListScroll
            && alignedFourColumnList
            && perPlayerCatchHistoryRows;

        // A missing shop entry is reported as price -1 and condition "missing".
        return new Dictionary<string, string>
        {
            ["State"] = passed ? "PASSED" : "FAILED",
            ["Furniture"] = furniture.ContainsKey(ItemId).ToString(),
            ["PlaceableDecoration"] = decorativeFloorItem.ToString(),
            ["WillyPrice"] = (shopItem?.Price ?? -1).ToString(),
            ["FishingLevelCondition"] = shopItem?.Condition ?? "missing",
            ["WillyVisit"] = willyVisit.ToString(),
            ["WillyVisitPrice"] = willyOffer.ToString(),
            ["FishEntries"] = fish.Count.ToString(),
            ["ParsedFishEntries"] = entriesWithNames.ToString(),
            ["ResolvedFishItems"] = resolvedItems.ToString(),
            ["SeasonalTabs"] = seasonsAreSeparate.ToString(),
            ["YearRoundOnlyInAllTab"] = yearRoundIsAllOnly.ToString(),
            ["SeasonTabIcons"] = seasonTabsUseExpectedIcons.ToString(),
            ["LegendLiveAvailability"] = legendUsesLiveAvailability.ToString(),
            ["SuperCucumberLiveAvailability"] = superCucumberUsesLiveAvailability.ToString(),
            ["CurrentPlayerQualityPrices"] = currentPlayerQualityPricing.ToString(),
            ["RoeAndPreservedRoePrices"] = fishResultsShowRoeAndPreservedRoe.ToString(),
            ["UnifiedItemPriceTable"] = boldTableHasUnifiedColumnWidth.ToString(),
            ["SturgeonUsesCaviar"] = sturgeonUsesCaviarPrices.ToString(),
            ["LiveFishPondOutputs"] = stardewValleyExpandedFishPondDataIsLive.ToString(),
            ["DeterministicLayout"] = deterministicLayout.ToString(),
            ["ContinuousListScrollbar"] = continuousListScroll.ToString(),
            ["PlayerCatchHistoryRows"] = perPlayerCatchHistoryRows.ToString(),
        };
    }

    internal IDictionary<string, string> PlaceValidationFixture()
    {
        // Placing the copy is limited to the host with a loaded world.
        if (!Context.IsWorldReady || !Context.IsMainPlayer)
        {
            return FixtureResult("FAILED", "A host-loaded save is required to place the Fisher's Almanac fixture.");
        }

        FarmHouse home = Utility.getHomeOfFarmer(Game1.player);
        if (home?.Map is null)
            return FixtureResult("FAILED", "The test player's canonical home could not be resolved.");

        // If any almanac is already in the home, it is reported as READY instead of adding a
        // second copy. It is reported as not placed by validation, even if it carries the marker.
        Furniture existing = home.furniture.FirstOrDefault(item => item.QualifiedItemId == QualifiedItemId);
        if (existing is not null)
            return FixtureResult("READY", $"Fisher's Almanac is already placed in {home.NameOrUniqueName}.", home, existing);

        // One item instance is moved to each candidate tile so that canBePlacedHere tests its real
        // bounds there.
        var almanac = ItemRegistry.Create<Furniture>(QualifiedItemId);
        // The first map layer's size bounds the search, and every tile is accepted as a candidate.
        var tile = FishAlmanacFixturePlacement.FindFirst(
            home.Map.Layers[0].LayerWidth,
            home.Map.Layers[0].LayerHeight,
            (_, _) => true,
            (x, y) =>
            {
                var position = new Vector2(x, y);
                almanac.InitializeAtTile(position);
                return almanac.canBePlacedHere(home, position, CollisionMask.All, false);
            });
        // A null result means no tile passed the placement test.
        if (tile is not { } value)
        {
            return FixtureResult(
                "FAILED",
                $"No free valid floor position was available in {home.NameOrUniqueName} for the Fisher's Almanac fixture.");
        }

        // The item is re-initialized at the chosen tile, so its position matches that tile
        // whichever tile was probed last.
        almanac.InitializeAtTile(new Vector2(value.X, value.Y));
        almanac.modData[ValidationFixtureKey] = "true";
        home.furniture.Add(almanac);
        return FixtureResult(
            "READY",
            $"Placed Fisher's Almanac in {home.NameOrUniqueName} for visual inspection.",
            home,
            almanac,
            placedByValidation: true);
    }

    internal IDictionary<string, string> GetValidationFixtureStatus()
    {
        // There is no host check here, so any player can read the status. Without a loaded world,
        // home is null and the result is FAILED.
        FarmHouse home = Context.IsWorldReady ? Utility.getHomeOfFarmer(Game1.player) : null;
        Furniture almanac = home?.furniture.FirstOrDefault(item => item.QualifiedItemId == QualifiedItemId);
        if (almanac is not null)
        {
            return FixtureResult(
                "PASSED",
                $"Fisher's Almanac is placed in {home.NameOrUniqueName} and remains available for visual inspection.",
                home,
                almanac,
                almanac.modData.ContainsKey(ValidationFixtureKey));
        }

        return FixtureResult("FAILED", "Fisher's Almanac is not placed in the test player's home.");
    }

    /// <summary>
    /// Every value is a string. A missing home or item is reported as "missing", and the tile is
    /// formatted as integer "x,y".
    /// </summary>
    private static Dictionary<string, string> FixtureResult(
        string state,
        string message,
        FarmHouse home = null,
        Furniture almanac = null,
        bool placedByValidation = false)
    {
        return new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["State"] = state,
            ["Message"] = message,
            ["Home"] = home?.NameOrUniqueName ?? "missing",
            ["Tile"] = almanac is null ? "missing" : $"{(int)almanac.TileLocation.X},{(int)almanac.TileLocation.Y}",
            ["PlacedByValidation"] = placedByValidation.ToString(),
        };
    }

    /// <summary>
    /// args[0] is the precondition key itself, so the level is at index 1. A missing or non-numeric
    /// value yields 10 rather than throwing. For example,
    /// "garnovex.FjordInfo_FishersAlmanacUnlocked 10" gives 10.
    /// </summary>
    private static int ReadLevel(string[] args)
    {
        return args.Length > 1 && int.TryParse(args[1], out int level) ? level : 10;
    }
}
