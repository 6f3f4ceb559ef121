/*
 * The constructor loads the settings, reads the accepted executables from assembliesFile and
 * searches for a simulator install. It then either runs install or remove at once, or builds the
 * window. installPath is the state every action shares. locateInstall sets it through
 * GameInstall.findInstall, gameFound guards install and remove on it, and showStatus turns it and
 * the install check into the status text, the enabled buttons and the standby box. Changes made in
 * the radio rows, the network dialog and Defaults are saved as soon as they are made. Network
 * values also go into the export script, but only when the install check reports OK.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Microsoft.Win32;

namespace TARS_Config
{
    /// <summary>
    /// The control panel: installs TARS into the simulator, switches it on standby, and edits the
    /// plugin settings in TARS.ini. With PluginArgs.install or remove it does that work and shows
    /// no window.
    /// </summary>
    public class TARSConfig : Form
    {
        public const string settingsFile = "TARS.ini";
        /// <summary>
        /// Read relative to the current directory while the form is built; File.ReadAllLines throws
        /// when it is missing, and the constructor fails with it.
        /// </summary>
        public const string assembliesFile = "assemblies.txt";
        public const string gameName = "Black Shark";
        public const string gameRegistryPath = @"Software\Eagle Dynamics\Black Shark";
        /// <summary>
        /// Passed both to GameInstall and to every FileSpec from loadValidAssemblies.
        /// </summary>
        public const string gameAssemblyLocation = @"bin\stable";
        public const string coreLuacFile = "tarscore.luac";
        public const string exportScript = "TARSExport.lua";
        // The settings in the export script that install writes.
        public const string exportWasEnabledSetting = "exportWasEnabled";
        public const string hostSetting = "tarsHost";
        public const string portSetting = "tarsPort";

        private PluginSettings settings;
        private GameInstall gameInstall;
        /// <summary>
        /// The simulator install shown, or null when none was found.
        /// </summary>
        private string installPath;
        /// <summary>
        /// The three rows in screen order; a row's index is also its index into the settings
        /// arrays. It is set only when the window is built.
        /// </summary>
        private RadioKeyConfig[] radioRows;

        private System.ComponentModel.IContainer components = null;
        private PictureBox pictureBoxGame;
        private AppLocator appLocator;
        private Button buttonInstall;
        private Button buttonRemove;
        private CheckBox checkBoxStandby;
        private Label labelRadios;
        private Label labelLeft;
        private Label labelRight;
        private RadioKeyConfig radioKeyConfig1;
        private RadioKeyConfig radioKeyConfig2;
        private RadioKeyConfig radioKeyConfig3;
        private Button buttonNetwork;
        private Button buttonDefaults;

        public TARSConfig(PluginArgs pluginArg)
        {
            // The profile functions take the file name as given, so it is made a full path.
            settings = new PluginSettings(Path.GetFullPath(settingsFile));
            settings.load();
            gameInstall = new GameInstall(gameAssemblyLocation, gameRegistryPath, coreLuacFile, exportScript, loadValidAssemblies());
            // The first search is made without a path; the locator control can search again later
            // with a path the user picks.
            locateInstall(null);

            // In install or remove mode InitializeComponent is never called, so the controls and
            // radioRows stay null and only work that needs no control runs.
            if (pluginArg == PluginArgs.install)
            {
                install();
            }
            else if (pluginArg == PluginArgs.remove)
            {
                remove();
            }
            else
            {
                InitializeComponent();
                radioRows = new RadioKeyConfig[] { radioKeyConfig1, radioKeyConfig2, radioKeyConfig3 };
                for (int i = 0; i < radioRows.Length; i++)
                {
                    // Rows are named from 1, so index 0 is "Radio 1".
                    radioRows[i].setKeyLabel("Radio " + (i + 1));
                }
                appLocator.setDescription(gameName);
                showRadios();
                showStatus();
            }
        }

        /// <summary>
        /// The string value under HKEY_CURRENT_USER\registryPath, or null when key or value is absent.
        /// </summary>
        public static string detectAppPath(string registryPath, string valueName)
        {
            // OpenSubKey gives null for a missing key, and the as cast also turns a value that is
            // not a string into null.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(registryPath))
            {
                return key == null ? null : key.GetValue(valueName) as string;
            }
        }

        public static bool validatePortField(TextBox box)
        {
            int port;
            // Example: "8080" passes; "0", "65536" and "80a" fail and turn the box pink.
            return markField(box, Int32.TryParse(box.Text, out port) && port >= 1 && port <= 65535);
        }

        public static bool validateHostField(TextBox box)
        {
            IPAddress address;
            return markField(box, IPAddress.TryParse(box.Text, out address)
                                  && (box.Text.Split('.').Length == 4 || box.Text.Contains(':')));
        }

        /// <summary>
        /// An invalid box is coloured so that the user sees it; a valid one gets its colour back.
        /// </summary>
        private static bool markField(TextBox box, bool valid)
        {
            box.BackColor = valid ? SystemColors.Window : Color.LightPink;
            return valid;
        }

        /// <summary>
        /// The valid simulator executables, one name|md5 line each, as /hash prints them.
        /// </summary>
        private static FileSpec[] loadValidAssemblies()
        {
            // Lines without '|' are skipped. In the others, the part before the first '|' is the
            // file name and the next part is the hash, both trimmed; anything after a second '|'
            // is ignored. Example: " x.exe | abc " gives "x.exe" and "abc".
            return File.ReadAllLines(assembliesFile)
                .Where(line => line.Contains('|'))
                .Select(line => line.Split('|'))
                .Select(f => new FileSpec(f[0].Trim(), gameName, gameAssemblyLocation, AssemblyType.BlackShark, f[1].Trim()))
                .ToArray();
        }

        private void locateInstall(string searchPath)
        {
            FileSpec assemblySpec = null;
            // installPath is replaced on every call, so a search that finds nothing disables
            // Install and Remove at the next showStatus.
            installPath = gameInstall.findInstall(searchPath, ref assemblySpec);
        }

        private bool gameFound()
        {
            if (installPath == null)
            {
                // Shown in install and remove mode too, even though no window is open there.
                MessageBox.Show(gameName + " was not found, so nothing was changed.");
            }
            return installPath != null;
        }

        /// <summary>
        /// Installs TARS and records in its export script whether exporting was on before, and the
        /// plugin's host and port.
        /// </summary>
        public void install()
        {
            if (gameFound())
            {
                bool exportStatus = false;
                gameInstall.installTARS(installPath, GameInstall.deployFolder, ref exportStatus);
                // Stored as the text "true" or "false" so that remove can restore exporting to the
                // same state.
                gameInstall.fileChangeScriptSetting(installPath, exportWasEnabledSetting, exportStatus ? "true" : "false", false);
                // Written after installing, so the script carries the host and port held in the
                // settings.
                writeNetwork();
            }
        }

        /// <summary>
        /// Uninstalls TARS and leaves exporting as it was before the install.
        /// </summary>
        public void remove()
        {
            if (gameFound())
            {
                // Anything but exactly "true" counts as off.
                string exportWasEnabled = gameInstall.getExportSetting(installPath, exportWasEnabledSetting);
                gameInstall.uninstallTARS(installPath, GameInstall.deployFolder, exportWasEnabled == "true");
            }
        }

        private void writeNetwork()
        {
            // Only the host is written with the last argument true; the port here and
            // exportWasEnabled in install use false.
            gameInstall.fileChangeScriptSetting(installPath, hostSetting, settings.networkHost, true);
            gameInstall.fileChangeScriptSetting(installPath, portSetting, settings.networkPort.ToString(), false);
        }

        private void showRadios()
        {
            for (int i = 0; i < radioRows.Length; i++)
            {
                // Row i shows entry i of each settings array, so each array needs at least three
                // entries.
                radioRows[i].setInputCombo(settings.radioInputSettings[i]);
                radioRows[i].setRadioOutput(settings.leftOutputSettings[i], settings.rightOutputSettings[i]);
            }
        }

        private void showStatus()
        {
            bool installed = false;
            appLocator.setAppPath(installPath);
            if (installPath == null)
            {
                appLocator.setStatus(gameName + " not found", Color.Red);
            }
            else
            {
                switch (gameInstall.findTARS(installPath))
                {
                    case InstallState.OK:
                        installed = true;
                        appLocator.setStatus("TARS installed", Color.Green);
                        break;
                    case InstallState.differentVersion:
                        appLocator.setStatus("TARS not installed or a different version", Color.DarkOrange);
                        break;
                    // Covers corrupted and any other state findTARS returns.
                    default:
                        appLocator.setStatus("TARS not installed or incomplete", Color.Red);
                        break;
                }
            }
            buttonInstall.Enabled = installPath != null;
            buttonRemove.Enabled = installPath != null;
            // Disabled while it is set, so that showing the state does not change it.
            checkBoxStandby.Enabled = false;
            // Checked means installed but not referenced from the export script; when not
            // installed the box is unchecked and stays disabled.
            checkBoxStandby.Checked = installed && !gameInstall.tarsInExportLua(installPath);
            checkBoxStandby.Enabled = installed;
        }

        private void appLocator_appSelectEvent(object sender, AppLocator.AppSelectEventArgs e)
        {
            locateInstall(e.filePath);
            showStatus();
        }

        private void buttonInstall_Click(object sender, EventArgs e)
        {
            install();
            showStatus();
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            remove();
            showStatus();
        }

        private void checkBoxStandby_CheckedChanged(object sender, EventArgs e)
        {
            // Only a user's click acts here; showStatus disables the box while setting it, so its
            // own update never calls setStandby.
            if (checkBoxStandby.Enabled)
            {
                gameInstall.setStandby(installPath, checkBoxStandby.Checked);
            }
        }

        private void radioKeyConfig_keyConfigEvent(object sender, RadioKeyConfig.KeyConfigEventArgs e)
        {
            // The sender is found by reference in radioRows, and its index picks the settings
            // slot. With cbOnly set only the output channels are read back and saved; otherwise
            // only the input combination is.
            int i = Array.IndexOf(radioRows, e.rk);
            if (e.cbOnly)
            {
                // The ref arguments are array elements, so the row writes straight into the
                // settings.
                e.rk.getOutputChannels(ref settings.leftOutputSettings[i], ref settings.rightOutputSettings[i]);
                settings.saveRadioOutputSettings(i);
            }
            else
            {
                settings.radioInputSettings[i] = e.rk.getInputCombo();
                settings.saveRadioInputSettings(i);
            }
        }

        private void buttonNetwork_Click(object sender, EventArgs e)
        {
            NetSettings netSettings = new NetSettings();
            netSettings.setValues(settings.networkHost, settings.networkPort);
            netSettings.ShowDialog(this);
            // Read back however the dialog was closed, so the settings always take what it returns
            // and are saved.
            netSettings.getValues(ref settings.networkHost, ref settings.networkPort);
            netSettings.Dispose();
            settings.saveNetwork();
            // The script is rewritten only when the install check reports OK, so a missing,
            // partial or different install is left untouched.
            if (installPath != null && gameInstall.findTARS(installPath) == InstallState.OK)
            {
                writeNetwork();
            }
        }

        private void buttonDefaults_Click(object sender, EventArgs e)
        {
            // Reverted in memory first, shown in the rows, then saved.
            settings.revertRadioSettings();
            showRadios();
            settings.save();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// All three rows share one keyConfigEvent handler, which tells them apart by their place
        /// in radioRows.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureBoxGame = new PictureBox();
            this.appLocator = new AppLocator();
            this.buttonInstall = new Button();
            this.buttonRemove = new Button();
            this.checkBoxStandby = new CheckBox();
            this.labelRadios = new Label();
            this.labelLeft = new Label();
            this.labelRight = new Label();
            this.radioKeyConfig1 = new RadioKeyConfig();
            this.radioKeyConfig2 = new RadioKeyConfig();
            this.radioKeyConfig3 = new RadioKeyConfig();
            this.buttonNetwork = new Button();
            this.buttonDefaults = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxGame)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxGame
            // 
            this.pictureBoxGame.Image = Properties.Resources.gamebuttonblackshark3;
            this.pictureBoxGame.Location = new Point(12, 12);
            this.pictureBoxGame.Name = "pictureBoxGame";
            this.pictureBoxGame.Size = new Size(96, 96);
            this.pictureBoxGame.SizeMode = PictureBoxSizeMode.Zoom;
            this.pictureBoxGame.TabIndex = 0;
            this.pictureBoxGame.TabStop = false;
            // 
            // appLocator
            // 
            this.appLocator.Location = new Point(120, 6);
            this.appLocator.Name = "appLocator";
            this.appLocator.TabIndex = 1;
            this.appLocator.appSelectEvent += new AppLocator.AppSelectEventHandler(this.appLocator_appSelectEvent);
            // 
            // buttonInstall
            // 
            this.buttonInstall.Location = new Point(120, 98);
            this.buttonInstall.Name = "buttonInstall";
            this.buttonInstall.Size = new Size(75, 23);
            this.buttonInstall.TabIndex = 2;
            this.buttonInstall.Text = "Install";
            this.buttonInstall.UseVisualStyleBackColor = true;
            this.buttonInstall.Click += new EventHandler(this.buttonInstall_Click);
            // 
            // buttonRemove
            // 
            this.buttonRemove.Location = new Point(201, 98);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new Size(75, 23);
            this.buttonRemove.TabIndex = 3;
            this.buttonRemove.Text = "Remove";
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new EventHandler(this.buttonRemove_Click);
            // 
            // checkBoxStandby
            // 
            this.checkBoxStandby.AutoSize = true;
            this.checkBoxStandby.Location = new Point(292, 102);
            this.checkBoxStandby.Name = "checkBoxStandby";
            this.checkBoxStandby.Size = new Size(65, 17);
            this.checkBoxStandby.TabIndex = 4;
            this.checkBoxStandby.Text = "Standby";
            this.checkBoxStandby.UseVisualStyleBackColor = true;
            this.checkBoxStandby.CheckedChanged += new EventHandler(this.checkBoxStandby_CheckedChanged);
            // 
            // labelRadios
            // 
            this.labelRadios.AutoSize = true;
            this.labelRadios.Location = new Point(12, 136);
            this.labelRadios.Name = "labelRadios";
            this.labelRadios.Size = new Size(94, 13);
            this.labelRadios.TabIndex = 5;
            this.labelRadios.Text = "Push-to-talk keys";
            // 
            // labelLeft
            // 
            this.labelLeft.AutoSize = true;
            this.labelLeft.Location = new Point(275, 136);
            this.labelLeft.Name = "labelLeft";
            this.labelLeft.Size = new Size(13, 13);
            this.labelLeft.TabIndex = 6;
            this.labelLeft.Text = "L";
            // 
            // labelRight
            // 
            this.labelRight.AutoSize = true;
            this.labelRight.Location = new Point(302, 136);
            this.labelRight.Name = "labelRight";
            this.labelRight.Size = new Size(15, 13);
            this.labelRight.TabIndex = 7;
            this.labelRight.Text = "R";
            // 
            // radioKeyConfig1
            // 
            this.radioKeyConfig1.Location = new Point(12, 152);
            this.radioKeyConfig1.Name = "radioKeyConfig1";
            this.radioKeyConfig1.TabIndex = 8;
            this.radioKeyConfig1.keyConfigEvent += new RadioKeyConfig.KeyConfigEventHandler(this.radioKeyConfig_keyConfigEvent);
            // 
            // radioKeyConfig2
            // 
            this.radioKeyConfig2.Location = new Point(12, 188);
            this.radioKeyConfig2.Name = "radioKeyConfig2";
            this.radioKeyConfig2.TabIndex = 9;
            this.radioKeyConfig2.keyConfigEvent += new RadioKeyConfig.KeyConfigEventHandler(this.radioKeyConfig_keyConfigEvent);
            // 
            // radioKeyConfig3
            // 
            this.radioKeyConfig3.Location = new Point(12, 224);
            this.radioKeyConfig3.Name = "radioKeyConfig3";
            this.radioKeyConfig3.TabIndex = 10;
            this.radioKeyConfig3.keyConfigEvent += new RadioKeyConfig.KeyConfigEventHandler(this.radioKeyConfig_keyConfigEvent);
            // 
            // buttonNetwork
            // 
            this.buttonNetwork.Location = new Point(340, 158);
            this.buttonNetwork.Name = "buttonNetwork";
            this.buttonNetwork.Size = new Size(75, 23);
            this.buttonNetwork.TabIndex = 11;
            this.buttonNetwork.Text = "Network";
            this.buttonNetwork.UseVisualStyleBackColor = true;
            this.buttonNetwork.Click += new EventHandler(this.buttonNetwork_Click);
            // 
            // buttonDefaults
            // 
            this.buttonDefaults.Location = new Point(340, 194);
            this.buttonDefaults.Name = "buttonDefaults";
            this.buttonDefaults.Size = new Size(75, 23);
            this.buttonDefaults.TabIndex = 12;
            this.buttonDefaults.Text = "Defaults";
            this.buttonDefaults.UseVisualStyleBackColor = true;
            this.buttonDefaults.Click += new EventHandler(this.buttonDefaults_Click);
            // 
            // TARSConfig
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(508, 270);
            this.Controls.Add(this.buttonDefaults);
            this.Controls.Add(this.buttonNetwork);
            this.Controls.Add(this.radioKeyConfig3);
            this.Controls.Add(this.radioKeyConfig2);
            this.Controls.Add(this.radioKeyConfig1);
            this.Controls.Add(this.labelRight);
            this.Controls.Add(this.labelLeft);
            this.Controls.Add(this.labelRadios);
            this.Controls.Add(this.checkBoxStandby);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.buttonInstall);
            this.Controls.Add(this.appLocator);
            this.Controls.Add(this.pictureBoxGame);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "TARSConfig";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "TARS Control Panel";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxGame)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
