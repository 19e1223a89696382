/*
 * Shows the image at a given location in an always-on-top preview window that sizes itself to the
 * picture; clicking the picture closes it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace skinOrganiser {
	public class LargeImage : Form {
		private System.Windows.Forms.PictureBox large;
		private System.ComponentModel.IContainer components = null;
		
		public LargeImage(string imageLocation)
		{
			InitializeComponent();
			
			large.ImageLocation = imageLocation;
			
			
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LargeImage));
			this.large = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.large)).BeginInit();
			this.SuspendLayout();
			// 
			// large
			// 
			this.large.Location = new System.Drawing.Point(0, 0);
			this.large.Name = "large";
			this.large.Size = new System.Drawing.Size(112, 106);
			this.large.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.large.TabIndex = 0;
			this.large.TabStop = false;
			this.large.Click += new System.EventHandler(this.large_Click);
			// 
			// LargeImage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.ClientSize = new System.Drawing.Size(112, 106);
			this.Controls.Add(this.large);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LargeImage";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "Preview";
			this.TopMost = true;
			((System.ComponentModel.ISupportInitialize)(this.large)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		
		
		void large_Click(object sender, EventArgs e)
		{
			// Setting DialogResult closes the form when it was opened with ShowDialog.
			DialogResult = DialogResult.Cancel;
		}
	}
}
