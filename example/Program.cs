// The example host: plays the game's part. It loads the mods from game/Mods by their manifests,
// raises the events in the game loop's order, and reads a session script (a file argument, else
// standard input), one host action a line, printing what the player would see.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using StardewModdingAPI;
using StardewModdingAPI.Framework;
using StardewValley;
using StardewValley.GameData.Shops;

string root = AppContext.BaseDirectory;
while (!File.Exists(Path.Combine(root, "README.md")))
    root = Path.GetDirectoryName(root.TrimEnd('/'))!;
string gamePath = Path.Combine(root, "game");
// The path is made absolute before the working directory moves to the game folder, so a relative
// script path still means the caller's folder.
string? scriptFile = args.Length > 0 ? Path.GetFullPath(args[0]) : null;
Directory.SetCurrentDirectory(gamePath);
var host = new ModHost(gamePath);
host.LoadMods(Path.Combine(gamePath, "Mods"));
host.Launch();

TextReader script = scriptFile is null ? Console.In : File.OpenText(scriptFile);
// Files named by load and draw are resolved against this folder: the script's own folder, or the
// game folder when reading standard input.
string scriptFolder = scriptFile is null ? gamePath : Path.GetDirectoryName(scriptFile)!;
for (string? line = script.ReadLine(); line != null; line = script.ReadLine())
{
    string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (a.Length == 0 || a[0].StartsWith('#'))
        continue;
    Console.WriteLine("> " + line);
    try
    {
        // A failing action prints its message and the loop goes on with the next line, so one bad
        // line doesn't end the session.
        Run(a);
    }
    catch (Exception ex)
    {
        Console.WriteLine($"error: {ex.Message}");
    }
}

void Run(string[] a)
{
    // A missing or non-numeric argument throws here and is reported as an error by the loop.
    int N(int i) => int.Parse(a[i]);
    // Looks only among the characters in the current location, ignoring case; an unknown name
    // throws.
    NPC Npc(string name) => Game1.currentLocation.characters.First(npc => npc.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
    switch (a[0])
    {
        case "load": host.LoadSave(Path.Combine(scriptFolder, a[1])); break;
        case "hold":
            // Matches by qualified or bare ID; with no match, a new item is appended and its slot
            // selected.
            int slot = Game1.player.Items.FindIndex(item => item is not null && (item.QualifiedItemId == a[1] || item.ItemId == a[1]));
            if (slot < 0)
            {
                Game1.player.Items.Add(ItemRegistry.Create(a[1]));
                slot = Game1.player.Items.Count - 1;
            }
            Game1.player.CurrentToolIndex = slot;
            Console.WriteLine($"holding {Game1.player.ActiveObject?.DisplayName ?? "nothing"}");
            break;
        case "move": SaveGame.PlaceAt(Game1.player, Game1.currentLocation.Name, [N(1), N(2)]); break;
        case "face": Game1.player.FacingDirection = N(1); break;
        case "npc": SaveGame.PlaceAt(Npc(a[1]), Game1.currentLocation.Name, [N(2), N(3)]); break;
        // Game1.currentLocation follows the player, so later npc, talk and gift lookups search the
        // new location.
        case "warp": SaveGame.PlaceAt(Game1.player, a[1], [N(2), N(3)]); Game1.currentLocation = Game1.player.currentLocation; break;
        case "tick": host.Tick(N(1)); break;
        case "gift":
            var gift = Game1.player.ActiveObject!;
            Npc(a[1]).receiveGift(gift, Game1.player);
            // Uses up one item of the held stack; the slot is emptied when none remain.
            if (--gift.Stack <= 0)
                Game1.player.Items[Game1.player.CurrentToolIndex] = null;
            break;
        case "talk": Npc(a[1]).checkAction(Game1.player, Game1.currentLocation); break;
        case "save": host.Save(); break;
        case "locale": host.ChangeLocale(Enum.Parse<LocalizedContentManager.LanguageCode>(a[1])); break;
        case "level": Game1.player.fishingLevel = N(1); break;
        case "file": Console.WriteLine(File.Exists(Path.Combine(gamePath, a[1])) ? File.ReadAllText(Path.Combine(gamePath, a[1])) : "(no file)"); break;
        case "config" when a[1] == "list": foreach (string row in host.ConfigMenu!.List()) Console.WriteLine(row); break;
        // The words between the third word and the last form the option name: "config set X Show
        // hints true" passes X, "Show hints" and "true".
        case "config" when a[1] == "set": host.ConfigMenu!.Set(a[2], string.Join(' ', a[3..^1]), a[^1]); break;
        case "config" when a[1] == "save": host.ConfigMenu!.Save(a[2]); break;
        case "config" when a[1] == "reset": host.ConfigMenu!.Reset(a[2]); break;
        case "action":
            bool suppressed = host.PressButton(SButton.MouseRight, new Vector2(N(1), N(2)));
            Console.WriteLine($"menu: {Game1.activeClickableMenu?.GetType().Name ?? "none"}{(suppressed ? " (button suppressed)" : "")}");
            break;
        case "click": Game1.setMousePosition(N(1), N(2)); Game1.activeClickableMenu?.receiveLeftClick(N(1), N(2)); break;
        // Any word other than "up" scrolls down; 120 is one wheel notch in either direction.
        case "wheel": Game1.setMousePosition(N(1), N(2)); Game1.activeClickableMenu?.receiveScrollWheelAction(a[3] == "up" ? 120 : -120); break;
        case "pad": Game1.activeClickableMenu?.receiveGamePadButton(Enum.Parse<Buttons>(a[1])); break;
        case "resize":
            // The old size is captured before the viewport changes, since the menu is told both
            // bounds.
            var old = new Rectangle(0, 0, Game1.uiViewport.Width, Game1.uiViewport.Height);
            Game1.uiViewport = new(0, 0, N(1), N(2));
            Game1.activeClickableMenu?.gameWindowSizeChanged(old, new Rectangle(0, 0, N(1), N(2)));
            break;
        case "draw": GraphicsHost.DrawMenuToPng(Path.Combine(scriptFolder, a[1])); Console.WriteLine($"drew {a[1]}"); break;
        case "shop":
            foreach (ShopItemData item in Game1.content.Load<Dictionary<string, ShopData>>("Data/Shops")[a[1]].Items)
                if (GameStateQuery.CheckConditions(item.Condition))
                    Console.WriteLine($"{ItemRegistry.GetDataOrErrorItem(item.ItemId).DisplayName}: {item.Price:N0}g");
            break;
        case "events":
            foreach (var (key, script) in Game1.content.Load<Dictionary<string, string>>("Data/Events/" + a[1]))
                if (Event.CheckPreconditions(Game1.getLocationFromName(a[1]) ?? Game1.currentLocation, key))
                    foreach (var speech in System.Text.RegularExpressions.Regex.Matches(script, "speak (\\w+) \\\"([^\"]*)\\\"").Cast<System.Text.RegularExpressions.Match>())
                        Console.WriteLine($"{key}: {speech.Groups[1].Value}: {speech.Groups[2].Value}");
            break;
        default:
            // Any other first word goes to the host as a console command with the remaining words
            // as arguments, such as fjordinfo_validate.
            if (!host.RunCommand(a[0], a[1..]))
                Console.WriteLine($"unknown action '{a[0]}'");
            break;
    }
}
