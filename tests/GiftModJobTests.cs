using DalroVel.Shared;
using StardewModdingAPI.Framework;
using StardewValley;

namespace Tests;

public class GiftModJobTests
{
    [Fact]
    public void P2_villager_in_range_shows_the_emote_for_its_taste_of_the_held_item()
    {
        using var test = new TestHost();
        test.LoadGiftMod();
        test.LoadSave();
        Game1.player.CurrentToolIndex = 0; // Amethyst, which Abigail loves
        SaveGame.PlaceAt(Game1.currentLocation.characters.First(npc => npc.Name == "Abigail"), "Town", [12, 10]);

        test.Host.Tick(10);

        Assert.Contains("[emote] Abigail shows emote 20 (heart)", test.Output);
    }
}
