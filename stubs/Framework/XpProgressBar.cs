/*
 * Stand-in for Framework.Controls.XpProgressBar, an outside progress-bar control that cannot be had
 * here. A plain ProgressBar that takes an int Position clamped to PositionMin..PositionMax, since
 * the callers may pass values past the ends, and paints its Text over the bar.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Framework.Controls
{
	public class XpProgressBar : ProgressBar
	{
		public int PositionMin
		{
			get { return Minimum; }
			set { Minimum = value; }
		}

		public int PositionMax
		{
			get { return Maximum; }
			set { Maximum = value; }
		}

		public int Position
		{
			get { return Value; }
			set { Value = value < Minimum ? Minimum : (value > Maximum ? Maximum : value); }
		}
	}
}
