// Stand-in for the game's characters: villagers (NPC), the player (Farmer), friendships and quests.
// Values come from the save file and Data/NPCGiftTastes; what the player would see is printed.
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Netcode;
using StardewValley.Network;
using StardewValley.Quests;

namespace StardewValley
{
    public class Character
    {
        public string Name { get; set; } = "";
        public virtual string displayName { get; set; } = "";
        public Vector2 Position { get; set; }
        public NetPosition position => new(() => Position);
        public Vector2 Tile => new((int)(Position.X / 64), (int)(Position.Y / 64));
        public GameLocation currentLocation = null!;
        public Gender Gender { get; set; } = Gender.Undefined;
        public int FacingDirection { get; set; } = 2;
    }

    public class NPC : Character
    {
        public bool canReceiveGifts = true;
        public string? Birthday_Season;
        public int Birthday_Day;

        public virtual bool IsVillager => true;
        public virtual bool IsMonster => false;
        public bool CanReceiveGifts() => canReceiveGifts;
        public bool isBirthday() => Birthday_Season == Game1.currentSeason && Birthday_Day == Game1.dayOfMonth;

        /// <summary>The game's values: 0 love, 2 like, 4 dislike, 6 hate, 8 neutral (also for items on no list).</summary>
        public int getGiftTasteForThisItem(Item item)
        {
            // Reads only the villager's own lists, by exact item ID; the game's method also weighs
            // the universal taste lists, item categories and context tags, so results can differ.
            if (Game1.NPCGiftTastes.TryGetValue(Name, out string? data))
            {
                string[] fields = data.Split('/');
                (int Field, int Taste)[] lists = [(1, 0), (3, 2), (5, 4), (7, 6), (9, 8)];
                foreach (var (field, taste) in lists)
                {
                    if (field < fields.Length && fields[field].Split(' ').Any(id => id == item.ItemId || id == item.QualifiedItemId))
                        return taste;
                }
            }
            return 8;
        }

        public void doEmote(int whichEmote)
        {
            string name = whichEmote switch { 8 => "question mark", 12 => "angry", 16 => "exclamation", 20 => "heart", 28 => "sad", 32 => "happy", 56 => "music note", _ => "emote" };
            HostConsole.Print($"[emote] {displayName} shows emote {whichEmote} ({name})");
        }

        public void faceTowardFarmerForPeriod(int milliseconds, int radius, bool faceAway, Farmer who)
        {
            // Only prints; unlike in the game, the villager's facing direction is not changed.
            HostConsole.Print($"[npc] {displayName} faces {who.Name} for {milliseconds} ms");
        }

        public void showTextAboveHead(string text) => HostConsole.Print($"[bubble] {displayName}: {text}");

        /// <summary>Counts the gift in the friendship and the gifted-items log.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void receiveGift(Object o, Farmer giver, bool updateGiftLimitInfo = true, float friendshipChangeMultiplier = 1f, bool showResponse = true)
        {
            // Only the gift counts and the gifted-items log change here; the game's receiveGift
            // also changes friendship points and shows the villager's reaction.
            if (!giver.friendshipData.TryGetValue(Name, out Friendship? friendship))
                giver.friendshipData[Name] = friendship = new Friendship();
            if (updateGiftLimitInfo)
            {
                friendship.GiftsToday++;
                friendship.GiftsThisWeek++;
            }
            if (!giver.giftedItems.TryGetValue(Name, out var items))
                giver.giftedItems[Name] = items = new Dictionary<string, int>();
            items[o.ItemId] = items.GetValueOrDefault(o.ItemId) + 1;
            if (showResponse)
                HostConsole.Print($"[gift] {displayName} receives {o.DisplayName} from {giver.Name}");
        }

        /// <summary>The player talks to the villager.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool checkAction(Farmer who, GameLocation l)
        {
            // Always prints the same greeting and returns true, while the game picks the
            // villager's dialogue.
            HostConsole.Print($"[dialogue] {displayName}: Hi, {who.Name}.");
            return true;
        }
    }

    public class Friendship
    {
        public int Points;
        public int GiftsToday;
        public int GiftsThisWeek;
        public string Status = "Friendly";
        public bool IsMarried() => Status == "Married";
        public bool IsDivorced() => Status == "Divorced";
    }

    public class Farmer : Character
    {
        public const int fishingSkill = 1;
        public long UniqueMultiplayerID = 1;
        public readonly Dictionary<string, Friendship> friendshipData = new();
        public readonly Dictionary<string, Dictionary<string, int>> giftedItems = new();
        public readonly List<Quest> questLog = new();
        public readonly List<Item?> Items = new();
        public readonly NetStringIntArrayDictionary fishCaught = new();
        public readonly HashSet<string> mailReceived = new();
        public bool CanMove { get; set; } = true;
        public bool riding;
        public int fishingLevel;
        internal int currentToolIndex;

        public int CurrentToolIndex
        {
            get => currentToolIndex;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => currentToolIndex = value;
        }

        public Object? ActiveObject => currentToolIndex >= 0 && currentToolIndex < Items.Count ? Items[currentToolIndex] as Object : null;
        public bool isRidingHorse() => riding;
        public bool hasOrWillReceiveMail(string id) => mailReceived.Contains(id);
        public int GetUnmodifiedSkillLevel(int skill) => skill == fishingSkill ? fishingLevel : 0;

        /// <summary>The tile the player faces (0 up, 1 right, 2 down, 3 left).</summary>
        public Vector2 GetGrabTile() => Tile + FacingDirection switch { 0 => new Vector2(0, -1), 1 => new Vector2(1, 0), 3 => new Vector2(-1, 0), _ => new Vector2(0, 1) };
    }
}

namespace StardewValley.Characters
{
    public class Child : NPC { public override bool IsVillager => false; }
    public class Horse : NPC { public override bool IsVillager => false; }
}

namespace StardewValley.Quests
{
    public class Quest { public readonly NetBool completed = new(); }

    public class ItemDeliveryQuest : Quest
    {
        public readonly NetString target = new();
        public readonly NetString ItemId = new();
    }
}
