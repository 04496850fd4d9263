/*
 * Saves and restores the main window's settings through registry keys, and handles user sign-in
 * and the import of user-information files. MainForm_Closing writes folders, tab and option
 * choices, and a clamped size and position. SetDefaultValues reads the same keys at startup and
 * falls back to a default for each key that is missing. The parameterized AuthenticateUser checks
 * a stored, encrypted record of user ID plus machine code against a user table, and it shows the
 * login form when the record is missing or does not match. btnChangeUser_Click and
 * btnImportUserInfo_Click rebuild the user's XML documents or merge an imported file into registry
 * data; a successful import ends the process. User records and imported data are kept in the
 * registry encrypted with TripleDES through CryptionData, all using the one key constant.
 */
namespace CryptionTool
{
    using Ionic.Zip;
    using Microsoft.Win32;
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Management;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml;

    public partial class MainForm : Form
    {
        /// <summary>
        /// Writes the UI state to the registry keys that SetDefaultValues reads back. Any exception
        /// is swallowed, so a failed registry write never stops the form from closing.
        /// </summary>
        private void MainForm_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // txtDefaultEnPath holds the default encryption folder and txtPath the default
                // decryption folder, and each goes under its own key.
                WriteRegisterKey("DEFAULT_ENCRYPTION_PATH", this.txtDefaultEnPath.Text);
                WriteRegisterKey("DEFAULT_DECRYPTION_PATH", this.txtPath.Text);
                // The tab caption is stored rather than its index, and SetDefaultValues matches it
                // by caption. A tab with an empty caption is saved as null.
                if (!this.tabControl1.SelectedTab.Text.Equals(string.Empty))
                {
                    WriteRegisterKey("OPERATION_TYPE", this.tabControl1.SelectedTab.Text);
                }
                else
                {
                    WriteRegisterKey("OPERATION_TYPE", null);
                }
                // SetDefaultValues treats each of these flags as set only when its lower-cased
                // text equals "true"; any other value selects the opposite option.
                WriteRegisterKey("RDO_ENCRYPT_SAME_PATH", this.rdoEnSamePath.Checked);
                WriteRegisterKey("RDO_ENCRYPT_DELETE", this.rdoEnDelete.Checked);
                WriteRegisterKey("RDO_DECRYPT_SAME_PATH", this.rdoSamePath.Checked);
                WriteRegisterKey("RDO_DECRYPT_DELETE", this.rdoDelete.Checked);
                WriteRegisterKey("RDO_EACH_ENCRYPTION", this.rdoEachCryption.Checked);
                WriteRegisterKey("CHK_PACK", this.chkPack.Checked);
                // The saved size never goes below 288 by 368. For example, a window 200 wide and
                // 500 high is saved as 288 by 500.
                int width = this.Width;
                int height = this.Height;
                if (width < 0x120)
                {
                    width = 0x120;
                }
                if (height < 0x170)
                {
                    height = 0x170;
                }
                WriteRegisterKey("FORM_WIDTH", width.ToString());
                WriteRegisterKey("FORM_HEIGHT", height.ToString());
                // Only negative coordinates are replaced, using the position that centres a 288 by
                // 368 window on the primary working area. With a working area 1920 wide, x becomes
                // (1920 - 288) / 2 = 816. Coordinates past the right or bottom edge are kept as
                // they are.
                int x = base.Location.X;
                int y = base.Location.Y;
                if (x < 0)
                {
                    Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
                    x = (workingArea.Width - 0x120) / 2;
                }
                if (y < 0)
                {
                    y = (Screen.PrimaryScreen.WorkingArea.Height - 0x170) / 2;
                }
                WriteRegisterKey("FORM_LOCATION_X", x.ToString());
                WriteRegisterKey("FORM_LOCATION_Y", y.ToString());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Refreshes the output-folder box for the tab being shown: index 0 is encryption and index
        /// 1 is decryption. When the same-path radio is checked, the box shows that radio's own
        /// caption. Otherwise it shows the trimmed default folder, and conData's saved path
        /// replaces it when that path is non-empty.
        /// </summary>
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.tabControl1.SelectedIndex == 0)
            {
                if (this.rdoEnSamePath.Checked)
                {
                    this.txtEncFileName.Text = this.rdoEnSamePath.Text;
                }
                else
                {
                    this.txtEncFileName.Text = this.txtDefaultEnPath.Text.Trim();
                    if (!string.IsNullOrEmpty(this.conData.EncSavePath))
                    {
                        this.txtEncFileName.Text = this.conData.EncSavePath;
                    }
                }
            }
            else if (this.tabControl1.SelectedIndex == 1)
            {
                if (this.rdoSamePath.Checked)
                {
                    this.txtDecFileName.Text = this.rdoSamePath.Text;
                }
                else
                {
                    this.txtDecFileName.Text = this.txtPath.Text.Trim();
                    if (!string.IsNullOrEmpty(this.conData.DecSavePath))
                    {
                        this.txtDecFileName.Text = this.conData.DecSavePath;
                    }
                }
            }
            // Gives the selected category page the focus. The count check avoids indexing into an
            // empty tab collection.
            if (this.tclEncryption.TabPages.Count > 0)
            {
                this.tclEncryption.TabPages[this.tclEncryption.SelectedIndex].Focus();
            }
        }

        /// <summary>
        /// Copies saved settings from the registry into the controls, and each key falls back to a
        /// default when it is absent. The operation tab is chosen before the output boxes are
        /// filled, because that step reads tabControl1.SelectedIndex. Any exception is swallowed
        /// and stops the rest of the restore, so later controls keep their designer values.
        /// </summary>
        private void SetDefaultValues()
        {
            string encPath = null;
            string decPath = null;
            string operationType = null;
            string currentCategory = null;
            string strOutputType = null;
            string enSamePath = null;
            string enDelete = null;
            string decSamePath = null;
            string decDelete = null;
            string formWidth = null;
            string formHeight = null;
            string eachEncryption = null;
            string pack = null;
            string algorithm = null;
            string formatType = null;
            try
            {
                // These anchors make the text boxes stretch and keep the buttons pinned to the
                // right edge when the form is resized.
                this.txtUser.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                this.txtPasswd.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                this.btnSelUserInfoFile.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                this.btnImportUserInfo.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                this.btnChangeUser.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                this.btnUpdate.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                this.cboUrl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                this.btnSelNewCaFile.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                this.btnAdd.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                encPath = ReadRegisterKey("DEFAULT_ENCRYPTION_PATH");
                decPath = ReadRegisterKey("DEFAULT_DECRYPTION_PATH");
                // A missing or empty saved folder falls back to the user's Personal (Documents)
                // folder; the decryption folder below does the same.
                if ((encPath != null) && !encPath.Equals(""))
                {
                    this.txtDefaultEnPath.Text = encPath;
                }
                else
                {
                    this.txtDefaultEnPath.Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
                if ((decPath != null) && !decPath.Equals(""))
                {
                    this.txtPath.Text = decPath;
                }
                else
                {
                    this.txtPath.Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
                operationType = ReadRegisterKey("OPERATION_TYPE");
                // The user name comes from the USER_NAME attribute on the root of
                // singleUserXmlDoc. If that attribute is missing, the exception goes to the catch
                // and the remaining restore is skipped.
                string userName = singleUserXmlDoc.DocumentElement.Attributes.GetNamedItem("USER_NAME").Value.Trim();
                currentCategory = GetCurrentCategory(userName);
                if ((currentCategory != null) && !currentCategory.Equals(string.Empty))
                {
                    int num;
                    // Looks for the category tab whose caption equals the saved category. The
                    // Selected handler is detached while the tab is switched, so restoring the
                    // selection does not run tclEncryption_Selected, and it is reattached
                    // afterwards.
                    for (num = 0; num < this.tclEncryption.TabPages.Count; num++)
                    {
                        if (this.tclEncryption.TabPages[num].Text.Equals(currentCategory))
                        {
                            this.tclEncryption.Selected -= new TabControlEventHandler(this.tclEncryption_Selected);
                            this.tclEncryption.SelectedTab = this.tclEncryption.TabPages[num];
                            this.tclEncryption.Selected += new TabControlEventHandler(this.tclEncryption_Selected);
                            break;
                        }
                    }
                    // When the loop ends without a match, num equals the page count. The first tab
                    // is then selected and UpdateCategoryName is called, which is also what
                    // happens when no category is saved.
                    if (num == this.tclEncryption.TabPages.Count)
                    {
                        this.tclEncryption.SelectedIndex = 0;
                        this.UpdateCategoryName();
                    }
                }
                else
                {
                    this.UpdateCategoryName();
                }
                // The saved operation type is matched against the tab captions written on close.
                // If nothing matches, the current tab stays selected.
                if (operationType != null)
                {
                    for (int i = 0; i < this.tabControl1.TabPages.Count; i++)
                    {
                        if (this.tabControl1.TabPages[i].Text.Equals(operationType))
                        {
                            this.tabControl1.SelectedTab = this.tabControl1.TabPages[i];
                            break;
                        }
                    }
                }
                // With no saved category, rdoOutHcf is checked. Otherwise the output type saved
                // for this user and category is applied through SetOutputType.
                if (currentCategory == null)
                {
                    this.rdoOutHcf.Checked = true;
                }
                else
                {
                    strOutputType = GetOutputType(userName, currentCategory);
                    this.SetOutputType(strOutputType);
                }
                // For each radio pair, a case-insensitive "true" checks the first button. Anything
                // else, including a missing key, checks its partner, so one button of each pair
                // always ends up checked.
                enSamePath = ReadRegisterKey("RDO_ENCRYPT_SAME_PATH");
                if ((enSamePath != null) && enSamePath.ToLower().Equals("true"))
                {
                    this.rdoEnSamePath.Checked = true;
                }
                else
                {
                    this.rdoEnModifyPath.Checked = true;
                }
                enDelete = ReadRegisterKey("RDO_ENCRYPT_DELETE");
                if ((enDelete != null) && enDelete.ToLower().Equals("true"))
                {
                    this.rdoEnDelete.Checked = true;
                }
                else
                {
                    this.rdoEnRemain.Checked = true;
                }
                decSamePath = ReadRegisterKey("RDO_DECRYPT_SAME_PATH");
                if ((decSamePath != null) && decSamePath.ToLower().Equals("true"))
                {
                    this.rdoSamePath.Checked = true;
                }
                else
                {
                    this.rdoModifyPath.Checked = true;
                }
                decDelete = ReadRegisterKey("RDO_DECRYPT_DELETE");
                if ((decDelete != null) && decDelete.ToLower().Equals("true"))
                {
                    this.rdoDelete.Checked = true;
                }
                else
                {
                    this.rdoNotDelete.Checked = true;
                }
                // Fills the output box the same way tabControl1_SelectedIndexChanged does, but
                // without trimming the default folder.
                if (this.tabControl1.SelectedIndex == 0)
                {
                    if (this.rdoEnSamePath.Checked)
                    {
                        this.txtEncFileName.Text = this.rdoEnSamePath.Text;
                    }
                    else
                    {
                        this.txtEncFileName.Text = this.txtDefaultEnPath.Text;
                        if (!string.IsNullOrEmpty(this.conData.EncSavePath))
                        {
                            this.txtEncFileName.Text = this.conData.EncSavePath;
                        }
                    }
                }
                else if (this.tabControl1.SelectedIndex == 1)
                {
                    if (this.rdoSamePath.Checked)
                    {
                        this.txtDecFileName.Text = this.rdoSamePath.Text;
                    }
                    else
                    {
                        this.txtDecFileName.Text = this.txtPath.Text;
                        if (!string.IsNullOrEmpty(this.conData.DecSavePath))
                        {
                            this.txtDecFileName.Text = this.conData.DecSavePath;
                        }
                    }
                }
                // int.Parse throws on non-numeric text. Through the catch, that skips every
                // setting after this point.
                formWidth = ReadRegisterKey("FORM_WIDTH");
                formHeight = ReadRegisterKey("FORM_HEIGHT");
                if ((formWidth != null) && !formWidth.Trim().Equals(string.Empty))
                {
                    base.Width = int.Parse(formWidth);
                }
                if ((formHeight != null) && !formHeight.Trim().Equals(string.Empty))
                {
                    base.Height = int.Parse(formHeight);
                }
                eachEncryption = ReadRegisterKey("RDO_EACH_ENCRYPTION");
                if ((eachEncryption != null) && eachEncryption.ToLower().Equals("true"))
                {
                    this.rdoEachCryption.Checked = true;
                }
                else
                {
                    this.rdoOneCryption.Checked = true;
                }
                pack = ReadRegisterKey("CHK_PACK");
                if ((pack != null) && pack.ToLower().Equals("true"))
                {
                    this.chkPack.Checked = true;
                }
                else
                {
                    this.chkPack.Checked = false;
                }
                // The algorithm is stored as the combo's display text and mapped back through
                // GetAlgorithm. The combo order is Rijndael 0, TripleDES 1, RC2 2 and DES 3. A
                // missing key selects TripleDES, and text that maps to none of the four leaves the
                // selection unchanged.
                algorithm = ReadRegisterKey("CRYPTION_ALGORITHM");
                if (algorithm != null)
                {
                    if (this.GetAlgorithm(algorithm) == CryptionData.ServiceProviderEnum.DES)
                    {
                        this.cboSelAlgorithm.SelectedIndex = 3;
                    }
                    else if (this.GetAlgorithm(algorithm) == CryptionData.ServiceProviderEnum.RC2)
                    {
                        this.cboSelAlgorithm.SelectedIndex = 2;
                    }
                    else if (this.GetAlgorithm(algorithm) == CryptionData.ServiceProviderEnum.TripleDES)
                    {
                        this.cboSelAlgorithm.SelectedIndex = 1;
                    }
                    else if (this.GetAlgorithm(algorithm) == CryptionData.ServiceProviderEnum.Rijndael)
                    {
                        this.cboSelAlgorithm.SelectedIndex = 0;
                    }
                }
                else
                {
                    this.cboSelAlgorithm.SelectedIndex = 1;
                }
                this.cboSelAlgorithm.SelectedText = " ";
                // A saved format is used only when it is one of cboFormat's items; otherwise the
                // first item is selected.
                formatType = ReadRegisterKey("CONVERT_TYPE");
                if (!string.IsNullOrEmpty(formatType))
                {
                    if (this.cboFormat.Items.Contains(formatType))
                    {
                        this.cboFormat.Text = formatType;
                    }
                    else
                    {
                        this.cboFormat.SelectedIndex = 0;
                    }
                }
                else
                {
                    this.cboFormat.SelectedIndex = 0;
                }
                this.cboFormat.SelectedText = " ";
                this.btnChangeUser.Enabled = false;
                // The location is restored only when both coordinates are saved. A non-numeric
                // coordinate throws and ends the restore.
                string locationX = ReadRegisterKey("FORM_LOCATION_X");
                string locationY = ReadRegisterKey("FORM_LOCATION_Y");
                if ((locationX != null) && (locationY != null))
                {
                    base.Location = new Point(int.Parse(locationX), int.Parse(locationY));
                }
                // Fills the two URL combo boxes from their separate history keys.
                ArrayList registerKeyValues = ReadURLs("HISTORY_URL");
                this.SetUrls(registerKeyValues, this.cboUrl);
                registerKeyValues = ReadURLs("KANSA_URL");
                this.SetUrls(registerKeyValues, this.cboCansaUrl);
                // The key-file date needs both keys to exist, or both labels stay hidden. A flag
                // of "1", which the import writes, shows the first label; any other flag shows the
                // second.
                string keyFileDateFlg = ReadRegisterKey("KEY_FILE_DATE_FLG");
                string keyFileDate = ReadRegisterKey("KEY_FILE_DATE");
                if ((keyFileDateFlg != null) && (keyFileDate != null))
                {
                    if (keyFileDateFlg.Equals("1"))
                    {
                        this.labKeyFileDate1.Text = "暗号キーファイル日時： " + keyFileDate;
                        this.labKeyFileDate1.Visible = true;
                        this.labKeyFileDate2.Visible = false;
                    }
                    else
                    {
                        this.labKeyFileDate2.Text = "暗号キーファイル日時： " + keyFileDate;
                        this.labKeyFileDate2.Visible = true;
                        this.labKeyFileDate1.Visible = false;
                    }
                }
                else
                {
                    this.labKeyFileDate1.Visible = false;
                    this.labKeyFileDate2.Visible = false;
                }
                // label8 shows the last query time only when that key exists.
                string lastUpdateTime = ReadRegisterKey("LAST_UPDATE_TIME");
                if (lastUpdateTime != null)
                {
                    this.label8.Visible = true;
                    this.label8.Text = "最終問合せ日時： " + lastUpdateTime;
                }
                else
                {
                    this.label8.Visible = false;
                }
                // The auto-update box is cleared only when the flag is missing or exactly "0"; any
                // other text checks it.
                string autoUpdateFlg = ReadRegisterKey("AUTO_UPDATE_FLG");
                if ((autoUpdateFlg == null) || "0".Equals(autoUpdateFlg))
                {
                    this.chkAutoUpdateState.Checked = false;
                }
                else
                {
                    this.chkAutoUpdateState.Checked = true;
                }
                // The delete button for the update UID is enabled only when UPDATE_UID is stored.
                string updateUid = ReadRegisterKey("UPDATE_UID");
                if (updateUid == null)
                {
                    this.btnDelAuthUid.Enabled = false;
                }
                else
                {
                    this.btnDelAuthUid.Enabled = true;
                }
                // Shows the executing assembly's version and places the label 16 pixels inside the
                // form's right edge, using the width restored above.
                this.labVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
                this.labVersion.Left = this.Width - this.labVersion.Width - 0x10;
                this.ChangeAddCateControlProperty();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets the add-category controls for the current user. The names guest and system,
        /// compared case-insensitively, cannot add categories. Any other user gets the path box and
        /// browse button, and Add is enabled only when the path box is non-blank after trimming.
        /// </summary>
        private void ChangeAddCateControlProperty()
        {
            string userName = singleUserXmlDoc.DocumentElement.Attributes.GetNamedItem("USER_NAME").Value.Trim();
            if ("guest".Equals(userName.ToLower()) || "system".Equals(userName.ToLower()))
            {
                this.txtNewCaFile.Enabled = false;
                this.btnSelNewCaFile.Enabled = false;
                this.btnAdd.Enabled = false;
            }
            else
            {
                this.txtNewCaFile.Enabled = true;
                this.btnSelNewCaFile.Enabled = true;
                if (this.txtNewCaFile.Text.Trim().Length > 0)
                {
                    this.btnAdd.Enabled = true;
                }
                else
                {
                    this.btnAdd.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Returns the signed-in user ID, or null. users maps IDs to passwords. The decrypted
        /// USER_KEYNAME record holds the ID on its first line followed by machineCode. A record
        /// that differs from that is deleted and triggers a login prompt, and so does an unknown
        /// ID. If the ID is still unknown after a prompt, the method sets wrongFlg. The password is
        /// checked only when a prompt supplied one. On success, the record and the register time
        /// are written back.
        /// </summary>
        private string AuthenticateUser(Hashtable users, ref bool wrongFlg)
        {
            string str = null;
            string str2 = null;
            // userID and passwd are fields shared with the parameterless overload, which fills
            // them from the login form. They are cleared here so values from an earlier call are
            // not reused.
            userID = null;
            passwd = null;
            string str3 = null;
            CryptionData data = null;
            DateTime time;
            DateTime time2;
            bool flag = false;
            try
            {
                // The same TripleDES key decrypts both stored values here and encrypts the new
                // values at the end.
                data = new CryptionData(CryptionData.ServiceProviderEnum.TripleDES, Constants.XML_CRYPTION_KEY);
                str = ReadRegisterKey("USER_KEYNAME");
                str3 = ReadRegisterKey("REGISTER_TIME");
                if (str != null)
                {
                    str = data.DecryptText(str);
                }
                if (str3 != null)
                {
                    str3 = data.DecryptText(str3);
                }
                if (str == null)
                {
                    this.AuthenticateUser();
                }
                else
                {
                    // Takes the text up to the first CR or LF. For a record "u1\r\nM" this gives
                    // "u1".
                    userID = Regex.Match(str, @"^[^\r\n]*").Value;
                    // A record with no line break is accepted on its user ID alone, with no
                    // machine-code comparison.
                    if (Regex.IsMatch(str, Environment.NewLine))
                    {
                        str2 = userID + Environment.NewLine + machineCode;
                        if (!str2.Equals(str))
                        {
                            DeleteRegisterKey("USER_KEYNAME");
                            this.AuthenticateUser();
                            flag = true;
                        }
                    }
                    // flag records that a login prompt has already been shown. If the ID is still
                    // unknown after that prompt, the method gives up and sets wrongFlg.
                    if (!users.Contains(userID))
                    {
                        if (flag)
                        {
                            wrongFlg = true;
                            return null;
                        }
                        this.AuthenticateUser();
                        flag = true;
                    }
                    // The age check runs only when no prompt was shown and a register time is
                    // stored. ParseExact throws on text that does not fit the pattern, and that
                    // exception reaches the caller.
                    if (!flag && (str3 != null))
                    {
                        time = DateTime.ParseExact(str3, "yyyyMMddHHmmss", CultureInfo.CurrentCulture);
                        time2 = DateTime.Now;
                        TimeSpan span = time2 - time;
                        if (span.Days >= 0x7fffffff)
                        {
                            this.AuthenticateUser();
                        }
                    }
                }
                // userID is null here when the login form was cancelled.
                if (userID == null)
                {
                    return null;
                }
                // The password comparison is exact and case-sensitive against
                // users[userID].ToString(). When passwd is null, because the stored ID was reused
                // without a prompt, the check is skipped.
                if (users.Contains(userID))
                {
                    if ((passwd != null) && !passwd.Equals(users[userID].ToString()))
                    {
                        wrongFlg = true;
                        return null;
                    }
                }
                else
                {
                    wrongFlg = true;
                    return null;
                }
                // Appending machineCode ties the record to this machine, so the comparison above
                // fails on any other machine and a prompt follows.
                WriteRegisterKey("USER_KEYNAME", data.EncryptText(userID + Environment.NewLine + machineCode));
                WriteRegisterKey("REGISTER_TIME", data.EncryptText(DateTime.Now.ToString("yyyyMMddhhmmss")));
                return userID;
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Shows the login form and puts the entered ID and password into the shared fields; both
        /// become null when no user info is returned. MAINFORM_HANDLE holds the login form's window
        /// handle while the prompt is open and this form's handle afterwards.
        /// </summary>
        private void AuthenticateUser()
        {
            string[] userInfo = null;
            LoginForm form = new LoginForm();
            WriteRegisterKey("MAINFORM_HANDLE", Convert.ToString(((int)form.Handle)));
            // Index 0 of the returned array is the user ID and index 1 is the password.
            userInfo = form.GetUserInfo();
            if (userInfo == null)
            {
                userID = null;
                passwd = null;
            }
            else
            {
                userID = userInfo[0];
                passwd = userInfo[1];
            }
            WriteRegisterKey("MAINFORM_HANDLE", Convert.ToString(((int)base.Handle)));
        }

        /// <summary>
        /// Gives the newly selected category page the focus, and skips this when there are no
        /// pages.
        /// </summary>
        private void tclEncryption_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.tclEncryption.TabPages.Count > 0)
            {
                this.tclEncryption.TabPages[this.tclEncryption.SelectedIndex].Focus();
            }
        }

        /// <summary>
        /// Choosing a folder also checks the modify-path radio, so the chosen folder is used as the
        /// encryption output.
        /// </summary>
        private void btnDefaultEnPath_Click(object sender, EventArgs e)
        {
            if (this.fbdDefaultEncryption.ShowDialog() == DialogResult.OK)
            {
                this.txtDefaultEnPath.Text = this.fbdDefaultEncryption.SelectedPath;
                this.rdoEnModifyPath.Checked = true;
            }
        }

        /// <summary>
        /// The import button is enabled only while the file path is non-blank after trimming.
        /// </summary>
        private void txtUserInfoFile_TextChanged(object sender, EventArgs e)
        {
            if (this.txtUserInfoFile.Text.Trim().Length > 0)
            {
                this.btnImportUserInfo.Enabled = true;
            }
            else
            {
                this.btnImportUserInfo.Enabled = false;
            }
        }

        /// <summary>
        /// Choosing a folder also checks the modify-path radio, so the chosen folder is used as the
        /// decryption output.
        /// </summary>
        private void btnSetPath_Click(object sender, EventArgs e)
        {
            if (this.fbdDefaultEncryption.ShowDialog() == DialogResult.OK)
            {
                this.txtPath.Text = this.fbdDefaultEncryption.SelectedPath;
                this.rdoModifyPath.Checked = true;
            }
        }

        /// <summary>
        /// Switches to another user after a confirmation dialog. The shared userID and passwd
        /// fields are set from the text boxes before the user confirms. On success the method loads
        /// that user's node, rebuilds the category pages, stores the user record so the next start
        /// needs no login, and restores the category and output type the way SetDefaultValues does.
        /// Any exception clears and refocuses the password box.
        /// </summary>
        private void btnChangeUser_Click(object sender, EventArgs e)
        {
            try
            {
                userID = this.txtUser.Text;
                passwd = this.txtPasswd.Text;
                CTMessageBox2 box = new CTMessageBox2();
                DialogResult result = box.Show("Dordavik Encryption", CTMessage.MESSAGE005, CTMessageBox2.BUTTON.YESNO, "q");
                if (result.Equals(DialogResult.No))
                {
                    this.txtPasswd.Text = "";
                    this.txtPasswd.Focus();
                }
                else
                {
                    Hashtable allUsers = this.GetAllUsers(this.allUsersXmlDoc);
                    // Only the typed password is trimmed before the comparison; the stored
                    // password and the ID are compared as they stand.
                    if (allUsers.Contains(userID) && passwd.Trim().Equals(allUsers[userID].ToString()))
                    {
                        XmlNode node = this.GetNode(this.allUsersXmlDoc, userID);
                        this.singleUserXmlDoc.LoadXml(node.OuterXml);
                        ArrayList cateNames = this.ReadCategorySequence();
                        // Categories are reordered by the sequence that ReadCategorySequence
                        // returns before any pages are built.
                        this.singleUserXmlDoc = this.SortCategories(this.singleUserXmlDoc, cateNames);
                        // dispUserXmlDoc is a separate copy, so RemoveInvisibleItem strips items
                        // only from the displayed document and singleUserXmlDoc keeps all of them.
                        this.dispUserXmlDoc = new XmlDocument();
                        this.dispUserXmlDoc.LoadXml(this.singleUserXmlDoc.DocumentElement.OuterXml);
                        XmlNode documentElement = this.dispUserXmlDoc.DocumentElement;
                        this.RemoveInvisibleItem(ref documentElement);
                        this.CreateEncryptionPage(this.dispUserXmlDoc);
                        // Calls the size handler directly so the newly created pages are laid out
                        // at the current size.
                        this.tclEncryption_SizeChanged(sender, e);
                        this.tabControl1.SelectedIndex = 0;
                        CryptionData data = new CryptionData(CryptionData.ServiceProviderEnum.TripleDES, Constants.XML_CRYPTION_KEY);
                        // Uses the same record format as AuthenticateUser, so at the next start
                        // the stored ID is accepted for this user on this machine.
                        WriteRegisterKey("USER_KEYNAME", data.EncryptText(userID + Environment.NewLine + machineCode));
                        WriteRegisterKey("REGISTER_TIME", data.EncryptText(DateTime.Now.ToString("yyyyMMddhhmmss")));
                        this.UpdateCategorySequence("0");
                        // Restores the category as at startup, but sets SelectedIndex rather than
                        // SelectedTab, again with tclEncryption_Selected detached.
                        string currentCategory = this.GetCurrentCategory(userID);
                        if ((currentCategory != null) && !currentCategory.Equals(string.Empty))
                        {
                            int num;
                            for (num = 0; num < this.tclEncryption.TabPages.Count; num++)
                            {
                                if (this.tclEncryption.TabPages[num].Text.Equals(currentCategory))
                                {
                                    this.tclEncryption.Selected -= new TabControlEventHandler(this.tclEncryption_Selected);
                                    this.tclEncryption.SelectedIndex = num;
                                    this.tclEncryption.Selected += new TabControlEventHandler(this.tclEncryption_Selected);
                                    break;
                                }
                            }
                            if (num == this.tclEncryption.TabPages.Count)
                            {
                                this.tclEncryption.SelectedIndex = 0;
                                this.UpdateCategoryName();
                            }
                        }
                        if (currentCategory == null)
                        {
                            this.rdoOutHcf.Checked = true;
                        }
                        else
                        {
                            string strOutputType = this.GetOutputType(userID, currentCategory);
                            this.SetOutputType(strOutputType);
                        }
                        this.ChangeAddCateControlProperty();
                        CTMessageBox2 doneBox = new CTMessageBox2();
                        doneBox.Show("Dordavik Encryption", CTMessage.MESSAGE006, CTMessageBox2.BUTTON.OK, "i");
                        this.txtUser.Text = "";
                        this.txtPasswd.Text = "";
                    }
                    else
                    {
                        this.txtPasswd.Text = "";
                        CTMessageBox2 errorBox = new CTMessageBox2();
                        errorBox.Show("Dordavik Encryption", CTMessage.MESSAGE007, CTMessageBox2.BUTTON.OK, "e");
                        this.txtPasswd.Focus();
                    }
                }
            }
            catch (Exception)
            {
                this.txtPasswd.Text = "";
                this.txtPasswd.Focus();
            }
        }

        /// <summary>
        /// Builds a two-line machine code: processor ID, then disk ID. Each value is polled once a
        /// second until it is non-empty. The loops have no retry limit, so the method returns only
        /// after both values are available.
        /// </summary>
        private string GetMachineCode()
        {
            string processorID = string.Empty;
            string harddiskID = string.Empty;
            MachineCode code = new MachineCode();
            for (processorID = code.GetProcessorID(); processorID.Equals(string.Empty); processorID = code.GetProcessorID())
            {
                Thread.Sleep(0x3e8);
            }
            for (harddiskID = code.GetHarddiskID(); harddiskID.Equals(string.Empty); harddiskID = code.GetHarddiskID())
            {
                Thread.Sleep(0x3e8);
            }
            return (processorID + Environment.NewLine + harddiskID);
        }

        /// <summary>
        /// Stores the combo's display text; SetDefaultValues maps it back to an algorithm through
        /// GetAlgorithm.
        /// </summary>
        private void cboSelAlgorithm_SelectedIndexChanged(object sender, EventArgs e)
        {
            WriteRegisterKey("CRYPTION_ALGORITHM", this.cboSelAlgorithm.Text);
        }

        private void btnSelUserInfoFile_Click(object sender, EventArgs e)
        {
            if (this.ofdUserInfo.ShowDialog() == DialogResult.OK)
            {
                this.txtUserInfoFile.Text = this.ofdUserInfo.FileName;
            }
        }

        /// <summary>
        /// Imports a user-information file. DecryptUserInfo decrypts the file and also reports a
        /// zip flag and the key-file date, and zipped data is unpacked. The XML then has local
        /// properties added. Import stops when GetCatesWithoutValidPeriod01 returns names, or when
        /// any category name also appears among the locally added categories. Otherwise the data is
        /// merged, cached sign-in keys are cleared, the key-file date is saved, and the process
        /// exits.
        /// </summary>
        private void btnImportUserInfo_Click(object sender, EventArgs e)
        {
            byte[] bytes = null;
            byte[] addedCateInfo = null;
            string userInfoFile = null;
            string zipFlag = null;
            string keyFileDate = null;
            XmlDocument oriDoc = null;
            XmlDocument cateDoc = null;
            FileStream stream = null;
            // This instance decrypts the ADD_CATEGORY_INFO registry value below.
            CryptionData data = new CryptionData(CryptionData.ServiceProviderEnum.TripleDES, Constants.XML_CRYPTION_KEY);
            try
            {
                try
                {
                    userInfoFile = this.txtUserInfoFile.Text;
                    if (!File.Exists(userInfoFile))
                    {
                        CTMessageBox2 box = new CTMessageBox2();
                        box.Show("Dordavik Encryption", CTMessage.MESSAGE003 + Environment.NewLine + "(" + userInfoFile + ")", CTMessageBox2.BUTTON.OK, "e");
                        return;
                    }
                    // The stream is closed in the finally block whatever the outcome; on the early
                    // return above it is still null, and the finally skips it.
                    stream = File.OpenRead(userInfoFile);
                    // zipFlag and keyFileDate are set by DecryptUserInfo; UnpackData may replace
                    // keyFileDate again.
                    bytes = this.DecryptUserInfo(stream, userInfoFile, ref zipFlag, ref keyFileDate);
                    if (Constants.ZIP_FLAG.Equals(zipFlag))
                    {
                        bytes = FileCompressor.UnpackData(bytes, ref keyFileDate);
                    }
                    if (bytes == null)
                    {
                        CTMessageBox2 box = new CTMessageBox2();
                        box.Show("Dordavik Encryption", CTMessage.MESSAGE008, CTMessageBox2.BUTTON.OK, "e");
                    }
                    else
                    {
                        oriDoc = new XmlDocument();
                        // A null XmlResolver stops LoadXml from fetching external DTDs or
                        // entities.
                        oriDoc.XmlResolver = null;
                        // Encoding.Default is the system's ANSI code page on .NET Framework, so
                        // the bytes must be in that encoding.
                        oriDoc.LoadXml(Encoding.Default.GetString(bytes));
                        this.AddLocalProperty(oriDoc);
                        string withoutValidPeriod01 = this.GetCatesWithoutValidPeriod01(oriDoc);
                        if (withoutValidPeriod01 != null)
                        {
                            withoutValidPeriod01 = CTMessage.MESSAGE032 + Environment.NewLine + withoutValidPeriod01;
                            CTMessageBox2 box2 = new CTMessageBox2();
                            box2.Show("Dordavik Encryption", withoutValidPeriod01, CTMessageBox2.BUTTON.OK, "e");
                        }
                        else
                        {
                            ArrayList cates = new ArrayList();
                            cates = this.GetCategoriesFromUserDoc(oriDoc);
                            // Locally added categories are stored encrypted under
                            // ADD_CATEGORY_INFO. When that key is absent, cateDoc stays null.
                            addedCateInfo = ReadRegisterKeyBytes("ADD_CATEGORY_INFO");
                            if (addedCateInfo != null)
                            {
                                addedCateInfo = data.DecryptByteArray(addedCateInfo);
                                cateDoc = new XmlDocument();
                                cateDoc.Load(new MemoryStream(addedCateInfo));
                            }
                            ArrayList addedCates = new ArrayList();
                            addedCates = this.GetCategoriesFromNewCates(cateDoc);
                            ArrayList sameCates = new ArrayList();
                            sameCates = this.GetSameCategory(cates, addedCates);
                            if (sameCates.Count > 0)
                            {
                                CTMessageBox2 box = new CTMessageBox2();
                                box.Show("Dordavik Encryption", CTMessage.MESSAGE024 + Environment.NewLine + "（" + this.BuildCateNames(sameCates) + "）", CTMessageBox2.BUTTON.OK, "i");
                            }
                            else
                            {
                                this.ImportUser(oriDoc);
                                // Deleting USER_KEYNAME makes the next AuthenticateUser call find
                                // no record and prompt for a login.
                                DeleteRegisterKey("USER_KEYNAME");
                                DeleteRegisterKey("XML_ENCRYPTED_FILENAME");
                                DeleteRegisterKey("ENCRYPTIONKEY_FILEVERSION");
                                // Turns the leading twelve digits into a readable stamp and drops
                                // any digits after them. For example, "12345678901234" becomes
                                // "1234/56/78 90:12". A null keyFileDate makes Replace throw, and
                                // the catch below shows MESSAGE008.
                                keyFileDate = new Regex(@"(\d{4})(\d{2})(\d{2})(\d{2})(\d{2})\d*").Replace(keyFileDate, "$1/$2/$3 $4:$5");
                                WriteRegisterKey("KEY_FILE_DATE", keyFileDate);
                                WriteRegisterKey("KEY_FILE_DATE_FLG", "1");
                                this.labKeyFileDate1.Text = "暗号キーファイル日時： " + keyFileDate;
                                this.labKeyFileDate1.Visible = true;
                                this.labKeyFileDate2.Visible = false;
                                CTMessageBox2 box = new CTMessageBox2();
                                box.Show("Dordavik Encryption", CTMessage.MESSAGE009, CTMessageBox2.BUTTON.OK, "i");
                                // Environment.Exit ends the process right after the form closes,
                                // so no code after the import runs in this session.
                                this.Close();
                                Environment.Exit(0);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure while reading, decrypting, parsing or merging shows MESSAGE008,
                    // the same message shown when no data was decrypted.
                    CTMessageBox2 box = new CTMessageBox2();
                    box.Show("Dordavik Encryption", CTMessage.MESSAGE008, CTMessageBox2.BUTTON.OK, "e");
                }
            }
            finally
            {
                // Errors while closing the stream are ignored so they cannot mask the outcome of
                // the import.
                try
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Merges selUserDoc into the document stored under IMPORT_USER_INFO and writes the result
        /// back encrypted. When that key is absent, doc is null when it is passed to
        /// MergeNetworkXmlDocument. A null selUserDoc leaves the registry untouched.
        /// </summary>
        private void ImportUser(XmlDocument selUserDoc)
        {
            XmlDocument doc = null;
            byte[] buffer = null;
            if (selUserDoc != null)
            {
                buffer = ReadRegisterKeyBytes("IMPORT_USER_INFO");
                CryptionData data = new CryptionData(CryptionData.ServiceProviderEnum.TripleDES, Constants.XML_CRYPTION_KEY);
                if (buffer != null)
                {
                    buffer = data.DecryptByteArray(buffer);
                    doc = new XmlDocument();
                    doc.Load(new MemoryStream(buffer));
                }
                doc = this.MergeNetworkXmlDocument(doc, selUserDoc);
                MemoryStream stream = new MemoryStream();
                // The merged XML is serialized in the same Encoding.Default code page that
                // btnImportUserInfo_Click uses to read imported bytes.
                XmlWriter w = new XmlTextWriter(stream, Encoding.Default);
                doc.Save(w);
                WriteRegisterKey("IMPORT_USER_INFO", data.EncryptByteArray(stream.ToArray()));
            }
        }
    }
}
