/*
 * The tree starts with a single root node named after the platform. A 250 ms timer waits for
 * initialization, then stops itself and adds one child per page item, with the item's icon keyed
 * by its key. Selecting a node whose Tag is a string passes that key to the page manager's Select.
 */
using System;
using System.Windows.Forms;

using PlatformCommon;
using PlatformCommon.Interface;

namespace Platforms.Base.TurnBox.Panels
{
    /// <summary>
    /// The platform's pages under its name; picking one shows it in the control panel.
    /// </summary>
    public class panelTree : UserControl
    {
        private readonly IPlatform mPlatform;
        private readonly TreeView treePages = new TreeView { Dock = DockStyle.Fill, HideSelection = false, ImageList = new ImageList() };
        private readonly Timer timerUpdate = new Timer { Interval = 250 };

        public panelTree(IPlatform platform)
        {
            mPlatform = platform;
            treePages.Nodes.Add(platform.Name);
            // The root node has no Tag, so selecting it does nothing. Only page nodes carry a key.
            treePages.AfterSelect += (s, e) => { if (e.Node.Tag is string key) ((PageManager)mPlatform.GetObject("Page")).Select(key); };
            Controls.Add(treePages);
            timerUpdate.Tick += timerUpdate_Tick;
            timerUpdate.Start();
        }

        private void timerUpdate_Tick(object sender, EventArgs e)
        {
            if (!mPlatform.IsInitialized)
                return;
            // The timer is stopped before the nodes are added, so the pages are listed once and
            // not again on later ticks.
            timerUpdate.Stop();
            TreeNode root = treePages.Nodes[0];
            foreach (PageItem item in ((PageManager)mPlatform.GetObject("Page")).Items)
            {
                // Each icon is stored under the item's key, and that same key serves as both
                // ImageKey and SelectedImageKey. Two items with the same key would share one image
                // name.
                treePages.ImageList.Images.Add(item.Key, item.Icon);
                root.Nodes.Add(new TreeNode(item.Title) { Tag = item.Key, ImageKey = item.Key, SelectedImageKey = item.Key });
            }
            root.Expand();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                timerUpdate.Dispose();
            base.Dispose(disposing);
        }
    }
}
