/*
 * Gives helpers over Stardew Valley's game state: spawning item drops, finding villagers and the
 * farmer's friends, parsing NPC gift-taste data, formatting gendered text, and reading weather.
 * Most lookups start from GetAllNPC, which walks every character in the game, so each lookup call
 * rescans the world.
 */
using StardewValley;
using StardewValley.Network;
using System.Collections.Generic;
using Framwork.Expansion;
using System;
using Microsoft.Xna.Framework;
using StardewModdingAPI;

namespace Framwork
{
    internal static class StardewUtility
    {
        public static StardewValley.Object DropItem(Character who, string item, int stack, int quality)
        {
            return DropItem(who.position, who.currentLocation, item, stack, quality);
        }

        public static StardewValley.Object DropItem(string item, int stack, int quality)
        {
            return DropItem(Game1.player.position, Game1.player.currentLocation, item, stack, quality);
        }

        /// <summary>
        /// Builds an object with the given stack and quality, drops it as debris at the position in
        /// the given location, and returns the object that was dropped.
        /// </summary>
        public static StardewValley.Object DropItem(NetPosition position, GameLocation location, string item, int stack, int quality)
        {
            StardewValley.Object o = new StardewValley.Object(item, stack, false, -1, quality);
            Game1.createItemDebris(o, position.Get(), -1, location);
            return o;
        }

        /// <summary>
        /// Counts every entry in friendshipData, whatever its friendship level.
        /// </summary>
        public static bool HasFriends(Farmer farmer, int numOfFriends = 1)
        {
            return farmer.friendshipData.Count() >= numOfFriends;
        }

        /// <summary>
        /// Draws distinct friends by removing each pick from the candidate list, so it returns
        /// fewer than numOfFriends when there are not enough.
        /// </summary>
        public static List<NPC> GetAnyFriends(Farmer farmer, int numOfFriends = 2, params string[] without)
        {
            var list = GetAllFriends(farmer, without);
            var result = new List<NPC>();
            while (numOfFriends > 0 && list.Count != 0)
            {
                result.Add(list.GetRandomOneAndRemove());
                numOfFriends--;
            }
            return result;
        }

        public static bool HasItemInInventory(Farmer farmer, string itemID)
        {
            foreach (var item in farmer.Items)
            {
                if (item != null && item.ItemId == itemID)
                    return true;
            }
            return false;
        }

        /// <summary>Get formatted dialogue for the current NPC.</summary>
        /// <param name="data">The dialogue text to format.</param>
        public static string TextGenderHandle(string data, NPC who)
        {
            int start = -1;
            int mid = -1;
            int end = -1;
            // Replaces each "[male/female]" span with the side that fits the NPC's gender. For
            // "[he/she] ran" with a female NPC, start=0, mid=3, end=7, femaleStr is "she", and the
            // result is "she ran". A "]" before any "/" is ignored.
            for (int i = 0; i < data.Length;)
            {
                // Each '[' starts the span again, so a bracket without a slash is left behind.
                if (data[i] == '[')
                {
                    start = i;
                    mid = -1;
                }
                if (data[i] == '/' && mid == -1 && start != -1)
                    mid = i;
                if (data[i] == ']' && end == -1 && mid != -1)
                {
                    end = i;

                    string maleStr = data.Substring(start + 1, mid - start - 1);
                    string femaleStr = data.Substring(mid + 1, end - mid - 1);
                    string replaceStr = who.Gender == Gender.Female ? femaleStr : maleStr;
                    data = data.Substring(0, start) + replaceStr + data.Substring(end + 1);
                    // Resumes scanning just after the inserted text, so replaced text is never
                    // scanned again.
                    i = start + replaceStr.Length;

                    end = start = mid = -1;
                }
                else
                {
                    i++;
                }
            }
            return data;
        }

        /// <summary>
        /// Matches the internal Name, not displayName, and returns the first villager found.
        /// </summary>
        public static bool TryGetNPCFromName(string name, out NPC npc)
        {
            var list = GetAllNPC();
            foreach (var item in list)
            {
                if (item.Name == name)
                {
                    npc = item;
                    return true;
                }
            }
            npc = null;
            return false;
        }

        /// <summary>
        /// Names with no matching villager are skipped silently.
        /// </summary>
        public static List<NPC> GetNPCListFromNames(IEnumerable<string> names)
        {
            List<NPC> ls = new List<NPC>();
            foreach (var name in names)
            {
                if(TryGetNPCFromName(name,out NPC npc))
                {
                    ls.Add(npc);
                }
            }
            return ls;
        }

        public static NPC GetAnyFriend(Farmer farmer, params string[] without)
        {
            var list = GetAllFriends(farmer, without);
            return list.Count > 0 ? list.GetRandomOne() : null;
        }

        /// <summary>
        /// The callback returns true in every branch, so the walk visits every character. Excluded
        /// names just skip that NPC, and Contains stops the same NPC instance being added twice.
        /// </summary>
        public static List<NPC> GetAllNPC(params string[] without)
        {
            List<NPC> npcList = new List<NPC>();
            Utility.ForEachCharacter(delegate (NPC npc)
            {
                if (npc != null && !npcList.Contains(npc) && npc.IsVillager)
                {
                    for(int i=0;i<without.Length;i++)
                    {
                        if (without[i] == npc.Name)
                            return true;
                    }
                    npcList.Add(npc);
                }
                return true;
            });
            return npcList;
        }

        public static List<NPC> GetAllFriends(Farmer farmer, params string[] without)
        {
            List<NPC> result = new List<NPC>();
            List<NPC> npcList = GetAllNPC(without);

            foreach (var npc in npcList)
            {
                if (farmer.friendshipData.ContainsKey(npc.Name))
                    result.Add(npc);
            }

            return result;
        }

        public static bool TryGetItemIDListFromTaste(NPC npc, GiftTaste taste, out List<string> ls)
        {
            ls = GetItemIDListFromTaste(npc, taste);
            return ls.Count > 0;
        }

        /// <summary>
        /// Reads the NPC's slash-separated gift-taste entry. Field 1 holds Love, 3 Like, 5 Dislike,
        /// 7 Hate and 9 Natural. Each field is split on spaces, and any entry that is not a key of
        /// Game1.objectData is removed. An NPC with no entry gets an empty list.
        /// </summary>
        public static List<string> GetItemIDListFromTaste(NPC npc, GiftTaste taste)
        {
            List<string> ls = new List<string>();
            if (!Game1.NPCGiftTastes.ContainsKey(npc.Name))
                return ls;

            string data = Game1.NPCGiftTastes[npc.Name];
            if (taste == GiftTaste.Love)
            {
                ls.AddRange(data.Split('/')[1].Split(' '));
            }
            if (taste == GiftTaste.Like)
            {
                ls.AddRange(data.Split('/')[3].Split(' '));
            }
            if (taste == GiftTaste.Natural)
            {
                ls.AddRange(data.Split('/')[9].Split(' '));
            }
            if (taste == GiftTaste.Dislike)
            {
                ls.AddRange(data.Split('/')[5].Split(' '));
            }
            if (taste == GiftTaste.Hate)
            {
                ls.AddRange(data.Split('/')[7].Split(' '));
            }

            for (int i = 0; i < ls.Count; i++)
            {
                if (!GameHasObject(ls[i]))
                {
                    ls.RemoveAt(i);
                    // Steps back after RemoveAt so the element shifted into slot i is checked too.
                    i--;
                }
            }
            return ls;
        }

        /// <summary>
        /// Caches one object per item ID; callers share the same instance, so changing it affects
        /// later lookups.
        /// </summary>
        private static Dictionary<string, StardewValley.Object> sobjects = new Dictionary<string, StardewValley.Object>();
        public static StardewValley.Object GetSObjectFromItemID(string itemID)
        {
            if (!sobjects.ContainsKey(itemID))
            {
                sobjects[itemID] = new StardewValley.Object(itemID, 1, false, -1);
            }
            return sobjects[itemID];
        }

        public static bool GameHasObject(string itemID)
        {
            return Game1.objectData.ContainsKey(itemID);
        }

        public static string GetObjectDisplayName(string itemID)
        {
            // An unknown ID gives "err:" plus the ID instead of throwing.
            return GameHasObject(itemID) ? Game1.objectData[itemID].DisplayName : ("err:" + itemID);
        }

        public static Weather GetTodayWeather(GameLocation location)
        {
            // Checks run in a fixed order, so when flags overlap the earlier one wins; for
            // example, raining with lightning reports Rain.
            LocationWeather weather = Game1.netWorldState.Value.GetWeatherForLocation(location.GetLocationContextId());
            if (weather.IsRaining)
                return Weather.Rain;
            if (weather.IsGreenRain)
                return Weather.GreenRain;
            if (weather.IsSnowing)
                return Weather.Snow;
            if (weather.IsLightning)
                return Weather.Lightning;
            if (weather.IsDebrisWeather)
                return Weather.Windy;
            return Weather.Sunny;
        }

        public static bool IsLeoMoved()
        {
            return Game1.MasterPlayer.hasOrWillReceiveMail("leoMoved");
        }
    }
}
