/*
 * Entry runs once when SMAPI loads the mod. It hands one FishAlmanacManager to every handler, so
 * the asset edits, the action-button check, the save-load migration and the three console reports
 * all share that manager's state.
 */
using StardewModdingAPI;
using StardewValley;

namespace FjordInfo;

/// <summary>
/// Creates the almanac manager and connects it to the host's content, input and save events and to
/// three console commands that print the validation reports.
/// </summary>
internal sealed class ModEntry : Mod
{
    public override void Entry(IModHelper helper)
    {
        var manager = new FishAlmanacManager(helper, Monitor);
        helper.Events.Content.AssetRequested += (_, e) => manager.OnAssetRequested(e);
        helper.Events.Input.ButtonPressed += (_, e) =>
        {
            // The button is suppressed only when TryOpen succeeds, so the game does not also act
            // on that press; presses that open nothing pass through unchanged.
            if (Context.IsPlayerFree && e.Button.IsActionButton() && manager.TryOpen(Game1.currentLocation, e.Cursor.Tile))
                helper.Input.Suppress(e.Button);
        };
        helper.Events.GameLoop.SaveLoaded += (_, _) => manager.MigratePlacedDecorations();
        AddReportCommand(helper, "fjordinfo_validate", "Checks the Fisher's Almanac content, data and layout.", manager.GetValidationStatus);
        AddReportCommand(helper, "fjordinfo_place_fixture", "Places a Fisher's Almanac in the player's home.", manager.PlaceValidationFixture);
        AddReportCommand(helper, "fjordinfo_fixture_status", "Reports the placed Fisher's Almanac.", manager.GetValidationFixtureStatus);
    }

    private void AddReportCommand(IModHelper helper, string name, string documentation, Func<IDictionary<string, string>> report)
    {
        // Command arguments are ignored; each call builds a fresh report and logs every entry as
        // "key: value".
        helper.ConsoleCommands.Add(name, documentation, (_, _) =>
        {
            foreach (var (key, value) in report())
                Monitor.Log($"{key}: {value}", LogLevel.Info);
        });
    }
}
