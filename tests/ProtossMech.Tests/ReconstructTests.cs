/*
 * Checks the purifier's reconstruction. A lethal hit is cancelled once, which restores full health
 * and adds Hediff_Reconstruct. A cooldown then lets the next death stand. The cooldown is counted
 * in ticks from RecordRevival and also governs the manual Reconstruction command.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace ProtossMech.Tests
{
    [Collection("Host")]
    public class ReconstructTests
    {
        /// <summary>
        /// One EMP hit comes first, then up to ten blunt hits of 10 damage, stopping once the pawn
        /// is no longer spawned.
        /// </summary>
        private static void Batter(Pawn p)
        {
            p.TakeDamage(new DamageInfo(DamageDefOf.EMP, 1f));
            for (int i = 0; i < 10 && p.Spawned; i++) p.TakeDamage(new DamageInfo(DamageDefOf.Blunt, 10f));
        }

        private static Command_Action Manual(Pawn p) => p.GetGizmos().OfType<Command_Action>().Single();

        [Fact]
        public void TheFirstDeathIsCancelledAndTheNextOneInTheCooldownIsNot()
        {
            Host.NewGame();
            Pawn purifier = Host.Spawn("PMP_Purifier", Faction.OfPlayer, 10, 10);
            Find.Selector.Select(purifier);
            // Before any death, the gizmo shows Ready.
            Assert.Contains("Ready", Host.Frame());

            Batter(purifier);
            Assert.False(purifier.Dead);
            Assert.True(purifier.Spawned);
            Assert.Equal(100f, purifier.health.HitPoints);
            Assert.True(purifier.health.hediffSet.HasHediff(HediffDef.Named("Hediff_Reconstruct")));
            string[] labels = Host.Frame();
            // The cooldown is 6000 ticks, shown as 100s and as 2.4 hours in the disabled reason,
            // at 60 ticks per second and 2500 ticks per in-game hour.
            Assert.Contains("Cooldown: 100s", labels);
            Assert.Contains("Reconstruction (disabled: Reconstruction is cooling down: 2.4 hours left.)", labels);

            Batter(purifier);
            Assert.True(purifier.Dead);
            Assert.False(purifier.Spawned);
        }

        [Fact]
        public void TheCooldownEndsExactlyAfterItsTicks()
        {
            Host.NewGame();
            Pawn purifier = Host.Spawn("PMP_Purifier", Faction.OfPlayer, 10, 10);
            var comp = purifier.GetComp<PurifierReconstruct>();
            // Setting TicksGame directly avoids ticking the whole game.
            Find.TickManager.TicksGame = 1000;
            comp.RecordRevival();
            Find.TickManager.TicksGame = 6999;
            // Recorded at tick 1000, the cooldown ends at 7000: 6999 is refused and 7000 is
            // accepted.
            Assert.False(comp.CanReviveNow());
            Find.TickManager.TicksGame = 7000;
            Assert.True(comp.CanReviveNow());
            // Once the purifier is ready again, the used flag reads false.
            Assert.False(comp.used);
        }

        [Fact]
        public void TheManualCommandReconstructsWhenReadyAndIsRefusedWhileCooling()
        {
            Host.NewGame();
            Pawn purifier = Host.Spawn("PMP_Purifier", Faction.OfPlayer, 10, 10);
            Find.Selector.Select(purifier);
            purifier.TakeDamage(new DamageInfo(DamageDefOf.EMP, 1f));
            // Wounds the purifier without killing it, so the command has something to restore.
            purifier.TakeDamage(new DamageInfo(DamageDefOf.Blunt, 10f));
            Host.Frame();
            Host.Click("Reconstruction");
            Assert.Equal(100f, purifier.health.HitPoints);
            Assert.True(purifier.health.hediffSet.HasHediff(HediffDef.Named("Hediff_Reconstruct")));
            // The manual command shares the cooldown, so it is disabled right after use.
            Assert.True(Manual(purifier).disabled);

            // Calling the action anyway posts a RejectInput refusal.
            Manual(purifier).action();
            Assert.Equal("Reconstruction is not ready.", Messages.liveMessages.Last().text);
            Assert.Equal(MessageTypeDefOf.RejectInput, Messages.liveMessages.Last().def);
        }
    }
}
