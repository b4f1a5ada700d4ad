/*
 * Saves the running game to a file, loads it back, and checks that the mod's comps restore their
 * state and carry on working. Reload replaces every object. The tests therefore find each pawn
 * again by thingIDNumber through Loaded and compare it with values set before saving.
 */
using System.IO;
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace ProtossMech.Tests
{
    [Collection("Host")]
    public class SaveLoadTests
    {
        [Fact]
        public void ASavedGameComesBackWithEveryCompsState()
        {
            Host.NewGame();
            Pawn mechanitor = Host.Mechanitor(5, 5);
            Pawn sentry = Host.Spawn("PMP_Sentry", Faction.OfPlayer, 6, 5);
            sentry.GetComp<CompOverseerSubject>().ConnectTo(mechanitor);
            Pawn disruptor = Host.Spawn("PMP_Disruptor", Faction.OfPlayer, 10, 40);
            Pawn purifier = Host.Spawn("PMP_Purifier", Faction.OfPlayer, 30, 30);
            Pawn enemy = Host.Spawn("Colonist", Faction.OfMechanoids, 30, 50);
            Pawn nova = Host.Spawn("PMP_PurificationNova", Faction.OfPlayer, 50, 5);
            // Fires the purifier's target command at the enemy, so the turret comp has a
            // remembered target.
            purifier.GetComp<CompMultiTurretGun>().CompGetGizmosExtra().OfType<Command_Target>().Single().action(enemy);
            Host.Tick(250);
            disruptor.TakeDamage(new DamageInfo(DamageDefOf.Blunt, 50f));
            purifier.GetComp<PurifierReconstruct>().RecordRevival();
            Host.Tick(100);

            Reload();
            Pawn mechanitor2 = Loaded(mechanitor), sentry2 = Loaded(sentry), disruptor2 = Loaded(disruptor), purifier2 = Loaded(purifier), enemy2 = Loaded(enemy), nova2 = Loaded(nova);
            Assert.NotSame(purifier, purifier2);
            // 250 plus 100 ticks had passed before saving.
            Assert.Equal(350, Find.TickManager.TicksGame);
            Assert.Equal(50f, disruptor2.GetComp<ProtossMechShield>().Energy);
            // 250 ticks are left after 350 of the nova's 600.
            Assert.Equal(250, nova2.GetComp<CompTimedDetonator>().TicksRemaining);
            Assert.True(purifier2.GetComp<PurifierReconstruct>().used);
            // RecordRevival ran at tick 250.
            Assert.Equal(250, purifier2.GetComp<PurifierReconstruct>().lastUsedTick);
            Assert.Same(enemy2, purifier2.GetComp<CompMultiTurretGun>().LastAttackedTarget.Thing);
            // The overseer link resolves to the loaded mechanitor, not to the old object.
            Assert.Same(mechanitor2, sentry2.GetOverseer());
            Hediff stacks = mechanitor2.health.hediffSet.GetFirstHediffOfDef(HediffDef.Named("PMP_HelperAssist"));
            Assert.Equal(1f, stacks.Severity);

            float before = enemy2.health.HitPoints;
            Host.Tick(500);
            // The helper count stays at 1 after ticking, so loading did not double it.
            Assert.Equal(1f, stacks.Severity);
            Assert.True(nova2.Destroyed);
            // The nova detonates on schedule after loading and damages the enemy.
            Assert.True(enemy2.health.HitPoints < before);
            Host.Tick(1);
            // Shield energy moves on from the saved 50 once ticking resumes.
            Assert.Equal(50.2f, disruptor2.GetComp<ProtossMechShield>().Energy, 3);
            // After loading there is exactly one disruptor frame, not a second one beside the
            // saved one.
            Assert.Single(Host.Map.listerThings.AllThings.OfType<Mote_DisruptorFrame>());
        }

        [Fact]
        public void AGameSavedBetweenTheNovasBlastsStillSparesItsSide()
        {
            Host.NewGame();
            Pawn nova = Host.Spawn("PMP_PurificationNova", Faction.OfPlayer, 30, 30);
            Pawn friend = Host.Spawn("Colonist", Faction.OfPlayer, 31, 31);
            Pawn enemy = Host.Spawn("Colonist", Faction.OfMechanoids, 29, 30);
            // Ticks through the whole countdown, so only the second blast is pending when the game
            // is saved.
            Host.Tick(nova.GetComp<CompTimedDetonator>().TicksRemaining);
            Assert.True(nova.Destroyed);
            Reload();
            Host.Tick(60);
            // The pending blast still fires 60 ticks after loading and still spares the player's
            // side.
            Assert.Equal(100f, Loaded(friend).health.HitPoints);
            Assert.Equal(25f, Loaded(enemy).health.HitPoints);
        }

        private static void Reload()
        {
            // The save file is placed in the host's config directory.
            string path = Path.Combine(HostFixture.ConfigDir, "save.xml");
            GameDataSaveLoader.SaveGame(path);
            GameDataSaveLoader.LoadGame(path);
            // Loading builds a new map, so Host.Map must be pointed at it.
            Host.Map = Find.CurrentMap;
        }

        /// <summary>
        /// Matches pawns by ID because the objects from before saving are no longer on the map.
        /// </summary>
        private static Pawn Loaded(Pawn p) => Host.Map.mapPawns.AllPawns.Single(x => x.thingIDNumber == p.thingIDNumber);
    }
}
