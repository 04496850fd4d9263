/*
 * Packs files or folders into password-protected ZIP archives, extracts them again, and fills the
 * shared conData settings for encryption and decryption runs. Both compress methods follow the
 * same path: ask about overwriting savename, check it can be written, optionally convert documents
 * into a temporary folder, check that the input can be read, then save the archive, reporting
 * progress through SaveProgress. ExtractZipFile hands entries to DotNetZip, and ExtractProgress
 * prompts about overwrites and updates the success and failure counters. Form fields such as
 * stopFlg, curSize, allSize and fileCnt are shared by these methods and must be set before a run
 * starts.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using Framework.Controls;
using CryptionTool;
using System.IO;
using System.Security.Cryptography;
using Ionic.Zip;

using System.Management; 

namespace CryptionTool
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Builds one tab-separated line per path in files, in this order: MD5 hash, file name,
        /// size in bytes, the creator argument, and the creation time formatted as yyyy-MM-dd
        /// HH:mm:ss. Each entry is turned into a path with ToString, so the list may hold strings
        /// or other objects.
        /// </summary>
        private ArrayList GetFileInfo(ArrayList files, string creator)
        {
            ArrayList files_info = null;
            string file_info = null;
            FileInfo file = null;

            try
            {
                // A null or empty list gives null rather than an empty list, so callers must treat
                // null as "nothing to describe".
                if (files == null || files.Count == 0)
                {
                    return null;
                }

                HashComputor hash = new HashComputor();
                files_info = new ArrayList();

                for (int i = 0; i < files.Count; i++)
                {
                    file = new FileInfo(files[i].ToString());
                    // The hash is computed from the file's contents, so every file is read in full
                    // before its line is built.
                    file_info = hash.GetHash(HashType.MD5, files[i].ToString());
                    file_info = file_info + "\t" + file.Name;
                    file_info = file_info + "\t" + Convert.ToString(file.Length);
                    file_info = file_info + "\t" + creator;
                    file_info = file_info + "\t" + file.CreationTime.ToString("yyyy-MM-dd HH:mm:ss");

                    files_info.Add(file_info);
                }
                return files_info;
            }
            catch (Exception )
            {
                // Any failure, such as a missing or locked file, discards the lines already built
                // and returns null.
                return null;
            }
        }

        /// <summary>
        /// Turns the hashtable into a byte array with BinaryFormatter. A null table or any
        /// serialization failure gives null. Values in the table must be serializable, or the whole
        /// call returns null.
        /// </summary>
        private byte[] SerializeHashtable(Hashtable htable)
        {
            MemoryStream ms = null;

            if (htable == null)
            {
                return null;
            }

            try
            {
                ms = new MemoryStream();

                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter b
                    = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                b.Serialize(ms, htable);

                // ToArray copies only the bytes written, not the stream's whole buffer.
                return ms.ToArray();
           
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Rebuilds a hashtable from bytes made by SerializeHashtable. HashtableBinder limits which
        /// types the bytes may name, and any rejected type or bad data gives null rather than an
        /// exception.
        /// </summary>
        private Hashtable DeserializeHashtable(byte[] con)
        {
            MemoryStream ms = null;
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter b = null;

            if (con == null)
            {
                return null;
            }

            try
            {
                using (ms = new MemoryStream(con))
                {
                    b = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    // The binder has to be set before Deserialize, because every type named in the
                    // stream is resolved through it.
                    b.Binder = new HashtableBinder();

                    return (Hashtable)b.Deserialize(ms);
                 }

            }
            catch (Exception)
            {
                return null;
            }
        }

        //ハッシュテーブルの復元で許可する型のみを解決する
        private sealed class HashtableBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// Resolves the assembly-qualified name with throwOnError false, so an unknown type
            /// comes back as null and is then rejected below instead of throwing a
            /// TypeLoadException.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);

                // The only types allowed are Hashtable, ArrayList, string, object[], string[] and
                // primitive types such as int or bool. A stream that names any other type, such as
                // DateTime or a custom class, fails.
                if (type != null && (type == typeof(Hashtable) || type == typeof(ArrayList) || type == typeof(string)
                    || type == typeof(object[]) || type == typeof(string[]) || type.IsPrimitive))
                {
                    return type;
                }
                // This exception is caught in DeserializeHashtable, so a rejected type makes that
                // call return null.
                throw new System.Runtime.Serialization.SerializationException(typeName);
            }
        }

        /// <summary>
        /// Passes the selected tab's caption and the code "2" to UpdateOutputType. If no tab is
        /// selected, nothing changes.
        /// </summary>
        private void rdoOutZip_Click(object sender, EventArgs e)
        {
            if (tclEncryption.SelectedTab != null)
            {
                UpdateOutputType(tclEncryption.SelectedTab.Text, "2");
            }
        }

        //圧縮処理の進行状況
        private void SaveProgress(object sender, SaveProgressEventArgs e)
        {
            // Setting Cancel makes DotNetZip stop the save in progress. Zip.Save then ends early,
            // and the compress method's catch returns false.
            if (stopFlg)
            {
                e.Cancel = true;
                return;
            }

            switch (e.EventType)
            {
                case ZipProgressEventType.Saving_AfterWriteEntry:
                    // Once an entry has been written, its uncompressed size is added to curSize,
                    // so the next entry's percentage starts from the total already done.
                    curSize += e.CurrentEntry.UncompressedSize;
                    break;
                case ZipProgressEventType.Saving_EntryBytesRead:
                    // Percentage is done plus bytes read, times 100, divided by allSize. For
                    // example, with allSize 200, curSize 100 and 50 bytes read, the bar shows 75.
                    // allSize must be nonzero and must hold the total uncompressed size of the run
                    // before saving starts.
                    prog1.Position = (int)((curSize + e.BytesTransferred) * 100 / allSize);
                    prog1.Text = prog1.Position.ToString() + "%";
                    prog1.Refresh();
                    // Saving runs on the UI thread, so DoEvents pumps queued window messages. This
                    // repaints the bar and lets other handlers, including any that set stopFlg,
                    // run before the next progress event.
                    Application.DoEvents();
                    break;
            }
        }

        //カプセル化処理(ファイル単位)
        private bool CompressFileToZipArchive(System.String file, System.String basePath, System.String savename, System.String pwd, bool hasPrinter)
        {
            // Encrypts one file into its own ZIP at savename, returning true only when the archive
            // is saved. Returning false either skips this file or, once stopFlg is set, tells the
            // caller to stop the whole run. htable maps each original path to its converted copy,
            // and tempBasePath is the temporary folder that finally deletes.
            Hashtable htable = null;
            String tempBasePath = null;
            String msg = null;
            CTMessageBox2 cmb = null;
            System.String folderName = null;
            System.String tempFile = null;

            //変換注意メッセージのカウント
            int cnt = 0; ;

            try
            {
                //指定されたファイルは既存かチェック
                if (System.IO.File.Exists(savename))
                {
                    // NoAllFlag is static and stays set across calls, so after "cancel all" every
                    // later existing target is skipped without a prompt.
                    if (CTMessageBox.NoAllFlag)
                    {
                        return false;
                    }

                    // When YesAllFlag is already set, the prompt is skipped and the existing file
                    // is overwritten.
                    if (!CTMessageBox.YesAllFlag && !CTMessageBox.NoAllFlag)
                    {
                        CTMessageBox ctMsg = new CTMessageBox();

                        //上書したいファイル、上書取消、一括上書、一括上書取消文字列を渡して, ボタンの押下結果を返す
                        int result = ctMsg.Show(savename);

                        // Result 1 overwrites this file and every later one, 2 skips this file
                        // only, and 3 skips this and every later one. Any other value goes on to
                        // overwrite this file.
                        if (result == 1)
                        {
                            CTMessageBox.YesAllFlag = true;
                        }
                        else if (result == 2)
                        {
                            return false;
                        }
                        else if (result == 3)
                        {
                            CTMessageBox.NoAllFlag = true;
                            return false;
                        }
                    }

                    //出力ファイルに上書きできるかどうか
                    string okFlag = CanBeOverwritten(savename);

                    // CanBeOverwritten returns "-1" or "-2" for two different failures, each shown
                    // with its own message. Any other value lets processing continue.
                    if ("-1".Equals(okFlag))
                    {
                        // With more than one file in the run, the question dialog lets the user
                        // stop the batch: No sets stopFlg, and any other answer skips only this
                        // file. With a single file, an error box is shown instead.
                        if (fileCnt > 1)
                        {
                            msg = CTMessage.MESSAGE001 + Environment.NewLine
                            + CTMessage.MESSAGE000 + Environment.NewLine + "(" + savename + ")";

                            cmb = new CTMessageBox2();

                            DialogResult ret = cmb.Show("Dordavik Encryption",
                                msg, 2, "q");

                            if (ret.Equals(DialogResult.No))
                            {
                                stopFlg = true;
                            }
                        }
                        else
                        {
                            msg = CTMessage.MESSAGE001 + Environment.NewLine
                            + "(" + savename + ")";

                            cmb = new CTMessageBox2();

                            cmb.Show("Dordavik Encryption", msg, 1, "e");
                        }
                        return false;
                    }

                    // Same handling as "-1", but with MESSAGE002 as the reason.
                    if ("-2".Equals(okFlag))
                    {
                        if (fileCnt > 1)
                        {
                            msg = CTMessage.MESSAGE002 + Environment.NewLine
                                + CTMessage.MESSAGE000 + Environment.NewLine + "(" + savename + ")";
                            cmb = new CTMessageBox2();

                            DialogResult ret = cmb.Show("Dordavik Encryption",
                                msg, 2, "q");

                            if (ret.Equals(DialogResult.No))
                            {
                                stopFlg = true;
                            }
                        }
                        else
                        {
                            msg = CTMessage.MESSAGE002 + Environment.NewLine
                                + "(" + savename + ")";

                            cmb = new CTMessageBox2();

                            cmb.Show("Dordavik Encryption", msg, 1, "e");
                        }
                        return false;
                    }
                }

                //指定されたファイルのフォルダを取得する
                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(savename)))
                {
                    //指定されたファイルのフォルダが存在しない場合には作成する
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(savename));
                }

                //文書変換の要否チェック
                if (!Constants.NOT_CONVERT.Equals(conData.TransformType))
                {
                    //文書変換に使用する仮想プリンタが存在しない場合、変換しない。
                    if (hasPrinter)
                    {
                        // Conversion runs only when the transform type is not NOT_CONVERT and
                        // hasPrinter is true. Otherwise htable stays null and the original file is
                        // packed.
                        htable = new Hashtable();

                        tempBasePath = GetTempBasePath();
                        // ConvertDocuments fills htable with original path to converted path,
                        // writing converted copies under tempBasePath. A false result stops the
                        // whole run, not just this file.
                        if (ConvertDocuments(basePath, tempBasePath, new String[]{file}, ref htable, conData.TransformType, ref cnt) == false)
                        {
                            stopFlg = true;
                            return false;
                        }
                    }
                }

                // tempFile is the path actually checked and packed: the converted copy when one
                // exists, otherwise the input file.
                tempFile = file;

                if (htable != null && htable.Contains(file))
                {
                    // A key with a null value means no converted copy was made for this file, so
                    // it is skipped without a message.
                    if (htable[file] == null)
                    {
                        return false;
                    }
                    tempFile = htable[file].ToString();
                }

                //入力ファイルに対して、カプセル化処理を施す必要があるかどうか
                string readFlag = CanBeRead(tempFile);

                // The readability check uses the converted copy when there is one. The "-1" and
                // "-2" results follow the same batch or single-file dialog pattern as the
                // overwrite check.
                if ("-1".Equals(readFlag))
                {
                    if (fileCnt > 1)
                    {
                        msg = CTMessage.MESSAGE001 + Environment.NewLine
                            + CTMessage.MESSAGE000 + Environment.NewLine + "(" + tempFile + ")";

                        cmb = new CTMessageBox2();

                        DialogResult ret = cmb.Show("Dordavik Encryption",
                            msg, 2, "q");

                        if (ret.Equals(DialogResult.No))
                        {
                            stopFlg = true;
                        }
                    }
                    else
                    {
                        msg = CTMessage.MESSAGE001 + Environment.NewLine
                            + "(" + tempFile + ")";

                        cmb = new CTMessageBox2();

                        cmb.Show("Dordavik Encryption", msg, 1, "e");
                    }
                    return false;
                }

                //入力ファイルに対して、カプセル化処理を施す必要があるかどうか
                if ("-2".Equals(readFlag))
                {
                    if (fileCnt > 1)
                    {
                        msg = CTMessage.MESSAGE016 + Environment.NewLine
                            + CTMessage.MESSAGE000 + Environment.NewLine + "(" + tempFile + ")";

                        cmb = new CTMessageBox2();

                        DialogResult ret = cmb.Show("Dordavik Encryption",
                            msg, 2, "q");

                        if (ret.Equals(DialogResult.No))
                        {
                            stopFlg = true;
                        }
                    }
                    else
                    {
                        msg = CTMessage.MESSAGE016 + Environment.NewLine
                            + "(" + tempFile + ")";

                        cmb = new CTMessageBox2();

                        cmb.Show("Dordavik Encryption", msg, 1, "e");
                    }
                    return false;
                }

                // Entry names are encoded as Shift-JIS, so Japanese file names stay readable in
                // tools that expect that code page. ExtractZipFile reads with the same encoding.
                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(System.Text.Encoding.GetEncoding("shift-jis")))
                {
                    //パスワードを設定する
                    zip.Password = pwd;
                    //zip64符号化を施す
                    zip.UseZip64WhenSaving = Ionic.Zip.Zip64Option.AsNecessary;
                    // Zip64 is used only when a size or count needs it. The 4096-byte buffer sets
                    // how often Saving_EntryBytesRead fires, and so how often the bar updates.
                    zip.BufferSize = 4096;

                    // Progress and cancellation for this save are handled by SaveProgress, which
                    // reads the shared stopFlg, curSize and allSize fields.
                    zip.SaveProgress += new EventHandler<SaveProgressEventArgs>(this.SaveProgress);

                    //カプセル化されたファイルに相対パスを設定する
                    folderName = System.IO.Path.GetDirectoryName(file);
                    // Makes the file's folder end in a backslash, so the folder path minus the
                    // base path keeps a separator at each end.
                    if (!folderName.EndsWith("\\"))
                    {
                        folderName = folderName.PadRight((folderName.Length + 1), '\\');
                    }
                    // Base path lengths are compared without a trailing backslash, so "C:\data\"
                    // and "C:\data" give the same result.
                    if (basePath.EndsWith("\\"))
                    {
                        basePath = basePath.TrimEnd("\\".ToCharArray());
                    }

                    // Strips the base prefix to get the folder inside the archive. For example,
                    // file C:\data\sub\a.txt with base C:\data gives folder C:\data\sub\, and
                    // removing 7 characters leaves \sub\. The file must lie under basePath, or the
                    // result is wrong or Remove throws.
                    folderName = folderName.Remove(0, basePath.Length);

                    //カプセル化処理を行う
                    if (htable != null && htable.Contains(file))
                    {
                        if (htable[file] == null)
                        {
                            return false;
                        }
                        // The converted copy is stored in the same archive folder the original
                        // would have used.
                        zip.AddFile(htable[file].ToString(), folderName);
                    }
                    else
                    {
                        // AddItem accepts either a file or a directory path, placed under
                        // folderName in the archive.
                        zip.AddItem(file, folderName);
                    }

                    // Save writes the archive and raises SaveProgress events, which may cancel it
                    // partway through.
                    zip.Save(savename);
                }
                return true;
            }
            catch (System.Exception exc)
            {
                return false;
            }
            finally
            {
                // Runs on every exit path, including the early returns, so the temporary
                // conversion folder never outlives this call.
                DeleteFolder(tempBasePath);
            }
        }

        //圧縮処理(ディレクトリ単位)
        private bool CompressDirectoryToZipArchive(System.String dir, System.String basePath, System.String savename, System.String pwd, bool hasPrinter)
        {
            // Encrypts a whole folder tree into a single ZIP at savename, keeping the folder name
            // and empty subfolders. The checks and prompts match CompressFileToZipArchive, except
            // that readability is checked first and covers every file under dir.
            Hashtable htable = null;
            String tempBasePath = null;
            System.String[] files = null;
            System.String folderName = null;
            System.String okFlag = null; ;
            System.String unreadableFile = null;
            Ionic.Zip.ZipEntry ze = null;
            String msg = null;
            CTMessageBox2 cmb = null;
            int cnt = 0; ;

            try
            {
                //入力のフォルダが正常かどうか
                okFlag = CanBeRead(dir, ref unreadableFile);
                // unreadableFile receives the path that failed the check, and that path is the one
                // shown to the user.
                if ("-1".Equals(okFlag))
                {
                    if (fileCnt > 1)
                    {
                        msg = CTMessage.MESSAGE001 + Environment.NewLine
                            + CTMessage.MESSAGE000 + Environment.NewLine + "(" + unreadableFile + ")";

                        cmb = new CTMessageBox2();

                        DialogResult ret = cmb.Show("Dordavik Encryption",
                            msg, 2, "q");

                        // Unlike the single-file method, answering anything but No in a batch does
                        // not return, so the folder is still packed. Files without read access are
                        // left out later through GetAllFilesWithoutReadPrivilege.
                        if (ret.Equals(DialogResult.No))
                        {
                            stopFlg = true;
                            return false;
                        }
                    }
                    else
                    {
                        msg = CTMessage.MESSAGE001 + Environment.NewLine
                            + "(" + unreadableFile + ")";

                        cmb = new CTMessageBox2();

                        cmb.Show("Dordavik Encryption", msg, 1, "e");
                        return false;
                    }
                }

                // Same handling as "-1", but with MESSAGE016 as the reason.
                if ("-2".Equals(okFlag))
                {
                    if (fileCnt > 1)
                    {
                        msg = CTMessage.MESSAGE016 + Environment.NewLine
                            + CTMessage.MESSAGE000 + Environment.NewLine + "(" + unreadableFile + ")";

                        cmb = new CTMessageBox2();

                        DialogResult ret = cmb.Show("Dordavik Encryption",
                            msg, 2, "q");

                        if (ret.Equals(DialogResult.No))
                        {
                            stopFlg = true;
                            return false;
                        }
                    }
                    else
                    {
                        msg = CTMessage.MESSAGE016 + Environment.NewLine
                            + "(" + unreadableFile + ")";

                        cmb = new CTMessageBox2();

                        cmb.Show("Dordavik Encryption", msg, 1, "e");
                        return false;
                    }
                }

                // Overwrite handling is the same as for single files, and it shares the same
                // static YesAllFlag and NoAllFlag.
                if (System.IO.File.Exists(savename))
                {
                    if (CTMessageBox.NoAllFlag)
                    {
                        return false;
                    }

                    if (!CTMessageBox.YesAllFlag && !CTMessageBox.NoAllFlag)
                    {
                        CTMessageBox ctMsg = new CTMessageBox();

                        //上書したいファイル、上書取消、一括上書、一括上書取消文字列を渡して, ボタンの押下結果を返す
                        int result = ctMsg.Show(savename);

                        if (result == 1)
                        {
                            CTMessageBox.YesAllFlag = true;
                        }
                        else if (result == 2)
                        {
                            return false;
                        }
                        else if (result == 3)
                        {
                            CTMessageBox.NoAllFlag = true;
                            return false;
                        }
                    }

                    //指定されたファイルに上書きできるかチェック
                    okFlag = CanBeOverwritten(savename);

                    //入力ファイル名に対して、カプセル化処理を施す必要があるかどうか
                    if ("-1".Equals(okFlag))
                    {
                        if (fileCnt > 1)
                        {
                            msg = CTMessage.MESSAGE001 + Environment.NewLine
                                + CTMessage.MESSAGE000 + Environment.NewLine + "(" + savename + ")";

                            cmb = new CTMessageBox2();

                            DialogResult ret = cmb.Show("Dordavik Encryption",
                                msg, 2, "q");

                            if (ret.Equals(DialogResult.No))
                            {
                                stopFlg = true;
                            }
                        }
                        else
                        {
                            msg = CTMessage.MESSAGE001 + Environment.NewLine
                            + "(" + savename + ")";

                            cmb = new CTMessageBox2();

                            cmb.Show("Dordavik Encryption", msg, 1, "e");
                        }
                        return false;
                    }

                    if ("-2".Equals(okFlag))
                    {
                        if (fileCnt > 1)
                        {
                            msg = CTMessage.MESSAGE002 + Environment.NewLine
                                + CTMessage.MESSAGE000 + Environment.NewLine + "(" + savename + ")";

                            cmb = new CTMessageBox2();

                            DialogResult ret = cmb.Show("Dordavik Encryption",
                                msg, 2, "q");

                            if (ret.Equals(DialogResult.No))
                            {
                                stopFlg = true;
                            }
                        }
                        else
                        {
                            msg = CTMessage.MESSAGE002 + Environment.NewLine
                                + "(" + savename + ")";

                            cmb = new CTMessageBox2();

                            cmb.Show("Dordavik Encryption", msg, 1, "e");
                        }
                        return false;
                    }
                }

                //指定されたファイルのフォルダを取得する
                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(savename)))
                {
                    //指定されたファイルのフォルダが存在しない場合には作成する
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(savename));
                }

                if (!Constants.NOT_CONVERT.Equals(conData.TransformType))
                {
                    if (hasPrinter)
                    {
                        htable = new Hashtable();

                        tempBasePath = GetTempBasePath();
                        // The whole folder is passed to ConvertDocuments, so htable may hold
                        // converted copies for any file in the tree.
                        if (ConvertDocuments(basePath, tempBasePath, new String[]{dir}, ref htable, conData.TransformType, ref cnt) == false)
                        {
                            stopFlg = true;
                            return false;
                        }
                    }
                }

                //入力フォルダ以下のパスを取得する
                files = System.IO.Directory.GetFiles(dir, "*", System.IO.SearchOption.AllDirectories);

                // Files listed here are skipped when entries are added. The match is by exact path
                // string, so these paths must use the same form that Directory.GetFiles returns.
                ArrayList remainsFiles = GetAllFilesWithoutReadPrivilege(dir);

                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(System.Text.Encoding.GetEncoding("shift-jis")))
                {
                    //パスワードを設定する
                    zip.Password = pwd;
                    //zip64符号化を施す
                    zip.UseZip64WhenSaving = Ionic.Zip.Zip64Option.AsNecessary;
                    zip.BufferSize = 4096;

                    zip.SaveProgress += new EventHandler<SaveProgressEventArgs>(this.SaveProgress);

                    //ZIPにフォルダを登録する
                    zip.AddDirectory(dir, System.IO.Path.GetFileName(dir) );

                    //フォルダのエントリーを取り出す
                    Ionic.Zip.ZipEntry[] zes = new Ionic.Zip.ZipEntry[zip.Entries.Count];
                    // The entries are copied into an array first, because entries are removed from
                    // zip.Entries in the loop below.
                    zip.Entries.CopyTo(zes, 0);

                    //ファイルを削除する(フォルダのエントリーのみの登録とする。ファイルは後で追加する。)
                    for(int i = 0; i < zes.Length; i++){
                        // AddDirectory is used only for its folder entries, so empty subfolders
                        // still appear in the archive. Files are added one by one below, so that
                        // converted copies and unreadable files can be handled per file.
                        ze = zes[i];
                        if (!ze.IsDirectory)
                        {
                            zip.RemoveEntry(ze);
                        }
                    }

                    for (int i = 0; i < files.Length; i++)
                    {
                        // stopFlg can change during the loop, through a dialog or pumped UI
                        // events, and it stops before anything is saved.
                        if (stopFlg)
                        {
                            return false;
                        }

                        if (remainsFiles.Contains(files[i])) 
                        {
                            continue;
                        }

                        //登録パスを取得する
                        folderName = System.IO.Path.GetDirectoryName(files[i]);
                        if (!folderName.EndsWith("\\"))
                        {
                            folderName = folderName.PadRight((folderName.Length + 1), '\\');
                        }
                        if (basePath.EndsWith("\\"))
                        {
                            basePath = basePath.TrimEnd("\\".ToCharArray());
                        }

                        //登録パスの基点はフォルダ名と同一とする。
                        folderName = folderName.Remove(0, basePath.Length);

                        //ファイルを登録する
                        if (htable != null && htable.Contains(files[i]))
                        {
                            // A file that maps to null has no converted copy and is left out of
                            // the archive without a message.
                            if (htable[files[i]] != null)
                            {
                                zip.AddFile(htable[files[i]].ToString(), folderName);
                            }
                        }
                        else
                        {
                            // Unconverted files go in under their relative folder. For example,
                            // dir C:\data\docs with base C:\data puts C:\data\docs\a\x.txt at
                            // \docs\a\.
                            zip.AddFile(files[i], folderName);
                        }
                    }

                    //ZIPファイルを生成
                    zip.Save(savename);

                }
                return true;
            }
            catch (Exception exc)
            {
                return false;
            }
            finally
            {
                // Deletes the temporary conversion folder whether the archive was saved, skipped
                // or failed.
                DeleteFolder(tempBasePath);
            }
        }

        //解凍処理の進行状況
        private void ExtractProgress(object sender, ExtractProgressEventArgs e)
        {
            // Cancelling makes DotNetZip stop extracting, and the resulting exception sends
            // ExtractZipFile to its catch block.
            if (stopFlg)
            {
                e.Cancel = true;
                return;
            }

            String path = null;

            switch (e.EventType)
            {
                case ZipProgressEventType.Extracting_EntryBytesWritten:
                    // Uses the same formula as SaveProgress: done plus bytes written, times 100,
                    // divided by allSize.
                    prog2.Position = (int)((curSize + e.BytesTransferred) * 100 / allSize);
                    prog2.Text = prog2.Position.ToString() + "%";
                    prog2.Refresh();
                    Application.DoEvents();
                    break;
                case ZipProgressEventType.Extracting_AfterExtractEntry:
                    // After each entry that is not a directory, the extracted path is built under
                    // zipBasePath with backslashes, so zipBasePath must match the folder being
                    // extracted to.
                    if (!System.IO.Directory.Exists(e.CurrentEntry.FileName))
                    {
                        path = System.IO.Path.Combine(zipBasePath, e.CurrentEntry.FileName);

                        path = path.Replace('/', '\\');

                        // tempUnzipFile collects every path written in this run, including files
                        // whose overwrite was declined.
                        tempUnzipFile.Add(path);

                        // When overWriteFlag is set, the entry was already counted in the
                        // would-overwrite branch, so it is not counted again here.
                        if (!overWriteFlag && !System.IO.Directory.Exists(path))
                        {
                            decryptionSuccessCnt++;
                        }

                        // overWriteFlag covers only the entry just processed, so it is cleared
                        // before the next one.
                        overWriteFlag = false;
                    }
                    // curSize moves forward for every entry, directories included, so the
                    // percentage matches the total size.
                    curSize += e.CurrentEntry.UncompressedSize;
                    break;
                case ZipProgressEventType.Extracting_BeforeExtractEntry:
                    break;
                // Fires only when an entry is extracted with InvokeExtractProgressEvent and its
                // target already exists. Setting ExtractExistingFile in this handler decides what
                // DotNetZip does with that entry.
                case ZipProgressEventType.Extracting_ExtractEntryWouldOverwrite:
                    if (!System.IO.Directory.Exists(e.CurrentEntry.FileName))
                    {
                        path = System.IO.Path.Combine(zipBasePath, e.CurrentEntry.FileName);

                        path = path.Replace('/', '\\');

                        CTMessageBox ctMsg = null;

                        // Answers 1 and 3 are "apply to all" choices, and overwriteAnswer keeps
                        // them between entries, so no further prompt is shown. After an answer of
                        // 0 or 2, the next conflict asks again.
                        if (overwriteAnswer != 1 && overwriteAnswer != 3)
                        {
                            ctMsg = new CTMessageBox();

                            //複数ファイルを処理する場合のみ「一括上書」と「一括上書取消」のボタンが表示できる
                            CTMessageBox.MultiFileFlag = multiEntryFlag;

                            //上書したいファイル、上書取消、一括上書、一括上書取消文字列を渡して, ボタンの押下結果を返す
                            overwriteAnswer = ctMsg.Show(path);
                        }

                        // Tells the after-extract branch that this entry has already been counted.
                        overWriteFlag = true;

                        // Answers 0 and 1 overwrite and count as a success. Answers 2 and 3 keep
                        // the existing file, count as a failure and clear curUnZipFlag.
                        if (overwriteAnswer == 0 ||  overwriteAnswer == 1)
                        {
                            e.CurrentEntry.ExtractExistingFile = Ionic.Zip.ExtractExistingFileAction.OverwriteSilently;
                            decryptionSuccessCnt++;
                        }
                        else if (overwriteAnswer == 2 || overwriteAnswer == 3)
                        {
                            e.CurrentEntry.ExtractExistingFile = Ionic.Zip.ExtractExistingFileAction.DoNotOverwrite;
                            decryptionFailureCnt++;
                            curUnZipFlag = false;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Relies on DotNetZip to check whether the file is a readable ZIP archive.
        /// </summary>
        private bool IsZipFile(System.String zipFile)
        {
            return Ionic.Zip.ZipFile.IsZipFile(zipFile);
        }

        //解凍処理(パスワード無しの場合)
        private bool ExtractZipFile(System.String zipFile, System.String savePath)
        {
            // An empty password means ExtractZipFile does not set zip.Password at all.
            return ExtractZipFile(zipFile, savePath, string.Empty);
        }
        /// <summary>
        /// Tries each password in turn and stops at the first full extraction that succeeds. An
        /// empty list or all passwords failing gives false.
        /// </summary>
        private bool ExtractZipFile(System.String zipFile, System.String savePath, ArrayList pwdList)
        {
            try
            {
                //復号化可能なパスワードをチェックする。複数のパスワードを試し、復号化可能ならば、 
                //ループを中止する。
                foreach (string password in pwdList)
                {
                    // A wrong password makes the inner call fail and roll back its placeholder, so
                    // the next password starts from the same files on disk.
                    if (ExtractZipFile(zipFile, savePath, password))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception exe)
            {
                return false;
            }
        }

        //解凍処理
        private bool ExtractZipFile(System.String zipFile, System.String savePath, System.String password)
        {
            String tempPath = null;
            String path = null;
            // Only the first file entry gets the backup treatment below. firstFlag changes from
            // "0" to "1" once that entry has been handled.
            String firstFlag = "0";

            try
            {
                // Reads entry names as Shift-JIS, matching the encoding the compress methods
                // write.
                using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(zipFile, new ReadOptions { Encoding = System.Text.Encoding.GetEncoding("shift-jis") }))
                {
                    // With a null or empty password, no password is set, so only unencrypted
                    // entries can be extracted.
                    if (!string.IsNullOrEmpty(password))
                    {
                        zip.Password = password;
                    }

                    zip.ExtractProgress += new EventHandler<ExtractProgressEventArgs>(this.ExtractProgress);

                    // Entries whose resolved path would fall outside savePath, for example ones
                    // starting with ../, are skipped and counted neither as successes nor as
                    // failures.
                    foreach (Ionic.Zip.ZipEntry entry in zip.Entries)
                    {
                        // 解凍先フォルダの外を指すエントリーは解凍しない
                        if (!IsEntryInsideFolder(savePath, entry.FileName))
                        {
                            continue;
                        }

                        // path and tempPath are set here only once and keep pointing at the first
                        // file's target for the later checks.
                        if (!entry.IsDirectory && firstFlag.Equals("0"))
                        {
                            firstFlag = "1";
                        
                            // 解凍後のファイルの保存先
                            path = CombinePath(savePath, entry.FileName);

                            if (System.IO.File.Exists(path))
                            {
                                // 同じファイルをリネーム
                                tempPath = CombinePath(System.IO.Path.GetDirectoryName(path), System.Guid.NewGuid().ToString());
                                // The existing file is moved to a GUID-named file in the same
                                // folder, so it can be restored if this extraction fails or is
                                // declined.
                                System.IO.File.Move(path, tempPath);

                                // 0kのファイルを作造
                                System.IO.FileStream fs = System.IO.File.Create(path);
                                // The empty file left in place keeps the target existing, so
                                // extraction goes through the would-overwrite prompt in
                                // ExtractProgress.
                                fs.Close();
                            }
                        }

                        entry.UseUnicodeAsNecessary = true;
                        // InvokeExtractProgressEvent passes every conflict with an existing file
                        // to ExtractProgress, which chooses whether to overwrite.
                        entry.Extract(savePath, ExtractExistingFileAction.InvokeExtractProgressEvent);

                        if (path != null && System.IO.File.Exists(path))
                        {
                            // ファイルの中に文字がないかのチェック。なければ、解凍先のファイルを削除し、１個元に戻す
                            System.IO.FileInfo fileInfo = new System.IO.FileInfo(path);
                            long fileLength = fileInfo.Length;

                            // A zero-length target next to a saved backup means the placeholder
                            // was not overwritten, for example after the user declined. The backup
                            // is then moved back to restore the original file.
                            if (fileLength == 0 && tempPath != null && System.IO.File.Exists(tempPath))
                            {
                                // ０K
                                System.IO.File.Delete(path);
                                System.IO.File.Move(tempPath, path);
                            }
                        }

                        // テンプファイル削除
                        if (tempPath != null && System.IO.File.Exists(tempPath))
                        {
                            // When the backup is still present, the new content has replaced the
                            // placeholder, so the original copy is no longer needed.
                            System.IO.File.Delete(tempPath);
                        }
                    }
                }

                return true;
            }
            catch (Exception exe)
            {
                // Any failure, including a wrong password or a cancel, ends up here. The steps
                // below put back the original first file if its backup still exists.
                try
                {
                    // 解凍先ファイル削除 (元のファイルがテンプに残っている時だけ)
                    if (tempPath != null && System.IO.File.Exists(tempPath) && System.IO.File.Exists(path))
                    {
                        // The partial or placeholder target is removed only when a backup exists
                        // to replace it.
                        System.IO.File.Delete(path);
                    }

                    // テンプファイルを元に戻す
                    if (tempPath != null && System.IO.File.Exists(tempPath))
                    {
                        // Errors during the restore are swallowed, so the caller always gets false
                        // from this path.
                        System.IO.File.Move(tempPath, path);
                    }
                }
                catch (Exception exe1)
                {
                }
                return false;
            }
        }

        //エントリーの解凍先が指定フォルダ以下に収まるかどうか
        private static bool IsEntryInsideFolder(System.String folder, System.String entryName)
        {
            // An empty or null folder is treated as the current directory. GetFullPath also
            // resolves .. and . segments, so the comparison is made on real paths.
            string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            // Adding a trailing backslash stops a sibling folder like C:\out2 from passing as
            // inside C:\out.
            if (!root.EndsWith("\\"))
            {
                root = System.IO.Path.GetFullPath(root + "\\");
            }
            // Forward slashes in entry names become backslashes before combining. A rooted entry
            // name replaces root in Path.Combine, so it is judged by its own location.
            string target = System.IO.Path.GetFullPath(System.IO.Path.Combine(root, entryName.Replace('/', '\\')));
            // For example, with folder C:\out, entry a/b.txt resolves to C:\out\a\b.txt and
            // passes, while ../x.txt resolves to C:\x.txt and fails. The comparison ignores case,
            // as Windows paths do.
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// カプセル化処理のメッセージを送る
        /// </summary>
        /// <param name="hwnd">受け取るウィンドウのハンドル</param>
        public static void SendParas(IntPtr hwnd)
        {
            // PostMessage queues the message and returns at once, without waiting for the target
            // window to handle it.
            PostMessage(hwnd, MainForm.WM_CRYPTION_MSG, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// トレーアイコンの更新メッセージを送る
        /// </summary>
        /// <param name="hwnd">受け取るウィンドウのハンドル</param>
        public static void RenewTrayIcon(IntPtr hwnd)
        {
            PostMessage(hwnd, MainForm.WM_RENEW_TRAYICON, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Viewerのメインフォームを表示する。
        /// </summary>
        /// <param name="hwnd">受け取るウィンドウのハンドル</param>
        public static void ShowMainform(IntPtr hwnd)
        {
            PostMessage(hwnd, MainForm.WM_SHOW_MAINFORM, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// 暗号化・複合化プログレスをViewerに通知する。
        /// </summary>
        /// <param name="title">フォームのタイトル</param>
        /// <param name="progress">プログレスの進度値</param>
        public static void SendEncOrDecProgress(string title, int progress)
        {
            // Finds the receiving window by its exact caption, so the title must match that
            // window's current text.
            IntPtr hwnd = FindWindow(null, title);

            // The progress value goes in wParam, and lParam is unused.
            PostMessage(hwnd, MainForm.WM_USER_PROGRESS, new IntPtr(progress), IntPtr.Zero);
        }

        /// <summary>
        /// Resolves a path against the current directory with no other normalisation. For example,
        /// current C:\work\ and path \sub\f.txt give C:\work\sub\f.txt.
        /// </summary>
        private static string GetFullPath(string path)
        {
            string currentPath = null;
            string absolutePath = null;

            currentPath = Environment.CurrentDirectory;

            if (!System.IO.Path.IsPathRooted(path))
            {
                // The two regexes strip trailing backslashes from the current directory and
                // leading ones from the path, so exactly one separator joins them.
                absolutePath = Regex.Replace(currentPath, @"\\*$", "") + "\\" + Regex.Replace(path, @"^\\*", "");
            }
            else
            {
                absolutePath = path;
            }

            //最後の"\\"は削除する
            absolutePath = absolutePath.TrimEnd("\\".ToCharArray());
            // Trailing backslashes are removed from rooted paths as well, so C:\ comes back as C:.
            return absolutePath;
        }

        /// <summary>
        /// Fills conData from the form controls and registry values. The encryption branch sets
        /// algorithm, pack, unit, delete, output type and transform type. The decryption branch
        /// sets only DeleteFile and DecSavePath.
        /// </summary>
        private void InitializeConData(bool isEnc)
        {
            String encFormat = null;

            if (isEnc)
            {

                //カプセル化方法
                encFormat = ReadRegisterKey("CRYPTION_ALGORITHM");
                // With no CRYPTION_ALGORITHM value, the algorithm defaults to TripleDES. Otherwise
                // the value is mapped through GetAlgorithm.
                if (string.IsNullOrEmpty(encFormat))
                {
                    conData.Algorithm = CryptionData.ServiceProviderEnum.TripleDES.ToString();
                }
                else
                {
                    conData.Algorithm = GetAlgorithm(encFormat).ToString();
                }

                //カプセル化対象
                if (chkPack.Checked)
                {
                    conData.CompressFile = "1";
                }
                else
                {
                    conData.CompressFile = "0";
                }

                //カプセル化単位
                if (rdoEachCryption.Checked)
                {
                    conData.CompressFolder = "0";
                }
                else
                {
                    conData.CompressFolder = "1";
                }

                //ファイルの削除可否有無
                if (rdoEnDelete.Checked)
                {
                    conData.DeleteFile = "1";
                }
                else
                {
                    conData.DeleteFile = "0";
                }

                // Filename and the save paths are cleared, so values from an earlier run are not
                // carried over.
                conData.Filename = null;

                //出力フォーマット
                if (rdoOutExe.Checked)
                {
                    // If none of the three output radio buttons is checked, OutputType keeps its
                    // previous value.
                    conData.OutputType = "EXE";
                }
                else if (rdoOutHcf.Checked)
                {
                    conData.OutputType = "HCF";
                }
                else if (rdoOutZip.Checked)
                {
                    conData.OutputType = "ZIP";
                }

                conData.EncSavePath = null;

                // With no CONVERT_TYPE value, conversion is turned off through NOT_CONVERT.
                // Otherwise the stored value is used directly as the transform type.
                encFormat = ReadRegisterKey("CONVERT_TYPE");
                if (string.IsNullOrEmpty(encFormat))
                {
                    conData.TransformType = Constants.NOT_CONVERT;
                }
                else
                {
                    conData.TransformType = encFormat;
                }

            }
            else
            {
                //ファイルの削除有無
                if (rdoDelete.Checked)
                {
                    // "1" and "0" are the flag strings used throughout conData.
                    conData.DeleteFile = "1";
                }
                else
                {
                    conData.DeleteFile = "0";
                }
                conData.DecSavePath = null;
            }
        }

        //リモート(統括から実行された)場合、変換を含めたプロパティをオブジェクトから受け取る
        private void InitializeConData(ConditionData cd, bool isRemote, bool isEnc)
        {
            // Fills conData from a passed ConditionData. Remote calls get fixed settings: HCF
            // output, no conversion, TripleDES, delete on, and pack on for both file and folder.
            // Local calls use each cd value when it is not empty, and otherwise fall back to the
            // form controls or the registry.
            String encFormat = null;

            //リモートからの呼び出し(暗号化処理の場合)
            if (isRemote && isEnc)
            {
                // Remote encryption always deletes the source and takes Filename from cd, and it
                // ignores cd's other option flags.
                conData.OutputType = "HCF";
                conData.TransformType = Constants.NOT_CONVERT;
                conData.EncSavePath = cd.EncSavePath;
                conData.DecSavePath = cd.DecSavePath;
                conData.DeleteFile = "1";
                conData.CompressFolder = "1";
                conData.CompressFile = "1";
                conData.Algorithm = CryptionData.ServiceProviderEnum.TripleDES.ToString();
                conData.Filename = cd.Filename;
            }
            else if (isRemote && !isEnc)
            {
                conData.OutputType = "HCF";
                conData.TransformType = Constants.NOT_CONVERT;
                conData.EncSavePath = cd.EncSavePath;
                conData.DecSavePath = cd.DecSavePath;
                
                // Remote decryption takes the delete flag from cd when given, with "0" as the
                // default.
                if (!string.IsNullOrEmpty(cd.DeleteFile))
                {
                    conData.DeleteFile = cd.DeleteFile;
                }
                else 
                {
                    conData.DeleteFile = "0";
                }
                conData.CompressFolder = "1";
                conData.CompressFile = "1";
                conData.Algorithm = CryptionData.ServiceProviderEnum.TripleDES.ToString();
                conData.Filename = null;
            }
            else if (!isRemote)
            {
                //暗号化
                if (isEnc)
                {
                    //出力フォーマット
                    if (!string.IsNullOrEmpty(cd.OutputType))
                    {
                        // A non-empty cd.OutputType is used as it is, without checking it against
                        // EXE, HCF or ZIP.
                        conData.OutputType = cd.OutputType;
                    }
                    else if (rdoOutExe.Checked)
                    {
                        conData.OutputType = "EXE";
                    }
                    else if (rdoOutHcf.Checked)
                    {
                        conData.OutputType = "HCF";
                    }
                    else if (rdoOutZip.Checked)
                    {
                        conData.OutputType = "ZIP";
                    }

                    //文書変換方法
                    if (string.IsNullOrEmpty(cd.TransformType))
                    {
                        // An empty cd.TransformType falls back to the registry, just as in the
                        // form-only overload.
                        encFormat = ReadRegisterKey("CONVERT_TYPE");
                        if (string.IsNullOrEmpty(encFormat))
                        {
                            conData.TransformType = Constants.NOT_CONVERT;
                        }
                        else
                        {
                            conData.TransformType = encFormat;
                        }
                    }
                    else if ("MDI".Equals(cd.TransformType.ToUpper()))
                    {
                        // "MDI" and "XPS" are matched without regard to case and replaced by the
                        // matching virtual printer name.
                        conData.TransformType = GetVirtualPrinterName(Constants.MDI_PRINTER);
                    }
                    else if ("XPS".Equals(cd.TransformType.ToUpper()))
                    {
                        conData.TransformType = GetVirtualPrinterName(Constants.XPS_PRINTER);
                    }
                    else
                    {
                        // Any other non-empty transform type leaves TransformType null. null does
                        // not equal NOT_CONVERT, so the compress methods still take their
                        // conversion branch when a printer is present.
                        conData.TransformType = null;
                    }

                    conData.EncSavePath = cd.EncSavePath;
                    conData.DecSavePath = cd.DecSavePath;

                    //文書パックフラグ
                    if (!string.IsNullOrEmpty(cd.CompressFile))
                    {
                        // Pack, unit and delete flags each prefer cd's string, then the matching
                        // form control.
                        conData.CompressFile = cd.CompressFile;
                    }
                    else if (chkPack.Checked)
                    {
                        conData.CompressFile = "1";
                    }
                    else
                    {
                        conData.CompressFile = "0";
                    }

                    //カプセル化単位
                    if (!string.IsNullOrEmpty(cd.CompressFolder))
                    {
                        conData.CompressFolder = cd.CompressFolder;
                    }
                    else if (rdoEachCryption.Checked)
                    {
                        conData.CompressFolder = "0";
                    }
                    else
                    {
                        conData.CompressFolder = "1";
                    }

                    //ファイルの削除可否フラグ
                    if (!string.IsNullOrEmpty(cd.DeleteFile))
                    {
                        conData.DeleteFile = cd.DeleteFile;
                    }
                    else if (rdoEnDelete.Checked)
                    {
                        conData.DeleteFile = "1";
                    }
                    else
                    {
                        conData.DeleteFile = "0";
                    }

                    conData.Filename = null;

                    //暗号化アルゴリズム
                    if (!string.IsNullOrEmpty(cd.Algorithm))
                    {
                        // A non-empty cd.Algorithm goes through GetAlgorithm. When it is empty,
                        // the registry value or TripleDES is used, as in the form-only overload.
                        conData.Algorithm = GetAlgorithm(cd.Algorithm).ToString();
                        
                    }else{
                        encFormat = ReadRegisterKey("CRYPTION_ALGORITHM");
                        if (string.IsNullOrEmpty(encFormat))
                        {
                            conData.Algorithm = CryptionData.ServiceProviderEnum.TripleDES.ToString();
                        }
                        else
                        {
                            conData.Algorithm = GetAlgorithm(encFormat).ToString();
                        }
                    }
                }
                else
                {
                    //ファイルの削除可否フラグ
                    if (!string.IsNullOrEmpty(cd.DeleteFile))
                    {
                        // Local decryption takes the delete flag from cd or the rdoDelete button,
                        // and copies both save paths from cd.
                        conData.DeleteFile = cd.DeleteFile;
                    }
                    else if (rdoDelete.Checked)
                    {
                        conData.DeleteFile = "1";
                    }
                    else
                    {
                        conData.DeleteFile = "0";
                    }
                    conData.EncSavePath = cd.EncSavePath;
                    conData.DecSavePath = cd.DecSavePath;
                }
            }
        }
    }
}
