using System;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Drawing.Design;
using System.Collections;
using System.Management;
using System.Windows;
using System.Security.Cryptography;

namespace CryptionTool
{
	public partial class MainForm : System.Windows.Forms.Form
	{
        #region Private TabControl Events
        /// <summary>
        /// Any mouse press on the category tab strip disables the delete menu item, removes the
        /// context menu and clears selectedCategoryName, so deleting a category is possible only
        /// after other code sets these again.
        /// </summary>
        private void tclEncryptionPages_MouseDown(object sender, MouseEventArgs e)
		{
            miDeleteCategory.Enabled = false;
            tclEncryption.ContextMenu = null;
            selectedCategoryName = "";
        }
        #endregion

        #region Auto Update
        /// <summary>
        /// 自動更新
        /// </summary>
		private void AutoUpdate()
		{
            string updateDate = null;
            string autoFlg = null;
            string updateData = null;

            // The update runs at most once per calendar day. It stops when AUTO_UPDATE_FLG is
            // missing or "0", or when LAST_UPDATE_TIME is today. Any exception is swallowed, so a
            // failed update never reaches the caller.
            try
            {
                autoFlg = ReadRegisterKey("AUTO_UPDATE_FLG");
                if (autoFlg == null || "0".Equals(autoFlg))
                {
                    return;
                }

                updateDate = ReadRegisterKey("LAST_UPDATE_TIME");
                if (updateDate != null)
                {
                    // LAST_UPDATE_TIME is written as "yyyy/MM/dd HH:mm". Removing the slashes
                    // gives "yyyyMMdd HH:mm", and the first eight characters are "yyyyMMdd", which
                    // is compared with today. A stored value shorter than eight characters after
                    // the slashes are removed throws, and the catch below ends the update.
                    updateDate = updateDate.Replace("/", string.Empty).Substring(0, 8);
                    if (updateDate.Equals(DateTime.Now.ToString("yyyyMMdd")))
                    {
                        return;
                    }                    
                }
                // A null reply leaves LAST_UPDATE_TIME unchanged, so the next call tries again on
                // the same day.
                updateData = GetUpdateDataForAutoUpdate();

                if (updateData != null)
                {
                    UpdateUserKeyData(updateData);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the whole response body as text. It returns null when no history URL is stored,
        /// when credentials are needed but not stored, when the server still refuses, or when any
        /// step throws.
        /// </summary>
        private string GetUpdateDataForAutoUpdate()
		{
            HttpWebRequest rq = null;
            HttpWebResponse rs = null;
            string historyUrl = null;
            string xmlFile = null;
            string xmlVersion = null;
            MemoryStream ms = null;
            string res = null;
            string updateUid = null;
            string updatePwd = null;
            string pwd = null;

            // This TripleDES instance uses the same key that UpdateUserKeyData uses to encrypt the
            // file name and version, so the values it stored can be decrypted here.
            CryptionData cryptionData = new CryptionData(CryptionData.ServiceProviderEnum.TripleDES, Constants.XML_CRYPTION_KEY);
            try
            {
                // Only the first stored history URL is used. An empty list, or an empty first
                // entry, ends the call with null before any request is made.
                ArrayList urls = ReadURLs("HISTORY_URL");
                if (urls.Count == 0)
                {
                    return null;
                }
                else
                {
                    if (string.IsNullOrEmpty(urls[0].ToString()))
                    {
                        return null;
                    }
                }
                historyUrl = urls[0].ToString();

                // Both values are kept encrypted in the registry and are decrypted only when they
                // are put into the request headers.
                xmlFile = ReadRegisterKey("XML_ENCRYPTED_FILENAME");
                xmlVersion = ReadRegisterKey("ENCRYPTIONKEY_FILEVERSION");

                rq = (HttpWebRequest)WebRequest.Create(historyUrl.Trim());
                rq.Timeout = 60000;//1 minutes
                rq.Headers.Add("DOWNLOAD_AUTHORIZATION_FLAG", "00");// No Authorization Information
                rq.Headers.Add("XML_ENCRYPTED_FILENAME", cryptionData.DecryptText(xmlFile));
                rq.Headers.Add("ENCRYPTIONKEY_FILEVERSION", cryptionData.DecryptText(xmlVersion));
                rq.Headers.Add("ASSEMBLY_VERSION", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                //Send Request
                rs = GetWebResponse(rq, System.Net.CredentialCache.DefaultCredentials);

                // The first attempt uses the Windows default credentials. The status name is
                // lowercased, so HttpStatusCode.OK becomes "ok". Any other status leads to a
                // second attempt with the stored UPDATE_UID and UPDATE_PWD.
                if (!"ok".Equals(rs.StatusCode.ToString().ToLower()))
                {
                    rs.Close();
                    updateUid = ReadRegisterKey("UPDATE_UID");
                    updatePwd = ReadRegisterKey("UPDATE_PWD");
                    // A retry needs both stored values. btnDelAuthUid_Click deletes this pair, and
                    // after that this path always returns null.
                    if (updateUid == null || updatePwd == null)
                    {
                        return null;
                    }
                    else
                    {
                        pwd = cryptionData.DecryptText(updatePwd);
                    }
                    NetworkCredential nwc = new NetworkCredential(cryptionData.DecryptText(updateUid), pwd);

                    // A new request object is built because an HttpWebRequest can be sent only
                    // once. The same headers are therefore added again.
                    rq = (HttpWebRequest)WebRequest.Create(historyUrl.Trim());
                    rq.Timeout = 60000;//1 minutes
                    rq.Headers.Add("DOWNLOAD_AUTHORIZATION_FLAG", "00");// No Authorization Information
                    rq.Headers.Add("XML_ENCRYPTED_FILENAME", cryptionData.DecryptText(xmlFile));
                    rq.Headers.Add("ENCRYPTIONKEY_FILEVERSION", cryptionData.DecryptText(xmlVersion));
                    rq.Headers.Add("ASSEMBLY_VERSION", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                    //Send Request
                    rs = GetWebResponse(rq, nwc.GetCredential(new Uri(historyUrl.Trim()), string.Empty));

                    // A 401 response and any other non-OK status end the same way, with the
                    // response closed and null returned. The stored credentials are kept either
                    // way.
                    if ("unauthorized".Equals(rs.StatusCode.ToString().ToLower()))
                    {
                        rs.Close();
                        return null;
                    }
                    if (!"ok".Equals(rs.StatusCode.ToString().ToLower()))
                    {
                        rs.Close();
                        return null;
                    }
                }
                // This point is reached only with an OK response, from either the first or the
                // second attempt.
                Stream rsStream = rs.GetResponseStream();
                ms = new MemoryStream();
                using (ms)
                {
                    using (rsStream)
                    {
                        //The chunk size will be 1K
                        byte[] chunk;
                        int length = 0;
                        // The loop ends when Read returns 0 at the end of the stream. The last
                        // pass writes zero bytes, which leaves the memory stream unchanged.
                        do
                        {
                            //Allocate a new array for the next chunk
                            chunk = new byte[1024];
                            length = rsStream.Read(chunk, 0, 1024);
                            ms.Write(chunk, 0, length);
                            //If bytesRead is 0, then the file has been downloaded completely and the loop can be completed
                        } while (length != 0);
                    }

                    // On .NET Framework, Encoding.Default is the system ANSI code page. The
                    // tab-separated reply that UpdateUserKeyData parses is therefore decoded with
                    // that code page.
                    res = Encoding.Default.GetString(ms.ToArray());
                }

                rs.Close();

                return res;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Splits the reply on tabs. Field 0 is a result code and field 1 an update kind. Fields 2
        /// to 4 are Base64 values for the user name, the key file name and the version. Field 5 is
        /// Base64 key data, read only when the kind is "1". For example, a reply "00\t0\t..."
        /// records the update time and then applies fields 2 to 4.
        /// </summary>
        private void UpdateUserKeyData(string updateData)
		{
            byte[] content = null;
            byte[] newCateContent = null;
            string[] arrData = null;
            string zipFlag = null;
            string fileDate = null;
            string downUser = null;
            XmlDocument oldXmlDoc = null;
            XmlDocument newCateXmlDoc = null;

            CryptionData cryptionData = new CryptionData(CryptionData.ServiceProviderEnum.TripleDES, Constants.XML_CRYPTION_KEY);
            try
            {
                // The history URL list is refreshed with the text in cboUrl before updateData is
                // checked, so this happens even when the download returned null. UpdateURLs
                // receives the list by ref and may replace it.
                ArrayList urls = ReadURLs("HISTORY_URL");
                UpdateURLs(ref urls, cboUrl.Text, "HISTORY_URL");
                SetUrls(urls, cboUrl);

                if (updateData == null)
                {
                    return;
                }

                arrData = Regex.Split(updateData, "\\t");
                // A result code of "01" stops processing without writing LAST_UPDATE_TIME, so a
                // later start asks the server again.
                if ("01".Equals(arrData[0]))
                {
                    return;
                }

                // Kind "2" only stamps the time. Kind "0" stamps the time and continues. Kind "1"
                // imports data first and stamps the time only if the import goes ahead. Any other
                // kind stamps nothing but still applies fields 2 to 4.
                if ("2".Equals(arrData[1]))
                {                    
                    WriteRegisterKey("LAST_UPDATE_TIME", DateTime.Now.ToString("yyyy/MM/dd HH:mm"));
                    return;
                }
                else if ("0".Equals(arrData[1]))
                {
                    WriteRegisterKey("LAST_UPDATE_TIME", DateTime.Now.ToString("yyyy/MM/dd HH:mm"));
                }
                else if ("1".Equals(arrData[1]))
                {
                    // DecryptUserInfo also reports, through zipFlag and fileDate, whether the
                    // content is packed and the file date. When the data is packed, UnpackData may
                    // replace fileDate.
                    MemoryStream ms = new MemoryStream(Convert.FromBase64String(arrData[5].Trim()));
                    content = DecryptUserInfo(ms, string.Empty, ref zipFlag, ref fileDate);
                    if (Constants.ZIP_FLAG.Equals(zipFlag))
                    {
                        content = FileCompressor.UnpackData(content, ref fileDate);
                    }

                    // Null content after decryption or unpacking stops the update before anything
                    // is imported or stamped.
                    if (content == null)
                    {
                        return;
                    }

                    oldXmlDoc = new XmlDocument();
                    oldXmlDoc.LoadXml(Encoding.Default.GetString(content));
                    ArrayList oldCates = new ArrayList();
                    oldCates = GetCategoriesFromUserDoc(oldXmlDoc);
                    // ADD_CATEGORY_INFO holds encrypted XML of the categories added locally. When
                    // the value is missing, newCateXmlDoc stays null and is passed to
                    // GetCategoriesFromNewCates as null.
                    newCateContent = ReadRegisterKeyBytes("ADD_CATEGORY_INFO");
                    if (newCateContent != null)
                    {
                        newCateContent = cryptionData.DecryptByteArray(newCateContent);
                        newCateXmlDoc = new XmlDocument();
                        newCateXmlDoc.Load(new MemoryStream(newCateContent));
                    }
                    ArrayList newCateArray = new ArrayList();
                    newCateArray = GetCategoriesFromNewCates(newCateXmlDoc);
                    ArrayList sameCates = new ArrayList();
                    sameCates = GetSameCategory(oldCates, newCateArray);
                    // If any downloaded category has the same name as a locally added one, the
                    // whole import is abandoned. LAST_UPDATE_TIME is not written, and the user and
                    // file fields below are not applied.
                    if (sameCates.Count > 0)
                    {
                        return;
                    }
                    ImportUser(oldXmlDoc);
                    
                    WriteRegisterKey("LAST_UPDATE_TIME", DateTime.Now.ToString("yyyy/MM/dd HH:mm"));
                }
                // Field 2 names the user to switch to. userID changes only when that name is among
                // the users found in the loaded user info.
                downUser = Encoding.Default.GetString(Convert.FromBase64String(arrData[2]));
                XmlDocument allUsersDoc = LoadUserInfo();
                ArrayList users = GetUserInfo(allUsersDoc);
                if (users != null && users.Contains(downUser))
                {
                    userID = downUser;
                }

                // The server's file name and version are stored encrypted, and the next
                // GetUpdateDataForAutoUpdate call sends them back as headers.
                WriteRegisterKey("XML_ENCRYPTED_FILENAME", cryptionData.EncryptText(Encoding.Default.GetString(Convert.FromBase64String(arrData[3]))));
                WriteRegisterKey("ENCRYPTIONKEY_FILEVERSION", cryptionData.EncryptText(Encoding.Default.GetString(Convert.FromBase64String(arrData[4]))));
                
                // fileDate is set only on the kind "1" path, so the date labels change only after
                // an import.
                if (fileDate != null)
                {
                    // A run of digits in the form yyyyMMddHHmm, followed by any further digits,
                    // becomes "yyyy/MM/dd HH:mm". The trailing \d* drops the seconds. A value that
                    // does not match is stored unchanged.
                    fileDate = Regex.Replace(fileDate, "(\\d{4})(\\d{2})(\\d{2})(\\d{2})(\\d{2})\\d*", "$1/$2/$3 $4:$5");
                    WriteRegisterKey("KEY_FILE_DATE", fileDate);
                    // KEY_FILE_DATE_FLG is set to "2" at the same moment the second date label
                    // replaces the first.
                    WriteRegisterKey("KEY_FILE_DATE_FLG", "2");
                    labKeyFileDate2.Text = "暗号キーファイル日時： " + fileDate;
                    labKeyFileDate1.Visible = false;
                    labKeyFileDate2.Visible = true;
                }
                tabControl1.SelectedIndex = 0;
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region SetAutoCheck Stated Changed
        /// <summary>
        /// The checkbox state is stored as "1" or "0" in AUTO_UPDATE_FLG. AutoUpdate treats "0" the
        /// same as a missing value and skips the update.
        /// </summary>
        private void chkAutoUpdateState_CheckStateChanged(object sender, EventArgs e)
        {
            if (chkAutoUpdateState.Checked)
            {
                WriteRegisterKey("AUTO_UPDATE_FLG", "1");
            }
            else
            {
                WriteRegisterKey("AUTO_UPDATE_FLG", "0");
            }
        }
        #endregion

        #region Delete All AuthDetail
        /// <summary>
        /// Both stored update credentials are deleted only when the user answers Yes. The delete
        /// button is then disabled, because no credentials are left to remove.
        /// </summary>
        private void btnDelAuthUid_Click(object sender, EventArgs e)
        {
            CTMessageBox2 msgBox = new CTMessageBox2();
            DialogResult res = msgBox.Show("Dordavik Encryption", CTMessage.MESSAGE030, 2, "q");
            if (DialogResult.Yes.Equals(res))
            {
                DeleteRegisterKey("UPDATE_UID");
                DeleteRegisterKey("UPDATE_PWD");
                btnDelAuthUid.Enabled = false;
            }
        }
        #endregion

        #region Get/Update CurrentCategory Name
        /// <summary>
        /// CATEGORY_NAME holds one line per user in the form "category&lt;TAB&gt;user". The method
        /// returns the category of the first line that ends in a tab followed by curUser, so for
        /// "Sales\tuserA" and userA it returns "Sales". It returns null when the value is missing,
        /// when no line matches, or when an exception occurs.
        /// </summary>
        private string GetCurrentCategory(string curUser)
        {
            string cateNames = null;
            string[] splt = null;
            ArrayList arrCates = null;
            
            try
            {
                cateNames = ReadRegisterKey("CATEGORY_NAME");
                if (cateNames == null)
                {
                    return null;
                }
                splt = Regex.Split(cateNames, Environment.NewLine);
                arrCates = new ArrayList(splt);
                for (int i = 0; i < arrCates.Count; i++)
                {
                    // Regex.Escape makes regex characters in a user name match literally. The $
                    // anchor stops a user name from matching the end of a longer name only if that
                    // name is preceded by a tab.
                    if (Regex.IsMatch(arrCates[i].ToString(), "\\t" + Regex.Escape(curUser) + "$"))
                    {
                        return Regex.Match(arrCates[i].ToString(), "^[^\\t]*").Value;
                    }
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// On a tab change, the selection is saved to CATEGORY_NAME first. The stored output type
        /// for the new tab and the current user is then read and shown in the radio buttons.
        /// Exceptions, for example when no tab is selected, are ignored.
        /// </summary>
        private void tclEncryption_Selected(object sender, TabControlEventArgs e)
        {
            string user = null;
            string outType = null;

            try
            {
                UpdateCategoryName();

                user = singleUserXmlDoc.DocumentElement.Attributes.GetNamedItem("USER_NAME").Value.Trim();
                outType = GetOutputType(user, tclEncryption.SelectedTab.Text);
                SetOutputType(outType);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region OutputType Selected
        /// <summary>
        /// Does the same lookup as tclEncryption_Selected but does not save the category and has no
        /// catch, so any exception here propagates to the caller.
        /// </summary>
        private void tabControl1_Selected(object sender, TabControlEventArgs e)
        {
            string user = singleUserXmlDoc.DocumentElement.Attributes.GetNamedItem("USER_NAME").Value.Trim();
            string outType = GetOutputType(user, tclEncryption.SelectedTab.Text);
            SetOutputType(outType);
        }

        /// <summary>
        /// The zip option is shown only when DotNetZip.dll is in the executable's folder. A type of
        /// null, an empty string or any unknown value leaves the checked state of the buttons
        /// unchanged.
        /// </summary>
        private void SetOutputType(string outputType)
        {
            string zipDll = CombinePath(Path.GetDirectoryName(Application.ExecutablePath), "DotNetZip.dll");
            if (!File.Exists(zipDll))
            {
                rdoOutZip.Visible = false;
            }
            else
            {
                rdoOutZip.Visible = true;
            }
            if ("0".Equals(outputType))
            {
                rdoOutExe.Checked = true;
            }
            else if ("1".Equals(outputType))
            {
                rdoOutHcf.Checked = true;
            }
            else if ("2".Equals(outputType))
            {
                rdoOutZip.Checked = true;
                // Type "2" without the library checks zip first and then the hcf button, so the
                // hcf button ends up checked.
                if (!File.Exists(zipDll))
                {
                    rdoOutHcf.Checked = true;
                } 
            }
        }
        #endregion

        #region Update CategoryName
        /// <summary>
        /// Rewrites CATEGORY_NAME so that the current user's line names the selected tab. The lines
        /// of other users are kept in their order.
        /// </summary>
        private void UpdateCategoryName()
        {
            string curUser = null;
            string cateNames = null;
            string[] splt = null;
            ArrayList arrCates = null;
            string curCate = null;

            try
            {
                curCate = tclEncryption.SelectedTab.Text;
                curUser = singleUserXmlDoc.DocumentElement.Attributes.GetNamedItem("USER_NAME").Value.Trim();
                cateNames = ReadRegisterKey("CATEGORY_NAME");

                // With no stored value, the whole value becomes a single line for the current
                // user.
                if (cateNames == null)
                {
                    cateNames = curCate + "\t" + curUser;
                }
                else
                {

                    splt = Regex.Split(cateNames, Environment.NewLine);
                    arrCates = new ArrayList(splt);
                    // A first line without a tab is dropped. This removes, for example, an empty
                    // leading line or a line without a user name.
                    if (!Regex.IsMatch(arrCates[0].ToString(), "\\t"))
                    {
                        arrCates.RemoveAt(0);
                    }
                    int i = 0;
                    for (i = 0; i < arrCates.Count; i++)
                    {
                        if (Regex.IsMatch(arrCates[i].ToString(), "\\t" + Regex.Escape(curUser) + "$"))
                        {
                            arrCates[i] = curCate + "\t" + curUser;
                            break;
                        }
                    }
                    // i equals the count only when the loop finished without a break, which means
                    // no line belongs to this user. For example, "A\tu1" plus user u3 on tab C
                    // gives "A\tu1" followed by a new line "C\tu3".
                    if (i == arrCates.Count)
                    {
                        arrCates.Add(curCate + "\t" + curUser);
                    }
                    cateNames = string.Join(Environment.NewLine, (string[])arrCates.ToArray(typeof(string)));
                }                

                if (cateNames != null)
                {
                    WriteRegisterKey("CATEGORY_NAME", cateNames);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Drag And Drop Events
        /// <summary>
        /// The category order is saved only when the selected index differs from curCateIndex. Flag
        /// "1" makes UpdateCategorySequence follow the current tab order.
        /// </summary>
        private void tclEncryption_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                if (curCateIndex == tclEncryption.SelectedIndex)
                {
                    return;
                }
                UpdateCategorySequence("1");
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Get/Update CategorySequence
        /// <summary>
        /// CATEGORY_SEQUENCE holds one line per user. Each line is a series of tab-separated
        /// "category/type" entries followed by the user name, for example "A/1\tB/0\tuser". With
        /// updateFlg "0" the stored order is kept, and with any other value the order of cateArray
        /// is used. Categories not yet in the line get type "1".
        /// </summary>
        private void UpdateCategorySequence(string updateFlg)
        {
            string curUser = null;
            string cateSequence = null;
            string newSequence = null;
            string[] splt = null;
            ArrayList arrSequence = null;
            try
            {
                ArrayList cateArray = GetCategoryName();
                if (cateArray == null || cateArray.Count == 0)
                {
                    return;
                }
                
                curUser = singleUserXmlDoc.DocumentElement.Attributes.GetNamedItem("USER_NAME").Value.Trim();
                cateSequence = ReadRegisterKey("CATEGORY_SEQUENCE");

                // Without a stored value, every category gets "/1" in cateArray order and the line
                // ends with the user name, so [A, B] gives "A/1\tB/1\tuser". Other users get no
                // line until they trigger this method.
                if (cateSequence == null)
                {
                    for (int j = 0; j < cateArray.Count; j++)
                    {
                        newSequence = newSequence + cateArray[j].ToString() + "/1\t";
                    }
                    cateSequence = newSequence + curUser;
                }
                else
                {
                    splt = Regex.Split(cateSequence, Environment.NewLine);
                    arrSequence = new ArrayList(splt);
                    int i = 0;
                    for (i = 0; i < arrSequence.Count; i++)
                    {
                        if (Regex.IsMatch(arrSequence[i].ToString(), "\\t" + Regex.Escape(curUser) + "$"))
                        {
                            if ("0".Equals(updateFlg))
                            {
                                arrSequence[i] = GetOrderedCategory(arrSequence[i].ToString(), cateArray) + "\t" + curUser;
                            }                            
                            else
                            {
                                arrSequence[i] = GetOrderedCategoryByTabOrder(arrSequence[i].ToString(), cateArray) + "\t" + curUser;
                            }
                            break;
                        }
                    }

                    // When the current user has no line yet, a new line with every category set to
                    // "/1" is appended.
                    if (i == arrSequence.Count)
                    {
                        for (int k = 0; k < cateArray.Count; k++)
                        {
                            newSequence = newSequence + cateArray[k].ToString() + "/1\t";
                        }

                        arrSequence.Add(newSequence + curUser);
                    }

                    cateSequence = string.Join(Environment.NewLine, (string[])arrSequence.ToArray(typeof(string)));
                }

                if (cateSequence != null)
                {
                    WriteRegisterKey("CATEGORY_SEQUENCE", cateSequence);
                }
            }
            catch (Exception)
            { 
            }
        }

        /// <summary>
        /// Keeps the stored order of categories that are still in orderCates, drops categories that
        /// are gone, and appends the remaining ones with "/1". Matched names are removed from
        /// orderCates, so the caller's list shrinks. Example: cates "B/0\tX/2\tA\tu" with [A, B, C]
        /// gives "B/0\tA/1\tC/1".
        /// </summary>
        private string GetOrderedCategory(string cates, ArrayList orderCates)
        {
            ArrayList newCates = null;
            string cateName = null;
            string[] cateArray = null;

            newCates = new ArrayList();
            cateArray = Regex.Split(cates, "\\t");
            // Stopping at Length - 1 skips the last field, which holds the user name.
            for (int i = 0; i < cateArray.Length - 1; i++)
            {
                cateName = Regex.Match(cateArray[i], "^[^/]*").Value;
                if (orderCates.Contains(cateName))
                {
                    if (Regex.IsMatch(cateArray[i], "/\\d$"))
                    {
                        newCates.Add(cateArray[i]);
                    }
                    else
                    {
                        newCates.Add(cateArray[i] + "/1");
                    }
                    // After the loop, orderCates holds only the categories that were not in the
                    // stored line, and these are appended in their list order.
                    orderCates.Remove(cateName);
                }                
            }
            for (int j = 0; j < orderCates.Count; j++)
            {
                newCates.Add(orderCates[j].ToString() + "/1");
            }

            return string.Join("\t", (string[])newCates.ToArray(typeof(string)));
        }

        /// <summary>
        /// Builds entries in the order of orderCates. Each entry reuses the stored "name/type"
        /// entry whose text starts with the name followed by "/", or uses "/1" when there is none.
        /// The result ends with a tab, so "B/0\tA/1\tu" with [A, B, C] gives "A/1\tB/0\tC/1\t".
        /// </summary>
        private string GetOrderedCategoryByTabOrder(string cates, ArrayList orderCates)
        {
            string newCates = null;
            string[] cateArray = null;

            cateArray = Regex.Split(cates, "\\t");
            
            for (int j = 0; j < orderCates.Count; j++)
            {
                int i = 0;
                for (i = 0; i < cateArray.Length; i++)
                {
                    // Matching on the name plus "/" stops "A" from matching an entry such as
                    // "AB/0". The user name field matches only if it happens to contain that
                    // prefix.
                    if (cateArray[i].StartsWith(orderCates[j].ToString() + "/"))
                    {
                        newCates = newCates + cateArray[i] + "\t";
                        break;
                    }
                    else
                    {
                        continue;
                    }                    
                }
                // i reaching the array length means the inner loop found no stored entry for this
                // category, so the default type "1" is used.
                if (i == cateArray.Length)
                {
                    newCates = newCates + orderCates[j].ToString() + "/1\t";
                }
            }
            return newCates;
        }
        #endregion

        #region Get/Update OutputType
        /// <summary>
        /// Returns the type digit of the category in the user's line. It returns an empty string
        /// when the line exists but the category does not, and null when there is no line or no
        /// stored value. SetOutputType ignores both of these results.
        /// </summary>
        private string GetOutputType(string user, string category)
        {
            string outputType = null;
            string cateSequence = null;
            string[] splt = null;
            try
            {
                cateSequence = ReadRegisterKey("CATEGORY_SEQUENCE");
                if (!string.IsNullOrEmpty(cateSequence))
                {
                    splt = Regex.Split(cateSequence, Environment.NewLine);
                    for (int i = 0; i < splt.Length; i++)
                    {
                        if (Regex.IsMatch(splt[i], "\\t" + Regex.Escape(user) + "$"))
                        {
                            // (?<![^\t]) requires the entry to start at the beginning of the line
                            // or right after a tab. The \b rejects a multi-digit type. For
                            // example, in "A/0\tB/2\tu" the category B matches "B/2".
                            outputType = Regex.Match(splt[i], "(?<![^\\t])" + Regex.Escape(category) + "/\\d\\b").Value;
                            // The final digit is taken from the match, so "B/2" becomes "2". An
                            // empty match also gives an empty string.
                            outputType = Regex.Match(outputType, "\\d$").Value;
                            break;
                        }
                    }
                }

                return outputType;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The exe button stores type "0" and the file button below stores type "1". These are the
        /// same codes that SetOutputType maps back to the buttons.
        /// </summary>
        private void rdoOutExe_Click(object sender, EventArgs e)
        {
            if (tclEncryption.SelectedTab != null)
            {
                UpdateOutputType(tclEncryption.SelectedTab.Text, "0");
            }
        }

        private void rdoOutFile_Click(object sender, EventArgs e)
        {
            if (tclEncryption.SelectedTab != null)
            {
                UpdateOutputType(tclEncryption.SelectedTab.Text, "1");
            }
        }

        /// <summary>
        /// Changes only the type digit of the given category in the current user's line. The other
        /// entries and the lines of other users are written back unchanged.
        /// </summary>
        private void UpdateOutputType(string category, string outputType)
        {
            string cateSequence = null;
            string user = null;
            string[] splt = null;
            try
            {
                user = singleUserXmlDoc.DocumentElement.Attributes.GetNamedItem("USER_NAME").Value.Trim();
                cateSequence = ReadRegisterKey("CATEGORY_SEQUENCE");
                if (!string.IsNullOrEmpty(cateSequence))
                {
                    splt = Regex.Split(cateSequence, Environment.NewLine);
                    for (int i = 0; i < splt.Length; i++)
                    {
                        if (Regex.IsMatch(splt[i], "\\t" + Regex.Escape(user) + "$"))
                        {
                            // "${1}" is used in place of "$1" so that the group reference is not
                            // merged with the digit that follows. For example, "$10" would mean
                            // group 10.
                            splt[i] = Regex.Replace(splt[i], "(?<![^\\t])(" + Regex.Escape(category) + "/)(\\d)\\b", "${1}" + outputType);
                            break;
                        }
                    }
                }

                // An empty or missing value leaves splt null. string.Join then throws, the catch
                // absorbs it, and nothing is written.
                cateSequence = string.Join(Environment.NewLine, splt);

                WriteRegisterKey("CATEGORY_SEQUENCE", cateSequence);
            }
            catch (Exception)
            {
            }
        }
        #endregion
		
		#region ExecuteKey
		/// <summary>
		/// Copies the four exe key fields from the first node in allNodes with the same Category
		/// and ItemName. When allNodes is null or no node matches, ni is left unchanged.
		/// </summary>
		private void SetExeUserKey(ref NodeInfo ni)
		{
			NodeInfo node=null;
			if(allNodes!=null)
			{
				for(int i=0;i < allNodes.Count;i++)
				{
					node=(NodeInfo)allNodes[i];
					if(ni.Category.Equals(node.Category)&& ni.ItemName.Equals(node.ItemName))
					{
						ni.ExeEncryptionKey=node.ExeEncryptionKey;
						ni.EncrypedExeFileId=node.EncrypedExeFileId;
						ni.EncryptionKeyType=node.EncryptionKeyType;
						ni.EncrypedExeFileIdValue=node.EncrypedExeFileIdValue;
						break;
					}
				}
			}
		}
		#endregion
		
		#region ValidPeriod
        /// <summary>
        /// Builds one text block per user: a blank line, a user label with the name, and a category
        /// label with BuildCateNames of the categories that have no VALID_PERIOD. Every user gets a
        /// block, but the method returns null unless at least one category in the whole document
        /// lacks the period. A null document also returns null.
        /// </summary>
        private string GetCatesWithoutValidPeriod01(XmlDocument userDoc)
		{
            string validPeriod = null;
            string cateNames = string.Empty;
            ArrayList arrCates = null;
            bool hasNoPeriod = false;

            if (userDoc == null)
            {
                return null;
            }

           
            arrCates = new ArrayList();
            XmlNode root = userDoc.DocumentElement;
            XmlNodeList userNodes = root.ChildNodes;
            foreach (XmlNode userNode in userNodes)
            {
                cateNames = cateNames + Environment.NewLine + "ユーザ：" + GetPropertyValue(userNode, "USER_NAME") + Environment.NewLine;
                arrCates.Clear();
                XmlNodeList categoryNodes = userNode.ChildNodes;

                foreach (XmlNode cateNode in categoryNodes)
                {
                    validPeriod = GetPropertyValue(cateNode, "VALID_PERIOD");
                    if (validPeriod == null)
                    {
                        arrCates.Add(GetPropertyValue(cateNode, "CATEGORY_NAME"));
                        hasNoPeriod = true;
                    }
                }
                cateNames = cateNames + "カテゴリ：" + BuildCateNames(arrCates);
            }
            // hasNoPeriod is never reset between users, so a single category without a period
            // anywhere is enough to return the full text.
            if (!hasNoPeriod)
            {
                return null;
            }
            return cateNames;
		}

        /// <summary>
        /// Reads a document with categories directly under the root, and returns BuildCateNames of
        /// those without VALID_PERIOD even when that list is empty. Only a null document returns
        /// null.
        /// </summary>
        private string GetCatesWithoutValidPeriod02(XmlDocument newDoc)
        {
            string validPeriod = null;
            ArrayList cateNameArray = null;

            if (newDoc == null)
            {
                return null;
            }

            cateNameArray = new ArrayList();
            XmlNode root = newDoc.DocumentElement;
            XmlNodeList categoryNodes = root.ChildNodes;

            foreach (XmlNode cateNode in categoryNodes)
            {
                validPeriod = GetPropertyValue(cateNode, "VALID_PERIOD");
                if (validPeriod == null)
                {
                    cateNameArray.Add(GetPropertyValue(cateNode, "CATEGORY_NAME"));
                }
            }

            return BuildCateNames(cateNameArray);
        }
		#endregion

		#region Tray Icon
        /// <summary>
        /// Disposes any existing icon before creating a new one, so only one tray icon is shown.
        /// Icon(Type, string) loads "App.ico" as a resource in the namespace of the form's type.
        /// WndProc calls this method again on WM_RENEW_TRAYICON.
        /// </summary>
        private void Application2Tray()
		{
			try
			{
				if(notifyIcon!=null)
				{
					notifyIcon.Dispose();
					notifyIcon=null;
				}
				notifyIcon=new NotifyIcon();
				
                notifyIcon.Visible=true;
                notifyIcon.Icon=new Icon(GetType(),"App.ico");
				notifyIcon.ContextMenuStrip=trayMenu;

                notifyIcon.Text = Constants.FORM_TITLE;
                notifyIcon.DoubleClick+=new EventHandler(notifyIcon_DoubleClick);
				
                // The current window handle is stored as a decimal string. Every restore path
                // writes it again, so MAINFORM_HANDLE follows the handle that the form currently
                // has.
                WriteRegisterKey("MAINFORM_HANDLE", Convert.ToString((int)(this.Handle)));
			}
			catch(Exception)
			{
			}
		}

        /// <summary>
        /// Restores the window in the same steps as RestoreFromTray, but without its catch.
        /// </summary>
        private void notifyIcon_DoubleClick(object sender, EventArgs e)
		{
			this.Visible=true;
			this.ShowInTaskbar=true;
            WriteRegisterKey("MAINFORM_HANDLE", Convert.ToString((int)(this.Handle)));
			this.WindowState=System.Windows.Forms.FormWindowState.Normal;
		}
		
		private void trayMenuItem1_Click(object sender, EventArgs e)
        {
            RestoreFromTray();
		}

        private void RestoreFromTray()
        {
            try
            {
                this.Visible = true;
                this.ShowInTaskbar = true;
                WriteRegisterKey("MAINFORM_HANDLE", Convert.ToString((int)(this.Handle)));
                this.WindowState = System.Windows.Forms.FormWindowState.Normal;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The icon is hidden before the form closes so that it does not stay in the tray after
        /// Application.Exit.
        /// </summary>
        private void trayMenuItem2_Click(object sender, EventArgs e)
		{
			notifyIcon.Visible=false;
			this.Close();
			this.Dispose();
			Application.Exit();
		}
		
		/// <summary>
		/// Minimizing only makes the tray icon visible. ShowInTaskbar is not changed here.
		/// </summary>
		private void MainForm_SizeChanged(object sender,System.EventArgs e)
		{
			if(this.WindowState==FormWindowState.Minimized)
			{
				notifyIcon.Visible=true;
			}
		}
		#endregion

		#region message
		/// <summary>
		/// Custom message ids are compared one by one and each handler runs. Every message except a
		/// system-menu close, including the custom ones, is passed on to base.WndProc. A close
		/// command with SC_CLOSE hides the form and shows the tray icon, and is not passed on, so
		/// the window is not destroyed.
		/// </summary>
		protected override void WndProc(ref Message message)        
		{
			if (message.Msg == WM_CRYPTION_MSG)
			{                
	           // The parameters travel through the registry rather than through the message
	           // itself.
	           cmdLineParas = ReadRegisterKey("CMD_LINE_PARAMETERS");
               // The value is deleted before processing, so a repeated message finds nothing and
               // does not encrypt or decrypt the same parameters twice.
               DeleteRegisterKey("CMD_LINE_PARAMETERS");
               if (!string.IsNullOrEmpty(cmdLineParas))
               {
                   CmdLineEncryptOrDecrypt();
               }
			}
			if(message.Msg==WM_RENEW_TRAYICON)
			{
				Application2Tray();
			}
            if(message.Msg==WM_SHOW_MAINFORM)
            {
				RestoreFromTray();
			}
            // Only an exact SC_CLOSE in WParam is caught. Other system commands, such as minimize,
            // reach the base handler.
            if (message.Msg == WM_SYSCOMMAND && (int) message.WParam == SC_CLOSE) 
			{      
				this.Hide();
				notifyIcon.Visible=true;
			}
			else
			{
				base.WndProc(ref message);
			}
		}
		#endregion

		#region Add Property
		/// <summary>
		/// Sets the LOCAL attribute to "TRUE" on each direct child of the root. NeedCansa reads
		/// this attribute from the root of singleUserXmlDoc. A null document, or a root with no
		/// children, is left unchanged.
		/// </summary>
		private void AddLocalProperty(XmlDocument xmlDoc)
		{
			try
			{
				if(xmlDoc==null)
				{
					return;
				}
				XmlNode xmlNode=xmlDoc.DocumentElement;
				XmlElement element;
				if(xmlNode.HasChildNodes)
				{
					XmlNodeList nodeList = xmlNode.ChildNodes;
					foreach(XmlNode node in nodeList)
					{
						// A child that is not an element, such as a comment, makes this cast
						// throw. The catch then stops marking the remaining children.
						element=(XmlElement)node;
						element.SetAttribute(Constants.LOCAL,"TRUE");
					}
				}
			}
			catch(Exception)
			{
				
			}
		}
		#endregion
		
		#region Cansa
		/// <summary>
		/// Checked in order: the audit status on the root of allUsersXmlDoc must be "ON" in any
		/// case, otherwise false. An EXE or ZIP output type gives true, and so does an added
		/// category. Otherwise the result is true only when the user root has LOCAL exactly equal
		/// to "TRUE", as set by AddLocalProperty.
		/// </summary>
		private bool NeedCansa(string category)
		{
			string kansaFlg=null;
			string local=null;
			kansaFlg=GetPropertyValue(allUsersXmlDoc.DocumentElement,Constants.KANSA_STATUS);
			if(kansaFlg==null||!"ON".Equals(kansaFlg.ToUpper()))
			{
				return false;
			}
			// conData.OutputType is uppercased, so its casing does not matter here. A null value
			// would throw out of this method.
			if("EXE".Equals(conData.OutputType.ToUpper())||"ZIP".Equals(conData.OutputType.ToUpper()))
			{
				return true;
			}
			if(IsAddedCategory(category))
			{
				return true;
			}
			
			local=GetPropertyValue(singleUserXmlDoc.DocumentElement,Constants.LOCAL);
			if(local==null||!"TRUE".Equals(local))
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// The Set button is enabled exactly when the trimmed text is non-empty.
		/// </summary>
		private void cboCansaUrl_TextChanged(object sender, System.EventArgs e)
		{
			if(this.cboCansaUrl.Text.Trim().Length>0 && !this.btnSet.Enabled)
			{
				this.btnSet.Enabled=true;
			}
			if(this.cboCansaUrl.Text.Trim().Length==0)
			{
				this.btnSet.Enabled=false;
			}
		}

        /// <summary>
        /// Empty text shows a message with the "e" icon type and returns without saving. Otherwise
        /// the text is merged into the KANSA_URL list, saved, and shown again in the combo box.
        /// </summary>
        private void btnSet_Click(object sender, System.EventArgs e)
        {
            CTMessageBox2 dialog = null;
            try
            {
                if (string.Empty.Equals(cboCansaUrl.Text.Trim()))
                {
                    dialog = new CTMessageBox2();
                    dialog.Show("Dordavik Encryption", "監査用URLの保存処理が完了しました。", 1, "e");
                    return;
                }

                ArrayList cansas = ReadURLs("KANSA_URL");
                UpdateURLs(ref cansas, this.cboCansaUrl.Text, "KANSA_URL");
                SetUrls(cansas, this.cboCansaUrl);

                dialog = new CTMessageBox2();
                dialog.Show("Dordavik Encryption", "監査用URLの保存処理が完了しました。", 1, "i");
            }
            catch (Exception)
            {
                dialog = new CTMessageBox2();
                dialog.Show("Dordavik Encryption", "監査用URLの保存処理が失敗しました。", 1, "e");
            }
        }		

		/// <summary>
		/// Returns "OK" when the server reports success, and Constants.CANCEL when the user cancels
		/// the credential prompt. In every other case it returns a message text: no URL, no
		/// connection, the server's error text, or a general failure.
		/// </summary>
		private string SaveKansaFileInfos(string flg, string pwd, ArrayList list)
		{
			HttpWebRequest rq=null;
			HttpWebResponse rs=null;
			string kansaUrl=null;
			string uid=null;
			string password=null;
			NetworkCredential nwc=null;
			Hashtable ht=null;
			Stream sw=null;
			string[] user=null;
			byte[] sendData = null;
			string userName=null;
			try
			{
				// The same TripleDES key encrypts the password placed in the body and the
				// credentials stored under KANSA_USER and KANSA_PWD.
				CryptionData cryptionData = new CryptionData(CryptionData.ServiceProviderEnum.TripleDES, Constants.XML_CRYPTION_KEY);
	            
				// Only the first stored audit URL is used. A missing, empty or blank first entry
				// returns the URL prompt message before anything is sent.
				ArrayList kansas = ReadURLs("KANSA_URL");
	            if(kansas==null||kansas.Count==0||kansas[0]==null||string.Empty.Equals(kansas[0].ToString().Trim()))
				{
					return "監査用URLを設定してください。";
				}
				kansaUrl=kansas[0].ToString();
			    userName=singleUserXmlDoc.DocumentElement.Attributes.GetNamedItem("USER_NAME").Value.Trim();
				
				//Send Kansa HistoryInfo
				ht=new Hashtable();
                ht.Add(Constants.FLAG, flg);
                ht.Add(Constants.KANSA_ENCRYPTION_KEY, cryptionData.EncryptText(pwd));
				ht.Add(Constants.FILE_INFO, GetFileInfo(list,userName));
	            
				
				// The body is serialized once, and the same bytes are written to every new
				// request, because each HttpWebRequest needs its own body.
				sendData = SerializeHashtable(ht);
				rq=(HttpWebRequest)WebRequest.Create(kansaUrl.Trim());
				rq.Timeout=60000;//1 minutes
				rq.Method="POST";
	            
	            // Failing to open the request stream is the only connection failure caught here.
	            // It returns the connection message and does not fall through to the general
	            // failure message.
	            try
	            {
					sw=rq.GetRequestStream();
	            }
	            catch(Exception)
	            {
					return "監査用サーバに接続できません。";
	            }
	            if(sendData!=null)
	            {
					sw.Write(sendData,0,sendData.Length);
	            }
				
				sw.Close();
	            //Send Request
	            rs=GetWebResponse(rq, System.Net.CredentialCache.DefaultCredentials);

	            if(rs==null)
	            {
					return "監査用サーバに接続できません。";
	            }
				// The first retry uses KANSA_USER and KANSA_PWD. If either is missing, the new
				// request is never sent and rs keeps the first non-OK response, so the prompt loop
				// below starts.
				if(!"OK".Equals(rs.StatusCode.ToString().ToUpper()))
				{
					rq=(HttpWebRequest)WebRequest.Create(kansaUrl.Trim());
					rq.Timeout=60000;//1 minutes
					rq.Method="POST";
					
					sw=rq.GetRequestStream();
		            if(sendData!=null)
		            {
						sw.Write(sendData,0,sendData.Length);
		            }
						
					sw.Close();
					
					//Create Credential
					uid=ReadRegisterKey("KANSA_USER");
					password=ReadRegisterKey("KANSA_PWD");
					// Both stored values must be present, and each is decrypted before the
					// credential is built.
					if(uid!=null && password!=null)
					{
						nwc=new NetworkCredential(cryptionData.DecryptText(uid), cryptionData.DecryptText(password));
						rs.Close();
						//Send Request
						rs=GetWebResponse(rq, nwc.GetCredential(new Uri(kansaUrl), string.Empty));
					}
				}
				
				// Each pass asks the user for credentials, posts a fresh request with them, and
				// stores them encrypted. The loop ends only on an OK status or a cancel.
				while(!"OK".Equals(rs.StatusCode.ToString().ToUpper()))
				{
					AuthorizationForm actFrm = new AuthorizationForm();
					user = actFrm.GetUserInfo();
					
					// A null result, or an array that does not hold exactly two values, is treated
					// as a cancel.
					if(user==null||user.Length!=2)
					{
						rs.Close();
						return Constants.CANCEL;
					}
					
					//Authentication Fail
					rq=(HttpWebRequest)WebRequest.Create(kansaUrl.Trim());
					rq.Timeout=60000;//1 minutes
					rq.Method="POST";
					
					sw=rq.GetRequestStream();
		            if(sendData!=null)
		            {
						sw.Write(sendData,0,sendData.Length);
		            }
						
					sw.Close();
					
					uid=user[0];
					password=user[1];
					if(uid!=null && password!=null)
					{
						nwc=new NetworkCredential(uid, password);
						rs.Close();
						rs=GetWebResponse(rq, nwc.GetCredential(new Uri(kansaUrl), string.Empty));
					}
					// The entered pair is stored after every attempt, even when the server rejects
					// it, so the last pair the user typed becomes the stored one.
					WriteRegisterKey("KANSA_USER",cryptionData.EncryptText(uid));
					WriteRegisterKey("KANSA_PWD",cryptionData.EncryptText(password));
				}
				
				// The response stream reuses the sw variable. If the stream is null, ht still
				// holds the request table, so the response flag check below most likely fails and
				// the general failure message is returned.
				using(sw=rs.GetResponseStream())
				{
					if(sw!=null)
					{
						sendData=ReadFully(sw);
						ht=DeserializeHashtable(sendData);
					}
					
					rs.Close();
					// Success requires the response flag to equal the success flag. Any other flag
					// value returns the server's error message text. A response without the flag
					// falls through to the general failure message.
					if (ht.Contains(Constants.TOCLIENT_RESPONSE_FLAG))
                    {
                        if (Constants.TOCLIENT_SUCCESS_FLAG.Equals(ht[Constants.TOCLIENT_RESPONSE_FLAG]))
                        {
							return "OK";
						}
						return ht[Constants.TOCLIENT_ERROR_MESSAGE].ToString();
					}
                }
				return "暗号ファイル情報の保存処理が失敗しました。";
			}
			catch(Exception)
			{
				return "暗号ファイル情報の保存処理が失敗しました。";
			}
		}
		
		/// <summary>
		/// Reads in 32 KB blocks until Read returns zero or less, and returns every byte read. An
		/// empty stream gives an empty array. The stream is left open for the caller to close.
		/// </summary>
		public byte[] ReadFully(Stream stream)
        {
            byte[] buffer = new byte[32768];
			int read;
			byte[] ret;
			using( MemoryStream ms = new MemoryStream())
			{
		        while (true)
		        {
		            read = stream.Read(buffer, 0, buffer.Length);
		            // A return of 0 marks the end of the stream. A negative value is treated the
		            // same way, so the loop cannot run forever.
		            if (read <= 0)
		            {
						ret = ms.ToArray();
						break;
					}
					ms.Write(buffer, 0, read);
				}
			}
			return ret;
		}
		#endregion
	}
}
