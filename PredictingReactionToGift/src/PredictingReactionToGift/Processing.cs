/*
 * Shows a villager's reaction to the item the player is holding as an emote, without giving the
 * gift. On every tenth update tick, when nothing blocks the player and no queued DialogueEvent
 * played, it finds the nearest giftable villager in range and reacts each time a different
 * villager becomes the nearest. Switching the held item also triggers a reaction. ShowTaste picks
 * the emote from item exclusions, open delivery quests, gift limits, the optional gift log and the
 * NPC's gift taste.
 */
using StardewModdingAPI.Events;
using StardewValley;
using StardewValley.Characters;
using StardewValley.Quests;
using Microsoft.Xna.Framework;
using Framwork;
using Object = StardewValley.Object;
namespace PredictingReactionToGift
{
    /// <summary>
    /// 处理
    /// </summary>
    public sealed class Processing
    {
        Func<ModSave> saveData;
        Func<ModConfig> getConfig;
        // Read through the getter because the config menu's reset replaces the config object.
        ModConfig config => getConfig();
        public Processing(Func<ModSave> getData, Func<ModConfig> getConfig)
        {
            saveData = getData;
            this.getConfig = getConfig;
        }
        /// <summary>
        /// 设置事件
        /// </summary>
        public void SetupEvent(IModEvents modEvents)
        {
            //监听事件
            modEvents.GameLoop.UpdateTicked += OnUpdateTicked;
            EventPatcher.onAfterToolIndexChange += OnToolIndexChange;
        }
        /// <summary>
        /// 工具索引变化
        /// </summary>
        private void OnToolIndexChange(EventArgsToolIndexChange e)
        {
            // Reacts at once, even for a villager that already reacted on entering range, and
            // leaves enterRangeNPC unchanged. A held Object is required, so tools and empty hands
            // do nothing.
            if (config.enable&&Game1.player.ActiveObject!=null)
            {
                var npc = GetNearNpc(Game1.player);
                if (npc != null)
                {
                    ShowTaste(npc, Game1.player);
                }
            }
        }

        /// <summary>
        /// 获取最近的NPC
        /// </summary>
        private NPC? GetNearNpc(Farmer farmer)
        {
            NPC? npc = null;
            float dist = float.MaxValue;
            if (Game1.currentLocation == null)
                return npc;
            if (Game1.currentLocation.characters.Count == 0)
                return npc;
            foreach (var i in Game1.currentLocation.characters)
            {
                if (!i.IsVillager || i is Child || !i.CanReceiveGifts()) continue;
                // Squared distances avoid a square root. With distance 150 the limit is 22500, so
                // a villager 120 units away (14400) is in range and one 160 away (25600) is not.
                // Only a strictly closer candidate replaces the current one, so on a tie the first
                // in the list is kept.
                var dist2 = Vector2.DistanceSquared(farmer.Position, i.Position);
                var canShow = dist2 < config.distance*config.distance;
                if (i != null && !i.IsMonster && !(farmer.isRidingHorse() && i is Horse) && canShow)
                {
                    if (npc == null)
                    {
                        npc = i;
                        dist = dist2;
                    }
                    else
                    {
                        if (dist2 < dist)
                        {
                            npc = i;
                            dist = dist2;
                        }
                    }
                }
            }
            return npc;
        }
        /// <summary>
        /// 帧更新时会调用
        /// </summary>
        private void OnUpdateTicked(object? sender, UpdateTickedEventArgs e)
        {
            // The conditions short-circuit left to right, so DialogueEvent.Update runs only on
            // these ticks while the mod is enabled and the player is unblocked. When it plays an
            // entry, the range check waits for the next round.
            if (e.IsMultipleOf(10) && config.enable && Game1.activeClickableMenu == null && Game1.player.CanMove && !DialogueEvent.Update())
            {
               CheckNpcUpdate();
            }
        }

        /// <summary>
        /// The villager last reacted to on entering range. It is cleared only when nobody is in
        /// range, so walking straight from one villager to another triggers the second, and the
        /// first again once it is nearest again.
        /// </summary>
        NPC? enterRangeNPC = null;

        /// <summary>
        /// 检查NPC更新
        /// </summary>
        void CheckNpcUpdate()
        {
            //检查数据
            if (saveData.Invoke() != null)
            {
                var npc = GetNearNpc(Game1.player);
                //进入
                if (npc != null && enterRangeNPC != npc)
                {
                    enterRangeNPC = npc;
                    OnNPCEnter(enterRangeNPC);
                }
                //离开
                if (npc == null && enterRangeNPC != null)
                {
                    enterRangeNPC = null;
                }
            }

        }
        /// <summary>
        /// NPC进入事件
        /// </summary>
        void OnNPCEnter(NPC npc)
        {
            ShowTaste(npc, Game1.player);
        }

        /// <summary>
        /// 未知气泡
        /// </summary>

        void ShowUnknownBubble(NPC npc, Farmer farmer)
        {
            if (config.unknownBubble)
            {
                npc.faceTowardFarmerForPeriod(750, 4, false, farmer);
                npc.doEmote(8);
            }
        }

        /// <summary>
        /// 是否能显示行为
        /// </summary>
        bool CanShowTaste(NPC npc, Farmer farmer)
        {
            // Checks run in order. A gift already given today, or a divorce, blocks the reaction
            // even for a spouse or on a birthday. Marriage or a birthday skips the weekly limit.
            // Otherwise, with the limit at 2, two gifts this week block it. A villager with no
            // friendship entry passes.
            if (farmer.friendshipData.TryGetValue(npc.Name, out var friendship))
            {
                //每日不能超过1
                if (friendship.GiftsToday >= 1)
                    return false;
                //离婚状态
                if (friendship.IsDivorced())
                    return false;
                //结婚状态
                if (friendship.IsMarried())
                    return true;
                //生日
                if (npc.isBirthday())
                    return true;

                if (friendship.GiftsThisWeek >= config.compatibility_giftWeekLimit)
                { 
                    return false;
                }
            }
            return true;
        }

        void ShowTaste(NPC npc, Farmer farmer)
        {
            //反馈过信不能触发
            if (farmer.ActiveObject == null|| !farmer.ActiveObject.canBeGivenAsGift()
                || farmer.ActiveObject.QualifiedItemId == "(O)809"
                || farmer.ActiveObject.QualifiedItemId == "(O)458"
                || farmer.ActiveObject.QualifiedItemId == "(O)460"
                || farmer.ActiveObject.QualifiedItemId == "(O)277"
                || farmer.ActiveObject.QualifiedItemId == "(O)808"
                || farmer.ActiveObject.questItem.Value)
                    return;

            //礼物任务
            foreach (var i in farmer.questLog)
            {
                // An open delivery quest for this NPC whose item ID equals the held item's
                // qualified ID gets emote 16 and ends here, before the gift limits are checked.
                if (i.completed.Value) continue;
                if (i is ItemDeliveryQuest item)
                {
                    if (item.target?.Value == npc.Name)
                    {
                        if (item.ItemId?.Value == farmer.ActiveObject.QualifiedItemId)
                        {
                            npc.doEmote(16);
                            return;
                        }
                    }
                }
            }

            if (!CanShowTaste(npc, farmer)) return;

            if (config.requireGiftLog)
            {
                // The gift log is looked up by NPC name and then by the held item's unqualified
                // ItemId. A missing NPC, a missing item or a count of 0 counts as unknown and
                // returns before the NPC waits.
                if (!farmer.giftedItems.TryGetValue(npc.Name, out var dic))
                {
                    ShowUnknownBubble(npc, farmer);
                    return;
                }
                if (!dic.TryGetValue(farmer.ActiveObject.ItemId, out var log))
                {
                    ShowUnknownBubble(npc, farmer);
                    return;
                }
                if (log == 0)
                {
                    ShowUnknownBubble(npc, farmer);
                    return;
                }
            }
            
            var taste = npc.getGiftTasteForThisItem(farmer.ActiveObject);

            //稍微等待
            if (config.waitingTime > 0f)
            {
                // Seconds become milliseconds and are truncated: 0.75 gives 750.
                npc.faceTowardFarmerForPeriod((int)(config.waitingTime * 1000), 4, false, farmer);
            }


            //星露谷茶 需要特殊判定
            if (farmer.ActiveObject.QualifiedItemId == "(O)StardropTea")
            {
                // Forces taste 7 whatever getGiftTasteForThisItem returned.
                taste = 7;
            }


            // Tastes 0 and 7 both show emote 20, 6 shows 12, 2 shows 56, 4 shows 28, and any other
            // value falls back to 32.
            if (taste == 7)
            {
                npc.doEmote(20);
                return;
            }
            switch (taste)
            {
                case 0:
                    npc.doEmote(20);
                    break;
                case 6:
                    npc.doEmote(12);
                    break;
                case 2:
                    npc.doEmote(56);
                    break;
                case 4:
                    npc.doEmote(28);
                    break;
                default:
                    npc.doEmote(32);
                    break;
            }
        }
    }
}
