/*
 * Hitscan weapon verb that deals its damage directly when warmup finishes instead of firing a
 * projectile. WarmupComplete takes the damage def from the equipment's CompDamageConfig or from
 * AntiArmorShock, scales the amount by the target pawn's sharp armor, and applies it at once.
 * TryCastShot only reports whether the target is still on the caster's map, and the burst size
 * comes straight from the verb properties.
 */
using UnityEngine;
using Verse;
using RimWorld;

namespace ProtossMech
{
    public class Verb_AntiArmor : Verb
    {
        /// <summary>
        /// Equipment without the comp, or whose comp has no damage def set, falls back to the named
        /// def.
        /// </summary>
        private DamageDef GetConfiguredDamageDef()
        {
            if (EquipmentSource != null)
            {
                var comp = EquipmentSource.GetComp<CompDamageConfig>();
                if (comp?.ConfiguredDamage != null)
                    return comp.ConfiguredDamage;
            }

            return DefDatabase<DamageDef>.GetNamed("AntiArmorShock"); // fallback
        }

        public override void WarmupComplete()
        {
            base.WarmupComplete();

            var damageDef = GetConfiguredDamageDef();

            if (currentTarget.Thing is Pawn pawn)
            {
                // Sums the sharp armor of each worn apparel piece plus the race's base sharp armor
                // stat; a missing apparel tracker or stat entry adds zero.
                float totalArmor = 0f;

                // 1. Worn armor values
                if (pawn.apparel?.WornApparel != null)
                {
                    foreach (var apparel in pawn.apparel.WornApparel)
                    {
                        totalArmor += apparel.GetStatValue(StatDefOf.ArmorRating_Sharp);
                    }
                }

                // 2. Race-base sharp armor
                float raceArmor = pawn.def?.statBases?.FirstOrDefault(s => s.stat == StatDefOf.ArmorRating_Sharp)?.value ?? 0f;
                totalArmor += raceArmor;

                // 3. Log scale and map to damage
                float scale = Mathf.Log(1f + totalArmor, 2f);
                // Damage grows with log base 2 of one plus armor: 0 armor gives 20, 1 gives 40 and
                // 3 gives 60, so each doubling of (armor + 1) adds a fixed 20.
                float damageAmount = 20f + 20f * scale;

                // 4. Inflict the Damage
                var dInfo = new DamageInfo(
                    damageDef,
                    damageAmount,
                    0f,
                    CasterPawn?.Rotation.AsAngle ?? 0f,
                    Caster,
                    null,
                    EquipmentSource?.def,
                    DamageInfo.SourceCategory.ThingOrUnknown,
                    null,
                    true,
                    true
                );
                pawn.TakeDamage(dInfo);
            }
            else if (currentTarget.Thing != null)
            {
                // Non-pawn things take a flat 40, the same as a pawn whose total armor is 1.
                var dInfo = new DamageInfo(
                    damageDef,
                    40f,
                    0f,
                    CasterPawn?.Rotation.AsAngle ?? 0f,
                    Caster,
                    null,
                    EquipmentSource?.def,
                    DamageInfo.SourceCategory.ThingOrUnknown,
                    null,
                    true,
                    true
                );
                currentTarget.Thing.TakeDamage(dInfo);
            }

            // 5. Record shots fired
            if (CasterIsPawn)
            {
                CasterPawn.records?.Increment(RecordDefOf.ShotsFired);
            }
        }

        // Disable projectile spawn, we handle hitscan
        protected override bool TryCastShot()
        {
            // Fails only when the target thing is on another map; a target with no thing always
            // succeeds.
            if (currentTarget.HasThing && currentTarget.Thing.Map != caster.Map)
                return false;

            return true;
        }

        protected override int ShotsPerBurst => verbProps.burstShotCount;
    }
}
