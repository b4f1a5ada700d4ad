/*
 * Replaces the draft toggle of purification novas. The extension method tells a nova by its
 * defName. The postfix drops any toggle whose description matches the translated vanilla draft
 * description, then appends its own toggle that drafts and undrafts the pawn for novas of the
 * player faction.
 */
using HarmonyLib;
using RimWorld;
using System.Collections.Generic;
using Verse;

namespace ProtossMech
{
    public static class DraftNovaUtility
    {
        // 判断是否为净化新星（检查 defName 是否为 "PMP_PurificationNova"）
        public static bool IsPurificationNova(this Pawn pawn)
        {
            return pawn.def.defName == "PMP_PurificationNova";
        }
    }

    [HarmonyPatch(typeof(Pawn), nameof(Pawn.GetGizmos))]
    public class Pawn_GetGizmos_Patch
    {
        /// <summary>
        /// 后缀补丁：原方法执行后调用。
        /// 对于满足条件的机械（Purification Nova类），
        /// 删除原有的征召按钮，添加一个新的可用的征召按钮。
        /// </summary>
        public static IEnumerable<Gizmo> Postfix(IEnumerable<Gizmo> __result, Pawn __instance)
        {
            // The postfix is itself an iterator, so it wraps the original sequence and yields the
            // kept gizmos lazily.
            foreach (Gizmo gizmo in __result)
            {
                // 如果该机械满足条件，则移除原有的征召按钮
                if (__instance.IsPurificationNova())
                {
                    Command_Toggle commandToggle = gizmo as Command_Toggle;
                    if (commandToggle != null && commandToggle.defaultDesc == "CommandToggleDraftDesc".Translate())
                    {
                        continue;
                    }
                }
                yield return gizmo;
            }

            // A nova of another faction loses its draft toggle and gets no replacement.
            if (__instance.Faction == Faction.OfPlayer && __instance.IsPurificationNova())
            {
                // 允许操作机械的征召按钮
                Command_Toggle gizmo = new Command_Toggle
                {
                    hotKey = KeyBindingDefOf.Command_ColonistDraft,
                    isActive = (() => __instance.Drafted),
                    toggleAction = (() =>
                    {
                        // A nova may have no draft controller, so one is made on first use.
                        if (__instance.drafter == null)
                        {
                            __instance.drafter = new Pawn_DraftController(__instance);
                        }
                        __instance.drafter.Drafted = !__instance.Drafted;
                        PlayerKnowledgeDatabase.KnowledgeDemonstrated(ConceptDefOf.Drafting, KnowledgeAmount.SpecificInteraction);
                    }),
                    defaultDesc = "CommandToggleDraftDesc".Translate(),
                    icon = TexCommand.Draft,
                    turnOnSound = SoundDefOf.DraftOn,
                    turnOffSound = SoundDefOf.DraftOff,
                    groupKey = 81729172,
                    defaultLabel = (__instance.Drafted ? "CommandUndraftLabel" : "CommandDraftLabel").Translate()
                };
                // A downed nova still sees the button but cannot use it. The shared groupKey lets
                // several selected novas share one button.
                if (__instance.Downed) gizmo.Disable("IsIncapped".Translate(__instance.LabelShort, __instance));
                gizmo.tutorTag = __instance.Drafted ? "Undraft" : "Draft";
                yield return gizmo;
            }
        }
    }
}
