// Stand-in for the mod loader's public API (StardewModdingAPI): only the members the mods call.
// The loader's own work (loading mods, helpers, events) is in ModHost.cs.
using Microsoft.Xna.Framework;
using StardewModdingAPI.Events;
using StardewValley;

namespace StardewModdingAPI
{
    public enum LogLevel { Trace, Debug, Info, Warn, Error, Alert }

    public interface IMonitor
    {
        void Log(string message, LogLevel level = LogLevel.Trace);
    }

    public interface ISemanticVersion { }
    public interface IManifestContentPackFor { }
    public interface IManifestDependency { }

    public interface IManifest
    {
        string Name { get; }
        string UniqueID { get; }
        string Description { get; }
        string Author { get; }
        ISemanticVersion Version { get; }
        ISemanticVersion MinimumApiVersion { get; }
        ISemanticVersion MinimumGameVersion { get; }
        string EntryDll { get; }
        IManifestContentPackFor ContentPackFor { get; }
        IManifestDependency[] Dependencies { get; }
        string[]? UpdateKeys { get; }
        IDictionary<string, object> ExtraFields { get; }
    }

    public interface IModRegistry
    {
        bool IsLoaded(string uniqueId);
        TInterface? GetApi<TInterface>(string uniqueId) where TInterface : class;
    }

    public interface IDataHelper
    {
        TModel? ReadJsonFile<TModel>(string path) where TModel : class;
        void WriteJsonFile<TModel>(string path, TModel? data) where TModel : class;
    }

    public interface IContentPack
    {
        bool HasFile(string path);
        TModel? ReadJsonFile<TModel>(string path) where TModel : class;
        void WriteJsonFile<TModel>(string path, TModel data) where TModel : class;
    }

    public interface IContentPackHelper
    {
        IContentPack CreateFake(string directoryPath);
    }

    public interface ITranslationHelper
    {
        LocalizedContentManager.LanguageCode LocaleEnum { get; }
        Translation Get(string key);
        IEnumerable<Translation> GetTranslations();
    }

    /// <summary>One translated line; an absent key reads as empty text.</summary>
    public class Translation
    {
        /// <summary>
        /// An absent key gives empty text here; SMAPI's translation prints as "(no
        /// translation:key)" instead.
        /// </summary>
        public Translation(string key, string? text) { Key = key; Text = text ?? ""; }
        public string Key { get; }
        private string Text { get; }
        public override string ToString() => Text;
        public static implicit operator string(Translation translation) => translation.ToString();
    }

    public interface IGameContentHelper
    {
        T Load<T>(string assetName) where T : notnull;
    }

    public interface IModContentHelper
    {
        T Load<T>(string relativePath) where T : notnull;
    }

    public interface ICommandHelper
    {
        ICommandHelper Add(string name, string documentation, Action<string, string[]> callback);
    }

    public interface IInputHelper
    {
        void Suppress(SButton button);
    }

    public interface IModHelper
    {
        string DirectoryPath { get; }
        IModEvents Events { get; }
        IDataHelper Data { get; }
        IContentPackHelper ContentPacks { get; }
        ITranslationHelper Translation { get; }
        IModRegistry ModRegistry { get; }
        IGameContentHelper GameContent { get; }
        IModContentHelper ModContent { get; }
        ICommandHelper ConsoleCommands { get; }
        IInputHelper Input { get; }
    }

    /// <summary>Base class of a mod's entry class; the loader sets the properties before Entry.</summary>
    public abstract class Mod
    {
        public IModHelper Helper { get; internal set; } = null!;
        public IMonitor Monitor { get; internal set; } = null!;
        public IManifest ModManifest { get; internal set; } = null!;
        public abstract void Entry(IModHelper helper);
        public virtual object? GetApi() => null;
    }

    public static class Constants
    {
        /// <summary>The game folder; the host sets it.</summary>
        public static string GamePath { get; set; } = Directory.GetCurrentDirectory();
    }

    public static class Context
    {
        public static bool IsWorldReady { get; set; }
        /// <summary>
        /// True here whenever the world is ready; SMAPI asks whether this game instance is the one
        /// hosting the world.
        /// </summary>
        public static bool IsMainPlayer => IsWorldReady;
        public static bool IsPlayerFree => IsWorldReady && Game1.activeClickableMenu == null && Game1.player.CanMove;
    }

    public enum SButton
    {
        /// <summary>
        /// The values here count up from zero in list order, unlike SMAPI's, where each matches its
        /// keyboard, mouse or controller code, so casts to and from int differ.
        /// </summary>
        None, MouseLeft, MouseRight, MouseMiddle, ControllerA, ControllerB, ControllerX, ControllerY,
        LeftControl, RightControl, LeftShift, F3, C, E, X, Escape, Enter
    }

    public static class SButtonExtensions
    {
        /// <summary>
        /// A fixed set of buttons here; SMAPI checks the player's configured action button
        /// bindings.
        /// </summary>
        public static bool IsActionButton(this SButton button) => button is SButton.MouseRight or SButton.X or SButton.ControllerA;
    }

    public interface ICursorPosition
    {
        Vector2 Tile { get; }
        Vector2 GrabTile { get; }
    }
}

namespace StardewModdingAPI.Utilities
{
    /// <summary>A key combination list such as "LeftControl + F3"; JustPressed is true while the host has all its keys down.</summary>
    public class KeybindList
    {
        private readonly SButton[][] keybinds;
        private KeybindList(SButton[][] keybinds) { this.keybinds = keybinds; }

        public static KeybindList Parse(string input)
        {
            return new KeybindList(input.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(bind => bind.Split('+', StringSplitOptions.TrimEntries).Select(Enum.Parse<SButton>).ToArray())
                .ToArray());
        }

        /// <summary>
        /// SMAPI gives true only on the tick the keys of a bind become pressed, not for as long as
        /// they stay held.
        /// </summary>
        public bool JustPressed() => keybinds.Any(bind => bind.All(Framework.ModHost.ButtonsDown.Contains));
    }
}

namespace StardewModdingAPI.Events
{
    public interface IGameLoopEvents
    {
        event EventHandler<GameLaunchedEventArgs> GameLaunched;
        event EventHandler<SaveLoadedEventArgs> SaveLoaded;
        event EventHandler<SavedEventArgs> Saved;
        event EventHandler<UpdateTickedEventArgs> UpdateTicked;
    }

    public interface IInputEvents
    {
        event EventHandler<ButtonPressedEventArgs> ButtonPressed;
    }

    public interface IContentEvents
    {
        event EventHandler<AssetRequestedEventArgs> AssetRequested;
        event EventHandler<LocaleChangedEventArgs> LocaleChanged;
    }

    public interface IModEvents
    {
        IGameLoopEvents GameLoop { get; }
        IInputEvents Input { get; }
        IContentEvents Content { get; }
    }

    public class GameLaunchedEventArgs : EventArgs { }
    public class SaveLoadedEventArgs : EventArgs { }
    public class SavedEventArgs : EventArgs { }

    public class UpdateTickedEventArgs : EventArgs
    {
        public UpdateTickedEventArgs(uint ticks) { Ticks = ticks; }
        public uint Ticks { get; }
        public bool IsMultipleOf(uint number) => Ticks % number == 0;
    }

    public class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(SButton button, ICursorPosition cursor) { Button = button; Cursor = cursor; }
        public SButton Button { get; }
        public ICursorPosition Cursor { get; }
    }

    public class LocaleChangedEventArgs : EventArgs
    {
        public LocaleChangedEventArgs(LocalizedContentManager.LanguageCode oldLanguage, LocalizedContentManager.LanguageCode newLanguage)
        {
            OldLanguage = oldLanguage;
            NewLanguage = newLanguage;
        }
        public LocalizedContentManager.LanguageCode OldLanguage { get; }
        public LocalizedContentManager.LanguageCode NewLanguage { get; }
    }

    public enum AssetEditPriority { Early = -1000, Default = 0, Late = 1000 }
    public enum AssetLoadPriority { Low = -1000, Medium = 0, High = 1000, Exclusive = int.MaxValue }

    public interface IAssetName
    {
        string Name { get; }
        bool IsEquivalentTo(string assetName);
    }

    public interface IAssetDataForDictionary<TKey, TValue>
    {
        IDictionary<TKey, TValue> Data { get; }
    }

    public interface IAssetData
    {
        object Data { get; }
        IAssetDataForDictionary<TKey, TValue> AsDictionary<TKey, TValue>();
    }

    /// <summary>Raised by the content pipeline for each asset load; mods add edits and loads.</summary>
    public class AssetRequestedEventArgs : EventArgs
    {
        internal readonly List<(int Priority, Action<IAssetData> Edit)> Edits = new();
        internal readonly List<(int Priority, Func<object> Load)> Loads = new();

        public AssetRequestedEventArgs(IAssetName name) { NameWithoutLocale = name; }
        public IAssetName NameWithoutLocale { get; }

        public void Edit(Action<IAssetData> apply, AssetEditPriority priority = AssetEditPriority.Default) => Edits.Add(((int)priority, apply));
        public void LoadFrom(Func<object> load, AssetLoadPriority priority) => Loads.Add(((int)priority, load));
    }
}
