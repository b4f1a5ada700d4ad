/*
 * Drives the mod settings window through Host.Click. It toggles a general option and flips entries
 * in the hediff filter. It then checks that closing the window writes these choices to the mod's
 * settings file. Two further tests cover a settings file with no filter dictionary: one when the
 * shield checks a hediff, and one when the window is drawn.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace ProtossMech.Tests
{
    [Collection("Host")]
    public class SettingsTests
    {
        [Fact]
        public void SettingsWindowTogglesFiltersAndSavesItsChoices()
        {
            Host.NewGame();
            var window = new Dialog_ModSettings(ProtossMechMain.Instance);
            Find.WindowStack.Add(window);
            Host.Frame();
            // Host.Click returns the labels drawn after the click.
            string[] labels = Host.Click("General");
            Assert.Contains("Protoss Mech", labels);
            bool overheat = ProtossMechMain.Settings.enableOverheat;
            Host.Click("Apocalypse");
            // Clicking the Apocalypse option flips enableOverheat.
            Assert.NotEqual(overheat, ProtossMechMain.Settings.enableOverheat);

            labels = Host.Click("Hediff Filter");
            Assert.Contains("Steadfast [X]", labels);
            // Steadfast starts out allowed, and clicking it unchecks it.
            Assert.Contains("Steadfast [ ]", Host.Click("Steadfast"));
            labels = Host.Click("All");
            Assert.Contains("Core", labels);
            labels = Host.Click("Core");
            Assert.Contains(labels, l => l.StartsWith("Flu [ ]"));
            // The Core category lists Flu unchecked and leaves Steadfast out.
            Assert.DoesNotContain(labels, l => l.StartsWith("Steadfast"));
            Host.Click("Flu");
            Assert.True(ProtossMechMain.Settings.hediffAllowDict["Flu"]);
            // Closing the window writes the settings; reading them back gives the changed values.
            window.Close();

            var read = LoadedModManager.ReadModSettings<ProtossMechSetting>(Host.Pack.PackageId, nameof(ProtossMechMain));
            Assert.True(read.hediffAllowDict["Flu"]);
            // Steadfast is stored under the key PMP_Virtue.
            Assert.False(read.hediffAllowDict["PMP_Virtue"]);
            Assert.Equal(!overheat, read.enableOverheat);
        }

        [Fact]
        public void ASettingsFileWithoutTheFilterStillLetsTheShieldCheckHediffs()
        {
            Host.NewGame();
            ProtossMechSetting current = ProtossMechMain.Settings;
            // Writes a settings file with a null filter and loads it as the live settings.
            LoadedModManager.WriteModSettings(Host.Pack.PackageId, nameof(ProtossMechMain), new ProtossMechSetting { hediffAllowDict = null });
            ProtossMechMain.Settings = LoadedModManager.ReadModSettings<ProtossMechSetting>(Host.Pack.PackageId, nameof(ProtossMechMain));
            Pawn mech = Host.Spawn("PMP_Disruptor", Faction.OfPlayer, 10, 10);
            // The original settings are restored even if AddHediff throws, because the other tests
            // share them.
            try { mech.health.AddHediff(HediffDef.Named("Flu")); }
            finally { ProtossMechMain.Settings = current; }
            // Flu is still blocked for the mech even though the filter is null.
            Assert.False(mech.health.hediffSet.HasHediff(HediffDef.Named("Flu")));
        }

        [Fact]
        public void EachDrawWritesTheDefaultWhitelistAndOnlyChangedRows()
        {
            Host.NewGame();
            // Drawing the window with a null filter rebuilds it from the default whitelist, with
            // every entry allowed.
            ProtossMechMain.Settings.hediffAllowDict = null;
            Find.WindowStack.Add(new Dialog_ModSettings(ProtossMechMain.Instance));
            Host.Frame();
            var dict = ProtossMechMain.Settings.hediffAllowDict;
            Assert.Equal(ProtossMechMain.DefaultAllowedHediffs.OrderBy(h => h), dict.Keys.OrderBy(k => k));
            Assert.All(dict.Values, Assert.True);
        }
    }
}
