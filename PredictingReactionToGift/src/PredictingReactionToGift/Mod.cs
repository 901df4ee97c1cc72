/*
 * SMAPI entry point that wires shared helpers, loads player settings and keeps per-save point data
 * in a JSON file named after the save. Save data is read when a save loads and written after each
 * game save. Processing receives getters for both the save data and the config. The config menu is
 * registered once the game has launched, if Generic Mod Config Menu is installed.
 */
using StardewModdingAPI;
using StardewModdingAPI.Events;
using StardewModdingAPI.Utilities;
using StardewValley;
using DalroVel.Shared;
using static Framwork.Trs;
using Object = StardewValley.Object;
namespace PredictingReactionToGift
{
    internal sealed class Mod : StardewModdingAPI.Mod
    {
        /// <summary>
        /// Public so GMCMHandle can read, replace and save it.
        /// </summary>
        public ModConfig config = null!;
        ModSave saveData = null!;
        Framwork.EventPatcher patcher = null!;

        Processing processing = null!;
        public const string GMCMUniqueId = "spacechase0.GenericModConfigMenu";

        //Key
        KeybindList debugInfoKey { get; set; } = KeybindList.Parse("LeftControl + F3");
        public override void Entry(IModHelper helper)
        {
            //设置文件工具
            Framwork.FileUtility.Setup(helper);
            //设置debug
            Framwork.Debug.onLogInvoke = (s, l) => Monitor.Log(s, l);
            //设置临时补丁
            patcher = new Framwork.EventPatcher(ModManifest.UniqueID);
            //设置翻译
            Framwork.Trs.Setup(() => helper.Translation);
            //设置配置
            config = PlayerConfigStore.Load<ModConfig>(helper, Monitor, "PredictReactionToGift.json");
            helper.Events.Input.ButtonPressed += OnButtonPressed;
            helper.Events.GameLoop.Saved += OnSaved;
            helper.Events.GameLoop.SaveLoaded += OnSaveLoaded;
            helper.Events.Content.LocaleChanged += (Framwork.Trs.OnLocalChange);
            // Getters are passed rather than the objects because saveData is replaced on each save
            // load and config by the config menu's reset.
            processing = new Processing(() => GetSave(), () => config);
            processing.SetupEvent(helper.Events);
            //Gmcm
            helper.Events.GameLoop.GameLaunched += (a, b) =>
            {
                // The menu API is requested only after launch and only when that mod is loaded,
                // and otherwise no options are registered.
                if (Helper.ModRegistry.IsLoaded(GMCMUniqueId))
                {
                    GMCMHandle.Handle(Helper.ModRegistry.GetApi<Framwork.IGenericModConfigMenuApi>(GMCMUniqueId)!, this);
                }
            };
        }
        private void OnButtonPressed(object? sender, ButtonPressedEventArgs e)
        {
            if (Context.IsWorldReady)
            {
                debugInfoKey.JustPressed();
            }
        }

        private void OnSaved(object? sender, SavedEventArgs e)
        {
            PlayerDataStore.WriteJsonFile(Helper, "PredictReactionToGift", SaveFileName(), saveData);
        }

        private void OnSaveLoaded(object? sender, SaveLoadedEventArgs e)
        {
            // A missing file starts this save empty, so an earlier save's data is not carried over.
            saveData = PlayerDataStore.ReadJsonFile<ModSave>(Helper, Monitor, "PredictReactionToGift", SaveFileName()) ?? new();
        }

        ModSave GetSave()
        {
            // Creates an empty object when no save has loaded yet, so Processing never receives
            // null from this getter.
            saveData ??= new();
            return saveData;
        }

        /// <summary>
        /// A relative path checked by PlayerDataStore, with the save name as the file name.
        /// </summary>
        string SaveFileName() => $"Saves/{Game1.GetSaveGameName(true)}.json";
    }
}
