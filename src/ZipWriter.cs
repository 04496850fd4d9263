/*
 * Writes the program's own pack archive, which FileCompressor builds and ZipReader reads back.
 * Layout, all little-endian:
 *   super header (4)  short count | byte method (4 = DEFLATE) | byte level
 *   each entry        short FdFlg (0 file, 1 folder) | short NameLength | int Size | int CompressedSize
 *                     | int CreateTime | int UpdateTime | byte[16] MD5 of the uncompressed data
 *                     | RelName in Encoding.Default, "\" as separator | raw deflate data (files only)
 * Sizes and MD5 are known only after compressing, so the header is written again afterwards; the
 * stream must be seekable. Progress goes to MainForm.CurSize and prog, and MainForm.StopFlg,
 * checked every 4 KB, ends Add with an exception.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace CryptionTool
{
	/// <summary>
	/// 圧縮ファイル作成クラス
	/// </summary>
	public class ZipWriter
	{
		private Stream stream;
		private BinaryWriter bw;

		public ZipWriter(Stream stream)
		{
			this.stream = stream;
			// BinaryWriter does not buffer; it is never closed, the caller closes the stream.
			this.bw = new BinaryWriter(stream);
		}

		/// <summary>
		/// 圧縮方式 (4 = DEFLATE)
		/// </summary>
		public byte Method { get; set; }

		/// <summary>
		/// 先頭の4バイトを書く
		/// </summary>
		public void WriteSuperHeader(short count, byte method, byte level)
		{
			bw.Write(count);
			bw.Write(method);
			bw.Write(level);
		}

		/// <summary>
		/// 件数を先頭に書き戻す (読込側は件数を使わず末尾まで読む)
		/// </summary>
		public void CloseHeaders(short count)
		{
			long pos = stream.Position;
			stream.Seek(0, SeekOrigin.Begin);
			bw.Write(count);
			stream.Seek(pos, SeekOrigin.Begin);
			stream.Flush();
		}

		/// <summary>
		/// basePath + entry.RelName のファイルまたはフォルダを追加する
		/// </summary>
		public void Add(ZipEntry entry, string basePath, byte level, Framework.Controls.XpProgressBar prog)
		{
			// A drive root packed as itself has no name of its own; nothing to write for it.
			string rel = entry.RelName == null ? "" : entry.RelName.TrimStart('\\', '/');
			if (rel.Length == 0)
			{
				return;
			}
			string src = basePath.TrimEnd('\\', '/') + Path.DirectorySeparatorChar + rel;
			entry.RelName = rel.Replace('/', '\\');
			entry.CompressedMethod = Method;
			bool isDir = Directory.Exists(src);
			entry.FdFlg = (short)(isDir ? 1 : 0);
			entry.CreateDateTime = Clamp(isDir ? Directory.GetCreationTime(src) : File.GetCreationTime(src));
			entry.UpdateDateTime = Clamp(isDir ? Directory.GetLastWriteTime(src) : File.GetLastWriteTime(src));

			long headerPos = stream.Position;
			WriteHeader(entry);
			if (isDir)
			{
				return;
			}

			long dataPos = stream.Position;
			long size = 0;
			byte[] hash;
			using (MD5 md5 = MD5.Create())
			using (FileStream fs = File.OpenRead(src))
			using (DeflateStream ds = new DeflateStream(stream, level == 0 ? CompressionLevel.NoCompression : CompressionLevel.Optimal, true))
			{
				byte[] buf = new byte[ZipConstants.COMPRESS_BLOCK_SIZE];
				int n;
				while (true)
				{
					Application.DoEvents();
					if (MainForm.StopFlg)
					{
						throw new OperationCanceledException();
					}
					if ((n = fs.Read(buf, 0, buf.Length)) <= 0) break;
					md5.TransformBlock(buf, 0, n, null, 0);
					ds.Write(buf, 0, n);
					size += n;
					if (size > int.MaxValue)
					{
						throw new IOException("2GB以上のファイルは圧縮できません: " + src);
					}
					MainForm.CurSize += n;
					ShowProgress(prog, MainForm.AllSize <= 0 ? 100 : (int)(MainForm.CurSize * 100 / MainForm.AllSize));
				}
				md5.TransformFinalBlock(buf, 0, 0);
				hash = md5.Hash;
			}
			// 空ファイルでも有効なdeflateデータ (最終の空ブロック) を残す
			if (stream.Position == dataPos)
			{
				stream.Write(new byte[] { 0x03, 0x00 }, 0, 2);
			}
			long endPos = stream.Position;
			entry.Size = (int)size;
			entry.CompressedSize = checked((int)(endPos - dataPos));
			entry.SetCrc(hash);

			// サイズとMD5を書き戻す
			stream.Seek(headerPos, SeekOrigin.Begin);
			WriteHeader(entry);
			stream.Seek(endPos, SeekOrigin.Begin);
		}

		private void WriteHeader(ZipEntry entry)
		{
			byte[] name = System.Text.Encoding.Default.GetBytes(entry.RelName);
			if (name.Length > 0xffff)
			{
				throw new PathTooLongException(entry.RelName);
			}
			bw.Write(entry.FdFlg);
			bw.Write((ushort)name.Length);
			bw.Write(entry.Size);
			bw.Write(entry.CompressedSize);
			bw.Write(entry.CreateTime);
			bw.Write(entry.UpdateTime);
			bw.Write(entry.GetCrc(), 0, 0x10);
			bw.Write(name);
		}

		/// <summary>
		/// 時刻の格納範囲 (1980～2043年) に収める
		/// </summary>
		internal static DateTime Clamp(DateTime t)
		{
			if (t.Year < 1980) return new DateTime(1980, 1, 1);
			if (t.Year > 2043) return new DateTime(2043, 12, 31, 23, 59, 59);
			return t;
		}

		internal static void ShowProgress(Framework.Controls.XpProgressBar prog, int pos)
		{
			if (prog == null) return;
			prog.Position = pos;
			prog.Text = prog.Position.ToString() + "%";
			prog.Refresh();
		}
	}
}
