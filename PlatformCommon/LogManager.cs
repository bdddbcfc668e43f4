using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace PlatformCommon
{
    /// <summary>
    /// Kind of a log line. Both name styles of the platform code are kept.
    /// </summary>
    public enum LogType
    {
        Normal,
        NORMAL = Normal,
        Status,
        Indent,
        Initialize,
        Message,
        Info,
        Information,
        Log,
        Debug,
        Warning,
        WARNING = Warning,
        Problem,
        Error,
        CRITICAL,
        FATAL,
    }

    public class LogItem
    {
        public DateTime Time;
        public string Text;
        public LogType Type;

        public override string ToString()
        {
            return Time.ToString("HH:mm:ss.fff") + "  " + (Type == LogType.Indent ? "    " : "") + Text;
        }
    }

    public delegate void LogEventHandler(LogItem item);

    /// <summary>
    /// A platform's status log: the last lines in memory, handed on as they come.
    /// </summary>
    public class LogManager
    {
        public int MaxItems = 5000;

        private readonly List<LogItem> mItems = new List<LogItem>();

        public event LogEventHandler LogAdded;

        public void Add(string text, LogType type)
        {
            var item = new LogItem { Time = DateTime.Now, Text = text, Type = type };
            lock (mItems)
            {
                mItems.Add(item);
                if (mItems.Count > MaxItems)
                    mItems.RemoveAt(0);
            }
            LogAdded?.Invoke(item);
        }

        public LogItem[] Items
        {
            get { lock (mItems) return mItems.ToArray(); }
        }

        /// <summary>
        /// Shows the last 200 lines in a panel's list when a line has come since the last one shown; returns the last line.
        /// </summary>
        public LogItem Show(ListBox list, LogItem last)
        {
            LogItem[] items = Items;
            if (items.Length == 0 || items[items.Length - 1] == last)
                return last;
            list.BeginUpdate();
            list.Items.Clear();
            list.Items.AddRange(items.Skip(items.Length - 200).ToArray());
            list.TopIndex = list.Items.Count - 1;
            list.EndUpdate();
            return items[items.Length - 1];
        }

        public string GetLogCSV()
        {
            var csv = new StringBuilder("Time,Type,Text\r\n");
            foreach (LogItem item in Items)
                csv.Append(item.Time.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append(',').Append(item.Type).Append(",\"").Append(item.Text.Replace("\"", "\"\"")).Append("\"\r\n");
            return csv.ToString();
        }
    }
}
