/*
 * While a pawn's ProtossMechShield has energy, this prefix on the four-argument
 * Pawn_HealthTracker.AddHediff overload lets a hediff through only if IsHediffAllowed approves its
 * def.
 */
using System;
using Verse;
using HarmonyLib;

namespace ProtossMech
{
    // 护盾有能量时，只允许白名单内的Hediff
    [HarmonyPatch(typeof(Pawn_HealthTracker))]
    [HarmonyPatch("AddHediff")]
    [HarmonyPatch(new Type[] { typeof(Hediff), typeof(BodyPartRecord), typeof(DamageInfo?), typeof(DamageWorker.DamageResult) })]
    public static class Patch_Shield_BlockHediff
    {
        static bool Prefix(Pawn_HealthTracker __instance, Hediff hediff)
        {
            if (hediff == null || __instance == null) return true;

            Pawn pawn = Traverse.Create(__instance).Field("pawn").GetValue<Pawn>();
            if (pawn == null) return true;

            var shield = pawn.GetComp<ProtossMechShield>();
            if (shield != null && shield.Energy > 0f)
            {
                // A hediff without a def is dropped while the shield is up.
                return hediff.def != null && shield.IsHediffAllowed(hediff.def);
            }
            return true;
        }
    }
}
