using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using PlatformCommon.Interface;

namespace PlatformCommon
{
    public class PageItem
    {
        public string Key;
        public string Title;
        public Type PageType;
        public Image Icon;
        public string Owner;

        /// <summary>
        /// A new page control for the platform (pages take the platform in their constructor).
        /// </summary>
        public Control Create(IPlatform platform)
        {
            return (Control)Activator.CreateInstance(PageType, platform);
        }

        public override string ToString()
        {
            return Title;
        }
    }

    public delegate void PageEventHandler(PageItem item);

    /// <summary>
    /// A platform's pages; the tree panel picks one and the control panel shows it.
    /// </summary>
    public class PageManager
    {
        private readonly List<PageItem> mItems = new List<PageItem>();

        public event PageEventHandler PageSelected;

        public void Add(string key, string title, Type pageType, Image icon, string owner = null)
        {
            mItems.RemoveAll(i => i.Key == key);
            mItems.Add(new PageItem { Key = key, Title = title, PageType = pageType, Icon = icon, Owner = owner });
        }

        public PageItem[] Items { get { return mItems.ToArray(); } }

        public PageItem Get(string key)
        {
            return mItems.FirstOrDefault(i => i.Key == key);
        }

        public void Select(string key)
        {
            PageItem item = Get(key);
            if (item != null)
                PageSelected?.Invoke(item);
        }

        /// <summary>
        /// Shows the item's page in the host (made once and kept in pages by key) and hides the others.
        /// </summary>
        public static void Show(Control host, Dictionary<string, Control> pages, IPlatform platform, PageItem item)
        {
            if (item == null)
                return;
            Control page;
            if (!pages.TryGetValue(item.Key, out page))
            {
                page = item.Create(platform);
                page.Dock = DockStyle.Fill;
                page.Visible = false;
                pages[item.Key] = page;
                host.Controls.Add(page);
            }
            foreach (Control other in pages.Values)
                other.Visible = other == page;
        }
    }
}
