/*
 * Modal overwrite prompt shown when an output file already exists. Show(path) returns 0 for
 * 上書き, 1 for すべて上書き, 2 for スキップ and 3 for すべてスキップ; closing the window any other
 * way counts as スキップ. The callers keep the all-yes and all-no answers in YesAllFlag and
 * NoAllFlag for the rest of a run. When MultiFileFlag is false (a single file) the two "all"
 * buttons are hidden.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CryptionTool
{
	public class CTMessageBox : System.Windows.Forms.Form
	{
		/// <summary>
		/// Error icon code for CTMessageBox2.Show.
		/// </summary>
		public const string IMG_ERROR = "e";

		/// <summary>
		/// Set by callers after すべて上書き; later files are overwritten without asking.
		/// </summary>
		public static bool YesAllFlag = false;
		/// <summary>
		/// Set by callers after すべてスキップ; later existing files are skipped without asking.
		/// </summary>
		public static bool NoAllFlag = false;
		/// <summary>
		/// False while a single file is processed; the "all" buttons are then hidden.
		/// </summary>
		public static bool MultiFileFlag = true;

		/// <summary>
		/// The widest the message text is laid out before it wraps.
		/// </summary>
		private const int MAX_TEXT_WIDTH = 420;

		private System.Windows.Forms.PictureBox picIcon;
		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.Button btnOverwrite;
		private System.Windows.Forms.Button btnOverwriteAll;
		private System.Windows.Forms.Button btnSkip;
		private System.Windows.Forms.Button btnSkipAll;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Starts as skip, so a close that does not pass through a button handler means skip.
		/// </summary>
		private int result = 2;

		public CTMessageBox()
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
			this.btnOverwrite = new System.Windows.Forms.Button();
			this.btnOverwriteAll = new System.Windows.Forms.Button();
			this.btnSkip = new System.Windows.Forms.Button();
			this.btnSkipAll = new System.Windows.Forms.Button();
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
			this.lblMessage.Size = new System.Drawing.Size(300, 32);
			this.lblMessage.TabIndex = 1;
			this.lblMessage.UseCompatibleTextRendering = false;
			// 
			// btnOverwrite
			// 
			this.btnOverwrite.Location = new System.Drawing.Point(12, 56);
			this.btnOverwrite.Name = "btnOverwrite";
			this.btnOverwrite.Size = new System.Drawing.Size(90, 23);
			this.btnOverwrite.TabIndex = 2;
			this.btnOverwrite.Text = "上書き";
			this.btnOverwrite.Click += new System.EventHandler(this.btnOverwrite_Click);
			// 
			// btnOverwriteAll
			// 
			this.btnOverwriteAll.Location = new System.Drawing.Point(108, 56);
			this.btnOverwriteAll.Name = "btnOverwriteAll";
			this.btnOverwriteAll.Size = new System.Drawing.Size(90, 23);
			this.btnOverwriteAll.TabIndex = 3;
			this.btnOverwriteAll.Text = "すべて上書き";
			this.btnOverwriteAll.Click += new System.EventHandler(this.btnOverwriteAll_Click);
			// 
			// btnSkip
			// 
			this.btnSkip.Location = new System.Drawing.Point(204, 56);
			this.btnSkip.Name = "btnSkip";
			this.btnSkip.Size = new System.Drawing.Size(90, 23);
			this.btnSkip.TabIndex = 4;
			this.btnSkip.Text = "スキップ";
			this.btnSkip.Click += new System.EventHandler(this.btnSkip_Click);
			// 
			// btnSkipAll
			// 
			this.btnSkipAll.Location = new System.Drawing.Point(300, 56);
			this.btnSkipAll.Name = "btnSkipAll";
			this.btnSkipAll.Size = new System.Drawing.Size(90, 23);
			this.btnSkipAll.TabIndex = 5;
			this.btnSkipAll.Text = "すべてスキップ";
			this.btnSkipAll.Click += new System.EventHandler(this.btnSkipAll_Click);
			// 
			// CTMessageBox
			// 
			this.CancelButton = this.btnSkip;
			this.ClientSize = new System.Drawing.Size(402, 91);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.btnSkipAll,
																		  this.btnSkip,
																		  this.btnOverwriteAll,
																		  this.btnOverwrite,
																		  this.lblMessage,
																		  this.picIcon});
			this.Font = new System.Drawing.Font("MS PGothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CTMessageBox";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Dordavik Encryption";
			this.TopMost = true;
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Asks whether to overwrite path. Returns 0 上書き, 1 すべて上書き, 2 スキップ (also when the
		/// window is closed without a button), 3 すべてスキップ.
		/// </summary>
		public int Show(string path)
		{
			result = 2;
			this.lblMessage.Text = CTMessage.MESSAGE013 + Environment.NewLine + "(" + path + ")";
			this.picIcon.Image = SystemIcons.Question.ToBitmap();
			this.btnOverwriteAll.Visible = MultiFileFlag;
			this.btnSkipAll.Visible = MultiFileFlag;
			LayoutControls();

			this.ShowDialog();
			return result;
		}

		/// <summary>
		/// Sizes the message to its text, then centres the visible buttons in a row under it.
		/// </summary>
		private void LayoutControls()
		{
			Size textSize = TextRenderer.MeasureText(this.lblMessage.Text, this.lblMessage.Font,
				new Size(MAX_TEXT_WIDTH, 0), TextFormatFlags.WordBreak);
			this.lblMessage.Size = new Size(textSize.Width + 8, Math.Max(textSize.Height + 4, 32));

			Button[] buttons;
			if (MultiFileFlag)
			{
				buttons = new Button[] { btnOverwrite, btnOverwriteAll, btnSkip, btnSkipAll };
			}
			else
			{
				buttons = new Button[] { btnOverwrite, btnSkip };
			}
			int buttonsWidth = -6;
			foreach (Button b in buttons)
			{
				buttonsWidth += b.Width + 6;
			}

			int width = Math.Max(this.lblMessage.Right, buttonsWidth + 24) + 12;
			int top = this.lblMessage.Bottom + 12;
			int left = (width - buttonsWidth) / 2;
			foreach (Button b in buttons)
			{
				b.Location = new Point(left, top);
				left += b.Width + 6;
			}
			this.ClientSize = new Size(width, top + this.btnOverwrite.Height + 12);
		}

		private void btnOverwrite_Click(object sender, System.EventArgs e)
		{
			result = 0;
			this.Close();
		}

		private void btnOverwriteAll_Click(object sender, System.EventArgs e)
		{
			result = 1;
			this.Close();
		}

		private void btnSkip_Click(object sender, System.EventArgs e)
		{
			result = 2;
			this.Close();
		}

		private void btnSkipAll_Click(object sender, System.EventArgs e)
		{
			result = 3;
			this.Close();
		}
	}
}
