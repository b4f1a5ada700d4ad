// Stand-in for the host game's start: loads a mod folder (About.xml, Defs XML, keyed strings,
// textures, the assemblies in Assemblies/), constructs its Mod classes, reads and writes mod
// settings, and makes the host's own core defs in code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using UnityEngine;
using RimWorld;

namespace Verse
{
    public static class GenTypes
    {
        private static readonly string[] HostNamespaces = { "Verse", "RimWorld", "Verse.AI", "RimWorld.Planet", "Verse.Sound", "UnityEngine" };

        public static Type GetTypeInAnyAssembly(string name)
        {
            var assemblies = new List<Assembly> { typeof(Def).Assembly };
            assemblies.AddRange(LoadedModManager.RunningMods.SelectMany(m => m.assemblies));
            foreach (Assembly a in assemblies)
            {
                Type t = a.GetType(name);
                if (t != null) return t;
            }
            foreach (string ns in HostNamespaces)
            {
                Type t = typeof(Def).Assembly.GetType(ns + "." + name);
                if (t != null) return t;
            }
            return assemblies.SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.Name == name) ?? Type.GetType(name);
        }
    }

    /// <summary>Reads def XML: element names are fields, li are list items, Class picks a subclass,
    /// def-typed fields are resolved by defName once every def is loaded.</summary>
    public static class DirectXmlLoader
    {
        public static void LoadDefs(ModContentPack pack)
        {
            string dir = Path.Combine(pack.RootDir, "Defs");
            if (!Directory.Exists(dir)) return;
            var resolvers = new List<Action>();
            var loaded = new List<Def>();
            foreach (string file in Directory.GetFiles(dir, "*.xml", SearchOption.AllDirectories).OrderBy(f => f))
            {
                // Only the Class attribute is honoured. Name, ParentName and Abstract are ignored
                // here, so no XML inheritance happens and abstract entries become defs, unlike
                // RimWorld, which merges parents before building defs and skips abstract ones.
                foreach (XElement el in XElement.Load(file).Elements())
                {
                    Type t = GenTypes.GetTypeInAnyAssembly(el.Name.LocalName);
                    if (t == null || !typeof(Def).IsAssignableFrom(t))
                    {
                        Log.Error($"Could not find a def class named {el.Name.LocalName} ({Path.GetFileName(file)}).");
                        continue;
                    }
                    var def = (Def)ObjectFromXml(el, t, resolvers);
                    def.modContentPack = pack;
                    GenDefDatabase.AddDef(def);
                    loaded.Add(def);
                }
            }
            foreach (Action r in resolvers) r();
            foreach (Def d in loaded) d.ResolveReferences();
        }

        private static Def ResolveDef(Type defType, string name)
        {
            Def def = GenDefDatabase.GetDefSilentFail(defType, name);
            if (def == null) Log.Error($"Could not resolve cross-reference to {defType.Name} named {name}.");
            return def;
        }

        public static object ObjectFromXml(XElement el, Type type, List<Action> resolvers)
        {
            string cls = el.Attribute("Class")?.Value;
            if (cls != null)
            {
                Type sub = GenTypes.GetTypeInAnyAssembly(cls);
                if (sub == null) Log.Error($"Could not find type named {cls}.");
                else type = sub;
            }
            if (type == typeof(Type))
            {
                Type t = GenTypes.GetTypeInAnyAssembly(el.Value.Trim());
                if (t == null) Log.Error($"Could not find type named {el.Value.Trim()}.");
                return t;
            }
            if (ParseHelper.CanParse(type)) return ParseHelper.FromString(el.Value, type);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                Type itemType = type.GetGenericArguments()[0];
                foreach (XElement li in el.Elements("li"))
                {
                    if (typeof(Def).IsAssignableFrom(itemType))
                    {
                        int index = list.Add(null);
                        string name = li.Value.Trim();
                        resolvers.Add(() => list[index] = ResolveDef(itemType, name));
                    }
                    else list.Add(ObjectFromXml(li, itemType, resolvers));
                }
                return list;
            }
            object obj = Activator.CreateInstance(type, true);
            foreach (XElement child in el.Elements())
            {
                FieldInfo f = type.GetField(child.Name.LocalName, BindingFlags.Public | BindingFlags.Instance);
                if (f == null)
                {
                    Log.Error($"XML error: {child.Name.LocalName} doesn't correspond to any field in type {type.Name}.");
                    continue;
                }
                if (typeof(Def).IsAssignableFrom(f.FieldType))
                {
                    string name = child.Value.Trim();
                    resolvers.Add(() => f.SetValue(obj, ResolveDef(f.FieldType, name)));
                }
                else f.SetValue(obj, ObjectFromXml(child, f.FieldType, resolvers));
            }
            return obj;
        }
    }

    public class ModContentPack
    {
        public string RootDir;
        public string Name;
        public string PackageId;
        public List<Assembly> assemblies = new List<Assembly>();

        public ModContentPack(string rootDir, string name, string packageId)
        {
            RootDir = rootDir;
            Name = name;
            PackageId = packageId;
        }

        /// <summary>Loads each dll in Assemblies/ (by name, so a copy the program already loaded is reused).</summary>
        public void LoadAssemblies()
        {
            string dir = Path.Combine(RootDir ?? "", "Assemblies");
            if (!Directory.Exists(dir)) return;
            foreach (string file in Directory.GetFiles(dir, "*.dll"))
            {
                Assembly asm;
                try { asm = Assembly.Load(AssemblyName.GetAssemblyName(file)); }
                catch (FileNotFoundException) { asm = Assembly.LoadFrom(file); }
                assemblies.Add(asm);
            }
        }

        public override string ToString() => Name;
    }

    public class Mod
    {
        private readonly ModContentPack intContent;
        private ModSettings modSettings;

        public Mod(ModContentPack content) { intContent = content; }

        public ModContentPack Content => intContent;

        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (modSettings == null)
            {
                modSettings = LoadedModManager.ReadModSettings<T>(intContent.PackageId, GetType().Name);
                modSettings.Mod = this;
            }
            return modSettings as T;
        }

        public void WriteSettings() => modSettings?.Write();

        public virtual void DoSettingsWindowContents(Rect inRect) { }

        public virtual string SettingsCategory() => "";
    }

    public class ModSettings : IExposable
    {
        public Mod Mod;

        public virtual void ExposeData() { }

        public void Write() => LoadedModManager.WriteModSettings(Mod.Content.PackageId, Mod.GetType().Name, this);
    }

    public static class GenFilePaths
    {
        /// <summary>Where mod settings files live; a run may point it elsewhere before loading.</summary>
        public static string ConfigFolderPath = Path.Combine(Path.GetTempPath(), "ProtossMechHost", "Config");

        public static string SettingsFilePath(string modId, string modHandleName) =>
            Path.Combine(ConfigFolderPath, $"Mod_{modId}_{modHandleName}.xml");
    }

    public static class LoadedModManager
    {
        private static readonly List<ModContentPack> runningMods = new List<ModContentPack>();
        private static readonly List<Mod> runningModClasses = new List<Mod>();

        public static IEnumerable<ModContentPack> RunningMods => runningMods;
        public static IEnumerable<Mod> ModHandles => runningModClasses;

        /// <summary>The host's start for one mod folder.</summary>
        public static ModContentPack LoadMod(string folder)
        {
            CoreDefs.EnsureMade();
            XElement about = XElement.Load(Path.Combine(folder, "About", "About.xml"));
            var pack = new ModContentPack(folder, about.Element("name")?.Value, about.Element("packageId")?.Value);
            runningMods.Add(pack);
            pack.LoadAssemblies();
            DirectXmlLoader.LoadDefs(pack);
            LanguageDatabase.LoadKeyed(Path.Combine(folder, "Languages", "English", "Keyed"));
            List<Type> modTypes = pack.assemblies.SelectMany(a => a.GetTypes()).ToList();
            // Mod classes are built here only after the defs are loaded, whereas RimWorld
            // constructs them before any def XML is read.
            foreach (Type t in modTypes.Where(t => t.IsSubclassOf(typeof(Mod)) && !t.IsAbstract))
                runningModClasses.Add((Mod)Activator.CreateInstance(t, pack));
            foreach (Type t in modTypes.Where(t => t.IsDefined(typeof(StaticConstructorOnStartup), false)))
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
            Log.Message($"Loaded mod {pack.Name}: {pack.assemblies.Count} assemblies, {runningModClasses.Count} mod classes.");
            return pack;
        }

        public static T ReadModSettings<T>(string modId, string modHandleName) where T : ModSettings, new()
        {
            string path = GenFilePaths.SettingsFilePath(modId, modHandleName);
            T settings = null;
            if (File.Exists(path)) Scribe.LoadFile(path, null, () => Scribe_Deep.Look(ref settings, "ModSettings"));
            return settings ?? new T();
        }

        public static void WriteModSettings(string modId, string modHandleName, ModSettings settings) =>
            Scribe.SaveFile(GenFilePaths.SettingsFilePath(modId, modHandleName), "SettingsBlock", () => Scribe_Deep.Look(ref settings, "ModSettings"));
    }

    public static class LanguageDatabase
    {
        private static readonly Dictionary<string, string> keyed = new Dictionary<string, string>
        {
            ["All"] = "All",
            ["CommandDraftLabel"] = "Draft",
            ["CommandUndraftLabel"] = "Undraft",
            ["CommandToggleDraftDesc"] = "Draft or undraft this pawn to take direct control of it.",
            ["IsIncapped"] = "{0} is incapacitated."
        };

        public static void LoadKeyed(string dir)
        {
            if (!Directory.Exists(dir)) return;
            foreach (string file in Directory.GetFiles(dir, "*.xml"))
                foreach (XElement el in XElement.Load(file).Elements())
                    keyed[el.Name.LocalName] = el.Value;
        }

        public static bool TryGet(string key, out string text) => keyed.TryGetValue(key, out text);
    }

    public static class Translator
    {
        /// <summary>The keyed string (or the key), with {0}.. and {NAME} placeholders filled from the args.</summary>
        public static string Translate(this string key, params object[] args)
        {
            string text = LanguageDatabase.TryGet(key, out string found) ? found : key;
            for (int i = 0; i < args.Length; i++)
            {
                string value = args[i] is Pawn p ? p.LabelShort : args[i]?.ToString();
                text = text.Replace("{" + i + "}", value);
                if (args[i] is NamedArgument named && named.label != null) text = text.Replace("{" + named.label + "}", value);
            }
            return text;
        }
    }

    public static class ContentFinder<T> where T : class
    {
        private static readonly Dictionary<string, T> cache = new Dictionary<string, T>();

        /// <summary>Finds Textures/&lt;path&gt;.png in a loaded mod; logs an error when a required one is missing.</summary>
        public static T Get(string itemPath, bool reportFailure = true)
        {
            if (cache.TryGetValue(itemPath, out T found)) return found;
            if (typeof(T) == typeof(Texture2D) && LoadedModManager.RunningMods.Any(m => m.RootDir != null && File.Exists(Path.Combine(m.RootDir, "Textures", itemPath + ".png"))))
                return cache[itemPath] = new Texture2D(itemPath) as T;
            if (reportFailure) Log.Error($"Could not load {typeof(T).Name} at '{itemPath}' in any active mod.");
            return null;
        }
    }

    /// <summary>The host's own defs that the mod names (made in code, in the "Core" package).</summary>
    public static class CoreDefs
    {
        private static bool made;
        private static ModContentPack core;

        private static T Make<T>(string defName, Action<T> init = null) where T : Def, new()
        {
            var def = new T { defName = defName, label = defName.ToLowerInvariant(), modContentPack = core };
            init?.Invoke(def);
            DefDatabase<T>.Add(def);
            return def;
        }

        public static void EnsureMade()
        {
            if (made) return;
            made = true;
            // The host's defs exist here only as these code-made entries, with just the fields the
            // mod uses, and they are assigned to the DefOf fields by hand. In RimWorld they come
            // from the Core content's XML, and DefOf fields are filled by name through reflection.
            core = new ModContentPack(null, "Core", "core");
            DamageDefOf.EMP = Make<DamageDef>("EMP", d => d.harmsHealth = false);
            DamageDefOf.Bomb = Make<DamageDef>("Bomb");
            DamageDefOf.Blunt = Make<DamageDef>("Blunt");
            DamageDefOf.Extinguish = Make<DamageDef>("Extinguish", d => d.harmsHealth = false);
            SoundDefOf.EnergyShield_AbsorbDamage = Make<SoundDef>("EnergyShield_AbsorbDamage");
            SoundDefOf.EnergyShield_Reset = Make<SoundDef>("EnergyShield_Reset");
            SoundDefOf.Psycast_Skip_Entry = Make<SoundDef>("Psycast_Skip_Entry");
            SoundDefOf.Psycast_Skip_Exit = Make<SoundDef>("Psycast_Skip_Exit");
            SoundDefOf.DraftOn = Make<SoundDef>("DraftOn");
            SoundDefOf.DraftOff = Make<SoundDef>("DraftOff");
            FleckDefOf.ExplosionFlash = Make<FleckDef>("ExplosionFlash");
            FleckDefOf.HeatGlow = Make<FleckDef>("HeatGlow");
            FleckDefOf.PsycastAreaEffect = Make<FleckDef>("PsycastAreaEffect");
            EffecterDefOf.Shield_Break = Make<EffecterDef>("Shield_Break");
            MessageTypeDefOf.PositiveEvent = Make<MessageTypeDef>("PositiveEvent");
            MessageTypeDefOf.NegativeEvent = Make<MessageTypeDef>("NegativeEvent");
            MessageTypeDefOf.RejectInput = Make<MessageTypeDef>("RejectInput");
            StatDefOf.ArmorRating_Sharp = Make<StatDef>("ArmorRating_Sharp");
            StatDefOf.MaxHitPoints = Make<StatDef>("MaxHitPoints", d => d.defaultBaseValue = 100f);
            RecordDefOf.ShotsFired = Make<RecordDef>("ShotsFired");
            ConceptDefOf.Drafting = Make<ConceptDef>("Drafting");
            KeyBindingDefOf.Command_ColonistDraft = Make<KeyBindingDef>("Command_ColonistDraft");
            JobDefOf.Goto = Make<JobDef>("Goto");
            MechWorkModeDefOf.Work = Make<MechWorkModeDef>("Work");
            MechWorkModeDefOf.Escort = Make<MechWorkModeDef>("Escort");
            MentalStateDefOf.Berserk = Make<MentalStateDef>("Berserk");
            Make<HediffDef>("Flu");
            Make<HediffDef>("Burn");
            ThingDef human = Make<ThingDef>("Human", d => { d.thingClass = typeof(Pawn); d.category = ThingCategory.Pawn; d.race = new RaceProperties { humanlike = true }; });
            Make<PawnKindDef>("Colonist", d => d.race = human);
            Make<ThingDef>("Granite", d => { d.thingClass = typeof(Building); d.category = ThingCategory.Building; d.mineable = true; d.passability = Traversability.Impassable; });
            Make<ThingDef>("StandingLamp", d =>
            {
                d.thingClass = typeof(Building);
                d.category = ThingCategory.Building;
                d.comps.Add(new CompProperties_Power { compClass = typeof(CompPowerTrader), basePowerConsumption = 75f });
            });
            Make<ThingDef>("Apparel_Vest", d =>
            {
                d.thingClass = typeof(Apparel);
                d.category = ThingCategory.Item;
                d.statBases = new List<StatModifier> { new StatModifier { stat = StatDefOf.ArmorRating_Sharp, value = 1f } };
            });
        }
    }
}

namespace RimWorld
{
    using Verse;

    public static class DamageDefOf { public static DamageDef EMP, Bomb, Blunt, Extinguish; }
    public static class SoundDefOf { public static SoundDef EnergyShield_AbsorbDamage, EnergyShield_Reset, Psycast_Skip_Entry, Psycast_Skip_Exit, DraftOn, DraftOff; }
    public static class FleckDefOf { public static FleckDef ExplosionFlash, HeatGlow, PsycastAreaEffect; }
    public static class EffecterDefOf { public static EffecterDef Shield_Break; }
    public static class MessageTypeDefOf { public static MessageTypeDef PositiveEvent, NegativeEvent, RejectInput; }
    public static class StatDefOf { public static StatDef ArmorRating_Sharp, MaxHitPoints; }
    public static class RecordDefOf { public static RecordDef ShotsFired; }
    public static class ConceptDefOf { public static ConceptDef Drafting; }
    public static class KeyBindingDefOf { public static KeyBindingDef Command_ColonistDraft; }
    public static class JobDefOf { public static JobDef Goto; }
    public static class MechWorkModeDefOf { public static MechWorkModeDef Work, Escort; }
    public static class MentalStateDefOf { public static MentalStateDef Berserk; }
}
