/*
 * Runs the main form only when the current Windows user is in the Administrators role. Otherwise
 * it shows an error and returns without starting a message loop.
 */
using System;
using System.Windows.Forms;

namespace skinOrganiser
{
	internal static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			System.Security.Principal.WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent());  
			bool hasAdministrativeRight = principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);  
			
			if(hasAdministrativeRight == false)  
			{  
			    MessageBox.Show("Sorry, you must run this program as administrator.\r\n\r\nWithout admin permissions it cannot install skins to your game directory.", "Error");
			    // No message loop is running yet, so Main simply ends after this call.
			    Application.Exit();
			}
			else
			{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				Application.Run(new MainForm());
			}
		}
	}
}
