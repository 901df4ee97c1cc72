// Stand-in for the config-menu mod (spacechase0.GenericModConfigMenu), outside code that can't be
// had: keeps each mod's registered options, lists them with their current values, sets one within
// its min and max, and runs the mod's save and reset. The host prints what its page would show.
using System.Globalization;
using StardewModdingAPI;
using StardewModdingAPI.Framework;
using StardewValley;

namespace GenericModConfigMenu
{
    public sealed class ConfigMenu : Mod
    {
        private readonly Dictionary<string, Page> pages = new(StringComparer.OrdinalIgnoreCase);

        public ConfigMenu()
        {
            ModManifest = new Manifest { Name = "Generic Mod Config Menu", UniqueID = "spacechase0.GenericModConfigMenu", Author = "host stand-in" };
        }

        internal Manifest Manifest => (Manifest)ModManifest;
        public override void Entry(IModHelper helper) { }
        public override object GetApi() => this;

        // The API the mods call.
        public void Register(IManifest mod, Action reset, Action save) => pages[mod.UniqueID] = new Page(mod, reset, save);
        public void AddSectionTitle(IManifest mod, Func<string> text) => pages[mod.UniqueID].Options.Add(new Option(text, null, null, null, null));
        public void AddBoolOption(IManifest mod, Func<bool> getValue, Action<bool> setValue, Func<string> name, Func<string>? tooltip = null)
            => pages[mod.UniqueID].Options.Add(new Option(name, () => getValue(), value => setValue(bool.Parse(value)), null, null));
        /// <summary>
        /// tooltip and interval are ignored in this stub. The real menu shows the tooltip on hover
        /// and uses interval as the slider step.
        /// </summary>
        public void AddNumberOption(IManifest mod, Func<int> getValue, Action<int> setValue, Func<string> name, Func<string>? tooltip = null, int? min = null, int? max = null, int? interval = null)
            => pages[mod.UniqueID].Options.Add(new Option(name, () => getValue(),
                value => setValue((int)Math.Clamp(double.Parse(value, CultureInfo.InvariantCulture), min ?? int.MinValue, max ?? int.MaxValue)), min, max));
        public void AddNumberOption(IManifest mod, Func<float> getValue, Action<float> setValue, Func<string> name, Func<string>? tooltip = null, float? min = null, float? max = null, float? interval = null)
            => pages[mod.UniqueID].Options.Add(new Option(name, () => getValue(),
                value => setValue(Math.Clamp(float.Parse(value, CultureInfo.InvariantCulture), min ?? float.MinValue, max ?? float.MaxValue)), min, max));

        // What the player does on the menu page.
        public IReadOnlyList<string> ModIds => pages.Keys.ToArray();

        public IEnumerable<string> List()
        {
            foreach (Page page in pages.Values)
            {
                yield return $"{page.Mod.Name} ({page.Mod.UniqueID})";
                foreach (Option option in page.Options)
                {
                    yield return option.Get is null
                        ? $"  == {option.Name()} =="
                        : $"  {option.Name()}: {Format(option.Get())}" + (option.Min is null ? "" : $" ({option.Min}-{option.Max})");
                }
            }
        }

        public object? Get(string modId, string optionName) => Find(modId, optionName).Get!();

        public void Set(string modId, string optionName, string value)
        {
            Option option = Find(modId, optionName);
            option.Set!(value);
            HostConsole.Print($"{option.Name()} = {Format(option.Get!())}");
        }

        public void Save(string modId) => PageOf(modId).Save();
        public void Reset(string modId) => PageOf(modId).Reset();

        private Page PageOf(string modId)
            => pages.TryGetValue(modId, out Page? page) ? page
                : pages.Values.FirstOrDefault(p => p.Mod.Name.Equals(modId, StringComparison.OrdinalIgnoreCase))
                  ?? throw new KeyNotFoundException($"No config page for '{modId}'.");

        private Option Find(string modId, string optionName)
            => PageOf(modId).Options.FirstOrDefault(option => option.Get is not null && option.Name().Equals(optionName, StringComparison.OrdinalIgnoreCase))
                ?? throw new KeyNotFoundException($"No option '{optionName}' for '{modId}'.");

        private static string Format(object value) => Convert.ToString(value, CultureInfo.InvariantCulture)!;

        private sealed record Page(IManifest Mod, Action Reset, Action Save)
        {
            public readonly List<Option> Options = new();
        }

        private sealed record Option(Func<string> Name, Func<object>? Get, Action<string>? Set, object? Min, object? Max);
    }
}
