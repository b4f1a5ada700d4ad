/*
 * Ability verb that turns each Pylon on the caster's map that belongs to the caster's faction into
 * a Pylon_OverCharged. It destroys each pylon and spawns the replacement at the same cell and
 * rotation with the same faction, then reports the count in a message.
 */
using RimWorld;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace ProtossMech
{
    public class Verb_CastAbilityOverchargeAllPylons : Verb_CastAbility
    {
        protected override bool TryCastShot()
        {
            Pawn caster = this.CasterPawn;
            Map map = caster.Map;
            Faction faction = caster.Faction;

            ThingDef pylonDef = ThingDef.Named("Pylon");
            ThingDef overchargedDef = ThingDef.Named("Pylon_OverCharged");

            // Copied to a list because destroying pylons inside the loop changes the map's lister.
            List<Thing> pylons = map.listerThings.ThingsOfDef(pylonDef).ToList();
            int count = 0;

            foreach (Thing t in pylons)
            {
                if (t.Faction != faction) continue;

                IntVec3 pos = t.Position;
                Rot4 rot = t.Rotation;

                t.Destroy(DestroyMode.Vanish);

                Thing overcharged = ThingMaker.MakeThing(overchargedDef);
                overcharged.SetFaction(faction);
                GenSpawn.Spawn(overcharged, pos, map, rot);
                count++;
            }

            if (count > 0)
                Messages.Message($"Overcharged {count} Pylons!", MessageTypeDefOf.PositiveEvent, false);
            else
                Messages.Message("No eligible Pylons found to overcharge.", MessageTypeDefOf.RejectInput, false);

            // The cooldown starts and the cast succeeds even when no pylon was found.
            int cd = ability.def.cooldownTicksRange.RandomInRange;
            ability.StartCooldown(cd);
            return true;
        }

        public override bool Available()
        {
            return base.Available();
        }
    }
}
