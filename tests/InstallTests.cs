/*
 * End-to-end tests of installing and removing the plugin's scripts in a Sim folder, run by
 * constructing TARSConfig with each PluginArgs value and checking the files it leaves. Each test's
 * Sim sets the working directory and registry, so TARSConfig finds the game and the settings file
 * without arguments. A GameInstall built from TARSConfig's own constants checks the result
 * separately. The window tests show the form and press controls found by name.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace TARS_Config.Tests
{
    public class InstallTests
    {
        /// <summary>
        /// Treats the current executable as the one valid version, so findTARS and findInstall
        /// judge against its present digest.
        /// </summary>
        private static GameInstall gameInstall(Sim sim)
        {
            FileSpec[] valid = { new FileSpec(sim.file("bin", "stable", "DCS.exe")) };
            return new GameInstall(TARSConfig.gameAssemblyLocation, TARSConfig.gameRegistryPath, TARSConfig.coreLuacFile, TARSConfig.exportScript, valid);
        }

        private static int dofileLines(Sim sim)
        {
            // Counts every occurrence of dofile, commented ones included.
            return Regex.Matches(sim.read("Config", "Export", "Export.lua"), "dofile").Count;
        }

        [Fact]
        public void InstallThenRemovePutsTheGameBack()
        {
            using (Sim sim = new Sim())
            {
                // The working directory is Sim's run folder, so install reads this port and writes
                // it into TARSExport.lua.
                File.WriteAllText(TARSConfig.settingsFile, "[network]\r\nport=50000\r\n");
                new TARSConfig(PluginArgs.install);
                Assert.True(File.Exists(sim.file("TARS", "tarscore.luac")));
                Assert.True(File.Exists(sim.file("TARS", "tarsexporter.luac")));
                Assert.Equal(1, dofileLines(sim));
                Assert.Contains("EnableExportScript = true", sim.read("Config", "Export", "config.lua"));
                Assert.Contains("tarsPort = 50000", sim.read("Config", "Export", "TARSExport.lua"));
                Assert.Equal(InstallState.OK, gameInstall(sim).findTARS(sim.game));

                new TARSConfig(PluginArgs.remove);
                // The TARS folder must still exist but be empty; GetFiles would throw if remove
                // had deleted it.
                Assert.False(Directory.GetFiles(sim.file("TARS")).Length > 0);
                Assert.False(File.Exists(sim.file("Config", "Export", "TARSExport.lua")));
                Assert.Equal(0, dofileLines(sim));
                Assert.Contains("EnableExportScript = false", sim.read("Config", "Export", "config.lua"));
            }
        }

        [Fact]
        public void RemoveLeavesExportOnWhenItWasOnBefore()
        {
            using (Sim sim = new Sim())
            {
                File.WriteAllText(sim.file("Config", "Export", "config.lua"), "EnableExportScript = true\r\n");
                new TARSConfig(PluginArgs.install);
                Assert.Contains("exportWasEnabled = true", sim.read("Config", "Export", "TARSExport.lua"));
                new TARSConfig(PluginArgs.remove);
                Assert.Contains("EnableExportScript = true", sim.read("Config", "Export", "config.lua"));
            }
        }

        [Fact]
        public void ASecondInstallAddsNoSecondDofileLine()
        {
            using (Sim sim = new Sim())
            {
                new TARSConfig(PluginArgs.install);
                new TARSConfig(PluginArgs.install);
                Assert.Equal(1, dofileLines(sim));
            }
        }

        [Fact]
        public void FindTarsTellsADifferentFileFromAMissingOne()
        {
            using (Sim sim = new Sim())
            {
                GameInstall game = gameInstall(sim);
                // Before any install findTARS reports differentVersion; a changed core file also
                // gives differentVersion, while a deleted script gives corrupted. Each install in
                // between restores a full set.
                Assert.Equal(InstallState.differentVersion, game.findTARS(sim.game));
                new TARSConfig(PluginArgs.install);
                File.WriteAllText(sim.file("TARS", "tarscore.luac"), "-- another version");
                Assert.Equal(InstallState.differentVersion, game.findTARS(sim.game));
                new TARSConfig(PluginArgs.install);
                File.Delete(sim.file("Config", "Export", "TARSExport.lua"));
                Assert.Equal(InstallState.corrupted, game.findTARS(sim.game));
                new TARSConfig(PluginArgs.install);
                File.Delete(sim.file("TARS", "tarsexporter.luac"));
                Assert.Equal(InstallState.corrupted, game.findTARS(sim.game));
            }
        }

        [Fact]
        public void InstallAndRemoveLeaveCommentedLinesAndKeepTheOthersApart()
        {
            using (Sim sim = new Sim())
            {
                string comment = "-- dofile(\"./Config/Export/TARSExport.lua\")\r\n";
                File.WriteAllText(sim.file("Config", "Export", "Export.lua"), comment + "a = 1\r\n");
                File.WriteAllText(sim.file("Config", "Export", "config.lua"), "--EnableExportScript = true\r\nEnableExportScript = false\r\n");
                new TARSConfig(PluginArgs.install);
                Assert.Equal(2, dofileLines(sim));
                // The leading newline pins the match to a line start, so the commented line at the
                // top cannot satisfy it; the commented dofile line stays, hence two matches.
                Assert.Contains("\nEnableExportScript = true", sim.read("Config", "Export", "config.lua"));

                File.WriteAllText(sim.file("Config", "Export", "Export.lua"), comment + "a = 1\r\ndofile(\"./Config/Export/TARSExport.lua\")\r\nb = 2\r\n");
                new TARSConfig(PluginArgs.remove);
                // Remove drops only the active dofile line, keeps the commented one, and leaves a
                // and b on separate lines.
                Assert.Equal(comment + "a = 1\r\nb = 2\r\n", sim.read("Config", "Export", "Export.lua"));
            }
        }

        [Fact]
        public void FindInstallTriesTheSearchPathBeforeTheRegistry()
        {
            using (Sim sim = new Sim())
            {
                GameInstall game = gameInstall(sim);
                string other = sim.makeGame("other");
                FileSpec spec = null;
                // A search-path folder whose executable matches is returned and spec gets the
                // matching FileSpec; root has none of its own, and the result is game, where the
                // registry points.
                Assert.Equal(other, game.findInstall(other, ref spec));
                Assert.Equal("DCS.exe", spec.getName());
                Assert.Equal(sim.game, game.findInstall(sim.root, ref spec));

                // Once game's executable differs from the recorded digest, a null search path
                // finds nothing, with or without the registry value.
                File.WriteAllText(sim.file("bin", "stable", "DCS.exe"), "another simulator");
                Assert.Null(game.findInstall(null, ref spec));
                Sim.setRegistryPath(null);
                Assert.Null(game.findInstall(null, ref spec));
            }
        }

        private static T find<T>(Control parent, string name) where T : Control
        {
            // Searches all nested controls by name and takes the first hit; with no match,
            // indexing the empty array throws.
            return (T)parent.Controls.Find(name, true)[0];
        }

        [Fact]
        public void WindowInstallsSwitchesStandbyAndRemoves()
        {
            using (Sim sim = new Sim())
            using (TARSConfig window = new TARSConfig(PluginArgs.doNothing))
            {
                window.Show();
                CheckBox standby = find<CheckBox>(window, "checkBoxStandby");
                // Standby stays disabled until Install succeeds, which enables it unchecked.
                Assert.False(standby.Enabled);
                find<Button>(window, "buttonInstall").PerformClick();
                Assert.True(File.Exists(sim.file("TARS", "tarscore.luac")));
                Assert.True(standby.Enabled);
                Assert.False(standby.Checked);

                // Toggling standby rewrites Export.lua at once: checked removes the dofile line
                // and unchecked puts one back.
                standby.Checked = true;
                Assert.Equal(0, dofileLines(sim));
                standby.Checked = false;
                Assert.Equal(1, dofileLines(sim));

                find<Button>(window, "buttonRemove").PerformClick();
                Assert.False(File.Exists(sim.file("TARS", "tarscore.luac")));
                Assert.False(standby.Enabled);
            }
        }

        [Fact]
        public void WindowRadioOutputBoxAndDefaultsReachTarsIni()
        {
            using (Sim sim = new Sim())
            using (TARSConfig window = new TARSConfig(PluginArgs.doNothing))
            {
                window.Show();
                // Unchecking cbLeft in the second radio control saves to the ini straight away,
                // changing only index 1's left output.
                find<CheckBox>(find<RadioKeyConfig>(window, "radioKeyConfig2"), "cbLeft").Checked = false;
                PluginSettings settings = new PluginSettings(Path.GetFullPath(TARSConfig.settingsFile));
                settings.load();
                Assert.False(settings.leftOutputSettings[1]);
                Assert.True(settings.rightOutputSettings[1]);
                Assert.True(settings.leftOutputSettings[0]);

                // Defaults writes the file too, turning left output 1 back on.
                find<Button>(window, "buttonDefaults").PerformClick();
                settings.load();
                Assert.True(settings.leftOutputSettings[1]);
            }
        }
    }
}
