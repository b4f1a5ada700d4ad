/*
 * Every tick, moves its parent onto the cell of the pawn that stood on the parent's cell when the
 * parent spawned. That pawn is chosen only at spawn. While it is despawned, the parent stays where
 * it is until that same pawn is spawned again.
 */
using Verse;

namespace ProtossMech;

/// <summary>
/// 一个让Thing（通常是建筑或雷达）自动跟随其所在格子上另一个Pawn位置的组件。
/// </summary>
public class CompFollowPawn : ThingComp
{
    private Pawn trackedPawn;

    /// <summary>
    /// 在组件生成后，尝试立即寻找其所在格子上的Pawn。
    /// </summary>
    public override void PostSpawnSetup(bool respawningAfterLoad)
    {
        base.PostSpawnSetup(respawningAfterLoad);
        // 在生成后的第一帧寻找Pawn，确保父对象（雷达）已完全生成到地图上。
        Pawn firstPawn = parent.Position.GetFirstPawn(parent.Map);
        if (firstPawn is not null) trackedPawn = firstPawn;
    }

    /// <summary>
    /// 每一帧都检查并更新位置。
    /// </summary>
    public override void CompTick()
    {
        base.CompTick();

        // 如果我们还没找到要跟踪的Pawn，就什么也不做。
        if (trackedPawn is not { Spawned: true })
        {
            return;
        }

        // 检查雷达的位置是否与Pawn的位置不同
        if (parent.Position != trackedPawn.Position)
        {
            // 只有在不同时才更新位置
            parent.Position = trackedPawn.Position;
        }
    }
}
