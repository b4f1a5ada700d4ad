/*
 * Ability verb that adds the hediffs named in the ability def's AbilityExtension_ApplyHediff to
 * pawns. TryCastShot reads the extension and then applies every listed hediff either to each pawn
 * within verb range of the caster or to the single targeted pawn, in the latter case optionally
 * drawing a beam mote from a named projectile def first. TryApplyAllHediffs resolves each name and
 * adds a new hediff, and the cooldown starts only after a successful cast.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

namespace ProtossMech
{
    public class Verb_ApplyHediff : Verb_CastAbility
    {
        protected override bool TryCastShot()
        {
            Pawn caster = this.CasterPawn;
            Map map     = caster.Map;
            var ext     = ability.def
                                .GetModExtension<AbilityExtension_ApplyHediff>();

            // Without the extension or any hediff names, the cast fails before any cooldown is
            // started.
            if (ext == null || ext.hediffDefNames.NullOrEmpty())
            {
                Log.Warning("[ProtossMech] Ability is missing AbilityExtension_ApplyHediff or has no hediffs.");
                return false;
            }

            if (ext.applyToAllInRadius)
            {
                // Pawns in the radius are not filtered by faction or by being the caster.
                var targets = GenRadial
                    .RadialDistinctThingsAround(caster.Position, map, this.verbProps.range, true)
                    .OfType<Pawn>();

                foreach (var p in targets)
                    TryApplyAllHediffs(p, ext.hediffDefNames);
            }
            else
            {
                Pawn pawn = this.currentTarget.Pawn;
                if (pawn == null || pawn.Dead || pawn.health == null)
                    return false;

                // The beam is visual only; a missing def or beamMoteDef logs a warning, but the
                // hediffs are still applied.
                if (!ext.applyToAllInRadius && ext.projectileDefName != null)
                {
                    ThingDef projectileDef = DefDatabase<ThingDef>.GetNamedSilentFail(ext.projectileDefName);
                    if (projectileDef != null && projectileDef.projectile?.beamMoteDef != null)
                    {
                        MoteMaker.MakeInteractionOverlay(
                            projectileDef.projectile.beamMoteDef,
                            caster,
                            pawn,
                            Vector3.zero,
                            Vector3.zero
                        );
                    }
                    else
                    {
                        Log.Warning($"[ProtossMech] ProjectileDef '{ext.projectileDefName}' not found or it lacks a projectile.beamMoteDef.");
                    }
                }

                TryApplyAllHediffs(pawn, ext.hediffDefNames);
            }

            int cdTicks = ability.def.cooldownTicksRange.RandomInRange;
            ability.StartCooldown(cdTicks);
            return true;
        }
        private void TryApplyAllHediffs(Pawn pawn, List<string> hediffDefs)
        {
            // Names are looked up one at a time, so an unknown name is logged and skipped while
            // the rest still apply; each occurrence of a repeated name calls AddHediff again.
            foreach (string defName in hediffDefs)
            {
                HediffDef hediffDef = DefDatabase<HediffDef>.GetNamedSilentFail(defName);
                if (hediffDef != null)
                {
                    pawn.health.AddHediff(
                        HediffMaker.MakeHediff(hediffDef, pawn),
                        null
                    );
                }
                else
                {
                    Log.Warning($"[ProtossMech] HediffDef '{defName}' not found.");
                }
            }
        }
    }
    /// <summary>
    /// Def-side settings for Verb_ApplyHediff: hediffDefNames must be non-empty, applyToAllInRadius
    /// switches to the area path sized by the verb's range, and projectileDefName is only read in
    /// single-target mode.
    /// </summary>
    public class AbilityExtension_ApplyHediff : DefModExtension
    {
        public List<string> hediffDefNames;
        public bool applyToAllInRadius = false;
        public string projectileDefName = null;
    }
}
