/*
 * Provides the form's mail and stored-settings features. To send mail, it opens a new message
 * window through the registered mailto handler, finds that window by its title, and then either
 * attaches files or pastes text into it. It registers file associations under the current user's
 * Software\Classes key. Per-item encryption settings live in one XML tree, TripleDES-encrypted and
 * stored under MODIFY_USER_INFO; every change decrypts, edits and re-encrypts the whole tree. It
 * also works out shared parent folders for decrypted files, posts file lists to an authentication
 * URL, and saves menu nodes and plain-text extensions in the registry as XmlSerializer output.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using System.Net;
using System.Resources;
using System.Xml.Serialization;
using System.Drawing.Text;
using System.Text;
using System.Management;
using Microsoft.Win32;

namespace CryptionTool
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		#region QtoMail

		/// <summary>
		/// Opens a new mail window and attaches the given files to it. A null subject falls back to
		/// a fixed title, and that title is also the exact caption searched for, so the two must
		/// match. The mail client check, the window search and the attach steps all report failure
		/// in a message box and stop.
		/// </summary>
		private void SendMail(string subject,string[] files)
		{

			if(subject == null)
			{
				subject = "メッセージの作成 - Dordavik Encryption";
			}

			// A missing mailto command key means no mail handler is registered, which is handled
			// by the else branch at the end of the method.
			Microsoft.Win32.RegistryKey key
				= Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("mailto\\shell\\open\\command");
			if(key != null)
			{
				string command = (string)key.GetValue("");
				// The method only goes on when "msimn" appears in the lower-cased command after
				// its first character. Any other handler, or a match at index 0, gets MESSAGE111
				// instead.
				if(command.ToLower().IndexOf("msimn") <= 0)
				{
					CTMessageBox2 ctMsg = new CTMessageBox2();
					ctMsg.Show("Dordavik Encryption",CTMessage.MESSAGE111,1,"e");
					return;
				}

				// The subject is appended to the URL without escaping, and the same text is later
				// matched against window titles.
				string smtpUrl = "mailto:?subject=" + subject;
				Process.Start(smtpUrl);

				IntPtr hwnd = IntPtr.Zero;
				// Polls every 500 ms until a top-level window with the subject as its caption
				// appears, for at most 60000 ms (120 attempts). This blocks the calling thread for
				// the whole wait.
				for(int wait = 0;hwnd == IntPtr.Zero && wait < 60000;wait += 500)
				{
					Thread.Sleep(500);
					hwnd = FindWindowA(null,subject);
				}
				if(hwnd == IntPtr.Zero)
				{
					CTMessageBox2 ctMsg = new CTMessageBox2();
					ctMsg.Show("Dordavik Encryption",CTMessage.MESSAGE110,1,"e");
					return;
				}

				InsertMailFiles insertMailFiles = new InsertMailFiles();
				AddAttachmentDelegate AAD =
					new AddAttachmentDelegate(insertMailFiles.AddAttachment);
				// BeginInvoke runs AddAttachment on a thread-pool thread and its result is never
				// collected, so this method does not wait for the attachment work to finish.
				AAD.BeginInvoke(files,null,null);
                
				// 273 is the Win32 WM_COMMAND message. It is posted, not sent, with command id
				// 40237 to the mail window, so the call returns at once while the asynchronous
				// attachment call may still be running.
				PostMessage(hwnd,273,40237,0);
			}
			else
			{
				CTMessageBox2 ctMsg = new CTMessageBox2();
				ctMsg.Show("Dordavik Encryption",CTMessage.MESSAGE111,1,"e");
			}
		}
		/// <summary>
		/// Same launch-and-find sequence as the file overload, but it puts the body text into the
		/// new mail window by pasting from the clipboard instead of attaching files.
		/// </summary>
		private void SendMail(string subject,string body)
		{
			if(subject == null)
			{
				subject = "メッセージの作成 - Dordavik Encryption";
			}

			Microsoft.Win32.RegistryKey key
				= Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("mailto\\shell\\open\\command");
			if(key != null)
			{
				string command = (string)key.GetValue("");
				if(command.ToLower().IndexOf("msimn") <= 0)
				{
					CTMessageBox2 ctMsg = new CTMessageBox2();
					ctMsg.Show("Dordavik Encryption",CTMessage.MESSAGE111,1,"e");
					return;
				}

				string smtpUrl = "mailto:?subject=" + subject;
				Process.Start(smtpUrl);

				IntPtr hwnd = IntPtr.Zero;
				for(int wait = 0;hwnd == IntPtr.Zero && wait < 60000;wait += 500)
				{
					Thread.Sleep(500);
					hwnd = FindWindowA(null,subject);
				}
				if(hwnd == IntPtr.Zero)
				{
					CTMessageBox2 ctMsg = new CTMessageBox2();
					ctMsg.Show("Dordavik Encryption",CTMessage.MESSAGE110,1,"e");
					return;
				}
				
				// The clipboard must hold the body before the Ctrl+V keystroke below is sent. This
				// overwrites whatever the user had copied.
				Clipboard.SetDataObject(body);
				// 5 is SW_SHOW. The window is shown and brought to the foreground so the simulated
				// keystrokes go to it rather than to this form.
				ShowWindow(hwnd,5); 
				SetForegroundWindow(hwnd);
				RECT ClientRect;
				GetWindowRect(hwnd,out ClientRect);
				// Puts the cursor 80 pixels inside the window's bottom-right corner, measured from
				// the screen rectangle that GetWindowRect returns.
				SetCursorPos(ClientRect.Right - 80,ClientRect.Bottom - 80);
				SetCapture(hwnd);
				// Five Tabs and Enter move focus before Ctrl+V pastes. The keystroke count depends
				// on the mail window's field order.
				SendKeys.Send("{TAB 5}{ENTER}^(v)");

				ReleaseCapture();

			}
			else
			{
				CTMessageBox2 ctMsg = new CTMessageBox2();
				ctMsg.Show("Dordavik Encryption",CTMessage.MESSAGE111,1,"e");
			}
		}
		


		/// <summary>
		/// Encrypts the files for mailing, then triggers the Send button through the message queue.
		/// encryptedFiles is cleared first, so if the run lock is busy (WaitOne(0) returns false at
		/// once) nothing is encrypted and the later click handler finds no files and does nothing.
		/// </summary>
		private void CBEncryptionForEmailViaSendButton(KeyInfo ki,string[] files)
		{
			encryptedFiles = null;
			if(mRunLock.WaitOne(0, false))
			{
				InitializeConData(true);
				EncryptFilesAndDirectories(ki,files,"1");
				mRunLock.Release();
			}

			// The main form's window handle is read back from the registry as a number.
			// Convert.ToInt32 throws if that value is missing or not numeric.
			IntPtr hwnd = (IntPtr)Convert.ToInt32(ReadRegisterKey(Constants.MAINFORM_HANDLEKEY));
			ShowWindow(hwnd,5); 
			SetForegroundWindow(hwnd);
			// 245 is BM_CLICK. Posting it queues a click on btnSendMail, so btnSendMail_Click runs
			// later on the form's UI thread with the files produced above.
			PostMessage(btnSendMail.Handle, 245, IntPtr.Zero, IntPtr.Zero);

		}
		private void btnSendMail_Click(object sender, EventArgs e)
		{
			// Sends only when the earlier encryption left at least one output path in
			// encryptedFiles.
			if(encryptedFiles != null && encryptedFiles.Count > 0)
			{
				SendMailWithoutClientCheck(null,(string[])(encryptedFiles.ToArray(typeof(string))));
			}
		}
		/// <summary>
		/// Same flow as the file-attaching SendMail, but without reading the registered mailto
		/// command first.
		/// </summary>
		private void SendMailWithoutClientCheck(string subject,string[] files)
		{

			if(subject == null)
			{
				subject = "メッセージの作成 - Dordavik Encryption";
			}

			string smtpUrl = "mailto:?subject=" + subject;
			Process.Start(smtpUrl);

			IntPtr hwnd = IntPtr.Zero;
			// Polls in 200 ms steps for up to 60000 ms (300 attempts). Application.DoEvents keeps
			// this form handling messages while it waits, because this runs from a button click on
			// the UI thread.
			for(int wait = 0;hwnd == IntPtr.Zero && wait < 60000;wait += 200)
			{
				Application.DoEvents();
				Thread.Sleep(200);
				hwnd = FindWindowA(null,subject);
			}
			if(hwnd == IntPtr.Zero)
			{
				CTMessageBox2 ctMsg = new CTMessageBox2();
				ctMsg.Show("Dordavik Encryption",CTMessage.MESSAGE110,1,"e");
				return;
			}

			InsertMailFiles insertMailFiles = new InsertMailFiles();
			AddAttachmentDelegate AAD =
				new AddAttachmentDelegate(insertMailFiles.AddAttachment);
			AAD.BeginInvoke(files,null,null);
                
			PostMessage(hwnd,273,40237,0);

		}

		#endregion

		#region Associate

		/// <summary>
		/// Base path under HKEY_CURRENT_USER, so associations are written per user. The extension
		/// or ProgID name is appended directly, for example "Software\Classes\" + ".abc".
		/// </summary>
		private static string fileExtSubKey = "Software\\Classes\\";

		/// <summary>
		/// Writes two keys. The extension key's default value names the ProgID. The ProgID key
		/// holds the description, a DefaultIcon entry and a Shell\Open\Command entry. Icon and
		/// application paths are converted to short 8.3 form, and the command gets " \"%1\""
		/// appended so the opened file is passed as a quoted argument.
		/// </summary>
		private static void AssociateFileExtension(string extension, string progID,
			string description, string icon, string application)
		{
			// Create necessary subkeys and assign values.
			RegistryKey key = Registry.CurrentUser.CreateSubKey(fileExtSubKey + extension);
			key.SetValue("", progID);
			key.Close();
			// With an empty or null ProgID, only the extension key is written and no ProgID key is
			// created.
			if (progID != null && progID.Length > 0)
				using (key = Registry.CurrentUser.CreateSubKey(fileExtSubKey + progID))
				{
					if (description != null)
						key.SetValue("", description);
					if (icon != null)
						using (RegistryKey subKey = key.CreateSubKey("DefaultIcon"))
							subKey.SetValue("", ToShortPathName(icon));
					if (application != null)
						using (RegistryKey subKey = key.CreateSubKey("Shell\\Open\\Command"))
							subKey.SetValue("", ToShortPathName(application) + " \"%1\"");
				}
		}

		/// <summary>
		/// Reports an association whenever the extension key exists under the per-user classes
		/// path, without checking which ProgID it points to.
		/// </summary>
		private static bool IsAssociated(string extension)
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey(fileExtSubKey + extension,false);
			if (key == null)
				return false;

			key.Close();
			return true;
		}

		/// <summary>
		/// Rewrites the CRYPTIONTOOL open command only when it differs from the short path of the
		/// running executable plus " \"%1\"". Both subkeys must already exist, or OpenSubKey
		/// returns null and the next call throws.
		/// </summary>
		private static void ChangeAFApplication()
		{
			string application = ToShortPathName(Application.ExecutablePath) + " \"%1\"";
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(fileExtSubKey + "CRYPTIONTOOL"))
			{
				RegistryKey commandKey = key.OpenSubKey("Shell\\Open\\Command",true);
				string registered = (string)commandKey.GetValue("","");
				if(!registered.Equals(application))
					commandKey.SetValue("",application );
			}
		}

		/// <summary>
		/// Converts a path into a 1000-character buffer with the Win32 call and returns whatever
		/// the buffer holds. The call's return value, which would show failure or truncation, is
		/// not checked.
		/// </summary>
		private static string ToShortPathName(string longName)
		{
			StringBuilder s = new StringBuilder(1000);
			uint iSize = (uint)s.Capacity;
			GetShortPathName(longName, s, iSize);
			return s.ToString();
		}
		/// <summary>
		/// Mirror of ToShortPathName using GetLongPathName, with the same buffer size and the same
		/// unchecked return value.
		/// </summary>
		private static string ToLongPathName(string shortName)
		{
			StringBuilder s = new StringBuilder(1000);
			uint iSize = (uint)s.Capacity;
			GetLongPathName(shortName, s, iSize);
			return s.ToString();
		}
		#endregion

		#region EventHandler
		private void MainForm_Deactivate(object sender, System.EventArgs e)
		{
			formActivatedFlag = false;
		}
		/// <summary>
		/// Edits the item whose panel is the currently selected cryptionCBPanel. The panel's
		/// position in pSet doubles as its key in allNodes and its index in labSet, so the three
		/// collections must stay aligned.
		/// </summary>
		private void miExeEdit_Click(object sender, System.EventArgs e)
		{
			int index = -1;
			NodeInfo node = null;
			int ret = -1;
			try
			{
				clearBorderStyle();
				for(int j = 0;j < pSet.Length;j++)
				{
					if(Object.ReferenceEquals(cryptionCBPanel,pSet[j]))
					{
						node = (NodeInfo)allNodes[j];
						index = j;
						break;
					}
				}
				// No matching panel means nothing is selected, so the dialog is never shown.
				if(node == null)
					return;
				ExeEncryptionKeyForm exeEncryptionKey = new ExeEncryptionKeyForm();
				if(node != null)
				{
					exeEncryptionKey.SetInfo(node);
				}
				DialogResult result = exeEncryptionKey.ShowDialog();
				if(result == DialogResult.OK)
				{
					node = exeEncryptionKey.GetInfo();
					// The label shows the display name when it is not blank, otherwise the
					// internal item name. Either way the DISABLE_DECRYPTED suffix is added when
					// DisableDecrypt is "true", in any letter case.
					if(node.ItemNameForDisplay != null && !node.ItemNameForDisplay.Trim().Equals(""))
					{
						labSet[index].Text = node.ItemNameForDisplay;
						if(node.DisableDecrypt.ToLower().Equals("true"))
						{
							labSet[index].Text = labSet[index].Text + Constants.DISABLE_DECRYPTED;
						}
					}
					else
					{
						labSet[index].Text = node.ItemName;
						if(node.DisableDecrypt.ToLower().Equals("true"))
						{
							labSet[index].Text = labSet[index].Text + Constants.DISABLE_DECRYPTED;
						}
					}
					// A failed save of the encrypted settings shows MESSAGE011, but SaveAllNodes
					// still runs, so the menu nodes are stored even when this save fails.
					ret = SaveEncryptionInfo(node);
					if(ret != 0)
					{
						CTMessageBox2 ctMsg = new CTMessageBox2();
						ctMsg.Show("Dordavik Encryption",CTMessage.MESSAGE011,1,"e");
					}
					SaveAllNodes();
				}
			}
			catch(Exception)
			{
				CTMessageBox2 ctMsg = new CTMessageBox2();
				ctMsg.Show("Dordavik Encryption",CTMessage.MESSAGE011,1,"e");
			}
		}
		#endregion


		/// <summary>
		/// メニュー名を書き換える
		/// </summary>
		private void SetItemNameFromRegister()
		{
			NodeInfo node = null;
			int ret = -1;
			string displayText = null;

			// Fills every node in allNodes from the stored encrypted XML. A result of -1 (nothing
			// stored yet) returns quietly; only -9 (decrypt or parse failure) shows MESSAGE012.
			ret = GetEncryptionInfo(allNodes);
			if( ret != 0)
			{
				if(ret == -9)
				{
					CTMessageBox2 ctMsg = new CTMessageBox2();
					ctMsg.Show("Dordavik Encryption",CTMessage.MESSAGE012,1,"e");
				}
				return;
			}
			for(int i = 0;i < allNodes.Count;i++)
			{
				node = (NodeInfo)allNodes[i];
				// After the early return above, ret is always 0 here, so every label is refreshed.
				if(ret == 0)
				{
					displayText = node.ItemNameForDisplay;
					// A blank display name leaves the label's existing text in place.
					if(displayText != null && !displayText.Trim().Equals(""))
					{
						labSet[i].Text = displayText.Trim();
						if(node.DisableDecrypt.ToLower().Equals("true"))
						{
							labSet[i].Text = labSet[i].Text + Constants.DISABLE_DECRYPTED;
						}
					}
					// Items flagged for authorization are drawn in bold, all others in regular
					// weight, at the same size.
					if(node.IsAuthorization != null && node.IsAuthorization.ToLower().Equals("true"))
					{
						labSet[i].Font = new Font("MS PGothic",8.25f,FontStyle.Bold,GraphicsUnit.Point,((byte)(128)));
					}
					else
					{
						labSet[i].Font = new Font("MS PGothic",8.25f,FontStyle.Regular,GraphicsUnit.Point,((byte)(128)));
					}
				}
			}
		}


		/// <summary>
		/// Decrypts the stored XML, creates or replaces this node's entry, and writes the whole
		/// tree back encrypted. With nothing stored yet, the document starts empty and
		/// SetEncryptionInfo builds the root. It returns 0 on success, SetEncryptionInfo's nonzero
		/// code unchanged, or -9 on any exception.
		/// </summary>
		private int SaveEncryptionInfo(NodeInfo node)
		{
			byte[] encryptedInfo = null;
			XmlDocument xd = null;
			int ret = 0;
			
			try
			{
				xd = new XmlDocument();
				encryptedInfo = ReadRegisterKeyBytes(MODIFY_USER_INFO);
				CryptionData cd = new CryptionData(CryptionData.ServiceProviderEnum.TripleDES,Constants.XML_CRYPTION_KEY);
				if(encryptedInfo != null)
				{
					encryptedInfo = cd.DecryptByteArray(encryptedInfo);
					xd.Load(new MemoryStream(encryptedInfo));
				}
				ret = SetEncryptionInfo(ref xd,node);
				if(ret != 0)
					return ret;
				MemoryStream ms = new MemoryStream();
				// Encoding.Default is the system ANSI code page. Loading the bytes again depends
				// on the XML declaration that this writer emits.
				XmlTextWriter writer = new XmlTextWriter(ms, Encoding.Default);
				xd.Save(writer);
				WriteRegisterKey(MODIFY_USER_INFO,cd.EncryptByteArray(ms.ToArray()));

				return ret;
			}
			catch(Exception e)
			{
				Debug.WriteLine(e.Message);
				return -9;
			}


		}


		/// <summary>
		/// Loads all nodes from the stored XML. It returns -1 when nothing is stored yet, -9 when
		/// decryption or parsing throws, and otherwise the result of filling each node.
		/// </summary>
		private int GetEncryptionInfo(Hashtable nodes)
		{
			XmlDocument xd = null;
			byte[] encryptedInfo = null;

			try
			{
				encryptedInfo = ReadRegisterKeyBytes(MODIFY_USER_INFO);
				CryptionData cd = new CryptionData(CryptionData.ServiceProviderEnum.TripleDES,Constants.XML_CRYPTION_KEY);
				if(encryptedInfo != null)
				{
					encryptedInfo = cd.DecryptByteArray(encryptedInfo);
					xd = new XmlDocument();
					xd.Load(new MemoryStream(encryptedInfo));
					return GetEncryptionInfo(xd,nodes);
				}
				return -1;
			}
			catch(Exception e)
			{
				Debug.WriteLine(e.Message);
				return -9;
			}
		}

		/// <summary>
		/// 登録情報から暗号化の情報を取得
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		private int GetEncryptionInfo(ref NodeInfo node)
		{
			XmlDocument xd = null;
			byte[] encryptedInfo = null;

			try
			{
				encryptedInfo = ReadRegisterKeyBytes(MODIFY_USER_INFO);
				CryptionData cd = new CryptionData(CryptionData.ServiceProviderEnum.TripleDES,Constants.XML_CRYPTION_KEY);
				if(encryptedInfo != null)
				{
					encryptedInfo = cd.DecryptByteArray(encryptedInfo);
					xd = new XmlDocument();
					xd.Load(new MemoryStream(encryptedInfo));
					return GetEncryptionInfo(xd,ref node);
				}
				return -1;
			}
			catch(Exception e)
			{
				Debug.WriteLine(e.Message);
				return -9;
			}
		}

		/// <summary>
		/// Reads the Hashtable by integer keys 0 to Count-1, so the keys must be exactly those
		/// boxed ints. Each node is written back after the call because GetEncryptionInfo takes it
		/// by ref. The first nonzero result stops the loop.
		/// </summary>
		private int GetEncryptionInfo(XmlDocument curDoc,Hashtable nis)
		{
			int ret = 0;
			NodeInfo ni = null;

			try
			{
				for(int i = 0;i < nis.Count;i++)
				{
					ni = (NodeInfo)nis[i];
					ret = GetEncryptionInfo(curDoc,ref ni);
					nis[i] = ni;
					if(ret != 0)
						return ret;
				}
			}
			catch(Exception e)
			{
				Debug.WriteLine(e.Message);
				return -9;
			}
			return 0;
		}


		/// <summary>
		/// 暗号化の情報を取得
		/// </summary>
		/// <param name="curDoc">XmlDocument</param>
		/// <param name="ni">NodeInfo</param>
		/// <returns></returns>
		private int GetEncryptionInfo(XmlDocument curDoc,ref NodeInfo ni)
		{
			XmlNode xnRoot = null;
			XmlNodeList nodeList = null;
			try
			{
				if(curDoc == null) return(-1);
				
				xnRoot = curDoc.DocumentElement;
				if(xnRoot == null || !xnRoot.HasChildNodes)
				{
					return(-1);
				}
				nodeList = xnRoot.ChildNodes;
				foreach(XmlNode n in nodeList)
				{
					// A CATEGORY without a CATEGORY_NAME attribute makes GetNamedItem return null
					// and throws, which ends up as -9.
					if(n.Attributes.GetNamedItem("CATEGORY_NAME").Value.Equals(ni.Category))
					{
						if(!n.HasChildNodes)
						{
							break;
						}
						XmlNodeList nl = n.ChildNodes;
						foreach(XmlNode x in nl)
						{
							if(x.Attributes.GetNamedItem("ITEM_NAME").Value.Equals(ni.ItemName))
							{
								if(!x.HasChildNodes)
								{
									break;
								}
								XmlNodeList cl = x.ChildNodes;
								foreach(XmlNode m in cl)
								{
									// Child names are matched exactly, including the spelling
									// "EncrypedExeFileId". Unknown elements are skipped, and
									// fields with no element keep their old values.
									if("EncryptionKeyType".Equals(m.Name))
									{
										ni.EncryptionKeyType = m.InnerText;
									}
									else if("ExeEncryptionKey".Equals(m.Name))
									{
										ni.ExeEncryptionKey = m.InnerText;
									}
									else if("EncrypedExeFileId".Equals(m.Name))
									{
										ni.EncrypedExeFileId = m.InnerText;
									}
									else if("EncrypedExeFileIdValue".Equals(m.Name))
									{
										ni.EncrypedExeFileIdValue = m.InnerText;
									}
									else if("ItemNameForDisplay".Equals(m.Name))
									{
										ni.ItemNameForDisplay = m.InnerText;
									}
								}
								break;
							}
						}
						break;
					}
				}
			}
			catch(Exception e)
			{
				Debug.WriteLine(e.Message);
				return -9;
			}
			return 0;
		}


		/// <summary>
		/// 暗号化の情報を設定
		/// </summary>
		/// <param name="curDoc">XmlDocument</param>
		/// <param name="ni">NodeInfo</param>
		/// <returns></returns>
		private int SetEncryptionInfo(ref XmlDocument curDoc,NodeInfo ni)
		{
			bool nodeFlag = false;
			XmlNode xnRoot = null;
			XmlNodeList nodeList = null;

			try
			{
				if(curDoc == null) return(-1);

				xnRoot = curDoc.DocumentElement;
				if(xnRoot == null)
				{
					// DocumentElement is null when the document was never loaded, which is the
					// case when nothing was stored in the registry yet.
					curDoc.LoadXml("<CATEGORYS>" + Environment.NewLine + "</CATEGORYS>");
					xnRoot = curDoc.DocumentElement;
					CreateCategory(curDoc,xnRoot,ni);
					return 0;
				}
				if(!xnRoot.HasChildNodes)
				{
					CreateCategory(curDoc,xnRoot,ni);
					return 0;
				}
				nodeList = xnRoot.ChildNodes;
				foreach(XmlNode n in nodeList)
				{
					if(n.Attributes.GetNamedItem("CATEGORY_NAME").Value.Equals(ni.Category))
					{
						if(!n.HasChildNodes)
						{
							CreateItem(curDoc,n,ni);
							nodeFlag = true;
							break;
						}
						XmlNodeList nl = n.ChildNodes;
						foreach(XmlNode x in nl)
						{
							if(x.Attributes.GetNamedItem("ITEM_NAME").Value.Equals(ni.ItemName))
							{
								// XmlElement.RemoveAll clears attributes as well as children.
								// AddNode therefore sets ITEM_NAME again before adding the value
								// elements.
								if(x.HasChildNodes)
								{
									x.RemoveAll();
								}
								AddNode(curDoc,x,ni);
								nodeFlag = true;
								break;
							}
						}
						// After updating an existing item, the loop goes on to the remaining
						// categories instead of stopping. nodeFlag stays true, so no new category
						// is created afterwards.
						if(nodeFlag) continue;
						// Category found but item absent: a new ITEM is appended to that category
						// and the search ends.
						CreateItem(curDoc,n,ni);
						nodeFlag = true;
						break;
					}
				}
				if(!nodeFlag)
				{
					CreateCategory(curDoc,xnRoot,ni);
				}
			}
			catch(Exception e)
			{
				MessageBox.Show(e.ToString());
				return -9;
			}
			return 0;
		}


		/// <summary>
		/// Appends &lt;CATEGORY CATEGORY_NAME="..."&gt; under the root and gives it one ITEM for
		/// ni.
		/// </summary>
		private void CreateCategory(XmlDocument curDoc, XmlNode xn, NodeInfo ni)
		{
			XmlNode node = curDoc.CreateNode(XmlNodeType.Element,"CATEGORY","");
			XmlAttribute attName = curDoc.CreateAttribute("CATEGORY_NAME","");
			attName.Value = ni.Category;
			node.Attributes.SetNamedItem(attName);
			xn.AppendChild(node);
			CreateItem(curDoc,node,ni);
		}
		private void CreateItem(XmlDocument curDoc, XmlNode xn,NodeInfo ni)
		{
			XmlNode node = curDoc.CreateNode(XmlNodeType.Element,"ITEM","");
			xn.AppendChild(node);
			AddNode(curDoc,node,ni);
		}

		/// <summary>
		/// Sets ITEM_NAME on the given element and appends the five value elements in a fixed
		/// order. It does not remove existing children, so callers pass either a new element or one
		/// already cleared with RemoveAll.
		/// </summary>
		private void AddNode(XmlDocument curDoc, XmlNode xmlNode,NodeInfo ni)
		{
			XmlAttribute attName = curDoc.CreateAttribute("ITEM_NAME","");
			attName.Value = ni.ItemName;
			xmlNode.Attributes.SetNamedItem(attName);
			XmlNode tmp = null;
			tmp = curDoc.CreateNode(XmlNodeType.Element,"EncryptionKeyType","");
			tmp.InnerText = ni.EncryptionKeyType;
			xmlNode.AppendChild(tmp);
			tmp = curDoc.CreateNode(XmlNodeType.Element,"ExeEncryptionKey","");
			tmp.InnerText = ni.ExeEncryptionKey;
			xmlNode.AppendChild(tmp);
			tmp = curDoc.CreateNode(XmlNodeType.Element,"EncrypedExeFileId","");
			tmp.InnerText = ni.EncrypedExeFileId;
			xmlNode.AppendChild(tmp);
			tmp = curDoc.CreateNode(XmlNodeType.Element,"EncrypedExeFileIdValue","");
			tmp.InnerText = ni.EncrypedExeFileIdValue;
			xmlNode.AppendChild(tmp);
			tmp = curDoc.CreateNode(XmlNodeType.Element,"ItemNameForDisplay","");
			tmp.InnerText = ni.ItemNameForDisplay;
			xmlNode.AppendChild(tmp);
		}
		/// <summary>
		/// Removes the first CATEGORY whose name matches and saves the tree re-encrypted. It
		/// returns 1 when something was removed, 0 when nothing is stored or no category matched,
		/// and -9 on any exception.
		/// </summary>
		private int DeleteEditCategory(string categoryName)
		{
			byte[] encryptedInfo = null;
			XmlDocument xd = null;
			bool flag = false;

			try
			{
				xd = new XmlDocument();
				encryptedInfo = ReadRegisterKeyBytes(MODIFY_USER_INFO);
				CryptionData cd = new CryptionData(CryptionData.ServiceProviderEnum.TripleDES,Constants.XML_CRYPTION_KEY);
				if(encryptedInfo != null)
				{
					encryptedInfo = cd.DecryptByteArray(encryptedInfo);
					xd.Load(new MemoryStream(encryptedInfo));
					XmlNode xn = xd.DocumentElement;
					XmlNodeList nl = xn.ChildNodes;
					foreach(XmlNode node in nl)
					{
						if(node.Attributes.GetNamedItem("CATEGORY_NAME").Value.Equals(categoryName))
						{
							// The loop breaks right after RemoveChild, so it does not keep walking
							// a live child list that has just changed.
							xn.RemoveChild(node);
							flag = true;
							break;
						}
					}
					if(flag)
					{
						xd = xn.OwnerDocument;
						MemoryStream ms = new MemoryStream();
						XmlTextWriter writer = new XmlTextWriter(ms, Encoding.Default);
						xd.Save(writer);
						WriteRegisterKey(MODIFY_USER_INFO,cd.EncryptByteArray(ms.ToArray()));
						return 1;
					}
				}
				return 0;
			}
			catch(Exception e)
			{
				Debug.WriteLine(e.Message);
				return -9;
			}
		}


		/// <summary>
		/// 開く
		/// </summary>
		/// <param name="file">開くファイル名</param>
		private void OpenFile(string file)
		{
			// Blank names are ignored. A null name would throw here, because Trim is called before
			// any check.
			if(file.Trim().Equals(""))
				return;
			try
			{
				Process.Start(file);
			}
			catch(Exception e){Debug.WriteLine(e.Message);
								  // If starting the file through its shell association throws, for
								  // example when no program is associated, it falls back to the
								  // shell's "Open With" dialog for the same file.
								  Process.Start("rundll32.exe","shell32,OpenAs_RunDLL " + file);}
		}
		/// <summary>
		/// フォルダを開く
		/// </summary>
		/// <param name="dir">開くディレクトリ</param>
		private void OpenDirectory(string dir)
		{
			if(dir.Trim().Equals(""))
				return;
			Process.Start("Explorer.exe",dir);
		}
		/// <summary>
		/// OpenするファイルのOpenファイル名とOpenフォルダ名を取得
		/// <param name="fileName">Openするファイル名</param>
		/// <param name="rootFile">ルートファイル名</param>
		/// </summary>
		private void SetOpenFile(string fileName,string rootFile)
		{
			// Only the first entry with a matching RootFile is updated. The first file opened
			// under a root is stored as-is with the flag set to true. Each later file sets the
			// flag to false and narrows OpenedFileName to the parent directory shared with the
			// stored value.
			for(int i = 0;i < decryptedFileInfos.Count;i++)
			{
				DecryptedFileInfo dFileInfo = (DecryptedFileInfo)decryptedFileInfos[i];
				if(dFileInfo.RootFile.Equals(rootFile))
				{
					if(dFileInfo.OpenedFileName.Equals(""))
					{
						dFileInfo.OpenedFileName = fileName;
						dFileInfo.OpenFileOrOpenDirFlag = true;
					}
					else
					{
						dFileInfo.OpenFileOrOpenDirFlag = false;
						dFileInfo.OpenedFileName = GetParentDir(dFileInfo.OpenedFileName,fileName);
					}
					// The changed entry is stored back into the list at the same index.
					decryptedFileInfos[i] = dFileInfo;
					return;
				}
			}
		}
		/// <summary>
		/// 2つのファイル名から親ディレクトリを取得
		/// </summary>
		/// <param name="file1">ファイル１</param>
		/// <param name="file2">ファイル２</param>
		/// <returns>親ディレクトリ</returns>
		private string GetParentDir(string file1,string file2)
		{
			int startPos = 0;
			int path1Pos = 0;
			int path2Pos = 0;
			int pathLen = 0;
			bool sameSoFar = true;

			file1 = file1.Trim();
			file2 = file2.Trim();
			if(file1.CompareTo(file2) == 0)
			{
				return Path.GetDirectoryName(file1) + "\\";
			}
			while(true)
			{
				// If one path is used up exactly at a segment boundary, for example a directory
				// with a trailing backslash that prefixes the other path, that whole path is the
				// answer.
				if(file1.Length == startPos)
				{
					return file1;
				}
				else if(file2.Length == startPos)
				{
					return file2;
				}
				path1Pos = file1.IndexOf('\\',startPos);
				path2Pos = file2.IndexOf('\\',startPos);
				// No further backslash means the rest is a file name, so the prefix matched so far
				// is returned.
				if(path1Pos == -1)
				{
					return file1.Substring(0,startPos);
				}
				if(path2Pos == -1)
				{
					return file2.Substring(0,startPos);
				}
				// Segments can only be equal when their backslashes sit at the same position.
				// CompareTo is culture-based and case-sensitive, so "A\" and "a\" end the match.
				if(path1Pos == path2Pos)
				{
					pathLen = path1Pos - startPos + 1;
					if(file1.Substring(startPos,pathLen).CompareTo(
						file2.Substring(startPos,pathLen)) == 0)
					{
						startPos = path1Pos + 1;
					}
					else
					{
						sameSoFar = false;
					}
				}
				else
				{
					sameSoFar = false;
				}
				if(!sameSoFar)
				{
					break;
				}
			}
			return file1.Substring(0,startPos);
		}

		/// <summary>
		/// 親ディレクトリを取得
		/// </summary>
		/// <param name="allFiles">親ディレクトリを取得するファイルリスト</param>
		/// <returns>親ディレクトリ名</returns>
		private string GetParentDir(ArrayList allFiles)
		{
			string parentDir = (string)allFiles[0];
			if(allFiles.Count == 1)
				return parentDir;
			for(int i = 1;i < allFiles.Count;i++)
			{
				parentDir = GetParentDir(parentDir,(string)allFiles[i]);
			}
			return parentDir;
		}

		/// <summary>
		/// zipファイルから出力するファイルのフルパスを取得
		/// </summary>
		/// <param name="basePath">出力するディレクトリ</param>
		/// <param name="zipFile">展開zipファイル名</param>
		/// <returns>フルパス</returns>
		private string[] GetZipFileFullPath(string basePath,string zipFile)
		{
			// Returns null for a null zip name, unreadable entry info or an archive with no
			// entries. Otherwise each entry name is joined to basePath in archive order.
			if(zipFile == null)
				return null;
			string[] fileInfo = FileCompressor.GetFileInfo(zipFile);
			if(fileInfo == null)
				return null;
			if(fileInfo.Length < 1)
				return null;
			string[] filesWithPath = new string[fileInfo.Length];
			for(int i = 0;i < fileInfo.Length;i++)
			{
				filesWithPath[i] = CombinePath(basePath,fileInfo[i]);
			}
			return filesWithPath;
		}


		/// <summary>
		/// 認証
		/// </summary>
		/// <param name="url">認証URL</param>
		/// <param name="cataName">認証カテゴリ名</param>
		/// <param name="itemName">認証アイテム名</param>
		/// <param name="files">認証ファイル</param>
		/// <returns></returns>
		private string Authentication(string url,string cataName,string itemName,string[] files,string requestType)
		{
			HttpWebRequest  httpREQ = null;
			HttpWebResponse httpRES = null;

			string	   uid = null;
			string	   pwd = null;
			NetworkCredential myNetworkCredential = null;
			String downloadURL = null;
			String strResult = "NG";
			Stream httpRequestStream = null;
			CryptionData cd = new CryptionData(CryptionData.ServiceProviderEnum.TripleDES,Constants.XML_CRYPTION_KEY);
			try
			{
				downloadURL = url;
				httpREQ = (HttpWebRequest)WebRequest.Create(downloadURL.Trim());
				httpREQ.Timeout = 60000;
				httpREQ.Headers.Add(Constants.DOWNLOAD_AUTHORIZATION_FLAG,requestType);
				httpREQ.Headers.Add("AUTH_CATAGORY_NAME",StringToBase64(cataName));
				httpREQ.Headers.Add("AUTH_ITEM_NAME",StringToBase64(itemName));
				// The user name comes from singleUserXmlDoc's root USER_NAME attribute. That
				// document must be loaded before this call, or the exception turns into "DN".
				String userName = singleUserXmlDoc.DocumentElement.Attributes.GetNamedItem("USER_NAME").Value.Trim();
				httpREQ.Headers.Add("AUTH_USERNAME",StringToBase64(userName));
				httpREQ.Method = "POST";
				// Get the RequestStream object.
				httpRequestStream = httpREQ.GetRequestStream();

				// The body must be fully written and the stream closed before the response is
				// requested.
				FilesToStream(ref httpRequestStream,files);
				httpRequestStream.Close();
				httpRES = GetWebResponse(httpREQ,CredentialCache.DefaultCredentials);
				if(httpRES == null)
					return "DN";
				// Any status other than 200 OK, including redirects, leads to the credentialed
				// retry. An HttpWebRequest cannot be sent twice, so a new request is built with
				// the same headers and body.
				if(!"ok".Equals(httpRES.StatusCode.ToString().ToLower()))
				{
					httpRES.Close();
					uid = ReadRegisterKey(Constants.UPDATE_UID);
					pwd = ReadRegisterKey(Constants.UPDATE_PWD);
					if(uid == null || pwd == null)
						return "DN";
					// The stored id and password are decrypted with the same TripleDES key used
					// for the settings XML.
					myNetworkCredential = new NetworkCredential(cd.DecryptText(uid),cd.DecryptText(pwd));
					httpREQ = (HttpWebRequest)WebRequest.Create(downloadURL.Trim());
					httpREQ.Timeout = 60000;
					httpREQ.Headers.Add(Constants.DOWNLOAD_AUTHORIZATION_FLAG,requestType);
					httpREQ.Headers.Add("AUTH_CATAGORY_NAME",StringToBase64(cataName));
					httpREQ.Headers.Add("AUTH_ITEM_NAME",StringToBase64(itemName));
					httpREQ.Headers.Add("AUTH_USERNAME",StringToBase64(userName));
					httpREQ.Method = "POST";
					// Get the RequestStream object.
					httpRequestStream = httpREQ.GetRequestStream();

					FilesToStream(ref httpRequestStream,files);
					httpRequestStream.Close();
					httpRES = GetWebResponse(httpREQ,myNetworkCredential.GetCredential(new Uri(downloadURL.Trim()),""));
					if(httpRES == null)
						return "DN";
					if(!"ok".Equals(httpRES.StatusCode.ToString().ToLower()))
					{
						httpRES.Close();
						return "DN";
					}
				}
				strResult = httpRES.GetResponseHeader("AUTH_RESULT");
				if(strResult == null || strResult.Trim().Equals(""))
				{
					strResult = "NG";
				}
				else
				{
					strResult = Base64ToString(strResult);
				}
				httpRES.Close();
				return strResult;
			}
			catch(Exception e)
			{
				Debug.WriteLine(e.Message);
				return "DN";
			}
		}

		/// <summary>
		/// Encodes through the ANSI code page, so the server must decode with the same code page.
		/// Example: "ab" becomes bytes 0x61 0x62, which is "YWI=".
		/// </summary>
		private string StringToBase64(string text)
		{
			byte[] bs =  System.Text.Encoding.Default.GetBytes(text);
			return System.Convert.ToBase64String(bs,0,bs.Length);
		}

		private string Base64ToString(string base64)
		{
			byte[] base64Bytes = System.Convert.FromBase64String(base64);
			return System.Text.Encoding.Default.GetString(base64Bytes,0,base64Bytes.Length);
		}

		/// <summary>
		/// Joins the paths with tabs, base64-encodes them, and writes the ASCII bytes of that text.
		/// Example: {"a","b"} becomes "a\tb", which is "YQli". An empty array writes zero bytes.
		/// </summary>
		private void FilesToStream(ref Stream sf,string[] files)
		{
			StringBuilder sb = new StringBuilder();
			for(int i = 0;i < files.Length;i++)
			{
				if(i == 0)
				{
					sb.Append(files[i]);
				}
				else
				{
					sb.Append("\t");
					sb.Append(files[i]);
				}
			}
			byte[] bs =  System.Text.Encoding.Default.GetBytes(StringToBase64(sb.ToString()));
			sf.Write(bs,0,bs.Length);

		}

		/// <summary>
		/// 登録枠情報を保存
		/// </summary>
		private void SaveAllNodes()
		{
			MemoryStream ms = null;
			try
			{
				ms = new MemoryStream();
				XmlSerializer s = new XmlSerializer(typeof(NodeInfo[]));
				NodeInfo[] ni  = new NodeInfo[allNodes.Count];
				for(int i = 0;i < allNodes.Count;i++)
				{
					ni[i] = (NodeInfo)allNodes[i];
				}
				s.Serialize(ms,ni);
				WriteRegisterKey("MENU_INFO",ms.ToArray());

			}
			catch(Exception e)
			{
				Debug.WriteLine(e.Message);
			}
			finally
			{
				if(ms != null)
					ms.Close();
			}
		}

		private void btnPlainText_Click(object sender, System.EventArgs e)
		{
			MemoryStream ms = null;
			try
			{
				PlainTextSetting pts = new PlainTextSetting();
				pts.SetPlainTextExtension(plainTextType);
				DialogResult result =  pts.ShowDialog();
				if(result == DialogResult.OK)
				{
					// The new list replaces plainTextType in memory first and is then saved. If
					// serialization fails, the change stays in memory but is not stored.
					plainTextType = pts.GetPlainTextExtension();
					ms = new MemoryStream();
					XmlSerializer s = new XmlSerializer(typeof(ArrayList));
					s.Serialize(ms,plainTextType);
					WriteRegisterKey("PLAINTEXT_TYPE",ms.ToArray());
				}

			}
			catch(Exception ex)
			{
				Debug.WriteLine(ex.Message);
			}
			finally
			{
				if(ms != null)
					ms.Close();
			}
		}
		/// <summary>
		/// ファイルがプレインタキストかのタイプを取得
		/// </summary>
		private void ReadPlainTextType()
		{
			MemoryStream ms = null;
			try
			{
				byte[] readdata = ReadRegisterKeyBytes("PLAINTEXT_TYPE");
				// When nothing is stored, the list defaults to only ".txt" and that default is
				// written at once, so later reads take the stored branch.
				if(readdata != null)
				{
					ms = new MemoryStream(readdata);
					XmlSerializer s = new XmlSerializer(typeof(ArrayList));
					plainTextType = (ArrayList)s.Deserialize(ms);
				}
				else
				{
					plainTextType = new ArrayList();
					plainTextType.Add(".txt");
					ms = new MemoryStream();
					XmlSerializer s = new XmlSerializer(typeof(ArrayList));
					s.Serialize(ms,plainTextType);
					WriteRegisterKey("PLAINTEXT_TYPE",ms.ToArray());
				}
			}
			catch(Exception e)
			{
				Debug.WriteLine(e.Message);
			}
			finally
			{
				if(ms != null)
					ms.Close();
			}
		}


		/// <summary>
		/// 仮想プリンタの名前を取得とコンボボックスにセット
		/// </summary>
		private void GetAllVirtualPrinter()
		{
			string convertOptionString = "変換しない";

			ArrayList allDriver = new ArrayList();
			allDriver.Add("Microsoft XPS Document Writer");
			allDriver.Add("Microsoft Office Document Image Writer Driver");

			cboFormat.Items.Clear();
			cboFormat.Items.Add(convertOptionString);
			string Query = "SELECT * FROM Win32_Printer";
			ManagementObjectSearcher objSearcher = new ManagementObjectSearcher(Query);
			ManagementObjectCollection Printers = objSearcher.Get();
			foreach (ManagementObject PrinterObject in Printers)
			{
				if(allDriver.Contains(PrinterObject["DriverName"].ToString()))
				{
					cboFormat.Items.Add(PrinterObject["Name"].ToString());
					allPrinters.Add(PrinterObject["Name"].ToString(),PrinterObject["DriverName"].ToString());
				}
			}
		}

		/// <summary>
		/// ドライバー名よりプリンタ名を取得
		/// </summary>
		/// <param name="driverName"></param>
		/// <returns></returns>
		private string GetVirtualPrinterName(string driverName)
		{
			try
			{
				foreach(DictionaryEntry item in allPrinters)
				{
					if(item.Value.Equals(driverName))
					{
						return item.Key.ToString();
					}
				}
				return null;
			}
			catch(Exception e)
			{
				Debug.WriteLine(e.Message);
				return null;
			}
		}

	}
}
