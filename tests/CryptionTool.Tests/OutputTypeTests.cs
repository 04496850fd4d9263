/*
 * EXE and ZIP output, chosen with the category's output radio button as a user does,
 * or with /o on the command line. The keys come from KeyModifyForm, which App answers with
 * OK: the key it offers is the stored next key of the item (NEXT_ENCRYPT_KEY_<category>_<item>),
 * so the key a run uses is read from the registry after the run before it.
 * The restart of the per-category choice is in SettingsJobTests.OutputTypeIsKeptPerCategoryOverTabSwitchesAndARestart.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace CryptionTool.Tests
{
	public class OutputTypeTests : IDisposable
	{
		private readonly string dir = App.NewFolder();

		public OutputTypeTests()
		{
			App.ClearRegistry();
			MainForm.WriteRegisterKey("OPEN_CHK", false); // the decryption summary opens nothing
		}

		public void Dispose() { Directory.Delete(dir, true); }

		[Fact]
		public void ExeIsTheStubKeysBodyAndTrailer_AndTheNextRunIsEncryptedWithTheKeptNextKey()
		{
			App app = new App();
			string nextKey = null;
			app.Run(() =>
			{
				app.Start();
				Choose(app, "rdoOutExe");
				app.DropOnItem("Shared", Write("a.txt", 5000));
				Exe first = new Exe(Path.Combine(dir, "a_txt.EXE"));
				Assert.Equal("guest", Plain(first.User));
				nextKey = Plain(first.NextKey);
				Assert.Equal(nextKey, StoredNextKey());

				app.DropOnItem("Shared", Write("b.txt", 100));
				Exe second = new Exe(Path.Combine(dir, "b_txt.EXE"));
				Assert.Contains("b.txt", second.Inner(nextKey)); // the key KeyModifyForm offered = the kept one
				Assert.NotEqual(nextKey, StoredNextKey());
			});
		}

		[Fact]
		public void ZipIsLockedWithTheKeyOfKeyModifyForm_NotTheItemKey_AndDecryptsWithThatKeyTyped()
		{
			App app = new App();
			app.Run(() =>
			{
				app.Start();
				Choose(app, "rdoOutZip"); // shown only with DotNetZip.dll beside the exe: not so beside the test host
				app.DropOnItem("Shared", Write("a.txt", 10));
				string key = StoredNextKey();
				string b = Write("b.txt", 9000);
				byte[] original = File.ReadAllBytes(b);
				app.DropOnItem("Shared", b);
				string zip = Path.Combine(dir, "b_txt.ZIP");
				Assert.Equal(original, Unzip(zip, key));
				Assert.Throws<Ionic.Zip.BadPasswordException>(() => Unzip(zip, "k-shared"));

				File.Delete(b);
				app.TypedKey = key; // guest has no fixed (type 2) keys to try first
				app.Decrypt(zip);
				Assert.Contains("EncryptionKeyInputForm", app.Shown);
				Assert.Equal(original, File.ReadAllBytes(b));
			});
		}

		[Fact]
		public void ZipWhoseLaterEntryCannotBeOpenedKeepsTheFileItsFirstEntryOverwrote()
		{
			string a = Write("a.txt", 300), zip = Path.Combine(dir, "two.zip");
			using (Ionic.Zip.ZipFile z = new Ionic.Zip.ZipFile())
			{
				z.AddEntry("a.txt", new byte[] { 1, 2, 3 });
				z.Password = "pw"; // only for the entries added after this
				z.AddEntry("b.txt", new byte[] { 4, 5, 6 });
				z.Save(zip);
			}
			App app = new App(); // overwrites a.txt when asked, and cancels the key prompt
			app.Run(() =>
			{
				app.Start();
				app.Decrypt(zip);
				Assert.Contains("EncryptionKeyInputForm", app.Shown);
			});
			Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(a));
		}

		[Fact]
		public void CommandLineOutputTypeWritesExeAndZipWhateverTheCategoryRadioSays()
		{
			string a = Write("a.txt", 5000), c = Write("c.txt", 300);
			App exe = new App();
			exe.Run(() =>
			{
				exe.Start("/c", "Public", "/i", "Shared", "/o", "EXE", "/s", dir, a);
				Assert.True(exe.Field<RadioButton>("rdoOutHcf").Checked);
			});
			Exe written = new Exe(Path.Combine(dir, "a_txt.EXE"));
			Assert.Equal("guest", Plain(written.User));
			Assert.Equal(StoredNextKey(), Plain(written.NextKey));

			string key = StoredNextKey();
			App zip = new App();
			zip.Run(() => zip.Start("/c", "Public", "/i", "Shared", "/o", "ZIP", "/s", dir, c));
			Assert.Equal(File.ReadAllBytes(c), Unzip(Path.Combine(dir, "c_txt.ZIP"), key));
		}

		// ---- helpers ----

		/// <summary>Shows the window from the tray (menu 表示) and clicks an output radio button for the selected category.</summary>
		private static void Choose(App app, string radio)
		{
			app.ShowWindow();
			app.Field<RadioButton>("rdoEnSamePath").Checked = true;
			app.Field<RadioButton>(radio).PerformClick();
			Assert.True(app.Field<RadioButton>(radio).Checked);
		}

		private string Write(string name, int size)
		{
			string path = Path.Combine(dir, name);
			byte[] data = new byte[size];
			new Random(size).NextBytes(data);
			File.WriteAllBytes(path, data);
			return path;
		}

		/// <summary>A TripleDES text of the program's own data (formats.md T_K).</summary>
		private static string Plain(string text)
		{
			return new CryptionData(CryptionData.ServiceProviderEnum.TripleDES, Constants.XML_CRYPTION_KEY).DecryptText(text);
		}

		private static string StoredNextKey()
		{
			return Plain(MainForm.ReadRegisterKey("NEXT_ENCRYPT_KEY_Public_Shared"));
		}

		private static byte[] Unzip(string zip, string password)
		{
			using (Ionic.Zip.ZipFile z = Ionic.Zip.ZipFile.Read(zip))
			using (MemoryStream ms = new MemoryStream())
			{
				z.Entries.Single(e => !e.IsDirectory).ExtractWithPassword(ms, password);
				return ms.ToArray();
			}
		}

		/// <summary>An EXE output: stub | next key (100) | user (100) | body | body length (10).</summary>
		private sealed class Exe
		{
			public readonly string NextKey, User;
			private readonly byte[] body;

			public Exe(string path)
			{
				byte[] stub;
				using (Stream s = typeof(MainForm).Assembly.GetManifestResourceStream("CryptionTool.SelfDecryptViewer.EXE"))
				using (MemoryStream ms = new MemoryStream()) { s.CopyTo(ms); stub = ms.ToArray(); }
				byte[] exe = File.ReadAllBytes(path);
				Assert.Equal(stub, exe.Take(stub.Length));
				NextKey = Encoding.Default.GetString(exe, stub.Length, 100).Trim();
				User = Encoding.Default.GetString(exe, stub.Length + 100, 100).Trim();
				body = exe.Skip(stub.Length + 200).Take(exe.Length - stub.Length - 210).ToArray();
				Assert.Equal(body.Length.ToString(), Encoding.Default.GetString(exe, exe.Length - 10, 10).Trim());
				Assert.Equal("ENCRYPTEDBYHNS", Encoding.Default.GetString(body, 0, 14));
				Assert.Equal("Public", Encoding.Default.GetString(body, 14, 100).Trim()); // no version block: that is HCF's
			}

			/// <summary>The encrypted inner header opened with that key, or null.</summary>
			public string Inner(string key)
			{
				var alg = (CryptionData.ServiceProviderEnum)Enum.Parse(typeof(CryptionData.ServiceProviderEnum), Encoding.Default.GetString(body, 222, 10).Trim());
				byte[] inner = new CryptionData(alg, key).DecryptByteArray(body.Skip(232).Take(576).ToArray());
				return inner == null ? null : Encoding.Default.GetString(inner);
			}
		}
	}
}
