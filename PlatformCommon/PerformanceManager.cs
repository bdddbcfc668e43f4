/*
 * Keeps timing samples for each task. A PerformanceItem records milliseconds either around a
 * delegate or between successive Poll() calls, keeps them in a queue capped at its sample count,
 * and reports the last, the average and the highest sample. PerformanceManager holds the items and
 * hands out copies of its list. Both classes lock their collections, so one thread can add samples
 * while another reads them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PlatformCommon
{
    /// <summary>
    /// Timing of one task of the poll loop: Poll(task) times the task, Poll() the interval between calls;
    /// the last samples give the average and the highest.
    /// </summary>
    public class PerformanceItem
    {
        private readonly Stopwatch mWatch = new Stopwatch();
        private readonly Queue<double> mSamples = new Queue<double>();
        private readonly int mSampleCount;

        public string Name { get; private set; }
        public double Last { get; private set; }

        public PerformanceItem(string name, int samples)
        {
            Name = name;
            // At least one sample is kept, so a count of zero or less keeps one.
            mSampleCount = Math.Max(1, samples);
        }

        public void Poll(Action task)
        {
            long start = Stopwatch.GetTimestamp();
            task();
            // Timestamp ticks are converted to milliseconds: 2,500 ticks at a frequency of
            // 10,000,000 give 0.25 ms. If the task throws, no sample is added.
            Add((Stopwatch.GetTimestamp() - start) * 1000.0 / Stopwatch.Frequency);
        }

        public void Poll()
        {
            // The first call only starts the watch; each later call records the time since the
            // previous call.
            if (mWatch.IsRunning)
                Add(mWatch.Elapsed.TotalMilliseconds);
            mWatch.Restart();
        }

        private void Add(double ms)
        {
            lock (mSamples)
            {
                Last = ms;
                mSamples.Enqueue(ms);
                // The oldest samples are dropped, so with a count of 100 the average and the
                // highest cover only the latest 100.
                while (mSamples.Count > mSampleCount)
                    mSamples.Dequeue();
            }
        }

        public double Average
        {
            // Reads zero until the first sample arrives.
            get { lock (mSamples) return mSamples.Count == 0 ? 0 : mSamples.Average(); }
        }

        public double Max
        {
            get { lock (mSamples) return mSamples.Count == 0 ? 0 : mSamples.Max(); }
        }
    }

    public class PerformanceManager
    {
        private readonly List<PerformanceItem> mItems = new List<PerformanceItem>();

        public void AddItem(PerformanceItem item)
        {
            lock (mItems)
                mItems.Add(item);
        }

        public PerformanceItem[] Items
        {
            // Returns a copy, so callers can enumerate it while items are being added.
            get { lock (mItems) return mItems.ToArray(); }
        }
    }
}
