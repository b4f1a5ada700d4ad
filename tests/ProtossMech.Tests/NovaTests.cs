/*
 * Follows the purification nova from creation to detonation. The disruptor's spawn ability creates
 * a drafted nova that walks to its target, counts down and explodes. It explodes again 60 ticks
 * later through a temporary manager thing. Other tests cover the explosion when a nova dies early,
 * the replaced draft toggle on player novas, and the disruptor's frame mote that moves with its
 * owner.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace ProtossMech.Tests
{
    [Collection("Host")]
    public class NovaTests
    {
        private static Pawn Nova(Faction faction, int x, int z) => Host.Spawn("PMP_PurificationNova", faction, x, z);

        /// <summary>
        /// Finds draft toggles by their vanilla description text, so it matches both the usual
        /// toggle and a replacement that keeps the same description.
        /// </summary>
        private static Command_Toggle[] DraftToggles(Pawn p) =>
            p.GetGizmos().OfType<Command_Toggle>().Where(t => t.defaultDesc == "CommandToggleDraftDesc".Translate()).ToArray();

        [Fact]
        public void SpawnAndGoSendsADraftedNovaThatExplodesTwice()
        {
            Host.NewGame();
            Pawn disruptor = Host.Spawn("PMP_Disruptor", Faction.OfPlayer, 10, 10);
            Pawn enemy = Host.Spawn("Colonist", Faction.OfMechanoids, 20, 10);
            Pawn friend = Host.Spawn("Colonist", Faction.OfPlayer, 19, 11);
            // The cast targets (20,0,10), next to the enemy and the friendly colonist.
            Assert.True(Host.Ability(disruptor, "PMP_SpawnPurificationNova").verb.TryStartCastOn(new IntVec3(20, 0, 10)));
            Pawn nova = Host.Map.mapPawns.AllPawns.Single(p => p.IsPurificationNova());
            // The nova arrives drafted and counts as player controlled.
            Assert.True(nova.Drafted);
            Assert.True(nova.IsColonistPlayerControlled);

            Host.Tick(100);
            Assert.Equal(new IntVec3(20, 0, 10), nova.Position);
            Find.Selector.Select(nova);
            string[] labels = Host.Frame();
            // After 100 ticks the countdown reads 8.3s, which is 500 ticks left at 60 ticks per
            // second, so the detonator runs for 600 ticks in total.
            Assert.Contains("8.3s", labels);
            Assert.Contains("Undraft [on]", labels);

            Host.Tick(500);
            Assert.True(nova.Destroyed);
            // The first blast takes the enemy from 100 down to 50 and spares the player's
            // colonist.
            Assert.Equal(50f, enemy.health.HitPoints);
            Assert.Equal(100f, friend.health.HitPoints);
            // The second blast lands exactly 60 ticks after the first: no change at 59 ticks, and
            // 25 hit points left at 60.
            Host.Tick(59);
            Assert.Equal(50f, enemy.health.HitPoints);
            Host.Tick(1);
            Assert.Equal(25f, enemy.health.HitPoints);
            // The manager that carries the second blast removes itself after it fires.
            Assert.Empty(Host.Map.listerThings.ThingsOfDef(ThingDef.Named("PMP_SecondaryExplosionManager")));
        }

        [Fact]
        public void ANovaKilledEarlyExplodesAndHitsBuildingsAndRockButNotItems()
        {
            Host.NewGame();
            Pawn nova = Nova(Faction.OfMechanoids, 30, 30);
            Thing lamp = Host.SpawnThing("StandingLamp", 31, 30);
            Thing rock = Host.SpawnThing("Granite", 30, 31);
            Thing vest = Host.SpawnThing("Apparel_Vest", 29, 30);
            // 500 damage kills the nova long before its timer runs out.
            nova.TakeDamage(new DamageInfo(DamageDefOf.Blunt, 500f));
            Assert.True(nova.Destroyed);
            Assert.True(lamp.Destroyed);
            Assert.True(rock.Destroyed);
            // The lamp and the rock are destroyed, while items such as the vest take no damage.
            Assert.Equal(100, vest.HitPoints);
        }

        [Fact]
        public void OnlyNovasHaveTheirDraftToggleReplaced()
        {
            Host.NewGame();
            Pawn mechanitor = Host.Mechanitor(20, 20);
            Pawn disruptor = Host.Spawn("PMP_Disruptor", Faction.OfPlayer, 21, 20);
            Pawn nova = Nova(Faction.OfPlayer, 22, 20);
            disruptor.GetComp<CompOverseerSubject>().ConnectTo(mechanitor);
            nova.GetComp<CompOverseerSubject>().ConnectTo(mechanitor);
            Assert.Single(DraftToggles(disruptor));
            Assert.Single(DraftToggles(nova));
            // A nova of the mechanoid faction shows no draft toggle.
            Assert.Empty(DraftToggles(Nova(Faction.OfMechanoids, 40, 40)));

            DraftToggles(nova)[0].toggleAction();
            Assert.True(nova.Drafted);
            nova.TakeDamage(new DamageInfo(DamageDefOf.Blunt, 80f));
            // After 80 damage the toggle is disabled, but the nova stays player controlled.
            Assert.True(DraftToggles(nova)[0].disabled);
            Assert.True(nova.IsColonistPlayerControlled);
        }

        [Fact]
        public void TheDisruptorKeepsOneSpinningFrameThatFollowsIt()
        {
            Host.NewGame();
            Pawn disruptor = Host.Spawn("PMP_Disruptor", Faction.OfPlayer, 10, 10);
            // This local lookup returns null when no frame exists and throws if there are two.
            Mote_DisruptorFrame Frame() => Host.Map.listerThings.AllThings.OfType<Mote_DisruptorFrame>().SingleOrDefault();
            Mote_DisruptorFrame frame = Frame();
            Host.Tick(10);
            // The frame turns one unit of rotation per tick in the negative direction, so 10 ticks
            // give -10.
            Assert.Equal(-10f, frame.exactRotation);
            disruptor.Position = new IntVec3(12, 0, 10);
            // This is checked without ticking, so the frame follows the pawn's draw position
            // directly.
            Assert.Equal(disruptor.DrawPos, frame.DrawPos);
            frame.Destroy();
            // A destroyed frame is replaced within one tick.
            Host.Tick(1);
            Assert.NotNull(Frame());
            disruptor.DeSpawn();
            Assert.Null(Frame());
        }
    }
}
