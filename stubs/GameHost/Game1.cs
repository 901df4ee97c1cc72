// Stand-in for the game's global state (Game1) and the pieces around it that the mods call. State is
// static, like the game's; ModHost resets it at start and SaveGame fills it from a save file. Calls
// that show something to the player print it to the host console instead.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Netcode;
using Newtonsoft.Json;
using StardewModdingAPI.Framework;
using StardewValley.GameData.Objects;
using StardewValley.Menus;
using StardewValley.Network;

namespace StardewValley
{
    /// <summary>What the player would see, printed line by line and kept for the host to read.</summary>
    public static class HostConsole
    {
        public static readonly List<string> Lines = new();
        public static TextWriter Out { get; set; } = Console.Out;
        public static void Print(string line)
        {
            lock (Lines) Lines.Add(line);
            Out.WriteLine(line);
        }
    }

    public enum Gender { Male, Female, Undefined }
    public enum Season { Spring, Summer, Fall, Winter }
    [Flags] public enum CollisionMask { None = 0, Buildings = 1, Characters = 2, Farmers = 4, Flooring = 8, Furniture = 16, Objects = 32, TerrainFeatures = 64, LocationSpecific = 128, All = 255 }

    public class Options { public bool SnappyMenus; }

    public class LocalizedContentManager
    {
        public enum LanguageCode { en, ja, ru, zh, pt, es, de, th, fr, ko, it, tr, hu, mod }
        public static LanguageCode CurrentLanguageCode { get; set; } = LanguageCode.en;

        /// <summary>Data files shipped beside the stand-in (Data/*.json).</summary>
        public static string DataRoot => Path.GetDirectoryName(typeof(Game1).Assembly.Location)!;

        /// <summary>Reads the stand-in's data for an asset, then lets every mod load or edit it.</summary>
        public T Load<T>(string assetName)
        {
            string file = Path.Combine(DataRoot, assetName.Replace('\\', '/') + ".json");
            object? ReadDefault() => File.Exists(file) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(file)) : null;
            // With no data file and no mod supplying the asset, this stub returns null; the game's
            // content manager throws ContentLoadException for an asset that doesn't exist.
            return ModHost.Current is null ? (T)ReadDefault()! : (T)ModHost.Current.LoadAsset(assetName, ReadDefault);
        }
    }

    public class Dialogue
    {
        public Dialogue(NPC speaker, string translationKey, string dialogueText) { Speaker = speaker; Text = dialogueText; }
        public NPC Speaker { get; }
        public string Text { get; }
    }

    public class Response
    {
        public Response(string responseKey, string responseText) { this.responseKey = responseKey; this.responseText = responseText; }
        public string responseKey;
        public string responseText;
    }

    public class Game1
    {
        public static Farmer player = null!;
        public static Farmer MasterPlayer => player;
        public static GameLocation currentLocation = null!;
        public static IClickableMenu? activeClickableMenu;
        public static readonly List<GameLocation> locations = new();
        public static IDictionary<string, string> NPCGiftTastes = new Dictionary<string, string>();
        public static IDictionary<string, ObjectData> objectData = new Dictionary<string, ObjectData>();
        public static readonly NetRef<NetWorldState> netWorldState = new() { Value = new NetWorldState() };
        public static string currentSeason = "spring";
        public static int dayOfMonth = 1;
        public static int timeOfDay = 600;
        public static GameTime currentGameTime = new();
        public static readonly LocalizedContentManager content = new();
        public static readonly Options options = new();
        public static xTile.Dimensions.Rectangle uiViewport = new(0, 0, 1280, 720);
        public static SpriteFont smallFont = null!;
        public static Texture2D fadeToBlackRect = null!;
        public static Texture2D staminaRect = null!;
        public static Texture2D mouseCursors = null!;
        public static readonly Color textColor = new(34, 17, 34);
        /// <summary>Set by GraphicsHost when a display exists; null in tests.</summary>
        public static GraphicsDevice? graphicsDevice;
        internal static string saveName = "";
        private static int mouseX, mouseY;

        internal static void ResetForHost()
        {
            player = new Farmer();
            currentLocation = new GameLocation("Town");
            activeClickableMenu = null;
            locations.Clear();
            locations.Add(currentLocation);
            netWorldState.Value = new NetWorldState();
            currentSeason = "spring";
            dayOfMonth = 1;
            timeOfDay = 600;
            saveName = "";
            uiViewport = new(0, 0, 1280, 720);
            objectData = content.Load<Dictionary<string, ObjectData>>("Data/Objects");
            NPCGiftTastes = content.Load<Dictionary<string, string>>("Data/NPCGiftTastes");
            smallFont ??= FontBaker.BakeSmallFont();
        }

        public static string GetSaveGameName(bool set_value = true) => saveName;

        public static GameLocation? getLocationFromName(string name)
            => locations.FirstOrDefault(location => location.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

        public static void DrawDialogue(Dialogue dialogue) => HostConsole.Print($"[dialogue] {dialogue.Speaker.displayName}: {dialogue.Text}");
        public static void drawObjectDialogue(string dialogue) => HostConsole.Print($"[dialogue] {dialogue}");
        public static void showGlobalMessage(string message) => HostConsole.Print($"[message] {message}");
        public static void playSound(string cueName) => HostConsole.Print($"[sound] {cueName}");

        /// <summary>
        /// This stub puts the Item itself into the location's debris list, prints it and ignores
        /// direction; the game spawns a Debris that flies out from the origin.
        /// </summary>
        public static void createItemDebris(Item item, Vector2 pixelOrigin, int direction, GameLocation? location = null)
        {
            location ??= currentLocation;
            location.debris.Add(item);
            HostConsole.Print($"[debris] {item.Stack} x {item.DisplayName} dropped at tile {(int)(pixelOrigin.X / 64)},{(int)(pixelOrigin.Y / 64)} in {location.Name}");
        }

        /// <summary>
        /// These return whatever setMousePosition last stored, not the pointer position the game
        /// reads.
        /// </summary>
        public static int getMouseX() => mouseX;
        public static int getMouseY() => mouseY;
        public static void setMousePosition(int x, int y) { mouseX = x; mouseY = y; }

        /// <summary>The game's dialogue frame: a paper fill inside a brown border.</summary>
        public static void drawDialogueBox(int x, int y, int width, int height, bool speaker, bool drawOnlyBox)
        {
            // With no device, nothing is drawn. The speaker and drawOnlyBox flags are ignored,
            // though the game's version uses both.
            if (graphicsDevice is null)
                return;
            GraphicsHost.Batch.Draw(staminaRect, new Rectangle(x, y, width, height), new Color(91, 43, 42));
            GraphicsHost.Batch.Draw(staminaRect, new Rectangle(x + 8, y + 8, width - 16, height - 16), new Color(255, 210, 132));
        }
    }

    public static class Utility
    {
        /// <summary>
        /// Only NPCs in Game1.locations are visited here; the game's version also walks building
        /// interiors and can include event actors.
        /// </summary>
        public static void ForEachCharacter(Func<NPC, bool> action)
        {
            foreach (GameLocation location in Game1.locations)
                foreach (NPC npc in location.characters.ToArray())
                    if (!action(npc))
                        return;
        }

        /// <summary>
        /// Only the top-level list is walked; the game's ForEachLocation also includes building
        /// interiors by default.
        /// </summary>
        public static void ForEachLocation(Func<GameLocation, bool> action)
        {
            foreach (GameLocation location in Game1.locations.ToArray())
                if (!action(location))
                    return;
        }

        /// <summary>
        /// The farmer argument is ignored and the first FarmHouse is returned; the game gives that
        /// farmer's own home, which for a farmhand is a cabin.
        /// </summary>
        public static Locations.FarmHouse? getHomeOfFarmer(Farmer who) => Game1.locations.OfType<Locations.FarmHouse>().FirstOrDefault();
    }
}

namespace StardewValley.Buffs
{
    /// <summary>Namespace the log helper imports; nothing in it is called.</summary>
    internal static class BuffsNamespace { }
}

namespace StardewValley.Network
{
    public class NetPosition
    {
        private readonly Func<Vector2> get;
        public NetPosition(Func<Vector2> get) { this.get = get; }
        public Vector2 Get() => get();
    }

    public class LocationWeather
    {
        public bool IsRaining, IsGreenRain, IsSnowing, IsLightning, IsDebrisWeather;
    }

    public class NetWorldState
    {
        public readonly Dictionary<string, LocationWeather> LocationWeather = new(StringComparer.OrdinalIgnoreCase);
        public LocationWeather GetWeatherForLocation(string locationContextId)
            => LocationWeather.TryGetValue(locationContextId, out var weather) ? weather : LocationWeather[locationContextId] = new LocationWeather();
    }
}
