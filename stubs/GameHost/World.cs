// Stand-in for the game's world: locations, events and their preconditions, game state queries,
// token parsing, fish ponds, item queries, and the save file the host loads.
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using StardewValley.Characters;
using StardewValley.Delegates;
using StardewValley.GameData;
using StardewValley.GameData.FishPonds;
using StardewValley.Locations;
using StardewValley.Objects;
using StardewValley.Quests;

namespace StardewValley
{
    public class GameLocation
    {
        public delegate void afterQuestionBehavior(Farmer who, string whichAnswer);

        public GameLocation(string name) { Name = name; }
        public string Name { get; }
        public string NameOrUniqueName => Name;
        public string DisplayName => Name;
        public string LocationContextId = "Default";
        public readonly List<NPC> characters = new();
        public readonly List<Furniture> furniture = new();
        public readonly List<Item> debris = new();
        public xTile.Map Map { get; set; } = new(64, 64);
        private afterQuestionBehavior? pendingAnswer;
        private Response[] pendingResponses = [];

        public string GetLocationContextId() => LocationContextId;

        public Furniture? GetFurnitureAt(Vector2 tile) => furniture.FirstOrDefault(item => item.Footprint.Contains((int)tile.X, (int)tile.Y));

        /// <summary>
        /// Only prints the question and remembers the callback; the game opens a dialogue box for
        /// the player to answer.
        /// </summary>
        public void createQuestionDialogue(string question, Response[] answerChoices, afterQuestionBehavior afterDialogueBehavior, NPC? speaker = null)
        {
            pendingAnswer = afterDialogueBehavior;
            pendingResponses = answerChoices;
            HostConsole.Print($"[question] {(speaker is null ? "" : speaker.displayName + ": ")}{question} " +
                string.Join(" ", answerChoices.Select(answer => $"[{answer.responseKey}] {answer.responseText}")));
        }

        /// <summary>The player picks an answer of the open question; it reaches the question's callback.</summary>
        public bool answerDialogue(string responseKey)
        {
            if (pendingAnswer is null || !pendingResponses.Any(response => response.responseKey == responseKey))
                return false;
            var callback = pendingAnswer;
            pendingAnswer = null;
            callback(Game1.player, responseKey);
            return true;
        }
    }

    /// <summary>Events: registered preconditions and the check of an event key's preconditions.</summary>
    public class Event
    {
        private static readonly Dictionary<string, EventPreconditionDelegate> Preconditions = new(StringComparer.OrdinalIgnoreCase);

        public static void RegisterPrecondition(string name, EventPreconditionDelegate precondition) => Preconditions[name] = precondition;

        /// <summary>An event key is "id/precondition args/..."; every precondition must hold, an unknown one fails.</summary>
        public static bool CheckPreconditions(GameLocation location, string eventKey)
        {
            string[] parts = eventKey.Split('/');
            foreach (string precondition in parts.Skip(1))
            {
                string[] args = precondition.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                bool negate = args[0].StartsWith('!');
                // Only preconditions registered through RegisterPrecondition are known here; the
                // game's built-in preconditions fail.
                if (!Preconditions.TryGetValue(args[0].TrimStart('!'), out var check) || check(location, parts[0], args) == negate)
                    return false;
            }
            return true;
        }
    }

    /// <summary>Game state queries: comma-separated clauses that must all hold; '!' negates one.</summary>
    public static class GameStateQuery
    {
        public static bool CheckConditions(string? queryString, GameLocation? location = null, Farmer? player = null, Item? targetItem = null, Item? inputItem = null, Random? random = null)
        {
            location ??= Game1.currentLocation;
            player ??= Game1.player;
            foreach (string clause in (queryString ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                string[] args = clause.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                bool negate = args[0].StartsWith('!');
                if (Check(args[0].TrimStart('!').ToUpperInvariant(), args, location, player) == negate)
                    return false;
            }
            return true;
        }

        private static bool Check(string query, string[] args, GameLocation location, Farmer player)
        {
            switch (query)
            {
                case "TRUE": return true;
                case "FALSE": return false;
                // The game reads args[1] as the player to check; here it is ignored and the given
                // player is always used.
                case "PLAYER_BASE_FISHING_LEVEL":
                    int level = player.GetUnmodifiedSkillLevel(Farmer.fishingSkill);
                    return level >= int.Parse(args[2]) && (args.Length < 4 || level <= int.Parse(args[3]));
                case "SEASON":
                // The location argument is ignored here: both queries compare Game1.currentSeason,
                // while the game's LOCATION_SEASON uses the named location's season.
                case "LOCATION_SEASON":
                    return args.Skip(query == "SEASON" ? 1 : 2).Contains(Game1.currentSeason, StringComparer.OrdinalIgnoreCase);
                // The game knows many more queries; in this stub every one not listed above fails.
                default:
                    HostConsole.Print($"[game] unknown game state query '{query}'");
                    return false;
            }
        }
    }
}

namespace StardewValley.Delegates
{
    public delegate bool EventPreconditionDelegate(GameLocation location, string eventId, string[] args);
}

namespace StardewValley.TokenizableStrings
{
    /// <summary>
    /// Only [EscapedText] is handled; the game also replaces tokens such as [LocalizedText ...],
    /// which stay as written here.
    /// </summary>
    public static class TokenParser
    {
        /// <summary>Plain text is returned as it is; "[EscapedText x]" gives x.</summary>
        public static string ParseText(string text)
            => System.Text.RegularExpressions.Regex.Replace(text, @"\[EscapedText ([^\]]*)\]", match => match.Groups[1].Value);
    }
}

namespace StardewValley.Locations
{
    public class FarmHouse : GameLocation
    {
        public FarmHouse(string name) : base(name) { }
    }
}

namespace StardewValley.Buildings
{
    public class FishPond
    {
        /// <summary>The Data/FishPondData entry, lowest precedence first, whose required tags the fish has ('!' excludes).</summary>
        public static FishPondData? GetRawData(string fishItemId)
        {
            if (!Game1.objectData.ContainsKey(fishItemId))
                return null;
            var fish = new Object(fishItemId, 1);
            var tags = fish.GetContextTags().ToHashSet(StringComparer.OrdinalIgnoreCase);
            return Game1.content.Load<List<FishPondData>>("Data/FishPondData")
                .OrderBy(data => data.Precedence)
                .FirstOrDefault(data => data.RequiredTags.All(tag => tag.StartsWith('!') ? !tags.Contains(tag[1..]) : tags.Contains(tag)));
        }
    }
}

namespace StardewValley.Internal
{
    public class ItemQueryContext { }
    public enum ItemQuerySearchMode { All, AllOfTypeItem, FirstOfTypeItem, RandomOfTypeItem }
    public class ItemQueryResult { public ItemQueryResult(Item item) { Item = item; } public Item Item { get; } }

    /// <summary>Plain item IDs only: the item ID and, where searching all, every random item ID.</summary>
    public static class ItemQueryResolver
    {
        public static IList<ItemQueryResult> TryResolve(ISpawnItemData data, ItemQueryContext context, ItemQuerySearchMode filter = ItemQuerySearchMode.All)
        {
            IEnumerable<string> ids = data.RandomItemId is { Count: > 0 } random
                ? (filter is ItemQuerySearchMode.All or ItemQuerySearchMode.AllOfTypeItem ? random : [random[Random.Shared.Next(random.Count)]])
                : [data.ItemId];
            // The stack is MinStack with at least one; MaxStack and Quality are ignored here,
            // though the game's resolver applies them.
            return ids.Where(id => ItemRegistry.QualifyItemId(id) is not null)
                .Select(id => new ItemQueryResult(ItemRegistry.Create(id, Math.Max(1, data.MinStack))))
                .ToList();
        }
    }
}

namespace StardewModdingAPI.Framework
{
    using StardewValley;

    /// <summary>Builds the world from the host's save file: the player, locations, villagers and their tiles.</summary>
    public static class SaveGame
    {
        public static void Load(string path)
        {
            var save = JsonConvert.DeserializeObject<SaveFile>(File.ReadAllText(path))!;
            Game1.saveName = save.SaveName;
            Game1.currentSeason = save.Season;
            Game1.dayOfMonth = save.Day;
            Game1.timeOfDay = save.Time;
            Game1.locations.Clear();
            foreach (var data in save.Locations)
            {
                GameLocation location = data.Type == "FarmHouse" ? new FarmHouse(data.Name) : new GameLocation(data.Name);
                location.LocationContextId = data.Context ?? "Default";
                if (data.MapSize is [int w, int h])
                    location.Map = new xTile.Map(w, h);
                foreach (var item in data.Furniture)
                {
                    if (!Furniture.Data.ContainsKey(item.Id.Replace("(F)", "")))
                    {
                        HostConsole.Print($"[game] skipped furniture {item.Id}: no Data/Furniture entry");
                        continue;
                    }
                    var furniture = new Furniture(item.Id.Replace("(F)", ""), new Vector2(item.Tile[0], item.Tile[1]));
                    if (item.Type is { } type)
                        furniture.furniture_type.Value = type;
                    if (item.Size is [int fw, int fh])
                        (furniture.tilesWide, furniture.tilesHigh) = (fw, fh);
                    location.furniture.Add(furniture);
                }
                Game1.locations.Add(location);
            }
            foreach (var (context, weather) in save.Weather)
            {
                var state = Game1.netWorldState.Value.GetWeatherForLocation(context);
                state.IsRaining = weather == "Rain";
                state.IsGreenRain = weather == "GreenRain";
                state.IsSnowing = weather == "Snow";
                state.IsLightning = weather == "Lightning";
                state.IsDebrisWeather = weather == "Windy";
            }
            foreach (var data in save.Npcs)
            {
                NPC npc = data.Kind switch { "Child" => new Child(), "Horse" => new Horse(), _ => new NPC() };
                npc.Name = data.Name;
                npc.displayName = data.DisplayName ?? data.Name;
                npc.Gender = data.Gender;
                npc.canReceiveGifts = data.CanReceiveGifts;
                if (data.Birthday?.Split(' ') is [var season, var day])
                    (npc.Birthday_Season, npc.Birthday_Day) = (season, int.Parse(day));
                PlaceAt(npc, data.Location, data.Tile);
            }

            var p = save.Player;
            var player = new Farmer { Name = p.Name, UniqueMultiplayerID = p.Id, Gender = p.Gender, FacingDirection = p.Facing, fishingLevel = p.FishingLevel, riding = p.Riding };
            foreach (string? id in p.Items)
                player.Items.Add(id is null ? null : ItemRegistry.Create(id));
            player.currentToolIndex = p.ToolIndex;
            foreach (var (name, friendship) in p.Friendships)
                player.friendshipData[name] = friendship;
            foreach (var (name, items) in p.GiftedItems)
                player.giftedItems[name] = items;
            foreach (var quest in p.Quests)
            {
                var delivery = new ItemDeliveryQuest();
                delivery.target.Value = quest.Target;
                delivery.ItemId.Value = quest.Item;
                delivery.completed.Value = quest.Completed;
                player.questLog.Add(delivery);
            }
            foreach (var (id, values) in p.FishCaught)
                player.fishCaught[id] = values;
            player.mailReceived.UnionWith(p.Mail);
            Game1.player = player;
            PlaceAt(player, save.Location, p.Tile);
            Game1.currentLocation = player.currentLocation;
        }

        /// <summary>Puts a character on a tile of a location (the player's position is the tile's top-left pixel).</summary>
        public static void PlaceAt(Character character, string locationName, int[] tile)
        {
            var location = Game1.getLocationFromName(locationName) ?? throw new KeyNotFoundException($"No location '{locationName}' in the save.");
            if (character is NPC npc)
            {
                npc.currentLocation?.characters.Remove(npc);
                location.characters.Add(npc);
            }
            character.currentLocation = location;
            character.Position = new Vector2(tile[0] * 64, tile[1] * 64);
        }

        private sealed class SaveFile
        {
            public string SaveName = "";
            public string Season = "spring";
            public int Day = 1;
            public int Time = 600;
            public Dictionary<string, string> Weather = new();
            public string Location = "";
            public PlayerSave Player = new();
            public List<LocationSave> Locations = new();
            public List<NpcSave> Npcs = new();
        }

        private sealed class PlayerSave
        {
            public string Name = "";
            public long Id = 1;
            public Gender Gender;
            public int[] Tile = [0, 0];
            public int Facing = 2;
            public List<string?> Items = new();
            public int ToolIndex;
            public bool Riding;
            public int FishingLevel;
            public Dictionary<string, Friendship> Friendships = new();
            public Dictionary<string, Dictionary<string, int>> GiftedItems = new();
            public List<QuestSave> Quests = new();
            public Dictionary<string, int[]> FishCaught = new();
            public List<string> Mail = new();
        }

        private sealed class QuestSave { public string Target = ""; public string Item = ""; public bool Completed; }
        private sealed class LocationSave { public string Name = ""; public string? Type; public string? Context; public int[]? MapSize; public List<FurnitureSave> Furniture = new(); }
        private sealed class FurnitureSave { public string Id = ""; public int[] Tile = [0, 0]; public int? Type; public int[]? Size; }
        private sealed class NpcSave { public string Name = ""; public string? DisplayName; public string? Kind; public string Location = ""; public int[] Tile = [0, 0]; public Gender Gender; public string? Birthday; public bool CanReceiveGifts = true; }
    }
}
