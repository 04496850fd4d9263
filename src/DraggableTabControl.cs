/*
 * A TabControl whose tabs can be reordered by dragging. A left press on a tab starts a drag that
 * carries that TabPage. As the pointer moves, OnDragOver finds the tab under it; when that tab
 * differs from the last one seen, it moves the dragged page to that tab's index and selects it.
 * lastOverTab records the last tab hovered, so a page moves once per entry into a tab, not on
 * every mouse move.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace CryptionTool
{
    /// <summary>
    /// Tabのドラッグ移動を可能にしたコントロール。
    /// ドラッグ アンド ドロップを参考。
    /// ToolboxBitmapの記述がこのプロジェクトだと機能しない事に注意。
    /// </summary>
    [ToolboxBitmap(typeof(DraggableTabControl))]
    public class DraggableTabControl : TabControl
    {
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// OnMouseDown seeds this with the pressed tab, so the first DragOver over that same tab
		/// does not count as a change.
		/// </summary>
		private TabPage lastOverTab = null;
		private TabPage curOverTab = null;
        public DraggableTabControl()
        {
			// この呼び出しは、Windows.Forms フォーム デザイナで必要です。
			InitializeComponent();
			
			// Without AllowDrop the control receives no DragOver events, and no reordering
			// happens.
			this.AllowDrop = true;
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
		#region インスペクタから作られたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// このメソッドの内容をコード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
		}
		#endregion
        /// <summary>
        /// DragDropのドロップ場所を監視。
        /// 指定座標にタブがあり、掴んだタブと違っていれば掴んだタブを入れ替える
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);

            Point clientPoint = new Point(e.X, e.Y);
            // DragEventArgs gives screen coordinates, but GetTabRect works in client coordinates.
            clientPoint = this.PointToClient(clientPoint);

            TabPage over = GetTabPageByTab(clientPoint);
            bool overChanged = false;
            curOverTab = over;
            if (curOverTab != lastOverTab)
            {
                lastOverTab = curOverTab;
                overChanged = true;
            }

            // A move is tried only when the hovered tab has changed. Off the tabs, or still on the
            // same tab, the effect is set to Copy instead.
            if (over != null && overChanged != false)
            {
                //掴んだTabPageがドロップ操作可能なデータか調べ、
                //ドロップ操作可能ならドロップ場所を示す。


                e.Effect = DragDropEffects.Move;
                
				
				over = this.lastOverTab;
				
                // If the dragged data is not a TabPage, the effect stays Move and nothing is
                // reordered.
                if (e.Data.GetDataPresent(typeof(TabPage)))
                {
                    e.Effect = DragDropEffects.Move;

                    TabPage dragged = (TabPage)e.Data.GetData(typeof(TabPage));
                    
                    int draggedIndex = FindIndex(dragged);
                    int overIndex = FindIndex(over);
                    

                    //違っていれば、掴んだTabPageを抜いて over の位置に差し込む
                    //（間のTabPageは前後にずれる）
                    if (draggedIndex != overIndex)
                    {
                        this.TabPages.Remove(dragged);
                        // Example: with tabs A, B, C, D, dragging A over C gives indexes 0 and 2.
                        // Removing A leaves B, C, D, and inserting it at 2 gives B, C, A, D, so
                        // the pages in between shift left.
                        this.TabPages.Insert(overIndex, dragged);

                        this.SelectedTab = dragged;
						
						overChanged = false;


                    }
                    return;


                }
            }
            else
            {
                e.Effect = DragDropEffects.Copy;
            }

        }

        /// <summary>
        /// DragDropのターゲット変更を監視。
        /// 今回はターゲットによってカーソルの形を変更。
        /// </summary>
        /// <param name="e"></param>
        protected override void OnGiveFeedback(GiveFeedbackEventArgs e)
        {
            //カーソルの形を変化させているだけ。
            if (e.Effect == DragDropEffects.Move)
            {
                // Any effect other than Move switches default cursors off, and nothing here sets a
                // replacement cursor.
                e.UseDefaultCursors = true;
            }
            else
            {
                e.UseDefaultCursors = false;
            }
        }

        /// <summary>
        /// マウスダウンを監視。
        /// 指定場所にタブがあればこのコントロールを指定して DoDragDrop でドラッグ操作開始。
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.Button == MouseButtons.Left)
            {
                Point pt = new Point(e.X, e.Y);

                TabPage tab = GetTabPageByTab(pt);
                this.lastOverTab = tab;

                if (tab != null)
                {
                    // DoDragDrop does not return until the drag ends, so all work during the drag
                    // happens in OnDragOver and OnGiveFeedback.
                    this.DoDragDrop(tab, DragDropEffects.All);
                }
            }
        }
        /// <summary>
        /// 指定座標のタブを探す。
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        private TabPage GetTabPageByTab(Point pt)
        {
            TabPage result = null;

            for (int i = 0; i < this.TabPages.Count; i++)
            {
                // The first tab whose header rectangle contains the point is returned. A point
                // outside all headers matches none, and the result is null.
                if (this.GetTabRect(i).Contains(pt))
                {
                    result = this.TabPages[i];
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// page のインデックスを探す。
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        private int FindIndex(TabPage page)
        {
            for (int i = 0; i < this.TabPages.Count; i++)
            {
                if (this.TabPages[i] == page)
                {
                    return i;
                }
            }

            // Returns -1 when the page is not in this control.
            return -1;
        }
    }
}
