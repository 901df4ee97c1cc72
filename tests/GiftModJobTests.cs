/*
 * Drives the gift-prediction mod through its lifecycle in a TestHost: entry writing the default
 * config and patches, a villager's emote for the held item, the config menu, per-save data, and
 * locale changes. The tests read the config and save-data JSON straight from ConfigFiles-v2 and
 * reach the private saveData field through reflection, so they depend on that file layout and on
 * the save id of the bundled save.
 */
using System.Reflection;
using DalroVel.Shared;
using Framwork;
using HarmonyLib;
using Newtonsoft.Json.Linq;
using PredictingReactionToGift;
using StardewModdingAPI;
using StardewModdingAPI.Framework;
using StardewValley;

namespace Tests;

public class GiftModJobTests
{
    /// <summary>
    /// The mod's unique id, matched against Harmony patch owners and the config menu entry.
    /// </summary>
    internal const string Id = "DalroVel.PredictingReactionToGift";

    internal static string ConfigFile(TestHost test) => Path.Combine(test.GamePath, "ConfigFiles-v2", "PredictReactionToGift.json");

    [Fact]
    public void entry_sets_up_log_patches_translations_and_writes_the_default_config()
    {
        using var test = new TestHost();
        test.LoadGiftMod();

        // The written config must equal a new ModConfig field for field; comparing JSON trees
        // keeps layout out of the check.
        Assert.True(JToken.DeepEquals(JObject.FromObject(new ModConfig()), JObject.Parse(File.ReadAllText(ConfigFile(test)))));
        Assert.Contains(test.Output, line => line.StartsWith("[INFO Predicting Reaction To Gift] Created player-only settings"));
        Framwork.Debug.Log("hello", LogLevel.Warn);
        Assert.Contains("[WARN Predicting Reaction To Gift] hello", test.Output);
        Assert.Equal("Enable", Trs.Get("GCMC.Enable"));
        // The setter of CurrentToolIndex carries a patch owned by this mod's id.
        Assert.Contains(Id, Harmony.GetPatchInfo(typeof(Farmer).GetProperty(nameof(Farmer.CurrentToolIndex))!.SetMethod)!.Owners);
    }

    [Fact]
    public void villager_in_range_shows_the_emote_for_its_taste_of_the_held_item()
    {
        using var test = new TestHost();
        test.LoadGiftMod();
        test.LoadSave();
        Game1.player.CurrentToolIndex = 0; // Amethyst, which Abigail loves
        // Abigail is moved to tile 12,10 so she is close enough for the range check.
        SaveGame.PlaceAt(Game1.currentLocation.characters.First(npc => npc.Name == "Abigail"), "Town", [12, 10]);

        test.Host.Tick(10);

        Assert.Contains("[emote] Abigail shows emote 20 (heart)", test.Output);
    }

    [Fact]
    public void config_menu_lists_translated_options_saves_the_file_and_resets_in_memory()
    {
        using var test = new TestHost();
        var mod = test.LoadGiftMod();
        test.Host.Launch();
        var menu = test.Host.ConfigMenu!;

        // Each option is listed with its translated label, its current value and, for numbers, its
        // range.
        Assert.Equal([$"Predicting Reaction To Gift ({Id})", "  == Basic settings ==", "  Enable: True", "  Distance: 150 (100-300)",
            "  Waiting time: 0.75 (0-5)", "  Require gift log: False", "  Unknown bubble: True", "  == Compatibility ==",
            "  Weekly gift limit: 2 (2-7)"], menu.List());
        menu.Set(Id, "Distance", "200");
        // Save writes the file. Reset then restores the defaults in memory only, leaving 200 on
        // disk.
        menu.Save(Id);
        Assert.Equal(200f, (float)JObject.Parse(File.ReadAllText(ConfigFile(test)))["distance"]!);
        menu.Reset(Id);
        Assert.Equal(150f, mod.config.distance);
        Assert.Equal(200f, (float)JObject.Parse(File.ReadAllText(ConfigFile(test)))["distance"]!);
    }

    [Fact]
    public void per_save_data_is_read_on_save_loaded_and_written_on_saved()
    {
        using var test = new TestHost();
        var mod = test.LoadGiftMod();
        // Per-save data lives in a file named after the save id under the mod's Saves folder.
        string file = Path.Combine(test.GamePath, "ConfigFiles-v2", "PredictReactionToGift", "Saves", "Fjord_418233.json");
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, """{"dataList":[{"key":"Abigail","point":5}]}""");

        test.LoadSave();
        var save = (ModSave)typeof(PredictingReactionToGift.Mod).GetField("saveData", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(mod)!;
        Assert.Equal(5, save.GetValue("Abigail"));
        // The file is deleted before saving, so the next check proves Save rewrote it from the
        // loaded data held in memory.
        File.Delete(file);
        test.Host.Save();

        Assert.Equal(5, (int)JObject.Parse(File.ReadAllText(file))["dataList"]!.Single()["point"]!);
        string other = Path.Combine(test.GamePath, "other.json"); // another save with no data file yet starts empty
        // A copy of the bundled save under a different id has no data file, so its first save
        // writes an empty dataList.
        File.WriteAllText(other, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "save.json")).Replace("Fjord_418233", "Other_1"));
        test.Host.LoadSave(other);
        test.Host.Save();
        Assert.Empty(JObject.Parse(File.ReadAllText(file.Replace("Fjord_418233", "Other_1")))["dataList"]!);
    }

    [Fact]
    public void locale_change_rebuilds_the_translation_groups_from_the_new_locale()
    {
        using var test = new TestHost();
        test.LoadGiftMod(("i18n/default.json", """{"greet:0":"Hello","greet:1":"Hi","bye:0":"Bye"}"""),
            ("i18n/fr.json", """{"greet:0":"Bonjour","greet:1":"Salut"}"""));
        Assert.Equal(["Hello", "Hi"], Trs.groupDic["greet"]);
        // One English line is drawn to leave a partly used pool. Both French lines still come back
        // after the change, so the pool is rebuilt rather than carried over.
        Trs.GetRandomGroupMember("greet"); // leaves one English line in the pool

        test.Host.ChangeLocale(LocalizedContentManager.LanguageCode.fr);

        Assert.Equal(["Bonjour", "Salut"], Trs.groupDic["greet"]);
        // bye has no French entry, so it keeps the default-locale text.
        Assert.Equal(["Bye"], Trs.groupDic["bye"]);
        Assert.Equal(["Bonjour", "Salut"], new[] { Trs.GetRandomGroupMember("greet"), Trs.GetRandomGroupMember("greet") }.Order());
    }
}
