// Stand-in for the game's items: objects from Data/Objects, furniture from Data/Furniture, the item
// registry, sell prices by quality and the flavoured products (roe, aged roe, smoked fish).
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Netcode;
using StardewValley.GameData.Objects;
using StardewValley.ItemTypeDefinitions;
using StardewValley.Objects;

namespace StardewValley
{
    public class ModDataDictionary : Dictionary<string, string> { }

    public abstract class Item
    {
        public string ItemId { get; set; } = "";
        public abstract string TypeDefinitionId { get; }
        public string QualifiedItemId => TypeDefinitionId + ItemId;
        public string Name { get; set; } = "";
        public virtual string DisplayName { get; set; } = "";
        public int Stack { get; set; } = 1;
        public int Quality { get; set; }
        public readonly ModDataDictionary modData = new();
        public virtual bool canBeGivenAsGift() => false;
    }

    public class Object : Item
    {
        public readonly NetBool questItem = new();
        public int Price;
        public int Category;
        public bool giftable = true;
        public Vector2 TileLocation { get; set; }
        public override string TypeDefinitionId => "(O)";

        public Object() { }

        /// <summary>An object from Data/Objects; an unknown ID throws.</summary>
        public Object(string itemId, int initialStack, bool isRecipe = false, int price = -1, int quality = 0)
        {
            itemId = itemId.StartsWith("(O)") ? itemId[3..] : itemId;
            ObjectData data = Game1.objectData.TryGetValue(itemId, out var found) ? found : throw new KeyNotFoundException($"No object with ID '{itemId}'.");
            ItemId = itemId;
            Name = data.Name;
            DisplayName = data.DisplayName;
            Price = price >= 0 ? price : data.Price;
            Category = data.Category;
            giftable = data.CanBeGivenAsGift;
            questItem.Value = data.Category == 0 && data.Type == "Quest";
            Stack = initialStack;
            Quality = quality;
        }

        public override bool canBeGivenAsGift() => giftable;

        /// <summary>Base price times 1.25 (silver), 1.5 (gold) or 2 (iridium).</summary>
        public int sellToStorePrice(long specificPlayerID = -1)
            => (int)(Price * Quality switch { 1 => 1.25f, 2 => 1.5f, >= 4 => 2f, _ => 1f });

        /// <summary>
        /// Only these tags are produced here; the game's list holds more, such as quality tags.
        /// </summary>
        public IEnumerable<string> GetContextTags()
        {
            yield return "id_o_" + ItemId.ToLowerInvariant();
            yield return "item_" + Name.ToLowerInvariant().Replace(' ', '_').Replace("'", "");
            if (Category == -4)
                yield return "category_fish";
            if (Game1.objectData.TryGetValue(ItemId, out var data))
                foreach (string tag in data.ContextTags)
                    yield return tag;
        }
    }

    public static class ItemRegistry
    {
        /// <summary>
        /// Only objects and furniture are known here. The game also qualifies other types, such as
        /// big craftables and weapons, which this stub turns into null, and so into error items in
        /// Create.
        /// </summary>
        public static string? QualifyItemId(string itemId)
        {
            if (itemId.StartsWith('('))
                return itemId;
            if (Game1.objectData.ContainsKey(itemId))
                return "(O)" + itemId;
            return Furniture.Data.ContainsKey(itemId) ? "(F)" + itemId : null;
        }

        public static Item Create(string itemId, int amount = 1, int quality = 0, bool allowNull = false) => Create<Item>(itemId, amount, quality, allowNull);

        public static T Create<T>(string itemId, int amount = 1, int quality = 0, bool allowNull = false) where T : Item
        {
            ParsedItemData data = GetDataOrErrorItem(itemId);
            if (data.IsErrorItem)
                return allowNull ? null! : (T)(Item)new Object { ItemId = itemId.StartsWith("(O)") ? itemId[3..] : itemId, Name = "Error Item", DisplayName = "Error Item" };
            string qualified = data.QualifiedItemId;
            Item item = qualified[..3] == "(F)" ? new Furniture(qualified[3..], Vector2.Zero) : new Object(qualified, amount, quality: quality);
            item.Stack = amount;
            return (T)item;
        }

        public static ParsedItemData GetDataOrErrorItem(string itemId)
        {
            string? qualified = QualifyItemId(itemId);
            if (qualified is not null && qualified.StartsWith("(O)") && Game1.objectData.TryGetValue(qualified[3..], out var data))
                return new ParsedItemData(qualified, data.DisplayName, false);
            if (qualified is not null && qualified.StartsWith("(F)") && Furniture.Data.TryGetValue(qualified[3..], out string? furniture))
                return new ParsedItemData(qualified, furniture.Split('/')[7], false);
            return new ParsedItemData(itemId, "Error Item", true);
        }

        public static ObjectDataDefinition GetObjectTypeDefinition() => new();
    }
}

namespace StardewValley.ItemTypeDefinitions
{
    public class ParsedItemData
    {
        public ParsedItemData(string qualifiedItemId, string displayName, bool isErrorItem)
        {
            QualifiedItemId = qualifiedItemId;
            DisplayName = displayName;
            IsErrorItem = isErrorItem;
        }

        public string QualifiedItemId { get; }
        public string DisplayName { get; }
        public bool IsErrorItem { get; }

        /// <summary>Item art is missing: a blank placeholder sprite.</summary>
        public Texture2D GetTexture() => GraphicsHost.ItemSprite;
        public Rectangle GetSourceRect() => new(0, 0, 16, 16);
    }

    /// <summary>Flavoured products, priced as the game does: roe 30 + fish/2, aged roe twice the roe, smoked fish twice the fish.</summary>
    public class ObjectDataDefinition
    {
        /// <summary>
        /// This builds a plain Object; the game makes a ColoredObject tinted to the fish and
        /// records the fish as the preserved ingredient.
        /// </summary>
        public Object CreateFlavoredRoe(Object ingredient) => Flavored("812", ingredient.DisplayName + " Roe", 30 + ingredient.Price / 2);

        public Object CreateFlavoredAgedRoe(Object ingredient)
        {
            int roePrice = ingredient.ItemId == "812" ? ingredient.Price : 30 + ingredient.Price / 2;
            string name = ingredient.ItemId == "812" ? ingredient.DisplayName : ingredient.DisplayName + " Roe";
            return Flavored("447", "Aged " + name, roePrice * 2);
        }

        public Object CreateFlavoredSmokedFish(Object fish) => Flavored("SmokedFish", "Smoked " + fish.DisplayName, fish.Price * 2);

        private static Object Flavored(string itemId, string displayName, int price)
        {
            var item = new Object(itemId, 1);
            item.DisplayName = displayName;
            item.Price = price;
            return item;
        }
    }
}

namespace StardewValley.Objects
{
    /// <summary>Furniture built from its Data/Furniture fields (name/type/sprite size/footprint/rotations/price/placement/display name/sprite index/texture).</summary>
    public class Furniture : Object
    {
        public const int decor = 8;
        private static readonly string[] Types = ["chair", "bench", "couch", "armchair", "dresser", "long table", "painting", "lamp", "decor", "other", "bookcase", "table", "rug", "window", "fireplace", "bed", "torch", "sconce"];
        public readonly NetInt furniture_type = new();
        public readonly NetRectangle sourceRect = new();
        public int tilesWide = 1, tilesHigh = 1;
        public override string TypeDefinitionId => "(F)";

        public static IDictionary<string, string> Data => Game1.content.Load<Dictionary<string, string>>("Data/Furniture");

        public Furniture(string itemId, Vector2 tile)
        {
            ItemId = itemId;
            InitializeAtTile(tile);
        }

        public void InitializeAtTile(Vector2 tile)
        {
            string[] fields = Data[ItemId].Split('/');
            Name = fields[0];
            DisplayName = fields.Length > 7 ? fields[7] : fields[0];
            Price = fields.Length > 5 && int.TryParse(fields[5], out int price) ? price : 0;
            furniture_type.Value = Math.Max(0, Array.IndexOf(Types, fields[1]));
            (int W, int H) Size(string field, (int, int) fallback) => field.Split(' ') is [var w, var h] ? (int.Parse(w), int.Parse(h)) : fallback;
            var sprite = Size(fields[2], (1, 1));
            (tilesWide, tilesHigh) = Size(fields[3], sprite);
            sourceRect.Value = new Rectangle(0, 0, sprite.W * 16, sprite.H * 16);
            TileLocation = tile;
        }

        public int getTilesWide() => tilesWide;
        public int getTilesHigh() => tilesHigh;

        public Rectangle Footprint => new((int)TileLocation.X, (int)TileLocation.Y, tilesWide, tilesHigh);

        /// <summary>Inside the map's walls and clear of other furniture.</summary>
        public bool canBePlacedHere(GameLocation l, Vector2 tile, CollisionMask collisionMask = CollisionMask.All, bool showError = false)
        {
            // collisionMask and showError are ignored here, and only the map border and other
            // furniture block a spot. The game also checks objects, terrain features and passable
            // tiles.
            var area = new Rectangle((int)tile.X, (int)tile.Y, tilesWide, tilesHigh);
            var inside = new Rectangle(1, 1, l.Map.Layers[0].LayerWidth - 2, l.Map.Layers[0].LayerHeight - 2);
            return inside.Contains(area) && !l.furniture.Any(other => other != this && other.Footprint.Intersects(area));
        }
    }
}
