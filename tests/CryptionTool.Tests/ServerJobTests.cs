/*
 * Key-file update, authorisation and audit against the stand-in server (stubs/StandInServer), run as its own process on a
 * free loopback port; authorisation is asked before encryption and decryption.
 * The key file the server hands out is made by the program itself (SYSTEM, HCF, dropped on USERS).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace CryptionTool.Tests
{
	/// <summary>
	/// The fixture builds the key-file bytes once for the whole class, because building them means
	/// running the program as SYSTEM. Every test then gets the same Hcf bytes and only copies them
	/// into a server folder.
	/// </summary>
	public class ServerJobTests : IClassFixture<ServerJobTests.KeyFile>
	{
		/// <summary>
		/// The server process is started with this id and password. AnswerLogins types them into
		/// each AuthorizationForm, and SaveUpdateUrlAndId stores them encrypted, as an earlier
		/// update would.
		/// </summary>
		const string Id = "cryptadm", Pw = "secret";
		readonly KeyFile keyFile;

		public ServerJobTests(KeyFile keyFile)
		{
			this.keyFile = keyFile;
			// Each test starts from an empty registry, so no saved URL, id or user setting from
			// another test or from the fixture carries over.
			App.ClearRegistry();
		}

		/// <summary>The served users XML (formats.md §3) as an HCF under SYSTEM's KEYFILE/USERS key.</summary>
		public sealed class KeyFile
		{
			/// <summary>
			/// The file holds one user, hana, with the category Books and the item Ledger, whose
			/// key k-ledger runs from 20200101 to 20991231. KansaStatus="ON" is the attribute the
			/// audit test depends on after an update.
			/// </summary>
			public const string Xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<USERS KansaStatus=\"ON\">\n"
				+ " <USER USER_NAME=\"hana\" PASSWORD=\"hana-pw\">\n  <CATEGORY CATEGORY_NAME=\"Books\" VALID_PERIOD=\"0\">\n"
				+ "   <ITEM ITEM_NAME=\"Ledger\"><KEY_INFO><KEY_START_DATE>20200101</KEY_START_DATE><KEY_END_DATE>20991231</KEY_END_DATE>"
				+ "<ENCRYPTION_KEY>k-ledger</ENCRYPTION_KEY></KEY_INFO></ITEM>\n  </CATEGORY>\n </USER>\n</USERS>\n";
			public readonly byte[] Hcf;

			public KeyFile()
			{
				// The registry is cleared both before the SYSTEM run and in finally, so that run
				// neither sees nor leaves settings for the tests.
				App.ClearRegistry();
				string dir = App.NewFolder();
				try
				{
					string xml = Path.Combine(dir, "users.xml");
					// The file is written as UTF-8 without a byte-order mark, which matches its
					// own encoding declaration.
					File.WriteAllText(xml, Xml, new UTF8Encoding(false));
					App app = new App { User = "SYSTEM", Password = "system-pw" };
					app.Run(() =>
					{
						app.Start();
						// With rdoEnSamePath the HCF is written beside users.xml in dir. Single
						// then fails if the drop wrote no HCF or more than one.
						app.Field<RadioButton>("rdoEnSamePath").Checked = true;
						app.DropOnItem("USERS", xml);
					});
					Hcf = File.ReadAllBytes(Directory.GetFiles(dir, "*.HCF").Single());
				}
				finally
				{
					// The folder is removed even if the run throws; by then the bytes, if any, are
					// already held in Hcf.
					Directory.Delete(dir, true);
					App.ClearRegistry();
				}
			}
		}

		[Fact]
		public void UpdateAsksTheIdOnce_BringsTheServedUsers_AndThenHasNothingNew()
		{
			using (Server server = new Server(keyFile))
			{
				App app = new App { User = "taro", Password = "taro-pw" };
				List<string> asked = new List<string>();
				app.Run(() =>
				{
					app.Start();
					// The timer has to be set up inside Run, on the program's thread, and before
					// the first Update, so that it is ticking when the login form shows.
					AnswerLogins(app, asked);
					Update(app, server.Url);
					// After the update the tab list holds only Books, the one category of the
					// served file.
					Assert.Equal(new[] { "Books" }, app.Field<TabControl>("tclEncryption").TabPages.Cast<TabPage>().Select(p => p.Text));
					Assert.Contains(CTMessage.MESSAGE031, app.Shown); // id/password saved
					Assert.Contains(CTMessage.MESSAGE021, app.Shown);
					Assert.True(app.Field<Button>("btnDelAuthUid").Enabled);

					// Clearing Shown lets the second update's MESSAGE019 be checked on its own.
					app.Shown.Clear();
					Update(app, server.Url);                            // saved id, same name and version
					Assert.Contains(CTMessage.MESSAGE019, app.Shown);
				});
				// asked gains one window title per login form answered. Exactly one entry means
				// the second update used the id saved by the first.
				Assert.Single(asked);
			}
		}

		[Fact]
		public void AuthorisedItemEncryptsOnlyWhenAllowed_AndItsFileDecryptsOnlyWhenAllowed()
		{
			using (Server server = new Server(keyFile))
			{
				// Saving the URL and id first makes the program act as though an update had
				// already happened; this test never calls AnswerLogins.
				SaveUpdateUrlAndId(server.Url);
				MainForm.WriteRegisterKey("OPEN_CHK", false);           // no "open the results" (a Windows shell call)
				string dir = App.NewFolder();
				try
				{
					string a = Write(dir, "a.txt"), b = Write(dir, "b.txt");
					App app = new App { User = "taro", Password = "taro-pw" };
					app.Run(() =>
					{
						app.Start();
						app.Field<RadioButton>("rdoEnSamePath").Checked = true;
						app.Field<RadioButton>("rdoSamePath").Checked = true;

						// Allow replaces the whole rule file on each call. With this rule the drop
						// encrypts, but decrypting the result is refused with a message starting
						// with MESSAGE221, and a.txt stays absent.
						server.Allow("taro\tLegal\tContracts\t02");      // before encryption only
						app.DropOnItem("Contracts", a);
						string hcf = Directory.GetFiles(dir, "a*.HCF").Single();
						// Deleting the original means that a.txt existing afterwards can only come
						// from decryption.
						File.Delete(a);
						app.Decrypt(hcf);
						Assert.Contains(app.Shown, m => m.StartsWith(CTMessage.MESSAGE221));
						Assert.False(File.Exists(a));

						// A rule naming a different item refuses the encryption: MESSAGE115 is
						// shown and no HCF is written for b.
						server.Allow("taro\tLegal\tOther");
						app.DropOnItem("Contracts", b);
						Assert.Contains(CTMessage.MESSAGE115, app.Shown);
						Assert.Empty(Directory.GetFiles(dir, "b*.HCF"));

						// This three-field rule, with no trailing field, lets the earlier HCF
						// decrypt back to its text.
						server.Allow("taro\tLegal\tContracts");
						app.Decrypt(hcf);
						Assert.Equal("text a.txt", File.ReadAllText(a));
					});
				}
				finally { Directory.Delete(dir, true); }
			}
		}

		[Fact]
		public void AuditRecordsEachOutput_AndWithoutTheServerTheOutputsAreRemoved()
		{
			string dir = App.NewFolder();
			try
			{
				string a = Write(dir, "a.txt"), b = Write(dir, "b.txt");
				App app = new App { User = "taro", Password = "taro-pw" };
				List<string> asked = new List<string>();
				using (Server server = new Server(keyFile))
				{
					app.Run(() =>
					{
						app.Start();
						AnswerLogins(app, asked);
						Update(app, server.Url);                        // KansaStatus="ON" comes with the served file
						// After the update the test logs back in as the local user taro and sets
						// the audit URL with btnSet before encrypting.
						app.Field<TextBox>("txtUser").Text = "taro";     // back to a local user
						app.Field<TextBox>("txtPasswd").Text = "taro-pw";
						app.Call("btnChangeUser_Click", app.Form, EventArgs.Empty);
						app.Field<ComboBox>("cboCansaUrl").Text = server.Url;
						app.Call("btnSet_Click", app.Form, EventArgs.Empty);
						app.Field<RadioButton>("rdoEnSamePath").Checked = true;

						app.DropOnItem("Quotes", a);
						string hcf = Directory.GetFiles(dir, "a*.HCF").Single();
						// One drop must add exactly one line to the server's audit log.
						string[] log = File.ReadAllLines(Path.Combine(server.Folder, "audit.log"));
						Assert.Single(log);
						string[] record = log[0].Split('\t');           // received, MD5, name, length, user, created, key
						// The expected MD5 is the Base64 hash of the written HCF's bytes. Field 0,
						// the received time, is skipped when comparing fields 1 to 4.
						string md5 = Convert.ToBase64String(System.Security.Cryptography.MD5.Create().ComputeHash(File.ReadAllBytes(hcf)));
						Assert.Equal(new[] { md5, Path.GetFileName(hcf), new FileInfo(hcf).Length.ToString(), "taro" }, record.Skip(1).Take(4));
						// The key field holds k-quotes encrypted with the same TripleDES key as
						// Des().
						Assert.Equal(Des().EncryptText("k-quotes"), record[6]);

						// Killing the server mid-run removes its folder too. The second Dispose at
						// the end of using then finds the process exited and the folder gone, so
						// it does nothing.
						server.Dispose();
						app.Shown.Clear();
						// With rdoEnDelete a successful output would remove the original, so b
						// surviving and no HCF existing show the failed audit stopped the job.
						app.Field<RadioButton>("rdoEnDelete").Checked = true;
						app.DropOnItem("Quotes", b);
						Assert.Empty(Directory.GetFiles(dir, "b*.HCF"));
						Assert.True(File.Exists(b));                    // the audit failed: the original stays
						Assert.Contains("監査用サーバに接続できません。", app.Shown);
					});
				}
				Assert.Equal(2, asked.Count);                           // update, then the first audit
			}
			finally { Directory.Delete(dir, true); }
		}

		[Fact]
		public void AutomaticUpdateAtStartUsesTheSavedUrlAndId_UntilTheIdIsForgotten()
		{
			using (Server server = new Server(keyFile))
			{
				SaveUpdateUrlAndId(server.Url);
				App first = new App { User = "taro", Password = "taro-pw" };
				first.Run(() =>
				{
					first.Start();
					// The CheckState set here is what the second start reads back as the
					// automatic-update setting.
					first.Field<CheckBox>("chkAutoUpdateState").CheckState = CheckState.Checked; // as a click does (Mono: Checked raises no CheckStateChanged)
				});

				App second = new App();
				List<string> asked = new List<string>();
				second.Run(() =>
				{
					second.Start();                                     // update with the saved URL and id, no prompt
					// Finding hana in allUsersXmlDoc shows the served users arrived at start
					// without any login form.
					Assert.NotNull(second.Field<XmlDocument>("allUsersXmlDoc").SelectSingleNode("/*/*[@USER_NAME='hana']"));
					Assert.StartsWith(DateTime.Now.ToString("yyyy/MM/dd"), MainForm.ReadRegisterKey("LAST_UPDATE_TIME"));

					AnswerLogins(second, asked);
					// Forgetting the saved id makes the next Update show the login form, which is
					// the single entry in asked.
					second.Call("btnDelAuthUid_Click", second.Form, EventArgs.Empty);
					Update(second, server.Url);                         // the id is asked again
					Assert.Contains(CTMessage.MESSAGE019, second.Shown); // the auto update kept the served name/version
				});
				Assert.Single(asked);
			}
		}

		// ---- helpers ----

		static void Update(App app, string url)
		{
			// The URL is typed into the combo box and the click handler is called directly, with
			// the main form as sender.
			app.Field<ComboBox>("cboUrl").Text = url;
			app.Call("btnUpdate_Click", app.Form, EventArgs.Empty);
		}

		/// <summary>Stores the update URL and server id/password as an earlier update leaves them.</summary>
		static void SaveUpdateUrlAndId(string url)
		{
			MainForm.WriteRegisterKey("HISTORY_URL", url);
			// The id and password are stored TripleDES-encrypted with the program's XML key, the
			// same form the program is expected to read back.
			MainForm.WriteRegisterKey("UPDATE_UID", Des().EncryptText(Id));
			MainForm.WriteRegisterKey("UPDATE_PWD", Des().EncryptText(Pw));
		}

		static CryptionData Des()
		{
			return new CryptionData(CryptionData.ServiceProviderEnum.TripleDES, Constants.XML_CRYPTION_KEY);
		}

		/// <summary>Answers every AuthorizationForm with Id/Pw until the window goes (call on the program's thread).</summary>
		static void AnswerLogins(App app, List<string> asked)
		{
			// A Windows Forms timer ticks on the UI thread, so it keeps running while a modal
			// AuthorizationForm is pumping messages.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				// ToList takes a copy, because clicking OK can close the form and so change
				// OpenForms while the loop runs.
				foreach (AuthorizationForm f in Application.OpenForms.OfType<AuthorizationForm>().ToList())
				{
					// The "login" tag marks a form already answered, so a form still visible on a
					// later tick is neither answered nor counted twice.
					if (!f.Visible || f.Tag as string == "login") continue;
					f.Tag = "login";
					asked.Add(f.Text);
					App.Get<TextBox>(f, "txtUserId").Text = Id;
					App.Get<TextBox>(f, "txtPasswd").Text = Pw;
					App.Get<Button>(f, "btnOK").PerformClick();
				}
			};
			timer.Start();
			// The timer lives until the main window is disposed.
			app.Form.Disposed += (s, e) => timer.Dispose();
		}

		static string Write(string dir, string name)
		{
			string path = Path.Combine(dir, name);
			// Each file holds "text " plus its name; the decryption test compares against exactly
			// that.
			File.WriteAllText(path, "text " + name);
			return path;
		}

		/// <summary>The stand-in server as its own process, with a folder of its own.</summary>
		sealed class Server : IDisposable
		{
			public readonly string Folder = App.NewFolder(), Url;
			readonly Process process;

			public Server(KeyFile keyFile)
			{
				try
				{
					File.WriteAllBytes(Path.Combine(Folder, "keyfile.hcf"), keyFile.Hcf);
					File.WriteAllText(Path.Combine(Folder, "keyfile.txt"), "name=users\nversion=1.0\nuser=hana\n");
					// Binding to port 0 lets the system pick a free loopback port. The listener is
					// then stopped so the server process can bind the same port.
					TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
					probe.Start();
					int port = ((IPEndPoint)probe.LocalEndpoint).Port;
					probe.Stop();
					Url = "http://127.0.0.1:" + port + "/";
					ManualResetEventSlim up = new ManualResetEventSlim();
					// The server executable is run under mono, with the port, folder, id and
					// password as arguments; the folder path and executable path are quoted.
					Process p = new Process { StartInfo = new ProcessStartInfo("mono", "\"" + Exe() + "\" " + port + " \"" + Folder + "\" " + Id + " " + Pw)
						{ UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true } };
					// A "listening" line on standard output signals that the server is ready. That
					// event fires only after BeginOutputReadLine, and standard error is read too
					// so its pipe does not fill.
					p.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("listening")) up.Set(); };
					p.Start();
					process = p;
					process.BeginOutputReadLine();
					process.BeginErrorReadLine();
					// If no ready line arrives within 30 seconds, the catch below disposes and
					// rethrows.
					if (!up.Wait(TimeSpan.FromSeconds(30))) throw new TimeoutException("the stand-in server did not start");
				}
				catch
				{
					// Dispose copes with a process that never started: it only skips the kill and
					// still deletes the folder.
					Dispose();
					throw;
				}
			}

			public void Allow(params string[] rules)
			{
				// The whole allow.txt is overwritten, so an empty call leaves an empty file.
				File.WriteAllLines(Path.Combine(Folder, "allow.txt"), rules);
			}

			static string Exe()
			{
				// The search walks up from the test's base directory to the first ancestor that
				// has stubs/StandInServer/bin.
				for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
				{
					string bin = Path.Combine(d.FullName, "stubs", "StandInServer", "bin");
					if (Directory.Exists(bin))
						return Directory.GetFiles(bin, "StandInServer.exe", SearchOption.AllDirectories).OrderBy(File.GetLastWriteTimeUtc).Last();
				}
				throw new FileNotFoundException("StandInServer.exe");
			}

			public void Dispose()
			{
				if (process != null && !process.HasExited)
				{
					// The code waits up to 10 seconds after the kill, so the process can let go of
					// its folder's files before the delete.
					process.Kill();
					process.WaitForExit(10000);
				}
				if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
			}
		}
	}
}
