/*
 * Dialog for editing the fixed encryption key settings of an item held in a NodeInfo. SetInfo
 * copies the node's codes into radio buttons and text boxes. The OK handler validates the input
 * and writes the codes back into the same NodeInfo object, which GetInfo then returns, while
 * Cancel leaves the node untouched. Settings are kept as string codes: key type "1" means random
 * and "2" means a typed key; the EXE identifier is "0" for EXE, "1" for NO and "2" for a typed
 * value.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;

namespace CryptionTool
{
	/// <summary>
	/// 固定暗号キー編集画面
	/// </summary>
	public class ExeEncryptionKeyForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label labItemName;
		private System.Windows.Forms.TextBox txtItemName;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.RadioButton rdbEnKeyInput;
		private System.Windows.Forms.RadioButton rdbEnKeyAuto;
		private System.Windows.Forms.TextBox txtEnKey;
		private System.Windows.Forms.Label labEnKey;
		private System.Windows.Forms.RadioButton rdbExeIdInput;
		private System.Windows.Forms.RadioButton rdbExeIdNo;
		private System.Windows.Forms.TextBox txtExeId;
		private System.Windows.Forms.RadioButton rdbExeId;
		private System.ComponentModel.Container components;

		/// <summary>
		/// The object being edited. It is changed in place on OK, so the caller's own reference
		/// sees the new values. A new NodeInfo is created only if none was set.
		/// </summary>
		private NodeInfo node;

		public ExeEncryptionKeyForm()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.rdbEnKeyInput = new System.Windows.Forms.RadioButton();
			this.rdbEnKeyAuto = new System.Windows.Forms.RadioButton();
			this.labItemName = new System.Windows.Forms.Label();
			this.txtItemName = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.txtEnKey = new System.Windows.Forms.TextBox();
			this.labEnKey = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.rdbExeId = new System.Windows.Forms.RadioButton();
			this.txtExeId = new System.Windows.Forms.TextBox();
			this.rdbExeIdInput = new System.Windows.Forms.RadioButton();
			this.rdbExeIdNo = new System.Windows.Forms.RadioButton();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.rdbEnKeyInput,
																					this.rdbEnKeyAuto});
			this.groupBox1.Font = new System.Drawing.Font("MS PGothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(200, 80);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "固定暗号キーの生成方式";
			// 
			// rdbEnKeyInput
			// 
			this.rdbEnKeyInput.Font = new System.Drawing.Font("MS PGothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.rdbEnKeyInput.Location = new System.Drawing.Point(16, 35);
			this.rdbEnKeyInput.Name = "rdbEnKeyInput";
			this.rdbEnKeyInput.Size = new System.Drawing.Size(168, 16);
			this.rdbEnKeyInput.TabIndex = 1;
			this.rdbEnKeyInput.Text = "直接入力値を継続して使用";
			this.rdbEnKeyInput.CheckedChanged += new System.EventHandler(this.rdbEnKeyInput_CheckedChanged);
			// 
			// rdbEnKeyAuto
			// 
			this.rdbEnKeyAuto.Font = new System.Drawing.Font("MS PGothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.rdbEnKeyAuto.Location = new System.Drawing.Point(16, 15);
			this.rdbEnKeyAuto.Name = "rdbEnKeyAuto";
			this.rdbEnKeyAuto.Size = new System.Drawing.Size(120, 17);
			this.rdbEnKeyAuto.TabIndex = 0;
			this.rdbEnKeyAuto.Text = "乱数で自動生成";
			this.rdbEnKeyAuto.CheckedChanged += new System.EventHandler(this.rdbEnKeyInput_CheckedChanged);
			// 
			// labItemName
			// 
			this.labItemName.Font = new System.Drawing.Font("MS PGothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.labItemName.Location = new System.Drawing.Point(18, 183);
			this.labItemName.Name = "labItemName";
			this.labItemName.Size = new System.Drawing.Size(71, 16);
			this.labItemName.TabIndex = 1;
			this.labItemName.Text = "表示用Item名";
			// 
			// txtItemName
			// 
			this.txtItemName.Font = new System.Drawing.Font("MS PGothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.txtItemName.Location = new System.Drawing.Point(96, 180);
			this.txtItemName.Name = "txtItemName";
			this.txtItemName.Size = new System.Drawing.Size(104, 18);
			this.txtItemName.TabIndex = 2;
			// 
			// button1
			// 
			this.button1.Font = new System.Drawing.Font("MS PGothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.button1.Location = new System.Drawing.Point(16, 216);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(72, 20);
			this.button1.TabIndex = 3;
			this.button1.Text = "OK";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.Font = new System.Drawing.Font("MS PGothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.button2.Location = new System.Drawing.Point(128, 216);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(72, 20);
			this.button2.TabIndex = 4;
			this.button2.Text = "キャンセル";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// txtEnKey
			// 
			this.txtEnKey.Location = new System.Drawing.Point(112, 62);
			this.txtEnKey.Name = "txtEnKey";
			this.txtEnKey.Size = new System.Drawing.Size(88, 18);
			this.txtEnKey.TabIndex = 5;
			// 
			// labEnKey
			// 
			this.labEnKey.Font = new System.Drawing.Font("MS PGothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.labEnKey.Location = new System.Drawing.Point(38, 64);
			this.labEnKey.Name = "labEnKey";
			this.labEnKey.Size = new System.Drawing.Size(72, 15);
			this.labEnKey.TabIndex = 6;
			this.labEnKey.Text = "固定暗号キー";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.rdbExeId,
																					this.txtExeId,
																					this.rdbExeIdInput,
																					this.rdbExeIdNo});
			this.groupBox2.Font = new System.Drawing.Font("MS PGothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.groupBox2.Location = new System.Drawing.Point(8, 92);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(200, 84);
			this.groupBox2.TabIndex = 7;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "EXE形式のﾌｧｲﾙの識別子";
			// 
			// rdbExeId
			// 
			this.rdbExeId.Location = new System.Drawing.Point(16, 14);
			this.rdbExeId.Name = "rdbExeId";
			this.rdbExeId.Size = new System.Drawing.Size(48, 16);
			this.rdbExeId.TabIndex = 5;
			this.rdbExeId.Text = "EXE";
			// 
			// txtExeId
			// 
			this.txtExeId.Location = new System.Drawing.Point(88, 55);
			this.txtExeId.MaxLength = 3;
			this.txtExeId.Name = "txtExeId";
			this.txtExeId.Size = new System.Drawing.Size(104, 18);
			this.txtExeId.TabIndex = 4;
			// 
			// rdbExeIdInput
			// 
			this.rdbExeIdInput.Font = new System.Drawing.Font("MS PGothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.rdbExeIdInput.Location = new System.Drawing.Point(16, 56);
			this.rdbExeIdInput.Name = "rdbExeIdInput";
			this.rdbExeIdInput.Size = new System.Drawing.Size(72, 16);
			this.rdbExeIdInput.TabIndex = 3;
			this.rdbExeIdInput.Text = "直接入力";
			this.rdbExeIdInput.CheckedChanged += new System.EventHandler(this.rdbExeIdInput_CheckedChanged);
			// 
			// rdbExeIdNo
			// 
			this.rdbExeIdNo.Font = new System.Drawing.Font("MS PGothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.rdbExeIdNo.Location = new System.Drawing.Point(16, 36);
			this.rdbExeIdNo.Name = "rdbExeIdNo";
			this.rdbExeIdNo.Size = new System.Drawing.Size(48, 16);
			this.rdbExeIdNo.TabIndex = 2;
			this.rdbExeIdNo.Text = "NO";
			this.rdbExeIdNo.CheckedChanged += new System.EventHandler(this.rdbExeIdInput_CheckedChanged);
			// 
			// ExeEncryptionKeyForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 11);
			this.ClientSize = new System.Drawing.Size(216, 256);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.groupBox2,
																		  this.labEnKey,
																		  this.txtEnKey,
																		  this.button2,
																		  this.button1,
																		  this.txtItemName,
																		  this.labItemName,
																		  this.groupBox1});
			this.Font = new System.Drawing.Font("MS PGothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ExeEncryptionKeyForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "固定暗号キーの編集";
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// 各種情報プロパティの設定
		/// </summary>
		public void SetInfo(NodeInfo ni){
			this.node = ni;

			if(this.node != null){
				// 固定暗号キーの生成方式(キー自動生成or直接入力)
				if(this.node.EncryptionKeyType == null || !this.node.EncryptionKeyType.Equals("2")){
					this.rdbEnKeyAuto.Checked = true;
					this.txtEnKey.Text = "";
					this.txtEnKey.Enabled = false;
				}else{
					this.rdbEnKeyInput.Checked = true;
					this.txtEnKey.Enabled = true;
					this.txtEnKey.Text = this.node.ExeEncryptionKey;
				}

				// A null or unknown EXE id falls back to the EXE choice. The "0" that OK writes
				// for that choice also lands here.
				if(this.node.EncrypedExeFileId == null || 
					(!this.node.EncrypedExeFileId.Equals("2") && 
						!this.node.EncrypedExeFileId.Equals("1"))){
					this.rdbExeId.Checked = true;
					this.txtExeId.Text = "";
					this.txtExeId.Enabled = false;
				}else if(this.node.EncrypedExeFileId.Equals("1")){
					this.rdbExeIdNo.Checked = true;
					this.txtExeId.Text = "";
					this.txtExeId.Enabled = false;
				}else{
					this.rdbExeIdInput.Checked = true;
					this.txtExeId.Enabled = true;
					this.txtExeId.Text = this.node.EncrypedExeFileIdValue;
				}
				this.txtItemName.Text = this.node.ItemNameForDisplay;
			}
		}

		/// <summary>
		/// ノード情報プロパティの取得
		/// </summary>
		/// <returns></returns>
		public NodeInfo GetInfo(){
			return this.node;
		}

		/// <summary>
		/// [OK]ボタン押下アクション
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
			if(this.node == null){
				this.node = new NodeInfo();
			}

			// 鍵の編集
			if(this.rdbEnKeyAuto.Checked){
				// 鍵の自動生成
				this.node.EncryptionKeyType = "1";
			}else{
				// A blank or whitespace-only key is rejected before anything is written. The node
				// stays unchanged, and the dialog stays open with focus on the key box.
				if(txtEnKey.Text.Trim().Equals("")){
					CTMessageBox2 form = new CTMessageBox2();
					form.Show("Dordavik Encryption", CryptionTool.CTMessage.MESSAGE122, 1, "e");
					this.txtEnKey.Focus();
					return;
				}

				// 入力値を使用
				this.node.EncryptionKeyType = "2";
				// Stored trimmed, e.g. " k1 " becomes "k1". When random generation is chosen
				// instead, the earlier ExeEncryptionKey stays in the node and only the type code
				// changes.
				this.node.ExeEncryptionKey = this.txtEnKey.Text.Trim();
			}

			// EXE形式のファイルの識別子
			if(this.rdbExeId.Checked){
				this.node.EncrypedExeFileId = "0";
			}else if(this.rdbExeIdNo.Checked){
				this.node.EncrypedExeFileId = "1";
			}else{
				this.node.EncrypedExeFileId = "2";
				// The text box limits the typed id to 3 characters. For codes "0" and "1" the
				// earlier EncrypedExeFileIdValue is left in the node.
				this.node.EncrypedExeFileIdValue = this.txtExeId.Text.Trim();
			}

			// 表示用Item名
			this.node.ItemNameForDisplay = this.txtItemName.Text.Trim();

			// Setting DialogResult reports OK to whoever called ShowDialog.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		/// <summary>
		/// [キャンセル]ボタン押下アクション
		/// </summary>
		private void button2_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		/// <summary>
		/// Handles CheckedChanged for both key radio buttons, and a selection change fires it for
		/// each of them. Because it reads only rdbEnKeyInput, the key box is enabled exactly when
		/// typed input is chosen.
		/// </summary>
		private void rdbEnKeyInput_CheckedChanged(object sender, System.EventArgs e)
		{
			if(this.rdbEnKeyInput.Checked){
				this.txtEnKey.Enabled = true;
			}else{
				this.txtEnKey.Enabled = false;
			}
		}

		/// <summary>
		/// Wired to rdbExeIdInput and rdbExeIdNo only. Switching to EXE still disables the box,
		/// because unchecking rdbExeIdInput raises this handler.
		/// </summary>
		private void rdbExeIdInput_CheckedChanged(object sender, System.EventArgs e)
		{
			if(this.rdbExeIdInput.Checked){
				this.txtExeId.Enabled = true;
			}else{
				this.txtExeId.Enabled = false;
			}
		}
	}
}
