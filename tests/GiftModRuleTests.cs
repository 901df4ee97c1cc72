/*
 * Checks when and how the gift-reaction mod shows a villager's emote. Each test loads the mod and
 * a save, changes the mod's config or the shared static game state, places a villager near the
 * player and runs host ticks. It then compares the console lines the host printed. The mod decides
 * during those ticks, so every config or state change has to come before Meet.
 */
using StardewModdingAPI.Framework;
using StardewValley;
using static Tests.FramworkTests;
using static Tests.GiftModJobTests;

namespace Tests;

public class GiftModRuleTests
{
    /// <summary>
    /// The mod is loaded before the save, and the console is cleared after both. Load messages
    /// therefore never reach a test's assertions. The mod is returned so tests can set its config
    /// fields directly.
    /// </summary>
    private static PredictingReactionToGift.Mod Start(TestHost test)
    {
        var mod = test.LoadGiftMod();
        test.LoadSave();
        HostConsole.Lines.Clear();
        return mod;
    }

    /// <summary>
    /// Puts the villager on tile (x, 10) in Town, where the saved player stands at 10,10, so the
    /// default x of 12 is two tiles away. It then runs 10 ticks so the mod can react. Calling it
    /// with x 40 moves the villager away again.
    /// </summary>
    private static void Meet(TestHost test, string name, int x = 12)
    {
        SaveGame.PlaceAt(Npc(name), "Town", [x, 10]);
        test.Host.Tick(10);
    }

    /// <summary>
    /// Keeps only emote lines, so the facing and message lines other tests check don't count here.
    /// </summary>
    private static string[] Emotes(TestHost test) => test.Output.Where(line => line.StartsWith("[emote]")).ToArray();

    [Fact]
    public void Options_set_after_a_config_menu_reset_reach_the_reaction()
    {
        using var test = new TestHost();
        Start(test);
        test.Host.Launch();
        // Enable is switched off before the reset, so the heart emote after Meet shows the reset
        // restored it. Waiting time 0, set after the reset, must also take effect, which leaves no
        // facing line.
        test.Host.ConfigMenu!.Set(Id, "Enable", "false");
        test.Host.ConfigMenu.Reset(Id);
        test.Host.ConfigMenu.Set(Id, "Waiting time", "0");

        Meet(test, "Abigail");

        Assert.Equal(["[emote] Abigail shows emote 20 (heart)"], Emotes(test));
        Assert.DoesNotContain(test.Output, line => line.StartsWith("[npc]"));
    }

    [Theory]
    [InlineData("{\"distance\": 200}", 200f, false)] // a later run reads the file
    [InlineData("{\"distance\": ", 150f, true)]       // broken JSON
    [InlineData("null", 150f, true)]                  // a file holding only null
    public void Config_file_is_read_and_a_broken_one_falls_back_to_defaults_with_an_error(string text, float distance, bool error)
    {
        using var test = new TestHost();
        // The file is written before the mod loads, so the mod reads it at load time. With broken
        // text or a bare null, the distance falls back to 150.
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile(test))!);
        File.WriteAllText(ConfigFile(test), text);

        var mod = test.LoadGiftMod();

        Assert.Equal(distance, mod.config.distance);
        Assert.Equal(error, test.Output.Any(line => line.StartsWith("[ERROR Predicting Reaction To Gift] Couldn't load player settings")));
        // The mod must not rewrite or repair the player's file, even when it falls back to
        // defaults.
        Assert.Equal(text, File.ReadAllText(ConfigFile(test)));
    }

    [Fact]
    public void Without_the_config_menu_launch_registers_nothing_and_does_not_fail()
    {
        using var test = new TestHost(withConfigMenu: false);
        test.LoadGiftMod();
        test.Host.Launch();
        Assert.DoesNotContain(test.Output, line => line.StartsWith("[ERROR"));
    }

    [Theory]
    [InlineData(1, 0, "Friendly", false, 2, false)] // given today
    [InlineData(0, 2, "Friendly", false, 2, false)] // weekly limit reached
    [InlineData(0, 2, "Friendly", false, 3, true)]  // weekly limit from config
    [InlineData(0, 2, "Married", false, 2, true)]   // married passes the weekly limit
    [InlineData(0, 2, "Friendly", true, 2, true)]   // birthday passes the weekly limit
    [InlineData(0, 0, "Divorced", false, 2, false)]
    [InlineData(0, 0, null, false, 2, true)]        // no friendship entry yet
    public void Gift_limits_decide_whether_the_villager_reacts(int today, int week, string? status, bool birthday, int limit, bool reacts)
    {
        using var test = new TestHost();
        var mod = Start(test);
        // Rows with 2 gifts this week react only when the limit is 3, or when a marriage or
        // birthday lets them pass.
        mod.config.compatibility_giftWeekLimit = limit;
        var friendship = Game1.player.friendshipData["Abigail"];
        (friendship.GiftsToday, friendship.GiftsThisWeek, friendship.Status) = (today, week, status ?? "");
        // The fields are set first and the entry is then removed, so this row meets a villager
        // with no friendship data at all.
        if (status is null)
            Game1.player.friendshipData.Remove("Abigail");
        // The birthday rows depend on spring 14 being the save's current day.
        if (birthday)
            (Npc("Abigail").Birthday_Season, Npc("Abigail").Birthday_Day) = ("spring", 14);

        Meet(test, "Abigail");

        Assert.Equal(reacts ? ["[emote] Abigail shows emote 20 (heart)"] : [], Emotes(test));
    }

    [Theory]
    [InlineData(1, "56 (music note)", 0.75f)] // like
    [InlineData(2, "28 (sad)", 1.5f)]         // dislike
    [InlineData(3, "12 (angry)", 0f)]         // hate; waiting time 0: no facing
    [InlineData(4, "32 (happy)", 0.75f)]      // neutral
    public void Each_taste_has_its_emote_after_facing_for_the_waiting_time(int slot, string emote, float wait)
    {
        using var test = new TestHost();
        var mod = Start(test);
        mod.config.waitingTime = wait;
        // The slot picks the held item, and each row's slot holds an item of a different taste for
        // her.
        Game1.player.CurrentToolIndex = slot;

        Meet(test, "Abigail");

        Assert.Equal([$"[emote] Abigail shows emote {emote}"], Emotes(test));
        // The facing time is printed in whole milliseconds, for example 0.75 × 1000 = 750 ms and
        // 1.5 gives 1500 ms. A wait of 0 prints no facing line.
        Assert.Equal(wait > 0 ? [$"[npc] Abigail faces Ari for {(int)(wait * 1000)} ms"] : [], test.Output.Where(line => line.StartsWith("[npc]")));
    }

    [Theory]
    [InlineData("Abigail", 2, true, "20 (heart)")]        // given before: its taste
    [InlineData("Abigail", 0, true, "8 (question mark)")] // logged with count 0
    [InlineData("Abigail", -1, true, "8 (question mark)")] // this item never given to her
    [InlineData("Willy", 2, true, "8 (question mark)")]   // nothing ever given to him
    [InlineData("Willy", 2, false, null)]                // unknown bubble off
    public void Require_gift_log_shows_the_unknown_bubble_for_items_never_given(string name, int count, bool bubble, string? emote)
    {
        using var test = new TestHost();
        var mod = Start(test);
        (mod.config.requireGiftLog, mod.config.unknownBubble) = (true, bubble);
        // A negative count replaces her log with one that lacks "66", the item the other rows
        // treat as held. She then has a log, but not for this item.
        if (count < 0)
            Game1.player.giftedItems["Abigail"] = new() { ["80"] = 1 };
        else
            Game1.player.giftedItems["Abigail"]["66"] = count;

        Meet(test, name);

        Assert.Equal(emote is null ? [] : [$"[emote] {name} shows emote {emote}"], Emotes(test));
    }

    [Theory]
    [InlineData("Willy", 4, false, true, "16 (exclamation)")] // open quest for him and the item, even given today
    [InlineData("Willy", 4, true, false, "56 (music note)")]  // completed quest: the taste
    [InlineData("Abigail", 4, false, false, "32 (happy)")]    // quest for another villager
    [InlineData("Willy", 0, false, false, "32 (happy)")]      // another item
    public void An_open_delivery_quest_for_the_villager_and_item_shows_emote_16(string name, int slot, bool completed, bool givenToday, string emote)
    {
        using var test = new TestHost();
        Start(test);
        // Single expects the save to hold exactly one quest, the delivery quest these rows turn on
        // or off.
        Game1.player.questLog.Single().completed.Value = completed;
        // The first row also sets GiftsToday, which shows that an open quest wins over the
        // given-today rule.
        Game1.player.friendshipData[name].GiftsToday = givenToday ? 1 : 0;
        Game1.player.CurrentToolIndex = slot;

        Meet(test, name);

        Assert.Equal([$"[emote] {name} shows emote {emote}"], Emotes(test));
    }

    [Theory]
    [InlineData("(O)809")] // excluded ID (Movie Ticket)
    [InlineData("(O)858")] // not giftable (Qi Gem)
    [InlineData("(O)71")]  // quest item
    public void Excluded_non_giftable_and_quest_items_show_nothing(string item)
    {
        using var test = new TestHost();
        Start(test);
        // The new item goes to the end of the inventory, and the next line selects its index so it
        // is the one held.
        Game1.player.Items.Add(ItemRegistry.Create(item));
        Game1.player.CurrentToolIndex = Game1.player.Items.Count - 1;

        Meet(test, "Abigail");

        // The whole console is checked, not only the emotes, so no facing or other line may appear
        // either.
        Assert.Empty(test.Output);
    }

    [Fact]
    public void Stardrop_tea_shows_the_love_emote_though_the_tastes_do_not_list_it()
    {
        using var test = new TestHost();
        Start(test);
        Game1.player.Items.Add(ItemRegistry.Create("(O)StardropTea"));
        Game1.player.CurrentToolIndex = Game1.player.Items.Count - 1;

        // Willy has no log entries for the tea, yet it must still show the love emote.
        Meet(test, "Willy");

        Assert.Equal(["[emote] Willy shows emote 20 (heart)"], Emotes(test));
    }

    [Theory]
    [InlineData(12, 11, true, 150, "Willy")]     // the nearer one
    [InlineData(12, 11, false, 150, "Abigail")]  // the nearer one can't take gifts
    [InlineData(13, 40, true, 150, null)]        // out of range
    [InlineData(13, 40, true, 200, "Abigail")]   // distance from config
    public void The_nearest_villager_in_range_who_can_take_gifts_reacts(int abigailX, int willyX, bool willyGifts, float distance, string? who)
    {
        using var test = new TestHost();
        var mod = Start(test);
        mod.config.distance = distance;
        Npc("Willy").canReceiveGifts = willyGifts;
        // Willy is placed first, and Meet then places Abigail at abigailX. At 12 versus 11, Willy
        // is the nearer one.
        SaveGame.PlaceAt(Npc("Willy"), "Town", [willyX, 10]);

        // In the range rows, Abigail at x 13 is three tiles from the player. That is outside a
        // distance of 150 but inside 200, while Willy at 40 is out of range either way.
        Meet(test, "Abigail", abigailX);

        // The name is the second word, for example "Willy" from "[emote] Willy shows emote 20
        // (heart)".
        Assert.Equal(who is null ? [] : [who], Emotes(test).Select(line => line.Split(' ')[1]));
    }

    [Fact]
    public void Villager_reacts_once_per_entry_and_again_on_hotbar_change()
    {
        using var test = new TestHost();
        Start(test);
        Meet(test, "Abigail");
        // Staying in range for 30 more ticks must not repeat the heart emote.
        test.Host.Tick(30);
        // Changing the hotbar slot alone triggers the music note while she is still in range.
        // Leaving and coming back then counts as a new entry and gives a third emote.
        Game1.player.CurrentToolIndex = 1; // Quartz
        Meet(test, "Abigail", 40);
        Meet(test, "Abigail");

        Assert.Equal(["[emote] Abigail shows emote 20 (heart)", "[emote] Abigail shows emote 56 (music note)",
            "[emote] Abigail shows emote 56 (music note)"], Emotes(test));
    }

    [Fact]
    public void Enable_off_shows_nothing_on_ticks_or_hotbar_changes()
    {
        using var test = new TestHost();
        var mod = Start(test);
        mod.config.enable = false;
        Meet(test, "Abigail");
        // Changing the hotbar slot with the mod off must print nothing either.
        Game1.player.CurrentToolIndex = 1;

        Assert.Empty(test.Output);
    }

    [Theory]
    [InlineData(true)]  // a menu is open
    [InlineData(false)] // the player can't move
    public void No_reaction_while_the_player_is_busy(bool menu)
    {
        using var test = new TestHost();
        Start(test);
        if (menu)
            Game1.activeClickableMenu = new Menu();
        else
            Game1.player.CanMove = false;

        Meet(test, "Abigail");

        Assert.Empty(test.Output);
    }

    [Fact]
    public void A_queued_dialogue_event_plays_first_and_delays_the_reaction()
    {
        using var test = new TestHost();
        Start(test);
        // The message is queued before the villager arrives, so the reaction has to wait behind
        // it.
        Framwork.DialogueEvent.AddGlobalMessage("News");

        Meet(test, "Abigail");
        // During the first 10 ticks only the message plays.
        Assert.Equal(["[message] News"], test.Output);
        // The next ticks let the delayed reaction through.
        test.Host.Tick(10);
        Assert.Equal(["[emote] Abigail shows emote 20 (heart)"], Emotes(test));
    }
}
