using StardewValley;
using Object = StardewValley.Object;

namespace Framwork
{
    /// <summary> 送礼事件参数 </summary>
    public class EventArgsGiftGiven
    {
        /// <summary>
        /// Read-only after construction; the internal constructor limits creation to this assembly.
        /// </summary>
        public NPC Npc { get; }
        /// <summary> 礼物 </summary>
        public Object Gift { get; }
        /// <summary> 送礼者 </summary>
        public Farmer Giver { get; }
        internal EventArgsGiftGiven(Farmer giver, NPC npc, Object o)
        {
            Giver = giver;
            Npc = npc;
            Gift = o;
        }
    }

    /// <summary>
    /// npc动作参数
    /// </summary>
    public class EventArgsNPCAction
    {
        /// <summary> Npc </summary>
        public NPC Npc { get; }
        /// <summary> 玩家 </summary>
        public Farmer Who { get; }
        /// <summary> 所在位置 </summary>
        public GameLocation Location { get; }
        /// <summary>
        /// The giver argument fills Who.
        /// </summary>
        internal EventArgsNPCAction(NPC npc, Farmer giver,GameLocation l)
        {
            Who = giver;
            Npc = npc;
            Location = l;
        }
    }

    /// <summary> 工具索引改变 </summary>
    public class EventArgsToolIndexChange
    {
        /// <summary> 工具索引改变 </summary>
        public int index { get; }
        /// <summary>
        /// Carries the new index only; handlers read the held item from the player themselves.
        /// </summary>
        internal EventArgsToolIndexChange(int index)
        {
            this.index = index;
        }
    }
}
