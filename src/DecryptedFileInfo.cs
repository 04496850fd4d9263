/*
 * Holds details of one decrypted file: a root file, the name of what was opened, and a flag
 * telling whether a file or a folder was opened. Each property reads and writes its backing field
 * without checks.
 */
namespace CryptionTool
{
    /// <summary>
    /// 復号したファイル情報
    /// </summary>
        class DecryptedFileInfo
    {
            private string rootFile = null;
            private string openedFileName = null;
            private bool openFileOrOpenDirFlag = false;

        // アドレス
            public string RootFile
            {
                get { return rootFile; }
                set { rootFile = value; }
            }

        // 開いたファイル名
            public string OpenedFileName
            {
                get { return openedFileName; }
                set { openedFileName = value; }
            }

        //　ファイルを開いたか、フォルダを開いたか
            public bool OpenFileOrOpenDirFlag
            {
                get { return openFileOrOpenDirFlag; }
                set { openFileOrOpenDirFlag = value; }
            }
    }
}
