/*
 * Works out the game install folder once, when the object is built, and exposes it with a fixed
 * build number through the accessors. The constructor reads the uninstall registry entry under the
 * native branch and then the Wow6432Node branch, keeping the last non-empty InstallLocation it
 * finds. CustomPath runs when nothing was found or a saved config file exists. A valid saved path
 * wins; otherwise a registry path is kept and the config file removed. Only with neither does the
 * user pick a folder, which is saved once it holds the expected executable.
 */
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;

namespace skinOrganiser {
	public class BuildInfo
	{
		private long build;
		private string location;
		private string cfgName;
		
		
		//Scope and assign variables through constructor
		public BuildInfo()
		{
			//Set the build info
			build = 998;
			// Stays empty if neither registry branch gives a non-empty value, and the check at the
			// end of the constructor relies on that.
			location = "";
			// A relative name, so the config file is read, written and deleted in the process's
			// current working directory.
			cfgName = "installPath.cfg";
			
			//Capture reply string
			string replyStr;
			
			//Grab registry install keys
			RegistryKey hklm = Registry.LocalMachine;
			
			// Try it under Steam/Uninstall first to see if the registry key exists
			if((hklm.SubKeyCount>0) && (hklm.OpenSubKey("SOFTWARE") != null && hklm.OpenSubKey("SOFTWARE").SubKeyCount>0) && (hklm.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft") != null && hklm.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").SubKeyCount>0) && (hklm.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey("Windows") != null && hklm.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey("Windows").SubKeyCount>0) && (hklm.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion") != null && hklm.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").SubKeyCount>0) && (hklm.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("Uninstall") != null && hklm.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("Uninstall").SubKeyCount>0) && (hklm.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("Uninstall").OpenSubKey("Steam App 234630") != null && hklm.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("Uninstall").OpenSubKey("Steam App 234630").ValueCount > 0)){
				// Can we get the install location? If so, set it globally
				
				RegistryKey pcKeysSteam = hklm.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("Uninstall").OpenSubKey("Steam App 234630");
				
				// Scans the value names instead of calling GetValue directly, so a missing
				// InstallLocation value is skipped rather than read.
				string[] valueNames = pcKeysSteam.GetValueNames();
				
				for(int i=0;i<valueNames.Length;i++)
				{
					if(valueNames[i] == "InstallLocation")
					{
						// Grab install path
						replyStr = pcKeysSteam.GetValue("InstallLocation").ToString();
						
						// An empty value leaves location unchanged, so an empty string never
						// replaces a path found earlier.
						if(replyStr != "")
						{
							location = replyStr;
						}
					}
					
				}
			}
			
			// Maybe it's under the 32-bit Wow6432Node uninstall keys instead
			if((hklm.SubKeyCount>0) && (hklm.OpenSubKey("SOFTWARE") != null && hklm.OpenSubKey("SOFTWARE").SubKeyCount>0) && (hklm.OpenSubKey("SOFTWARE").OpenSubKey("Wow6432Node") != null && hklm.OpenSubKey("SOFTWARE").OpenSubKey("Wow6432Node").SubKeyCount>0) && (hklm.OpenSubKey("SOFTWARE").OpenSubKey("Wow6432Node").OpenSubKey("Microsoft") != null && hklm.OpenSubKey("SOFTWARE").OpenSubKey("Wow6432Node").OpenSubKey("Microsoft").SubKeyCount>0) && (hklm.OpenSubKey("SOFTWARE").OpenSubKey("Wow6432Node").OpenSubKey("Microsoft").OpenSubKey("Windows") != null && hklm.OpenSubKey("SOFTWARE").OpenSubKey("Wow6432Node").OpenSubKey("Microsoft").OpenSubKey("Windows").SubKeyCount>0) && (hklm.OpenSubKey("SOFTWARE").OpenSubKey("Wow6432Node").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion") != null && hklm.OpenSubKey("SOFTWARE").OpenSubKey("Wow6432Node").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").SubKeyCount>0) && (hklm.OpenSubKey("SOFTWARE").OpenSubKey("Wow6432Node").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("Uninstall") != null && hklm.OpenSubKey("SOFTWARE").OpenSubKey("Wow6432Node").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("Uninstall").SubKeyCount>0) && (hklm.OpenSubKey("SOFTWARE").OpenSubKey("Wow6432Node").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("Uninstall").OpenSubKey("Steam App 234630") != null && hklm.OpenSubKey("SOFTWARE").OpenSubKey("Wow6432Node").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("Uninstall").OpenSubKey("Steam App 234630").ValueCount > 0)){
				// Can we get the install location? If so, set it globally
				
				RegistryKey pcKeysSteam = hklm.OpenSubKey("SOFTWARE").OpenSubKey("Wow6432Node").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("Uninstall").OpenSubKey("Steam App 234630");
				
				// Runs after the native branch, so when both branches hold a non-empty
				// InstallLocation this one overwrites the earlier value.
				string[] valueNames = pcKeysSteam.GetValueNames();
				
				for(int i=0;i<valueNames.Length;i++)
				{
					if(valueNames[i] == "InstallLocation")
					{
						// Grab install path
						replyStr = pcKeysSteam.GetValue("InstallLocation").ToString();
						
						if(replyStr != "")
						{
							location = replyStr;
						}
					}
					
				}
			}
			
			// A registry hit with no config file skips CustomPath and shows no prompt. A config
			// file that is present forces CustomPath even after a registry hit, so a saved choice
			// can override it.
			if((location == "") || (File.Exists(cfgName)))
			{
				location = CustomPath(location);
			}
		}
		
		/// <summary>
		/// Returns the saved config path if it passes all three checks, else the registry path,
		/// else a folder the user picks. The result is empty when the user cancels.
		/// </summary>
		private string CustomPath(string preDetected)
		{
			if(File.Exists(cfgName))
			{
				StreamReader oReader = new StreamReader(cfgName);
				string testPath = oReader.ReadToEnd();
				oReader.Close();
				
				// The saved text must be an existing, absolute directory that holds the
				// executable; text with a trailing newline fails and falls through.
				if((Directory.Exists(testPath))&&(Path.IsPathRooted(testPath))&&(File.Exists(testPath+"\\pCARS.exe")))
				{
					// Grab install path
					return testPath;
				}
			}
			
			// Try to autodetect, but request user validation at all times
			if(preDetected == "")
			{
				MessageBox.Show("Could not find registry keys. Please select the location of your pCARS install.", "Warning");
			}
			else
			{
				// The config file was absent or invalid but a registry path exists, so the file is
				// removed and the next start uses the registry path without calling CustomPath.
				File.Delete(cfgName);
				return preDetected;
			}
			
			// Folder browser prompt for path
			string chosenPath = FolderBrowser();
			
			// Validation check
			bool pathGood = false;
			// FolderBrowser returns an empty string on cancel, which ends the loop with pathGood
			// false. Each failed check reopens the dialog at the rejected folder, with the reason
			// put before its description.
			while((!pathGood)&&(chosenPath != ""))
			{
				if((!Directory.Exists(chosenPath))||(!Path.IsPathRooted(chosenPath)))
				{
					MessageBox.Show("Invalid path selected, please select a valid folder.", "Warning");
					chosenPath = FolderBrowser("Invalid path.\r\n", chosenPath);
				}
				else
				{
					if(!File.Exists(chosenPath+"\\pCARS.exe"))
					{
						MessageBox.Show("Could not find pCARS install in selected folder, please select a valid install.", "Warning");
						chosenPath = FolderBrowser("Could not find pCARS install in selected folder.\r\n", chosenPath);
					}
					else
					{
						pathGood = true;
					}
				}
			}
			
			// Store a config file if valid
			if(pathGood)
			{
				// Passing false overwrites any earlier file, so it holds only the last accepted
				// path with no newline, exactly as the check above reads it back.
				StreamWriter oWriter = new StreamWriter(cfgName, false);
				oWriter.Write(chosenPath);
				oWriter.Flush();
				oWriter.Close();
			}
			
			return chosenPath;
		}
		
		private string FolderBrowser()
		{
			// Default preselection for the first prompt; later prompts preselect the folder that
			// was rejected.
			return FolderBrowser("", @"C:\Program Files (x86)\Steam\steamapps\common\pCARS\");
		}
		
		/// <summary>
		/// Blocks until the dialog closes. OK returns the selected path; anything else shows a
		/// notice and returns an empty string, which CustomPath treats as cancellation.
		/// </summary>
		private string FolderBrowser(string errorMessage, string selected)
		{
			// Synchronous folder prompt... Bad practice, but required for init...
			
			FolderBrowserDialog oFolderDlg = new FolderBrowserDialog();
			
			// Pre-selection
			oFolderDlg.SelectedPath = selected;
			
			// Options
			oFolderDlg.ShowNewFolderButton = false;
			
			// Description of requirements
			oFolderDlg.Description = errorMessage+"Please select the location of your pCARS install.";
			
			// Show the form, synchronously
			DialogResult oResult = oFolderDlg.ShowDialog();
			
			if (oResult == DialogResult.OK)
			{
				string chosenFolder = oFolderDlg.SelectedPath;
				oFolderDlg.Dispose();
				
				return chosenFolder;
			}
			else
			{
				MessageBox.Show("No install path selected, closing.", "Warning");
				oFolderDlg.Dispose();
				
				return "";
			}
		}
		
		// Accessors
		public long Build()
		{
			return build;
		}
		
		public string Location()
		{
			return location;
		}
	}
}
