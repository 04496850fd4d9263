/*
 * Dialog for editing the list of extensions treated as plain text. The caller passes its list with
 * SetPlainTextExtension before showing the form, and Load copies it into the list box. Edits touch
 * only the list box. OK writes the final items back into that same ArrayList, so the caller's list
 * changes in place, while Cancel leaves it untouched. Entries are lowercase with a leading dot,
 * duplicates are refused, and ".txt" can be neither changed nor deleted.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace CryptionTool
{
	/// <summary>
	/// PLAINTEXT拡張子設定
	/// </summary>
	public class PlainTextSetting : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ListBox listBox1;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.Button btnUpdate;
		private System.Windows.Forms.Button btnDelete;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		/// <summary>
		/// Shared by reference with the caller. If it is still null, OK creates a new list, and
		/// GetPlainTextExtension then returns that list.
		/// </summary>
		private System.Collections.ArrayList allExtension;
		
		
		
		
		
		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent() {
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.btnAdd = new System.Windows.Forms.Button();
			this.btnUpdate = new System.Windows.Forms.Button();
			this.btnDelete = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// listBox1
			// 
			this.listBox1.FormattingEnabled = true;
			this.listBox1.ItemHeight = 11;
			this.listBox1.Location = new System.Drawing.Point(12, 39);
			this.listBox1.Name = "listBox1";
			this.listBox1.Size = new System.Drawing.Size(100, 147);
			this.listBox1.TabIndex = 0;
			this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(12, 10);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(100, 18);
			this.textBox1.TabIndex = 1;
			// 
			// btnAdd
			// 
			this.btnAdd.Location = new System.Drawing.Point(128, 9);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(72, 20);
			this.btnAdd.TabIndex = 2;
			this.btnAdd.Text = "追加";
			this.btnAdd.UseVisualStyleBackColor = true;
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnUpdate
			// 
			this.btnUpdate.Location = new System.Drawing.Point(128, 39);
			this.btnUpdate.Name = "btnUpdate";
			this.btnUpdate.Size = new System.Drawing.Size(72, 20);
			this.btnUpdate.TabIndex = 3;
			this.btnUpdate.Text = "変更";
			this.btnUpdate.UseVisualStyleBackColor = true;
			this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
			// 
			// btnDelete
			// 
			this.btnDelete.Location = new System.Drawing.Point(128, 69);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(72, 20);
			this.btnDelete.TabIndex = 4;
			this.btnDelete.Text = "削除";
			this.btnDelete.UseVisualStyleBackColor = true;
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(128, 136);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(72, 20);
			this.btnOK.TabIndex = 5;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(128, 166);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(72, 20);
			this.btnCancel.TabIndex = 6;
			this.btnCancel.Text = "キャンセル";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// PlainTextSetting
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 11F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(212, 198);
			this.ControlBox = false;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnDelete);
			this.Controls.Add(this.btnUpdate);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.listBox1);
			this.Font = new System.Drawing.Font("MS PGothic", 8.25F);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PlainTextSetting";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "PLAINTEXTの拡張子の編集";
			this.Load += new System.EventHandler(this.PlainTextSetting_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public PlainTextSetting() {
			
			InitializeComponent();
		}
		/// <summary>
		/// 設定値を各属性に反映
		/// </summary>
		/// <param name="allExt"></param>
		public void SetPlainTextExtension(ArrayList allExt)
		{
			allExtension = allExt;
		}
		/// <summary>
		/// 拡張子のListを取得
		/// </summary>
		/// <returns></returns>
		public ArrayList GetPlainTextExtension()
		{
			return allExtension;
		}

		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			// Normalizes the input: " TXT " becomes "txt" and then ".txt". Empty input or a lone
			// dot adds nothing.
			String line = textBox1.Text.Trim().ToLower(); 
			if(line.Equals("") || line.Equals("."))
				return;
			if(!line.StartsWith(".")){
				line = "."+line;
			}
			// Items are compared after normalization, so "DOC" is refused when ".doc" is already
			// listed.
			if(listBox1.Items.Contains(line)){
				CTMessageBox2 msgBox = new CTMessageBox2();
				msgBox.Show("Dordavik Encryption",CTMessage.MESSAGE501,1,"e");
				return;
			}
			listBox1.Items.Add(line);
			// Selecting the new item fires SelectedIndexChanged, which copies the item back to the
			// text box and sets the button states.
			listBox1.SelectedIndex = listBox1.Items.Count - 1;
		}

		private void btnUpdate_Click(object sender, System.EventArgs e)
		{
			int selectedIndex = listBox1.SelectedIndex;
			if(selectedIndex > -1){
				String line = textBox1.Text.Trim().ToLower(); 
				if(line.Equals("") || line.Equals("."))
					return;
				if(!line.StartsWith(".")){
					line = "."+line;
				}
				// Contains checks every item, including the selected one, so entering the selected
				// item's own text again also shows the duplicate message.
				if(listBox1.Items.Contains(line)){
					CTMessageBox2 msgBox = new CTMessageBox2();
					msgBox.Show("Dordavik Encryption",CTMessage.MESSAGE501,1,"e");
					return;
				}		
				listBox1.Items[selectedIndex] = line;
			}
		}

		
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			if(allExtension == null){
				allExtension = new ArrayList();
			}
			// Clearing and refilling the existing list, rather than assigning a new one, is what
			// updates the list the caller holds.
			allExtension.Clear();
			for(int i = 0;i<listBox1.Items.Count;i++){
				allExtension.Add(listBox1.Items[i].ToString());
			}
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void listBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			int selectedIndex = listBox1.SelectedIndex;
			if(selectedIndex > -1){
				textBox1.Text = listBox1.Items[selectedIndex].ToString();
				if(textBox1.Text.Trim().ToLower().Equals(".txt")){
					btnDelete.Enabled = false;
					btnUpdate.Enabled = false;
				}else{
					btnDelete.Enabled = true;
					btnUpdate.Enabled = true;
				}
			}else{
				btnUpdate.Enabled = false;
				btnDelete.Enabled = false;
			}
		}

		private void PlainTextSetting_Load(object sender, System.EventArgs e)
		{
			btnAdd.Enabled = true;
			btnUpdate.Enabled = false;
			btnDelete.Enabled = false;
			btnOK.Enabled = true;
			btnCancel.Enabled = true;
			if(allExtension != null && allExtension.Count >0){
				for(int i = 0;i<allExtension.Count;i++){
					listBox1.Items.Add((String)allExtension[i]);
				}
				btnUpdate.Enabled = true;
				btnDelete.Enabled = true;
				// Setting the index fires SelectedIndexChanged, which overrides the two enables
				// above when the first item is ".txt".
				listBox1.SelectedIndex = 0;
			}
		}

		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			int selectedIndex = listBox1.SelectedIndex;
			if(selectedIndex > -1){
				int lastIndex;
				// Keeps the selection at the same position, which now holds the next item, or
				// moves it back one when the last item is removed. With items a, b, c, deleting c
				// selects b; deleting the only item leaves nothing selected.
				if(selectedIndex == listBox1.Items.Count - 1)
					lastIndex = selectedIndex - 1;
				else{
					lastIndex = selectedIndex;
				}
				listBox1.Items.RemoveAt(selectedIndex);
				if(lastIndex >-1){
					listBox1.SelectedIndex = lastIndex;
				}
			}
		}
	}
}
