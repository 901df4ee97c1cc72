/*
 * Registers the mod's settings with Generic Mod Config Menu. Reset swaps in a fresh ModConfig with
 * default values, and save writes the current one through PlayerConfigStore. Every option reads
 * and writes mod.config through closures, so a replaced object is still seen.
 */
using DalroVel.Shared;
using static Framwork.Trs;
namespace PredictingReactionToGift
{
    static class GMCMHandle
    {
        /// <summary>
        /// 设置 GMCM
        /// </summary>
        public static void Handle(Framwork.IGenericModConfigMenuApi api, Mod mod)
        {
            // The file name must match the one Mod.Entry loads, or saved changes are not read back
            // on the next launch.
            api.Register(mod.ModManifest, reset: () => mod.config = new ModConfig(), save: () => PlayerConfigStore.Save(mod.Helper, mod.Monitor, "PredictReactionToGift.json", mod.config));
            //基础设置
            api.AddSectionTitle(mod.ModManifest, () => Get("GCMC.BasicSettings"));
            api.AddBoolOption(mod.ModManifest, () => mod.config.enable, (bool value) => mod.config.enable = value, () => Get("GCMC.Enable"), () => Get("GCMC.Enable.Desc"));
            // Ranges from 100 to 300 in steps of 1. Processing squares it and compares the result
            // with squared position distances.
            api.AddNumberOption(mod.ModManifest, () => mod.config.distance, (float value) => mod.config.distance = value, () => Get("GCMC.Distance"), () => Get("GCMC.Distance.Desc"), 100, 300, 1);
            // Given in seconds, from 0 to 5 in quarter steps. ShowTaste multiplies it by 1000 and
            // truncates.
            api.AddNumberOption(mod.ModManifest, () => mod.config.waitingTime, (float value) => mod.config.waitingTime = value, () => Get("GCMC.WaitingTime"), () => Get("GCMC.WaitingTime.Desc"), 0, 5, 0.25f);
            api.AddBoolOption(mod.ModManifest, () => mod.config.requireGiftLog, (bool value) => mod.config.requireGiftLog = value, () => Get("GCMC.RequireGiftLog"), () => Get("GCMC.RequireGiftLog.Desc"));
            api.AddBoolOption(mod.ModManifest, () => mod.config.unknownBubble, (bool value) => mod.config.unknownBubble = value, () => Get("GCMC.UnknownBubble"), () => Get("GCMC.UnknownBubble.Desc"));
            //兼容性设置
            api.AddSectionTitle(mod.ModManifest, () => Get("GCMC.Compatibility"));
            api.AddNumberOption(mod.ModManifest, () => mod.config.compatibility_giftWeekLimit, (int value) => mod.config.compatibility_giftWeekLimit = value, () => Get("GCMC.GiftWeekLimit"), () => Get("GCMC.GiftWeekLimit.Desc"), 2, 7);
        }
    }
}
