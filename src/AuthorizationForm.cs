/*
 * Modal login dialog that collects a user ID and a password. GetUserInfo shows the form, blocks
 * until a button closes it, and returns both values only when OK was pressed. The Return key moves
 * from the ID box to the password box and then submits.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CryptionTool
{
	/// <summary>
	/// リモート機能のID、パスワードを入力するフォーム。
	/// </summary>
	public class AuthorizationForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.TextBox txtUserId;
		private System.Windows.Forms.TextBox txtPasswd;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Starts as Cancel, so closing the dialog by any path other than OK makes GetUserInfo
		/// return null.
		/// </summary>
		private DialogResult dResult = DialogResult.Cancel;

		public AuthorizationForm()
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
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(29, 65);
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
			this.txtUserId.Size = new System.Drawing.Size(145, 18);
			this.txtUserId.TabIndex = 1;
			this.txtUserId.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtUserId_KeyUp);
			// 
			// txtPasswd
			// 
			this.txtPasswd.Location = new System.Drawing.Point(79, 36);
			this.txtPasswd.Name = "txtPasswd";
			this.txtPasswd.PasswordChar = '*';
			this.txtPasswd.Size = new System.Drawing.Size(145, 18);
			this.txtPasswd.TabIndex = 2;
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
			this.btnCancel.Location = new System.Drawing.Point(139, 65);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(72, 20);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "キャンセル";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// AuthorizationForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 11);
			this.ClientSize = new System.Drawing.Size(234, 96);
			this.ControlBox = false;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtPasswd);
			this.Controls.Add(this.txtUserId);
			this.Controls.Add(this.btnOK);
			this.Font = new System.Drawing.Font("MS PGothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "AuthorizationForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "ログイン";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// OKボタン押した時の
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			dResult = DialogResult.OK;
			this.Close();
		}
		/// <summary>
		/// キャンセルボタン押した時の
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			dResult = DialogResult.Cancel;
			this.Close();
		}

		/// <summary>
		/// ユーザ情報取得
		/// </summary>
		/// <returns></returns>
		public String[] GetUserInfo()
		{
			String[] retStr = null;
			// ShowDialog blocks here; the button handlers set dResult before closing, so it is
			// read only afterwards.
			this.ShowDialog();
			if(dResult == DialogResult.OK){
				retStr = new String[2];
				retStr[0] = txtUserId.Text.Trim();
				// Both values are trimmed, so leading or trailing spaces in the password are
				// dropped; index 0 holds the ID and index 1 the password.
				retStr[1] = txtPasswd.Text.Trim();
			}
			return retStr;
		}

		private void txtUserId_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode.Equals(Keys.Return)){
				txtPasswd.Focus();
			}
		}

		private void txtPasswd_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode.Equals(Keys.Return)){
				// Pressing Return in the password box acts exactly like clicking OK.
				btnOK_Click(sender,e);
			}
		}
	}
}
