using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace skinOrganiser.Tests
{
	// Under Mono a listed file is named folder + "/" + name, so the program's messages show it with a path in front
	public class SkinTests
	{
		/// <summary>
		/// Ends with "/" so a skin folder and file name can be appended directly.
		/// </summary>
		const string Audi = "Skins/Audi R8 LMS Ultra/";
		const string Player = "AUDI_R8_LMS_ULTRA_LIVERY_PLAYER.dds";
		const string AI = "AUDI_R8_LMS_ULTRA_LIVERY_AI.dds";

		/// <summary>
		/// A 4 by 4 bitmap is enough for a real JPEG that the preview can load. Save does not
		/// create folders, so the folder is made first.
		/// </summary>
		static void Jpeg(Harness app, string path)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(app.At(path)));
			using(Bitmap picture = new Bitmap(4, 4))
			{
				picture.Save(app.At(path), ImageFormat.Jpeg);
			}
		}

		/// <summary>
		/// Disposing the GZipStream flushes it and closes the file, so the file holds a complete
		/// gzip of the UTF-8 text.
		/// </summary>
		static void Gzip(Harness app, string path, string text)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(app.At(path)));
			using(GZipStream gzip = new GZipStream(File.Create(app.At(path)), CompressionMode.Compress))
			{
				byte[] bytes = Encoding.UTF8.GetBytes(text);
				gzip.Write(bytes, 0, bytes.Length);
			}
		}

		[Fact]
		public void BrowseShowsSkinNamesAuthorDescriptionAndPreview()
		{
			using(Harness app = new Harness())
			{
				// Alpha has two text files and two pictures. The asserts expect about.txt to win
				// over notes.txt and preview.jpg over a.jpg.
				app.Write(Audi + "Alpha/about.txt", "@@AUTHOR Jane Doe\r\n@@DESCRIPTION Blue flames\r\n");
				app.Write(Audi + "Alpha/notes.txt", "@@AUTHOR Somebody else\r\n");
				Jpeg(app, Audi + "Alpha/a.jpg");
				Jpeg(app, Audi + "Alpha/preview.jpg");
				// Beta has neither about.txt nor preview.jpg, so its only text file and picture
				// are used.
				app.Write(Audi + "Beta/readme.txt", "@@AUTHOR Sam\r\n@@DESCRIPTION Red\r\n");
				Jpeg(app, Audi + "Beta/b.jpg");
				// Gamma's author line has no line end, and the test expects it to show as Unknown.
				app.Write(Audi + "Gamma/about.txt", "@@AUTHOR Without a line end");
				app.Run(() =>
				{
					app.Start();
					RichTextBox author = app.Control<RichTextBox>("authorBox");
					RichTextBox description = app.Control<RichTextBox>("descriptionBox");
					PictureBox preview = app.Control<PictureBox>("preview");
					// Mono's PictureBox refuses a new ImageLocation while it still loads the last one: wait for it, as a user's clicks do
					bool loaded = false;
					preview.LoadCompleted += delegate { loaded = true; };
					Action waitForPreview = () =>
					{
						// Waits at most 500 × 10 ms, about 5 seconds, pumping messages so
						// LoadCompleted can fire.
						for(int wait = 0; !loaded && wait < 500; wait++)
						{
							Application.DoEvents();
							Thread.Sleep(10);
						}
						Assert.True(loaded);
						// Reset so the next wait needs a fresh load.
						loaded = false;
					};
					// The list order is not asserted, only its contents.
					Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, app.Control<ListBox>("skinList").Items.Cast<string>().OrderBy(n => n));

					app.Select("GT3", "Audi R8 LMS Ultra", "Alpha");
					Assert.Equal(new[] { "Jane Doe", "Blue flames" }, new[] { author.Text, description.Text });
					Assert.EndsWith(@"\Alpha\preview.jpg", preview.ImageLocation);
					waitForPreview();

					app.Select("GT3", "Audi R8 LMS Ultra", "Beta");
					Assert.Equal(new[] { "Sam", "Red" }, new[] { author.Text, description.Text });
					Assert.EndsWith(@"\Beta\b.jpg", preview.ImageLocation);
					waitForPreview();

					app.Select("GT3", "Audi R8 LMS Ultra", "Gamma");
					Assert.Equal(new[] { "Unknown", "Unknown" }, new[] { author.Text, description.Text });
					// Gamma has no picture, so nothing loads and there is no wait here.
					Assert.Equal("", preview.ImageLocation);

					// Choosing Clothing puts the clothing items in the car selector.
					app.Select("Clothing", "Race suit", null);
					Assert.Equal(new[] { "Helmet", "Race suit" }, app.Items("carSelector"));
				});
			}
		}

		[Fact]
		public void PreviewClickOpensTheLargeImageWhichClosesOnAClick()
		{
			using(Harness app = new Harness())
			{
				Jpeg(app, Audi + "Alpha/preview.jpg");
				app.Write(Audi + "Beta/about.txt", "");
				string shown = null;
				int opened = 0;
				// Counts the forms that open and clicks the large picture, which closes it.
				app.OnForm = form =>
				{
					opened++;
					PictureBox large = app.Field<PictureBox>(form, "large");
					shown = large.ImageLocation;
					app.Click(form, large);
					return true;
				};
				app.Run(() =>
				{
					app.Start();
					PictureBox preview = app.Control<PictureBox>("preview");
					app.Select("GT3", "Audi R8 LMS Ultra", "Alpha");
					app.Click(app.Main, preview);
					// A skin without a picture opens nothing
					app.Select("GT3", "Audi R8 LMS Ultra", "Beta");
					app.Click(app.Main, preview);
				});
				// Only one form opens because Beta has no picture.
				Assert.Equal(1, opened);
				Assert.EndsWith(@"\Alpha\preview.jpg", shown);
			}
		}

		[Fact]
		public void InstallRestoresTheCarsDefaultsThenCopiesTheSkinsFiles()
		{
			using(Harness app = new Harness())
			{
				app.Write(Audi + "Full/" + Player, "full player");
				app.Write(Audi + "Full/" + AI, "full ai");
				app.Write(Audi + "PlayerOnly/" + Player, "second player");
				// This name matches no original livery, so install must refuse it.
				app.Write(Audi + "PlayerOnly/AUDI_R8_LMS_ULTRA_LIVERY_SPARE.dds", "no such livery");
				// Read before any install, so it is the game's default AI livery.
				string defaultAI = app.Livery(AI);
				app.Run(() =>
				{
					app.Start();
					app.Select("GT3", "Audi R8 LMS Ultra", "Full");
					app.Control<Button>("installButton").PerformClick();
					Assert.Equal(new[] { "full player", "full ai" }, new[] { app.Livery(Player), app.Livery(AI) });

					app.Select("GT3", "Audi R8 LMS Ultra", "PlayerOnly");
					app.Control<Button>("installButton").PerformClick();
					// The second install restores defaults first, so Full's AI livery is gone
					// though PlayerOnly has none.
					Assert.Equal(new[] { "second player", defaultAI }, new[] { app.Livery(Player), app.Livery(AI) });
					Assert.False(File.Exists(app.At("pCARS/Vehicles/Textures/CustomLiveries/AUDI_R8_LMS_ULTRA_LIVERY_SPARE.dds")));
				});
				// The first install counts both of Full's files. The second counts only the player
				// file, because the unknown file is skipped.
				Assert.Contains("Installed 2 new files.", app.Messages);
				Assert.Contains(app.Messages, m => m.StartsWith("There is no original file named ") && m.EndsWith("AUDI_R8_LMS_ULTRA_LIVERY_SPARE.dds - please verify the name."));
				Assert.Equal("Installed 1 new files.", app.Messages.Last());
			}
		}

		[Fact]
		public void InstallUnpacksACompressedSkin()
		{
			using(Harness app = new Harness())
			{
				// Compressed files are unpacked on install under their name without ".gz".
				Gzip(app, Audi + "Packed/" + Player + ".gz", "packed player");
				Gzip(app, Audi + "Packed/AUDI_R8_LMS_ULTRA_LIVERY_SPARE.dds.gz", "no such livery");
				app.Run(() =>
				{
					app.Start();
					app.Select("GT3", "Audi R8 LMS Ultra", "Packed");
					app.Control<Button>("installButton").PerformClick();
				});
				Assert.Equal("packed player", app.Livery(Player));
				Assert.Contains(app.Messages, m => m.StartsWith("There is no original file named ") && m.EndsWith("AUDI_R8_LMS_ULTRA_LIVERY_SPARE.dds - please verify the name."));
				Assert.Contains("Installed 1 new files.", app.Messages);
			}
		}

		[Fact]
		public void ClothingSkinInstallsToCharacters()
		{
			using(Harness app = new Harness())
			{
				// A clothing item's skins sit directly under Skins/ in a folder named after the
				// item.
				app.Write("Skins/Race suit/Red/SUIT_RACEd.dds", "red suit");
				app.Run(() =>
				{
					app.Start();
					app.Select("Clothing", "Race suit", "Red");
					app.Control<Button>("installButton").PerformClick();
				});
				Assert.Equal("red suit", app.Read("pCARS/Characters/Textures/CustomLiveries/SUIT_RACEd.dds"));
				Assert.Contains("Installed 1 new files.", app.Messages);
			}
		}

		[Fact]
		public void OpponentsOnlyInstallsTheAIOrElseThePlayerLiveryAsTheAILivery()
		{
			using(Harness app = new Harness())
			{
				app.Write(Audi + "Both/" + Player, "both player");
				app.Write(Audi + "Both/" + AI, "both ai");
				app.Write(Audi + "PlayerOnly/" + Player, "player only");
				// Read before any install, so it is the default player livery.
				string defaultPlayer = app.Livery(Player);
				app.Run(() =>
				{
					app.Start();
					app.Select("GT3", "Audi R8 LMS Ultra", "Both");
					// The menu text must match exactly, including the "&" mnemonic.
					app.Menu("Install selected skin for &opponents only");
					Assert.Equal(new[] { defaultPlayer, "both ai" }, new[] { app.Livery(Player), app.Livery(AI) });

					app.Select("GT3", "Audi R8 LMS Ultra", "PlayerOnly");
					app.Menu("Install selected skin for &opponents only");
					// Without an AI livery, the player livery is installed as the AI livery, and
					// the player's own livery stays default.
					Assert.Equal(new[] { defaultPlayer, "player only" }, new[] { app.Livery(Player), app.Livery(AI) });
					Assert.Equal("Install Skin >>>", app.Control<Button>("installButton").Text);
				});
			}
		}

		[Fact]
		public void UninstallRestoresDefaultsAndKeepsFilesWithoutBackup()
		{
			using(Harness app = new Harness())
			{
				app.Write(Audi + "Full/" + Player, "full player");
				app.Write(Audi + "Full/" + AI, "full ai");
				string defaultPlayer = app.Livery(Player);
				app.Run(() =>
				{
					app.Start();
					app.Select("GT3", "Audi R8 LMS Ultra", "Full");
					app.Control<Button>("installButton").PerformClick();
					// With the AI backup gone, uninstall cannot restore it and keeps the installed
					// file.
					File.Delete(app.At("Defaults", AI));
					app.Menu("&Uninstall current skin");
				});
				Assert.Equal(defaultPlayer, app.Livery(Player));
				Assert.Equal("full ai", app.Livery(AI));
				Assert.Contains(app.Messages, m => m.StartsWith("Could not find backup of file ") && m.EndsWith(AI + " to restore, keeping current file."));
				// Only the player livery had a backup, so 1 file is counted.
				Assert.Equal("Restored 1 original files from backups.", app.Messages.Last());
			}
		}

		[Fact]
		public void LiveryFilesOfACarWhoseDdsNameChangedAreRenamed()
		{
			using(Harness app = new Harness("INSERT INTO cars VALUES (6, 'BMW Z4 GT3', 'Z4_GT3', 1, 0, 900);" +
			                                "INSERT INTO renames VALUES (6, 2, 900);"))
			{
				app.Write("Skins/BMW Z4 GT3/White/Z4_GT3_LIVERY_PLAYER.dds", "white");
				// Answers are keyed by a fragment of the question text. Yes accepts the rename.
				app.Answers["has had its livery filenames updated"] = DialogResult.Yes;
				app.Run(() => app.Start());
				Assert.Equal("white", app.Read("Skins/BMW Z4 GT3/White/BMW_Z4_GT3_LIVERY_PLAYER.dds"));
				Assert.False(File.Exists(app.At("Skins/BMW Z4 GT3/White/Z4_GT3_LIVERY_PLAYER.dds")));
			}
		}

		[Fact]
		public void CompressAndDecompressASkinWithTheirRefusals()
		{
			using(Harness app = new Harness())
			{
				app.Write(Audi + "Full/" + Player, "full player");
				app.Write(Audi + "Full/" + AI, "full ai");
				// A stale .gz next to its original. The Yes answer lets compression delete it
				// first, hence "Deleted 1 compressed files".
				app.Write(Audi + "Full/" + AI + ".gz", "stale");
				app.Write(Audi + "Empty/about.txt", "");
				app.Answers["already contains some compressed files"] = DialogResult.Yes;
				app.Run(() =>
				{
					app.Start();
					app.Select("GT3", "Audi R8 LMS Ultra", "Full");
					app.Menu("&Compress selected skin");
					// Compression leaves only the .gz files and removes the originals.
					Assert.Equal(new[] { AI + ".gz", Player + ".gz" }, Directory.GetFiles(app.At(Audi + "Full")).Select(Path.GetFileName).OrderBy(n => n));

					app.Menu("&Decompress selected skin");
					Assert.Equal(new[] { "full player", "full ai" }, new[] { app.Read(Audi + "Full/" + Player), app.Read(Audi + "Full/" + AI) });
					Assert.Empty(Directory.GetFiles(app.At(Audi + "Full"), "*.gz"));

					app.Select("GT3", "Audi R8 LMS Ultra", "Empty");
					// Empty holds only about.txt, which is not counted, so there is nothing to
					// compress.
					app.Menu("&Compress selected skin");
				});
				Assert.Contains("Deleted 1 compressed files. Continuing with compression.", app.Messages);
				Assert.Contains("Compressed 2 files.", app.Messages);
				Assert.Contains("Decompressed 2 files.", app.Messages);
				Assert.Equal("Could not find any files to compress.", app.Messages.Last());
			}
		}
	}
}
