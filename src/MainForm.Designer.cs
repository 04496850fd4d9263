namespace CryptionTool
{
	partial class MainForm
	{
		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.encryptionPage = new System.Windows.Forms.TabPage();
			this.tclEncryption = new CryptionTool.DraggableTabControl();
			this.label2 = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.rdoOutExe = new System.Windows.Forms.RadioButton();
			this.rdoOutHcf = new System.Windows.Forms.RadioButton();
			this.rdoOutZip = new System.Windows.Forms.RadioButton();
			this.btnEncryption = new System.Windows.Forms.Button();
			this.btnSendMail = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.txtEncFileName = new System.Windows.Forms.TextBox();
			this.prog1 = new Framework.Controls.XpProgressBar();
			this.btnStop = new System.Windows.Forms.Button();
			this.decryptionPage = new System.Windows.Forms.TabPage();
			this.decryption = new System.Windows.Forms.Panel();
			this.label3 = new System.Windows.Forms.Label();
			this.btnDecryption = new System.Windows.Forms.Button();
			this.labDecOutPut = new System.Windows.Forms.Label();
			this.txtDecFileName = new System.Windows.Forms.TextBox();
			this.prog2 = new Framework.Controls.XpProgressBar();
			this.btnStopDec = new System.Windows.Forms.Button();
			this.setPage = new System.Windows.Forms.TabPage();
			this.tabControl2 = new System.Windows.Forms.TabControl();
			this.tabEncryptSetting = new System.Windows.Forms.TabPage();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.rdoEnSamePath = new System.Windows.Forms.RadioButton();
			this.rdoEnModifyPath = new System.Windows.Forms.RadioButton();
			this.txtDefaultEnPath = new System.Windows.Forms.TextBox();
			this.btnDefaultEnPath = new System.Windows.Forms.Button();
			this.groupBox6 = new System.Windows.Forms.GroupBox();
			this.rdoEnDelete = new System.Windows.Forms.RadioButton();
			this.rdoEnRemain = new System.Windows.Forms.RadioButton();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.rdoEachCryption = new System.Windows.Forms.RadioButton();
			this.rdoOneCryption = new System.Windows.Forms.RadioButton();
			this.chkPack = new System.Windows.Forms.CheckBox();
			this.label7 = new System.Windows.Forms.Label();
			this.cboSelAlgorithm = new System.Windows.Forms.ComboBox();
			this.tabDecryptSetting = new System.Windows.Forms.TabPage();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.rdoSamePath = new System.Windows.Forms.RadioButton();
			this.rdoModifyPath = new System.Windows.Forms.RadioButton();
			this.txtPath = new System.Windows.Forms.TextBox();
			this.btnSetPath = new System.Windows.Forms.Button();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.rdoDelete = new System.Windows.Forms.RadioButton();
			this.rdoNotDelete = new System.Windows.Forms.RadioButton();
			this.tabCommonSetting = new System.Windows.Forms.TabPage();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.label5 = new System.Windows.Forms.Label();
			this.txtUser = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.txtPasswd = new System.Windows.Forms.TextBox();
			this.btnChangeUser = new System.Windows.Forms.Button();
			this.groupBox7 = new System.Windows.Forms.GroupBox();
			this.txtUserInfoFile = new System.Windows.Forms.TextBox();
			this.btnSelUserInfoFile = new System.Windows.Forms.Button();
			this.labKeyFileDate1 = new System.Windows.Forms.Label();
			this.btnImportUserInfo = new System.Windows.Forms.Button();
			this.groupBox8 = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.cboUrl = new System.Windows.Forms.ComboBox();
			this.progressBar3 = new Framework.Controls.XpProgressBar();
			this.btnUpdate = new System.Windows.Forms.Button();
			this.chkAutoUpdateState = new System.Windows.Forms.CheckBox();
			this.btnDelAuthUid = new System.Windows.Forms.Button();
			this.label8 = new System.Windows.Forms.Label();
			this.labKeyFileDate2 = new System.Windows.Forms.Label();
			this.tabOtherSetting = new System.Windows.Forms.TabPage();
			this.groupBox9 = new System.Windows.Forms.GroupBox();
			this.txtNewCaFile = new System.Windows.Forms.TextBox();
			this.btnSelNewCaFile = new System.Windows.Forms.Button();
			this.btnAdd = new System.Windows.Forms.Button();
			this.groupBox10 = new System.Windows.Forms.GroupBox();
			this.cboCansaUrl = new System.Windows.Forms.ComboBox();
			this.btnSet = new System.Windows.Forms.Button();
			this.label10 = new System.Windows.Forms.Label();
			this.cboFormat = new System.Windows.Forms.ComboBox();
			this.btnPlainText = new System.Windows.Forms.Button();
			this.labVersion = new System.Windows.Forms.Label();
			this.cmCryptionCB = new System.Windows.Forms.ContextMenu();
			this.miEncryption = new System.Windows.Forms.MenuItem();
			this.miDecryption = new System.Windows.Forms.MenuItem();
			this.miSendMail = new System.Windows.Forms.MenuItem();
			this.miExeEdit = new System.Windows.Forms.MenuItem();
			this.cmCategory = new System.Windows.Forms.ContextMenu();
			this.miDeleteCategory = new System.Windows.Forms.MenuItem();
			this.trayMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.trayMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.trayMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.fbdDefaultEncryption = new System.Windows.Forms.FolderBrowserDialog();
			this.fbdDefaultDecryption = new System.Windows.Forms.FolderBrowserDialog();
			this.ofdUserInfo = new System.Windows.Forms.OpenFileDialog();
			this.tabControl1.SuspendLayout();
			this.encryptionPage.SuspendLayout();
			this.panel1.SuspendLayout();
			this.decryptionPage.SuspendLayout();
			this.decryption.SuspendLayout();
			this.setPage.SuspendLayout();
			this.tabControl2.SuspendLayout();
			this.tabEncryptSetting.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox6.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.tabDecryptSetting.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.tabCommonSetting.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.groupBox7.SuspendLayout();
			this.groupBox8.SuspendLayout();
			this.tabOtherSetting.SuspendLayout();
			this.groupBox9.SuspendLayout();
			this.groupBox10.SuspendLayout();
			this.trayMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.encryptionPage);
			this.tabControl1.Controls.Add(this.decryptionPage);
			this.tabControl1.Controls.Add(this.setPage);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Font = new System.Drawing.Font("MS PGothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.Size = new System.Drawing.Size(288, 368);
			this.tabControl1.TabIndex = 0;
			this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
			this.tabControl1.Selected += new System.Windows.Forms.TabControlEventHandler(this.tabControl1_Selected);
			// 
			// encryptionPage
			// 
			this.encryptionPage.Controls.Add(this.tclEncryption);
			this.encryptionPage.Controls.Add(this.label2);
			this.encryptionPage.Controls.Add(this.panel1);
			this.encryptionPage.Controls.Add(this.btnEncryption);
			this.encryptionPage.Controls.Add(this.btnSendMail);
			this.encryptionPage.Controls.Add(this.label4);
			this.encryptionPage.Controls.Add(this.txtEncFileName);
			this.encryptionPage.Controls.Add(this.prog1);
			this.encryptionPage.Controls.Add(this.btnStop);
			this.encryptionPage.Location = new System.Drawing.Point(4, 22);
			this.encryptionPage.Name = "encryptionPage";
			this.encryptionPage.Size = new System.Drawing.Size(280, 342);
			this.encryptionPage.TabIndex = 0;
			this.encryptionPage.Text = "暗号化";
			// 
			// tclEncryption
			// 
			this.tclEncryption.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tclEncryption.Location = new System.Drawing.Point(4, 4);
			this.tclEncryption.Name = "tclEncryption";
			this.tclEncryption.Size = new System.Drawing.Size(272, 273);
			this.tclEncryption.TabIndex = 0;
			this.tclEncryption.SelectedIndexChanged += new System.EventHandler(this.tclEncryption_SelectedIndexChanged);
			this.tclEncryption.Selected += new System.Windows.Forms.TabControlEventHandler(this.tclEncryption_Selected);
			this.tclEncryption.SizeChanged += new System.EventHandler(this.tclEncryption_SizeChanged);
			this.tclEncryption.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tclEncryption_MouseDown);
			this.tclEncryption.DragDrop += new System.Windows.Forms.DragEventHandler(this.tclEncryption_DragDrop);
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label2.Location = new System.Drawing.Point(4, 285);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(60, 16);
			this.label2.TabIndex = 1;
			this.label2.Text = "出力形式：";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.panel1.Controls.Add(this.rdoOutExe);
			this.panel1.Controls.Add(this.rdoOutHcf);
			this.panel1.Controls.Add(this.rdoOutZip);
			this.panel1.Location = new System.Drawing.Point(64, 281);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(152, 24);
			this.panel1.TabIndex = 2;
			// 
			// rdoOutExe
			// 
			this.rdoOutExe.Location = new System.Drawing.Point(4, 4);
			this.rdoOutExe.Name = "rdoOutExe";
			this.rdoOutExe.Size = new System.Drawing.Size(44, 16);
			this.rdoOutExe.TabIndex = 0;
			this.rdoOutExe.Text = "EXE";
			this.rdoOutExe.Click += new System.EventHandler(this.rdoOutExe_Click);
			// 
			// rdoOutHcf
			// 
			this.rdoOutHcf.Location = new System.Drawing.Point(52, 4);
			this.rdoOutHcf.Name = "rdoOutHcf";
			this.rdoOutHcf.Size = new System.Drawing.Size(44, 16);
			this.rdoOutHcf.TabIndex = 1;
			this.rdoOutHcf.Text = "HCF";
			this.rdoOutHcf.Click += new System.EventHandler(this.rdoOutFile_Click);
			// 
			// rdoOutZip
			// 
			this.rdoOutZip.Location = new System.Drawing.Point(100, 4);
			this.rdoOutZip.Name = "rdoOutZip";
			this.rdoOutZip.Size = new System.Drawing.Size(48, 16);
			this.rdoOutZip.TabIndex = 2;
			this.rdoOutZip.Text = "ZIP";
			this.rdoOutZip.Click += new System.EventHandler(this.rdoOutZip_Click);
			// 
			// btnEncryption
			// 
			this.btnEncryption.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnEncryption.Location = new System.Drawing.Point(228, 281);
			this.btnEncryption.Name = "btnEncryption";
			this.btnEncryption.Size = new System.Drawing.Size(22, 23);
			this.btnEncryption.TabIndex = 3;
			this.btnEncryption.Text = "暗号化";
			this.btnEncryption.Visible = false;
			// 
			// btnSendMail
			// 
			this.btnSendMail.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSendMail.Location = new System.Drawing.Point(254, 281);
			this.btnSendMail.Name = "btnSendMail";
			this.btnSendMail.Size = new System.Drawing.Size(22, 23);
			this.btnSendMail.TabIndex = 4;
			this.btnSendMail.Text = "メール送信";
			this.btnSendMail.Visible = false;
			this.btnSendMail.Click += new System.EventHandler(this.btnSendMail_Click);
			// 
			// label4
			// 
			this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label4.Location = new System.Drawing.Point(4, 316);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(60, 16);
			this.label4.TabIndex = 5;
			this.label4.Text = "格納場所：";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtEncFileName
			// 
			this.txtEncFileName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtEncFileName.Location = new System.Drawing.Point(64, 314);
			this.txtEncFileName.Name = "txtEncFileName";
			this.txtEncFileName.ReadOnly = true;
			this.txtEncFileName.Size = new System.Drawing.Size(212, 19);
			this.txtEncFileName.TabIndex = 6;
			// 
			// prog1
			// 
			this.prog1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.prog1.Location = new System.Drawing.Point(4, 313);
			this.prog1.Name = "prog1";
			this.prog1.PositionMin = 0;
			this.prog1.PositionMax = 100;
			this.prog1.Position = 0;
			this.prog1.Size = new System.Drawing.Size(216, 21);
			this.prog1.TabIndex = 7;
			this.prog1.Text = "0%";
			this.prog1.Visible = false;
			// 
			// btnStop
			// 
			this.btnStop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnStop.Location = new System.Drawing.Point(224, 312);
			this.btnStop.Name = "btnStop";
			this.btnStop.Size = new System.Drawing.Size(52, 23);
			this.btnStop.TabIndex = 8;
			this.btnStop.Text = "中止";
			this.btnStop.Visible = false;
			this.btnStop.Click += new System.EventHandler(this.button1_Click);
			// 
			// decryptionPage
			// 
			this.decryptionPage.Controls.Add(this.decryption);
			this.decryptionPage.Controls.Add(this.btnDecryption);
			this.decryptionPage.Controls.Add(this.labDecOutPut);
			this.decryptionPage.Controls.Add(this.txtDecFileName);
			this.decryptionPage.Controls.Add(this.prog2);
			this.decryptionPage.Controls.Add(this.btnStopDec);
			this.decryptionPage.Location = new System.Drawing.Point(4, 22);
			this.decryptionPage.Name = "decryptionPage";
			this.decryptionPage.Size = new System.Drawing.Size(280, 342);
			this.decryptionPage.TabIndex = 1;
			this.decryptionPage.Text = "復号化";
			// 
			// decryption
			// 
			this.decryption.AllowDrop = true;
			this.decryption.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.decryption.BackColor = System.Drawing.SystemColors.Window;
			this.decryption.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.decryption.ContextMenu = this.cmCryptionCB;
			this.decryption.Controls.Add(this.label3);
			this.decryption.Location = new System.Drawing.Point(4, 4);
			this.decryption.Name = "decryption";
			this.decryption.Size = new System.Drawing.Size(272, 273);
			this.decryption.TabIndex = 0;
			this.decryption.DragEnter += new System.Windows.Forms.DragEventHandler(this.decryption_DragEnter);
			this.decryption.DragDrop += new System.Windows.Forms.DragEventHandler(this.decryption_DragDrop);
			this.decryption.DragLeave += new System.EventHandler(this.decryption_DragLeave);
			this.decryption.MouseEnter += new System.EventHandler(this.decryption_MouseEnter);
			this.decryption.MouseLeave += new System.EventHandler(this.decryption_MouseLeave);
			this.decryption.MouseDown += new System.Windows.Forms.MouseEventHandler(this.decryption_MouseDown);
			this.decryption.SizeChanged += new System.EventHandler(this.decryption_SizeChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(48, 130);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(176, 12);
			this.label3.TabIndex = 0;
			this.label3.Text = "復号するファイルをここにドロップ";
			this.label3.MouseEnter += new System.EventHandler(this.label3_MouseEnter);
			this.label3.MouseLeave += new System.EventHandler(this.label3_MouseLeave);
			this.label3.MouseDown += new System.Windows.Forms.MouseEventHandler(this.label3_MouseDown);
			// 
			// btnDecryption
			// 
			this.btnDecryption.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDecryption.Location = new System.Drawing.Point(254, 281);
			this.btnDecryption.Name = "btnDecryption";
			this.btnDecryption.Size = new System.Drawing.Size(22, 23);
			this.btnDecryption.TabIndex = 1;
			this.btnDecryption.Text = "復号化";
			this.btnDecryption.Visible = false;
			this.btnDecryption.Click += new System.EventHandler(this.btnDecryption_Click);
			// 
			// labDecOutPut
			// 
			this.labDecOutPut.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.labDecOutPut.Location = new System.Drawing.Point(4, 316);
			this.labDecOutPut.Name = "labDecOutPut";
			this.labDecOutPut.Size = new System.Drawing.Size(60, 16);
			this.labDecOutPut.TabIndex = 2;
			this.labDecOutPut.Text = "格納場所：";
			this.labDecOutPut.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtDecFileName
			// 
			this.txtDecFileName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtDecFileName.Location = new System.Drawing.Point(64, 314);
			this.txtDecFileName.Name = "txtDecFileName";
			this.txtDecFileName.ReadOnly = true;
			this.txtDecFileName.Size = new System.Drawing.Size(212, 19);
			this.txtDecFileName.TabIndex = 3;
			// 
			// prog2
			// 
			this.prog2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.prog2.Location = new System.Drawing.Point(4, 313);
			this.prog2.Name = "prog2";
			this.prog2.PositionMin = 0;
			this.prog2.PositionMax = 100;
			this.prog2.Position = 0;
			this.prog2.Size = new System.Drawing.Size(216, 21);
			this.prog2.TabIndex = 4;
			this.prog2.Text = "0%";
			this.prog2.Visible = false;
			// 
			// btnStopDec
			// 
			this.btnStopDec.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnStopDec.Location = new System.Drawing.Point(224, 312);
			this.btnStopDec.Name = "btnStopDec";
			this.btnStopDec.Size = new System.Drawing.Size(52, 23);
			this.btnStopDec.TabIndex = 5;
			this.btnStopDec.Text = "中止";
			this.btnStopDec.Visible = false;
			this.btnStopDec.Click += new System.EventHandler(this.btnStopDec_Click);
			// 
			// setPage
			// 
			this.setPage.Controls.Add(this.tabControl2);
			this.setPage.Controls.Add(this.labVersion);
			this.setPage.Location = new System.Drawing.Point(4, 22);
			this.setPage.Name = "setPage";
			this.setPage.Size = new System.Drawing.Size(280, 342);
			this.setPage.TabIndex = 2;
			this.setPage.Text = "設定";
			// 
			// tabControl2
			// 
			this.tabControl2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl2.Controls.Add(this.tabEncryptSetting);
			this.tabControl2.Controls.Add(this.tabDecryptSetting);
			this.tabControl2.Controls.Add(this.tabCommonSetting);
			this.tabControl2.Controls.Add(this.tabOtherSetting);
			this.tabControl2.Location = new System.Drawing.Point(4, 4);
			this.tabControl2.Name = "tabControl2";
			this.tabControl2.Size = new System.Drawing.Size(272, 310);
			this.tabControl2.TabIndex = 0;
			// 
			// tabEncryptSetting
			// 
			this.tabEncryptSetting.Controls.Add(this.groupBox2);
			this.tabEncryptSetting.Controls.Add(this.groupBox6);
			this.tabEncryptSetting.Controls.Add(this.groupBox1);
			this.tabEncryptSetting.Location = new System.Drawing.Point(4, 22);
			this.tabEncryptSetting.Name = "tabEncryptSetting";
			this.tabEncryptSetting.Size = new System.Drawing.Size(264, 284);
			this.tabEncryptSetting.TabIndex = 0;
			this.tabEncryptSetting.Text = "暗号化";
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox2.Controls.Add(this.rdoEnSamePath);
			this.groupBox2.Controls.Add(this.rdoEnModifyPath);
			this.groupBox2.Controls.Add(this.txtDefaultEnPath);
			this.groupBox2.Controls.Add(this.btnDefaultEnPath);
			this.groupBox2.Location = new System.Drawing.Point(4, 4);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(256, 88);
			this.groupBox2.TabIndex = 0;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "暗号ファイルの格納場所";
			// 
			// rdoEnSamePath
			// 
			this.rdoEnSamePath.Location = new System.Drawing.Point(12, 16);
			this.rdoEnSamePath.Name = "rdoEnSamePath";
			this.rdoEnSamePath.Size = new System.Drawing.Size(180, 16);
			this.rdoEnSamePath.TabIndex = 0;
			this.rdoEnSamePath.Text = "元ファイルと同じ場所";
			// 
			// rdoEnModifyPath
			// 
			this.rdoEnModifyPath.Location = new System.Drawing.Point(12, 36);
			this.rdoEnModifyPath.Name = "rdoEnModifyPath";
			this.rdoEnModifyPath.Size = new System.Drawing.Size(180, 16);
			this.rdoEnModifyPath.TabIndex = 1;
			this.rdoEnModifyPath.Text = "指定した場所に保存する";
			// 
			// txtDefaultEnPath
			// 
			this.txtDefaultEnPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtDefaultEnPath.Location = new System.Drawing.Point(28, 59);
			this.txtDefaultEnPath.Name = "txtDefaultEnPath";
			this.txtDefaultEnPath.Size = new System.Drawing.Size(148, 19);
			this.txtDefaultEnPath.TabIndex = 2;
			// 
			// btnDefaultEnPath
			// 
			this.btnDefaultEnPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDefaultEnPath.Location = new System.Drawing.Point(180, 57);
			this.btnDefaultEnPath.Name = "btnDefaultEnPath";
			this.btnDefaultEnPath.Size = new System.Drawing.Size(68, 23);
			this.btnDefaultEnPath.TabIndex = 3;
			this.btnDefaultEnPath.Text = "参照...";
			this.btnDefaultEnPath.Click += new System.EventHandler(this.btnDefaultEnPath_Click);
			// 
			// groupBox6
			// 
			this.groupBox6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox6.Controls.Add(this.rdoEnDelete);
			this.groupBox6.Controls.Add(this.rdoEnRemain);
			this.groupBox6.Location = new System.Drawing.Point(4, 96);
			this.groupBox6.Name = "groupBox6";
			this.groupBox6.Size = new System.Drawing.Size(256, 40);
			this.groupBox6.TabIndex = 1;
			this.groupBox6.TabStop = false;
			this.groupBox6.Text = "元ファイル";
			// 
			// rdoEnDelete
			// 
			this.rdoEnDelete.Location = new System.Drawing.Point(12, 16);
			this.rdoEnDelete.Name = "rdoEnDelete";
			this.rdoEnDelete.Size = new System.Drawing.Size(80, 16);
			this.rdoEnDelete.TabIndex = 0;
			this.rdoEnDelete.Text = "削除する";
			// 
			// rdoEnRemain
			// 
			this.rdoEnRemain.Location = new System.Drawing.Point(100, 16);
			this.rdoEnRemain.Name = "rdoEnRemain";
			this.rdoEnRemain.Size = new System.Drawing.Size(80, 16);
			this.rdoEnRemain.TabIndex = 1;
			this.rdoEnRemain.Text = "残す";
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.rdoEachCryption);
			this.groupBox1.Controls.Add(this.rdoOneCryption);
			this.groupBox1.Controls.Add(this.chkPack);
			this.groupBox1.Controls.Add(this.label7);
			this.groupBox1.Controls.Add(this.cboSelAlgorithm);
			this.groupBox1.Location = new System.Drawing.Point(4, 140);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(256, 86);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "カプセル化";
			// 
			// rdoEachCryption
			// 
			this.rdoEachCryption.Location = new System.Drawing.Point(12, 16);
			this.rdoEachCryption.Name = "rdoEachCryption";
			this.rdoEachCryption.Size = new System.Drawing.Size(96, 16);
			this.rdoEachCryption.TabIndex = 0;
			this.rdoEachCryption.Text = "ファイル単位";
			// 
			// rdoOneCryption
			// 
			this.rdoOneCryption.Location = new System.Drawing.Point(112, 16);
			this.rdoOneCryption.Name = "rdoOneCryption";
			this.rdoOneCryption.Size = new System.Drawing.Size(96, 16);
			this.rdoOneCryption.TabIndex = 1;
			this.rdoOneCryption.Text = "フォルダ単位";
			// 
			// chkPack
			// 
			this.chkPack.Location = new System.Drawing.Point(12, 36);
			this.chkPack.Name = "chkPack";
			this.chkPack.Size = new System.Drawing.Size(120, 16);
			this.chkPack.TabIndex = 2;
			this.chkPack.Text = "文書パック";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(12, 60);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(76, 16);
			this.label7.TabIndex = 3;
			this.label7.Text = "暗号化方式：";
			this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cboSelAlgorithm
			// 
			this.cboSelAlgorithm.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cboSelAlgorithm.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboSelAlgorithm.Items.AddRange(new object[] {
																 "Rijndael/AES",
																 "TripleDES",
																 "RC2",
																 "DES"});
			this.cboSelAlgorithm.Location = new System.Drawing.Point(92, 58);
			this.cboSelAlgorithm.Name = "cboSelAlgorithm";
			this.cboSelAlgorithm.Size = new System.Drawing.Size(156, 20);
			this.cboSelAlgorithm.TabIndex = 4;
			this.cboSelAlgorithm.SelectedIndexChanged += new System.EventHandler(this.cboSelAlgorithm_SelectedIndexChanged);
			// 
			// tabDecryptSetting
			// 
			this.tabDecryptSetting.Controls.Add(this.groupBox4);
			this.tabDecryptSetting.Controls.Add(this.groupBox3);
			this.tabDecryptSetting.Location = new System.Drawing.Point(4, 22);
			this.tabDecryptSetting.Name = "tabDecryptSetting";
			this.tabDecryptSetting.Size = new System.Drawing.Size(264, 284);
			this.tabDecryptSetting.TabIndex = 1;
			this.tabDecryptSetting.Text = "復号化";
			// 
			// groupBox4
			// 
			this.groupBox4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox4.Controls.Add(this.rdoSamePath);
			this.groupBox4.Controls.Add(this.rdoModifyPath);
			this.groupBox4.Controls.Add(this.txtPath);
			this.groupBox4.Controls.Add(this.btnSetPath);
			this.groupBox4.Location = new System.Drawing.Point(4, 4);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(256, 88);
			this.groupBox4.TabIndex = 0;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "復号ファイルの格納場所";
			// 
			// rdoSamePath
			// 
			this.rdoSamePath.Location = new System.Drawing.Point(12, 16);
			this.rdoSamePath.Name = "rdoSamePath";
			this.rdoSamePath.Size = new System.Drawing.Size(180, 16);
			this.rdoSamePath.TabIndex = 0;
			this.rdoSamePath.Text = "元ファイルと同じ場所";
			// 
			// rdoModifyPath
			// 
			this.rdoModifyPath.Location = new System.Drawing.Point(12, 36);
			this.rdoModifyPath.Name = "rdoModifyPath";
			this.rdoModifyPath.Size = new System.Drawing.Size(180, 16);
			this.rdoModifyPath.TabIndex = 1;
			this.rdoModifyPath.Text = "指定した場所に保存する";
			// 
			// txtPath
			// 
			this.txtPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtPath.Location = new System.Drawing.Point(28, 59);
			this.txtPath.Name = "txtPath";
			this.txtPath.Size = new System.Drawing.Size(148, 19);
			this.txtPath.TabIndex = 2;
			// 
			// btnSetPath
			// 
			this.btnSetPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSetPath.Location = new System.Drawing.Point(180, 57);
			this.btnSetPath.Name = "btnSetPath";
			this.btnSetPath.Size = new System.Drawing.Size(68, 23);
			this.btnSetPath.TabIndex = 3;
			this.btnSetPath.Text = "参照...";
			this.btnSetPath.Click += new System.EventHandler(this.btnSetPath_Click);
			// 
			// groupBox3
			// 
			this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox3.Controls.Add(this.rdoDelete);
			this.groupBox3.Controls.Add(this.rdoNotDelete);
			this.groupBox3.Location = new System.Drawing.Point(4, 96);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(256, 40);
			this.groupBox3.TabIndex = 1;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "暗号ファイル";
			// 
			// rdoDelete
			// 
			this.rdoDelete.Location = new System.Drawing.Point(12, 16);
			this.rdoDelete.Name = "rdoDelete";
			this.rdoDelete.Size = new System.Drawing.Size(80, 16);
			this.rdoDelete.TabIndex = 0;
			this.rdoDelete.Text = "削除する";
			// 
			// rdoNotDelete
			// 
			this.rdoNotDelete.Location = new System.Drawing.Point(100, 16);
			this.rdoNotDelete.Name = "rdoNotDelete";
			this.rdoNotDelete.Size = new System.Drawing.Size(80, 16);
			this.rdoNotDelete.TabIndex = 1;
			this.rdoNotDelete.Text = "残す";
			// 
			// tabCommonSetting
			// 
			this.tabCommonSetting.Controls.Add(this.groupBox5);
			this.tabCommonSetting.Controls.Add(this.groupBox7);
			this.tabCommonSetting.Controls.Add(this.groupBox8);
			this.tabCommonSetting.Location = new System.Drawing.Point(4, 22);
			this.tabCommonSetting.Name = "tabCommonSetting";
			this.tabCommonSetting.Size = new System.Drawing.Size(264, 284);
			this.tabCommonSetting.TabIndex = 2;
			this.tabCommonSetting.Text = "共通";
			// 
			// groupBox5
			// 
			this.groupBox5.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox5.Controls.Add(this.label5);
			this.groupBox5.Controls.Add(this.txtUser);
			this.groupBox5.Controls.Add(this.label6);
			this.groupBox5.Controls.Add(this.txtPasswd);
			this.groupBox5.Controls.Add(this.btnChangeUser);
			this.groupBox5.Location = new System.Drawing.Point(4, 4);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(256, 66);
			this.groupBox5.TabIndex = 0;
			this.groupBox5.TabStop = false;
			this.groupBox5.Text = "ユーザ変更";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 18);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(72, 16);
			this.label5.TabIndex = 0;
			this.label5.Text = "ユーザ ＩＤ：";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtUser
			// 
			this.txtUser.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtUser.Location = new System.Drawing.Point(80, 16);
			this.txtUser.Name = "txtUser";
			this.txtUser.Size = new System.Drawing.Size(96, 19);
			this.txtUser.TabIndex = 1;
			this.txtUser.TextChanged += new System.EventHandler(this.txtPasswd_TextChanged);
			this.txtUser.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtPasswd_KeyUp);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(8, 42);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(72, 16);
			this.label6.TabIndex = 2;
			this.label6.Text = "パスワード：";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtPasswd
			// 
			this.txtPasswd.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtPasswd.Location = new System.Drawing.Point(80, 40);
			this.txtPasswd.Name = "txtPasswd";
			this.txtPasswd.PasswordChar = '*';
			this.txtPasswd.Size = new System.Drawing.Size(96, 19);
			this.txtPasswd.TabIndex = 3;
			this.txtPasswd.TextChanged += new System.EventHandler(this.txtPasswd_TextChanged);
			this.txtPasswd.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtPasswd_KeyUp);
			// 
			// btnChangeUser
			// 
			this.btnChangeUser.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnChangeUser.Enabled = false;
			this.btnChangeUser.Location = new System.Drawing.Point(180, 38);
			this.btnChangeUser.Name = "btnChangeUser";
			this.btnChangeUser.Size = new System.Drawing.Size(68, 23);
			this.btnChangeUser.TabIndex = 4;
			this.btnChangeUser.Text = "変更";
			this.btnChangeUser.Click += new System.EventHandler(this.btnChangeUser_Click);
			// 
			// groupBox7
			// 
			this.groupBox7.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox7.Controls.Add(this.txtUserInfoFile);
			this.groupBox7.Controls.Add(this.btnSelUserInfoFile);
			this.groupBox7.Controls.Add(this.labKeyFileDate1);
			this.groupBox7.Controls.Add(this.btnImportUserInfo);
			this.groupBox7.Location = new System.Drawing.Point(4, 74);
			this.groupBox7.Name = "groupBox7";
			this.groupBox7.Size = new System.Drawing.Size(256, 74);
			this.groupBox7.TabIndex = 1;
			this.groupBox7.TabStop = false;
			this.groupBox7.Text = "暗号キーファイルのインポート";
			// 
			// txtUserInfoFile
			// 
			this.txtUserInfoFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtUserInfoFile.Location = new System.Drawing.Point(8, 17);
			this.txtUserInfoFile.Name = "txtUserInfoFile";
			this.txtUserInfoFile.Size = new System.Drawing.Size(168, 19);
			this.txtUserInfoFile.TabIndex = 0;
			this.txtUserInfoFile.TextChanged += new System.EventHandler(this.txtUserInfoFile_TextChanged);
			// 
			// btnSelUserInfoFile
			// 
			this.btnSelUserInfoFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSelUserInfoFile.Location = new System.Drawing.Point(180, 15);
			this.btnSelUserInfoFile.Name = "btnSelUserInfoFile";
			this.btnSelUserInfoFile.Size = new System.Drawing.Size(68, 23);
			this.btnSelUserInfoFile.TabIndex = 1;
			this.btnSelUserInfoFile.Text = "参照...";
			this.btnSelUserInfoFile.Click += new System.EventHandler(this.btnSelUserInfoFile_Click);
			// 
			// labKeyFileDate1
			// 
			this.labKeyFileDate1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labKeyFileDate1.Location = new System.Drawing.Point(8, 40);
			this.labKeyFileDate1.Name = "labKeyFileDate1";
			this.labKeyFileDate1.Size = new System.Drawing.Size(168, 30);
			this.labKeyFileDate1.TabIndex = 2;
			this.labKeyFileDate1.Text = "暗号キーファイル日時：";
			this.labKeyFileDate1.Visible = false;
			// 
			// btnImportUserInfo
			// 
			this.btnImportUserInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnImportUserInfo.Enabled = false;
			this.btnImportUserInfo.Location = new System.Drawing.Point(180, 40);
			this.btnImportUserInfo.Name = "btnImportUserInfo";
			this.btnImportUserInfo.Size = new System.Drawing.Size(68, 23);
			this.btnImportUserInfo.TabIndex = 3;
			this.btnImportUserInfo.Text = "インポート";
			this.btnImportUserInfo.Click += new System.EventHandler(this.btnImportUserInfo_Click);
			// 
			// groupBox8
			// 
			this.groupBox8.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox8.Controls.Add(this.label1);
			this.groupBox8.Controls.Add(this.cboUrl);
			this.groupBox8.Controls.Add(this.progressBar3);
			this.groupBox8.Controls.Add(this.btnUpdate);
			this.groupBox8.Controls.Add(this.chkAutoUpdateState);
			this.groupBox8.Controls.Add(this.btnDelAuthUid);
			this.groupBox8.Controls.Add(this.label8);
			this.groupBox8.Controls.Add(this.labKeyFileDate2);
			this.groupBox8.Location = new System.Drawing.Point(4, 152);
			this.groupBox8.Name = "groupBox8";
			this.groupBox8.Size = new System.Drawing.Size(256, 102);
			this.groupBox8.TabIndex = 2;
			this.groupBox8.TabStop = false;
			this.groupBox8.Text = "暗号キーファイル問合せ";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 19);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(32, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "URL：";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cboUrl
			// 
			this.cboUrl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cboUrl.Location = new System.Drawing.Point(40, 17);
			this.cboUrl.Name = "cboUrl";
			this.cboUrl.Size = new System.Drawing.Size(136, 20);
			this.cboUrl.TabIndex = 1;
			this.cboUrl.TextChanged += new System.EventHandler(this.cboUrl_TextChanged);
			// 
			// progressBar3
			// 
			this.progressBar3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.progressBar3.Location = new System.Drawing.Point(40, 17);
			this.progressBar3.Name = "progressBar3";
			this.progressBar3.PositionMin = 0;
			this.progressBar3.PositionMax = 100;
			this.progressBar3.Position = 0;
			this.progressBar3.Size = new System.Drawing.Size(136, 20);
			this.progressBar3.TabIndex = 2;
			this.progressBar3.Text = "0%";
			this.progressBar3.Visible = false;
			// 
			// btnUpdate
			// 
			this.btnUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnUpdate.Enabled = false;
			this.btnUpdate.Location = new System.Drawing.Point(180, 15);
			this.btnUpdate.Name = "btnUpdate";
			this.btnUpdate.Size = new System.Drawing.Size(68, 23);
			this.btnUpdate.TabIndex = 3;
			this.btnUpdate.Text = "問合せ";
			this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
			// 
			// chkAutoUpdateState
			// 
			this.chkAutoUpdateState.Location = new System.Drawing.Point(8, 45);
			this.chkAutoUpdateState.Name = "chkAutoUpdateState";
			this.chkAutoUpdateState.Size = new System.Drawing.Size(96, 16);
			this.chkAutoUpdateState.TabIndex = 4;
			this.chkAutoUpdateState.Text = "自動問合せ";
			this.chkAutoUpdateState.CheckStateChanged += new System.EventHandler(this.chkAutoUpdateState_CheckStateChanged);
			// 
			// btnDelAuthUid
			// 
			this.btnDelAuthUid.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDelAuthUid.Location = new System.Drawing.Point(160, 41);
			this.btnDelAuthUid.Name = "btnDelAuthUid";
			this.btnDelAuthUid.Size = new System.Drawing.Size(88, 23);
			this.btnDelAuthUid.TabIndex = 5;
			this.btnDelAuthUid.Text = "認証情報削除";
			this.btnDelAuthUid.Click += new System.EventHandler(this.btnDelAuthUid_Click);
			// 
			// label8
			// 
			this.label8.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.label8.Location = new System.Drawing.Point(8, 66);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(240, 16);
			this.label8.TabIndex = 6;
			this.label8.Text = "最終問合せ日時：";
			this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.label8.Visible = false;
			// 
			// labKeyFileDate2
			// 
			this.labKeyFileDate2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labKeyFileDate2.Location = new System.Drawing.Point(8, 82);
			this.labKeyFileDate2.Name = "labKeyFileDate2";
			this.labKeyFileDate2.Size = new System.Drawing.Size(240, 16);
			this.labKeyFileDate2.TabIndex = 7;
			this.labKeyFileDate2.Text = "暗号キーファイル日時：";
			this.labKeyFileDate2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.labKeyFileDate2.Visible = false;
			// 
			// tabOtherSetting
			// 
			this.tabOtherSetting.Controls.Add(this.groupBox9);
			this.tabOtherSetting.Controls.Add(this.groupBox10);
			this.tabOtherSetting.Controls.Add(this.label10);
			this.tabOtherSetting.Controls.Add(this.cboFormat);
			this.tabOtherSetting.Controls.Add(this.btnPlainText);
			this.tabOtherSetting.Location = new System.Drawing.Point(4, 22);
			this.tabOtherSetting.Name = "tabOtherSetting";
			this.tabOtherSetting.Size = new System.Drawing.Size(264, 284);
			this.tabOtherSetting.TabIndex = 3;
			this.tabOtherSetting.Text = "その他";
			// 
			// groupBox9
			// 
			this.groupBox9.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox9.Controls.Add(this.txtNewCaFile);
			this.groupBox9.Controls.Add(this.btnSelNewCaFile);
			this.groupBox9.Controls.Add(this.btnAdd);
			this.groupBox9.Location = new System.Drawing.Point(4, 4);
			this.groupBox9.Name = "groupBox9";
			this.groupBox9.Size = new System.Drawing.Size(256, 68);
			this.groupBox9.TabIndex = 0;
			this.groupBox9.TabStop = false;
			this.groupBox9.Text = "カテゴリ追加";
			// 
			// txtNewCaFile
			// 
			this.txtNewCaFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtNewCaFile.Location = new System.Drawing.Point(8, 17);
			this.txtNewCaFile.Name = "txtNewCaFile";
			this.txtNewCaFile.Size = new System.Drawing.Size(168, 19);
			this.txtNewCaFile.TabIndex = 0;
			this.txtNewCaFile.TextChanged += new System.EventHandler(this.txtNewCaFile_TextChanged);
			// 
			// btnSelNewCaFile
			// 
			this.btnSelNewCaFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSelNewCaFile.Location = new System.Drawing.Point(180, 15);
			this.btnSelNewCaFile.Name = "btnSelNewCaFile";
			this.btnSelNewCaFile.Size = new System.Drawing.Size(68, 23);
			this.btnSelNewCaFile.TabIndex = 1;
			this.btnSelNewCaFile.Text = "参照...";
			this.btnSelNewCaFile.Click += new System.EventHandler(this.btnSelNewCaFile_Click);
			// 
			// btnAdd
			// 
			this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAdd.Enabled = false;
			this.btnAdd.Location = new System.Drawing.Point(180, 40);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(68, 23);
			this.btnAdd.TabIndex = 2;
			this.btnAdd.Text = "追加";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// groupBox10
			// 
			this.groupBox10.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox10.Controls.Add(this.cboCansaUrl);
			this.groupBox10.Controls.Add(this.btnSet);
			this.groupBox10.Location = new System.Drawing.Point(4, 76);
			this.groupBox10.Name = "groupBox10";
			this.groupBox10.Size = new System.Drawing.Size(256, 48);
			this.groupBox10.TabIndex = 1;
			this.groupBox10.TabStop = false;
			this.groupBox10.Text = "監査用URL";
			// 
			// cboCansaUrl
			// 
			this.cboCansaUrl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cboCansaUrl.Location = new System.Drawing.Point(8, 18);
			this.cboCansaUrl.Name = "cboCansaUrl";
			this.cboCansaUrl.Size = new System.Drawing.Size(168, 20);
			this.cboCansaUrl.TabIndex = 0;
			this.cboCansaUrl.TextChanged += new System.EventHandler(this.cboCansaUrl_TextChanged);
			// 
			// btnSet
			// 
			this.btnSet.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSet.Enabled = false;
			this.btnSet.Location = new System.Drawing.Point(180, 16);
			this.btnSet.Name = "btnSet";
			this.btnSet.Size = new System.Drawing.Size(68, 23);
			this.btnSet.TabIndex = 1;
			this.btnSet.Text = "保存";
			this.btnSet.Click += new System.EventHandler(this.btnSet_Click);
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(8, 138);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(64, 16);
			this.label10.TabIndex = 2;
			this.label10.Text = "変換形式：";
			this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cboFormat
			// 
			this.cboFormat.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cboFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboFormat.Location = new System.Drawing.Point(76, 136);
			this.cboFormat.Name = "cboFormat";
			this.cboFormat.Size = new System.Drawing.Size(184, 20);
			this.cboFormat.TabIndex = 3;
			this.cboFormat.SelectedIndexChanged += new System.EventHandler(this.cboFormat_SelectedIndexChanged);
			// 
			// btnPlainText
			// 
			this.btnPlainText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnPlainText.Location = new System.Drawing.Point(180, 162);
			this.btnPlainText.Name = "btnPlainText";
			this.btnPlainText.Size = new System.Drawing.Size(80, 23);
			this.btnPlainText.TabIndex = 4;
			this.btnPlainText.Text = "拡張子...";
			this.btnPlainText.Click += new System.EventHandler(this.btnPlainText_Click);
			// 
			// labVersion
			// 
			this.labVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.labVersion.AutoSize = true;
			this.labVersion.Location = new System.Drawing.Point(192, 320);
			this.labVersion.Name = "labVersion";
			this.labVersion.Size = new System.Drawing.Size(84, 12);
			this.labVersion.TabIndex = 1;
			this.labVersion.Text = "Version 1.2.0.0";
			// 
			// cmCryptionCB
			// 
			this.cmCryptionCB.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.miEncryption,
																						 this.miDecryption,
																						 this.miSendMail,
																						 this.miExeEdit});
			// 
			// miEncryption
			// 
			this.miEncryption.Index = 0;
			this.miEncryption.Text = "暗号化";
			this.miEncryption.Click += new System.EventHandler(this.miEncryption_Click);
			// 
			// miDecryption
			// 
			this.miDecryption.Index = 1;
			this.miDecryption.Text = "復号化";
			this.miDecryption.Click += new System.EventHandler(this.miDecryption_Click);
			// 
			// miSendMail
			// 
			this.miSendMail.Index = 2;
			this.miSendMail.Text = "メール送信";
			this.miSendMail.Click += new System.EventHandler(this.miSendMail_Click);
			// 
			// miExeEdit
			// 
			this.miExeEdit.Index = 3;
			this.miExeEdit.Text = "固定暗号キーの編集";
			this.miExeEdit.Click += new System.EventHandler(this.miExeEdit_Click);
			// 
			// cmCategory
			// 
			this.cmCategory.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.miDeleteCategory});
			// 
			// miDeleteCategory
			// 
			this.miDeleteCategory.Index = 0;
			this.miDeleteCategory.Text = "追加カテゴリの削除";
			this.miDeleteCategory.Click += new System.EventHandler(this.miDeleteCategory_Click);
			// 
			// trayMenu
			// 
			this.trayMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
																					  this.trayMenuItem1,
																					  this.trayMenuItem2});
			this.trayMenu.Name = "trayMenu";
			this.trayMenu.Size = new System.Drawing.Size(99, 48);
			// 
			// trayMenuItem1
			// 
			this.trayMenuItem1.Name = "trayMenuItem1";
			this.trayMenuItem1.Size = new System.Drawing.Size(98, 22);
			this.trayMenuItem1.Text = "表示";
			this.trayMenuItem1.Click += new System.EventHandler(this.trayMenuItem1_Click);
			// 
			// trayMenuItem2
			// 
			this.trayMenuItem2.Name = "trayMenuItem2";
			this.trayMenuItem2.Size = new System.Drawing.Size(98, 22);
			this.trayMenuItem2.Text = "終了";
			this.trayMenuItem2.Click += new System.EventHandler(this.trayMenuItem2_Click);
			// 
			// MainForm
			// 
			this.ClientSize = new System.Drawing.Size(288, 368);
			this.Controls.Add(this.tabControl1);
			this.Name = "MainForm";
			this.Text = "Korkamuy Encryption";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
			this.Activated += new System.EventHandler(this.MainForm_Activated);
			this.Deactivate += new System.EventHandler(this.MainForm_Deactivate);
			this.SizeChanged += new System.EventHandler(this.MainForm_SizeChanged);
			this.tabControl1.ResumeLayout(false);
			this.encryptionPage.ResumeLayout(false);
			this.encryptionPage.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.decryptionPage.ResumeLayout(false);
			this.decryptionPage.PerformLayout();
			this.decryption.ResumeLayout(false);
			this.decryption.PerformLayout();
			this.setPage.ResumeLayout(false);
			this.setPage.PerformLayout();
			this.tabControl2.ResumeLayout(false);
			this.tabEncryptSetting.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox6.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.tabDecryptSetting.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.tabCommonSetting.ResumeLayout(false);
			this.groupBox5.ResumeLayout(false);
			this.groupBox5.PerformLayout();
			this.groupBox7.ResumeLayout(false);
			this.groupBox7.PerformLayout();
			this.groupBox8.ResumeLayout(false);
			this.tabOtherSetting.ResumeLayout(false);
			this.groupBox9.ResumeLayout(false);
			this.groupBox9.PerformLayout();
			this.groupBox10.ResumeLayout(false);
			this.trayMenu.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
