/*
 * Reads and writes JSON settings objects as files in a "ConfigFiles-v2" folder under
 * Constants.GamePath, through a fake content pack that SMAPI creates for that folder once per mod
 * helper. Load returns the stored object, or writes and returns defaults when the file is absent.
 * Save writes a hidden temporary file, then replaces the target with it, moves it into place or
 * discards it. Read and write failures are logged and swallowed, but a bad file name is checked
 * before the try blocks and throws to the caller.
 */
using System.Runtime.CompilerServices;
using System.Text;
using StardewModdingAPI;

namespace DalroVel.Shared;

/// <summary>Loads and saves the config file kept in the top level of the player data folder.</summary>
internal static class PlayerConfigStore
{
    private const string DirectoryName = "ConfigFiles-v2";

    /// <summary>
    /// One lazily built store per helper. The weak table lets an entry go away with its helper, and
    /// Lazy runs the folder creation and CreateFake once even if GetValue builds two wrappers.
    /// </summary>
    private static readonly ConditionalWeakTable<IModHelper, Lazy<IContentPack>> Stores = new();

    public static T Load<T>(IModHelper helper, IMonitor monitor, string fileName)
        where T : class, new()
    {
        return Load(helper, monitor, fileName, static () => new T());
    }

    public static T Load<T>(IModHelper helper, IMonitor monitor, string fileName, Func<T> readDefaults)
        where T : class
    {
        ValidateFileName(fileName);
        if (readDefaults is null)
            throw new ArgumentNullException(nameof(readDefaults));

        try
        {
            IContentPack store = OpenStore(helper);
            if (store.HasFile(fileName))
            {
                var loadedConfig = store.ReadJsonFile<T>(fileName);
                if (loadedConfig is null)
                    throw new InvalidDataException($"The player config file is empty: {GetPath(fileName)}");
                return loadedConfig;
            }

            var defaultConfig = readDefaults();
            store.WriteJsonFile(fileName, defaultConfig);
            monitor.Log($"Created player-only settings at '{GetPath(fileName)}'.", LogLevel.Info);
            return defaultConfig;
        }
        catch (Exception ex)
        {
            monitor.Log($"Couldn't load player settings from '{GetPath(fileName)}'; using defaults for this session.\n{ex}", LogLevel.Error);
            // readDefaults is called again rather than reusing an earlier result, so the factory
            // can run twice in one Load when writing the defaults fails.
            return readDefaults();
        }
    }

    public static void Save<T>(IModHelper helper, IMonitor monitor, string fileName, T config)
        where T : class
    {
        ValidateFileName(fileName);

        try
        {
            IContentPack store = OpenStore(helper);
            // Example: "PredictReactionToGift.json" becomes ".PredictReactionToGift.<32 hex
            // digits>.json", a unique name in the same folder as the target.
            string temporaryName =
                $".{Path.GetFileNameWithoutExtension(fileName)}.{Guid.NewGuid():N}.json";
            string temporaryPath = GetPath(temporaryName);
            string finalPath = GetPath(fileName);

            try
            {
                store.WriteJsonFile(temporaryName, config);
                if (File.Exists(finalPath))
                {
                    // Leave the existing file untouched when its content is unchanged.
                    if (JsonFilesEqual(finalPath, temporaryPath))
                        return;

                    // Swaps the new content in over the old file without keeping a backup, which
                    // consumes the temporary file.
                    File.Replace(temporaryPath, finalPath, destinationBackupFileName: null);
                }
                else
                {
                    File.Move(temporaryPath, finalPath);
                }
            }
            finally
            {
                // The temporary file is left only after the early return on equal content or after
                // a failure, and is removed in both cases.
                if (File.Exists(temporaryPath))
                    File.Delete(temporaryPath);
            }
        }
        catch (Exception ex)
        {
            // Errors are only logged, so the caller cannot tell that the save did not happen.
            monitor.Log($"Couldn't save player settings to '{GetPath(fileName)}'.\n{ex}", LogLevel.Error);
        }
    }

    /// <summary>
    /// Reformatting alone counts as equal, while any change of key order or value counts as
    /// different.
    /// </summary>
    private static bool JsonFilesEqual(string leftPath, string rightPath)
    {
        return string.Equals(
            ReadSignificantJson(leftPath),
            ReadSignificantJson(rightPath),
            StringComparison.Ordinal);
    }

    /// <summary>
    /// Scans with two flags. Outside a string, whitespace is dropped. Inside a string, every
    /// character is kept, and a backslash marks the next character as escaped so \" does not end
    /// the string. Example: { "a" : "b c" } yields {"a":"b c"}.
    /// </summary>
    private static string ReadSignificantJson(string path)
    {
        string text = File.ReadAllText(path);
        var significantCharacters = new StringBuilder(text.Length);
        bool insideString = false;
        bool escaping = false;

        foreach (char character in text)
        {
            if (insideString)
            {
                significantCharacters.Append(character);
                if (escaping)
                    escaping = false;
                else if (character == '\\')
                    escaping = true;
                else if (character == '"')
                    insideString = false;
                continue;
            }

            if (character == '"')
            {
                insideString = true;
                significantCharacters.Append(character);
            }
            else if (!char.IsWhiteSpace(character))
            {
                significantCharacters.Append(character);
            }
        }

        return significantCharacters.ToString();
    }

    private static IContentPack OpenStore(IModHelper helper)
    {
        return Stores.GetValue(helper, static owner => new Lazy<IContentPack>(() =>
        {
            string path = Path.Combine(Constants.GamePath, DirectoryName);
            Directory.CreateDirectory(path);
            return owner.ContentPacks.CreateFake(path);
        })).Value;
    }

    private static string GetPath(string fileName)
    {
        return Path.Combine(Constants.GamePath, DirectoryName, fileName);
    }

    /// <summary>
    /// Accepts only a bare, non-blank name ending in .json in any case. For example, "sub/x.json"
    /// fails because Path.GetFileName returns "x.json".
    /// </summary>
    private static void ValidateFileName(string fileName)
    {
        if (string.IsNullOrWhiteSpace(fileName)
            || !string.Equals(fileName, Path.GetFileName(fileName), StringComparison.Ordinal)
            || !fileName.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("Player config names must be simple .json file names.", nameof(fileName));
    }
}
