/*
 * Shows a small fixed-size dialog naming the program and the version number passed to its
 * constructor. Close ends it by setting a Cancel result.
 */
using System;
using System.Windows.Forms;

namespace skinOrganiser {
	public class AboutForm : Form {
		private System.Windows.Forms.Label nameLabel;
		private System.Windows.Forms.Label versionLabel;
		private System.Windows.Forms.Button closeButton;
		
		private System.ComponentModel.IContainer components = null;
		
		public AboutForm(int currentVersion)
		{
			InitializeComponent();
			
			versionLabel.Text = "Version " + currentVersion;
		}
		
		// Close button interaction
		void closeButton_Click(object sender, EventArgs e)
		{
			// Setting DialogResult is what closes the form when it is shown modally.
			DialogResult = DialogResult.Cancel;
		}
		
		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		private void InitializeComponent()
		{
			this.nameLabel = new System.Windows.Forms.Label();
			this.versionLabel = new System.Windows.Forms.Label();
			this.closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// nameLabel
			// 
			this.nameLabel.AutoSize = true;
			this.nameLabel.Location = new System.Drawing.Point(12, 13);
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.Size = new System.Drawing.Size(121, 13);
			this.nameLabel.TabIndex = 0;
			this.nameLabel.Text = "Custom Skin Organiser";
			// 
			// versionLabel
			// 
			this.versionLabel.AutoSize = true;
			this.versionLabel.Location = new System.Drawing.Point(12, 39);
			this.versionLabel.Name = "versionLabel";
			this.versionLabel.Size = new System.Drawing.Size(42, 13);
			this.versionLabel.TabIndex = 1;
			this.versionLabel.Text = "Version";
			// 
			// closeButton
			// 
			this.closeButton.Location = new System.Drawing.Point(205, 80);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(75, 23);
			this.closeButton.TabIndex = 2;
			this.closeButton.Text = "Close";
			this.closeButton.UseVisualStyleBackColor = true;
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// AboutForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 115);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.versionLabel);
			this.Controls.Add(this.nameLabel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "About";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
