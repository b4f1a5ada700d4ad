/*
 * Binds the restore-shield ability to CompAbilityEffect_RestoreShield. It declares no settings of
 * its own.
 */
using RimWorld;

namespace ProtossMech;

/// <summary>
/// 恢复护盾能力效果的属性定义。
/// </summary>
public class CompProperties_AbilityRestoreShield : CompProperties_AbilityEffect
{
    public CompProperties_AbilityRestoreShield()
    {
        // 将这个属性与对应的逻辑类关联起来
        this.compClass = typeof(CompAbilityEffect_RestoreShield);
    }
}
