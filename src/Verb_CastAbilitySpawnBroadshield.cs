/*
 * Ability verb that spawns a GuardianShieldUnit at the caster's own cell, ignoring the chosen
 * target, then starts the ability cooldown and reports success.
 */
using RimWorld;
using Verse;

namespace ProtossMech
{
    public class Verb_CastAbilitySpawnBroadshield : Verb_CastAbility
    {
        protected override bool TryCastShot()
        {
            Pawn caster = this.CasterPawn;
            Map map = caster.Map;

            GenSpawn.Spawn(ThingDef.Named("GuardianShieldUnit"), caster.Position, map);
            
            int cd = ability.def.cooldownTicksRange.RandomInRange;
            ability.StartCooldown(cd);
            return true;
        }
    }
}
