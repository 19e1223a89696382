using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace skinOrganiser.Tests
{
	// A start folder made as a user would (so.db, installPath.cfg pointing at a copy of the pCARS stand-in),
	// the program's main form in it, and a user who answers each dialog that opens
	public class Harness : IDisposable
	{
		/// <summary>
		/// Four levels up from the test build output is the repository root, which holds stubs and
		/// src.
		/// </summary>
		public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
		const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

		public readonly string Dir;
		public readonly string Game;
		public MainForm Main;
		public readonly List<string> Messages = new List<string>();
		// Button pressed on a message box whose text holds the key; OK otherwise
		public readonly Dictionary<string, DialogResult> Answers = new Dictionary<string, DialogResult>();
		// What the user does with any other dialog; true once it is dealt with
		public Func<Form, bool> OnForm = form => { form.Close(); return true; };

		public Harness(string extraSql = "")
		{
			Dir = Path.Combine(Path.GetTempPath(), "skinOrganiser-test-" + Guid.NewGuid().ToString("N"));
			Game = Path.Combine(Dir, "pCARS");
			foreach(string file in Directory.GetFiles(Path.Combine(Root, "stubs", "pCARS"), "*", SearchOption.AllDirectories))
			{
				// The relative remainder starts with a separator, so plain concatenation onto Game
				// rebuilds the tree.
				string copy = Game + file.Substring(Path.Combine(Root, "stubs", "pCARS").Length);
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy);
			}
			Sql(File.ReadAllText(Path.Combine(Root, "src", "so.sql")) + extraSql);
			File.WriteAllText(Path.Combine(Dir, "installPath.cfg"), Game);
			// The program finds so.db and installPath.cfg through the current directory. That is
			// process-wide state, which is why tests are not run in parallel.
			Environment.CurrentDirectory = Dir;
		}

		public void Sql(string sql, string database = "so.db")
		{
			// sqlite3 must be on PATH. A non-zero exit fails the test.
			Process sqlite = Process.Start(new ProcessStartInfo("sqlite3", database) { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardInput = true });
			sqlite.StandardInput.Write(sql);
			sqlite.StandardInput.Close();
			sqlite.WaitForExit();
			Assert.Equal(0, sqlite.ExitCode);
		}

		public string At(params string[] parts)
		{
			return Path.Combine(new[] { Dir }.Concat(parts).ToArray());
		}

		public void Write(string path, string text)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(At(path)));
			File.WriteAllText(At(path), text);
		}

		public string Read(string path)
		{
			return File.ReadAllText(At(path));
		}

		// Runs the steps on a UI thread of their own while the user answers dialogs
		public void Run(Action steps)
		{
			Exception error = null;
			Thread ui = new Thread(() =>
			{
				// Mono's WindowsFormsSynchronizationContext posts through one control, made on the first UI thread: make it on this one
				RuntimeHelpers.RunClassConstructor(typeof(WindowsFormsSynchronizationContext).TypeHandle);
				// CreateControl forces the handle onto this thread, so posted callbacks run here.
				Control invoker = new Control();
				invoker.CreateControl();
				typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, invoker);
				HashSet<Form> done = new HashSet<Form>();
				System.Windows.Forms.Timer user = new System.Windows.Forms.Timer();
				user.Interval = 50;
				user.Tick += delegate
				{
					foreach(Form form in Application.OpenForms.Cast<Form>().ToArray())
					{
						// Each dialog is answered once; hidden forms are retried on a later tick.
						if(form is MainForm || !form.Visible || done.Contains(form)) continue;
						// Only Mono's message box form has this field, which is how message boxes
						// are told apart from other dialogs.
						FieldInfo text = form.GetType().GetField("msgbox_text", Hidden);
						if(text != null)
						{
							string message = (string)text.GetValue(form);
							Messages.Add(message);
							// With no matching key, FirstOrDefault yields a pair whose Key is
							// null, hence OK. If several keys match, dictionary order decides.
							KeyValuePair<string, DialogResult> answer = Answers.FirstOrDefault(a => message.Contains(a.Key));
							form.DialogResult = answer.Key == null ? DialogResult.OK : answer.Value;
							done.Add(form);
						}
						else if(OnForm(form))
						{
							done.Add(form);
						}
					}
				};
				user.Start();
				try
				{
					steps();
				}
				catch(Exception e)
				{
					error = e;
				}
				user.Stop();
				// The main form is disposed on the thread that created it.
				if(Main != null && !Main.IsDisposed) Main.Dispose();
			});
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			ui.Join();
			// The UI thread's exception is rethrown here as the inner exception, so the test fails
			// with it.
			if(error != null) throw new Exception("UI thread failed", error);
		}

		// The program's start: the main form shown, which loads itself
		public void Start()
		{
			Main = new MainForm();
			Main.Show();
		}

		public T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, Hidden).GetValue(owner);
		}

		public T Control<T>(string name)
		{
			return Field<T>(Main, name);
		}

		public string[] Items(string comboName)
		{
			ComboBox combo = Control<ComboBox>(comboName);
			return combo.Items.Cast<object>().Select(i => combo.GetItemText(i)).ToArray();
		}

		// Chooses a category, a car and a skin in the form's lists, as a user would
		public void Select(string category, string car, string skin)
		{
			ComboBox categories = Control<ComboBox>("categorySelector");
			categories.SelectedIndex = Array.IndexOf(Items("categorySelector"), category);
			ComboBox cars = Control<ComboBox>("carSelector");
			cars.SelectedIndex = Array.IndexOf(Items("carSelector"), car);
			Control<ListBox>("skinList").SelectedItem = skin;
		}

		// Picks an item of the skin list's context menu
		public void Menu(string text)
		{
			Control<ListBox>("skinList").ContextMenu.MenuItems.Cast<MenuItem>().Single(i => i.Text == text).PerformClick();
		}

		// A mouse click on a control of a form
		public void Click(Form form, Control control)
		{
			// InvokeOnClick is protected, so it is reached by reflection to raise the control's
			// Click as the form would.
			typeof(Control).GetMethod("InvokeOnClick", Hidden).Invoke(form, new object[] { control, EventArgs.Empty });
		}

		public string Livery(string name)
		{
			return File.ReadAllText(Path.Combine(Game, "Vehicles", "Textures", "CustomLiveries", name));
		}

		public void Dispose()
		{
			// The test directory is the current directory, so it is left before it is deleted.
			Environment.CurrentDirectory = Path.GetTempPath();
			Directory.Delete(Dir, true);
		}
	}
}
