using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PlatformCommon;
using PlatformCommon.Geometry;
using PlatformCommon.Interface;
using PlatformCommon.Profile;
using static PlatformCommon.Profile.ProfileCommon;

namespace Platforms.Base.X01
{
    public abstract partial class PlatformX01 : IPlatform
    {
        #region Fields (Cueing Logic)

        /// <summary>
        /// The geometry that the ramps send out: Encoding from the measured strut lengths, Reference from the
        /// commanded ones.
        /// </summary>
        public enum eFeedbackType
        {
            Encoding = 0,
            Reference = 1,
        }

        /// <summary>
        /// A cue magnitude from the profile that the crash ramp scales: its category, its axis, the profile's
        /// value and the field it is written to.
        /// </summary>
        class RampedScale
        {
            public eCategory Category;
            public eGeometry Axis;
            public double Value;
            public Action<double> Set;

            public RampedScale(eCategory category, eGeometry axis, double value, Action<double> set)
            {
                Category = category;
                Axis = axis;
                Value = value;
                Set = set;
            }
        }

        List<RampedScale> rampedScales = new List<RampedScale>();

        // Pitch, roll and heave share of the geometry envelope, handed between the ramps of one tick.
        double[] geometryScale = { 1.0, 1.0, 1.0 };

        // Share of the envelope an axis keeps while it is held at its limit.
        const double SoftLimitShare = 0.9;

        // Motion off was asked with disable: the platform disables once parked.
        bool motionOffDisable;

        int unsyncCount;

        #endregion Fields (Cueing Logic)

        #region Methods (Logic - Motion)

        bool IsMotionOn
        {
            get { return State.IsState(StateType.Ready) || State.IsState(StateType.Active) || State.IsState(StateType.Sync) || State.IsState(StateType.Stop); }
        }

        public void LogicTOGGLEMOTION(ToggleMotion mode, bool disable)
        {
            string me = "TOGGLEMOTION";

            if (mode == ToggleMotion.ON || (mode == ToggleMotion.TOGGLE && !IsMotionOn))
            {
                if (IsMotionOn)
                {
                    return;
                }

                if (!IsConnected)
                {
                    Log.Add(me + ": Not Connected", LogType.Warning);
                    return;
                }

                Log.Add(me + ": Motion ON", LogType.Info);

                motionOffDisable = false;
                State.SetState(StateType.Ready, false);
            }
            else
            {
                motionOffDisable = disable;

                if (IsMotionOn)
                {
                    LogicDEACTIVATEMOTION(expired: false);
                }
                else if (disable)
                {
                    State.SetState(StateType.Enabled, false);
                }
            }
        }

        /// <summary>
        /// Ends motion: the cue stops and the platform parks (Motion, then Park). An expired timeout also
        /// says so; either way the timeout of this session is used up (NOTACTIVE zeroes it once the cue stops).
        /// </summary>
        public void LogicDEACTIVATEMOTION(bool expired)
        {
            string me = "DEACTIVATEMOTION";

            Log.Add(me + (expired ? ": Motion Timeout Expired" : ": Motion OFF"), LogType.Info);

            if (expired)
            {
                PlayEndSessionNotification();
            }

            State.SetState(StateType.Motion, false);
        }

        public void LogicBUTTON()
        {
            if (Parameter.MotionButton.WasPressed())
            {
                Log.Add("BUTTON: Motion Button Pressed", LogType.Info);

                LogicTOGGLEMOTION(ToggleMotion.TOGGLE, false);
            }
        }

        /// <summary>
        /// The enable transition (MainSequence): servos started and switched on. The state's own logic runs
        /// once it is complete.
        /// </summary>
        public void LogicENABLED()
        {
            string me = "ENABLED";
            State.MainSequence.Increment(me);

            try
            {
                switch (State.MainSequence.Step)
                {
                    case 1:
                        Log.Add(me + ": Servo Startup", LogType.Info);

                        Parameter.Relay1Running = false;

                        Command.SetTorqueLimitNormal();
                        Command.Startup();

                        State.MainSequence.NextMS(Configuration.ServoStartupDelay);
                        break;

                    case 2:
                        Log.Add(me + ": Servos ON", LogType.Info);

                        Servo.SetAllInputMode(ServoMode.Disabled);
                        Servo.SetAllParamSafe(false);
                        Command.UpdateParameters();

                        Command.SetEnabled(true);
                        Servo.SetAllInputEnable(true);

                        State.MainSequence.NextMS(250);
                        break;

                    case 3:
                        Log.Add(me + ": Rotation Brake OFF", LogType.Info);

                        Command.SetBrake(false, ServoType.Rotation);

                        State.MainSequence.Complete();
                        break;
                }

                // Stop is asked on the return to track: motion starts again through Ready, from the centre
                // and a clean cue.
                if (State.MainSequence.IsComplete && State.IsState(StateType.Stop))
                {
                    State.SetState(StateType.Ready, false);
                }
            }
            catch (Exception ex)
            {
                Log.Add(me + ": " + ex.Message, LogType.Error);

                State.MainSequence.Complete();
                State.ResetAutoStates();
                State.SetState(StateType.Standby);
            }
        }

        /// <summary>
        /// The disable transition (MainSequence): the cue stops, motion is aborted, servos go off and the
        /// rotation brake on; the hardware interlock timer starts.
        /// </summary>
        public void LogicDISABLED()
        {
            string me = "DISABLED";
            State.MainSequence.Increment(me);

            try
            {
                switch (State.MainSequence.Step)
                {
                    case 1:
                        Log.Add(me + ": Abort Motion", LogType.Info);

                        StopCueing(true);
                        Command.AbortMotion();

                        State.MainSequence.NextMS(100);
                        break;

                    case 2:
                        Log.Add(me + ": Servos OFF", LogType.Info);

                        Command.SetEnabled(false);
                        Servo.SetAllInputEnable(false);
                        Command.SetBrake(true, ServoType.Rotation);

                        State.MainSequence.NextMS(10);
                        break;

                    case 3:
                        Parameter.Relay1Running = true;

                        State.MainSequence.Complete();
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Add(me + ": " + ex.Message, LogType.Error);

                State.MainSequence.Complete();
            }
        }

        public void LogicPARK()
        {
            string me = "PARK";
            State.StateSequence.Increment(me);

            try
            {
                if (LogicMOVE(me, true))
                {
                    Log.Add(me + ": Park Complete", LogType.Info);

                    Parameter.ParkTimeoutRunning = true;
                    State.StateSequence.Complete();

                    if (motionOffDisable)
                    {
                        motionOffDisable = false;
                        State.SetState(StateType.Enabled, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Add(me + ": " + ex.Message, LogType.Error);

                State.StateSequence.Complete();
                State.ResetAutoStates();
                State.SetState(StateType.Standby);
            }
        }

        public void LogicCENTER()
        {
            string me = "CENTER";
            State.StateSequence.Increment(me);

            try
            {
                if (LogicMOVE(me, false))
                {
                    Log.Add(me + ": Center Complete", LogType.Info);

                    State.StateSequence.Complete();
                }
            }
            catch (Exception ex)
            {
                Log.Add(me + ": " + ex.Message, LogType.Error);

                State.StateSequence.Complete();
                State.ResetAutoStates();
                State.SetState(StateType.Standby);
            }
        }

        /// <summary>
        /// Motion is asked for: the platform goes to the centre, where the cue starts, then Active.
        /// </summary>
        public void LogicREADY()
        {
            string me = "READY";
            State.StateSequence.Increment(me);

            try
            {
                if (LogicMOVE(me, false))
                {
                    State.StateSequence.Complete();
                    State.SetState(StateType.Active, false);
                }
            }
            catch (Exception ex)
            {
                Log.Add(me + ": " + ex.Message, LogType.Error);

                State.StateSequence.Complete();
                State.ResetAutoStates();
                State.SetState(StateType.Standby);
            }
        }

        /// <summary>
        /// The steps of a move home: park (struts down to their safe height) or centre (struts at mid
        /// travel), the turntable to its nearest full turn (to zero on a tether). True once nothing moves.
        /// </summary>
        bool LogicMOVE(string me, bool park)
        {
            switch (State.StateSequence.Step)
            {
                case 1:
                    Log.Add(me + ": Abort Motion", LogType.Info);

                    StopCueing(!State.IsState(StateType.Ready));
                    Command.AbortMotion();

                    State.StateSequence.NextMS(10);
                    break;

                case 2:
                    Log.Add(me + ": Update Servo Parameters", LogType.Info);

                    Servo.SetAllInputMode(ServoMode.Disabled);
                    Servo.SetAllParamSafe(false);
                    Command.UpdateParameters();

                    State.StateSequence.NextMS(10);
                    break;

                case 3:
                    Log.Add(me + ": Begin Motion", LogType.Info);

                    foreach (ServoItem servo in Servo.Items)
                    {
                        if (servo.IsType(ServoType.Linear))
                        {
                            servo.SetLinearAbsoluteInches(park ? servo.Configuration.InchesSafe : servo.Configuration.InchesCenter, platformWatch.Elapsed.TotalSeconds);
                        }
                        else if (!Configuration.HasTether || Parameter.RotationCalibrated)
                        {
                            double turns = Configuration.HasTether ? 0.0 : Math.Round(servo.GetRotationReferenceDegrees() / 360.0);
                            servo.SetRotationAbsoluteDegrees(turns * 360.0, platformWatch.Elapsed.TotalSeconds);
                        }
                    }

                    Command.BeginMotion(-1);
                    Command.UpdateMotion(-1);

                    State.StateSequence.NextMS(500);
                    break;

                case 4:
                    // Step 4 runs again every 10 ms until the move has stopped; a virtual platform is where it was commanded.
                    if (Servo.IsAnyMoving() && !Galil.Virtual)
                    {
                        State.StateSequence.Retry(-1);
                        State.StateSequence.NextMS(10);
                    }
                    else
                    {
                        return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Motion: the cue starts from a clean state at the neutral pose (the centre) and contours the
        /// servos; while it runs, the session timeout is kept and lost sync sends the platform to Sync.
        /// </summary>
        public void LogicACTIVE()
        {
            string me = "ACTIVE";
            State.StateSequence.Increment(me);

            try
            {
                switch (State.StateSequence.Step)
                {
                    case 1:
                        Log.Add(me + ": Reset Cueing", LogType.Info);

                        lock (Cueing.InfoLock)
                        {
                            ResetCueing();

                            // The geometry starts again from rest at the neutral pose, where Ready left the
                            // struts, and the turntable from where it stands.
                            Cueing.SetGeometrySampleRate(Configuration.Period_ms, true);
                            Cueing.IsAccelRamping = true;
                            Cueing.AccelRampDelta = 0.0;
                            Cueing.WasRunning = false;
                            Cueing.WasOnTrack = ModuleManager.Telemetry != null && ModuleManager.Telemetry.Info.IsOnTrack != 0;
                            UpdateRotationWashoutOffset(true);
                            Cueing.RotationGeometryYawDegrees = 0.0;
                            Cueing.RotationGeometryOffset = Cueing.RotationGeometryFinal = Cueing.RotationGeometryReference;
                            Cueing.RotationSpeedAvailable = mRotationSpeed;
                        }

                        Servo.SetAllInputMode(ServoMode.Disabled);
                        foreach (ServoItem servo in Servo.Items)
                        {
                            servo.SetParamRatio(1.0, true);
                        }
                        Command.UpdateParameters();

                        State.StateSequence.NextMS(10);
                        break;

                    case 2:
                        Log.Add(me + ": Begin Contour Motion", LogType.Info);

                        Command.BeginMotion(-1);

                        lock (Cueing.InfoLock)
                        {
                            Cueing.RequestPause = false;
                            Cueing.IsPaused = false;
                            Cueing.EffectsPlaying = true;
                            Cueing.Contouring = true;
                            Cueing.IsRunning = true;
                        }

                        if (currentSession == null)
                        {
                            StartActiveStatistics();
                        }

                        unsyncCount = 0;
                        StartCueingThread();

                        State.StateSequence.Complete();
                        break;
                }

                if (State.StateSequence.IsComplete)
                {
                    // A timeout set while already in motion starts here.
                    if (Parameter.MotionTimeoutMinutes > 0 && !Parameter.MotionTimeoutRunning)
                    {
                        Parameter.MotionTimeoutRunning = true;
                    }

                    unsyncCount = Servo.IsAnyUnsynced() ? unsyncCount + 1 : 0;

                    if (Configuration.AutoResync && unsyncCount > Configuration.AutoResyncMissedCount)
                    {
                        Log.Add(me + ": Servos Out of Sync (" + string.Join(",", Servo.GetAllUnsyncedNames()) + ")", LogType.Warning);

                        State.SetState(StateType.Sync, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Add(me + ": " + ex.Message, LogType.Error);

                State.StateSequence.Complete();
                State.ResetAutoStates();
                State.SetState(StateType.Standby);
            }
        }

        /// <summary>
        /// Motion is ending (state Motion): the cue stops, the servos stop, then the platform parks.
        /// </summary>
        public void LogicNOTACTIVE()
        {
            string me = "NOTACTIVE";
            State.StateSequence.Increment(me);

            try
            {
                switch (State.StateSequence.Step)
                {
                    case 1:
                        Log.Add(me + ": Stop Cueing", LogType.Info);

                        StopCueing(true);
                        Command.AbortMotion();
                        // Zeroed here, after the expiry's log line has read it.
                        Parameter.MotionTimeoutMinutes = 0;

                        State.StateSequence.NextMS(250);
                        break;

                    case 2:
                        State.StateSequence.Complete();
                        State.SetState(StateType.Park, false);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Add(me + ": " + ex.Message, LogType.Error);

                State.StateSequence.Complete();
                State.ResetAutoStates();
                State.SetState(StateType.Standby);
            }
        }

        /// <summary>
        /// The servos lost sync with the cue: it stops, the event is counted, and motion starts again
        /// through Ready within the same session.
        /// </summary>
        public void LogicSYNC()
        {
            string me = "SYNC";
            State.StateSequence.Increment(me);

            try
            {
                switch (State.StateSequence.Step)
                {
                    case 1:
                        Log.Add(me + ": Resync", LogType.Info);

                        UpdateActiveStatisticsSyncEvent();
                        StopCueing(false);
                        Command.AbortMotion();

                        State.StateSequence.NextMS(250);
                        break;

                    case 2:
                        State.StateSequence.Complete();
                        State.SetState(StateType.Ready, false);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Add(me + ": " + ex.Message, LogType.Error);

                State.StateSequence.Complete();
                State.ResetAutoStates();
                State.SetState(StateType.Standby);
            }
        }

        /// <summary>
        /// Stops the cue between two ticks; with endSession the session's statistics end too.
        /// </summary>
        void StopCueing(bool endSession)
        {
            lock (Cueing.InfoLock)
            {
                Cueing.IsRunning = false;
                Cueing.Contouring = false;
                Cueing.EffectsPlaying = false;
            }

            if (endSession)
            {
                Parameter.MotionTimeoutRunning = false;

                if (currentSession != null)
                {
                    StopAndDisplayActiveStatistics();
                    currentSession = null;
                }
            }
        }

        /// <summary>
        /// The cueing thread (Configuration.UseCueingThread) ticks the cue once a period while it runs.
        /// </summary>
        void StartCueingThread()
        {
            if (!Configuration.UseCueingThread || (CueingThread != null && CueingThread.IsAlive))
            {
                return;
            }

            CueingRunning = true;
            CueingThread = new Thread(() =>
            {
                var watch = new Stopwatch();
                while (CueingRunning)
                {
                    watch.Restart();
                    if (Cueing.IsRunning && !Cueing.IsPaused)
                    {
                        TickCueing();
                    }
                    // At least 1 ms outside Cueing.InfoLock, which TickCueing holds and the poll loop waits for.
                    Thread.Sleep(Math.Max(1, (int)(Configuration.Period_ms - watch.Elapsed.TotalMilliseconds)));
                }
            }) { IsBackground = true, Name = "Cueing", Priority = PollPriority };
            CueingThread.Start();
        }

        #endregion Methods (Logic - Motion)

        #region Methods (Cueing)

        /// <summary>
        /// Takes this tick's telemetry from the picked module. A tick that VerifyTelemetryData rejects
        /// (module change, off track, respawn, crash) gives a neutral cue that keeps the heading and gear, so
        /// the turntable and the shift effect take no step. Then the ramps advance.
        /// </summary>
        public void VerifyCueing()
        {
            IModule module = ModuleManager.Telemetry;

            if (module == null || module.Info == null)
            {
                return;
            }

            if (TelemetryInfoLast == null)
            {
                TelemetryInfoLast = new TelemetryInfo(module.Info);
            }

            if (VerifyTelemetryData())
            {
                Cueing.Telemetry = new TelemetryInfo(TelemetryInfoLast);
            }
            else
            {
                Cueing.Telemetry = new TelemetryInfo(TelemetryInfoLast.Key) { Yaw = Cueing.Telemetry.Yaw, Gear = Cueing.Telemetry.Gear };
            }

            Cueing.WasRunning = Cueing.IsRunning;

            CueingRamp();
        }

        /// <summary>
        /// The cue starts again from the next telemetry: the filters clear and the cue magnitudes ramp back
        /// in from zero (crash ramp, over the profile's accel ramp time). The geometry keeps its place.
        /// </summary>
        public void ResetCueing()
        {
            lock (Cueing.InfoLock)
            {
                Cueing.ResetFilters();

                Cueing.IsCrashing = true;
                Cueing.CrashDelta = 0.0;

                UpdateRampParamsDelta(eGeometry.All, eCategory.All, Cueing.CrashDelta);
            }
        }

        /// <summary>
        /// The largest jumps between two telemetry samples: position (m), orientation (radians) and
        /// acceleration (g). Without a last sample there is no jump.
        /// </summary>
        public void UpdateDeltas(TelemetryInfo last, TelemetryInfo current)
        {
            if (last == null || current == null)
            {
                HighestPositionDelta = HighestOrientationDelta = HighestAccelDelta = 0.0;
                return;
            }

            HighestPositionDelta = Math.Max(Math.Abs(current.PositionX - last.PositionX), Math.Max(Math.Abs(current.PositionY - last.PositionY), Math.Abs(current.PositionZ - last.PositionZ)));

            HighestOrientationDelta = Math.Max(Math.Abs(TelemetryUtilities.SubtractRadian(current.Pitch, last.Pitch)),
                Math.Max(Math.Abs(TelemetryUtilities.SubtractRadian(current.Roll, last.Roll)), Math.Abs(TelemetryUtilities.SubtractRadian(current.Yaw, last.Yaw))));

            HighestAccelDelta = Math.Max(Math.Abs(current.Longitudinal - last.Longitudinal), Math.Max(Math.Abs(current.Lateral - last.Lateral), Math.Abs(current.Vertical - last.Vertical)));
        }

        /// <summary>
        /// Scales the profile's cue magnitudes of these axes and categories by delta (0..1).
        /// </summary>
        public void UpdateRampParamsDelta(eGeometry geometry, eCategory category, double delta)
        {
            foreach (RampedScale scale in rampedScales)
            {
                if ((geometry.HasFlag(eGeometry.All) || geometry.HasFlag(scale.Axis)) &&
                    (category.HasFlag(eCategory.All) || category.HasFlag(scale.Category)))
                {
                    scale.Set(scale.Value * delta);
                }
            }
        }

        /// <summary>
        /// The pitch, roll and heave share of the geometry envelope. categorySet puts the axis's share to
        /// delta, otherwise delta scales the share set before (so ramps stack within a tick);
        /// categoryUpdateExtents hands the share to the geometry's limits; categoryClear then starts the
        /// share again at 1 for the next tick.
        /// </summary>
        public void UpdateGeometryParamsDelta(eGeometry geometry, double delta, bool categorySet, bool categoryClear, bool categoryUpdateExtents)
        {
            eGeometry[] axes = { eGeometry.Pitch, eGeometry.Roll, eGeometry.Heave };

            for (int i = 0; i < axes.Length; i++)
            {
                if (!geometry.HasFlag(eGeometry.All) && !geometry.HasFlag(axes[i]))
                {
                    continue;
                }

                geometryScale[i] = categorySet ? delta : geometryScale[i] * delta;

                if (categoryUpdateExtents)
                {
                    if (i == 0)
                        Geometry.PitchExtent = geometryScale[i];
                    else if (i == 1)
                        Geometry.RollExtent = geometryScale[i];
                    else
                        Geometry.HeaveExtent = geometryScale[i];
                }

                if (categoryClear)
                {
                    geometryScale[i] = 1.0;
                }
            }
        }

        /// <summary>
        /// Soft limits: an axis that the geometry holds at its limit draws its envelope in a little (through
        /// the limit ramps), so the struts back off their end stops; it opens again once the cue backs off.
        /// </summary>
        public void UpdateSoftLimits(GeometryInfo geometry)
        {
            Cueing.PitchLimitRampDeltaTarget = Cueing.IsPitchLimited ? SoftLimitShare : 1.0;
            Cueing.RollLimitRampDeltaTarget = Cueing.IsRollLimited ? SoftLimitShare : 1.0;
            Cueing.HeaveLimitRampDeltaTarget = Cueing.IsHeaveLimited ? SoftLimitShare : 1.0;
        }

        /// <summary>
        /// 1 at the neutral pose, falling to 0 as the pose reaches the limit of its farthest axis.
        /// </summary>
        public double GetLinearSpeedRatio(double pitchDegrees, double rollDegrees, double heaveInches)
        {
            GeometryConfiguration limits = Geometry.Configuration;

            double pitch = LimitShare(pitchDegrees, limits.PitchMinDegrees, limits.PitchMaxDegrees);
            double roll = LimitShare(rollDegrees, limits.RollMinDegrees, limits.RollMaxDegrees);
            double heave = LimitShare(heaveInches, limits.HeaveMinInches, limits.HeaveMaxInches);

            return 1.0 - Math.Max(pitch, Math.Max(roll, heave));
        }

        static double LimitShare(double value, double min, double max)
        {
            double range = Math.Max(Math.Abs(min), Math.Abs(max));
            return range > 0 ? Math.Min(1.0, Math.Abs(value) / range) : 0.0;
        }

        /// <summary>
        /// The rotation washout's offset: reset puts it to zero; otherwise the turntable is passing its
        /// centre switch, so its angle there is a full turn, and the offset takes up what the measured angle
        /// has drifted from it.
        /// </summary>
        public void UpdateRotationWashoutOffset(bool reset)
        {
            if (reset)
            {
                Cueing.RotationGeometryWashoutOffset = 0.0;
            }
            else
            {
                Cueing.RotationGeometryWashoutOffset -= TelemetryUtilities.SubtractDegree(Cueing.RotationGeometryEncoder, 0.0);
            }
        }

        double P(Profile_01 key)
        {
            return Profile.GetValue(key, false);
        }

        /// <summary>
        /// Takes the cueing fields from the profile (the alt profile while Profile.UseAltProfile), and sets
        /// the filters and trajectories that follow from them and from the geometry.
        /// </summary>
        public void UpdateCueingProfile()
        {
            if (Profile == null || Cueing == null || Geometry == null)
            {
                return;
            }

            lock (Cueing.InfoLock)
            {
                // Model
                mPitchAngleLimit = P(Profile_01.PitchAngleLimit);
                mRollAngleLimit = P(Profile_01.RollAngleLimit);
                mPitchAngleRateLimiter = P(Profile_01.PitchAngleRateLimiter);
                mRollAngleRateLimiter = P(Profile_01.RollAngleRateLimiter);
                mYawAngleRateLimiter = P(Profile_01.YawAngleRateLimiter);
                mSuspensionAngleEnabled = P(Profile_01.SuspensionAngleEnabled) != 0;
                mSuspensionHeaveEnabled = P(Profile_01.SuspensionHeaveEnabled) != 0;

                // Transitions
                mLinearSpeed = P(Profile_01.LinearSpeed);
                mRotationSpeed = P(Profile_01.RotationSpeed);
                mLinearAccel = P(Profile_01.LinearAccel);
                mLinearDecel = P(Profile_01.LinearDecel);
                mRotationAccel = P(Profile_01.RotationAccel);
                mRotationDecel = P(Profile_01.RotationDecel);

                // Fade Acceleration (a fade speed of 0 leaves the cue unfaded)
                mFadeAccelVelocityEnabled = P(Profile_01.FadeAccelVelocityEnabled) != 0;
                mFadeAccelVelocity = mFadeAccelVelocityEnabled ? P(Profile_01.FadeAccelVelocity) : 0.0;

                // Vertical Position and Rate
                mHeaveVerticalPositionRateLimiter = P(Profile_01.HeaveVerticalPositionRateLimiter);
                mHeaveVerticalRateWashout = P(Profile_01.HeaveVerticalRateWashout);

                // Longitudinal Lateral Magnitudes
                mPitchLongitudinalLinear = P(Profile_01.PitchLongitudinalLinear);
                mPitchLongitudinalLinearCutoff = P(Profile_01.PitchLongitudinalLinearCutoff);
                mPitchLongitudinalBias = P(Profile_01.PitchLongitudinalBias);
                mPitchLongitudinalAccelRateLimiter = P(Profile_01.PitchLongitudinalAccelRateLimiter);
                mPitchLongitudinalDecelRateLimiter = P(Profile_01.PitchLongitudinalDecelRateLimiter);
                mRollLateralLinear = P(Profile_01.RollLateralLinear);
                mRollLateralLinearCutoff = P(Profile_01.RollLateralLinearCutoff);
                mRollLateralRateLimiter = P(Profile_01.RollLateralRateLimiter);
                mSurgeLongitudinalLinear = P(Profile_01.SurgeLongitudinalLinear);
                mSurgeLongitudinalLinearCutoff = P(Profile_01.SurgeLongitudinalLinearCutoff);
                mSurgeLongitudinalBias = P(Profile_01.SurgeLongitudinalBias);
                mSurgeLongitudinalAccelRateLimiter = P(Profile_01.SurgeLongitudinalAccelRateLimiter);
                mSurgeLongitudinalDecelRateLimiter = P(Profile_01.SurgeLongitudinalDecelRateLimiter);
                mSwayLateralLinear = P(Profile_01.SwayLateralLinear);
                mSwayLateralLinearCutoff = P(Profile_01.SwayLateralLinearCutoff);
                mSwayLateralRateLimiter = P(Profile_01.SwayLateralRateLimiter);

                // Vertical Magnitudes
                mHeaveVerticalLinear = P(Profile_01.HeaveVerticalLinear);
                mHeaveVerticalBias = P(Profile_01.HeaveVerticalBias);
                mHeaveVerticalFallBoost = P(Profile_01.HeaveVerticalFallBoost);
                mHeaveVerticalLinearCutoff = P(Profile_01.HeaveVerticalLinearCutoff);
                mHeaveVerticalRateLimiter = P(Profile_01.HeaveVerticalRateLimiter);

                // Effects
                mEngineInMin = P(Profile_01.EngineInMin);
                mEngineInMax = P(Profile_01.EngineInMax);
                mEngineOutMin = P(Profile_01.EngineOutMin);
                mEngineOutMax = P(Profile_01.EngineOutMax);
                mEngineMagnitude = P(Profile_01.EngineMagnitude);
                mRoadMagnitude = P(Profile_01.RoadMagnitude);
                mRoadInSpeedMin = P(Profile_01.RoadInSpeedMin);
                mRoadInSpeedMax = P(Profile_01.RoadInSpeedMax);
                mShiftFrequency = P(Profile_01.ShiftFrequency);
                mShiftFadeTime = P(Profile_01.ShiftFadeTime);
                mShiftMagnitude = P(Profile_01.ShiftMagnitude);
                mSlipRollFrequency = P(Profile_01.SlipRollFrequency);
                mSlipRollStart = P(Profile_01.SlipRollStart);
                mSlipRollMagnitude = P(Profile_01.SlipRollMagnitude);
                mABSPitchFrequency = P(Profile_01.ABSPitchFrequency);
                mABSPitchMagnitude = P(Profile_01.ABSPitchMagnitude);

                // Overall
                mPitchCOR = P(Profile_01.PitchCOR);
                mRollCOR = P(Profile_01.RollCOR);
                mPitchOffset = P(Profile_01.PitchOffset);
                mRollOffset = P(Profile_01.RollOffset);
                mHeaveOffset = P(Profile_01.HeaveOffset);
                mSurgeOffset = P(Profile_01.SurgeOffset);
                mSwayOffset = P(Profile_01.SwayOffset);
                mAccelThreshEnabled = P(Profile_01.AccelThreshEnabled) != 0;
                mPositionThresh = P(Profile_01.PositionThresh);
                mOrientationThreshEnabled = P(Profile_01.OrientationThreshEnabled) != 0;
                mOrientationThresh = P(Profile_01.OrientationThresh);
                mAccelThresh = P(Profile_01.AccelThresh);
                mAccelRampTime = P(Profile_01.AccelRampTime);
                mPitchVelocity = P(Profile_01.PitchVelocity);
                mRollVelocity = P(Profile_01.RollVelocity);
                mHeaveVelocity = P(Profile_01.HeaveVelocity);
                mSurgeVelocity = P(Profile_01.SurgeVelocity);
                mSwayVelocity = P(Profile_01.SwayVelocity);
                mYawVelocity = P(Profile_01.YawVelocity);
                mThermalProtection = P(Profile_01.ThermalProtection) != 0;
                mYawLimit = P(Profile_01.YawLimit);

                // The magnitudes, through the crash ramp (at its present share)
                rampedScales = new List<RampedScale>
                {
                    new RampedScale(eCategory.Angle, eGeometry.Pitch, P(Profile_01.PitchAngleScale), v => mPitchAngleScale = v),
                    new RampedScale(eCategory.Angle, eGeometry.Roll, P(Profile_01.RollAngleScale), v => mRollAngleScale = v),
                    new RampedScale(eCategory.Angle, eGeometry.Yaw, P(Profile_01.YawAngleScale), v => mYawAngleScale = v),
                    new RampedScale(eCategory.Angle, eGeometry.Pitch, P(Profile_01.PitchRateScale), v => mPitchRateScale = v),
                    new RampedScale(eCategory.Angle, eGeometry.Roll, P(Profile_01.RollRateScale), v => mRollRateScale = v),
                    new RampedScale(eCategory.Angle, eGeometry.Yaw, P(Profile_01.YawRateScale), v => mYawRateScale = v),
                    new RampedScale(eCategory.GForce, eGeometry.Pitch, P(Profile_01.PitchLongitudinalScale), v => mPitchLongitudinalScale = v),
                    new RampedScale(eCategory.GForce, eGeometry.Roll, P(Profile_01.RollLateralScale), v => mRollLateralScale = v),
                    new RampedScale(eCategory.GForce, eGeometry.Heave, P(Profile_01.HeaveVerticalScale), v => mHeaveVerticalScale = v),
                    new RampedScale(eCategory.GForce, eGeometry.Surge, P(Profile_01.SurgeLongitudinalScale), v => mSurgeLongitudinalScale = v),
                    new RampedScale(eCategory.GForce, eGeometry.Sway, P(Profile_01.SwayLateralScale), v => mSwayLateralScale = v),
                    new RampedScale(eCategory.Suspension, eGeometry.Pitch, P(Profile_01.SuspensionPitchAngleScale), v => mSuspensionPitchAngleScale = v),
                    new RampedScale(eCategory.Suspension, eGeometry.Roll, P(Profile_01.SuspensionRollAngleScale), v => mSuspensionRollAngleScale = v),
                    new RampedScale(eCategory.Suspension, eGeometry.Heave, P(Profile_01.SuspensionVerticalScale), v => mSuspensionVerticalScale = v),
                    new RampedScale(eCategory.Altitude, eGeometry.Heave, P(Profile_01.HeaveVerticalPositionScale), v => mHeaveVerticalPositionScale = v),
                    new RampedScale(eCategory.Altitude, eGeometry.Heave, P(Profile_01.HeaveVerticalRateScale), v => mHeaveVerticalRateScale = v),
                };
                UpdateRampParamsDelta(eGeometry.All, eCategory.All, Cueing.IsCrashing ? Cueing.CrashDelta : 1.0);

                // Strut inches per unit of each axis, from the geometry
                Cueing.PitchInchPerDegree = Geometry.GetStrutTravel(new GeometryInfo { PitchDegrees = 1.0 });
                Cueing.RollInchPerDegree = Geometry.GetStrutTravel(new GeometryInfo { RollDegrees = 1.0 });
                Cueing.HeaveInchPerInch = Geometry.GetStrutTravel(new GeometryInfo { HeaveInches = 1.0 });

                // The geometry's trajectories and limit tests move no faster than the struts (or the axis's
                // own velocity), the turntable no faster than the rotation speed.
                Cueing.GeometryPitchTrajectory.Configure(Math.Min(mPitchVelocity, mLinearSpeed / Cueing.PitchInchPerDegree), mLinearAccel / Cueing.PitchInchPerDegree, mLinearDecel / Cueing.PitchInchPerDegree, true, false, false);
                Cueing.GeometryRollTrajectory.Configure(Math.Min(mRollVelocity, mLinearSpeed / Cueing.RollInchPerDegree), mLinearAccel / Cueing.RollInchPerDegree, mLinearDecel / Cueing.RollInchPerDegree, false, true, false);
                Cueing.GeometryHeaveTrajectory.Configure(Math.Min(mHeaveVelocity, mLinearSpeed / Cueing.HeaveInchPerInch), mLinearAccel / Cueing.HeaveInchPerInch, mLinearDecel / Cueing.HeaveInchPerInch, false, false, true);
                Cueing.GeometrySurgeTrajectory.Configure(Math.Min(mSurgeVelocity, mLinearSpeed), mLinearAccel, mLinearDecel, false, false, false);
                Cueing.GeometrySwayTrajectory.Configure(Math.Min(mSwayVelocity, mLinearSpeed), mLinearAccel, mLinearDecel, false, false, false);
                Cueing.GeometryYawTrajectory.Configure(Math.Min(mYawVelocity, mRotationSpeed), mRotationAccel, mRotationDecel, false, false, false);
                Cueing.GeometryRotationWashoutOffsetTrajectory.Configure(mRotationSpeed, mRotationAccel, mRotationDecel, false, false, false);
                Cueing.GeometryPitchRateLimitTest.Configure(mLinearSpeed / Cueing.PitchInchPerDegree);
                Cueing.GeometryRollRateLimitTest.Configure(mLinearSpeed / Cueing.RollInchPerDegree);
                Cueing.GeometryHeaveRateLimitTest.Configure(mLinearSpeed / Cueing.HeaveInchPerInch);

                Cueing.VerticalRateWashout.SetTimeConstant(mHeaveVerticalRateWashout);
                Cueing.ThermalProtection = mThermalProtection;
            }
        }

        #endregion Methods (Cueing)
    }
}
