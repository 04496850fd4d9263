/*
 * Dialog that asks for an encryption key for one file. On load it clears MainForm.encryptionKey,
 * shows the CTMessage.MESSAGE240 prompt and the file name in parentheses, and enlarges the form
 * when the name needs more rows. OK stores the trimmed entry in MainForm.encryptionKey; Cancel
 * leaves it empty.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CryptionTool
{
	public class EncryptionKeyInputForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtEncryptionKey;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label label2;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set this before the form is shown; Load copies it into the second label.
		/// </summary>
		public string fileName = "";
		
		public EncryptionKeyInputForm()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
			
			this.Text = "Dordavik Encryption";
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtEncryptionKey = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("MS PGothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label1.Location = new System.Drawing.Point(16, 6);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(210, 35);
			this.label1.TabIndex = 0;
			// 
			// txtEncryptionKey
			// 
			this.txtEncryptionKey.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.txtEncryptionKey.Font = new System.Drawing.Font("MS PGothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.txtEncryptionKey.Location = new System.Drawing.Point(16, 80);
			this.txtEncryptionKey.Name = "txtEncryptionKey";
			this.txtEncryptionKey.Size = new System.Drawing.Size(200, 18);
			this.txtEncryptionKey.TabIndex = 1;
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnOK.Font = new System.Drawing.Font("MS PGothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.btnOK.Location = new System.Drawing.Point(35, 108);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(72, 20);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnCancel.Font = new System.Drawing.Font("MS PGothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.btnCancel.Location = new System.Drawing.Point(121, 107);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(72, 20);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "キャンセル";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.label2.Location = new System.Drawing.Point(16, 42);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(210, 35);
			this.label2.TabIndex = 4;
			this.label2.Text = "fileName";
			// 
			// EncryptionKeyInputForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 11);
			this.ClientSize = new System.Drawing.Size(234, 136);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.txtEncryptionKey);
			this.Controls.Add(this.label1);
			this.Font = new System.Drawing.Font("MS PGothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "EncryptionKeyInputForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.TopMost = true;
			this.Load += new System.EventHandler(this.EncryptionKeyInputForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void EncryptionKeyInputForm_Load(object sender, EventArgs e){
			
			MainForm.encryptionKey = "";
			this.label1.Text =  CTMessage.MESSAGE240;
			this.label2.Text = "(" + fileName + ")";

			ChangeFormSize(this.label2.Text);
			
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
			// The key is trimmed, so leading or trailing spaces never become part of it.
			MainForm.encryptionKey = this.txtEncryptionKey.Text.Trim();
			this.Close();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}
		/// <summary>
		/// フォームサイズ変更処理
		/// </summary>
		private void ChangeFormSize(string msg)
		{
			int labelWidth = 208;
			int labelHeight = 11;
			int chgHeight = 0;
			int count = 0;
			int rows = 0;
			
			// 文字数から表示行数を算出
			count = CountSize(msg);
			// Rows are the measured width divided by 208, rounded up. Example: 500 pixels gives 2
			// with remainder 84, so 3 rows. Since 3 is more than 2, chgHeight is 3 and the form
			// becomes 240 by 173. Two rows give chgHeight 1, and one row gives 0, which means no
			// resize.
			rows = count / labelWidth;
			if (count % labelWidth > 0) {
				rows++;
			}
			if (rows > 2) {
				chgHeight = rows;
			} else {
				chgHeight = rows - 1;
			}

			if (chgHeight > 0) {
				//フォームの大きさを変更する
				this.Size = new Size(240, 140 + labelHeight * chgHeight);
			}
			
		}

		/// <summary>
		/// 表示文章字数計算処理
		/// </summary>
		/// <param name="msg">元文字列</param>
		/// <returns></returns>
		private int CountSize(string msg)
		{
			System.Drawing.Font f = new Font("ＭＳ Ｐゴシック", 8);
			SizeF drawSize;
			drawSize = new SizeF();
			
			// labelから文字列の幅と高さを取得する
			Graphics g = this.label2.CreateGraphics();
			// With no width limit, MeasureString measures the text as a single unwrapped line.
			drawSize = g.MeasureString(msg, f);
			g.Dispose();
			f.Dispose();

			// 文字列の切上げた値を返す
			return (int)Math.Ceiling(drawSize.Width);
		}



	}
}
