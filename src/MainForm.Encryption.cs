/*
 * Encrypts dropped files and folders and writes each one as an EXE, HCF or ZIP output, chosen by
 * conData.OutputType. The drag-drop handler finds the node for the panel under the drop, looks up
 * its key and passes the paths to EncryptFilesAndDirectories. That method settles the save path
 * and the key for the output type, runs authentication, and hands the work to EncryptToExeOrHcf or
 * EncryptToZip. EncryptFile opens the source and target, putting an embedded executable first in
 * EXE mode, and EncryptData writes a plain header, an encrypted header block and the encrypted
 * body. The run shares stopFlg, resultFiles, curSize, authenticated, the CTMessageBox flags and
 * prog1, which EncryptFilesAndDirectories resets before the run and in its finally block.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Threading;
using System.Runtime.Remoting;
using System.Text.RegularExpressions;
using System.Management;
using Ionic.Zip;
using System.Reflection;

namespace CryptionTool
{
	/// <summary>
	/// Summary description for MainForm.
	/// </summary>
	public partial class MainForm : System.Windows.Forms.Form
	{
        #region Encryption

        /// <summary>
        /// 指定したファイルを暗号化する
        /// </summary>
        /// <param name="readFile">暗号化するファイル名(フルパス）</param>
        /// <param name="saveFile">暗号化後のファイル名(フルパス）</param>
        /// <param name="ki">暗号化キー</param>
        /// <param name="nextKey">次回暗号化キー</param>
        /// <param name="packFlag">暗号化するファイルがパックしているファイルかどうかのフラグ</param>
        private string EncryptFile(string readFile, string saveFile, KeyInfo ki, string nextKey, bool packFlag, long allSize)
		{
			// Returns the path actually written, which in EXE mode may differ from the saveFile
			// passed in. It returns null when the file is skipped, refused or fails; most failures
			// show a message box first.
			string[] showInfo = null;
			Stream fsRead = null;
			Stream fsWrite = null;
			string msg = null;
			CTMessageBox2 mbox = null;
			DialogResult rt;
			CTMessageBox cbox;
			int result;

			try
			{
				// In EXE mode ki.EncrypedExeFileId renames the target. With "1", C:\out\a.txt
				// becomes a name ending in "a_" with no extension; with "2", the extension becomes
				// ki.EncrypedExeFileIdValue; with a null id, the extension becomes
				// FILENAME_SUFFIX01.
				if ("EXE".Equals(conData.OutputType.ToUpper()))
				{
					if ("1".Equals(ki.EncrypedExeFileId))
					{
						saveFile = CombinePath(Path.GetDirectoryName(saveFile), Path.GetFileNameWithoutExtension(saveFile) + "_");
					}
					else if ("2".Equals(ki.EncrypedExeFileId))
					{
						saveFile = Path.ChangeExtension(saveFile, ki.EncrypedExeFileIdValue);
					}
                    else
                    {
                        if (ki.EncrypedExeFileId == null || "1".Equals(ki.EncrypedExeFileId))
                        {
                            saveFile = Path.ChangeExtension(saveFile, Constants.FILENAME_SUFFIX01);
                        }
                    }
					
				}
				// Holds the source name, its creation and last-write times as 14-digit
				// yyyyMMddHHmmss text, and the pack marker. EncryptData puts these into the
				// encrypted header.
				showInfo = new string[4];
				showInfo[0] = Path.GetFileName(readFile);
				showInfo[1] = File.GetCreationTime(readFile).ToString("yyyyMMddHHmmss");
				showInfo[2] = File.GetLastWriteTime(readFile).ToString("yyyyMMddHHmmss");
				if (packFlag)
				{
					// ZIP_FLAG marks a packed source; EncryptData blanks any other value in this
					// slot to spaces of ZIP_FLAG's length.
					showInfo[3] = Constants.ZIP_FLAG;
				}
				else
				{
					showInfo[3] = "";
				}
                // For a normal file, an open failure is reported. When fileCnt > 1 the user is
                // asked whether to go on, and "No" sets stopFlg and adds saveFile to resultFiles,
                // which EncryptFilesAndDirectories deletes when the run stops. In remote mode
                // nothing is asked and the file is skipped.
                if (!packFlag)
                {
                    try
                    {
                        fsRead = File.OpenRead(readFile);
                    }
                    catch (UnauthorizedAccessException uae)
                    {
                        //アクセス拒否
                        if (fileCnt > 1)
                        {
                            msg = CTMessage.MESSAGE016 + Environment.NewLine + CTMessage.MESSAGE000 + Environment.NewLine + "(" + readFile + ")";
                            mbox = new CTMessageBox2();
                            if (!isRemote)
                            {
                                rt = mbox.Show("Korkamuy Encryption", msg, 2, "q");
                                if (rt.Equals(DialogResult.No))
                                {
                                    stopFlg = true;
                                    resultFiles.Add(saveFile);
                                }
                            }

                            return null;
                        }
                        else
                        {
                            msg = CTMessage.MESSAGE016 + Environment.NewLine + "(" + readFile + ")";
                            mbox = new CTMessageBox2();
                            mbox.Show("Korkamuy Encryption", msg, 1, "e");
                            return null;
                        }

                    }
                    catch (IOException ioe)
                    {
                        if (fileCnt > 1)
                        {
                            msg = CTMessage.MESSAGE001 + Environment.NewLine + CTMessage.MESSAGE000 + Environment.NewLine + "(" + readFile + ")";
                            mbox = new CTMessageBox2();
                            if (!isRemote)
                            {
                                rt = mbox.Show("Korkamuy Encryption", msg, 2, "q");
                                if (rt.Equals(DialogResult.No))
                                {
                                    stopFlg = true;
                                    resultFiles.Add(saveFile);
                                }
                            }

                            return null;
                        }
                        else
                        {
                            msg = CTMessage.MESSAGE001 + Environment.NewLine + "(" + readFile + ")";
                            mbox = new CTMessageBox2();
                            mbox.Show("Korkamuy Encryption", msg, 1, "e");
                            return null;
                        }
                    }
                }
                else
                {
                    // For a packed source, any open failure just returns null without a message.
                    try
                    {
                        fsRead = File.OpenRead(readFile);
                    }
                    catch(Exception e)
                    {
                        if (fsRead != null)
                        {
                            fsRead.Close();
                        }
                    }

                    if(fsRead == null)
                    {
                        return null;
                    }
                }
                // Overwrite prompt. Result 1 sets YesAllFlag, so later existing targets are
                // overwritten without asking; 2 skips this file; 3 sets NoAllFlag, so this and
                // every later existing target are skipped. Any other result overwrites. In remote
                // mode existing targets are overwritten without a prompt.
                if (File.Exists(saveFile) && !isRemote)
				{
					if (CTMessageBox.NoAllFlag)
					{
						return null;
					}
					if (!CTMessageBox.YesAllFlag && !CTMessageBox.NoAllFlag)
					{
						cbox = new CTMessageBox();
						result = cbox.Show(saveFile);
						if (result == 1)
						{
							CTMessageBox.YesAllFlag = true;
						}
						else if (result == 2)
						{
							return null;
						}
						else if (result == 3)
						{
							CTMessageBox.NoAllFlag = true;
							return null;
						}
					}
				}
				// The target folder must exist before the read-only check and before the
				// FileStream is opened.
				if (!Directory.Exists(Path.GetDirectoryName(saveFile)))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(saveFile));
				}
				if (IsReadOnly(saveFile))
				{
					mbox = new CTMessageBox2();
					msg = CTMessage.MESSAGE002 + Environment.NewLine + "(" + saveFile + ")";
					mbox.Show("Korkamuy Encryption", msg, 1, "e");
					return null;
				}

                #region Writing of exe to file

                if ("EXE".Equals(conData.OutputType.ToUpper()))
				{
					// Copies into the target the first manifest resource whose trimmed,
					// upper-cased name ends in ".EXE". If none matches, reader stays null and the
					// exception that follows is handled by the outer catch.
					Assembly assembly = Assembly.GetExecutingAssembly();
					string[] resourceArray = assembly.GetManifestResourceNames();
					ArrayList l = new ArrayList();

					Stream reader = null;
					for (int i = 0; i < resourceArray.Length; i++)
					{
						if (resourceArray[i].Trim().ToUpper().EndsWith(".EXE"))
						{
							reader = assembly.GetManifestResourceStream(resourceArray[i]);
							break;
						}
					}
					byte[] exeBytes = new byte[reader.Length];
					reader.Read(exeBytes, 0, exeBytes.Length);
					reader.Close();


					try
					{
						fsWrite = new FileStream(saveFile, FileMode.Create);
						fsWrite.Write(exeBytes, 0, exeBytes.Length);
						fsWrite.Close();
						// Reopening in Append mode places everything written after this point
						// behind the executable bytes.
						fsWrite = new FileStream(saveFile, FileMode.Append);

						// Two fixed 100-byte fields follow the executable. Each is text encrypted
						// by TripleDES with XML_CRYPTION_KEY and space-padded by AppendSpace:
						// first nextKey, then the USER_NAME attribute of the root of
						// singleUserXmlDoc. Exactly 100 bytes of each are written.
						CryptionData cd = new CryptionData(CryptionData.ServiceProviderEnum.TripleDES, Constants.XML_CRYPTION_KEY);
						byte[] nextKeyByte = AppendSpace(cd.EncryptText(nextKey), 100);
						fsWrite.Write(nextKeyByte, 0, 100);
						//ライセンスキーを暗号化して書き込む
						nextKeyByte = AppendSpace(cd.EncryptText(singleUserXmlDoc.DocumentElement.Attributes.GetNamedItem("USER_NAME").Value), 100);
						fsWrite.Write(nextKeyByte, 0, 100);
					}
					catch (Exception e)
					{
						mbox = new CTMessageBox2();
						msg = CTMessage.MESSAGE001 + Environment.NewLine + "(" + saveFile + ")";
						mbox.Show("Korkamuy Encryption", msg, 1, "e");
						return null;
					}

				}
				else
				{
					try
					{
						fsWrite = new FileStream(saveFile, FileMode.Create);
					}
					catch (Exception e)
					{
						mbox = new CTMessageBox2();
						msg = CTMessage.MESSAGE001 + Environment.NewLine + "(" + saveFile + ")";
						mbox.Show("Korkamuy Encryption", msg, 1, "e");
						return null;
					}
				}

				#endregion

				// False means stopFlg was seen in the middle of the body. The partly written
				// target is then already in resultFiles, and the finally block closes both
				// streams.
				if (!EncryptData(fsRead, fsWrite, ki, showInfo, packFlag, allSize, saveFile))
				{
					return null;
				}

				// The streams are closed here and again in finally; closing a Stream that is
				// already closed does no harm.
				if (fsRead != null)
				{
					fsRead.Close();
				}
				if (fsWrite != null)
				{
					fsWrite.Close();
				}

				return saveFile;
			}
			catch (PathTooLongException ptle)
			{
				CTMessageBox2 box2 = new CTMessageBox2();
				string message = CTMessage.MESSAGE014 + Environment.NewLine + "(" + saveFile + ")";
				box2.Show("Korkamuy Encryption", message, 1, "e");
				return null;
			}
			catch (Exception e)
			{
				// 書きかけの暗号ファイルを残さない
				if (fsWrite != null)
				{
					// The handle is closed first so that File.Delete can remove the partly written
					// target.
					fsWrite.Close();
					File.Delete(saveFile);
				}
				mbox = new CTMessageBox2();
				msg = CTMessage.MESSAGE103 + Environment.NewLine + "(" + saveFile + ")";
				mbox.Show("Korkamuy Encryption", msg, 1, "e");
				return null;
			}
			finally
			{
				if (fsRead != null)
				{
					fsRead.Close();
				}
				if (fsWrite != null)
				{
					fsWrite.Close();
				}
			}
		}

		/// <summary>
		/// 指定したストリームを暗号化する
		/// </summary>
		private bool EncryptData(Stream fsRead, Stream fsWrite, KeyInfo ki, string[] headInfo, bool packFlg, long allSize, string saveFile)
		{
			// Writes, in this order: ENCRYPT_FLAG; in HCF mode a version caption and its MD5 hash;
			// then category, item name, the 8-character key start date and the algorithm name,
			// each space-padded to a fixed width; then one encrypted header block; then,
			// optionally, an encrypted update URL; then the body; and in EXE mode a size trailer.
			// Returns false only when stopFlg is set during the body loop.
			MemoryStream outMs = null;
			CryptionData cd = null;
			byte[] buffer = null;
			byte[] reBuffer = null;
			byte[] encryptedBuffer = null;
            string captionString = null;
            int readLength = 0;
			int fileDataSize = 0;
			// Null slots get blank text so that every header field still has content to pad to its
			// fixed width.
			if (headInfo[0] == null)
			{
				headInfo[0] = new string(' ', 100);
			}
			if (headInfo[1] == null)
			{
				headInfo[1] = new string(' ', 14);
			}
			if (headInfo[2] == null)
			{
				headInfo[2] = new string(' ', 14);
			}
			if (headInfo[3] == null || !headInfo[3].Equals(Constants.ZIP_FLAG))
			{
				headInfo[3] = new string(' ', Constants.ZIP_FLAG.Length);
			}

			// fileDataSize counts every byte this method writes except the update-URL section and
			// the trailer itself; the EXE trailer records it.
			buffer = Encoding.Default.GetBytes(Constants.ENCRYPT_FLAG);
			fsWrite.Write(buffer, 0, buffer.Length);
			fsWrite.Flush();
			fileDataSize = fileDataSize + buffer.Length;

            String version = "";
            HashComputor hashcomputor;

            if ("HCF".Equals(conData.OutputType.ToUpper()))
            {
                buffer = System.Text.Encoding.Default.GetBytes(Constants.FILE_VERSION_B);
                fsWrite.Write(buffer, 0, buffer.Length);
                fsWrite.Flush();
                fileDataSize = fileDataSize + buffer.Length;

                version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                version = ReplaceVersionNumber(version);

                buffer = System.Text.Encoding.Default.GetBytes(version);
                fsWrite.Write(buffer, 0, buffer.Length);
                fsWrite.Flush();
                fileDataSize = fileDataSize + buffer.Length;

                buffer = System.Text.Encoding.Default.GetBytes(Constants.FILE_VERSION_E);
                fsWrite.Write(buffer, 0, buffer.Length);
                fsWrite.Flush();
                fileDataSize = fileDataSize + buffer.Length;

                captionString = Constants.FILE_VERSION_B + version + Constants.FILE_VERSION_E;
                hashcomputor = new HashComputor();
                buffer = hashcomputor.GetHash(HashType.MD5, System.Text.Encoding.Default.GetBytes(captionString));
                fsWrite.Write(buffer, 0, buffer.Length);
                fsWrite.Flush();
                fileDataSize = fileDataSize + buffer.Length;
            }

			buffer = AppendSpace(ki.Category, Constants.CATEGORY_NAME_LENGTH);
			fsWrite.Write(buffer, 0, buffer.Length);
			fsWrite.Flush();
			fileDataSize = fileDataSize + buffer.Length;

			buffer = AppendSpace(ki.ItemName, Constants.ITEM_NAME_LENGTH);
			fsWrite.Write(buffer, 0, buffer.Length);
			fsWrite.Flush();
			fileDataSize = fileDataSize + buffer.Length;

			buffer = AppendSpace(ki.KeyStartDate, 8);
			fsWrite.Write(buffer, 0, buffer.Length);
			fsWrite.Flush();
			fileDataSize = fileDataSize + buffer.Length;

			buffer = AppendSpace(conData.Algorithm, Constants.ALGORITHM_TYPE_LENGTH);
			fsWrite.Write(buffer, 0, buffer.Length);
			fsWrite.Flush();
			fileDataSize = fileDataSize + buffer.Length;

			// The plaintext header is built up in outMs and then encrypted with a single
			// EncryptByteArray call. It holds AUTH_FLAG (only when authenticated), the encryption
			// time, ValidPeriod padded to 5, the file name, the two source times and the pack
			// field.
			outMs = new MemoryStream();

			if (authenticated)
			{
				buffer = Encoding.Default.GetBytes(Constants.AUTH_FLAG);
				outMs.Write(buffer, 0, buffer.Length);
				outMs.Flush();
			}

			//ヘッダ情報を暗号化して書き込む
			//ファイルにセットする時刻は暗号化時刻
			captionString = DateTime.Now.ToString("yyyyMMddHHmmss");

			// The time written is the moment of encryption, not either of the source file's own
			// times.
			buffer = Encoding.Default.GetBytes(captionString);
			outMs.Write(buffer, 0, buffer.Length);
			outMs.Flush();

			buffer = AppendSpace(ki.ValidPeriod, 5);
			outMs.Write(buffer, 0, buffer.Length);
			outMs.Flush();

			buffer = AppendSpace(headInfo[0], Constants.FILENAME_LENGTH);
			outMs.Write(buffer, 0, buffer.Length);
			outMs.Flush();

			buffer = AppendSpace(headInfo[1], 14);
			outMs.Write(buffer, 0, buffer.Length);
			outMs.Flush();

			buffer = AppendSpace(headInfo[2], 14);
			outMs.Write(buffer, 0, buffer.Length);
			outMs.Flush();

			buffer = AppendSpace(headInfo[3], Constants.ZIP_FLAG.Length);
			outMs.Write(buffer, 0, buffer.Length);
			outMs.Flush();

			// The same cd, built from the configured algorithm and ki.EncryptionKey, encrypts the
			// header, the URL and every body block, so all of them share one key.
			cd = new CryptionData(GetAlgorithm(conData.Algorithm), ki.EncryptionKey);

			buffer = cd.EncryptByteArray(outMs.ToArray());

			fsWrite.Write(buffer, 0, buffer.Length);
			fileDataSize = fileDataSize + buffer.Length;

			string updateUrl = GetUpdateUrl();
			// The URL is encrypted first. The 4-byte length of that ciphertext, from BitConverter
			// in the machine's byte order, is then encrypted and written ahead of it. Neither part
			// is added to fileDataSize.
			if (authenticated && !string.IsNullOrEmpty(updateUrl))
			{
				buffer = Encoding.Default.GetBytes(updateUrl);
				buffer = cd.EncryptByteArray(buffer);
				encryptedBuffer = cd.EncryptByteArray(BitConverter.GetBytes(buffer.Length));
				fsWrite.Write(encryptedBuffer, 0, encryptedBuffer.Length);
				fsWrite.Write(buffer, 0, buffer.Length);
			}

			//ファイルを暗号化して追加する
			int prog = 0;
			// Application.DoEvents lets queued UI events run, which is how stopFlg can change
			// while the loop runs. Each pass reads up to ENCRYPTION_BLOCK_SIZE bytes and encrypts
			// that chunk on its own.
			while (true)
			{
				Application.DoEvents();
				if (stopFlg)
				{
					resultFiles.Add(saveFile);
					return false;
				}
				buffer = new byte[Constants.ENCRYPTION_BLOCK_SIZE];
				readLength = fsRead.Read(buffer, 0, buffer.Length);
				if (readLength == 0)
				{
					break;
				}
				else if (readLength < Constants.ENCRYPTION_BLOCK_SIZE)
				{
					// A short read is trimmed to its real length, so a read of 1000 bytes is
					// encrypted as a 1000-byte array and no unused buffer bytes are encrypted.
					reBuffer = new byte[readLength];
					Array.Copy(buffer, 0, reBuffer, 0, readLength);
					buffer = new byte[readLength];
					Array.Copy(reBuffer, 0, buffer, 0, readLength);
				}
				// curSize is a field that grows across all files in the run, so prog is the
				// overall percentage: 250 bytes done of an allSize of 1000 gives 25.
				curSize += readLength;
			
				if (packFlg)
				{
                    prog = (int)((curSize * 100) / allSize);
				}
				else
				{
                    prog = (int)((curSize * 100) / allSize);
				}
				prog1.Position = prog;
                prog1.Text = prog1.Position.ToString() + "%";
				prog1.Refresh();


				encryptedBuffer = cd.EncryptByteArray(buffer);
				fsWrite.Write(encryptedBuffer, 0, encryptedBuffer.Length);
				fileDataSize = fileDataSize + encryptedBuffer.Length;
				fsWrite.Flush();
				encryptedBuffer = null;
				if (isRemote)
				{
					// In remote mode the same percentage is also sent to the remote side after
					// every block.
					SendEncOrDecProgress(Constants.PROG_TITLE, prog);
				}
			}

            // The trailer is fileDataSize in decimal, padded with spaces to 10 characters; 12345
            // is written as "12345" followed by five spaces.
            if ("EXE".Equals(conData.OutputType.ToUpper()))
            {
                //fileDataSize分をバッファに足す
                buffer = Encoding.Default.GetBytes(fileDataSize.ToString() + new string(' ', 10 - fileDataSize.ToString().Length));
                fsWrite.Write(buffer, 0, buffer.Length);
            }

			return true;
		}

        #endregion

        #region Versioning

        string ReplaceVersionNumber(string version)
        {
            string[] nums = null;

            if (version == null || version.Length == 0)
            {
                return version;
            }

            nums = version.Split('.');
            if (nums.Length > 2)
            {
                for (int n = 2; n < nums.Length; n++)
                {
                    nums[n] = System.Text.RegularExpressions.Regex.Replace(nums[n], "\\d", "0");
                }
            }
            return string.Join(".", nums);
        }

        #endregion

        #region GetFileName

        /// <summary>
        /// Rebuilds the source's folder, relative to basePath, under savePath, then names the file
        /// by output type. For C:\in\sub\a.txt with basePath C:\in, saveFolder "C:\in\sub\" loses
        /// its first 5 characters and becomes "\sub\". Any other output type returns null.
        /// </summary>
        private string GetFileName(string file, string basePath, string savePath)
		{
			string saveFile = null;

			string saveFolder = Path.GetDirectoryName(file);
			if (!saveFolder.EndsWith("\\"))
			{
				// The trailing backslash is added to saveFolder and removed from basePath, so the
				// cut leaves a leading separator on the relative part.
				saveFolder = saveFolder.PadRight(saveFolder.Length + 1, '\\');
			}
			if (basePath.EndsWith("\\"))
			{
				basePath = basePath.TrimEnd('\\');
			}
			saveFolder = saveFolder.Remove(0, basePath.Length);
			savePath = CombinePath(savePath, saveFolder);

			if ("EXE".Equals(conData.OutputType.ToUpper()))
			{
				// In EXE mode every dot becomes an underscore before the suffix: "a.txt" becomes
				// "a_txt" + FILENAME_SUFFIX01.
				string tmp = Regex.Replace(Path.GetFileName(file), "\\.", "_") + Constants.FILENAME_SUFFIX01;
				if (tmp == null)
				{
					return null;
				}
				saveFile = CombinePath(savePath, tmp);
			}
			else if ("HCF".Equals(conData.OutputType.ToUpper()))
			{
				saveFile = Path.GetFileName(file);
				if (!saveFile.EndsWith(Constants.FILENAME_SUFFIX02))
				{
					saveFile = Regex.Replace(saveFile, "\\.", "_") + Constants.FILENAME_SUFFIX02;
				}
				// A non-empty conData.Filename replaces the derived HCF name completely; only the
				// folder is kept.
				if (!string.IsNullOrEmpty(conData.Filename))
				{
					saveFile = conData.Filename;
				}

				saveFile = CombinePath(savePath, saveFile);
			}
			else if ("ZIP".Equals(conData.OutputType.ToUpper()))
			{
				saveFile = Path.GetFileName(file);
				saveFile = Regex.Replace(saveFile, "\\.", "_") + Constants.FILENAME_SUFFIX03;
				saveFile = CombinePath(savePath, saveFile);
			}
			return saveFile;
		}

		#endregion

		#region EncryptFilesAndDirectories

		/// <summary>
		/// Brings the form to the front, highlights the target panel, and uses the decryption
		/// handler to set the drop effect.
		/// </summary>
		private void encryption_DragEnter(object sender, DragEventArgs e)
		{
			this.Activate();
			drawBorderStyle((Panel)sender);
			decryption_DragEnter(sender, e);
		}

		private void encryption_DragLeave(object sender, System.EventArgs e)
		{
			clearBorderStyle();
		}

		/// <summary>
		/// 暗号化対象のドラッグ＆ドロップイベントのハンドラ
		/// </summary>
		private void encryption_DragDrop(Object sender, DragEventArgs e)
		{
			// pSet and allNodes are parallel: the panel's index in pSet picks its NodeInfo. A drop
			// on a panel that is not in pSet is ignored.
			NodeInfo ni = null;
			KeyInfo ki = null;

			string[] files = null;
            string msg = CTMessage.MESSAGE103;

            try
			{
				//変更枠を戻す
				clearBorderStyle();
				//選択されているノードを取得する
				for (int i = 0; i < pSet.Length; i++)
				{
					if (sender == pSet[i])
					{
						ni = (NodeInfo)allNodes[i];
						break;
					}
				}
				if (ni == null)
				{
					return;
				}

				#region DisableDecrypt
				// The test ignores case and surrounding spaces; "No" cancels the drop before any
				// key lookup.
				if ("true".Equals(ni.DisableDecrypt.ToLower().Trim()))
				{
                    CTMessageBox2 cbox = new CTMessageBox2();
						msg = CTMessage.MESSAGE113;
					System.Windows.Forms.DialogResult result = cbox.Show("Korkamuy Encryption", msg, 2, "q");
					if (result == System.Windows.Forms.DialogResult.No)
					{
						return;
					}
				}
				#endregion

				ki = FindEncryptionKey(singleUserXmlDoc.DocumentElement, ni);

				//Outlookのアイテムが渡されたら、、
				if (e.Data.GetDataPresent(DataFormats.UnicodeText))
				{
					StartOutLook(ki, e);
				}
				else if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					// WaitOne(0, false) tries the lock without waiting, so a drop that arrives
					// while a run holds it is dropped silently. The lock is released after
					// EncryptFilesAndDirectories, which catches its own exceptions.
					if (mRunLock.WaitOne(0, false))
					{
                        InitializeConData(true);
						files = (string[])e.Data.GetData(DataFormats.FileDrop);
						EncryptFilesAndDirectories(ki, files, "0");
						mRunLock.Release();
					}
				}
			}
			catch (Exception ex)
			{
				CTMessageBox2 cbox = new CTMessageBox2();
				msg = CTMessage.MESSAGE103;
				cbox.Show("Korkamuy Encryption", msg, 1, "e");
			}
		}

		/// <summary>
		/// 指定したファイルとディレクトリ（直下の）を関連付けられたプリンタを使って変換する
		/// </summary>
		private bool ConvertDocuments(string basePath, string conBasePath, string[] files, ref Hashtable convertedFiles, string format, ref int failureCnt)
		{
			// Files are converted directly; folders are expanded through GetAllFiles. Each
			// conversion runs fileConvertor.ConvertOneFile through BeginInvoke, polled every 10 ms
			// with DoEvents so the UI stays live. convertedFiles maps each source to its converted
			// path. A result of "-1" is not recorded, and null counts as a failure, listed in sb
			// and added to failureCnt. Returns false on stop, on a "No" answer or on an exception.
			string tmpFile = null;
			string[] dirFiles = null;
			IAsyncResult ar = null;
			int docCount = 0;

			try
			{
				if (files == null || files.Length == 0)
				{
					return true;
				}

				StringBuilder sb = new StringBuilder();

				FileConvertion fileConvertor = new FileConvertion(format, allPrinters);
				fileConvertor.SetPlainTextType(plainTextType);
				AsyncEventHandler aeh = new AsyncEventHandler(fileConvertor.ConvertOneFile);

				for (int i = 0; i < files.Length; i++)
				{
					if (stopFlg)
					{
						return false;
					}

					if (File.Exists(files[i]))
					{
						docCount = CheckConvertedDocument(new string[] { files[i] });
						// The conversion progress display is used only for the first batch of the
						// run; mIsFirstConverted is set back to true by
						// EncryptFilesAndDirectories.
						if (docCount > 0 && mIsFirstConverted)
						{
                            prog1.Position = 0;
                            prog1.Text = Constants.CONVERTING_INFO + prog1.Position.ToString() + "%";
                            prog1.Refresh();
							this.Update();
						}
						ar = aeh.BeginInvoke(basePath, conBasePath, files[i], out tmpFile, null, null);
						while (!ar.IsCompleted)
						{
							Application.DoEvents();
							Thread.Sleep(10);
						}
						aeh.EndInvoke(out tmpFile, ar);
						if (!"-1".Equals(tmpFile))
						{
							if (tmpFile == null)//失敗
							{
								sb.Append(files[i] + Environment.NewLine);
								failureCnt++;
							}
							// Hashtable.Add throws on a key that is already present; that lands in
							// the catch, which returns false.
							convertedFiles.Add(files[i], tmpFile);
						}
						this.Update();
						if (docCount > 0 && mIsFirstConverted)
						{
                            prog1.Position = 100;
                            prog1.Text = Constants.CONVERTING_INFO + prog1.Position.ToString() + "%";
                            mIsFirstConverted = false;
						}
					}
					else if (Directory.Exists(files[i]))
					{
						dirFiles = GetAllFiles(new string[] { files[i] });
						docCount = CheckConvertedDocument(dirFiles);
						if (docCount > 0 && mIsFirstConverted)
						{
                            prog1.Position = 0;
                            prog1.Text = Constants.CONVERTING_INFO + prog1.Position.ToString() + "%";
                            prog1.Refresh();
							this.Update();
						}
						for (int j = 0; j < dirFiles.Length; j++)
						{
							if (stopFlg)
							{
								return false;
							}
							ar = aeh.BeginInvoke(basePath, conBasePath, dirFiles[j], out tmpFile, null, null);
							while (!ar.IsCompleted)
							{
								Application.DoEvents();
								Thread.Sleep(10);
							}
							aeh.EndInvoke(out tmpFile, ar);
							if (!"-1".Equals(tmpFile))
							{
								if (tmpFile == null)
								{
									sb.Append(dirFiles[j] + Environment.NewLine);
									failureCnt++;
								}
								convertedFiles.Add(dirFiles[j], tmpFile);
								if (docCount > 0 && mIsFirstConverted)
								{
                                    // Integer steps, so a docCount of 3 adds 33 each time; the bar
                                    // is then set to 100 once the folder is done.
                                    prog1.Position = prog1.Position + 100/docCount;
                                    prog1.Text = Constants.CONVERTING_INFO + prog1.Position.ToString() + "%";
								}
							}
							this.Update();
						}
					}
					if (docCount > 0 && mIsFirstConverted)
					{
                        prog1.Position = 100;
                        prog1.Text = Constants.CONVERTING_INFO + prog1.Position.ToString() + "%";
						mIsFirstConverted = false;
					}
				}
				if (sb.Length > 0)
				{
					// With several files the user may go on or stop; a single file only shows the
					// error and returns true.
					if (fileCnt > 1)
					{
						CTMessageBox2 box = new CTMessageBox2();
						DialogResult rt = box.Show("Korkamuy Encryption", CTMessage.MESSAGE119 + CTMessage.MESSAGE000 + Environment.NewLine + Environment.NewLine + sb.ToString(), 2, "q");
						if (rt == DialogResult.No)
						{
							return false;
						}
					}
					else
					{
						CTMessageBox2 box = new CTMessageBox2();
						box.Show("Korkamuy Encryption", CTMessage.MESSAGE119 + Environment.NewLine + Environment.NewLine + sb.ToString(), 1, "e");
						return true;
					}
				}
				return true;
			}
			catch (Exception e)
			{
				CTMessageBox2 box = new CTMessageBox2();
				box.Show("Korkamuy Encryption", CTMessage.MESSAGE103, 1, "e");
				return false;
			}
		}

		/// <summary>
		/// 指定したファイル、ディレクトリを暗号化する
		/// </summary>
		/// <param name="disFlag">0 メッセージを表示する、　1 しない　、attach mode</param>
		private void EncryptFilesAndDirectories(KeyInfo ki, string[] files, string disFlag)
		{
			// Runs one whole encryption. Printer check, grouping of the paths, authentication,
			// save path, key, the per-type encryption, audit logging, optional deletion of
			// originals, the summary and the next-key registry write happen in this order. The
			// finally block restores the shared state even after an error.
			int productCnt = 0;				//製品版の数
			int trialCnt = 0;				//体験版の数
			string encryptKey = null;		//暗号化キー
			string enSavePath = null;
			Hashtable allDirectories = null;
			CTMessageBox2 cbox = null;
			ArrayList areaTypes = new ArrayList();
			bool printerExists = false;

			try
			{
				#region DocConvertment
				// When the chosen conversion has no printer, the user may continue without
				// conversion; printerExists is passed on to the encryptors.
				if (!Constants.NOT_CONVERT.Equals(conData.TransformType))
				{
					FileConvertion fileConvertor = new FileConvertion(conData.TransformType, allPrinters);
					printerExists = fileConvertor.CheckPrinterExists();
					if (!printerExists)
					{
						printerExists = false;
						CTMessageBox2 cbox2 = new CTMessageBox2();
						DialogResult result = cbox2.Show("Korkamuy Encryption", CTMessage.MESSAGE118, 2, "q");
						if (result == DialogResult.No)
						{
							return;
						}
					}
					else
					{
						printerExists = true;
					}
				}
				#endregion

				//暗号化パスを求める
				string filePath = Path.GetDirectoryName(files[0]);
				// Every dropped path is keyed to the parent folder of files[0]. A path that
				// appears twice makes Add throw, which ends in the generic error message.
				allDirectories = new Hashtable();
				foreach (string df in files)
				{
					allDirectories.Add(df, filePath);
				}

				if (allDirectories == null)
				{
					return;
				}

				//暗号化認証を行う
				int authResult = EncryptionAuthentication(ki, allDirectories);
				// -1 cancels the run. 1 sets authenticated, which makes EncryptData add AUTH_FLAG
				// and the update-URL section. Any other value continues without them.
				if (authResult == -1)
				{
					//ユーザが認証をキャンセルした場合のみ
					return;
				}
				else if (authResult == 1)
				{
					authenticated = true;
				}

				// The save path is settled once and stored in conData.EncSavePath: the source
				// folder or txtDefaultEnPath, depending on rdoEnSamePath.
				if (string.IsNullOrEmpty(conData.EncSavePath))
				{
					if (rdoEnSamePath.Checked)
					{
						conData.EncSavePath = filePath;
						enSavePath = conData.EncSavePath;
					}
					else
					{
						conData.EncSavePath = this.txtDefaultEnPath.Text;
						enSavePath = conData.EncSavePath;
					}
				}
				else
				{
					enSavePath = conData.EncSavePath;
				}
				if (!CheckOutputPath(enSavePath))
				{
					return;
				}
				if ("EXE".Equals(conData.OutputType.ToUpper()))
				{
					// For key type null or "1", GetKeyByCategoryAndItem supplies the key and also
					// fills encryptKey through ref. Otherwise %YY%, %MM% and %DD% in
					// ExeEncryptionKey become the current two-digit year, month and day, so
					// "k%MM%" in March becomes "k03".
					if (ki.EncryptionKeyType == null || ki.EncryptionKeyType.Equals("1"))
					{
						ki.EncryptionKey = GetKeyByCategoryAndItem(ki.Category, ki.ItemName, Constants.EXE_PASSWORD_TITLE, ref encryptKey);
					}
					else
					{
						string tmpKey = ki.ExeEncryptionKey;
						tmpKey = Regex.Replace(tmpKey, "%YY%", DateTime.Now.ToString("yy"));
						tmpKey = Regex.Replace(tmpKey, "%MM%", DateTime.Now.ToString("MM"));
						tmpKey = Regex.Replace(tmpKey, "%DD%", DateTime.Now.ToString("dd"));
						ki.EncryptionKey = tmpKey;
						encryptKey = tmpKey;
					}
				}
				if ("ZIP".Equals(conData.OutputType.ToUpper()))
				{
					if (ki.EncryptionKeyType == null || "1".Equals(ki.EncryptionKeyType))
					{
						ki.EncryptionKey = GetKeyByCategoryAndItem(ki.Category, ki.ItemName, Constants.ZIP_PASSWORD_TITLE, ref encryptKey);
					}
					else
					{
						// ZIP and HCF refuse fixed keys that still hold date placeholders, showing
						// MESSAGE121.
						Match mc = Regex.Match(ki.ExeEncryptionKey, "\\%YY\\%|\\%MM\\%|\\%DD\\%");
						if (mc.Success)
						{
							CTMessageBox2 box = new CTMessageBox2();
							box.Show("Korkamuy Encryption", CTMessage.MESSAGE121, 1, "e");
							return;
						}
						ki.EncryptionKey = ki.ExeEncryptionKey;
					}
				}
				if ("HCF".Equals(conData.OutputType.ToUpper()))
				{
					if ("2".Equals(ki.EncryptionKeyType))
					{
						Match mc = Regex.Match(ki.ExeEncryptionKey, "\\%YY\\%|\\%MM\\%|\\%DD\\%");
						if (mc.Success)
						{
							CTMessageBox2 box = new CTMessageBox2();
							box.Show("Korkamuy Encryption", CTMessage.MESSAGE121, 1, "e");
							return;
						}
						ki.EncryptionKey = ki.ExeEncryptionKey;
						// For an HCF fixed key, category and item name become single spaces, which
						// EncryptData pads into the plain header.
						ki.Category = " ";
						ki.ItemName = " ";
					}
				}


				// An empty key stops the run; in remote mode WM_USER_RESULT is posted to the
				// window titled DATADRAIN_TITLE.
				if (string.IsNullOrEmpty(ki.EncryptionKey))
				{
					CTMessageBox2 box = new CTMessageBox2();
					box.Show("Korkamuy Encryption", CTMessage.MESSAGE112, 1, "e");
					if (isRemote)
					{
						IntPtr ptrWnd = FindWindow(null, Constants.DATADRAIN_TITLE);

						PostMessage(ptrWnd, WM_USER_RESULT, 0, 0);
					}
					return;
				}

				//暗号化中は「Encrypt」ボタンを押せないようにしておく
				this.tclEncryption.Enabled = false;
				// Shared run state is reset here because EncryptFile and EncryptData read and
				// update it.
				resultFiles.Clear();
				stopFlg = false;
                StartProgressBar();
                mIsFirstConverted = true;
				ArrayList delFiles = new ArrayList();
				ArrayList delFolders = new ArrayList();
				if ("EXE".Equals(conData.OutputType.ToUpper()) || "HCF".Equals(conData.OutputType.ToUpper()))
				{
					EncryptToExeOrHcf(ki, allDirectories, encryptKey, filePath, enSavePath, ref areaTypes,
						ref productCnt, ref trialCnt, ref delFiles, ref delFolders, printerExists);
				}
				else if ("ZIP".Equals(conData.OutputType.ToUpper()))
				{
					EncryptToZip(ki, allDirectories, enSavePath, 
						ref productCnt, ref trialCnt, ref delFiles, ref delFolders, printerExists);
				}
				// On stop, the partial outputs collected in resultFiles are deleted, along with
				// empty folders under the default path.
				if (stopFlg)
				{
					DeleteFile(resultFiles);
					DeleteEmptyChildFolders(txtDefaultEnPath.Text);
					return;
				}

				encryptedFiles = delFolders;

				#region 後処理

				//ファイル・フォルダ情報を保存する
				if (NeedCansa(ki.Category))
				{
					// If saving the audit information does not return TOCLIENT_SUCCESS_FLAG, the
					// outputs are deleted, every file is counted as trial, and encryptedFiles is
					// cleared, which blocks deletion of the originals below.
					string saveResult = SaveKansaFileInfos(Constants.SAVE_FILE_INFO, ki.EncryptionKey, delFolders);
					if (!Constants.TOCLIENT_SUCCESS_FLAG.Equals(saveResult))
					{
						DeleteFile(delFolders);
						if (!Constants.CANCEL.Equals(saveResult) && !isRemote)
						{
							cbox = new CTMessageBox2();
							cbox.Show("Korkamuy Encryption", saveResult, 1, "i");
						}
						trialCnt = productCnt + trialCnt;
						productCnt = 0;
						encryptedFiles = null;
					}
				}

				// A failed audit (encryptedFiles cleared above) leaves the originals in place.
				if ("1".Equals(conData.DeleteFile) && encryptedFiles != null)
				{
					// Deletes the source files, then empty folders left under each dropped
					// directory.
					DeleteFile(delFiles);
					foreach (DictionaryEntry de in allDirectories)
					{
						if (Directory.Exists(de.Key.ToString()))
						{
							DeleteEmptyFolders(de.Key.ToString());
						}
					}
				}

				prog1.Position = 100;
				prog1.Text = prog1.Position + "%";

				if (disFlag.Equals("0"))
				{
					if (areaTypes.Count > 0 && rdoOutHcf.Checked && !isRemote)
					{
						string areainfo = BuildAreaChangeMessage(areaTypes);
						CTMessageBox3 msbox3 = new CTMessageBox3();
						msbox3.Show(areainfo);
					}

					cbox = new CTMessageBox2();
					string msg = CTMessage.MESSAGE105 + System.Environment.NewLine
						+ System.Environment.NewLine + CTMessage.MESSAGE106 + productCnt + System.Environment.NewLine
						+ CTMessage.MESSAGE107 + trialCnt;
					// In remote mode the summary appears only when there is at least one trial
					// result.
					if(!isRemote || trialCnt > 0)
					{
						cbox.Show("Korkamuy Encryption", msg, 1, "i");

					}
				}
				#endregion

				if ("EXE".Equals(conData.OutputType.ToUpper()) || "ZIP".Equals(conData.OutputType.ToUpper()))
				{
					// The next decryption key is saved only after at least one product output, and
					// only when the key came from GetKeyByCategoryAndItem. It is
					// TripleDES-encrypted under ITEMNAME_PREFIX + category + "_" + item.
					if (productCnt > 0)
					{
						//次回復号化用キーをレジストリに登録する
						if (ki.EncryptionKeyType == null || ki.EncryptionKeyType.Equals("1"))
						{
							CryptionData cd = new CryptionData(CryptionData.ServiceProviderEnum.TripleDES, Constants.XML_CRYPTION_KEY);
							encryptKey = cd.EncryptText(encryptKey);
							WriteRegisterKey(Constants.ITEMNAME_PREFIX + ki.Category + "_" + ki.ItemName, encryptKey);
						}

					}
				}
			}
			catch (Exception e)
			{
                cbox = new CTMessageBox2();
                cbox.Show("Korkamuy Encryption", CTMessage.MESSAGE103, 1, "e");
            }
			finally
			{
				if (authenticated)
				{
					authenticated = false;
				}

				if (isRemote)
				{
					// Retries until the registry write reports success, so the remote caller
					// always receives productCnt, even after an error.
					bool result = WriteRegisterKey("EncResult", productCnt.ToString());
					while (!result)
					{
						result = WriteRegisterKey("EncResult", productCnt.ToString());
					}
				}

				StopProgressBar();
				//元に戻す
				CTMessageBox.YesAllFlag = false;
				CTMessageBox.NoAllFlag = false;
				CTMessageBox.MultiFileFlag = true;				
				this.tclEncryption.Enabled = true;
			}
		}
		#endregion

	}
}
