/*
 * Pins down edge-case rules of the shared helpers with small table-driven cases: how keys of the
 * form name:index become translation groups, how [x/y] gender markers are resolved, which weather
 * flag wins, how WeightDice keeps its total weight, when FileUtility overwrites a file, which
 * store paths are refused, and when PlayerConfigStore rewrites a file. Tests that touch game or
 * mod state open a TestHost in a using block, which scopes that host to the single test.
 */
using DalroVel.Shared;
using Framwork;
using StardewValley;

namespace Tests;

public class FramworkRuleTests
{
    /// <summary>
    /// Groups are read from index 0 upward. With a:0, a:1 and a:3, the walk finds 0 and 1, misses 2
    /// and stops there, so a:3 is never reached and the count is 2.
    /// </summary>
    [Theory]
    [InlineData("""{"a:0":"x","a:1":"y","a:3":"z"}""", 2)] // stops at the first missing index
    [InlineData("""{"a:1":"x","a:2":"y"}""", 0)]           // no "a:0": no group
    public void Trs_groups_start_at_0_and_stop_at_a_gap(string translations, int count)
    {
        using var test = new TestHost();
        test.LoadGiftMod(("i18n/default.json", translations));
        // A name with no group is absent from groupDic, so the null-conditional chain turns that
        // into a count of 0 instead of throwing.
        Assert.Equal(count, Trs.groupDic.GetValueOrDefault("a")?.Count ?? 0);
    }

    /// <summary>
    /// Each [x/y] marker becomes x for a male villager and y for a female one. The rows cover two
    /// markers in one line, an unclosed bracket, a bracket without a slash (kept as plain text),
    /// and an empty first form, which simply vanishes for a male villager.
    /// </summary>
    [Theory]
    [InlineData("[he/she] waved", Gender.Female, "she waved")]
    [InlineData("[he/she] waved", Gender.Male, "he waved")]
    [InlineData("[he/she] lost [his/her] hat", Gender.Female, "she lost her hat")] // scanning resumes after the inserted text
    [InlineData("a [b/c", Gender.Female, "a [b/c")]                                 // no closing bracket: left as is
    [InlineData("[128] and [he/she]", Gender.Female, "[128] and she")]              // no slash: left as is
    [InlineData("[/Ms. ]Smith", Gender.Male, "Smith")]                              // an empty form at the start
    public void TextGenderHandle_picks_the_form_for_the_villager_gender(string text, Gender gender, string expected)
    {
        // The NPC is built with only its Gender set, and that is all the expected strings vary on.
        Assert.Equal(expected, StardewUtility.TextGenderHandle(text, new NPC { Gender = gender }));
    }

    /// <summary>
    /// The rows fix the precedence: green rain beats snow, rain and snow beat lightning, and
    /// lightning beats debris (reported as Windy). With no flag set, the result is Sunny.
    /// </summary>
    [Theory]
    [InlineData("rain lightning", Weather.Rain)] // first match wins
    [InlineData("greenrain snow", Weather.GreenRain)]
    [InlineData("snow lightning", Weather.Snow)]
    [InlineData("lightning debris", Weather.Lightning)]
    [InlineData("debris", Weather.Windy)]
    [InlineData("", Weather.Sunny)]
    public void GetTodayWeather_reports_the_first_matching_weather_of_the_location_context(string flags, Weather expected)
    {
        using var test = new TestHost();
        // The Island context's weather object is edited in place, so the location needs
        // LocationContextId set to Island for GetTodayWeather to see these flags.
        var weather = Game1.netWorldState.Value.GetWeatherForLocation("Island");
        var location = new GameLocation("IslandSouth") { LocationContextId = "Island" };
        // Splitting the empty string gives one empty entry, which matches no flag, so the last row
        // leaves every flag false.
        string[] set = flags.Split(' ');
        (weather.IsRaining, weather.IsGreenRain, weather.IsSnowing, weather.IsLightning, weather.IsDebrisWeather) =
            (set.Contains("rain"), set.Contains("greenrain"), set.Contains("snow"), set.Contains("lightning"), set.Contains("debris"));

        Assert.Equal(expected, StardewUtility.GetTodayWeather(location));
        // The current location reads another context's weather, so the island flags set above
        // never reach it, even in the rain rows.
        Assert.Equal(Weather.Sunny, StardewUtility.GetTodayWeather(Game1.currentLocation));
    }

    [Fact]
    public void WeightDice_remove_lowers_the_total_so_the_rest_is_always_picked()
    {
        // Casting is random, so the scenario runs 50 times. If Remove left b's weight of 3 in the
        // total of 4, a cast would miss a about three times in four, and 50 rounds would almost
        // surely expose that.
        for (int i = 0; i < 50; i++)
        {
            var dice = new WeightDice<string>();
            dice.Add("a", 1);
            dice.Add("b", 3);
            dice.Remove("b");
            Assert.Equal("a", dice.Cast());
            dice.Add("a", 1); // added again: its weight counts once
            Assert.Equal("a", dice.Cast());
        }
    }

    /// <summary>
    /// SaveToJson is asked for x.txt but the file checked is x.json, so the given extension is
    /// replaced with .json before the existing-file check.
    /// </summary>
    [Theory]
    [InlineData(false, "old")] // an existing file is kept
    [InlineData(true, "new")]  // unless told to override
    public void FileUtility_SaveToJson_keeps_an_existing_file_unless_overriding(bool overriding, string expected)
    {
        using var test = new TestHost();
        test.LoadGiftMod();
        Directory.SetCurrentDirectory(test.GamePath);
        string file = Path.Combine(test.ModFolder("PredictingReactionToGift"), "gifts", "x.json");
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, """{"v":"old"}""");

        FileUtility.SaveToJson(new Dictionary<string, string> { ["v"] = "new" }, "gifts", "x.txt", overriding);

        Assert.Equal(expected, Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(file))["v"]!.ToString());
    }

    /// <summary>
    /// Every row must raise ArgumentException. Data paths may not climb out with .. or contain an
    /// empty segment, the data folder must be a single plain name, and a config name must be a bare
    /// file name ending in .json.
    /// </summary>
    [Theory]
    [InlineData("gift-mod", "../x.json")]
    [InlineData("gift-mod", "a//b.json")]   // empty segment
    [InlineData("a/b", "x.json")]           // data folder must be one name
    [InlineData("..", "x.json")]
    [InlineData(null, "sub/x.json")]        // config: a bare name
    [InlineData(null, "x.txt")]             // config: a .json name
    public void Store_paths_that_could_escape_their_folder_are_rejected(string? modDirectory, string path)
    {
        using var test = new TestHost(withConfigMenu: false);
        var mod = test.LoadGiftMod();
        Assert.Throws<ArgumentException>(() =>
        {
            // A null folder routes the path to the config store, which takes only a file name; any
            // other value goes to the per-mod data store.
            if (modDirectory is null)
                PlayerConfigStore.Load<PredictingReactionToGift.ModConfig>(mod.Helper, mod.Monitor, path);
            else
                PlayerDataStore.WriteJsonFile(mod.Helper, modDirectory, path, new object());
        });
    }

    /// <summary>
    /// Save compares content while ignoring whitespace outside strings. The first file differs from
    /// the serialized value only in layout, so its timestamp stays. The second has two spaces
    /// inside the string value, so it is rewritten.
    /// </summary>
    [Theory]
    [InlineData("""{"name":"x\" y"}""", false)]   // formatting-only differences: left alone
    [InlineData("""{"name":"x\"  y"}""", true)]   // whitespace inside a string (after an escaped quote) counts
    public void PlayerConfigStore_save_leaves_a_file_with_the_same_content_alone(string text, bool rewritten)
    {
        using var test = new TestHost(withConfigMenu: false);
        var mod = test.LoadGiftMod();
        string file = Path.Combine(test.GamePath, "ConfigFiles-v2", "gift-same.json");
        File.WriteAllText(file, text);
        // The write time is set far in the past so that any rewrite shows as a changed timestamp,
        // even with coarse file time resolution.
        var old = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        File.SetLastWriteTimeUtc(file, old);

        PlayerConfigStore.Save(mod.Helper, mod.Monitor, "gift-same.json", new { name = "x\" y" });

        Assert.Equal(rewritten, File.GetLastWriteTimeUtc(file) != old);
        Assert.Equal(rewritten, File.ReadAllText(file) != text);
        // Exactly one file matching the name remains, so the save leaves no extra copy beside it.
        Assert.Single(Directory.GetFiles(Path.GetDirectoryName(file)!, "*gift-same*"));
    }
}
