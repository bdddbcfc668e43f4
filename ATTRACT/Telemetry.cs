/*
 * Generates synthetic motion telemetry with no game behind it. In Wave mode each Poll fills a
 * TelemetryInfo with per-axis sine signals. In Sequence mode it moves pitch, then roll, heave and
 * yaw, one axis at a time, out to a positive target, back to zero, to a negative target and back
 * again, through four trajectory objects. Options supplies the mode, the per-axis switches,
 * magnitudes and frequencies, and one stopwatch drives time for both modes and the packet time. A
 * mode change resets the record and all four trajectories before the new mode runs.
 */
using System;
using System.Diagnostics;

using PlatformCommon;
using static PlatformCommon.Filter;

namespace ATTRACT
{
    class Telemetry
    {
        public Options Options = null;

        private bool isInitialized = false;
        public bool IsInitialized { get { return isInitialized; } }

        private PlatformCommon.TelemetryInfo info = null;
        public TelemetryInfo Info { get { return info; } }
        /// <summary>
        /// Returns the same object as Info, so both see every change Poll makes.
        /// </summary>
        public TelemetryInfo NewInfo { get { return info; } }

        /// <summary>
        /// Used only by Sequence mode; each is configured once in the constructor and reset
        /// whenever the mode changes.
        /// </summary>
        TrapezoidalTrajectory pitchTraj = new TrapezoidalTrajectory();
        TrapezoidalTrajectory rollTraj = new TrapezoidalTrajectory();
        TrapezoidalTrajectory heaveTraj = new TrapezoidalTrajectory();
        TrapezoidalTrajectory yawTraj = new TrapezoidalTrajectory();

        /// <summary>
        /// Used only by Wave mode; yawSignal is used only when Continuous is off.
        /// </summary>
        SmoothSignalGenerator pitchSignal = new SmoothSignalGenerator();
        SmoothSignalGenerator rollSignal = new SmoothSignalGenerator();
        SmoothSignalGenerator yawSignal = new SmoothSignalGenerator();
        SmoothSignalGenerator vertPosSignal = new SmoothSignalGenerator();

        Stopwatch watch = Stopwatch.StartNew();    // approx 1 microsec precision

        public Telemetry(string key)
        {
            isInitialized = false;
            info = new TelemetryInfo(key);
            Options = new Options();
            // All four get sample rate 1 and the same settings, except the first Configure
            // argument, which is 0.25 for yaw and 0.1 for the others.
            pitchTraj.SetSampleRate(1);
            pitchTraj.Configure(0.1, 1, 1, true, true, true);
            rollTraj.SetSampleRate(1);
            rollTraj.Configure(0.1, 1, 1, true, true, true);
            heaveTraj.SetSampleRate(1);
            heaveTraj.Configure(0.1, 1, 1, true, true, true);
            yawTraj.SetSampleRate(1);
            yawTraj.Configure(0.25, 1, 1, true, true, true);
        }

        /// <summary>
        /// Nothing in the try can throw, so StartUp always marks the module initialized.
        /// </summary>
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
        /// Index from 0 to 15 into the sixteen-step cycle in UpdateSequence; any other value wraps
        /// back to 0.
        /// </summary>
        int sequenceStep = 0;

        double lastTime = 0;
        double lastYaw = 0;

        /// <summary>
        /// With the threshold at 0, a step finishes only when all four trajectories report exactly
        /// zero velocity.
        /// </summary>
        double velocityThresh = 0;


        private void StepSequence()
        {
            // Checks all four axes, not just the one moving in the current step.
            if (Math.Abs(pitchTraj.GetVelocity()) <= velocityThresh && Math.Abs(rollTraj.GetVelocity()) <= velocityThresh && Math.Abs(heaveTraj.GetVelocity()) <= velocityThresh && Math.Abs(yawTraj.GetVelocity()) <= velocityThresh)
                sequenceStep++;

        }
        private void UpdateSequence()
        {
            // Each group of four cases drives one axis to +target, back to 0, to -target and back
            // to 0. Only that axis is written; the others keep their last values. Targets scale
            // the magnitudes by 0.001 for pitch and roll, 0.0005 for heave and 0.0001 for yaw, so
            // a PitchMagnitude of 100 gives a pitch target of 0.1.
            switch (sequenceStep)
            {
                case 0:
                    info.Pitch = pitchTraj.Update(0.001 * Options.Members.PitchMagnitude);
                    break;
                case 1:
                    info.Pitch = pitchTraj.Update(0);
                    break;
                case 2:
                    info.Pitch = pitchTraj.Update(-0.001 * Options.Members.PitchMagnitude);
                    break;
                case 3:
                    info.Pitch = pitchTraj.Update(0);
                    break;
                case 4:
                    info.Roll = rollTraj.Update(0.001 * Options.Members.RollMagnitude);
                    break;
                case 5:
                    info.Roll = rollTraj.Update(0);
                    break;
                case 6:
                    info.Roll = rollTraj.Update(-0.001 * Options.Members.RollMagnitude);
                    break;
                case 7:
                    info.Roll = rollTraj.Update(0);
                    break;
                case 8:
                    info.PositionZ = heaveTraj.Update(0.0005 * Options.Members.HeaveMagnitude);
                    break;
                case 9:
                    info.PositionZ = heaveTraj.Update(0);
                    break;
                case 10:
                    info.PositionZ = heaveTraj.Update(-0.0005 * Options.Members.HeaveMagnitude);
                    break;
                case 11:
                    info.PositionZ = heaveTraj.Update(0);
                    break;
                case 12:
                    info.Yaw = yawTraj.Update(0.0001 * Options.Members.YawMagnitude);
                    break;
                case 13:
                    info.Yaw = yawTraj.Update(0);
                    break;
                case 14:
                    info.Yaw = yawTraj.Update(-0.0001 * Options.Members.YawMagnitude);
                    break;
                case 15:
                    info.Yaw = yawTraj.Update(0);
                    break;
                // Wrapping returns before StepSequence, so this poll writes no axis and the next
                // poll starts again at step 0.
                default:
                    sequenceStep = 0;
                    return;
            }

            StepSequence();
        }

        /// <summary>
        /// Starts at the enum's default value, so the first Poll resets everything if the
        /// configured mode differs from that default.
        /// </summary>
        Options.ModeATTRACT mLastMode;
        private void UpdateWave()
        {
            // The frequency option is scaled by 0.001 and inverted, so a PitchFrequency of 500
            // passes 1 / 0.5 = 2 to Generate. Pitch passes 100 as the third argument, where roll
            // and heave pass 0.
            if (Options.Members.Pitch)
                info.Pitch = 0.001 * Options.Members.PitchMagnitude * pitchSignal.Generate(SignalGenerator.EffectType.Sine, 1.0 / (0.001 * Options.Members.PitchFrequency), 100, watch.ElapsedMilliseconds);
            else
                info.Pitch = 0;

            if (Options.Members.Roll)
                info.Roll = 0.001 * Options.Members.RollMagnitude * rollSignal.Generate(SignalGenerator.EffectType.Sine, 1.0 / (0.001 * Options.Members.RollFrequency), 0, watch.ElapsedMilliseconds);
            else
                info.Roll = 0;

            if (Options.Members.Heave)
                info.PositionZ = 0.0005 * Options.Members.HeaveMagnitude * vertPosSignal.Generate(SignalGenerator.EffectType.Sine, 1.0 / (0.001 * Options.Members.HeaveFrequency), 0, watch.ElapsedMilliseconds);
            else
                info.PositionZ = 0;

            // The step is taken on every call, even with yaw off, so lastTime stays current and
            // switching continuous yaw on does not add a large first step.
            double delta = watch.ElapsedMilliseconds - lastTime;
            lastTime = watch.ElapsedMilliseconds;

            if (Options.Members.Yaw)
            {
                if (Options.Members.Continuous)
                {
                    // Accumulates angle from elapsed milliseconds and wraps at 2π; a YawFrequency
                    // of 1000 over a 10 ms step adds 1000 × 0.00000005 × 10 = 0.0005 rad. For
                    // non-negative steps, subtracting π maps [0, 2π) to [-π, π).
                    lastYaw = (lastYaw + Options.Members.YawFrequency * 0.00000005 * delta) % (Math.PI * 2);
                    info.Yaw = lastYaw - Math.PI;
                }
                else
                    info.Yaw = yawSignal.Generate(SignalGenerator.EffectType.Sine, 1.0 / (0.025 * Options.Members.YawFrequency), 0, watch.ElapsedMilliseconds) * (0.001 * Options.Members.YawMagnitude);
            }
            else
                info.Yaw = 0;
        }

        public void Poll()
        {
            // Without options there is nothing to drive, so the record is only marked off track.
            if (Options == null)
            {
                info.IsOnTrack = 0;
                return;
            }

            try
            {
                if (Options.IsPlaying)
                {
                    try
                    {
                        // Set first, so an exception swallowed by the inner catch still leaves the
                        // record marked on track.
                        info.IsOnTrack = 1;

                        // A mode change clears the record and the four trajectories, so the new
                        // mode starts from rest.
                        if (mLastMode != Options.Members.Mode)
                        {
                            info.Reset();
                            pitchTraj.Reset();
                            rollTraj.Reset();
                            heaveTraj.Reset();
                            yawTraj.Reset();
                        }

                        // Any other mode leaves the axis values as they are.
                        if (Options.Members.Mode == Options.ModeATTRACT.Wave)
                            UpdateWave();
                        else if (Options.Members.Mode == Options.ModeATTRACT.Sequence)
                            UpdateSequence();

                        // Stored after the update, so the next poll can detect a change.
                        mLastMode = Options.Members.Mode;

                        // Packet time is the number of milliseconds since construction.
                        info.PacketTime = (long)watch.Elapsed.TotalMilliseconds;
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // When not playing, the record is marked off track, but the last axis values
                    // stay in place.
                    info.IsOnTrack = 0;
                }
            }
            catch (Exception)
            {
                info.IsOnTrack = 0;
            }

            return;
        }

        public void ShutDown()
        {
        }

    }
}
