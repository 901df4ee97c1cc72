/*
 * Defines the settings object read by Processing and the per-save points object kept by Mod.
 * ModSave stores points as a list of key/value entries searched in order, so the first entry with
 * a given key wins.
 */
namespace PredictingReactionToGift
{
    /// <summary>
    /// The public field names are the JSON keys in the settings file, so renaming one makes
    /// existing files fall back to that field's default.
    /// </summary>
    public sealed class ModConfig
    {
        /// <summary>
        /// 启用
        /// </summary>
        public bool enable=true;
        /// <summary>
        /// 距离
        /// </summary>
        public float distance=150;
        /// <summary>
        /// 等待时间
        /// </summary>
        public float waitingTime=0.75f;
        /// <summary>
        /// 需要已知
        /// </summary>
        public bool requireGiftLog = false;
        /// <summary>
        /// 未知气泡
        /// </summary>
        public bool unknownBubble=true;
        //---兼容性设置---
        /// <summary>
        /// 每周礼物数量限制(保证其他模组礼物系统正常工作)
        /// </summary>
        public int compatibility_giftWeekLimit=2;
    }

    public sealed class ModSave
    {
        public List<Data> dataList = new List<Data>();
        public sealed class Data
        {
            public string key { get; set; }
            public int point { get; set; }

            /// <summary>
            /// With no parameterless constructor, JSON deserialization fills key through this
            /// parameter, so its name has to keep matching the property.
            /// </summary>
            public Data(string key)
            {
                this.key = key;
            }
        }

        /// <summary>
        /// 应用变化
        /// </summary>
        public void ApplyChange(string key, int point)
        {
            // Creates the entry if it is missing and clamps at zero: a value of 3 with point -5
            // becomes 0.
            var data = GetData(key);
            data.point += point;
            if (data.point < 0)
                data.point = 0;
        }

        Data GetData(string key)
        {
            foreach(var i in dataList)
            {
                if (i.key == key)
                    return i;
            }
            Data data = new Data(key);
            dataList.Add(data);
            return data;
        }

        /// <summary>
        /// 获取点数
        /// </summary>
        public int GetValue(string key)
        {
            // Unlike GetData, a missing key returns 0 without adding an entry.
            foreach (var i in dataList)
            {
                if (i.key == key)
                    return i.point;
            }
            return 0;
        }
        /// <summary>
        /// 设置点数
        /// </summary>
        public void SetValue(string key,int val)
        {
            // Sets the value without the zero clamp that ApplyChange applies.
            GetData(key).point=val;
        }
    }
}
