/*
 * Start, login and machine-bound registration, through the main window as Program.Main creates it.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CryptionTool.Tests
{
	public class StartTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test starts with no stored
		/// registration and the first Start has to ask for a login.
		/// </summary>
		public StartTests() { App.ClearRegistry(); }

		[Fact]
		public void FirstStartLogsInAndBuildsOneTabPerCategoryWithItsPanels()
		{
			App app = new App { User = "taro", Password = "taro-pw" };
			app.Run(() =>
			{
				app.Start();
				Assert.Single(app.LoginsAsked);
				TabControl tabs = app.Field<TabControl>("tclEncryption");
				Assert.Equal(new[] { "Sales", "Legal" }, tabs.TabPages.Cast<TabPage>().Select(p => p.Text));
				string[] items = app.Field<Label[]>("labSet").Where(l => l != null).Select(l => l.Text).ToArray();
				Assert.Contains("Quotes", items);
				Assert.Contains("Drafts", items);
				Assert.Contains("Contracts", items);
				Assert.Contains(items, i => i.StartsWith("Outbound") && i.Contains("(自己復号不可)"));
				Assert.Equal(FormWindowState.Minimized, app.Form.WindowState); // down to the tray
			});
		}

		[Fact]
		public void WrongPasswordIsRefused()
		{
			App app = new App { User = "taro", Password = "wrong" };
			app.Run(() =>
			{
				app.Form = new MainForm(null);
				// AuthenticateUser is given the user table that the form's own loaders produce, so
				// the test checks the password against the same data that Start would use.
				Hashtable users = (Hashtable)app.Call("GetAllUsers", app.Call("LoadUserInfo"));
				// The form is built directly and Start is never run, so machineCode is filled in
				// here before AuthenticateUser is called.
				app.Form.GetType().GetField("machineCode", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
					.SetValue(app.Form, app.Call("GetMachineCode"));
				// The array is kept so that the flag AuthenticateUser writes to its second
				// parameter can be read back from args[1].
				object[] args = { users, false };
				Assert.Null(app.Call("AuthenticateUser", args));
				Assert.True((bool)args[1]); // Load shows MESSAGE007 and ends the process on it
			});
		}

		[Fact]
		public void SecondStartOnTheSameMachineSkipsLoginAndAnotherMachineForcesIt()
		{
			App first = new App();
			first.Run(() => first.Start());
			Assert.Single(first.LoginsAsked);

			// The registry is not cleared between these runs, so the second start sees the
			// registration left by the first and asks for no login.
			App second = new App();
			second.Run(() => second.Start());
			Assert.Empty(second.LoginsAsked);

			CryptionData data = new CryptionData(CryptionData.ServiceProviderEnum.TripleDES, Constants.XML_CRYPTION_KEY);
			// The entry is encrypted with the same TripleDES key but names another machine, so the
			// machine check fails and the third start asks for a login again.
			MainForm.WriteRegisterKey("USER_KEYNAME", data.EncryptText("guest" + Environment.NewLine + "OTHER-CPU" + Environment.NewLine + "OTHER-DISK"));
			App third = new App();
			third.Run(() => third.Start());
			Assert.Single(third.LoginsAsked);
		}

		[Fact]
		public void TrayIconShowsTheWindowAndTrayMenuExitEndsIt()
		{
			App app = new App();
			app.Run(() =>
			{
				app.Start();
				NotifyIcon icon = app.Field<NotifyIcon>("notifyIcon");
				Assert.True(icon.Visible);
				Assert.Same(app.Field<ContextMenuStrip>("trayMenu"), icon.ContextMenuStrip);
				// The handler is called directly because the test makes no real double-click.
				app.Call("notifyIcon_DoubleClick", icon, EventArgs.Empty);
				Assert.True(app.Form.Visible);
				Assert.Equal(FormWindowState.Normal, app.Form.WindowState);
				app.Field<ToolStripMenuItem>("trayMenuItem2").PerformClick();
				Assert.True(app.Form.IsDisposed);
			});
		}
	}
}
