/*
 * Tests the pylon's power plant comp, the warp tab that moves colony mechs near player pylons, and
 * the overcharge ability that swaps the caster's pylons for overcharged ones. The plant's output
 * is read from PowerOutput, which is only set after ticking, so the tests advance time before
 * checking it. The warp test drives the UI through Host.Frame and Host.Click. It then ends
 * targeting with Find.Targeter.ClickTarget and checks both accepted and refused cells.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace ProtossMech.Tests
{
    [Collection("Host")]
    public class PylonTests
    {
        /// <summary>
        /// Casts to ThingWithComps because SpawnThing returns a plain Thing.
        /// </summary>
        private static float Output(Thing pylon) => ((ThingWithComps)pylon).GetComp<CompPowerPlant_Pylon>().PowerOutput;

        [Fact]
        public void APylonSuppliesTheConsumersInItsRadius()
        {
            Host.NewGame();
            Thing pylon = Host.SpawnThing("Pylon", 20, 20, Faction.OfPlayer);
            Host.SpawnThing("StandingLamp", 22, 20);
            Host.SpawnThing("StandingLamp", 30, 20);
            // The output stays at 0 until the first update.
            Assert.Equal(0f, Output(pylon));
            Host.Tick(60);
            // After 60 ticks the output is 75, with one lamp inside the radius at (22,20) and one
            // outside it at (30,20).
            Assert.Equal(75f, Output(pylon));
            Assert.Equal(-75f, Host.Map.powerNet.CurrentEnergyGainRate());
        }

        [Fact]
        public void APylonOffAPowerNetOutputsNothing()
        {
            Host.NewGame();
            var pylon = (ThingWithComps)ThingMaker.MakeThing(ThingDef.Named("Pylon"));
            CompPowerPlant_Pylon plant = pylon.GetComp<CompPowerPlant_Pylon>();
            // An unspawned pylon has no power net; ticking it must not throw, and the output stays
            // at 0.
            plant.CompTick();
            Assert.Null(plant.PowerNet);
            Assert.Equal(0f, plant.PowerOutput);
        }

        [Fact]
        public void TheWarpTabListsColonyMechsAndWarpsOnlyNearAPlayerPylon()
        {
            Host.NewGame();
            Host.SpawnThing("Pylon", 40, 40, Faction.OfPlayer);
            Host.SpawnThing("Pylon", 5, 50, Faction.OfMechanoids);
            Pawn mech = Host.Spawn("PMP_Sentry", Faction.OfPlayer, 5, 5);
            Host.Spawn("PMP_Sentry", Faction.OfMechanoids, 6, 5);
            Find.WindowStack.Add(DefDatabase<MainButtonDef>.GetNamed("PMP_Warp").TabWindow);
            string[] labels = Host.Frame();
            Assert.Contains("Sentry", labels);
            Assert.Contains("sentry on Colony 0", labels);
            // A single Warp button means a single row, so the mechanoid sentry is not listed.
            Assert.Single(labels, "Warp");

            Host.Click("Warp");
            // Clicking Warp closes the tab and starts warp targeting.
            Assert.Empty(Find.WindowStack.Windows);
            Assert.True(WarpTargetingState.IsTargetingForWarp);
            Host.Map.MapUpdate();
            // While targeting is active, a ring of radius 6 is drawn around the player pylon.
            Assert.Contains((new IntVec3(40, 0, 40), 6f), GenDraw.ringsDrawn);
            // (45,45) is accepted, so the mech moves there and targeting ends.
            Find.Targeter.ClickTarget(new IntVec3(45, 0, 45));
            Assert.Equal(new IntVec3(45, 0, 45), mech.Position);
            Assert.Equal("Sentry warped.", Messages.liveMessages.Last().text);
            Assert.False(WarpTargetingState.IsTargetingForWarp);

            Find.WindowStack.Add(DefDatabase<MainButtonDef>.GetNamed("PMP_Warp").TabWindow);
            Host.Frame();
            Host.Click("Warp");
            Host.SpawnThing("Granite", 42, 42);
            // A cell holding granite is rejected outright.
            Assert.False(Find.Targeter.ClickTarget(new IntVec3(42, 0, 42)));
            // (5,45) lies near only the mechanoid pylon, so it is refused with a RejectInput
            // message and the mech stays at (45,45).
            Find.Targeter.ClickTarget(new IntVec3(5, 0, 45));
            Assert.Equal(new IntVec3(45, 0, 45), mech.Position);
            Assert.Equal(MessageTypeDefOf.RejectInput, Messages.liveMessages.Last().def);

            Find.WindowStack.Add(DefDatabase<MainButtonDef>.GetNamed("PMP_Warp").TabWindow);
            Host.Frame();
            Host.Click("Warp");
            // Cancelling targeting also clears the warp flag.
            Find.Targeter.StopTargeting();
            Assert.False(WarpTargetingState.IsTargetingForWarp);

            Find.WindowStack.Add(DefDatabase<MainButtonDef>.GetNamed("PMP_Warp").TabWindow);
            // A dead mech drops out of the list.
            mech.Kill(null);
            Assert.DoesNotContain("Sentry", Host.Frame());
        }

        [Fact]
        public void OverchargeReplacesOnlyTheCastersPylons()
        {
            Host.NewGame();
            Pawn sentry = Host.Spawn("PMP_Sentry", Faction.OfPlayer, 10, 10);
            Thing mine = Host.SpawnThing("Pylon", 20, 20, Faction.OfPlayer);
            Thing theirs = Host.SpawnThing("Pylon", 40, 40, Faction.OfMechanoids);
            Ability overcharge = Host.Ability(sentry, "PMP_OverchargePylons");
            Assert.True(overcharge.verb.TryStartCastOn(sentry));
            Assert.True(mine.Destroyed);
            // Only the pylons of the caster's faction are replaced, and the mechanoid pylon
            // survives.
            Assert.False(theirs.Destroyed);
            Thing charged = Host.Map.listerThings.ThingsOfDef(ThingDef.Named("Pylon_OverCharged")).Single();
            // The replacement keeps the old pylon's position and faction.
            Assert.Equal(new IntVec3(20, 0, 20), charged.Position);
            Assert.Equal(Faction.OfPlayer, charged.Faction);
            Assert.Equal("Overcharged 1 Pylons!", Messages.liveMessages.Last().text);
            Assert.True(overcharge.OnCooldown);
            // A second cast is refused while the ability is on cooldown.
            Assert.False(overcharge.verb.TryStartCastOn(sentry));
        }
    }
}
