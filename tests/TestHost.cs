using HarmonyLib;
using Newtonsoft.Json.Linq;
using StardewModdingAPI;
using StardewModdingAPI.Framework;
using StardewValley;

// The stand-in's state is static, like the game's, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// Starts the host stand-in in a temporary game folder and loads a mod as the loader does, from a
/// mod folder holding its manifest (EntryDll pointing at the built assembly) and its files.
/// </summary>
internal sealed class TestHost : IDisposable
{
    public readonly string GamePath = Directory.CreateTempSubdirectory("fjord-tests-").FullName;
    public readonly ModHost Host;

    public TestHost(bool withConfigMenu = true)
    {
        // Patches and listeners of an earlier test's mod instance are dropped, as a new game process would.
        new Harmony("tests").UnpatchAll();
        Framwork.EventPatcher.onAfterGiftGiven = null!;
        Framwork.EventPatcher.onAfterNPCAction = null!;
        Framwork.EventPatcher.onPreNPCAction = null!;
        Framwork.EventPatcher.onAfterToolIndexChange = null!;
        HostConsole.Out = TextWriter.Null;
        Host = new ModHost(GamePath, withConfigMenu);
        while (Framwork.DialogueEvent.Update()) { }
        HostConsole.Lines.Clear();
    }

    public static string Root
    {
        get
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "README.md")))
                root = Path.GetDirectoryName(root.TrimEnd('/'))!;
            return root;
        }
    }

    /// <summary>The gift-reaction mod; extra files (e.g. "i18n/fr.json") are written into its folder first.</summary>
    public PredictingReactionToGift.Mod LoadGiftMod(params (string Path, string Text)[] files)
        => (PredictingReactionToGift.Mod)Load("PredictingReactionToGift", typeof(PredictingReactionToGift.Mod), files);

    public Mod LoadAlmanac() => Load("FjordInfo", typeof(FjordInfo.ModEntry), []);

    public string ModFolder(string source) => Path.Combine(GamePath, "Mods", source);

    private Mod Load(string source, Type entry, (string Path, string Text)[] files)
    {
        string folder = ModFolder(source);
        foreach (string sub in new[] { "i18n", "assets" }.Where(sub => Directory.Exists(Path.Combine(Root, source, sub))))
        {
            Directory.CreateDirectory(Path.Combine(folder, sub));
            foreach (string file in Directory.GetFiles(Path.Combine(Root, source, sub)))
                File.Copy(file, Path.Combine(folder, sub, Path.GetFileName(file)));
        }
        var manifest = JObject.Parse(File.ReadAllText(Path.Combine(Root, source, "manifest.json")));
        manifest["EntryDll"] = entry.Assembly.Location;
        File.WriteAllText(Path.Combine(folder, "manifest.json"), manifest.ToString());
        foreach (var (path, text) in files)
            File.WriteAllText(Path.Combine(folder, path), text);
        return Host.LoadMod(folder);
    }

    /// <summary>Loads tests/Data/save.json (the player in Town at 10,10; villagers far away).</summary>
    public void LoadSave() => Host.LoadSave(Path.Combine(AppContext.BaseDirectory, "Data", "save.json"));

    public string[] Output => HostConsole.Lines.ToArray();

    public void Dispose()
    {
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        Directory.Delete(GamePath, recursive: true);
    }
}
