/*
 * A path-picker control made of a caption label, a path text box, a Browse button and a status
 * label. The owner sets the caption, path and status through the public setters. Choosing a folder
 * in the browse dialog writes it into the text box and raises appSelectEvent with that path. Text
 * typed into the box raises no event.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace TARS_Config
{
	public class AppLocator : System.Windows.Forms.UserControl
	{

		public event AppLocator.AppSelectEventHandler appSelectEvent;

		public class AppSelectEventArgs : EventArgs
		{
			/// <summary>
			/// Folder chosen in the dialog, copied from the text box.
			/// </summary>
			public String filePath;
		}

		public delegate void AppSelectEventHandler(object sender, AppSelectEventArgs e);

		private System.Windows.Forms.Label labelStatus;
		private System.Windows.Forms.TextBox textPath;
		private System.Windows.Forms.Label labelPath;
		private System.Windows.Forms.Button buttonBrowse;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
		private System.ComponentModel.IContainer components;

		public AppLocator()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The colour is set between SuspendLayout and ResumeLayout, and Update repaints at once,
		/// so the new status shows even while the caller keeps the UI thread busy.
		/// </summary>
		public void setStatus(String status, Color color)
		{
			labelStatus.Text = status;
			labelStatus.SuspendLayout();
			labelStatus.ForeColor = color;
			labelStatus.ResumeLayout();
			this.Update();
		}

		public void setDescription(String description)
		{
			labelPath.Text = description;
			// The same text also prefixes the folder dialog's prompt, e.g. "Path" becomes "Find:
			// Path".
			folderBrowserDialog.Description = "Find: "+description;
		}

		public void setAppPath(String appPath)
		{
			textPath.Text = appPath;
			textPath.Update();
		}

		private void load(object sender, EventArgs e)
		{

		}

		private void buttonBrowse_Click(object sender, EventArgs e)
		{
			AppSelectEventArgs args;

			FolderBrowserDialog f = folderBrowserDialog;
            
			DialogResult dialogResult = f.ShowDialog();
			// Cancelling or closing the dialog leaves the text box unchanged and raises nothing.
			if (dialogResult == DialogResult.OK)
			{
				textPath.Text = f.SelectedPath;
				textPath.Update();
				args = new AppSelectEventArgs();
				args.filePath =  textPath.Text;
			    OnAppSelectEvent(args);
			}
		}

		private void textPath_TextChanged(object sender, System.EventArgs e)
		{
		}

		private void textPath_keyPress(object sender, KeyPressEventArgs e)
		{
		}

		private void appLocator_layout(object sender, LayoutEventArgs e)
		{
		}

		/// <summary>
		/// The null check skips raising the event when nobody has subscribed.
		/// </summary>
		protected virtual void OnAppSelectEvent(AppSelectEventArgs e)
		{
			// If there are any handlers, call:
			if (appSelectEvent != null)
				appSelectEvent(this, e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelStatus = new System.Windows.Forms.Label();
			this.textPath = new System.Windows.Forms.TextBox();
			this.labelPath = new System.Windows.Forms.Label();
			this.buttonBrowse = new System.Windows.Forms.Button();
			this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.SuspendLayout();
			// 
			// labelStatus
			// 
			this.labelStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.labelStatus.AutoSize = true;
			this.labelStatus.Location = new System.Drawing.Point(-1, 50);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.Size = new System.Drawing.Size(61, 13);
			this.labelStatus.TabIndex = 0;
			this.labelStatus.Text = "Status Text";
			// 
			// textPath
			// 
			this.textPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.textPath.Location = new System.Drawing.Point(0, 27);
			this.textPath.Name = "textPath";
			this.textPath.Size = new System.Drawing.Size(297, 20);
			this.textPath.TabIndex = 1;
			this.textPath.TextChanged += new System.EventHandler(this.textPath_TextChanged);
			this.textPath.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textPath_keyPress);
			// 
			// labelPath
			// 
			this.labelPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.labelPath.AutoSize = true;
			this.labelPath.Location = new System.Drawing.Point(-1, 11);
			this.labelPath.Name = "labelPath";
			this.labelPath.Size = new System.Drawing.Size(29, 13);
			this.labelPath.TabIndex = 2;
			this.labelPath.Text = "Path";
			// 
			// buttonBrowse
			// 
			this.buttonBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Right));
			this.buttonBrowse.Location = new System.Drawing.Point(301, 25);
			this.buttonBrowse.Name = "buttonBrowse";
			this.buttonBrowse.Size = new System.Drawing.Size(75, 23);
			this.buttonBrowse.TabIndex = 3;
			this.buttonBrowse.Text = "Browse";
			this.buttonBrowse.UseVisualStyleBackColor = true;
			this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
			// 
			// folderBrowserDialog
			// 
			this.folderBrowserDialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
			this.folderBrowserDialog.ShowNewFolderButton = false;
			// 
			// AppLocator
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.buttonBrowse);
			this.Controls.Add(this.labelPath);
			this.Controls.Add(this.textPath);
			this.Controls.Add(this.labelStatus);
			this.Name = "AppLocator";
			this.Size = new System.Drawing.Size(376, 86);
			this.Load += new System.EventHandler(this.load);
			this.Layout += new System.Windows.Forms.LayoutEventHandler(this.appLocator_layout);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
