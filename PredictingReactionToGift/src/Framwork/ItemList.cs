/*
 * Holds fixed tables of object item IDs: three gift tiers, a base set with seasonal extras, and
 * three ID sets that are turned into localized item names. The tier properties and easyItems are
 * static and build a new list on each read. easyItems also checks Context.IsWorldReady and
 * Game1.currentSeason at that moment, so its contents depend on when it is read. GetJunk,
 * GetSmashable and GetDirtyWord each pick one ID through ListExpansion.GetRandomOne and build a
 * one-item Object to read its DisplayName. If building it throws, they return a marker string
 * instead. Trs.HandleCommand substitutes their results for the <Junk>, <Smashable> and <DirtyWord>
 * placeholders in translated text.
 */
using System.Collections.Generic;
using StardewValley;
using Framwork.Expansion;
using StardewModdingAPI;
using Object = StardewValley.Object;

namespace Framwork
{
    /// <summary>
    /// Static tables of object item IDs grouped into gift tiers. Each tier property builds a new
    /// list on every read. Callers may modify the result without affecting later reads, but reading
    /// in a loop allocates each time.
    /// </summary>
    public class ItemList
    {
        //best to reject
        public static List<string> giftsLv3 => new List<string>() {
            "106",
            "108",
            "124",
            "158",
            "161",
            "197",
            "201",
            "206",
            "212",
            "213",
            "221",
            "222",
            "230",
            "232",
            "235",
            "236",
            "253",
            "266",
            "276",
            "303",
            "307",
            "308",
            "348",
            "349",
            "351",
            "394",
            "426",
            "428",
            "438",
            "440",
            "459",
            "539",
            "543",
            "547",
            "553",
            "562",
            "565",
            "578",
            "595",
            "604",
            "606",
            "607",
            "608",
            "609",
            "610",
            "611",
            "648",
            "649",
            "731",
            "732",
            "787",
            "800",
            "445",
            "265",
            "832",
            "851",
            "852",
            "873",
            "904",
            "906",
            "907",
        };
        //save for better affection
        public static List<string> giftsLv2 => new List<string>() {
            "60",
            "62",
            "64",
            "70",
            "128",
            "140",
            "143",
            "149",
            "155",
            "165",
            "184",
            "186",
            "190",
            "195",
            "196",
            "199",
            "200",
            "202",
            "203",
            "204",
            "205",
            "208",
            "209",
            "210",
            "214",
            "215",
            "218",
            "220",
            "223",
            "224",
            "225",
            "226",
            "228",
            "231",
            "233",
            "234",
            "237",
            "238",
            "239",
            "240",
            "241",
            "242",
            "243",
            "250",
            "251",
            "252",
            "254",
            "257",
            "274",
            "280",
            "281",
            "300",
            "306",
            "335",
            "336",
            "344",
            "346",
            "350",
            "392",
            "395",
            "397",
            "400",
            "414",
            "422",
            "424",
            "436",
            "444",
            "457",
            "537",
            "538",
            "541",
            "545",
            "546",
            "548",
            "549",
            "550",
            "551",
            "554",
            "557",
            "559", 
            "560",
            "561",
            "563",
            "564",
            "566",
            "567",
            "570",
            "572",
            "573",
            "575",
            "577",
            "376",
            "605",
            "612",
            "618",
            "651",
            "636",
            "637",
            "698",
            "699",
            "707",
            "715",
            "724",
            "725",
            "727",
            "730",
            "728",
            "729",
            "733",
            "773",
            "795",
            "799",
            "814",
            "269",
            "91",
            "834",
            "836",
            "838",
            "903",
            "905",
            "921",
        };
        //easy gift
        public static List<string> giftsLv1 => new List<string>() {
            "16",
            "20",
            "66",
            "68",
            "82",
            "84",
            "86",
            "88",
            "90",
            "130",
            "136",
            "137",
            "138",
            "139",
            "141",
            "144",
            "146",
            "148",
            "150",
            "151",
            "154",
            "164",
            "176",
            "174",
            "180",
            "182",
            "192",
            "198",
            "207",
            "211",
            "216",
            "219",
            "227",
            "229",
            "244",
            "245",
            "246",
            "247",
            "248",
            "256",
            "258",
            "259",
            "264",
            "270",
            "272",
            "278",
            "282",
            "283",
            "284",
            "286",
            "287",
            "288",
            "297",
            "334",
            "338",
            "340",
            "342",
            "372",
            "386",
            "393",
            "396",
            "398",
            "402",
            "406",
            "408",
            "412",
            "416",
            "418",
            "419",
            "420",
            "421",
            "423",
            "442",
            "447",
            "456",
            "535",
            "536",
            "540",
            "542",
            "544",
            "552",
            "555",
            "556",
            "558",
            "568",
            "569",
            "576",
            "593",
            "597",
            "613",
            "614",
            "634",
            "635",
            "638",
            "700",
            "701",
            "702",
            "704",
            "705",
            "706",
            "708",
            "716",
            "717",
            "718",
            "720",
            "721",
            "726",
            "734",
            "769",
            "796",
            "798",
            "815",
            "267",
            "292",
            "829", 
            "830",
            "837",
            "848",
            "874",
        };

        /// <summary>
        /// The base item IDs plus extras for the current season, built fresh on every read.
        /// </summary>
        public static List<string> easyItems {
            get {
                // The base entries are written first and the seasonal IDs are appended after them.
                // A caller that indexes into the list finds the base items at the same positions
                // in every season. The base list holds 25 entries as written.
                List<string> result = new List<string>() { "309", "310", "310", "245", "246", "247", "423", "419", "382", "378", "380", "684", "766", "770", "771", "388", "390", "92", "93", "167", "403", "368", "286", "370","465" };
                // Seasonal items are only added once a save is loaded; before that, only the base
                // list is returned.
                if (Context.IsWorldReady)
                {
                    // Cases must match Game1.currentSeason's lowercase strings; any other value
                    // adds nothing.
                    switch (Game1.currentSeason)
                    {
                        // Spring appends five IDs, so a read during spring with a loaded save
                        // returns 30 entries.
                        case "spring":
                            result.AddRange(new string[] { "16", "18", "20", "22", "399" });
                            break;
                        // Summer appends three IDs, giving 28 entries.
                        case "summer":
                            result.AddRange(new string[] { "398", "396", "402" });
                            break;
                        // Fall appends four IDs, giving 29 entries.
                        case "fall":
                            result.AddRange(new string[] { "404", "406", "408", "410" });
                            break;
                        // Winter appends five IDs, giving 30 entries.
                        case "winter":
                            result.AddRange(new string[] { "412", "414", "416", "418", "283" });
                            break;
                    }
                }
                // Before a save is loaded, or when the season string matches no case, the list
                // returned still has its 25 base entries.
                return result;
            }
             
        }

        /// <summary>
        /// Returns the display name of a random ID from a fixed set. If an ID cannot be constructed
        /// from the loaded game data, the catch returns a marker string instead of throwing into
        /// text formatting.
        /// </summary>
        public static string GetJunk()
        {
            // The five-entry candidate list is built inline on each call, and one ID is drawn from
            // it through ListExpansion.GetRandomOne.
            string itemId = ListExpansion.GetRandomOne(new List<string>() { "172", "171", "874", "684", "368" });
            // The bare catch below takes an exception of any type raised while building the Object
            // or reading its name, not only one for an unknown ID.
            try
            {
                // DisplayName is localized, so the inserted word follows the game language.
                return new Object(itemId, 1).DisplayName;
            }
            catch
            {
                // The caller receives this text in place of an item name. A failure therefore
                // shows up inside the finished dialogue line rather than stopping the text
                // formatting.
                return "err:GeSmashable";
            }
        }

        /// <summary>
        /// Supplies the localized name of one of six IDs for the &lt;Smashable&gt; placeholder.
        /// Consecutive calls can return different names.
        /// </summary>
        public static string GetSmashable()
        {
            // Same pattern as GetJunk, with a different ID set and its own marker string.
            string itemId = ListExpansion.GetRandomOne(new List<string>() { "535", "536", "537", "749", "275", "791" });
            try
            {
                // A stack of 1 is enough because only the name is read. The Object is not kept
                // after this line.
                return new Object(itemId, 1).DisplayName;
            }
            catch
            {
                // HandleCommand inserts this marker into the text unchanged, wherever the
                // placeholder appeared.
                return "err:GeSmashable";
            }
        }

        /// <summary>
        /// HandleCommand calls this and the other two helpers on every lookup once the world is
        /// ready, even when the text has no matching placeholder. Each translated line therefore
        /// builds three Objects here, because the arguments to Replace are always evaluated.
        /// </summary>
        public static string GetDirtyWord()
        {
            // Same pattern as GetJunk; the result is substituted for <DirtyWord> in translated
            // lines.
            string itemId = ListExpansion.GetRandomOne(new List<string>() { "136", "723", "766", "874", "160", "155", "170", "172", "684", "682", "789", "308", "203", "143", "113", "288", "368", "589", "800" });
            try
            {
                // Replace receives this single value, so every <DirtyWord> in one line gets the
                // same item name. A line with two such placeholders never mixes two different
                // words.
                return new Object(itemId, 1).DisplayName;
            }
            catch
            {
                // On failure this marker fills every <DirtyWord> occurrence in the line, as the
                // successful name would.
                return "err:GetDirtyWord";
            }
        }
    }
}
