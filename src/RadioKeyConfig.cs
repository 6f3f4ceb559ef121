/*
 * A row control for one radio key, made of a caption label, a read-only box showing the assigned
 * input, a Set button and left and right output check boxes. The Set button opens a KeyRequest
 * dialog. When that dialog returns a non-empty combination, the control stores and shows it and
 * raises keyConfigEvent with cbOnly false. Toggling either check box raises the same event with
 * cbOnly true. The owner reads results back through getInputCombo, getKeyCombo and
 * getOutputChannels.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.DirectInput;
using System.Collections.ObjectModel;

namespace TARS_Config
{
	public class RadioKeyConfig : System.Windows.Forms.UserControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private TextBox textBoxRadioKey;
		private Button buttonRadioKey;
		private Label labelRadioKey;
		private CheckBox cbLeft;
		private CheckBox cbRight;
		private TARSInputComboDescription inputCombo;

		/// <summary>
		/// Holds only the positive codes given to setKeyCombo, in their original order.
		/// </summary>
		private Collection<Keys> keyCombo = new Collection<Keys>();

		public RadioKeyConfig()
		{
			/* Required for Win Form Designer support */
			InitializeComponent();
		}

		public event RadioKeyConfig.KeyConfigEventHandler keyConfigEvent;

		#region DESIGNER RELATED

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}


		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.textBoxRadioKey = new System.Windows.Forms.TextBox();
			this.buttonRadioKey = new System.Windows.Forms.Button();
			this.labelRadioKey = new System.Windows.Forms.Label();
			this.cbLeft = new System.Windows.Forms.CheckBox();
			this.cbRight = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// textBoxRadioKey
			// 
			this.textBoxRadioKey.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxRadioKey.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.textBoxRadioKey.Location = new System.Drawing.Point(50, 9);
			this.textBoxRadioKey.Name = "textBoxRadioKey";
			this.textBoxRadioKey.ReadOnly = true;
			this.textBoxRadioKey.Size = new System.Drawing.Size(143, 18);
			this.textBoxRadioKey.TabIndex = 0;

			// 
			// buttonRadioKey
			// 
			this.buttonRadioKey.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonRadioKey.Location = new System.Drawing.Point(199, 6);
			this.buttonRadioKey.Name = "buttonRadioKey";
			this.buttonRadioKey.Size = new System.Drawing.Size(41, 23);
			this.buttonRadioKey.TabIndex = 1;
			this.buttonRadioKey.Text = "Set";
			this.buttonRadioKey.UseVisualStyleBackColor = true;
			this.buttonRadioKey.Click += new System.EventHandler(this.doChange);


			// 
			// labelRadioKey
			// 
			this.labelRadioKey.AutoSize = true;
			this.labelRadioKey.Location = new System.Drawing.Point(3, 12);
			this.labelRadioKey.Name = "labelRadioKey";
			this.labelRadioKey.Size = new System.Drawing.Size(30, 13);
			this.labelRadioKey.TabIndex = 2;
			this.labelRadioKey.Text = "radio";
			// 
			// cbLeft
			// 
			this.cbLeft.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cbLeft.AutoSize = true;
			this.cbLeft.Location = new System.Drawing.Point(258, 12);
			this.cbLeft.Name = "cbLeft";
			this.cbLeft.Size = new System.Drawing.Size(15, 14);
			this.cbLeft.TabIndex = 3;
			this.cbLeft.UseVisualStyleBackColor = true;
			this.cbLeft.CheckedChanged += new System.EventHandler(this.onCheckedChanged);
			// 
			// cbRight
			// 
			this.cbRight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cbRight.AutoSize = true;
			this.cbRight.Location = new System.Drawing.Point(286, 12);
			this.cbRight.Name = "cbRight";
			this.cbRight.Size = new System.Drawing.Size(15, 14);
			this.cbRight.TabIndex = 4;
			this.cbRight.UseVisualStyleBackColor = true;
			this.cbRight.CheckedChanged += new System.EventHandler(this.onCheckedChanged);
			// 
			// RadioKeyConfig
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.cbRight);
			this.Controls.Add(this.cbLeft);
			this.Controls.Add(this.labelRadioKey);
			this.Controls.Add(this.buttonRadioKey);
			this.Controls.Add(this.textBoxRadioKey);
			this.Name = "RadioKeyConfig";
			this.Size = new System.Drawing.Size(311, 36);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
		#endregion

		public class KeyConfigEventArgs : EventArgs
		{
		   public RadioKeyConfig rk;
		   public bool cbOnly;
		}

		public void setRadioOutput(bool left, bool right)
		{
			// Setting Checked to a new value fires CheckedChanged, so this method and
			// setOutputChannels raise keyConfigEvent with cbOnly true once for each box that
			// changes.
			cbLeft.Checked = left;
			cbRight.Checked = right;
			this.Update();
		}

		public void setInputCombo(TARSInputComboDescription combo)
		{
			inputCombo = combo;
		    textBoxRadioKey.Text = combo.getVerboseDescription();
		}

		public void setOutputChannels(bool left, bool right)
		{
			cbLeft.Checked = left;
			cbRight.Checked = right;
		    this.Update();
		}

		public void setKeyCombo(int[] keys)
		{
			keyCombo.Clear();
			// Zero and negative entries are dropped. For example, {17, 0, 65} keeps two keys, and
			// getKeyCombo later returns just those two.
			foreach (int k in keys)
			{
			    if (k > 0)
                {
			        keyCombo.Add((Keys) k);
			    }
			}
			textBoxRadioKey.Text = KeyRequest.getVerbalKeySequence(ref keyCombo);
            this.Update();
		}

		public int[] getKeyCombo()
		{
			int[] kcombo = new int [keyCombo.Count];
            for(int i=0;i<keyCombo.Count;i++) kcombo[i]=(int)keyCombo[i];
			return kcombo;
		}

		public void getOutputChannels(ref bool left, ref bool right)
		{
			left = cbLeft.Checked;
			right = cbRight.Checked;
		}

		public TARSInputComboDescription getInputCombo()
		{
			return inputCombo;
		}

		public void setKeyLabel(String text)
		{
			labelRadioKey.Text = text;
			this.Update();
		}

		private void doChange(object sender, EventArgs e)
		{
			KeyRequest keyReq = new KeyRequest();
			RadioKeyConfig.KeyConfigEventArgs args = new RadioKeyConfig.KeyConfigEventArgs();
			keyReq.ShowDialog();
			// The combination is read before Dispose. A cancelled or empty result leaves the
			// stored combo and text unchanged and raises nothing.
			TARSInputComboDescription combo = keyReq.getComboDescription();
			keyReq.Dispose();
			if (!combo.isEmpty())
			{
				inputCombo = combo;
				textBoxRadioKey.Text = combo.getVerboseDescription();
				this.Update();
				args.rk = this;
				args.cbOnly = false;
			    OnKeyConfigEvent(args);
			}
		}

		protected virtual void OnKeyConfigEvent(RadioKeyConfig.KeyConfigEventArgs e)
		{
			// If there are any handlers, call:
			if (keyConfigEvent != null)
				keyConfigEvent(this, e);
		}

		public delegate void KeyConfigEventHandler(object sender, RadioKeyConfig.KeyConfigEventArgs e);

		/// <summary>
		/// Both check boxes share this handler. It reports only which row changed, so listeners
		/// read the boxes through getOutputChannels.
		/// </summary>
		private void onCheckedChanged(object sender, EventArgs e)
		{
			RadioKeyConfig.KeyConfigEventArgs args = new RadioKeyConfig.KeyConfigEventArgs();
			args.rk = this;
			args.cbOnly = true;
		    OnKeyConfigEvent(args);
		}
	}
}
