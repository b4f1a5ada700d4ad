/*
 * A mote that stays drawn on its parent pawn, turns by its rotation rate each tick, and destroys
 * itself once that pawn is gone, dead or unspawned.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace ProtossMech
{
    public class Mote_DisruptorFrame : Mote
    {
        public Pawn parentPawn;

        /// <summary>
        /// 如果 parentPawn 存在则跟随其移动，否则正常。
        /// </summary>
        public override Vector3 DrawPos
        {
            get
            {
                // Without a parent it falls back to the mote's own position.
                return parentPawn?.DrawPos ?? base.DrawPos;
            }
        }

        protected override void Tick()
        {
            base.Tick();

            // 如果父Pawn没有被正确spawn生成，自销毁。
            if (parentPawn == null || parentPawn.Destroyed || !parentPawn.Spawned || parentPawn.Dead)
            {
                this.Destroy();
            }
            else
            {
                exactRotation += rotationRate;
            }
        }
    }
}
