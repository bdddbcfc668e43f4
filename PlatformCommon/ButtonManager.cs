using System.Diagnostics;

namespace PlatformCommon
{
    /// <summary>
    /// A push button read from an input: a press counts once, and presses closer together than the given
    /// milliseconds count as one (contact bounce).
    /// </summary>
    public class ButtonManager
    {
        private readonly Stopwatch mWatch = new Stopwatch();
        private readonly int mDebounceMs;
        private bool mPressed;

        public bool IsPressed { get; private set; }

        public ButtonManager(int debounceMs)
        {
            mDebounceMs = debounceMs;
        }

        public void Set(bool pressed)
        {
            if (pressed && !IsPressed && (!mWatch.IsRunning || mWatch.ElapsedMilliseconds >= mDebounceMs))
            {
                mPressed = true;
                mWatch.Restart();
            }
            IsPressed = pressed;
        }

        /// <summary>
        /// True once for each press.
        /// </summary>
        public bool WasPressed()
        {
            bool pressed = mPressed;
            mPressed = false;
            return pressed;
        }

        public void Reset()
        {
            mPressed = false;
            IsPressed = false;
            mWatch.Reset();
        }
    }
}
