// Stand-in for the host game: def classes, the def database and the def data types that the
// mod's XML fills.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RimWorld;

namespace Verse
{
    public class Def
    {
        public string defName = "UnnamedDef";
        public string label;
        public string description;
        public List<DefModExtension> modExtensions;
        public ModContentPack modContentPack;

        public string LabelCap => string.IsNullOrEmpty(label) ? defName : label.CapitalizeFirst();

        public T GetModExtension<T>() where T : DefModExtension => modExtensions?.OfType<T>().FirstOrDefault();

        public virtual void ResolveReferences() { }

        public override string ToString() => defName;
    }

    public class DefModExtension { }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly List<T> defsList = new List<T>();
        private static readonly Dictionary<string, T> defsByName = new Dictionary<string, T>();

        public static IEnumerable<T> AllDefs => defsList;
        public static List<T> AllDefsListForReading => defsList;

        public static void Add(T def)
        {
            // A second def with the same defName silently replaces the first here and also drops
            // it from the list, whereas RimWorld logs an error for a duplicate defName.
            if (defsByName.TryGetValue(def.defName, out T old)) defsList.Remove(old);
            defsByName[def.defName] = def;
            defsList.Add(def);
        }

        public static T GetNamed(string defName, bool errorOnFail = true)
        {
            if (defName != null && defsByName.TryGetValue(defName, out T def)) return def;
            if (errorOnFail) Log.Error($"Failed to find {typeof(T).Name} named {defName}. There are {defsList.Count} defs of this type loaded.");
            return null;
        }

        public static T GetNamedSilentFail(string defName) => GetNamed(defName, false);
    }

    /// <summary>Non-generic access to DefDatabase&lt;T&gt; for the loader and the Scribe.</summary>
    public static class GenDefDatabase
    {
        public static void AddDef(Def def) =>
            typeof(DefDatabase<>).MakeGenericType(def.GetType()).GetMethod("Add").Invoke(null, new object[] { def });

        public static Def GetDefSilentFail(Type defType, string defName) =>
            (Def)typeof(DefDatabase<>).MakeGenericType(defType).GetMethod("GetNamedSilentFail").Invoke(null, new object[] { defName });
    }

    public enum ThingCategory { None, Item, Pawn, Building, Mote, Ethereal }

    public enum Traversability { Standable, PassThroughOnly, Impassable }

    public class ThingDef : Def
    {
        public Type thingClass = typeof(Thing);
        public ThingCategory category;
        public Traversability passability;
        public bool destroyable = true;
        public bool mineable;
        public List<CompProperties> comps = new List<CompProperties>();
        public List<VerbProperties> verbs;
        public List<StatModifier> statBases;
        public RaceProperties race;
        public GraphicData graphicData;
        public ProjectileProperties projectile;

        public bool IsBuildingArtificial => category == ThingCategory.Building && !mineable;
        public List<VerbProperties> Verbs => verbs ?? new List<VerbProperties>();

        public static ThingDef Named(string defName) => DefDatabase<ThingDef>.GetNamed(defName);
    }

    public class RaceProperties
    {
        public bool humanlike;
        public bool isMechanoid;
        public bool Humanlike => humanlike;
        public bool IsMechanoid => isMechanoid;
    }

    public class GraphicData
    {
        public string texPath;
        private Graphic graphic;
        public Graphic Graphic => texPath == null ? null : graphic ??= new Graphic(texPath);
    }

    public class Graphic
    {
        public string path;
        public Texture2D texture;

        /// <summary>Finds its texture as the host does, which logs an error when it is missing.</summary>
        public Graphic(string path)
        {
            this.path = path;
            texture = ContentFinder<Texture2D>.Get(path);
        }
    }

    public class ProjectileProperties
    {
        public ThingDef beamMoteDef;
    }

    public class StatDef : Def
    {
        public float defaultBaseValue;
    }

    public class StatModifier
    {
        public StatDef stat;
        public float value;
    }

    public static class StatExtension
    {
        /// <summary>
        /// Only the def's statBases entry or the stat's default is read here, whereas RimWorld's
        /// stat value goes through the stat's worker, which also applies offsets and factors from
        /// sources such as apparel and hediffs.
        /// </summary>
        public static float GetStatValue(this Thing thing, StatDef stat)
        {
            StatModifier mod = thing.def?.statBases?.FirstOrDefault(s => s.stat == stat);
            return mod?.value ?? stat.defaultBaseValue;
        }
    }

    public class HediffDef : Def
    {
        public Type hediffClass = typeof(Hediff);
        public float initialSeverity = 1f;

        public static HediffDef Named(string defName) => DefDatabase<HediffDef>.GetNamed(defName);
    }

    public class DamageDef : Def
    {
        public bool harmsHealth = true;
        public SoundDef soundExplosion;
    }

    public class SoundDef : Def { }

    public class FleckDef : Def { }

    public class EffecterDef : Def
    {
        /// <summary>Effects are not drawn in the stand-in.</summary>
        public void SpawnAttached(Thing target, Map map, float scale) { }
    }

    public class MentalStateDef : Def { }

    public class KeyBindingDef : Def { }

    public class PawnKindDef : Def
    {
        public ThingDef race;
        public List<AbilityDef> abilities;
    }

    public class MechWorkModeDef : Def { }

    public class JobDef : Def { }

    public class RecordDef : Def { }

    public class ConceptDef : Def { }

    public class MessageTypeDef : Def { }

    public class MainButtonDef : Def
    {
        public Type tabWindowClass;
        private MainTabWindow tabWindow;

        /// <summary>The window this button opens; made once, as the host's main tabs do.</summary>
        public MainTabWindow TabWindow => tabWindow ??= (MainTabWindow)Activator.CreateInstance(tabWindowClass);
    }

    public class CompProperties
    {
        public Type compClass = typeof(ThingComp);
    }

    public class VerbProperties
    {
        public Type verbClass;
        public float range = 1.42f;
        public float warmupTime;
        public float defaultCooldownTime;
        public int burstShotCount = 1;
        public int ticksBetweenBurstShots = 15;
    }

    public class PawnRenderNodeProperties
    {
        public Type nodeClass = typeof(PawnRenderNode);
        public Type workerClass = typeof(PawnRenderNodeWorker);
        public string texPath;
    }

    public struct IntRange
    {
        public int min, max;
        public IntRange(int min, int max) { this.min = min; this.max = max; }
        public int RandomInRange => Rand.RangeInclusive(min, max);
        public static IntRange FromString(string s)
        {
            string[] parts = s.Split('~');
            int a = int.Parse(parts[0].Trim());
            return new IntRange(a, parts.Length > 1 ? int.Parse(parts[1].Trim()) : a);
        }
    }
}

namespace RimWorld
{
    using Verse;

    public class AbilityDef : Def
    {
        public IntRange cooldownTicksRange;
        public VerbProperties verbProperties = new VerbProperties();
        public List<AbilityCompProperties> comps = new List<AbilityCompProperties>();
    }

    public class AbilityCompProperties
    {
        public Type compClass;
    }

    public class CompProperties_AbilityEffect : AbilityCompProperties { }

    public class CompProperties_Power : CompProperties
    {
        public float basePowerConsumption;
    }

    public class CompProperties_OverseerSubject : CompProperties
    {
        public int delayUntilFeralCheck = 60000;

        public CompProperties_OverseerSubject() { compClass = typeof(CompOverseerSubject); }
    }
}
