/*
 * Encrypting files and folders to HCF by a drop on an item panel, and getting them back through the
 * decryption panel; the command line, clipboard text and file lists and the stop button, all
 * through the main window as a user drives it.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CryptionTool.Tests
{
	public class FileJobTests : IDisposable
	{
		private readonly string dir = App.NewFolder();

		public FileJobTests()
		{
			// The program's settings persist in the registry, so each test starts from none.
			App.ClearRegistry();
			MainForm.WriteRegisterKey("OPEN_CHK", false); // the summary's open box starts unchecked: nothing is opened
		}

		public void Dispose() { Directory.Delete(dir, true); }

		[Fact]
		public void DroppedFolderAndFileArePackedIntoAChosenFolderAndDecryptBackIdentical()
		{
			// The tree's files are 3000, 7096 and 11192 bytes, and one.txt is 5000.
			string src = Tree("src", "a.txt", "sub/b.bin", "sub/deeper/c.txt"), single = Write("one.txt", 5000);
			string outDir = Dir("out"), back = Dir("back");
			App app = new App();
			app.Run(() =>
			{
				app.Start();
				Encrypt(app, samePath: false, outDir: outDir, perFile: false, pack: true);
				app.DropOnItem("Shared", src, single);
				// The dot of one.txt becomes an underscore before .HCF; with pack set and perFile
				// off, the folder becomes the single src.HCF.
				Assert.Equal(new[] { "one_txt.HCF", "src.HCF" }, Names(outDir));
				// The encryption summary counts the two dropped inputs after MESSAGE106.
				Assert.Contains(app.Shown, s => s.StartsWith(CTMessage.MESSAGE105) && s.Contains(CTMessage.MESSAGE106 + "2"));

				DecryptTo(app, back);
				// Decryption goes into back, so the result can be compared with the source
				// afterwards.
				Assert.True(SummaryOffersToOpen(app, () => app.Decrypt(Path.Combine(outDir, "src.HCF"), Path.Combine(outDir, "one_txt.HCF"))));
				Assert.Contains(app.Shown, s => s.StartsWith(CTMessage.MESSAGE206) && s.Contains(CTMessage.MESSAGE207 + "4")); // the pack's 3 files + 1
			});
			Same(src, Path.Combine(back, "src"));
			Assert.Equal(File.ReadAllBytes(single), File.ReadAllBytes(Path.Combine(back, "one.txt")));
		}

		[Fact]
		public void FolderWhoseOnlyFileIsHeldOpenIsReportedAsNotEncryptedAndLeavesNoOutput()
		{
			string src = Tree("held", "a.txt"), outDir = Dir("out");
			App app = new App();
			// FileShare.None locks the only file, so the program cannot read it while the folder
			// is encrypted.
			using (new FileStream(Path.Combine(src, "a.txt"), FileMode.Open, FileAccess.ReadWrite, FileShare.None)) // another program has it open
			app.Run(() =>
			{
				app.Start();
				Encrypt(app, samePath: false, outDir: outDir, perFile: false);
				app.DropOnItem("Shared", src);
				Assert.Contains(app.Shown, s => s.StartsWith(CTMessage.MESSAGE001));
				// The last dialog is the summary, which counts the one input that was not
				// encrypted.
				Assert.Contains(CTMessage.MESSAGE107 + "1", app.Shown.Last());
			});
			Assert.Empty(Directory.GetFileSystemEntries(outDir));
		}

		[Fact]
		public void PerFileEncryptionBesideTheOriginalsDeletesThemAndDecryptingTheFolderRestoresThem()
		{
			string src = Tree("src", "a.txt", "sub/b.bin"), copy = Tree("copy", "a.txt", "sub/b.bin");
			App app = new App();
			app.Run(() =>
			{
				app.Start();
				Encrypt(app, samePath: true, delete: true, perFile: true);
				app.DropOnItem("Shared", src);
				// With delete and per-file set, each original is replaced by its own HCF in its
				// own folder.
				Assert.Equal(new[] { "a_txt.HCF" }, Names(src));
				Assert.Equal(new[] { "b_bin.HCF" }, Names(Path.Combine(src, "sub")));

				DecryptTo(app, null);
				// The folder itself is given, so the HCFs inside it are decrypted beside
				// themselves.
				app.Decrypt(src);
			});
			// The HCFs are still there after decryption and are removed, so the folder can be
			// compared with the untouched copy.
			File.Delete(Path.Combine(src, "a_txt.HCF"));
			File.Delete(Path.Combine(src, "sub", "b_bin.HCF"));
			Same(copy, src);
		}

		[Fact]
		public void PlainFileEncryptedAfterAPackedHcfOfTheSameFolderDecryptsBack()
		{
			string inner = Tree("inner", "x.txt"), mix = Dir("mix"), plain = Write("mix/sub/plain.txt", 5000);
			byte[] original = File.ReadAllBytes(plain);
			App app = new App();
			app.Run(() =>
			{
				app.Start();
				Encrypt(app, perFile: false);
				app.DropOnItem("Shared", inner);
				File.Move(inner + ".HCF", Path.Combine(mix, "inner.HCF")); // a pack, listed before sub/plain.txt
				// The second run deletes its inputs and encrypts each file of mix, which already
				// holds the packed inner.HCF and the plain file under sub.
				Encrypt(app, delete: true);
				app.DropOnItem("Shared", mix);
				DecryptTo(app, null);
				app.Decrypt(Path.Combine(mix, "sub", "plain_txt.HCF"));
			});
			Assert.Equal(original, File.ReadAllBytes(plain));
		}

		[Fact]
		public void EncryptingAnHcfAgainDecryptsItFirstReportsTheItemChangeAndAsksInTheSameItem()
		{
			// Encrypt with defaults writes beside the original, keeps it, and encrypts per file
			// without packing.
			string file = Write("y.txt", 5000), hcf = Path.Combine(dir, "y_txt.HCF");
			byte[] original = File.ReadAllBytes(file);
			App app = new App();
			app.Run(() =>
			{
				app.Start();
				Encrypt(app);
				app.DropOnItem("Shared", file);
				// The original is removed, so the final check proves it came back from the HCF.
				File.Delete(file);
				app.DropOnItem("Memo", hcf); // its own output: overwritten
				Assert.Contains(app.Shown, s => s.StartsWith(CTMessage.MESSAGE117));
				// The rewritten header names the Memo item's category, Notes, within its first 200
				// bytes.
				Assert.Contains("Notes", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(hcf), 0, 200));

				// No answers the MESSAGE120 question about the file already being in this item, so
				// the file is left as it is and counted as not encrypted.
				app.Answers.Enqueue("btnNo");
				app.DropOnItem("Memo", hcf);
				Assert.Contains(app.Shown, s => s.StartsWith(CTMessage.MESSAGE120));
				Assert.Contains(CTMessage.MESSAGE107 + "1", app.Shown.Last());
				DecryptTo(app, null);
				app.Decrypt(hcf);
			});
			Assert.Equal(original, File.ReadAllBytes(file));
		}

		[Fact]
		public void OverwritePromptsSkipLeaveTheExistingFileAndOverwriteReplacesIt()
		{
			string file = Write("x.txt", 9000), hcf = Path.Combine(dir, "x_txt.HCF");
			byte[] original = File.ReadAllBytes(file);
			App app = new App();
			app.Run(() =>
			{
				app.Start();
				Encrypt(app);
				app.DropOnItem("Shared", file);
				// An old timestamp makes any overwrite of the HCF visible as a changed year.
				File.SetLastWriteTime(hcf, new DateTime(2001, 1, 1));
				// The skip is queued for the overwrite prompt, which names the existing HCF.
				app.Answers.Enqueue("btnSkip");
				app.DropOnItem("Shared", file);
				Assert.Contains(app.Shown, s => s.StartsWith(CTMessage.MESSAGE013) && s.Contains("x_txt.HCF"));
				Assert.Equal(2001, File.GetLastWriteTime(hcf).Year);

				// New content in the target shows whether the following decryption replaced it.
				File.WriteAllText(file, "changed");
				DecryptTo(app, null);
				app.Answers.Enqueue("btnSkip");
				app.Decrypt(hcf);
				Assert.Equal("changed", File.ReadAllText(file));
				// MESSAGE208 counts the one file not decrypted; wrong-key and expired cases below
				// report the same way.
				Assert.Contains(app.Shown, s => s.StartsWith(CTMessage.MESSAGE206) && s.Contains(CTMessage.MESSAGE208 + "1"));
				app.Decrypt(hcf); // overwrite by default
			});
			Assert.Equal(original, File.ReadAllBytes(file));
		}

		[Fact]
		public void FileOfAnotherUsersKeyAsksForTheKeyAndRefusesAWrongOne()
		{
			string file = Write("q.txt", 7000), hcf = Path.Combine(dir, "q_txt.HCF");
			byte[] original = File.ReadAllBytes(file);
			string key = null;
			// A second user encrypts in an item of another category, so that key is not among the
			// guest's keys.
			App taro = new App { User = "taro", Password = "taro-pw" };
			taro.Run(() =>
			{
				taro.Start();
				Encrypt(taro, delete: true);
				taro.DropOnItem("Quotes", file);
				// The key is captured inside the run, while taro's key data is loaded in the
				// window.
				key = KeyOf(taro, "Sales", "Quotes");
			});
			// The guest starts with no settings left over from taro's session.
			App.ClearRegistry();
			MainForm.WriteRegisterKey("OPEN_CHK", false);
			App guest = new App { TypedKey = "wrong" };
			guest.Run(() =>
			{
				guest.Start();
				DecryptTo(guest, null);
				guest.Decrypt(hcf);
				// The first dialog is the key prompt, which the harness answers with "wrong".
				Assert.Equal(new[] { "EncryptionKeyInputForm" }, guest.Shown.Take(1));
				Assert.Contains(guest.Shown, s => s.StartsWith(CTMessage.MESSAGE206) && s.Contains(CTMessage.MESSAGE208 + "1"));
				// The original was deleted at encryption, and a wrong key writes nothing in its
				// place.
				Assert.False(File.Exists(file));
				guest.TypedKey = key;
				guest.Decrypt(hcf);
			});
			Assert.Equal(original, File.ReadAllBytes(file));
		}

		[Fact]
		public void DisableDecryptItemAsksBeforeEncryptingAndItsFileNeedsTheTypedKey()
		{
			string file = Write("o.txt", 100), hcf = Path.Combine(dir, "o_txt.HCF");
			App app = new App { User = "taro", Password = "taro-pw" };
			app.Run(() =>
			{
				app.Start();
				Encrypt(app, delete: true);
				// The No answers the MESSAGE113 question, which is the only dialog shown; the
				// second drop gets the harness's default answer and proceeds.
				app.Answers.Enqueue("btnNo");
				app.DropOnItem("Outbound", file);
				Assert.Equal(new[] { CTMessage.MESSAGE113 }, app.Shown);
				Assert.False(File.Exists(hcf));
				app.DropOnItem("Outbound", file);
				Assert.True(File.Exists(hcf));

				// Even the user who encrypted the file must type the item key to decrypt it.
				app.TypedKey = KeyOf(app, "Sales", "Outbound");
				app.Shown.Clear();
				DecryptTo(app, null);
				app.Decrypt(hcf);
				Assert.Equal("EncryptionKeyInputForm", app.Shown[0]);
				Assert.Contains(app.Shown, s => s.StartsWith(CTMessage.MESSAGE206) && s.Contains(CTMessage.MESSAGE207 + "1"));
			});
			// The restored file has its original 100 bytes.
			Assert.Equal(100, new FileInfo(file).Length);
		}

		[Fact]
		public void ExpiredFileIsRefusedAndKeptWhenTheUserDoesNotDeleteIt()
		{
			string file = Write("m.txt", 100), hcf = Path.Combine(dir, "m_txt.HCF");
			App app = new App();
			app.Run(() =>
			{
				app.Start();
				Encrypt(app, delete: true);
				app.DropOnItem("Memo", file);
				byte[] all = File.ReadAllBytes(hcf); // Notes keeps files 1 day
				// The encrypted block starts after the closing version tag (15 bytes), its 16-byte
				// MD5 and 218 further bytes; moving the time back 2 days makes it older than the
				// 1-day limit.
				Age(all, System.Text.Encoding.ASCII.GetString(all, 0, 200).IndexOf("</FILE VERSION>") + 15 + 16 + 218, 576, KeyOf(app, "Notes", "Memo"), 2);
				File.WriteAllBytes(hcf, all);

				DecryptTo(app, null);
				// The No answers the MESSAGE205 question about deleting the expired file.
				app.Answers.Enqueue("btnNo");
				app.Decrypt(hcf);
				Assert.Contains(app.Shown, s => s.StartsWith(CTMessage.MESSAGE205) && s.Contains(hcf));
				Assert.Contains(app.Shown, s => s.StartsWith(CTMessage.MESSAGE206) && s.Contains(CTMessage.MESSAGE208 + "1"));
			});
			Assert.True(File.Exists(hcf));
			Assert.False(File.Exists(file));
		}

		[Fact]
		public void FileOfANewerToolVersionWithATwoDigitPartIsRefused()
		{
			string file = Write("v.txt", 100), hcf = Path.Combine(dir, "v_txt.HCF");
			Version v = typeof(MainForm).Assembly.GetName().Version;
			// Raising the minor part by 10 gives two digits, e.g. minor 5 becomes 15.
			byte[] block = System.Text.Encoding.ASCII.GetBytes("<FILE VERSION>" + v.Major + "." + (v.Minor + 10) + ".0.0</FILE VERSION>");
			App app = new App();
			app.Run(() =>
			{
				app.Start();
				Encrypt(app, delete: true);
				app.DropOnItem("Shared", file);
				byte[] all = File.ReadAllBytes(hcf); // the version block is followed by its MD5 (formats.md §2)
				// end is the start of the closing tag plus its 15 bytes plus the 16-byte hash.
				int end = System.Text.Encoding.ASCII.GetString(all, 0, 100).IndexOf("</FILE VERSION>") + 15 + 16;
				// The first 14 bytes are kept, the old version block and hash are replaced with
				// the new ones, and the rest follows unchanged.
				File.WriteAllBytes(hcf, all.Take(14).Concat(block).Concat(System.Security.Cryptography.MD5.Create().ComputeHash(block)).Concat(all.Skip(end)).ToArray());

				DecryptTo(app, null);
				app.Decrypt(hcf);
				Assert.Contains(app.Shown, s => s.StartsWith(CTMessage.MESSAGE232));
			});
			// The refusal writes no file, and the original was deleted at encryption.
			Assert.False(File.Exists(file));
		}

		[Fact]
		public void StopDuringEncryptionRemovesThePartialOutput()
		{
			// 40 MB (40 << 20 bytes) makes the encryption last long enough for the timer to stop
			// it midway.
			string file = Write("big.bin", 40 << 20), outDir = Dir("out");
			App app = new App();
			app.Run(() =>
			{
				app.Start();
				Encrypt(app, samePath: false, outDir: outDir);
				Timer stop = new Timer { Interval = 10 };
				// Waiting until the Stop button is visible and the output file exists makes the
				// stop land during writing.
				stop.Tick += (s, e) => { if (app.Field<Button>("btnStop").Visible && File.Exists(Path.Combine(outDir, "big_bin.HCF"))) { stop.Stop(); app.Call("button1_Click", s, e); } };
				stop.Start();
				app.DropOnItem("Shared", file);
				// A disabled timer proves the stop was pressed before the drop returned.
				Assert.False(stop.Enabled);
			});
			Assert.Empty(Directory.GetFileSystemEntries(outDir));
			// A stopped job shows no summary and no other dialog.
			Assert.Empty(app.Shown); // no summary
		}

		[Fact]
		public void DecryptingAPackLeavesNoDecryptedTempFile_AlsoWhenStopped()
		{
			// A unique folder name lets the temp scan match only this test's pack.
			string name = "pk" + Guid.NewGuid().ToString("N"), hcf = Path.Combine(dir, name + ".HCF"), back = Dir("back");
			Write(name + "/big.bin", 1 << 20);
			// Temp files that are locked or unreadable count as not holding the pack.
			Func<bool> packInTemp = () => Directory.GetFiles(Path.GetTempPath(), "tmp*.tmp").Any(f =>
			{
				byte[] head = new byte[200]; // the pack's first entry is the folder: its name is near the start
				try { using (FileStream fs = File.OpenRead(f)) return System.Text.Encoding.ASCII.GetString(head, 0, fs.Read(head, 0, 200)).Contains(name); }
				catch (IOException) { return false; }
			});
			App app = new App();
			app.Run(() =>
			{
				app.Start();
				Encrypt(app, perFile: false);
				app.DropOnItem("Shared", Path.Combine(dir, name));
				DecryptTo(app, back);
				app.Decrypt(hcf);
				Assert.True(File.Exists(Path.Combine(back, name, "big.bin")));
				Assert.False(packInTemp());

				// CurSize is reset so the timer waits for progress of this second decryption, not
				// the first.
				MainForm.CurSize = 0;
				Timer stop = new Timer { Interval = 10 };
				stop.Tick += (s, e) => { if (MainForm.CurSize > 0) { stop.Stop(); app.Call("btnStopDec_Click", s, e); } };
				stop.Start();
				app.Decrypt(hcf);
				Assert.False(stop.Enabled);
				Assert.False(packInTemp());
			});
		}

		[Fact]
		public void CommandLineEncryptsWithItsSwitchesAndAPathAloneDecrypts()
		{
			string file = Write("c.txt", 6000), outDir = Dir("out"), back = Dir("back");
			byte[] original = File.ReadAllBytes(file);
			App enc = new App();
			// Start joins the arguments with newlines as Program.Main does; the checks below show
			// the output in outDir, Rijndael named in the header and the input gone.
			enc.Run(() => enc.Start("/c", "Public", "/i", "Shared", "/o", "HCF", "/s", outDir, "/d", "/cf", "/a", "Rijndael", file));
			string hcf = Path.Combine(outDir, "c_txt.HCF");
			Assert.Contains("Rijndael", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(hcf), 0, 300));
			Assert.False(File.Exists(file));
			Assert.Contains(enc.Shown, s => s.StartsWith(CTMessage.MESSAGE105) && s.Contains(CTMessage.MESSAGE106 + "1"));

			App dec = new App();
			// A path with no category or item switch is decrypted, and with /d the HCF is gone
			// afterwards.
			dec.Run(() => dec.Start("/s", back, "/d", hcf));
			Assert.Equal(original, File.ReadAllBytes(Path.Combine(back, "c.txt")));
			Assert.False(File.Exists(hcf));
		}

		[Fact]
		public void ClipboardTextIsEncryptedFromTheItemMenuAndDecryptedFromTheDecryptionMenu()
		{
			App app = new App();
			app.Run(() =>
			{
				app.Start();
				// The surrounding spaces are dropped on the way back, so the result is compared
				// trimmed.
				Clipboard.SetText("  secret text  ");
				app.RightClick("Memo");
				app.Call("miEncryption_Click", null, EventArgs.Empty);
				// The encrypted block replaces the clipboard text between the start and end flag
				// lines.
				string block = Clipboard.GetText();
				Assert.StartsWith("[ENCRYPTION CONTENT START FLAG]", block);
				Assert.EndsWith("[ENCRYPTION CONTENT END FLAG]", block);
				Assert.DoesNotContain("secret", block);

				app.Call("miDecryption_Click", null, EventArgs.Empty);
				Assert.Equal("secret text", Clipboard.GetText().Trim());
				Assert.Equal(new[] { CTMessage.MESSAGE105, CTMessage.MESSAGE206 }, app.Shown);

				string[] lines = block.Split('\n'); // Notes keeps texts 1 day: an older one is refused and stays as it was
				// The middle line is the Base64 of the encrypted body.
				byte[] body = Convert.FromBase64String(lines[1].Trim());
				Age(body, 232, Math.Min(4104, body.Length - 232), KeyOf(app, "Notes", "Memo"), 2);
				string old = lines[0] + "\n" + Convert.ToBase64String(body) + "\n" + lines[2];
				Clipboard.SetText(old);
				app.Call("miDecryption_Click", null, EventArgs.Empty);
				// The refusal leaves the old block on the clipboard.
				Assert.Contains(CTMessage.MESSAGE203, app.Shown);
				Assert.Equal(old, Clipboard.GetText().Trim());
			});
		}

		[Fact]
		public void ClipboardFileListIsEncryptedAndDecryptedThroughTheSameMenus()
		{
			string file = Write("f.txt", 5000), hcf = Path.Combine(dir, "f_txt.HCF");
			byte[] original = File.ReadAllBytes(file);
			App app = new App();
			app.Run(() =>
			{
				app.Start();
				Encrypt(app, delete: true);
				// A file list on the clipboard is handled like a drop on the right-clicked item.
				Clipboard.SetDataObject(new DataObject(DataFormats.FileDrop, new[] { file }));
				app.RightClick("Shared");
				app.Call("miEncryption_Click", null, EventArgs.Empty);
				Assert.True(File.Exists(hcf));
				Assert.False(File.Exists(file));

				DecryptTo(app, null);
				Clipboard.SetDataObject(new DataObject(DataFormats.FileDrop, new[] { hcf }));
				app.Call("miDecryption_Click", null, EventArgs.Empty);
			});
			Assert.Equal(original, File.ReadAllBytes(file));
		}

		// ---- helpers ----

		/// <summary>The key the program uses to encrypt in that item today.</summary>
		private static string KeyOf(App app, string category, string item)
		{
			NodeInfo ni = new NodeInfo { Category = category, ItemName = item };
			// FindEncryptionKey is called by reflection on the root of the loaded user data and
			// returns that item's current key.
			return ((KeyInfo)app.Call("FindEncryptionKey", app.Field<System.Xml.XmlDocument>("singleUserXmlDoc").DocumentElement, ni)).EncryptionKey;
		}

		/// <summary>Moves the encryption time at the start of an encrypted header block back by some days (formats.md §2).</summary>
		private static void Age(byte[] data, int at, int length, string key, int days)
		{
			// The header block is TripleDES-encrypted with the item key.
			CryptionData cd = new CryptionData(CryptionData.ServiceProviderEnum.TripleDES, key);
			byte[] inner = cd.DecryptByteArray(data.Skip(at).Take(length).ToArray());
			// The first 14 bytes of the decrypted block are overwritten with the time in
			// yyyyMMddHHmmss form, moved back by days.
			System.Text.Encoding.ASCII.GetBytes(DateTime.Now.AddDays(-days).ToString("yyyyMMddHHmmss")).CopyTo(inner, 0);
			// The re-encrypted block is written back at the same offset, replacing the old bytes
			// in place.
			cd.EncryptByteArray(inner).CopyTo(data, at);
		}

		/// <summary>
		/// Runs a decryption and answers its summary here: the harness's Yes on an OK box does nothing, so the
		/// box waits for this timer. True when the summary offered to open the results.
		/// </summary>
		private static bool SummaryOffersToOpen(App app, Action decrypt)
		{
			bool offered = false;
			Timer watch = new Timer { Interval = 20 };
			watch.Tick += (s, e) =>
			{
				// Only boxes the harness has already marked but that are still open are handled,
				// i.e. the summary whose Yes did nothing.
				foreach (CTMessageBox2 box in Application.OpenForms.OfType<CTMessageBox2>().Where(b => b.Visible && "answered".Equals(b.Tag)).ToList())
				{
					offered = App.Get<CheckBox>(box, "chkOpen").Visible;
					App.Get<Button>(box, "btnOK").PerformClick();
				}
			};
			watch.Start();
			// The queued Yes answers the first CTMessageBox2 of the decryption.
			app.Answers.Enqueue("btnYes");
			decrypt();
			watch.Stop();
			return offered;
		}

		private static void Encrypt(App app, bool samePath = true, string outDir = null, bool delete = false, bool perFile = true, bool pack = false)
		{
			// Every test relies on HCF being the output format selected by default.
			Assert.True(app.Field<RadioButton>("rdoOutHcf").Checked);
			app.Field<RadioButton>(samePath ? "rdoEnSamePath" : "rdoEnModifyPath").Checked = true;
			if (outDir != null) app.Field<TextBox>("txtDefaultEnPath").Text = outDir;
			app.Field<RadioButton>(delete ? "rdoEnDelete" : "rdoEnRemain").Checked = true;
			app.Field<RadioButton>(perFile ? "rdoEachCryption" : "rdoOneCryption").Checked = true;
			app.Field<CheckBox>("chkPack").Checked = pack;
		}

		/// <summary>Decryption output: beside the HCF (null) or into that folder.</summary>
		private static void DecryptTo(App app, string folder)
		{
			app.Field<RadioButton>(folder == null ? "rdoSamePath" : "rdoModifyPath").Checked = true;
			if (folder != null) app.Field<TextBox>("txtPath").Text = folder;
		}

		private string Dir(string name) { return Directory.CreateDirectory(Path.Combine(dir, name)).FullName; }

		private string Write(string rel, int size)
		{
			string path = Path.Combine(dir, rel);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			byte[] data = new byte[size];
			new Random(size).NextBytes(data); // same size, same bytes
			File.WriteAllBytes(path, data);
			return path;
		}

		/// <summary>A folder with the given files, each of its own size over several 4 KB blocks.</summary>
		private string Tree(string root, params string[] files)
		{
			// Sizes rise by 4096 per file, e.g. 3000, 7096, 11192 for three files.
			for (int i = 0; i < files.Length; i++) Write(root + "/" + files[i], 3000 + 4096 * i);
			return Path.Combine(dir, root);
		}

		private static string[] Names(string folder)
		{
			// An ordinal sort gives a fixed order to compare against the expected names.
			return Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
		}

		private static void Same(string expected, string actual)
		{
			// Paths are cut to be relative to each root, so two trees are compared by relative
			// path and then byte for byte.
			string[] want = Directory.GetFiles(expected, "*", SearchOption.AllDirectories).Select(f => f.Substring(expected.Length)).OrderBy(f => f).ToArray();
			string[] got = Directory.GetFiles(actual, "*", SearchOption.AllDirectories).Select(f => f.Substring(actual.Length)).OrderBy(f => f).ToArray();
			Assert.Equal(want, got);
			foreach (string f in want) Assert.Equal(File.ReadAllBytes(expected + f), File.ReadAllBytes(actual + f));
		}
	}
}
