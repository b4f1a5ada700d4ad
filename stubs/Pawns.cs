// Stand-in for the host game: pawns and their trackers (health, drafting, jobs, mental states,
// mechanitors and overseers, apparel, records, abilities, drawing), with the host's plain rules.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using RimWorld;
using RimWorld.Planet;
using Verse.AI;

namespace Verse
{
    public class Pawn : ThingWithComps, IAttackTarget
    {
        public PawnKindDef kindDef;
        public Pawn_HealthTracker health;
        public Pawn_DraftController drafter;
        public Pawn_JobTracker jobs;
        public Pawn_MindState mindState;
        public Pawn_MechanitorTracker mechanitor;
        public Pawn_ApparelTracker apparel;
        public Pawn_RecordsTracker records;
        public Pawn_AbilityTracker abilities;
        private Pawn_DrawTracker drawer;

        public Pawn()
        {
            health = new Pawn_HealthTracker(this);
            jobs = new Pawn_JobTracker(this);
            mindState = new Pawn_MindState(this);
            apparel = new Pawn_ApparelTracker();
            records = new Pawn_RecordsTracker();
            abilities = new Pawn_AbilityTracker(this);
        }

        Thing IAttackTarget.Thing => this;
        public Pawn_DrawTracker Drawer => drawer ??= new Pawn_DrawTracker(this);
        public RaceProperties RaceProps => def.race;
        public bool Dead => health.Dead;
        public bool Downed => health.Downed;
        public bool Drafted => drafter != null && drafter.Drafted;
        public bool IsColonyMech => RaceProps != null && RaceProps.IsMechanoid && Faction == Faction.OfPlayer;
        public MentalStateDef MentalStateDef => mindState.mentalStateHandler.CurStateDef;
        public override string LabelCap => kindDef?.LabelCap ?? def.LabelCap;
        public string LabelShort => LabelCap;
        public override Vector3 DrawPos => Drawer.DrawPos;

        public bool IsColonistPlayerControlled
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => Spawned && Faction == Faction.OfPlayer && RaceProps != null && RaceProps.Humanlike && MentalStateDef == null;
        }

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            Drawer.renderer.renderTree.SetDirty();
        }

        protected override void Tick()
        {
            // Only the job and ability trackers tick here, whereas RimWorld's pawn tick also
            // advances health, needs and mind state.
            base.Tick();
            if (!Spawned) return;
            jobs.JobTrackerTick();
            abilities.AbilitiesTick();
        }

        public override void DrawAt(Vector3 drawLoc)
        {
            base.DrawAt(drawLoc);
            Drawer.renderer.renderTree.Draw(new PawnDrawParms { pawn = this, facing = Rotation });
        }

        protected override void ApplyDamage(DamageInfo dinfo) => health.PostApplyDamage(dinfo);

        /// <summary>The pawn dies: it leaves the map (no corpse in the stand-in) and its comps hear of it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Kill(DamageInfo? dinfo, Hediff exactCulprit = null)
        {
            if (Dead) return;
            Map prevMap = Map;
            health.SetDead();
            jobs.EndCurrentJob();
            if (drafter != null) drafter.Drafted = false;
            if (Spawned) DeSpawn(DestroyMode.KillFinalize);
            foreach (ThingComp c in AllComps.ToList()) c.Notify_Killed(prevMap, dinfo);
            Log.Message($"{LabelShort} died.");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IEnumerable<Gizmo> GetGizmos()
        {
            if (drafter != null && drafter.ShowDraftGizmo)
            {
                var toggle = new Command_Toggle
                {
                    defaultLabel = (Drafted ? "CommandUndraftLabel" : "CommandDraftLabel").Translate(),
                    defaultDesc = "CommandToggleDraftDesc".Translate(),
                    hotKey = KeyBindingDefOf.Command_ColonistDraft,
                    isActive = () => Drafted,
                    toggleAction = () => drafter.Drafted = !drafter.Drafted,
                    icon = TexCommand.Draft
                };
                if (RaceProps.IsMechanoid)
                {
                    AcceptanceReport report = MechanitorUtility.CanDraftMech(this);
                    if (!report.Accepted) toggle.Disable(report.Reason);
                }
                if (Downed) toggle.Disable("IsIncapped".Translate(LabelShort, this));
                yield return toggle;
            }
            foreach (Gizmo g in base.GetGizmos()) yield return g;
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Defs.Look(ref kindDef, "kindDef");
            Scribe_Deep.Look(ref health, "healthTracker", this);
            Scribe_Deep.Look(ref drafter, "drafter", this);
            Scribe_Deep.Look(ref mechanitor, "mechanitor", this);
            Scribe_Deep.Look(ref abilities, "abilities", this);
        }
    }

    public class Apparel : ThingWithComps { }

    public class Hediff : IExposable
    {
        public HediffDef def;
        public Pawn pawn;
        protected float severityInt;

        public virtual float Severity { get => severityInt; set => severityInt = value; }
        public string LabelCap => def.LabelCap;

        public virtual void PostAdd(DamageInfo? dinfo) { }

        public virtual void ExposeData()
        {
            Scribe_Defs.Look(ref def, "def");
            Scribe_Values.Look(ref severityInt, "severity");
        }

        public override string ToString() => $"{def?.defName} ({Severity})";
    }

    public static class HediffMaker
    {
        public static Hediff MakeHediff(HediffDef def, Pawn pawn, BodyPartRecord partRecord = null)
        {
            // partRecord is ignored here, whereas RimWorld's MakeHediff records it as the hediff's
            // part.
            var hediff = (Hediff)Activator.CreateInstance(def.hediffClass);
            hediff.def = def;
            hediff.pawn = pawn;
            hediff.Severity = def.initialSeverity;
            return hediff;
        }
    }

    public class HediffSet
    {
        public List<Hediff> hediffs = new List<Hediff>();
        public bool HasHediff(HediffDef def) => hediffs.Any(h => h.def == def);
        public Hediff GetFirstHediffOfDef(HediffDef def) => hediffs.FirstOrDefault(h => h.def == def);
    }

    /// <summary>Health as plain hit points (max from the race's MaxHitPoints, else 100) and a hediff list.</summary>
    public class Pawn_HealthTracker : IExposable
    {
        private Pawn pawn;
        public HediffSet hediffSet = new HediffSet();
        public float hitPoints = -1f;
        private bool dead;

        public Pawn_HealthTracker(Pawn pawn) { this.pawn = pawn; }

        public float MaxHitPoints => pawn.MaxHitPoints;
        public float HitPoints => hitPoints < 0f ? MaxHitPoints : hitPoints;
        public bool Dead => dead;
        /// <summary>Below 30% of its hit points a pawn is downed.</summary>
        public bool Downed => !dead && HitPoints < 0.3f * MaxHitPoints;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddHediff(Hediff hediff, BodyPartRecord part = null, DamageInfo? dinfo = null, DamageWorker.DamageResult result = null)
        {
            hediff.pawn = pawn;
            hediffSet.hediffs.Add(hediff);
            hediff.PostAdd(dinfo);
        }

        public Hediff AddHediff(HediffDef def, BodyPartRecord part = null, DamageInfo? dinfo = null, DamageWorker.DamageResult result = null)
        {
            Hediff hediff = HediffMaker.MakeHediff(def, pawn, part);
            AddHediff(hediff, part, dinfo, result);
            return hediff;
        }

        public void RemoveHediff(Hediff hediff) => hediffSet.hediffs.Remove(hediff);

        /// <summary>Back to full health: hediffs cleared, hit points full, alive.</summary>
        public void Reset()
        {
            hediffSet.hediffs.Clear();
            hitPoints = MaxHitPoints;
            dead = false;
        }

        internal void SetDead() => dead = true;

        public void PostApplyDamage(DamageInfo dinfo)
        {
            if (dead || dinfo.Def == null || !dinfo.Def.harmsHealth) return;
            // The raw amount is subtracted with no armor and no body part. RimWorld's damage
            // worker applies armor and places injuries on body parts.
            hitPoints = HitPoints - dinfo.Amount;
            if (hitPoints <= 0f) pawn.Kill(dinfo);
        }

        public void ExposeData()
        {
            Scribe_Values.Look(ref hitPoints, "hitPoints", -1f);
            Scribe_Values.Look(ref dead, "dead");
            Scribe_Collections.Look(ref hediffSet.hediffs, "hediffs", LookMode.Deep);
            if (Scribe.mode == LoadSaveMode.PostLoadInit)
            {
                hediffSet.hediffs ??= new List<Hediff>();
                foreach (Hediff h in hediffSet.hediffs) h.pawn = pawn;
            }
        }
    }

    public class Pawn_DraftController : IExposable
    {
        public Pawn pawn;
        private bool draftedInt;

        public Pawn_DraftController(Pawn pawn) { this.pawn = pawn; }

        public bool Drafted
        {
            get => draftedInt;
            set
            {
                if (value == draftedInt) return;
                draftedInt = value;
                pawn.jobs?.EndCurrentJob();
            }
        }

        /// <summary>Colonists show the draft toggle; mechs only while an overseer commands them.</summary>
        public bool ShowDraftGizmo
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => pawn.RaceProps.IsMechanoid ? pawn.IsColonyMech && pawn.GetOverseer() != null : pawn.Faction == Faction.OfPlayer;
        }

        public void ExposeData() => Scribe_Values.Look(ref draftedInt, "drafted");
    }

    public class Pawn_MindState
    {
        public MentalStateHandler mentalStateHandler;
        public Pawn_MindState(Pawn pawn) { mentalStateHandler = new MentalStateHandler(pawn); }
    }

    public class Pawn_ApparelTracker
    {
        private readonly List<Apparel> wornApparel = new List<Apparel>();
        public List<Apparel> WornApparel => wornApparel;
        /// <summary>
        /// Wear only appends here, whereas RimWorld's tracker also removes worn apparel that
        /// conflicts with the new piece.
        /// </summary>
        public void Wear(Apparel apparel) => wornApparel.Add(apparel);
    }

    public class Pawn_RecordsTracker
    {
        private readonly Dictionary<RecordDef, float> records = new Dictionary<RecordDef, float>();
        public void Increment(RecordDef def) => records[def] = GetValue(def) + 1f;
        public float GetValue(RecordDef def) => records.TryGetValue(def, out float v) ? v : 0f;
    }

    public class Pawn_DrawTracker
    {
        private readonly Pawn pawn;
        public PawnRenderer renderer;
        public Pawn_DrawTracker(Pawn pawn) { this.pawn = pawn; renderer = new PawnRenderer(pawn); }
        public Vector3 DrawPos => pawn.Position.ToVector3Shifted();
    }

    public class PawnRenderer
    {
        public PawnRenderTree renderTree;
        public PawnRenderer(Pawn pawn) { renderTree = new PawnRenderTree(pawn); }
    }

    /// <summary>The pawn's render nodes, built from its comps' CompRenderNodes. Drawing computes each
    /// node's graphic and rotation and keeps them on the node; nothing is rendered.</summary>
    public class PawnRenderTree
    {
        public readonly Pawn pawn;
        public List<PawnRenderNode> nodes;
        public PawnRenderTree(Pawn pawn) { this.pawn = pawn; }

        public void SetDirty() => nodes = null;

        public void EnsureInitialized()
        {
            if (nodes != null) return;
            nodes = new List<PawnRenderNode>();
            foreach (ThingComp c in pawn.AllComps)
                nodes.AddRange(c.CompRenderNodes() ?? new List<PawnRenderNode>());
        }

        public void Draw(PawnDrawParms parms)
        {
            EnsureInitialized();
            foreach (PawnRenderNode node in nodes)
            {
                node.drawnGraphic = node.Worker.GraphicForDraw(node, parms);
                node.drawnRotation = node.Worker.RotationFor(node, parms);
            }
        }
    }

    public struct PawnDrawParms
    {
        public Pawn pawn;
        public Rot4 facing;
    }

    public class PawnRenderNode
    {
        public Pawn pawn;
        public PawnRenderNodeProperties props;
        public PawnRenderTree tree;
        public Graphic drawnGraphic;
        public Quaternion drawnRotation;
        private PawnRenderNodeWorker worker;

        public PawnRenderNode(Pawn pawn, PawnRenderNodeProperties props, PawnRenderTree tree)
        {
            this.pawn = pawn;
            this.props = props;
            this.tree = tree;
        }

        public PawnRenderNodeWorker Worker => worker ??= (PawnRenderNodeWorker)Activator.CreateInstance(props.workerClass ?? typeof(PawnRenderNodeWorker));
    }

    public class PawnRenderNodeWorker
    {
        protected virtual Graphic GetGraphic(PawnRenderNode node, PawnDrawParms parms) =>
            node.props.texPath == null ? null : new Graphic(node.props.texPath);

        /// <summary>The body's yaw: the pawn's facing as an angle about the up axis.</summary>
        public virtual Quaternion RotationFor(PawnRenderNode node, PawnDrawParms parms) => Quaternion.AngleAxis(parms.facing.AsAngle, Vector3.up);

        internal Graphic GraphicForDraw(PawnRenderNode node, PawnDrawParms parms) => GetGraphic(node, parms);
    }

    public enum PawnGenerationContext { NonPlayer, PlayerStarter }
    public enum DevelopmentalStage { Adult, Child }

    /// <summary>Only the kind and the faction are used by the stand-in's generator.</summary>
    public struct PawnGenerationRequest
    {
        public PawnKindDef KindDef;
        public Faction Faction;

        public PawnGenerationRequest(PawnKindDef kind, Faction faction = null, PawnGenerationContext context = PawnGenerationContext.NonPlayer,
            PlanetTile tile = default, bool b5 = false, bool b6 = false, bool b7 = false, bool b8 = false, bool b9 = false, float f10 = 1f,
            bool b11 = false, bool b12 = false, bool b13 = false, bool b14 = false, bool b15 = false, bool b16 = false, bool b17 = false,
            bool b18 = false, bool b19 = false, float f20 = 0f, float f21 = 0f, object o22 = null, float f23 = 1f,
            object o24 = null, object o25 = null, object o26 = null, object o27 = null, object o28 = null, object o29 = null,
            object o30 = null, object o31 = null, object o32 = null, object o33 = null, object o34 = null, object o35 = null,
            bool b36 = false, bool b37 = false, bool b38 = false, bool b39 = false,
            object o40 = null, object o41 = null, object o42 = null, object o43 = null, object o44 = null, float f45 = 0f,
            DevelopmentalStage stage = DevelopmentalStage.Adult, object o47 = null, object o48 = null, object o49 = null,
            bool b50 = false, bool b51 = false, bool b52 = false, int i53 = -1, int i54 = 0, bool b55 = false)
        {
            KindDef = kind;
            Faction = faction;
        }
    }

    public static class PawnGenerator
    {
        public static Pawn GeneratePawn(PawnKindDef kindDef, Faction faction = null) => GeneratePawn(new PawnGenerationRequest(kindDef, faction));

        /// <summary>A pawn of the kind's race, in the faction, with the kind's abilities; player pawns can be drafted.</summary>
        public static Pawn GeneratePawn(PawnGenerationRequest request)
        {
            var pawn = (Pawn)ThingMaker.MakeThing(request.KindDef.race);
            pawn.kindDef = request.KindDef;
            pawn.SetFaction(request.Faction);
            foreach (AbilityDef a in request.KindDef.abilities ?? new List<AbilityDef>()) pawn.abilities.GainAbility(a);
            if (request.Faction != null && request.Faction.isPlayer) pawn.drafter = new Pawn_DraftController(pawn);
            return pawn;
        }
    }

    public struct AcceptanceReport
    {
        private readonly string reasonText;
        private readonly bool acceptedInt;
        public AcceptanceReport(string reason) { reasonText = reason; acceptedInt = false; }
        private AcceptanceReport(bool accepted) { reasonText = null; acceptedInt = accepted; }
        public bool Accepted => acceptedInt;
        public string Reason => reasonText;
        public static AcceptanceReport WasAccepted => new AcceptanceReport(true);
        public static AcceptanceReport WasRejected => new AcceptanceReport(false);
        public static implicit operator AcceptanceReport(bool value) => value ? WasAccepted : WasRejected;
        public static implicit operator AcceptanceReport(string reason) => new AcceptanceReport(reason);
    }
}

namespace Verse.AI
{
    public enum JobTag { Misc }

    public class Job
    {
        public JobDef def;
        public LocalTargetInfo targetA;
    }

    public static class JobMaker
    {
        public static Job MakeJob(JobDef def, LocalTargetInfo targetA) => new Job { def = def, targetA = targetA };
    }

    /// <summary>Runs one job; a Goto job walks the pawn one cell every few ticks to its target cell.</summary>
    public class Pawn_JobTracker
    {
        public const int TicksPerCell = 5;
        private readonly Pawn pawn;
        public Job curJob;
        private int ticksToNextCell;

        public Pawn_JobTracker(Pawn pawn) { this.pawn = pawn; }

        public bool TryTakeOrderedJob(Job job, JobTag? tag = JobTag.Misc, bool requestQueueing = false)
        {
            // The tag and requestQueueing are ignored, so the new job always replaces the current
            // one at once, whereas RimWorld queues it when queueing is requested.
            if (pawn.Dead || !pawn.Spawned) return false;
            curJob = job;
            ticksToNextCell = TicksPerCell;
            return true;
        }

        public void EndCurrentJob() => curJob = null;

        public void JobTrackerTick()
        {
            if (curJob == null || curJob.def != JobDefOf.Goto || --ticksToNextCell > 0) return;
            ticksToNextCell = TicksPerCell;
            IntVec3 pos = pawn.Position, dest = curJob.targetA.Cell;
            if (pos != dest)
            {
                // Each step moves one cell straight or diagonally toward the target, with no
                // pathfinding, unlike RimWorld, which paths around obstacles; the job ends at the
                // first cell that is not standable. For example, from (10,10) to (13,11) at 5
                // ticks per cell the pawn visits (11,11), (12,11) and (13,11), taking 15 ticks.
                var next = new IntVec3(pos.x + Math.Sign(dest.x - pos.x), 0, pos.z + Math.Sign(dest.z - pos.z));
                if (next.Standable(pawn.Map)) pawn.Position = next;
                else { curJob = null; return; }
            }
            if (pawn.Position == dest) curJob = null;
        }
    }

    public class MentalStateHandler
    {
        private Pawn pawn;
        private MentalStateDef curStateDef;

        public MentalStateHandler(Pawn pawn) { this.pawn = pawn; }

        public MentalStateDef CurStateDef => curStateDef;
        public bool InMentalState => curStateDef != null;

        /// <summary>Starts the state; false when the pawn is dead or already in one.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryStartMentalState(MentalStateDef stateDef, string reason = null, bool forced = false)
        {
            if (stateDef == null || pawn.Dead || InMentalState) return false;
            curStateDef = stateDef;
            return true;
        }
    }

    public interface IAttackTarget { Thing Thing { get; } }

    public interface IAttackTargetSearcher
    {
        Thing Thing { get; }
        Verb CurrentEffectiveVerb { get; }
        LocalTargetInfo LastAttackedTarget { get; }
        int LastAttackTargetTick { get; }
    }

    [Flags]
    public enum TargetScanFlags { None = 0, NeedThreat = 1, NeedAutoTargetable = 2 }

    public static class AttackTargetFinder
    {
        /// <summary>The nearest live pawn hostile to the searcher within the distance band; downed ones are no threat.</summary>
        public static IAttackTarget BestShootTargetFromCurrentPosition(IAttackTargetSearcher searcher, TargetScanFlags flags,
            Predicate<Thing> validator = null, float minDistance = 0f, float maxDistance = 9999f)
        {
            Thing s = searcher.Thing;
            if (s?.Map == null) return null;
            // Picks the nearest hostile by straight distance, with no line-of-sight check, and
            // ignores NeedAutoTargetable. RimWorld's finder also checks that the searcher can
            // shoot the target from where it stands.
            return s.Map.mapPawns.AllPawns
                .Where(p => p != s && !p.Dead && p.Faction != null && p.Faction.HostileTo(s.Faction))
                .Where(p => (flags & TargetScanFlags.NeedThreat) == 0 || !p.Downed)
                .Where(p => s.Position.DistanceTo(p.Position) >= minDistance && s.Position.DistanceTo(p.Position) <= maxDistance)
                .Where(p => validator == null || validator(p))
                .OrderBy(p => s.Position.DistanceTo(p.Position))
                .FirstOrDefault();
        }
    }
}

namespace RimWorld
{
    using Verse;

    public class MechanitorControlGroup : IExposable
    {
        public Pawn_MechanitorTracker tracker;
        public MechWorkModeDef workMode;
        public List<Pawn> mechs = new List<Pawn>();

        public MechanitorControlGroup(Pawn_MechanitorTracker tracker) { this.tracker = tracker; }

        public MechWorkModeDef WorkMode => workMode;

        public void ExposeData()
        {
            Scribe_Defs.Look(ref workMode, "workMode");
            Scribe_Collections.Look(ref mechs, "mechs", LookMode.Reference);
        }
    }

    /// <summary>A mechanitor's control groups (two, in Work and Escort mode at first).</summary>
    public class Pawn_MechanitorTracker : IExposable
    {
        public Pawn pawn;
        public List<MechanitorControlGroup> controlGroups;

        public Pawn_MechanitorTracker(Pawn pawn)
        {
            this.pawn = pawn;
            controlGroups = new List<MechanitorControlGroup>
            {
                new MechanitorControlGroup(this) { workMode = MechWorkModeDefOf.Work },
                new MechanitorControlGroup(this) { workMode = MechWorkModeDefOf.Escort }
            };
        }

        public MechanitorControlGroup GetControlGroup(Pawn mech) => controlGroups.FirstOrDefault(g => g.mechs.Contains(mech));

        public void AssignPawnControlGroup(MechanitorControlGroup group, Pawn mech)
        {
            foreach (MechanitorControlGroup g in controlGroups) g.mechs.Remove(mech);
            group?.mechs.Add(mech);
        }

        public void ExposeData() => Scribe_Collections.Look(ref controlGroups, "controlGroups", LookMode.Deep, this);
    }

    /// <summary>A mech's link to its overseer. A disconnect starts a feral countdown of
    /// delayUntilFeralCheck ticks; at zero the mech turns hostile.</summary>
    public class CompOverseerSubject : ThingComp
    {
        private Pawn overseer;
        private int delayUntilFeralCheck;
        private bool feralCountdown;

        public CompProperties_OverseerSubject Props => (CompProperties_OverseerSubject)props;
        public Pawn Parent => (Pawn)parent;
        public Pawn Overseer => overseer;

        public void ConnectTo(Pawn mechanitor)
        {
            overseer?.mechanitor?.AssignPawnControlGroup(null, Parent);
            overseer = mechanitor;
            feralCountdown = false;
            mechanitor.mechanitor.AssignPawnControlGroup(mechanitor.mechanitor.controlGroups[0], Parent);
        }

        public void DisconnectFromOverseer()
        {
            if (overseer == null) return;
            overseer.mechanitor?.AssignPawnControlGroup(null, Parent);
            overseer = null;
            Notify_DisconnectedFromOverseer();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Notify_DisconnectedFromOverseer()
        {
            delayUntilFeralCheck = Props.delayUntilFeralCheck;
            feralCountdown = true;
        }

        public override void CompTick()
        {
            if (!feralCountdown || overseer != null || --delayUntilFeralCheck > 0) return;
            feralCountdown = false;
            Parent.SetFaction(Faction.OfMechanoids);
            Messages.Message($"{Parent.LabelShort} has gone feral.", MessageTypeDefOf.NegativeEvent, true);
        }

        public override void PostExposeData()
        {
            Scribe_References.Look(ref overseer, "overseer");
            Scribe_Values.Look(ref delayUntilFeralCheck, "delayUntilFeralCheck");
            Scribe_Values.Look(ref feralCountdown, "feralCountdown");
        }
    }

    public static class MechanitorUtility
    {
        public const float CommandRange = 24.9f;

        public static Pawn GetOverseer(this Pawn mech) => mech.TryGetComp<CompOverseerSubject>()?.Overseer;

        /// <summary>A colony mech can be drafted only with an overseer whose command range reaches it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AcceptanceReport CanDraftMech(Pawn mech)
        {
            if (mech.GetOverseer() == null) return "no overseer";
            if (!InMechanitorCommandRange(mech, mech)) return "out of command range";
            return true;
        }

        /// <summary>True when the target is within the overseer's command range on the mech's map.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool InMechanitorCommandRange(Pawn mech, LocalTargetInfo target)
        {
            Pawn overseer = mech.GetOverseer();
            return overseer != null && overseer.Spawned && overseer.Map == mech.Map && overseer.Position.DistanceTo(target.Cell) <= CommandRange;
        }
    }
}
