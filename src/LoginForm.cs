/*
 * Modal login dialog that collects a user id and password for the server features. Callers use
 * GetUserInfo, which shows the form, waits for it to close, and returns the trimmed pair or null.
 * That result comes from the private dResult field, which the OK and Cancel handlers set before
 * closing, not from the return value of ShowDialog.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CryptionTool
{
	public class LoginForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.TextBox txtUserId;
		private System.Windows.Forms.TextBox txtPasswd;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label label4;
		private System.ComponentModel.Container components;
		/// <summary>
		/// Starts as Cancel, so any close that does not pass through btnOK_Click makes GetUserInfo
		/// return null.
		/// </summary>
		private System.Windows.Forms.DialogResult dResult = System.Windows.Forms.DialogResult.Cancel;

		public LoginForm()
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
			this.btnOK = new System.Windows.Forms.Button();
			this.txtUserId = new System.Windows.Forms.TextBox();
			this.txtPasswd = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(40, 109);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(72, 20);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// txtUserId
			// 
			this.txtUserId.Location = new System.Drawing.Point(79, 12);
			this.txtUserId.Name = "txtUserId";
			this.txtUserId.Size = new System.Drawing.Size(166, 18);
			this.txtUserId.TabIndex = 1;
			this.txtUserId.Text = "guest";
			this.txtUserId.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtUserId_KeyUp);
			// 
			// txtPasswd
			// 
			this.txtPasswd.Location = new System.Drawing.Point(79, 36);
			this.txtPasswd.Name = "txtPasswd";
			this.txtPasswd.PasswordChar = '*';
			this.txtPasswd.Size = new System.Drawing.Size(166, 18);
			this.txtPasswd.TabIndex = 2;
			this.txtPasswd.Text = "guest";
			this.txtPasswd.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtPasswd_KeyUp);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 16);
			this.label1.TabIndex = 3;
			this.label1.Text = "ユーザ ＩＤ：";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 36);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 16);
			this.label2.TabIndex = 4;
			this.label2.Text = "パスワード：";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(139, 109);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(72, 20);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "キャンセル";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(9, 65);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(237, 44);
			this.label4.TabIndex = 6;
			this.label4.Text = "ツールのユーザID・パスワードを設定してください。サーバ機能を利用しない場合は、そのまま「OK」を押してください。";
			// 
			// LoginForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 11);
			this.ClientSize = new System.Drawing.Size(257, 139);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.label4,
																		  this.btnCancel,
																		  this.label2,
																		  this.label1,
																		  this.txtPasswd,
																		  this.txtUserId,
																		  this.btnOK});
			this.Font = new System.Drawing.Font("MS PGothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "LoginForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "DordavikEncryption - ログイン";
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			this.dResult = DialogResult.OK;
			this.Close();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.dResult = DialogResult.Cancel;
			this.Close();
		}

		/// <summary>
		/// Returns [0] user id and [1] password, both trimmed, e.g. " guest " gives "guest". Both
		/// boxes start filled with guest, so pressing OK at once returns that pair.
		/// </summary>
		public String[] GetUserInfo(){
			String[] ret = null;

			this.ShowDialog();

			if(this.dResult == DialogResult.OK){
				ret = new String[2];

				ret[0] = this.txtUserId.Text.Trim();
				ret[1] = this.txtPasswd.Text.Trim();
			}

			return ret;
		}

		private void txtUserId_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode.Equals(Keys.Return)){
				txtPasswd.Focus();
			}
		}

		/// <summary>
		/// Enter here acts like the OK button and closes the dialog with an OK result, while Enter
		/// in the user id box only moves focus to this box.
		/// </summary>
		private void txtPasswd_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode.Equals(Keys.Return)){
				this.btnOK_Click(sender, e);
			}
		}
	}
}
