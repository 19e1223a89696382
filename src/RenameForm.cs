using System;
using System.IO;
using System.Windows.Forms;

namespace skinOrganiser {
	public class RenameForm : Form {
		private System.Windows.Forms.Label mainLabel;
		private System.Windows.Forms.Button closeButton;
		
		private System.ComponentModel.IContainer components = null;
		
		public RenameForm(string carFolder, string oldDdsName, string newDdsName)
		{
			InitializeComponent();
			
			int count = 0;
			string notRenamed = "";
			
			// Give the livery files in every skin folder of this car the new name
			foreach(DirectoryInfo skinDir in new DirectoryInfo(carFolder).GetDirectories())
			{
				string path = carFolder + @"\" + skinDir.Name + @"\";
				
				// Plain and gzipped liveries are both matched by prefix, and the rest of the name
				// is kept: with old "abc" and new "xyz", "abc_01.dds.gz" becomes "xyz_01.dds.gz".
				foreach(string pattern in new string[] {oldDdsName + "*.dds", oldDdsName + "*.dds.gz"})
				{
					foreach(FileInfo file in new DirectoryInfo(path).GetFiles(pattern))
					{
						string newFile = path + newDdsName + file.Name.Substring(oldDdsName.Length);
						
						// An existing target is never overwritten; it is listed for the user
						// instead, because File.Move would throw on it.
						if(File.Exists(newFile))
						{
							notRenamed += "\r\n" + skinDir.Name + @"\" + file.Name;
							continue;
						}
						
						File.Move(path + file.Name, newFile);
						count++;
					}
				}
			}
			
			mainLabel.Text = "Renamed " + count + " livery files.";
			
			if(notRenamed != "")
			{
				mainLabel.Text += "\r\nCould not rename, a file with the new name already exists:" + notRenamed;
			}
			
			// The label sizes itself, so the button goes 12 pixels below however tall the message
			// grew.
			closeButton.Top = mainLabel.Bottom + 12;
		}
		
		// Close button interaction
		void closeButton_Click(object sender, EventArgs e)
		{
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
			this.mainLabel = new System.Windows.Forms.Label();
			this.closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// mainLabel
			// 
			this.mainLabel.AutoSize = true;
			this.mainLabel.Location = new System.Drawing.Point(12, 13);
			this.mainLabel.Name = "mainLabel";
			this.mainLabel.Size = new System.Drawing.Size(117, 13);
			this.mainLabel.TabIndex = 0;
			this.mainLabel.Text = "Renaming liveries...";
			// 
			// closeButton
			// 
			this.closeButton.Location = new System.Drawing.Point(205, 80);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(75, 23);
			this.closeButton.TabIndex = 1;
			this.closeButton.Text = "Close";
			this.closeButton.UseVisualStyleBackColor = true;
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// RenameForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.ClientSize = new System.Drawing.Size(292, 115);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.mainLabel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RenameForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "Rename liveries";
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
