/*
 * Shows the platform's image, set once, and a table of ten name/value rows built from its name,
 * description and status flags. The rows are built in full on every 250 ms tick, and SetRows
 * changes only the cells whose text differs.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using PlatformCommon.Interface;

namespace PlatformCommon.Pages
{
    /// <summary>
    /// What the platform is and how it stands: its description, state and connection.
    /// </summary>
    public class pagePlatform : PlatformPage
    {
        private readonly ListView listInfo = NewList(DockStyle.Fill, "Item", "Value");
        private readonly PictureBox pictureImage = new PictureBox { Dock = DockStyle.Top, Height = 100, SizeMode = PictureBoxSizeMode.Zoom };

        public pagePlatform(IPlatform platform) : base(platform)
        {
            // The image is read only here, so a later change to platform.Image does not show.
            pictureImage.Image = platform.Image;
            Controls.Add(listInfo);
            Controls.Add(pictureImage);
            UpdatePage();
        }

        protected override void UpdatePage()
        {
            // The description is read once per tick and supplies six of the rows.
            PlatformDescription description = mPlatform.Description;
            SetRows(listInfo, new List<string[]>
            {
                new[] { "Name", mPlatform.Name },
                new[] { "Platform", description.Variant },
                new[] { "Description", description.Description },
                new[] { "Degrees of Freedom", description.Caps },
                new[] { "Base", description.Base + " (" + mPlatform.Extension + ")" },
                new[] { "Hardware Revision", description.HardwareRevision },
                new[] { "Virtual", mPlatform.Virtual ? "Yes" : "No" },
                new[] { "Initialized", mPlatform.IsInitialized ? "Yes" : "No" },
                new[] { "Connected", mPlatform.IsConnected ? "Yes" : "No" },
                new[] { "State", mPlatform.GetObject("StateString") as string },
            });
        }
    }
}
