/*
 * Drives the almanac module through a TestHost: loading it edits the furniture, shop and farm
 * event data and serves a texture from the mod folder; the action button on a placed copy opens
 * FishAlmanacMenu; a save load converts placed copies to floor decor; console commands log
 * key/value reports; a wrapped config menu API registers under a module id. LoadAlmanac always
 * runs before LoadSave or any content read, so the data checked is the module's.
 */
using FjordInfo;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using StardewModdingAPI;
using StardewValley;
using StardewValley.GameData.Shops;
using StardewValley.Objects;

namespace Tests;

public class AlmanacJobTests
{
    [Fact]
    public void content_adds_the_almanac_furniture_texture_shop_row_and_willys_visit()
    {
        using var test = new TestHost();
        test.LoadAlmanac();

        // The entry gives a 1x2 sprite on a 1x1 footprint and a price of 2500, which the shop row
        // below must match, and names the module's texture asset.
        Assert.Equal("Fisher's Almanac/decor/1 2/1 1/1/2500/2/Fisher's Almanac/0/Mods\\garnovex.FjordInfo\\FishersAlmanac/true",
            Game1.content.Load<Dictionary<string, string>>("Data/Furniture")["garnovex.FjordInfo_FishersAlmanac"]);
        // While the image exists the load returns null without throwing; after the file is deleted
        // at the end, the same load throws.
        Assert.Null(Game1.content.Load<Texture2D>("Mods/garnovex.FjordInfo/FishersAlmanac"));
        ShopItemData row = Assert.Single(Game1.content.Load<Dictionary<string, ShopData>>("Data/Shops")["FishShop"].Items,
            item => item.Id == "garnovex.FjordInfo_FishersAlmanac");
        Assert.Equal(("(F)garnovex.FjordInfo_FishersAlmanac", 2500), (row.ItemId, row.Price));
        // The farm event data holds only the visit; its key carries the preconditions and its
        // value the script.
        var (visit, script) = Assert.Single(Game1.content.Load<Dictionary<string, string>>("Data/Events/Farm"));
        Assert.Equal("garnovex.FjordInfo.FishersAlmanacVisit/garnovex.FjordInfo_FishersAlmanacUnlocked 10", visit);
        Assert.Contains("You'll find it in my shop for 2,500g.", script);
        // Levels 9 and 10 straddle the threshold: the shop condition and the visit precondition
        // are both false at 9 and true at 10.
        foreach (int level in new[] { 9, 10 })
        {
            Game1.player.fishingLevel = level;
            Assert.Equal(level >= 10, GameStateQuery.CheckConditions(row.Condition));
            Assert.Equal(level >= 10, Event.CheckPreconditions(Game1.currentLocation, visit));
        }

        File.Delete(Path.Combine(test.ModFolder("FjordInfo"), "assets", "fishers-almanac.png"));
        // The load after deletion fails, so it still reads that file, and the message names the
        // path relative to the mod folder with forward slashes.
        var missing = Assert.Throws<FileNotFoundException>(() => Game1.content.Load<Texture2D>("Mods/garnovex.FjordInfo/FishersAlmanac"));
        Assert.Contains("assets/fishers-almanac.png", missing.Message);
    }

    [Fact]
    public void action_button_on_the_placed_almanac_opens_the_menu_with_every_fish_and_is_suppressed()
    {
        using var test = AlmanacKit.Start();

        Assert.True(test.Host.PressButton(SButton.MouseRight, new Vector2(3, 4)));

        var menu = Assert.IsType<FishAlmanacMenu>(Game1.activeClickableMenu);
        // allFish is the unfiltered list, unlike the "fish" list the tabs narrow; ordering both
        // sides makes the comparison ignore display order.
        var fish = AlmanacKit.Fish(menu, "allFish");
        Assert.Equal(Game1.content.Load<Dictionary<string, string>>("Data/Fish").Keys.Order(), fish.Select(row => row.Entry.ItemId).Order());
        Assert.Equal("The Mountain Lake", fish.Single(row => row.Entry.ItemId == "163").Entry.Locations);
    }

    [Fact]
    public void menu_lists_fish_by_name_with_the_players_catches_and_filters_selects_and_closes()
    {
        using var test = AlmanacKit.Start();
        var menu = AlmanacKit.Open(test);

        Assert.Equal(["Catfish", "Legend", "Lobster", "Mutant Carp", "Pufferfish", "Sturgeon", "Sunfish", "Super Cucumber"], AlmanacKit.Names(menu));
        // GetCatchStatus is private, so reflection calls it with each fish's item id; only caught
        // fish are kept, each with its count.
        var status = typeof(FishAlmanacMenu).GetMethod("GetCatchStatus", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!;
        Assert.Equal(["Catfish 12", "Pufferfish 3", "Sturgeon 1"], AlmanacKit.Fish(menu)
            .Select(fish => (fish.Item.DisplayName, Caught: (FishAlmanacCatchStatus)status.Invoke(menu, [fish.Entry.ItemId])!))
            .Where(fish => fish.Caught.WasCaught).Select(fish => $"{fish.DisplayName} {fish.Caught.Count}"));

        AlmanacKit.Click(menu, AlmanacKit.Layout(menu).TabBounds[1]);
        Assert.Equal(["Catfish", "Legend", "Sunfish"], AlmanacKit.Names(menu));
        // With no scrolling, row 2 shows list index 2, so selected becomes 2.
        AlmanacKit.Click(menu, AlmanacKit.Get<List<StardewValley.Menus.ClickableComponent>>(menu, "rows")[2].bounds);
        Assert.Equal(2, AlmanacKit.Get<int>(menu, "selected"));

        AlmanacKit.Click(menu, menu.upperRightCloseButton!.bounds);
        Assert.Null(Game1.activeClickableMenu);
    }

    [Fact]
    public void after_the_save_loads_the_wall_mounted_copy_becomes_1x1_floor_decor_and_is_logged()
    {
        using var test = new TestHost();
        test.LoadAlmanac();

        test.LoadSave();

        Furniture wall = Game1.getLocationFromName("FarmHouse")!.furniture.Single(item => item.TileLocation == new Vector2(7, 1));
        Assert.Equal((Furniture.decor, 1, 1), (wall.furniture_type.Value, wall.getTilesWide(), wall.getTilesHigh()));
        Assert.Contains("[INFO Fjord Info] Converted 1 placed Fisher's Almanac item to floor decorations. " +
            "Pick up and replace any copy that was previously attached to a wall.", test.Output);
    }

    [Fact]
    public void console_commands_print_the_validation_report_and_place_a_fixture_in_an_empty_home()
    {
        using var test = AlmanacKit.Start();

        var report = Run(test, "fjordinfo_validate");
        // Keys missing from the table are expected to read "True", which GetValueOrDefault
        // supplies.
        Assert.Equal(23, report.Count);
        var values = new Dictionary<string, string>
        {
            ["State"] = "FAILED", ["WillyPrice"] = "2500", ["FishingLevelCondition"] = "PLAYER_BASE_FISHING_LEVEL Current 10",
            ["FishEntries"] = "8", ["ParsedFishEntries"] = "8", ["ResolvedFishItems"] = "8", ["LiveFishPondOutputs"] = "False",
        };
        Assert.All(report, pair => Assert.Equal(values.GetValueOrDefault(pair.Key, "True"), pair.Value));

        // Emptying the farmhouse furniture gives place_fixture an empty home, where it picks tile
        // 1,1; fixture_status then passes on that tile.
        Game1.getLocationFromName("FarmHouse")!.furniture.Clear();
        var placed = Run(test, "fjordinfo_place_fixture");
        Assert.Equal(("READY", "FarmHouse", "1,1", "True"), (placed["State"], placed["Home"], placed["Tile"], placed["PlacedByValidation"]));
        var status = Run(test, "fjordinfo_fixture_status");
        Assert.Equal(("PASSED", "1,1", "True"), (status["State"], status["Tile"], status["PlacedByValidation"]));
    }

    [Fact]
    public void wrapped_config_menu_api_registers_the_module_under_its_own_manifest()
    {
        using var test = new TestHost();
        Mod mod = test.LoadAlmanac();

        // The proxy wraps the registry's API for the module "Almanac", so the manifest used below
        // is registered under an id ending in ".Module.Almanac" and a display name that adds the
        // module name.
        var menu = AlmanacKit.WrapConfigMenu(mod);
        bool enabled = true;
        // Register comes first; an option added for an unregistered manifest throws, as a rule
        // test shows.
        menu.Register(mod.ModManifest, () => enabled = true, () => { });
        menu.AddBoolOption(mod.ModManifest, () => enabled, value => enabled = value, () => "Enabled");

        Assert.Equal(["garnovex.FjordInfo.Module.Almanac"], test.Host.ConfigMenu!.ModIds);
        Assert.Equal(["Fjord Info — Almanac (garnovex.FjordInfo.Module.Almanac)", "  Enabled: True"], test.Host.ConfigMenu.List());
    }

    /// <summary>Runs a console command and reads back the "key: value" lines the module logged.</summary>
    internal static Dictionary<string, string> Run(TestHost test, string command)
    {
        // Clearing first keeps earlier log lines, such as the save conversion message, out of the
        // report.
        HostConsole.Lines.Clear();
        Assert.True(test.Host.RunCommand(command, []));
        // Each line loses the log prefix and splits at the first ": " only, so values may contain
        // ": "; a line without the prefix or separator, or a repeated key, makes this throw.
        return test.Output.Select(line => line["[INFO Fjord Info] ".Length..].Split(": ", 2)).ToDictionary(pair => pair[0], pair => pair[1]);
    }
}
