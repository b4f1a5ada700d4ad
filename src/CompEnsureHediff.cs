/*
 * Keeps a configured hediff on a living pawn. CompProperties_EnsureHediff supplies the hediff and
 * the check interval. CompEnsureHediff counts ticks down, and each time the count runs out it adds
 * the hediff if the pawn no longer has it.
 */
using Verse;

namespace ProtossMech;

/// <summary>
/// 一个用于确保Pawn始终携带指定Hediff的组件。
/// </summary>
public class CompProperties_EnsureHediff : CompProperties
{
    public HediffDef hediffDef; // 要确保的Hediff
    public int checkInterval = 120; // 每多少Tick检查一次，120Tick约为2秒

    public CompProperties_EnsureHediff()
    {
        compClass = typeof(CompEnsureHediff);
    }
}

/// <summary>
/// Ensure hediff组件逻辑。
/// </summary>
public class CompEnsureHediff : ThingComp
{
    private int ticksUntilCheck;

    public CompProperties_EnsureHediff Props => (CompProperties_EnsureHediff)props;

    // 直接从父级提取 Pawn
    private Pawn Pawn => parent as Pawn;

    public override void PostSpawnSetup(bool respawningAfterLoad)
    {
        base.PostSpawnSetup(respawningAfterLoad);
        // 将初始检查时间设置为与间隔相同，避免加载时密集的游戏状态调整
        ticksUntilCheck = Props.checkInterval;
    }

    public override void CompTick()
    {
        base.CompTick();

        if (Pawn == null || Pawn.Dead)
        {
            return;
        }

        // Counting only happens while the pawn is alive. With the default of 120, the first check
        // runs 120 ticks after spawning and then every 120 ticks. An interval of 0 or less makes
        // the check run on every tick.
        ticksUntilCheck--;
        if (ticksUntilCheck <= 0)
        {
            TryApplyHediff();
            ticksUntilCheck = Props.checkInterval;
        }
    }

    private void TryApplyHediff()
    {
        if (Props.hediffDef == null)
        {
            Log.ErrorOnce($"CompEnsureHediff on {Pawn.def.defName} has null hediffDef in props.", this.parent.thingIDNumber ^ 1999);
            return;
        }

        // 检查Pawn是否已经拥有该Hediff
        if (!Pawn.health.hediffSet.HasHediff(Props.hediffDef))
        {
            // 如果没有，则创建并添加
            Hediff hediff = HediffMaker.MakeHediff(Props.hediffDef, Pawn);
            Pawn.health.AddHediff(hediff);
        }
    }
}
