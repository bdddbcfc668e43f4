using System.Diagnostics;

namespace PlatformCommon
{
    public class Parameters
    {
        public bool VirtualDoorBelt;
        
        public bool RotationCenterStateExtIO, RotationCenterState, RotationCalibrating, RotationCalibrated;

        public bool HWInterlockState;

        private bool _isHWInterlockTimeoutEnabled;
        public bool IsHWInterlockTimeoutEnabled
        {
            get => _isHWInterlockTimeoutEnabled;
            set
            {
                if (value)
                {
                    HWInterlockWatch.Restart();
                }
                else
                {
                    // Reset stops the watch and clears its elapsed time, so a disabled timeout
                    // always reads zero.
                    HWInterlockWatch.Reset();
                }

                _isHWInterlockTimeoutEnabled = value;
            }
        }

        private bool _isParkTimeoutEnabled;
        public bool IsParkTimeoutEnabled
        {
            get => _isParkTimeoutEnabled;
            set
            {
                if (value)
                {
                    // Restart rather than Start: re-enabling an already enabled timeout zeroes the
                    // elapsed time, so each enable begins a fresh timeout period.
                    ParkWatch.Restart();
                }
                else
                {
                    ParkWatch.Reset();
                }

                _isParkTimeoutEnabled = value;
            }
        }

        /// <summary>
        /// ButtonManager is given 500; what that value governs is set inside ButtonManager.
        /// </summary>
        public ButtonManager MotionButton = new ButtonManager(500);
        public Stopwatch HWInterlockWatch = new Stopwatch();
        public Stopwatch ParkWatch = new Stopwatch();

        public bool IsActiveToggleEnabled;
        /// <summary>
        /// Unlike the other watches, this one starts running at construction, before any toggle is
        /// enabled.
        /// </summary>
        public Stopwatch ActiveToggleWatch = Stopwatch.StartNew();
    }
}
