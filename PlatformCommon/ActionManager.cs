using System;
using System.Collections.Generic;
using System.Linq;

namespace PlatformCommon
{
    public delegate void ActionHandler(string args);

    public class ActionItem
    {
        public string Key;
        public string Title;
        public string Group;
        public string Owner;
        public bool HasArgs;
        public ActionHandler Handler;

        public override string ToString()
        {
            return Title;
        }
    }

    /// <summary>
    /// A platform's actions by key, run from hot keys, the remote link and the panels.
    /// </summary>
    public class ActionManager
    {
        private readonly List<ActionItem> mItems = new List<ActionItem>();

        public void Add(string key, string title, string group, string owner, ActionHandler handler, bool hasArgs = false)
        {
            lock (mItems)
            {
                mItems.RemoveAll(i => i.Key == key);
                mItems.Add(new ActionItem { Key = key, Title = title, Group = group, Owner = owner, Handler = handler, HasArgs = hasArgs });
            }
        }

        public ActionItem[] Items
        {
            get { lock (mItems) return mItems.ToArray(); }
        }

        /// <summary>
        /// Runs the action with this key; "key:args" hands args to an action that takes them.
        /// Returns false when this platform has no such action.
        /// </summary>
        public bool Run(string actionKey)
        {
            if (string.IsNullOrEmpty(actionKey))
                return false;
            int split = actionKey.IndexOf(':');
            string key = split < 0 ? actionKey : actionKey.Substring(0, split);
            string args = split < 0 ? string.Empty : actionKey.Substring(split + 1);
            ActionItem item = Items.FirstOrDefault(i => i.Key == key);
            if (item == null)
                return false;
            item.Handler(item.HasArgs ? args : string.Empty);
            return true;
        }
    }
}
