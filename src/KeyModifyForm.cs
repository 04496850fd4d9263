/*
 * Dialog that collects a current key and a next key, with its second label taken from the
 * constructor's title. Key and NextKey fill the boxes on load. OK copies both boxes back, while
 * Cancel or closing sets Key to null, so a null Key means the dialog was not confirmed.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace CryptionTool
{
	public class KeyModifyForm : Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.TextBox txtKey;
		private System.Windows.Forms.TextBox txtNextKey;
		private string key;
		private string nextKey;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;

		public string Key
		{
			get { return this.key; }
			set { this.key = value; }
		}

		public string NextKey
		{
			get { return this.nextKey; }
			set { this.nextKey = value; }
		}

		public KeyModifyForm(string title)
		{
			InitializeComponent();
			this.Text = "Dordavik Encryption";
			this.label2.Text = title;
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtKey = new System.Windows.Forms.TextBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.txtNextKey = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(200, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "暗号キーを指定してください";
			// 
			// txtKey
			// 
			this.txtKey.Location = new System.Drawing.Point(16, 26);
			this.txtKey.Name = "txtKey";
			this.txtKey.Size = new System.Drawing.Size(218, 18);
			this.txtKey.TabIndex = 1;
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(51, 101);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(64, 20);
			this.btnOk.TabIndex = 3;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// txtNextKey
			// 
			this.txtNextKey.Location = new System.Drawing.Point(16, 72);
			this.txtNextKey.Name = "txtNextKey";
			this.txtNextKey.Size = new System.Drawing.Size(218, 18);
			this.txtNextKey.TabIndex = 2;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 53);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(218, 16);
			this.label2.TabIndex = 0;
			this.label2.Text = "次回復号用暗号キーを指定してください";
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(133, 101);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(64, 20);
			this.btnCancel.TabIndex = 6;
			this.btnCancel.Text = "キャンセル";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// KeyModifyForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 11);
			this.ClientSize = new System.Drawing.Size(249, 131);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtNextKey);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.txtKey);
			this.Controls.Add(this.label1);
			this.Font = new System.Drawing.Font("MS PGothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "KeyModifyForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.TopMost = true;
			this.Load += new System.EventHandler(this.KeyModifyForm_Load);
			this.Closed += new System.EventHandler(this.KeyModifyForm_Closed);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void btnOk_Click(object sender, EventArgs e){
			
			this.key = this.txtKey.Text;
			this.nextKey = txtNextKey.Text;
			// Hiding rather than closing keeps Closed from firing, which would null key before the
			// caller reads it.
			this.Hide();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			key = null;
			this.Close();
		}

		private void KeyModifyForm_Load(object sender, System.EventArgs e)
		{
			this.txtKey.Text = this.key;
			this.txtNextKey.Text = this.nextKey;
		}

		private void KeyModifyForm_Closed(object sender, System.EventArgs e)
		{
			this.key = null;
		}
	}
}
