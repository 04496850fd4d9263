/*
 * Settings through the main window: settings kept over a restart, change user, key-file import,
 * category files, plain-text extensions, an item's key settings, tab order and output type per
 * category.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace CryptionTool.Tests
{
	/// <summary>
	/// There is no fixture here: each test starts its own App instances, and a restart is a second
	/// App run.
	/// </summary>
	public class SettingsJobTests
	{
		/// <summary>
		/// The registry is emptied before each test, so every run starts from defaults.
		/// </summary>
		public SettingsJobTests() { App.ClearRegistry(); }

		/// <summary>
		/// This KEY_INFO fragment is valid from 2020 to 2099 with key k-x. Every XML the tests
		/// build reuses it for their items.
		/// </summary>
		private const string Key = "<KEY_INFO><KEY_START_DATE>20200101</KEY_START_DATE><KEY_END_DATE>20991231</KEY_END_DATE><ENCRYPTION_KEY>k-x</ENCRYPTION_KEY></KEY_INFO>";

		[Fact]
		public void SettingsChosenOnTheSettingsTabComeBackAfterCloseAndStart()
		{
			string enc = App.NewFolder(), dec = App.NewFolder();
			try
			{
				App app = new App();
				app.Run(() =>
				{
					app.Start();
					app.ShowWindow();
					app.Field<TextBox>("txtDefaultEnPath").Text = enc;
					app.Field<TextBox>("txtPath").Text = dec;
					app.Field<RadioButton>("rdoEnDelete").Checked = true;
					app.Field<RadioButton>("rdoDelete").Checked = true;
					app.Field<RadioButton>("rdoEachCryption").Checked = true;
					app.Field<CheckBox>("chkPack").Checked = true;
					// Index 2 of the algorithm list reads back as RC2 after the restart.
					app.Field<ComboBox>("cboSelAlgorithm").SelectedIndex = 2;
					app.Form.Size = new System.Drawing.Size(400, 500);
					// The window is closed so the second start can show what was kept; it also
					// checks that the size comes back as 400 by 500.
					app.Form.Close();
				});
				App again = new App();
				again.Run(() =>
				{
					again.Start();
					Assert.Equal(enc, again.Field<TextBox>("txtDefaultEnPath").Text);
					Assert.Equal(dec, again.Field<TextBox>("txtPath").Text);
					Assert.True(again.Field<RadioButton>("rdoEnDelete").Checked);
					Assert.True(again.Field<RadioButton>("rdoDelete").Checked);
					Assert.True(again.Field<RadioButton>("rdoEachCryption").Checked);
					Assert.True(again.Field<CheckBox>("chkPack").Checked);
					Assert.Equal("RC2", again.Field<ComboBox>("cboSelAlgorithm").Text);
					// The format combo, left untouched, still shows the same entry after the
					// restart.
					Assert.Equal("変換しない", again.Field<ComboBox>("cboFormat").Text);
					Assert.Equal(new System.Drawing.Size(400, 500), again.Form.Size);
				});
			}
			finally { Directory.Delete(enc, true); Directory.Delete(dec, true); }
		}

		[Fact]
		public void ChangeUserShowsTheOtherUsersTabsAndRefusesAWrongPassword()
		{
			App app = new App { User = "taro", Password = "taro-pw" };
			app.Run(() =>
			{
				app.Start();
				// A wrong password shows MESSAGE007 and leaves taro's tabs, Sales and Legal, in
				// place.
				ChangeUser(app, "guest", "wrong");
				Assert.Equal(CTMessage.MESSAGE007, app.Shown.Last());
				Assert.Equal(new[] { "Sales", "Legal" }, Tabs(app));
				ChangeUser(app, "guest", "guest");
				Assert.Equal(CTMessage.MESSAGE006, app.Shown.Last());
				Assert.Equal(new[] { "Public", "Notes" }, Tabs(app));
			});
			// The second App is given no user, yet it asks no login and shows guest's tabs, so the
			// last change of user was kept.
			App again = new App();
			again.Run(() =>
			{
				again.Start();
				Assert.Empty(again.LoginsAsked);
				Assert.Equal(new[] { "Public", "Notes" }, Tabs(again));
			});
		}

		[Fact]
		public void KeyFileMadeBySystemIsImportedAndItsUsersLogInAfterTheRestart()
		{
			string dir = App.NewFolder();
			try
			{
				string xml = Path.Combine(dir, "users.xml");
				// Lab is visible and Old is hidden. The hidden Group holds Bench, which must still
				// be listed after the import.
				File.WriteAllText(xml, "<?xml version=\"1.0\" encoding=\"utf-8\"?><USERS><USER USER_NAME=\"hanako\" PASSWORD=\"hanako-pw\">"
					+ "<CATEGORY CATEGORY_NAME=\"Research\" VALID_PERIOD=\"0\"><ITEM ITEM_NAME=\"Lab\">" + Key + "</ITEM><ITEM ITEM_NAME=\"Old\" VISIBLE=\"false\">" + Key + "</ITEM>"
					+ "<ITEM ITEM_NAME=\"Group\" VISIBLE=\"false\"><ITEM ITEM_NAME=\"Bench\">" + Key + "</ITEM></ITEM></CATEGORY></USER></USERS>", new UTF8Encoding(false));
				App app = new App { User = "SYSTEM", Password = "system-pw" };
				app.Run(() =>
				{
					app.Start();
					app.Field<RadioButton>("rdoEnSamePath").Checked = true;
					app.DropOnItem("USERS", xml);
					// The only file in dir besides users.xml is the HCF the drop wrote.
					string hcf = Directory.GetFiles(dir).Single(f => f != xml);
					app.Field<TextBox>("txtUserInfoFile").Text = hcf;
					// The import ends by closing the window and exiting, so StopAtExit halts it at
					// the close and MESSAGE009 can still be checked afterwards.
					StopAtExit(app, () => app.Call("btnImportUserInfo_Click", app.Form, EventArgs.Empty));
				});
				Assert.Contains(CTMessage.MESSAGE009, app.Shown);
				Assert.Null(MainForm.ReadRegisterKey("USER_KEYNAME"));
				App hanako = new App { User = "hanako", Password = "hanako-pw" };
				hanako.Run(() =>
				{
					hanako.Start();
					Assert.Equal(new[] { "Research" }, Tabs(hanako));
					// Null slots in labSet are skipped. Bench and Lab remain, while Old and the
					// Group node do not appear.
					Assert.Equal(new[] { "Bench", "Lab" }, hanako.Field<Label[]>("labSet").Where(l => l != null).Select(l => l.Text)); // invisible items go, their children stay
				});
			}
			finally { Directory.Delete(dir, true); }
		}

		[Fact]
		public void CategoryFileAddsTabsToEveryUserAndAnAddedTabCanBeDeleted()
		{
			string dir = App.NewFolder();
			try
			{
				string file = Path.Combine(dir, "cats.xml");
				File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?><CATEGORIES><CATEGORY CATEGORY_NAME=\"Extra\" VALID_PERIOD=\"0\">"
					+ "<ITEM ITEM_NAME=\"Box\">" + Key + "</ITEM></CATEGORY></CATEGORIES>");
				App app = new App { User = "taro", Password = "taro-pw" };
				app.Run(() =>
				{
					app.Start();
					app.Field<TextBox>("txtNewCaFile").Text = file;
					// Adding the file shows MESSAGE026 and appends Extra after taro's own tabs.
					app.Call("btnAdd_Click", app.Form, EventArgs.Empty);
					Assert.Equal(CTMessage.MESSAGE026, app.Shown.Last());
					Assert.Equal(new[] { "Sales", "Legal", "Extra" }, Tabs(app));
					XmlDocument all = (XmlDocument)app.Call("LoadUserInfo");
					// Every user in the full users document ends with the Extra category, so the
					// category file is added for all users and not just taro.
					Assert.All(all.DocumentElement.ChildNodes.Cast<XmlNode>(), u => Assert.Equal("Extra", u.LastChild.Attributes["CATEGORY_NAME"].Value));

					// A right click on the Extra tab gives the tab control the category context
					// menu.
					ClickTab(app, "Extra", MouseButtons.Right);
					Assert.Same(app.Field<ContextMenu>("cmCategory"), app.Field<TabControl>("tclEncryption").ContextMenu);
					// The tag clearer is started before the delete handler, because that handler
					// shows its box twice.
					AnswerReshownBoxes();
					app.Call("miDeleteCategory_Click", app.Form, EventArgs.Empty);
					Assert.Equal(CTMessage.MESSAGE028 + Environment.NewLine + "(Extra)", app.Shown.Last());
					Assert.Equal(new[] { "Sales", "Legal" }, Tabs(app));
				});
			}
			finally { Directory.Delete(dir, true); }
		}

		[Fact]
		public void CategoryAndKeyFilesBreakingTheRulesAreRefused()
		{
			string dir = App.NewFolder();
			try
			{
				Func<string, string, string> write = (name, xml) => { string f = Path.Combine(dir, name); File.WriteAllText(f, xml); return f; };
				// Files, in the order they are added: one lacking VALID_PERIOD (MESSAGE032), one
				// reusing taro's category Legal (MESSAGE022), then Extra twice, accepted first
				// (MESSAGE026) and refused as a repeat (MESSAGE023). Only each message's first
				// line is compared.
				string noPeriod = write("a.xml", "<CATS><CATEGORY CATEGORY_NAME=\"Extra\"><ITEM ITEM_NAME=\"Box\">" + Key + "</ITEM></CATEGORY></CATS>");
				string legal = write("b.xml", "<CATS><CATEGORY CATEGORY_NAME=\"Legal\" VALID_PERIOD=\"0\"><ITEM ITEM_NAME=\"Box\">" + Key + "</ITEM></CATEGORY></CATS>");
				string extra = write("c.xml", "<CATS><CATEGORY CATEGORY_NAME=\"Extra\" VALID_PERIOD=\"0\"><ITEM ITEM_NAME=\"Box\">" + Key + "</ITEM></CATEGORY></CATS>");
				string users = write("users.xml", "<USERS><USER USER_NAME=\"hanako\" PASSWORD=\"p\"><CATEGORY CATEGORY_NAME=\"Extra\" VALID_PERIOD=\"0\"><ITEM ITEM_NAME=\"Box\">" + Key + "</ITEM></CATEGORY></USER></USERS>");
				App app = new App { User = "taro", Password = "taro-pw" };
				app.Run(() =>
				{
					app.Start();
					foreach (string file in new[] { noPeriod, legal, extra, extra })
					{
						app.Field<TextBox>("txtNewCaFile").Text = file;
						app.Call("btnAdd_Click", app.Form, EventArgs.Empty);
					}
					Assert.Equal(new[] { CTMessage.MESSAGE032, CTMessage.MESSAGE022, CTMessage.MESSAGE026, CTMessage.MESSAGE023 },
						app.Shown.Select(m => m.Split('\n')[0]));
					app.Field<RadioButton>("rdoEnSamePath").Checked = true;
					app.DropOnItem("Quotes", users); // a key file must be made with SYSTEM's key
					ChangeUser(app, "SYSTEM", "system-pw");
					// The HCF made by taro from Quotes is renamed taro.HCF, so it is not confused
					// with users_xml.HCF, which SYSTEM's drop writes next.
					File.Move(Directory.GetFiles(dir, "*.HCF").Single(), Path.Combine(dir, "taro.HCF"));
					app.DropOnItem("USERS", users);
					foreach (string file in new[] { "taro.HCF", "users_xml.HCF" })
					{
						app.Field<TextBox>("txtUserInfoFile").Text = Path.Combine(dir, file);
						app.Call("btnImportUserInfo_Click", app.Form, EventArgs.Empty);
						// taro's file is refused with MESSAGE008 and SYSTEM's file with
						// MESSAGE024.
						Assert.Equal(file == "taro.HCF" ? CTMessage.MESSAGE008 : CTMessage.MESSAGE024, app.Shown.Last().Split('\n')[0]);
					}
					// After both refusals no imported user info is stored in the registry.
					Assert.Null(app.Form.ReadRegisterKeyBytes("IMPORT_USER_INFO"));
				});
			}
			finally { Directory.Delete(dir, true); }
		}

		[Fact]
		public void PlainTextExtensionsAreSavedAndReadAtTheNextStart()
		{
			App app = new App();
			app.Run(() =>
			{
				app.Start();
				// The dialog driver is set up before the click that opens the modal dialog,
				// because the click does not return until the dialog closes.
				OnDialog<PlainTextSetting>(f =>
				{
					App.Get<TextBox>(f, "textBox1").Text = "CSV";
					App.Get<Button>(f, "btnAdd").PerformClick();
					App.Get<Button>(f, "btnOK").PerformClick();
				});
				app.Call("btnPlainText_Click", app.Form, EventArgs.Empty);
			});
			App again = new App();
			again.Run(() =>
			{
				again.Start();
				// "CSV" comes back as ".csv", after the default ".txt".
				Assert.Equal(new[] { ".txt", ".csv" }, again.Field<ArrayList>("plainTextType").Cast<string>());
			});
		}

		[Fact]
		public void EditableItemKeySettingsAreKeptAndItsDisplayNameShownAfterTheRestart()
		{
			App app = new App { User = "taro", Password = "taro-pw" };
			app.Run(() =>
			{
				app.Start();
				// A right click on Quotes enables the key-settings menu item, which is then opened
				// with its handler.
				app.RightClick("Quotes");
				Assert.True(app.Field<MenuItem>("miExeEdit").Enabled);
				OnDialog<ExeEncryptionKeyForm>(f =>
				{
					App.Get<RadioButton>(f, "rdbEnKeyInput").Checked = true;
					App.Get<TextBox>(f, "txtEnKey").Text = "fixed-key";
					App.Get<RadioButton>(f, "rdbExeIdInput").Checked = true;
					App.Get<TextBox>(f, "txtExeId").Text = "Q1";
					App.Get<TextBox>(f, "txtItemName").Text = "MyQuotes";
					App.Get<Button>(f, "button1").PerformClick();
				});
				app.Call("miExeEdit_Click", app.Form, EventArgs.Empty);
			});
			App again = new App();
			again.Run(() =>
			{
				again.Start();
				NodeInfo node = again.Field<Hashtable>("allNodes").Values.Cast<NodeInfo>().Single(n => n.ItemName == "Quotes");
				// Choosing typed input stores "2" as both the key type and the id type, together
				// with the typed values.
				Assert.Equal(new[] { "2", "fixed-key", "2", "Q1" }, new[] { node.EncryptionKeyType, node.ExeEncryptionKey, node.EncrypedExeFileId, node.EncrypedExeFileIdValue });
				Assert.Contains(again.Field<Label[]>("labSet"), l => l != null && l.Text == "MyQuotes");
			});
		}

		[Fact]
		public void TabDraggedToAnotherPlaceKeepsItsPlaceAfterTheRestart()
		{
			App app = new App { User = "taro", Password = "taro-pw" };
			app.Run(() =>
			{
				app.Start();
				app.ShowWindow();
				DraggableTabControl tabs = app.Field<DraggableTabControl>("tclEncryption");
				ClickTab(app, "Sales", MouseButtons.Left);
				System.Drawing.Point over = tabs.PointToScreen(Center(tabs.GetTabRect(1)));
				// The drag carries tab page 0 (Sales) and points at the centre of tab 1, in screen
				// coordinates.
				DragEventArgs drag = new DragEventArgs(new DataObject(tabs.TabPages[0]), 0, over.X, over.Y, DragDropEffects.All, DragDropEffects.Move);
				// The protected drag handlers are called through reflection, since no real mouse
				// drag happens in the test.
				Protected(tabs, "OnDragOver", drag);
				Protected(tabs, "OnDragDrop", drag);
				Assert.Equal(new[] { "Legal", "Sales" }, Tabs(app));
			});
			App again = new App();
			again.Run(() =>
			{
				again.Start();
				Assert.Equal(new[] { "Legal", "Sales" }, Tabs(again));
			});
		}

		[Fact]
		public void OutputTypeAndTabAreKeptPerCategoryAndUserOverSwitchesAndARestart()
		{
			App app = new App { User = "taro", Password = "taro-pw" };
			app.Run(() =>
			{
				app.Start();
				app.ShowWindow();
				TabControl tabs = app.Field<TabControl>("tclEncryption");
				// EXE is chosen on Legal (index 1). Sales shows HCF, and Legal shows EXE again
				// when selected.
				tabs.SelectedIndex = 1;
				app.Field<RadioButton>("rdoOutExe").PerformClick();
				tabs.SelectedIndex = 0;
				Assert.True(app.Field<RadioButton>("rdoOutHcf").Checked);
				tabs.SelectedIndex = 1;
				Assert.True(app.Field<RadioButton>("rdoOutExe").Checked);

				// guest starts with HCF. ZIP is then chosen on guest's second tab, Notes.
				ChangeUser(app, "guest", "guest");
				Assert.True(app.Field<RadioButton>("rdoOutHcf").Checked);
				tabs.SelectedIndex = 1;
				app.Field<RadioButton>("rdoOutZip").PerformClick(); // shown only with DotNetZip.dll beside the exe (not the test host): checked as stored
				// Switching back to taro restores both the selected tab, Legal, and its EXE
				// choice.
				ChangeUser(app, "taro", "taro-pw");
				Assert.Equal("Legal", tabs.SelectedTab.Text);
				Assert.True(app.Field<RadioButton>("rdoOutExe").Checked);
				app.Form.Close();
			});
			App again = new App();
			again.Run(() =>
			{
				again.Start();
				Assert.Equal("Legal", again.Field<TabControl>("tclEncryption").SelectedTab.Text);
				Assert.True(again.Field<RadioButton>("rdoOutExe").Checked);
				// guest's ZIP choice for Notes is stored as "2", read here without logging guest
				// in.
				Assert.Equal("2", again.Call("GetOutputType", "guest", "Notes"));
			});
		}

		private static string[] Tabs(App app)
		{
			return app.Field<TabControl>("tclEncryption").TabPages.Cast<TabPage>().Select(p => p.Text).ToArray();
		}

		private static void ChangeUser(App app, string user, string password)
		{
			app.Field<TextBox>("txtUser").Text = user;
			app.Field<TextBox>("txtPasswd").Text = password;
			app.Call("btnChangeUser_Click", app.Form, EventArgs.Empty);
		}

		/// <summary>Presses the mouse on a category tab, as the tab control's MouseDown reports it.</summary>
		private static void ClickTab(App app, string name, MouseButtons button)
		{
			TabControl tabs = app.Field<TabControl>("tclEncryption");
			// The tab is found by its text in the current order, so a drag moved earlier changes
			// the index it uses.
			int i = Array.IndexOf(Tabs(app), name);
			System.Drawing.Point p = Center(tabs.GetTabRect(i));
			app.Call("tclEncryption_MouseDown", tabs, new MouseEventArgs(button, 1, p.X, p.Y, 0));
		}

		private static System.Drawing.Point Center(System.Drawing.Rectangle r)
		{
			// Integer halves: a rectangle at X 10 with width 61 gives a centre X of 40.
			return new System.Drawing.Point(r.X + r.Width / 2, r.Y + r.Height / 2);
		}

		private static void Protected(object o, string method, params object[] args)
		{
			// Only non-public instance methods are found, by name alone.
			o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
		}

		/// <summary>Drives the next dialog of that type once it shows (App does not answer it).</summary>
		private static void OnDialog<T>(Action<T> drive) where T : Form
		{
			// The timer keeps looking for the first visible dialog of type T every 100 ms.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				T f = Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible);
				if (f == null) return;
				// The timer is disposed before drive runs, so each call drives exactly one dialog
				// once.
				timer.Dispose();
				drive(f);
			};
			timer.Start();
		}

		/// <summary>
		/// miDeleteCategory_Click shows one CTMessageBox2 twice; App tags it answered at the first
		/// show, so this clears the tag of a box that is still (again) up a few ticks later.
		/// </summary>
		private static void AnswerReshownBoxes()
		{
			Dictionary<Form, int> ticks = new Dictionary<Form, int>();
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 250 };
			timer.Tick += (s, e) =>
			{
				foreach (Form f in Application.OpenForms.OfType<CTMessageBox2>().Where(x => x.Visible && x.Tag as string == "answered").ToList())
				{
					int n;
					// Counts ticks per box; a missing entry starts at 0.
					ticks.TryGetValue(f, out n);
					ticks[f] = ++n;
					// A box seen answered and still visible on two ticks, about 500 ms, gets its
					// tag cleared so App answers it again.
					if (n >= 2) { f.Tag = null; ticks.Remove(f); }
				}
			};
			timer.Start();
		}

		/// <summary>
		/// Runs an action that ends in this.Close() and Environment.Exit(0), and stops it at the
		/// Close so that the test host lives on: the window's Closing throws, Mono hands that to
		/// Application.ThreadException, which throws it on out of Close() into the action's own
		/// catch (which shows MESSAGE008).
		/// </summary>
		private static void StopAtExit(App app, Action action)
		{
			// Any UI-thread exception during the action comes back out as an
			// OperationCanceledException wrapping it.
			ThreadExceptionEventHandler rethrow = (s, e) => { throw new OperationCanceledException("stopped at exit", e.Exception); };
			Application.ThreadException += rethrow;
			// Throwing from Closing stops the window from closing, and with it the exit call that
			// follows.
			app.Form.Closing += (s, e) => { throw new OperationCanceledException("closing"); };
			// Only the ThreadException handler is removed in finally; the Closing handler stays on
			// the form.
			try { action(); }
			finally { Application.ThreadException -= rethrow; }
		}
	}
}
