/*
 * Runs the platform's per-cycle polling and its one-time setup. VerifyTelemetryData gates motion
 * on the incoming telemetry, and CueingRamp advances the crash, acceleration and per-axis limit
 * ramps. PollServo reads the motion controller into each servo and fills the strut and rotation
 * values. PollGeometry then turns those values into a pose and relays it, and PollRotation watches
 * the rotation center input. SetupObjects builds all managers in a fixed order, since later steps
 * read earlier ones: settings feed configuration, servo bases feed geometry. SetupStatus must run
 * before any other setup because every step writes to Log.
 */
using System;
using System.Linq;
using System.Speech.Synthesis;
using System.Windows.Forms;
using System.Windows.Media.Media3D;
using Microsoft.Win32;
using PlatformCommon;
using PlatformCommon.Geometry;

namespace Platforms.Base.X01
{
    using PlatformCommon.Interface;

    public abstract partial class PlatformX01 : IPlatform
    {
        #region Methods

        // Top-level methods

        public bool VerifyTelemetryData()
        {
            // Compares the previous snapshot with the live telemetry to refresh the highest-delta
            // values, so it must run before TelemetryInfoLast is replaced below.
            UpdateDeltas(TelemetryInfoLast, ModuleManager.Telemetry.Info);

            // Computed before the snapshot is replaced; afterwards both keys would match and a
            // module change could never be seen.
            bool moduleChanged = TelemetryInfoLast.Key != ModuleManager.Telemetry.Info.Key;

            // Stores a new TelemetryInfo built from the live info rather than the live object
            // itself, so the next call has a separate previous sample to compare against.
            TelemetryInfoLast = new TelemetryInfo(ModuleManager.Telemetry.Info);

            Cueing.IsOnTrack = ModuleManager.Telemetry.Info.IsOnTrack != 0;

            if (Cueing.IsOnTrack)
                Cueing.WasOnTrackOnce = true;

            // The deltas and thresholds are taken into locals once, so every check below and its
            // log text use the same values.
            double positionDelta = HighestPositionDelta;

            // The orientation delta arrives in radians and is turned into degrees, so
            // mOrientationThresh is compared in degrees.
            double orientationDelta = TelemetryUtilities.RadToDeg(HighestOrientationDelta);

            double accelDelta = HighestAccelDelta;

            double positionThresh = mPositionThresh;

            double orientationThresh = mOrientationThresh;

            double accelThresh = mAccelThresh;

            // PRE-CHECK: On-Track Handling (When being in the pits, there is no need to lock off any of the telemetry data as it would cause a variety of warning pop-ups)

            //  - Check to see if vehicle switches from Not On Track to On Track

            if (moduleChanged)
            {
                // A module change always returns false, but cueing is only reset if it was
                // running.
                if (Cueing.WasRunning)
                {
                    Log.Add("On-Track Event (Module Changed)", LogType.Warning);

                    ResetCueing();
                }

                return false;
            }
            else if (Cueing.IsOnTrack == false)
            {
                // Logs and resets once on the transition off track; later off-track calls just
                // return false until the vehicle is back on track.
                if (Cueing.WasOnTrack)
                {
                    Log.Add("Off-Track Event (IsOnTrack Flag)", LogType.Warning);

                    Cueing.WasOnTrack = false;

                    if (Cueing.WasRunning)
                    {
                        ResetCueing();
                    }
                }

                return false;
            }
            else if (Cueing.WasOnTrack == false)
            {
                // This branch runs only on the first on-track call after being off track. It does
                // not return, so the threshold checks below still run in that same call.
                Log.Add("On-Track Event (IsOnTrack Flag)", LogType.Warning);

                Cueing.WasOnTrack = true;

                // Set Stop State (Safe) to Request Revert

                State.SetState(StateType.Stop, false);
            }



            // WARNING: Position Respawn

            if (positionDelta > positionThresh && positionThresh > 0 && mOrientationThreshEnabled)
            {
                // The check is exclusive with the two below it: the first exceeded threshold wins.
                // A threshold of 0 or less disables its check. For example, a delta of 12.34
                // against a threshold of 10 logs "Delta 12.3 greater than Threshold 10.0".
                if (Cueing.WasOnTrack && Cueing.WasRunning)
                {
                    Log.Add("Position Respawn Event (Delta " + positionDelta.ToString("0.0") + " greater than Threshold " + positionThresh.ToString("0.0") + ")", LogType.Warning);

                    // Respawn statistics are counted only when a reset actually happens. A
                    // threshold breach while cueing is idle just returns false.
                    UpdateActiveStatisticsRespawnEvent();

                    ResetCueing();
                }

                return false;
            }

            // WARNING: Orientation Respawn

            else if (orientationDelta > orientationThresh && orientationThresh > 0 && mOrientationThreshEnabled)
            {
                if (Cueing.WasOnTrack && Cueing.WasRunning)
                {
                    Log.Add("Orientation Respawn Event (Delta " + orientationDelta.ToString("0.0") + " greater than Threshold " + orientationThresh.ToString("0.0") + ")", LogType.Warning);

                    UpdateActiveStatisticsRespawnEvent();

                    ResetCueing();
                }

                return false;
            }

            // WARNING: Accel Based Crash

            else if (accelDelta > accelThresh && accelThresh > 0 && mAccelThreshEnabled)
            {
                // Reached only when neither the position check nor the orientation check fired, so
                // a jump that trips several checks is logged once, under the first.
                if (Cueing.WasOnTrack && Cueing.WasRunning)
                {
                    Log.Add("G-Force Crash Event (Delta " + accelDelta.ToString("0.0") + " greater than Threshold " + accelThresh.ToString("0.0") + ")", LogType.Warning);

                    UpdateActiveStatisticsCrashEvent();

                    ResetCueing();
                }

                return false;
            }
            else
            {
                // True only when the module is unchanged, the vehicle is on track and no enabled
                // threshold was exceeded.
                return true;
            }
        }

        /// <summary>
        /// Advances every active ramp by one step, so the step size depends on how often it is
        /// called. The crash ramp applies to all geometry axes and categories. The acceleration
        /// ramp and the per-axis limit trajectories drive the geometry parameter deltas.
        /// </summary>
        public void CueingRamp()
        {
            // Set the Ramp Value based on the Crash Status, and Frequency of Execution
            if (Cueing.IsCrashing)
            {
                // Each call adds the reciprocal of the value PeriodToSeconds returns for the ramp
                // time. If that value is 50, the step is 0.02 and the ramp reaches 1 after 50
                // calls.
                Cueing.CrashDelta += 1.00 / Cueing.PeriodToSeconds(mAccelRampTime);

                if (Cueing.CrashDelta > 1.00)
                {
                    // Clamped to exactly 1 and the flag cleared, so later calls leave the crash
                    // ramp alone until IsCrashing is set again.
                    Cueing.CrashDelta = 1.00;
                    Cueing.IsCrashing = false;
                }

                UpdateRampParamsDelta(eGeometry.All, eCategory.All, Cueing.CrashDelta);
            }

            // Set the Ramp Value based on the Acceleration Status, and Frequency of Execution
            if (Cueing.IsAccelRamping)
            {
                // Works like the crash ramp, but the ramp time is read from settings on every
                // call, so a settings change takes effect on the next step.
                Cueing.AccelRampDelta += 1.00 / Cueing.PeriodToSeconds(Settings.GetDouble(SettingsX01.TimeoutAccelRamp));

                if (Cueing.AccelRampDelta > 1.00)
                {
                    Cueing.AccelRampDelta = 1.00;
                    Cueing.IsAccelRamping = false;
                }

                // The linear ramp value is shaped by the non-linear filter, and the shaped value
                // is applied to all axes with set, clear and extent updates in one call.
                Cueing.AccelRampDeltaNonLinear = Filter.NonLinearFilter(Cueing.AccelRampDelta, -40, -40, 0);


                UpdateGeometryParamsDelta(eGeometry.All, Cueing.AccelRampDeltaNonLinear, categorySet: true, categoryClear: true, categoryUpdateExtents: true);
            }
            else
            {
                // While no acceleration ramp is running, pitch, roll and heave follow the lower of
                // the acceleration and thermal ramps. Extents are not updated here; the per-axis
                // limit calls below each update their own axis.
                UpdateGeometryParamsDelta(eGeometry.Pitch | eGeometry.Roll | eGeometry.Heave, Math.Min(Cueing.AccelRampDelta, Cueing.ThermalRampDelta), categorySet: true, categoryClear: false, categoryUpdateExtents: false);

                // Handle the Pitch Limit Ramp
                Cueing.PitchLimitRampTrajectory.Configure(Configuration.PitchLimiterVelocity, Configuration.PitchLimiterAccel, Configuration.PitchLimiterAccel, usePosition: true, useVelocity: true, useAcceleration: true);
                // The trajectory is reconfigured every call from Configuration, so limiter
                // velocity and acceleration changes apply at once. Update moves the output toward
                // the target rather than jumping to it.
                Cueing.PitchLimitRampDelta = Cueing.PitchLimitRampTrajectory.Update(Cueing.PitchLimitRampDeltaTarget);
                UpdateGeometryParamsDelta(eGeometry.Pitch, Cueing.PitchLimitRampDelta, categorySet: false, categoryClear: true, categoryUpdateExtents: true);

                // Handle the Roll Limit Ramp
                Cueing.RollLimitRampTrajectory.Configure(Configuration.RollLimiterVelocity, Configuration.RollLimiterAccel, Configuration.RollLimiterAccel, usePosition: true, useVelocity: true, useAcceleration: true);
                // Same pattern as pitch, using the roll limiter settings and target.
                Cueing.RollLimitRampDelta = Cueing.RollLimitRampTrajectory.Update(Cueing.RollLimitRampDeltaTarget);
                UpdateGeometryParamsDelta(eGeometry.Roll, Cueing.RollLimitRampDelta, categorySet: false, categoryClear: true, categoryUpdateExtents: true);

                // Handle the Heave Limit Ramp
                Cueing.HeaveLimitRampTrajectory.Configure(Configuration.HeaveLimiterVelocity, Configuration.HeaveLimiterAccel, Configuration.HeaveLimiterAccel, usePosition: true, useVelocity: true, useAcceleration: true);
                // Same pattern as pitch, using the heave limiter settings and target.
                Cueing.HeaveLimitRampDelta = Cueing.HeaveLimitRampTrajectory.Update(Cueing.HeaveLimitRampDeltaTarget);
                UpdateGeometryParamsDelta(eGeometry.Heave, Cueing.HeaveLimitRampDelta, categorySet: false, categoryClear: true, categoryUpdateExtents: true);
            }


        }

        /// <summary>
        /// Turns the strut lengths and rotation angle filled by PollServo into a pose through
        /// forward kinematics. It therefore needs PollServo to run first for current data. Any
        /// exception is swallowed, so one bad cycle does not stop polling.
        /// </summary>
        public void PollGeometry()
        {
            try
            {
                // Nothing is computed or relayed while the controller is disconnected.
                if (IsConnected)
                {
                    // Local Representation
                    Cueing.Info.PitchGeometryEncoder = Cueing.ForwardGeometryEncoder.PitchDegrees;
                    // These copies read the encoder pose computed by the previous call, before it
                    // is recomputed below, so Info lags the relayed pose by one poll.
                    Cueing.Info.RollGeometryEncoder = Cueing.ForwardGeometryEncoder.RollDegrees;
                    Cueing.Info.SurgeGeometryEncoder = Cueing.ForwardGeometryEncoder.SurgeInches;
                    Cueing.Info.SwayGeometryEncoder = Cueing.ForwardGeometryEncoder.SwayInches;
                    Cueing.Info.HeaveGeometryEncoder = Cueing.ForwardGeometryEncoder.HeaveInches;


                    // Send Selected Option
                    if (Settings.GetInt(SettingsX01.GeometryOutputType) == (int)eFeedbackType.Encoding)
                    {
                        // Encoding mode uses the measured strut lengths. Any other output type
                        // falls to the reference, or commanded, lengths in the else branch.
                        Cueing.ForwardGeometryEncoder = GeometryForward.ForwardKinematic(Cueing.Geometry, Cueing.StrutGeometryEncoder);

                        // Forward kinematics covers only the struts, so yaw comes from the
                        // rotation servo angle.
                        Cueing.ForwardGeometryEncoder.YawDegrees = Cueing.RotationGeometryEncoder;

                        // Stamped with the time of the controller record that produced the strut
                        // values.
                        Cueing.ForwardGeometryEncoder.UpdateTime = recordUpdateTime;

                        GeometryRelay.Poll(Cueing.ForwardGeometryEncoder);
                    }                    
                    else
                    {
                        // Same steps as the encoder path, fed from StrutGeometryReference and
                        // RotationGeometryReference.
                        Cueing.ForwardGeometryReference = GeometryForward.ForwardKinematic(Cueing.Geometry, Cueing.StrutGeometryReference);

                        Cueing.ForwardGeometryReference.YawDegrees = Cueing.RotationGeometryReference;

                        Cueing.ForwardGeometryReference.UpdateTime = recordUpdateTime;

                        GeometryRelay.Poll(Cueing.ForwardGeometryReference);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void PollHistory()
        {
            // Adds a sample to both histories; the two methods below add to just one.
            Servo.AddSample();

            Cueing.AddSample();
        }

        public void PollCueingHistory()
        {
            Cueing.AddSample();
        }

        public void PollServoHistory()
        {
            Servo.AddSample();
        }

        /// <summary>
        /// Clearing RotationCalibrated first makes PollRotation wait for a fresh change of the
        /// center input before it sets the flag again.
        /// </summary>
        public void StartRotationCalibration()
        {
            Parameter.RotationCalibrated = false;

            Parameter.RotationCalibrating = true;
        }

        public void StopRotationCalibration()
        {
            Parameter.RotationCalibrating = false;
        }

        /// <summary>
        /// Detects edges on the rotation center input by comparing it with the value stored at the
        /// end of the previous call. HasExtendedIOCenter picks which input is watched.
        /// </summary>
        public void PollRotation()
        {
            if (Parameter.RotationCalibrating)
            {
                // Once calibrated, further edges are ignored until StartRotationCalibration clears
                // the flag.
                if (!Parameter.RotationCalibrated)
                {
                    if (Configuration.HasExtendedIOCenter)
                    {
                        if (Parameter.RotationCenterStateExtIO != mRotationCenterStateExtIOLast)
                        {
                            Parameter.RotationCalibrated = true;
                        }
                    }
                    else
                    {
                        if (Parameter.RotationCenterState != mRotationCenterStateLast)
                        {
                            Parameter.RotationCalibrated = true;
                        }
                    }
                }
            }
            else
            {
                // Outside calibration, each change of the center input moves the rotation washout
                // offset.
                if (Configuration.HasExtendedIOCenter)
                {
                    if (Parameter.RotationCenterStateExtIO != mRotationCenterStateExtIOLast)
                    {
                        UpdateRotationWashoutOffset(false);
                    }
                }
                else
                {
                    if (Parameter.RotationCenterState != mRotationCenterStateLast)
                    {
                        UpdateRotationWashoutOffset(false);
                    }
                }
            }

            // Both last values are stored every call, even the one not in use, so switching
            // HasExtendedIOCenter does not trigger a false edge from a stale value.
            mRotationCenterStateLast = Parameter.RotationCenterState;

            mRotationCenterStateExtIOLast = Parameter.RotationCenterStateExtIO;
        }

        public void PollServo()
        {
            // Controller data is read only when a new record has arrived. The strut and rotation
            // values below are refreshed from the stored outputs on every call.
            if (recordUpdated)
            {
                // Samples per second for the configured period, used to turn a per-record change
                // into a rate. For example, a 16 ms period gives 62.5.
                double rate = (1000.0 / Configuration.Period_ms);

                foreach (ServoItem item in Servo.Items)
                {
                    PlatformCommon.Galil.AxisStatus status = Galil.GetAxisStatus(item.Index);

                    PlatformCommon.Galil.AxisSwitches switches = Galil.GetAxisSwitches(item.Index);

                    item.Output.Enable = (status.MotorOff == false);

                    item.Output.Moving = status.Moving;

                    // The switch readings are negated before they are stored.
                    item.Output.LimitReverse = !switches.ReverseLimit;

                    item.Output.LimitForward = !switches.ForwardLimit;

                    // The brake state is the bit of output bank 0 at the axis index.
                    item.Output.Brake = PlatformCommon.Galil.GUtil.GetBit(Galil.DataRecord2103.output_bank_0, item.Index);

                    item.Output.Analog = Galil.GetAxisAnalogIn(item.Index);

                    // The previous positions are saved before they are overwritten, to work out
                    // the per-record change.
                    long referenceLastPosition = item.Output.Reference;

                    long encoderLastPosition = item.Output.Encoder;

                    if (Galil.Virtual)
                    {
                        // A virtual controller has no feedback, so the reference and encoder
                        // simply echo the commanded absolute position.
                        item.Output.Reference = item.Input.PositionAbsolute;

                        item.Output.Encoder = item.Input.PositionAbsolute;
                    }
                    else
                    {
                        item.Output.Reference = Galil.GetAxisReferencePosition(item.Index, item.Configuration.Reverse);

                        item.Output.Encoder = Galil.GetAxisEncoderPosition(item.Index, item.Configuration.Reverse);
                    }

                    // The change is previous minus current, so it is positive when the count
                    // decreases. For example, going from 5000 to 4800 gives 200, or 12500 per
                    // second at 62.5.
                    long referenceDelta = referenceLastPosition - item.Output.Reference;

                    long encoderDelta = encoderLastPosition - item.Output.Encoder;

                    item.Output.VelocityReference = (long)(referenceDelta * rate);

                    item.Output.VelocityEncoder = (long)(encoderDelta * rate);

                    // Only changes under 10000 counts are added to the travelled distance. That is
                    // one inch on a linear servo, so larger jumps in a single record, such as a
                    // position reset, are left out.
                    if (Math.Abs(referenceDelta) < 10000)
                        item.Output.DistanceReference += Math.Abs(referenceDelta);

                    if (Math.Abs(encoderDelta) < 10000)
                        item.Output.DistanceEncoder += Math.Abs(encoderDelta);

                    item.Output.Velocity = Galil.GetAxisVelocity(item.Index, item.Configuration.Reverse);

                    item.Output.Error = Galil.GetAxisError(item.Index, item.Configuration.Reverse);

                    item.Output.TorqueRaw = Galil.GetAxisTorque(item.Index);

                    // Torque is reported net of the configured offset.
                    item.Output.Torque = item.Output.TorqueRaw - item.Configuration.TorqueOffset;

                    item.Output.StopCode = Galil.GetAxisStopCode(item.Index);

                    item.Output.CommandEncError = item.GetCommandEncoderError();

                    item.Output.CommandRefError = item.GetCommandReferenceError();

                    item.UpdateSamples();
                }
            }

            foreach (ServoItem item in Servo.Items)
            {
                if (item.IsType(ServoType.Linear))
                {
                    // IndexOfType gives the item's position among servos of its type, reversed
                    // when ReverseServoOrder is set. That sets which strut slot the three linear
                    // servos fill.
                    Cueing.StrutGeometryReference[Servo.IndexOfType(item, Configuration.ReverseServoOrder)] = item.GetLinearReferenceInches();

                    Cueing.StrutGeometryEncoder[Servo.IndexOfType(item, Configuration.ReverseServoOrder)] = item.GetLinearEncoderInches();
                }
                else if (item.IsType(ServoType.Rotation))
                {
                    // There is one rotation value, so with several rotation servos the last one in
                    // Items would win.
                    Cueing.RotationGeometryReference = item.GetRotationReferenceDegrees();

                    Cueing.RotationGeometryEncoder = item.GetRotationEncoderDegrees();
                }

                item.UpdateRMS();
            }

            Servo.AddSample();
        }

        /// <summary>
        /// Order matters: settings before configuration, which reads them; the servo bases before
        /// geometry, which takes strut limits from ServoLinearBase; and geometry before cueing.
        /// IsInitialized stays false unless every step completes.
        /// </summary>
        public virtual void SetupObjects()
        {
            try
            {
                IsInitialized = false;

                SetupSettings();

                SetupParameters();

                SetupConfiguration();

                SetupNetwork();

                SetupStates();

                SetupFaults();

                SetupServosBase();

                SetupServos();

                SetupGeometry();

                SetupGeometryRelay();

                SetupCueing();

                SetupTelemetry();

                SetupPerformance();

                SetupStatistics();

                SetupSession();

                SetupProfileAttributes();

                SetupProfileDefaults(true);

                SetupProfile();

                SetupPreferredProfile();

                SetupActions();

                SetupPages();

                SetupGalil();

                SetupAudio();

                IsInitialized = true;
            }
            catch (Exception e)
            {
                // Log may still be null if SetupStatus has not run, so the error is only recorded
                // when a log exists.
                if (Log != null)
                {
                    Log.Add("Exception: " + e.Message, LogType.Error);
                }

                throw e;
            }
        }

        public virtual void SetupInitClose()
        {
            try
            {
                InitClose = new InitCloseManager();

                // The handlers are attached right after the manager is created, so no init or
                // close request is raised without them.
                InitClose.InitRequest += new InitCloseEventHandler(InitClose_Init);

                InitClose.CloseRequest += new InitCloseEventHandler(InitClose_Close);

                Log.Add("InitClose Manager Initialized", LogType.Initialize);
            }
            catch (Exception e)
            {
                Log.Add("InitClose Manager Failed to Initialize", LogType.Error);

                throw e;
            }
        }

        public virtual void SetupStatus()
        {
            try
            {
                // Every other setup step calls Log.Add, so this must run first.
                Log = new LogManager();

                Log.Add("Status Manager Initialized", LogType.Initialize);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public virtual void SetupSession()
        {
            try
            {
                Session = new SessionManager();

                Log.Add("Session Manager Initialized", LogType.Initialize);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public virtual void SetupAudio()
        {
            try
            {
                // Logged before the voice is chosen, so this entry appears even when selection
                // then fails.
                Log.Add("Audio Manager Initialized", LogType.Initialize);

                string selectedVoice = Settings.GetString(SettingsX01.NotificationVoice);

                // Read even when a named voice is set. Indexing the installed voice list throws
                // when no voices are installed, and that exception is rethrown.
                string firstVoice = AudioManager.synth.GetInstalledVoices()[0].VoiceInfo.Name;

                // The exact string "Default" selects the first installed voice; any other name is
                // passed to SelectVoice, which throws if no installed voice matches.
                if (selectedVoice.Equals("Default"))
                {
                    AudioManager.synth.SelectVoice(firstVoice);
                }
                else
                {
                    AudioManager.synth.SelectVoice(selectedVoice);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public virtual void UpdateAudio()
        {
            try
            {
                // Repeats the voice selection from SetupAudio without logging, for when the
                // notification voice setting changes.
                string selectedVoice = Settings.GetString(SettingsX01.NotificationVoice);

                string firstVoice = AudioManager.synth.GetInstalledVoices()[0].VoiceInfo.Name;

                if (selectedVoice.Equals("Default"))
                {
                    AudioManager.synth.SelectVoice(firstVoice);
                }
                else
                {
                    AudioManager.synth.SelectVoice(selectedVoice);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public virtual void SetupSettings()
        {
            try
            {
                Settings = new SettingsManager();

                // The change handler is attached before settings are loaded and written.
                Settings.SettingsChanged += new SettingsChangedEventHandler(Settings_Changed);

                LoadSettings();

                // In virtual mode the controller address is forced to the loopback address and the
                // virtual flag is saved. Otherwise the virtual flag is taken from the stored
                // settings.
                if (_virtual)
                {
                    Settings.SetValue(SettingsX01.ControllerAddress, "127.0.0.1");
                    Settings.SetValue(SettingsX01.Virtual, _virtual);

                    SaveSettings();
                }
                else
                {
                    _virtual = Settings.GetBool(SettingsX01.Virtual);
                }

                Log.Add("Settings Manager Initialized", LogType.Initialize);
            }
            catch (Exception e)
            {
                Log.Add("Settings Manager Failed to Initialize", LogType.Error);

                throw e;
            }
        }

        public virtual void SetupParameters()
        {
            try
            {
                Parameter = new ParameterManager();

                Log.Add("Platform Parameters Initialized", LogType.Initialize);
            }
            catch (Exception e)
            {
                Log.Add("Platform Parameters Failed to Initialize", LogType.Error);

                throw e;
            }
        }

        public virtual void SetupConfiguration()
        {
            try
            {
                Configuration = new ConfigurationManager();

                // Lowest Period = 2

                Configuration.AddNetworkRate(new NetworkRateItem("3ms", "3ms, 333.3Hz [2dt, 750clk] (Experimental)", 2, 750));

                // In each label the period in microseconds equals clk times two to the power dt.
                // For example, 16 ms is 1000 × 2^4 = 16000 µs, and 3 ms is 750 × 2^2.
                Configuration.AddNetworkRate(new NetworkRateItem("4ms", "4ms, 250.0Hz [2dt, 1000clk] (Experimental)", 2, 1000));

                Configuration.AddNetworkRate(new NetworkRateItem("4.5ms", "4.5ms, 222.2Hz [2dt, 1125clk] (Experimental)", 2, 1125));

                Configuration.AddNetworkRate(new NetworkRateItem("5ms", "5ms, 200.0Hz [2dt, 1250clk] (Experimental)", 2, 1250));

                Configuration.AddNetworkRate(new NetworkRateItem("6ms", "6ms, 166.6Hz [3dt, 750clk] (Experimental)", 3, 750));

                Configuration.AddNetworkRate(new NetworkRateItem("7ms", "7ms, 142.8Hz [3dt, 875clk]", 3, 875));

                Configuration.AddNetworkRate(new NetworkRateItem("8ms", "8ms, 125.0Hz [3dt, 1000clk]", 3, 1000));

                Configuration.AddNetworkRate(new NetworkRateItem("9ms", "9ms, 111.1Hz [3dt, 1125clk]", 3, 1125));

                Configuration.AddNetworkRate(new NetworkRateItem("10ms", "10ms, 100.0Hz [3dt, 1250clk]", 3, 1250));

                Configuration.AddNetworkRate(new NetworkRateItem("12ms", "12ms, 83.3Hz [4dt, 750clk]", 4, 750));

                Configuration.AddNetworkRate(new NetworkRateItem("14ms", "14ms, 71.4Hz [4dt, 875clk]", 4, 875));

                Configuration.AddNetworkRate(new NetworkRateItem("16ms", "16ms, 62.5Hz [4dt, 1000clk] (Default)", 4, 1000));

                Configuration.AddNetworkRate(new NetworkRateItem("18ms", "18ms, 55.0Hz [4dt, 1125clk]", 4, 1125));

                Configuration.AddNetworkRate(new NetworkRateItem("20ms", "20ms, 50.0Hz [4dt, 1250clk]", 4, 1250));

                Configuration.AddNetworkRate(new NetworkRateItem("24ms", "24ms, 41.6Hz [5dt, 750clk]", 5, 750));

                Configuration.AddNetworkRate(new NetworkRateItem("28ms", "28ms, 35.7Hz [5dt, 875clk]", 5, 875));

                Configuration.AddNetworkRate(new NetworkRateItem("32ms", "32ms, 31.2Hz [5dt, 1000clk]", 5, 1000));

                Configuration.AddNetworkRate(new NetworkRateItem("36ms", "36ms, 27.7Hz [5dt, 1125clk]", 5, 1125));

                Configuration.AddNetworkRate(new NetworkRateItem("40ms", "40ms, 25.0Hz [5dt, 1250clk]", 5, 1250));

                Configuration.SetInvertedEstop(Settings.GetBool(SettingsX01.InvertEStop));

                Configuration.SetAutoResync(Settings.GetBool(SettingsX01.AutoResync), Settings.GetInt(SettingsX01.AutoResyncMissedCount));

                // The active rate is picked by key from the list above, so a stored key must match
                // one of these item keys.
                Configuration.SetRateFromKey(Settings.GetString(SettingsX01.NetworkRateKey2));

                // The door belt is bypassed only when the setting is on and DevMode is also set.
                if (Settings.GetBool(SettingsX01.BypassDoorSwitch) && DevMode)
                {
                    Configuration.HasDoorBelt = false;
                }

                // The leading 0 only anchors the OR chain. The result allows all four listed
                // geometry types.
                Configuration.HasGeometry = 0
                    | ProfileGeometry.Hexapod
                    | ProfileGeometry.Quadpod
                    | ProfileGeometry.Tripod
                    | ProfileGeometry.Warp
                    ;

                Configuration.Changed += new ConfigurationEventHandler(Configuration_Changed);

                Configuration.UseCueingThread = true;


                Log.Add("Platform Configuration Initialized", LogType.Initialize);
            }
            catch (Exception e)
            {
                Log.Add("Platform Configuration Failed to Initialize", LogType.Error);

                throw e;
            }
        }

        public virtual void SetupGeometryRelay()
        {
            try
            {
                // An existing relay is closed before it is replaced, so two relays are not running
                // at once.
                if (GeometryRelay != null)
                {
                    GeometryRelay.Close();
                }

                GeometryRelay = new GeometryRelayManager(
                    (GeometryRelayType)Settings.GetInt(SettingsX01.GeometryOutputMode),
                    Settings.GetString(SettingsX01.GeometryOutputAddress),
                    Settings.GetInt(SettingsX01.GeometryOutputPort));

                // The check directly follows a constructor call, so it always passes here.
                if (GeometryRelay != null)
                {
                    GeometryRelay.SetEnabled(Settings.GetBool(SettingsX01.GeometryOutputEnabled));

                    GeometryRelay.Start();
                }

                Log.Add("Geometry Relay Initialized", LogType.Initialize);
            }
            catch (Exception e)
            {
                Log.Add("Geometry Relay Failed to Initialize", LogType.Error);

                throw e;
            }
        }

        /// <summary>
        /// Same as SetupGeometryRelay apart from logging, so the relay can be rebuilt after its
        /// settings change.
        /// </summary>
        public virtual void UpdateGeometryRelay()
        {
            try
            {
                if (GeometryRelay != null)
                {
                    GeometryRelay.Close();
                }

                GeometryRelay = new GeometryRelayManager(
                    (GeometryRelayType)Settings.GetInt(SettingsX01.GeometryOutputMode),
                    Settings.GetString(SettingsX01.GeometryOutputAddress),
                    Settings.GetInt(SettingsX01.GeometryOutputPort));

                if (GeometryRelay != null)
                {
                    GeometryRelay.SetEnabled(Settings.GetBool(SettingsX01.GeometryOutputEnabled));

                    GeometryRelay.Start();
                }
            }
            catch (Exception e)
            {
                Log.Add("Geometry Relay Failed to Re-Initialize", LogType.Error);

                throw e;
            }
        }

        public virtual void SetupGeometry()
        {
            try
            {
                // Strut limits come from ServoLinearBase, so SetupServosBase must have run first,
                // as SetupObjects ensures.
                Configuration.GeometryBase.StrutCount = 3;

                Configuration.GeometryBase.StrutMinInches = Configuration.ServoLinearBase.InchesMin;

                Configuration.GeometryBase.StrutMaxInches = Configuration.ServoLinearBase.InchesMax;

                Configuration.GeometryBase.StrutCenterInches = Configuration.ServoLinearBase.InchesCenter;

                Configuration.GeometryBase.StrutBottomLimitInches = Configuration.ServoLinearBase.InchesReverseLimit;

                Configuration.GeometryBase.StrutTopLimitInches = Configuration.ServoLinearBase.InchesForwardLimit;

                Configuration.GeometryBase.StrutUsagePercentage = 100d;

                Configuration.GeometryBase.LegHeightInches = 38.5;

                Configuration.GeometryBase.PitchMinDegrees = -18.0;

                Configuration.GeometryBase.PitchMaxDegrees = +18.0;

                Configuration.GeometryBase.RollMinDegrees = -18.0;

                Configuration.GeometryBase.RollMaxDegrees = +18.0;

                Configuration.GeometryBase.HeaveMinInches = -7.0;

                Configuration.GeometryBase.HeaveMaxInches = +7.0;

                Configuration.GeometryBase.BaseJointPoints = new Vector3D[Configuration.GeometryBase.StrutCount];

                // Three base joints lie 24 inches from the origin in the X–Z plane: left at −X,
                // right at +X and one at +Z. The platform joints below sit at matching spots 21
                // inches out.
                Configuration.GeometryBase.BaseJointPoints[0] = new Vector3D(-24.00, 0.00, 0.00);

                Configuration.GeometryBase.BaseJointPoints[1] = new Vector3D(0.00, 0.00, 24.00);

                Configuration.GeometryBase.BaseJointPoints[2] = new Vector3D(+24.00, 0.00, 0.00);

                Configuration.GeometryBase.PlatformJointPoints = new Vector3D[Configuration.GeometryBase.StrutCount];

                Configuration.GeometryBase.PlatformJointPoints[0] = new Vector3D(-21.00, 0.00, 0.00);

                Configuration.GeometryBase.PlatformJointPoints[1] = new Vector3D(0.00, 0.00, 21.00);

                Configuration.GeometryBase.PlatformJointPoints[2] = new Vector3D(+21.00, 0.00, 0.00);

                Configuration.GeometryBase.HasNoseIntersection = true;

                Configuration.GeometryBase.BaseNosePoint = new Vector3D(0.00, 5.50, -36.00);

                Configuration.GeometryBase.PlatformNosePoint = new Vector3D(0.00, -26.50, -52.00);

                Configuration.GeometryBase.NoseToleranceInchesPitch = 1.0;

                Configuration.GeometryBase.NoseToleranceInchesHeave = 1.0;

                Configuration.GeometryBase.PlatformSize = new Size3D(30.0, 30.0, 30.0);

                Configuration.GeometryBase.BaseSize = new Size3D(40.0, 4.0, 40.0);

                // The period is copied once at setup, so a later rate change does not reach the
                // geometry configuration from here.
                Configuration.GeometryBase.Period_ms = Configuration.Period_ms;

                // Two managers are built from separate configurations made from the same base.
                // GeometryForward is the one PollGeometry uses for forward kinematics.
                Geometry = new GeometryManager(new GeometryConfiguration(Configuration.GeometryBase), newPlatformNosePosition: true);

                GeometryForward = new GeometryManager(new GeometryConfiguration(Configuration.GeometryBase), newPlatformNosePosition: true);

                Log.Add("Geometry Manager Initialized", LogType.Initialize);
            }
            catch (Exception e)
            {
                Log.Add("Geometry Manager Failed to Initialize", LogType.Error);

                throw e;
            }
        }

        public virtual void SetupServosBase()
        {
            // Shared defaults for every servo. The linear and rotation bases below are constructed
            // from ServoBase, so every ServoBase field must be set before those constructions.
            Configuration.ServoBase.HasTorqueOutput = true;

            Configuration.ServoBase.Reverse = true;

            Configuration.ServoBase.CountsThreshCommandEnc = 2500L;

            Configuration.ServoBase.CountsThreshCommandRef = 2500L;

            Configuration.ServoBase.CountsThreshError = 25000L;

            Configuration.ServoBase.CountsThreshErrorSafe = 25000L;

            Configuration.ServoBase.CountsThreshUnsync = 25000L;

            Configuration.ServoBase.CountsThreshUnsyncPS = 20000L;

            Configuration.ServoBase.CountsThreshTolerance = 00000L;

            Configuration.ServoBase.CountsThreshTest = 1L;

            Configuration.ServoBase.CountsMin = -214783647L;

            Configuration.ServoBase.CountsMax = +214783647L;

            Configuration.ServoBase.CountsTest = 1200L;

            Configuration.ServoBase.CountsTestSmall = 800L;

            Configuration.ServoBase.CountsThreshGalilError = -1;

            Configuration.ServoBase.AccelActive = 200000L;

            Configuration.ServoBase.DecelActive = 200000L;

            Configuration.ServoBase.SpeedActive = 100000L;

            Configuration.ServoBase.AccelSafe = 25000L;

            Configuration.ServoBase.DecelSafe = 25000L;

            Configuration.ServoBase.SpeedSafe = 10000L;

            Configuration.ServoBase.TorqueLimit = 9.98;

            // The settle limit is taken from the limit assigned just above, so the two start
            // equal.
            Configuration.ServoBase.TorqueLimitSettle = Configuration.ServoBase.TorqueLimit;

            Configuration.ServoBase.TorqueThreshSafe = 7.0;

            Configuration.ServoBase.TorqueThreshHardStop = 6.0;

            Configuration.ServoBase.TorqueThreshJam = 7.0;

            Configuration.ServoBase.TorqueOffset = 0.00;

            Configuration.ServoBase.TorqueOffsetMin = -4.0;

            Configuration.ServoBase.TorqueOffsetMax = +4.0;

            Configuration.ServoBase.TorqueSamples = 6;

            Configuration.ServoBase.VelocitySamples = 100;

            Configuration.ServoBase.VelocityCommandSamples = 100;

            Configuration.ServoBase.VelocityEncoderSamples = 6;

            Configuration.ServoBase.VelocityReferenceSamples = 100;

            Configuration.ServoBase.Period_ms = Configuration.Period_ms;

            Configuration.ServoBase.AmbientTemperature = 26.00;

            Configuration.ServoBase.ThermalResistance = 1.55;

            Configuration.ServoBase.RMSSamples = 17000.0;

            Configuration.ServoBase.AmpsMax = 10.0;

            // Linear servos are scaled at 10000 counts per inch, which is the unit behind the
            // counts thresholds above when applied to struts.
            Configuration.ServoLinearBase = new ServoConfiguration(Configuration.ServoBase);

            Configuration.ServoLinearBase.Type = ServoType.Linear;

            Configuration.ServoLinearBase.CountsPerInch = 10000;

            Configuration.ServoLinearBase.InchesMin = 0.0;

            Configuration.ServoLinearBase.InchesMax = Configuration.StrutCalibrationInchesDefault;

            // The center is half the default calibration length; for example, 8 inches gives a
            // center of 4.
            Configuration.ServoLinearBase.InchesCenter = Configuration.StrutCalibrationInchesDefault / 2.0;

            Configuration.ServoLinearBase.InchesSafe = 0.35;

            Configuration.ServoLinearBase.InchesShip = 1.0;

            Configuration.ServoLinearBase.InchesForwardLimit = 1.0;

            Configuration.ServoLinearBase.InchesReverseLimit = 1.0;

            Configuration.ServoLinearBase.InchesCalibrationRange = 20.0;

            Configuration.ServoLinearBase.HasForwardLimit = true;

            Configuration.ServoLinearBase.HasReverseLimit = true;

            // The rotation base starts from ServoBase and overrides a few values. At 1630 counts
            // per degree, CountsThreshError of 750000 is about 460 degrees and
            // CountsThreshErrorSafe of 4000 about 2.5 degrees.
            Configuration.ServoRotationBase = new ServoConfiguration(Configuration.ServoBase);

            Configuration.ServoRotationBase.CountsPerDegree = 1630L;

            Configuration.ServoRotationBase.TorqueThreshJam = 9.0;

            Configuration.ServoRotationBase.CountsThreshError = 750000;

            Configuration.ServoRotationBase.CountsThreshErrorSafe = 4000;

            Configuration.ServoRotationBase.Type = ServoType.Rotation;

            Configuration.ServoRotationBase.TorqueThreshSafe = 1.0;
        }

        public virtual void SetupServos()
        {
            try
            {
                // The history length follows CueingHistorySample_ct from Configuration, so
                // SetupConfiguration must run first.
                Servo = new ServoManager(Configuration.CueingHistorySample_ct);

                Servo.AddTuning(new ServoTuning("Very Loose", "Very Loose", 1.0, 1.00, 0.00, 020.0, 25, 00000));

                Servo.AddTuning(new ServoTuning("Loose"    , "Loose"     , 1.0, 1.00, 0.00, 030.0, 25, 00000));

                Servo.AddTuning(new ServoTuning("Normal"   , "Normal (Default)", 1.0, 1.00, 0.00, 050.0, 25, 00000));

                Servo.AddTuning(new ServoTuning("Tight"    , "Tight"     , 1.0, 1.50, 0.00, 150.0, 25, 00000));

                Servo.AddTuning(new ServoTuning("Less Tight", "More Tight"   , 1.0, 1.75, 0.00, 200.0, 25, 00000));

                Servo.AddTuning(new ServoTuning("Very Tight", "Very Tight", 1.0, 2.00, 0.00, 300.0, 25, 00000));

                // Both linear and rotation tuning are selected by key, so the keys must match one
                // added above.
                Servo.SetLinearTuningByKey("Normal");

                Servo.SetRotationTuningByKey("Normal");

                // The three linear struts share ServoLinearBase, and the single rotation servo
                // uses ServoRotationBase.
                Servo.Add(new ServoItem("LEFT"  , Configuration.ServoLinearBase  , -1));

                Servo.Add(new ServoItem("REAR" , Configuration.ServoLinearBase   , -1));

                Servo.Add(new ServoItem("RIGHT" , Configuration.ServoLinearBase , -1));

                Servo.Add(new ServoItem("ROTATION" , Configuration.ServoRotationBase , -1));

                Log.Add("Servo Manager Initialized", LogType.Initialize);

                // Runs after all four items are added.
                UpdateServoTuning();
            }
            catch (Exception e)
            {
                Log.Add("Servo Manager Failed to Initialize", LogType.Error);

                throw e;
            }
        }

        #endregion Methods
    }
}
