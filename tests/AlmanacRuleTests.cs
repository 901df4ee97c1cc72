/*
 * Checks the almanac's rules one at a time, from the action button's hit tests and the parsing of
 * fish, location and pond data to prices, layout geometry, scrolling, text wrapping and the config
 * menu wrapper. Most tests call static helpers with inline data; those that need item or pond data
 * or the loaded module first create a TestHost.
 */
using System.Globalization;
using FjordInfo;
using Microsoft.Xna.Framework;
using StardewModdingAPI;
using StardewValley;
using StardewValley.GameData.Locations;

namespace Tests;

public class AlmanacRuleTests
{
    [Theory]
    [InlineData(3, 3, 2, true)] // the sprite above the footprint
    [InlineData(9, 8, 0, true)] // the tile the player faces
    [InlineData(9, 8, 2, false)] // no almanac on either tile
    public void Action_button_finds_the_almanac_by_sprite_or_by_the_faced_tile(int x, int y, int facing, bool opens)
    {
        // Start stands the player at 3,5 below the almanac at 3,4; facing 0 is up, so the faced
        // tile is 3,4 whatever tile is clicked, while facing 2 faces 3,6.
        using var test = AlmanacKit.Start(facing);

        Assert.Equal(opens, test.Host.PressButton(SButton.MouseRight, new Vector2(x, y)));
        Assert.Equal(opens, Game1.activeClickableMenu is FishAlmanacMenu);
    }

    [Theory]
    [InlineData(" 8", 8, true)]
    [InlineData("", 9, false)] // no level: 10
    public void Visit_precondition_reads_the_level_after_its_key(string argument, int level, bool expected)
    {
        using var test = new TestHost();
        test.LoadAlmanac();
        Game1.player.fishingLevel = level;

        // The argument follows the module's key in the precondition; " 8" at level 8 passes, while
        // no number requires 10, which level 9 misses.
        Assert.Equal(expected, Event.CheckPreconditions(Game1.currentLocation, "visit/garnovex.FjordInfo_FishersAlmanacUnlocked" + argument));
    }

    [Fact]
    public void Fish_data_parses_rod_and_crab_pot_entries()
    {
        // Fields are slash-separated after the name; "winter Summer summer" reads as two seasons
        // in calendar order, 1200 1600 as 12pm–4pm, and "both" weather as Any.
        var rod = FishAlmanacEntry.Parse("128", "Pufferfish/80/floater/1/37/1200 1600/winter Summer summer/both/690 .4/4/.3/.5/2");
        // "trap" in the second field marks a crab pot entry, whose location appears in the catch
        // row.
        var trap = FishAlmanacEntry.Parse("715", "Lobster/trap/.05/688 .45/ocean/2/20/false");

        Assert.Equal("Pufferfish False 0", $"{rod.InternalName} {rod.IsCrabPot} {FishAlmanacEntry.Parse("1", "Pufferfish").Difficulty}");
        Assert.Equal(["Difficulty: 80", "Movement: Floater", "Season: Summer, Winter", "Time: 12pm–4pm",
            "Weather: Any", "Catch: Fishing rod", "Fishing level: 2", "Unique catch: No"], Facts(rod));
        // Facts come as left/right pairs, so the trap's three facts end with an empty right cell.
        Assert.Equal(["Season: All seasons", "Catch: Crab pot (ocean)", "Unique catch: No", ""], Facts(trap));

        static IEnumerable<string> Facts(FishAlmanacEntry entry) => FishAlmanacFacts.Create(entry).SelectMany(row => new[] { row.Left, row.Right });
    }

    [Theory]
    [InlineData("spring summer fall winter", "all", true)]
    [InlineData("spring summer fall winter", "spring", false)] // year-round: only under All
    [InlineData("spring fall", "Fall", true)]
    [InlineData("spring fall", "summer", false)]
    public void Filters_keep_year_round_fish_under_all_only(string seasons, string filter, bool expected)
    {
        // The season list is the seventh field; filters match it without regard to case, as "Fall"
        // against "fall" shows.
        var entry = FishAlmanacEntry.Parse("1", $"Fish/1/mixed/1/2/600 2600/{seasons}/both");

        Assert.Equal(expected, FishAlmanacFilters.Includes(entry, filter));
    }

    [Theory]
    [InlineData("Summer", null, "summer")]
    [InlineData(null, "LOCATION_SEASON Here spring fall", "spring fall")]
    [InlineData(null, "!LOCATION_SEASON Here fall winter", "spring summer")]
    [InlineData("Fall", "LOCATION_SEASON Here summer fall, LOCATION_SEASON Here spring fall", "fall")]
    [InlineData(null, "PLAYER_BASE_FISHING_LEVEL Current 10, LOCATION_SEASON Here", null)] // no season restriction
    public void Season_policy_combines_the_spawn_season_and_location_season_clauses(string? season, string? condition, string? expected)
    {
        // Clauses are comma-separated; the spawn season and each LOCATION_SEASON clause that names
        // seasons narrow the result, so Fall with clauses naming summer fall and spring fall
        // leaves fall, and "!" takes the complement.
        var resolved = FishAlmanacSeasonPolicy.Resolve(season, condition);

        // Only the last case, whose clauses name no season, leaves UsesFishDataSeasons set, and
        // then Seasons is empty.
        Assert.Equal(expected is null, resolved.UsesFishDataSeasons);
        Assert.Equal(expected ?? "", string.Join(" ", resolved.Seasons));
    }

    [Fact]
    public void Availability_index_merges_spawns_by_item_and_names_locations()
    {
        using var test = new TestHost();
        // Item ids are unqualified and trimmed, so "(O)128" and "128" merge and " 145 " counts;
        // each RandomItemId entry counts, and a location with no fish adds nothing.
        var index = FishAlmanacAvailabilityIndex.Build(new Dictionary<string, LocationData>
        {
            ["Custom_SalmonRiver"] = new() { Fish = [new() { ItemId = "(O)128", CatchLimit = 1 }, new() { RandomItemId = ["(O)143", " 145 "], Season = Season.Winter }] },
            ["Cove"] = new()
            {
                DisplayName = "[EscapedText Fjord Cove]",
                Fish = [new() { ItemId = "128", Season = Season.Summer }, new() { ItemId = "143", CatchLimit = 2, Season = Season.Fall },
                    new() { ItemId = "145", IsBossFish = true, Season = Season.Winter }],
            },
            ["Empty"] = new(),
        });
        var entry = FishAlmanacEntry.Parse("128", "Pufferfish/80/floater/1/37/1200 1600/fall summer/sunny");

        Assert.Equal(["128", "143", "145"], index.Keys.Order());
        // The river spawn of 128 has no season, so the fish data's seasons apply; its catch limit
        // of 1 marks it unique, and names come from the escaped display name or the humanized id.
        Assert.Equal("summer fall | Fjord Cove, Salmon River | True", Show(entry.WithAvailability(index["128"]))); // a spawn defers to the fish data
        // 143 merges fall from the cove with winter from the random spawn; a catch limit of 2 is
        // not unique.
        Assert.Equal("fall winter | Fjord Cove, Salmon River | False", Show(entry.WithAvailability(index["143"])));
        Assert.Equal("winter | Fjord Cove, Salmon River | True", Show(entry.WithAvailability(index["145"]))); // boss fish
        // Without availability, seasons come from the fish data and the locations read Unknown.
        Assert.Equal("summer fall | Unknown | False", Show(entry.WithAvailability(null)));

        static string Show(FishAlmanacEntry value) => $"{string.Join(" ", value.SeasonKeys)} | {value.Locations} | {value.IsUnique}";
    }

    [Theory]
    [InlineData("0:-1:0.3 0:0:1", 10, "0.3 0.7")] // a picked higher-precedence rule blocks later ones
    [InlineData("0:0:1 0:-1:0.3", 10, "0.7 0.3")] // a later higher-precedence rule displaces the pick
    [InlineData("0:0:0.5 0:0:0.5", 10, "0.5 0.25")] // equal precedence keeps the earlier pick
    [InlineData("5:-1:0.3 0:0:1", 4, "0 1")] // too few fish for the first rule
    [InlineData("0:0:1.5 0:-1:-0.5", 10, "1 0")] // chances clamped to 0..1
    public void Pond_rule_chances_follow_precedence_population_and_clamps(string rules, int population, string expected)
    {
        // Each rule is written population:precedence:chance; rules are tried lowest precedence
        // first, each taking its chance of what earlier picks leave, so 0.3 then 1 × 0.7, and two
        // equal 0.5 rules give 0.5 and 0.25.
        var parsed = rules.Split(' ').Select(rule => rule.Split(':'))
            .Select(rule => new FishAlmanacPondRule(int.Parse(rule[0]), int.Parse(rule[1]), float.Parse(rule[2], CultureInfo.InvariantCulture))).ToArray();

        // A rule needing more fish than the population gets 0, and chances clamp to 0..1, so a
        // clamped 1 leaves nothing for later rules.
        var chances = FishAlmanacPondMath.EffectiveRewardChances(parsed, population);

        Assert.Equal(expected, string.Join(" ", chances.Select(chance => chance.ToString("0.####", CultureInfo.InvariantCulture))));
    }

    [Theory]
    [InlineData(0.1f, 0.5f, 5, 0.3f)]
    [InlineData(0.5f, 0.5f, 3, 0.5f)] // flat range: the minimum
    [InlineData(0.15f, 0.95f, 20, 1f)] // clamped above
    [InlineData(0.1f, 0.5f, -3, 0.1f)] // no fish counts as none
    public void Pond_produce_chance_interpolates_over_ten_fish(float minimum, float maximum, int population, float expected)
    {
        // The chance runs linearly from minimum at 0 fish to maximum at 10: 0.1 + 0.4 × 5/10 =
        // 0.3; 20 fish give 1.75, clamped to 1, and negative counts act as 0.
        Assert.Equal(expected, FishAlmanacPondText.DailyProduceChance(minimum, maximum, population), 4);
    }

    [Fact]
    public void Pond_snapshots_and_outcomes_for_the_pufferfish_pond()
    {
        using var test = new TestHost();
        var pond = FishAlmanacPondDetails.Create("128");

        // Pufferfish snapshots are 10, 5 and 1 fish, largest first; each size's outcomes add up to
        // 100% and are listed from most to least likely.
        Assert.Equal([new("Full pond", 10), new("Mid pond", 5), new("Small pond", 1)], pond.DisplaySnapshots());
        Assert.Equal(["Roe 66.5%", "Quartz 28.5%", "Nothing 5%"], Outcomes(pond, 10));
        Assert.Equal(["Nothing 77%", "Roe 23%"], Outcomes(pond, 1));
        Assert.Null(pond.Outcomes(1)[0].Item);
        // Fish 163 has no pond, so its details report it incompatible.
        Assert.False(FishAlmanacPondDetails.Create("163").IsCompatible);
    }

    [Fact]
    public void Pond_stack_without_a_maximum_reaches_the_resolved_stack_not_the_minimum()
    {
        // A maximum of 0 counts as none, so the range runs from the minimum 1 to the resolved
        // stack 3.
        Assert.Equal((1, 3), FishAlmanacPondStack.Normalize(1, 0, 3));
    }

    [Theory]
    [InlineData(1, 0.15f, 0.95f, 0, "Full pond 1")]
    [InlineData(10, 0.5f, 0.5f, 0, "Full pond 10")] // every size reads the same
    [InlineData(10, 0.5f, 0.5f, 6, "Full pond 10, Small pond 1")] // the mid size reads as the small one
    [InlineData(2, 0.15f, 0.95f, 0, "Full pond 2, Small pond 1")]
    public void Pond_snapshots_leave_out_sizes_that_read_like_another(int maxPopulation, float minimum, float maximum, int secondRulePopulation, string expected)
    {
        using var test = new TestHost();
        // With flat 0.5 chances and the second rule active from 0 fish every size reads alike and
        // only the full pond stays; with that rule at 6, the 5-fish pond reads like the 1-fish one
        // and is dropped.
        var pond = new FishAlmanacPondDetails(true, maxPopulation, minimum, maximum,
            [new(0, 0, 1f), new(secondRulePopulation, -1, 0.5f)],
            [new(ItemRegistry.Create("(O)80"), "Quartz", 0, 1f, 0, 1, 1), new(ItemRegistry.Create("(O)330"), "Clay", 1, 1f, secondRulePopulation, 1, 1)]);

        Assert.Equal(expected, string.Join(", ", pond.DisplaySnapshots().Select(snapshot => $"{snapshot.Label} {snapshot.Population}")));
    }

    [Theory]
    [InlineData("143", "Catfish Roe 130", "Aged Roe (O)447 260")]
    [InlineData("698", "Sturgeon Roe 130", "Caviar (O)445 500")] // sturgeon: caviar
    [InlineData("163", null, null)] // no pond
    [InlineData("715", null, null)] // a pond without roe
    public void Roe_rows_come_only_from_a_roe_pond_with_caviar_for_sturgeon(string fish, string? roe, string? preserved)
    {
        using var test = new TestHost();

        // Catfish roe sells for 130 and aged roe for 260, twice as much; sturgeon's preserved roe
        // is caviar at 500.
        var prices = FishAlmanacPriceDetails.Create(fish, 1);

        Assert.Equal(roe, prices.Roe is { } row ? $"{row.Item.DisplayName} {row.Price}" : null);
        Assert.Equal(preserved, prices.PreservedRoe is { Item.QualifiedItemId: var id } aged ? $"{FishAlmanacProductLabels.Preserved(id)} {id} {aged.Price}" : null);
    }

    [Fact]
    public void Fish_prices_rise_by_quality_with_smoked_prices_at_the_same_quality()
    {
        using var test = new TestHost();

        // Fish prices scale by quality, 200 × 1.25 = 250, × 1.5 = 300, × 2 = 400, and each smoked
        // price is twice the fish price of the same quality.
        var prices = FishAlmanacPriceDetails.Create("143", 1).FishPrices;

        Assert.Equal(["Regular 200 400", "Silver 250 500", "Gold 300 600", "Iridium 400 800"],
            prices.Select(price => $"{price.Label} {price.Price} {price.SmokedPrice}"));
    }

    [Theory]
    [InlineData("128", "(O)128", new[] { 3, 40 }, true, 3)]
    [InlineData("(O)143", "143", new[] { 12 }, true, 12)] // the bare key
    [InlineData("128", "(O)145", new[] { 1 }, false, 0)]
    [InlineData("128", "128", new int[0], true, 0)] // caught, no count
    public void Catch_history_reads_the_qualified_or_bare_key(string fish, string key, int[] values, bool caught, int count)
    {
        // The fish id may be qualified or bare on either side; the first value is the count, an
        // empty array still counts as caught with 0, and another fish's key is not caught.
        Assert.Equal(new FishAlmanacCatchStatus(caught, count), FishAlmanacCatchHistory.Resolve(fish, new Dictionary<string, int[]> { [key] = values }));
    }

    [Theory]
    [InlineData(640, 360, 16, true)]
    [InlineData(1920, 1080, 48, true)] // the menu is capped and centred
    [InlineData(640, 360, 48, false)] // no room for a row
    public void Layout_regions_stay_inside_their_parents_without_overlap(int width, int height, int lineHeight, bool fits)
    {
        // The same 640x360 window passes with 16-pixel lines but fails with 48, which leave no
        // room for a row.
        Assert.Equal(fits, FishAlmanacLayout.Create(width, height, lineHeight, 5).IsContainedAndNonOverlapping());
    }

    [Fact]
    public void Row_tab_price_and_pair_geometry_fit_their_bounds()
    {
        var row = new FishAlmanacRect(60, 196, 300, 54);
        var tab = new FishAlmanacRect(60, 68, 232, 56);
        var (active, inactive) = (FishAlmanacFolderTabGeometry.Create(tab, true), FishAlmanacFolderTabGeometry.Create(tab, false));

        // A count of width 30 takes 32 pixels, while 150 is capped at 100, a third of the
        // 300-pixel row.
        Assert.Equal((32, true), (FishAlmanacListRowGeometry.Create(row, 30).Count.Width, FishAlmanacListRowGeometry.Create(row, 30).Fits(row)));
        Assert.Equal(100, FishAlmanacListRowGeometry.Create(row, 150).Count.Width); // a third of the row at most
        Assert.True(active.Fits(tab) && inactive.Fits(tab) && inactive.Cap.Y > active.Cap.Y);
        // At 384 wide the columns sit side by side at 0–200, 212–292 and 304–384, exactly filling
        // the width; one pixel less stacks all three at full width.
        Assert.Equal(new FishAlmanacPriceColumns(false, 0, 200, 212, 80, 304, 80), FishAlmanacPriceColumns.Create(384, 200, 80, 80));
        Assert.Equal(new FishAlmanacPriceColumns(true, 0, 383, 0, 383, 0, 383), FishAlmanacPriceColumns.Create(383, 200, 80, 80)); // stacked
        // Pair columns split 101 as 38, a 24 gap and 39; at 10 wide the gap shrinks to 8 to leave
        // one pixel on each side.
        Assert.Equal(new FishAlmanacPairColumns(0, 38, 62, 39), FishAlmanacPairColumns.Create(101, 24));
        Assert.Equal(new FishAlmanacPairColumns(0, 1, 9, 1), FishAlmanacPairColumns.Create(10, 24)); // the gap gives way
    }

    [Theory]
    [InlineData(5, 5, true)] // the footprint
    [InlineData(5, 4, true)] // the sprite above it
    [InlineData(5, 3, false)]
    public void Placed_almanac_covers_its_footprint_and_sprite(int x, int y, bool covered)
    {
        // The almanac at 5,5 has a 1x2 sprite over a 1x1 footprint, so it covers 5,5 and 5,4 but
        // not 5,3.
        Assert.Equal(covered, FishAlmanacInteraction.CoversTile(5, 5, 1, 2, 1, 1, x, y));
    }

    [Fact]
    public void Fixture_placement_takes_the_first_tile_both_tests_accept_row_by_row()
    {
        var probed = new List<(int, int)>();

        // Tiles are scanned row by row; the second test runs only where the first passes, so x 1
        // is never probed, and the first tile both accept, 0,1, ends the scan.
        var tile = FishAlmanacFixturePlacement.FindFirst(4, 3, (x, _) => x != 1, (x, y) => { probed.Add((x, y)); return y == 1; });

        Assert.Equal((0, 1), tile);
        Assert.Equal([(0, 0), (2, 0), (3, 0), (0, 1)], probed);
        Assert.Null(FishAlmanacFixturePlacement.FindFirst(4, 3, (_, _) => true, (_, _) => false));
    }

    [Theory]
    [InlineData(25, 30, 10, 20)]
    [InlineData(-3, 30, 10, 0)]
    [InlineData(5, 4, 10, 0)] // fewer fish than rows
    [InlineData(40, 30, 0, 29)] // at least one row
    public void List_offset_keeps_a_full_page_visible(int requested, int count, int rows, int expected)
    {
        // The offset is clamped to 0..count − rows: 25 becomes 20 for 30 fish and 10 rows; zero
        // rows count as one, so 40 becomes 29.
        Assert.Equal(expected, FishAlmanacNavigation.ClampListOffset(requested, count, rows));
        Assert.Equal(expected, FishAlmanacText.ClampScroll(requested, count, rows)); // the same bound in pixels
    }

    [Theory]
    [InlineData(200, 100, 100, 0, false, 0, 200)] // content fits
    [InlineData(200, 400, 100, 999, true, 150, 50)] // offset clamped: the thumb ends at the track end
    [InlineData(200, 10000, 100, 0, true, 0, 24)] // minimum thumb
    public void Scrollbar_thumb_follows_the_visible_share_and_offset(int track, int content, int viewport, int offset, bool visible, int thumbY, int thumbHeight)
    {
        // The thumb is track × viewport / content high, 200 × 100 / 400 = 50; the offset 999 is
        // clamped to 300, putting the thumb at 150, and a 2-pixel thumb grows to the 24 minimum.
        var metrics = FishAlmanacScrollbarMetrics.Create(track, content, viewport, offset, 24);

        Assert.Equal((visible, thumbY, thumbHeight), (metrics.IsVisible, metrics.ThumbY, metrics.ThumbHeight));
    }

    [Theory]
    [InlineData("aaa bbb", 7, "aaa bbb")]
    [InlineData("aaa bbbb ccc", 7, "aaa|bbbb|ccc")]
    [InlineData("abcdefghij", 4, "abcd|efgh|ij")] // a word wider than the line
    [InlineData(" a\r\n\r\nb ", 4, "a||b")] // hard breaks and blank paragraphs kept
    [InlineData("aaa bbb ccc", 7, "aaa bbb|ccc")]
    public void Wrap_breaks_greedily_at_spaces(string text, int width, string expected)
    {
        // Width is measured by string length here; a word longer than the line is cut into pieces
        // of that width, and surrounding spaces are dropped while blank lines stay.
        Assert.Equal(expected, string.Join("|", FishAlmanacText.Wrap(text, width, value => value.Length)));
    }

    [Fact]
    public void Detail_labels_are_found_at_word_starts_and_location_names_are_humanized()
    {
        // Ranges are start and length: "Season:" at 0 for 7 and "Time:" at 17 for 5; a label must
        // start a word.
        Assert.Equal([(0, 7), (17, 5)], FishAlmanacText.FindDetailLabelRanges("Season: Spring   Time: 6am"));
        Assert.Empty(FishAlmanacText.FindDetailLabelRanges("XPrice: 5g")); // inside a word
        // Humanizing drops the Custom_ prefix, splits at case changes while keeping an
        // all-capitals run whole, turns underscores into spaces without changing case, and leaves
        // a spaced name as is.
        Assert.Equal("Beach FARM Pond", FishAlmanacText.HumanizeLocationName("Custom_BeachFARMPond"));
        Assert.Equal("fjord cove", FishAlmanacText.HumanizeLocationName("custom_fjord_cove"));
        Assert.Equal("The Beach", FishAlmanacText.HumanizeLocationName("The Beach"));
    }

    [Fact]
    public void Wrapped_config_menu_api_rethrows_the_inner_apis_own_exception()
    {
        using var test = new TestHost();
        Mod mod = test.LoadAlmanac();

        var menu = AlmanacKit.WrapConfigMenu(mod);

        // Assert.Throws needs the exact type, so the inner API's KeyNotFoundException must reach
        // the caller as it is, not wrapped.
        Assert.Throws<KeyNotFoundException>(() => menu.AddBoolOption(mod.ModManifest, () => true, _ => { }, () => "Unregistered"));
    }

    private static string[] Outcomes(FishAlmanacPondDetails pond, int population)
        => pond.Outcomes(population).Select(outcome => $"{outcome.Label} {FishAlmanacPondText.Percent(outcome.Chance)}").ToArray();
}
