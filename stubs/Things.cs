// Stand-in for the host game: things, comps, maps, spawning, damage, factions, the game and its
// ticks. Plain versions of the host's rules that the mod relies on.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RimWorld;
using RimWorld.Planet;

namespace Verse
{
    public enum DestroyMode { Vanish, KillFinalize }
    public enum WipeMode { Vanish }
    public enum AltitudeLayer { Item = 1, Pawn = 2, MoteOverhead = 4 }

    public struct IntVec3 : IEquatable<IntVec3>
    {
        public int x, y, z;
        public IntVec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public static IntVec3 Invalid => new IntVec3(-1000, -1000, -1000);
        public bool IsValid => y >= 0;
        public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static bool operator ==(IntVec3 a, IntVec3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(IntVec3 a, IntVec3 b) => !(a == b);
        public bool Equals(IntVec3 o) => this == o;
        public override bool Equals(object obj) => obj is IntVec3 o && this == o;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public Vector3 ToVector3Shifted() => new Vector3(x + 0.5f, y, z + 0.5f);
        public float DistanceTo(IntVec3 o) => (float)Math.Sqrt((x - o.x) * (x - o.x) + (z - o.z) * (z - o.z));
        public override string ToString() => $"({x}, {y}, {z})";
        public static IntVec3 FromString(string s)
        {
            string[] p = s.Trim('(', ')', ' ').Split(',');
            return new IntVec3(int.Parse(p[0]), int.Parse(p[1]), int.Parse(p[2]));
        }
    }

    public struct IntVec2
    {
        public int x, z;
        public IntVec2(int x, int z) { this.x = x; this.z = z; }
    }

    public struct Rot4
    {
        private byte rotInt;
        public Rot4(int rot) { rotInt = (byte)(((rot % 4) + 4) % 4); }
        public static Rot4 North => new Rot4(0);
        public int AsInt => rotInt;
        public float AsAngle => rotInt * 90f;
        public static bool operator ==(Rot4 a, Rot4 b) => a.rotInt == b.rotInt;
        public static bool operator !=(Rot4 a, Rot4 b) => a.rotInt != b.rotInt;
        public override bool Equals(object obj) => obj is Rot4 r && r == this;
        public override int GetHashCode() => rotInt;
        public override string ToString() => rotInt.ToString();
    }

    public struct LocalTargetInfo
    {
        private Thing thingInt;
        private IntVec3 cellInt;
        public LocalTargetInfo(Thing thing) { thingInt = thing; cellInt = IntVec3.Invalid; }
        public LocalTargetInfo(IntVec3 cell) { thingInt = null; cellInt = cell; }
        public static LocalTargetInfo Invalid => new LocalTargetInfo(IntVec3.Invalid);
        public bool IsValid => thingInt != null || cellInt.IsValid;
        public bool HasThing => thingInt != null;
        public Thing Thing => thingInt;
        public Pawn Pawn => thingInt as Pawn;
        public IntVec3 Cell => thingInt != null ? thingInt.Position : cellInt;
        public bool ThingDestroyed => thingInt != null && thingInt.Destroyed;
        public static implicit operator LocalTargetInfo(Thing t) => new LocalTargetInfo(t);
        public static implicit operator LocalTargetInfo(IntVec3 c) => new LocalTargetInfo(c);
        public override string ToString() => thingInt != null ? thingInt.ToString() : cellInt.IsValid ? cellInt.ToString() : "Invalid";
    }

    public struct TargetInfo
    {
        public IntVec3 cell;
        public Map map;
        public TargetInfo(IntVec3 cell, Map map) { this.cell = cell; this.map = map; }
        public IntVec3 Cell => cell;
        public Map Map => map;
    }

    public class BodyPartRecord { }

    public class DamageWorker
    {
        public class DamageResult { }
    }

    public struct DamageInfo
    {
        public enum SourceCategory { ThingOrUnknown }

        private DamageDef defInt;
        private float amountInt;
        private float angleInt;
        private Thing instigatorInt;
        private ThingDef weaponInt;

        /// <summary>
        /// Keeps only def, amount, angle, instigator and weapon. Armour penetration, hit part,
        /// category, intended target, guilt and filth are dropped here, while the host's DamageInfo
        /// keeps each of them for later use.
        /// </summary>
        public DamageInfo(DamageDef def, float amount, float armorPenetration = 0f, float angle = -1f, Thing instigator = null,
            BodyPartRecord hitPart = null, ThingDef weapon = null, SourceCategory category = SourceCategory.ThingOrUnknown,
            Thing intendedTarget = null, bool instigatorGuilty = true, bool spawnFilth = true)
        {
            defInt = def;
            amountInt = amount;
            angleInt = angle;
            instigatorInt = instigator;
            weaponInt = weapon;
        }

        public DamageDef Def => defInt;
        public float Amount => amountInt;
        public float Angle => angleInt;
        public Thing Instigator => instigatorInt;
        public ThingDef Weapon => weaponInt;
        public void SetAmount(float amount) => amountInt = amount;
    }

    public class Thing : IExposable, ILoadReferenceable
    {
        public ThingDef def;
        public int thingIDNumber = -1;
        public int HitPoints = -1;
        private IntVec3 positionInt = IntVec3.Invalid;
        private Rot4 rotationInt = Rot4.North;
        private Map mapInt;
        private bool destroyed;
        private Faction factionInt;

        public IntVec3 Position
        {
            get => positionInt;
            set
            {
                if (value == positionInt) return;
                if (Spawned)
                {
                    mapInt.thingGrid.Deregister(this);
                    positionInt = value;
                    mapInt.thingGrid.Register(this);
                }
                else positionInt = value;
            }
        }

        public Rot4 Rotation { get => rotationInt; set => rotationInt = value; }
        public Map Map => mapInt;
        /// <summary>
        /// Always the spawned map in this stub. The host's MapHeld also reports the map of a thing
        /// held inside a container or carried by a pawn.
        /// </summary>
        public Map MapHeld => mapInt;
        public bool Spawned => mapInt != null;
        public bool Destroyed => destroyed;
        public Faction Faction => factionInt;
        public virtual Vector3 DrawPos => positionInt.ToVector3Shifted();
        public Graphic Graphic => def.graphicData?.Graphic;
        public virtual string LabelCap => def.LabelCap;
        public int MaxHitPoints => (int)this.GetStatValue(StatDefOf.MaxHitPoints);

        public virtual void SetFaction(Faction newFaction) => factionInt = newFaction;

        public virtual void PostMake()
        {
            if (HitPoints < 0) HitPoints = MaxHitPoints;
        }

        public virtual void PostPostMake() { }

        public virtual void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            mapInt = map;
            map.listerThings.Add(this);
            map.thingGrid.Register(this);
        }

        public virtual void DeSpawn(DestroyMode mode = DestroyMode.Vanish)
        {
            if (!Spawned) return;
            mapInt.thingGrid.Deregister(this);
            mapInt.listerThings.Remove(this);
            mapInt = null;
        }

        public virtual void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            // A second call returns silently here, while the host's Destroy logs an error for a
            // thing that is already destroyed.
            if (destroyed) return;
            if (Spawned) DeSpawn(mode);
            destroyed = true;
        }

        /// <summary>Called by the host's ticker once per tick for each spawned thing.</summary>
        public void DoTick() => Tick();

        protected virtual void Tick() { }

        /// <summary>Called by the host's draw pass.</summary>
        public virtual void DrawAt(Vector3 drawLoc) { }

        /// <summary>
        /// Returns nothing in this stub. The host's TakeDamage returns a DamageResult and, after
        /// the comps' pre-damage checks, passes the hit to the damage def's worker.
        /// </summary>
        public void TakeDamage(DamageInfo dinfo)
        {
            if (destroyed) return;
            PreApplyDamage(ref dinfo, out bool absorbed);
            if (absorbed) return;
            ApplyDamage(dinfo);
        }

        public virtual void PreApplyDamage(ref DamageInfo dinfo, out bool absorbed) => absorbed = false;

        /// <summary>
        /// Damage comes straight off HitPoints here, rounded, with no armour, damage worker or
        /// post-damage notice, and 0 or fewer hit points destroy the thing with KillFinalize. For
        /// example, 10.6 damage rounds to 11, so 20 hit points drop to 9.
        /// </summary>
        protected virtual void ApplyDamage(DamageInfo dinfo)
        {
            if (dinfo.Def == null || !dinfo.Def.harmsHealth || !def.destroyable) return;
            HitPoints -= Mathf.RoundToInt(dinfo.Amount);
            if (HitPoints <= 0) Destroy(DestroyMode.KillFinalize);
        }

        public virtual IEnumerable<Gizmo> GetGizmos() { yield break; }

        public string GetUniqueLoadID() => "Thing_" + def.defName + thingIDNumber;

        public virtual void ExposeData()
        {
            Scribe_Defs.Look(ref def, "def");
            Scribe_Values.Look(ref thingIDNumber, "id", -1, true);
            Scribe_Values.Look(ref positionInt, "pos", IntVec3.Invalid);
            Scribe_Values.Look(ref rotationInt, "rot", Rot4.North);
            Scribe_Values.Look(ref HitPoints, "health", -1);
            Scribe_References.Look(ref factionInt, "faction");
        }

        public override string ToString() => def.defName + thingIDNumber;
    }

    /// <summary>A thing that holds comps made from its def's comps list.</summary>
    public class ThingWithComps : Thing
    {
        private List<ThingComp> comps;

        public List<ThingComp> AllComps => comps ??= new List<ThingComp>();

        public T GetComp<T>() where T : ThingComp
        {
            if (comps == null) return null;
            foreach (ThingComp c in comps)
                if (c is T t) return t;
            return null;
        }

        public void InitializeComps()
        {
            comps = new List<ThingComp>();
            foreach (CompProperties props in def.comps)
            {
                var comp = (ThingComp)Activator.CreateInstance(props.compClass);
                comp.parent = this;
                comps.Add(comp);
                comp.Initialize(props);
            }
        }

        public override void PostMake()
        {
            base.PostMake();
            InitializeComps();
        }

        public override void PostPostMake()
        {
            foreach (ThingComp c in AllComps) c.PostPostMake();
        }

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            foreach (ThingComp c in AllComps.ToList()) c.PostSpawnSetup(respawningAfterLoad);
        }

        public override void DeSpawn(DestroyMode mode = DestroyMode.Vanish)
        {
            Map map = Map;
            base.DeSpawn(mode);
            if (map == null) return;
            foreach (ThingComp c in AllComps) c.PostDeSpawn(map, mode);
        }

        protected override void Tick()
        {
            foreach (ThingComp c in AllComps.ToList())
            {
                if (!Spawned) break;
                c.CompTick();
            }
            // Pawns take normal ticks only, as in the host; other things also tick rarely.
            if (Spawned && !(this is Pawn) && this.IsHashIntervalTick(250))
                foreach (ThingComp c in AllComps.ToList()) c.CompTickRare();
        }

        public override void DrawAt(Vector3 drawLoc)
        {
            foreach (ThingComp c in AllComps) c.PostDraw();
        }

        public override void PreApplyDamage(ref DamageInfo dinfo, out bool absorbed)
        {
            absorbed = false;
            foreach (ThingComp c in AllComps)
            {
                c.PostPreApplyDamage(ref dinfo, out absorbed);
                if (absorbed) return;
            }
        }

        public override IEnumerable<Gizmo> GetGizmos()
        {
            foreach (ThingComp c in AllComps)
                foreach (Gizmo g in c.CompGetGizmosExtra())
                    yield return g;
        }

        public override void ExposeData()
        {
            base.ExposeData();
            if (Scribe.mode == LoadSaveMode.LoadingVars) InitializeComps();
            foreach (ThingComp c in AllComps) c.PostExposeData();
        }
    }

    public class Building : ThingWithComps { }

    public class ThingComp
    {
        public ThingWithComps parent;
        public CompProperties props;

        public virtual void Initialize(CompProperties props) => this.props = props;
        public virtual void PostExposeData() { }
        public virtual void PostPostMake() { }
        public virtual void PostSpawnSetup(bool respawningAfterLoad) { }
        public virtual void PostDeSpawn(Map map, DestroyMode mode = DestroyMode.Vanish) { }
        public virtual void CompTick() { }
        public virtual void CompTickRare() { }
        public virtual void PostDraw() { }
        public virtual void PostPreApplyDamage(ref DamageInfo dinfo, out bool absorbed) => absorbed = false;
        public virtual void Notify_Killed(Map prevMap, DamageInfo? dinfo = null) { }
        public virtual IEnumerable<Gizmo> CompGetGizmosExtra() { yield break; }
        public virtual List<PawnRenderNode> CompRenderNodes() => null;
    }

    public class Mote : Thing
    {
        public float exactRotation;
        public float rotationRate;
        public Vector3 exactScale = new Vector3(1f, 1f, 1f);
        public int ageTicks;

        public float Scale { get => exactScale.x; set => exactScale = new Vector3(value, 1f, value); }

        protected override void Tick() => ageTicks++;
    }

    public static class ThingMaker
    {
        public static int nextThingID = 1;

        /// <summary>
        /// The stuff argument is ignored, so nothing made here gets a stuff material, unlike the
        /// host's MakeThing, which applies it.
        /// </summary>
        public static Thing MakeThing(ThingDef def, ThingDef stuff = null)
        {
            var thing = (Thing)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            thing.thingIDNumber = nextThingID++;
            thing.PostMake();
            thing.PostPostMake();
            return thing;
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(ThingDef def, IntVec3 loc, Map map, WipeMode wipeMode = WipeMode.Vanish) =>
            Spawn(ThingMaker.MakeThing(def), loc, map, wipeMode);

        public static Thing Spawn(Thing newThing, IntVec3 loc, Map map, WipeMode wipeMode = WipeMode.Vanish) =>
            Spawn(newThing, loc, map, newThing.Rotation, wipeMode);

        /// <summary>
        /// The wipe mode is ignored, so things already at the cell stay there; the host's spawn
        /// wipes or displaces things in the way as wipeMode says.
        /// </summary>
        public static Thing Spawn(Thing newThing, IntVec3 loc, Map map, Rot4 rot, WipeMode wipeMode = WipeMode.Vanish, bool respawningAfterLoad = false)
        {
            if (newThing.Spawned || newThing.Destroyed)
            {
                Log.Error($"Tried to spawn {newThing} but it is already spawned or destroyed.");
                return newThing;
            }
            newThing.Rotation = rot;
            newThing.Position = loc;
            newThing.SpawnSetup(map, respawningAfterLoad);
            return newThing;
        }
    }

    public static class GenRadial
    {
        /// <summary>Each thing within radius once; the centre cell only when useCenter is true.</summary>
        public static IEnumerable<Thing> RadialDistinctThingsAround(IntVec3 center, Map map, float radius, bool useCenter)
        {
            int r = (int)Math.Ceiling(radius);
            var seen = new HashSet<Thing>();
            for (int dx = -r; dx <= r; dx++)
                for (int dz = -r; dz <= r; dz++)
                {
                    if (!useCenter && dx == 0 && dz == 0) continue;
                    if (dx * dx + dz * dz > radius * radius) continue;
                    IntVec3 c = new IntVec3(center.x + dx, 0, center.z + dz);
                    if (!c.InBounds(map)) continue;
                    foreach (Thing t in map.thingGrid.ThingsListAt(c).ToList())
                        if (seen.Add(t)) yield return t;
                }
        }
    }

    public static class GenConstruct
    {
        /// <summary>The stand-in's terrain is all buildable ground inside the map.</summary>
        public static bool CanBuildOnTerrain(ThingDef entDef, IntVec3 c, Map map, Rot4 rot) => entDef != null && c.InBounds(map);
    }

    public static class GridsUtility
    {
        public static bool InBounds(this IntVec3 c, Map map) => c.x >= 0 && c.z >= 0 && c.x < map.Size.x && c.z < map.Size.z;

        public static bool Standable(this IntVec3 c, Map map) =>
            c.InBounds(map) && !map.thingGrid.ThingsListAt(c).Any(t => t.def.passability != Traversability.Standable);

        public static Pawn GetFirstPawn(this IntVec3 c, Map map) => map.thingGrid.ThingsListAt(c).OfType<Pawn>().FirstOrDefault();
    }

    public class ListerThings
    {
        public readonly List<Thing> AllThings = new List<Thing>();
        public void Add(Thing t) => AllThings.Add(t);
        public void Remove(Thing t) => AllThings.Remove(t);
        public IEnumerable<Thing> ThingsOfDef(ThingDef def) => AllThings.Where(t => t.def == def);
    }

    public class ThingGrid
    {
        private readonly Map map;
        private readonly List<Thing>[] cells;
        public ThingGrid(Map map)
        {
            this.map = map;
            cells = new List<Thing>[map.Size.x * map.Size.z];
            for (int i = 0; i < cells.Length; i++) cells[i] = new List<Thing>();
        }
        public List<Thing> ThingsListAt(IntVec3 c) => c.InBounds(map) ? cells[c.z * map.Size.x + c.x] : new List<Thing>();
        public void Register(Thing t) => ThingsListAt(t.Position).Add(t);
        public void Deregister(Thing t) => ThingsListAt(t.Position).Remove(t);
    }

    public class MapPawns
    {
        private readonly Map map;
        public MapPawns(Map map) { this.map = map; }
        public IEnumerable<Pawn> AllPawns => map.listerThings.AllThings.OfType<Pawn>().ToList();
    }

    public class Map : IExposable
    {
        public int uniqueID;
        public IntVec3 Size;
        public ListerThings listerThings;
        public ThingGrid thingGrid;
        public MapPawns mapPawns;
        public MapParent Parent;
        public PowerNet powerNet;
        private List<Thing> loadedThings;

        public Map() { }

        public Map(int uniqueID, IntVec3 size) { this.uniqueID = uniqueID; Init(size); }

        private void Init(IntVec3 size)
        {
            Size = size;
            listerThings = new ListerThings();
            thingGrid = new ThingGrid(this);
            mapPawns = new MapPawns(this);
            Parent = new MapParent { label = "colony " + uniqueID };
            powerNet = new PowerNet();
        }

        /// <summary>The host's draw pass: every spawned thing draws (comps' PostDraw).</summary>
        public void MapUpdate()
        {
            GenDraw.ringsDrawn.Clear();
            foreach (Thing t in listerThings.AllThings.ToList()) t.DrawAt(t.DrawPos);
        }

        public void ExposeData()
        {
            Scribe_Values.Look(ref uniqueID, "uniqueID");
            Scribe_Values.Look(ref Size, "size");
            if (Scribe.mode == LoadSaveMode.LoadingVars) Init(Size);
            List<Thing> things = Scribe.mode == LoadSaveMode.Saving ? listerThings.AllThings.ToList() : loadedThings;
            Scribe_Collections.Look(ref things, "things", LookMode.Deep);
            loadedThings = things;
        }

        /// <summary>Spawns the things read from a save, as the host does after loading.</summary>
        public void FinalizeLoading()
        {
            foreach (Thing t in loadedThings ?? new List<Thing>())
                GenSpawn.Spawn(t, t.Position, this, t.Rotation, WipeMode.Vanish, true);
            loadedThings = null;
        }
    }

    public static class GenDraw
    {
        /// <summary>Rings asked for in the last draw pass (nothing is rendered).</summary>
        public static readonly List<(IntVec3 center, float radius)> ringsDrawn = new List<(IntVec3, float)>();

        public static void DrawRadiusRing(IntVec3 center, float radius, Color color) => ringsDrawn.Add((center, radius));
    }

    public class TickManager
    {
        private int ticksGameInt;
        public int TicksGame { get => ticksGameInt; set => ticksGameInt = value; }

        /// <summary>
        /// Ticks every spawned thing on every map each tick, whatever its def's tickerType. The
        /// host ticks only things registered for normal, rare or long ticks, and only at those
        /// rates.
        /// </summary>
        public void DoSingleTick()
        {
            ticksGameInt++;
            foreach (Map map in Find.Maps.ToList())
                foreach (Thing t in map.listerThings.AllThings.ToList())
                    if (t.Spawned) t.DoTick();
        }
    }

    public class Game : IExposable
    {
        public TickManager tickManager = new TickManager();
        public List<Map> maps = new List<Map>();
        public FactionManager factionManager = new FactionManager();
        public Selector selector = new Selector();
        public Targeter targeter = new Targeter();
        public WindowStack windowStack = new WindowStack();
        public int currentMapIndex;

        public Map AddMap(int size)
        {
            var map = new Map(maps.Count, new IntVec3(size, 1, size));
            maps.Add(map);
            return map;
        }

        public void ExposeData()
        {
            int ticks = tickManager.TicksGame;
            Scribe_Values.Look(ref ticks, "ticksGame");
            tickManager.TicksGame = ticks;
            Scribe_Values.Look(ref ThingMaker.nextThingID, "nextThingID", 1);
            Scribe_Values.Look(ref currentMapIndex, "currentMapIndex");
            Scribe_Collections.Look(ref maps, "maps", LookMode.Deep);
        }
    }

    public static class Current
    {
        public static Game Game;

        /// <summary>Starts a new game with the player's faction, one hostile faction and one map.</summary>
        public static Map StartNewGame(int mapSize = 50)
        {
            Game = new Game();
            Messages.liveMessages.Clear();
            return Game.AddMap(mapSize);
        }
    }

    public static class Find
    {
        public static TickManager TickManager => Current.Game.tickManager;
        public static IEnumerable<Map> Maps => Current.Game.maps;
        public static Map CurrentMap => Current.Game.maps.Count > 0 ? Current.Game.maps[Current.Game.currentMapIndex] : null;
        public static Selector Selector => Current.Game.selector;
        public static Targeter Targeter => Current.Game.targeter;
        public static WindowStack WindowStack => Current.Game.windowStack;
        public static FactionManager FactionManager => Current.Game.factionManager;
    }

    public static class Rand
    {
        /// <summary>
        /// A fixed seed, so every run draws the same sequence, unlike the host's Rand, which starts
        /// from a time-based seed.
        /// </summary>
        private static Random random = new Random(42);
        public static float Value => (float)random.NextDouble();
        public static float Range(float min, float max) => min + (max - min) * Value;
        public static int RangeInclusive(int min, int max) => random.Next(min, max + 1);
    }

    public static class Gen
    {
        public static T MemberwiseClone<T>(T obj) => (T)typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(obj, null);
        public static Vector3 RandomHorizontalVector(float max) => new Vector3(Rand.Range(-max, max), 0f, Rand.Range(-max, max));
    }

    public struct NamedArgument
    {
        public object arg;
        public string label;
        public NamedArgument(object arg, string label) { this.arg = arg; this.label = label; }
        public override string ToString() => arg is Pawn p ? p.LabelShort : arg?.ToString();
    }

    public static class GenExtensions
    {
        public static bool NullOrEmpty(this string s) => string.IsNullOrEmpty(s);
        public static string CapitalizeFirst(this string s) => string.IsNullOrEmpty(s) ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);
        public static bool NullOrEmpty<T>(this List<T> list) => list == null || list.Count == 0;
        public static bool Any<T>(this List<T> list, Func<T, bool> predicate) => Enumerable.Any(list, predicate);
        public static T FirstOrDefault<T>(this List<T> list, Func<T, bool> predicate) => Enumerable.FirstOrDefault(list, predicate);
        public static int SecondsToTicks(this float seconds) => Mathf.RoundToInt(60f * seconds);
        public static string ToStringTicksToPeriod(this int ticks) => ticks >= 2500 ? $"{ticks / 2500f:0.0} hours" : $"{ticks / 60f:0.0} seconds";
        public static float AngleFlat(this Vector3 v)
        {
            if (v.x == 0f && v.z == 0f) return 0f;
            double a = Math.Atan2(v.x, v.z) * 180.0 / Math.PI;
            return (float)(a < 0 ? a + 360.0 : a);
        }
        public static Rect ContractedBy(this Rect r, float margin) => new Rect(r.x + margin, r.y + margin, r.width - 2f * margin, r.height - 2f * margin);
        public static float AltitudeFor(this AltitudeLayer layer) => (float)layer * 0.4f;
        public static Vector3 TrueCenter(this Thing t) => t.Position.ToVector3Shifted();
        public static NamedArgument Named(this object arg, string label) => new NamedArgument(arg, label);
        /// <summary>
        /// Offsets the tick count by the raw thingIDNumber, while the host offsets by a hash of the
        /// ID, so a thing lands on its interval on different ticks here. With interval 250 and ID
        /// 3, ticks 247, 497 and so on match.
        /// </summary>
        public static bool IsHashIntervalTick(this Thing t, int interval) => (Find.TickManager.TicksGame + t.thingIDNumber) % interval == 0;
        public static T TryGetComp<T>(this Thing t) where T : ThingComp => (t as ThingWithComps)?.GetComp<T>();
    }

    public static class Vector3Utility
    {
        public static Vector3 HorizontalVectorFromAngle(float angle) =>
            new Vector3((float)Math.Sin(angle * Math.PI / 180.0), 0f, (float)Math.Cos(angle * Math.PI / 180.0));
    }
}

namespace RimWorld
{
    using Verse;

    public class Faction : ILoadReferenceable
    {
        public int loadID;
        public string name;
        public bool isPlayer;

        public static Faction OfPlayer => Find.FactionManager.OfPlayer;
        /// <summary>The stand-in's one hostile faction.</summary>
        public static Faction OfMechanoids => Find.FactionManager.OfMechanoids;

        /// <summary>
        /// Hostility here depends only on the player flag: two different factions are hostile when
        /// either is the player's, and two non-player factions never are. The host reads the
        /// relation between the factions instead.
        /// </summary>
        public bool HostileTo(Faction other) => other != null && other != this && (isPlayer || other.isPlayer);
        public string GetUniqueLoadID() => "Faction_" + loadID;
        public override string ToString() => name;
    }

    public class FactionManager
    {
        public readonly List<Faction> allFactions = new List<Faction>
        {
            new Faction { loadID = 0, name = "Player colony", isPlayer = true },
            new Faction { loadID = 1, name = "Hostile mechanoids" }
        };
        public Faction OfPlayer => allFactions[0];
        public Faction OfMechanoids => allFactions[1];
    }
}

namespace RimWorld.Planet
{
    using Verse;

    public class MapParent
    {
        public string label;
        public string LabelCap => label.CapitalizeFirst();
    }

    public struct PlanetTile
    {
        public int tileId;
        public PlanetTile(int tileId) { this.tileId = tileId; }
        public static explicit operator PlanetTile(int tileId) => new PlanetTile(tileId);
    }
}
