/*
 * Wraps the mod's translations with placeholder substitution and with random picks from numbered
 * groups. Setup must run first, since it stores the translation source and builds the groups.
 * Groups are rebuilt on locale change. Keys such as "greet:0", "greet:1" form the group "greet",
 * and group picks go through a per-group pool so members cycle before repeating.
 */
using Framwork.Expansion;
using StardewModdingAPI;
using StardewModdingAPI.Events;
using StardewValley;
using System;
using System.Collections.Generic;

namespace Framwork
{
    internal static class Trs
    {
        public static Dictionary<string, List<string>> groupDic = new Dictionary<string, List<string>>();
        /// <summary>
        /// Per-group pool of members not yet returned; it is refilled from groupDic when it runs
        /// empty.
        /// </summary>
        public static Dictionary<string, List<string>> remainingMembers = new Dictionary<string, List<string>>();
        private static Func<ITranslationHelper> modTranslation;
        public static void Setup(Func<ITranslationHelper> translation)
        {
            modTranslation = translation;
            LoadGroups(modTranslation().LocaleEnum.ToString());
        }

        public static void OnLocalChange(object sender, LocaleChangedEventArgs e)
        {
            LoadGroups(e.NewLanguage.ToString());
        }

        // Get a random item from the specified group.
        public static string GetRandomGroupMember(string key)
        {
            if (ContainsGroup(key))
            {
                if (groupDic[key].Count == 0)
                {
                    return "Err:" + key;
                }
                else
                {
                    if (!remainingMembers.ContainsKey(key))
                        remainingMembers[key] = new List<string>();
                    if (remainingMembers[key].Count == 0)
                        remainingMembers[key].AddRange(groupDic[key]);
                    // Draws without replacement: a group of three returns each member once, in
                    // random order, before any repeats.
                    return HandleCommand(remainingMembers[key].GetRandomOneAndRemove(), key);
                }
            }
            // Keys that are not groups fall back to a plain translation lookup.
            Debug.LogWarning("errTrs:" + key);
            return HandleCommand(modTranslation().Get(key), key);
        }

        //Returns true if a group with this name exists.
        public static bool ContainsGroup(string group)
        {
            return groupDic.ContainsKey(group);
        }

        public static string Get(string key)
        {
            return HandleCommand(modTranslation().Get(key), key);
        }

        /// <summary>
        /// Placeholders are only filled while a save is loaded. &lt;DirtyWord&gt;,
        /// &lt;Smashable&gt; and &lt;Junk&gt; get ItemList values, and &lt;Name&gt; becomes that
        /// villager's display name. An empty result becomes "Err:" plus the key.
        /// </summary>
        private static string HandleCommand(string data, string key)
        {
            string result = data;
            if (Context.IsWorldReady)
            {
                result = result.Replace("<DirtyWord>", ItemList.GetDirtyWord());
                result = result.Replace("<Smashable>", ItemList.GetSmashable());
                result = result.Replace("<Junk>", ItemList.GetJunk());

                foreach(var npc in StardewUtility.GetAllNPC())
                {
                    result = result.Replace("<" + npc.Name + ">", npc.displayName);
                }
            }
            if (result == "")
            {
                return "Err:" + key;
            }
            return result;

        }

        /// <summary>
        /// Clears both caches, then collects numbered runs starting at each key ending in ":0". A
        /// run stops at the first missing index: with "greet:0", "greet:1" and "greet:3", the group
        /// holds two entries.
        /// </summary>
        private static void LoadGroups(string language)
        {
            groupDic.Clear();
            remainingMembers.Clear();
            var keys = new List<string>();
            foreach (var data in modTranslation().GetTranslations())
            {
                keys.Add(data.Key);
            }
            
            foreach (var data in modTranslation().GetTranslations())
            {
                if (data.Key.Substring(data.Key.Length - 2) == ":0")
                {
                    // head is the text before the first ':' in the key.
                    string head = data.Key.Split(':')[0];
                    int i = 0;
                    while (true)
                    {
                        string key = $"{head}:{i}";
                        if (!keys.Contains(key))
                            break;
                        if(!groupDic.ContainsKey(head))
                        {
                            groupDic[head] = new List<string>();
                        }
                        groupDic[head].Add(modTranslation().Get(key));
                        i++;
                    }
                }
            }

        }
    }
}
