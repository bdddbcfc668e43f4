/*
 * Paints a line over the splitter after the base paint, centred across the splitter's thickness
 * and shortened at its ends by SplitterMargin; SplitterDisabled only maps onto IsSplitterFixed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PlatformCommon.Controls
{
    /// <summary>
    /// A SplitContainer whose splitter is drawn as a line of SplitterColor, SplitterBorderWidth wide, inside SplitterMargin,
    /// and can be locked in place.
    /// </summary>
    public class SplitContainerEx : SplitContainer
    {
        public int SplitterBorderWidth { get; set; } = 1;
        public Color SplitterColor { get; set; } = SystemColors.ControlDark;
        public Padding SplitterMargin { get; set; }

        public bool SplitterDisabled
        {
            get { return IsSplitterFixed; }
            set { IsSplitterFixed = value; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // A width of zero or less draws nothing extra, leaving the base splitter look.
            if (SplitterBorderWidth <= 0)
                return;
            Rectangle r = SplitterRectangle;
            using (var pen = new Pen(SplitterColor, SplitterBorderWidth))
            {
                // A vertical splitter separates left and right panels, so its line runs top to
                // bottom at the middle x; a splitter at Left 200 and Width 5 gets its line at x
                // 202.
                if (Orientation == Orientation.Vertical)
                {
                    int x = r.Left + r.Width / 2;
                    e.Graphics.DrawLine(pen, x, r.Top + SplitterMargin.Top, x, r.Bottom - SplitterMargin.Bottom);
                }
                else
                {
                    int y = r.Top + r.Height / 2;
                    e.Graphics.DrawLine(pen, r.Left + SplitterMargin.Left, y, r.Right - SplitterMargin.Right, y);
                }
            }
        }
    }
}
