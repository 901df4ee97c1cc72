/*
 * Queues game UI actions (NPC dialogue, object dialogue, global messages, head text, question
 * dialogues and plain callbacks) and plays them one at a time. The Add methods only enqueue.
 * Update dequeues and plays a single entry, and only while no menu is open and the player can
 * move, so an open dialogue holds back the rest of the queue until it closes. The queue is static
 * and shared by all callers.
 */
using StardewValley.Menus;
using StardewValley;
using StardewValley.Characters;
using static StardewValley.Menus.CharacterCustomization;

namespace Framwork
{
    /// <summary>
    /// 对话事件
    /// </summary>
    public static class DialogueEvent
    {
        /// <summary>
        /// 事件
        /// </summary>
        static Queue<E> events = new Queue<E>();
        /// <summary>
        /// 事件
        /// </summary>
        internal interface E
        {
            /// <summary>
            /// The default body does nothing, and each event class supplies its own public Play,
            /// which the queue calls through this interface.
            /// </summary>
            public void Play()
            { }
        }
        /// <summary>
        /// 对话
        /// </summary>
        internal class E_Dialogue : E
        {
            public NPC npc = null!;
            public string msg = null!;
            public void Play()
            {
                Game1.DrawDialogue(new Dialogue(npc, "", msg));
            }
        }
        /// <summary>
        /// 对话
        /// </summary>
        internal class E_ObjectDialogue : E
        {
            public string msg = null!;
            public void Play()
            {
                Game1.drawObjectDialogue(msg);
            }
        }
        /// <summary>
        /// 全局消息
        /// </summary>
        internal class E_GlobalMessage : E
        {
            public string msg = null!;
            public void Play()
            {
                Game1.showGlobalMessage(msg);
            }
        }
        /// <summary>
        /// 气泡
        /// </summary>
        internal class E_Bubble : E
        {
            public NPC npc = null!;
            public string msg = null!;
            public void Play()
            {
                npc.showTextAboveHead(msg);
            }
        }
        /// <summary>
        /// 问题
        /// </summary>
        internal class P_Question : E
        {
            public NPC npc = null!;
            public string msg = null!;
            public Dictionary<string, string> options = new Dictionary<string, string>();
            public Action<NPC,string>? callback;
            public void Play()
            {
                // Each option's key becomes the Response key reported back on selection, and its
                // value the text shown. The question is created in the current location with this
                // NPC passed along.
                List<Response> list = new List<Response>();
                foreach (var i in options)
                    list.Add(new Response(i.Key, i.Value));
                Game1.currentLocation.createQuestionDialogue(msg, list.ToArray(), Callback, npc);
            }

            /// <summary>
            /// The game reports the chosen key with the answering farmer, and the farmer is dropped
            /// in favour of the stored NPC.
            /// </summary>
            void Callback(Farmer farmer, string answerKey)
            {
                callback?.Invoke(npc, answerKey);
            }
        }

        /// <summary>
        /// 动作
        /// </summary>
        internal class P_Action : E
        {
            public Action action = null!;
            public void Play()
            {
                action?.Invoke();
            }
        }
        /// <summary>
        /// 更新
        /// </summary>
        public static bool Update()
        {
            // Returns true only when an entry was played, and Processing uses this to skip its NPC
            // check on that tick. An open menu or a player who cannot move leaves the queue
            // untouched.
            if (Game1.activeClickableMenu != null)
                return false;
            if (!Game1.player.CanMove)
                return false;
            if (events.Count != 0)
            {
                events.Dequeue().Play();
                return true;
            }
            return false;
        }
        /// <summary>
        /// 添加对话
        /// </summary>
        public static void AddDialogue(NPC npc,string msg)
        {
            var v = new E_Dialogue();
            v.npc = npc;
            v.msg = msg;
            events.Enqueue(v);
        }

        /// <summary>
        /// 添加对话
        /// </summary>
        public static void AddObjectDialogue(string msg)
        {
            var v = new E_ObjectDialogue();
            v.msg = msg;
            events.Enqueue(v);
        }

        /// <summary>
        /// 添加气泡
        /// </summary>
        public static void AddBubble(NPC npc, string msg)
        {
            var v = new E_Bubble();
            v.npc = npc;
            v.msg = msg;
            events.Enqueue(v);
        }

        /// <summary>
        /// 添加全局消息
        /// </summary>
        public static void AddGlobalMessage(string msg)
        {
            var v = new E_GlobalMessage();
            v.msg = msg;
            events.Enqueue(v);
        }

        /// <summary>
        /// 添加问题
        /// </summary>
        public static void AddQuestion(NPC npc, string msg, Dictionary<string, string> options, Action<NPC, string> callback)
        {
            var v = new P_Question();
            v.npc = npc;
            v.msg = msg;
            // Stores the caller's dictionary itself, so changes made to it before the question
            // plays appear in the question.
            v.options = options;
            v.callback = callback;
            events.Enqueue(v);
        }
        /// <summary>
        /// 添加事件
        /// </summary>
        public static void AddAction(Action action)
        {
            var v = new P_Action();
            v.action = action;
            events.Enqueue(v);
        }
    }
}
