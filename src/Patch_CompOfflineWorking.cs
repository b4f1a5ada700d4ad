/*
 * Lets mechs carrying CompOfflineWorking act without a mechanitor. Three Harmony patches always
 * allow drafting them, skip the overseer-disconnect handling, and show the draft gizmo for colony
 * mechs that would otherwise lack it.
 */
using RimWorld;
using Verse;
using HarmonyLib;

namespace ProtossMech
{
    [HarmonyPatch(typeof(MechanitorUtility), nameof(MechanitorUtility.CanDraftMech))]
    public static class Patch_OfflineDrafting
    {
        public static bool Prefix(Pawn mech, ref AcceptanceReport __result)
        {
            var comp = mech.TryGetComp<CompOfflineWorking>();
            if (comp != null)
            {
                __result = AcceptanceReport.WasAccepted;
                return false; 
            }
            return true; 
        }
    }

    [HarmonyPatch(typeof(CompOverseerSubject), "Notify_DisconnectedFromOverseer")]
    public static class Patch_OfflineWorking
    {
        public static bool Prefix(CompOverseerSubject __instance)
        {
            Pawn mech = __instance.Parent;


            if (mech.TryGetComp<CompOfflineWorking>() != null)
            {
                // 手动重置计时器，防止累加进 duplicateFeralConversionChance
                AccessTools.Field(typeof(CompOverseerSubject), "delayUntilFeralCheck").SetValue(__instance, __instance.Props.delayUntilFeralCheck);
                return false;
            }

            return true;
        }
    }

    [HarmonyPatch(typeof(Pawn_DraftController), "get_ShowDraftGizmo")]
    public static class Patch_PMPShowDraftGizmoOffline
    {
        public static void Postfix(Pawn_DraftController __instance, ref bool __result)
        {
            // A gizmo that is already shown is left alone; only a false result can be turned true.
            if (__result) return;

            Pawn mech = __instance.pawn;


            if (mech.IsColonyMech && mech.TryGetComp<CompOfflineWorking>() != null)
            {
                __result = true;
            }
        }
    }
}
