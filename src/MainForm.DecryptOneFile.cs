/*
 * Decrypts one encrypted file, or a folder tree of them, into plain files or into temporary
 * archives that are queued for later extraction. DecryptOneFile reads a plain header (marker,
 * optional version block, category, item name, key start date, algorithm name) and finds a key in
 * one of three places: keys already entered in this session, keys in the configured nodes, or a
 * prompt. It then decrypts a 576-byte metadata block and streams the rest of the file in
 * fixed-size chunks. The method shares form state with the other members: stopFlg for
 * cancellation, the deleteFile list, the decZip* queues, allInputKeys, the progress counters and
 * reDecryptionFile. Its finally block always closes the streams, restores timestamps and queues
 * any output that is itself still encrypted.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Management;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Framework.Controls;
using Ionic.Zip;
using Ionic.Zlib;

namespace CryptionTool
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// 対象ファイルの復号化処理をする
		/// </summary>
		/// <param name="fileName">対象ファイル</param>
		/// <param name="basePath">対象ファイルのフォルダ</param>
		/// <returns>
		///	0:復号化成功(ZIPファイル、または復号後も暗号化ファイルの場合)
		///	1:復号化成功
		///	-1:復号化失敗
		///	-2:有効期限切れ
		///	-9:キャンセル
		/// </returns>
		private int DecryptOneFile(String fileName, String basePath , ref ArrayList deleteFile, Boolean isReDecryption, String rootFile, Boolean tempDecryption, String outTempPath)
		{
			// Bracket notes give [offset:length] inside the plain header; when a valid version
			// block follows the marker, every field after it moves down by that block's length.
			string encryptFlag;   //[0:14]    ("ENCRYPTEDBYHNS")
			byte[] keys;          //[0:232]   (Key information)
			string category;               // [0:100]          (Category)
			string itemName;     // [100:100]        (Item Name)
			string keyStartDate;     // [200:8]          (Key Starting Date)
			byte[] dataByteA = null;     // [232:n]          (Decrypted Data)
			byte[] dataByteADecrypt;     // [232:blocksize]          (Encryption Data)
			// These offsets describe the file, but the code reads these fields from the decrypted
			// metadata block, starting at 0, or at 2 when the authorization flag is present.
			string time1;	//[232:14]()
			string time2;	//[246:5]()
			string fileInfo;	//[251:512]()
			string createTime;	//[763:14]()
			string modifyTime;	//[777:14]()
			string folderFlg;	//[791:11]()

			DateTime timeDate;
			// 2005/08/03 ADD BEGIN
			DateTime createDateTime = DateTime.MinValue;
			DateTime modifyDateTime = DateTime.MinValue;
			// 2005/08/03 ADD END
			int intTmp = 0;
			int compareRet = 0;
			string outPath = null;
			string outFile = null;

			KeyInfo ki = null;
			string authFlag = null;

			string authUrl = null;

			// Both streams are closed in the finally block, so each early return below still
			// releases them.
			FileStream fileTmp = null;
			FileStream fileOut = null;
			int size = 0;
			int readSize = 0;
			string ZipFileTmp = null;

			// isSkipFile and isRunningFile stop the finally block from restoring timestamps;
			// isRunningFile also keeps the output off reDecryptionFile; isReDecryptionData turns a
			// successful result into 0.
			bool isSkipFile = false;
			bool isRunningFile = false;
			bool isReDecryptionData = false;

			try
			{
				// Pumping messages lets the cancel control set stopFlg; -9 tells callers to stop
				// the whole run.
				Application.DoEvents();
				if (stopFlg)
				{
					return -9;
				}
				try
				{
					fileTmp = File.OpenRead(fileName);
				}
				catch (UnauthorizedAccessException)
				{
					CTMessageBox2 msgBox = new CTMessageBox2();
					string errMessage = CTMessage.MESSAGE016 + System.Environment.NewLine + "(" + fileName + ")";
					msgBox.Show("Dordavik Encryption", errMessage, 1, "e");
					isRunningFile = true;
					// Removing the root file means the source is not deleted after this failure.
					deleteFile.Remove(rootFile);
					return -1;
				}
				catch (System.IO.IOException)
				{
					CTMessageBox2 msgBox = new CTMessageBox2();
					string errMessage = CTMessage.MESSAGE001 + System.Environment.NewLine + "(" + fileName + ")";
					msgBox.Show("Dordavik Encryption", errMessage, 1, "e");
					isRunningFile = true;
					deleteFile.Remove(rootFile);
					return -1;
				}
				// Chunk length for the decrypt loops; it becomes 4112 below when the algorithm is
				// Rijndael.
				size = 4104;
				//next -> header = 232
				keys = new Byte[232];
				// The first 232 bytes are the plain header when no version block is present.
				readSize = fileTmp.Read(keys, 0, 232);

				encryptFlag = GetStringFromByte(keys, 0, 14);
				if (!encryptFlag.Equals(Constants.ENCRYPT_FLAG))
				{
					CTMessageBox2 msgBox = new CTMessageBox2();
					string errMessage = CTMessage.MESSAGE201 + System.Environment.NewLine + "(" + fileName + ")";
					msgBox.Show("Dordavik Encryption", errMessage, 1, "e");
					isRunningFile = true;
					return -1;
				}

				intTmp = 14;
				int fileVerLen = 0;
				// Codes 5 and 6 mean a valid version block of fileVerLen bytes follows the marker;
				// every other non-zero code rejects the file.
				int versionChk = CheckVersion(keys, ref fileVerLen);
				switch (versionChk)
				{
					case 0:
						//no version block
						break;
					case 1:
						//not enough data for version chk.
					case 2:
						//empty for version
					case 3:
						//data for version changed another app.
						{
							CTMessageBox2 msgBox = new CTMessageBox2();
							string errMessage = CTMessage.MESSAGE231 + System.Environment.NewLine + "(" + fileName + ")";
							msgBox.Show("Dordavik Encryption", errMessage, 1, "e");
							isRunningFile = true;
							return -1;
						}
					case 4:
						//this installed app's version is older than this file data
						{
							CTMessageBox2 msgBox = new CTMessageBox2();
							string errMessage = CTMessage.MESSAGE232 + System.Environment.NewLine + "(" + fileName + ")";
							msgBox.Show("Dordavik Encryption", errMessage, 1, "e");
							isRunningFile = true;
							return -1;
						}
					case 5:
					case 6:
						// read the header again including the version block
						{
							// For example, with a 40-byte version block the header is re-read as
							// 272 bytes and category is read from offset 54 instead of 14.
							int headerSize = 232 + fileVerLen;
							fileTmp.Position = 0;
							keys = new Byte[headerSize];
							readSize = fileTmp.Read(keys, 0, headerSize);
							intTmp = intTmp + fileVerLen;
						}
						break;
					default:
						//Exception
						{
							CTMessageBox2 msgBox = new CTMessageBox2();
							string errMessage = CTMessage.MESSAGE204 + System.Environment.NewLine + "(" + fileName + ")";
							msgBox.Show("Dordavik Encryption", errMessage, 1, "e");
							isRunningFile = true;
							return -1;
						}
				}

				// Without a version block: category 14..114, item name 114..214, start date
				// 214..222, and a 10-character algorithm name 222..232, which ends exactly at the
				// 232-byte header.
				category = GetStringFromByte(keys, intTmp, 100);
				intTmp = intTmp + 100;
				itemName = GetStringFromByte(keys, intTmp, 100);
				intTmp = intTmp + 100;
				keyStartDate = GetStringFromByte(keys, intTmp, 8);
				intTmp = intTmp + 8;

				bool isDES = true;
				String algorithm = GetStringFromByte(keys, intTmp, 10);

				CryptionData.ServiceProviderEnum c_enc_algorithm = GetAlgorithm(algorithm);

				CryptionData cd = null;

				// Each key attempt rewinds to this position so the same encrypted metadata block
				// is read again.
				long fPosAfterGetKey = fileTmp.Position;

				// A blank category and item name mark a file made with a free-form key; each
				// configured key is tried in turn, and a key works when DecryptByteArray returns
				// non-null.
				if (category.Trim().Equals("") && itemName.Trim().Equals(""))
				{
					isDES = false;
					ArrayList settingKeys = getAllSettingKey();
					bool pwdWrong = false;
					if (settingKeys == null || settingKeys.Count == 0)
					{
						pwdWrong = true;
					}
					else
					{
						pwdWrong = true;
						for (int jj = 0; jj < settingKeys.Count; jj++)
						{
							encryptionKey = (string)settingKeys[jj];
							fileTmp.Position = fPosAfterGetKey;
							// 576 bytes is the encrypted form of the metadata block that follows
							// the header.
							dataByteA = new Byte[576];
							readSize = fileTmp.Read(dataByteA, 0, 576);
							if (c_enc_algorithm == CryptionData.ServiceProviderEnum.Rijndael)
							{
								size = 4112;
							}

							cd = new CryptionData(c_enc_algorithm, encryptionKey);
							dataByteA = cd.DecryptByteArray(dataByteA);
							if (dataByteA != null)
							{
								pwdWrong = false;
								break;
							}
						}
					}
					// if all key not match, user need to input key info again
					bool inputWrong = false;
					if (pwdWrong)
					{
						// After the dialog, the encryptionKey field is checked again; a blank
						// value, a cancelled dialog or a failed decrypt all count as wrong input
						// and end with -1.
						EncryptionKeyInputForm keyfrm = new EncryptionKeyInputForm();
						keyfrm.fileName = fileName;
						DialogResult dr = keyfrm.ShowDialog();
						if (dr == DialogResult.OK)
						{
							if (encryptionKey.Trim().Equals(""))
							{
								inputWrong = true;
							}
							else
							{
								fileTmp.Position = fPosAfterGetKey;
								dataByteA = new Byte[576];
								readSize = fileTmp.Read(dataByteA, 0, 576);
								if (c_enc_algorithm == CryptionData.ServiceProviderEnum.Rijndael)
								{
									size = 4112;
								}
								cd = new CryptionData(c_enc_algorithm, encryptionKey);
								dataByteA = cd.DecryptByteArray(dataByteA);
								if (dataByteA == null)
								{
									inputWrong = true;
								}
							}
						}
						else
						{
							inputWrong = true;
						}
					}
					if (inputWrong)
					{
						isRunningFile = true;
						deleteFile.Remove(rootFile);
						return -1;
					}
				}

				// Managed-key path: search the session cache and then FindDecryptionKey by
				// category, item and start date; a missing key, or DisableDecrypt set to "true",
				// falls back to a prompt.
				if (isDES)
				{
					//1. KeyInfo
					KeyInfo inKey = new KeyInfo();
					inKey.Category = category;
					inKey.ItemName = itemName;
					inKey.KeyStartDate = keyStartDate;

					ki = GetInputKey(inKey);

					if (ki == null || ki.EncryptionKey == null || (!string.IsNullOrEmpty(ki.DisableDecrypt) && ki.DisableDecrypt.ToLower().Equals("true")))
					{
						EncryptionKeyInputForm keyfrm = new EncryptionKeyInputForm();
						keyfrm.fileName = fileName;
						keyfrm.ShowDialog();
					}
					else
					{
						encryptionKey = ki.EncryptionKey;
					}

					if (encryptionKey.Equals(""))
					{
						isRunningFile = true;
						deleteFile.Remove(rootFile);
						return -1;
					}

					// No rewind is needed here because the stream is still right after the header.
					dataByteA = new Byte[576];
					readSize = fileTmp.Read(dataByteA, 0, 576);
					if (c_enc_algorithm == CryptionData.ServiceProviderEnum.Rijndael)
					{
						size = 4112;
					}
					cd = new CryptionData(c_enc_algorithm, encryptionKey);
					dataByteA = cd.DecryptByteArray(dataByteA);
					if (dataByteA == null)
					{
						isRunningFile = true;
						deleteFile.Remove(rootFile);
						return -1;
					}

					//if result is ok, put key info to all input keys
					if (ki == null)
					{
						ki = new KeyInfo();
						ki.Category = inKey.Category;
						ki.ItemName = inKey.ItemName;
						ki.KeyStartDate = inKey.KeyStartDate;
						ki.DisableDecrypt = "false";
					}
					else if (ki.EncryptionKey == null)
					{
						ki.Category = inKey.Category;
						ki.ItemName = inKey.ItemName;
						ki.KeyStartDate = inKey.KeyStartDate;
						if(ki.DisableDecrypt == null)
						{
							ki.DisableDecrypt = "false";
						}
					}
					ki.EncryptionKey = encryptionKey;
					allInputKeys.Add(ki);
				}
				// AUTHORIZATION
				bool isAuthorization = false;
				string updateUrl = null;
				// A key that requires authorization needs an update URL; without one the file is
				// rejected before any output is written.
				if (ki != null && ki.IsAuthorization != null && ki.IsAuthorization.Equals("true"))
				{
					isAuthorization = true;

					updateUrl = GetUpdateUrl();

					if (string.IsNullOrEmpty(updateUrl))
					{
						CTMessageBox2 msgBox = new CTMessageBox2();
						msgBox.Show("Dordavik Encryption", CTMessage.MESSAGE116, 1, "e");
						return -1;
					}
				}

				//has password
				int pwLen = 0;

				authFlag = "";
				// If the decrypted block starts with AUTH_FLAG, two more encrypted pieces follow
				// in the stream: a size block (8 bytes, or 16 for Rijndael) and an authority URL
				// of that length. The metadata fields then start at 2.
				authFlag = GetStringFromByte(dataByteA, 0, 2);
				authFlag = authFlag.Trim();
				if (authFlag.Equals(Constants.AUTH_FLAG))
				{
					intTmp = 2;

					//get password block size
					int attachSec = 8;
					if (c_enc_algorithm == CryptionData.ServiceProviderEnum.Rijndael)
					{
						attachSec = 16;
					}
					byte[] sizeDataByte = new byte[attachSec];
					fileTmp.Read(sizeDataByte, 0, attachSec);
					sizeDataByte = cd.DecryptByteArray(sizeDataByte);
					// The URL length comes from the first four bytes of the decrypted size block.
					pwLen = BitConverter.ToInt32(sizeDataByte, 0);

					//get password
					byte[] pwDataByte = new byte[pwLen];
					fileTmp.Read(pwDataByte, 0, pwLen);
					pwDataByte = cd.DecryptByteArray(pwDataByte);
					authUrl = Encoding.Default.GetString(pwDataByte);
				}
				else
				{
					intTmp = 0;
				}

				// Offsets with the flag: time1 2..16, time2 16..21, fileInfo 21..533, createTime
				// 533..547, modifyTime 547..561, folderFlg from 561; without the flag, each offset
				// is 2 lower.
				time1 = GetStringFromByte(dataByteA, intTmp, 14);
				intTmp = intTmp + 14;
				time2 = GetStringFromByte(dataByteA, intTmp, 5);
				intTmp = intTmp + 5;
				fileInfo = GetStringFromByte(dataByteA, intTmp, 512);
				intTmp = intTmp + 512;
				createTime = GetStringFromByte(dataByteA, intTmp, 14);
				intTmp = intTmp + 14;
				modifyTime = GetStringFromByte(dataByteA, intTmp, 14);
				intTmp = intTmp + 14;
				folderFlg = GetStringFromByte(dataByteA, intTmp, Constants.ZIP_FLAG.Length);
				Application.DoEvents();
				if (stopFlg)
				{
					return -9;
				}

				// Only top-level runs record the root file for later opening; nested
				// re-decryptions reuse the existing entry.
				if (!isReDecryption)
				{
				DecryptedFileInfo decFileInfo = new DecryptedFileInfo();
				decFileInfo.RootFile = rootFile;
				decFileInfo.OpenedFileName = "";
				decFileInfo.OpenFileOrOpenDirFlag = true;
				decryptedFileInfos.Add(decFileInfo);
				}

				// time1 is the start time and time2 a number of days; for example, start day D
				// with time2 "30" stays valid until D plus 30 days, and "0" never expires.
				timeDate = DateTime.ParseExact(time1, "yyyyMMddHHmmss", CultureInfo.CurrentCulture);
				compareRet = timeDate.AddDays(Int32.Parse(time2)).CompareTo(DateTime.Now);

				if ("0".Equals(time2) || compareRet >= 0)
				{
					// Archive payload: the output folder is the source folder, the destination
					// root (DecSavePath overrides the text box), or outTempPath for temporary
					// decryption.
					if (folderFlg.Equals(Constants.ZIP_FLAG))
					{
						if (!tempDecryption)
						{
							if (rdoSamePath.Checked)
							{
								outPath = Path.GetDirectoryName(fileName);
							}
							else
							{
								outPath = txtPath.Text.Trim();
								if (!string.IsNullOrEmpty(conData.DecSavePath))
								{
									outPath = conData.DecSavePath;
								}
							}
							// For a separate destination, the path is rebuilt as the destination
							// root plus the source folder's remainder after basePath; for example,
							// basePath C:\in and file C:\in\a\b give the remainder \a.
							if (!rdoSamePath.Checked)
							{
								outPath = Path.GetDirectoryName(fileName);
								outFile = txtPath.Text.Trim();
								if (!string.IsNullOrEmpty(conData.DecSavePath))
								{
									outFile = conData.DecSavePath;
								}
								outPath = outPath.Remove(0, basePath.Length);
								outPath = CombinePath(outFile, outPath);
							}
						}
						else
						{
							outPath = Path.GetDirectoryName(fileName);
							outFile = outTempPath;
							outPath = outPath.Remove(0, basePath.Length);
							outPath = CombinePath(outFile, outPath);
						}

						// The archive is written to a temp file; the finally block deletes it
						// unless it reached decZipFile.
						ZipFileTmp = Path.GetTempFileName();
						fileOut = new FileStream(ZipFileTmp, FileMode.Create);

						while (true)
						{
							Application.DoEvents();
							if (stopFlg)
							{
								return -9;
							}
							dataByteADecrypt = null;
							// Each chunk is decrypted on its own, so size must equal the
							// ciphertext chunk length; a short final read is trimmed so only real
							// bytes are decrypted.
							dataByteADecrypt = new Byte[size];
							readSize = fileTmp.Read(dataByteADecrypt, 0, size);
							if (readSize == 0)
							{
								break;
							}
							if (readSize < size)
							{
								byte[] tmpByteData;

								tmpByteData = new byte[readSize];
								Array.Copy(dataByteADecrypt, 0, tmpByteData, 0, readSize);

								dataByteADecrypt = new byte[readSize];
								Array.Copy(tmpByteData, 0, dataByteADecrypt, 0, readSize);
							}
							dataByteADecrypt = cd.DecryptByteArray(dataByteADecrypt);
							fileOut.Write(dataByteADecrypt, 0, dataByteADecrypt.Length);
							fileOut.Flush();

							if (stopFlg)
							{
								return -9;
							}

							if (!tempDecryption)
							{
								// This loop fills only half the progress bar (times 50), while the
								// plain-file loop fills the whole bar; with allSize 2000 and
								// curSize 1000 the bar shows 25 here and 50 there.
								curSize = curSize + readSize;
								int pos = (int)(curSize * 50 / allSize);
								prog2.Position = pos;
								prog2.Text = prog2.Position.ToString() + "%";
								prog2.Refresh();
								if (isRemote)
								{
									SendEncOrDecProgress(Constants.PROG_TITLE, pos);
								}
							}
						}

						fileOut.Close();

						//Authentication if isAuthentication is true
						if (isAuthorization || (authFlag.Equals(Constants.AUTH_FLAG)))
						{
							string[] authFiles = GetZipFileFullPath(outPath, ZipFileTmp);

							String auType = "01";
							string authority;
							string retVal;
							if (isAuthorization)
							{
								authority = updateUrl;
							}
							else
							{
								authority = authUrl;
							}
							retVal = Authentication(authority, ki.Category, ki.ItemName, authFiles, auType);
							if (retVal.Equals("NG"))
							{
								CTMessageBox2 msgBox = new CTMessageBox2();
								string errMessage = CTMessage.MESSAGE221 + System.Environment.NewLine + "(" + fileName + ")";
								msgBox.Show("Dordavik Encryption", errMessage, 1, "e");
								isRunningFile = true;
								deleteFile.Remove(rootFile);
								System.IO.File.Delete(ZipFileTmp);
								return -1;
							}
							else if (retVal.Equals("DN"))
							{
								CTMessageBox2 msgBox = new CTMessageBox2();
								msgBox.Show("Dordavik Encryption", CTMessage.MESSAGE222, 1, "e");
								isRunningFile = true;
								deleteFile.Remove(rootFile);
								System.IO.File.Delete(ZipFileTmp);
								return -1;
							}
						}

						// decZipFile, decZipRootFiles and decZipBasePath are appended together, so
						// the same index in each refers to the same archive.
						decZipFile.Add(ZipFileTmp);
						decZipRootFiles.Add(rootFile);

						// A nested re-decryption extracts next to its intermediate file;
						// DecSavePath still takes priority outside temporary decryption.
						if (isReDecryption)
						{
							outPath = Path.GetDirectoryName(fileName);
						}

						if (!tempDecryption && !string.IsNullOrEmpty(conData.DecSavePath))
						{
							outPath = conData.DecSavePath;
						}

						decZipBasePath.Add(outPath);
						// The source is queued for deletion only when the DeleteFile setting is
						// "1".
						if (!tempDecryption && "1".Equals(conData.DeleteFile) && !isReDecryption)
						{
							deleteFile.Add(fileName);
						}
						return 0;
					}

					// Plain-file payload: outFile is the target folder, built the same way as in
					// the archive branch.
					outPath = Path.GetDirectoryName(fileName);
					if (!tempDecryption)
					{
						if (rdoSamePath.Checked)
						{
							outFile = outPath;
						}
						else
						{
							outFile = txtPath.Text.Trim();
							if (!string.IsNullOrEmpty(conData.DecSavePath))
							{
								outFile = conData.DecSavePath;
							}
							outPath = outPath.Remove(0, basePath.Length);
							outFile = CombinePath(outFile, outPath);
						}
					}
					else
					{
						outFile = outTempPath;
						outPath = outPath.Remove(0, basePath.Length);
						outFile = CombinePath(outFile, outPath);
					}

					//fileName maybe zip file and ReDecryption file.
					//encrypted file may be ReDecryption file. we must save as file without ReDecryption
					if (isReDecryption)
					{
						outFile = Path.GetDirectoryName(fileName);
					}
					// Peeks at the next chunk without consuming it; if it decrypts to data that
					// starts with the encryption marker, the payload is itself encrypted.
					if (IsReDecryption(fileTmp, size, cd))
					{
						isReDecryptionData = true;
					}
					if (!tempDecryption && !string.IsNullOrEmpty(conData.DecSavePath))
					{
						outFile = conData.DecSavePath;
					}
					// fileInfo is the relative path stored in the file; IsPathUnder rejects any
					// result that resolves outside outFile, such as one that climbs out through
					// "..".
					outPath = CombinePath(outFile, fileInfo);
					if (!IsPathUnder(outFile, outPath))
					{
						isRunningFile = true;
						deleteFile.Remove(rootFile);
						return -1;
					}

					//Authentication if isAuthentication is true
					if (isAuthorization || (authFlag.Equals(Constants.AUTH_FLAG)))
					{
						string authority;
						if (isAuthorization)
						{
							authority = updateUrl;
						}
						else
						{
							authority = authUrl;
						}
						string[] authFiles = new string[] { outPath };
						String auType = "01";
						string retVal = Authentication(authority, ki.Category, ki.ItemName, authFiles, auType);
						if (retVal.Equals("NG"))
						{
							CTMessageBox2 msgBox = new CTMessageBox2();
							string errMessage = CTMessage.MESSAGE221 + System.Environment.NewLine + "(" + fileName + ")";
							msgBox.Show("Dordavik Encryption", errMessage, 1, "e");
							isRunningFile = true;
							deleteFile.Remove(rootFile);
							return -1;
						}
						else if (retVal.Equals("DN"))
						{
							CTMessageBox2 msgBox = new CTMessageBox2();
							msgBox.Show("Dordavik Encryption", CTMessage.MESSAGE222, 1, "e");
							isRunningFile = true;
							deleteFile.Remove(rootFile);
							System.IO.File.Delete(ZipFileTmp);
							return -1;
						}
					}

					// ファイルの存在チェック
					if (!tempDecryption)
					{
						// The Yes-All and No-All flags are static, so they carry across every file
						// in the run. Show returns 1 for yes to all, 2 for skip, 3 for skip all;
						// any other value overwrites this one file.
						if (System.IO.File.Exists(outPath))
						{
							if (CTMessageBox.NoAllFlag)
							{
								//skip
								if (isReDecryptionData)
								{
									// Nested encrypted output that is skipped is recorded in
									// decNotDeleteFile.
									decNotDeleteFile.Add(outPath);
									isRunningFile = true;
								}
								isSkipFile = true;
								deleteFile.Remove(rootFile);
								return -1;
							}
							else if (!CTMessageBox.YesAllFlag && !CTMessageBox.NoAllFlag)
							{
								CTMessageBox msgBox = new CTMessageBox();
								int messageRetVal = msgBox.Show(outPath);
								if (messageRetVal == 1)
								{
									CTMessageBox.YesAllFlag = true;
								}
								else if (messageRetVal == 2)
								{
									//skip
									isSkipFile = true;
									deleteFile.Remove(rootFile);
									if (isReDecryptionData)
									{
										isRunningFile = true;
										decNotDeleteFile.Add(outPath);
									}
									return -1;
								}
								else if (messageRetVal == 3)
								{
									//skip all
									CTMessageBox.NoAllFlag = true;
									isSkipFile = true;
									deleteFile.Remove(rootFile);
									if (isReDecryptionData)
									{
										isRunningFile = true;
										decNotDeleteFile.Add(outPath);
									}
									return -1;
								}
							}
						}
					}

					// The folder is created first so the read-only checks and FileStream have a
					// real directory to work with.
					if (!System.IO.Directory.Exists(outFile))
					{
						System.IO.Directory.CreateDirectory(outFile);
					}
					//read only
					if (IsReadOnly(outPath))
					{
						CTMessageBox2 msgBox = new CTMessageBox2();
						string errMessage = CTMessage.MESSAGE002 + System.Environment.NewLine + "(" + outPath + ")";
						msgBox.Show("Dordavik Encryption", errMessage, 1, "e");
						isRunningFile = true;
						deleteFile.Remove(rootFile);
						return -1;
					}
					if (IsReadOnlyDir(Path.GetDirectoryName(outPath)))
					{
						CTMessageBox2 msgBox = new CTMessageBox2();
						string errMessage = CTMessage.MESSAGE002 + System.Environment.NewLine + "(" + Path.GetDirectoryName(outPath) + ")";
						msgBox.Show("Dordavik Encryption", errMessage, 1, "e");
						isRunningFile = true;
						deleteFile.Remove(rootFile);
						return -1;
					}
					try
					{
						// 1 file
						fileOut = new FileStream(outPath, FileMode.Create);
					}
					catch
					{
						CTMessageBox2 msgBox = new CTMessageBox2();
						string errMessage = CTMessage.MESSAGE001 + System.Environment.NewLine + "(" + outPath + ")";
						msgBox.Show("Dordavik Encryption", errMessage, 1, "e");
						isRunningFile = true;
						deleteFile.Remove(rootFile);
						return -1;
					}

					// Same chunked decrypt as the archive loop, but writes straight to the final
					// file and scales progress to 100.
					while (true)
					{
						Application.DoEvents();
						if (stopFlg)
						{
							return -9;
						}
						dataByteADecrypt = null;
						dataByteADecrypt = new Byte[size];
						readSize = fileTmp.Read(dataByteADecrypt, 0, size);
						if (readSize == 0)
						{
							break;
						}
						if (readSize < size)
						{
							byte[] tmpByteData;

							tmpByteData = new byte[readSize];
							Array.Copy(dataByteADecrypt, 0, tmpByteData, 0, readSize);

							dataByteADecrypt = new byte[readSize];
							Array.Copy(tmpByteData, 0, dataByteADecrypt, 0, readSize);
						}
						dataByteADecrypt = cd.DecryptByteArray(dataByteADecrypt);
						fileOut.Write(dataByteADecrypt, 0, dataByteADecrypt.Length);
						fileOut.Flush();
						if (stopFlg)
						{
							return -9;
						}
						if (!tempDecryption)
						{
							curSize = curSize + readSize;
							int pos = (int)(curSize * 100 / allSize);
							prog2.Position = pos;
							prog2.Text = prog2.Position.ToString() + "%";
							prog2.Refresh();
							if (isRemote)
							{
								SendEncOrDecProgress(Constants.PROG_TITLE, pos);
							}
						}
					}

					// The parsed times are applied in the finally block, after the output stream
					// has been closed.
					createDateTime = DateTime.ParseExact(createTime, "yyyyMMddHHmmss", CultureInfo.CurrentCulture);
					modifyDateTime = DateTime.ParseExact(modifyTime, "yyyyMMddHHmmss", CultureInfo.CurrentCulture);

					if ("1".Equals(conData.DeleteFile) && !isReDecryption)
					{
						deleteFile.Add(fileName);
					}

					// The streams are closed here so the output can be reopened by IsReDecryption
					// and SetOpenFile below.
					if (fileTmp != null)
					{
						fileTmp.Close();
					}
					if (fileOut != null)
					{
						fileOut.Close();
					}
					//if decrypted file is not ReDecryption file, it can be opened by associated app.
					//if file type is ReDecryption then locked file and cannot open by associated app.
					if (!IsReDecryption(outPath) && (!tempDecryption))
					{
						SetOpenFile(outPath, rootFile);
					}
					// 0 tells callers the payload is still encrypted and needs another decryption
					// pass.
					if (isReDecryptionData)
					{
						return 0;
					}
					return 1;
				}
				else
				{
					// Expired file: answering Yes queues the source for deletion, except during
					// re-decryption.
					CTMessageBox2 msgBox = new CTMessageBox2();
					string errMessage = CTMessage.MESSAGE205 + System.Environment.NewLine + "(" + fileName + ")";
					DialogResult dr = msgBox.Show("Dordavik Encryption", errMessage, 2, "q");
					if (dr == DialogResult.Yes && !isReDecryption)
					{
						deleteFile.Add(fileName);
					}
					return -2;
				}
			}
			catch (System.IO.PathTooLongException)
			{
				CTMessageBox2 msgBox = new CTMessageBox2();
				msgBox.Show("Dordavik Encryption", CTMessage.MESSAGE014, 1, "e");
				deleteFile.Remove(rootFile);
				return -1;
			}
			catch (Exception)
			{
				// An exception raised while cancelling is reported as a cancel rather than a
				// failure.
				if (stopFlg)
				{
					return -9;
				}
				deleteFile.Remove(rootFile);
				return -1;
			}
			finally
			{
				// Cleanup runs on every exit path, including cancel and exceptions.
				if (fileTmp != null)
				{
					fileTmp.Close();
				}
				if (fileOut != null)
				{
					fileOut.Close();
				}
				// 中止・例外で解凍待ちに入らなかった一時ファイルを削除する
				if (ZipFileTmp != null && !decZipFile.Contains(ZipFileTmp))
				{
					File.Delete(ZipFileTmp);
				}
				// File.Exists is false for a null outPath, so early failures skip this step.
				if (File.Exists(outPath) && !isSkipFile && !isRunningFile && !stopFlg)
				{
				File.SetCreationTime(outPath, createDateTime);
				File.SetLastWriteTime(outPath, modifyDateTime);
				}

				// An intermediate file from a re-decryption pass is deleted once it has been
				// processed, unless it was kept in decNotDeleteFile.
				if (isReDecryption && File.Exists(fileName) && !decNotDeleteFile.Contains(fileName))
				{
					File.Delete(fileName);
				}
				// Output that still starts with the encryption marker is queued with its root file
				// for another decryption pass; remote runs skip this.
				if (!isRunningFile && IsReDecryption(outPath) && !isRemote)
				{
						reDecryptionFile.Add(outPath);
						decRootFiles.Add(rootFile);
				}
			}
		}
		/// <summary>
		/// Both paths are fully resolved, and the base gets exactly one trailing separator, so
		/// "C:\out" does not match "C:\outer\f". An empty base means the current directory, and the
		/// comparison ignores case.
		/// </summary>
		internal static bool IsPathUnder(string baseDir, string path)
		{
			string basePart = string.IsNullOrEmpty(baseDir) ? "." : baseDir;
			string fullBase = Path.GetFullPath(basePart).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
		}
		/// <summary>
		/// 設定済みの暗号化キー一覧を取得する
		/// </summary>
		/// <returns></returns>
		private ArrayList getAllSettingKey()
		{
			// Returns null when there are no nodes. Otherwise it collects the trimmed, non-blank
			// ExeEncryptionKey of each node whose key type is "2", and the list may be empty.
			if (allNodes == null || allNodes.Count <1)
			{
				return null;
			}
			ArrayList settingKeys = new ArrayList();
			for (int s = 0; s < allNodes.Count; s++)
			{
				NodeInfo nodeinfo = (NodeInfo)allNodes[s];
				if (nodeinfo.ExeEncryptionKey != null && !nodeinfo.ExeEncryptionKey.Trim().Equals("") && nodeinfo.EncryptionKeyType.Equals("2"))
				{
					settingKeys.Add(nodeinfo.ExeEncryptionKey.Trim());
				}
			}
			return settingKeys;
		}
		/// <summary>
		/// check file version
		/// </summary>
		/// <param name="inData"></param>
		/// <param name="verLength"></param>
		/// <returns></returns>
		private int CheckVersion(byte[] inData, ref int verLength)
		{
			// Runs on the 232-byte header, so the version block must fit in it. Layout from offset
			// 14: begin tag, version text, end tag, then a 16-byte MD5 over the tags and text.
			// Codes: 0 no block, 1 no end tag, 2 blank version, 3 digest mismatch, 4 file newer
			// than app, 5 file older, 6 same, -1 on exception.
			int base_pos = 14;
			try
			{
				//2. is "<FILE VERSION>"
				string prefix = GetStringFromByte(inData, base_pos, Constants.FILE_VERSION_B.Length);
				if (!prefix.Equals(Constants.FILE_VERSION_B))
				{
					return 0;
				}
				base_pos = base_pos + Constants.FILE_VERSION_B.Length;

				//3. is "</FILE VERSION>"
				string aFewData = GetStringFromByte(inData, base_pos, inData.Length - base_pos);
				int idx = aFewData.IndexOf(Constants.FILE_VERSION_E);
				// idx 0, an end tag directly after the begin tag, counts as a missing tag (1), not
				// as a blank version.
				if (idx <= 0 || idx > inData.Length)
				{
					return 1;
				}

				//5. is filever empty
				string fileVerInData = aFewData.Substring(0, idx);
				fileVerInData = fileVerInData.Trim();
				if (fileVerInData.Equals(""))
				{
					return 2;
				}

				string productversion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
				// headSize covers both tags and the version text; adding the 16-byte digest gives
				// the length the caller adds to header offsets.
				int headSize = Constants.FILE_VERSION_B.Length + idx + Constants.FILE_VERSION_E.Length;

				//6. is digest valid
				byte[] verDigest = GetSubByte(inData, 14 + headSize, 16);
				byte[] noDigestData = GetSubByte(inData, 14, headSize);
				HashComputor hashComputor = new HashComputor();
				byte[] realVerDigest = hashComputor.GetHash(HashType.MD5, noDigestData);
				if (!CompareBytes(verDigest, realVerDigest))
				{
					return 3;
				}

				verLength = headSize + 16;
				//4. is app version is older than file version
				int verRet = CompareVersion(fileVerInData, productversion);
				if (verRet == -1)
				{
					return 5;
				}
				else if (verRet == 1)
				{
					return 4;
				}

				return 6;
			}
			catch (Exception)
			{
				return -1;
			}
		}
		/// <summary>
		/// Compares only the first two dot-separated parts as integers; for example "2.3.9" and
		/// "2.3.1" compare equal, and "1.10" beats "1.9". Returns -1 when ver1 is lower, so a file
		/// version older than the app gives code 5.
		/// </summary>
		private int CompareVersion(string ver1, string ver2)
		{
			int len1, len2, ret;
			string[] ver1s, ver2s;

			ver1s = ver1.Split(new char[] { '.' });
			len1 = ver1s.Length;

			ver2s = ver2.Split(new char[] { '.' });
			len2 = ver2s.Length;

			int len = len1 <= len2 ? len1 : len2;

			if (len > 2)
			{
				len = 2;
			}

			for (int i = 0; i < len; i++)
			{
				ret = int.Parse(ver1s[i]).CompareTo(int.Parse(ver2s[i]));
				if (ret < 0)
				{
					return -1;
				}
				else if (ret > 0)
				{
					return 1;
				}
			}
			return 0;
		}

		/// <summary>
		/// Arrays are equal only when their lengths match and every byte matches.
		/// </summary>
		private bool CompareBytes(byte[] b1, byte[] b2)
		{
			if (b1.Length != b2.Length)
			{
				return false;
			}
			if (b1 == null || b2 == null)
			{
				return false;
			}
			for (int i = 0; i < b1.Length; i++)
			{
				if (b1[i] != b2[i])
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// 暗号化ファイルかどうかを判別
		/// </summary>
		/// <param name="fRead">FileStream</param>
		/// <param name="blockSize">blockSize</param>
		/// <param name="cd">暗号化する引数</param>
		/// <returns>true:暗号化ファイル false:通常ファイル</returns>
		private bool IsReDecryption(FileStream fRead, int blockSize, CryptionData cd)
		{
			// Reads one chunk and restores the stream position, so the caller's decrypt loop still
			// starts at the same chunk.
			long positionTmp = 0;
			try
			{
				positionTmp = fRead.Position;
				byte[] data = new byte[blockSize];
				int readLen = fRead.Read(data, 0, blockSize);
				if (readLen <= 0)
				{
					return false;
				}

				fRead.Seek(positionTmp, SeekOrigin.Begin);

				if (readLen < blockSize)
				{
					byte[] dataTemp;
					dataTemp = new byte[readLen];
					Array.Copy(data, 0, dataTemp, 0, readLen);

					data = new byte[readLen];
					Array.Copy(dataTemp, 0, data, 0, readLen);
				}


				// If decryption fails, any exception from the length check lands in the catch and
				// the result is false.
				data = cd.DecryptByteArray(data);
				byte[] encryptFlagBytes;
				string encryptFlag;
				if (data.Length >= 14)
				{
					encryptFlagBytes = new byte[14];
					Array.Copy(data, 0, encryptFlagBytes, 0, 14);
					// The first 14 decrypted bytes are compared with the encryption marker using
					// the system default encoding.
					encryptFlag = System.Text.Encoding.Default.GetString(encryptFlagBytes);
					if (encryptFlag.Equals(Constants.ENCRYPT_FLAG))
					{
						return true;
					}
				}
				return false;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// 暗号化ファイルかどうかを判別
		/// </summary>
		/// <param name="fileName">対象ファイル</param>
		/// <returns>true:暗号化ファイル false:通常ファイル</returns>
		private bool IsReDecryption(string fileName)
		{
			// Checks the first 14 raw bytes of a file on disk; a missing file or null path ends in
			// the catch and gives false.
			FileStream fRead = null;
			try
			{
				fRead = File.OpenRead(fileName);
				byte[] data = new byte[14];
				fRead.Read(data, 0, 14);

				string encryptFlag = System.Text.Encoding.Default.GetString(data);
				if (encryptFlag.Equals(Constants.ENCRYPT_FLAG))
				{
					return true;
				}
				return false;
			}
			catch
			{
				return false;
			}
			finally
			{
				if (fRead != null)
				{
					fRead.Close();
				}
			}
		}
		/// <summary>
		/// ディレクトリの復号化処理をする
		/// </summary>
		/// <param name="file">ディレクトリ</param>
		/// <param name="basePath">対象ファイルのフォルダ</param>
		/// <returns>
		///	0:復号化成功
		///	-1:復号化失敗
		///	-9:キャンセル
		/// </returns>
		private int DecryptDirectory(String file, String basePath , ref ArrayList deleteFile, Boolean isReDecryption)
		{
			// Files first, then subfolders by recursion. Every file is its own root file and is
			// never a temporary decryption. Results 1 and -1 update the tallies, 0 and -2 are not
			// counted, and -9 aborts the whole tree.
			try
			{
				String[] files = Directory.GetFiles(file);
				for (int i = 0; i < files.Length; i++)
				{
					int decRet = DecryptOneFile(files[i], basePath, ref deleteFile, isReDecryption, files[i], false,null);
					if (decRet == 1)
					{
						decryptionSuccessCnt++;
					}
					else if (decRet == -1)
					{
						decryptionFailureCnt++;
					}
					else if (decRet == -9)
					{
						return -9;
					}
				}
				String[] directories = Directory.GetDirectories(file);
				for (int i = 0; i < directories.Length; i++)
				{
					int decRet = DecryptDirectory(directories[i], basePath , ref deleteFile, isReDecryption);
					if (decRet == -9)
					{
						return -9;
					}
				}
				return 0;
			}
			catch (UnauthorizedAccessException)
			{
				CTMessageBox2 msgBox = new CTMessageBox2();
				string errMessage = CTMessage.MESSAGE016 + System.Environment.NewLine + "(" + file + ")";
				msgBox.Show("Dordavik Encryption", errMessage, 1, "e");
				decryptionFailureCnt++;
				return -1;
			}
			catch (System.IO.IOException)
			{
				// An IOException ends this folder silently, without adding to the failure count.
				return -1;
			}
		}
		/// <summary>
		/// 取得した鍵情報からユーザー入力された鍵情報をかえす
		/// </summary>
		/// <param name="ki">鍵情報(カテゴリー名、項目名、鍵開始日)</param>
		/// <returns></returns>
		private KeyInfo GetInputKey(KeyInfo ki)
		{
			// The session cache must match category, item name and start date all together;
			// otherwise the lookup goes on to FindDecryptionKey.
			int inputKeyCnt = 0;
			KeyInfo keyinfo = null;

			try
			{
				inputKeyCnt = allInputKeys.Count;
				if (inputKeyCnt > 0)
				{
					for (int i = 0; i < inputKeyCnt; i++)
					{
						keyinfo = (KeyInfo)allInputKeys[i];
						if (keyinfo.Category.Equals(ki.Category) && keyinfo.ItemName.Equals(ki.ItemName) && keyinfo.KeyStartDate.Equals(ki.KeyStartDate))
						{
							return keyinfo;
						}
					}
				}
				keyinfo = FindDecryptionKey(ki);
				return keyinfo;
			}
			catch (ThreadAbortException e)
			{
				throw e;
			}
		}


		private void decryption_SizeChanged(object sender, EventArgs e)
		{
			// Keeps label3 centred in the decryption panel whenever the panel is resized.
			label3.Location = new Point(decryption.Size.Width / 2 - label3.Size.Width / 2, decryption.Size.Height / 2 - label3.Size.Height / 2);
			return;
		}

		private void decryption_MouseDown(object sender, MouseEventArgs e)
		{
			// Pressing in the decryption area leaves only the decryption menu item enabled.
			this.miEncryption.Enabled = false;
			this.miSendMail.Enabled = false;
			this.miExeEdit.Enabled = false;
			this.miDecryption.Enabled = true;
		}

		private void label3_MouseDown(object sender, MouseEventArgs e)
		{
			// Same as the panel handler, except that miSendMail is left unchanged.
			this.miEncryption.Enabled = false;
			this.miExeEdit.Enabled = false;
			this.miDecryption.Enabled = true;
		}
	}
}
