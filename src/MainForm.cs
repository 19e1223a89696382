/*
 * Runs a Windows Forms tool that manages custom car and clothing liveries. It reads categories,
 * cars, clothing and renames from a database filtered by the game build, and lists each item's
 * skin folders under Skins in the working directory. Installing a skin copies its .dds files, or
 * gzip-compressed .dds.gz files, into the game's CustomLiveries folders. Before a normal install,
 * matching files are restored from a Defaults backup that startup creates or completes. Startup
 * must run versionCheck, checkPermissions, checkForBackups and checkFolders in that order before
 * binding the selectors. The handlers share the static build, the loaded flag and the install
 * button's caption, which doubles as the opponents-only flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;

using skinOrganiser.Properties;

namespace skinOrganiser
{
	/// <summary>
	/// Main window holding every handler; category ID 99 is reserved throughout as the
	/// pseudo-category for clothing, and each handler tests for it by comparing the selected
	/// value's string to "99".
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListBox skinList;
		private System.Windows.Forms.ComboBox carSelector;
		private System.Windows.Forms.PictureBox preview;
		private System.Windows.Forms.Label authorLabel;
		private System.Windows.Forms.Label descriptionLabel;
		private System.Windows.Forms.RichTextBox descriptionBox;
		private System.Windows.Forms.RichTextBox authorBox;
		private System.Windows.Forms.Button installButton;
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem checkForUpdatesToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
		private System.Windows.Forms.ComboBox categorySelector;

		/// <summary>
		/// Set once in MainForm_Load; Build() is spliced into every version-filtered query and
		/// Location() is the root of the game's CustomLiveries paths.
		/// </summary>
		public static BuildInfo build;
		/// <summary>
		/// Stays false until MainForm_Load has bound both selectors, so the SelectedIndexChanged
		/// handlers ignore events raised while binding; checkPermissions also uses it to skip the
		/// Defaults check during startup, before checkForBackups has created that folder.
		/// </summary>
		private bool loaded;

		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Compared against requiresExe in versionCheck and passed to UpdateForm and AboutForm; a
		/// database value of 701 or more forces an update.
		/// </summary>
		private int currentVersion = 700; //version of this exe
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.skinList = new System.Windows.Forms.ListBox();
			this.carSelector = new System.Windows.Forms.ComboBox();
			this.preview = new System.Windows.Forms.PictureBox();
			this.authorLabel = new System.Windows.Forms.Label();
			this.descriptionLabel = new System.Windows.Forms.Label();
			this.descriptionBox = new System.Windows.Forms.RichTextBox();
			this.authorBox = new System.Windows.Forms.RichTextBox();
			this.installButton = new System.Windows.Forms.Button();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.checkForUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.categorySelector = new System.Windows.Forms.ComboBox();
			((System.ComponentModel.ISupportInitialize)(this.preview)).BeginInit();
			this.menuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// skinList
			// 
			this.skinList.FormattingEnabled = true;
			this.skinList.Location = new System.Drawing.Point(12, 88);
			this.skinList.Name = "skinList";
			this.skinList.Size = new System.Drawing.Size(220, 316);
			this.skinList.TabIndex = 0;
			this.skinList.SelectedIndexChanged += new System.EventHandler(this.skinList_SelectedIndexChanged);
			this.skinList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.skinList_MouseDown);
			// 
			// carSelector
			// 
			this.carSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.carSelector.FormattingEnabled = true;
			this.carSelector.Location = new System.Drawing.Point(12, 59);
			this.carSelector.Name = "carSelector";
			this.carSelector.Size = new System.Drawing.Size(220, 21);
			this.carSelector.TabIndex = 1;
			this.carSelector.SelectedIndexChanged += new System.EventHandler(this.carSelector_SelectedIndexChanged);
			// 
			// preview
			// 
			this.preview.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.preview.Image = global::skinOrganiser.Properties.Resources.blank;
			this.preview.InitialImage = global::skinOrganiser.Properties.Resources.blank;
			this.preview.Location = new System.Drawing.Point(238, 196);
			this.preview.Name = "preview";
			this.preview.Size = new System.Drawing.Size(291, 208);
			this.preview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.preview.TabIndex = 2;
			this.preview.TabStop = false;
			this.preview.Click += new System.EventHandler(this.preview_Click);
			// 
			// authorLabel
			// 
			this.authorLabel.AutoSize = true;
			this.authorLabel.Location = new System.Drawing.Point(239, 62);
			this.authorLabel.Name = "authorLabel";
			this.authorLabel.Size = new System.Drawing.Size(38, 13);
			this.authorLabel.TabIndex = 3;
			this.authorLabel.Text = "Author";
			// 
			// descriptionLabel
			// 
			this.descriptionLabel.AutoSize = true;
			this.descriptionLabel.Location = new System.Drawing.Point(239, 92);
			this.descriptionLabel.Name = "descriptionLabel";
			this.descriptionLabel.Size = new System.Drawing.Size(60, 13);
			this.descriptionLabel.TabIndex = 4;
			this.descriptionLabel.Text = "Description";
			// 
			// descriptionBox
			// 
			this.descriptionBox.Location = new System.Drawing.Point(306, 89);
			this.descriptionBox.Name = "descriptionBox";
			this.descriptionBox.ReadOnly = true;
			this.descriptionBox.Size = new System.Drawing.Size(223, 96);
			this.descriptionBox.TabIndex = 7;
			this.descriptionBox.Text = "";
			// 
			// authorBox
			// 
			this.authorBox.Location = new System.Drawing.Point(306, 59);
			this.authorBox.Name = "authorBox";
			this.authorBox.ReadOnly = true;
			this.authorBox.Size = new System.Drawing.Size(223, 24);
			this.authorBox.TabIndex = 8;
			this.authorBox.Text = "";
			// 
			// installButton
			// 
			this.installButton.Enabled = false;
			this.installButton.Location = new System.Drawing.Point(306, 27);
			this.installButton.Name = "installButton";
			this.installButton.Size = new System.Drawing.Size(222, 23);
			this.installButton.TabIndex = 9;
			this.installButton.Text = "Install Skin >>>";
			this.installButton.UseVisualStyleBackColor = true;
			this.installButton.Click += new System.EventHandler(this.installButton_Click);
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolsToolStripMenuItem,
            this.helpToolStripMenuItem});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new System.Drawing.Size(541, 24);
			this.menuStrip1.TabIndex = 10;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// toolsToolStripMenuItem
			// 
			this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.optionsToolStripMenuItem,
            this.checkForUpdatesToolStripMenuItem});
			this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
			this.toolsToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
			this.toolsToolStripMenuItem.Text = "Tools";
			// 
			// optionsToolStripMenuItem
			// 
			this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
			this.optionsToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
			this.optionsToolStripMenuItem.Text = "Options";
			this.optionsToolStripMenuItem.Visible = false;
			this.optionsToolStripMenuItem.Click += new System.EventHandler(this.optionsToolStripMenuItem_Click);
			// 
			// checkForUpdatesToolStripMenuItem
			// 
			this.checkForUpdatesToolStripMenuItem.Name = "checkForUpdatesToolStripMenuItem";
			this.checkForUpdatesToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
			this.checkForUpdatesToolStripMenuItem.Text = "Check for updates";
			this.checkForUpdatesToolStripMenuItem.Click += new System.EventHandler(this.checkForUpdatesToolStripMenuItem_Click);
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.Size = new System.Drawing.Size(40, 20);
			this.helpToolStripMenuItem.Text = "Help";
			// 
			// aboutToolStripMenuItem
			// 
			this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
			this.aboutToolStripMenuItem.Size = new System.Drawing.Size(114, 22);
			this.aboutToolStripMenuItem.Text = "About";
			this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
			// 
			// categorySelector
			// 
			this.categorySelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.categorySelector.FormattingEnabled = true;
			this.categorySelector.Location = new System.Drawing.Point(12, 29);
			this.categorySelector.Name = "categorySelector";
			this.categorySelector.Size = new System.Drawing.Size(220, 21);
			this.categorySelector.TabIndex = 11;
			this.categorySelector.SelectedIndexChanged += new System.EventHandler(this.categorySelector_SelectedIndexChanged);
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(541, 411);
			this.Controls.Add(this.categorySelector);
			this.Controls.Add(this.installButton);
			this.Controls.Add(this.authorBox);
			this.Controls.Add(this.descriptionBox);
			this.Controls.Add(this.descriptionLabel);
			this.Controls.Add(this.authorLabel);
			this.Controls.Add(this.preview);
			this.Controls.Add(this.carSelector);
			this.Controls.Add(this.skinList);
			this.Controls.Add(this.menuStrip1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MainMenuStrip = this.menuStrip1;
			this.Name = "MainForm";
			this.Text = "Custom Skin Organiser";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.Activated += new System.EventHandler(this.MainForm_Activated);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyUp);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
			((System.ComponentModel.ISupportInitialize)(this.preview)).EndInit();
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public MainForm()
		{
			InitializeComponent();

			loaded = false;
		}


		void clearSkinFields()
		{
			// The DataSource is dropped first because ListBox refuses changes to Items while it is
			// data-bound.
			skinList.DataSource = null;
			skinList.Items.Clear();

			clearInfoFields();
		}

		/// <summary>
		/// Resets the info panel to the blank preview and disables installing until a skin is
		/// selected again.
		/// </summary>
		void clearInfoFields()
		{
			authorBox.Text = "";
			descriptionBox.Text = "";
			preview.ImageLocation = "";
			preview.Image = Resources.blank;

			installButton.Enabled = false;
		}

		DataTable getCategories()
		{
			Database db = new Database();
			// Keeps only categories that contain at least one car valid for the current build;
			// finalBuild = 0 means no upper limit. With build 500, a car with sinceBuild 450 and
			// finalBuild 0 counts, while one with finalBuild 480 does not.
			DataTable result = db.Fetch("SELECT ID,name FROM categories WHERE ID IN " +
											 "(SELECT DISTINCT category FROM cars " +
											 "WHERE sinceBuild <= " + build.Build() + " " +
											 "AND (finalBuild >= " + build.Build() + " OR finalBuild = 0)) " +
											 "ORDER BY orderBy ASC");
			return result;
		}
		
		DataTable getCars()
		{
			Database db = new Database();
			DataTable result = db.Fetch("SELECT ID,name FROM cars " +
											 "WHERE sinceBuild <= " + build.Build() + " " +
											 "AND (finalBuild >= " + build.Build() + " OR finalBuild = 0) " +
											 "ORDER BY name ASC");
			return result;
		}

		/// <summary>
		/// Same build window as getCars(), narrowed to one category; categorySelector supplies
		/// catID.
		/// </summary>
		DataTable getCars(long catID)
		{
			Database db = new Database();
			DataTable result = db.Fetch("SELECT ID,name FROM cars WHERE category = " + catID + " " +
											 "AND sinceBuild <= " + build.Build() + " " +
											 "AND (finalBuild >= " + build.Build() + " OR finalBuild = 0) " +
											 "ORDER BY name ASC");
			return result;
		}

		DataTable getCarsNewest()
		{
			Database db = new Database();
			// Newest cars come first and ddsName is included, because checkForBackups needs each
			// car's texture prefix.
			DataTable result = db.Fetch("SELECT ID,name,ddsName FROM cars " +
											 "WHERE sinceBuild <= " + build.Build() + " " +
											 "AND (finalBuild >= " + build.Build() + " OR finalBuild = 0) " +
											 "ORDER BY sinceBuild DESC, name ASC");
			return result;
		}

		DataTable getRenamedCars()
		{
			Database db = new Database();
			// Returns every rename that took effect at or before the current build; checkFolders
			// looks up both IDs through getCar.
			DataTable result = db.Fetch("SELECT oldCarID,newCarID FROM renames " +
											 "WHERE build <= " + build.Build() + " " +
											 "ORDER BY oldCarID ASC");
			return result;
		}
		
		DataTable getClothing()
		{
			Database db = new Database();
			// Clothing has no build columns in these queries, so every item is always returned.
			DataTable result = db.Fetch("SELECT ID,name,ddsName FROM clothing ORDER BY name ASC");
			return result;
		}
		
		DataTable getCarsAndClothing()
		{
			Database db = new Database();
			// Builds one table of car and clothing names, so that checkFolders can make a Skins
			// subfolder for each.
			DataTable result = db.Fetch("SELECT ID,name FROM cars " +
												"WHERE sinceBuild <= " + build.Build() + " " +
												"AND (finalBuild >= " + build.Build() + " OR finalBuild = 0) " +
												"ORDER BY name ASC");
			DataTable t2 = db.Fetch("SELECT ID,name FROM clothing ORDER BY name ASC");
			// Appends the clothing rows; both tables share the ID and name columns.
			result.Merge(t2);
			
			return result;
		}

		/// <summary>
		/// Column 0 is the display name, which also names the Skins folder, and column 1 is the
		/// ddsName texture prefix; callers read current[0] and current[1] by position. Rows[0]
		/// throws if the ID has no row.
		/// </summary>
		DataRow getCar(long carID)
		{
			Database db = new Database();
			DataTable result = db.Fetch("SELECT name,ddsName FROM cars WHERE ID = " + carID);
			DataRow row = result.Rows[0];
			return row;
		}
		
		/// <summary>
		/// Same shape as getCar, for clothing, so callers can index the row the same way.
		/// </summary>
		DataRow getClothingItem(long clothingID)
		{
			Database db = new Database();
			DataTable result = db.Fetch("SELECT name,ddsName FROM clothing WHERE ID = " + clothingID);
			DataRow row = result.Rows[0];
			return row;
		}

		/// <summary>
		/// Keys are 0..n-1 and values are subfolder names, one per skin. Callers enumerate the
		/// Hashtable, so the list order they see is the Hashtable's own enumeration order, not the
		/// key order.
		/// </summary>
		Hashtable getSkins(string carFolder)
		{
			DirectoryInfo currentDir = new DirectoryInfo(Environment.CurrentDirectory + @"\Skins\" + carFolder);
			
			DirectoryInfo[] dirs = currentDir.GetDirectories();
			Hashtable allDirs = new Hashtable();
			for(int i = 0; i < dirs.Length; i++)
			{
				allDirs.Add(i, dirs[i].Name);
			}
			
			return allDirs;
		}

		Hashtable getSkinInfo(string carFolder, string skinFolder)
		{
			Hashtable info = new Hashtable();
			
			// Defaults shown when the folder has no .txt file or a tag is missing; the "image"
			// entry is never replaced here, since previews come from getImage.
			info["author"] = "Unknown";
			info["description"] = "Unknown";
			info["image"] = Resources.blank;
			
			string path = Environment.CurrentDirectory + @"\Skins\" + carFolder + @"\" + skinFolder;
			DirectoryInfo di = new DirectoryInfo(path);
			FileInfo[] rgFiles = di.GetFiles("*.txt");
			
			if(rgFiles.Length == 0) return info;
			
			string aboutString = "about.txt";
			
			bool foundString = false;
			
			for(int i = 0; i < rgFiles.Length; i++)
			{
				// The name match is case-sensitive, so "About.txt" is not preferred and the first
				// .txt found is used instead.
				if(rgFiles[i].Name == aboutString)
				{
					foundString = true;
					break;
				}
			}
			
			if(!foundString)
				aboutString = rgFiles[0].Name;
			
			string fullString = Environment.CurrentDirectory + @"\Skins\" + carFolder + @"\" + skinFolder + @"\" + aboutString;
			
			StreamReader reader = new StreamReader(fullString);
			string line = reader.ReadToEnd();
			
			// A tag's value starts one character after the tag and runs to the next CRLF. For
			// "@@AUTHOR abc\r\n" at position 0, end is 12 and Substring(9, 3) gives "abc";
			// "@@DESCRIPTION" is 13 characters, hence the offset of 14.
			int start = line.IndexOf("@@AUTHOR");
			if(start != -1)
			{
				int end = line.IndexOf("\r\n", start);
				// A tag on a last line with no CRLF after it is ignored, and the value stays
				// "Unknown".
				if(end != -1)
				{
					info["author"] = line.Substring(start+9, end-start-9);
				}
			}
			
			start = line.IndexOf("@@DESCRIPTION");
			if(start != -1)
			{
				int end = line.IndexOf("\r\n", start);
				if(end != -1)
				{
					info["description"] = line.Substring(start+14, end-start-14);
				}
			}
			
			return info;
		}

		/// <summary>
		/// Returns the full path of preview.jpg, or else of the first .jpg found, or "" when there
		/// is none; preview_Click treats "" as no preview.
		/// </summary>
		string getImage(string carFolder, string skinFolder)
		{
			string path = Environment.CurrentDirectory + @"\Skins\" + carFolder + @"\" + skinFolder;
			DirectoryInfo di = new DirectoryInfo(path);
			FileInfo[] rgFiles = di.GetFiles("*.jpg");
			
			if(rgFiles.Length == 0) return "";
			
			string fileString = "preview.jpg";
			
			bool foundFile = false;
			
			for(int i = 0; i < rgFiles.Length; i++)
			{
				if(rgFiles[i].Name == fileString)
				{
					foundFile = true;
					break;
				}
			}
			
			if(!foundFile)
				fileString = rgFiles[0].Name;
			
			return path + @"\" + fileString;
		}

		/// <summary>
		/// Makes sure Defaults holds the stock liveries that installs later restore. On first run
		/// it copies every .dds from both game folders into one flat Defaults folder. On later runs
		/// it backs up only cars or clothing items whose marker file is missing. Any Cancel or
		/// missing game folder exits the application and returns false, so MainForm_Load stops.
		/// </summary>
		bool checkForBackups()
		{
			string defaultsDir = Environment.CurrentDirectory + @"\Defaults\";
			string vehicleLiveries = build.Location() + @"\Vehicles\Textures\CustomLiveries\";
			string characterLiveries = build.Location() + @"\Characters\Textures\CustomLiveries\";
	
			
			// No Defaults folder yet, so the user must confirm that the game folders still hold
			// the stock files before they are copied as the backup.
			if(!System.IO.Directory.Exists(defaultsDir))
			{
				if(MessageBox.Show("Backup of default liveries folder does not yet exist and will be created." +
								   "\r\n\r\nPlease verify that you do not currently have any custom liveries installed " +
								   "then click OK to continue, otherwise click Cancel to quit.",
								   "Warning", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
				{
					Application.Exit();
					return false;
				}
				
				if(!System.IO.Directory.Exists(vehicleLiveries))
				{
					MessageBox.Show("Cannot find CustomLiveries directory, aborting.", "Error");
					Application.Exit();
					return false;
				}
				
				if(!System.IO.Directory.Exists(characterLiveries))
				{
					MessageBox.Show("Cannot find Character CustomLiveries directory, aborting.", "Error");
					Application.Exit();
					return false;
				}
				
				System.IO.Directory.CreateDirectory(defaultsDir);
				
				
				string[] toCopy = System.IO.Directory.GetFiles(vehicleLiveries, "*.dds");
				int count = 0;
				
				foreach(string current in toCopy)
				{
					// Maps a game path onto Defaults by swapping the folder prefix:
					// ...\CustomLiveries\X_LIVERY_PLAYER.dds becomes
					// ...\Defaults\X_LIVERY_PLAYER.dds.
					string newString = current.Replace(vehicleLiveries, defaultsDir);
					System.IO.File.Copy(current, newString);
					count ++;
				}
				
				string[] toCopy2 = System.IO.Directory.GetFiles(characterLiveries, "*.dds");
				
				foreach(string current in toCopy2)
				{
					// Character files go into the same flat Defaults folder as vehicle files.
					string newString = current.Replace(characterLiveries, defaultsDir);
					System.IO.File.Copy(current, newString);
					count ++;
				}
				
				MessageBox.Show("Successfully copied " + count + " files to default liveries backup folder.", "Backup complete");
			}
			else
			{
				DataTable cars = getCarsNewest();
				
				foreach(DataRow current in cars.Rows)
				{
					string currentDDS = current["ddsName"].ToString();
					
					// A car counts as backed up when its <ddsName>_LIVERY_PLAYER.dds is present;
					// this picks up cars added to the database after the first backup.
					if(!System.IO.File.Exists(defaultsDir + currentDDS + "_LIVERY_PLAYER.dds"))
					{
						if(MessageBox.Show("Cannot find backup of " + current["name"].ToString() + " default livery." +
										   "\r\n\r\nPlease verify that you do not currently have any custom liveries installed " +
										   "for this car then click OK to continue, otherwise click Cancel to quit.",
										   "Warning", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
						{
							Application.Exit();
							return false;
						}
						
						// Copies every file with the car's prefix, player and opponent variants
						// alike, from the vehicle folder.
						string[] toCopy = System.IO.Directory.GetFiles(vehicleLiveries, currentDDS + "*.dds");
						int count = 0;
						
						foreach(string copyfile in toCopy)
						{
							string newString = copyfile.Replace(vehicleLiveries, defaultsDir);
							System.IO.File.Copy(copyfile, newString);
							count ++;
						}
						
						MessageBox.Show("Successfully copied " + count + " files to default liveries backup folder.", "Backup complete");
					}
				}
				
				DataTable clothing = getClothing();
				
				foreach(DataRow current in clothing.Rows)
				{
					string currentDDS = current["ddsName"].ToString();
					
					// For clothing the marker file is <ddsName>d.dds, and files are copied from
					// the character folder.
					if(!System.IO.File.Exists(defaultsDir + currentDDS + "d.dds"))
					{
						if(MessageBox.Show("Cannot find backup of " + current["name"].ToString() + " default livery." +
										   "\r\n\r\nPlease verify that you do not currently have any custom liveries installed " +
										   "for this item then click OK to continue, otherwise click Cancel to quit.",
										   "Warning", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
						{
							Application.Exit();
							return false;
						}
						
						string[] toCopy = System.IO.Directory.GetFiles(characterLiveries, currentDDS + "*.dds");
						int count = 0;
						
						foreach(string copyfile in toCopy)
						{
							string newString = copyfile.Replace(characterLiveries, defaultsDir);
							System.IO.File.Copy(copyfile, newString);
							count ++;
						}
						
						MessageBox.Show("Successfully copied " + count + " clothing files to default liveries backup folder.", "Backup complete");
					}
				}
			}
			
			
			return true;
		}

		/// <summary>
		/// Prepares the Skins tree. It applies database renames to existing skin folders, creates a
		/// folder for each current car and clothing item, and deletes the legacy "- Uninstall"
		/// folders. It returns false only when a folder cannot be created.
		/// </summary>
		bool checkFolders()
		{
			string currentDir = Environment.CurrentDirectory + @"\Skins\";

			if(!System.IO.Directory.Exists(currentDir))
			{
				System.IO.Directory.CreateDirectory(currentDir);
			}

			DataTable renames = getRenamedCars();
			
			foreach(DataRow current in renames.Rows)
			{
				DataRow oldCar = getCar(long.Parse(current["oldCarID"].ToString()));
				DataRow newCar = getCar(long.Parse(current["newCarID"].ToString()));
				
				string oldCarDir = oldCar["name"].ToString();
				// Folder names are display names with '/' removed, because '/' would act as a path
				// separator; every other method derives the folder the same way.
				oldCarDir = oldCarDir.Replace("/", "");
				oldCarDir = currentDir + oldCarDir;
				
				string newCarDir = newCar["name"].ToString();
				newCarDir = newCarDir.Replace("/", "");
				newCarDir = currentDir + newCarDir;
				
				
				// Moves the old folder only when the new one does not exist yet, so an existing
				// folder for the new name is never overwritten.
				if(System.IO.Directory.Exists(oldCarDir) && !System.IO.Directory.Exists(newCarDir))
				{
					if(MessageBox.Show("The " + oldCar["name"] + " has been renamed to " + newCar["name"] + ".\r\nWould you like to move all liveries for this car to the new version?",
					   				   "Car renamed", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						System.IO.Directory.Move(oldCarDir, newCarDir);
						
						// If the texture prefix also changed, RenameForm is given the moved folder
						// and both prefixes.
						if(oldCar["ddsName"].ToString() != newCar["ddsName"].ToString())
						{
							RenameForm form = new RenameForm(newCarDir, oldCar["ddsName"].ToString(), newCar["ddsName"].ToString());
							form.ShowDialog();
						}
					}
				}
				else if(oldCarDir == newCarDir && (oldCar["ddsName"].ToString() != newCar["ddsName"].ToString()) && System.IO.Directory.Exists(oldCarDir))
				{
					bool foundFiles = false;
					
					DirectoryInfo di = new DirectoryInfo(oldCarDir);
					DirectoryInfo[] dirs = di.GetDirectories();
					
					for(int i = 0; i < dirs.Length; i++)
					{
						string path = oldCarDir + @"\" + dirs[i].Name + @"\";
						
						if(System.IO.Directory.Exists(path))
						{
							// One skin subfolder holding old-prefix .dds files is enough to offer
							// the rename.
							if(System.IO.Directory.GetFiles(path, oldCar["ddsName"] + "*.dds").Length > 0)
							{
								foundFiles = true;
								break;
							}
						}
					}
					
					if(foundFiles)
					{
						if(MessageBox.Show("The " + oldCar["name"] + " has had its livery filenames updated.\r\nWould you like to automatically rename all liveries for this car to the new version?",
					   					   "Files renamed", MessageBoxButtons.YesNo) == DialogResult.Yes )
						{
							RenameForm form = new RenameForm(newCarDir, oldCar["ddsName"].ToString(), newCar["ddsName"].ToString());
							form.ShowDialog();
						}
					}
				}
			}

		
			DataTable cars = getCarsAndClothing();

			bool firstCreate = true;
			int count = 0;
			
			foreach( DataRow current in cars.Rows)
			{
				string car = current["name"].ToString();
				
				car = car.Replace("/", "");
				string newDir = currentDir + car;

				if(!System.IO.Directory.Exists(newDir))
				{
					// The notice is shown once per run, however many folders are missing.
					if(firstCreate)
					{
						MessageBox.Show("Could not find one or more skins folders - creating them.", "Notice");
						firstCreate = false;
					}

					System.IO.Directory.CreateDirectory(newDir);
					// Re-checks after creating the folder, and treats a folder that still does not
					// exist as fatal.
					if(!System.IO.Directory.Exists(newDir))
					{
						MessageBox.Show("Fatal error: could not create folder.");
						Application.Exit();
						return false;
					}
				}
				else
				{
					// An existing folder may still hold the old "- Uninstall" pseudo-skin; its
					// files are deleted and the folder is removed only once it is empty.
					if(System.IO.Directory.Exists(newDir + @"\- Uninstall"))
					{
						string[] filesToDelete = System.IO.Directory.GetFiles(newDir + @"\- Uninstall");
						
						foreach(string s in filesToDelete)
						{
							System.IO.File.Delete(s);
						}
						
						if(System.IO.Directory.GetFiles(newDir + @"\- Uninstall").Length == 0)
						{
							System.IO.Directory.Delete(newDir + @"\- Uninstall");
							count++;
						}
						else
						{
							MessageBox.Show("Could not remove old uninstall folder for "+car+" .", "Warning");
							continue;
						}
					}
				}
			}
			
			// The notice explaining the right-click Uninstall option appears only if at least one
			// old folder was removed.
			if(count > 0)
			{
				MessageBox.Show("The uninstall method has now changed. Instead of selecting a skin named \"Uninstall\" you now " +
								"right-click any skin in the list and choose the Uninstall option.\r\n\r\nCleaned up the old Uninstall folder from " +
								count + " cars.", "Notice");
			}

			return true;
		}

		bool versionCheck()
		{
			// A leftover skinOrganiser.exe.old in the working directory marks a finished update;
			// it is deleted and completion is reported.
			if(System.IO.File.Exists(System.IO.Directory.GetCurrentDirectory() + "\\skinOrganiser.exe.old"))
			{
				System.IO.File.Delete(System.IO.Directory.GetCurrentDirectory() + "\\skinOrganiser.exe.old");
				MessageBox.Show("Update complete.", "Success");
			}

			Database db = new Database();
			DataTable current = db.Fetch("SELECT requiresExe FROM version");
			
			// Reads the first row of the version table. If requiresExe is greater than
			// currentVersion, for example 701 against 700, the updater runs in forced mode and the
			// app exits; if they are equal, startup continues.
			if(int.Parse(current.Rows[0][0].ToString()) > currentVersion)
			{
				MessageBox.Show("This executable version is outdated. The program will now autoupdate.", "Error");
				UpdateForm updater = new UpdateForm(currentVersion, true);
				updater.ShowDialog();
				Application.Exit();
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Verifies that both CustomLiveries folders exist and clears read-only from their .dds
		/// files so that installs can overwrite them. It is called at startup and before each
		/// install or uninstall.
		/// </summary>
		bool checkPermissions()
		{
			string vehicleLiveries = build.Location() + @"\Vehicles\Textures\CustomLiveries\";
			
			if(!Directory.Exists(vehicleLiveries))
			{
				MessageBox.Show("Cannot find CustomLiveries directory, aborting.", "Error");
				Application.Exit();
				return false;
			}
			
			string characterLiveries = build.Location() + @"\Characters\Textures\CustomLiveries\";
			
			if(!Directory.Exists(characterLiveries))
			{
				MessageBox.Show("Cannot find character CustomLiveries directory, aborting.", "Error");
				Application.Exit();
				return false;
			}
			
			string[] vehicleFiles = Directory.GetFiles(vehicleLiveries, "*.dds");
			int count = 0;
			
			foreach(string file in vehicleFiles)
			{
				if ((File.GetAttributes(file) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				{
					// FileAttributes.Normal replaces every attribute on the file, not only
					// read-only.
					File.SetAttributes(file, FileAttributes.Normal);
					count++;
				}
			}
			
			string[] characterFiles = Directory.GetFiles(characterLiveries, "*.dds");
			
			foreach(string file in characterFiles)
			{
				if ((File.GetAttributes(file) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				{
					File.SetAttributes(file, FileAttributes.Normal);
					count++;
				}
			}

			if(count > 0)
			{
				MessageBox.Show("Cleared read-only flag from " + count + " files in CustomLiveries folder.", "File permission check complete");
			}
			
			string defaultsDir = Environment.CurrentDirectory + @"\Defaults\";

			// Skipped at startup, where Defaults may not exist until checkForBackups runs; once
			// loaded, the backups must be writable too.
			if(loaded)
			{
				if(!Directory.Exists(defaultsDir))
				{
					MessageBox.Show("Cannot find default liveries backup directory, aborting.", "Error");
					Application.Exit();
					return false;
				}
				
				string[] backupFiles = Directory.GetFiles(defaultsDir, "*.dds");
				// The counter is reset so the Defaults message reports only the backup folder.
				count = 0;
				
				foreach(string file in backupFiles)
				{
					if((File.GetAttributes(file) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
					{
						File.SetAttributes(file, FileAttributes.Normal);
						count++;
					}
				}

				if(count >  0)
				{
					MessageBox.Show("Cleared read-only flag from " + count + " files in default liveries backup folder.", "File permission check complete");
				}
			}

			return true;
		}

		private void MainForm_Load(object sender, System.EventArgs e)
		{
			// An empty Location() means no game folder was found, and the app exits before any
			// check touches the file system.
			build = new BuildInfo();
			
			if(build.Location() == "")
			{
				Application.Exit();
				return;
			}
			
			
			// Short-circuit order matters: each check runs only if the one before it passed, and
			// each failing check has already called Application.Exit.
			if(!versionCheck() || !checkPermissions() || !checkForBackups() || !checkFolders())
			{
				return;
			}

			DataTable cats = getCategories();
			// Appends the pseudo-category 99 "Clothing" after the database categories; LoadDataRow
			// with true also accepts the new row.
			object[] clothingCategory = new object[] {99, "Clothing"};
			cats.LoadDataRow(clothingCategory, true);
			
			// Binding raises SelectedIndexChanged, which loaded == false makes
			// categorySelector_SelectedIndexChanged ignore.
			categorySelector.DataSource = cats;
			categorySelector.ValueMember = "ID";
			categorySelector.DisplayMember = "name";

			// Unboxing with (long) requires the ID column to hold Int64 values; the first category
			// in the list is a database category because Clothing is appended last.
			DataTable cars = getCars((long)categorySelector.SelectedValue);
			
			carSelector.ValueMember = "ID";
			carSelector.DisplayMember = "name";
			carSelector.DataSource = cars;
			
			loaded = true;

			// Now that loaded is true, a direct call fills the skin list for the first car, since
			// the binding events above were ignored.
			carSelector_SelectedIndexChanged(new object(), new System.EventArgs());
		}

		/// <summary>
		/// Reloads the skin list for the selected car or clothing item. Binding the list selects
		/// its first entry, which in turn fills the info panel through
		/// skinList_SelectedIndexChanged.
		/// </summary>
		private void carSelector_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(!loaded) return;
			
			clearSkinFields();
			
			DataRow current;
			if(categorySelector.SelectedValue.ToString() == "99")
			{
				current = getClothingItem(long.Parse(carSelector.SelectedValue.ToString()));
			}
			else
			{
				current = getCar(long.Parse(carSelector.SelectedValue.ToString()));
			}

			string folder = current[0].ToString();
			folder = folder.Replace("/", "");

			Hashtable skins = getSkins(folder);

			// This local list hides the skinList field, which is why the binding below names
			// this.skinList.
			ArrayList skinList = new ArrayList();
			
			foreach(DictionaryEntry entry in skins)
			{
				skinList.Add(entry.Value);
			}
			// Reverses the Hashtable's enumeration order before display.
			skinList.Reverse();

			this.skinList.DataSource = skinList;
		}
	
		/// <summary>
		/// Fills the author, description and preview for the selected skin, enables installing, and
		/// builds a fresh context menu each time. The opponents-only entry appears only for cars.
		/// Compress or Decompress is offered depending on what checkCompressed finds in the skin
		/// folder.
		/// </summary>
		private void skinList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			clearInfoFields();

			// A null SelectedItem happens while the list is cleared or rebound; the panel then
			// stays cleared and the button disabled.
			if(skinList.SelectedItem == null) return;
			
			DataRow current;
			
			if(categorySelector.SelectedValue.ToString() == "99")
			{
				current = getClothingItem(long.Parse(carSelector.SelectedValue.ToString()));
			}
			else
			{
				current = getCar(long.Parse(carSelector.SelectedValue.ToString()));
			}

			string folder = current[0].ToString();
			folder = folder.Replace("/", "");

			Hashtable skinInfo = getSkinInfo(folder, skinList.SelectedItem.ToString());
			authorBox.Text = skinInfo["author"].ToString();
			descriptionBox.Text = skinInfo["description"].ToString();
			preview.ImageLocation = getImage(folder, skinList.SelectedItem.ToString());

			installButton.Enabled = true;

			ContextMenu cm = new ContextMenu();
			this.skinList.ContextMenu = cm;

			MenuItem installItem = new MenuItem();
			installItem.Text = "&Install selected skin";
			cm.MenuItems.Add(installItem);
			installItem.Click += new EventHandler(this.installButton_Click);

			if(categorySelector.SelectedValue.ToString() != "99")
			{
				MenuItem aiItem = new MenuItem();
				aiItem.Text = "Install selected skin for &opponents only";
				cm.MenuItems.Add(aiItem);
				aiItem.Click += new EventHandler(this.smInstallAI_Click);
			}

			MenuItem uninstallItem = new MenuItem();
			uninstallItem.Text = "&Uninstall current skin";
			cm.MenuItems.Add(uninstallItem);
			uninstallItem.Click += new EventHandler(this.smUninstall_Click);


			// Columns 0 and 1 of the row are the display name and ddsName; checkCompressed strips
			// '/' itself.
			if(checkCompressed(current[0].ToString(), current[1].ToString(), skinList.SelectedItem.ToString()))
			{
				MenuItem decompressItem = new MenuItem();
				decompressItem.Text = "&Decompress selected skin";
				this.skinList.ContextMenu.MenuItems.Add(decompressItem);
				decompressItem.Click += new EventHandler(this.smDecompress_Click);
			}
			else
			{
				MenuItem compressItem = new MenuItem();
				compressItem.Text = "&Compress selected skin";
				this.skinList.ContextMenu.MenuItems.Add(compressItem);
				compressItem.Click += new EventHandler(this.smCompress_Click);
			}
		}

		/// <summary>
		/// Rebinds carSelector to the clothing list for category 99, or otherwise to that
		/// category's cars; both tables expose ID and name, so the same members apply.
		/// </summary>
		private void categorySelector_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(!loaded) return;
			
			DataTable cars;
			if(categorySelector.SelectedValue.ToString() == "99")
			{
				cars = getClothing();
			}
			else
			{
				cars = getCars((long)categorySelector.SelectedValue);
			}

			carSelector.DataSource = cars;
			carSelector.ValueMember = "ID";
			carSelector.DisplayMember = "name";
		}

		/// <summary>
		/// Installs or uninstalls the selected skin. A normal install first restores every
		/// installed &lt;ddsName&gt;*.dds in the game folder from Defaults, so files the skin does
		/// not supply revert to stock. It then overwrites only target files that already exist with
		/// the skin's files. Opponents-only mode skips the restore and writes just the _LIVERY_AI
		/// file.
		/// </summary>
		private void installButton_Click(object sender, System.EventArgs e, bool uninstall)
		{
			if(!checkPermissions())
			{
				return;
			}

			bool aiOnly = false;
	
			bool isClothing = (categorySelector.SelectedValue.ToString() == "99");
	
			// Opponents-only applies to cars when Shift is held or the caption was switched by
			// KeyDown or smInstallAI_Click, and never to uninstall; the caption is reset here so
			// the mode lasts for one click.
			if((!isClothing) && (((Control.ModifierKeys & Keys.Shift) == Keys.Shift) || (installButton.Text == "Install Skin for Opponents only >>>") ) && !uninstall)
			{
				installButton.Text = "Install Skin >>>";
				aiOnly = true;
			}

			DataRow current;
			
			if(isClothing)
			{
				current = getClothingItem(long.Parse(carSelector.SelectedValue.ToString()));
			}
			else
			{
				current = getCar(long.Parse(carSelector.SelectedValue.ToString()));
			}

			string car = current[0].ToString();
			car = car.Replace("/", "");

			string fromPath;
			if(!uninstall)
			{
				fromPath = Environment.CurrentDirectory + @"\Skins\" + car + @"\" + skinList.SelectedItem.ToString() + @"\";
			}
			else
			{
				// Uninstall points the source at the working directory: the folder exists, so the
				// restore below runs, and the copy step then looks for skin files there instead of
				// in a skin folder.
				fromPath = Environment.CurrentDirectory;
			}

			string toPath;
			
			if(isClothing)
			{
				toPath = build.Location() + @"\Characters\Textures\CustomLiveries\";
			}
			else
			{
				toPath = build.Location() + @"\Vehicles\Textures\CustomLiveries\";
			}
			
			string defaultsPath = Environment.CurrentDirectory + @"\Defaults\";

			if(Directory.Exists(fromPath) && Directory.Exists(toPath))
			{
				int countRestored = 0;				
				string ddsName = current[1].ToString();
				
				string[] filePaths;
				
				if(!aiOnly)
				{
					string[] toRestore = Directory.GetFiles(toPath, ddsName + "*.dds");
					
					foreach(string installedFile in toRestore)
					{
						// The backup for a game file has the same name in Defaults, because
						// checkForBackups stores both folders flat.
						string copySource = installedFile.Replace(toPath, defaultsPath);
						
						if(!File.Exists(copySource))
						{
							MessageBox.Show( "Could not find backup of file " + installedFile.Replace(toPath, "") + " to restore, keeping current file.","Warning");
							continue;
						}
						
						File.Copy(copySource, installedFile, true );
						countRestored++;
					}
					
					filePaths = Directory.GetFiles(fromPath, ddsName+"*.dds");
				}
				else
				{
					// Prefers the skin's own _LIVERY_AI file and otherwise falls back to the
					// player file, which is renamed to _LIVERY_AI when copied.
					filePaths = Directory.GetFiles(fromPath, ddsName + "_LIVERY_AI.dds");
					
					if(filePaths.Length == 0)
					{
						filePaths = Directory.GetFiles(fromPath, ddsName + "_LIVERY_PLAYER.dds");
					}
				}

				int count = 0;

				// Compressed files are used only when the skin folder has no plain .dds files for
				// this prefix, matching checkCompressed.
				if(filePaths.Length == 0)
				{
					string[] compressedFilePaths;
					
					if(!aiOnly)
					{
						compressedFilePaths = Directory.GetFiles(fromPath, ddsName+"*.dds.gz");
					}
					else
					{
						compressedFilePaths = Directory.GetFiles(fromPath, ddsName + "_LIVERY_AI.dds.gz");
						
						if(compressedFilePaths.Length == 0)
						{
							compressedFilePaths = Directory.GetFiles(fromPath, ddsName + "_LIVERY_PLAYER.dds.gz");
						}
					}
					
					if(compressedFilePaths.Length != 0)
					{
						
						foreach( string compressedFile in compressedFilePaths )
						{
							//remove the gz bit for temp files
							string destFile = compressedFile.Remove(compressedFile.Length - 3);
							destFile = destFile.Replace(fromPath, System.IO.Path.GetTempPath());

							using(GZipStream decomp = new GZipStream(new MemoryStream(System.IO.File.ReadAllBytes(compressedFile)), CompressionMode.Decompress))
							{
							    byte[] buffer = new byte[4096];
							    int bytesRead;
							    
							    using(MemoryStream output = new MemoryStream())
							    {
							    	do
							        {
							        	bytesRead = decomp.Read(buffer, 0, buffer.Length);
							            if (bytesRead > 0)
							                output.Write(buffer, 0, bytesRead);
							        } while (bytesRead > 0);
							        
								    System.IO.File.WriteAllBytes(destFile, output.ToArray());
							    }
							}
							
							// The temp path is mapped onto the game folder, giving
							// toPath\X_LIVERY_PLAYER.dds, or toPath\X_LIVERY_AI.dds in
							// opponents-only mode.
							string newFile = destFile.Replace(System.IO.Path.GetTempPath(), toPath);
							
							if(aiOnly)
							{
								newFile = newFile.Replace("_LIVERY_PLAYER", "_LIVERY_AI");
							}
							
							// Only names that already exist in the game folder are written, so a
							// misnamed file is reported and skipped instead of added.
							if(!File.Exists(newFile))
							{
								MessageBox.Show( "There is no original file named " + destFile.Replace(fromPath, "") + " - please verify the name.", "Warning");
								continue;
							}
							
							System.IO.File.Copy(destFile, newFile, true);
							
							System.IO.File.Delete(destFile);
							
							count++;
						}
					}
				}

				foreach( string skinFile in filePaths )
				{
					string newFile = skinFile.Replace(fromPath, toPath);
					
					if(aiOnly)
					{
	 					newFile = newFile.Replace("_LIVERY_PLAYER", "_LIVERY_AI");
					}

					if(!File.Exists(newFile))
					{
						MessageBox.Show( "There is no original file named " + skinFile.Replace(fromPath, "") + " - please verify the name.", "Warning");
						continue;
					}

					System.IO.File.Copy(skinFile, newFile, true);
					count++;
				}
				
				// A count of zero, which is always the case for uninstall, reports the number of
				// files restored from backups instead.
				if(count > 0)
				{
					MessageBox.Show("Installed " + count + " new files.", "Success");
				}
				else
				{
					MessageBox.Show("Restored " + countRestored + " original files from backups.", "Success");
				}
			}
			else
			{
				MessageBox.Show("Could not find source and/or destination folder, aborting install.");
			}
		}

		/// <summary>
		/// Entry point for both the button and the context menu's install item; it always installs
		/// and never uninstalls.
		/// </summary>
		private void installButton_Click(object sender, System.EventArgs e)
		{
			installButton_Click(sender, e, false);
		}

		private void checkForUpdatesToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			UpdateForm updater = new UpdateForm(currentVersion, false);
			updater.ShowDialog();
		}

		private void optionsToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show("This is not yet implemented", "Coming soon");
		}

		private void aboutToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			AboutForm about = new AboutForm(currentVersion);
			about.ShowDialog();
		}

		private void preview_Click(object sender, System.EventArgs e)
		{
			// ImageLocation is "" when the skin has no .jpg, and clicking the blank image then
			// does nothing.
			if(preview.ImageLocation != "")
			{
				LargeImage li = new LargeImage(preview.ImageLocation);
				li.ShowDialog();
			}
		}

		/// <summary>
		/// KeyPreview is on, so the form sees Shift before any control; for cars the caption
		/// switches to opponents-only, and installButton_Click reads that caption as the mode.
		/// </summary>
		private void MainForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode.ToString() == "ShiftKey" && categorySelector.SelectedValue.ToString() != "99")
			{
				installButton.Text = "Install Skin for Opponents only >>>";
			}
		}

		private void MainForm_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode.ToString() == "ShiftKey")
			{
				installButton.Text = "Install Skin >>>";
			}
		}

		/// <summary>
		/// Right-clicking selects the item under the cursor first, so the context menu is rebuilt
		/// for that skin and acts on it; IndexFromPoint returns -1 over empty space, and the
		/// selection is then kept.
		/// </summary>
		private void skinList_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				int index = this.skinList.IndexFromPoint(e.X, e.Y);
				if (index != -1)
				{
					this.skinList.SelectedIndex = index;
				}
			}
		}

		private void smInstallAI_Click(object sender, System.EventArgs e)
		{
			// Sets the caption flag and then clicks the button, so the shared install path takes
			// the opponents-only branch and resets the caption.
			installButton.Text = "Install Skin for Opponents only >>>";
			installButton.PerformClick();
		}

		private void smUninstall_Click(object sender, System.EventArgs e)
		{
			installButton_Click(sender, e, true);
		}
		
		private void smCompress_Click(object sender, System.EventArgs e)
		{
			compressSkin(true);
		}
		
		private void smDecompress_Click(object sender, System.EventArgs e)
		{
			compressSkin(false);
		}
		
		/// <summary>
		/// Returns true only when the skin folder has no plain &lt;ddsName&gt;*.dds files and at
		/// least one .dds.gz; a folder holding both kinds counts as uncompressed and is offered
		/// Compress.
		/// </summary>
		bool checkCompressed(string currentCar, string ddsName, string skinName)
		{
			currentCar = currentCar.Replace("/", "");
			
			string folder = Environment.CurrentDirectory + @"\Skins\" + currentCar + @"\" + skinName + @"\";
			
			string[] filePaths = Directory.GetFiles(folder, ddsName+"*.dds");
			
			if(filePaths.Length == 0)
			{
				string[] compressedFilePaths = Directory.GetFiles(folder, ddsName+"*.dds.gz");
				
				if(compressedFilePaths.Length == 0)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			else
			{
				return false;
			}
		}
	
		/// <summary>
		/// Resets the opponents-only caption whenever the window is activated.
		/// </summary>
		void MainForm_Activated(object sender, System.EventArgs e)
		{
			installButton.Text = "Install Skin >>>";
		}

		/// <summary>
		/// Gzips every &lt;ddsName&gt;*.dds in the selected skin folder into a .dds.gz beside it
		/// and deletes the original, or does the reverse. Each result is written to the temp folder
		/// first and then copied into place. Compressing a folder that already has .gz files
		/// requires deleting those first; decompressing refuses while any plain .dds remains.
		/// </summary>
		bool compressSkin(bool compress)
		{
			DataRow current;
			
			if(categorySelector.SelectedValue.ToString() == "99")
			{
				current = getClothingItem(long.Parse(carSelector.SelectedValue.ToString()));
			}
			else
			{
				current = getCar(long.Parse(carSelector.SelectedValue.ToString()));
			}
			
			string car = current[0].ToString();
			car = car.Replace("/", "");
			
			string selectedFolder = Environment.CurrentDirectory + @"\Skins\" + car + @"\" + skinList.SelectedItem.ToString() + @"\";

			if(Directory.Exists(selectedFolder))
			{
				int count = 0;
				
				string[] filePaths = Directory.GetFiles(selectedFolder, current[1].ToString()+"*.dds");
				string[] compressedFilePaths = Directory.GetFiles(selectedFolder, current[1].ToString()+"*.dds.gz");
				
				if(compress)
				{
					if(filePaths.Length == 0)
					{
						MessageBox.Show("Could not find any files to compress.", "Notice");
						return false;
					} 
					
					if(compressedFilePaths.Length != 0)
					{
						if(MessageBox.Show("Folder already contains some compressed files. Would you like to delete them and continue?", "Notice", MessageBoxButtons.YesNo) == DialogResult.Yes)
						{
							int ccount = 0;
							foreach(string s in compressedFilePaths)
							{
								File.Delete(s);
								ccount++;
							}
							MessageBox.Show("Deleted " + ccount + " compressed files. Continuing with compression.", "Notice");
						}
						else
						{
							return false;
						}
					}
				}
				else
				{
					if(filePaths.Length != 0)
					{
						MessageBox.Show("Folder already contains uncompressed files, aborting.", "Error");
						return false;
					} 
					
					if(compressedFilePaths.Length == 0)
					{
						MessageBox.Show("Could not find any files to decompress.", "Notice");
						return false;
					}
				}
				
				if(compress)
				{
					foreach( string skinFile in filePaths )
					{
						//for temp files
						string destFile = skinFile + ".gz";
						// The temp copy is named after the skin file plus .gz, for example
						// temp\X_LIVERY_PLAYER.dds.gz.
						destFile = destFile.Replace(selectedFolder, System.IO.Path.GetTempPath());
						
					    using(FileStream input = new FileStream(skinFile, FileMode.Open))
					    {
					        byte[] buffer = new byte[input.Length];

					        input.Read(buffer, 0, buffer.Length);

					        using (MemoryStream output = new MemoryStream())
					        {
					            // leaveOpen is true so that disposing the GZipStream, which writes
					            // the gzip trailer, leaves the MemoryStream usable for ToArray.
					            using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress, true))
					            {
					                gzip.Write(buffer, 0, buffer.Length);
					            }
					            System.IO.File.WriteAllBytes(destFile, output.ToArray());
					        }
					    }
						
						
						string filename = skinFile + ".gz";
						// Overwrite is false; existing .gz files were already deleted above when
						// the user agreed.
						File.Copy(destFile, filename, false);
						File.Delete(destFile);
						File.Delete(skinFile);
						
						count++;
					}
					
					MessageBox.Show("Compressed " + count + " files.", "Success");
				}
				else
				{
					foreach( string compressedFile in compressedFilePaths )
					{
						//remove the gz bit for temp files
						string destFile = compressedFile.Remove(compressedFile.Length - 3);
						destFile = destFile.Replace(selectedFolder, System.IO.Path.GetTempPath());

						using(GZipStream decomp = new GZipStream(new MemoryStream(System.IO.File.ReadAllBytes(compressedFile)), CompressionMode.Decompress))
						{
						    byte[] buffer = new byte[4096];
						    int bytesRead;
						    
						    using(MemoryStream output = new MemoryStream())
						    {
						    	do
						        {
						        	bytesRead = decomp.Read(buffer, 0, buffer.Length);
						            if (bytesRead > 0)
						                output.Write(buffer, 0, bytesRead);
						        } while (bytesRead > 0);
						        
							    System.IO.File.WriteAllBytes(destFile, output.ToArray());
						    }
						}
						
						
						// The restored file goes back into the skin folder under its name without
						// ".gz".
						string filename = compressedFile.Remove(compressedFile.Length - 3);
						File.Copy(destFile, filename, false);
						File.Delete(destFile);
						File.Delete(compressedFile);
						
						count++;
					}
						
					MessageBox.Show("Decompressed " + count + " files.", "Success");
				}
				// Re-running the selection handler rebuilds the context menu, so Compress and
				// Decompress swap to match the folder's new state.
				skinList_SelectedIndexChanged(new object(), new System.EventArgs());

			}
			else
			{
				MessageBox.Show("Could not find skin folder, aborting install.");
				return false;
			}
			return true;
		}
	}
}
