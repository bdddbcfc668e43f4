/*
 * Builds and shows a modal message box laid out in code: an icon at the left, a heading label with
 * a text label below it, and up to two buttons under whichever ends lower, the text or the icon.
 * The static ShowDialog calls create a private instance, show it modally and dispose it
 * afterwards, returning OK for the left button and Cancel for the right one. Label heights are
 * measured with word wrap at a fixed 332-pixel width, so the window grows taller with longer text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PlatformCommon.Controls
{
    /// <summary>
    /// A message box with an icon, a large heading, a smaller text and up to two buttons:
    /// the left one answers OK, the right one Cancel; a button with no text is not shown.
    /// </summary>
    public class BetterDialog : Form
    {
        public static DialogResult ShowDialog(string title, string largeHeading, string smallText, string leftButton, string rightButton, Image icon)
        {
            return ShowDialog(null, title, largeHeading, smallText, leftButton, rightButton, icon);
        }

        public static DialogResult ShowDialog(IWin32Window owner, string title, string largeHeading, string smallText, string leftButton, string rightButton, Image icon)
        {
            using (var dialog = new BetterDialog(title, largeHeading, smallText, leftButton, rightButton, icon))
                return dialog.ShowDialog(owner);
        }

        private BetterDialog(string title, string largeHeading, string smallText, string leftButton, string rightButton, Image icon)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            var heading = new Label { Text = largeHeading, Location = new Point(56, 12), Font = new Font(Font.FontFamily, 11F), ForeColor = Color.DarkBlue };
            heading.Size = new Size(332, Measure(heading));
            var text = new Label { Text = smallText, Location = new Point(56, heading.Bottom + 8) };
            text.Size = new Size(332, Measure(text));
            // Buttons go 12 pixels below the text, or below y 44 where the 32-pixel icon ends if
            // the text is shorter; a text ending at y 30 puts them at 56 and makes the client area
            // 91 high.
            int buttonsTop = Math.Max(text.Bottom, 44) + 12;
            ClientSize = new Size(400, buttonsTop + 35);
            Controls.Add(new PictureBox { Image = icon, Location = new Point(12, 12), Size = new Size(32, 32), SizeMode = PictureBoxSizeMode.Zoom });
            Controls.Add(heading);
            Controls.Add(text);

            var right = new Button { Text = rightButton, DialogResult = DialogResult.Cancel, Location = new Point(308, buttonsTop), Visible = !string.IsNullOrEmpty(rightButton) };
            var left = new Button { Text = leftButton, DialogResult = DialogResult.OK, Location = new Point(224, buttonsTop), Visible = !string.IsNullOrEmpty(leftButton) };
            Controls.Add(left);
            Controls.Add(right);
            // With no left text, Enter goes to the right button rather than to a hidden one.
            AcceptButton = left.Visible ? left : right;
            CancelButton = right;
        }

        private static int Measure(Label label)
        {
            // Word breaks at the labels' 332-pixel width make a long text wrap onto several lines,
            // and the height covers all of them.
            return TextRenderer.MeasureText(label.Text, label.Font, new Size(332, int.MaxValue), TextFormatFlags.WordBreak).Height + 4;
        }
    }
}
