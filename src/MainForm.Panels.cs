/*
 * Builds nested coloured drop panels from an XML item tree, keeps them fitted to the tab control,
 * highlights the panel under the mouse, and turns a dropped mail message into a temporary .eml
 * file for encryption. CreateEncryptionPage makes one tab per category and calls DrawOnePage,
 * which lays the top-level items out in a row and hands each one to the recursive DrawOnePanel,
 * with CountPanelSize supplying natural sizes. Every panel, its label and its NodeInfo share one
 * index (pSet[i], labSet[i], allNodes[i]), with pCnt as the running slot counter, and the handlers
 * map a sender back through that index. tclEncryption_SizeChanged refits the same tree through
 * Panel_Horizon_SizeChanged and Panel_Vertical_SizeChanged, finding panels with GetPanelIndex.
 * Highlight state lives in oldPanel and borderFlag and is redrawn from every Paint event.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Cryptography;
using System.Xml;
using System.Text.RegularExpressions;
using System.Management;
using Ionic.Zip;

namespace CryptionTool
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Runs only when files are waiting in decryptionDDFiles. After DecryptFiles the field is
		/// set to null, so a second click does nothing until new files are stored there.
		/// </summary>
		private void btnDecryption_Click(object sender, System.EventArgs e)
		 {
			  if(decryptionDDFiles != null)
			  {
				   InitializeConData(false);
				   DecryptFiles(decryptionDDFiles, false, null);
				   decryptionDDFiles = null;
			  }
		 }
		
		// It is called only when initialize the program.
		private void CreateEncryptionPage(XmlDocument xmlDoc)
		{
			string[] categories = null;
			int categoryCnt = 0;
			int itemCount = 0;

			try
			{
				// Clearing first resets pCnt, colCnt and allNodes, so panel numbering starts again
				// at 0 and no stale NodeInfo stays keyed to an index.
				DeleteEncryptionPage();						
				itemCount = GetItemCount(xmlDoc);
				// Every panel drawn below takes the next slot in pSet and labSet through pCnt. The
				// item count must therefore cover every panel on every page, nested ones included.
				pSet = new Panel[itemCount];
				labSet = new Label[itemCount];
				InitializeColor();
			
				categories = GetCategories(xmlDoc);
				// With no categories the method returns after the old pages are already removed,
				// which leaves the tab control empty.
				if (categories == null)
				{
					return;
				}
				categoryCnt = categories.Length;

				// initWidth and initHeight are indexed by page number and filled by DrawOnePage.
				// tclEncryption_SizeChanged later reads them in the same category order.
				initWidth = new int[categoryCnt];
				initHeight = new int[categoryCnt];
				encryptionTabPages = new TabPage[categoryCnt];

				// As in DeleteEncryptionPage: selecting the first page added must not reach
				// tclEncryption_Selected, which would save it as the user's current category.
				tclEncryption.Selected -=new TabControlEventHandler(tclEncryption_Selected);
				for (int i=0 ; i<categoryCnt ; i++)
				{
					encryptionTabPages[i] = new TabPage(categories[i]);
					encryptionTabPages[i].AutoScroll = true;
					encryptionTabPages[i].MouseDown += new MouseEventHandler(this.tclEncryptionPages_MouseDown);
					this.tclEncryption.Controls.Add(encryptionTabPages[i]);
				
					// Setting colCnt to -1 makes the next GetColor return colARGB[0], so the
					// top-level panels of every page start with the first colour, yellow.
					colCnt = -1;
					DrawOnePage(encryptionTabPages[i], categories[i], GetColor(), i);
				}
				tclEncryption.Selected +=new TabControlEventHandler(tclEncryption_Selected);
				SetItemNameFromRegister();
				SaveAllNodes();
			}
			catch (Exception e)
			{
				throw e;
			}
		}
		
		// At sending xml file to server, it is called.
		private void DeleteEncryptionPage()
		{
			// The Selected handler is detached while the pages are cleared so that a selection
			// change caused by Clear does not reach tclEncryption_Selected. It is attached again
			// straight after.
			tclEncryption.Selected -=new TabControlEventHandler(tclEncryption_Selected);
			tclEncryption.TabPages.Clear();
			tclEncryption.Selected +=new TabControlEventHandler(tclEncryption_Selected);
			
			pSet = null;
			labSet = null;
			// pCnt is incremented before each store, so -1 puts the first panel at index 0.
			pCnt = -1;
			colCnt = -1;
			allNodes.Clear();
			initWidth = null;
			initHeight = null;
			// Forgetting oldPanel keeps drawBorderStyle and TabPage_Paint from drawing on a panel
			// that is no longer shown.
			oldPanel = null;
			selectedColor = Color.Red;
			allInputKeys.Clear();
			decryptionSuccessCnt = 0;
			decryptionFailureCnt = 0;
			cryptionCBPanel = null;
			encryptionKey = "";
		}
		
		/// <summary>
		/// Lays one category's top-level items in a single row starting at (25, 25), each 10 pixels
		/// after the previous one, and gives every panel the tallest natural height among them.
		/// Each item's panel gets a label and event handlers, and DrawOnePanel then fills it with
		/// its children. Nothing is drawn when the category has no items.
		/// </summary>
		private void DrawOnePage(TabPage tp, string pageName, int color, int pageNo)
		{
			int x = 0;
			int y = 25;
			NodeInfo[] childNodes = null;
			int w = 0;
			int h = 0;
			int childNodesCount;
			int[] size = null;
			int[][] childSize = null;
				
			childNodes = GetChildNodesOfCategory(dispUserXmlDoc, pageName);
			if (childNodes == null)
			{
				return;
			}
			childNodesCount = childNodes.Length;
			childSize = new int[childNodesCount][];
			
			// All natural sizes are computed first because each x position needs the previous
			// item's width and every panel shares the largest height h. The largest width and
			// height are kept for later resizing.
			for (int i=0 ; i<childNodesCount ; i++)
			{
				childSize[i] = CountPanelSize(childNodes[i]);
				if (childSize[i][0] > w)
				{
					w = childSize[i][0];
				}
				if (childSize[i][1] > h)
				{
					h = childSize[i][1];
				}
			}
			initWidth[pageNo] = w;
			initHeight[pageNo] = h;
			
			size = new int[2];
			
			for (int i=0 ; i<childNodesCount ; i++)
			{
				if (i == 0)
				{
					x = 25;
				}
				else
				{
					// Example: widths 90 and 240 give x = 25 and then 25 + 90 + 10 = 125.
					x = x + childSize[i-1][0] + 10;
				}
				
				// pCnt is shared by the whole form. Incrementing it here and in DrawOnePanel keeps
				// pSet, labSet and allNodes aligned on one index.
				pCnt ++;
				// The panel to draw an item.
				pSet[pCnt] = new Panel();
				pSet[pCnt].Location = new Point(x,y);
				pSet[pCnt].BackColor = Color.FromArgb(color);
				pSet[pCnt].ClientSize = new Size(childSize[i][0], h);
				pSet[pCnt].AllowDrop = true;
				
				pSet[pCnt].ContextMenu = this.cmCryptionCB;
				pSet[pCnt].MouseDown += new System.Windows.Forms.MouseEventHandler(this.PanelArea_MouseDown);
				pSet[pCnt].DragEnter += new System.Windows.Forms.DragEventHandler(this.encryption_DragEnter);
				pSet[pCnt].DragDrop += new System.Windows.Forms.DragEventHandler(this.encryption_DragDrop);
				pSet[pCnt].DragLeave += new System.EventHandler(this.encryption_DragLeave);
				pSet[pCnt].MouseEnter += new System.EventHandler(PanelArea_MouseEnter);
				pSet[pCnt].MouseLeave += new System.EventHandler(PanelArea_MouseLeave);
				pSet[pCnt].Paint += new PaintEventHandler(this.TabPage_Paint);
				tp.Controls.Add(pSet[pCnt]);
				
				// The Label to draw an item.
				labSet[pCnt] = new Label();
				labSet[pCnt].Text = childNodes[i].ItemName;
				// DisableDecrypt is compared without regard to case, and items flagged "true" get
				// a fixed suffix appended to their label text.
				if (childNodes[i].DisableDecrypt.ToLower().Equals("true") == true)
				{
					labSet[pCnt].Text = labSet[pCnt].Text + Constants.DISABLE_DECRYPTED;
				}
				labSet[pCnt].Location = new Point(5, 5);
				// IsAuthorization may be null. Only a case-insensitive "true" makes the label
				// bold.
				if ((childNodes[i].IsAuthorization != null) && (childNodes[i].IsAuthorization.ToLower().Equals("true") == true))
				{
					labSet[pCnt].Font = new Font("MS PGothic", 8.25f, FontStyle.Bold, GraphicsUnit.Point, ((System.Byte)(128)));
				}
				else
				{
					labSet[pCnt].Font = new Font("MS PGothic", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((System.Byte)(128)));
				}
				// The size of label is changed large (A user wants to click).
				labSet[pCnt].Size = new Size(pSet[pCnt].Size.Width - 5 - borderWidth, pSet[pCnt].Size.Height - 5 - borderWidth);
				// The label covers almost the whole panel and would hide the panel's own mouse
				// events, so it gets its own handlers that forward to the panel with the same
				// index.
				labSet[pCnt].MouseDown += new System.Windows.Forms.MouseEventHandler(this.LabelArea_MouseDown);
				labSet[pCnt].MouseEnter += new System.EventHandler(this.LabelArea_MouseEnter);
				labSet[pCnt].MouseLeave += new System.EventHandler(this.LabelArea_MouseLeave);
				labSet[pCnt].Paint += new PaintEventHandler(this.TabPage_Paint);
				pSet[pCnt].Controls.Add(labSet[pCnt]);
				
				// The key is the panel's index, so allNodes[i] later returns the NodeInfo for both
				// pSet[i] and labSet[i].
				allNodes.Add(pCnt, childNodes[i]);
					
				// Resetting colCnt to 0 makes the GetColor call below return colARGB[1] for this
				// item's children. Every top-level item's subtree therefore starts with the same
				// colour sequence.
				colCnt = 0;
				size[0] = childSize[i][0];
				size[1] = h;
				// Draw all child panels.
				DrawOnePanel(pSet[pCnt] , childNodes[i], GetColor(), size);
			}
		}
		
		/// <summary>
		/// Fills parentPanel, whose size is passed in size, with the node's children and returns at
		/// once for a leaf. If any child has children of its own, the children go in one row at
		/// their natural widths and at the parent's height less 50, and those with children are
		/// drawn recursively. Otherwise the children are stacked in one column and share the space
		/// evenly. Children are painted with color, and their own children with color2.
		/// </summary>
		private void DrawOnePanel(Panel parentPanel, NodeInfo node, int color, int[] size)
		{
			int x = 0;
			int y = 0;
			int w = 0;
			int h = 0;
			NodeInfo[] childNodes = null;
			NodeInfo[] grandChildNodes = null;
			bool childHasChildren = false;
			int childNodesCnt = 0;
			// color2 is taken on entry, before any recursion, so all grandchildren of this node
			// share one colour while deeper levels keep advancing through the palette.
			int color2 = GetColor();
			int[][] childSize = null;
			
			childNodes = GetChildNodes(dispUserXmlDoc, node);
			if (childNodes == null)
			{
				return;
			}
			childNodesCnt = childNodes.Length;
			childSize = new int[childNodesCnt][];
			
			// One child that has children is enough to choose the row layout for all of its
			// siblings.
			for (int j=0 ; j<childNodesCnt ; j++)
			{
				grandChildNodes = GetChildNodes(dispUserXmlDoc, childNodes[j]);
				if (grandChildNodes != null)
				{
					childHasChildren = true;
					break;
				}
			}
			
			if (childHasChildren == true)
			{
				// Example: a parent 240 high gives its children a height of 190 at y = 25.
				h = size[1] - 25 - 25;
				y = 25;
				for (int i=0 ; i<childNodesCnt ; i++)
				{
					// The size of panel to draw is caclulated.
					childSize[i] = CountPanelSize(childNodes[i]);
					w = childSize[i][0];
					
					if (i == 0)
					{
						x = 25;
					}
					else
					{
						x = x + childSize[i-1][0] + 10;
					}
					
					pCnt ++;
					// The panel to draw an item.
					pSet[pCnt] = new Panel();
					pSet[pCnt].Location = new Point(x,y);
					pSet[pCnt].BackColor = Color.FromArgb(color);
					pSet[pCnt].ClientSize = new Size(w,h);
					pSet[pCnt].AllowDrop = true;
				
					pSet[pCnt].ContextMenu = this.cmCryptionCB;
					pSet[pCnt].MouseDown += new System.Windows.Forms.MouseEventHandler(this.PanelArea_MouseDown);
					pSet[pCnt].DragEnter += new System.Windows.Forms.DragEventHandler(this.encryption_DragEnter);
					pSet[pCnt].DragDrop += new System.Windows.Forms.DragEventHandler(this.encryption_DragDrop);
					pSet[pCnt].DragLeave += new System.EventHandler(this.encryption_DragLeave);
					pSet[pCnt].MouseEnter += new System.EventHandler(PanelArea_MouseEnter);
					pSet[pCnt].MouseLeave += new System.EventHandler(PanelArea_MouseLeave);
					pSet[pCnt].Paint += new PaintEventHandler(this.TabPage_Paint);
					parentPanel.Controls.Add(pSet[pCnt]);
				
					// The label to draw item.
					labSet[pCnt] = new Label();
					labSet[pCnt].Text = childNodes[i].ItemName;
					if (childNodes[i].DisableDecrypt.ToLower().Equals("true") == true)
					{
						labSet[pCnt].Text = labSet[pCnt].Text + Constants.DISABLE_DECRYPTED;
					}
					labSet[pCnt].Location = new Point(5, 5);
					if ((childNodes[i].IsAuthorization != null) && (childNodes[i].IsAuthorization.ToLower().Equals("true") == true))
					{
						labSet[pCnt].Font = new Font("MS PGothic", 8.25f, FontStyle.Bold, GraphicsUnit.Point, ((System.Byte)(128)));
					}
					else
					{
						labSet[pCnt].Font = new Font("MS PGothic", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((System.Byte)(128)));
					}
					// The size of label is changed large (A user wants to click).
					labSet[pCnt].Size = new Size(pSet[pCnt].Size.Width - 5 - borderWidth, pSet[pCnt].Size.Height - 5 - borderWidth);
					labSet[pCnt].MouseDown += new System.Windows.Forms.MouseEventHandler(this.LabelArea_MouseDown);
					labSet[pCnt].MouseEnter += new System.EventHandler(this.LabelArea_MouseEnter);
					labSet[pCnt].MouseLeave += new System.EventHandler(this.LabelArea_MouseLeave);
					labSet[pCnt].Paint += new PaintEventHandler(this.TabPage_Paint);
					pSet[pCnt].Controls.Add(labSet[pCnt]);
					
					allNodes.Add(pCnt, childNodes[i]);
					
					grandChildNodes = GetChildNodes(dispUserXmlDoc, childNodes[i]);
					if (grandChildNodes != null)
					{
						// size is the caller's array and is overwritten here for the recursive
						// call. h was already read from it before the loop, so the remaining
						// siblings are not affected.
						size[0] = childSize[i][0];
						size[1] = h;
						DrawOnePanel(pSet[pCnt], childNodes[i], color2, size);
					}
				}
			}
			else
			{
				// Example: a 90 x 190 panel with three children gives w = 90 - 50 = 40 and h =
				// (190 - 50 - 2 * 10) / 3 = 40, placing the children at y = 25, 75 and 125.
				w = size[0] - 25 - 25;
				h = (size[1] - 25 - 25 - ((childNodesCnt - 1) * 10)) / childNodesCnt;
				x = 25;
				
				for (int i=0 ; i<childNodesCnt ; i++)
				{
					if (i == 0)
					{
						y = 25;
					}
					else
					{
						y = 25 + (i * h) + (i * 10);
					}
					
					pCnt ++;
					// The panel to draw an item.
					pSet[pCnt] = new Panel();
					pSet[pCnt].Location = new Point(x,y);
					pSet[pCnt].BackColor = Color.FromArgb(color);
					pSet[pCnt].ClientSize = new Size(w,h);
					pSet[pCnt].AllowDrop = true;
					
					pSet[pCnt].ContextMenu = this.cmCryptionCB;
					pSet[pCnt].MouseDown += new System.Windows.Forms.MouseEventHandler(this.PanelArea_MouseDown);
					pSet[pCnt].DragEnter += new System.Windows.Forms.DragEventHandler(this.encryption_DragEnter);
					pSet[pCnt].DragDrop += new System.Windows.Forms.DragEventHandler(this.encryption_DragDrop);
					pSet[pCnt].DragLeave += new System.EventHandler(this.encryption_DragLeave);
					pSet[pCnt].MouseEnter += new System.EventHandler(PanelArea_MouseEnter);
					pSet[pCnt].MouseLeave += new System.EventHandler(PanelArea_MouseLeave);
					pSet[pCnt].Paint += new PaintEventHandler(this.TabPage_Paint);
					parentPanel.Controls.Add(pSet[pCnt]);
					
					// The label to draw item.
					labSet[pCnt] = new Label();
					// Only this branch trims the item name before showing it.
					labSet[pCnt].Text = childNodes[i].ItemName.Trim();
					if (childNodes[i].DisableDecrypt.ToLower().Equals("true") == true)
					{
						labSet[pCnt].Text = labSet[pCnt].Text + Constants.DISABLE_DECRYPTED;
					}
					if ((childNodes[i].IsAuthorization != null) && (childNodes[i].IsAuthorization.ToLower().Equals("true") == true))
					{
						labSet[pCnt].Font = new Font("MS PGothic", 8.25f, FontStyle.Bold, GraphicsUnit.Point, ((System.Byte)(128)));
					}
					else
					{
						labSet[pCnt].Font = new Font("MS PGothic", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((System.Byte)(128)));
					}
					// The size of label is changed large (A user wants to click).
					labSet[pCnt].Size = new Size(pSet[pCnt].Size.Width - 5 - borderWidth, pSet[pCnt].Size.Height - 5 - borderWidth);
					labSet[pCnt].Location = new Point(5, 5);
					labSet[pCnt].MouseDown += new System.Windows.Forms.MouseEventHandler(this.LabelArea_MouseDown);
					labSet[pCnt].MouseEnter += new System.EventHandler(this.LabelArea_MouseEnter);
					labSet[pCnt].MouseLeave += new System.EventHandler(this.LabelArea_MouseLeave);
					labSet[pCnt].Paint += new PaintEventHandler(this.TabPage_Paint);
					pSet[pCnt].Controls.Add(labSet[pCnt]);
					
					allNodes.Add(pCnt, childNodes[i]);
				}
			}
		}
			
		/// <summary>
		/// Returns the natural {width, height} of a node's panel and recurses into its children. A
		/// leaf is 40 x 40. If no child has children, the children are stacked: the width is 90 and
		/// the height is 25, plus n times the tallest child, plus 10 between each, plus 25. If any
		/// child has children, the children are placed in a row: the width is 25, plus the sum of
		/// the child widths, plus 10 between each, plus 25, and the height is 25 plus the tallest
		/// child plus 25.
		/// </summary>
		private int[] CountPanelSize(NodeInfo node)
		{
			bool childHasChildren = false;
			NodeInfo[] childNodes = null;
			NodeInfo[] grandChildNodes = null;
			int[] size = new int[2];
			int[][] childSize = null;
			int childNodesCnt = 0;
			int childSizeHeight = 0;
			int nodeWidth = 0;
			int nodeHeight = 0;
			
			childNodes = GetChildNodes(dispUserXmlDoc, node);
			if (childNodes == null)
			{
				size[0] = 40;
				size[1] = 40;
				return size;
			}
			
			childNodesCnt = childNodes.Length;
			childSize = new int[childNodesCnt][];
			
			for (int i=0 ; i<childNodesCnt ; i++)
			{
				childSize[i] = CountPanelSize(childNodes[i]);
				if (childSize[i][1] > childSizeHeight)
				{
					childSizeHeight = childSize[i][1];
				}
				
				grandChildNodes = GetChildNodes(dispUserXmlDoc, childNodes[i]);
				if (grandChildNodes != null)
				{
					childHasChildren = true;
				}
			}
			
			// Example: three leaves give 90 x (25 + 3 * 40 + 2 * 10 + 25) = 90 x 190. Two such
			// children side by side give (25 + 90 + 10 + 90 + 25) x (25 + 190 + 25) = 240 x 240.
			if (childHasChildren == true)
			{
				nodeWidth = 25;
				nodeHeight = 25 + childSizeHeight + 25;
				for (int i=0 ; i<childNodesCnt ; i++)
				{
					nodeWidth += childSize[i][0];
					if (i < childNodesCnt - 1)
					{
						nodeWidth += 10;
					}
				}
				nodeWidth += 25;
			}
			else
			{
				nodeWidth = 90;
				nodeHeight = 25; 
				for (int i=0 ; i<childNodesCnt ; i++)
				{
					nodeHeight += childSizeHeight;
					if (i < childNodesCnt - 1)
					{
						nodeHeight += 10;
					}
				}
				nodeHeight += 25;
			}
			size[0] = nodeWidth;
			size[1] = nodeHeight;
			return (size);
		}
		
		/// <summary>
		/// Fills the ten-colour palette that GetColor cycles through. It must run before the first
		/// GetColor call.
		/// </summary>
		private void InitializeColor()
		{
			this.colARGB = new int[10];
			colARGB[0] = Color.Yellow.ToArgb();
			colARGB[1] = Color.LightSkyBlue.ToArgb();
			colARGB[2] = Color.PaleGreen.ToArgb();
			colARGB[3] = Color.Pink.ToArgb();
			colARGB[4] = Color.Aquamarine.ToArgb();
			colARGB[5] = Color.CornflowerBlue.ToArgb();
			colARGB[6] = Color.MediumPurple.ToArgb();
			colARGB[7] = Color.Cyan.ToArgb();
			colARGB[8] = Color.PaleTurquoise.ToArgb();
			colARGB[9] = Color.SandyBrown.ToArgb();
		}
		
		/// <summary>
		/// colCnt is advanced before it is read and wraps from 9 back to 0, so the palette repeats
		/// every ten calls.
		/// </summary>
		private int GetColor()
		{
			this.colCnt ++;
			if (this.colCnt > 9)
			{
				this.colCnt = 0;
			}
			return (colARGB[this.colCnt]);
		}
		
		/// <summary>
		/// Refits each category's top-level panels to the tab control's current size and keeps
		/// their width ratios. It never shrinks them below the natural sizes kept in initWidth and
		/// initHeight, and the tab page's AutoScroll then provides scrolling. Child panels are
		/// refitted through Panel_Horizon_SizeChanged or Panel_Vertical_SizeChanged. It relies on
		/// CreateEncryptionPage having filled initWidth and initHeight in the same category order
		/// that GetCategories returns now.
		/// </summary>
		private void tclEncryption_SizeChanged(object sender, System.EventArgs e)
		{
			string[] categories = null;
			NodeInfo[] nodes = null;
			int index = -1;
			int nodesCnt = 0;
			int nodesWidth = 0;
			int nodesHeight = 0;
			int childSizeWidth = 0;
			int[][] childSize = null;
			int x = 0;
			int y = 0;
			int childSizeMaxWidth = 0;
			NodeInfo[] childNodes = null;
			NodeInfo[] grandChildNodes = null;
			bool childHasChildren = false;

			categories = GetCategories(dispUserXmlDoc);
			if (categories == null)
			{
				return;
			}

			for (int i=0 ; i<categories.Length ; i++)
			{
				nodes = GetChildNodesOfCategory(dispUserXmlDoc, categories[i]);
				if (nodes == null)
				{
					continue;
				}

				nodesCnt = nodes.Length;
				childSize = new int[nodesCnt][];

				#region パネルサイズ計算
			//  パネルに割り当てるサイズの計算
			//  各アイテムの幅・高さは一定と考える 
				childSizeWidth = 0;
				childSizeMaxWidth = 0;
				// childSizeWidth becomes the sum of the natural widths, and childSizeMaxWidth
				// becomes the largest natural width. Each item is at least 40
				// wide, so the divisions below never divide by zero.
				for (int j=0 ; j<nodesCnt ; j++)
				{
					childSize[j] = CountPanelSize(nodes[j]);
					childSizeWidth += childSize[j][0];
					if (childSize[j][0] > childSizeMaxWidth)
					{
						childSizeMaxWidth = childSize[j][0];
					}
				}

				// Sets the parent panels height and width size. 
				// Caluclates the width size of Panel to draw.
				nodesWidth = this.tclEncryption.Size.Width - 25 - 25 - ((nodesCnt - 1) * 10);
				// nodesWidth is the width left for the panels after 25-pixel margins and 10-pixel
				// gaps. nodesHeight leaves 25 pixels above and 50 below.
				nodesHeight = this.tclEncryption.Size.Height - 25 - 50;
				// Expand size of panel.
				if ((initWidth[i] >= childSizeMaxWidth * nodesWidth / childSizeWidth)
					& (initHeight[i] >= nodesHeight))
				{
					// childSizeMaxWidth * nodesWidth / childSizeWidth is the width the widest panel
					// would get. When that falls below its natural width, the total is raised so
					// that this panel keeps exactly initWidth. Example: widths 90 and 240 in a
					// 300-wide control give nodesWidth 240 and a scaled width of 174, so
					// nodesWidth becomes 240 * 330 / 240 = 330 and the panels keep 90 and 240. In
					// a 500-wide control nodesWidth stays at 440, giving widths of 120 and 320.
					nodesWidth = initWidth[i] * childSizeWidth / childSizeMaxWidth;
					nodesHeight = initHeight[i];
				}
				else if ((initWidth[i] >= childSizeMaxWidth * nodesWidth / childSizeWidth)
					& (initHeight[i] < nodesHeight))
				{
					nodesWidth = initWidth[i] * childSizeWidth / childSizeMaxWidth;
				}
				else if ((initWidth[i] < childSizeMaxWidth * nodesWidth / childSizeWidth)
					& (initHeight[i] >= nodesHeight))
				{
					// When only the height falls short, only it is raised to the natural height.
					// When neither falls short, the values computed from the control are kept.
					nodesHeight = initHeight[i];
				}
				#endregion
				x = 25;
				y = 25;
				for (int j=0 ; j<nodesCnt ; j++)
				{
					// Panels are looked up by category and item name, and items without a matching
					// panel are skipped.
					index = GetPanelIndex(nodes[j]);
					if (index > -1)
					{						
						if (j > 0)
						{
							x = x + childSize[j-1][0] * nodesWidth / childSizeWidth + 10;
						}
						pSet[index].Location = new Point(x,y);
						pSet[index].ClientSize = new Size(childSize[j][0] * nodesWidth / childSizeWidth, nodesHeight);
						// A panel with children keeps only a 20-pixel label strip at the top so
						// its child panels stay reachable. A leaf's label is widened again below
						// to cover the whole panel.
						labSet[index].Size = new Size(pSet[index].Size.Width - 5 - borderWidth, 20);
						childNodes = GetChildNodes(dispUserXmlDoc, nodes[j]);
						// The row or column layout is chosen with the same test DrawOnePanel used,
						// so the refit matches how the children were first placed.
						childHasChildren = false;
						if (childNodes != null)
						{
							for(int k=0 ; k<childNodes.Length ; k++)
							{
								grandChildNodes = GetChildNodes(dispUserXmlDoc, childNodes[k]);
								if (grandChildNodes != null)
								{
									childHasChildren = true;
									break;
								}
							}
							if (childHasChildren == true)
							{
								Panel_Horizon_SizeChanged(pSet[index]);
							}
							else
							{
								Panel_Vertical_SizeChanged(pSet[index]);
							}
						}
						else
							{
								labSet[index].Size = new Size(pSet[index].Size.Width - 5 - borderWidth, pSet[index].Size.Height - 5 - borderWidth);
						}
					}
				}
			}
		}

		/// <summary>
		/// Spreads the children of sender's node in a row across sender. Each child's natural width
		/// is scaled by the space left after 25-pixel margins and 10-pixel gaps, and each child is
		/// as tall as sender less 50. It then recurses into each child just as
		/// tclEncryption_SizeChanged does. Example: children 90 and 40 wide in a 300-wide panel
		/// give nodesWidth 240, so the widths become 90 * 240 / 130 = 166 and 40 * 240 / 130 = 73.
		/// </summary>
		private void Panel_Horizon_SizeChanged(Panel sender)
		{
			NodeInfo[] childNodes = null;
			NodeInfo node = null;
			int no = 0;
			int index = -1;
			int nodesCnt = 0;
			int nodesWidth = 0;
			int nodesHeight = 0;
			int x = 0;
			int y = 0;
			int childSizeWidth = 0;
			int[][] childSize = null;
			NodeInfo[] grandChildNodes = null;
			NodeInfo[] greatGrandChildNodes = null;
			bool grandChildHasChildren = false;

			this.ModifyTPPosition();
			// The node is found by reference to the panel and read from allNodes at the same
			// index. If sender is not in pSet, node stays null and nothing moves.
			for (int i=0 ; i<this.pSet.Length ; i++)
			{
				if (object.ReferenceEquals(sender, this.pSet[i]))
				{
					node = (NodeInfo)allNodes[i];
					no = i;
					break;
				}
			}
			if (node == null)
			{
				return;
			}
			childNodes = GetChildNodes(dispUserXmlDoc, node);
			if (childNodes == null)
			{
				return;
			}
			nodesCnt = childNodes.Length;
			childSize = new int[nodesCnt][];

			#region パネルサイズ計算
			childSizeWidth = 0;
			for (int j=0 ; j<nodesCnt ; j++)
			{
				childSize[j] = CountPanelSize(childNodes[j]);
				childSizeWidth += childSize[j][0];
			}

			nodesWidth = this.pSet[no].Size.Width - 25 - 25 - ((nodesCnt - 1) * 10);
			nodesHeight = this.pSet[no].Size.Height - 25 - 25;
			#endregion
			
			x = 25;
			y = 25;
			for (int n=0 ; n<nodesCnt ; n++)
			{
				index = GetPanelIndex(childNodes[n]);
				if (index > -1)
				{
					if (n > 0)
					{
						x = x + childSize[n-1][0] * nodesWidth / childSizeWidth + 10;
					}
					pSet[index].Location = new Point(x,y);
					pSet[index].ClientSize = new Size(childSize[n][0] * nodesWidth / childSizeWidth, nodesHeight);
					// Rather than sender.
					labSet[index].Size = new Size(pSet[index].Size.Width - 5 - borderWidth, 20);
					grandChildNodes = GetChildNodes(dispUserXmlDoc, childNodes[n]);
					grandChildHasChildren = false;
					if (grandChildNodes != null)
					{
						for(int m=0 ; m<grandChildNodes.Length ; m++)
						{
							greatGrandChildNodes = GetChildNodes(dispUserXmlDoc, grandChildNodes[m]);
							if (greatGrandChildNodes != null)
							{
								grandChildHasChildren = true;
								break;
							}
						}
						if (grandChildHasChildren == true)
						{
							Panel_Horizon_SizeChanged(pSet[index]);
						}
						else
						{
							Panel_Vertical_SizeChanged(pSet[index]);
						}
					}
					else
					{
						labSet[index].Size = new Size(pSet[index].Size.Width - 5 - borderWidth, pSet[index].Size.Height - 5 - borderWidth);
					}
				}
			}
		}
		
		/// <summary>
		/// Stacks the children of sender's node in one column, each as wide as sender less 50 and
		/// sharing the height equally after margins and 10-pixel gaps. It uses the same arithmetic
		/// as the column branch of DrawOnePanel. There is no recursion, because this layout is
		/// chosen only for nodes whose children have no children.
		/// </summary>
		private void Panel_Vertical_SizeChanged(Panel sender)
		{
			NodeInfo[] childNodes = null;
			NodeInfo node = null;
			int no = 0;
			int index = -1;
			int nodesCnt = 0;
			int nodesWidth = 0;
			int nodesHeight = 0;
			int x = 0;
			int y = 0;

			this.ModifyTPPosition();
			for (int i=0 ; i<this.pSet.Length ; i++)
			{
// Because, same category exists, it can't compare categories and itemNames.
				if (object.ReferenceEquals(sender, this.pSet[i]))
				{
					node = (NodeInfo)allNodes[i];
					no = i;
					break;
				}
			}
			if (node == null)
			{
				return;
			}
			childNodes = GetChildNodes(dispUserXmlDoc, node);
			if (childNodes == null)
			{
				return;
			}
			nodesCnt = childNodes.Length;
			
			#region パネルサイズ計算
			nodesWidth = this.pSet[no].Size.Width - 25 - 25;
			nodesHeight = (this.pSet[no].Size.Height - 25 - 25 - ((nodesCnt - 1) * 10)) / nodesCnt;
			#endregion
			
			x = 25;
			y = 25;
			for (int n=0 ; n<nodesCnt ; n++)
			{
				index = GetPanelIndex(childNodes[n]);
				if (index > -1)
				{
					if (n > 0)
					{
						y = y + nodesHeight + 10;
					}
					pSet[index].Location = new Point(x,y);
					pSet[index].ClientSize = new Size(nodesWidth, nodesHeight);
					labSet[index].Size = new Size(pSet[index].Size.Width - 5 - borderWidth, pSet[index].Size.Height - 5 - borderWidth);
				}
			}
		}
			
			/// <summary>
			/// Scrolls every category tab page back to its top-left corner. It runs at the start of
			/// every row or column refit, including each recursive call, and needs
			/// encryptionTabPages to have been built.
			/// </summary>
			private void ModifyTPPosition()
		{
			for (int i=0 ; i<this.encryptionTabPages.Length ; i++)
			{
				this.encryptionTabPages[i].AutoScrollPosition = new Point(0, 0);
			}
		}
			
		 /// <summary>
		 /// Searches allNodes in order for the first node with the same Category and ItemName and
		 /// returns its index into pSet and labSet, or -1 when nothing matches. Items that repeat
		 /// the same category and name always resolve to the first panel created for them. Reading
		 /// allNodes[i] for i below Count relies on the keys being the consecutive panel indexes 0
		 /// to pCnt.
		 /// </summary>
		 private int GetPanelIndex(NodeInfo ni)
		{
			NodeInfo temp;
			for (int i=0 ; i<this.allNodes.Count ; i++)
			{
				temp = (NodeInfo)allNodes[i];
				if (ni.Category.Equals(temp.Category) && ni.ItemName.Equals(temp.ItemName))
				{
					return (i);
				}
			}
			return (-1);
		}
		
		/// <summary>
		/// Moves the highlight, but draws nothing until the form has been activated. The previous
		/// panel's frame is painted over in its own background colour, and the new panel is framed
		/// in selectedColor at borderWidth. borderFlag is then set so that Paint events draw the
		/// frame again.
		/// </summary>
		private void drawBorderStyle(Panel newPanel)
		{
			if (!this.formActivatedFlag)
			{
				return;
			}
			Graphics g = null;
			Pen p = null;
			int bw = this.borderWidth;
				
			if (this.oldPanel != null)
			{
				g = this.oldPanel.CreateGraphics();
				p = new Pen(this.oldPanel.BackColor, bw);
				g.DrawRectangle(p, 0, 0, this.oldPanel.Size.Width, this.oldPanel.Size.Height);
				p.Dispose();
				g.Dispose();
			}

			// oldPanel remembers the highlighted panel so that the next call or clearBorderStyle
			// can erase its frame.
			this.oldPanel = newPanel;
			
			g = newPanel.CreateGraphics();
			p = new Pen(this.selectedColor, bw);
			g.DrawRectangle(p, 0, 0, newPanel.Size.Width, newPanel.Size.Height);
			p.Dispose();
			g.Dispose();

			this.borderFlag = true;
		}
		
		/// <summary>
		/// Erases the frame on oldPanel by drawing over it with a pen of width 8 in the panel's
		/// back colour, then clears borderFlag. oldPanel itself is kept, so a later drawBorderStyle
		/// paints over it again.
		/// </summary>
		private void clearBorderStyle()
		{
			Graphics g = null;
			Pen p = null;
			int bw = 8;
				
			if (this.oldPanel != null)
			{
				g = this.oldPanel.CreateGraphics();
				p = new Pen(this.oldPanel.BackColor, bw);
				g.DrawRectangle(p, 0, 0, this.oldPanel.Size.Width, this.oldPanel.Size.Height);
				p.Dispose();
				g.Dispose();
			}

			this.borderFlag = false;
		}

		/// <summary>
		/// Every panel and label shares this handler. Whichever control repaints, the frame on
		/// oldPanel is drawn again while borderFlag is set, because a repaint would otherwise wipe
		/// the frame that was drawn outside Paint.
		/// </summary>
		private void TabPage_Paint(object sender, PaintEventArgs e)
		{
			if (this.borderFlag && this.oldPanel != null)
			{
				this.drawBorderStyle(this.oldPanel);
			}
		}
		
		
		/// <summary>
		/// Sets up the shared context menu before it opens: the encryption and mail items are on
		/// and decryption is off. Editing stays on only when the clicked panel's node has
		/// IsEditable "true", compared without regard to case. cryptionCBPanel records the clicked
		/// panel for the menu commands.
		/// </summary>
		private void PanelArea_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.miEncryption.Enabled = true;
			this.miSendMail.Enabled = true;
			this.miExeEdit.Enabled = true;
			this.miDecryption.Enabled = false;

			this.cryptionCBPanel = (Panel)sender;
			NodeInfo node = null;
			for (int i=0 ; i<this.pSet.Length ; i++)
			{
				if (object.ReferenceEquals(this.cryptionCBPanel, this.pSet[i]))
				{
					node = (NodeInfo)allNodes[i];
					break;
				}
			}
			if (node != null && node.IsEditable.ToLower().Equals("true") == false)
			{
				this.miExeEdit.Enabled = false;
			}
		}
		
		/// <summary>
		/// Does the same menu setup for a click on a label. The label's index gives both its panel,
		/// stored in cryptionCBPanel, and its node.
		/// </summary>
		private void LabelArea_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.miEncryption.Enabled = true;
			this.miSendMail.Enabled = true;
			this.miExeEdit.Enabled = true;
			this.miDecryption.Enabled = false;

			NodeInfo node = null;
			for (int i=0 ; i<this.labSet.Length ; i++)
			{
				if (object.ReferenceEquals(sender, this.labSet[i]))
				{
					this.cryptionCBPanel = pSet[i];
					node = (NodeInfo)allNodes[i];
					break;
				}
			}
			if (node != null && node.IsEditable.ToLower().Equals("true") == false)
			{
				this.miExeEdit.Enabled = false;
			}
		}
		
		private void PanelArea_MouseEnter(object sender, EventArgs e)
		{
			this.drawBorderStyle((Panel)sender);
		}
		
		private void PanelArea_MouseLeave(object sender, EventArgs e)
		{
			this.clearBorderStyle();
		}
		
		/// <summary>
		/// Highlights the panel that has the same index as the label, so hovering over the label
		/// looks the same as hovering over the panel.
		/// </summary>
		private void LabelArea_MouseEnter(object sender, EventArgs e)
		{
			for (int i=0 ; i<this.labSet.Length ; i++)
			{
				if (object.ReferenceEquals(sender, this.labSet[i]))
				{
					this.drawBorderStyle(this.pSet[i]);
					break;
				}
			}
		}
		
		private void LabelArea_MouseLeave(object sender, EventArgs e)
		{
			this.clearBorderStyle();
		}
		
		private void decryption_MouseEnter(object sender, EventArgs e)
		{
			this.drawBorderStyle((Panel)sender);
		}
		
		private void decryption_MouseLeave(object sender, EventArgs e)
		{
			this.clearBorderStyle();
		}
		
		/// <summary>
		/// Hovering over label3 highlights the decryption panel.
		/// </summary>
		private void label3_MouseEnter(object sender, EventArgs e)
		{
			this.drawBorderStyle(this.decryption);
		}
		
		private void label3_MouseLeave(object sender, EventArgs e)
		{
			this.clearBorderStyle();
		}

		private void decryption_DragLeave(object sender, EventArgs e)
		{
			this.clearBorderStyle();
		}
		
		/// <summary>
		/// drawBorderStyle draws nothing until this handler has set the flag.
		/// </summary>
		private void MainForm_Activated(object sender, EventArgs e)
		{
			this.formActivatedFlag = true;
		}

		/// <summary>
		/// Reads up to len bytes from begin as a zero-terminated string in the system's default
		/// ANSI code page and trims the result. It returns null for a null source or for a begin
		/// outside the array, and len is clipped to the bytes available. Example: bytes 'A', 'B',
		/// 0, 'C' with begin 0 and len 4 give "AB".
		/// </summary>
		private static string GetStringFromByte(byte[] source, int begin, int len)
		{
			string retString = null;
			byte[] tempSource = null;
			byte[] retSource = null;
			int len2 = 0;

			if ((source == null) || (begin < 0) || (begin > source.Length - 1))
			{
				return retString;
			}
			if (len > source.Length - begin)
			{
				len = source.Length - begin;
			}
			tempSource = new byte[len];
			// Copying stops at the first zero byte, so len2 counts only the bytes before it.
			for (int i=begin ; i<begin + len ; i++)
			{
				if (source[i] == 0)
				{
					break;
				}
				tempSource[len2] = source[i];
				len2 ++;
			}
			retSource = new byte[len2];
			for (int i=0 ; i<len2 ; i++)
			{
				retSource[i] = tempSource[i];
			}
			retString = System.Text.Encoding.Default.GetString(retSource);
			
			retString = retString.Trim();
			return (retString);
		}
		
		/// <summary>
		/// Copies len bytes starting at begin. A null source or a begin outside the array gives an
		/// empty array, and len is clipped to the bytes that remain. Example: a 10-byte source with
		/// begin 8 and len 5 gives 2 bytes.
		/// </summary>
		private byte[] GetSubByte(byte[] source, int begin, int len)
		{
			byte[] result = new byte[0];
			int j = 0;
			if ((source == null) || (begin < 0) || (begin > source.Length - 1))
			{
				return result;
			}
			if (len > source.Length - begin)
			{
				len = source.Length - begin;
			}
			result = new byte[len];
			for (int i=begin ; i<begin + len ; i++)
			{
				result[j] = source[i];
				j ++;
			}
			return result;
		}
		
		/// <summary>
		/// Turns a mail message dropped on a panel into a temporary .eml file, encrypts it for ki
		/// through CBEncryptionForEmailViaSendButton and then deletes the file. Nothing happens unless the drop
		/// carries Unicode text. The message bytes come from the drop's rfc822 data format, and a
		/// missing format or any exception shows an error box instead.
		/// </summary>
		private void StartOutLook(KeyInfo ki, System.Windows.Forms.DragEventArgs e)
		{
			string filePath = null;
			string tmpDir = null;
			string tmpFile = null;
			MemoryStream ms = null;
			byte[] msBytes = null;
			FileStream fs = null;
			string mailSubject = null;
			
			if (e.Data.GetDataPresent(System.Windows.Forms.DataFormats.UnicodeText) == true)
				{
					try
					{
						// The cast expects the data as a MemoryStream. Any other type throws and
						// is handled by the catch below.
						ms = (System.IO.MemoryStream)e.Data.GetData("Internet Message (rfc822/rfc1522)");
						if (ms == null)
						{
							CTMessageBox2 ctmb =new CTMessageBox2();
							string Message = CTMessage.MESSAGE109;
							ctmb.Show("Dordavik Encryption", Message, 1, "e");
							return;
						}
						msBytes = ms.ToArray();
						
						// GetTempFileName is used only to get the temp directory and a unique base
						// name, and the empty file it creates is deleted at once.
						filePath = System.IO.Path.GetTempFileName();
						// filePathのパスのみ取得する
						tmpDir = ToLongPathName(System.IO.Path.GetDirectoryName(filePath));
						tmpFile = System.IO.Path.GetFileNameWithoutExtension(filePath);
						System.IO.File.Delete(filePath);
						// メールの件名を使ってファイルを再構築する。
						mailSubject = GetMailSubject(System.Text.Encoding.Default.GetString(msBytes));
						// The message is decoded with the default code page only to find the
						// Subject header. A non-blank subject replaces the temp name, and
						// FileMode.Create overwrites any earlier file with that name.
						if (!(mailSubject.Trim().Equals("")))
						{
							tmpFile = mailSubject;
						}
						filePath = tmpDir + @"\" + tmpFile + ".eml";
						fs = new FileStream(filePath, FileMode.Create);
						fs.Write(msBytes,0,msBytes.Length);
						fs.Flush();
						fs.Close();
						if (ms != null)
						{
							ms.Close();
						}
						
						// The path handed on points to the .eml written above. The finally block
						// deletes it whether encryption returns or throws.
						this.CBEncryptionForEmailViaSendButton(ki, new String[]{filePath});
					}
					catch (Exception)
					{
						CTMessageBox2 ctmb =new CTMessageBox2();
						string Message = CTMessage.MESSAGE110;
						ctmb.Show("Dordavik Encryption", Message, 1, "e");
						return;
					}
					finally
					{
						// filePath is still null when the data format was missing, and File.Exists
						// returns false for null, so this check is reached without error on every
						// path.
						if (System.IO.File.Exists(filePath))
						{
							System.IO.File.Delete(filePath);
						}
					}
				}
			
		}
			
		/// <summary>
		/// Extracts the Subject header text, decodes B-encoded words and replaces characters not
		/// allowed in file names with '_'. It returns "" when no header matches. The pattern needs
		/// a CRLF both before and after the header, so a Subject on the very first line is not
		/// found, and only the header's first line is taken. Example: "\r\nSubject: Hello\r\n"
		/// gives "Hello".
		/// </summary>
		private string GetMailSubject(string msg)
		{
			string mailSubject = "";
			string tmpStr = ""; 
			int idx = 0;

			string subjectPattern =
				@"\r\n\s*Subject\s*:.*\r\n"; // Ex2003～

			Match m = Regex.Match(msg, subjectPattern);
			if (m.Success)
			{
				tmpStr = m.ToString().Trim();
			}

			if (!(tmpStr.Equals("")))
			{
				idx = tmpStr.IndexOf("Subject");
				// Skipping the seven letters of "Subject" leaves text such as ": Hello". After
				// trimming, the first character is the colon, which Substring(1) drops.
				tmpStr = tmpStr.Substring(idx + 7).Trim();
				idx = tmpStr.IndexOf("\\r\\n");
				if (idx > -1)
				{
					tmpStr = tmpStr.Substring(1, idx).Trim();
				}
				else
				{
					tmpStr = tmpStr.Substring(1).Trim();
				}
				mailSubject = Base64Decode(tmpStr);
				mailSubject = Regex.Replace(mailSubject, @"\\|/|:|\*|\?|""|<|>|\|", "_");
			}
			return mailSubject;
		}

		/// <summary>
		/// Match evaluator for Base64Decode. It decodes the Base64 payload with the charset named
		/// in the encoded word. An unknown charset or bad Base64 throws, and the encoded word is
		/// then returned unchanged.
		/// </summary>
		private string Base64Decoder(Match m)
		{
			try
			{
				return new string(Encoding.GetEncoding(m.Groups["encoding"].Value).GetChars (Convert.FromBase64String(m.Groups["string"].Value)));
			}
			catch (Exception)
			{
				return m.Groups["entire"].Value;
			}
		}
		
		/// <summary>
		/// Replaces every MIME encoded word of the form =?charset?B?data?= with its decoded text
		/// and leaves other text and Q-encoded words as they are. Example: "=?utf-8?B?SGk=?= there"
		/// gives "Hi there".
		/// </summary>
		private string Base64Decode(string src)
		{
			return Regex.Replace( src, "(?<entire>=\\?(?<encoding>[^?]*)\\?B\\?(?<string>[A-Za-z0-9+/=]*)\\?=)", new MatchEvaluator(this.Base64Decoder));
		}
	}
}
