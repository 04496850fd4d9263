/*
 * Reads the pack archive that ZipWriter writes (layout in ZipWriter.cs). GetNextEntry reads one
 * entry header from the current stream position and stops exactly on the first data byte, since
 * UnpackData inflates straight from the same stream; a later call first skips that entry's data.
 * Entries are read until the end of the stream, because the count in the super header may never
 * have been written. A header that does not fit the stream throws, so a damaged archive fails as a
 * whole. ExtractAll writes the entries under a folder, asks before overwriting, checks sizes and
 * MD5, restores the times, and reports written files in writtenFiles and kept files in keptFiles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace CryptionTool
{
	/// <summary>
	/// 圧縮ファイル読込クラス
	/// </summary>
	public class ZipReader
	{
		private Stream stream;
		private string zipName;
		private byte method = ZipConstants.DEFLATE;
		// 次のエントリの位置 (-1: 現在位置から読む)
		private long next = -1;
		// エントリごとのデータ開始位置
		private Dictionary<ZipEntry, long> offsets = new Dictionary<ZipEntry, long>();

		public ZipReader(Stream stream, string zipName)
		{
			this.stream = stream;
			this.zipName = zipName;
		}

		/// <summary>
		/// 全エントリを取得する
		/// </summary>
		public List<ZipEntry> GetAllEntries()
		{
			// Rewinds to the start because GetAllEntries can be called at any stream position; the
			// super header's count is not read, and byte 2 (the method) must be DEFLATE or the
			// whole archive is rejected.
			stream.Seek(0, SeekOrigin.Begin);
			byte[] head = ReadFully(ZipConstants.SuperHeaderSize);
			if (head == null || head[2] != ZipConstants.DEFLATE)
			{
				throw Damaged();
			}
			method = head[2];
			// Resetting next to -1 makes the first GetNextEntry read straight after the super
			// header instead of seeking to a position left over from an earlier pass.
			next = -1;
			List<ZipEntry> entries = new List<ZipEntry>();
			ZipEntry entry;
			while ((entry = GetNextEntry()) != null)
			{
				entries.Add(entry);
			}
			return entries;
		}

		/// <summary>
		/// 次のエントリのヘッダを読む。ストリームはデータの先頭で止まる。末尾ならnull
		/// </summary>
		public ZipEntry GetNextEntry()
		{
			if (next >= 0)
			{
				stream.Seek(next, SeekOrigin.Begin);
			}
			byte[] h = new byte[ZipConstants.FixedHeaderSize];
			int got = 0, n;
			while (got < h.Length && (n = stream.Read(h, got, h.Length - got)) > 0) got += n;
			// Zero bytes at a header boundary is the normal end of the archive; a partial header
			// leaves got short, so name stays null and the check below throws.
			if (got == 0)
			{
				return null;
			}
			ZipEntry entry = new ZipEntry();
			// All fields are little-endian and sit at fixed offsets, so the 16 MD5 bytes start at
			// 20, right after the four int fields.
			short fdFlg = (short)ToInt(h, 0, 2);
			int nameLength = ToInt(h, 2, 2);
			entry.Size = ToInt(h, 4, 4);
			entry.CompressedSize = ToInt(h, 8, 4);
			entry.CreateTime = ToInt(h, 12, 4);
			entry.UpdateTime = ToInt(h, 16, 4);
			byte[] crc = new byte[0x10];
			Array.Copy(h, 20, crc, 0, crc.Length);
			byte[] name = got < h.Length ? null : ReadFully(nameLength);
			// A 4-byte size with its top bit set comes out of ToInt negative and is rejected here;
			// folders must carry zero sizes, and the data must fit in what is left of the stream,
			// so a truncated archive fails before any extraction.
			if (name == null || nameLength == 0 || (fdFlg != 0 && fdFlg != 1) || entry.Size < 0 || entry.CompressedSize < 0
				|| (fdFlg == 1 && (entry.Size | entry.CompressedSize) != 0) || stream.Position + entry.CompressedSize > stream.Length)
			{
				throw Damaged();
			}
			try
			{
				// 不正な時刻ならgetterが例外
				if (entry.CreateDateTime.Year < 1980 || entry.UpdateDateTime.Year < 1980) throw Damaged();
			}
			catch (ArgumentException)
			{
				throw Damaged();
			}
			entry.FdFlg = fdFlg;
			entry.RelName = System.Text.Encoding.Default.GetString(name);
			entry.CompressedMethod = method;
			entry.SetCrc(crc);
			// The data start is recorded per entry so ExtractFile can seek back to it later, after
			// the headers of all entries have been read.
			offsets[entry] = stream.Position;
			// Where the next header begins; the next GetNextEntry seeks here, skipping this
			// entry's data.
			next = stream.Position + entry.CompressedSize;
			return entry;
		}

		/// <summary>
		/// 全エントリをdir以下に展開する。
		/// writtenFiles: 書き出したファイル、keptFiles: 上書きせず残したファイル (追加のみ)
		/// </summary>
		public void ExtractAll(List<ZipEntry> entries, string dir, Framework.Controls.XpProgressBar prog, ref ArrayList writtenFiles, ref ArrayList keptFiles)
		{
			List<ZipEntry> dirs = new List<ZipEntry>();
			List<string> dirPaths = new List<string>();
			foreach (ZipEntry entry in entries)
			{
				// DoEvents lets the form handle clicks, so a stop can set StopFlg between entries.
				Application.DoEvents();
				if (MainForm.StopFlg)
				{
					return;
				}
				try
				{
					char sep = Path.DirectorySeparatorChar;
					// Names are stored with backslashes, but both separators are mapped to the
					// local one before combining.
					string target = Path.Combine(dir, entry.RelName.Replace('\\', sep).Replace('/', sep));
					// 展開先フォルダの外は拒否
					if (!MainForm.IsPathUnder(dir, target))
					{
						// Entries outside dir are dropped silently and end up in neither list.
						continue;
					}
					if (entry.FdFlg == 1)
					{
						Directory.CreateDirectory(target);
						dirs.Add(entry);
						dirPaths.Add(target);
						continue;
					}
					if (File.Exists(target))
					{
						// NoAllFlag wins over YesAllFlag; 2 skips this file, 3 skips it and all
						// later ones, and any other answer overwrites just this file.
						int ret = CTMessageBox.NoAllFlag ? 3 : (CTMessageBox.YesAllFlag ? 1 : new CTMessageBox().Show(target));
						if (ret == 1)
						{
							CTMessageBox.YesAllFlag = true;
						}
						else if (ret == 2 || ret == 3)
						{
							// skip: 既存ファイルは残す
							if (ret == 3) CTMessageBox.NoAllFlag = true;
							if (!keptFiles.Contains(target)) keptFiles.Add(target);
							continue;
						}
					}
					string parent = Path.GetDirectoryName(target);
					if (!string.IsNullOrEmpty(parent) && !Directory.Exists(parent))
					{
						Directory.CreateDirectory(parent);
					}
					// A stop ends the whole extraction here, so folder times are not restored.
					if (!ExtractFile(entry, target, prog))
					{
						return;	// 中止
					}
					// Times are set only after the data is written, since writing would move the
					// last-write time.
					File.SetCreationTime(target, entry.CreateDateTime);
					File.SetLastWriteTime(target, entry.UpdateDateTime);
					writtenFiles.Add(target);
				}
				catch (Exception)
				{
					// このエントリだけ失敗 (writtenFilesに入らないので呼出側で失敗件数になる)
				}
			}
			// フォルダの時刻は中身を書いた後に、深い方から戻す
			for (int i = dirs.Count - 1; i >= 0; i--)
			{
				try
				{
					Directory.SetCreationTime(dirPaths[i], dirs[i].CreateDateTime);
					Directory.SetLastWriteTime(dirPaths[i], dirs[i].UpdateDateTime);
				}
				catch (Exception) { }
			}
		}

		/// <summary>
		/// 1ファイルを展開する。中止ならfalse、壊れていれば例外。どちらも書きかけのファイルは消す
		/// </summary>
		private bool ExtractFile(ZipEntry entry, string target, Framework.Controls.XpProgressBar prog)
		{
			long size = 0;
			bool ok = false;
			// Seeking by the recorded offset means extraction does not depend on the stream
			// position left by header reading.
			stream.Seek(offsets[entry], SeekOrigin.Begin);
			FileStream fs = new FileStream(target, FileMode.Create, FileAccess.Write);
			try
			{
				using (MD5 md5 = MD5.Create())
				using (DeflateStream ds = new DeflateStream(new PartStream(stream, entry.CompressedSize), CompressionMode.Decompress))
				{
					byte[] buf = new byte[ZipConstants.COMPRESS_BLOCK_SIZE];
					int n;
					while (true)
					{
						Application.DoEvents();
						if (MainForm.StopFlg)
						{
							return false;
						}
						if ((n = ds.Read(buf, 0, buf.Length)) <= 0) break;
						// More output than the header's Size stops the loop; the size check below
						// then throws.
						if ((size += n) > entry.Size)
						{
							break;
						}
						md5.TransformBlock(buf, 0, n, null, 0);
						fs.Write(buf, 0, n);
						MainForm.CurSize += n;
						// 復号で50%まで進んでいるので残り半分
						ZipWriter.ShowProgress(prog, MainForm.AllSize <= 0 ? 100 : 50 + (int)(MainForm.CurSize * 50 / MainForm.AllSize));
					}
					md5.TransformFinalBlock(buf, 0, 0);
					byte[] hash = md5.Hash, crc = entry.GetCrc();
					for (int i = 0; i < crc.Length; i++)
					{
						// Both the length and every MD5 byte must match the header, or the
						// half-checked file is deleted by the finally block.
						if (size != entry.Size || hash[i] != crc[i])
						{
							throw new InvalidDataException("データが壊れています: " + entry.RelName);
						}
					}
				}
				// ok is set only after verification, so both a stop (return false) and any
				// exception delete the output.
				ok = true;
				return true;
			}
			finally
			{
				// The file is closed before deleting, since an open FileStream would block
				// File.Delete.
				fs.Close();
				if (!ok)
				{
					File.Delete(target);
				}
			}
		}

		private byte[] ReadFully(int count)
		{
			byte[] buf = new byte[count];
			int got = 0, n;
			while (got < count && (n = stream.Read(buf, got, count - got)) > 0) got += n;
			// A short read gives null instead of a partial buffer; callers treat null as damage.
			return got == count ? buf : null;
		}

		private static int ToInt(byte[] b, int offset, int length)
		{
			int v = 0;
			// Little-endian: bytes 0x34, 0x12 give 0x1234; with length 4 a top byte of 0x80 or
			// more gives a negative int.
			for (int i = length - 1; i >= 0; i--) v = (v << 8) | b[offset + i];
			return v;
		}

		private Exception Damaged()
		{
			return new InvalidDataException("圧縮ファイルが壊れています: " + zipName);
		}

		/// <summary>
		/// 元ストリームの現在位置から指定バイト数だけ読ませるストリーム (閉じても元は閉じない)
		/// </summary>
		private class PartStream : Stream
		{
			private Stream baseStream;
			private long left;

			public PartStream(Stream baseStream, long length)
			{
				this.baseStream = baseStream;
				this.left = length;
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				// Returning 0 once the entry's bytes are used up is what DeflateStream takes as
				// end of input.
				if (left <= 0) return 0;
				// left is a long, but the minimum with count always fits in an int.
				int n = baseStream.Read(buffer, offset, (int)Math.Min(count, left));
				left -= n;
				return n;
			}

			public override bool CanRead { get { return true; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return false; } }
			public override long Length { get { throw new NotSupportedException(); } }
			public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
			public override void Flush() { }
			public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
			public override void SetLength(long value) { throw new NotSupportedException(); }
			public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
		}
	}
}
