/*
 * Checks the ProtossMechShield comp through the shared Host harness: each test starts a fresh game
 * and spawns a player mech. It then applies damage, hediffs, ticks, selection or ability casts,
 * and compares the comp's Energy with the pawn's hit points and hediffs.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace ProtossMech.Tests
{
    /// <summary>
    /// The xUnit Host collection keeps these tests from running in parallel over the one shared
    /// game.
    /// </summary>
    [Collection("Host")]
    public class ShieldTests
    {
        /// <summary>
        /// Builds a hediff instance from a def name to test the AddHediff(Hediff) overload.
        /// </summary>
        private static Hediff Make(string def, Pawn p) => HediffMaker.MakeHediff(HediffDef.Named(def), p);

        [Fact]
        public void ShieldAbsorbsHitsBlocksHediffsAndShowsItsStatus()
        {
            Host.NewGame();
            Pawn mech = Host.Spawn("PMP_Disruptor", Faction.OfPlayer, 10, 10);
            var shield = mech.GetComp<ProtossMechShield>();
            Assert.Equal(100f, shield.Energy);

            // The 30-point hit comes wholly out of the 100 energy, leaving hit points at 100.
            mech.TakeDamage(new DamageInfo(DamageDefOf.Blunt, 30f));
            Assert.Equal(70f, shield.Energy);
            Assert.Equal(100f, mech.health.HitPoints);

            // While charged, the shield refuses Flu but lets PMP_Virtue through.
            mech.health.AddHediff(Make("Flu", mech));
            Assert.False(mech.health.hediffSet.HasHediff(HediffDef.Named("Flu")));
            mech.health.AddHediff(Make("PMP_Virtue", mech));
            Assert.True(mech.health.hediffSet.HasHediff(HediffDef.Named("PMP_Virtue")));

            Find.Selector.Select(mech);
            string[] labels = Host.Frame();
            Assert.Contains("Shield", labels);
            Assert.Contains("70 / 100", labels);
        }

        [Fact]
        public void HitsBiggerThanTheEnergyBreakTheShieldAndLaterHitsLand()
        {
            Host.NewGame();
            Pawn mech = Host.Spawn("PMP_Disruptor", Faction.OfPlayer, 10, 10);
            var shield = mech.GetComp<ProtossMechShield>();
            // 120 damage against 100 energy empties the shield, and the extra 20 never reaches hit
            // points; the next 25-point hit lands in full.
            mech.TakeDamage(new DamageInfo(DamageDefOf.Blunt, 120f));
            Assert.Equal(0f, shield.Energy);
            Assert.Equal(100f, mech.health.HitPoints);
            mech.TakeDamage(new DamageInfo(DamageDefOf.Blunt, 25f));
            Assert.Equal(75f, mech.health.HitPoints);

            // An empty shield stops blocking Flu.
            mech.health.AddHediff(HediffDef.Named("Flu"));
            Assert.True(mech.health.hediffSet.HasHediff(HediffDef.Named("Flu")));
        }

        [Fact]
        public void EmpAlwaysEmptiesAndHarmlessDamagePasses()
        {
            Host.NewGame();
            Pawn mech = Host.Spawn("PMP_Disruptor", Faction.OfPlayer, 10, 10);
            var shield = mech.GetComp<ProtossMechShield>();
            // Extinguish costs no energy, a 1-point EMP empties the shield, and a 40-point EMP
            // then does no harm.
            mech.TakeDamage(new DamageInfo(DamageDefOf.Extinguish, 50f));
            Assert.Equal(100f, shield.Energy);
            mech.TakeDamage(new DamageInfo(DamageDefOf.EMP, 1f));
            Assert.Equal(0f, shield.Energy);
            mech.TakeDamage(new DamageInfo(DamageDefOf.EMP, 40f));
            Assert.Equal(100f, mech.health.HitPoints);
        }

        [Fact]
        public void HardenedShieldCapsHitsEvenWhenEmpty()
        {
            Host.NewGame();
            Pawn purifier = Host.Spawn("PMP_Purifier", Faction.OfPlayer, 10, 10);
            var shield = purifier.GetComp<ProtossMechShield>();
            // The Purifier caps each hit at 10: 60 damage costs 10 energy, and once an EMP empties
            // the shield a 25-point hit costs 10 hit points.
            purifier.TakeDamage(new DamageInfo(DamageDefOf.Blunt, 60f));
            Assert.Equal(90f, shield.Energy);
            purifier.TakeDamage(new DamageInfo(DamageDefOf.EMP, 1f));
            purifier.TakeDamage(new DamageInfo(DamageDefOf.Blunt, 25f));
            Assert.Equal(90f, purifier.health.HitPoints);
        }

        [Fact]
        public void RechargeWaitsForTheDelayThenFillsToTheMaximum()
        {
            Host.NewGame();
            Pawn mech = Host.Spawn("PMP_Disruptor", Faction.OfPlayer, 10, 10);
            var shield = mech.GetComp<ProtossMechShield>();
            mech.TakeDamage(new DamageInfo(DamageDefOf.Blunt, 50f));
            // Energy is unchanged 600 ticks after the hit, gains 2 in the next 10 (checked to
            // three decimals), then stops at 100.
            Host.Tick(600);
            Assert.Equal(50f, shield.Energy);
            Host.Tick(10);
            Assert.Equal(52f, shield.Energy, 3);
            Host.Tick(1000);
            Assert.Equal(100f, shield.Energy);
        }

        [Fact]
        public void AllowedHediffsPassAChargedShieldAndRestoreRefillsIt()
        {
            Host.NewGame();
            Pawn purifier = Host.Spawn("PMP_Purifier", Faction.OfPlayer, 10, 10);
            // Marking Burn allowed in the shared settings lets it past a full shield.
            ProtossMechMain.Settings.hediffAllowDict["Burn"] = true;
            purifier.health.AddHediff(HediffDef.Named("Burn"));
            Assert.True(purifier.health.hediffSet.HasHediff(HediffDef.Named("Burn")));

            purifier.TakeDamage(new DamageInfo(DamageDefOf.Blunt, 10f));
            // Casting PMP_RestoreShield on itself refills the 90 energy to 100 and starts the
            // cooldown.
            Assert.True(Host.Ability(purifier, "PMP_RestoreShield").verb.TryStartCastOn(purifier));
            Assert.Equal(100f, purifier.GetComp<ProtossMechShield>().Energy);
            Assert.True(Host.Ability(purifier, "PMP_RestoreShield").OnCooldown);
        }
    }
}
