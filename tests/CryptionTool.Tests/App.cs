/*
 * Test harness: starts the main window as Program.Main does (new MainForm(commandLine), shown so
 * that Load runs), on a thread of its own, and answers the program's dialogs as a user would:
 * the login dialog with the given user, message boxes with OK/Yes (or what the test queues),
 * the overwrite prompt, the key prompt and the key dialog. Every dialog text is recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CryptionTool.Tests
{
	internal sealed class App
	{
		public MainForm Form;
		public string User = "guest", Password = "guest";
		public string TypedKey;                                // answer of the key prompt
		public readonly List<string> Shown = new List<string>(); // texts of the dialogs shown
		public readonly Queue<string> Answers = new Queue<string>(); // button field names to press next
		public readonly List<string> LoginsAsked = new List<string>();

		private static readonly BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		/// <summary>Removes the program's registry key, as on a machine where it never ran.</summary>
		public static void ClearRegistry()
		{
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + Constants.APPLICATION_NAME, false);
		}

		/// <summary>Runs body on a new STA thread with a dialog-answering timer, and rethrows its failure.</summary>
		public void Run(Action body)
		{
			Exception error = null;
			Thread t = new Thread(() =>
			{
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
				timer.Tick += (s, e) => AnswerDialogs();
				timer.Start();
				try { body(); }
				catch (Exception ex) { error = ex; }
				finally
				{
					timer.Stop();
					if (Form != null && !Form.IsDisposed) Form.Dispose();
				}
			});
			t.SetApartmentState(ApartmentState.STA);
			t.Start();
			if (!t.Join(TimeSpan.FromMinutes(3))) throw new TimeoutException("the program did not finish");
			if (error != null) throw new Exception("in the program's thread", error);
		}

		/// <summary>Creates and shows the main window with the command line as Program.Main joins it.</summary>
		public void Start(params string[] args)
		{
			string commandLine = args.Length > 0 ? string.Join("\n", args) + "\n" : null;
			Form = new MainForm(commandLine);
			Form.Show();
			Pump();
		}

		public void Pump()
		{
			for (int i = 0; i < 5; i++) { Application.DoEvents(); Thread.Sleep(10); }
		}

		private void AnswerDialogs()
		{
			foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
			{
				if (f == Form || !f.Visible || f.Tag as string == "answered") continue;
				f.Tag = "answered";
				string name = f.GetType().Name;
				if (name == "LoginForm")
				{
					LoginsAsked.Add(name);
					Get<TextBox>(f, "txtUserId").Text = User;
					Get<TextBox>(f, "txtPasswd").Text = Password;
					Press(f, "btnOK");
				}
				else if (name == "EncryptionKeyInputForm")
				{
					Shown.Add(name);
					Get<TextBox>(f, "txtEncryptionKey").Text = TypedKey ?? "";
					Press(f, TypedKey == null ? "btnCancel" : "btnOK");
				}
				else if (name == "KeyModifyForm") { Shown.Add(name); Press(f, "btnOk"); }
				else if (name == "CTMessageBox3") { Shown.Add(Get<TextBox>(f, "txtMessage").Text); Press(f, "btnOK"); }
				else if (name == "CTMessageBox" || name == "CTMessageBox2")
				{
					Shown.Add(Get<Label>(f, "lblMessage").Text);
					string button = Answers.Count > 0 ? Answers.Dequeue() : (name == "CTMessageBox" ? "btnOverwrite" : null);
					if (button == null) button = Get<Button>(f, "btnOK").Visible ? "btnOK" : "btnYes";
					Press(f, button);
				}
				else f.Tag = null;
			}
		}

		private static void Press(Form f, string button)
		{
			Get<Button>(f, button).PerformClick();
		}

		public static T Get<T>(object o, string field)
		{
			return (T)o.GetType().GetField(field, Any).GetValue(o);
		}

		public T Field<T>(string field) { return Get<T>(Form, field); }

		public object Call(string method, params object[] args)
		{
			MethodInfo m = typeof(MainForm).GetMethods(Any).Single(x => x.Name == method && x.GetParameters().Length == args.Length);
			try { return m.Invoke(m.IsStatic ? null : Form, args); }
			catch (TargetInvocationException e) { throw e.InnerException; }
		}

		/// <summary>Shows the window from the tray, as its menu item 表示 does.</summary>
		public void ShowWindow()
		{
			Call("trayMenuItem1_Click", Form, EventArgs.Empty);
			Pump();
		}

		/// <summary>Right-click on the item's panel, which is what opens the panel menu.</summary>
		public void RightClick(string item)
		{
			Call("PanelArea_MouseDown", Panel(item), new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0));
		}

		/// <summary>Drops files on the item panel with that label, as a drag from the file manager does.</summary>
		public void DropOnItem(string item, params string[] files)
		{
			Panel panel = Panel(item);
			Call("encryption_DragDrop", panel, Drop(files));
		}

		public Panel Panel(string item)
		{
			Panel[] panels = Field<Panel[]>("pSet");
			Label[] labels = Field<Label[]>("labSet");
			for (int i = 0; i < panels.Length; i++)
				if (labels[i] != null && labels[i].Text.StartsWith(item)) return panels[i];
			throw new ArgumentException("no panel " + item);
		}

		public static DragEventArgs Drop(string[] files)
		{
			return new DragEventArgs(new DataObject(DataFormats.FileDrop, files), 0, 0, 0, DragDropEffects.All, DragDropEffects.All);
		}

		/// <summary>Drops files on the decryption panel and presses the button the drop posts a click to.</summary>
		public void Decrypt(params string[] files)
		{
			typeof(MainForm).GetField("decryptionDDFiles", Any).SetValue(Form, files);
			Call("btnDecryption_Click", Form, EventArgs.Empty);
		}

		public static string NewFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "ct-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}
	}
}
