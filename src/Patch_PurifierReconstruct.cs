/*
 * Turns a pawn's death into a reconstruction when its PurifierReconstruct comp is off cooldown:
 * the Kill prefix restores health, adds the configured hediff, starts the cooldown and skips Kill;
 * otherwise Kill runs normally.
 */
using Verse;
using HarmonyLib;

namespace ProtossMech
{

    // 复生
    [HarmonyPatch(typeof(Pawn), nameof(Pawn.Kill))]
    public static class Patch_PurifierReconstruct
    {
        static bool Prefix(Pawn __instance, DamageInfo? dinfo, Hediff exactCulprit)
        {
            var comp = __instance.AllComps?.Find(c => c is PurifierReconstruct)
                       as PurifierReconstruct;
            if (comp == null || !comp.CanReviveNow()) return true; // 冷却中或没组件，照常死亡
            // 触发复生：补满HP、加hediff、记录冷却时间
            __instance.health.Reset();
            HediffDef def = HediffDef.Named(comp.Props.reconstructHediff);
            if (def != null)
                __instance.health.AddHediff(HediffMaker.MakeHediff(def, __instance));
            comp.RecordRevival();
            return false; // 阻止Kill继续执行（不然会死！）
        }
    }
}
