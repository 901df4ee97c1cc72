// Stand-in for the game's data models, read from the JSON files under Data/.
namespace StardewValley.GameData
{
    public interface ISpawnItemData
    {
        string ItemId { get; }
        List<string>? RandomItemId { get; }
        int MinStack { get; }
    }
}

namespace StardewValley.GameData.Objects
{
    /// <summary>
    /// Only these fields are kept. The game's ObjectData has more, such as texture and sprite
    /// index, and Newtonsoft skips the JSON members that have no match here.
    /// </summary>
    public class ObjectData
    {
        public string Name = "";
        public string DisplayName = "";
        public string Type = "Basic";
        public int Category;
        public int Price;
        public bool CanBeGivenAsGift = true;
        public List<string> ContextTags = new();
    }
}

namespace StardewValley.GameData.Locations
{
    public class LocationData
    {
        public string? DisplayName;
        public List<SpawnFishData>? Fish;
    }

    public class SpawnFishData
    {
        public string? ItemId;
        public List<string>? RandomItemId;
        public Season? Season;
        public string? Condition;
        public bool IsBossFish;
        public int CatchLimit = -1;
    }
}

namespace StardewValley.GameData.Shops
{
    public class ShopData { public List<ShopItemData> Items = new(); }

    public class ShopItemData
    {
        public string Id = "";
        public string ItemId = "";
        public int Price = -1;
        public string? Condition;
    }
}

namespace StardewValley.GameData.FishPonds
{
    public class FishPondData
    {
        public string Id = "";
        public List<string> RequiredTags = new();
        public int Precedence;
        public int MaxPopulation = -1;
        public float BaseMinProduceChance = 0.15f;
        public float BaseMaxProduceChance = 0.95f;
        public List<FishPondReward>? ProducedItems;
    }

    public class FishPondReward : ISpawnItemData
    {
        public string ItemId { get; set; } = "";
        public List<string>? RandomItemId { get; set; }
        public string? Condition { get; set; }
        public int RequiredPopulation { get; set; }
        public int Precedence { get; set; }
        public float Chance { get; set; } = 1f;
        public int MinStack { get; set; } = -1;
        public int MaxStack { get; set; } = -1;
    }
}
