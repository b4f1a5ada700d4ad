// The host's part, as a console program: loads the mod folder (the repo root) through the host
// stand-in, starts a game with a map, spawns some of the mod's mechs, ticks and prints what the
// host would show.
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using RimWorld;
using Verse;

// Drives one scripted session against the loaded mod in a fixed order: settings folder, mod load,
// then a game whose spawning, ticking, UI pass and save/load all work through the shared state
// behind Current and Find that each step leaves for the next. The mod folder is the first argument
// or, failing that, the nearest folder at or above the program's own directory that holds
// About/About.xml. Results are only printed, and nothing is returned or checked.
string modFolder = args.Length > 0 ? args[0] : FindModFolder(AppContext.BaseDirectory);
// Set before LoadMod because mod classes built during loading may read their settings file from
// this folder, which keeps those files under the temp directory.
GenFilePaths.ConfigFolderPath = Path.Combine(Path.GetTempPath(), "ProtossMechExample");
LoadedModManager.LoadMod(modFolder);
foreach (var method in Harmony.GetAllPatchedMethods())
    Console.WriteLine($"Patched {method.DeclaringType.Name}.{method.Name}");

Map map = Current.StartNewGame(40);
Pawn Spawn(string kind, Faction faction, int x, int z) =>
    (Pawn)GenSpawn.Spawn(PawnGenerator.GeneratePawn(DefDatabase<PawnKindDef>.GetNamed(kind), faction), new IntVec3(x, 0, z), map);
void Tick(int n) { for (int i = 0; i < n; i++) Find.TickManager.DoSingleTick(); }

Pawn purifier = Spawn("PMP_Purifier", Faction.OfPlayer, 10, 10);
Pawn disruptor = Spawn("PMP_Disruptor", Faction.OfPlayer, 10, 14);
Pawn enemy = Spawn("Colonist", Faction.OfMechanoids, 30, 10);
Tick(300);
Console.WriteLine($"Hostile hit points after the purifier's turrets fired: {enemy.health.HitPoints}");

purifier.TakeDamage(new DamageInfo(DamageDefOf.Blunt, 30f));
var shield = purifier.GetComp<ProtossMech.ProtossMechShield>();
Console.WriteLine($"Purifier shield after a 30-point hit (hardened): {shield.Energy}/{shield.EnergyMax}");

Find.Selector.Select(purifier);
UIRoot.UIRootOnGUI();
Console.WriteLine("Purifier gizmos: " + string.Join(" | ", Widgets.drawn.Select(d => d.text)));

var nova = disruptor.abilities.abilities[0];
nova.verb.TryStartCastOn(new LocalTargetInfo(new IntVec3(28, 0, 12)));
Tick(700);
Console.WriteLine($"Hostile after the purification nova: {(enemy.Dead ? "dead" : enemy.health.HitPoints.ToString())}");
foreach (Message m in Messages.liveMessages) Console.WriteLine($"Message: {m.text}");

string save = Path.Combine(Path.GetTempPath(), "ProtossMechExample", "example-save.xml");
GameDataSaveLoader.SaveGame(save);
GameDataSaveLoader.LoadGame(save);
Console.WriteLine($"Loaded the saved game: {Find.CurrentMap.mapPawns.AllPawns.Count()} pawns, tick {Find.TickManager.TicksGame}");

static string FindModFolder(string dir)
{
    while (dir != null && !File.Exists(Path.Combine(dir, "About", "About.xml"))) dir = Path.GetDirectoryName(dir);
    // The loop climbs one parent at a time until About/About.xml exists. Path.GetDirectoryName of
    // a root gives null, which ends the loop and reaches the throw.
    return dir ?? throw new DirectoryNotFoundException("No mod folder (About/About.xml) above " + AppContext.BaseDirectory);
}
