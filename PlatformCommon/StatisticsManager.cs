using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PlatformCommon
{
    /// <summary>
    /// TimeSpan items time a duration; Amount and Distance items add up; Temperature items keep the highest value.
    /// </summary>
    public enum StatisticType
    {
        TimeSpan,
        Time = TimeSpan,
        Amount,
        Distance,
        Temperature,
    }

    /// <summary>
    /// One statistic: its value in this session and its total over all runs (persistent ones are kept on the controller).
    /// </summary>
    public class StatisticItem
    {
        private readonly Stopwatch mWatch = new Stopwatch();

        public string Key;
        public string Name;
        public StatisticType Type;
        public string Format;
        public bool Persistent = true;
        public double ValueSession;
        public double ValueTotal;
        public TimeSpan TimeTotal;
        public DateTime StartTime = DateTime.Now;

        public StatisticItem(string key, string name, StatisticType type, string format)
        {
            Key = key;
            Name = name;
            Type = type;
            Format = format;
        }

        public TimeSpan TimeSession { get { return mWatch.Elapsed; } }

        public bool IsRunning()
        {
            return mWatch.IsRunning;
        }

        public void Start()
        {
            if (mWatch.IsRunning)
                return;
            StartTime = DateTime.Now;
            mWatch.Restart();
        }

        /// <summary>
        /// Stops the timing, adds it to the total and returns the session's duration.
        /// </summary>
        public TimeSpan Stop()
        {
            if (mWatch.IsRunning)
            {
                mWatch.Stop();
                TimeTotal += mWatch.Elapsed;
            }
            return mWatch.Elapsed;
        }

        /// <summary>
        /// Starts a new session: the session value is cleared, a duration starts timing afresh.
        /// </summary>
        public void Restart()
        {
            ValueSession = 0;
            if (Type == StatisticType.TimeSpan)
            {
                Stop();
                mWatch.Reset();
                Start();
            }
        }

        public void Update(double value)
        {
            if (Type == StatisticType.Temperature)
            {
                ValueSession = Math.Max(ValueSession, value);
                ValueTotal = Math.Max(ValueTotal, value);
            }
            else
            {
                ValueSession += value;
                ValueTotal += value;
            }
        }

        /// <summary>
        /// The total as shown: the timed total including a running session, or the value total.
        /// </summary>
        public string TotalText
        {
            get
            {
                if (Type == StatisticType.TimeSpan)
                    return (TimeTotal + (mWatch.IsRunning ? mWatch.Elapsed : TimeSpan.Zero)).ToString(@"d\.hh\:mm\:ss");
                return string.Format(Format, ValueTotal);
            }
        }
    }

    public class StatisticsManager
    {
        private readonly List<StatisticItem> mItems = new List<StatisticItem>();

        public void AddItem(StatisticItem item)
        {
            lock (mItems)
            {
                mItems.RemoveAll(i => i.Key == item.Key);
                mItems.Add(item);
            }
        }

        public StatisticItem Get(string key)
        {
            lock (mItems)
                return mItems.FirstOrDefault(i => i.Key == key);
        }

        public StatisticItem[] Items
        {
            get { lock (mItems) return mItems.ToArray(); }
        }
    }
}
