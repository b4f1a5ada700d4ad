// Stand-in for the host game: verbs (warmup, bursts, range), equipment, abilities with their
// effect comps, and power (traders, plants, the map's power net).
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse
{
    public enum VerbState { Idle, Bursting }

    public abstract class Verb
    {
        public VerbProperties verbProps;
        public Thing caster;
        public LocalTargetInfo currentTarget;
        public VerbState state = VerbState.Idle;
        public CompEquippable ownerEquipment;
        protected int burstShotsLeft;
        protected int ticksToNextBurstShot;
        public int warmupTicksLeft;

        public Pawn CasterPawn => caster as Pawn;
        public Thing Caster => caster;
        public bool CasterIsPawn => caster is Pawn;
        public ThingWithComps EquipmentSource => ownerEquipment?.parent;

        public virtual bool Available() => true;

        /// <summary>
        /// Only compares the straight distance with verbProps.range, so walls never block a shot
        /// here; the game's version also requires a clear line of fire to the target.
        /// </summary>
        public virtual bool CanHitTarget(LocalTargetInfo targ) =>
            caster != null && caster.Spawned && targ.IsValid && caster.Position.DistanceTo(targ.Cell) <= verbProps.range;

        /// <summary>Starts the warmup (verbProps.warmupTime seconds), then a burst.</summary>
        public bool TryStartCastOn(LocalTargetInfo castTarg, bool surpriseAttack = false, bool canHitNonTargetPawns = true,
            bool preventFriendlyFire = false, bool nonInterruptingSelfCast = false)
        {
            // The four flags after castTarg are ignored in this stub, and warmup is a counter on
            // the verb; the game uses those flags when starting the cast and keeps the warmup as a
            // stance on the pawn.
            if (caster == null || !caster.Spawned || !castTarg.IsValid || state == VerbState.Bursting || warmupTicksLeft > 0 || !Available())
                return false;
            currentTarget = castTarg;
            int warmup = verbProps.warmupTime.SecondsToTicks();
            if (warmup > 0) warmupTicksLeft = warmup;
            else WarmupComplete();
            return true;
        }

        public virtual void WarmupComplete()
        {
            burstShotsLeft = ShotsPerBurst;
            state = VerbState.Bursting;
            TryCastNextBurstShot();
        }

        public void VerbTick()
        {
            if (warmupTicksLeft > 0)
            {
                if (--warmupTicksLeft == 0) WarmupComplete();
            }
            else if (state == VerbState.Bursting && --ticksToNextBurstShot <= 0)
            {
                TryCastNextBurstShot();
            }
        }

        private void TryCastNextBurstShot()
        {
            bool cast = TryCastShot();
            burstShotsLeft--;
            if (cast && burstShotsLeft > 0 && caster.Spawned) ticksToNextBurstShot = verbProps.ticksBetweenBurstShots;
            else state = VerbState.Idle;
        }

        protected abstract bool TryCastShot();

        protected virtual int ShotsPerBurst => verbProps.burstShotCount;
    }

    /// <summary>Gives equipment its verbs from the def's verbs list.</summary>
    public class CompEquippable : ThingComp
    {
        private List<Verb> verbs;

        public List<Verb> AllVerbs => verbs ??= parent.def.Verbs.Select(vp =>
        {
            var v = (Verb)Activator.CreateInstance(vp.verbClass);
            v.verbProps = vp;
            v.ownerEquipment = this;
            return v;
        }).ToList();

        public Verb PrimaryVerb => AllVerbs.FirstOrDefault();
    }
}

namespace RimWorld
{
    using Verse;

    public class Verb_CastAbility : Verb
    {
        public Ability ability;

        public override bool Available() => base.Available() && ability != null && !ability.OnCooldown;

        protected override bool TryCastShot() => ability.Activate(currentTarget, currentTarget);
    }

    public class Ability : IExposable
    {
        public Pawn pawn;
        public AbilityDef def;
        private Verb verbInt;
        private List<CompAbilityEffect> effectComps;
        private int cooldownTicks;

        public Ability(Pawn pawn) { this.pawn = pawn; }
        public Ability(Pawn pawn, AbilityDef def) { this.pawn = pawn; this.def = def; }

        public int CooldownTicksRemaining => cooldownTicks;
        public bool OnCooldown => cooldownTicks > 0;

        public Verb verb
        {
            get
            {
                if (verbInt != null) return verbInt;
                verbInt = (Verb)Activator.CreateInstance(def.verbProperties.verbClass ?? typeof(Verb_CastAbility));
                verbInt.verbProps = def.verbProperties;
                verbInt.caster = pawn;
                if (verbInt is Verb_CastAbility cast) cast.ability = this;
                return verbInt;
            }
        }

        public List<CompAbilityEffect> EffectComps => effectComps ??= def.comps.Select(p =>
        {
            var c = (CompAbilityEffect)Activator.CreateInstance(p.compClass);
            c.parent = this;
            c.Initialize(p);
            return c;
        }).ToList();

        public void StartCooldown(int ticks) => cooldownTicks = ticks;

        /// <summary>Applies every effect comp, then starts the def's cooldown.</summary>
        public virtual bool Activate(LocalTargetInfo target, LocalTargetInfo dest)
        {
            foreach (CompAbilityEffect c in EffectComps) c.Apply(target, dest);
            StartCooldown(def.cooldownTicksRange.RandomInRange);
            return true;
        }

        public void AbilityTick()
        {
            verb.VerbTick();
            if (cooldownTicks > 0) cooldownTicks--;
        }

        public void ExposeData()
        {
            Scribe_Defs.Look(ref def, "def");
            Scribe_Values.Look(ref cooldownTicks, "cooldownTicks");
        }
    }

    public class Pawn_AbilityTracker : IExposable
    {
        private readonly Pawn pawn;
        public List<Ability> abilities = new List<Ability>();

        public Pawn_AbilityTracker(Pawn pawn) { this.pawn = pawn; }

        public void GainAbility(AbilityDef def)
        {
            if (GetAbility(def) == null) abilities.Add(new Ability(pawn, def));
        }

        public Ability GetAbility(AbilityDef def) => abilities.FirstOrDefault(a => a.def == def);

        public void AbilitiesTick()
        {
            foreach (Ability a in abilities.ToList()) a.AbilityTick();
        }

        public void ExposeData()
        {
            Scribe_Collections.Look(ref abilities, "abilities", LookMode.Deep, pawn);
            abilities ??= new List<Ability>();
        }
    }

    public class CompAbilityEffect
    {
        public Ability parent;
        public AbilityCompProperties props;

        public CompProperties_AbilityEffect Props => (CompProperties_AbilityEffect)props;

        public virtual void Initialize(AbilityCompProperties props) => this.props = props;

        public virtual void Apply(LocalTargetInfo target, LocalTargetInfo dest) { }
    }

    /// <summary>All power comps spawned on a map share its one net.</summary>
    public class PowerNet
    {
        public readonly List<CompPowerTrader> powerComps = new List<CompPowerTrader>();
        /// <summary>
        /// Sums raw PowerOutput in watts over every comp, including comps with PowerOn false; the
        /// game's version adds only comps that are on, each converted to energy per tick.
        /// </summary>
        public float CurrentEnergyGainRate() => powerComps.Sum(c => c.PowerOutput);
    }

    /// <summary>Draws its base consumption from the map's net while spawned.</summary>
    public class CompPowerTrader : ThingComp
    {
        public bool PowerOn = true;
        public float PowerOutput { get; set; }
        public PowerNet PowerNet { get; private set; }
        public CompProperties_Power Props => (CompProperties_Power)props;

        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            PowerOutput = -Props.basePowerConsumption;
            PowerNet = parent.Map.powerNet;
            PowerNet.powerComps.Add(this);
        }

        public override void PostDeSpawn(Map map, DestroyMode mode = DestroyMode.Vanish)
        {
            PowerNet?.powerComps.Remove(this);
            PowerNet = null;
            PowerOutput = 0f;
        }
    }

    /// <summary>Sets its output to DesiredPowerOutput every tick.</summary>
    public class CompPowerPlant : CompPowerTrader
    {
        protected virtual float DesiredPowerOutput => -Props.basePowerConsumption;

        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            base.PostSpawnSetup(respawningAfterLoad);
            UpdateDesiredPowerOutput();
        }

        public override void CompTick()
        {
            base.CompTick();
            UpdateDesiredPowerOutput();
        }

        /// <summary>
        /// Only PowerOn decides between zero and the desired output here; the game's power plant
        /// also drops to zero when it is broken down, out of fuel or switched off.
        /// </summary>
        public void UpdateDesiredPowerOutput() => PowerOutput = PowerOn ? DesiredPowerOutput : 0f;
    }
}
