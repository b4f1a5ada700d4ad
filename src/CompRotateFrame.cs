/*
 * Keeps one Mote_DisruptorFrame on a pawn's cell, made from the props' mote def and given their
 * scale, rotation rate and the pawn as its owner. While spawned, the comp checks every tick and
 * spawns a new mote whenever none exists or the last one was destroyed. It destroys the mote when
 * the pawn despawns.
 */
using Verse;
using RimWorld;

namespace ProtossMech;

public class CompProperties_RotateFrame : CompProperties
{
    public ThingDef moteDef;
    public float rotationRate = -1f;
    public float scale = 1f; // Mote的缩放比例属性

    public CompProperties_RotateFrame()
    {
        compClass = typeof(CompRotateFrame);
    }
}

public class CompRotateFrame : ThingComp
{
    private Mote_DisruptorFrame activeMote;
    public new CompProperties_RotateFrame Props => (CompProperties_RotateFrame)props;

    public override void PostSpawnSetup(bool respawningAfterLoad)
    {
        base.PostSpawnSetup(respawningAfterLoad);
        EnsureMoteIsSpawned();
    }

    public override void CompTick()
    {
        base.CompTick();

        // 我们需要先确认父对象是否已生成，以防止在没有地图的情况下生成 Mote
        if (parent.Spawned)
        {
            EnsureMoteIsSpawned();
        }
    }

    private void EnsureMoteIsSpawned()
    {
        // 检查 activeMote 是否已被销毁
        if (activeMote == null || activeMote.Destroyed)
        {
            SpawnMote();
        }
    }

    public override void PostDeSpawn(Map map, DestroyMode mode = DestroyMode.Vanish)
    {
        base.PostDeSpawn(map, mode);
        if (activeMote != null && !activeMote.Destroyed)
        {
            activeMote.Destroy();
        }

        // Clearing the reference makes the next spawn create a fresh mote.
        activeMote = null;
    }

    private void SpawnMote()
    {
        // A non-pawn parent or a missing moteDef spawns nothing, and the check repeats each tick.
        if (Props.moteDef == null ||
            parent is not Pawn parentPawn) return;

        // 直接创建 Mote 实例
        activeMote = (Mote_DisruptorFrame)ThingMaker.MakeThing(Props.moteDef);

        // 配置 Mote 的属性
        activeMote.Scale = Props.scale;
        activeMote.rotationRate = Props.rotationRate;
        activeMote.parentPawn = parentPawn; // 将父对象 Pawn 引用传递给 Mote

        // 直接生成 Mote 实例
        GenSpawn.Spawn(activeMote, parent.Position, parent.Map);
    }
}
