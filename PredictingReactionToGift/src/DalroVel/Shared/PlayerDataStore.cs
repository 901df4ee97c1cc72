/*
 * Reads and writes JSON objects at relative paths inside a named subfolder of the "ConfigFiles-v2"
 * folder under Constants.GamePath, the same folder PlayerConfigStore uses. Each helper keeps one
 * fake content pack per subfolder, created on first use. Names and paths are validated before any
 * file access, and I/O errors are not caught here.
 */
using System.Runtime.CompilerServices;
using StardewModdingAPI;

namespace DalroVel.Shared;

/// <summary>Stores arbitrary mod-owned JSON below the player data folder.</summary>
internal static class PlayerDataStore
{
    private const string DirectoryName = "ConfigFiles-v2";

    /// <summary>
    /// Per helper, maps each full folder path to its content pack, and the lock in OpenStore guards
    /// each inner dictionary.
    /// </summary>
    private static readonly ConditionalWeakTable<IModHelper, Dictionary<string, IContentPack>> Stores = new();

    public static T? ReadJsonFile<T>(IModHelper helper, IMonitor monitor, string modDirectory, string relativePath)
        where T : class
    {
        _ = monitor;
        ValidateRelativePath(relativePath);
        var store = OpenStore(helper, modDirectory);
        // Returns null for a missing file, so callers choose their own default.
        return store.HasFile(relativePath) ? store.ReadJsonFile<T>(relativePath) : null;
    }

    public static void WriteJsonFile<T>(IModHelper helper, string modDirectory, string relativePath, T value)
        where T : class
    {
        ValidateRelativePath(relativePath);
        var store = OpenStore(helper, modDirectory);
        store.WriteJsonFile(relativePath, value);
    }

    private static IContentPack OpenStore(IModHelper helper, string modDirectory)
    {
        ValidateSegment(modDirectory, nameof(modDirectory));
        string directoryPath = Path.Combine(Constants.GamePath, DirectoryName, modDirectory);

        var storesForHelper = Stores.GetValue(helper, static _ => new(StringComparer.Ordinal));
        lock (storesForHelper)
        {
            if (!storesForHelper.TryGetValue(directoryPath, out IContentPack? store))
            {
                Directory.CreateDirectory(directoryPath);
                store = helper.ContentPacks.CreateFake(directoryPath);
                storesForHelper.Add(directoryPath, store);
            }
            return store;
        }
    }

    private static void ValidateSegment(string? value, string parameter)
    {
        if (string.IsNullOrWhiteSpace(value)
            || !string.Equals(value, Path.GetFileName(value), StringComparison.Ordinal)
            || value is "." or "..")
            throw new ArgumentException("Data-store names must be a single directory name.", parameter);
    }

    /// <summary>
    /// Splits on both slash kinds. "Saves/MyFarm.json" passes, while "..\x.json", "/x.json" and
    /// "Saves//x.json" (an empty segment) all throw.
    /// </summary>
    private static void ValidateRelativePath(string? value)
    {
        if (string.IsNullOrWhiteSpace(value) || Path.IsPathRooted(value))
            throw new ArgumentException("Player-data paths must be relative.", nameof(value));
        foreach (string segment in value.Replace('\\', '/').Split('/'))
        {
            if (string.IsNullOrWhiteSpace(segment) || segment is "." or "..")
                throw new ArgumentException("Player-data paths may not escape their store.", nameof(value));
        }
    }
}
