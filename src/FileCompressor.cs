/*
 * Builds archives from a folder tree or a single file with ZipWriter, and reads them back with
 * ZipReader. It also has an in-memory variant for a byte buffer and helpers that list entry names
 * or total the uncompressed sizes. Packing first opens each file only to confirm it can be read,
 * then hands the entry name and base folder to the writer. The static MainForm.StopFlg, FileCnt
 * and isRemote decide whether to stop, prompt or stay silent on an unreadable file. Failures are
 * caught inside each method and come back as false, null or 0.
 */
using System;
using System.Collections;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.IO;
using System.Windows.Forms;

namespace CryptionTool
{
	/// <summary>
	/// 圧縮解凍クラス
	/// </summary>
	public class FileCompressor
	{
		public FileCompressor()
		{
		}
		
		/// <summary>
		/// ファイルからzipファイルを作る
		/// </summary>
		/// <param name="zipName"></param>
		/// <param name="basePath"></param>
		/// <param name="compressLevel"></param>
		public static void PackDirectory(string zipName, string basePath, byte compressLevel,Hashtable conFiles,String conBasePath,Framework.Controls.XpProgressBar prog)
		{
			// conFiles maps a listed path either to a replacement path that is read in its place,
			// or to null to skip it, and it must not be null. Replacement paths are named relative
			// to conBasePath; all other paths are named relative to the parent of basePath.
			ZipWriter writer = null;
			System.IO.Stream newZip = null;
			byte method = 0;
			ZipEntry entry = null;
			int count = 0;
			String sourcePath = null;
			bool packed = false;

			try 
			{
				newZip = new FileStream(zipName,FileMode.Create);
				writer = new ZipWriter(newZip);
				method = ZipConstants.DEFLATE;
				writer.Method = method;
				writer.WriteSuperHeader(0, method, compressLevel);
				ArrayList alFiles = new ArrayList(); 
				GetAllFiles(basePath, ref alFiles);
				//carry root Dir
				alFiles.Insert(0, basePath);
				// Unless basePath is a drive root such as C: or C:\, it is replaced by its parent
				// plus a trailing backslash so names keep the folder's own name. For D:\data\docs,
				// basePath becomes D:\data\ and D:\data\docs\a.txt is stored as docs\a.txt.
				if (!Regex.IsMatch(basePath, @"^\w:\\?$"))  //if not root path
				{
					basePath = Path.GetDirectoryName(basePath);
					if (!basePath.EndsWith(@"\")) 
					{
						basePath = basePath+@"\";
					}
				}
				if(conBasePath!=null && !Regex.IsMatch(conBasePath,  @"^\w:\\?$") && !conBasePath.EndsWith(@"\")){
					conBasePath +=@"\";
				}
				
				for (int i = 0; i < alFiles.Count; i++) 
				{
					// Checked before each item. Returning here skips CloseHeaders, and the finally
					// closes the stream and deletes the partial file.
					if(MainForm.StopFlg){
						return;
					}
					sourcePath = alFiles[i].ToString();
					if(conFiles.ContainsKey(alFiles[i].ToString())){
						// A null replacement drops this path from the archive without counting it.
						if(conFiles[alFiles[i].ToString()] == null){
							continue;
						}
						sourcePath = conFiles[alFiles[i].ToString()].ToString();
					}
					
					// Only files are probed; directories go straight to the writer. The stream is
					// opened just to test readability and is closed in the finally without being
					// read.
					if(File.Exists(sourcePath)){
						System.IO.Stream streamLinkFile = null;

						CTMessageBox2 msgBox = new CTMessageBox2();
						try
						{
							streamLinkFile = File.OpenRead(sourcePath);
						}
						catch(UnauthorizedAccessException)
						{
							// With more than one file in the job, the user may skip this file and
							// go on, or answer No to set StopFlg, which also ends later work. With
							// a single file, an error is shown and packing ends.
							if(MainForm.FileCnt > 1){
								String msg = CTMessage.MESSAGE016+System.Environment.NewLine+
									CTMessage.MESSAGE000+System.Environment.NewLine+
									"("+alFiles[i].ToString()+")";
								System.Windows.Forms.DialogResult result = msgBox.Show(Constants.FORM_TITLE,msg,2,"q");
								if(result.Equals(DialogResult.No)){
									MainForm.StopFlg = true;
									return;
								}else
								{
									continue;
								}
							}
							else
							{
								String msg = CTMessage.MESSAGE016+System.Environment.NewLine+
									"("+alFiles[i].ToString()+")";
								msgBox.Show(Constants.FORM_TITLE,msg,1,"e");
								return;
							}
						}
						catch(IOException)
						{
							if(MainForm.FileCnt > 1){
								String msg = CTMessage.MESSAGE001+System.Environment.NewLine+
											 CTMessage.MESSAGE000+System.Environment.NewLine+
											 "("+alFiles[i].ToString()+")";
								System.Windows.Forms.DialogResult result = msgBox.Show(Constants.FORM_TITLE,msg,2,"q");
								if(result.Equals(DialogResult.No)){
									MainForm.StopFlg = true;
									return;
								}else{
									continue;
								}
							}
							else{
								String msg = CTMessage.MESSAGE001+System.Environment.NewLine+
									          "("+alFiles[i].ToString()+")";
								msgBox.Show(Constants.FORM_TITLE,msg,1,"e");
								return;
							}
						}finally{
							if(streamLinkFile!=null){
								streamLinkFile.Close();
							}
						}
						
					}
					entry = new ZipEntry();
					if(conFiles.ContainsKey(alFiles[i].ToString())){
						entry.RelName = sourcePath.Remove(0, conBasePath.Length);
						writer.Add(entry,conBasePath, compressLevel, prog);
					}
					else{
						entry.RelName = alFiles[i].ToString().Remove(0, basePath.Length);
						writer.Add(entry, basePath, compressLevel, prog);
					}
					newZip.Flush();
					// count covers folders as well as files, and it is passed to CloseHeaders as
					// the total number of entries, which the header's short holds up to 32767.
					count++;
				}
			
				// CloseHeaders runs only when at least one entry was added. Any exception in this
				// try ends packing without a message, and every early return also ends it: the
				// finally then deletes the partly written file, so the caller's encryption of it
				// fails.
				if (count > 0)
					writer.CloseHeaders((short)Math.Min(count, short.MaxValue));
				packed = true;
			} 
			catch (Exception) 
			{ 
			} 
			finally
			{
				if(newZip != null){
					newZip.Close();
					if(!packed){
						File.Delete(zipName);
					}
				}
			}
		}
		
		/// <summary>
		/// 全ファイル
		/// </summary>
		/// <param name="directory"></param>
		/// <param name="alFiles"></param>
		private static void GetAllFiles(string directory, ref ArrayList alFiles)
		{
			// Appends entries depth-first, with each subfolder directly followed by its own
			// contents, so a parent always comes before its children in the list.
			string[] entries = null;
				entries = Directory.GetFileSystemEntries(directory);
			foreach ( string entry in entries ) 
			{
				alFiles.Add(entry);
				if ( Directory.Exists( entry ) ) 
				{
					GetAllFiles(entry, ref alFiles);
				}
			}
		}

		/// <summary>
		/// ファイルをzipファイルに圧縮
		/// </summary>
		/// <param name="zipFile"></param>
		/// <param name="file"></param>
		/// <param name="compressLevel"></param>
		/// <returns></returns>
		public static bool PackFile(string zipFile, string file, byte compressLevel,Framework.Controls.XpProgressBar prog)
		{
			ZipWriter writer = null;
			System.IO.Stream newZip = null;
			byte method = 0;
			ZipEntry entry = null;

			System.IO.Stream streamLinkFile = null;
			try 
			{
				CTMessageBox2 msgBox = new CTMessageBox2();
				try
				{
					// Readability is checked before the archive is created, so a failure here
					// leaves no archive file behind.
					streamLinkFile = File.OpenRead(file);
				}
				catch(UnauthorizedAccessException)
				{
					// When MainForm.isRemote is set, an access failure returns false without any
					// message.
					if(!MainForm.isRemote){
						if(MainForm.FileCnt > 1){
							if(!MainForm.isRemote){
								String msg = CTMessage.MESSAGE016+System.Environment.NewLine+
									CTMessage.MESSAGE000+System.Environment.NewLine+
									"("+file+")";
								System.Windows.Forms.DialogResult result = msgBox.Show(Constants.FORM_TITLE,msg,2,"q");
								if(result == DialogResult.No){
									MainForm.StopFlg = true;
								}
							}
						}
						else
						{
							String msg = CTMessage.MESSAGE016+System.Environment.NewLine+
								"("+file+")";
							msgBox.Show(Constants.FORM_TITLE,msg,1,"e");
						}
						return false;
					}
					return false;
				}
				catch(IOException)
				{
					// For other I/O failures, isRemote only suppresses the multi-file prompt; a
					// single-file job still shows the error.
					if(MainForm.FileCnt > 1){
						if(!MainForm.isRemote){
							String msg = CTMessage.MESSAGE001+System.Environment.NewLine+
								CTMessage.MESSAGE000+System.Environment.NewLine+
								"("+file+")";
							System.Windows.Forms.DialogResult result = msgBox.Show(Constants.FORM_TITLE,msg,2,"q");
							if(result.Equals(DialogResult.No)){
								MainForm.StopFlg = true;
							}
						}
					}
					else
					{
						String msg = CTMessage.MESSAGE001+System.Environment.NewLine+
							"("+file+")";
						msgBox.Show(Constants.FORM_TITLE,msg,1,"e");
					}
					return false;
				}
				finally
				{
					if(streamLinkFile!=null){
						streamLinkFile.Close();
					}
				}

				newZip = new FileStream(zipFile,FileMode.Create);
				writer = new ZipWriter(newZip);
				method = ZipConstants.DEFLATE;
				writer.Method = method;
				writer.WriteSuperHeader(0, method, compressLevel);

				entry = new ZipEntry();
				// The entry is named by the bare file name with the file's folder as the base, so
				// C:\in\a.xls is stored as a.xls.
				entry.RelName = Path.GetFileName(file);
				writer.Add(entry, Path.GetDirectoryName(file), compressLevel,prog);
				writer.CloseHeaders(1);
				return true;
			} 
			catch (Exception)
			{
				return false;
			}finally{
				try{
					// newZip is still null when the readability check failed; the empty catch
					// absorbs the resulting exception.
					newZip.Close();
				}
				catch{
				}
			}
		}

		/// <summary>
		///  zipファイル解凍
		/// </summary>
		/// <param name="zipFile"></param>
		/// <param name="dir"></param>
		/// <param name="prog"></param>
		/// <param name="writtenFiles"></param>
		/// <param name="keptFiles"></param>
		/// <returns></returns>
		public static bool UnpackZipFile(string zipFile, string dir, Framework.Controls.XpProgressBar prog,ref ArrayList writtenFiles,ref ArrayList keptFiles)
		{
			System.IO.Stream streamHugeFile = null;
			ZipReader reader = null; 
			
			try
			{	
				streamHugeFile = new FileStream(zipFile, FileMode.Open, FileAccess.Read);
				reader = new ZipReader(streamHugeFile, Path.GetFileNameWithoutExtension(zipFile));
				System.Collections.Generic.List<ZipEntry> entries = reader.GetAllEntries();
				// writtenFiles and keptFiles are handed to ExtractAll by reference. Returning true means
				// only that no exception was raised.
				reader.ExtractAll(entries, dir ,prog, ref writtenFiles, ref keptFiles);
				streamHugeFile.Close();
				return true;
			}
			catch (Exception)
			{
			    return false;
			}finally{
				try{
					streamHugeFile.Close();
				}
				catch{
				}
			}
		}

		public static byte[] UnpackData(byte[] packData,ref string keyFileDate)
		{
			System.IO.Stream streamHugeFile = new MemoryStream(packData);
			MemoryStream newStreamHugeFile = new MemoryStream();
			System.IO.Compression.DeflateStream zipStream = null;
			int size = 0;
			byte[] data = null;
			int regLength = 0;
			try 
			{
				ZipReader reader = new ZipReader(streamHugeFile, "");
				const byte MIN_HEADER_LENGTH = 0x04;
				regLength = MIN_HEADER_LENGTH; 
    			// The reader works from the shared stream position, so the seek past the 4-byte
    			// header must come before GetNextEntry. Decompression then continues from wherever
    			// the entry header ended.
    			streamHugeFile.Seek(regLength, SeekOrigin.Begin);

				ZipEntry entry;
				if ( (entry = reader.GetNextEntry()) != null) 
				{
					
					string strFile = Path.GetFileName(entry.RelName);
					// The update time is formatted to the minute, so 2024-03-15 10:30:45 gives
					// 202403151030.
					keyFileDate = entry.UpdateDateTime.ToString("yyyyMMddHHmm");
					if (strFile != string.Empty) 
					{
						zipStream = new DeflateStream(streamHugeFile, CompressionMode.Decompress, false);
						data = new byte[ZipConstants.COMPRESS_BLOCK_SIZE];
						while (true)
						{
							size = zipStream.Read(data, 0, data.Length);
							if (size <= 0) break;
							newStreamHugeFile.Write(data, 0, size);
							newStreamHugeFile.Flush();
						}
					}
				}
				// When there is no entry, or its name has no file part, nothing is written and an
				// empty array is returned; null signals only an exception.
				return newStreamHugeFile.ToArray();
			}
			catch (Exception) 
			{ 
				return null;
			}finally{
				if(zipStream != null){
					zipStream.Close();
				}
			}
		}

		/// <summary>
		/// 圧縮されたファイルを解凍し、以下のの情報を取得する。
		/// ファイル名（パス付）、ファイルサイズ、圧縮サイズ
		/// </summary>
		/// <param name="zipFile"></param>
		/// <returns></returns>
		public static String[] GetFileInfo(String zipFile){
			System.IO.Stream streamHugeFile = null;
			ZipReader reader = null; 
			try
			{
				System.Collections.ArrayList allFile = new ArrayList();
				streamHugeFile = new FileStream(zipFile, FileMode.Open, FileAccess.Read);
                reader = new ZipReader(streamHugeFile, Path.GetFileNameWithoutExtension(zipFile));
                System.Collections.Generic.List<ZipEntry> entries = reader.GetAllEntries();
				for(int i = 0;i<entries.Count;i++){
					// Only entries whose FdFlg is 0 are listed, by relative name; sizes are not
					// returned.
					if (entries[i].FdFlg == 0)
					{
						allFile.Add(entries[i].RelName);
					}
				}
				return (String[])allFile.ToArray(typeof(String));
			}
			catch (Exception) {return null;}
			 finally
			{
				try{
					streamHugeFile.Close();
				}
				catch(Exception)
				{}
				
			}
		}
		/// <summary>
		/// 全ファイルの合計容量
		/// </summary>
		/// <param name="zipFiles"></param>
		/// <returns></returns>
		public static long GetAllUncompressedFileSize(String[] zipFiles){
			System.IO.Stream streamHugeFile = null;
			ZipReader reader = null; 
			long fSize = 0;
			try
			{
				for(int j = 0;j<zipFiles.Length;j++){
					String zipFile = zipFiles[j];
					streamHugeFile = new FileStream(zipFile, FileMode.Open, FileAccess.Read);
                    reader = new ZipReader(streamHugeFile, Path.GetFileNameWithoutExtension(zipFile));
                    System.Collections.Generic.List<ZipEntry> entries = reader.GetAllEntries();
					for(int i = 0;i<entries.Count;i++){
						// The uncompressed sizes of every entry in every archive are summed into a
						// long, so archives holding 100 and 200 bytes and 50 bytes give 350.
						fSize += entries[i].Size;
					}
					streamHugeFile.Close();
				}
				// Any failure, including a missing archive, returns 0 and discards the partial
				// sum, so 0 does not tell empty archives apart from errors.
				return fSize;
			}
			catch (Exception) {return 0;}
			 finally
			{
				try{
					streamHugeFile.Close();
				}
				catch(Exception)
				{}
			}
		}
	}
}
