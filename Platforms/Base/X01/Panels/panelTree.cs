/*
 * Lists the platform's pages under one root node and passes the picked page's key to the page
 * manager. A 250 ms timer fills the tree once the platform is initialized. It also keeps the root
 * text showing the platform state, or that init is still running or has failed.
 */
using System.Drawing;
using System.Windows.Forms;

using PlatformCommon;
using PlatformCommon.Interface;

namespace Platforms.Base.X01.Panels
{
    /// <summary>
    /// The platform's pages as a tree; picking one shows it in the control panel.
    /// </summary>
    public class panelTree : UserControl
    {
        private readonly IPlatform mPlatform;
        private readonly TreeView treePages = new TreeView { Dock = DockStyle.Fill, HideSelection = false, ImageList = new ImageList() };
        private readonly Timer timerUpdate = new Timer { Interval = 250 };
        private PageManager mPage;

        public panelTree(IPlatform platform)
        {
            mPlatform = platform;
            treePages.Nodes.Add(platform.Name + ": initializing...");
            // Only page nodes carry a string key, so picking the root does nothing. mPage stays
            // null until the tree is filled.
            treePages.AfterSelect += (s, e) => { if (e.Node.Tag is string key) mPage?.Select(key); };
            Controls.Add(treePages);
            timerUpdate.Tick += (s, e) => UpdateTree();
            timerUpdate.Start();
        }

        private void UpdateTree()
        {
            var initClose = mPlatform.GetObject("InitClose") as InitCloseManager;
            TreeNode root = treePages.Nodes[0];
            if (mPage == null && mPlatform.IsInitialized && mPlatform.GetObject("Page") is PageManager page)
            {
                mPage = page;
                foreach (PageItem item in page.Items)
                {
                    // Items without an icon get a blank 16 by 16 bitmap, so every node's image key
                    // resolves.
                    treePages.ImageList.Images.Add(item.Key, item.Icon ?? new Bitmap(16, 16));
                    root.Nodes.Add(new TreeNode(item.Title) { Tag = item.Key, ImageKey = item.Key, SelectedImageKey = item.Key });
                }
                root.Expand();
            }
            // Init counts as failed when the init manager reports completion but no page manager
            // has been picked up.
            string text = mPlatform.Name + ": " + (mPage != null ? mPlatform.GetObject("StateString") : initClose != null && initClose.IsInitComplete ? "init failed (see the log)" : "initializing...");
            // The text is written only when it changes, not on every tick.
            if (root.Text != text)
                root.Text = text;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                timerUpdate.Dispose();
            base.Dispose(disposing);
        }
    }
}
