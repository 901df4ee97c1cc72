using System.Reflection;
using DalroVel.Modules;
using FjordInfo;
using Framwork;
using Microsoft.Xna.Framework;
using StardewModdingAPI;
using StardewModdingAPI.Framework;
using StardewValley;
using StardewValley.ItemTypeDefinitions;

namespace Tests;

/// <summary>Starts the almanac module on the test save and reads the menu's private state.</summary>
internal static class AlmanacKit
{
    private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    /// <summary>The module and the save loaded; the player in the farmhouse at 3,5, below the almanac at 3,4.</summary>
    public static TestHost Start(int facing = 2)
    {
        var test = new TestHost();
        test.LoadAlmanac();
        test.LoadSave();
        SaveGame.PlaceAt(Game1.player, "FarmHouse", [3, 5]);
        Game1.currentLocation = Game1.player.currentLocation;
        Game1.player.FacingDirection = facing;
        return test;
    }

    /// <summary>The player uses the action button on the almanac, as the host raises it.</summary>
    public static FishAlmanacMenu Open(TestHost test)
    {
        test.Host.PressButton(SButton.MouseRight, new Vector2(3, 4));
        return (FishAlmanacMenu)Game1.activeClickableMenu!;
    }

    /// <summary>The config menu's API as the registry hands it to the module, wrapped for the module "Almanac".</summary>
    public static IGenericModConfigMenuApi WrapConfigMenu(Mod mod)
    {
        var api = mod.Helper.ModRegistry.GetApi<IGenericModConfigMenuApi>(HostedModuleGmcmProxy.GenericModConfigMenuId)!;
        return (IGenericModConfigMenuApi)HostedModuleGmcmProxy.Wrap(api, typeof(IGenericModConfigMenuApi), mod.ModManifest, "Almanac");
    }

    public static T Get<T>(object target, string name)
    {
        FieldInfo? field = target.GetType().GetField(name, Private);
        return (T)(field is not null ? field.GetValue(target) : target.GetType().GetProperty(name, Private)!.GetValue(target))!;
    }

    public static void Set(object target, string name, object value) => target.GetType().GetField(name, Private)!.SetValue(target, value);

    public static List<(FishAlmanacEntry Entry, ParsedItemData Item)> Fish(FishAlmanacMenu menu, string list = "fish")
        => Get<List<(FishAlmanacEntry, ParsedItemData)>>(menu, list);

    public static string[] Names(FishAlmanacMenu menu) => Fish(menu).Select(fish => fish.Item.DisplayName).ToArray();

    public static FishAlmanacLayout Layout(FishAlmanacMenu menu) => Get<FishAlmanacLayout>(menu, "layout");

    public static void Click(FishAlmanacMenu menu, Rectangle bounds)
    {
        Game1.setMousePosition(bounds.Center.X, bounds.Center.Y);
        menu.receiveLeftClick(bounds.Center.X, bounds.Center.Y);
    }

    public static void Click(FishAlmanacMenu menu, FishAlmanacRect bounds, int? y = null)
        => Click(menu, new Rectangle(bounds.X, y ?? bounds.Y, bounds.Width, y is null ? bounds.Height : 1));

    /// <summary>One wheel notch (up 120, down -120) with the pointer over the area.</summary>
    public static void Wheel(FishAlmanacMenu menu, FishAlmanacRect over, int direction)
    {
        Game1.setMousePosition(over.X + over.Width / 2, over.Y + over.Height / 2);
        menu.receiveScrollWheelAction(direction);
    }
}
