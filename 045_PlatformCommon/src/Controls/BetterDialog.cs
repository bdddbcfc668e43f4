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
            ClientSize = new Size(400, 170);

            Controls.Add(new PictureBox { Image = icon, Location = new Point(12, 12), Size = new Size(32, 32), SizeMode = PictureBoxSizeMode.Zoom });
            Controls.Add(new Label { Text = largeHeading, Location = new Point(56, 12), Size = new Size(332, 66), Font = new Font(Font.FontFamily, 11F), ForeColor = Color.DarkBlue });
            Controls.Add(new Label { Text = smallText, Location = new Point(56, 80), Size = new Size(332, 48) });

            var right = new Button { Text = rightButton, DialogResult = DialogResult.Cancel, Location = new Point(308, 135), Visible = !string.IsNullOrEmpty(rightButton) };
            var left = new Button { Text = leftButton, DialogResult = DialogResult.OK, Location = new Point(224, 135), Visible = !string.IsNullOrEmpty(leftButton) };
            Controls.Add(left);
            Controls.Add(right);
            AcceptButton = left.Visible ? left : right;
            CancelButton = right;
        }
    }
}
