/*
 * Round trips through FileCompressor and the pack archive of ZipWriter/ZipReader: a folder tree,
 * the file list, a single packed file read back from memory, and a damaged archive. Each test works
 * in its own temp folder. Packing and unpacking call Application.DoEvents, so on Mono they need a
 * display (xvfb-run).
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Framework.Controls;
using Xunit;

namespace CryptionTool.Tests
{
	public class FileCompressorTests : IDisposable
	{
		/// <summary>
		/// Every file and folder in the tree gets a fixed time derived from this stamp, so the
		/// round trip can compare times exactly instead of relying on whenever the test ran.
		/// </summary>
		private static readonly DateTime Stamp = new DateTime(2021, 6, 15, 12, 34, 56);
		private readonly string root = Path.Combine(Path.GetTempPath(), "fc_" + Guid.NewGuid().ToString("N"));
		private readonly XpProgressBar prog = new XpProgressBar();
		/// <summary>
		/// 70000 random bytes make big.bin larger than 4 KB, so a file that spans several blocks is
		/// packed, not just tiny ones.
		/// </summary>
		private readonly byte[] big = new byte[70000];

		public FileCompressorTests()
		{
			Directory.CreateDirectory(root);
			new Random(1).NextBytes(big);
			// These are static members of the program, so they are reset before each test to stop
			// values left by an earlier test from carrying over.
			MainForm.StopFlg = false;
			MainForm.CurSize = 0;
			MainForm.AllSize = 1;
			CTMessageBox.YesAllFlag = false;
			CTMessageBox.NoAllFlag = false;
		}

		public void Dispose()
		{
			prog.Dispose();
			// A file still held open can make the delete fail; cleanup is best effort so it never
			// fails a test that passed.
			try { Directory.Delete(root, true); } catch (IOException) { }
		}

		// docs\a.txt, docs\empty.txt, docs\emptydir\, docs\sub\deeper\big.bin (> 4 KB)
		private string MakeTree()
		{
			string docs = Path.Combine(root, "in", "docs");
			Write(Path.Combine(docs, "a.txt"), new byte[] { 0x41, 0x42, 0x43 }, 1);
			Write(Path.Combine(docs, "empty.txt"), new byte[0], 2);
			Write(Path.Combine(docs, "sub", "deeper", "big.bin"), big, 3);
			Directory.CreateDirectory(Path.Combine(docs, "emptydir"));
			// Folder times are set only after all files exist, because creating a file inside a
			// folder changes that folder's time; each folder gets a different day, starting at
			// Stamp + 10 days.
			int n = 10;
			foreach (string d in Directory.GetDirectories(docs, "*", SearchOption.AllDirectories).Concat(new[] { docs }))
			{
				Directory.SetLastWriteTime(d, Stamp.AddDays(n++));
			}
			return docs;
		}

		private static void Write(string path, byte[] data, int minutes)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, data);
			File.SetLastWriteTime(path, Stamp.AddMinutes(minutes));
		}

		private static string[] Tree(string dir)
		{
			// Entries are made relative to dir and sorted ordinally, so two trees under different
			// roots can be compared element by element.
			return Directory.GetFileSystemEntries(dir, "*", SearchOption.AllDirectories)
				.Select(p => p.Substring(dir.Length)).OrderBy(p => p, StringComparer.Ordinal).ToArray();
		}

		[Fact]
		public void PackDirectory_ThenUnpackZipFile_GivesSameTreeBytesAndTimes()
		{
			string docs = MakeTree();
			string zip = Path.Combine(root, "a.pack");
			string outDir = Path.Combine(root, "out");
			Directory.CreateDirectory(outDir);
			ArrayList unpacked = new ArrayList(), kept = new ArrayList();

			// The archive holds the folder docs itself, so it unpacks as outDir\docs.
			FileCompressor.PackDirectory(zip, docs, 1, new Hashtable(), null, prog);
			Assert.True(FileCompressor.UnpackZipFile(zip, outDir, prog, ref unpacked, ref kept));

			string copy = Path.Combine(outDir, "docs");
			Assert.Equal(Tree(docs), Tree(copy));
			foreach (string rel in Tree(docs))
			{
				if (File.Exists(docs + rel))
				{
					Assert.Equal(File.ReadAllBytes(docs + rel), File.ReadAllBytes(copy + rel));
					Assert.Equal(File.GetLastWriteTime(docs + rel), File.GetLastWriteTime(copy + rel));
				}
				else
				{
					Assert.Equal(Directory.GetLastWriteTime(docs + rel), Directory.GetLastWriteTime(copy + rel));
				}
			}
			// Only the three files are counted; emptydir and the other folders are not.
			Assert.Equal(3, unpacked.Count);
			Assert.Empty(kept);
			// 3 bytes of a.txt + 0 of empty.txt + 70000 of big.bin gives 70003.
			Assert.Equal(3L + big.Length, FileCompressor.GetAllUncompressedFileSize(new[] { zip }));
		}

		[Fact]
		public void ArchiveThatAnotherReaderHoldsOpenIsStillListedAndUnpacked()
		{
			string zip = Path.Combine(root, "a.pack");
			FileCompressor.PackDirectory(zip, MakeTree(), 0, new Hashtable(), null, prog);
			ArrayList unpacked = new ArrayList(), kept = new ArrayList();

			using (File.OpenRead(zip))
			{
				Assert.Equal(3, FileCompressor.GetFileInfo(zip).Length);
				Assert.True(FileCompressor.UnpackZipFile(zip, Path.Combine(root, "out"), prog, ref unpacked, ref kept));
			}
			Assert.Equal(3, unpacked.Count);
		}

		[Fact]
		public void GetFileInfo_ListsFilesOnly()
		{
			string zip = Path.Combine(root, "a.pack");
			FileCompressor.PackDirectory(zip, MakeTree(), 0, new Hashtable(), null, prog);

			// Separators are normalised so the expected names match whichever separator the
			// archive stores.
			string[] names = FileCompressor.GetFileInfo(zip).Select(n => n.Replace('/', '\\')).OrderBy(n => n, StringComparer.Ordinal).ToArray();

			Assert.Equal(new[] { @"docs\a.txt", @"docs\empty.txt", @"docs\sub\deeper\big.bin" }, names);
		}

		[Fact]
		public void PackFile_ThenUnpackData_GivesBytesAndDate()
		{
			string file = Path.Combine(root, "big.bin");
			Write(file, big, 5);
			string zip = Path.Combine(root, "one.pack");
			string date = null;

			Assert.True(FileCompressor.PackFile(zip, file, 1, prog));
			byte[] data = FileCompressor.UnpackData(File.ReadAllBytes(zip), ref date);

			Assert.Equal(big, data);
			// Stamp 12:34 plus the 5 minutes given to Write is 12:39, so the date comes back as
			// yyyyMMddHHmm, "202106151239".
			Assert.Equal("202106151239", date);
		}

		[Fact]
		public void DamagedArchive_GivesFailureValues()
		{
			string file = Path.Combine(root, "big.bin");
			Write(file, big, 5);
			string zip = Path.Combine(root, "one.pack");
			Assert.True(FileCompressor.PackFile(zip, file, 1, prog));
			byte[] packed = File.ReadAllBytes(zip);
			byte[] garbage = new byte[1000];
			new Random(2).NextBytes(garbage);

			// Two bad inputs: the first half of a valid archive, and 1000 random bytes with a
			// fixed seed.
			foreach (byte[] bad in new[] { packed.Take(packed.Length / 2).ToArray(), garbage })
			{
				string date = null;
				ArrayList unpacked = new ArrayList(), kept = new ArrayList();
				File.WriteAllBytes(zip, bad);

				Assert.Null(FileCompressor.UnpackData(bad, ref date));
				Assert.Null(FileCompressor.GetFileInfo(zip));
				Assert.Equal(0L, FileCompressor.GetAllUncompressedFileSize(new[] { zip }));
				Assert.False(FileCompressor.UnpackZipFile(zip, Path.Combine(root, "out"), prog, ref unpacked, ref kept));
			}
		}
	}
}
