/*
 * Reads and writes JSON files through the mod helper's data API. Besides the mod's own folder, it
 * can gather data and translations that other mods keep in a subfolder named after this mod. Setup
 * must run first, because every method builds paths from the stored helper. File errors are logged
 * per file, and the loop moves on to the next file.
 */
using StardewModdingAPI;
using System;
using System.Collections.Generic;
using System.IO;

namespace Framwork
{
    public static class FileUtility
    {
        /// <summary>
        /// Null until Setup is called; any other method called earlier will fail on it.
        /// </summary>
        private static IModHelper _helper;

        public static void Setup(IModHelper helper)
        {
            _helper = helper;
        }

        /// <summary>
        /// folder is relative to the mod directory. A missing folder gives an empty list. Only
        /// files whose extension is exactly ".json" are read, and files that deserialize to null
        /// are skipped.
        /// </summary>
        public static List<T> LoadJsonFiles<T>(string folder) where T : class
        {
            string folderPath = Path.Combine(_helper.DirectoryPath, folder);
            List<T> objs = new List<T>();
            if (!Directory.Exists(folderPath))
                return objs;

            foreach (string path in Directory.GetFiles(folderPath))
            {
                try
                {
                    if (Path.GetExtension(path) == ".json")
                    {
                        string fileName = Path.GetFileName(path);
                        // ReadJsonFile takes a path relative to the mod folder, so the
                        // folder-relative name is rebuilt here instead of passing the absolute
                        // path.
                        T data = _helper.Data.ReadJsonFile<T>(Path.Combine(folder, fileName)); //don't use the required path
                        if (data != null)
                        {
                            objs.Add(data);
                            Debug.Log($"{fileName} loaded successfully.", LogLevel.Debug);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex);
                }
            }

            return objs;
        }

        /// <summary>
        /// Writes obj to folder/fileName under the mod directory and creates the folder if needed.
        /// An existing file is left alone unless _override is true, in which case it is deleted and
        /// written again.
        /// </summary>
        public static void SaveToJson<T>(T obj, string folder, string fileName, bool _override = false) where T : class
        {
            string path = Path.Combine(folder, fileName); //relative to mod directory
            if (!Directory.Exists(Path.Combine(_helper.DirectoryPath, folder)))
                Directory.CreateDirectory(Path.Combine(_helper.DirectoryPath, folder));
            // Any other extension is replaced, so "save.txt" becomes "save.json"; a name with no
            // extension gets ".json" added.
            if (Path.GetExtension(path) != ".json")
                path = Path.ChangeExtension(path, ".json");

            try
            {
                var fullPath = Path.Combine(_helper.DirectoryPath, path);
                if (File.Exists(fullPath))
                {
                    if (_override)
                    {
                        File.Delete(fullPath);
                        _helper.Data.WriteJsonFile(path, obj);
                    }
                }
                else
                {
                    _helper.Data.WriteJsonFile(path, obj);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }

        public static List<T> LoadOtherModsData<T>(string folder) where T : class
        {
            // The folder name of this mod is the subfolder name that other mods must use.
            string currentModName = Path.GetFileName(_helper.DirectoryPath);
            // The copies go into this mod's folder, where ReadJsonFile looks for them.
            if (!Directory.Exists(Path.Combine(_helper.DirectoryPath, "External")))
                Directory.CreateDirectory(Path.Combine(_helper.DirectoryPath, "External"));

            List<T> objs = new List<T>();
            foreach (var otherMod in Directory.GetDirectories(Path.GetFullPath(Path.Combine(_helper.DirectoryPath, ".."))))
            {
                var otherModName = Path.GetFileName(otherMod);
                if (otherModName == currentModName)
                    continue;

                string folderPath = Path.Combine(otherMod, currentModName);
                if (!Directory.Exists(folderPath))
                    continue;

                string returnFolder = Path.Combine(folderPath, folder);
                if (!Directory.Exists(returnFolder))
                    continue;

                foreach (string path in Directory.GetFiles(returnFolder))
                {
                    if (Path.GetExtension(path) != ".json")
                        continue;

                    string fileName = Path.GetFileName(path);
                    try
                    {
                        // The copy name keeps files from different mods apart: mod "A", folder
                        // "Gifts", file "x.json" becomes External/A.Gifts.x.json.
                        string exterName = $"{otherModName}.{folder}.{fileName}";
                        string exterPath = Path.Combine(_helper.DirectoryPath, "External", exterName);
                        // File.Copy without overwrite throws when the target exists, so a stale
                        // copy is deleted first.
                        if (File.Exists(exterPath))
                            File.Delete(exterPath);
                        File.Copy(path, exterPath);
                        
                        T data = _helper.Data.ReadJsonFile<T>("External/" + exterName); //don't use the required path
                        if (data != null)
                        {
                            objs.Add(data);
                            Debug.Log($"{otherModName}/{currentModName}/{folder}/{fileName} loaded successfully.", LogLevel.Debug);
                        }
                        else
                        {
                            Debug.LogWarning($"{otherModName}/{currentModName}/{folder}/{fileName} format error.");
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError(ex);
                    }
                }
            }

            return objs;
        }

        /// <summary>
        /// Merges string tables from
        /// &lt;otherMod&gt;/&lt;thisModFolderName&gt;/i18n/&lt;language&gt;.json across all sibling
        /// mods into one dictionary. When a key occurs in more than one file, the mod enumerated
        /// later wins.
        /// </summary>
        public static Dictionary<string, string> LoadOtherModI18n(string language)
        {
            // English is read from default.json rather than en.json.
            if (language == "en") language = "default";
            string currentModName = Path.GetFileName(_helper.DirectoryPath);
            if (!Directory.Exists(Path.Combine(_helper.DirectoryPath, "External_i18n")))
                Directory.CreateDirectory(Path.Combine(_helper.DirectoryPath, "External_i18n"));

            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (var otherMod in Directory.GetDirectories(Path.GetFullPath(Path.Combine(_helper.DirectoryPath, ".."))))
            {
                var otherModName = Path.GetFileName(otherMod);
                if (otherModName == currentModName)
                    continue;

                foreach (var folderPath in Directory.GetDirectories(otherMod))
                {
                    var checkName = Path.GetFileName(folderPath);
                    if (currentModName != checkName)
                        continue;

                    string i18nFolder = Path.Combine(folderPath, "i18n");
                    if (!Directory.Exists(i18nFolder))
                        continue;

                    try
                    {
                        // Path.ChangeExtension turns "default" into "default.json".
                        string jsonName = Path.ChangeExtension(language, ".json");
                        string path = Path.Combine(folderPath, "i18n", jsonName);
                        string exterName = $"{otherModName}.{currentModName}.{jsonName}";
                        string exterPath = Path.Combine(_helper.DirectoryPath, "External_i18n", exterName);
                        if (!File.Exists(path))
                            continue;

                        if (File.Exists(exterPath))
                            File.Delete(exterPath);
                        File.Copy(path, exterPath);

                        Dictionary<string, string> jsonData = _helper.Data.ReadJsonFile<Dictionary<string, string>>("External_i18n/" + exterName); //don't use the required path
                        if (jsonData != null)
                        {
                            foreach (var pair in jsonData)
                                result[pair.Key] = pair.Value;
                            Debug.Log($"{otherModName}/{currentModName}/i18n/{jsonName} loaded successfully.", LogLevel.Debug);
                        }
                        else
                        {
                            Debug.LogWarning($"{otherModName}/{currentModName}/i18n/{jsonName} format error.");
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError(ex);
                    }
                }
            }

            return result;
        }

    }
}
