/*
 * Runs the form's encrypt and decrypt actions: command-line arguments, context-menu actions on
 * clipboard text or clipboard files, mail sending and file drops on the decryption panel. Text is
 * encrypted by EncryptData into a two-layer byte layout. A plain outer header names the category,
 * item, key date and algorithm, and a ciphertext body is built in 4096-byte chunks. The result is
 * Base64-encoded and wrapped in start and end marker lines. DecryptText finds those markers, and
 * DecryptClipBoardText reverses the layout and checks the validity period. All paths share the
 * form's conData, curSize, allSize, stopFlg, isRemote and mRunLock fields.
 */
using System;
using System.IO;

using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;

using System.Collections;
using System.Collections.Generic;

using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Globalization;

using Framework.Win;
using Ionic.Zip;
using System.Management;


namespace CryptionTool
{
	/// <summary>
	/// MainForm の概要説明です。
	/// </summary>
	public partial class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// 暗号化/複合化のコマンドラインを処理する
		/// </summary>
		private void CmdLineEncryptOrDecrypt()
		{
			// Defaults to encryption, but ParseParameters always overwrites it from whether /c and
			// /i both carried values.
			bool isEnc = true;
			NodeInfo ni = null;
			KeyInfo ki = null;
			ArrayList files = null;  
			try
			{
				// The form field holds the newline-joined arguments; when it is empty the form was
				// started without a command to run.
				if(string.IsNullOrEmpty(cmdLineParas))
				{
					return;
				}

				ni = new NodeInfo();
				files = new ArrayList();
				ConditionData secData = new ConditionData();
				
				// Recognised switches are cut out of the string, and every line that is left over
				// is treated as a file or folder path.
				ParseParameters(cmdLineParas,ref isRemote,ref isEnc,ref ni,ref files,ref secData);
				// Cleared at once, so a later call does not run the same command a second time.
				cmdLineParas = null;
				// With no path left over there is nothing to do; the finally block still resets
				// isRemote.
				if(files.Count == 0)
				{
					return;
				}
				if(isEnc)
				{
					//実行したユーザー名を取得する
					SetExeUserKey(ref ni);
					// The key comes from singleUserXmlDoc, matched on the category and item given
					// with /c and /i and on what SetExeUserKey put into ni.
					ki = FindEncryptionKey(singleUserXmlDoc.DocumentElement,ni);
					//暗号化を許可しない
                    if (!string.IsNullOrEmpty(ki.DisableDecrypt) && "true".Equals(ki.DisableDecrypt.ToLower()))
                    {
                        // When the key's DisableDecrypt is "true" in any letter case, the user
                        // must answer Yes before anything is encrypted; No ends the command.
                        CTMessageBox2 cm1 = new CTMessageBox2();
                        DialogResult dr = cm1.Show("Dordavik Encryption", CTMessage.MESSAGE113,
                                MessageBoxButtons.YesNo, MessageBoxTypes.Question);

                        if (dr == DialogResult.No)
						{
							return;
						}
					}

					//排他用
					// A zero timeout means this never blocks; if the wait fails, nothing is
					// encrypted.
					if(mRunLock.WaitOne(0,false))
					{
						//暗号プログレスパネル
						tabControl1.SelectedIndex = 0;

						//暗号化の設定を取得設定する
						InitializeConData(secData, isRemote,isEnc);

                        // Only in local mode must the /t transform type be one of the entries
                        // already in cboFormat; otherwise an error is shown and nothing is
                        // encrypted.
                        if (!isRemote)
                        {
                            if (isEnc)
                            {
                                if (!cboFormat.Items.Contains(conData.TransformType))
                                {
                                    CTMessageBox2 cm1 = new CTMessageBox2();
                                    cm1.Show("Dordavik Encryption", "指定したOfficeドキュメント変換フォーマットをサポートしません。",
                                            MessageBoxButtons.OK, MessageBoxTypes.Error);
                                    mRunLock.Release();
                                    return;
                                }
                            }
                        }

                        // Mode "0" is used for plain encryption, while the mail path passes "1".
                        EncryptFilesAndDirectories(ki, (string[])files.ToArray(typeof(string)),"0");
						mRunLock.Release();
					}
				}
				else
				{
					// Decryption progress is on the second tab, and the success and failure
					// counters are reset so they count only this run.
					tabControl1.SelectedIndex = 1;
					decryptionSuccessCnt = 0;
					decryptionFailureCnt = 0;

					//暗号化の設定を取得設定する
					InitializeConData(secData,isRemote,isEnc);
					DecryptFiles((string[])files.ToArray(typeof(string)),false,null);
				}
			}
			catch(Exception)
			{
				CTMessageBox2 cm1 = new CTMessageBox2();
				string s = isEnc ? CTMessage.MESSAGE103 : CTMessage.MESSAGE204;
				cm1.Show("Dordavik Encryption", s, MessageBoxButtons.OK, MessageBoxTypes.Error);
			}
			finally
			{
				// isRemote is a form field also read by the menu and drop paths, so it is reset
				// even when parsing or processing threw.
				isRemote = false;
			}
		}


		///   <summary>
		///   コマンドラインのパラメータを解析し変数に格納する。
		///   </summary>
		///  
		///   <param name="paras">コマンドラインパラメータ
		///      1.暗号化/複合化
		///      2.カテゴリ名 addしたもの
		///      3.アイテム名 addしたもの
		///      4.ファイル一覧
		///   </param>
		///   <param name="isEncryption">暗号化/複合化</param>
		///   <param name="ni">NodeInfo</param>
		///   <param name="al">filename</param>
		private void ParseParameters(string paras,ref bool isRemote,ref bool isEncryption,ref NodeInfo ni,ref ArrayList al,ref ConditionData cd)
		{
			// Arguments arrive as one string with a newline after each token. Each switch with a
			// value is read from its value line and then removed together with its trailing
			// newline. For example, "/c\nA\n/i\nB\nC:\x.txt\n" gives category A, item B and the
			// single path C:\x.txt.
			string categoryName = null;
			string itemName = null;
			try
			{
				//リモートモード
				Match mth = Regex.Match(paras,@"/[r|R]\n?",RegexOptions.None);
				if(mth.Success)
				{
					isRemote = true;
					paras = Regex.Replace(paras,@"/[r|R]\n?",string.Empty);
				}
				else
				{
					isRemote = false;
				}

				//暗号化/複合化
				categoryName = Regex.Match(paras,@"/c\n(.+)",RegexOptions.IgnoreCase).Groups[1].Value;
				itemName = Regex.Match(paras,@"/i\n(.+)",RegexOptions.IgnoreCase).Groups[1].Value;

                // A missing category or item turns the call into decryption, and any value that
                // was given is dropped.
                if (string.IsNullOrEmpty(categoryName) || string.IsNullOrEmpty(itemName))
				{
					isEncryption = false;
				}
				else
				{
					isEncryption = true;
					ni.Category = categoryName;
					ni.ItemName = itemName;
				}
				// The removal pattern needs a newline after the value, so a switch value on the
				// very last line without a newline stays in the string and ends up in the path
				// list.
				paras = Regex.Replace(paras,@"/(c|i)\n(.+)\n",string.Empty,RegexOptions.IgnoreCase);
				
				//Output Type
				string otype = Regex.Match(paras,@"/(o|outputtype)\n(.+)",RegexOptions.IgnoreCase).Groups[2].Value;
				paras = Regex.Replace(paras,@"/(o|outputtype)\n(.+)\n",string.Empty,RegexOptions.IgnoreCase);

				//Transform Type
				string ttype = Regex.Match(paras, @"/(t|transformtype)\n(.+)", RegexOptions.IgnoreCase).Groups[2].Value;
				paras = Regex.Replace(paras, @"/(t|transformtype)\n(.+)\n", string.Empty, RegexOptions.IgnoreCase);

				string path = null;
				if(isEncryption)
				{
					path = Regex.Match(paras,@"/(s|savepath)\n(.+)",RegexOptions.IgnoreCase).Groups[2].Value;
				}
				else
				{
					path = Regex.Match(paras,@"/(s|savepath)\n(.+)",RegexOptions.IgnoreCase).Groups[2].Value;
				}
				// One /s value serves both modes; it is stored as EncSavePath or DecSavePath
				// further down, depending on isEncryption.
				paras = Regex.Replace(paras,@"/(s|savepath)\n(.+)\n",string.Empty,RegexOptions.IgnoreCase);

				string deleteFlag = null;
				// Flag switches take no value, so each is recorded as "1" when present and as null
				// when absent.
				mth = Regex.Match(paras,@"/(d|deletefile)\n",RegexOptions.IgnoreCase);
				if(mth.Success)
				{
					deleteFlag = "1";
					paras = Regex.Replace(paras,@"/(d|deletefile)\n",string.Empty,RegexOptions.IgnoreCase);
				}
				else
				{
					deleteFlag = null;
				}

				//フォルダを圧縮するか
				string compressFolderFlag = null;
				mth = Regex.Match(paras,@"/(cd|compressdirectory)\n",RegexOptions.IgnoreCase);
				if(mth.Success)
				{
					compressFolderFlag = "1";
					paras = Regex.Replace(paras,@"/(cd|compressdirectory)\n",string.Empty,RegexOptions.IgnoreCase);
				}
				else
				{
					compressFolderFlag = null;
				}

				//ファイルを圧縮するか
				string compressFileFlag = null;
				mth = Regex.Match(paras,@"/(cf|compressfile)\n",RegexOptions.IgnoreCase);
				if(mth.Success)
				{
					compressFileFlag = "1";
					paras = Regex.Replace(paras,@"/(cf|compressfile)\n",string.Empty,RegexOptions.IgnoreCase);
				}
				else
				{
					compressFileFlag = null;
				}

				//アルゴリズム
				string alg = Regex.Match(paras,@"/(a|algorithm)\n(.+)",RegexOptions.IgnoreCase).Groups[2].Value;
				paras = Regex.Replace(paras,@"/(a|algorithm)\n(.+)\n",string.Empty,RegexOptions.IgnoreCase);

				//ファイル名
				string fname = Regex.Match(paras,@"/(f|filename)\n(.+)",RegexOptions.IgnoreCase).Groups[2].Value;
				paras = Regex.Replace(paras,@"/(f|filename)\n(.+)\n",string.Empty,RegexOptions.IgnoreCase);

				// Whatever remains is split on newlines with empty entries dropped; each line is
				// one path, in the order given.
				if(!string.IsNullOrEmpty(paras.Trim()))
				{
					al.AddRange(paras.Split("\n".ToCharArray(),StringSplitOptions.RemoveEmptyEntries));
				}
				
				// Value switches that were not given hold empty strings here, while absent flag
				// switches hold null.
				cd.OutputType = otype;
				cd.TransformType = ttype;
				cd.DeleteFile = deleteFlag;
				cd.CompressFolder = compressFolderFlag;
				cd.CompressFile = compressFileFlag;
				cd.Algorithm = alg;
				cd.Filename = fname;
				if(isEncryption)
				{
					cd.EncSavePath = path;
				}
				else
				{
					cd.DecSavePath = path;
				}
			}
			catch(Exception)
			{
			}
		}

        /// <summary>
        /// 変換フォーマットComboBoxの値を保存する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboFormat_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The selection is saved under CONVERT_TYPE every time it changes.
            WriteRegisterKey(Constants.CONVERT_TYPE, cboFormat.Text);
        }

		#region 暗号化関連の操作

		/// <summary>
		/// クリップボードのText暗号化
		/// </summary>
		private void miEncryption_Click(object sender, System.EventArgs e)
		{
			byte[] bs = null;
			string clipText = null;
			string outputText;
			try
			{
				//右クリックの対象オブジェクトを取得する
				NodeInfo ni = null;
				// pSet and allNodes are parallel arrays, so the panel the menu was opened on,
				// cryptionCBPanel, gives the NodeInfo at the same index.
				for (int i = 0; i < pSet.Length; i++)
				{
					if (Object.ReferenceEquals(cryptionCBPanel, pSet[i]))
					{
						ni = (NodeInfo)allNodes[i];
				    	break;
				    }
				}

				// If the panel is not found, the menu click does nothing.
				if (ni == null)
				{
					return;
				}

                //暗号処理をしない設定だった場合
                if (!string.IsNullOrEmpty(ni.DisableDecrypt) && "true".Equals(ni.DisableDecrypt.ToLower().Trim()))
                {
                    // This is the same confirmation as the command line asks, but it is tested on
                    // the node's own DisableDecrypt value, trimmed.
                    CTMessageBox2 cm1 = new CTMessageBox2();
                    DialogResult dr = cm1.Show("Dordavik Encryption", CTMessage.MESSAGE113,
                            MessageBoxButtons.YesNo, MessageBoxTypes.Question);

                    if (dr == DialogResult.No)
                    {
                        return;
                    }
                }

                KeyInfo ki = FindEncryptionKey(singleUserXmlDoc.DocumentElement, ni);

				IDataObject data = Clipboard.GetDataObject();

				// Text on the clipboard takes precedence; files are handled only when no Unicode
				// text is present.
				if(data.GetDataPresent(DataFormats.UnicodeText))
				{
					clipText = (string)data.GetData(System.Windows.Forms.DataFormats.UnicodeText);
					// The trimmed text is turned into bytes with the system ANSI code page, and
					// decryption turns it back with Encoding.Default. Text the code page cannot
					// hold is written as UTF-8 behind a byte order mark instead, which decryption
					// recognises.
					bs = Encoding.Default.GetBytes(clipText.Trim());
					if(!Encoding.Default.GetString(bs).Equals(clipText.Trim()))
					{
						bs = Encoding.UTF8.GetBytes("\uFEFF" + clipText.Trim());
					}
					InitializeConData(true);
					StartProgressBar();
					// All four slots are left null, so EncryptData fills its reserved header
					// fields with spaces.
					string[] headInfo = new string[4];
					
					//暗号化して
					outputText = System.Convert.ToBase64String(EncryptData(bs,ki,headInfo));

					//テキストを作成して
					StringBuilder sb = new StringBuilder();
					// The marker lines let DecryptText find the Base64 block even when other text
					// surrounds it.
					sb.Append(Constants.CLIPBOARD_CRYPTIONDATA_BEGIN);
					sb.Append(Environment.NewLine);
					sb.Append(outputText);
					sb.Append(Environment.NewLine);
					sb.Append(Constants.CLIPBOARD_CRYPTIONDATA_END);

                    //クリップボードに書きます
                    Clipboard.SetDataObject(sb.ToString());

					StopProgressBar();
					CTMessageBox2 cm1 = new CTMessageBox2();
					cm1.Show("Dordavik Encryption", CTMessage.MESSAGE105, MessageBoxButtons.OK, MessageBoxTypes.Information);
				}
                //サポートCB
				else if(data.GetDataPresent(DataFormats.FileDrop) && data.GetDataPresent(DataFormats.FileDrop))
				{
					// Files copied to the clipboard go through the same file encryption as the
					// command line, with mode "0".
					string[] files = (string[])data.GetData(DataFormats.FileDrop);
					if(mRunLock.WaitOne(0,false))
					{
						InitializeConData(true);
						EncryptFilesAndDirectories(ki, files,"0");
						mRunLock.Release();
					}
				}
			}
			catch(Exception)
			{
				StopProgressBar();
				CTMessageBox2 cm1 = new CTMessageBox2();
				cm1.Show("Dordavik Encryption", CTMessage.MESSAGE103, MessageBoxButtons.OK, MessageBoxTypes.Error);
			}
		}

		/// <summary>
		/// 暗号化かつメール送信
		/// </summary>
		/// <param name="ki">KeyInfo</param>
		/// <param name="files">files</param>
		private void CBEncryptionForEmail(KeyInfo ki,string[] files)
		{
			// The list is cleared first, so the check after encryption sees only files produced by
			// this call.
			encryptedFiles = null;
			if(mRunLock.WaitOne(0,false))
			{
				InitializeConData(true);
				EncryptFilesAndDirectories(ki, files,"1");
				mRunLock.Release();
			}

			// When nothing was produced, for example because the mutex wait failed, no mail is
			// started.
			if(encryptedFiles != null && encryptedFiles.Count > 0)
			{
				SendMail(null, (string[])encryptedFiles.ToArray(typeof(string)));
			}
		}
		
		#endregion

		#region 複合化関連の操作

		/// <summary>
		/// クリッピングボードの暗号文章を復号化
		/// </summary>
		private void miDecryption_Click(object sender, System.EventArgs e)
		{
			string text = null;
			string decryptText = "";

			try
			{
				IDataObject data = Clipboard.GetDataObject();

				// Text is tried before files, as in the encryption menu.
				if(data.GetDataPresent(DataFormats.UnicodeText))
				{
					text = (string)data.GetData(DataFormats.UnicodeText);

					//複合化
					try
					{
	                    StartDecProgressBar();

                        // curSize and allSize drive the percentage shown by DecryptClipBoardText.
                        // allSize is the byte length of the whole clipboard text, and each
                        // decrypted chunk adds its Base64 length to curSize.
                        curSize = 0;
                        byte[] bts = Encoding.Default.GetBytes(text);
                        allSize = bts.Length;
						decryptText = DecryptText(text);
						if(decryptText == null)
						{   
							return;
						}
						// The running estimate can stop short of 100, so the bar is forced to 100
						// once decryption has finished.
						if(prog2.Position < 100)
						{
							prog2.Position = 100;
							prog2.Text = prog2.Position.ToString() + "%";
							prog2.Refresh();
						}
						
						// An empty result, as from blank clipboard text, leaves the clipboard
						// unchanged and shows no message.
						if(!decryptText.Equals(""))
						{
							// The second argument keeps the decrypted text on the clipboard after
							// the application exits.
							Clipboard.SetDataObject(decryptText,true);
							CTMessageBox2 cm1 = new CTMessageBox2();
							cm1.Show("Dordavik Encryption", CTMessage.MESSAGE206, MessageBoxButtons.OK, MessageBoxTypes.Information);
                            StopDecProgressBar();
						}
					}
					catch(WrongKeyException ex)
					{
                        CTMessageBox2 cm1 = new CTMessageBox2();
                        cm1.Show("Dordavik Encryption", ex.Message, MessageBoxButtons.OK, MessageBoxTypes.Error);
						return;
					}
					catch(Exception)
					{
						// DecryptText turns any internal failure into a plain Exception, which
						// lands here as MESSAGE209.
						CTMessageBox2 cm1 = new CTMessageBox2();
						cm1.Show("Dordavik Encryption", CTMessage.MESSAGE209, MessageBoxButtons.OK, MessageBoxTypes.Error);
						return;
					}
				}
				else if(data.GetDataPresent(DataFormats.FileDrop))
				{
					DecryptFiles(data);
				}		
			}
			catch(Exception)
			{
			}
			finally
			{
                // Runs on every exit, including the early returns, so the decryption bar is always
                // stopped.
                StopDecProgressBar();
			}
		}

		/// <summary>
		/// クリッピングボードの暗号文章をメールに投げる
		/// </summary>
		private void miSendMail_Click(object sender, System.EventArgs e)
		{
			byte[] bs = null;
			string clipText = null;
			string outputText;
			try
			{
				//右クリックの対象オブジェクトを取得する
				NodeInfo ni = null;
				// The node is found through the same pSet/allNodes index match as in the
				// encryption menu.
				for (int i = 0; i < pSet.Length; i++)
				{
					if (Object.ReferenceEquals(cryptionCBPanel, pSet[i]))
					{
						ni = (NodeInfo)allNodes[i];
					    break;
				    }
				}

				if (ni == null)
				{
					return;
				}

                //暗号処理をしない設定だった場合
                if (!string.IsNullOrEmpty(ni.DisableDecrypt) && "true".Equals(ni.DisableDecrypt.ToLower().Trim()))
                {
                    CTMessageBox2 cm1 = new CTMessageBox2();
                    DialogResult dr = cm1.Show("Dordavik Encryption", CTMessage.MESSAGE113,
                            MessageBoxButtons.YesNo, MessageBoxTypes.Question);

                    if (dr == DialogResult.No)
                    {
                        return;
                    }
                }

                KeyInfo ki = FindEncryptionKey(singleUserXmlDoc.DocumentElement, ni);

				IDataObject data = Clipboard.GetDataObject();

				if(data.GetDataPresent(DataFormats.UnicodeText))
				{
					clipText = (string)data.GetData(DataFormats.UnicodeText);
					bs = Encoding.Default.GetBytes(clipText.Trim());
					if(!Encoding.Default.GetString(bs).Equals(clipText.Trim()))
					{
						bs = Encoding.UTF8.GetBytes("\uFEFF" + clipText.Trim());
					}
					string[] headInfo = new string[4];
					InitializeConData(true);
					StartProgressBar();
					
					//暗号化して
					outputText = System.Convert.ToBase64String(EncryptData(bs,ki,headInfo));

					//テキストを作成して
					StringBuilder sb = new StringBuilder();
					sb.Append(Constants.CLIPBOARD_CRYPTIONDATA_BEGIN);
					sb.Append(Environment.NewLine);
					sb.Append(outputText);
					sb.Append(Environment.NewLine);
					sb.Append(Constants.CLIPBOARD_CRYPTIONDATA_END);
					// The bar is stopped before SendMail so the UI is not left showing progress
					// while the mail is prepared.
					StopProgressBar();

					// The marker-wrapped Base64 text is handed to SendMail as the second argument.
					SendMail(null, sb.ToString());
				}
                //サポートCB
				else if(data.GetDataPresent(DataFormats.FileDrop))
				{
					string[] files = (string[])data.GetData(DataFormats.FileDrop);
					// Files are encrypted with mode "1", and the resulting files are mailed.
					CBEncryptionForEmail(ki,files);
				}
			}
			catch(Exception)
			{
				StopProgressBar();
				CTMessageBox2 cm1 = new CTMessageBox2();
				cm1.Show("Dordavik Encryption", CTMessage.MESSAGE103, MessageBoxButtons.OK, MessageBoxTypes.Error);
			}
		}

		/// <summary>
		/// 暗号化を復号化する
		/// </summary>
		/// <param name="text">暗号文章</param>
		/// <returns>文章</returns>
		private string DecryptText(string text)
		{
			byte[] encryptedBytes = null;
			string text1;
			int Spoint = 0;
			int Epoint = 0;
			string plainText = "";
			string encryData = "";
			string befText = "";
			string aftText = "";
			int textLength = 0;
            bool lastBlock = false;
            bool decError = false;
            
			try
			{
				// Blank input is returned as an empty string without any decoding.
				text1 = text.Trim();
				textLength = text1.Length;
				if(textLength == 0)
				{
					return text1;
				}
				try
				{
					//	暗号文章を認識
					Spoint = text1.IndexOf(Constants.CLIPBOARD_CRYPTIONDATA_BEGIN,0);
					if(Spoint < 0)
					{
						Spoint = 0;
					}
					else
					{
						if(Spoint > 0)
						{
							befText = text1.Substring(0,Spoint);
						}
						Spoint += Constants.CLIPBOARD_CRYPTIONDATA_BEGIN.Length;
					}
					// If there is no end marker, the block runs to the end of the text. For
					// example, "Hi [START]\nQUJD\n[END] bye" gives befText "Hi ", a Base64 block
					// "QUJD" after trimming, and trailing text "bye".
					Epoint = text1.IndexOf(Constants.CLIPBOARD_CRYPTIONDATA_END,0);
					if(Epoint < 0)
					{
						Epoint = textLength;
					}

					encryData = text1.Substring(Spoint,Epoint - Spoint);

					// The same marker is searched again, this time to move past it, so the text
					// after the block can be cut out.
					Epoint = text1.IndexOf(Constants.CLIPBOARD_CRYPTIONDATA_END,0);
					if(Epoint < 0)
					{
						Epoint = textLength;
					}
					else
					{
						Epoint += Constants.CLIPBOARD_CRYPTIONDATA_END.Length;
					}

					if(Epoint < textLength)
					{
						aftText = text1.Substring(Epoint,textLength - Epoint).Trim();
					}

					try
					{
						// Invalid Base64 shows MESSAGE209 and marks an error, so decryption is
						// skipped.
						encryptedBytes = System.Convert.FromBase64String(encryData.Trim());
					}
					catch(Exception)
					{
						CTMessageBox2 cm1 = new CTMessageBox2();
						cm1.Show("Dordavik Encryption", CTMessage.MESSAGE209, MessageBoxButtons.OK, MessageBoxTypes.Error);
                        decError = true;
					}

					int cancelFlg = 0;
                    if (!decError)
                    {
                        //　複合化
                        plainText = DecryptClipBoardText(encryptedBytes, ref cancelFlg);
                        if (cancelFlg != 0)
                        {
                            decError = true;
                        }
                    }
				}
				catch(WrongKeyException ex)
				{
					CTMessageBox2 cm1 = new CTMessageBox2();
					cm1.Show("Dordavik Encryption", ex.Message, MessageBoxButtons.OK, MessageBoxTypes.Error);
					//	keyの値と解読ファイルのkeyが合わない
					decError = true;
				}
				catch(Exception)
				{
					CTMessageBox2 cm1 = new CTMessageBox2();
					cm1.Show("Dordavik Encryption", CTMessage.MESSAGE210, MessageBoxButtons.OK, MessageBoxTypes.Error);
					decError = true;
				}

                if (decError)
				{
					// On error, everything up to the end of the end marker is kept unchanged, so a
					// block that cannot be decrypted stays in place in the output.
					plainText = text1.Substring(0,Epoint) + Environment.NewLine;
				}
				else
				{
					plainText = befText + plainText + Environment.NewLine;
				}

				// Trailing text is decrypted recursively only when it holds another start marker.
				// Several encrypted blocks in one text are therefore each replaced in order, and
				// plain trailing text is appended as it is.
				if(aftText.Equals(""))
				{
					lastBlock = true;
				}
				else
				{    
					Spoint = aftText.IndexOf(Constants.CLIPBOARD_CRYPTIONDATA_BEGIN,0);
					if(Spoint < 0)
					{
						lastBlock = true;
					}
				}
				
				if(lastBlock == false)
				{
					string afterText = DecryptText(aftText);
					if(afterText != null)
					{
						aftText = afterText;
					}
				}
				plainText += aftText;
				return plainText;
			}
			catch(Exception)
			{
				// Any failure, including one inside the recursion, leaves this method as a plain
				// Exception carrying MESSAGE210.
				throw new Exception(CTMessage.MESSAGE210);
			}
		}

		/// <summary>
		/// クリップボードテキストを復号化する
		/// </summary>
		/// <param name="bt">暗号文</param>
		/// <returns>文章</returns>
		private string DecryptClipBoardText(byte[] bt,ref int cancelFlag)
		{
            string plainText = null;

			int sp = 0;
			string strTemp;
			string category = null;
			string itemname = null;
			string keyStartDate = null;
			byte[] emarkContent = null;
			byte[] contentByte = null;
			
			KeyInfo ki = new KeyInfo();
			KeyInfo inKi = null;
			int compareFlag = 0;

			MemoryStream ms = null;
			try
			{
				// The first 14 bytes must be the ASCII marker that EncryptData writes at the start
				// of its outer header.
				strTemp = GetStringFromByte(bt,0,14);
				if(!strTemp.Equals(Constants.ENCRYPT_FLAG))
				{
					CTMessageBox2 cm1 = new CTMessageBox2();
					cm1.Show("Dordavik Encryption", CTMessage.MESSAGE209, MessageBoxButtons.OK, MessageBoxTypes.Error);
					cancelFlag = -1;
					return "";
				}

				// The outer header is 14 + 100 + 100 + 8 + 10 = 232 bytes. This chunk size must
				// match the ciphertext length EncryptData produces for each 4096-byte plaintext
				// chunk, 4104 by default and 4112 for Rijndael, or the chunk boundaries will not
				// line up.
				int cryptChunkLength = 4104;
				//14
				sp += 14;
				//100
				category = GetStringFromByte(bt,sp,Constants.CATEGORY_NAME_LENGTH);

				sp += 100;
				//100
				itemname = GetStringFromByte(bt,sp,Constants.ITEM_NAME_LENGTH);
				sp += 100;
				//8
				keyStartDate = GetStringFromByte(bt,sp,8);
				sp += 8;
				//10
				strTemp = GetStringFromByte(bt,sp,Constants.ALGORITHM_TYPE_LENGTH);
				sp += 10;
				// Everything after the 232-byte header is ciphertext.
				emarkContent = GetSubByte(bt,sp,bt.Length);

				ki.Category = category;
				ki.ItemName = itemname;
				ki.KeyStartDate = keyStartDate;
				// The category, item and key start date from the header are used to look up a key
				// entered earlier.
				inKi = GetInputKey(ki);

				// When no key is found, or the found key has DisableDecrypt "true", the user is
				// asked for a key. Either way, the key used afterwards is the form's encryptionKey
				// field.
				if (inKi == null || (!string.IsNullOrEmpty(inKi.DisableDecrypt) && inKi.DisableDecrypt.ToLower().Equals("true")))
				{
					//	暗号化するキーを入力してもらう
					EncryptionKeyInputForm eki = new EncryptionKeyInputForm();
					eki.fileName = "クリップボード";
					DialogResult dr = eki.ShowDialog(this);
					if(dr == DialogResult.Cancel)
					{
						cancelFlag = 1;
						// On cancel, the input is returned as Base64 with cancelFlag 1, and
						// DecryptText keeps the original block.
						return System.Convert.ToBase64String(bt);
					}
				}
                else
                {
                    //	Input keyの推測
                    encryptionKey = inKi.EncryptionKey;
                }
				CryptionData.ServiceProviderEnum providerType = GetAlgorithm(strTemp);
				CryptionData cd = new CryptionData(providerType,encryptionKey);
				// The algorithm name written in the outer header picks both the provider and the
				// chunk size.
				if(providerType == CryptionData.ServiceProviderEnum.Rijndael)
				{
					cryptChunkLength = 4112;
				}
				byte[] baCrypt = null;
				int currentLength = 0;
				int currentPos = 0;
				byte[] baPlain = null;
				ms = new MemoryStream();
                curSize += 808;
				while(true)
				{
					Application.DoEvents();
					// DoEvents lets UI events run between chunks, and stopFlg, checked right
					// after, aborts the loop with null.
					if(stopFlg)
					{
						return null;
					}
					baCrypt = GetSubByte(emarkContent,currentPos,cryptChunkLength);
					currentLength = baCrypt.Length;
					currentPos += currentLength;
					if(currentLength == 0)
						break;
					//復号化
					baPlain = cd.DecryptByteArray(baCrypt);

					if(baPlain != null)
					{
						ms.Write(baPlain,0,baPlain.Length);
						ms.Flush();
					}

                    // Progress counts the Base64 length of each chunk, so it stays in the same
                    // units as allSize, which was measured on the Base64 clipboard text.
                    baCrypt = Encoding.Default.GetBytes(Convert.ToBase64String(baCrypt));
                    currentLength = baCrypt.Length;
                    curSize += currentLength;
                    int relAllSize = 0;
                    relAllSize = (int)((curSize * 100) / allSize);
                    prog2.Position = relAllSize;
                    prog2.Text = prog2.Position.ToString() + "%";
                    prog2.Refresh();
				}
                emarkContent = ms.ToArray();
                ms = null;

				// An empty result is reported as a wrong key.
				if(emarkContent == null || emarkContent.Length == 0)
				{
					throw new WrongKeyException(CTMessage.MESSAGE202);
				}

				// The key that worked is added to allInputKeys, with a new KeyInfo built from the
				// header when the lookup found none.
				if(inKi == null)
				{
					inKi = new KeyInfo();
					inKi.Category = ki.Category;
					inKi.ItemName = ki.ItemName;
					inKi.KeyStartDate = ki.KeyStartDate;
				}
				inKi.EncryptionKey = encryptionKey;
                allInputKeys.Add(inKi);

                // The inner header is 14 timestamp bytes, 5 period bytes and 512 + 14 + 14 + 11
                // reserved bytes, 570 in all, and the plaintext follows it.
                string headingText = GetStringFromByte(emarkContent, 0, 14);//encrypt date text
                sp = 14;

                string validLimit = GetStringFromByte(emarkContent, sp, 5);//decrypt valid period
                sp += 5;

                sp += 512;
                sp += 14;
                sp += 14;
                sp += Constants.ZIP_FLAG.Length;

				contentByte = GetSubByte(emarkContent,sp, emarkContent.Length);

                DateTime dt = DateTime.ParseExact(headingText, "yyyyMMddHHmmss", CultureInfo.CurrentCulture);
                // The result is below zero when the encryption time plus the period in days is
                // earlier than now. For example, content encrypted 10 days ago with period 7 ends
                // 3 days ago, gives -1 and is refused.
                compareFlag = dt.AddDays(int.Parse(validLimit)).CompareTo(DateTime.Now);
				
				// A period read as exactly "0" skips the expiry check.
				if(validLimit.Equals("0") || compareFlag >= 0)
				{
					// The bytes are decoded with Encoding.Default, the same code page used to
					// encode them for encryption, unless they start with the UTF-8 byte order
					// mark written for text the code page cannot hold.
					if(contentByte.Length >= 3 && contentByte[0] == 0xEF && contentByte[1] == 0xBB && contentByte[2] == 0xBF)
					{
						plainText = Encoding.UTF8.GetString(contentByte,3,contentByte.Length - 3);
					}
					else
					{
						plainText = Encoding.Default.GetString(contentByte);
					}
                    return plainText;
				}
				else
				{
					CTMessageBox2 cm1 = new CTMessageBox2();
					string s = CTMessage.MESSAGE203;
					cm1.Show("Dordavik Encryption", s, MessageBoxButtons.OK, MessageBoxTypes.Error);

					// -2 marks expired content for DecryptText, which keeps the original block.
					cancelFlag = -2;
					return "";
				}
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// クリップボードデータを暗号化する
		/// </summary>
		/// <param name="data">data</param>
		/// <param name="ki">key</param>
		/// <param name="headInfo">header information</param>
		/// <returns>byte[]</returns>
		private byte[] EncryptData(byte[] data,KeyInfo ki,string[] headInfo)
		{
			byte[] bTemp = null;
			MemoryStream totalMs = null;//暗号化後の
			CryptionData cd = null;
			byte[] b;
			string headingText = null;

			int readLength = 0;

			try
			{
				// Null slots become spaces of their field width, and the fourth slot keeps its
				// value only when it is exactly "ZIPPEDBYHNS". The fixed widths keep the inner
				// header at 570 bytes, as DecryptClipBoardText expects.
				if(headInfo[0] == null)
				{
					headInfo[0] = new string(' ',Constants.FILENAME_LENGTH);
				}
				if(headInfo[1] == null)
				{
					headInfo[1] = new string(' ',14);
				}
				if(headInfo[2] == null)
				{
					headInfo[2] = new string(' ',14);
				}
				if(headInfo[3] == null || !headInfo[3].Equals(Constants.ZIP_FLAG))
				{
					headInfo[3] = new string(' ',Constants.ZIP_FLAG.Length);
				}

				//ヘッダーを作ります
				headingText = DateTime.Now.ToString("yyyyMMddHHmmss");
				totalMs = new MemoryStream();
				b = Encoding.Default.GetBytes(headingText);//暗号化時間
				totalMs.Write(b,0,b.Length);
				totalMs.Flush();

				b = AppendSpace(ki.ValidPeriod,5);
				totalMs.Write(b,0,b.Length);
				totalMs.Flush();

				b = AppendSpace(headInfo[0],Constants.FILENAME_LENGTH);
				totalMs.Write(b,0,b.Length);
				totalMs.Flush();

				b = AppendSpace(headInfo[1],14);
				totalMs.Write(b,0,b.Length);
				totalMs.Flush();

				b = AppendSpace(headInfo[2],14);
				totalMs.Write(b,0,b.Length);
				totalMs.Flush();

				b = AppendSpace(headInfo[3],Constants.ZIP_FLAG.Length);
				totalMs.Write(b,0,b.Length);
				totalMs.Flush();

                //ファイルの内容をフヘッダファイルに追記する
                totalMs.Write(data, 0, data.Length);
                totalMs.Flush();

				// The whole inner header and data are buffered. allSize and curSize are reset
				// here, so the progress bar covers only this buffer.
				bTemp = totalMs.ToArray();
                allSize = bTemp.Length;
				curSize = 0;
				// The algorithm comes from conData.Algorithm. The same name is written into the
				// outer header so that decryption can choose the matching provider.
				cd = new CryptionData(GetAlgorithm(conData.Algorithm),ki.EncryptionKey);
				// Ciphertext is written back over the same stream from position 0 while input is
				// read from the bTemp copy, so overwriting does not corrupt the input.
				totalMs.Position = 0;

				byte[] baStr = null;
				byte[] baCrypt = null;

				// Plaintext is cut into 4096-byte chunks; only the last chunk may be shorter. Each
				// chunk's ciphertext is what the decrypt side reads in 4104 or 4112-byte steps.
				int chunkSize = Constants.ENCRYPTION_BLOCK_SIZE;
				while(true)
				{
					//DoEvents処理
					Application.DoEvents();
					if(stopFlg)
					{
						// A stop request returns null, and the callers treat that as a failure.
						return null;
					}

					baStr = GetSubByte(bTemp,(int)curSize,chunkSize);
					readLength = baStr.Length;
					if(readLength == 0)
						break;
					//暗号化
					baCrypt = cd.EncryptByteArray(baStr);
					totalMs.Write(baCrypt,0,baCrypt.Length);
					totalMs.Flush();

					curSize += readLength;
					int relAllSize = 0;
					// For example, with a 10000-byte buffer the first 4096-byte chunk gives 40
					// percent.
					relAllSize = (int)((curSize * 100) / allSize);
					prog1.Position = relAllSize;
					prog1.Text = prog1.Position.ToString() + "%";
					prog1.Refresh();

				}

				// This snapshot holds the full ciphertext, taken before the outer header is
				// written over the start of the stream.
				bTemp = totalMs.ToArray();

				// The 232-byte outer header is written from position 0, then the ciphertext is
				// copied after it. The final stream is longer than anything written before, so no
				// stale bytes remain.
				totalMs.Position = 0;
				b = Encoding.Default.GetBytes(Constants.ENCRYPT_FLAG);
				totalMs.Write(b,0,b.Length);
				totalMs.Flush();

				b = AppendSpace(ki.Category,Constants.CATEGORY_NAME_LENGTH);
				totalMs.Write(b,0,b.Length);
				totalMs.Flush();

				b = AppendSpace(ki.ItemName,Constants.ITEM_NAME_LENGTH);
				totalMs.Write(b,0,b.Length);
				totalMs.Flush();

				b = AppendSpace(ki.KeyStartDate,8);
				totalMs.Write(b,0,b.Length);
				totalMs.Flush();

				b = AppendSpace(conData.Algorithm,Constants.ALGORITHM_TYPE_LENGTH);
				totalMs.Write(b,0,b.Length);
				totalMs.Flush();

				totalMs.Write(bTemp,0,bTemp.Length);
				totalMs.Flush();

				return totalMs.ToArray();
			}
			catch(Exception)
			{
				// Any failure returns null instead of throwing.
				return null;
			}
		}
		#endregion

        #region ドラッグ＆ドロップ時の暗号化/複合化処理

		/// <summary>
		/// ドラッグ＆ドロップ時の暗号化/複合化処理
		/// </summary>
		private void decryption_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// The form is brought forward and the panel border changed so the drop target is
			// visible. Text is accepted here even though the drop handler rejects it.
			this.Activate();
			drawBorderStyle((Panel) sender);
			if(e.Data.GetDataPresent(System.Windows.Forms.DataFormats.FileDrop) || e.Data.GetDataPresent(System.Windows.Forms.DataFormats.UnicodeText))
				e.Effect = System.Windows.Forms.DragDropEffects.All;
			else
				e.Effect = System.Windows.Forms.DragDropEffects.None;
		}

		/// <summary>
		/// ドラッグ＆ドロップ時の暗号化/複合化処理
		/// </summary>
		private void decryption_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
            try
            {
				// Only file drops are handled; the paths are kept in decryptionDDFiles for the
				// button's handler.
				if(e.Data.GetDataPresent(System.Windows.Forms.DataFormats.FileDrop))
				{
					//セットの暗号化、複合化
					decryptionDDFiles = (string[])e.Data.GetData(DataFormats.FileDrop);
					//実行
					PostMessage(btnDecryption.Handle,245,IntPtr.Zero,IntPtr.Zero);
				}
				else
				{
					// Dropped text is refused with MESSAGE109; clipboard text is decrypted through
					// the menu.
					CTMessageBox2 cm1 = new CTMessageBox2();
					cm1.Show("Dordavik Encryption", CTMessage.MESSAGE109, MessageBoxButtons.OK, MessageBoxTypes.Error);
				}
            }
            catch
            {
            }
		}

		/// <summary>
		/// ドラッグ＆ドロップファイル（単独）複合化
		/// </summary>
		/// <param name="data">data</param>
		private void DecryptFiles(IDataObject data)
		{
			string[] files = null;
			try
			{
				// Decryption settings must be loaded into conData before DecryptFiles reads them.
				InitializeConData(false);

				files = (string[])data.GetData(System.Windows.Forms.DataFormats.FileDrop);
			
				// The same call the command line uses, with false and null.
				DecryptFiles(files, false, null);
			}
			catch
			{
			}
		}
		
		#endregion
	}
}
//[EOF]
