/*
 * Options are registered as getter and setter callbacks rather than as values, so the menu reads
 * and writes the mod's own config through them.
 */
using StardewModdingAPI;

namespace Framwork
{
    /// <summary>
    /// The part of the config menu mod's API that GMCMHandle calls.
    /// </summary>
    public interface IGenericModConfigMenuApi
    {
        void Register(IManifest mod, Action reset, Action save);
        void AddSectionTitle(IManifest mod, Func<string> text);
        void AddBoolOption(IManifest mod, Func<bool> getValue, Action<bool> setValue, Func<string> name, Func<string>? tooltip = null);
        /// <summary>
        /// The int and float overloads differ only in number type; a null min, max or interval
        /// leaves that bound or step unset.
        /// </summary>
        void AddNumberOption(IManifest mod, Func<int> getValue, Action<int> setValue, Func<string> name, Func<string>? tooltip = null, int? min = null, int? max = null, int? interval = null);
        void AddNumberOption(IManifest mod, Func<float> getValue, Action<float> setValue, Func<string> name, Func<string>? tooltip = null, float? min = null, float? max = null, float? interval = null);
    }
}
