/*
 * Handles three ways of changing the categories shown as encryption tabs: downloading an updated
 * key file from a URL (btnUpdate_Click), adding categories from a local XML file (btnAdd_Click),
 * and deleting added categories through a tab context menu. Added categories are kept as one XML
 * document, TripleDES-encrypted with Constants.XML_CRYPTION_KEY, under the registry key
 * ADD_CATEGORY_INFO, which several methods read, decrypt and load. After a change, the update, add
 * and delete paths reload allUsersXmlDoc, copy the current user's node into singleUserXmlDoc,
 * reorder its categories, clone it into dispUserXmlDoc, prune invisible items and rebuild the tab
 * pages. They then restore the remembered tab with the Selected handler detached and apply that
 * tab's output type.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

using System.Security.Cryptography.Xml;
using System.Management;
using System.Xml;

namespace CryptionTool
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		#region 更新部分

		/// <summary>
		/// The server reply is split on tabs. Field 0 "01" is an error whose message is Base64 in
		/// field 5. Field 1 is the status: "2" asks the user first, "1" imports at once, "0" means
		/// nothing new. Fields 2–4 are Base64 values written to the registry, and field 5 is the
		/// encrypted payload. The first try block validates and imports. The second rebuilds the UI
		/// and writes registration values. Each block has its own failure message.
		/// </summary>
		private void btnUpdate_Click(object sender, System.EventArgs e)
		{
			byte[] userInfo = null;
			byte[] addedCateInfo = null;
            
			// Declared before the first try so the second try can still read fields 2–4, and
			// keyFileDate filled by ref during decryption.
			string[] arrData = null;

			string zipFlag = null;
			string keyFileDate = null;

			XmlDocument xmlDoc = null;
			XmlDocument cateDoc = null;

			string fileContent = null;

			//符号化を復号化
			CryptionData corDecrypt = new CryptionData(CryptionData.ServiceProviderEnum.TripleDES
				, Constants.XML_CRYPTION_KEY);
			try
			{
				// The URL history is updated before the null check, so a URL is remembered even
				// when nothing is fetched.
				fileContent = GetDataFromNetWork();
				ArrayList alUrls = ReadURLs("HISTORY_URL");
				UpdateURLs(ref alUrls, cboUrl.Text, "HISTORY_URL");
				SetUrls(alUrls, cboUrl);

				if (fileContent == null) return;
				// The separator pattern is a single tab; fields are read by fixed index, so the
				// reply must carry at least six fields on the paths that reach arrData[5].
				arrData = System.Text.RegularExpressions.Regex.Split(fileContent, "\t");
				if ("01".Equals(arrData[0]))
				{
					CTMessageBox2 errBox = new CTMessageBox2();
					errBox.Show("Dordavik Encryption"
						, Encoding.Default.GetString(Convert.FromBase64String(arrData[5]))
						, 1, "e");
					StopProgressBar3();
					return;
				}
				CTMessageBox2 ctmsg = new CTMessageBox2();
				// Minute precision: the value is written to LAST_UPDATE_TIME and read back, so the
				// label shows what the registry actually holds and is hidden if the read returns
				// null.
				DateTime today = DateTime.Now;
				String updateTime = today.ToString("yyyy/MM/dd HH:mm");
				if ("1".Equals(arrData[1])
					|| "2".Equals(arrData[1]))
				{
					// Status "2" needs confirmation; answering No still records the query time but
					// imports nothing.
					if("2".Equals(arrData[1]))
					{
						DialogResult dr = ctmsg.Show("Dordavik Encryption"
							, CTMessage.MESSAGE018, 2, "q");
						if (DialogResult.No.Equals(dr))
						{
							StopProgressBar3();
							WriteRegisterKey("LAST_UPDATE_TIME", updateTime);
							updateTime = ReadRegisterKey("LAST_UPDATE_TIME");
							if (updateTime != null)
							{
								this.label8.Visible = true;
								this.label8.Text = "最終問合せ日時： " + updateTime;
							}
							else
							{
								this.label8.Visible = false;
							}
							return;
						}
					}
					// Field 5 is trimmed before Base64 decoding. DecryptUserInfo fills zipFlag and
					// keyFileDate through its ref arguments.
					MemoryStream docStream = new MemoryStream(
						Convert.FromBase64String(arrData[5].Trim()));

					userInfo = DecryptUserInfo(docStream, "", ref zipFlag, ref keyFileDate);
					
					// A packed payload is unpacked after decryption, and that call can also
					// replace keyFileDate.
					if (Constants.ZIP_FLAG.Equals(zipFlag))
					{
						userInfo = FileCompressor.UnpackData(userInfo, ref  keyFileDate);//COR压缩包解压64
					}
					
					// A single null check covers a failure in either decryption or unpacking.
					if (userInfo == null)
					{
						CTMessageBox2 errBox = new CTMessageBox2();
						errBox.Show("Dordavik Encryption", CTMessage.MESSAGE008, 1, "e");
						StopProgressBar3();
						return;
					}

					xmlDoc = new XmlDocument();
					// With no resolver, LoadXml does not fetch external DTDs or entities
					// referenced by the downloaded XML.
					xmlDoc.XmlResolver = null;
					xmlDoc.LoadXml(Encoding.Default.GetString(userInfo));

					// A non-null result is the text listing categories that fail the validity
					// check, and the whole import is abandoned.
					String invalidPeriod = GetCatesWithoutValidPeriod01(xmlDoc); //COR验证权限20151228

					if (invalidPeriod != null)
					{
						invalidPeriod = CTMessage.MESSAGE032 + Environment.NewLine + invalidPeriod;
						ctmsg = new CTMessageBox2();
						ctmsg.Show("Dordavik Encryption"
							, invalidPeriod, 1, "e");
						StopProgressBar3();
						return;
					}

					ArrayList updateCategorys = new ArrayList();
					updateCategorys = GetCategoriesFromUserDoc(xmlDoc);

					// Locally added categories, if any were stored; with none, cateDoc stays null,
					// GetCategoriesFromNewCates returns null and GetSameCategory yields an empty
					// list.
					addedCateInfo = ReadRegisterKeyBytes("ADD_CATEGORY_INFO");

					if(addedCateInfo != null)
					{
						addedCateInfo = corDecrypt.DecryptByteArray(addedCateInfo);
						cateDoc = new XmlDocument();
						cateDoc.Load(new MemoryStream(addedCateInfo));
					}

					ArrayList addedCategorys = new ArrayList();
						
					addedCategorys = GetCategoriesFromNewCates(cateDoc);

					ArrayList sameCategorys = new ArrayList();
						
					sameCategorys = GetSameCategory(updateCategorys, addedCategorys);

					// A downloaded category whose name matches a locally added one stops the
					// import and lists the clashing names.
					if (sameCategorys.Count > 0)
					{
						String nameOfSameCates = CTMessage.MESSAGE024 + Environment.NewLine +  "（" + BuildCateNames(sameCategorys) + "）";
						ctmsg = new CTMessageBox2();
						ctmsg.Show("Dordavik Encryption"
							, nameOfSameCates, 1, "i");
						StopProgressBar3();
						return;
					}

					// The query time is recorded only after ImportUser returns without throwing.
					ImportUser(xmlDoc);
					WriteRegisterKey("LAST_UPDATE_TIME", updateTime);
					updateTime = ReadRegisterKey("LAST_UPDATE_TIME");
					if (updateTime != null)
					{
						this.label8.Visible = true;
						this.label8.Text = "最終問合せ日時： " + updateTime; 
					}
					else
					{
						this.label8.Visible = false;
					}
				}
				else if ("0".Equals(arrData[1]))
				{
					ctmsg.Show("Dordavik Encryption"
						, CTMessage.MESSAGE019, 1, "i");
					WriteRegisterKey("LAST_UPDATE_TIME", updateTime);
					updateTime = ReadRegisterKey("LAST_UPDATE_TIME");
					if (updateTime != null)
					{
						this.label8.Visible = true;
						this.label8.Text = "最終問合せ日時： " + updateTime; 
					}
					else
					{
						this.label8.Visible = false;
					}
					StopProgressBar3();
				}
			}
			catch (System.Exception ex)
			{
				CTMessageBox2 ctmsg = new CTMessageBox2();
				ctmsg.Show("Dordavik Encryption", CTMessage.MESSAGE008, 1, "e");
				StopProgressBar3();
				return;
			}
			
			// Rebuilds the display for the user named in field 2, reading from the freshly loaded
			// user store; any exception here shows MESSAGE020.
			try
			{
				allUsersXmlDoc = LoadUserInfo();

				XmlNode updatedUserNode = GetNode(allUsersXmlDoc,
					Encoding.Default.GetString(Convert.FromBase64String(arrData[2])));
                
				this.singleUserXmlDoc.LoadXml(updatedUserNode.OuterXml);
				
				// ReadCategorySequence reads USER_NAME from singleUserXmlDoc, so it must run after
				// the LoadXml above. A null result leaves the order unchanged.
				ArrayList alCates = ReadCategorySequence();
				singleUserXmlDoc = SortCategories(singleUserXmlDoc, alCates);

				// A separate copy, so RemoveInvisibleItem prunes only what is displayed and
				// singleUserXmlDoc keeps every category.
				this.dispUserXmlDoc = new XmlDocument();
				this.dispUserXmlDoc.LoadXml(this.singleUserXmlDoc.DocumentElement.OuterXml);

				XmlNode allSubCategorys = this.dispUserXmlDoc.DocumentElement;
				
				this.RemoveInvisibleItem(ref allSubCategorys);

				this.CreateEncryptionPage(this.dispUserXmlDoc);
				tclEncryption_SizeChanged(sender, e);
                
				string cUsername = singleUserXmlDoc.DocumentElement.Attributes.GetNamedItem(
					"USER_NAME").Value.Trim();
				string currTab = GetCurrentCategory(cUsername);

				// Detaching tclEncryption_Selected keeps the programmatic selection from running
				// that handler. If the loop ends without a match, i equals the tab count and the
				// first tab is chosen instead.
				if (currTab != null && !currTab.Equals(string.Empty))
				{
					int i;
					for (i = 0; i < tclEncryption.TabPages.Count; ++i)
					{
						if (tclEncryption.TabPages[i].Text.Equals(currTab))
						{
							tclEncryption.Selected -= new TabControlEventHandler(tclEncryption_Selected);
							tclEncryption.SelectedIndex = i;
							tclEncryption.Selected += new TabControlEventHandler(tclEncryption_Selected);
							break;
						}
					}
				
					if (i == tclEncryption.TabPages.Count)
					{
						tclEncryption.SelectedIndex = 0;	
						UpdateCategoryName();
					}

				}
	
				// currTab may be null or empty here when no tab was remembered.
				String outputType = GetOutputType(cUsername, currTab);
				SetOutputType(outputType);

				/************************ 以下のデータは登録用レジストリに書込み ************************/
				WriteRegisterKey("USER_KEYNAME", corDecrypt.EncryptText(
					Encoding.Default.GetString(
					Convert.FromBase64String(arrData[2])) + Environment.NewLine + machineCode));
				// ユーザー名 + 改行 + マシンﾞID
				
				WriteRegisterKey("REGISTER_TIME", 
					corDecrypt.EncryptText(DateTime.Now.ToString("yyyyMMddhhmmss")));
				// 最新認証時刻

				WriteRegisterKey("XML_ENCRYPTED_FILENAME", corDecrypt.EncryptText(
					Encoding.Default.GetString(
					Convert.FromBase64String(arrData[3]))));
				// 符号化暗号化XMLファイル名

				WriteRegisterKey("ENCRYPTIONKEY_FILEVERSION", corDecrypt.EncryptText(
					Encoding.Default.GetString(
					Convert.FromBase64String(arrData[4]))));
				// 暗号キーファイル版数
				/********************************************************************************/
				
				UpdateCategorySequence("0");
				// keyFileDate is non-null only if decryption or unpacking supplied one.
				ChangeAddCateControlProperty();

				if(keyFileDate != null)
				{
					// The first twelve digits are sliced into groups and any extra digits are
					// dropped, e.g. "00001122334455" becomes "0000/11/22 33:44". A string that
					// does not match is stored unchanged.
					keyFileDate = Regex.Replace(keyFileDate, @"(\d{4})(\d{2})(\d{2})(\d{2})(\d{2})\d*", "$1/$2/$3 $4:$5"); // yyyyMMddhhmm => yyyy/MM/dd hh:mm
					WriteRegisterKey("KEY_FILE_DATE", keyFileDate);
					WriteRegisterKey("KEY_FILE_DATE_FLG", "2");
					this.labKeyFileDate2.Text = "暗号キーファイル日時： " + keyFileDate;
					this.labKeyFileDate1.Visible = false;
					this.labKeyFileDate2.Visible = true;
				}
			}
			catch (Exception ex)
			{
				CTMessageBox2 ctmsg = new CTMessageBox2();
				ctmsg.Show("Dordavik Encryption"
					, CTMessage.MESSAGE020, 1, "e");
				StopProgressBar3();
				return;
			}
			// Reached by every path that did not return early, including status "0".
			CTMessageBox2 doneBox = new CTMessageBox2();
			doneBox.Show("Dordavik Encryption"
				, CTMessage.MESSAGE021, 1, "i");
			StopProgressBar3();
			tabControl1.SelectedIndex = 0;
		}

		/// <summary>
		/// Hides progressBar3 and shows cboUrl again; btnUpdate_Click calls it before returning
		/// after its message boxes.
		/// </summary>
		private void StopProgressBar3()
		{
			progressBar3.Visible = false;
			cboUrl.Visible = true;
		}
		
		/// <summary>
		/// The two conditions together enable the button exactly when the trimmed text is
		/// non-empty.
		/// </summary>
		private void cboUrl_TextChanged(object sender, System.EventArgs e)
		{
			if (this.cboUrl.Text.Trim().Length > 0 && !this.btnUpdate.Enabled)
			{
				this.btnUpdate.Enabled = true;
			}
			if (this.cboUrl.Text.Trim().Length == 0)
			{
				this.btnUpdate.Enabled = false;
			}
		}

		/// <summary>
		/// Replaces the items with the history list and selects index 0, the most recent URL. An
		/// empty list disables btnSet.
		/// </summary>
		private void SetUrls(ArrayList al, ComboBox cbobox)
		{
			cbobox.Items.Clear();
			cbobox.Items.AddRange(al.ToArray());

			if (cbobox.Items.Count > 0)
			{
				cbobox.SelectedIndex = 0;
			}
			else
			{
				this.btnSet.Enabled = false;
			}
		}

		/// <summary>
		/// The registry value holds URLs joined by Environment.NewLine, which is used as a literal
		/// split pattern. Each entry is trimmed. An empty stored string yields one empty entry, and
		/// a missing key yields an empty list.
		/// </summary>
		private ArrayList ReadURLs(string regKeyName)
		{
			
			ArrayList alUrls = new ArrayList();

			String urlHistory = ReadRegisterKey(regKeyName);

			if (urlHistory != null)
			{
				string[] urls = Regex.Split(urlHistory, Environment.NewLine);

				for (int i = 0; i < urls.Length; ++i)
				{
					alUrls.Add(urls[i].Trim());
				}
			}

			return alUrls;
		}

		/// <summary>
		/// Keeps a most-recent-first list of at most five entries. Adding f to [a,b,c,d,e] gives
		/// [f,a,b,c,d,e], and then index 5 is dropped. Re-using c moves it to the front:
		/// [c,a,b,d,e]. The list is then joined with newlines in the form ReadURLs splits.
		/// </summary>
		private void UpdateURLs(ref ArrayList alUrls, String url, string regKeyName)
		{
			if (alUrls.Contains(url))
			{
				alUrls.Remove(url);
			}

			alUrls.Insert(0, url);

			if (alUrls.Count > 5)
			{
				alUrls.RemoveAt(5);
			}

			String urlHistory = String.Empty;

			for (int i = 0; i < alUrls.Count; ++i)
			{
				if (!urlHistory.Equals(String.Empty))
				{
					urlHistory += Environment.NewLine;
				}
				urlHistory += alUrls[i].ToString();
			}

			WriteRegisterKey(regKeyName, urlHistory);
		}

		#endregion
		
		#region 追加部分
		
		/// <summary>
		/// Reads a category XML file and rejects it if any category fails the validity check or
		/// clashes with an existing name. Otherwise it merges the categories into every user in
		/// memory, appends them to the stored added-category document, rebuilds the tabs and saves
		/// that document back to the registry. Any exception shows MESSAGE025.
		/// </summary>
		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			String fileName = null;
			String errMessage = null;
			String fileContent = null;

			StreamReader sr = null;

			XmlDocument newDoc = null;
			XmlDocument oldDoc = null;
	
			CTMessageBox2 ctmsg = null;

			byte[] input = null;

			//符号化を復号化
			CryptionData corDecrypt = new CryptionData(CryptionData.ServiceProviderEnum.TripleDES
				, Constants.XML_CRYPTION_KEY);

			try
			{
				fileName = this.txtNewCaFile.Text;

				if (!File.Exists(fileName))
				{
					CTMessageBox2 ctmsg1 = new CTMessageBox2();
					errMessage = CTMessage.MESSAGE003 + Environment.NewLine + "(" + fileName + ")";
					ctmsg1.Show("Dordavik Encryption", errMessage, 1, "e");
					return;
				}

				this.allUsersXmlDoc = LoadUserInfo();

				sr = new StreamReader(fileName, Encoding.Default);
				fileContent = sr.ReadToEnd();
				sr.Close();

				newDoc = new XmlDocument();
				newDoc.XmlResolver = null;
				
				newDoc.LoadXml(fileContent);

				String invalidPeriod = GetCatesWithoutValidPeriod02(newDoc); //COR验证时间20151228

				if (invalidPeriod != null)
				{
					invalidPeriod = CTMessage.MESSAGE032
						+ Environment.NewLine + Environment.NewLine + invalidPeriod;

					ctmsg = new CTMessageBox2();
					ctmsg.Show("Dordavik Encryption"
						, invalidPeriod, 1, "e");
					return;
				}

				// Categories added earlier; oldDoc stays null when none are stored.
				input = ReadRegisterKeyBytes("ADD_CATEGORY_INFO");
				if(input != null)
				{
					input = corDecrypt.DecryptByteArray(input);
					oldDoc = new XmlDocument();
					oldDoc.Load( new MemoryStream(input) );
				}

				ArrayList newCateNames = new ArrayList();
				newCateNames = GetCategoriesFromNewCates(newDoc);

				ArrayList addedCateNames = new ArrayList();
				addedCateNames = GetCategoriesFromNewCates(oldDoc);
				
				ArrayList alSameAddedCates = new ArrayList();
				alSameAddedCates = GetSameCategory(newCateNames, addedCateNames);

				// Names already in the added list are removed from the user list, so a clash with
				// an added category is reported only under MESSAGE023 and not also under
				// MESSAGE022.
				ArrayList userCateNames = new ArrayList();
				userCateNames = GetCategoriesFromUserDoc(this.allUsersXmlDoc);
				userCateNames = GetDifferentCategory(userCateNames, addedCateNames);

				ArrayList alSameUserCates = new ArrayList();
				alSameUserCates = GetSameCategory(newCateNames, userCateNames);

				// Both kinds of clash produce one combined message; either kind alone produces its
				// own message. Nothing is changed in any of these cases.
				if (alSameUserCates.Count > 0 && alSameAddedCates.Count > 0)
				{
					String nameOfSameCates = 
						CTMessage.MESSAGE022 + Environment.NewLine
						+  "（" + BuildCateNames(alSameUserCates) + "）" 
						+ Environment.NewLine + Environment.NewLine
						+ CTMessage.MESSAGE023 + Environment.NewLine + "（" 
						+ BuildCateNames(alSameAddedCates) + "）";
					ctmsg = new CTMessageBox2();
					ctmsg.Show("Dordavik Encryption"
						, nameOfSameCates, 1, "i");
					return;
				}
				else if(alSameUserCates.Count > 0)
				{
					String nameOfSameCates = 
						CTMessage.MESSAGE022 + Environment.NewLine
						+  "（" + BuildCateNames(alSameUserCates) + "）";
					ctmsg = new CTMessageBox2();
					ctmsg.Show("Dordavik Encryption"
						, nameOfSameCates, 1, "i");
					return;
				}
				else if(alSameAddedCates.Count > 0)
				{
					String nameOfSameCates = 
						CTMessage.MESSAGE023 + Environment.NewLine + "（" 
						+ BuildCateNames(alSameAddedCates) + "）";
					ctmsg = new CTMessageBox2();
					ctmsg.Show("Dordavik Encryption"
						, nameOfSameCates, 1, "i");
					return;
				}
				
				// The current tab titles followed by the new names; SortCategories then puts
				// existing tabs first in their order, with the new categories after them.
				ArrayList cateNames = new ArrayList();
				cateNames = GetCategoryName();
				cateNames = GetAllCategory(cateNames, newCateNames);

				// The users are merged with newDoc before MergeNewCates reassigns it; afterwards
				// newDoc would also hold the old categories. The merged user store is not saved in
				// this method.
				this.allUsersXmlDoc = MergeNewCatesToUsers(this.allUsersXmlDoc, newDoc);
				newDoc = MergeNewCates(newDoc, oldDoc);
				
				String username = singleUserXmlDoc.DocumentElement.Attributes.GetNamedItem(
					"USER_NAME").Value.Trim();//取当前用户

				XmlNode updatedUserNode = GetNode(this.allUsersXmlDoc, username);

				//在singleUserXmlDoc上加入branch权限目录
				this.singleUserXmlDoc.LoadXml(updatedUserNode.OuterXml);//取当前用户
				this.singleUserXmlDoc = SortCategories(this.singleUserXmlDoc, cateNames);
				this.dispUserXmlDoc = new XmlDocument();
				this.dispUserXmlDoc.LoadXml(this.singleUserXmlDoc.DocumentElement.OuterXml);

				XmlNode root = this.dispUserXmlDoc.DocumentElement;
				this.RemoveInvisibleItem(ref root);

				this.CreateEncryptionPage(this.dispUserXmlDoc);
				tclEncryption_SizeChanged(sender, e);


				//add categorysXmlDoc file
				MemoryStream ms = new MemoryStream();
				XmlTextWriter xtw = new XmlTextWriter(ms, Encoding.Default);
				newDoc.Save(xtw);
				WriteRegisterKey("ADD_CATEGORY_INFO",
					corDecrypt.EncryptByteArray(ms.ToArray()));

				UpdateCategorySequence("1");

				string cUsername = singleUserXmlDoc.DocumentElement.Attributes.GetNamedItem(
					"USER_NAME").Value.Trim();//取当前用户
				string currTab = GetCurrentCategory(cUsername);

				if (currTab != null && !currTab.Equals(string.Empty))
				{
					// Unlike the update and delete paths, there is no fallback to the first tab if
					// the remembered one is not found.
					for (int i = 0; i < tclEncryption.TabPages.Count; ++i)
					{
						if (tclEncryption.TabPages[i].Text.Equals(currTab))
						{
							tclEncryption.Selected -= new TabControlEventHandler(tclEncryption_Selected);
							tclEncryption.SelectedTab = tclEncryption.TabPages[i];
							tclEncryption.Selected += new TabControlEventHandler(tclEncryption_Selected);
							break;
						}
					}
				}
				
				String outputType = GetOutputType(cUsername, currTab);
				SetOutputType(outputType);

				errMessage = CTMessage.MESSAGE026;
				ctmsg = new CTMessageBox2();
				ctmsg.Show("Dordavik Encryption"
					, errMessage, 1, "i");
			}
			catch(System.Exception ex)
			{
				errMessage = CTMessage.MESSAGE025;
				ctmsg = new CTMessageBox2();
				ctmsg.Show("Dordavik Encryption"
					, errMessage, 1, "e");
			}
		}

		/// <summary>
		/// Deep-imports each category child of cateDoc's root and appends one copy under every
		/// child of userDoc's root (each user). Importing per user gives each user its own node. A
		/// null userDoc returns null. A null cateDoc, or one with no categories, returns userDoc
		/// unchanged.
		/// </summary>
		private XmlDocument MergeNewCatesToUsers(XmlDocument userDoc, XmlDocument cateDoc)
		{
			XmlNode mergedNode = null;

			if(userDoc == null)
				return null;
		
			if(cateDoc == null)
				return userDoc;

			XmlNode userRoot = userDoc.DocumentElement;
			XmlNode cateRoot = cateDoc.DocumentElement;

			XmlNodeList usersNode = userRoot.ChildNodes;
			XmlNodeList catesNode = cateRoot.ChildNodes;

			if(catesNode.Count == 0)
				return userDoc;

			foreach(XmlNode userNode in usersNode)
				foreach(XmlNode cateNode in catesNode)
				{
					mergedNode = userDoc.ImportNode(cateNode, true);
					userNode.AppendChild(mergedNode);
				}

			return userDoc;
		}

		/// <summary>
		/// Appends copies of every category in cateDoc1 to the end of cateDoc2's root and returns
		/// cateDoc2, which is modified in place. If either argument is null the other is returned,
		/// so both null gives null.
		/// </summary>
		private XmlDocument MergeNewCates(XmlDocument cateDoc1, XmlDocument cateDoc2)
		{
			XmlNode mergedNode = null;

			if ( cateDoc1 == null)
			{
				return cateDoc2;
			}
		
			if (cateDoc2 == null)
			{
				return cateDoc1;
			}

			XmlNode cateRoot1 = cateDoc1.DocumentElement;
			XmlNode cateRoot2 = cateDoc2.DocumentElement;

			XmlNodeList catesNode1 = cateRoot1.ChildNodes;
			XmlNodeList catesNode2 = cateRoot2.ChildNodes;			

			foreach (XmlNode cateNode in catesNode1)
			{
					mergedNode = cateDoc2.ImportNode(cateNode, true);
					cateRoot2.AppendChild(mergedNode);
			}

			return cateDoc2;
		}

		/// <summary>
		/// Walks root, then users, then categories, and collects distinct trimmed CATEGORY_NAME
		/// values in first-seen order. A null document gives null. A category node without that
		/// attribute throws, because GetNamedItem returns null.
		/// </summary>
		private ArrayList GetCategoriesFromUserDoc(XmlDocument userDoc)
		{
			String cateName = null;

			ArrayList catesName = null;
			
			if(userDoc == null)
				return null;
			
			catesName = new ArrayList();
			XmlNode userRoot = userDoc.DocumentElement;

			XmlNodeList usersNode = userRoot.ChildNodes;

			foreach(XmlNode userNode in usersNode)
			{
				XmlNodeList catesNode = userNode.ChildNodes;

				foreach(XmlNode cateNode in catesNode)
				{
					cateName = cateNode.Attributes.GetNamedItem(
						"CATEGORY_NAME").Value.Trim();
					
					if (!catesName.Contains(cateName))
					{
						catesName.Add(cateName);
					}
				}
			}

			return catesName;
		}

		/// <summary>
		/// Reads CATEGORY_NAME from each direct child of the root, trimmed and with duplicates
		/// kept. A null document gives null.
		/// </summary>
		private ArrayList GetCategoriesFromNewCates(XmlDocument newDoc)
		{
			ArrayList catesName = null;
			
			if(newDoc == null)
				return null;
			
			catesName = new ArrayList();

			XmlNode root = newDoc.DocumentElement;

			XmlNodeList catesNode = root.ChildNodes;

			foreach(XmlNode cateNode in catesNode)
			{
				catesName.Add(cateNode.Attributes.GetNamedItem(
					"CATEGORY_NAME").Value.Trim());
			}

			return catesName;
		}

		/// <summary>
		/// Returns, in cate2's order, the entries of cate2 whose trimmed text appears in cate1. For
		/// example, cate1 [A,B] and cate2 [B,C] give [B]. A null on either side gives an empty
		/// list.
		/// </summary>
		private ArrayList GetSameCategory(ArrayList cate1, ArrayList cate2)
		{
			ArrayList sameCate = new ArrayList();

			if(cate1 == null || cate2 == null)
				return sameCate;

			for(int i=0; i<cate2.Count; i++)
			{
				if(cate1.Contains(cate2[i].ToString().Trim()))
				{
					sameCate.Add(cate2[i].ToString());
				}
			}

			return sameCate;
		}

		/// <summary>
		/// Removes from cate1 itself the entries that also appear in cate2 and returns the same
		/// list. A null on either side returns cate1 untouched.
		/// </summary>
		private ArrayList GetDifferentCategory(ArrayList cate1, ArrayList cate2)
		{
			if(cate1 == null || cate2 == null)
				return cate1;

			for(int i=0; i<cate2.Count; i++)
			{
				if( cate1.Contains(cate2[i].ToString().Trim()) )
				{
					cate1.Remove(cate2[i].ToString());
				}
			}
			
			return cate1;
		}

		/// <summary>
		/// Appends cate2's entries to cate1 in place, without removing duplicates. If one list is
		/// null, the other is returned.
		/// </summary>
		private ArrayList GetAllCategory(ArrayList cate1, ArrayList cate2)
		{
			if (cate1 == null)
				return cate2;

			if (cate2 == null)
				return cate1;

			for (int i =0; i < cate2.Count; i++)
			{
				cate1.Add(cate2[i].ToString());
			}
			
			return cate1;
		}
		
		/// <summary>
		/// Joins with ", ", e.g. [A,B,C] gives "A, B, C". A null or empty list gives null.
		/// </summary>
		private String BuildCateNames(ArrayList al)
		{
			String catenames = String.Empty;

			if(al == null || al.Count == 0)
				return null;

			for(int i=0; i < al.Count; i ++)
			{
				if(i<al.Count-1)
					catenames += al[i] +", ";
				else
					catenames += al[i];
			}

			return catenames;
		}

		/// <summary>
		/// The Add button is enabled only while the path box holds non-blank text.
		/// </summary>
		private void txtNewCaFile_TextChanged(object sender, System.EventArgs e)
		{
			if (this.txtNewCaFile.Text.Trim().Length > 0)
			{
				this.btnAdd.Enabled = true;
			}
			else
			{
				this.btnAdd.Enabled = false;
			}
		}

		/// <summary>
		/// Copies the chosen file path into txtNewCaFile, whose TextChanged handler then enables
		/// btnAdd.
		/// </summary>
		private void btnSelNewCaFile_Click(object sender, System.EventArgs e)
		{
			if (this.ofdUserInfo.ShowDialog() == DialogResult.OK)
			{
				this.txtNewCaFile.Text = ofdUserInfo.FileName;
			}
		}

		#endregion
		
		#region 联动追加分类

		/// <summary>
		/// Removes the first stored category whose CATEGORY_NAME matches exactly, re-encrypts and
		/// saves the document, then rebuilds the tabs from the user store with that name left out
		/// of the order list. With nothing stored it returns before touching the UI.
		/// </summary>
		private void DeleteCategory(string cateName)
		{
			byte[] input = null; 
			XmlDocument doc = null;

			CryptionData corDecrypt = new CryptionData(CryptionData.ServiceProviderEnum.TripleDES
				, Constants.XML_CRYPTION_KEY);

			input = ReadRegisterKeyBytes("ADD_CATEGORY_INFO");
			if(input != null)
			{
				input = corDecrypt.DecryptByteArray(input);
				doc = new XmlDocument();
				doc.Load( new MemoryStream(input) );
			}

			if(doc == null)
				return;

			XmlNode root =  doc.DocumentElement;
			XmlNodeList nodes = root.ChildNodes;

			// The loop breaks right after RemoveChild, so iteration never continues over the
			// changed child list.
			foreach( XmlNode node in nodes)
			{
				if( node.Attributes.GetNamedItem("CATEGORY_NAME").Value.Equals(cateName))
				{
					root.RemoveChild(node);
					break;
				}
			}
			

			MemoryStream ms = new MemoryStream();
			XmlTextWriter xtw = new XmlTextWriter(ms, Encoding.Default);
			doc.Save(xtw);
			WriteRegisterKey("ADD_CATEGORY_INFO",
				corDecrypt.EncryptByteArray(ms.ToArray()));

			this.allUsersXmlDoc = LoadUserInfo();
			String username = singleUserXmlDoc.DocumentElement.Attributes.GetNamedItem(
				"USER_NAME").Value.Trim();//取当前用户
			XmlNode updatedUserNode = GetNode(this.allUsersXmlDoc, username);
			//在singleUserXmlDoc上加入branch权限目录
			this.singleUserXmlDoc.LoadXml(updatedUserNode.OuterXml);//取当前用户
			ArrayList cateNames = GetCategoryName();
			if(cateNames.Contains(cateName))			
				cateNames.Remove(cateName);
			this.singleUserXmlDoc = SortCategories(this.singleUserXmlDoc, cateNames);
			this.dispUserXmlDoc = new XmlDocument();
			this.dispUserXmlDoc.LoadXml(this.singleUserXmlDoc.DocumentElement.OuterXml);

			XmlNode dispUserNode = this.dispUserXmlDoc.DocumentElement;
			this.RemoveInvisibleItem(ref dispUserNode);

			this.CreateEncryptionPage(this.dispUserXmlDoc);

			UpdateCategorySequence("1");

			string cUsername = singleUserXmlDoc.DocumentElement.Attributes.GetNamedItem(
				"USER_NAME").Value.Trim();//取当前用户
			string currTab = GetCurrentCategory(cUsername);

			if (currTab != null && !currTab.Equals(string.Empty))
			{
				int i;
				for (i = 0; i < tclEncryption.TabPages.Count; ++i)
				{
					if (tclEncryption.TabPages[i].Text.Equals(currTab))
					{
						tclEncryption.Selected -= new TabControlEventHandler(tclEncryption_Selected);
						tclEncryption.SelectedTab = tclEncryption.TabPages[i];
						tclEncryption.Selected += new TabControlEventHandler(tclEncryption_Selected);
						break;
					}
				}	
				
				if (i == tclEncryption.TabPages.Count)
				{
					tclEncryption.SelectedIndex = 0;	
					UpdateCategoryName();
				}
			}

			// The output type follows the tab actually selected, which may be the fallback first
			// tab.
			if(tclEncryption.SelectedTab != null)
			{
				currTab = tclEncryption.SelectedTab.Text;
				String outputType = GetOutputType(cUsername, currTab);
				SetOutputType(outputType);
			}
		}

		/// <summary>
		/// Decrypts and parses the stored document on every call, and it is called on each mouse
		/// press on the tab strip. Returns true only for an exact match on a trimmed stored name.
		/// </summary>
		private bool IsAddedCategory(String cateName)
		{
			CryptionData corDecrypt = new CryptionData(CryptionData.ServiceProviderEnum.TripleDES
				, Constants.XML_CRYPTION_KEY);

			byte[] input = null;
			XmlDocument doc = null;

			input = ReadRegisterKeyBytes("ADD_CATEGORY_INFO");
			if(input != null)
			{
				input = corDecrypt.DecryptByteArray(input);
				doc = new XmlDocument();
				doc.Load( new MemoryStream(input) );
			}

			if(doc == null)
				return false;

			ArrayList catesName = GetCategoriesFromNewCates(doc);

			if(catesName == null)
				return false;

			if(catesName.Contains(cateName))
				return true;
			
			return false;
		}

		/// <summary>
		/// Asks for confirmation; on Yes it deletes, relays out the tabs, reports the deletion, and
		/// disables and detaches the context menu. selectedCategoryName is cleared on either
		/// answer.
		/// </summary>
		private void miDeleteCategory_Click(object sender, EventArgs e)
		{
			CTMessageBox2 ctmsg = new CTMessageBox2();

			String errMessage = CTMessage.MESSAGE027 + Environment.NewLine
				+ "(" + this.selectedCategoryName + ")";
			DialogResult dr  = ctmsg.Show("Dordavik Encryption", errMessage, 2, "q");

			if (dr == DialogResult.Yes)
			{
				DeleteCategory(this.selectedCategoryName);
				tclEncryption_SizeChanged(sender, e);

				errMessage = CTMessage.MESSAGE028 + Environment.NewLine
					+ "(" + this.selectedCategoryName + ")";
				ctmsg.Show("Dordavik Encryption", errMessage, 1, "i");
				miDeleteCategory.Enabled = false;
				this.tclEncryption.ContextMenu = null;

				DeleteEditCategory(this.selectedCategoryName);
			}
			
			selectedCategoryName = "";
		}

		/// <summary>
		/// Stores the selection before the click in curCateIndex, then hit-tests each tab
		/// rectangle. The context menu is attached only when the tab under the pointer is an added
		/// category, so other tabs get no menu.
		/// </summary>
		private void tclEncryption_MouseDown(object sender, MouseEventArgs e)
		{
			curCateIndex = tclEncryption.SelectedIndex;
			for(int i = 0; i < tclEncryption.TabCount; i++)
			{
				if(tclEncryption.GetTabRect(i).Contains(e.X, e.Y))
				{
					
					String title = tclEncryption.TabPages[i].Text.Trim();

					if(IsAddedCategory(title))
					{
						miDeleteCategory.Enabled = true;
						this.tclEncryption.ContextMenu = cmCategory;

						selectedCategoryName = title;
					}
					else
					{
						miDeleteCategory.Enabled = false;
						this.tclEncryption.ContextMenu = null;
					}
				}
			}
		}
		
		/// <summary>
		/// Current tab titles, trimmed and in display order.
		/// </summary>
		private ArrayList GetCategoryName()
		{
			ArrayList names = new ArrayList();

			for(int i=0; i< this.tclEncryption.TabCount; i++)
			{
				names.Add(this.tclEncryption.TabPages[i].Text.Trim());
			}

			return names;
		}

		/// <summary>
		/// Moves each named category to the front, working from the last name to the first. For
		/// example, nodes [X,Y,Z] with names [Z,X] become [X,Y,Z] and then [Z,X,Y]. Named nodes end
		/// up in list order, followed by unnamed ones in their old order, and unknown names are
		/// ignored. The copy is imported before the original is removed, and the break stops
		/// iteration of the changed list.
		/// </summary>
		private XmlDocument SortCategories(XmlDocument xmlDoc, ArrayList cateNames)
		{
			if(cateNames == null || cateNames.Count == 0)
				return xmlDoc;

			XmlNode newnode;
			XmlNode root = xmlDoc.DocumentElement;
			XmlNodeList nodes = root.ChildNodes;

			for(int i= cateNames.Count - 1; i >= 0; i--)
			{
				foreach(XmlNode node in nodes)
				{
					if(cateNames[i].ToString().Equals
						(node.Attributes.GetNamedItem("CATEGORY_NAME").Value))
					{	
						newnode = xmlDoc.ImportNode(node, true);
						root.RemoveChild(node);
						root.PrependChild(newnode);
						break;
					}
				}
			}

			return xmlDoc;
		}
		
		/// <summary>
		/// CATEGORY_SEQUENCE holds one line per user: tab-separated entries ending with the user
		/// name. The split is on each newline character, so CRLF leaves empty entries, which never
		/// match. The first line ending in tab plus the current user name wins. Its last field is
		/// dropped, and a trailing "/digit" is stripped from each entry, e.g. "A/1\tB/0\tuser1"
		/// gives [A,B]. No match or any exception gives null.
		/// </summary>
		private ArrayList ReadCategorySequence()
		{
			ArrayList arrCate = null;
			String userName = null;
			String catSeqs = null;
			String[] arrSeqsPerUser = null;
			String[] arrSeq = null;
			
			try
			{
				userName = this.singleUserXmlDoc.DocumentElement.Attributes.GetNamedItem(
					"USER_NAME").Value.Trim();

				catSeqs = ReadRegisterKey("CATEGORY_SEQUENCE");

				if (string.IsNullOrEmpty(catSeqs))
				{
					return null;
				}

				arrSeqsPerUser = catSeqs.Split(Environment.NewLine.ToCharArray());

				if (arrSeqsPerUser == null)
				{
					return null;
				}

				for(int i = 0; i < arrSeqsPerUser.Length; ++i)
				{
					if (Regex.IsMatch(arrSeqsPerUser[i], @"\t" + Regex.Escape(userName) + "$"))
					{
						arrSeq = Regex.Split(arrSeqsPerUser[i], "\t");
						arrCate = new ArrayList(arrSeq);
						if (arrCate != null && arrCate.Count > 1)
						{
							arrCate.RemoveAt(arrCate.Count - 1);
						}
						
						//去除标志位
						for(int y = 0; y < arrCate.Count; y++)
						{
							arrCate[y] = Regex.Replace(arrCate[y].ToString()
								, @"/\d$", "");						
						}
						break;
					}
				}

				return arrCate;
			}
			catch (System.Exception ex)
			{
				return null;
			}
		}

		/// <summary>
		/// Collects the USER_NAME of each child of the root. A null document or a root without
		/// children gives null, and a child lacking the attribute throws, which is caught and also
		/// gives null.
		/// </summary>
		private ArrayList GetUserInfo(XmlDocument xmlDoc)
		{
			ArrayList arrUserInfo = null;
			String userName = null;

			try
			{
				if (xmlDoc == null)
				{
					return null;
				}
				XmlNode nodeRoot = xmlDoc.DocumentElement;
				if (nodeRoot.HasChildNodes)
				{
					arrUserInfo = new ArrayList();
					XmlNodeList nodeUserList = nodeRoot.ChildNodes;
					foreach (XmlNode nodeUser in nodeUserList)
					{
						userName = nodeUser.Attributes.GetNamedItem("USER_NAME").Value;
						if (userName != null)
						{
							arrUserInfo.Add(userName);
						}
					}
				}
				return arrUserInfo;
			}
			catch (System.Exception ex)
			{
				return null;
			}
		}

		#endregion
	}
}
