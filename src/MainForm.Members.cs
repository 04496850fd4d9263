/*
 * Declares the main window's shared state and the Win32 functions it calls, and builds the window.
 * The constructor creates the designer controls first, keeps the raw command-line text, creates a
 * fresh ConditionData and then sets up the tray icon. Dispose releases the designer container and
 * the tray icon before the form itself. Static properties hold progress totals, a stop flag and
 * file counts, so code with no reference to the form can read or update them. Custom message
 * numbers and several SendMessage and PostMessage bindings let the program signal windows by
 * handle, including windows located with FindWindow.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Xml;
using System.Management;
using System.Text;
using System.Runtime.InteropServices;
using Framework.Controls;

namespace CryptionTool
{
	/// <summary>
	/// GetWindowRect の戻り値（スクリーン座標）
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;
	}

	/// <summary>
	/// MainForm の概略の説明です。
	/// </summary>
	public partial class MainForm : System.Windows.Forms.Form
	{
		#region メンバ変数宣言
		// 閉じる通知用
		[DllImport("user32.dll", EntryPoint = "PostMessage", CharSet = CharSet.Unicode)]
		public static extern IntPtr PostMessage(
			IntPtr hwnd,		// 送信先メッセージのウィンドウハンドル
			int wMsg,			// メッセージ
			IntPtr wParam,		// 引数1
			IntPtr lParam		// 引数2
			);

		//トレイ
		NotifyIcon notifyIcon;

		/// <summary>
		/// Sending WM_SYSCOMMAND with SC_CLOSE in wParam is the standard system-menu close request,
		/// so the target window closes as if its close box had been clicked.
		/// </summary>
		public const int WM_SYSCOMMAND = 0x0112;
		public const int SC_CLOSE = 0xF060;

		#region Win32 API
		/// <summary>
		/// These three overloads bind the one user32 SendMessage function with different lParam
		/// types. A string is marshalled as an ANSI null-terminated buffer, an int is passed as is,
		/// and an IntPtr is passed as a raw pointer. SendMessage waits until the target window has
		/// handled the message and returns its result.
		/// </summary>
		[DllImport("User32.dll",EntryPoint="SendMessage")]
		public static extern int SendMessage(int hWnd,int Msg,int wParam,[MarshalAs(UnmanagedType.LPStr)]string lParam);
		[DllImport("User32.dll",EntryPoint="SendMessage")]
		public static extern int SendMessage(int hWnd,int Msg,int wParam,int lParam);
		[DllImport("user32.dll", EntryPoint="SendMessage", CharSet=CharSet.Auto)]
		public static extern int SendMessage(int hWnd,int msg,int wParam,IntPtr lParam);

		/// <summary>
		/// Memory returned by LocalAlloc must be released with LocalFree. SetLastError lets
		/// Marshal.GetLastWin32Error report why a call that returned zero failed.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError=true)]
		public static extern IntPtr LocalAlloc(int flag,int size);
		[DllImport("kernel32.dll", SetLastError=true)]
		public static extern IntPtr LocalFree(IntPtr p);

		/// <summary>
		/// These are private message numbers in the 0x0400–0x7FFF range, which Windows leaves to a
		/// window class for its own use. They count down from the top of the range, 0x7FFF to
		/// 0x7FFB, so no two collide.
		/// </summary>
		public const int WM_USER_RESULT		= 0x7FFF;
		public const int WM_USER_PROGRESS	= 0x7FFE;
		public const int WM_CRYPTION_MSG	= 0x7FFD;
		public const int WM_SHOW_MAINFORM	= 0x7FFC;
		public const int WM_RENEW_TRAYICON	= 0x7FFB; // 拡張子が更新になったときのトレイのアイコンリロード用
		private const string MODIFY_USER_INFO = "MODIFY_USER_INFO";

		/// <summary>
		/// RegisterWindowMessage returns the same number for the same string in every process of
		/// the session. Two programs can therefore agree on a message without sharing a constant.
		/// It returns 0 on failure.
		/// </summary>
		[DllImport("user32",EntryPoint="RegisterWindowMessage")]
		public static extern int RegisterWindowMessage(string message);
		/// <summary>
		/// The C# name is FindWindowA, but the entry point is FindWindow. No CharSet is given, so
		/// the Ansi default applies and strings are passed as ANSI. The call returns IntPtr.Zero
		/// when no window matches.
		/// </summary>
		[DllImport("user32.dll", EntryPoint="FindWindow")]
		public static extern IntPtr FindWindowA(string	lpClassName, string lpWindowName);

		/// <summary>
		/// This PostMessage overload takes int parameters. Unlike SendMessage, it only queues the
		/// message and returns at once without waiting for it to be handled.
		/// </summary>
		[DllImport("User32.dll")]
		public static extern IntPtr PostMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

		/// <summary>
		/// The title is typed as IntPtr so callers can pass IntPtr.Zero to match any title and
		/// search by class alone. parent limits the search to that window's children, and next sets
		/// the child after which the search resumes.
		/// </summary>
		[DllImport("user32.dll", CharSet=CharSet.Auto)]
		public static extern IntPtr FindWindowEx(IntPtr parent, IntPtr next, string sClassName, IntPtr sWindowTitle);
		
		/// <summary>
		/// Fills lpRect with the window's bounds in screen coordinates. RECT must keep the native
		/// layout of four consecutive ints.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);
		
		[DllImport("user32.dll")]
		public static extern bool SetCursorPos(int x, int y);
		
		/// <summary>
		/// SetCapture sends all mouse input to hWnd until ReleaseCapture is called. It returns the
		/// window that held capture before.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern IntPtr SetCapture(IntPtr hWnd);
		
		[DllImport("user32.dll")]
		public static extern bool ReleaseCapture();
		#endregion

		// 環境によって時間がかかることもあるので、そのときに対応する
		[DllImport("Kernel32.dll")]
		public static extern uint GetShortPathName(string lpszLongPath, [Out]StringBuilder lpszShortPath, uint cchBuffer);

		/// <summary>
		/// Both path calls return the number of characters written. If cchBuffer is too small, they
		/// return the buffer size needed, counting the terminator, and they return 0 on failure.
		/// Callers should compare the result with the buffer's capacity before using the text.
		/// </summary>
		[DllImport("Kernel32.dll")]
		public static extern uint GetLongPathName(string lpszShortPath, [Out]StringBuilder lpszLongPath, uint cchBuffer);

		#region 1行目の入力チェックボックス（メッセージ）調整用
		// 1行目（入力）のチェックボックスに対するメッセージ調整用
		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		/// <summary>
		/// flag is a native show command, such as hide, show or restore.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool ShowWindow(IntPtr hWnd, int flag);
		#endregion

		/// <summary>
		/// This binds the same native function as FindWindowA under a second name. A null class or
		/// title matches any window.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern IntPtr FindWindow(
			string lpClassName,		// クラス
			string lpWindowName		// タイトル
			);

		private static long allSize;
		private static long curSize;
		private static bool stopFlg;

		/// <summary>
		/// AllSize and CurSize are static, so every instance shares them and code outside the form
		/// can reach them through the class name.
		/// </summary>
		public static long AllSize
		{
			get { return allSize; }
			set { allSize = value; }
		}

		public static long CurSize
		{
			get { return curSize; }
			set { curSize = value; }
		}

		// メッセージ通知チェック
		public static bool StopFlg
		{
			get { return stopFlg;}
			set { stopFlg = value; }
		}
		#endregion

		#region Mainフォーム使用クラスのインスタンス、メンバ変数宣言
		/// <summary>
		/// resultFiles exists from construction, while encryptedFiles stays null until it is
		/// assigned.
		/// </summary>
		private ArrayList resultFiles = new ArrayList();
		private ArrayList encryptedFiles;

		//各画面系の変数
		private System.Windows.Forms.Panel[] pSet;
		private System.Windows.Forms.Label[] labSet;
		/// <summary>
		/// These per-panel arrays are null until they are filled in.
		/// </summary>
		private int[] colARGB;
		private int[] initWidth;
		private int[] initHeight;
		private Panel oldPanel;
		private Label label3;

		//復号化の成功、失敗のカウント
		private static int decryptionSuccessCnt = 0;
		/// <summary>
		/// Both decryption counters are static, so every instance shares them, and both start at
		/// zero.
		/// </summary>
		private static int decryptionFailureCnt = 0;
		private bool mIsFirstConverted = true;

		// 暗号化プロセスファイルのカウント
		private static int fileCnt;
		private static int zippedFileCnt;
		public static int FileCnt
		{
			// FileCnt and ZippedFileCnt have no setter, so only code inside this class can change
			// the counts.
			get { return fileCnt;}
		}
		public static int ZippedFileCnt
		{
			get { return zippedFileCnt;}
		}

		//現在の「色変化」するパネルの数（カテゴリ）
		private int pCnt = -1;
		/// <summary>
		/// colCnt starts at -1, like pCnt, which is one below the first valid array index.
		/// </summary>
		private int colCnt = -1;

		// 呼び出し元プログラムからのリモート実行（/r）
		internal static bool isRemote = false;
		// EncryptionKeyInputForm で入力された復号キー
		internal static string encryptionKey;
		private string machineCode;
		private bool authenticated = false;
		private int overwriteAnswer;
		private int curCateIndex;

		private Panel cryptionCBPanel = null;
		private bool formActivatedFlag = false;

		private Hashtable allNodes = new Hashtable();

		/// <summary>
		/// Default highlight settings are red, with the border switched off and a width of 8.
		/// </summary>
		private Color selectedColor = Color.Red;
		private bool borderFlag = false;
		private int borderWidth = 8;
		private ArrayList allInputKeys = new ArrayList();

		//****************暗号化変数**********************
		//User情報、パスフレーズ
		private static string userID;
		/// <summary>
		/// userID is static and shared by all instances, while passwd belongs to this form only.
		/// </summary>
		private string passwd;

		/// <summary>
		/// The three XmlDocuments stay null until they are loaded.
		/// </summary>
		private XmlDocument singleUserXmlDoc;
		private XmlDocument dispUserXmlDoc;
		private XmlDocument allUsersXmlDoc;
		private string cmdLineParas;

		/// <summary>
		/// The constructor replaces this null, so conData is never null once construction returns.
		/// </summary>
		private ConditionData conData = null;
		private bool overWriteFlag = false;
		private string zipBasePath = "";
		private bool multiEntryFlag = false;
		private TabPage[] encryptionTabPages;

		//****************復号化変数**********************
		private ArrayList decZipFile		= new ArrayList();
		/// <summary>
		/// These decryption lists are created at construction, so items can be added without null
		/// checks. decryptionDDFiles and plainTextType stay null until they are assigned.
		/// </summary>
		private ArrayList decZipBasePath	= new ArrayList();
		private ArrayList reDecryptionFile	= new ArrayList();
		private ArrayList decNotDeleteFile	= new ArrayList();
		private ArrayList decDeleteFile		= new ArrayList();
		private ArrayList decRootFiles		= new ArrayList();
		private ArrayList decZipRootFiles	= new ArrayList();
		private ArrayList decryptedFileInfos = new ArrayList();
		private string[] decryptionDDFiles;
		private string selectedCategoryName = "";
		private ArrayList tempUnzipFile = new ArrayList();
		private bool curUnZipFlag = true;
		private ArrayList plainTextType;

		private TabPage encryptionPage;
		private TabPage decryptionPage;
		private TabPage setPage;
		private TabControl tabControl1;
		private DraggableTabControl tclEncryption;
		private Panel decryption;

		//Mainフォーム処理開始時に多重起動を防ぐM
		// A semaphore, not a mutex: every run is on the UI thread, and a mutex lets the thread
		// that holds it in again.
		private Semaphore mRunLock = new Semaphore(1, 1);

		private Hashtable allPrinters = new Hashtable();
		#endregion

		#region コントロール
		/// <summary>
		/// InitializeComponent assigns these designer fields. Until it runs, they are all null.
		/// </summary>
		private System.Windows.Forms.FolderBrowserDialog fbdDefaultEncryption;
		private System.Windows.Forms.FolderBrowserDialog fbdDefaultDecryption;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox txtEncFileName;
		private System.Windows.Forms.ContextMenu cmCryptionCB;
		private System.Windows.Forms.MenuItem miEncryption;
		private System.Windows.Forms.MenuItem miDecryption;
		private System.Windows.Forms.MenuItem miSendMail;
		private System.Windows.Forms.OpenFileDialog ofdUserInfo;
		private System.Windows.Forms.TabControl tabControl2;
		private System.Windows.Forms.TabPage tabEncryptSetting;
		private System.Windows.Forms.TabPage tabDecryptSetting;
		private System.Windows.Forms.TabPage tabCommonSetting;
		private System.Windows.Forms.TabPage tabOtherSetting;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.RadioButton rdoEnModifyPath;
		private System.Windows.Forms.RadioButton rdoEnSamePath;
		private System.Windows.Forms.Button btnDefaultEnPath;
		private System.Windows.Forms.TextBox txtDefaultEnPath;
		private System.Windows.Forms.GroupBox groupBox6;
		private System.Windows.Forms.RadioButton rdoEnRemain;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.Button btnSetPath;
		private System.Windows.Forms.TextBox txtPath;
		private System.Windows.Forms.RadioButton rdoModifyPath;
		private System.Windows.Forms.RadioButton rdoSamePath;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.RadioButton rdoNotDelete;
		private System.Windows.Forms.RadioButton rdoDelete;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton rdoOneCryption;
		private System.Windows.Forms.RadioButton rdoEachCryption;
		private System.Windows.Forms.CheckBox chkPack;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.Button btnChangeUser;
		private System.Windows.Forms.TextBox txtPasswd;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox txtUser;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.GroupBox groupBox7;
		private System.Windows.Forms.Button btnImportUserInfo;
		private System.Windows.Forms.Button btnSelUserInfoFile;
		private System.Windows.Forms.TextBox txtUserInfoFile;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.ComboBox cboSelAlgorithm;
		private System.Windows.Forms.Button btnStop;
		private System.Windows.Forms.Label labDecOutPut;
		private System.Windows.Forms.Button btnStopDec;
		private System.Windows.Forms.TextBox txtDecFileName;
		private System.Windows.Forms.MenuItem miExeEdit;
		private System.Windows.Forms.Button btnDecryption;
		private System.Windows.Forms.Button btnEncryption;
		private System.Windows.Forms.Button btnSendMail;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.RadioButton rdoOutExe;
		private System.Windows.Forms.RadioButton rdoOutHcf;
		private System.Windows.Forms.RadioButton rdoEnDelete;
		private System.Windows.Forms.GroupBox groupBox8;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnUpdate;
		private System.Windows.Forms.ComboBox cboUrl;
		private System.Windows.Forms.GroupBox groupBox9;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.Button btnSelNewCaFile;
		private System.Windows.Forms.TextBox txtNewCaFile;
		private Framework.Controls.XpProgressBar prog1;
		private Framework.Controls.XpProgressBar prog2;
		private Framework.Controls.XpProgressBar progressBar3;
		private System.Windows.Forms.Label labKeyFileDate1;
		private System.Windows.Forms.Label labKeyFileDate2;
		private System.Windows.Forms.ContextMenu cmCategory;
		private System.Windows.Forms.MenuItem miDeleteCategory;
		private System.Windows.Forms.CheckBox chkAutoUpdateState;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Button btnDelAuthUid;
		private System.Windows.Forms.Label labVersion;
		private System.Windows.Forms.RadioButton rdoOutZip;
		private System.Windows.Forms.Button btnPlainText;
		private System.Windows.Forms.ComboBox cboFormat;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.ContextMenuStrip trayMenu;
		private System.Windows.Forms.ToolStripMenuItem trayMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem trayMenuItem2;
		private System.Windows.Forms.GroupBox groupBox10;
		private System.Windows.Forms.ComboBox cboCansaUrl;
		private System.Windows.Forms.Button btnSet;
		private System.ComponentModel.IContainer components;
		#endregion

		public MainForm(string cmdLineParas)
		{
			// InitializeComponent must run first, so the controls and the components container
			// exist before the title is set and the tray is built.
			InitializeComponent();

			// ユーザ情報をもらうか判定
			this.cmdLineParas = cmdLineParas;

			// This overwrites the null initializer with an empty condition object.
			conData = new ConditionData();

			//アプケーション名
			this.Text = "Korkamuy Encryption";

			// トレイ
			Application2Tray();
		}

		#region Dispose
		/// <summary>
		/// disposing is true when the form is disposed explicitly and false when the finalizer
		/// calls this. Managed objects are released only when it is true, because during
		/// finalization they may already have been collected.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					// components holds the designer-created components that need disposal, such as
					// dialogs and menus.
					components.Dispose();
				}
				// Disposing the NotifyIcon removes its icon from the notification area. Without
				// this, the icon can stay visible after exit until the mouse passes over it.
				notifyIcon.Dispose();
			}
			// base.Dispose runs last, so the form's window handle and child controls are released
			// after the extra resources above.
			base.Dispose( disposing );
		}
		#endregion
	}
}
