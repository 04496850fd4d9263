/*
 * Runs the encryption side of the main form and its startup. EncryptToExeOrHcf walks the selected
 * files and folders. An already-encrypted input is first decrypted into a temp folder. Each target
 * can then be converted through a printer and compressed before EncryptFile writes the output.
 * EncryptToZip makes the same walk but writes password-protected ZIP archives. Both methods share
 * form state with the rest of MainForm: the progress totals allSize and curSize, fileCnt, stopFlg
 * and resultFiles. MainForm_Load authenticates the user against the XML that LoadUserInfo
 * decrypts, builds the menus from it and then hides the form.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO;
using Framework.Controls;
using Microsoft.Win32;
using System.Xml;
using System.Management;
using Ionic.Zip;
using System.Runtime.InteropServices;

namespace CryptionTool
{
	// メインフォーム
	public partial class MainForm : System.Windows.Forms.Form
	{
		#region 暗号化実处理
		/// <summary>
		/// Keys of htFiles are source paths; each value is handed to GetFileName with savePath to
		/// build the output name. Loose files and the files inside a folder are encrypted one by
		/// one, unless CompressFolder is "1", in which case a folder is packed whole. Most outcomes
		/// add one to successCnt or failureCnt, and each success appends the source to alFiles and
		/// the output to alEnFiles and resultFiles. If a document conversion fails, the method sets
		/// stopFlg and returns at once.
		/// </summary>
		private void EncryptToExeOrHcf(KeyInfo ki, Hashtable htFiles, string nextKey,
			string basePath, string savePath, ref ArrayList areaChangeInfo,
			ref int successCnt, ref int failureCnt, ref ArrayList alFiles, ref ArrayList alEnFiles, bool hasPrinter)
		{
			string encFilename = null;
			string fileName = null;
			string[] files = null;
			string alignedName = null;
			// This is the path EncryptFile actually reads. It can be the source itself, a
			// decrypted temp copy, a converted document or a GUID-named compressed temp file.
			string fileToBeEncrypted = null;
			// Tells EncryptFile whether its input is an archive produced by FileCompressor.
			bool pressFlg = false;
			long allsizeTemp = 0;
			long cursizeTemp = 0;
			// The decryption and conversion temp folders. DeleteFolder clears them in every
			// per-file finally and once more when the method ends.
			string tempBasePath = null;
			string tempSavePath = null;
			string msgText = null;
			string transformType = null;
			string[] tempFiles = null;
			// Maps an input path to its converted document. A null value means the input is
			// skipped, and no counter changes here.
			Hashtable htConvFiles = null;
			NodeInfo ni = null;
			CTMessageBox2 msgbox = null;
			// Set when a re-encrypted file should produce a line in areaChangeInfo; it is reset
			// for every file.
			bool focusChg = false;

			try
			{
				files = new string[htFiles.Count];
				htFiles.Keys.CopyTo(files, 0);
				// curSize restarts for this run, and GetAllSize fills allSize with the total used
				// for progress.
				curSize = 0;
				GetAllSize(files, ref allSize);

				// カウントする時間を長くするため
				if ("1".Equals(conData.CompressFile) || "1".Equals(conData.CompressFolder))
				{
					// Compression reads the data a second time, so the total is doubled to match:
					// a 100 MB selection counts as 200 MB.
					allSize *= 2;
				}

				// 処理件数を取得する
				GetFileCount(files, ref fileCnt);
				// MultiFileFlag is static on CTMessageBox, so the value set here also affects
				// every later message box.
				if (FileCnt > 1)
				{
					CTMessageBox.MultiFileFlag = true;
				}
				else
				{
					CTMessageBox.MultiFileFlag = false;
				}

				// 変換後のキーワード
				transformType = conData.TransformType;
				
				// 変換後、変換前のファイル格納変数
				htConvFiles = new Hashtable();

                foreach (DictionaryEntry entry in htFiles)
                {
                    // Returning here still runs the outer finally, so the temp folders are
                    // removed.
                    if (stopFlg) return;
					if (File.Exists(entry.Key.ToString()))
					{
						try
						{
							focusChg = false;
							// 保存先のフルパスファイル名を取得する
							alignedName = GetFileName(entry.Key.ToString(), entry.Value.ToString(), savePath);

							// 暗号化ファイルの場合
							if (IsEncryptedFile(entry.Key.ToString()) && !isRemote)
							{
								fileToBeEncrypted = entry.Key.ToString();
								// 暗号化ファイルのカテゴリと項目を取得する
								ni = GetCategoryAndItem(entry.Key.ToString());
								// The category check applies only when HCF output is selected and
								// the header could be read.
								if (rdoOutHcf.Checked && ni != null)
								{
									// Asks before re-encrypting a file that already carries the
									// target category and item. It also asks for a file that
									// carries the " " pair, which GetCategoryAndItem stores for
									// empty header fields.
									if ((ni.Category.Equals(ki.Category) && ni.ItemName.Equals(ki.ItemName)) ||
										(" ".Equals(ni.Category) && " ".Equals(ni.ItemName)))
									{
										msgbox = new CTMessageBox2();
										// 警告メッセージ
										if (" ".Equals(ni.Category) && " ".Equals(ni.ItemName))
										{
											msgText = CTMessage.MESSAGE123 + Environment.NewLine + entry.Key.ToString();
										}
										else
										{
											msgText = CTMessage.MESSAGE120 + Environment.NewLine + entry.Key.ToString();
										}										
										if (!isRemote)
										{
											DialogResult dlgResult = msgbox.Show("Dordavik Encryption", msgText, 2, "q");//元のエンコードから再度暗号化しますか
											// Declining counts as a failure and skips the file;
											// the finally still runs.
											if (dlgResult == DialogResult.No)
											{
												failureCnt++;
												continue;
											}
										}
										// Example: re-encrypting an A/X file to A/X leaves
										// focusChg false. A blank-header file going to A/X sets
										// it, because both fields differ from " ".
										if (ni.Category.Equals(ki.Category) == false && ni.ItemName.Equals(ki.ItemName) == false)
										{
											focusChg = true;
										}
									}
									else
									{
										focusChg = true;
									}
								}
								else
								{
									// Outside HCF output this flag is always set. As a result, any
									// readable header adds an areaChangeInfo line after a
									// successful encryption.
									focusChg = true;
								}
								// 一時フォルダを作る
								tempBasePath = GetTempBasePath();
								if (!Directory.Exists(tempBasePath))
								{
									Directory.CreateDirectory(tempBasePath);
								}
								// 複合化処理を実行する
								allsizeTemp = allSize;
								cursizeTemp = curSize;
								bool decrypted = DecryptOneFileForTempUse(entry.Key.ToString(), basePath, tempBasePath, false, null);
								allSize = allsizeTemp;
								curSize = cursizeTemp;
								if (!decrypted)
								{
									failureCnt++;
									continue;
								}
								// The decrypted result is taken to be the first entry of the temp
								// folder. If the folder is empty, the index throws and the catch
								// below counts a failure.
								tempFiles = Directory.GetFileSystemEntries(tempBasePath);
								// Conversion runs only when TransformType is not NOT_CONVERT and a
								// printer is available. A false result stops the whole run, not
								// just this file.
								if (!Constants.NOT_CONVERT.Equals(transformType))
								{
									if (hasPrinter)
									{
										tempSavePath = GetTempBasePath();
										// Office Doc zToConvert PDF or XPS.
										if(!ConvertDocuments(tempBasePath, tempSavePath, tempFiles, ref htConvFiles, transformType, ref failureCnt))
										{
											stopFlg = true;
											return;
										}
									}
								}
								if (File.Exists(tempFiles[0]))
								{
									fileToBeEncrypted = tempFiles[0];
									// A converted document replaces the decrypted file. A null
									// mapping skips the file.
									if (htConvFiles.ContainsKey(fileToBeEncrypted))
									{
										if (htConvFiles[fileToBeEncrypted] == null)
										{
											continue;
										}
										else
										{
											fileToBeEncrypted = htConvFiles[fileToBeEncrypted].ToString();
										}
									}									
									if ("1".Equals(conData.CompressFile))
									{
										// The compressed copy gets a fresh GUID name in the system
										// temp folder, so parallel inputs never collide.
										encFilename = Guid.NewGuid().ToString();
										encFilename = CombinePath(Path.GetTempPath(), encFilename);
										if (FileCompressor.PackFile(encFilename, fileToBeEncrypted, 1, prog1))
										{
											fileToBeEncrypted = encFilename;
											pressFlg = true;
										}
										else
										{
											failureCnt++;
											continue;
										}
									}
									else
									{
										pressFlg = false;
									}
								}
								else if (Directory.Exists(tempFiles[0]))
								{
									pressFlg = true;
									encFilename = Guid.NewGuid().ToString();
									encFilename = CombinePath(Path.GetTempPath(), encFilename);
									if ("1".Equals(conData.CompressFile))
									{
										FileCompressor.PackDirectory(encFilename, tempFiles[0], 1, htConvFiles, tempSavePath, prog1);
									}
									else
									{
										FileCompressor.PackDirectory(encFilename, tempFiles[0], 0, htConvFiles, tempSavePath, prog1);
									}
									fileToBeEncrypted = encFilename;
								}
								// A null result means the encryption failed. allSize is passed so
								// progress is reported against the run total.
								fileName = EncryptFile(fileToBeEncrypted, alignedName, ki, nextKey, pressFlg, allSize);
								if (fileName != null)
								{
									successCnt++;
									alFiles.Add(entry.Key.ToString());
									alEnFiles.Add(alignedName);
									resultFiles.Add(alignedName);
									// An area-change line needs the old header (ni) to name the
									// source category and item.
									if (focusChg && ni != null)
									{
										//狂乱処理対象ファイルが複合化された場合、出力先情報を収集する
										areaChangeInfo.Add(BuildFileAreaChangeInfo(entry.Key.ToString(), ni.Category, ni.ItemName, ki.Category, ki.ItemName));
									}
								}
								else
								{
									failureCnt++;
								}
								// This ends the encrypted-file branch. Execution still passes
								// through the finally below.
								continue;
							}
							else
							{
								// This is the plain-file branch. Conversion here works from
								// basePath rather than from a temp folder.
								if (!Constants.NOT_CONVERT.Equals(transformType))
								{
									if (hasPrinter)
									{
										tempSavePath = GetTempBasePath();
										// Office Doc zToConvert PDF or XPS.
										string[] filesToConvert = {entry.Key.ToString()};
										if(!ConvertDocuments(basePath, tempSavePath, filesToConvert, ref htConvFiles, transformType, ref failureCnt))
										{
											stopFlg = true;
											return;
										}
									}
								}
								if ("1".Equals(conData.CompressFile))
								{
									encFilename = Guid.NewGuid().ToString();
									encFilename = CombinePath(Path.GetTempPath(), encFilename);
									fileToBeEncrypted = entry.Key.ToString();
									if (htConvFiles.ContainsKey(fileToBeEncrypted))
									{
										if (htConvFiles[fileToBeEncrypted] == null)
										{
											continue;
										}
										else
										{
											fileToBeEncrypted = htConvFiles[fileToBeEncrypted].ToString();
										}
									}
									if (FileCompressor.PackFile(encFilename, fileToBeEncrypted, 1, prog1))
									{
										pressFlg = true;
										fileToBeEncrypted = encFilename;
									}
									else
									{
										failureCnt++;
										continue;
									}
								}
								else
								{
									pressFlg = false;
									fileToBeEncrypted = entry.Key.ToString();
									if (htConvFiles.ContainsKey(fileToBeEncrypted))
									{
										if (htConvFiles[fileToBeEncrypted] == null)
										{
											continue;
										}
										else
										{
											fileToBeEncrypted = htConvFiles[fileToBeEncrypted].ToString();
										}
									}
								}
								fileName = EncryptFile(fileToBeEncrypted, alignedName, ki, nextKey, pressFlg, allSize);
								if (fileName != null)
								{
									successCnt++;
									alFiles.Add(entry.Key.ToString());
									alEnFiles.Add(alignedName);
									resultFiles.Add(alignedName);
								}
								else
								{
									failureCnt++;
									continue;
								}
							}
						}
						catch (Exception)
						{
							failureCnt++;
						}
						finally
						{
							// 一時ファイルを削除する
							DeleteFolder(tempBasePath);
							DeleteFolder(tempSavePath);
						}
					}
					else if (Directory.Exists(entry.Key.ToString()))
					{
						try
						{
							// 選択したフォルダ(最上階のフォルダ)
							Directory.GetFiles(entry.Key.ToString());
						}
						catch (UnauthorizedAccessException)
						{
							msgbox = new CTMessageBox2();
							failureCnt++;
							// エラー回数をカウントしてフォルダ処理を中止する
							if (fileCnt > 1)
							{
								msgText = CTMessage.MESSAGE016 + Environment.NewLine + CTMessage.MESSAGE000 + Environment.NewLine + "(" + entry.Key.ToString() + ")";
								if (!isRemote)
								{
									DialogResult dlgResult = msgbox.Show("Dordavik Encryption", msgText, 2, "q");//処理対象を継続しますか
									if (dlgResult == DialogResult.No)
									{
										stopFlg = true;
										break;
									}
								}

								continue;
							}
							else
							{
								// For a single selection the error is shown and the loop ends.
								msgText = CTMessage.MESSAGE016 + Environment.NewLine + "(" + entry.Key.ToString() + ")";
								msgbox.Show("Dordavik Encryption", msgText, 1, "e");
								break;
							}
						}
						// フォルダに圧縮しない場合、所属するファイルを取得する
						if (!"1".Equals(conData.CompressFolder))
						{
							// Expands the folder recursively. The list of top-level keys held in
							// files is replaced, which is harmless because the outer loop
							// enumerates htFiles.
							files = GetAllFiles(new string[] { entry.Key.ToString() });

							for (int i = 0; i < files.Length; i++)
							{
								try
								{
									if (stopFlg) return;
									focusChg = false;
									// 保存先のフルパスファイル名を取得する
									alignedName = GetFileName(files[i], entry.Value.ToString(), savePath);

									// 暗号化ファイルの場合
									if (IsEncryptedFile(files[i]) && !isRemote)
									{
										// Starts as the folder path, then is replaced by the
										// decrypted, converted or packed file before EncryptFile
										// is called.
										fileToBeEncrypted = entry.Key.ToString();
										// 暗号化ファイルのカテゴリと項目を取得する
										ni = GetCategoryAndItem(files[i]);
										// Unlike the top-level loop, this check does not depend on
										// rdoOutHcf. Every readable header is compared with the
										// target key.
										if (ni != null)
										{
											if ((ni.Category.Equals(ki.Category) && ni.ItemName.Equals(ki.ItemName)) ||
												(" ".Equals(ni.Category) && " ".Equals(ni.ItemName)))
											{
												msgbox = new CTMessageBox2();		
												// 警告メッセージ
												if (" ".Equals(ni.Category) && " ".Equals(ni.ItemName))
												{
													msgText = CTMessage.MESSAGE123 + Environment.NewLine + files[i];
												}
												else
												{
													msgText = CTMessage.MESSAGE120 + Environment.NewLine + files[i];
												}
												if (!isRemote)
												{
													DialogResult dlgResult = msgbox.Show("Dordavik Encryption", msgText, 2, "q");//元のエンコードから再度暗号化しますか
													if (dlgResult == DialogResult.No)
													{
														failureCnt++;
														continue;
													}
												}
												if (ni.Category.Equals(ki.Category) == false && ni.ItemName.Equals(ki.ItemName) == false)
												{
													focusChg = true;
												}
											}
											else
											{
												focusChg = true;
											}
										}
										else
										{
											focusChg = true;
										}
										// 一時フォルダを作る
										tempBasePath = GetTempBasePath();
										if (!Directory.Exists(tempBasePath))
										{
											Directory.CreateDirectory(tempBasePath);
										}
										// 複合化処理を実行する
										allsizeTemp = allSize;
										cursizeTemp = curSize;
										// files[i] is decrypted against basePath into a fresh temp
										// folder, and the saved progress totals are restored
										// afterwards.
										bool decrypted = DecryptOneFileForTempUse(files[i], basePath, tempBasePath, false, null);
										allSize = allsizeTemp;
										curSize = cursizeTemp;
										if (!decrypted)
										{
											failureCnt++;
											continue;
										}
										// As above, the first temp entry is the decrypted result.
										tempFiles = Directory.GetFileSystemEntries(tempBasePath);
										if (!Constants.NOT_CONVERT.Equals(transformType))
										{
											if (hasPrinter)
											{
												tempSavePath = GetTempBasePath();
												// Office Doc zToConvert PDF or XPS
												if(!ConvertDocuments(tempBasePath, tempSavePath, tempFiles, ref htConvFiles, transformType, ref failureCnt))
												{
													stopFlg = true;
													return;
												}
											}
										}
										if (File.Exists(tempFiles[0]))
										{
											fileToBeEncrypted = tempFiles[0];
											if (htConvFiles.ContainsKey(fileToBeEncrypted))
											{
												if (htConvFiles[fileToBeEncrypted] == null)
												{
													continue;
												}
												else
												{
													fileToBeEncrypted = htConvFiles[fileToBeEncrypted].ToString();
												}
											}	
											if ("1".Equals(conData.CompressFile))
											{
												encFilename = Guid.NewGuid().ToString();
												encFilename = CombinePath(Path.GetTempPath(), encFilename);
												if (FileCompressor.PackFile(encFilename, fileToBeEncrypted, 1, prog1))
												{
													fileToBeEncrypted = encFilename;
													pressFlg = true;
												}
												else
												{
													failureCnt++;
													continue;
												}
											}
											else
											{
												pressFlg = false;
											}
										}
										else if (Directory.Exists(tempFiles[0]))
										{
											pressFlg = true;
											encFilename = Guid.NewGuid().ToString();
											encFilename = CombinePath(Path.GetTempPath(), encFilename);
											if ("1".Equals(conData.CompressFile))
											{
												FileCompressor.PackDirectory(encFilename, tempFiles[0], 1, htConvFiles, tempSavePath, prog1);
											}
											else
											{
												FileCompressor.PackDirectory(encFilename, tempFiles[0], 0, htConvFiles, tempSavePath, prog1);
											}
											fileToBeEncrypted = encFilename;
										}

										// The output name comes from files[i], so the folder
										// layout below the selected folder is kept under savePath.
										fileName = EncryptFile(fileToBeEncrypted, alignedName, ki, nextKey, pressFlg, allSize);
										if (fileName != null)
										{
											successCnt++;
											alFiles.Add(files[i]);
											alEnFiles.Add(alignedName);
											resultFiles.Add(alignedName);
											if (focusChg && ni != null)
											{
												//狂乱処理対象ファイルが複合化された場合、出力先情報を収集する
												areaChangeInfo.Add(BuildFileAreaChangeInfo(entry.Key.ToString(), ni.Category, ni.ItemName, ki.Category, ki.ItemName));
											}
										}
										else
										{
											failureCnt++;
											continue;
										}
										// Skips the plain-file branch for this file; the finally
										// cleans up first.
										continue;
									}
									else
									{
										// This is the plain branch for a file inside a selected
										// folder. It mirrors the top-level plain branch.
										if (!Constants.NOT_CONVERT.Equals(transformType))
										{
											if (hasPrinter)
											{
												tempSavePath = GetTempBasePath();
												// Office Doc zToConvert PDF OR XPS
												string[] filesToConvert = { files[i] };
												if(!ConvertDocuments(basePath, tempSavePath, filesToConvert, ref htConvFiles, transformType, ref failureCnt))
												{
													stopFlg = true;
													return;
												}
											}
										}
										// 実暗号化処理
										if ("1".Equals(conData.CompressFile))
										{
											// 暗号後のファイル
											encFilename = Guid.NewGuid().ToString();
											encFilename = CombinePath(Path.GetTempPath(), encFilename);															
													
											// 暗号前のファイル(圧縮する)	
											fileToBeEncrypted = files[i];
											if (htConvFiles.ContainsKey(fileToBeEncrypted))
											{
												if (htConvFiles[fileToBeEncrypted] == null)
												{
													continue;
												}
												else
												{
													fileToBeEncrypted = htConvFiles[fileToBeEncrypted].ToString();
												}
											}	
											if (FileCompressor.PackFile(encFilename, fileToBeEncrypted, 1, prog1))
											{
												pressFlg = true;
												fileToBeEncrypted = encFilename;
											}
											else
											{
												failureCnt++;
												continue;
											}
										}
										else
										{
											pressFlg = false;
											fileToBeEncrypted = files[i];
											if (htConvFiles.ContainsKey(fileToBeEncrypted))
											{
												if (htConvFiles[fileToBeEncrypted] == null)
												{
													// A null mapping skips the file without counting it.
													continue;
												}
												fileToBeEncrypted = htConvFiles[fileToBeEncrypted].ToString();
											}
										}
										fileName = EncryptFile(fileToBeEncrypted, alignedName, ki, nextKey, pressFlg, allSize);
										if (fileName != null)
										{
											successCnt++;
											alFiles.Add(files[i]);
											alEnFiles.Add(alignedName);
											resultFiles.Add(alignedName);
										}
										else
										{
											failureCnt++;
											continue;
										}
									}
								}
								catch (Exception)
								{
									failureCnt++;
								}
								finally
								{
									// 一時ファイルを削除する
									DeleteFolder(tempBasePath);
									DeleteFolder(tempSavePath);
								}
							}
						}
						// フォルダを圧縮して暗号化する
						else
						{
							// Whole-folder mode: the folder becomes one archive and one output
							// file, and it counts as a single success or failure.
							try
							{
								// 保存先のフルパスファイル名を取得する
								alignedName = GetFileName(entry.Key.ToString(), entry.Value.ToString(), savePath);
								if (!Constants.NOT_CONVERT.Equals(transformType))
								{
									if (hasPrinter)
									{
										tempSavePath = GetTempBasePath();
										// Office Doc zToConvert PDF.
										string[] filesToConvert = { entry.Key.ToString() };
										if(!ConvertDocuments(basePath, tempSavePath, filesToConvert, ref htConvFiles, transformType, ref failureCnt))
										{
											stopFlg = true;
											return;
										}
									}
								}
								// The packed folder is always compressed input, whatever
								// CompressFile says.
								pressFlg = true;
								encFilename = Guid.NewGuid().ToString();
								encFilename = CombinePath(Path.GetTempPath(), encFilename);
								if ("1".Equals(conData.CompressFile))
								{
									FileCompressor.PackDirectory(encFilename, entry.Key.ToString(), 1, htConvFiles, tempSavePath, prog1);
								}
								else
								{
									FileCompressor.PackDirectory(encFilename, entry.Key.ToString(), 0, htConvFiles, tempSavePath, prog1);
								}
								fileToBeEncrypted = encFilename;

								fileName = EncryptFile(fileToBeEncrypted, alignedName, ki, nextKey, pressFlg, allSize);
								if (fileName != null)
								{
									successCnt++;
									alFiles.Add(entry.Key.ToString());
									alEnFiles.Add(alignedName);
									resultFiles.Add(alignedName);
								}
								else
								{
									failureCnt++;
									continue;
								}
							}
							catch (Exception)
							{
								failureCnt++;
							}
							finally
							{
								// 一時ファイルを削除する
								DeleteFolder(tempBasePath);
								DeleteFolder(tempSavePath);
							}
						}
					}
					// The conversion map is emptied after every entry, so a mapping never applies
					// to a later entry.
					htConvFiles.Clear();
				}
			}
			finally
			{
				// 一時ファイルを削除する
				DeleteFolder(tempBasePath);
				DeleteFolder(tempSavePath);
			}
		}

		/// <summary>
		/// Appends MESSAGE114 to the file path and fills its placeholders. Example: "C:\a.doc"
		/// moving from A/X to B/Y gives the path, a newline and the message with category1→A,
		/// item1→X, category2→B, item2→Y. The category tokens are replaced first, so a category
		/// value containing the text "item1" would itself be rewritten.
		/// </summary>
		private string BuildFileAreaChangeInfo(string file, string cate1, string item1, string cate2, string item2)
		{
			string dest = null;
			dest = file + Environment.NewLine;
			dest += CTMessage.MESSAGE114;
			dest = dest.Replace("category1", cate1);
			dest = dest.Replace("item1", item1);
			dest = dest.Replace("category2", cate2);
			dest = dest.Replace("item2", item2);
			return dest;
		}

		/// <summary>
		/// Example: for ["a","b"] the result is MESSAGE117, a blank line, "a", a blank line and
		/// "b". An empty list gives only the header and two newlines.
		/// </summary>
		private string BuildAreaChangeMessage(ArrayList list)
		{
			string str = null;
			str = CTMessage.MESSAGE117 + Environment.NewLine + Environment.NewLine;
			for (int i = 0; i < list.Count; i++)
			{
				if (i > 0)
				{
					str = str + Environment.NewLine + Environment.NewLine;
				}
				str += list[i];
			}
			return str;
		}
		#endregion

		#region ZIP暗号化処理
		/// <summary>
		/// ZIP暗号化処理
		/// </summary>
		/// <param name="ki"></param>
		/// <param name="htFiles"></param>
		/// <param name="savePath"></param>
		/// <param name="successCnt"></param>
		/// <param name="failureCnt"></param>
		/// <param name="alFiles"></param>
		/// <param name="alEnFiles"></param>
		private void EncryptToZip(KeyInfo ki, Hashtable htFiles, string savePath, 
			ref int successCnt, ref int failureCnt, ref ArrayList alFiles, ref ArrayList alEnFiles, bool hasPrinter)
		{			
			long allsizeTemp = 0;
			long cursizeTemp = 0;
			string[] files = null;
			string fileSource = null;
			string tempBasePath = null;
			ArrayList targetFiles = new ArrayList();
            ArrayList targetDirectories = new ArrayList();

			// With nothing selected, the counters are left as they are.
			if (htFiles == null || htFiles.Count == 0)
			{
				return;
			}

            curSize = 0;
			//Zipファイルに書き込む合計ファイルサイズを取得する
			files = new string[htFiles.Count];
			htFiles.Keys.CopyTo(files, 0);
			// Takes the value of whichever key the Hashtable enumerates first. This one value is
			// the base for every output name and decryption below, so entries with different
			// values still get names built from it.
			fileSource = htFiles[files[0]].ToString();
			// Without a key, nothing is written and every target counts as failed. The counters
			// are overwritten, not added to: failureCnt becomes the expanded file count, or the
			// top-level entry count when CompressFolder is "1".
			if (ki.EncryptionKey == null)
			{
				successCnt = 0;
				if (!"1".Equals(conData.CompressFolder))
				{
					GetFileCount(files, ref failureCnt);
				}
				else
				{
					failureCnt = htFiles.Count;
				}
				return;
			}
			GetAllSize(files, ref allSize);

			// 処理件数を取得する
			GetFileCount(files, ref fileCnt);

            // Per-file mode flattens the selection to files. Folder mode keeps top-level folders
            // separate, and the second loop zips them whole.
            if (!"1".Equals(conData.CompressFolder))
            {
                //全ファイルをファイルエントリにして取得する
                targetFiles = ArrayList.Adapter(GetAllFiles(files));
            }
            else
            {
                GetFilesAndDirectories(files, ref targetFiles, ref targetDirectories);
            }
			
			if (fileCnt > 1)
			{
				CTMessageBox.MultiFileFlag = true;
			}
			else
			{
				CTMessageBox.MultiFileFlag = false;
			}

			// 暗号化処理
			for (int i = 0; i < targetFiles.Count; i++)
			{
				try
				{
                    if (stopFlg) return;
					// There is no remote-mode exception here: encrypted inputs are always
					// decrypted before zipping.
					if (IsEncryptedFile(targetFiles[i].ToString()))
					{
						tempBasePath = GetTempBasePath();
						if (!Directory.Exists(tempBasePath))
						{
							Directory.CreateDirectory(tempBasePath);
						}
						// 複合化処理を実行する
						allsizeTemp = allSize;
						cursizeTemp = curSize;
						bool decrypted = DecryptOneFileForTempUse(targetFiles[i].ToString(), fileSource, tempBasePath, false, null);
						allSize = allsizeTemp;
						curSize = cursizeTemp;
						if (!decrypted)
						{
							// A failed decryption skips the file without counting a failure.
							continue;
						}
						// files is reused for the temp folder listing; its first entry is the
						// decrypted content.
						files = Directory.GetFileSystemEntries(tempBasePath);
						string alignedName = GetFileName(targetFiles[i].ToString(), fileSource, savePath);
						if (File.Exists(files[0]))
						{
							// tempBasePath is the base, so the entry names inside the archive are
							// relative to the temp folder.
							if (CompressFileToZipArchive(files[0], tempBasePath, alignedName, ki.EncryptionKey, hasPrinter))
							{
								successCnt++;
								alFiles.Add(targetFiles[i].ToString());
								alEnFiles.Add(alignedName);
								resultFiles.Add(alignedName);
							}
							else
							{
								failureCnt++;
							}
						}
						else if (Directory.Exists(files[0]))
						{
							if (CompressDirectoryToZipArchive(files[0], tempBasePath, alignedName, ki.EncryptionKey, hasPrinter))
							{
								successCnt++;
								alFiles.Add(targetFiles[i].ToString());
								alEnFiles.Add(alignedName);
								resultFiles.Add(alignedName);
							}
							else
							{
								failureCnt++;
							}
						}
						continue;
					}

					string plainSaveName = GetFileName(targetFiles[i].ToString(), fileSource, savePath);
					if (CompressFileToZipArchive(targetFiles[i].ToString(), fileSource, plainSaveName, ki.EncryptionKey, hasPrinter))
					{
						successCnt++;
						alFiles.Add(targetFiles[i].ToString());
						alEnFiles.Add(plainSaveName);
						resultFiles.Add(plainSaveName);
					}
					else
					{
						failureCnt++;
					}
				}
				catch (Exception)
				{
					failureCnt++;
				}
				finally
				{
					// 一時フォルダが生成されていたら、削除する
					DeleteFolder(tempBasePath);
				}
			}

			// フォルダの暗号処理
			for (int i = 0; i < targetDirectories.Count; i++)
			{
                if (stopFlg) return;

				string alignedName = GetFileName(targetDirectories[i].ToString(), fileSource, savePath);
				if (CompressDirectoryToZipArchive(targetDirectories[i].ToString(), fileSource, alignedName, ki.EncryptionKey, hasPrinter))
				{
					successCnt++;
					alFiles.Add(targetDirectories[i].ToString());
					alEnFiles.Add(alignedName);
					resultFiles.Add(alignedName);
				}
				else
				{
					failureCnt++;
				}
			}
		}
		#endregion

		#region 認証処理
		/// <summary>
		/// Returns 0 when no check is needed. It returns -1 after showing an error when the check
		/// cannot be done or is refused, and 1 when the server accepted.
		/// </summary>
		private int EncryptionAuthentication(KeyInfo keyInfo, Hashtable htFiles)
		{
			string updatedUrl = null;
			string[] files = null;
			CTMessageBox2 ctMsgBox = null;
			string[] entries = null;

			// EXE/ZIPの暗号化は認証を行わない
			if ("EXE".Equals(conData.OutputType.ToUpper()) || "ZIP".Equals(conData.OutputType.ToUpper()))
			{
				return 0;
			}

			// 認証不要な場合
			if (!"true".Equals(keyInfo.IsAuthorization))
			{
				return 0;
			}

			// 認証処理
			updatedUrl = GetUpdateUrl();
			// Without an update URL there is no server to ask, so the run is refused.
			if (updatedUrl == null)
			{
				ctMsgBox = new CTMessageBox2();
				ctMsgBox.Show("Dordavik Encryption", CTMessage.MESSAGE116, 1, "e");
				return -1;
			}

			entries = new string[htFiles.Count];
			htFiles.Keys.CopyTo(entries, 0);
			// The server receives every file, with folders expanded, not just the top-level
			// entries.
			files = GetAllFiles(entries);
			string strAuth = Authentication(updatedUrl, keyInfo.Category, keyInfo.ItemName, files, "02");

			// "DN" and "NG" show different messages. Any other reply, null included, counts as
			// accepted.
			if ("DN".Equals(strAuth))
			{
				ctMsgBox = new CTMessageBox2();
				ctMsgBox.Show("Dordavik Encryption", CTMessage.MESSAGE222, 1, "e");
				return -1;
			}

			if ("NG".Equals(strAuth))
			{
				ctMsgBox = new CTMessageBox2();
				ctMsgBox.Show("Dordavik Encryption", CTMessage.MESSAGE115, 1, "e");
				return -1;
			}

			return 1;
		}
		#endregion

		#region ファイルチェック
		/// <summary>
		/// ファイルのエントリを取得する
		/// </summary>
		/// <param name="fileEntrys"></param>
		private string[] GetAllFiles(string[] fileEntrys)
		{
			string[] headFiles = null;
			ArrayList arrColl = new ArrayList();
			// A null input gives null rather than an empty array.
			if (fileEntrys == null)
			{
				return null;
			}
			// Entries that are neither a file nor a folder are dropped. Example: ["C:\a.txt",
			// "C:\d"], where d holds sub\b.txt, gives C:\a.txt and C:\d\sub\b.txt.
			for (int i = 0; i < fileEntrys.Length; i++)
			{
				if (File.Exists(fileEntrys[i]))
				{
					arrColl.Add(fileEntrys[i]);
				}
				else if (Directory.Exists(fileEntrys[i]))
				{
					// Recurses into every subfolder. An unreadable subfolder throws to the caller.
					headFiles = Directory.GetFiles(fileEntrys[i], "*", SearchOption.AllDirectories);
					for (int j = 0; j < headFiles.Length; j++)
					{
						arrColl.Add(headFiles[j]);
					}
				}
			}
			return (string[])arrColl.ToArray(typeof(string));
		}

		private void GetFilesAndDirectories(string[] fileEntrys, ref ArrayList files, ref ArrayList directories)
		{
			try
			{
				// Both lists are replaced, not appended to, so any existing contents of the
				// caller's lists are lost.
				files = new ArrayList();
				directories = new ArrayList();
				if (fileEntrys == null)
				{
					return;
				}
				for (int i = 0; i < fileEntrys.Length; i++)
				{
					if (File.Exists(fileEntrys[i]))
					{
						files.Add(fileEntrys[i]);
					}
					else
					{
						// Anything that is not an existing file lands here, including paths that
						// no longer exist.
						directories.Add(fileEntrys[i]);
					}
				}
			}
			catch (Exception)
			{
			}
		}
		#endregion

		#region 暗号化アルゴリズム取得
		/// <summary>
		/// 暗号化アルゴリズム取得
		/// </summary>
		/// <param name="algorithm"></param>
		/// <returns></returns>
		private CryptionData.ServiceProviderEnum GetAlgorithm(string algorithm)
		{
			// Matching ignores case and surrounding spaces. A null argument throws.
			string algorithmLower = algorithm.Trim().ToLower();
			// Names that are not recognised fall back to TripleDES.
			CryptionData.ServiceProviderEnum algo = CryptionData.ServiceProviderEnum.TripleDES;
			if ("rijndael/aes".Equals(algorithmLower) ||
				 "rijndael".Equals(algorithmLower))
			{
				algo = CryptionData.ServiceProviderEnum.Rijndael;
			}
			else if ("tripledes".Equals(algorithmLower))
			{
				algo = CryptionData.ServiceProviderEnum.TripleDES;
			}
			else if ("rc2".Equals(algorithmLower))
			{
				algo = CryptionData.ServiceProviderEnum.RC2;
			}
			else if ("des".Equals(algorithmLower))
			{
				algo = CryptionData.ServiceProviderEnum.DES;
			}

			return algo;
		}
		#endregion

		#region 次回暗号化鍵取得処理
		/// <summary>
		/// キー修正画面を作る
		/// </summary>
		/// <param name="categoryName"></param>
		/// <param name="itemName"></param>
		/// <param name="title"></param>
		/// <param name="nextKey"></param>
		/// <returns></returns>
		private string GetKeyByCategoryAndItem(string categoryName, string itemName, string title, ref string nextKey)
		{
			CryptionData cd = null;
			string enNextKey = null;
			KeyModifyForm keyModifyForm = null;

			try
			{
				// The registry value name joins the prefix, category and item, so "Sales" and "Q1"
				// give ITEMNAME_PREFIX + "Sales_Q1".
				enNextKey = ReadRegisterKey(Constants.ITEMNAME_PREFIX + 
					categoryName + "_" + itemName);
				keyModifyForm = new KeyModifyForm(title);
				if (enNextKey == null)
				{
					// With no stored key, a fresh Key is generated; otherwise the stored one is
					// decrypted with the fixed XML key. NextKey is always newly generated.
					keyModifyForm.Key = PasswordCreator.GetPassword(8, 0);
					keyModifyForm.NextKey = PasswordCreator.GetPassword(8, 1);
				}
				else
				{
					cd = new CryptionData(CryptionData.ServiceProviderEnum.TripleDES, Constants.XML_CRYPTION_KEY);
					keyModifyForm.Key = cd.DecryptText(enNextKey);
					keyModifyForm.NextKey = PasswordCreator.GetPassword(8, 1);
				}

				// Modal. The user may edit both fields, and the values are read after the dialog
				// closes.
				keyModifyForm.ShowDialog();
				nextKey = keyModifyForm.NextKey;

				return keyModifyForm.Key;
			}
			catch (Exception)
			{
				// On failure nextKey keeps whatever the caller passed in.
				return null;
			}
			finally
			{
				// Runs on both the return paths above.
				keyModifyForm.Close();
			}
		}
		#endregion

		#region 暗号化ファイルのカテゴリと項目を読み取る処理
		/// <summary>
		/// 暗号化ファイルのカテゴリと項目を読み取る処理
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		private NodeInfo GetCategoryAndItem(string filename)
		{
			FileStream fs = null;
			byte[] catAndItemBytes = null;
			string headerVersion = null;
			NodeInfo ni = null;

			try
			{
				//暗号化ファイルの場合のみ読み取る
				if (!IsEncryptedFile(filename))
				{
					return null;
				}
				fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
				// Only the first 232 bytes are read. A shorter file leaves zero bytes at the end
				// of the buffer.
				catAndItemBytes = new byte[232];
				fs.Read(catAndItemBytes, 0, catAndItemBytes.Length);
				// The bytes are decoded with the system default encoding. The match runs from the
				// start through the first "</FILE VERSION>" tag; since '.' does not match a
				// newline, a line break before the tag means no match.
				headerVersion = Regex.Match(Encoding.Default.GetString(catAndItemBytes), "^.+</FILE VERSION>").Value;
				// The byte count of the match, not its character count, gives the offset into the
				// raw buffer.
				int start = Encoding.Default.GetByteCount(headerVersion);
                // Example: a 40-byte header match puts the category at byte 56; without a match it
                // starts at byte 14. The item follows CATEGORY_NAME_LENGTH bytes later.
                if (start > 0)
				{
					start += 16;
				}
				else
				{
					start += 14;
				}
				ni = new NodeInfo();
				ni.Category = GetStringFromByte(catAndItemBytes, start, Constants.CATEGORY_NAME_LENGTH);
				start += Constants.CATEGORY_NAME_LENGTH;
				ni.ItemName = GetStringFromByte(catAndItemBytes, start, Constants.ITEM_NAME_LENGTH);
				// Empty fields become " ", which is the marker EncryptToExeOrHcf tests for.
				if (string.Empty.Equals(ni.Category))
				{
					ni.Category = " ";
				}
				if (string.Empty.Equals(ni.ItemName))
				{
					ni.ItemName = " ";
				}
				fs.Close();
				return ni;
			}
			catch (Exception)
			{
				if (fs != null)
				{
					fs.Close();
				}
				// Null here leads the encryption loops to treat the file as a key change with no
				// area-change line.
				return null;
			}
		}
		#endregion

		#region 変換済みの資料数のチェック
		/// <summary>
		/// 変換済みの資料数のチェック
		/// </summary>
		/// <param name="files"></param>
		/// <returns></returns>
		private int CheckConvertedDocument(string[] files)
		{
			int cnt = 0;

			// The converter is built from the current TransformType and the printer list, so the
			// count reflects the present settings.
			FileConvertion fileConvertor = new FileConvertion(conData.TransformType, allPrinters);
			fileConvertor.SetPlainTextType(plainTextType);

			try
			{
				for (int i = 0; i < files.Length; i++)
				{
					// A non-negative file type marks a file the converter can handle.
					if (fileConvertor.GetFileType(files[i]) >= 0)
					{
						cnt++;
					}
				}

				return cnt;
			}
			catch (Exception)
			{
				// If a check throws, the count so far is returned.
				return cnt;
			}
		}
		#endregion

		//初期化
		private void MainForm_Load(object sender, System.EventArgs e)
		{
			string userStr = null;
			Hashtable htUsers = null;
			bool kickOutFlg = false;
			XmlDocument xmlUsers = null;

			// The fixed-key TripleDES helper matches the one used to decrypt user data and stored
			// keys.
			CryptionData cd = new CryptionData(CryptionData.ServiceProviderEnum.TripleDES, Constants.XML_CRYPTION_KEY);

			try
			{
				machineCode = this.GetMachineCode();
                allUsersXmlDoc = LoadUserInfo();
                // Without readable user data the process ends. Environment.Exit does not return,
                // so the return after it is never reached.
                if (this.allUsersXmlDoc == null)
                {
                    this.WindowState = FormWindowState.Minimized;
                    System.Environment.Exit(0);
                    return ;
                }

                htUsers = this.GetAllUsers(this.allUsersXmlDoc);
                userStr = AuthenticateUser(htUsers, ref kickOutFlg);

                // When the user is rejected with kickOutFlg set, a message is shown before
                // exiting. Otherwise the exit is silent.
                if (userStr == null && kickOutFlg != false)
                {
                    CTMessageBox2 ctMsgBox = new CTMessageBox2();
                    ctMsgBox.Show("Dordavik Encryption", CTMessage.MESSAGE007, 1, "e");
                    this.WindowState = FormWindowState.Minimized;
                    System.Environment.Exit(0);
                    return;
                }
                if (userStr == null && kickOutFlg == false)
                {
                    this.WindowState = FormWindowState.Minimized;
                    System.Environment.Exit(0);
                    return;
                }

                //ユーザ情報のバージョンアップ(同期)処理を行う
                AutoUpdate();
                // The user data is reloaded after AutoUpdate. If the reload fails, the previously
                // loaded document is kept.
                xmlUsers = LoadUserInfo();
                if (xmlUsers != null)
                {
                    this.allUsersXmlDoc = xmlUsers;
                    xmlUsers = null;
                }
                //単一ユーザのXmlDocumentを構成する
                this.singleUserXmlDoc = new XmlDocument();
                // If no node matches userID, OuterXml throws and the catch below ends the process.
                XmlNode userNode = this.GetNode(this.allUsersXmlDoc, userID);
                this.singleUserXmlDoc.LoadXml(userNode.OuterXml);

                //カテゴリの選択順を保存したXmlテーブルを読み取る
                ArrayList cateSeq = this.ReadCategorySequence();
                //カテゴリノードを再配置する
                this.singleUserXmlDoc = this.SortCategories(this.singleUserXmlDoc, cateSeq);

                dispUserXmlDoc = new XmlDocument();
                // The display document is a separate copy. Hiding invisible items changes only
                // this copy, and singleUserXmlDoc keeps every item.
                dispUserXmlDoc.LoadXml(this.singleUserXmlDoc.DocumentElement.OuterXml);
                XmlNode xmlNode = this.dispUserXmlDoc.DocumentElement;
                //非表示項目を除外する
                this.RemoveInvisibleItem(ref xmlNode);

                //XmlDocumentに対応する情報でユーザメニューを構築する
                this.CreateEncryptionPage(this.dispUserXmlDoc);
                // Called directly once so the page is laid out before the form hides.
                this.tclEncryption_SizeChanged(sender, e);

                this.UpdateCategorySequence("0");
                //Virtual Printerも含む
                this.GetAllVirtualPrinter();
                this.SetDefaultValues();
                this.ReadPlainTextType();

                //コマンドラインから処理を行う
                this.CmdLineEncryptOrDecrypt();

                // The form stays alive with no window or taskbar entry. Its handle is stored in
                // the registry as a decimal number.
                this.WindowState = FormWindowState.Minimized;
				this.Hide();
				this.ShowInTaskbar = false;
				//自アプリケーションのハンドルをレジストリに記憶する
				WriteRegisterKey(Constants.MAINFORM_HANDLEKEY, 
					Convert.ToString((int)this.Handle));
			}
			catch (Exception)
			{
                // Any startup error ends the process quietly.
                this.WindowState = FormWindowState.Minimized;
                System.Environment.Exit(0);
                return;
			}
		}

        private XmlDocument LoadUserInfo()
        {
            byte[] datas = null;
			CryptionData cdUsers = null;
			MemoryStream streamInfo = null;
			XmlDocument xmlUsers = null;
            XmlDocument xmlTemp = null;

            byte[] loadContent = null;
            try
            {
                // The data comes from ReadEmbededXmlFile as bytes encrypted with the fixed key.
                // Any failure in this chain returns null, which makes MainForm_Load exit.
                loadContent = this.ReadEmbededXmlFile();
                if (loadContent == null)
                {
                    return null;
                }

                //バイナリを読み、デコードしてユーザ情報を取得する
				cdUsers = new CryptionData(CryptionData.ServiceProviderEnum.TripleDES, Constants.XML_CRYPTION_KEY);
				datas = cdUsers.DecryptByteArray(loadContent);
				streamInfo = new MemoryStream(datas);
				xmlUsers = new XmlDocument();
				xmlUsers.Load(streamInfo);
                // Local properties are added before the registry data is merged in.
                this.AddLocalProperty(xmlUsers);

				//導入されたバージョンになっていないならば、
				//レジストリに書き込んでいるデータを合併する
				byte[] localData = ReadRegisterKeyBytes(Constants.IMPORT_USER_INFO);
				if (localData != null)
				{
					localData = cdUsers.DecryptByteArray(localData);
					xmlTemp = new XmlDocument();
					streamInfo = new MemoryStream(localData);
					xmlTemp.Load(streamInfo);
					//xmlTempの情報を優先して、２つのXmlDocument合併する
					xmlUsers = this.MergeLocalXmlDocument(xmlUsers, xmlTemp);
				}

				// New categories are merged last, on top of any imported user data.
				byte[] newCategories = ReadRegisterKeyBytes(Constants.ADD_CATEGORY_INFO);
				if (newCategories != null)
				{
					newCategories = cdUsers.DecryptByteArray(newCategories);
					XmlDocument cateDoc = new XmlDocument();
					streamInfo = new MemoryStream(newCategories);
					cateDoc.Load(streamInfo);
					xmlUsers = MergeNewCatesToUsers(xmlUsers, cateDoc);
				}
                return xmlUsers;
            }
            catch (Exception)
            {
                return null;
            }
        }
	}
}
