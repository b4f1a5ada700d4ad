using System;
using System.IO;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProtossMech.Tests
{
    /// <summary>Loads the mod folder once, exactly as the example does; the host is static, so tests run one at a time.</summary>
    public class HostFixture
    {
        public static readonly string ConfigDir = Path.Combine(Path.GetTempPath(), "ProtossMechTests-" + Guid.NewGuid().ToString("N"));

        public HostFixture()
        {
            GenFilePaths.ConfigFolderPath = ConfigDir;
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "About", "About.xml"))) dir = Path.GetDirectoryName(dir);
            Host.Pack = LoadedModManager.LoadMod(dir);
        }
    }

    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<HostFixture> { }

    public static class Host
    {
        public static ModContentPack Pack;
        public static Map Map;

        /// <summary>Starts a game as on a fresh install: the mod's settings hold no hediff entries.</summary>
        public static Map NewGame()
        {
            ProtossMechMain.Settings.hediffAllowDict.Clear();
            return Map = Current.StartNewGame(60);
        }

        public static Pawn Spawn(string kind, Faction faction, int x, int z) =>
            (Pawn)GenSpawn.Spawn(PawnGenerator.GeneratePawn(DefDatabase<PawnKindDef>.GetNamed(kind), faction), new IntVec3(x, 0, z), Map);

        public static Thing SpawnThing(string def, int x, int z, Faction faction = null)
        {
            Thing t = ThingMaker.MakeThing(ThingDef.Named(def));
            t.SetFaction(faction);
            return GenSpawn.Spawn(t, new IntVec3(x, 0, z), Map);
        }

        public static void Tick(int n)
        {
            for (int i = 0; i < n; i++) Find.TickManager.DoSingleTick();
        }

        public static Ability Ability(Pawn p, string def) => p.abilities.GetAbility(DefDatabase<AbilityDef>.GetNamed(def));

        /// <summary>Draws one interface frame and returns every label it showed.</summary>
        public static string[] Frame()
        {
            UIRoot.UIRootOnGUI();
            return Widgets.drawn.Select(d => d.text).ToArray();
        }

        /// <summary>Clicks the centre of the first label starting with text in the last frame, then draws the next frame.</summary>
        public static string[] Click(string text)
        {
            Rect r = Widgets.drawn.First(d => d.text.StartsWith(text)).rect;
            Event.current = new Event { type = EventType.MouseDown, mousePosition = r.center };
            UIRoot.UIRootOnGUI();
            Event.current = null;
            return Frame();
        }

        public static Pawn Mechanitor(int x, int z)
        {
            Pawn m = Spawn("Colonist", Faction.OfPlayer, x, z);
            m.mechanitor = new Pawn_MechanitorTracker(m);
            return m;
        }
    }
}
