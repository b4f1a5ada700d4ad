/*
 * Ability verb that places one building, named by the ability's AbilityExtension_PlaceBuilding, on
 * the target cell for the caster's faction. TryCastShot checks range, bounds, standability,
 * terrain and blocking things in turn. The first check that fails shows a reject message and ends
 * the cast with no cooldown; otherwise the building spawns with a dust puff.
 */
using RimWorld;
using Verse;
using UnityEngine;

namespace ProtossMech
{
    public class Verb_CastAbilityPlaceSingleBuilding : Verb_CastAbility
    {
        /// <summary>
        /// Read from the def each time it is used; it is null when the extension is absent.
        /// </summary>
        public string DefToPlace => ability.def.GetModExtension<AbilityExtension_PlaceBuilding>()?.def;

        protected override bool TryCastShot()
        {
            Pawn caster = this.CasterPawn;
            Map map = caster.Map;
            IntVec3 center = currentTarget.Cell;

            // Straight-line distance from the caster: with range 10, a target 10.5 cells away is
            // rejected.
            if (caster.Position.DistanceTo(center) > verbProps.range)
            {
                Messages.Message("Target out of range.", MessageTypeDefOf.RejectInput, false);
                return false;
            }

            if (!center.InBounds(map) || !center.Standable(map) || !GenConstruct.CanBuildOnTerrain(ThingDef.Named(DefToPlace), center, map, Rot4.North))
            {
                Messages.Message("Invalid target location.", MessageTypeDefOf.RejectInput, false);
                return false;
            }

            // Any impassable or indestructible thing on the cell blocks placement outright,
            // whereas the wall verb only skips such cells.
            foreach (var t in map.thingGrid.ThingsListAt(center))
            {
                if (t.def.passability == Traversability.Impassable || !t.def.destroyable)
                {
                    Messages.Message("Blocked by existing object.", MessageTypeDefOf.RejectInput, false);
                    return false;
                }
            }

            var building = ThingMaker.MakeThing(ThingDef.Named(DefToPlace));

            building.SetFaction(this.CasterPawn.Faction);
            GenSpawn.Spawn(building, center, map);
            FleckMaker.ThrowDustPuffThick(center.ToVector3Shifted(), map, Rand.Range(1.5f, 3f), new Color(0.5f, 0.8f, 1.2f, 1f));

            ability.StartCooldown(ability.def.cooldownTicksRange.RandomInRange);
            return true;
        }
        public override bool Available()
        {
            return base.Available();
        }
    }
    public class AbilityExtension_PlaceBuilding : DefModExtension
    {
        public string def;
    }
}
