/*
 * The program's own modal message box. Show takes a title, the text, the buttons (1 = OK,
 * 2 = Yes/No, or the MessageBoxButtons value) and the icon ("e" error, "i" information, "q"
 * question, or the Framework.Win.MessageBoxTypes value), and returns DialogResult.OK, Yes or No.
 * Closing a Yes/No box with the window's X counts as No. For the decryption summary the caller
 * can set a success count and the initial state of the 「復号したファイルを開く」 check box, which
 * is shown only when the count is above zero, and read the box's state with GetOpenFlag after
 * Show returns.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Framework.Win;

namespace CryptionTool
{
	public class CTMessageBox2 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Button kinds for the int form of Show.
		/// </summary>
		public class BUTTON
		{
			public const int OK = 1;
			public const int YESNO = 2;
		}

		public const int BTN_OK = BUTTON.OK;
		public const string IMG_ERROR = "e";
		public const string IMG_INFORMATION = "i";

		/// <summary>
		/// The widest the message text is laid out before it wraps.
		/// </summary>
		private const int MAX_TEXT_WIDTH = 420;
		/// <summary>
		/// The narrowest client width, so that the title stays readable over a short message.
		/// </summary>
		private const int MIN_WIDTH = 200;

		private System.Windows.Forms.PictureBox picIcon;
		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.CheckBox chkOpen;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnYes;
		private System.Windows.Forms.Button btnNo;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		private int successCnt = 0;
		private bool openFlag = false;

		public CTMessageBox2()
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
			this.picIcon = new System.Windows.Forms.PictureBox();
			this.lblMessage = new System.Windows.Forms.Label();
			this.chkOpen = new System.Windows.Forms.CheckBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnYes = new System.Windows.Forms.Button();
			this.btnNo = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// picIcon
			// 
			this.picIcon.Location = new System.Drawing.Point(12, 12);
			this.picIcon.Name = "picIcon";
			this.picIcon.Size = new System.Drawing.Size(32, 32);
			this.picIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.picIcon.TabIndex = 0;
			this.picIcon.TabStop = false;
			// 
			// lblMessage
			// 
			this.lblMessage.Location = new System.Drawing.Point(56, 12);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(200, 32);
			this.lblMessage.TabIndex = 1;
			this.lblMessage.UseCompatibleTextRendering = false;
			// 
			// chkOpen
			// 
			this.chkOpen.Location = new System.Drawing.Point(56, 52);
			this.chkOpen.Name = "chkOpen";
			this.chkOpen.Size = new System.Drawing.Size(200, 20);
			this.chkOpen.TabIndex = 2;
			this.chkOpen.Text = "復号したファイルを開く";
			this.chkOpen.Visible = false;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(96, 80);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			// 
			// btnYes
			// 
			this.btnYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.btnYes.Location = new System.Drawing.Point(56, 80);
			this.btnYes.Name = "btnYes";
			this.btnYes.Size = new System.Drawing.Size(75, 23);
			this.btnYes.TabIndex = 4;
			this.btnYes.Text = "はい";
			// 
			// btnNo
			// 
			this.btnNo.DialogResult = System.Windows.Forms.DialogResult.No;
			this.btnNo.Location = new System.Drawing.Point(137, 80);
			this.btnNo.Name = "btnNo";
			this.btnNo.Size = new System.Drawing.Size(75, 23);
			this.btnNo.TabIndex = 5;
			this.btnNo.Text = "いいえ";
			// 
			// CTMessageBox2
			// 
			this.ClientSize = new System.Drawing.Size(268, 115);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.btnNo,
																		  this.btnYes,
																		  this.btnOK,
																		  this.chkOpen,
																		  this.lblMessage,
																		  this.picIcon});
			this.Font = new System.Drawing.Font("MS PGothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CTMessageBox2";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Dordavik Encryption";
			this.TopMost = true;
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Shows the box modally. buttons: 2 is Yes/No, anything else OK. icon: "e", "i" or "q";
		/// anything else shows no icon. Returns DialogResult.OK for the OK box, and Yes or No for
		/// the Yes/No box (No also when it is closed another way).
		/// </summary>
		public DialogResult Show(string title, string text, int buttons, string icon)
		{
			bool yesNo = (buttons == BUTTON.YESNO);

			this.Text = title;
			this.lblMessage.Text = text;
			if (IMG_ERROR.Equals(icon))
			{
				this.picIcon.Image = SystemIcons.Error.ToBitmap();
			}
			else if (IMG_INFORMATION.Equals(icon))
			{
				this.picIcon.Image = SystemIcons.Information.ToBitmap();
			}
			else if ("q".Equals(icon))
			{
				this.picIcon.Image = SystemIcons.Question.ToBitmap();
			}
			else
			{
				this.picIcon.Image = null;
			}

			this.btnOK.Visible = !yesNo;
			this.btnYes.Visible = yesNo;
			this.btnNo.Visible = yesNo;
			this.chkOpen.Visible = (successCnt > 0);
			if (yesNo)
			{
				this.AcceptButton = this.btnYes;
				this.CancelButton = this.btnNo;
			}
			else
			{
				this.AcceptButton = this.btnOK;
				this.CancelButton = this.btnOK;
			}
			LayoutControls(yesNo);

			DialogResult result = this.ShowDialog();
			openFlag = (successCnt > 0) && this.chkOpen.Checked;

			if (yesNo)
			{
				return (result == DialogResult.Yes) ? DialogResult.Yes : DialogResult.No;
			}
			return DialogResult.OK;
		}

		/// <summary>
		/// The same box with the button and icon kinds given as MessageBoxButtons (YesNo, or OK for
		/// anything else) and MessageBoxTypes.
		/// </summary>
		public DialogResult Show(string title, string text, MessageBoxButtons buttons, MessageBoxTypes type)
		{
			int btn = (buttons == MessageBoxButtons.YesNo) ? BUTTON.YESNO : BUTTON.OK;
			string icon = null;
			switch (type)
			{
				case MessageBoxTypes.Error:
					icon = IMG_ERROR;
					break;
				case MessageBoxTypes.Information:
					icon = IMG_INFORMATION;
					break;
				case MessageBoxTypes.Question:
					icon = "q";
					break;
			}
			return Show(title, text, btn, icon);
		}

		/// <summary>
		/// The number of decrypted files; the open check box is shown only when it is above zero.
		/// </summary>
		public void SetSuccessCnt(int cnt)
		{
			successCnt = cnt;
		}

		/// <summary>
		/// The initial state of the open check box.
		/// </summary>
		public void SetOpenCheckedState(bool state)
		{
			this.chkOpen.Checked = state;
		}

		/// <summary>
		/// After Show: true when the open check box was shown and left checked. False before Show.
		/// </summary>
		public bool GetOpenFlag()
		{
			return openFlag;
		}

		/// <summary>
		/// Sizes the message to its text, then places the check box and buttons under it.
		/// </summary>
		private void LayoutControls(bool yesNo)
		{
			Size textSize = TextRenderer.MeasureText(this.lblMessage.Text, this.lblMessage.Font,
				new Size(MAX_TEXT_WIDTH, 0), TextFormatFlags.WordBreak);
			this.lblMessage.Size = new Size(textSize.Width + 8, Math.Max(textSize.Height + 4, 32));

			int bottom = this.lblMessage.Bottom;
			int width = this.lblMessage.Right;
			if (successCnt > 0)
			{
				this.chkOpen.Location = new Point(this.lblMessage.Left, bottom + 8);
				width = Math.Max(width, this.chkOpen.Right);
				bottom = this.chkOpen.Bottom;
			}

			int buttonsWidth = yesNo ? this.btnYes.Width + 6 + this.btnNo.Width : this.btnOK.Width;
			width = Math.Max(Math.Max(width, buttonsWidth + 24) + 12, MIN_WIDTH);
			int top = bottom + 12;
			int left = (width - buttonsWidth) / 2;
			if (yesNo)
			{
				this.btnYes.Location = new Point(left, top);
				this.btnNo.Location = new Point(left + this.btnYes.Width + 6, top);
			}
			else
			{
				this.btnOK.Location = new Point(left, top);
			}
			this.ClientSize = new Size(width, top + this.btnOK.Height + 12);
		}
	}
}
