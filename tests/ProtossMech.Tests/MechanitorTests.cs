using RimWorld;
using Verse;
using Xunit;

namespace ProtossMech.Tests
{
    [Collection("Host")]
    public class MechanitorTests
    {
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
            Assert.Equal(2f, Stacks(first));

            first.mechanitor.AssignPawnControlGroup(first.mechanitor.controlGroups[1], a);
            Host.Tick(250);
            Assert.Equal(1f, Stacks(first));

            b.GetComp<CompOverseerSubject>().ConnectTo(second);
            Host.Tick(250);
            Assert.Equal(0f, Stacks(first));
            Assert.Null(first.health.hediffSet.GetFirstHediffOfDef(HediffDef.Named("PMP_HelperAssist")));
            Assert.Equal(1f, Stacks(second));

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

            Assert.True(MechanitorUtility.CanDraftMech(offline).Accepted);
            Assert.Equal("no overseer", MechanitorUtility.CanDraftMech(plain).Reason);
            Assert.True(offline.drafter.ShowDraftGizmo);
            Assert.False(plain.drafter.ShowDraftGizmo);

            Host.Tick(60000);
            Assert.Equal(Faction.OfPlayer, offline.Faction);
            Assert.Equal(Faction.OfMechanoids, plain.Faction);
        }

        [Fact]
        public void TheIgnoreRangeCompPutsEveryTargetInCommandRange()
        {
            Host.NewGame();
            Pawn mechanitor = Host.Mechanitor(5, 5);
            Pawn ignoring = Host.Spawn("PMP_Disruptor", Faction.OfPlayer, 6, 5);
            Pawn plain = Host.Spawn("PMP_Purifier", Faction.OfPlayer, 7, 5);
            ignoring.GetComp<CompOverseerSubject>().ConnectTo(mechanitor);
            plain.GetComp<CompOverseerSubject>().ConnectTo(mechanitor);
            var far = new LocalTargetInfo(new IntVec3(55, 0, 55));
            Assert.True(MechanitorUtility.InMechanitorCommandRange(ignoring, far));
            Assert.False(MechanitorUtility.InMechanitorCommandRange(plain, far));
            Assert.True(MechanitorUtility.InMechanitorCommandRange(plain, new IntVec3(20, 0, 5)));
        }
    }
}
