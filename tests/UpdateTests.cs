/*
 * Tests the update check and self-update against a local HTTP server whose address is written into
 * the version table's updateURI column. Files are served by name under that address: dbv, db.gz
 * and exe.gz, with the .gz ones packed by Gzip. UseUpdateForm plays the user in the update dialog.
 * The tests check the dialog texts, the replaced so.db or executable, and whether the main form
 * stays open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace skinOrganiser.Tests
{
	public class UpdateTests
	{
		// A few lines of HTTP server on 127.0.0.1 in place of the update server, serving the files it is given
		class Server : IDisposable
		{
			readonly HttpListener listener = new HttpListener();
			public readonly string URI;

			public Server(Dictionary<string, byte[]> files)
			{
				// Binding to port 0 lets the system pick a free port. The TcpListener is stopped
				// again so HttpListener can take that port.
				TcpListener free = new TcpListener(IPAddress.Loopback, 0);
				free.Start();
				URI = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
				free.Stop();
				listener.Prefixes.Add(URI);
				listener.Start();
				// This background thread serves one request at a time until the listener closes.
				// GetContext then throws, and the empty catch ends the loop.
				new Thread(() =>
				{
					try
					{
						while(true)
						{
							HttpListenerContext request = listener.GetContext();
							byte[] body;
							// The key is the path without its leading slash, so a request for
							// /db.gz finds "db.gz". Unknown names get 404.
							if(files.TryGetValue(request.Request.Url.AbsolutePath.TrimStart('/'), out body))
								request.Response.OutputStream.Write(body, 0, body.Length);
							else
								request.Response.StatusCode = 404;
							request.Response.Close();
						}
					}
					catch(Exception)
					{
					}
				}) { IsBackground = true }.Start();
			}

			public void Dispose()
			{
				listener.Close();
			}
		}

		/// <summary>
		/// The GZipStream must be disposed before ToArray so that its final block and trailer are
		/// written into the MemoryStream.
		/// </summary>
		static byte[] Gzip(byte[] bytes)
		{
			using(MemoryStream packed = new MemoryStream())
			{
				using(GZipStream gzip = new GZipStream(packed, CompressionMode.Compress))
				{
					gzip.Write(bytes, 0, bytes.Length);
				}
				return packed.ToArray();
			}
		}

		// The user's part in UpdateForm: reads its text once it has its answer, presses Update when offered, then Close
		static Func<Form, bool> UseUpdateForm(Harness app, List<string> shown)
		{
			return form =>
			{
				string text = app.Field<Label>(form, "mainLabel").Text;
				// Returning false keeps the form undone. The timer then offers it again on later
				// ticks until the label shows a new text.
				if(text == "Checking for updates..." || shown.Contains(text)) return false;
				shown.Add(text);
				Button update = app.Field<Button>(form, "updateButton");
				// After Update is pressed the form stays undone, so the download result that
				// follows is recorded too.
				if(update.Visible)
				{
					update.PerformClick();
					return false;
				}
				app.Field<Button>(form, "closeButton").PerformClick();
				return true;
			};
		}

		[Fact]
		public void DatabaseUpdateReplacesSoDbAndCloseEndsTheProgram()
		{
			using(Harness app = new Harness())
			{
				// A second database from the same schema with version 1001 becomes the download,
				// and dbv advertises that number.
				app.Sql(File.ReadAllText(Path.Combine(Harness.Root, "src", "so.sql")) + "UPDATE version SET version = 1001;", "newer.db");
				Dictionary<string, byte[]> files = new Dictionary<string, byte[]>
				{
					{ "dbv", Encoding.ASCII.GetBytes("1001") },
					{ "db.gz", Gzip(File.ReadAllBytes(app.At("newer.db"))) }
				};
				using(Server server = new Server(files))
				{
					app.Sql("UPDATE version SET updateURI = '" + server.URI + "';");
					List<string> shown = new List<string>();
					app.OnForm = UseUpdateForm(app, shown);
					app.Run(() =>
					{
						app.Start();
						app.Control<ToolStripMenuItem>("checkForUpdatesToolStripMenuItem").PerformClick();
						// This is asserted inside Run because the harness disposes Main after the
						// steps. Closing the dialog after a database update ends the program.
						Assert.True(app.Main.IsDisposed);
					});
					// The served 1001 shows as v.1.0.0.1. The second text appears only because
					// Update was pressed.
					Assert.Equal(new[] { "Current database version is:  v.1.0.0.0\r\nNewest database version is: v.1.0.0.1",
					                     "Update download complete.\r\nPlease restart the application." }, shown);
					// so.db is replaced byte for byte by the unpacked download.
					Assert.Equal(File.ReadAllBytes(app.At("newer.db")), File.ReadAllBytes(app.At("so.db")));
				}
			}
		}

		[Fact]
		public void UpdateCheckWithoutAServerSaysAnErrorOccurred()
		{
			using(Harness app = new Harness())
			{
				// A port that a server had and has given up: nothing answers there
				using(Server server = new Server(new Dictionary<string, byte[]>()))
				{
					// The URI is kept after the server is disposed, so the check reaches a port
					// where nothing listens.
					app.Sql("UPDATE version SET updateURI = '" + server.URI + "';");
				}
				List<string> shown = new List<string>();
				app.OnForm = UseUpdateForm(app, shown);
				app.Run(() =>
				{
					app.Start();
					app.Control<ToolStripMenuItem>("checkForUpdatesToolStripMenuItem").PerformClick();
					Assert.False(app.Main.IsDisposed);
				});
				// With no Update button the error text is the only one, Close is pressed at once,
				// and the main form stays open.
				Assert.Equal(new[] { "Sorry, an error has occurred." }, shown);
			}
		}

		[Fact]
		public void OutdatedExecutableIsReplacedAndTheNextStartCompletesTheUpdate()
		{
			using(Harness app = new Harness())
			{
				// A fake executable in the start folder lets the test see the swap.
				File.WriteAllText(app.At("skinOrganiser.exe"), "old executable");
				Dictionary<string, byte[]> files = new Dictionary<string, byte[]> { { "exe.gz", Gzip(Encoding.ASCII.GetBytes("new executable")) } };
				using(Server server = new Server(files))
				{
					// A requiresExe of 701 is above the version 700 the About test shows, so the
					// start treats the executable as outdated.
					app.Sql("UPDATE version SET updateURI = '" + server.URI + "', requiresExe = 701;");
					List<string> shown = new List<string>();
					app.OnForm = UseUpdateForm(app, shown);
					bool loaded = true;
					app.Run(() =>
					{
						app.Start();
						loaded = app.Field<bool>(app.Main, "loaded");
					});
					// The start updates the executable instead of loading.
					Assert.False(loaded);
					Assert.Contains("This executable version is outdated. The program will now autoupdate.", app.Messages);
					Assert.Equal(new[] { "Update download complete.\r\nPlease restart the application." }, shown);
					Assert.Equal("new executable", app.Read("skinOrganiser.exe"));
					// The replaced executable is kept beside the new one under an .old suffix.
					Assert.Equal("old executable", app.Read("skinOrganiser.exe.old"));
				}

				// Setting requiresExe to 700 lets the next start load. That start finds the .old
				// file, reports the update as complete and deletes the file.
				app.Sql("UPDATE version SET requiresExe = 700;");
				app.Messages.Clear();
				app.Run(() => app.Start());
				// Messages[0] is the first box shown, so the completion notice comes before any
				// other.
				Assert.Equal("Update complete.", app.Messages[0]);
				Assert.False(File.Exists(app.At("skinOrganiser.exe.old")));
			}
		}
	}
}
