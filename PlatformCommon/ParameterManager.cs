/*
 * Holds run-time flags and stopwatches that other code sets and reads. Each Running property's
 * setter restarts its stopwatch on true and resets it to zero on false, so each elapsed value
 * counts from the last start. The motion and off-track warning and expiry properties compare those
 * watches with the configured times. A timeout of zero or less disables them.
 */
using System;
using System.Diagnostics;

namespace PlatformCommon
{
    /// <summary>
    /// The platform's run-time flags and timers: rotation centre and calibration, the hardware interlock (relay 1),
    /// the park timeout, the motion and off-track timeouts and the motion button.
    /// </summary>
    public class ParameterManager
    {
        public bool VirtualDoorBelt;
        
        public bool RotationCenterStateExtIO, RotationCenterState, RotationCalibrating, RotationCalibrated;

        public bool Relay1;

        private bool _relay1Running;
        public bool Relay1Running
        {
            get => _relay1Running;
            set
            {
                // Setting true while already running restarts the watch, so Relay1Elapsed always
                // counts from the latest true.
                if (value)
                {
                    Relay1Watch.Restart();
                }
                else
                {
                    Relay1Watch.Reset();
                }

                _relay1Running = value;
            }
        }

        private bool _parkTimeoutRunning;
        public bool ParkTimeoutRunning
        {
            get => _parkTimeoutRunning;
            set
            {
                // As for relay 1, setting true again restarts ParkWatch.
                if (value)
                {
                    ParkWatch.Restart();
                }
                else
                {
                    ParkWatch.Reset();
                }

                _parkTimeoutRunning = value;
            }
        }

        public ButtonManager MotionButton = new ButtonManager(500);
        public Stopwatch Relay1Watch = new Stopwatch();
        public Stopwatch ParkWatch = new Stopwatch();

        public TimeSpan Relay1Elapsed { get { return Relay1Watch.Elapsed; } }
        public TimeSpan ParkTimeoutElapsed { get { return ParkWatch.Elapsed; } }

        // Motion timeout (minutes, from the motion-with-timeout actions) and off-track timeout (seconds): each
        // warns once shortly before it expires; the warning flags say the warning was given.
        public double MotionTimeoutMinutes;
        public double MotionTimeoutOffTrackSeconds;
        public bool MotionTimeoutWarning;
        public bool MotionTimeoutOffTrackWarning;
        public Stopwatch MotionTimeoutWatch = new Stopwatch();
        public Stopwatch MotionTimeoutOffTrackWatch = new Stopwatch();

        private bool _motionTimeoutRunning;
        public bool MotionTimeoutRunning
        {
            get => _motionTimeoutRunning;
            set
            {
                // Only a false-to-true change restarts the watch and clears the warning flag, so
                // setting true again while running keeps the elapsed time and any given warning.
                if (value && !_motionTimeoutRunning)
                {
                    MotionTimeoutWatch.Restart();
                    MotionTimeoutWarning = false;
                }
                else if (!value)
                {
                    // Stopping zeroes the watch, so the next start counts from zero.
                    MotionTimeoutWatch.Reset();
                }
                _motionTimeoutRunning = value;
            }
        }

        private bool _motionTimeoutOffTrackRunning;
        public bool MotionTimeoutOffTrackRunning
        {
            get => _motionTimeoutOffTrackRunning;
            set
            {
                if (value && !_motionTimeoutOffTrackRunning)
                {
                    MotionTimeoutOffTrackWatch.Restart();
                    MotionTimeoutOffTrackWarning = false;
                }
                else if (!value)
                {
                    MotionTimeoutOffTrackWatch.Reset();
                }
                _motionTimeoutOffTrackRunning = value;
            }
        }

        /// <summary>
        /// When MotionTimeoutMinutes is zero or negative, the warning and expiry properties below
        /// stay false even while running.
        /// </summary>
        public bool IsMotionTimeoutActive { get { return MotionTimeoutRunning && MotionTimeoutMinutes > 0; } }
        /// <summary>
        /// Stays true from 30 s before expiry until the caller sets MotionTimeoutWarning. For 5
        /// minutes it turns true at 4:30 and the timeout expires at 5:00. Below half a minute the
        /// threshold is negative, so it is true at once.
        /// </summary>
        public bool IsMotionTimeoutWarning { get { return IsMotionTimeoutActive && !MotionTimeoutWarning && MotionTimeoutWatch.Elapsed >= TimeSpan.FromMinutes(MotionTimeoutMinutes) - TimeSpan.FromSeconds(30); } }
        /// <summary>
        /// Does not look at the warning flag and stays true until the timeout is stopped or its
        /// minutes change.
        /// </summary>
        public bool IsMotionTimeoutExpired { get { return IsMotionTimeoutActive && MotionTimeoutWatch.Elapsed >= TimeSpan.FromMinutes(MotionTimeoutMinutes); } }

        public bool IsMotionTimeoutOffTrackActive { get { return MotionTimeoutOffTrackRunning && MotionTimeoutOffTrackSeconds > 0; } }
        /// <summary>
        /// Warns 5 s before expiry: for 20 s it turns true at 15 s, and expiry follows at 20 s.
        /// </summary>
        public bool IsMotionTimeoutOffTrackWarning { get { return IsMotionTimeoutOffTrackActive && !MotionTimeoutOffTrackWarning && MotionTimeoutOffTrackWatch.Elapsed >= TimeSpan.FromSeconds(MotionTimeoutOffTrackSeconds) - TimeSpan.FromSeconds(5); } }
        public bool IsMotionTimeoutOffTrackExpired { get { return IsMotionTimeoutOffTrackActive && MotionTimeoutOffTrackWatch.Elapsed >= TimeSpan.FromSeconds(MotionTimeoutOffTrackSeconds); } }

        public bool IsActiveToggleEnabled;
        /// <summary>
        /// Starts running at construction, and nothing in this class restarts it.
        /// </summary>
        public Stopwatch ActiveToggleWatch = Stopwatch.StartNew();
    }
}
