/*
 * Blocks every mental state for pawns with CompImmuneToMentalBreak. The prefix reads the handler's
 * private pawn field by reflection, notifies the comp, and returns false, so TryStartMentalState
 * is skipped and its result stays false.
 */
using HarmonyLib;
using RimWorld;
using Verse;
using Verse.AI;

namespace ProtossMech
{
    // 免疫精神崩溃
    [HarmonyPatch(typeof(MentalStateHandler), "TryStartMentalState")]
    public static class Patch_MentalStateHandler_TryStartMentalState
    {
        [HarmonyPrefix]
        public static bool Prefix(MentalStateHandler __instance)
        {
            Pawn pawn = (Pawn)AccessTools.Field(typeof(MentalStateHandler), "pawn").GetValue(__instance);
            if (pawn == null) return true;

            var comp = pawn.GetComp<CompImmuneToMentalBreak>();
            if (comp != null)
            {
                comp.Notify_MentalBreakResisted();
                return false;
            }
            return true;
        }
    }
}
