/*
 * Tests mechs that report to a mechanitor. It checks how the overseer's PMP_HelperAssist hediff
 * counts connected mechs, which mechs stay draftable or turn feral without an overseer, and which
 * selected mechs accept a far move order. Each test starts a fresh game through Host. It then
 * advances time with Host.Tick, because the counts and faction changes only update while the game
 * ticks.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace ProtossMech.Tests
{
    [Collection("Host")]
    public class MechanitorTests
    {
        /// <summary>
        /// Reads the stack count from the hediff's severity and returns 0 when the hediff is
        /// absent.
        /// </summary>
        private static float Stacks(Pawn mechanitor) =>
            mechanitor.health.hediffSet.GetFirstHediffOfDef(HediffDef.Named("PMP_HelperAssist"))?.Severity ?? 0f;

        [Fact]
        public void MechsInTheTrackedModeStackTheirOverseersHediff()
        {
            Host.NewGame();
            Pawn first = Host.Mechanitor(10, 10), second = Host.Mechanitor(30, 10);
            Pawn a = Host.Spawn("PMP_Sentry", Faction.OfPlayer, 11, 10), b = Host.Spawn("PMP_Sentry", Faction.OfPlayer, 12, 10);
            a.GetComp<CompOverseerSubject>().ConnectTo(first);
            b.GetComp<CompOverseerSubject>().ConnectTo(first);
            Host.Tick(250);
            // Two sentries in the default control group give severity 2 after the 250-tick update.
            Assert.Equal(2f, Stacks(first));

            // Moving a into control group 1 removes it from the count, leaving only b, so 2
            // becomes 1.
            first.mechanitor.AssignPawnControlGroup(first.mechanitor.controlGroups[1], a);
            Host.Tick(250);
            Assert.Equal(1f, Stacks(first));

            b.GetComp<CompOverseerSubject>().ConnectTo(second);
            Host.Tick(250);
            Assert.Equal(0f, Stacks(first));
            // At zero the hediff is removed outright instead of staying at severity 0.
            Assert.Null(first.health.hediffSet.GetFirstHediffOfDef(HediffDef.Named("PMP_HelperAssist")));
            Assert.Equal(1f, Stacks(second));

            // No tick follows, so despawning must lower the new overseer's count at once.
            b.DeSpawn();
            Assert.Equal(0f, Stacks(second));
        }

        [Fact]
        public void OfflineWorkingMechsStayDraftableAndNeverTurnFeral()
        {
            Host.NewGame();
            Pawn mechanitor = Host.Mechanitor(10, 10);
            Pawn offline = Host.Spawn("PMP_Sentry", Faction.OfPlayer, 11, 10);
            Pawn plain = Host.Spawn("PMP_Purifier", Faction.OfPlayer, 12, 10);
            offline.GetComp<CompOverseerSubject>().ConnectTo(mechanitor);
            plain.GetComp<CompOverseerSubject>().ConnectTo(mechanitor);
            offline.GetComp<CompOverseerSubject>().DisconnectFromOverseer();
            plain.GetComp<CompOverseerSubject>().DisconnectFromOverseer();

            // After disconnecting, the sentry can still be drafted, while the purifier is refused
            // with the reason "no overseer".
            Assert.True(MechanitorUtility.CanDraftMech(offline).Accepted);
            Assert.Equal("no overseer", MechanitorUtility.CanDraftMech(plain).Reason);
            Assert.True(offline.drafter.ShowDraftGizmo);
            Assert.False(plain.drafter.ShowDraftGizmo);

            // After 60000 ticks the unsupervised purifier has turned feral and moved to the
            // mechanoid faction, while the sentry stays with the player.
            Host.Tick(60000);
            Assert.Equal(Faction.OfPlayer, offline.Faction);
            Assert.Equal(Faction.OfMechanoids, plain.Faction);
        }

        [Fact]
        public void TheMoveOrderReachesRangeIgnoringMechsAndDraftedNovasOnly()
        {
            Host.NewGame();
            Pawn mechanitor = Host.Mechanitor(5, 5);
            Pawn ignoring = Host.Spawn("PMP_Disruptor", Faction.OfPlayer, 6, 5), plain = Host.Spawn("PMP_Purifier", Faction.OfPlayer, 7, 5);
            Pawn nova = Host.Spawn("PMP_PurificationNova", Faction.OfPlayer, 8, 5), idle = Host.Spawn("PMP_PurificationNova", Faction.OfPlayer, 9, 5);
            ignoring.GetComp<CompOverseerSubject>().ConnectTo(mechanitor);
            plain.GetComp<CompOverseerSubject>().ConnectTo(mechanitor);
            // All four pawns are selected, but the idle nova is left undrafted.
            foreach (Pawn p in new[] { ignoring, plain, nova, idle }) Find.Selector.Select(p);
            foreach (Pawn p in new[] { ignoring, plain, nova }) p.drafter.Drafted = true;
            // Records the message count before the order, so only the messages the order raises
            // are compared.
            int messages = Messages.liveMessages.Count;

            // This cell is far from the mechanitor at (5,5), so connected mechs that depend on its
            // range cannot be sent there.
            var far = new IntVec3(55, 0, 55);
            Find.Selector.OrderSelectedTo(far);
            Assert.Equal(far, ignoring.jobs.curJob.targetA.Cell);
            Assert.Equal(far, nova.jobs.curJob.targetA.Cell);
            Assert.Null(plain.jobs.curJob);
            Assert.Null(idle.jobs.curJob);
            // Refusal messages come in selection order: first the connected purifier, then the
            // undrafted nova.
            Assert.Equal(new[] { "Purifier cannot be ordered there.", "Purification nova cannot be ordered there." }, Messages.liveMessages.Skip(messages).Select(m => m.text));
        }
    }
}
