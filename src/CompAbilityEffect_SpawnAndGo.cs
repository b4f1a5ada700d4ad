/*
 * Ability effect that generates a pawn of the PawnKindDef named in CompProperties_SpawnAndGo. The
 * pawn belongs to the caster's faction, is spawned on the caster's cell, drafted, and ordered to
 * walk to the ability's target. A missing caster, an empty def name, an unknown def or a failed
 * generation each logs an error and stops the effect. Nothing is spawned in any of those cases.
 */
using RimWorld;
using RimWorld.Planet;
using Verse;
using Verse.AI;

namespace ProtossMech;

public class CompAbilityEffect_SpawnAndGo : CompAbilityEffect
{
    // 获取当前组件的属性
    public new CompProperties_SpawnAndGo Props => (CompProperties_SpawnAndGo)this.props;

    public override void Apply(LocalTargetInfo target, LocalTargetInfo dest)
    {
        base.Apply(target, dest);

        Pawn caster = this.parent.pawn;
        if (caster == null)
        {
            Log.Error("CompAbilityEffect_SpawnAndGo: Caster is null.");
            return;
        }

        string pawnKindDefName = Props.pawnDefToSpawn;
        if (pawnKindDefName.NullOrEmpty())
        {
            Log.Error("CompAbilityEffect_SpawnAndGo: pawnDefToSpawn is not defined in XML.");
            return;
        }

        // The false argument makes a missing def return null instead of raising its own error, so
        // the check below can report the name that failed.
        var pawnKindDef = DefDatabase<PawnKindDef>.GetNamed(pawnKindDefName, false);
        if (pawnKindDef == null)
        {
            Log.Error($"CompAbilityEffect_SpawnAndGo: Could not find PawnKindDef named '{pawnKindDefName}'.");
            return;
        }

        // 使用 PawnGenerationRequest 来定义Pawn应该如何生成
        PawnGenerationRequest request = new PawnGenerationRequest(
            pawnKindDef,
            caster.Faction,
            PawnGenerationContext.NonPlayer,
            (PlanetTile)(-1), // 对于玩家阵营的Pawn，tile可以为-1
            true,
            false,
            false,
            true,
            true,
            1f,
            false,
            true,
            false,
            true,
            true,
            false,
            false,
            false,
            false,
            0f,
            0f,
            null,
            1f,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            false,
            false,
            false,
            false,
            null,
            null,
            null,
            null,
            null,
            0f,
            DevelopmentalStage.Adult, // 确保它是成年人
            null,
            null,
            null,
            false,
            false,
            false,
            -1,
            0,
            false);

        // 生成Pawn
        Pawn spawnedPawn = PawnGenerator.GeneratePawn(request);
        if (spawnedPawn == null)
        {
            Log.Error("CompAbilityEffect_SpawnAndGo: Failed to generate pawn.");
            return;
        }

        // 在施法者位置生成Pawn
        GenSpawn.Spawn(spawnedPawn, caster.Position, caster.Map);

        // 让新生成的Pawn征召
        if (spawnedPawn.drafter != null)
        {
            // A pawn with no drafter stays undrafted but still receives the move order below.
            spawnedPawn.drafter.Drafted = true;
        }

        // 命令该Pawn移动到目标
        Job job = JobMaker.MakeJob(JobDefOf.Goto, target);
        // The Goto job goes through the ordered-job path, and the target can be a cell or a thing.
        // The new pawn walks there from the caster's cell.
        spawnedPawn.jobs.TryTakeOrderedJob(job, JobTag.Misc);
    }
}
