using System.Windows.Forms;

namespace PlatformCommon.Controls
{
    /// <summary>
    /// A TabControl whose pages take the background of tab pages drawn with visual styles.
    /// </summary>
    public class TabControlEx : TabControl
    {
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (e.Control is TabPage page)
                page.BackColor = Utilities.TabPageColor;
        }
    }
}
