using System;
using System.IO;
using System.IO.Compression;
using System.ComponentModel;
using System.Net;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace skinOrganiser {
	/// <summary>
	/// With doExe false it compares the database version and offers db.gz; with doExe true it
	/// downloads exe.gz at once, and Close then exits the application.
	/// </summary>
	public class UpdateForm : Form {
		private string currentProgVersion;
		private string currentDBVersion;
		private string checkedVersion;
		WebClient check;
		private string updateURI;
		private bool exitOnClose = false;
		
		private string tempFile;
		private string compressedFile;
		private string currentFile;
		
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Label mainLabel;
		private System.Windows.Forms.Button closeButton;
		private System.Windows.Forms.Button updateButton;
		
		private System.ComponentModel.IContainer components = null;
		
		public UpdateForm(int currentVersion, bool doExe)
		{
			InitializeComponent();
			exitOnClose = doExe;
			
			Database db = new Database();
			System.Data.DataTable versionTable = db.Fetch("SELECT version,updateURI FROM version");
			// The first row of the version table gives both the installed version and the base
			// URI. File names are appended directly to the URI, so it must end with a separator.
			currentDBVersion = versionTable.Rows[0][0].ToString();
			updateURI = versionTable.Rows[0][1].ToString();
			
			if(!doExe)
			{
				// Initiate database update check
				currentProgVersion = currentVersion.ToString();
				
				check = new WebClient();
				check.DownloadProgressChanged += new DownloadProgressChangedEventHandler(this.Progress);
				check.DownloadStringCompleted += new DownloadStringCompletedEventHandler(this.CheckCompleted);
				
				Uri updateVersionCheck = new Uri(updateURI+"dbv");
				check.DownloadStringAsync(updateVersionCheck);
			}
			else
			{
				// Initiate client update check
				check = new WebClient();
				check.DownloadProgressChanged += new DownloadProgressChangedEventHandler(this.Progress);
				check.DownloadFileCompleted += new AsyncCompletedEventHandler(this.ExeUpdateCompleted);
				
				Uri updateFile = new Uri(updateURI+"exe.gz");
				// Temporary names are fixed, so a later download overwrites any earlier leftovers.
				compressedFile = Path.GetTempPath()+"exe.gz";
				tempFile = Path.GetTempPath()+"skinOrganiser.exe";
				// Installed paths are resolved against the working directory, so the executable
				// and so.db are expected there.
				currentFile = Directory.GetCurrentDirectory() + @"\skinOrganiser.exe";
				
				check.DownloadFileAsync(updateFile, compressedFile);
			}
			
		}
		
		// Download check completed
		private void CheckCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			if((!e.Cancelled) && (e.Error == null))
			{
				// Set the check result
				checkedVersion = e.Result;
				
				// Write the version stuff to the label
				mainLabel.Text = "Current database version is:  "+formatVersion(currentDBVersion);
				mainLabel.Text += "\r\n"+"Newest database version is: "+formatVersion(checkedVersion);
				
				// Offer the database update if necessary
				if(int.Parse(checkedVersion) > int.Parse(currentDBVersion))
				{
					updateButton.Visible = true;
				}
				
				
			}
			else
			{
				// Display an irritating message
				mainLabel.Text = "Sorry, an error has occurred.";
			}
			
		}
		
		// Progress bar stuff
		private void Progress(object sender, DownloadProgressChangedEventArgs e)
		{
			progressBar.Value = e.ProgressPercentage;
		}
		
		// Format version for main label
		private string formatVersion(string version)
		{
			
			string formatted = "v";
			
			// Each character becomes one component, padded to four: "12" gives "v.0.0.1.2", and
			// "12345" gives "v.1.2.3.4.5".
			int appendZeroes = 4 - version.Length;
			while(appendZeroes > 0)
			{
				formatted += ".0";
				appendZeroes--;
			}
			
			foreach(char num in version)
			{
				formatted += "." + num;
			}
			
			return formatted;
			
		}
		
		// Close button interaction
		void closeButton_Click(object sender, EventArgs e)
		{
			// Cancel any other actions on the webclient
			check.CancelAsync();
			
			// Block or close the form
			if(exitOnClose)
			{
				Application.Exit();
			}
			else
			{
				// Setting DialogResult closes the form when it is shown modally.
				DialogResult = DialogResult.Cancel;
			}
		}
		
		// Update button interaction
		void updateButton_Click(object sender, EventArgs e)
		{
			// Initiate update
			check = new WebClient();
			check.DownloadProgressChanged += new DownloadProgressChangedEventHandler(this.Progress);
			check.DownloadFileCompleted += new AsyncCompletedEventHandler(this.UpdateCompleted);
			
			Uri updateFile = new Uri(updateURI+"db.gz");
			compressedFile = Path.GetTempPath()+"db.gz";
			tempFile = Path.GetTempPath()+"so.db";
			currentFile = Directory.GetCurrentDirectory() + @"\so.db";
			
			check.DownloadFileAsync(updateFile, compressedFile);
			
		}
		
		private void UpdateCompleted(object sender, AsyncCompletedEventArgs e)
		{
			if((!e.Cancelled) && (e.Error == null))
			{
				// Look for the update file
				if(!File.Exists(compressedFile))
				{
					// Display an irritating message
					mainLabel.Text = "Sorry, the update file was not found.";
					return;
				}
				
				// Try to decompress gz into sqlite3 db
				using(GZipStream decomp = new GZipStream(new MemoryStream(File.ReadAllBytes(compressedFile)), CompressionMode.Decompress))
				{
					// Start creating the actual update file
					byte[] buffer = new byte[4096];
					
					// I guess I'll stick the reads into an array
					using(MemoryStream allReads = new MemoryStream())
					{
						int bytesRead;
						
						// Decompression time
						do
						{
							// Read returns 0 only at the end of the stream. A corrupt archive
							// throws here, before so.db is touched.
							bytesRead = decomp.Read(buffer, 0, buffer.Length);
							if(bytesRead > 0)
							{
								allReads.Write(buffer, 0, bytesRead);
							}
						}while(bytesRead>0);
						
						// Write the decompressed stuff as a file
						File.WriteAllBytes(tempFile, allReads.ToArray());
					}
				}
				
				// Verify temp database integrity
				if(!File.Exists(tempFile))
				{
					// Display an irritating message
					mainLabel.Text = "Sorry, the update file was invalid.";
					return;
				}
				
				// Delete important files
				File.Delete(compressedFile);
				// File.Move fails if the destination exists, so the old database goes first. Until
				// the move, no so.db exists.
				File.Delete(currentFile);
				
				// Check current DB is not present (sanity check)
				if(File.Exists(currentFile))
				{
					// Display an irritating message
					mainLabel.Text = "Sorry, the update could not be installed.";
					return;
				}
					
				// Install temp DB
				File.Move(tempFile, currentFile);
				
				// Check update install
				if(!File.Exists(currentFile))
				{
					// I don't even know what fate could have befallen us if this ever happened, but, it could happen I guess
					mainLabel.Text = "Sorry, the update has failed horribly!\r\nPlease reinstall the application and alert the developer.";
					return;
				}
				
				// Inform user of successful update
				mainLabel.Text = "Update download complete.\r\nPlease restart the application.";
				// From now on Close exits the application rather than returning to a caller that
				// still holds the old state.
				exitOnClose = true;
				updateButton.Visible = false;
			}
			else
			{
				// Display an irritating message
				mainLabel.Text = "Sorry, an error has occurred.";
			}
		}
		
		/// <summary>
		/// Same steps as UpdateCompleted, but the running executable is renamed aside to .old
		/// rather than deleted.
		/// </summary>
		private void ExeUpdateCompleted(object sender, AsyncCompletedEventArgs e)
		{
			if((!e.Cancelled) && (e.Error == null))
			{
				// Look for the update file
				if(!File.Exists(compressedFile))
				{
					// Display an irritating message
					mainLabel.Text = "Sorry, the update file was not found.";
					return;
				}
				
				// Try to decompress gz into the new executable
				using(GZipStream decomp = new GZipStream(new MemoryStream(File.ReadAllBytes(compressedFile)), CompressionMode.Decompress))
				{
					// Start creating the actual update file
					byte[] buffer = new byte[4096];
					
					// I guess I'll stick the reads into an array
					using(MemoryStream allReads = new MemoryStream())
					{
						int bytesRead;
						
						// Decompression time
						do
						{
							bytesRead = decomp.Read(buffer, 0, buffer.Length);
							if(bytesRead > 0)
							{
								allReads.Write(buffer, 0, bytesRead);
							}
						}while(bytesRead>0);
						
						// Write the decompressed stuff as a file
						File.WriteAllBytes(tempFile, allReads.ToArray());
					}
				}
				
				// Verify temp file exists
				if(!File.Exists(tempFile))
				{
					// Display an irritating message
					mainLabel.Text = "Sorry, the update file was invalid.";
					return;
				}
				
				// Delete important files
				File.Delete(compressedFile);
				
				// Move exe to old version
				string oldExe = Directory.GetCurrentDirectory() + @"\skinOrganiser.exe.old";
				// File.Delete does nothing when no .old file exists yet. File.Move below needs
				// that name free.
				File.Delete(oldExe);
				// This throws if the executable is not in the working directory.
				File.Move(currentFile, oldExe);
				
				// Check current exe is not present (sanity check)
				if(File.Exists(currentFile))
				{
					// Display an irritating message
					mainLabel.Text = "Sorry, the update could not be installed.";
					return;
				}
					
				// Install new exe
				File.Move(tempFile, currentFile);
				
				// Check update install
				if(!File.Exists(currentFile))
				{
					// I don't even know what fate could have befallen us if this ever happened, but, it could happen I guess
					mainLabel.Text = "Sorry, the update has failed horribly!\r\nPlease reinstall the application and alert the developer.";
					return;
				}
				
				// Inform user of successful update
				mainLabel.Text = "Update download complete.\r\nPlease restart the application.";
				// The new executable only takes effect after a restart, so Close must exit.
				exitOnClose = true;
				updateButton.Visible = false;
			}
			else
			{
				// Display an irritating message
				mainLabel.Text = "Sorry, an error has occurred.";
			}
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
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.mainLabel = new System.Windows.Forms.Label();
			this.closeButton = new System.Windows.Forms.Button();
			this.updateButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(13, 13);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(267, 23);
			this.progressBar.TabIndex = 0;
			// 
			// mainLabel
			// 
			this.mainLabel.AutoSize = true;
			this.mainLabel.Location = new System.Drawing.Point(12, 39);
			this.mainLabel.Name = "mainLabel";
			this.mainLabel.Size = new System.Drawing.Size(117, 13);
			this.mainLabel.TabIndex = 1;
			this.mainLabel.Text = "Checking for updates...";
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
			// updateButton
			// 
			this.updateButton.Location = new System.Drawing.Point(13, 80);
			this.updateButton.Name = "updateButton";
			this.updateButton.Size = new System.Drawing.Size(75, 23);
			this.updateButton.TabIndex = 3;
			this.updateButton.Text = "Update";
			this.updateButton.UseVisualStyleBackColor = true;
			this.updateButton.Visible = false;
			this.updateButton.Click += new System.EventHandler(this.updateButton_Click);
			// 
			// UpdateForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 115);
			this.ControlBox = false;
			this.Controls.Add(this.updateButton);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.mainLabel);
			this.Controls.Add(this.progressBar);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UpdateForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "Update";
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
