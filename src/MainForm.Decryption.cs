/*
 * Runs the decryption side of the main window. DecryptFiles checks the output folder, resets
 * shared counters and lists, then walks the dropped items. It extracts ZIP archives with no key,
 * with stored keys or with a typed key, and hands other files and folders to the per-file and
 * per-folder decryptors. Archives queued in decZipFile, decZipBasePath and decZipRootFiles are
 * unpacked afterwards, and any unpacked file that is still encrypted goes back into DecryptFiles
 * as a re-decryption pass, so the counts keep adding up. DecryptOneFileForTempUse runs the same
 * pipeline for one file and updates no counts itself, while StartDecProgressBar and
 * StopDecProgressBar bracket a run and the static stopFlg ends it early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Resources;
using System.Windows.Forms;
using System.IO;
using Framework.Controls;
using System.Management;
using Ionic.Zip;
namespace CryptionTool
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// 対象ファイルを復号する.
        /// </summary>
        /// <param name="files">対象ファイル名配列.</param>
        /// <param name="isReDecryption">再復号チェック</param>
        /// <param name="rootFiles">親ディレクトリ配列.</param>
        private void DecryptFiles(string[] files, bool isReDecryption, string[] rootFiles)
        {
            string parentPath = null;
            try
            {
                #region ---選択した要素判定---
                //選択した要素がファイルの場合はマルチウィンドウしない
                if (files.Length == 1)
                {
                    // A single dropped item turns off multi-file message mode. The finally block
                    // sets it back to true, and the folder branch turns it on again for a folder's
                    // contents.
                    CTMessageBox.MultiFileFlag = false;
                }
                //設定ファイル値チェック
                string modifyPath = txtPath.Text.Trim();
                // A save folder from the settings data takes priority over the text box. It also
                // forces the output checks below even when the specify-folder option is not
                // selected. The text box value is trimmed, so a box holding only spaces counts as
                // empty.
                bool isSetFlg = false;
                if (!String.IsNullOrEmpty(this.conData.DecSavePath))
                {
                    isSetFlg = true;
                    modifyPath = this.conData.DecSavePath;
                }
                if (rdoModifyPath.Checked || isSetFlg)
                {
                    if (modifyPath.Equals(""))
                    {
                        CTMessageBox2 box = new CTMessageBox2();
                        String message2 = CTMessage.MESSAGE211; // FOLDER_IS_NOT_ENTERED
                        box.Show(CTMessage.MainText, message2, CTMessageBox2.BTN_OK, CTMessageBox2.IMG_ERROR);
                        return;
                    }
                }
                //出力パス存在チェック
                if (rdoModifyPath.Checked || isSetFlg)
                {
                    if (!modifyPath.Equals("")) // 「指定した場所に保存する」が選択された場合
                    {
                        // An invalid path or a read-only output folder stops the whole run before
                        // any state is reset or the progress bar starts.
                        if (!IsValidPath(modifyPath))
                        { // 不正なパスかチェック
                            CTMessageBox2 box = new CTMessageBox2();
                            String message2 = CTMessage.MESSAGE004 + System.Environment.NewLine + "(" + modifyPath + ")"; // OUTPUT_FOLDER_IS_NOT_FOUND
                            box.Show(CTMessage.MainText, message2, CTMessageBox2.BTN_OK, CTMessageBox2.IMG_ERROR);
                            return;

                        }
                        else if (IsReadOnlyDir(modifyPath))
                        {// 出力パスが読み取り専用字は終了
                            CTMessageBox2 box = new CTMessageBox2();
                            String message2 = CTMessage.MESSAGE002 + System.Environment.NewLine + "(" + modifyPath + ")"; // READ_ONLY_FOLDER_IS_SPECIFIED
                            box.Show(CTMessage.MainText, message2, CTMessageBox2.BTN_OK, CTMessageBox2.IMG_ERROR);
                            return;
                        }
                    }
                }

                // A re-decryption pass keeps the counters and lists, so results from the outer
                // pass carry into the single summary shown at the end.
                if (!isReDecryption) //通常復号だったら、結果情報などをクリアする.
                {
                    decryptionSuccessCnt = 0;
                    decryptionFailureCnt = 0;
                    decDeleteFile.Clear();
                    reDecryptionFile.Clear();
                    decRootFiles.Clear();
                    decZipRootFiles.Clear();
                    decNotDeleteFile.Clear();
                    decZipFile.Clear();
                    decZipBasePath.Clear();
                }
                // StartDecProgressBar also clears stopFlg, so a stop press from an earlier run
                // does not cancel this one. allSize is set after the call because that method
                // zeroes it.
                StartDecProgressBar();

                allSize = getAllSizeNew(files);// 復号ファイルの総バイト数（精度の問題から大きめに算出）
                string zipRootFile = null;
                #endregion

                #region --- メイン処理 ---
                for (int i = 0; i < files.Length; i++)
                {
                    // This loop runs on the UI thread, so DoEvents lets the stop button's click be
                    // handled between items, and the flag is checked right after. Returning here
                    // still goes through finally, which restores the window but shows no summary.
                    System.Windows.Forms.Application.DoEvents();
                    // 処理中止なら
                    if (MainForm.stopFlg)
                    {
                        return;
                    }

                    // ---- 対象ファイル(ディレクトリ）が存在しなかったら
                    if (!System.IO.File.Exists(files[i]) && !System.IO.Directory.Exists(files[i]))
                    {
                        // A missing item counts as one failure and is skipped; the remaining items
                        // still run.
                        CTMessageBox2 box = new CTMessageBox2();
                        String message2 = CTMessage.MESSAGE212 + System.Environment.NewLine + "(" + files[i] + ")"; // FILE_NOT_FOUND
                        box.Show(CTMessage.MainText, message2, CTMessageBox2.BTN_OK, CTMessageBox2.IMG_ERROR);
                        decryptionFailureCnt++;
                        continue;
                    }

                    // ---- 対象ファイル（ディレクトリ）が読み取り専用なら
                    if (rootFiles == null)
                    {
                        // With no roots given, each dropped item is its own root, so rootFiles[i]
                        // always lines up with files[i]. Re-decryption passes supply instead the
                        // outer file each nested file came from.
                        rootFiles = files;
                    }
                    if (System.IO.Directory.Exists(files[i]) && IsReadOnlyDir(files[i]))
                    {
                        CTMessageBox2 box = new CTMessageBox2();
                        String message2 = CTMessage.MESSAGE002 + System.Environment.NewLine + "(" + files[i] + ")"; // READ_ONLY_FOLDER_IS_SPECIFIED
                        box.Show(CTMessage.MainText, message2, CTMessageBox2.BTN_OK, CTMessageBox2.IMG_ERROR);
                        decryptionFailureCnt++;
                        continue;
                    }

                    // ---- 復号対象ファイルのディレクトリ名を取得
                    parentPath = System.IO.Path.GetDirectoryName(files[i]);
                    // When saving beside the source, the source's own folder must be writable.
                    // With a chosen output folder, only that folder was checked above.
                    if (rdoSamePath.Checked && IsReadOnlyDir(parentPath))
                    {
                        CTMessageBox2 box = new CTMessageBox2();
                        String message2 = CTMessage.MESSAGE002 + System.Environment.NewLine + "(" + parentPath + ")"; // READ_ONLY_FOLDER_IS_SPECIFIED
                        box.Show(CTMessage.MainText, message2, CTMessageBox2.BTN_OK, CTMessageBox2.IMG_ERROR);
                        decryptionFailureCnt++;
                        continue;
                    }

                    // ---- ZIPファイルなら
                    if (IsZipFile(files[i]) && !isXPSFile(files[i]))
                    {
                        // These fields are shared with the extraction code. tempUnzipFile gathers
                        // what this archive yields for saveUnZipInfo, and curUnZipFlag lets
                        // deleteUnZipFile queue the archive itself.
                        tempUnzipFile.Clear();
                        zipBasePath = parentPath;
                        overwriteAnswer = -1;
                        multiEntryFlag = isMultiEntry(files[i]);
                        curUnZipFlag = true;
                        // Keys are tried in order: no password, then every stored key from
                        // getAllSettingKey, then one key typed into EncryptionKeyInputForm. The
                        // stored-key attempt is skipped when none exist, and only the keyed paths
                        // call deleteUnZipFile.
                        if (ExtractZipFile(files[i], parentPath)) //まず素のパスワードを試し、成功したらそのまま
                        {
                            saveUnZipInfo(rootFiles[i]);
                        }
                        else
                        {
                            ArrayList allKey = getAllSettingKey();
                            if (allKey == null || allKey.Count < 1) //フォルダにセットされた暗号化キーがないということなので
                            {
                                EncryptionKeyInputForm inputForm = new EncryptionKeyInputForm();
                                inputForm.fileName = files[i];
                                DialogResult result = inputForm.ShowDialog();
                                if (result == DialogResult.OK)
                                {
                                    // The typed key is read from the encryptionKey field once the
                                    // dialog returns OK. A cancelled dialog or a wrong key counts
                                    // as one failure for the whole archive.
                                    string inputKey = encryptionKey;
                                    if (ExtractZipFile(files[i], parentPath, inputKey))
                                    {
                                        saveUnZipInfo(rootFiles[i]);
                                        deleteUnZipFile(files[i]);
                                    }
                                    else
                                    {
                                        decryptionFailureCnt++;
                                        continue;
                                    }
                                }
                                else
                                {
                                    decryptionFailureCnt++;
                                    continue;
                                }
                            }
                            else if (ExtractZipFile(files[i], parentPath, allKey))
                            {
                                saveUnZipInfo(rootFiles[i]);
                                deleteUnZipFile(files[i]);
                            }
                            else
                            {
                                // Every stored key failed, so the user gets one chance to type a
                                // key before the archive counts as a failure.
                                EncryptionKeyInputForm inputForm = new EncryptionKeyInputForm();
                                inputForm.fileName = files[i];
                                DialogResult result = inputForm.ShowDialog();
                                if (result == DialogResult.OK)
                                {
                                    string inputKey = encryptionKey;
                                    if (ExtractZipFile(files[i], parentPath, inputKey))
                                    {
                                        saveUnZipInfo(rootFiles[i]);
                                        deleteUnZipFile(files[i]);
                                    }
                                    else
                                    {
                                        decryptionFailureCnt++;
                                        continue;
                                    }
                                }
                                else
                                {
                                    decryptionFailureCnt++;
                                    continue;
                                }
                            }
                        }
                    }
                    else // ---- ZIPファイル以外
                    {
                        // ---- 1ファイルなら
                        if (System.IO.File.Exists(files[i]))
                        {
                            // DecryptOneFile returns 1 on success, -1 or -2 on failure and -9 when
                            // stopped. Any other value, such as 0, falls through without changing
                            // either count.
                            int result = DecryptOneFile(files[i], parentPath, ref decDeleteFile, isReDecryption, rootFiles[i], false, null);
                            if (result == -1) // 復号失敗
                            {
                                decryptionFailureCnt++;
                                continue;
                            }
                            else if (result == -2) // 復号失敗
                            {
                                decryptionFailureCnt++;
                                continue;
                            }
                            else if (result == -9) // 中止なら
                            {
                                return;
                            }
                            else if (result == 1) // 復号成功
                            {
                                decryptionSuccessCnt++;
                                continue;
                            }
                        }
                        else if (System.IO.Directory.Exists(files[i])) // ---- ディレクトリなら
                        {
                            // A folder holds many files, so multi-file message mode is turned back
                            // on. Only the stop code -9 is acted on here.
                            CTMessageBox.MultiFileFlag = true;
                            int result = DecryptDirectory(files[i], parentPath, ref decDeleteFile, isReDecryption);

                            if (result == -9) // 中止なら
                            {
                                return;
                            }

                        }
                    }
                }
                #endregion

                #region --- 後処理 ---

                // ---- zipファイル復号失敗時＆再復号の準備
                int decryptFailCntInFile = 0;
                int decryptSuccessCntInFile = 0;
                // The archives queued during the loop are unpacked now. decZipFile, decZipBasePath
                // and decZipRootFiles are parallel lists read with the same index j.
                if (decZipFile.Count > 0)
                {
                    // Progress restarts from zero, measured against the total uncompressed size of
                    // all queued archives instead of the estimate from getAllSizeNew.
                    curSize = 0;
                    allSize = 0;
                    //zipファイルの場合zipファイルの大きさから白紙の大きさを引かないと600%以上になることがある
                    allSize = FileCompressor.GetAllUncompressedFileSize((String[])decZipFile.ToArray(Type.GetType("System.String"))); 
                    //ファイル数を確定しないと正確な進捗ができない.
                    zippedFileCnt = decZipFile.Count;
                   
                    for (int j = 0; j < decZipFile.Count; j++)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        // 処理中止なら
                        if (MainForm.stopFlg)
                        {
                            return;
                        }
                        String[] zipFiles = FileCompressor.GetFileInfo((String)decZipFile[j]);
                        // zippedFileCnt is replaced for each archive with that archive's entry
                        // count, which is what the failure count below is measured against.
                        zippedFileCnt = zipFiles.Length;

                        ArrayList unpackFiles = new ArrayList(); //解凍したファイル情報.復号失敗したのはここ入ってない.
                        zipRootFile = (String)decZipRootFiles[j];
                        // Zipファイル復号
                        FileCompressor.UnpackZipFile((String)decZipFile[j], (String)decZipBasePath[j], this.prog2, ref unpackFiles, ref decNotDeleteFile);
                        System.IO.File.Delete((String)decZipFile[j]); // 復号済みの一時ファイルを削除
                        decryptSuccessCntInFile = unpackFiles.Count;
                        // Entries that were not unpacked are failures. An archive of 5 entries
                        // with 3 unpacked adds 2 to decryptionFailureCnt, and its root is then
                        // taken off decDeleteFile so the source stays on disk.
                        decryptFailCntInFile = zippedFileCnt - decryptSuccessCntInFile;
                        decryptionFailureCnt += decryptFailCntInFile;
                        if (decryptFailCntInFile > 0)
                        {
                            decDeleteFile.Remove(zipRootFile); //削除しない
                        }
                        // 処理中止なら
                        if (MainForm.stopFlg)
                        {
                            return;
                        }
                        // zipファイルの中に再復号できるのがあれば.
                        String temp = null;
                        for (int k = 0; k < unpackFiles.Count; k++)
                        {
                            temp = (String)unpackFiles[k];
                            // An unpacked file that is itself encrypted is not counted as a
                            // success yet. It is queued with its root for another pass unless
                            // decNotDeleteFile lists it as failed. With 3 unpacked and 1 of them
                            // still encrypted, 2 are added to the success count. Remote runs skip
                            // the second pass and treat such files as done.
                            if (IsReDecryption(temp) && !isRemote) //Remoteの場合、再暗号化ファイルがないのは使用者の責任なので１段階の復号にしておく
                            {
                                decryptSuccessCntInFile--; //成功した件数から減算する
                                if (!this.decNotDeleteFile.Contains(temp)) // 復号失敗ファイルではないなら、再復号の材料になるので
                                { 
                                    reDecryptionFile.Add(temp); //再復号対象リストに保存
                                    decRootFiles.Add(zipRootFile); //再復号対象ファイルに対応する親ファイルは保存
                                }
                            }
                            else
                            { //再復号じゃないなら自分だけで開けます
                                // Files that need no further pass are recorded against zipRootFile
                                // for the open step at the end.
                                SetOpenFile(temp, zipRootFile);
                            }
                        }
                        decryptionSuccessCnt += decryptSuccessCntInFile;
                    }
                }

                // ---- 再暗号化数があった場合.
                if (reDecryptionFile.Count > 0)
                {
                    // Both lists are copied to arrays before being cleared, because the recursive
                    // call refills the same shared lists.
                    String[] reDecryptTargets = (String[])reDecryptionFile.ToArray(Type.GetType("System.String"));
                    rootFiles = (String[])decRootFiles.ToArray(Type.GetType("System.String"));

                    // 再復号対象ファイルリストをクリア
                    reDecryptionFile.Clear();
                    decRootFiles.Clear();
                    decZipRootFiles.Clear();
                    decZipFile.Clear();
                    decZipBasePath.Clear();

                    // The nested call does its own post-processing and summary. This call then
                    // skips deletion and the summary, so they happen once, in the innermost pass
                    // that finds nothing left to re-decrypt.
                    InitializeConData(false);
                    // 再復号メソッド呼び出し
                    DecryptFiles(reDecryptTargets, true, rootFiles);

                }
                else
                {
                    // ---- 復号成功した要素を削除する.
                    if (decDeleteFile.Count > 0)
                    {
                        // Sources are deleted only here, after every pass. Roots of archives with
                        // failed entries were already taken out of the list.
                        DeleteFile(decDeleteFile);
                    }

                    // The bar is forced to 100 percent because the size totals are estimates and
                    // may not land exactly there.
                    prog2.Position = 100;
                    prog2.Text = prog2.Position.ToString() + "%";
                    prog2.Refresh();

                    // ---- 復号終了のメッセージを表示する
                    String message = CTMessage.MESSAGE206 + System.Environment.NewLine +
                            System.Environment.NewLine + CTMessage.MESSAGE207 +
                            decryptionSuccessCnt + System.Environment.NewLine +
                            CTMessage.MESSAGE208 + decryptionFailureCnt;

                    CTMessageBox2 box = new CTMessageBox2();
                    box.SetSuccessCnt(decryptionSuccessCnt);
                    bool openCheckedState = true;
                    string openChkValue = null;
                    // OPEN_CHK defaults to true; only a stored value of false, in any letter case,
                    // unchecks the open option.
                    openChkValue = ReadRegisterKey(Constants.OPEN_CHK);
                    if (openChkValue != null) {
                        if (openChkValue.ToLower().Equals("false")) {
                            openCheckedState = false;
                        }
                    }
                    box.SetOpenCheckedState(openCheckedState);

                    // Remote callers see the dialog only when something failed.
                    if (!isRemote || decryptionFailureCnt > 0) 
                    {
                        box.Show(CTMessage.MainText, message, CTMessageBox2.BTN_OK, CTMessageBox2.IMG_INFORMATION);
                    }
                    // Each record opens a file when OpenFileOrOpenDirFlag is true and a folder
                    // otherwise. The choice is saved to OPEN_CHK, but false is written only when
                    // at least one item succeeded.
                    if (box.GetOpenFlag() && !isRemote) 
                    {
                        for (int k = 0; k < decryptedFileInfos.Count; k++)
                        {
                            DecryptedFileInfo info = (DecryptedFileInfo)decryptedFileInfos[k];
                            if (info.OpenFileOrOpenDirFlag)
                            {
                                OpenFile(info.OpenedFileName);
                            }
                            else
                            { //OpenedFileNameをフォルダにするパターン
                                OpenDirectory(info.OpenedFileName);
                            }
                        }
                        WriteRegisterKey(Constants.OPEN_CHK, true);
                    }
                    else if (decryptionSuccessCnt > 0)
                    {
                        WriteRegisterKey(Constants.OPEN_CHK, false);
                    }
                }


                #endregion
            }
            catch (System.Exception)
            {
                // Any exception ends the run with the generic message, and the counts gathered so
                // far are not shown. It counts as a failure, so the finally block reports an
                // unfinished run to a remote caller as failed.
                decryptionFailureCnt++;
                String message = CTMessage.MESSAGE204;
                CTMessageBox2 box2 = new CTMessageBox2();
                box2.Show(CTMessage.MainText, message, CTMessageBox2.BTN_OK, CTMessageBox.IMG_ERROR);
            }
            finally
            {
                // A remote caller reads DecResult: 0 when any item failed, 1 otherwise. The write
                // is repeated until WriteRegisterKey returns true, and then the remote progress is
                // set to 100.
                if(isRemote){
                    String result = null;
                    if (decryptionFailureCnt > 0)
                    {
                        result = "0";
                    }
                    else
                    {
                        result = "1";

                    }
                    bool isWriteSuccess = WriteRegisterKey("DecResult", result);
                    while (!isWriteSuccess) //完了したのにレジストリ値が書き込めないことはないようなので.
                    {
                        isWriteSuccess = WriteRegisterKey("DecResult", result);
                    }
                    SendEncOrDecProgress(Constants.PROG_TITLE, 100);
                }
                // Shared state is reset on every exit, including stops and errors. The window is
                // restored, the all-yes and all-no answers are dropped, multi-file mode returns to
                // true, and collected keys and open records are cleared. In a re-decryption pass
                // this runs for the inner call and again for the outer one.
                StopDecProgressBar();
                CTMessageBox.YesAllFlag = false;
                CTMessageBox.NoAllFlag = false;
                CTMessageBox.MultiFileFlag = true;
                allInputKeys.Clear();
                this.decryptedFileInfos.Clear();
            }

        }
        //XPSファイルか判定する
        private bool isXPSFile(String fn)
        {
            // FileInfo.Extension keeps the leading dot, and only the file side is lowercased. So
            // Report.XPS gives .xps, which matches only if the constant is written in lower case
            // with its dot.
            FileInfo fileInfo = new FileInfo(fn);
            if (fileInfo.Extension.ToLower().Equals(Constants.XPS_EXTENSION))
            {
                return true;
            }
            return false;
        }
        private void deleteUnZipFile(String zipFile)
        {
            // The archive is queued for deletion only when the settings value DeleteFile is the
            // string 1 and curUnZipFlag is set, which DecryptFiles does before each archive.
            if ("1".Equals(this.conData.DeleteFile) && this.curUnZipFlag) //フラグだけでなく、一時解凍の場合はZipファイルを削除対象にしたい
            {
                this.decDeleteFile.Add(zipFile);
            }
        }
        private long getZipFileSize(String fileName)
        {
            long cntSize = 0;
            // Sums the uncompressed size of every entry. An empty archive gives 0, and a file
            // DotNetZip cannot read throws to the caller's catch.
            using (ZipFile zip = ZipFile.Read(fileName))
            {
                foreach (Ionic.Zip.ZipEntry entry in zip)
                {
                    cntSize += entry.UncompressedSize;
                }
            }
            return cntSize;
        }

        //単独か他を含んでいるか算定する
        private bool isMultiEntry(String fileName)
        {
            bool isMulti = false;
            using (ZipFile zip = ZipFile.Read(fileName))
            {
                // True only with more than one entry; one entry or none gives false.
                if (zip.Count > 1)
                {
                    isMulti = true;
                }
            }

            return isMulti;
        }

        //ZIPでない選択された最外殻ファイルには余計な付加があります
        private long getAllSizeNew(string[] files)
        {
            ArrayList fileList = new ArrayList();
            long allExSize = 0;
            for (int i = 0; i < files.Length; i++)
            {
                // ZIP archives add their entries' uncompressed size; every other item is collected
                // and measured in one GetAllSize call.
                if (IsZipFile(files[i])) //ZIPファイルの場合はhcfは存在しないので、素で計算していいはず
                {
                    allExSize += getZipFileSize(files[i]);
                }
                else
                {
                    fileList.Add(files[i]);
                }
            }
            long cntSize = 0;
            if (fileList.Count > 0)
            {
                string[] countFile = (string[])fileList.ToArray(Type.GetType("System.String"));
                GetAllSize(countFile, ref cntSize);
                // 867 bytes are taken off per non-ZIP top-level item, not per file inside a
                // folder. For example, two files of 6,000 and 4,000 bytes give 10,000 - 1,734 =
                // 8,266.
                cntSize = cntSize - 867 * fileList.Count;
            }
            return allExSize + cntSize;
        }
        //tempUnzipFileの情報内容に応じて、DecryptedFileInfoを保存する。
        private void saveUnZipInfo(string rootFile)
        {
            // Several extracted entries record their common parent folder from GetParentDir as the
            // thing to open. Exactly one entry records the file itself, and none records nothing.
            if (tempUnzipFile.Count > 1) //フォルダの場合は、複数解凍でも渡されてくるのは一つなので
            {
                DecryptedFileInfo info = new DecryptedFileInfo();
                info.RootFile = rootFile;
                info.OpenedFileName = GetParentDir(this.tempUnzipFile);
                info.OpenFileOrOpenDirFlag = false;
                this.decryptedFileInfos.Add(info);
            }
            else if (tempUnzipFile.Count == 1)
            { //ファイルの場合

                DecryptedFileInfo info = new DecryptedFileInfo();
                info.RootFile = rootFile;
                info.OpenedFileName = (String)this.tempUnzipFile[0];
                info.OpenFileOrOpenDirFlag = true;
                this.decryptedFileInfos.Add(info);
            }
        }

        /// <summary>
        /// 対象ファイルを一時復号する.
        /// </summary>
        /// <param name="inFile">入力一時復号ファイル名.</param>
        /// <param name="inBaseDir">入力ファイルの親ディレクトリ.</param>
        /// <param name="outBaseDir">出力ファイルの親ディレクトリ</param>
        /// <param name="isReDecryption">再一時復号かどうか</param>
        /// <param name="rootFile">親ファイル.</param>
        private bool DecryptOneFileForTempUse(string inFile, string inBaseDir, string outBaseDir, bool isReDecryption, string rootFile)
        {
            try
            {
                #region ---対象ファイル判定---
                // The lists are reset as in DecryptFiles, but the success and failure counters are
                // left alone.
                if (!isReDecryption) //通常復号だったら、結果情報などをクリアする.
                {
                    decDeleteFile.Clear();
                    reDecryptionFile.Clear();
                    decRootFiles.Clear();
                    decZipRootFiles.Clear();
                    decNotDeleteFile.Clear();
                    decZipFile.Clear();
                    decZipBasePath.Clear();
                } 
                // With no root given, the file is its own root for any nested re-decryption.
                if (rootFile == null)
                {
                    rootFile = inFile;
                }

                System.Windows.Forms.Application.DoEvents();
                // 処理中止なら
                if (MainForm.stopFlg)
                {
                    return false;
                }

                // ---- 対象ファイル(ディレクトリ）が存在しなかったら
                if (!System.IO.File.Exists(inFile))
                {
                    CTMessageBox2 box = new CTMessageBox2();
                    String message2 = CTMessage.MESSAGE212 + System.Environment.NewLine + "(" + inFile + ")"; // FILE_NOT_FOUND
                    box.Show(CTMessage.MainText, message2, CTMessageBox2.BTN_OK, CTMessageBox2.IMG_ERROR);
                    return false;
                }
                #endregion

                #region ---1ファイル復号処理---
                if (System.IO.File.Exists(inFile))
                {
                    // DecryptOneFile is called with true and outBaseDir as the output folder. Only
                    // results 1 and 0 continue; every other code, including -9 for a stop, returns
                    // false.
                    int result = DecryptOneFile(inFile, inBaseDir, ref decDeleteFile, isReDecryption, rootFile, true, outBaseDir);
                    if (result != 1 && result != 0) //内部から呼ばれるマルチからのことを考慮する
                    {
                        return false;
                    }

                }
                else
                {
                    return false;
                }
                #endregion

                #region --- 後処理 ---

                // ---- zipファイル復号失敗時＆再復号の準備
                int decryptFailCntInFile = 0;
                int decryptSuccessCntInFile = 0;
                // This is the same unpack step as in DecryptFiles, but failed entries only keep
                // the root from deletion and no counts are updated.
                if (decZipFile.Count > 0)
                {
                    curSize = 0;
                    allSize = 0;
                    //zipファイルの場合zipファイルの大きさから白紙の大きさを引かないと600%以上になることがある
                    allSize = FileCompressor.GetAllUncompressedFileSize((String[])decZipFile.ToArray(Type.GetType("System.String")));
                    //ファイル数を確定しないと正確な進捗ができないので
                    zippedFileCnt = decZipFile.Count;

                    for (int j = 0; j < decZipFile.Count; j++)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        // 処理中止なら
                        if (MainForm.stopFlg)
                        {
                            return false;
                        }

                        String[] zipFiles = FileCompressor.GetFileInfo((String)decZipFile[j]);
                        zippedFileCnt = zipFiles.Length;

                        ArrayList unpackFiles = new ArrayList(); //解凍したファイル情報.復号失敗したのはここ入ってない.

                        rootFile = (String)decZipRootFiles[j];
                        // Zipファイル復号
                        FileCompressor.UnpackZipFile((String)decZipFile[j], (String)decZipBasePath[j], this.prog2, ref unpackFiles, ref decNotDeleteFile);
                        System.IO.File.Delete((String)decZipFile[j]); // 復号済みの一時ファイルを削除
                        decryptSuccessCntInFile = unpackFiles.Count;
                        decryptFailCntInFile = zippedFileCnt - decryptSuccessCntInFile;

                        if (decryptFailCntInFile > 0)
                        {
                            decDeleteFile.Remove(rootFile); //削除しない
                        }
                        // 処理中止なら
                        if (MainForm.stopFlg)
                        {
                            return false;
                        }
                        // zipファイルの中に再復号できるのがあれば.
                        String temp = null;
                        for (int k = 0; k < unpackFiles.Count; k++)
                        {
                            temp = (String)unpackFiles[k];
                            // Nested encrypted files are queued with their root unless they are
                            // listed as failed. Unlike DecryptFiles, remote runs are not exempt
                            // here.
                            if (IsReDecryption(temp) && !decNotDeleteFile.Contains(temp))
                            { // ---- 復号失敗ファイルではないなら、
                                reDecryptionFile.Add(temp);
                                decRootFiles.Add(rootFile);
                            }
                        }
                    }
                }

                // ---- 再暗号化数があった場合.
                if (reDecryptionFile.Count > 0)
                {
                    // Each queued file gets its own recursive call, with the shared lists cleared
                    // before it; the arrays hold the snapshot. The return values of these calls
                    // are ignored, so this method returns true whenever its own file succeeded.
                    String[] reDecryptTargets = (String[])reDecryptionFile.ToArray(Type.GetType("System.String"));
                    String[] reDecryptRoots = (String[])decRootFiles.ToArray(Type.GetType("System.String"));

                    // 再復号メソッド呼び出し
                    for (int i = 0; i < reDecryptTargets.Length; i++)
                    {
                        // 再復号対象ファイルリストをクリア
                        reDecryptionFile.Clear();
                        decRootFiles.Clear();
                        decZipRootFiles.Clear();
                        decZipFile.Clear();
                        decZipBasePath.Clear();
                        DecryptOneFileForTempUse(reDecryptTargets[i], inBaseDir, outBaseDir, true, reDecryptRoots[i]);

                    }

                }

                #endregion

                return true;
            }
            catch (System.Exception)
            {
                // Any exception shows the generic message and reports failure to the caller.
                String message = CTMessage.MESSAGE204;
                CTMessageBox2 box = new CTMessageBox2();
                box.Show(CTMessage.MainText, message, CTMessageBox2.BTN_OK, CTMessageBox.IMG_ERROR);
                return false;
            }
            finally
            {
                // allInputKeys is cleared on every exit, so a nested call also clears the keys
                // gathered before it.
                allInputKeys.Clear();
            }

        }
        /// <summary>
        /// 復号プログレスバー制御
        /// </summary>
        private void StartDecProgressBar()
        {
            // Zeroes the size totals used for progress and clears stopFlg and the archive queues,
            // so callers must set allSize after this call.
            MainForm.allSize = 0;
            MainForm.curSize = 0;
            prog2.PositionMin = 0;
            prog2.PositionMax = 100;
            labDecOutPut.Visible = false;
            txtDecFileName.Visible = false;
            prog2.Visible = true;
            btnStopDec.Visible = true;

            MainForm.stopFlg = false;
            decZipFile.Clear();
            decZipBasePath.Clear();

            // 暗号化エリアを無効にする
            this.tabControl2.Enabled = false;
            this.tclEncryption.Enabled = false;
            this.rdoOutExe.Enabled = false;
            this.rdoOutHcf.Enabled = false;
            this.rdoOutZip.Enabled = false;
            this.prog1.Enabled = false;
            this.btnStop.Enabled = false;
            this.label4.Enabled = false;
            this.txtEncFileName.Enabled = false;


            // 復号エリアはプログレスバーと中止ボタンのみ有効にする
            decryption.Enabled = false;
            // Turning off AllowDrop stops new items from being dropped on the decryption area
            // while a run is in progress.
            decryption.AllowDrop = false;
            labDecOutPut.Enabled = false;
            txtDecFileName.Enabled = false;
            prog2.Enabled = true;
            btnStopDec.Enabled = true;

        }

        /// <summary>
        /// 復号プログレスバー制御.
        /// </summary>
        private void StopDecProgressBar()
        {
            // Restores every control that StartDecProgressBar changed and hides the bar again.
            prog2.Position = 0;
            prog2.Text = "0%";
            labDecOutPut.Visible = true;
            txtDecFileName.Visible = true;
            prog2.Visible = false;
            btnStopDec.Visible = false;

            // stopFlg is cleared here too, so a stop press that ended this run does not carry into
            // the next one.
            MainForm.stopFlg = false;

            // 標準画面に戻す
            this.tabControl2.Enabled = true;
            this.tclEncryption.Enabled = true;
            this.rdoOutExe.Enabled = true;
            this.rdoOutHcf.Enabled = true;
            this.rdoOutZip.Enabled = true;
            this.prog1.Enabled = true;
            this.btnStop.Enabled = true;
            this.label4.Enabled = true;
            this.txtEncFileName.Enabled = true;

            decryption.Enabled = true;
            decryption.AllowDrop = true;
            labDecOutPut.Enabled = true;
            txtDecFileName.Enabled = true;
            prog2.Enabled = true;
            btnStopDec.Enabled = true;
        }

        /// <summary>
        /// 中止ボタン押下.
        /// </summary>
        /// <param name="sender">イベント元</param>
        /// <param name="e">イベントパラメタ</param>
        private void btnStopDec_Click(object sender, System.EventArgs e)
        {
            // Only sets the shared flag. The running loops notice it after their next DoEvents
            // call and return, and their finally blocks restore the window.
            MainForm.stopFlg = true;

        }
    }

}
