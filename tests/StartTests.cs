/*
 * Drives the program's startup through Harness. Each test builds a temporary start folder and runs
 * MainForm on a UI thread while scripted answers deal with every dialog. It then checks the
 * folders, files, captured message texts and private form fields left behind. The cases are a
 * first start, a car renamed in the database, the About dialog, a later start with backups
 * missing, and an install path without the game executable.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace skinOrganiser.Tests
{
	public class StartTests
	{
		[Fact]
		public void FirstStartBacksUpDefaultsMakesSkinsFoldersAndListsCurrentCars()
		{
			using(Harness app = new Harness())
			{
				app.Run(() =>
				{
					app.Start();
					Assert.Equal(new[] { "GT3", "Formula", "Clothing" }, app.Items("categorySelector"));
					Assert.Equal(new[] { "Audi R8 LMS Ultra", "BMW Z4 GT3" }, app.Items("carSelector"));
				});
				// The harness timer records each message box text and presses OK on any box that
				// has no matching entry in Answers.
				Assert.Contains("Successfully copied 8 files to default liveries backup folder.", app.Messages);
				Assert.Equal(8, Directory.GetFiles(app.At("Defaults")).Length);
				Assert.Equal(app.Read("pCARS/Characters/Textures/CustomLiveries/SUIT_RACEd.dds"), app.Read("Defaults/SUIT_RACEd.dds"));
				// The names are sorted so the check does not depend on the order
				// Directory.GetDirectories returns them in.
				Assert.Equal(new[] { "Audi R8 LMS Ultra", "BMW Z4 GT3", "Formula A", "Helmet", "Race suit" },
				             Directory.GetDirectories(app.At("Skins")).Select(Path.GetFileName).OrderBy(n => n));
			}
		}

		[Fact]
		public void RenamedCarMovesItsSkinFoldersAndRenamesTheirLiveryFiles()
		{
			using(Harness app = new Harness())
			{
				// These skin folders sit under the old car name. Blue holds old-name player and
				// compressed AI files. Red holds both the old and the new player name, so one
				// rename must clash.
				app.Write("Skins/Audi R8 LMS/Blue/R8_LMS_LIVERY_PLAYER.dds", "blue player");
				app.Write("Skins/Audi R8 LMS/Blue/R8_LMS_LIVERY_AI.dds.gz", "blue ai");
				app.Write("Skins/Audi R8 LMS/Red/R8_LMS_LIVERY_PLAYER.dds", "red old");
				app.Write("Skins/Audi R8 LMS/Red/AUDI_R8_LMS_ULTRA_LIVERY_PLAYER.dds", "red new");
				// The key is part of the rename prompt, so the harness answers it with Yes and the
				// folders are moved.
				app.Answers["has been renamed to Audi R8 LMS Ultra"] = DialogResult.Yes;
				string report = null;
				// Any other dialog here is taken to be the rename report: its label text is kept
				// and its close button is pressed.
				app.OnForm = form =>
				{
					report = app.Field<Label>(form, "mainLabel").Text;
					app.Field<Button>(form, "closeButton").PerformClick();
					return true;
				};
				app.Run(() => app.Start());

				Assert.False(Directory.Exists(app.At("Skins", "Audi R8 LMS")));
				Assert.Equal("blue player", app.Read("Skins/Audi R8 LMS Ultra/Blue/AUDI_R8_LMS_ULTRA_LIVERY_PLAYER.dds"));
				Assert.Equal("blue ai", app.Read("Skins/Audi R8 LMS Ultra/Blue/AUDI_R8_LMS_ULTRA_LIVERY_AI.dds.gz"));
				// A file whose new name is taken keeps its old name and is named in the report
				Assert.Equal("red old", app.Read("Skins/Audi R8 LMS Ultra/Red/R8_LMS_LIVERY_PLAYER.dds"));
				Assert.Equal("red new", app.Read("Skins/Audi R8 LMS Ultra/Red/AUDI_R8_LMS_ULTRA_LIVERY_PLAYER.dds"));
				// Only the two Blue files count as renamed. The clashing Red file keeps its name
				// and is listed by its path relative to the car folder.
				Assert.StartsWith("Renamed 2 livery files.", report);
				Assert.Contains(@"Red\R8_LMS_LIVERY_PLAYER.dds", report);

				// A query that fails stops the start with its error instead of skipping the renames
				app.Sql("DROP TABLE renames;");
				string error = null;
				app.Run(() =>
				{
					// This handler records the message of the exception raised while the main form
					// loads.
					Application.ThreadException += (sender, e) => error = e.Exception.Message;
					app.Start();
				});
				Assert.Contains("no such table: renames", error);
			}
		}

		[Fact]
		public void AboutShowsTheVersion()
		{
			using(Harness app = new Harness())
			{
				string shown = null;
				app.OnForm = form =>
				{
					// Returning false leaves other dialogs undone, so they are offered to this
					// function again on the next timer tick.
					if(!(form is AboutForm)) return false;
					shown = app.Field<Label>(form, "versionLabel").Text;
					app.Field<Button>(form, "closeButton").PerformClick();
					return true;
				};
				app.Run(() =>
				{
					app.Start();
					app.Control<ToolStripMenuItem>("aboutToolStripMenuItem").PerformClick();
				});
				// AboutForm shows "Version " followed by the number it was given, so the program
				// passes 700.
				Assert.Equal("Version 700", shown);
			}
		}

		[Fact]
		public void LaterStartCopiesAMissingBackupOrQuitsWhenCancelled()
		{
			using(Harness app = new Harness())
			{
				// The first run fills Defaults. Two BMW backups are then deleted so the next start
				// finds them missing.
				app.Run(() => app.Start());
				File.Delete(app.At("Defaults", "BMW_Z4_GT3_LIVERY_PLAYER.dds"));
				File.Delete(app.At("Defaults", "BMW_Z4_GT3_LIVERY_AI.dds"));
				app.Run(() => app.Start());
				// The box gets the default OK, and the missing backup is copied again from the
				// game folder.
				Assert.Contains(app.Messages, m => m.StartsWith("Cannot find backup of BMW Z4 GT3 default livery."));
				Assert.Equal(app.Read("pCARS/Vehicles/Textures/CustomLiveries/BMW_Z4_GT3_LIVERY_AI.dds"), app.Read("Defaults/BMW_Z4_GT3_LIVERY_AI.dds"));

				File.Delete(app.At("Defaults", "HELMET_OPENd.dds"));
				// Cancel on the Helmet prompt must stop the start before any copy, so the file
				// stays missing and loaded stays false.
				app.Answers["Cannot find backup of Helmet"] = DialogResult.Cancel;
				bool loaded = true;
				app.Run(() =>
				{
					app.Start();
					loaded = app.Field<bool>(app.Main, "loaded");
				});
				Assert.False(loaded);
				Assert.False(File.Exists(app.At("Defaults", "HELMET_OPENd.dds")));
			}
		}

		[Fact]
		public void InstallPathWithoutTheGameAsksForTheFolderAndClosesWithoutOne()
		{
			using(Harness app = new Harness())
			{
				// Without pCARS.exe the configured path is rejected and the program asks for a
				// folder instead.
				File.Delete(app.At("pCARS", "pCARS.exe"));
				app.OnForm = form =>
				{
					// Every non-message dialog, here the folder picker, is cancelled.
					form.DialogResult = DialogResult.Cancel;
					return true;
				};
				bool loaded = true;
				app.Run(() =>
				{
					app.Start();
					loaded = app.Field<bool>(app.Main, "loaded");
				});
				// The order matters: first the prompt to choose a folder, then the closing notice
				// after the cancel.
				Assert.Equal(new[] { "Could not find registry keys. Please select the location of your pCARS install.", "No install path selected, closing." }, app.Messages);
				Assert.False(loaded);
				// No Defaults folder shows that the start stopped before the backup step.
				Assert.False(Directory.Exists(app.At("Defaults")));
			}
		}
	}
}
