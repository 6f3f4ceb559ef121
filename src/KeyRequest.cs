/*
 * On load the dialog acquires every attached keyboard and game controller into one list and starts
 * a 50 ms timer. Each tick reads every device's held codes through heldCodes, merges them into a
 * single TARSInputComboDescription, and shows its text in labelCombo. The released flag carries
 * over between ticks and decides when the next press throws the old combination away. As a result,
 * keys pressed one after another while at least one stays held all end up in it. Closing stops the
 * timer before releasing the devices, and the accepted flag decides whether the combination
 * survives for getComboDescription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.DirectX.DirectInput;

namespace TARS_Config
{
    /// <summary>
    /// The dialog behind a radio row's Set button. While it is open it polls each attached
    /// keyboard and game controller and builds the combination being held; a press after
    /// everything was released starts a new one. OK keeps it; Cancel or closing leaves
    /// getComboDescription() empty.
    /// </summary>
    public class KeyRequest : Form
    {
        /// <summary>
        /// Pairs an acquired device with the instance it came from, whose Guid and name tag its
        /// keys in the combination, and records whether it is read as a keyboard or as a
        /// controller.
        /// </summary>
        private class PolledDevice
        {
            public DeviceInstance instance;
            public Device device;
            public bool keyboard;
        }

        private TARSInputComboDescription combo = new TARSInputComboDescription();
        private List<PolledDevice> polled = new List<PolledDevice>();
        /// <summary>
        /// True when the last tick found nothing held; starting true makes the first press clear
        /// the combination before adding to it.
        /// </summary>
        private bool released = true;
        /// <summary>
        /// Set only by OK; onClosed clears the combination while this is false, so both Cancel and
        /// the window's close box discard it.
        /// </summary>
        private bool accepted = false;

        private System.ComponentModel.IContainer components;
        private Label labelPrompt;
        private Label labelCombo;
        private Button buttonOK;
        private Button buttonCancel;
        private Timer timerPoll;

        public KeyRequest()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the field itself, so the result reflects whatever the dialog holds at the time
        /// it is read.
        /// </summary>
        public TARSInputComboDescription getComboDescription()
        {
            return combo;
        }

        /// <summary>
        /// The keys' names from Keyboard.keyDefs, else the key's own name, joined by " + ".
        /// </summary>
        public static string getVerbalKeySequence(ref Collection<Keys> keys)
        {
            // When the lookup yields null the key's enum name is used, so Keys.F5 with no entry
            // reads "F5"; the list itself is only read.
            return string.Join(" + ", keys.Select(k => (string)Keyboard.keyDefs[k] ?? k.ToString()));
        }

        private void onLoad(object sender, EventArgs e)
        {
            // Keyboards are opened before controllers, so within one tick the keyboard's keys are
            // merged first.
            open(DeviceClass.Keyboard, DeviceDataFormat.Keyboard);
            open(DeviceClass.GameControl, DeviceDataFormat.Joystick);
            // Polling starts only after every device is in the list, so the first tick reads all
            // of them.
            timerPoll.Start();
        }

        private void open(DeviceClass deviceClass, DeviceDataFormat format)
        {
            // Only devices attached now are opened; one plugged in while the dialog is open is
            // never polled.
            foreach (DeviceInstance instance in Manager.GetDevices(deviceClass, EnumDevicesFlags.AttachedOnly))
            {
                Device device = new Device(instance.InstanceGuid);
                device.SetDataFormat(format);
                // Each device is acquired here and unacquired in onClosed, so the list must hold
                // every acquired device.
                device.Acquire();
                polled.Add(new PolledDevice { instance = instance, device = device, keyboard = format == DeviceDataFormat.Keyboard });
            }
        }

        /// <summary>
        /// Keyboard keys by their scan code, controller buttons by their number from 1.
        /// </summary>
        private IEnumerable<int> heldCodes(PolledDevice pd)
        {
            if (pd.keyboard)
            {
                return pd.device.GetPressedKeys().Select(k => (int)k);
            }
            // A controller is polled first so that CurrentJoystickState reflects this tick.
            pd.device.Poll();
            byte[] buttons = pd.device.CurrentJoystickState.GetButtons();
            // A button counts as held when its high bit 0x80 is set, and index 0 becomes button 1,
            // so a state of {0x00, 0x80} yields 2.
            return Enumerable.Range(0, buttons.Length).Where(i => (buttons[i] & 0x80) != 0).Select(i => i + 1);
        }

        private void onPoll(object sender, EventArgs e)
        {
            bool anyHeld = false;
            foreach (PolledDevice pd in polled)
            {
                foreach (int code in heldCodes(pd))
                {
                    // Clearing happens at the first held code of a tick that follows an empty
                    // tick, before anything new is added; later codes in the same tick skip it
                    // because anyHeld is already true.
                    if (released && !anyHeld)
                    {
                        combo.clear();
                    }
                    anyHeld = true;
                    // addKey finds the device by Guid, so the device must be added first; both
                    // calls ignore repeats, so a key held over many ticks is stored once.
                    combo.addDevice(pd.instance.InstanceGuid, pd.instance.InstanceName);
                    combo.addKey(pd.instance.InstanceGuid, code, pd.keyboard ? TARSInputKeyType.cKEYBOARD : TARSInputKeyType.cNORMAL);
                }
            }
            // An empty tick only arms the clear for the next press and leaves the shown
            // combination as it is, so the user can let go of everything and then click OK.
            released = !anyHeld;
            labelCombo.Text = combo.getVerboseDescription();
        }

        private void onClosed(object sender, FormClosedEventArgs e)
        {
            // The timer stops first so that no tick reads a device after it has been unacquired.
            timerPoll.Stop();
            foreach (PolledDevice pd in polled)
            {
                pd.device.Unacquire();
            }
            if (!accepted)
            {
                combo.clear();
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Set before Close, because onClosed reads it when the form closes.
            accepted = true;
            this.Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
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
        /// timerPoll is created in components, so Dispose releases it; its 50 ms interval sets how
        /// often held keys are read.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelPrompt = new Label();
            this.labelCombo = new Label();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.timerPoll = new Timer(this.components);
            this.SuspendLayout();
            // 
            // labelPrompt
            // 
            this.labelPrompt.AutoSize = true;
            this.labelPrompt.Location = new Point(12, 9);
            this.labelPrompt.Name = "labelPrompt";
            this.labelPrompt.Size = new Size(250, 26);
            this.labelPrompt.TabIndex = 0;
            this.labelPrompt.Text = "Hold the keys and buttons for this radio together,\r\nthen click OK.";
            // 
            // labelCombo
            // 
            this.labelCombo.BorderStyle = BorderStyle.Fixed3D;
            this.labelCombo.Location = new Point(12, 44);
            this.labelCombo.Name = "labelCombo";
            this.labelCombo.Size = new Size(270, 20);
            this.labelCombo.TabIndex = 1;
            this.labelCombo.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new Point(126, 75);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.TabStop = false;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new Point(207, 75);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.TabStop = false;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // timerPoll
            // 
            this.timerPoll.Interval = 50;
            this.timerPoll.Tick += new EventHandler(this.onPoll);
            // 
            // KeyRequest
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(294, 110);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.labelCombo);
            this.Controls.Add(this.labelPrompt);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "KeyRequest";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Set Radio Keys";
            this.Load += new EventHandler(this.onLoad);
            this.FormClosed += new FormClosedEventHandler(this.onClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
