/*
 * Lets a mech carrying this comp ignore the mechanitor command-range limit. A Harmony prefix on
 * MechanitorUtility.InMechanitorCommandRange returns true for any mech with the comp and skips the
 * original check, so the target position is never looked at.
 */
using Verse;
using HarmonyLib;
using UnityEngine;
using RimWorld;

namespace ProtossMech
{
    // 允许指挥范围之外操纵
    public class CompProperties_IgnoreMechanitorCommandRange : CompProperties
    {
        public CompProperties_IgnoreMechanitorCommandRange()
        {
            compClass = typeof(Comp_IgnoreMechanitorCommandRange);
        }
    }
    // 组件类
    public class Comp_IgnoreMechanitorCommandRange : ThingComp
    {
        public override void Initialize(CompProperties props)
        {
            base.Initialize(props);
        }

        // 辅助属性：外部可通过此属性判断是否忽略距离
        public bool ShouldIgnoreRange => true;
    }

    [HarmonyPatch(typeof(MechanitorUtility), "InMechanitorCommandRange")]
    public static class Patch_InMechanitorCommandRange
    {
        public static bool Prefix(Pawn mech, LocalTargetInfo target, ref bool __result)
        {
            var comp = mech?.TryGetComp<Comp_IgnoreMechanitorCommandRange>();
            if (comp != null)
            {
                __result = true;
                // Returning false skips the original method, so the forced true becomes the
                // result.
                return false;
            }
            return true;
        }
    }

}
