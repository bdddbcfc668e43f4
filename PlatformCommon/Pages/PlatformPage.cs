/*
 * Gives each platform page the platform and a 250 ms WinForms timer that calls the overridable
 * UpdatePage only while the control is visible. Subclasses build their tables with NewList, fill
 * them once in their own constructor and again on each tick through SetRows, which reuses existing
 * rows and rewrites only the cell texts that changed. Dispose releases the timer along with the
 * control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using PlatformCommon.Interface;

namespace PlatformCommon.Pages
{
    /// <summary>
    /// Base of the platform pages: the platform, and a refresh four times a second while the page is shown.
    /// </summary>
    public class PlatformPage : UserControl
    {
        protected readonly IPlatform mPlatform;
        private readonly Timer timerUpdate = new Timer { Interval = 250 };

        public PlatformPage(IPlatform platform)
        {
            mPlatform = platform;
            // The timer keeps ticking while hidden and the Visible test only skips the work; ticks
            // arrive through the UI message loop, so none can run before the subclass constructor
            // has finished.
            timerUpdate.Tick += (s, e) => { if (Visible) UpdatePage(); };
            timerUpdate.Start();
        }

        protected T Get<T>(string objectName) where T : class
        {
            // The as cast gives null when the object is not a T as well as when there is none, so
            // callers test the result for null.
            return mPlatform.GetObject(objectName) as T;
        }

        protected virtual void UpdatePage()
        {
        }

        protected static ListView NewList(DockStyle dock, params string[] columns)
        {
            var list = new ListView { Dock = dock, View = View.Details, FullRowSelect = true, GridLines = true, HideSelection = false };
            foreach (string column in columns)
                list.Columns.Add(column, column.Length > 12 ? 200 : 120);
            return list;
        }

        /// <summary>
        /// Shows the rows, changing only the cells that differ.
        /// </summary>
        protected static void SetRows(ListView list, IList<string[]> rows)
        {
            list.BeginUpdate();
            // Surplus rows are removed from the end, so a shorter list keeps its first rows and
            // the selection on them.
            while (list.Items.Count > rows.Count)
                list.Items.RemoveAt(list.Items.Count - 1);
            for (int i = 0; i < rows.Count; i++)
            {
                // A row is added only when i reaches the current count, and it gets one cell per
                // column so every SubItems index below Columns.Count exists.
                if (i == list.Items.Count)
                    list.Items.Add(new ListViewItem(new string[list.Columns.Count]));
                // Values beyond the column count are ignored, and a shorter row leaves its
                // remaining cells as they were.
                for (int c = 0; c < rows[i].Length && c < list.Columns.Count; c++)
                {
                    if (list.Items[i].SubItems[c].Text != rows[i][c])
                        list.Items[i].SubItems[c].Text = rows[i][c];
                }
            }
            list.EndUpdate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                timerUpdate.Dispose();
            base.Dispose(disposing);
        }
    }
}
