/*
 * Calls RestoreShield on the caster's own ProtossMechShield comp when the ability fires. The
 * chosen target is never consulted, and a caster without that comp is left unchanged.
 */
using Verse;
using RimWorld;

namespace ProtossMech;

/// <summary>
/// 一个能力效果，用于为施法者（或目标）恢复ProtossMech护盾。
/// </summary>
public class CompAbilityEffect_RestoreShield : CompAbilityEffect
{
    // 这个方法在能力的目标上被执行
    public override void Apply(LocalTargetInfo target, LocalTargetInfo dest)
    {
        base.Apply(target, dest);

        // 通常施法者也是目标
        Pawn pawnToRestore = this.parent.pawn;
        if (pawnToRestore == null) return;

        // 查找护盾组件
        var shieldComp = pawnToRestore.GetComp<ProtossMechShield>();
        if (shieldComp != null)
        {
            // 调用护盾组件的快速恢复方法
            shieldComp.RestoreShield();
        }
    }
}
