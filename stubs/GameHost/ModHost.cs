// Stand-in for the mod loader's own work: reads each mod folder's manifest.json, loads its EntryDll,
// creates its Mod subclass, gives it a helper, monitor and manifest, calls Entry, and raises the
// events in the game loop's order when the host asks.
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using StardewModdingAPI.Events;
using StardewValley;

namespace StardewModdingAPI.Framework
{
    public sealed class Manifest : IManifest
    {
        public string Name { get; set; } = "";
        public string UniqueID { get; set; } = "";
        public string Description { get; set; } = "";
        public string Author { get; set; } = "";
        /// <summary>
        /// Version gives null in this stub, while SMAPI parses it from the manifest; the version
        /// text is only kept in VersionText.
        /// </summary>
        [JsonIgnore] public ISemanticVersion Version => null!;
        [JsonProperty("Version")] public string VersionText { get; set; } = "1.0.0";
        [JsonIgnore] public ISemanticVersion MinimumApiVersion => null!;
        [JsonIgnore] public ISemanticVersion MinimumGameVersion => null!;
        public string EntryDll { get; set; } = "";
        [JsonIgnore] public IManifestContentPackFor ContentPackFor => null!;
        /// <summary>
        /// Dependencies are always empty here and are never read from manifest.json, unlike SMAPI,
        /// which reads them from the manifest.
        /// </summary>
        [JsonIgnore] public IManifestDependency[] Dependencies => [];
        public string[]? UpdateKeys { get; set; }
        [JsonIgnore] public IDictionary<string, object> ExtraFields { get; } = new Dictionary<string, object>();
    }

    /// <summary>The host: one per run. Its events, mods and console commands are what the mods join.</summary>
    public sealed class ModHost
    {
        public static ModHost Current { get; private set; } = null!;
        /// <summary>Keys the player holds down now (read by KeybindList).</summary>
        public static readonly HashSet<SButton> ButtonsDown = new();

        public readonly ModEvents Events = new();
        public readonly List<(IManifest Manifest, Mod Mod)> Mods = new();
        public readonly Dictionary<string, Action<string, string[]>> Commands = new(StringComparer.OrdinalIgnoreCase);
        public GenericModConfigMenu.ConfigMenu? ConfigMenu { get; }
        private uint ticks;

        public ModHost(string gamePath, bool withConfigMenu = true)
        {
            Current = this;
            Constants.GamePath = Path.GetFullPath(gamePath);
            Directory.CreateDirectory(Constants.GamePath);
            Context.IsWorldReady = false;
            ButtonsDown.Clear();
            LocalizedContentManager.CurrentLanguageCode = LocalizedContentManager.LanguageCode.en;
            Game1.ResetForHost();
            if (withConfigMenu)
            {
                ConfigMenu = new GenericModConfigMenu.ConfigMenu();
                Mods.Add((ConfigMenu.Manifest, ConfigMenu));
            }
        }

        /// <summary>Loads every subfolder holding a manifest.json, as the loader does at start.</summary>
        public void LoadMods(string modsFolder)
        {
            // Mods load in ordinal folder order here; SMAPI orders them by their dependencies
            // instead.
            foreach (string folder in Directory.GetDirectories(modsFolder).OrderBy(path => path, StringComparer.Ordinal))
            {
                if (File.Exists(Path.Combine(folder, "manifest.json")))
                    LoadMod(folder);
            }
        }

        public Mod LoadMod(string folder)
        {
            folder = Path.GetFullPath(folder);
            var manifest = JsonConvert.DeserializeObject<Manifest>(File.ReadAllText(Path.Combine(folder, "manifest.json")))!;
            string dllPath = Path.Combine(folder, manifest.EntryDll);
            string assemblyName = AssemblyName.GetAssemblyName(dllPath).Name!;
            // An assembly the host already holds (a test that references the mod) is reused.
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(loaded => loaded.GetName().Name == assemblyName)
                ?? Assembly.LoadFrom(dllPath);
            Type entryType = assembly.GetTypes().Single(type => type.IsSubclassOf(typeof(Mod)) && !type.IsAbstract);
            var mod = (Mod)Activator.CreateInstance(entryType, nonPublic: true)!;
            var monitor = new Monitor(manifest.Name);
            mod.ModManifest = manifest;
            mod.Monitor = monitor;
            mod.Helper = new ModHelper(this, folder, manifest, monitor);
            Mods.Add((manifest, mod));
            monitor.Log($"Loaded {manifest.Name} {manifest.VersionText} by {manifest.Author}.", LogLevel.Info);
            // An exception thrown by Entry reaches the caller here; SMAPI catches it and logs that
            // the mod failed to load.
            mod.Entry(mod.Helper);
            return mod;
        }

        public void Launch() => Events.Raise(Events.GameLoopEvents.gameLaunched, new GameLaunchedEventArgs());

        /// <summary>Loads the world from a save file, then raises SaveLoaded.</summary>
        public void LoadSave(string saveFile)
        {
            SaveGame.Load(saveFile);
            Context.IsWorldReady = true;
            Events.Raise(Events.GameLoopEvents.saveLoaded, new SaveLoadedEventArgs());
        }

        /// <summary>
        /// Nothing is written to disk here and Saving is never raised; the game writes the save
        /// file, and SMAPI raises Saving before Saved.
        /// </summary>
        public void Save()
        {
            HostConsole.Print($"The game is saved as {Game1.GetSaveGameName()}.");
            Events.Raise(Events.GameLoopEvents.saved, new SavedEventArgs());
        }

        /// <summary>
        /// Only UpdateTicked is raised for each tick here; SMAPI also raises UpdateTicking before
        /// it on every tick.
        /// </summary>
        public void Tick(int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                ticks++;
                Game1.currentGameTime = new GameTime(TimeSpan.FromSeconds(ticks / 60.0), TimeSpan.FromSeconds(1 / 60.0));
                Events.Raise(Events.GameLoopEvents.updateTicked, new UpdateTickedEventArgs(ticks));
            }
        }

        /// <summary>Raises ButtonPressed with the cursor on a tile; returns whether a mod suppressed it.</summary>
        public bool PressButton(SButton button, Vector2 cursorTile)
        {
            // The button counts as held only while the ButtonPressed handlers run, and
            // ButtonReleased is never raised; SMAPI raises ButtonReleased when the key is let go.
            ButtonsDown.Add(button);
            Suppressed.Remove(button);
            Events.Raise(Events.InputEvents.buttonPressed, new ButtonPressedEventArgs(button, new CursorPosition(cursorTile, cursorTile)));
            ButtonsDown.Remove(button);
            return Suppressed.Contains(button);
        }

        internal readonly HashSet<SButton> Suppressed = new();

        public void ChangeLocale(LocalizedContentManager.LanguageCode language)
        {
            var old = LocalizedContentManager.CurrentLanguageCode;
            LocalizedContentManager.CurrentLanguageCode = language;
            Events.Raise(Events.ContentEvents.localeChanged, new LocaleChangedEventArgs(old, language));
        }

        public bool RunCommand(string name, string[] args)
        {
            if (!Commands.TryGetValue(name, out var callback))
                return false;
            callback(name, args);
            return true;
        }

        /// <summary>Raises AssetRequested for one asset and applies the mods' loads and edits to it.</summary>
        internal object LoadAsset(string assetName, Func<object?> readDefault)
        {
            var e = new AssetRequestedEventArgs(new AssetName(assetName));
            Events.Raise(Events.ContentEvents.assetRequested, e);
            object data = e.Loads.Count > 0
                ? e.Loads.OrderByDescending(load => load.Priority).First().Load()
                : readDefault() ?? throw new FileNotFoundException($"The asset '{assetName}' doesn't exist.");
            var asset = new AssetData(data);
            foreach (var edit in e.Edits.OrderBy(edit => edit.Priority))
                edit.Edit(asset);
            return data;
        }

        private sealed record CursorPosition(Vector2 Tile, Vector2 GrabTile) : ICursorPosition;

        private sealed class AssetName : IAssetName
        {
            public AssetName(string name) { Name = Normalize(name); }
            public string Name { get; }
            public bool IsEquivalentTo(string assetName) => string.Equals(Name, Normalize(assetName), StringComparison.OrdinalIgnoreCase);
            internal static string Normalize(string name) => name.Replace('\\', '/').Trim('/');
        }

        private sealed class AssetData : IAssetData
        {
            public AssetData(object data) { Data = data; }
            public object Data { get; }
            public IAssetDataForDictionary<TKey, TValue> AsDictionary<TKey, TValue>() => new DictionaryData<TKey, TValue>((IDictionary<TKey, TValue>)Data);
            private sealed record DictionaryData<TKey, TValue>(IDictionary<TKey, TValue> Data) : IAssetDataForDictionary<TKey, TValue>;
        }
    }

    /// <summary>Events shared by every mod of one host; each handler runs in subscription order.</summary>
    public sealed class ModEvents : IModEvents
    {
        internal readonly GameLoopHub GameLoopEvents = new();
        internal readonly InputEventsHub InputEvents = new();
        internal readonly ContentEventsHub ContentEvents = new();
        public IGameLoopEvents GameLoop => GameLoopEvents;
        public IInputEvents Input => InputEvents;
        public IContentEvents Content => ContentEvents;

        internal void Raise<T>(EventHandler<T>? handlers, T args)
        {
            // A handler that throws stops the later handlers here, and the exception reaches the
            // caller; SMAPI catches and logs each handler's exception and goes on to the next
            // handler.
            handlers?.Invoke(null, args);
        }

        internal sealed class GameLoopHub : IGameLoopEvents
        {
            internal EventHandler<GameLaunchedEventArgs>? gameLaunched;
            internal EventHandler<SaveLoadedEventArgs>? saveLoaded;
            internal EventHandler<SavedEventArgs>? saved;
            internal EventHandler<UpdateTickedEventArgs>? updateTicked;
            public event EventHandler<GameLaunchedEventArgs> GameLaunched { add => gameLaunched += value; remove => gameLaunched -= value; }
            public event EventHandler<SaveLoadedEventArgs> SaveLoaded { add => saveLoaded += value; remove => saveLoaded -= value; }
            public event EventHandler<SavedEventArgs> Saved { add => saved += value; remove => saved -= value; }
            public event EventHandler<UpdateTickedEventArgs> UpdateTicked { add => updateTicked += value; remove => updateTicked -= value; }
        }

        internal sealed class InputEventsHub : IInputEvents
        {
            internal EventHandler<ButtonPressedEventArgs>? buttonPressed;
            public event EventHandler<ButtonPressedEventArgs> ButtonPressed { add => buttonPressed += value; remove => buttonPressed -= value; }
        }

        internal sealed class ContentEventsHub : IContentEvents
        {
            internal EventHandler<AssetRequestedEventArgs>? assetRequested;
            internal EventHandler<LocaleChangedEventArgs>? localeChanged;
            public event EventHandler<AssetRequestedEventArgs> AssetRequested { add => assetRequested += value; remove => assetRequested -= value; }
            public event EventHandler<LocaleChangedEventArgs> LocaleChanged { add => localeChanged += value; remove => localeChanged -= value; }
        }
    }

    /// <summary>Prints "[LEVEL Mod] message" to the host console; trace messages are kept quiet.</summary>
    public sealed class Monitor : IMonitor
    {
        private readonly string source;
        public Monitor(string source) { this.source = source; }
        public void Log(string message, LogLevel level = LogLevel.Trace)
        {
            if (level != LogLevel.Trace)
                HostConsole.Print($"[{level.ToString().ToUpperInvariant()} {source}] {message}");
        }
    }

    internal sealed class ModHelper : IModHelper, IDataHelper, IContentPackHelper, ITranslationHelper, IModRegistry,
        IGameContentHelper, IModContentHelper, ICommandHelper, IInputHelper
    {
        private readonly ModHost host;
        private readonly IManifest manifest;
        private readonly IMonitor monitor;

        public ModHelper(ModHost host, string directoryPath, IManifest manifest, IMonitor monitor)
        {
            this.host = host;
            this.manifest = manifest;
            this.monitor = monitor;
            DirectoryPath = directoryPath;
        }

        public string DirectoryPath { get; }
        public IModEvents Events => host.Events;
        public IDataHelper Data => this;
        public IContentPackHelper ContentPacks => this;
        public ITranslationHelper Translation => this;
        public IModRegistry ModRegistry => this;
        public IGameContentHelper GameContent => this;
        public IModContentHelper ModContent => this;
        public ICommandHelper ConsoleCommands => this;
        public IInputHelper Input => this;

        // Data files relative to the mod folder.
        public TModel? ReadJsonFile<TModel>(string path) where TModel : class => JsonFiles.Read<TModel>(Path.Combine(DirectoryPath, path));
        public void WriteJsonFile<TModel>(string path, TModel? data) where TModel : class => JsonFiles.Write(Path.Combine(DirectoryPath, path), data);

        public IContentPack CreateFake(string directoryPath) => new ContentPack(Path.GetFullPath(directoryPath));

        // Translations: i18n/<locale>.json with default.json behind it.
        private static string Locale => LocalizedContentManager.CurrentLanguageCode == LocalizedContentManager.LanguageCode.en ? "" : LocalizedContentManager.CurrentLanguageCode.ToString();
        public LocalizedContentManager.LanguageCode LocaleEnum => LocalizedContentManager.CurrentLanguageCode;
        public Translation Get(string key) => new(key, ReadTranslations().GetValueOrDefault(key));
        public IEnumerable<Translation> GetTranslations() => ReadTranslations().Select(pair => new Translation(pair.Key, pair.Value)).ToArray();

        private (LocalizedContentManager.LanguageCode Locale, Dictionary<string, string> Values)? translations;

        /// <summary>Read once per locale, like the loader does at start and on a locale change.</summary>
        private Dictionary<string, string> ReadTranslations()
        {
            if (translations is { } cached && cached.Locale == LocaleEnum)
                return cached.Values;
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string file in new[] { "default", Locale }.Where(name => name.Length > 0))
            {
                var values = JsonFiles.Read<Dictionary<string, string>>(Path.Combine(DirectoryPath, "i18n", file + ".json"));
                foreach (var pair in values ?? new())
                    result[pair.Key] = pair.Value;
            }
            translations = (LocaleEnum, result);
            return result;
        }

        // Other mods.
        public bool IsLoaded(string uniqueId) => host.Mods.Any(mod => mod.Manifest.UniqueID.Equals(uniqueId, StringComparison.OrdinalIgnoreCase));
        public TInterface? GetApi<TInterface>(string uniqueId) where TInterface : class
        {
            object? api = host.Mods.FirstOrDefault(mod => mod.Manifest.UniqueID.Equals(uniqueId, StringComparison.OrdinalIgnoreCase)).Mod?.GetApi();
            return api switch
            {
                null => null,
                TInterface typed => typed,
                _ => ApiProxy.Create<TInterface>(api),
            };
        }

        // Content.
        public T Load<T>(string assetName) where T : notnull => Game1.content.Load<T>(assetName);

        T IModContentHelper.Load<T>(string relativePath)
        {
            string path = Path.Combine(DirectoryPath, relativePath);
            if (!File.Exists(path))
                throw new FileNotFoundException($"{manifest.Name} has no file '{relativePath}'.", path);
            if (typeof(T) == typeof(Texture2D))
                return Game1.graphicsDevice is null ? default! : (T)(object)Texture2D.FromFile(Game1.graphicsDevice, path);
            return JsonFiles.Read<object>(path) is T value ? value : throw new InvalidCastException(path);
        }

        public ICommandHelper Add(string name, string documentation, Action<string, string[]> callback)
        {
            // A name that is already registered has its callback replaced here; SMAPI throws for a
            // duplicate command name.
            host.Commands[name] = callback;
            return this;
        }

        public void Suppress(SButton button) => host.Suppressed.Add(button);
    }

    internal sealed class ContentPack : IContentPack
    {
        public ContentPack(string directoryPath) { DirectoryPath = directoryPath; }
        private string DirectoryPath { get; }
        public bool HasFile(string path) => File.Exists(Path.Combine(DirectoryPath, path));
        public TModel? ReadJsonFile<TModel>(string path) where TModel : class => JsonFiles.Read<TModel>(Path.Combine(DirectoryPath, path));
        public void WriteJsonFile<TModel>(string path, TModel data) where TModel : class => JsonFiles.Write(Path.Combine(DirectoryPath, path), data);
    }

    internal static class JsonFiles
    {
        private static readonly JsonSerializerSettings Settings = new() { Formatting = Formatting.Indented, ObjectCreationHandling = ObjectCreationHandling.Replace };

        public static TModel? Read<TModel>(string path) where TModel : class
            => File.Exists(path) ? JsonConvert.DeserializeObject<TModel>(File.ReadAllText(path), Settings) : null;

        public static void Write<TModel>(string path, TModel? data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, JsonConvert.SerializeObject(data, Settings));
        }
    }

    /// <summary>Maps an interface's methods by name and parameter types onto another mod's API object.</summary>
    public class ApiProxy : DispatchProxy
    {
        private object target = null!;

        internal static TInterface Create<TInterface>(object target) where TInterface : class
        {
            TInterface proxy = DispatchProxy.Create<TInterface, ApiProxy>();
            ((ApiProxy)(object)proxy).target = target;
            return proxy;
        }

        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
        {
            Type[] parameters = targetMethod!.GetParameters().Select(parameter => parameter.ParameterType).ToArray();
            MethodInfo method = target.GetType().GetMethod(targetMethod.Name, parameters)
                ?? throw new MissingMethodException(target.GetType().FullName, targetMethod.Name);
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException ex) when (ex.InnerException is not null)
            {
                throw ex.InnerException;
            }
        }
    }
}
