using System.Diagnostics;

namespace PlatformCommon
{
    /// <summary>
    /// A step machine polled by a logic method: each poll calls Increment, then runs the case of Step.
    /// Step is 0 while the sequence is stopped, complete or waiting out the delay set by NextMS.
    /// </summary>
    public class Sequence
    {
        private readonly Stopwatch mWatch = Stopwatch.StartNew();
        private int mStep;
        private int mDelayMs;
        private bool mDue;

        public string Tag { get; private set; }
        public bool IsRunning { get; private set; }
        public bool IsComplete { get; private set; } = true;

        public int Step { get { return mDue ? mStep : 0; } }

        /// <summary>
        /// Moves to the next step once the delay has passed.
        /// </summary>
        public void Increment(string tag)
        {
            Tag = tag;
            mDue = IsRunning && !IsComplete && mWatch.ElapsedMilliseconds >= mDelayMs;
            if (mDue)
                mStep++;
        }

        /// <summary>
        /// Delay before the next step.
        /// </summary>
        public void NextMS(int ms)
        {
            mDelayMs = ms;
            mWatch.Restart();
        }

        /// <summary>
        /// Runs the current step again, or the given step, next.
        /// </summary>
        public void Retry(int step = -1)
        {
            mStep = (step < 0 ? mStep : step) - 1;
        }

        public void Start()
        {
            Restart();
        }

        public void Restart()
        {
            mStep = 0;
            mDelayMs = 0;
            mDue = false;
            IsComplete = false;
            IsRunning = true;
        }

        public void Complete()
        {
            IsComplete = true;
        }

        public void Stop()
        {
            IsRunning = false;
            mDue = false;
        }
    }
}
