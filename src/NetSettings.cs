/*
 * Small fixed-size dialog for the host and port the plugin listens on. A caller sets the shown
 * values with setValues, shows the form and reads the result back with getValues after it closes.
 * Each text box runs a TARSConfig check on Validating. OK copies a box into its field only while
 * that box's flag is true, so rejected text leaves the earlier value.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TARS_Config
{
    public class NetSettings : Form
    {

        private string host;
        private int port;
        private bool hostValid = true;
        private bool portValid = true;

        private IContainer components;
        private Label labelHost;
        private Label labelPort;
        private TextBox textHost;
        private Button buttonOK;
        private TextBox textPort;
        private Label labelIntro;
        private Button buttonDefault;

        public NetSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the stored fields, not the text boxes, so only what OK accepted comes back;
        /// before setValues they are null and 0.
        /// </summary>
        public void getValues(ref string host, ref int port)
        {
            port = this.port;
            host = this.host;
        }

        /// <summary>
        /// Fills both the fields and the boxes, so closing without OK returns these same values.
        /// </summary>
        public void setValues(string host, int port)
        {
            this.host = host;
            this.port = port;
            this.textHost.Text = this.host;
            this.textPort.Text = this.port.ToString();
        }

        /// <summary>
        /// The host is stored before the port is parsed, so a port that fails Int32.Parse still
        /// keeps a valid host change; the form closes in every case.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.hostValid)
                {
                    this.host = this.textHost.Text;
                }
                if (this.portValid)
                {
                    this.port = Int32.Parse(this.textPort.Text);
                }
            }
            catch
            {
                // Ignore parse (to int) errors if they occur.
            }
            this.Close();
        }

        /// <summary>
        /// The flags change when a box loses focus or Defaults fills it, and start out valid.
        /// </summary>
        private void onValidatePort(object sender, CancelEventArgs e)
        {
            portValid = TARSConfig.validatePortField(textPort);
        }
        private void onValidateHost(object sender, CancelEventArgs e)
        {
            hostValid = TARSConfig.validateHostField(textHost);
        }

        /// <summary>
        /// Defaults only fills and validates the boxes; the values take effect on OK.
        /// </summary>
        private void buttonDefault_Click(object sender, EventArgs e)
        {
            this.textHost.Text = PluginSettings.defaultNetworkHost;
            this.textPort.Text = PluginSettings.defaultNetworkPort.ToString();
            this.hostValid = TARSConfig.validateHostField(textHost);
            this.portValid = TARSConfig.validatePortField(textPort);
            this.Update();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(NetSettings));
            this.labelHost = new Label();
            this.labelPort = new Label();
            this.textHost = new TextBox();
            this.buttonOK = new Button();
            this.textPort = new TextBox();
            this.labelIntro = new Label();
            this.buttonDefault = new Button();
            this.SuspendLayout();
            // 
            // labelHost
            // 
            this.labelHost.AutoSize = true;
            this.labelHost.Location = new Point(12, 50);
            this.labelHost.Name = "labelHost";
            this.labelHost.Size = new Size(29, 13);
            this.labelHost.TabIndex = 0;
            this.labelHost.Text = "Host";
            // 
            // labelPort
            // 
            this.labelPort.AutoSize = true;
            this.labelPort.Location = new Point(12, 79);
            this.labelPort.Name = "labelPort";
            this.labelPort.Size = new Size(26, 13);
            this.labelPort.TabIndex = 1;
            this.labelPort.Text = "Port";
            // 
            // textHost
            // 
            this.textHost.Location = new Point(47, 50);
            this.textHost.Name = "textHost";
            this.textHost.Size = new Size(95, 20);
            this.textHost.TabIndex = 1;
            this.textHost.Validating += new CancelEventHandler(this.onValidateHost);
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new Point(75, 103);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 3;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // textPort
            // 
            this.textPort.Location = new Point(47, 76);
            this.textPort.Name = "textPort";
            this.textPort.Size = new Size(64, 20);
            this.textPort.TabIndex = 2;
            this.textPort.Validating += new CancelEventHandler(this.onValidatePort);
            // 
            // labelIntro
            // 
            this.labelIntro.AutoSize = true;
            this.labelIntro.Location = new Point(12, 9);
            this.labelIntro.Name = "labelIntro";
            this.labelIntro.Size = new Size(207, 26);
            this.labelIntro.TabIndex = 5;
            this.labelIntro.Text = "The TARS Teamspeak 3 plugin will listen \r\non the following network address and port:";
            // 
            // buttonDefault
            // 
            this.buttonDefault.Location = new Point(148, 61);
            this.buttonDefault.Name = "buttonDefault";
            this.buttonDefault.Size = new Size(75, 23);
            this.buttonDefault.TabIndex = 6;
            this.buttonDefault.Text = "Defaults";
            this.buttonDefault.UseVisualStyleBackColor = true;
            this.buttonDefault.Click += new EventHandler(this.buttonDefault_Click);
            // 
            // NetSettings
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(235, 138);
            this.Controls.Add(this.buttonDefault);
            this.Controls.Add(this.labelIntro);
            this.Controls.Add(this.textPort);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.textHost);
            this.Controls.Add(this.labelPort);
            this.Controls.Add(this.labelHost);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new Size(251, 176);
            this.MinimizeBox = false;
            this.MinimumSize = new Size(251, 176);
            this.Name = "NetSettings";
            this.ShowIcon = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "NetSettings";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
