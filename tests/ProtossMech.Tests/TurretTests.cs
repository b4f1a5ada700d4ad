/*
 * Tests CompMultiTurretGun on a Purifier through the Host harness. Setup spawns it beside a
 * hostile pawn along the x axis and ticks until the turrets lock on, then each test checks damage,
 * shot records, turret counters, render nodes or force-attack gizmos.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using RimWorld;
using Verse;
using Xunit;

namespace ProtossMech.Tests
{
    [Collection("Host")]
    public class TurretTests
    {
        /// <summary>
        /// Reads the private turretUnits list by reflection to expose each turret's counters.
        /// </summary>
        private static CompMultiTurretGun.TurretUnit Unit(CompMultiTurretGun comp, int i) =>
            (CompMultiTurretGun.TurretUnit)((IList)typeof(CompMultiTurretGun).GetField("turretUnits", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(comp))[i];

        private static (Pawn purifier, CompMultiTurretGun turrets, Pawn enemy) Setup(int enemyX)
        {
            Host.NewGame();
            Pawn purifier = Host.Spawn("PMP_Purifier", Faction.OfPlayer, 10, 10);
            Pawn enemy = Host.Spawn("Colonist", Faction.OfMechanoids, enemyX, 10);
            var turrets = purifier.GetComp<CompMultiTurretGun>();
            // Stops at lock-on or after 60 ticks.
            for (int i = 0; i < 60 && !turrets.LastAttackedTarget.IsValid; i++) Host.Tick(1);
            return (purifier, turrets, enemy);
        }

        [Fact]
        public void TurretsAutoTargetFireAimAndTakeForcedTargets()
        {
            var (purifier, turrets, enemy) = Setup(28);
            Assert.Same(enemy, turrets.LastAttackedTarget.Thing);
            // One 20-damage shot lands within 60 ticks; unit 0 is cooling down and unit 1 has no
            // warmup left.
            Host.Tick(60);
            Assert.Equal(80f, enemy.health.HitPoints);
            Assert.Equal(1f, purifier.records.GetValue(RecordDefOf.ShotsFired));
            Assert.Equal(0, Unit(turrets, 1).warmupTicksLeft);
            Assert.True(Unit(turrets, 0).cooldownTicksLeft > 0);

            Host.Map.MapUpdate();
            var nodes = purifier.Drawer.renderer.renderTree.nodes;
            Assert.Equal(2, nodes.Count);
            Assert.Equal("Things/Turrets/PMP_TurretGun_Long", nodes[0].drawnGraphic.path);
            // Node 0 draws the long gun turned 90 degrees toward the enemy.
            Assert.Equal(90f, nodes[0].drawnRotation.eulerAngles.y, 1);

            Pawn other = Host.Spawn("Colonist", Faction.OfMechanoids, 10, 30);
            Find.Selector.Select(purifier);
            Host.Frame();
            // Picking the second enemy retargets the turrets and adds a Cancel force attack gizmo,
            // which clicking removes.
            Host.Click("Force attack");
            Assert.True(Find.Targeter.ClickTarget(other));
            Assert.Same(other, turrets.LastAttackedTarget.Thing);
            Assert.Contains("Cancel force attack", Host.Frame());
            Assert.DoesNotContain("Cancel force attack", Host.Click("Cancel force attack"));
        }

        [Fact]
        public void WarmupThenCooldownSetTheFiringRhythm()
        {
            // This VerbProperties belongs to the def, so every turret sees the 3-second warmup
            // until it is reset after Setup.
            VerbProperties shared = ThingDef.Named("PMP_TurretGun_Long").Verbs[0];
            shared.warmupTime = 3f;
            var (_, _, enemy) = Setup(28);
            Assert.Equal(3f, shared.warmupTime);
            shared.warmupTime = 0f;
            // The first hit lands 60 ticks after lock-on and the second 181 ticks after that.
            Host.Tick(59);
            Assert.Equal(100f, enemy.health.HitPoints);
            Host.Tick(1);
            Assert.Equal(80f, enemy.health.HitPoints);
            Host.Tick(180);
            Assert.Equal(80f, enemy.health.HitPoints);
            Host.Tick(1);
            Assert.Equal(60f, enemy.health.HitPoints);
        }

        [Fact]
        public void AZeroWarmupTurretFiresOnTheNextTick()
        {
            // Eight cells away, shots land one tick after lock-on, then 60 ticks apart.
            var (_, _, enemy) = Setup(18);
            Host.Tick(1);
            Assert.Equal(80f, enemy.health.HitPoints);
            Host.Tick(59);
            Assert.Equal(60f, enemy.health.HitPoints);
        }

        [Fact]
        public void AutoTargetIsDroppedOutOfRangeButAForcedOneIsKept()
        {
            var (purifier, turrets, enemy) = Setup(28);
            // 40 cells away, the auto target is dropped within one tick.
            enemy.Position = new IntVec3(50, 0, 10);
            Host.Tick(1);
            Assert.False(turrets.LastAttackedTarget.IsValid);

            // A target forced through the gizmo's action is kept out of range, without a hit in
            // 300 ticks, until its death clears it.
            turrets.CompGetGizmosExtra().OfType<Command_Target>().Single().action(enemy);
            Host.Tick(300);
            Assert.Same(enemy, turrets.LastAttackedTarget.Thing);
            Assert.Equal(100f, enemy.health.HitPoints);
            enemy.Kill(null);
            Host.Tick(1);
            Assert.False(turrets.LastAttackedTarget.IsValid);
        }
    }
}
