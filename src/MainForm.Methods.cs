/*
 * Provides the form's helpers for decrypting an encrypted stream, checking and cleaning up
 * folders, sizing work for progress bars and downloading key data over HTTP. DecryptUserInfo reads
 * a fixed header and looks up a key in the loaded XML settings. It then decrypts a user-info
 * block, checks an expiry term and decrypts the rest of the stream block by block into memory. The
 * size and count helpers walk folders recursively. StartProgressBar resets the shared allSize and
 * curSize fields, and the download loop in GetDataFromNetWork sets and advances them.
 * GetDataFromNetWork retries a request with stored or newly entered credentials through
 * GetWebResponse, which hands back error responses instead of throwing.
 */
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace CryptionTool
{
    public partial class MainForm : Form
    {
        #region Private methods

        #region DecryptUserInfomation

        /// <summary>
        /// ユーザ情報の復号化.
        /// </summary>
        /// <param name="stream">復号対象ファイルのストリーム</param>
        /// <param name="fileName">復号対象ファイル名 ※ドラッグドロップの場合はnull</param>
        /// <param name="zipFlag">圧縮フラグ</param>
        /// <param name="keyFileDate">暗号化キーファイル日付</param>
        /// <returns>復号後のデータ</returns>
        private byte[] DecryptUserInfo(Stream stream, string fileName, ref string zipFlag, ref string keyFileDate)
        {
            byte[] stamp = null;
            string category = null;
            string itemName = null;
            string keyStartDate = null;
            byte[] allUserData = null;
            byte[] b_data = null;
            byte[] array = null;
            string newData = null;
            string term = null;
            string userName = null;
            DateTime encryptionDate = DateTime.MinValue;
            int index = 0;
            int iResult = 0;
            string encAlgorithm = null;
            int count = 0;
            int blockSize = 0;
            // Collects the decrypted blocks in read order; its contents are returned only after
            // the whole stream has been read without an exception.
            MemoryStream ms = new MemoryStream();
            // Filled with three header fields below and then replaced by the result of
            // FindDecryptionKey.
            KeyInfo keyInfo = new KeyInfo();
            string fileFlag = string.Empty;

            // fileFlag becomes "F" only when a path to an existing file was given. It decides
            // whether error messages show the path and whether the expiry prompt can offer to
            // delete the file. For a dragged-in stream fileName is null, so the flag stays empty.
            if (fileName != null
             && File.Exists(fileName))
            {
                fileFlag = "F";
            }

            try
            {
                // Each loop read takes this many bytes and decrypts them as one unit, so the value
                // has to match the size of the encrypted blocks in the stream; Rijndael raises it
                // to 4112 further down.
                blockSize = 4104;

                // スタンプ
                stamp = new byte[232];
                // The base header is 232 bytes: a 14-byte marker, a 100-byte category, a 100-byte
                // item, an 8-byte key start date and a 10-byte algorithm name (14+100+100+8+10 =
                // 232).
                count = stream.Read(stamp, 0, 232);

                string tmp_stamp = GetStringFromByte(stamp, 0, 14);
                // If the first 14 bytes are not Constants.ENCRYPT_FLAG, the stream is not handled
                // as an encrypted file. An error is shown, with the path only for a real file, and
                // null is returned before any key lookup.
                if (!tmp_stamp.Equals(Constants.ENCRYPT_FLAG))
                {
                    CTMessageBox2 MessageBox2 = new CTMessageBox2();

                    string message = CTMessage.MESSAGE201 + Environment.NewLine;
                    if ("F".Equals(fileFlag))
                    {
                        message += "(" + fileName + ")";
                    }

                    MessageBox2.Show("Korkamuy Encryption", message, 1, "e");
                    return null;
                }

                // The field offsets below start right after the 14-byte marker.
                index = 14;

                // バージョンチェック
                int addSize = 0;
                // CheckVersion's result picks the outcome. 0 continues. 1 to 4 and -1 show an
                // error and return null. 5 and 6 re-read a larger header. The switch has no
                // default, so any other value continues the same way as 0.
                int vChk = CheckVersion(stamp, ref addSize);
                switch (vChk)
                {
                    case 0:
                        #region 正常
                        break;
                        #endregion
                    // 暗号化キーファイルバージョン：過去バージョン
                    case 1:
                    // Results 1, 2 and 3 share one error message.
                    case 2:
                    case 3:
                        #region 暗号化キーファイル変更エラー
                        {
                            CTMessageBox2 MessageBox2 = new CTMessageBox2();
                            string message = CTMessage.MESSAGE231 + Environment.NewLine + "(" + fileName + ")";
                            MessageBox2.Show("Korkamuy Encryption", message, 1, "e");
                            return null;
                        }
                        #endregion

                    case 4:
                        #region アセンブリ：過去バージョン
                        {
                            CTMessageBox2 MessageBox2 = new CTMessageBox2();
                            string message = CTMessage.MESSAGE232 + Environment.NewLine + "(" + fileName + ")";
                            MessageBox2.Show("Korkamuy Encryption", message, 1, "e");
                            return null;
                        }
                        #endregion
                    case 5:
                    case 6:
                        #region 追加サイズ分を含めてスタンプを再取得
                        {
                            // The header is read again from offset 0 with addSize extra bytes, and
                            // index moves past them, so the category and later fields come after
                            // the extra bytes. Example: addSize 16 gives a 248-byte header with
                            // the category at offset 30. Setting Position needs a seekable stream;
                            // on one that can't seek, the exception ends in the outer catch and
                            // the method returns null.
                            int headerSize = 232 + addSize;
                            stream.Position = 0;
                            stamp = new byte[headerSize];
                            count = stream.Read(stamp, 0, headerSize);
                            index += addSize;
                            break;
                        }
                        #endregion
                    case -1:
                        #region 暗号化キーファイル変更エラー
                        {
                            CTMessageBox2 MessageBox2 = new CTMessageBox2();
                            string message = CTMessage.MESSAGE204 + Environment.NewLine + "(" + fileName + ")";
                            MessageBox2.Show("Korkamuy Encryption", message, 1, "e");
                            return null;
                        }
                        #endregion
                }

                // カテゴリ
                category = GetStringFromByte(stamp, index, 100);
                index += 100;
                // 項目
                itemName = GetStringFromByte(stamp, index, 100);
                index += 100;
                // キー開始日
                keyStartDate = GetStringFromByte(stamp, index, 8);
                index += 8;
                // 暗号アルゴリズム
                encAlgorithm = GetStringFromByte(stamp, index, 10);

                // Only these three header fields are copied into keyInfo for the lookup;
                // encAlgorithm is kept aside to choose the cipher later.
                keyInfo.Category = category;
                keyInfo.ItemName = itemName;
                keyInfo.KeyStartDate = keyStartDate;

                // The key is looked up under the SYSTEM node of allUsersXmlDoc. A null result
                // means no key was found, and this method then returns null without showing a
                // message of its own.
                XmlNode systemNode = GetNode(allUsersXmlDoc, "SYSTEM");
                keyInfo = FindDecryptionKey(
                        systemNode
                        , keyInfo);

                if (keyInfo == null)
                {
                    return null;
                }

                // The found key is stored in the form's encryptionKey field, so it stays set after
                // this call even if a later step fails.
                encryptionKey = keyInfo.EncryptionKey;

                // ユーザ情報
                allUserData = new byte[576];
                // The 576 bytes right after the header hold the encrypted user-info block, which
                // is decrypted as one unit with the same algorithm and key as the data blocks.
                count = stream.Read(allUserData, 0, 576);

                //---------------------

                // DES
                CryptionData.ServiceProviderEnum enc = GetAlgorithm(encAlgorithm);

                // もし、加重移動平均方式なら、ブロックサイズを変更
                if (CryptionData.ServiceProviderEnum.Rijndael == enc)
                {
                    // For Rijndael each data block is read as 4112 bytes instead of 4104.
                    blockSize = 4112;
                }
                CryptionData des = new CryptionData(enc, encryptionKey);

                // The decrypted user info is laid out as: a 14-char timestamp at offset 0, a
                // 5-char term in days at 14, a 512-char user name at 19, a 14-char key version at
                // 531 (read and discarded), a 14-char date at 545, and the zip flag at 559, of
                // length Constants.ZIP_FLAG.Length.
                array = des.DecryptByteArray(allUserData);

                // 暗号化日時
                newData = GetStringFromByte(array, 0, 14);

                index = 14;

                // 有効日数
                term = GetStringFromByte(array, index, 5);
                index += 5;

                // ユーザ名
                userName = GetStringFromByte(array, index, 512);
                index += 512;

                // キーバージョン
                GetStringFromByte(array, index, 14);
                index += 14;

                // 暗号化日付
                string encryptionDateStr = GetStringFromByte(array, index, 14);
                index += 14;

                // 圧縮フラグ
                zipFlag = GetStringFromByte(array, index, Constants.ZIP_FLAG.Length);

                // keyFileDate is passed back with the date at offset 545, not the offset-0
                // timestamp that the expiry check uses.
                keyFileDate = encryptionDateStr;

                // ParseExact throws on a timestamp that isn't in yyyyMMddHHmmss form, and
                // Int32.Parse throws on a non-numeric term. Both end in the outer catch, which
                // returns null with no message.
                encryptionDate = DateTime.ParseExact(newData, "yyyyMMddHHmmss", CultureInfo.CurrentCulture);

                // The deadline is the timestamp plus term days, and iResult below 0 means it has
                // passed. Example: a file encrypted at noon on day D with term 30 expires at noon
                // on day D+30. A term of "0" switches the check off.
                iResult = encryptionDate.AddDays(Int32.Parse(term)).CompareTo(System.DateTime.Now);
                if (!("0".Equals(term)) && iResult < 0)
                {
                    //--------------------
                    // 復号可能ファイル・暗号化日期限切れ
                    //--------------------
                    CTMessageBox2 MessageBox2 = new CTMessageBox2();
                    // Only a real file gets a yes/no prompt that can delete it from disk; a
                    // dragged-in stream gets a plain error. In both cases null is returned.
                    if ("F".Equals(fileFlag))
                    {
                        string message = CTMessage.MESSAGE205 + Environment.NewLine + "(" + fileName + ")";
                        DialogResult dlgResult = MessageBox2.Show("Korkamuy Encryption",
                            message, 2, "q");
                        if (dlgResult == DialogResult.Yes)
                        {
                            File.Delete(fileName);
                        }
                    }
                    else
                    {
                        MessageBox2.Show("Korkamuy Encryption", CTMessage.MESSAGE203, 1, "e");
                    }
                    return null;
                }

                // This condition is the exact complement of the expiry check above, so it holds
                // whenever execution reaches it.
                if ("0".Equals(term) || iResult >= 0)
                {
                    //--------------------
                    // 復号可能ファイル
                    //--------------------
                    do
                    {
                        b_data = null;
                        b_data = new byte[blockSize];
                        // Reads one block at a time until Read returns 0.
                        count = stream.Read(b_data, 0, blockSize);

                        if (count == 0)
                        {
                            break;
                        }

                        // A read shorter than blockSize is taken as the last, partial block.
                        if (count < blockSize)
                        {
                            // Copying through tmp_data gives a buffer of exactly count bytes, so
                            // the unused zero tail of the read buffer is never passed to the
                            // decryptor.
                            byte[] tmp_data = new byte[count];

                            Array.Copy(b_data, 0, tmp_data, 0, count);

                            b_data = new byte[count];

                            Array.Copy(tmp_data, 0, b_data, 0, count);
                        }

                        b_data = des.DecryptByteArray(b_data);

                        // Each decrypted block is appended in order; its length may differ from
                        // the encrypted block's length.
                        ms.Write(b_data, 0, b_data.Length);
                    } while (true);

                    // The whole plaintext is returned as one array, so memory use grows with the
                    // size of the file.
                    return ms.ToArray();

                }
            }
            catch (Exception exp)
            {
            }
            // Reached only after an exception in the steps above; unlike the checked cases, the
            // caller gets null with no message.
            return null;
        }
        #endregion

        /// <summary>
        /// パスワードの入力内容が変更された時に発生するイベント
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void txtPasswd_TextChanged(object sender, System.EventArgs e)
        {
            // The change-user button is enabled only while both the user box and the password box
            // hold text. Spaces count here, unlike in the Enter-key check below.
            if (txtUser.Text.Length > 0
                && txtPasswd.Text.Length > 0)
            {
                btnChangeUser.Enabled = true;
            }
            else
            {
                btnChangeUser.Enabled = false;
            }
        }

        /// <summary>
        /// パスワードの入力欄でのキーUPイベント
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void txtPasswd_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Enter calls the change-user click handler directly, passing the KeyEventArgs as its
            // EventArgs. It does so only when both fields still hold text after trimming.
            if (e.KeyCode.Equals(Keys.Enter))
            {
                if (txtUser.Text.Trim().Length > 0
                    && txtPasswd.Text.Trim().Length > 0)
                {

                    btnChangeUser_Click(sender, e);
                }
            }
        }

        private void button1_Click(object sender, System.EventArgs e)
        {
            // Only sets stopFlg, which StopProgressBar clears again; the click itself ends nothing
            // directly.
            stopFlg = true;
        }

        /// <summary>
        /// プログレスバーのスタート
        /// </summary>
        private void StartProgressBar()
        {
            // Resets the shared byte counters that later progress percentages are computed from.
            allSize = 0;
            curSize = 0;

            prog1.Position = 0;
            prog1.Text = prog1.Position + "%";
            prog1.PositionMin = 0;
            prog1.PositionMax = 100;

            // The progress bar and stop button take the place of the file-name label and box. The
            // tab control and output-type radio buttons are disabled so the settings can't change
            // during a run.
            this.label4.Visible = false;
            this.txtEncFileName.Visible = false;
            prog1.Visible = true;
            btnStop.Visible = true;

            tabControl2.Enabled = false;
            rdoOutHcf.Enabled = false;
            rdoOutExe.Enabled = false;
            rdoOutZip.Enabled = false;

            // Repaints at once so the changed controls show before control returns to the message
            // loop.
            this.Update();
        }
        /// <summary>
        /// プログレスバーのストップ
        /// </summary>
        private void StopProgressBar()
        {
            // Shows 100% even for a stopped run. It then reverses every visibility and enabled
            // change made by StartProgressBar and clears stopFlg for the next run.
            prog1.Position = 100;
            prog1.Text = prog1.Position + "%";

            this.label4.Visible = true;
            this.txtEncFileName.Visible = true;
            prog1.Visible = false;
            btnStop.Visible = false;

            stopFlg = false;

            tabControl2.Enabled = true;
            rdoOutHcf.Enabled = true;
            rdoOutExe.Enabled = true;
            rdoOutZip.Enabled = true;
        }

        /// <summary>
        /// 読み取り専用かどうか
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private bool IsReadOnly(string file)
        {
            // A missing file gives false rather than an error. Only the ReadOnly attribute bit is
            // tested, not access rights.
            if (File.Exists(file))
            {
                FileAttributes attributes = File.GetAttributes(file);

                if ((attributes & FileAttributes.ReadOnly) != 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// ディレクトリ配下のファイルが修正可能かどうかチェックする
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private bool IsReadOnlyDir(string dir)
        {
            // A missing folder is reported as not read-only, so a false result alone does not
            // prove a path is writable.
            if (!Directory.Exists(dir))
            {
                return false;
            }

            // Writability is tested by creating a file in the folder; a GUID name keeps it from
            // matching an existing file.
            string tmpfile = CombinePath(dir, Guid.NewGuid().ToString());

            FileStream fs = null;

            try
            {
                // Any failure to create the probe file, such as denied access or a bad path,
                // counts as read-only.
                fs = new FileStream(tmpfile, FileMode.Create);
                return false;
            }
            catch
            {
                return true;
            }
            finally
            {
                // The finally runs after either return: it closes the probe stream and deletes the
                // probe file. File.Delete does not throw for a file that doesn't exist, but any
                // exception here is rethrown and replaces the return value.
                try
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }

                    File.Delete(tmpfile);
                }
                catch (Exception exp)
                {
                    throw exp;
                }
            }
        }

        /// <summary>
        /// バイト数の足りない部分を半角スペースを挿入する
        /// </summary>
        /// <param name="sourceData">対象データ</param>
        /// <param name="length">設定する長さ</param>
        /// <returns>スペースを挿入したデータ</returns>
        private byte[] AppendSpace(string sourceData, int length)
        {
            byte[] bytedata = null;

            // A null source gives length spaces.
            if (sourceData == null)
            {
                bytedata = System.Text.Encoding.Default.GetBytes(new string(' ', length));
                return bytedata;
            }

            // Pads to length bytes as measured in Encoding.Default, so a double-byte character
            // counts as two. Example: in a double-byte code page, two such characters (4 bytes)
            // padded to 10 get 6 spaces. A source already longer than length makes new string
            // throw ArgumentOutOfRangeException; nothing is cut.
            bytedata = System.Text.Encoding.Default
                .GetBytes(sourceData + new string(' ', length - System.Text.Encoding.Default
                .GetBytes(sourceData).Length));

            return bytedata;
        }

        /// <summary>
        /// パスとして妥当かどうか
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool IsValidPath(string path)
        {
            // An existing folder is valid at once.
            if (Directory.Exists(path))
            {
                return true;
            }

            try
            {
                // Otherwise the path is tested by creating it and deleting it again. Any
                // exception, such as illegal characters or denied access, means invalid.
                // Directory.Delete removes only the last level, so parent folders created for a
                // deep path stay.
                Directory.CreateDirectory(path);

                if (Directory.Exists(path))
                {
                    Directory.Delete(path);

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception exp)
            {
                return false;
            }
        }

        /// <summary>
        /// パスの組み合わせを行う
        /// </summary>
        /// <param name="path1"></param>
        /// <param name="path2"></param>
        /// <returns></returns>
        private string CombinePath(string path1, string path2)
        {
            // path1側の最後の「\」は、除去する
            return Regex.Replace(path1, "\\" + "\\" + "*$", "") + "\\" + Regex.Replace(path2, "^\\" + "\\" + "*", "");
        }

        /// <summary>
        /// .Deleteを付加したファイルを削除する
        /// </summary>
        /// <param name="files"></param>
        void DeleteFile(ArrayList files)
        {
            // Each entry is turned into a path with ToString and deleted if it exists. A failed
            // delete is ignored so that the rest of the list is still processed.
            if (files == null || files.Count <= 0)
            {
                return;
            }

            for (int i = 0; i < files.Count; i++)
            {
                if (File.Exists(files[i].ToString()))
                {
                    try
                    {
                        File.Delete(files[i].ToString());
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// .Deleteを付加したファイルを削除する
        /// </summary>
        /// <param name="files"></param>
        void DeleteFiles(Hashtable table)
        {
            // Only the table's keys are used as file paths; the values are ignored.
            if (table == null || table.Count == 0)
            {
                return;
            }

            string file;

            foreach (DictionaryEntry entry in table)
            {
                file = entry.Key.ToString();

                if (File.Exists(file))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// フォルダを再帰的に削除する
        /// </summary>
        /// <param name="dir"></param>
        void DeleteEmptyFolders(string path)
        {
            try
            {
                // Works depth first, removing subfolders before the folder itself.
                // Directory.Delete with recursive false fails on a folder that still holds files.
                // The catch then leaves that folder, and every ancestor that still holds it, in
                // place. The given folder is also deleted if it ends up empty.
                if (path == null) return;

                string[] dirs = Directory.GetDirectories(path);
                if (dirs.Length > 0)
                {
                    for (int i = 0; i < dirs.Length; i++)
                    {
                        DeleteEmptyFolders(dirs[i]);
                    }
                }

                Directory.Delete(path, false);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// 指定したフォルダを削除する
        /// </summary>
        /// <param name="path">対象フォルダ</param>
        void DeleteFolder(string folder)
        {
            try
            {
                // Deletes the folder with everything in it. A missing folder is skipped, and any
                // failure is ignored, so part of the tree may remain.
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// 第一階層の空フォルダを再帰的に削除する
        /// </summary>
        /// <param name="files"></param>
        void DeleteEmptyChildFolders(string path)
        {
            // Unlike DeleteEmptyFolders, the given folder is kept and only its empty subfolder
            // trees are removed. GetDirectories here is outside any try, so a missing path throws
            // to the caller.
            if (path == null) return;

            string[] dirs = Directory.GetDirectories(path);
            for (int i = 0; i < dirs.Length; i++)
            {
                DeleteEmptyFolders(dirs[i]);
            }
        }

        /// <summary>
        /// ファイルの総サイズを取得する
        /// </summary>
        /// <param name="files"></param>
        /// <param name="size"></param>
        void GetAllSize(string[] files, ref long size)
        {
            string[] childFiles = null;
            System.IO.FileInfo f = null;

            try
            {
                // GetAllFiles expands the input paths into files, and their lengths are summed. An
                // exception leaves size at the partial sum reached so far, possibly 0, because the
                // catch skips the fallback to 1.
                size = 0;
                childFiles = GetAllFiles(files);

                foreach (string sFile in childFiles)
                {
                    f = new System.IO.FileInfo(sFile);
                    size = size + f.Length;
                }

                // 0の場合は、プログレスバーの計算でエラーとなるため、ここで1に初期化する
                if (size == 0)
                {
                    size = 1;
                }
            }
            catch (Exception exp) { }
        }

        /// <summary>
        /// When a file path is a key in conFiles, this overload counts the length of the path
        /// stored as its value instead. It never resets size, so the sum is added to the caller's
        /// starting value.
        /// </summary>
        void GetAllSize(string[] files, ref long size, Hashtable conFiles)
        {
            string outFile = null;

            for (int i = 0; i < files.Length; i++)
            {
                // A folder error is caught per entry. Sizes already added stay in the total, and
                // the loop goes on with the next entry.
                if (Directory.Exists(files[i]))
                {
                    try
                    {
                        RecursionDirectory(files[i], ref size, conFiles);
                    }
                    catch (Exception exp) { }

                }
                else if (File.Exists(files[i]))
                {
                    // A path that is neither a folder nor a file is skipped. A mapped path whose
                    // file doesn't exist makes FileInfo.Length throw to the caller, since this
                    // branch has no catch.
                    outFile = files[i];
                    if (conFiles != null && conFiles.Contains(files[i]))
                    {
                        outFile = conFiles[files[i]].ToString();
                    }

                    FileInfo f = new FileInfo(outFile);
                    size = size + f.Length;
                }
            }

            // 0の場合は、プログレスバーの計算でエラーとなるため、ここで1に初期化する
            if (size == 0)
            {
                size = 1;
            }
        }

        /// <summary>
        /// Adds subfolders first and then this folder's files, with the same conFiles substitution;
        /// a missing folder adds nothing.
        /// </summary>
        void RecursionDirectory(string dir, ref long size, Hashtable conFiles)
        {
            string outFile = null;

            if (Directory.Exists(dir))
            {
                string[] subdirs = Directory.GetDirectories(dir);
                for (int i = 0; i < subdirs.Length; i++)
                {
                    RecursionDirectory(subdirs[i], ref size, conFiles);
                }

                string[] files = Directory.GetFiles(dir);
                for (int i = 0; i < files.Length; i++)
                {
                    outFile = files[i];
                    if (conFiles != null && conFiles.Contains(files[i]))
                    {
                        outFile = conFiles[files[i]].ToString();
                    }

                    FileInfo f = new FileInfo(outFile);
                    size = size + f.Length;
                }
            }
        }

        /// <summary>
        /// ファイルの総数を測る
        /// </summary>
        /// <param name="files"></param>
        /// <param name="size"></param>
        void GetFileCount(string[] files, ref int cnt)
        {
            // Counts every file under each folder recursively, plus each existing file path. If
            // nothing is counted, cnt falls back to the number of input paths, so three empty
            // folders give 3; an empty input array still gives 0.
            cnt = 0;
            for (int i = 0; i < files.Length; i++)
            {
                if (Directory.Exists(files[i]))
                {
                    try
                    {
                        RecursionCount(files[i], ref cnt);
                    }
                    catch (Exception exp) { }
                }
                else if (File.Exists(files[i]))
                {
                    cnt = cnt + 1;
                }
            }

            if (cnt == 0)
            {
                cnt = files.Length;
            }
        }

        void RecursionCount(string dir, ref int cnt)
        {
            // Only files are counted, not folders.
            if (Directory.Exists(dir))
            {
                string[] dirs = Directory.GetDirectories(dir);
                for (int i = 0; i < dirs.Length; i++)
                {
                    RecursionCount(dirs[i], ref cnt);
                }

                string[] files = Directory.GetFiles(dir);
                for (int i = 0; i < files.Length; i++)
                {
                    cnt = cnt + 1;
                }
            }
        }

        /// <summary>
        /// 最新版へのURL一覧ファイルを取得する
        /// </summary>
        /// <returns>最新版へのURL一覧ファイル</returns>
        private string GetUpdateUrl()
        {
            string urlsFile = null;
            string[] sUrls = null;

            try
            {
                // URL取得
                urlsFile = ReadRegisterKey("HISTORY_URL");

                // A value made only of whitespace is treated as missing; the character class in
                // this pattern also matches the | character. Otherwise only the first line, split
                // on Environment.NewLine, is returned.
                if (urlsFile != null && Regex.Replace(urlsFile, "[\\s|\\r|\\n]", "").Length > 0)
                {
                    sUrls = Regex.Split(urlsFile, System.Environment.NewLine);
                    urlsFile = sUrls[0];
                }
                else
                {
                    urlsFile = null;
                }

                return urlsFile;
            }
            catch (Exception exp)
            {
                // Any exception while reading or splitting gives null, the same as a missing
                // value.
                return null;
            }
        }

        /// <summary>
        /// 出力先が空でなく、出力先が存在し、書き込み可能である場合にのみ、処理を続行する
        /// </summary>
        /// <param name="path">出力先</param>
        /// <returns></returns>
        bool CheckOutputPath(string path)
        {
            // The checks run in order and stop at the first failure, each with its own error
            // message: a blank path, then a path that can't exist as a folder, then a folder where
            // no file can be created. A null path throws here, because Trim is called before any
            // null check.
            if (path.Trim().Equals(""))
            {
                CTMessageBox2 cMessageBox = new CTMessageBox2();

                string message = CTMessage.MESSAGE104;

                cMessageBox.Show("Korkamuy Encryption",
                    message, 1, "e");
                return false;
            }

            #region パスとして妥当かどうかチェックする
            // IsValidPath creates and deletes a path that doesn't exist yet as its test. Such a
            // path passes, and IsReadOnlyDir then returns false for the missing folder, so it is
            // accepted.
            if (!IsValidPath(path))
            {
                CTMessageBox2 cMessageBox = new CTMessageBox2();

                string message = CTMessage.MESSAGE004 + Environment.NewLine + "(" + path + ")";

                cMessageBox.Show("Korkamuy Encryption",
                    message, 1, "e");
                return false;
            }
            #endregion

            #region ディレクトリ配下のファイルが修正可能かどうかチェックする
            if (IsReadOnlyDir(path))
            {
                CTMessageBox2 cMessageBox = new CTMessageBox2();

                string message = CTMessage.MESSAGE002 + Environment.NewLine + "(" + path + ")";

                cMessageBox.Show("Korkamuy Encryption",
                    message, 1, "e");
                return false;
            }
            #endregion

            return true;
        }

        #region 空フォルダを取得する
        /// <summary>
        /// 空フォルダを取得する
        /// </summary>
        /// <param name="files">対象フォルダ</param>
        /// <returns>空フォルダのリスト</returns>
        private string[] GetAllEmptyDirectories(string file)
        {
            // 対象ファイルがNull:ファイルが存在しない
            if (file == null)
            {
                // null covers both a null argument and a file path; a folder with no empty
                // subfolders gives an empty array instead.
                return null;
            }

            // 対象がファイルの場合は、空フォルダが無いため処理終了
            if (File.Exists(file))
            {
                return null;
            }

            ArrayList listEmptyDir = new ArrayList();

            // AllDirectories lists every nested subfolder but not the given folder itself, so the
            // root is never reported. A folder that holds only empty subfolders is not counted as
            // empty, because those subfolders are entries.
            var allDirs = System.IO.Directory.GetDirectories(file, "*", System.IO.SearchOption.AllDirectories);

            foreach (var item in allDirs)
            {

                var entries = System.IO.Directory.GetFileSystemEntries(item, "*");

                if (entries.Length == 0)
                {
                    listEmptyDir.Add(item);
                }
            }

            // ToArray with typeof(string) builds a real string[], so the cast succeeds.
            return (string[])listEmptyDir.ToArray(typeof(string));
        }
        #endregion

        #region ファイルが読み取り可能であるかどうかを確認する（ファイルブロックチェック）
        /// <summary>
        /// ファイルが読み取り可能であるかどうかを確認する（ファイルブロックチェック）
        /// </summary>
        /// <param name="filename">対象ファイル</param>
        /// <returns></returns>
        private string CanBeRead(string filename)
        {
            System.IO.FileStream fs = null;

            try
            {
                // Opens and closes the file for reading to see whether it can be read now. "0"
                // means readable. "-1" means an IOException such as a sharing violation or a
                // missing file. "-2" means any other error, such as denied access.
                fs = new System.IO.FileStream(filename, FileMode.Open, FileAccess.Read);
                fs.Close();
                return "0";
            }
            catch (System.IO.IOException)
            {
                return "-1";
            }
            catch (Exception exp)
            {
                return "-2";
            }
            finally
            {
                if (fs != null)
                {
                    // Runs after the Close in try as well; closing a stream a second time has no
                    // effect.
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// ファイルが読み取り可能であるかどうかを確認する（ディレクトリブロックチェック）
        /// </summary>
        /// <param name="dir">検査対象ディレクトリ</param>
        /// <param name="fileName">読み取り不可能なファイル名（読み取り可の場合は NULL </param>
        /// <returns>読み取り可能な場合は、0</returns>
        ///          読み取り不可能は場合は、エラー区分
        ///             (-1：共有違反 / -2：その他のエラー)
        private string CanBeRead(string dir, ref string filename)
        {
            string[] files = null;
            string rtn = null;

            // Checks files in order and stops at the first one that can't be read, passing back
            // its path through filename and its code; filename is left unchanged when every file
            // passes.
            files = GetAllFiles(new string[] { dir });

            for (int i = 0; i < files.Length; i++)
            {
                rtn = CanBeRead(files[i]);
                if (!"0".Equals(rtn))
                {
                    filename = files[i];
                    return rtn;
                }
            }

            return "0";
        }

        /// <summary>
        /// ディレクトリ以下の全ファイルを取得し、読み込みできないファイルのみを返す
        /// </summary>
        /// <param name="dir">検査対象ディレクトリ</param>
        /// <returns></returns>
        private ArrayList GetAllFilesWithoutReadPrivilege(string dir)
        {
            string[] files = null;
            string readResult = null;
            ArrayList tmpFiles = new ArrayList();

            // A null, empty or missing folder gives an empty list.
            if (String.IsNullOrEmpty(dir)
                || !Directory.Exists(dir))
            {
                return tmpFiles;
            }

            // Unlike the folder overload of CanBeRead, every file is checked, and all that fail
            // are collected whatever their code.
            files = GetAllFiles(new string[] { dir });

            for (int i = 0; i < files.Length; i++)
            {
                readResult = CanBeRead(files[i]);

                if (!"0".Equals(readResult))
                {
                    tmpFiles.Add(files[i]);
                }
            }

            return tmpFiles;
        }
        #endregion

        #region ファイルが書き込み可能であるかどうかを確認する（ファイルブロックチェック）
        /// <summary>
        /// ファイルが書き込み可能であるかどうかを確認する（ファイルブロックチェック）
        /// </summary>
        /// <param name="filename">対象ファイル</param>
        /// <returns></returns>
        private string CanBeOverwritten(string filename)
        {
            System.IO.FileStream fs = null;

            try
            {
                // The same probe with write access. FileMode.Open does not create anything, so a
                // missing file gives "-1" through FileNotFoundException. A read-only attribute or
                // denied access gives "-2".
                fs = new System.IO.FileStream(filename, FileMode.Open, FileAccess.Write);
                fs.Close();
                return "0";
            }
            catch (System.IO.IOException)
            {
                return "-1";
            }
            catch (Exception exp)
            {
                return "-2";
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }
        #endregion

        /// <summary>
        /// 一時フォルダを取得
        /// </summary>
        /// <returns></returns>
        private string GetTempBasePath()
        {
            string tBase = null;

            // Builds a folder name from the temp path plus the current tick count, retrying with a
            // new tick value while such a folder exists. The folder is not created here, so the
            // name is only known to be free at the moment of the check.
            tBase = Path.GetTempPath() + DateTime.Now.Ticks.ToString();

            while (true)
            {
                if (!Directory.Exists(tBase))
                {
                    break;
                }
                tBase = Path.GetTempPath() + DateTime.Now.Ticks.ToString();
            }

            return tBase;
        }

        /// <summary>
        /// 暗号化ファイルであるかどうかを確認する
        /// </summary>
        /// <param name="file">確認対象ファイル</param>
        /// <returns>暗号化ファイルの場合は、true 暗号化ファイルでない場合は false</returns>
        public bool IsEncryptedFile(string file)
        {
            System.IO.FileStream fs = null;

            byte[] buff = null;
            string fileBuff = null;

            try
            {
                fs = new System.IO.FileStream(file, FileMode.Open, FileAccess.Read);

                // The file must be strictly longer than the marker. Its first bytes are then
                // compared with Constants.ENCRYPT_FLAG, using the marker's string length as the
                // byte count.
                if (fs.Length > Constants.ENCRYPT_FLAG.Length)
                {
                    buff = new byte[Constants.ENCRYPT_FLAG.Length];
                    fs.Read(buff, 0, buff.Length);
                    fileBuff = GetStringFromByte(buff, 0, buff.Length);
                    if (Constants.ENCRYPT_FLAG.Equals(fileBuff))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception e)
            {
                // Any failure to open or read the file is reported as not encrypted; the finally
                // still closes the stream after each return.
                return false;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// ネットワーク上から暗号化キー情報ファイルをダウンロードする
        /// </summary>
        /// <returns>ダウンロードした暗号化キー情報ファイル</returns>
        string GetDataFromNetWork()
        {
            HttpWebRequest httpWebRequest = null;
            HttpWebResponse httpWebResponse = null;
            string xmlFileName = null;
            string keyFileVersion = null;
            string[] userInfo = null;
            MemoryStream ms = null;
            string retSource = null;

            // This TripleDES helper decrypts registry values before they are sent as headers and
            // encrypts credentials before they are saved.
            CryptionData des = new CryptionData(CryptionData.ServiceProviderEnum.TripleDES, Constants.XML_CRYPTION_KEY);

            try
            {
                // The download progress bar replaces the URL box. The failure paths below call
                // StopProgressBar3, and the success path returns without it.
                progressBar3.Position = 0;
                progressBar3.Text = progressBar3.Position.ToString() + "%";
                progressBar3.Refresh();
                progressBar3.Visible = true;
                cboUrl.Visible = false;

                xmlFileName = ReadRegisterKey("XML_ENCRYPTED_FILENAME");
                keyFileVersion = ReadRegisterKey("ENCRYPTIONKEY_FILEVERSION");

                // The first attempt uses the default Windows credentials. Every attempt sends the
                // same four headers: the flag "00", the file name and key file version decrypted
                // from the registry, and this assembly's version.
                httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(cboUrl.Text.Trim());
                httpWebRequest.Timeout = 60000;
                httpWebRequest.Headers.Add("DOWNLOAD_AUTHORIZATION_FLAG", "00");
                httpWebRequest.Headers.Add("XML_ENCRYPTED_FILENAME", des.DecryptText(xmlFileName));
                httpWebRequest.Headers.Add("ENCRYPTIONKEY_FILEVERSION", des.DecryptText(keyFileVersion));
                httpWebRequest.Headers.Add("ASSEMBLY_VERSION", Assembly.GetExecutingAssembly().GetName().Version.ToString());

                // GetWebResponse returns null for a failure that has no response. Reading
                // StatusCode below then throws, and the outer catch shows the download error.
                httpWebResponse = GetWebResponse(httpWebRequest, System.Net.CredentialCache.DefaultCredentials);

                // The status is compared by enum name in lower case, which matches only 200 OK.
                if (!HttpStatusCode.OK.ToString().ToLower().Equals(httpWebResponse.StatusCode.ToString().ToLower()))
                {
                    httpWebResponse.Close();
                    // get user info 
                    string uid = ReadRegisterKey("UPDATE_UID");
                    string pwd = ReadRegisterKey("UPDATE_PWD");

                    // Stored credentials are decrypted and tried once. If that attempt also fails,
                    // the user may delete them from the registry, and the method returns null.
                    if (uid != null && pwd != null)
                    {
                        uid = des.DecryptText(uid);
                        pwd = des.DecryptText(pwd);

                        NetworkCredential accInfo = new NetworkCredential(uid, pwd);

                        httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(cboUrl.Text.Trim());
                        httpWebRequest.Timeout = 60000;
                        httpWebRequest.Headers.Add("DOWNLOAD_AUTHORIZATION_FLAG", "00");
                        httpWebRequest.Headers.Add("XML_ENCRYPTED_FILENAME", des.DecryptText(xmlFileName));
                        httpWebRequest.Headers.Add("ENCRYPTIONKEY_FILEVERSION", des.DecryptText(keyFileVersion));
                        httpWebRequest.Headers.Add("ASSEMBLY_VERSION", Assembly.GetExecutingAssembly().GetName().Version.ToString());

                        // NetworkCredential.GetCredential returns the same credential for any URI
                        // and authentication type.
                        httpWebResponse = GetWebResponse(httpWebRequest, accInfo.GetCredential(new Uri(cboUrl.Text.Trim()), ""));

                        if (!HttpStatusCode.OK.ToString().ToLower().Equals(httpWebResponse.StatusCode.ToString().ToLower()))
                        {
                            httpWebResponse.Close();
                            CTMessageBox2 MessageBox2 = new CTMessageBox2();
                            DialogResult ret = MessageBox2.Show("Korkamuy Encryption", CTMessage.MESSAGE030, 2, "q");
                            if (ret.Equals(DialogResult.Yes))
                            {
                                DeleteRegisterKey("UPDATE_UID");
                                DeleteRegisterKey("UPDATE_PWD");
                                btnDelAuthUid.Enabled = false;
                            }
                            StopProgressBar3();
                            return null;
                        }
                    }
                    else
                    {
                        // get user info 
                        AuthorizationForm af = new AuthorizationForm();
                        // Without stored credentials the user is asked for them. A null result is
                        // thrown as an exception so that the common catch shows the download
                        // error.
                        userInfo = af.GetUserInfo();
                        tabCommonSetting.Refresh();

                        if (userInfo == null)
                        {
                            throw new Exception();
                        }

                        uid = userInfo[0];
                        pwd = userInfo[1];

                        NetworkCredential accInfo = new NetworkCredential(uid, pwd);

                        httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(cboUrl.Text.Trim());
                        httpWebRequest.Timeout = 60000;
                        httpWebRequest.Headers.Add("DOWNLOAD_AUTHORIZATION_FLAG", "00");
                        httpWebRequest.Headers.Add("XML_ENCRYPTED_FILENAME", des.DecryptText(xmlFileName));
                        httpWebRequest.Headers.Add("ENCRYPTIONKEY_FILEVERSION", des.DecryptText(keyFileVersion));
                        httpWebRequest.Headers.Add("ASSEMBLY_VERSION", Assembly.GetExecutingAssembly().GetName().Version.ToString());

                        httpWebResponse = GetWebResponse(httpWebRequest, accInfo.GetCredential(new Uri(cboUrl.Text.Trim()), ""));

                        // A 401 with the entered credentials shows its own error. Any other status
                        // that isn't OK is thrown into the general catch.
                        if (HttpStatusCode.Unauthorized.ToString().ToLower().Equals(httpWebResponse.StatusCode.ToString().ToLower()))
                        {
                            httpWebResponse.Close();
                            CTMessageBox2 MessageBox2 = new CTMessageBox2();
                            MessageBox2.Show("Korkamuy Encryption", CTMessage.MESSAGE007, 1, "e");

                            StopProgressBar3();
                            return null;
                        }

                        if (!HttpStatusCode.OK.ToString().ToLower().Equals(httpWebResponse.StatusCode.ToString().ToLower()))
                        {
                            httpWebResponse.Close();
                            throw new Exception();
                        }

                        // After a successful login, the entered credentials are encrypted and
                        // saved, so the next download takes the stored-credential branch.
                        if (uid != null && pwd != null)
                        {
                            WriteRegisterKey("UPDATE_UID", des.EncryptText(uid));
                            WriteRegisterKey("UPDATE_PWD", des.EncryptText(pwd));
                            btnDelAuthUid.Enabled = true;

                            CTMessageBox2 MessageBox2 = new CTMessageBox2();
                            MessageBox2.Show("Korkamuy Encryption", CTMessage.MESSAGE031, 1, "i");
                        }
                    }
                }

                // The total comes from the RESPONSE_LENGTH header. A missing header makes
                // GetResponseHeader return an empty string, and Int64.Parse then throws into the
                // catch. allSize and curSize are the same fields that the file progress uses.
                allSize = Int64.Parse(httpWebResponse.GetResponseHeader("RESPONSE_LENGTH"));
                curSize = 0;

                // 0の場合は、プログレスバーの計算でエラーとなるため、ここで1に初期化する
                if (allSize == 0)
                {
                    allSize = 1;
                }

                Stream st = httpWebResponse.GetResponseStream();

                ms = new MemoryStream();

                byte[] buff;
                int len;

                using (ms)
                {
                    using (st)
                    {
                        // Reads 1 KB at a time until Read returns 0, and writing that final
                        // zero-length chunk adds nothing. The percentage uses long arithmetic,
                        // e.g. 512000 of 1024000 bytes gives 512000*100/1024000 = 50.
                        do
                        {
                            buff = new Byte[1024];
                            len = st.Read(buff, 0, 1024);
                            curSize += len;
                            progressBar3.Position = (int)(curSize * 100 / allSize);
                            progressBar3.Text = progressBar3.Position.ToString() + "%";
                            progressBar3.Refresh();
                            ms.Write(buff, 0, len);
                        } while (len != 0);
                    }

                    // The body is decoded with Encoding.Default, the system's ANSI code page.
                    retSource = System.Text.Encoding.Default.GetString(ms.ToArray());
                }
                httpWebResponse.Close();

                return retSource;
            }
            catch (Exception exp)
            {
                // Every failure, including the exceptions thrown above, shows one generic download
                // error, hides the progress bar and returns null.
                CTMessageBox2 MessageBox2 = new CTMessageBox2();
                MessageBox2.Show("Korkamuy Encryption", CTMessage.MESSAGE017, 1, "e");
                StopProgressBar3();
                return null;
            }
        }

        /// <summary>
        /// 指定した認証情報にてWEBリクエストを行いレスポンスを取得する
        /// </summary>
        /// <param name="request">リクエスト</param>
        /// <param name="credential">クレデンシャル</param>
        /// <returns>レスポンス</returns>
        HttpWebResponse GetWebResponse(HttpWebRequest request, ICredentials credential)
        {
            try
            {
                // The credentials are set on the request before GetResponse.
                request.Credentials = credential;
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException wbExp)
            {
                // A protocol error such as 401 makes GetResponse throw WebException, and returning
                // its Response lets the caller read the status. For a failure without a response,
                // such as a timeout, Response is null and null is returned.
                return (HttpWebResponse)wbExp.Response;
            }
        }
        #endregion
    }
}
