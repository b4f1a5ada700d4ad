/*
 * Checks that the mod is wired up in the shared test host. It confirms that the Harmony patches
 * are applied and that every def, texture and translation key the code names exists. It also
 * confirms that every concrete mod class the game builds from XML is referenced by some loaded
 * def. The third test finds those referenced types by reflecting over the loaded defs and compares
 * them with the mod assembly, so any class that no def names makes it fail. The tests only read
 * state left by host startup and never call NewGame.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using Verse;
using Xunit;

namespace ProtossMech.Tests
{
    /// <summary>
    /// Being in the Host collection makes xUnit run these tests one at a time against the same host
    /// instead of in parallel.
    /// </summary>
    [Collection("Host")]
    public class LoadTests
    {
        /// <summary>
        /// All types in the mod assembly, read once and shared by the patch count and the
        /// def-coverage test.
        /// </summary>
        private static readonly Type[] ModTypes = typeof(ProtossMechMain).Assembly.GetTypes();

        [Fact]
        public void LoadingTheModAppliesEveryPatchAndReadsSettings()
        {
            // Names take the form DeclaringType.Method, so patched properties appear as get_
            // accessors, as in the second Contains check.
            var patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).ToList();
            int patchClasses = ModTypes.Count(t => t.IsDefined(typeof(HarmonyPatch), false));
            Assert.Equal(9, patchClasses);
            // The number of distinct patched methods must equal the number of [HarmonyPatch]
            // classes, so each class targets one method and no two target the same one.
            Assert.Equal(patchClasses, patched.Distinct().Count());
            Assert.Contains("Pawn_HealthTracker.AddHediff", patched);
            Assert.Contains("Pawn.get_IsColonistPlayerControlled", patched);
            Assert.NotNull(ProtossMechMain.Settings);
            // Single() also fails if the host created more than one ProtossMechMain handle.
            Assert.Same(ProtossMechMain.Instance, LoadedModManager.ModHandles.OfType<ProtossMechMain>().Single());
            Assert.Equal("Protoss Mech", Host.Pack.Name);
        }

        [Fact]
        public void EveryNameTheCodeLooksUpResolves()
        {
            foreach (string name in new[] { "Pylon", "Pylon_OverCharged", "ForceFieldWall", "GuardianShieldUnit", "PMP_SecondaryExplosionManager", "PMP_PurificationNova" })
                Assert.NotNull(DefDatabase<ThingDef>.GetNamed(name, false));
            // The explosion manager def must carry exactly one secondary-explosion comp:
            // SingleOrDefault returns null for none and throws for two.
            Assert.NotNull(ThingDef.Named("PMP_SecondaryExplosionManager").comps.OfType<CompProperties_SecondaryExplosion>().SingleOrDefault());
            Assert.NotNull(DefDatabase<DamageDef>.GetNamed("AntiArmorShock", false));
            // The hediff name comes from a freshly constructed props object, so the check follows
            // whatever default the class sets.
            Assert.NotNull(DefDatabase<HediffDef>.GetNamed(new CompProperties_PurifierReconstruct().reconstructHediff, false));
            Assert.All(ProtossMechMain.DefaultAllowedHediffs, h => Assert.NotNull(DefDatabase<HediffDef>.GetNamed(h, false)));
            Assert.NotNull(ContentFinder<UnityEngine.Texture2D>.Get("Things/Abilities/Reconstruction", false));
            // Gathers every texPath element from the XML in the mod's Defs folder; NotEmpty stops
            // a wrong folder from passing the All check with nothing in it.
            var texPaths = Directory.GetFiles(Path.Combine(Host.Pack.RootDir, "Defs"), "*.xml").SelectMany(f => System.Xml.Linq.XDocument.Load(f).Descendants("texPath")).ToList();
            Assert.NotEmpty(texPaths);
            Assert.All(texPaths, p => Assert.NotNull(ContentFinder<UnityEngine.Texture2D>.Get(p.Value, false)));

            string src = Path.Combine(Host.Pack.RootDir, "src");
            // The pattern matches a quoted key followed by .Translate(, with an optional closing
            // parenthesis between, so both "Key".Translate( and ("Key").Translate( are found.
            var keys = Directory.GetFiles(src, "*.cs").SelectMany(f => System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(f), "\"([A-Za-z_.]+)\"\\s*\\)?\\s*\\.Translate\\(").Select(m => m.Groups[1].Value)).Distinct().ToList();
            // This lower bound stops a broken pattern or a wrong folder from passing with zero
            // keys.
            Assert.True(keys.Count > 20);
            Assert.All(keys, k => Assert.True(LanguageDatabase.TryGet(k, out _), k));
            // Two keys that the source scan does not pick up are checked by name.
            Assert.All(new[] { "CommandUndraftLabel", "CommandDraftLabel" }, k => Assert.True(LanguageDatabase.TryGet(k, out _), k));
        }

        [Fact]
        public void EveryClassTheHostMakesFromDataIsNamedByADef()
        {
            var named = new System.Collections.Generic.HashSet<Type>();
            // Walks an object graph and records each runtime type it meets and every Type value it
            // finds, which is how compClass-style fields count as naming a class.
            void Walk(object o)
            {
                if (o == null || o is string || o.GetType().IsPrimitive) return;
                if (o is Type t) { named.Add(t); return; }
                named.Add(o.GetType());
                // Collections are entered item by item, but their own fields are not walked.
                if (o is System.Collections.IEnumerable list) { foreach (object item in list) Walk(item); return; }
                // Objects from the System namespace are recorded but not expanded.
                if (o.GetType().Namespace == "System") return;
                // Def-typed fields are not followed, because each def of interest is walked from
                // its own database and following links between defs could recurse without end;
                // ModContentPack is skipped as well.
                foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                    if (!typeof(Def).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(ModContentPack)) Walk(f.GetValue(o));
            }
            // Only these def databases are scanned, so a class named only by some other kind of
            // def would show up as missing.
            foreach (Def d in DefDatabase<ThingDef>.AllDefs.Cast<Def>().Concat(DefDatabase<HediffDef>.AllDefs).Concat(DefDatabase<AbilityDef>.AllDefs)
                         .Concat(DefDatabase<MainButtonDef>.AllDefs).Concat(DefDatabase<DefaultAllowedHediffsDef>.AllDefs).Concat(DefDatabase<PawnKindDef>.AllDefs))
                Walk(d);
            var hostBases = new[] { typeof(ThingComp), typeof(CompProperties), typeof(Verb), typeof(Hediff), typeof(Thing), typeof(DefModExtension),
                typeof(CompAbilityEffect), typeof(AbilityCompProperties), typeof(PawnRenderNodeWorker), typeof(MainTabWindow), typeof(Def) };
            // Concrete mod types that derive from any host base are the ones the game creates from
            // data.
            var fromData = ModTypes.Where(t => !t.IsAbstract && hostBases.Any(b => b.IsAssignableFrom(t))).ToList();
            // This lower bound stops a broken filter from passing with an empty list.
            Assert.True(fromData.Count > 40);
            // The type name is the failure message, so it points straight at the unreferenced
            // class.
            Assert.All(fromData, t => Assert.True(named.Contains(t), t.Name));
        }
    }
}
