/*
 * Covers mech behaviour and abilities outside the other groups. These are mental-break refusal,
 * the sentry's persistent shield link and its following broadshield, anti-armor damage scaling,
 * the apply-hediff verb, and placement abilities against blocked cells. Most tests begin with
 * Sentry(), which resets the game and spawns a player sentry at (20,20). They then cast abilities
 * through Host.Ability and read the map, the messages or the log. Abilities built from hand-made
 * AbilityDef objects test how the verbs handle missing or unusual data.
 */
using System.Linq;
using System.Reflection;
using RimWorld;
using Verse;
using Verse.AI;
using Xunit;

namespace ProtossMech.Tests
{
    [Collection("Host")]
    public class MiscTests
    {
        /// <summary>
        /// Starts a fresh game, so every test that calls it begins with a clean map.
        /// </summary>
        private static Pawn Sentry()
        {
            Host.NewGame();
            return Host.Spawn("PMP_Sentry", Faction.OfPlayer, 20, 20);
        }

        private static bool Has(Pawn p, string hediff) => p.health.hediffSet.HasHediff(HediffDef.Named(hediff));

        [Fact]
        public void MentalBreaksAreRefusedWithAVirtueAndAMessage()
        {
            Pawn sentry = Sentry();
            Pawn colonist = Host.Spawn("Colonist", Faction.OfPlayer, 25, 25);
            // Berserk is refused for the sentry but accepted for a colonist, so the refusal
            // applies only to the mech.
            Assert.False(sentry.mindState.mentalStateHandler.TryStartMentalState(MentalStateDefOf.Berserk));
            Assert.Null(sentry.MentalStateDef);
            Assert.True(Has(sentry, "PMP_Virtue"));
            // The refusal adds PMP_Virtue and posts a message that names the mech and the hediff's
            // label.
            Assert.Equal("Sentry resisted a mental break and gained steadfast.", Messages.liveMessages.Last().text);
            Assert.True(colonist.mindState.mentalStateHandler.TryStartMentalState(MentalStateDefOf.Berserk));
        }

        [Fact]
        public void TheSentryKeepsItsHediffAndItsBroadshieldFollowsIt()
        {
            Pawn sentry = Sentry();
            Host.Tick(120);
            Assert.True(Has(sentry, "PMP_ShieldLink"));
            // Removing the hediff by hand is undone within 120 ticks.
            sentry.health.RemoveHediff(sentry.health.hediffSet.GetFirstHediffOfDef(HediffDef.Named("PMP_ShieldLink")));
            Host.Tick(120);
            Assert.True(Has(sentry, "PMP_ShieldLink"));

            Assert.True(Host.Ability(sentry, "PMP_Broadshield").verb.TryStartCastOn(sentry));
            // Broadshield spawns exactly one GuardianShieldUnit on the caster's cell.
            Thing unit = Host.Map.listerThings.ThingsOfDef(ThingDef.Named("GuardianShieldUnit")).Single();
            Assert.Equal(sentry.Position, unit.Position);
            sentry.jobs.TryTakeOrderedJob(JobMaker.MakeJob(JobDefOf.Goto, new IntVec3(24, 0, 20)));
            // After 30 ticks the sentry has reached (24,0,20) and the unit has moved with it.
            Host.Tick(30);
            Assert.Equal(new IntVec3(24, 0, 20), unit.Position);
        }

        [Fact]
        public void AntiArmorDamageGrowsWithArmorAndUsesTheWeaponsDamage()
        {
            Pawn sentry = Sentry();
            // Builds the weapon's primary verb and sets the sentry as caster, so shots and damage
            // are credited to it.
            Verb Gun(string def)
            {
                Verb v = ThingMaker.MakeThing(ThingDef.Named(def)).TryGetComp<CompEquippable>().PrimaryVerb;
                v.caster = sentry;
                return v;
            }
            Pawn bare = Host.Spawn("Colonist", Faction.OfMechanoids, 22, 20);
            Pawn armored = Host.Spawn("Colonist", Faction.OfMechanoids, 20, 22);
            // Three vests give the armored target far more armor than the bare one.
            for (int i = 0; i < 3; i++) armored.apparel.Wear((Apparel)ThingMaker.MakeThing(ThingDef.Named("Apparel_Vest")));
            Thing lamp = Host.SpawnThing("StandingLamp", 18, 20);
            Gun("PMP_TurretGun_Long").TryStartCastOn(bare);
            Gun("PMP_TurretGun_Long").TryStartCastOn(armored);
            Gun("PMP_TurretGun_Long").TryStartCastOn(lamp);
            // From 100 hit points, the bare target loses 20 and the armored one loses 60, so the
            // damage rises with armor instead of being reduced by it.
            Assert.Equal(80f, bare.health.HitPoints);
            Assert.Equal(40f, armored.health.HitPoints, 3);
            Assert.Equal(60, lamp.HitPoints);
            // Three casts count as three shots in the caster's records.
            Assert.Equal(3f, sentry.records.GetValue(RecordDefOf.ShotsFired));

            // This private method picks the damage def from the weapon: Blunt for the long gun and
            // AntiArmorShock for the short gun.
            MethodInfo damageDef = typeof(Verb_AntiArmor).GetMethod("GetConfiguredDamageDef", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(DamageDefOf.Blunt, damageDef.Invoke(Gun("PMP_TurretGun_Long"), null));
            Assert.Equal("AntiArmorShock", ((Def)damageDef.Invoke(Gun("PMP_TurretGun_Short"), null)).defName);
        }

        [Fact]
        public void ApplyHediffNeedsItsExtensionAndALivingTarget()
        {
            Pawn sentry = Sentry();
            Pawn ally = Host.Spawn("Colonist", Faction.OfPlayer, 23, 20);
            Ability link = Host.Ability(sentry, "PMP_ApplyShieldLink");
            Assert.True(link.verb.TryStartCastOn(ally));
            Assert.True(Has(ally, "PMP_ShieldLink"));
            // A successful cast puts the ability on cooldown.
            Assert.True(link.OnCooldown);

            Pawn dead = Host.Spawn("Colonist", Faction.OfPlayer, 24, 20);
            // A fresh ability with the same def, so the first ability's cooldown cannot hide the
            // result.
            var again = new Ability(sentry, link.def);
            dead.Kill(null);
            again.verb.TryStartCastOn(dead);
            // Casting on a dead pawn starts no cooldown, so the cast did not go through.
            Assert.False(again.OnCooldown);

            // A hand-made def with applyToAllInRadius set and a range of 3.
            var area = new Ability(sentry, new AbilityDef
            {
                verbProperties = new VerbProperties { verbClass = typeof(Verb_ApplyHediff), range = 3f },
                modExtensions = new() { new AbilityExtension_ApplyHediff { hediffDefNames = new() { "PMP_Virtue" }, applyToAllInRadius = true } }
            });
            area.verb.TryStartCastOn(sentry);
            // Both the caster and the ally three cells away receive the hediff, while a colonist
            // spawned later at (30,30) does not have it.
            Assert.True(Has(sentry, "PMP_Virtue") && Has(ally, "PMP_Virtue"));
            Assert.False(Has(Host.Spawn("Colonist", Faction.OfPlayer, 30, 30), "PMP_Virtue"));

            // With no mod extension at all, the cast logs a warning and starts no cooldown.
            var bare = new Ability(sentry, new AbilityDef { verbProperties = new VerbProperties { verbClass = typeof(Verb_ApplyHediff) } });
            bare.verb.TryStartCastOn(ally);
            Assert.False(bare.OnCooldown);
            Assert.Contains("[Warning] [ProtossMech] Ability is missing AbilityExtension_ApplyHediff or has no hediffs.", Log.messages);
        }

        [Fact]
        public void PlacementAbilitiesSkipOrRefuseBlockedCells()
        {
            Pawn sentry = Sentry();
            Host.SpawnThing("Granite", 31, 31);
            // Granite at (31,31) does not stop the wall cast at (30,30), which still succeeds and
            // places eight walls.
            Assert.True(Host.Ability(sentry, "PMP_ForceFieldWall").verb.TryStartCastOn(new IntVec3(30, 0, 30)));
            Assert.Equal(8, Host.Map.listerThings.ThingsOfDef(ThingDef.Named("ForceFieldWall")).Count());

            var place = new Ability(sentry, DefDatabase<AbilityDef>.GetNamed("PMP_PlaceShieldBattery"));
            // A target out of range and a cell blocked by granite each give their own message, and
            // neither starts the cooldown.
            foreach (var (cell, message) in new[] { (new IntVec3(50, 0, 50), "Target out of range."), (new IntVec3(31, 0, 31), "Invalid target location.") })
            {
                place.verb.TryStartCastOn(cell);
                Assert.Equal(message, Messages.liveMessages.Last().text);
            }
            Assert.False(place.OnCooldown);
            // A free cell within range gets a player-owned battery, and the cooldown starts.
            place.verb.TryStartCastOn(new IntVec3(25, 0, 25));
            Thing battery = Host.Map.listerThings.ThingsOfDef(ThingDef.Named("PMP_ShieldBattery")).Single();
            Assert.Equal(Faction.OfPlayer, battery.Faction);
            Assert.True(place.OnCooldown);
        }
    }
}
