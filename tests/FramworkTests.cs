/*
 * Exercises the shared helpers end to end inside a TestHost, most of them with a save loaded.
 * Areas covered are the queued dialogue events, the patched game methods that call the
 * EventPatcher handlers, FileUtility reads and writes across this mod and others, translation
 * groups and placeholders, StardewUtility's game lookups, ItemList, WeightDice with Mathf and
 * Time, and the two ConfigFiles-v2 stores. Most checks compare the exact lines in test.Output
 * written for dialogues, debris and log messages, so those strings are what is being held fixed.
 */
using DalroVel.Shared;
using Framwork;
using PredictingReactionToGift;
using StardewValley;
using StardewValley.Menus;

namespace Tests;

public class FramworkTests
{
    /// <summary>
    /// A zero-sized menu with no behavior: any non-null activeClickableMenu is enough to make
    /// DialogueEvent wait.
    /// </summary>
    internal sealed class Menu() : IClickableMenu(0, 0, 0, 0);

    /// <summary>
    /// Throws when the named villager is not in the current location, because First has nothing to
    /// return.
    /// </summary>
    internal static NPC Npc(string name) => Game1.currentLocation.characters.First(npc => npc.Name == name);

    [Fact]
    public void dialogue_events_play_one_at_a_time_when_the_player_is_free()
    {
        using var test = new TestHost();
        test.LoadSave();
        // The console is cleared so lines written while loading the save do not show up in the
        // exact Output checks below.
        HostConsole.Lines.Clear();
        var abigail = Npc("Abigail");
        string? answer = null;
        bool acted = false;
        // Six events are queued in this order. Each Update plays at most one of them, and only
        // when no menu is open and the player can move.
        DialogueEvent.AddDialogue(abigail, "Hi");
        DialogueEvent.AddObjectDialogue("A note");
        DialogueEvent.AddBubble(abigail, "Hey");
        DialogueEvent.AddGlobalMessage("News");
        DialogueEvent.AddQuestion(abigail, "Tea?", new() { ["yes"] = "Yes", ["no"] = "No" }, (npc, key) => answer = $"{npc.Name}:{key}");
        DialogueEvent.AddAction(() => acted = true);

        Game1.activeClickableMenu = new Menu();
        // While blocked, Update returns false and consumes nothing, which the first successful
        // call below shows by playing the first dialogue.
        Assert.False(DialogueEvent.Update());
        Game1.activeClickableMenu = null;
        Game1.player.CanMove = false;
        Assert.False(DialogueEvent.Update());
        Game1.player.CanMove = true;
        Assert.True(DialogueEvent.Update());
        Assert.Equal(["[dialogue] Abigail: Hi"], test.Output);
        // The remaining five events play one per call. The question prints its prompt with each
        // key and label, and the action runs without printing.
        for (int i = 0; i < 5; i++)
            Assert.True(DialogueEvent.Update());

        // With the queue empty, Update reports false.
        Assert.False(DialogueEvent.Update());
        Assert.Equal(["[dialogue] Abigail: Hi", "[dialogue] A note", "[bubble] Abigail: Hey", "[message] News",
            "[question] Abigail: Tea? [yes] Yes [no] No"], test.Output);
        Assert.True(acted);
        // Answering through the location passes the asking NPC and the chosen key to the callback
        // given to AddQuestion.
        Assert.True(Game1.currentLocation.answerDialogue("no"));
        Assert.Equal("Abigail:no", answer);
    }

    [Fact]
    public void patched_game_methods_raise_the_events_but_not_for_index_minus_one()
    {
        using var test = new TestHost();
        test.LoadSave();
        // Constructing EventPatcher installs the patches under the given id. The handlers are
        // static fields, so they are assigned afterward.
        _ = new EventPatcher("gift-tests");
        var seen = new List<string>();
        // Talks counts dialogue lines so far, so the pre and after handlers show that
        // checkAction's talk happens between them: 0 before and 1 after.
        int Talks() => HostConsole.Lines.Count(line => line.StartsWith("[dialogue]"));
        EventPatcher.onAfterGiftGiven = e => seen.Add($"gift {e.Npc.Name} {e.Gift.ItemId} {e.Giver.Name}");
        EventPatcher.onPreNPCAction = e => seen.Add($"pre {e.Npc.Name} {e.Who.Name} {e.Location.Name} {Talks()}");
        EventPatcher.onAfterNPCAction = e => seen.Add($"after {e.Npc.Name} {Talks()}");
        EventPatcher.onAfterToolIndexChange = e => seen.Add($"index {e.index}");

        Npc("Abigail").receiveGift((StardewValley.Object)Game1.player.Items[0]!, Game1.player);
        Npc("Abigail").checkAction(Game1.player, Game1.currentLocation);
        Game1.player.CurrentToolIndex = 3;
        // Setting the index to -1 raises no event, so only index 3 is recorded.
        Game1.player.CurrentToolIndex = -1;

        Assert.Equal(["gift Abigail 66 Ari", "pre Abigail Ari Town 0", "after Abigail 1", "index 3"], seen);
    }

    [Fact]
    public void file_utility_loads_mod_json_saves_one_and_reads_other_mods_files_for_this_mod()
    {
        using var test = new TestHost();
        test.LoadGiftMod();
        // The working directory is moved to an unrelated folder to show FileUtility locates the
        // mod folder without depending on it.
        Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(test.GamePath, "elsewhere")).FullName); // started from another folder
        string own = test.ModFolder("PredictingReactionToGift"), other = Path.Combine(test.GamePath, "Mods", "OtherMod", "PredictingReactionToGift");
        // Planted files: a JSON and a non-JSON file in this mod's gifts folder, plus, inside
        // another mod, a folder named after this mod holding gifts data and a French translation.
        foreach (var (path, text) in new[] { (Path.Combine(own, "gifts", "a.json"), """{"key":"a"}"""), (Path.Combine(own, "gifts", "b.txt"), "x"),
            (Path.Combine(other, "gifts", "c.json"), """{"key":"c"}"""), (Path.Combine(other, "i18n", "fr.json"), """{"greet:0":"Salut"}""") })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, text);
        }

        // Only .json files load, so b.txt is skipped and only a comes back; the other mod's c is
        // not included either.
        Assert.Equal(["a"], FileUtility.LoadJsonFiles<ModSave.Data>("gifts").Select(data => data.key));
        // A name without an extension gets .json appended, giving s.json.
        FileUtility.SaveToJson(new ModSave.Data("s"), "gifts", "s");
        Assert.Contains("\"key\": \"s\"", File.ReadAllText(Path.Combine(own, "gifts", "s.json")));
        // LoadOtherModsData reads only the folder named after this mod inside other mods, so this
        // mod's own a and s are not returned.
        Assert.Equal(["c"], FileUtility.LoadOtherModsData<ModSave.Data>("gifts").Select(data => data.key));
        // Another mod's translations come back as the raw key-value pairs, with no grouping of the
        // index suffix.
        Assert.Equal(new Dictionary<string, string> { ["greet:0"] = "Salut" }, FileUtility.LoadOtherModI18n("fr"));
    }

    [Fact]
    public void trs_groups_draw_without_repeats_fill_placeholders_once_a_save_is_loaded_and_fall_back_to_err()
    {
        using var test = new TestHost();
        // Before a save is loaded, the placeholders in words come back unchanged.
        test.LoadGiftMod(("i18n/default.json", """{"hi:0":"Hi <Abigail>","hi:1":"Yo <Abigail>","hi:2":"Hey <Abigail>","words":"<Junk>|<Smashable>|<DirtyWord>"}"""));
        Assert.Equal("<Junk>|<Smashable>|<DirtyWord>", Trs.Get("words"));
        // The display name is changed after loading, yet the draws show Abby, so <Abigail>
        // resolves to the current display name at draw time.
        test.LoadSave();
        Npc("Abigail").displayName = "Abby";

        // Six draws from a three-member group: each run of three holds every member once, so the
        // pool is drawn without repeats and refills when it runs out.
        var draws = Enumerable.Range(0, 6).Select(_ => Trs.GetRandomGroupMember("hi")).ToArray();
        Assert.Equal(["Hey Abby", "Hi Abby", "Yo Abby"], draws[..3].Order());
        Assert.Equal(["Hey Abby", "Hi Abby", "Yo Abby"], draws[3..].Order());
        string[] words = Trs.Get("words").Split('|');
        // <Junk> and <Smashable> become names from the same lists that ItemList.GetJunk and
        // GetSmashable draw from, and <DirtyWord> leaves no bracket behind.
        Assert.Contains(words[0], new[] { "Soggy Newspaper", "Broken CD", "Bug Steak", "Bug Meat", "Basic Fertilizer" });
        Assert.Contains(words[1], new[] { "Geode", "Frozen Geode", "Magma Geode", "Omni Geode", "Artifact Trove", "Golden Coconut" });
        Assert.DoesNotContain("<", words[2]);
        // Unknown keys, for both plain and group lookups, yield Err: followed by the key, and a
        // warning is logged.
        Assert.Equal("Err:missing", Trs.Get("missing"));
        Assert.Equal("Err:missing", Trs.GetRandomGroupMember("missing"));
        Assert.Contains("[WARN Predicting Reaction To Gift] errTrs:missing", test.Output);
    }

    [Fact]
    public void stardew_utility_drops_items_finds_villagers_and_reads_tastes_weather_gender_and_mail()
    {
        using var test = new TestHost();
        test.LoadSave();
        var abigail = Npc("Abigail");

        // DropItem takes id, stack and quality, returns the debris it created, and adds it to the
        // current location.
        var dropped = StardewUtility.DropItem("66", 2, 1);
        Assert.Equal((2, 1), (dropped.Stack, dropped.Quality));
        Assert.Same(dropped, Game1.currentLocation.debris.Single());
        Assert.Contains("[debris] 2 x Amethyst dropped at tile 10,10 in Town", test.Output);
        Assert.True(StardewUtility.TryGetNPCFromName("Willy", out var willy) && willy.Name == "Willy");
        Assert.Equal(["Abigail", "Willy"], StardewUtility.GetAllFriends(Game1.player, "Emily").Select(npc => npc.Name));
        Assert.Equal(["66", "128"], StardewUtility.GetItemIDListFromTaste(abigail, GiftTaste.Love));
        Assert.Equal(["330"], StardewUtility.GetItemIDListFromTaste(abigail, GiftTaste.Hate));
        // An unknown item id yields lowercase err: plus the id instead of throwing.
        Assert.Equal(["Amethyst", "err:nope"], new[] { StardewUtility.GetObjectDisplayName("66"), StardewUtility.GetObjectDisplayName("nope") });
        Assert.Equal(Weather.Sunny, StardewUtility.GetTodayWeather(Game1.currentLocation));
        Assert.Equal("she waved", StardewUtility.TextGenderHandle("[he/she] waved", abigail));
        Assert.True(StardewUtility.IsLeoMoved());
    }

    [Fact]
    public void item_lists_give_disjoint_tiers_seasonal_easy_items_and_random_names()
    {
        using var test = new TestHost();
        // No item id appears in two tiers.
        Assert.Empty(ItemList.giftsLv1.Intersect(ItemList.giftsLv2).Concat(ItemList.giftsLv2.Intersect(ItemList.giftsLv3)).Concat(ItemList.giftsLv1.Intersect(ItemList.giftsLv3)));
        // After Clear, giftsLv3 still contains 445, so each read of it yields a freshly built list
        // rather than shared storage.
        ItemList.giftsLv3.Clear();
        Assert.Contains("445", ItemList.giftsLv3);
        // Before a save is loaded, easyItems does not include 16; it appears only once the spring
        // save is in.
        Assert.DoesNotContain("16", ItemList.easyItems);

        test.LoadSave(); // spring
        // easyItems follows Game1.currentSeason on each read: changing the season alone swaps the
        // spring set for the winter one.
        Assert.Subset(ItemList.easyItems.ToHashSet(), new HashSet<string> { "309", "16", "18", "20", "22", "399" });
        Game1.currentSeason = "winter";
        Assert.Subset(ItemList.easyItems.ToHashSet(), new HashSet<string> { "309", "412", "414", "416", "418", "283" });
        Assert.DoesNotContain("16", ItemList.easyItems);
        // Each getter picks at random, so 50 rounds are checked.
        for (int i = 0; i < 50; i++)
        {
            Assert.Contains(ItemList.GetJunk(), new[] { "Soggy Newspaper", "Broken CD", "Bug Steak", "Bug Meat", "Basic Fertilizer" });
            Assert.Contains(ItemList.GetSmashable(), new[] { "Geode", "Frozen Geode", "Magma Geode", "Omni Geode", "Artifact Trove", "Golden Coconut" });
            var dirtyWord = ItemList.GetDirtyWord();
            Assert.NotEmpty(dirtyWord);
            Assert.DoesNotContain("err:", dirtyWord);
        }
    }

    [Fact]
    public void weight_dice_picks_by_weight_and_removes_clamp_limits_and_game_time_follows_ticks()
    {
        var dice = new WeightDice<string>();
        dice.Add("rare", 1);
        dice.Add("common", 3);
        dice.Add("never", 0);
        Assert.Equal(2, dice.Count);
        // An entry with weight 0 is not added, so Count is 2. With weights 1 and 3, common should
        // win about 3000 of 4000 casts; the window from 2700 to 3300 allows for chance.
        Assert.InRange(Enumerable.Range(0, 4000).Count(_ => dice.Cast() == "common"), 2700, 3300);
        // CastAndRemove returns each entry exactly once, in either order, and then null once the
        // dice is empty.
        Assert.Equal(["common", "rare"], new[] { dice.CastAndRemove(), dice.CastAndRemove() }.Order());
        Assert.Null(dice.CastAndRemove());
        // Clamp bounds a value to the range: -2 becomes 0, 3 becomes 1, and 0.5 passes through.
        Assert.Equal([0f, 0.5f, 1f], new[] { Mathf.Clamp(-2, 0, 1), Mathf.Clamp(0.5f, 0, 1), Mathf.Clamp(3, 0, 1) });

        using var test = new TestHost();
        test.Host.Tick(90);
        // After 90 ticks, currentGameTime reads 1.5, which is 90 / 60 seconds, compared to three
        // decimal places.
        Assert.Equal(1.5f, Framwork.Time.currentGameTime, 3);
    }

    [Fact]
    public void stores_create_defaults_save_atomically_and_keep_per_mod_data_files()
    {
        using var test = new TestHost(withConfigMenu: false);
        var mod = test.LoadGiftMod();
        string folder = Path.Combine(test.GamePath, "ConfigFiles-v2");

        // Loading a config that does not exist yet creates the file with default values.
        var config = PlayerConfigStore.Load<ModConfig>(mod.Helper, mod.Monitor, "gift-test.json");
        Assert.True(File.Exists(Path.Combine(folder, "gift-test.json")));
        config.distance = 220;
        PlayerConfigStore.Save(mod.Helper, mod.Monitor, "gift-test.json", config);
        Assert.Equal(220f, PlayerConfigStore.Load<ModConfig>(mod.Helper, mod.Monitor, "gift-test.json").distance);
        // Only the entry mod's own config and the new file exist, so saving left no temporary file
        // beside them.
        Assert.Equal(["PredictReactionToGift.json", "gift-test.json"], Directory.GetFiles(folder).Select(Path.GetFileName).Order(StringComparer.Ordinal));

        // Data paths may include subfolders, and missing directories are created under the mod's
        // folder.
        PlayerDataStore.WriteJsonFile(mod.Helper, "gift-mod", "sub/data.json", new ModSave.Data("k") { point = 4 });
        Assert.True(File.Exists(Path.Combine(folder, "gift-mod", "sub", "data.json")));
        Assert.Equal(4, PlayerDataStore.ReadJsonFile<ModSave.Data>(mod.Helper, mod.Monitor, "gift-mod", "sub/data.json")!.point);
        // A data file that does not exist reads as null, not as a default object.
        Assert.Null(PlayerDataStore.ReadJsonFile<ModSave.Data>(mod.Helper, mod.Monitor, "gift-mod", "missing.json"));
    }
}
