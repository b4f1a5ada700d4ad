/*
 * Holds the PawnKindDef defName that CompAbilityEffect_SpawnAndGo looks up each time the ability
 * fires.
 */
using RimWorld;

namespace ProtossMech;

public class CompProperties_SpawnAndGo : CompProperties_AbilityEffect
{
    // 用于存储要生成的Pawn定义的名称
    public string pawnDefToSpawn;

    public CompProperties_SpawnAndGo()
    {
        this.compClass = typeof(CompAbilityEffect_SpawnAndGo);
    }
}
