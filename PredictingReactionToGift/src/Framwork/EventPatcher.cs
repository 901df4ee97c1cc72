/*
 * Turns game actions into static C# callbacks by patching game methods with Harmony when an
 * instance is constructed. Gifts and NPC interaction checks are reported after they run,
 * interaction checks are also reported before, and changes to the farmer's current tool index are
 * reported after the setter. Each patch handler wraps the game's arguments in an event-args object
 * and invokes the matching static delegate, which does nothing while no subscriber is attached.
 */
using HarmonyLib;
using StardewValley;
using System;
using System.Reflection;

namespace Framwork
{
    public class EventPatcher
    {
        /// <summary>
        /// Static, so every subscriber is shared across all EventPatcher instances; the patches are
        /// applied once per constructed instance.
        /// </summary>
        public static Action<EventArgsGiftGiven> onAfterGiftGiven;
        public static Action<EventArgsNPCAction> onAfterNPCAction;
        public static Action<EventArgsNPCAction> onPreNPCAction;
        public static Action<EventArgsToolIndexChange> onAfterToolIndexChange;

        public EventPatcher(string modID)
        {
            // The Harmony ID is the modID passed in.
            Harmony harmony = new Harmony(modID); //assume it's unique lol
            // RequireMethod throws if a target cannot be found, so the constructor fails rather
            // than skipping a patch.
            harmony.Patch(original: RequireMethod<NPC>(nameof(NPC.receiveGift)),
                          postfix: GetHarmonyMethod(nameof(After_ReceiveGift)));
            harmony.Patch(original: RequireMethod<NPC>(nameof(NPC.checkAction)),
                          postfix: GetHarmonyMethod(nameof(After_NPCAction)));
            // checkAction gets both a prefix and a postfix, so subscribers can act before and
            // after the same interaction.
            harmony.Patch(original: RequireMethod<NPC>(nameof(NPC.checkAction)),
                          prefix: GetHarmonyMethod(nameof(Pre_NPCAction)));
            // Patches the property setter by its compiled name, matching the single int parameter.
            harmony.Patch(original: RequireMethod<Farmer>("set_CurrentToolIndex", new Type[] { typeof(int) }),
                          postfix: GetHarmonyMethod(nameof(After_IndexChange)));
        }

        /// <summary>
        /// Harmony fills these parameters by name: __instance is the NPC receiving the gift, o is
        /// the gifted object and giver is the farmer.
        /// </summary>
        private static void After_ReceiveGift(NPC __instance, StardewValley.Object o, Farmer giver, bool updateGiftLimitInfo = true, float friendshipChangeMultiplier = 1.0f, bool showResponse = true)
        {
            onAfterGiftGiven?.Invoke(new EventArgsGiftGiven(giver, __instance, o));
        }

        private static void After_NPCAction(NPC __instance, Farmer who, GameLocation l)
        {
            onAfterNPCAction?.Invoke(new EventArgsNPCAction(__instance, who, l));
        }

        private static void Pre_NPCAction(NPC __instance, Farmer who, GameLocation l)
        {
            onPreNPCAction?.Invoke(new EventArgsNPCAction(__instance, who, l));
        }

        /// <summary>
        /// value is the new index given to the setter; -1 is filtered out, so subscribers only see
        /// other index values.
        /// </summary>
        private static void After_IndexChange(int value)
        {
            if(value != -1) onAfterToolIndexChange?.Invoke(new EventArgsToolIndexChange(value));
        }

        /// <summary>
        /// Looks the method up on TTarget with optional parameter and generic type lists to pick an
        /// overload, and throws InvalidOperationException when nothing matches.
        /// </summary>
        private MethodInfo RequireMethod<TTarget>(string name, Type[] parameters = null, Type[] generics = null)
        {
            return AccessTools.Method(typeof(TTarget), name, parameters, generics)
                ?? throw new InvalidOperationException($"Can't find method {name} to patch.");
        }

        /// <summary>Get a Harmony patch method from this class.</summary>
        /// <param name="name">The unqualified method name.</param>
        /// <param name="priority">The <see cref="HarmonyMethod.priority"/> value, or <c>null</c> for the default value.</param>
        /// <param name="before">The <see cref="P:HarmonyLib.HarmonyMethod.before" /> values, or <c>null</c> for none.</param>
        /// <param name="after">The <see cref="P:HarmonyLib.HarmonyMethod.after" /> values, or <c>null</c> for none.</param>
        private HarmonyMethod GetHarmonyMethod(string name, int? priority = null, string before = null, string after = null)
        {
            // The patch method is looked up by name on the runtime type of this instance.
            HarmonyMethod method = new HarmonyMethod(
                AccessTools.Method(this.GetType(), name)
                ?? throw new InvalidOperationException($"Can't find patcher method {name}.")
            );

            if (priority.HasValue)
                method.priority = priority.Value;
            if (before != null)
                method.before = new string[] { before };
            if (after != null)
                method.after = new string[] { after };

            return method;
        }
    }
}
