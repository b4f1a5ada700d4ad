/*
 * Ability verb that spawns ForceFieldWall things over a 3x3 block centred on the target cell, with
 * a blue dust puff at each placed wall. It skips cells that are off the map or not standable, and
 * cells that already hold an impassable or indestructible thing.
 */
using RimWorld;
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace ProtossMech
{
    public class Verb_CastAbilityPlaceForceFieldWall : Verb_CastAbility
    {
        /// <summary>
        /// Offsets in x and z around the target: for a centre of (10, 10), the offset (-1, -1)
        /// gives cell (9, 9).
        /// </summary>
        private static readonly List<IntVec2> Pattern = new List<IntVec2>
        {
            new IntVec2(-1, -1), new IntVec2(0, -1), new IntVec2(1, -1),
            new IntVec2(-1,  0), new IntVec2(0,  0), new IntVec2(1,  0),
            new IntVec2(-1,  1), new IntVec2(0,  1), new IntVec2(1,  1)
        };

        protected override bool TryCastShot()
        {
            Pawn caster = this.CasterPawn;
            Map map = caster.Map;
            IntVec3 center = currentTarget.Cell;

            foreach (IntVec2 offset in Pattern)
            {
                IntVec3 targetCell = center + new IntVec3(offset.x, 0, offset.z);
                if (!targetCell.InBounds(map) || !targetCell.Standable(map)) continue;

                // Check what's already occupying the cell
                List<Thing> thingsHere = map.thingGrid.ThingsListAt(targetCell);

                // Skip if something impassable or indestructible is already there
                if (thingsHere.Any(t => t.def.passability == Traversability.Impassable || !t.def.destroyable))
                    continue;

                GenSpawn.Spawn(ThingDef.Named("ForceFieldWall"), targetCell, map);
                FleckMaker.ThrowDustPuffThick(targetCell.ToVector3Shifted(), map, Rand.Range(1.5f, 3f), new Color(0.5f, 0.8f, 1.2f, 1f));
            }

            // The cooldown starts even if every cell was skipped and no wall was placed.
            int cd = ability.def.cooldownTicksRange.RandomInRange;
            ability.StartCooldown(cd);

            return true;
        }
    }
}
