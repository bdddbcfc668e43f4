/*
 * Generates synthetic motion telemetry for testing. Each Poll advances a counter and, while Play
 * is active in the Options panel, fills the selected TelemetryInfo channels from one
 * SmoothSignalGenerator per channel, using the panel's waveform, frequency and magnitude. Channels
 * that are not selected are set to zero, and IsOnTrack shows whether playback is on. StartUp only
 * sets the flag, and Info and NewInfo return the same object.
 */
using System;
using System.Diagnostics;

using PlatformCommon;

namespace WAVEGEN
{
    class Telemetry
    {
        private bool isInitialized;

        private TelemetryInfo info;
        public Options Options;
        private Stopwatch watch, intervalWatch;
        /// <summary>
        /// Incremented once per Poll and passed as the time value to every generator, so the
        /// waveform advances by call count rather than by wall-clock time.
        /// </summary>
        private long ms;

        public bool IsInitialized {
            get {  return isInitialized;  }
        }

        public TelemetryInfo Info
        {
            get { return info; }
        }

        public TelemetryInfo NewInfo
        {
            get { return info; }
        }

        public Telemetry(String key)
        {
            watch = Stopwatch.StartNew();
            intervalWatch = Stopwatch.StartNew();
            isInitialized = false;
            info = new TelemetryInfo(key);
            // Creates its own panel. The field is public, and Poll reads whatever panel it holds
            // at the moment of the call.
            Options = new Options();
          }

        public void StartUp()
        {
            try
            {
                isInitialized = true;
            }
            catch (Exception)
            {
                isInitialized = false;
            }
        }

        /// <summary>
        /// Each channel has its own instance, and each is called at most once per poll with the
        /// same type, frequency and time.
        /// </summary>
        SmoothSignalGenerator pitchSignal = new SmoothSignalGenerator();
        SmoothSignalGenerator rollSignal = new SmoothSignalGenerator();
        SmoothSignalGenerator yawSignal = new SmoothSignalGenerator();
        SmoothSignalGenerator latSignal = new SmoothSignalGenerator();
        SmoothSignalGenerator longSignal = new SmoothSignalGenerator();
        SmoothSignalGenerator vertSignal = new SmoothSignalGenerator();
        SmoothSignalGenerator vertRateSignal = new SmoothSignalGenerator();
        SmoothSignalGenerator vertPosSignal = new SmoothSignalGenerator();
        public void Poll()
        {
            // If no panel is attached, the poll reports off track and leaves all channel values
            // unchanged.
            if (Options == null)
            {
                info.IsOnTrack = 0; return;
            }
            try
            {
                ms += 1;
                double time = ms;
                // Converts the millisecond period to Hz; at the 31 ms minimum this gives 1 / 0.031
                // ≈ 32.26.
                double freq = 1 / (Options.Period * .001);
                double mag = Options.Magnitude;
                SignalGenerator.EffectType type = (SignalGenerator.EffectType)Options.SignalType;
                if (Options.IsPlaying)
                {
                    info.IsOnTrack = 1;



                    //ROTATIONS
                    if (Options.OutputPitch) { info.Pitch = pitchSignal.Generate(type, freq, 0, time) * (mag * .002); } else { info.Pitch = 0; }
                    if (Options.OutputRoll) { info.Roll = rollSignal.Generate(type, freq, 0, time) * (mag * .002); } else { info.Roll = 0; }

                    //ACCELERATIONS
                    if (Options.OutputLateral) { info.Lateral = latSignal.Generate(type, freq, 0, time) * (mag * .01); } else { info.Lateral = 0; }
                    if (Options.OutputLongitudinal) { info.Longitudinal = longSignal.Generate(type, freq, 0, time) * (mag * .01);  } else { info.Longitudinal = 0; }
                    if (Options.OutputVertical) { info.Vertical = vertSignal.Generate(type, freq, 0, time) * (mag * .01); } else { info.Vertical = 0; }

                    //ELEVATIONS
                    if (Options.OutputVerticalRate) { info.VelocityZ = vertRateSignal.Generate(type, freq, 0, time) * (mag * .01); } else { info.VelocityZ = 0; }
                    if (Options.OutputVerticalPosition) { info.PositionZ = vertPosSignal.Generate(type, freq, 0, time) * (mag * .001); } else { info.PositionZ = 0; }

                    if (Options.OutputYaw) { info.Yaw = yawSignal.Generate(type, freq, 0, time) * (mag * .002); } else { info.Yaw = 0; }

                }
                else 
                {
                    // Stopping does not zero the channels; only IsOnTrack drops, so they keep
                    // their last values.
                    info.IsOnTrack = 0;
                }
            }
            catch (Exception)
            {
                // On any exception the car is reported off track, and channels already written
                // during this poll keep their new values.
                info.IsOnTrack = 0;
            }
        }

        /// <summary>
        /// There is no shared resource to release, so shutdown does nothing and the flag stays as
        /// StartUp left it.
        /// </summary>
        public void ShutDown() { }
    }
}
