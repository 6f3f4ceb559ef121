/*
 * Tests for the settings layer: file fingerprints, input combos, the ini round trip, and the
 * network dialog and field checks. Each settings test writes to a fresh path from tempIni, saves
 * through one PluginSettings and reads back through a second, so only what reached the file
 * survives. Each settings test deletes its file at the end. The dialog test drives NetSettings
 * through its controls found by name.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX.DirectInput;
using Xunit;

namespace TARS_Config.Tests
{
    public class ConfigTests
    {
        /// <summary>
        /// Builds a unique path in the temp folder without creating the file, so nothing is read
        /// from it until a test saves there.
        /// </summary>
        private static string tempIni()
        {
            return Path.Combine(Path.GetTempPath(), "tars-" + Guid.NewGuid() + ".ini");
        }

        [Fact]
        public void HashGivesNameAndMd5AndMatchTellsAChangedFile()
        {
            // GetTempFileName creates the file, so the spec can hash it at once; the expected
            // value is the bare file name and the hex digest joined by a bar, the same form Sim
            // writes to assemblies.txt.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "hello\n");
            FileSpec spec = new FileSpec(path);
            Assert.Equal(Path.GetFileName(path) + "|b1946ac92492d2347c6235b4d2611184", spec.getName() + "|" + spec.getMD5());
            Assert.True(spec.match(path));

            // A ref argument must be assigned first; starting at OK shows that match overwrites it
            // on failure.
            MatchStatus status = MatchStatus.OK;
            File.WriteAllText(path, "hello!\n");
            Assert.False(spec.match(path, ref status));
            Assert.Equal(MatchStatus.fileIncorrect, status);
            File.Delete(path);
            Assert.False(spec.match(path, ref status));
            Assert.Equal(MatchStatus.fileNotFound, status);
        }

        [Fact]
        public void SettingsSavedAndLoadedAgainGiveBackCombosOutputsAndNetwork()
        {
            string ini = tempIni();
            PluginSettings saved = new PluginSettings(ini);
            Guid pad = Guid.NewGuid();
            TARSInputComboDescription combo = new TARSInputComboDescription();
            combo.addDevice(SystemGuid.Keyboard, "Keyboard");
            combo.addKey(SystemGuid.Keyboard, 42, TARSInputKeyType.cKEYBOARD);
            combo.addDevice(pad, "Pad");
            combo.addKey(pad, 3, TARSInputKeyType.cNORMAL);
            // Only radio 1 and left output 2 change, so the other values read back later must come
            // from defaults kept through the round trip.
            saved.radioInputSettings[1] = combo;
            saved.leftOutputSettings[2] = false;
            saved.networkHost = "127.0.0.1";
            saved.networkPort = 50000;
            saved.save();

            PluginSettings loaded = new PluginSettings(ini);
            loaded.load();
            // Radio 0 was never set and reads back the default combo; in radio 1 the keyboard
            // comes first because it was added first, with code 42 printing as LSHIFT.
            Assert.Equal("LCTRL + 1", loaded.radioInputSettings[0].getVerboseDescription());
            Assert.Equal("LSHIFT + Pad 3", loaded.radioInputSettings[1].getVerboseDescription());
            Assert.False(loaded.leftOutputSettings[2]);
            Assert.True(loaded.rightOutputSettings[2]);
            Assert.Equal("127.0.0.1", loaded.networkHost);
            Assert.Equal(50000, loaded.networkPort);
            File.Delete(ini);
        }

        [Fact]
        public void LoadKeepsWhatTheFileLacksAndStopsAtTheFirstMissingKey()
        {
            string ini = tempIni();
            // Radio1 pads device0 with spaces and skips key1, so key2=9 is never read; output1
            // sets only left, and network holds only port=0.
            File.WriteAllText(ini,
                "[Radio1]\r\n device0 = " + Guid.NewGuid() + "\r\ndevice0name=Pad\r\ndevice0key0=7\r\ndevice0key2=9\r\n" +
                "[radio2]\r\ndevice0name=\r\n[output1]\r\nleft=0\r\n[network]\r\nport=0\r\n");
            PluginSettings settings = new PluginSettings(ini);
            settings.load();
            // Section names match without regard to case, a missing type reads as a button.
            Assert.Equal("Pad 7", settings.radioInputSettings[0].getVerboseDescription());
            // An empty device0name counts as no section.
            Assert.Equal("LCTRL + 2", settings.radioInputSettings[1].getVerboseDescription());
            Assert.False(settings.leftOutputSettings[0]);
            Assert.True(settings.rightOutputSettings[0]);
            // The test expects port 0 to leave the default port, and the host, absent from the
            // section, stays default too.
            Assert.Equal(PluginSettings.defaultNetworkHost, settings.networkHost);
            Assert.Equal(PluginSettings.defaultNetworkPort, settings.networkPort);
            File.Delete(ini);
        }

        [Fact]
        public void SavingAShorterComboLeavesNoKeyOfTheLongerOne()
        {
            string ini = tempIni();
            PluginSettings settings = new PluginSettings(ini);
            // Only radio 0 is cleared, given a single SPACE key and written;
            // saveRadioInputSettings writes that one radio, so radio 1 is absent from the file and
            // loads as its default.
            settings.radioInputSettings[0].clear();
            settings.radioInputSettings[0].addDevice(SystemGuid.Keyboard, "Keyboard");
            settings.radioInputSettings[0].addKey(SystemGuid.Keyboard, 57, TARSInputKeyType.cKEYBOARD);
            settings.saveRadioInputSettings(0);

            PluginSettings loaded = new PluginSettings(ini);
            loaded.load();
            Assert.Equal("SPACE", loaded.radioInputSettings[0].getVerboseDescription());
            Assert.Equal("LCTRL + 2", loaded.radioInputSettings[1].getVerboseDescription());
            File.Delete(ini);
        }

        [Fact]
        public void ComboKeepsTheOrderOfDevicesAndKeysOnce()
        {
            Guid pad = Guid.NewGuid();
            TARSInputComboDescription combo = new TARSInputComboDescription();
            // Adding pad again adds no second device, and the final keyboard 29 is dropped as a
            // repeat.
            combo.addDevice(pad, "Pad");
            combo.addDevice(SystemGuid.Keyboard, "Keyboard");
            combo.addDevice(pad, "Pad");
            combo.addKey(SystemGuid.Keyboard, 29, TARSInputKeyType.cKEYBOARD);
            combo.addKey(pad, 2, TARSInputKeyType.cNORMAL);
            combo.addKey(SystemGuid.Keyboard, 84, TARSInputKeyType.cKEYBOARD);
            combo.addKey(SystemGuid.Keyboard, 29, TARSInputKeyType.cKEYBOARD);
            // Devices come in first-added order and each device's keys in add order: Pad 2, then
            // LCTRL for 29 and the bare number 84, which has no name.
            Assert.Equal("Pad 2 + LCTRL + 84", combo.getVerboseDescription());

            Guid guid = Guid.Empty;
            string name = null;
            int code = 0;
            TARSInputKeyType type = TARSInputKeyType.cNORMAL;
            // Indexes start at zero: device 1 is the keyboard, device 2 is past the end, key 1 of
            // the keyboard is 84, and key 2 is past its two keys.
            Assert.True(combo.getDeviceInfo(1, ref guid, ref name));
            Assert.Equal("Keyboard", name);
            Assert.False(combo.getDeviceInfo(2, ref guid, ref name));
            Assert.True(combo.getKeyInfo(1, 1, ref code, ref type));
            Assert.Equal(84, code);
            Assert.Equal(TARSInputKeyType.cKEYBOARD, type);
            Assert.False(combo.getKeyInfo(1, 2, ref code, ref type));
            Assert.False(combo.getKeyInfo(2, 0, ref code, ref type));
            combo.clear();
            Assert.True(combo.isEmpty());

            Collection<Keys> keys = new Collection<Keys> { Keys.LControlKey, Keys.D1, Keys.F5 };
            Assert.Equal("LCTRL + 1 + F5", KeyRequest.getVerbalKeySequence(ref keys));
        }

        [Fact]
        public void NetworkDefaultsReplaceAnInvalidPortOnOK()
        {
            using (NetSettings dialog = new NetSettings())
            {
                dialog.setValues("127.0.0.1", 50000);
                dialog.Show();
                TextBox port = (TextBox)dialog.Controls["textPort"];
                // The test types an out-of-range port, moves focus away, then presses Default and
                // OK, and expects the default host and port back.
                port.Focus();
                port.Text = "99999";
                dialog.Controls["textHost"].Focus();
                ((Button)dialog.Controls["buttonDefault"]).PerformClick();
                ((Button)dialog.Controls["buttonOK"]).PerformClick();
                string host = null;
                int value = 0;
                dialog.getValues(ref host, ref value);
                Assert.Equal(PluginSettings.defaultNetworkPort, value);
                Assert.Equal(PluginSettings.defaultNetworkHost, host);
            }
        }

        [Fact]
        public void ValidatorsTakePortsAndAddressesAndMarkTheRest()
        {
            TextBox box = new TextBox();
            foreach (string port in new[] { "1", "65535" })
            {
                box.Text = port;
                Assert.True(TARSConfig.validatePortField(box));
                Assert.Equal(SystemColors.Window, box.BackColor);
            }
            // Zero, anything above 65535 and non-numeric text all fail.
            foreach (string port in new[] { "0", "65536", "99999", "port" })
            {
                box.Text = port;
                Assert.False(TARSConfig.validatePortField(box));
                Assert.NotEqual(SystemColors.Window, box.BackColor);
            }
            foreach (string host in new[] { "0.0.0.0", "127.0.0.1", "::1" })
            {
                box.Text = host;
                Assert.True(TARSConfig.validateHostField(box));
            }
            // Only literal IPv4 or IPv6 addresses pass; a bare number, an octet over 255, a host
            // name and an empty box fail.
            foreach (string host in new[] { "1", "300.1.1.1", "localhost", "" })
            {
                box.Text = host;
                Assert.False(TARSConfig.validateHostField(box));
            }
        }
    }
}
