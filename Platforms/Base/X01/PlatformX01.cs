/*
 * Implements the platform-level entry points of a motion platform: action handlers that turn
 * command strings into state changes, faults, profile selection and log export; door-ajar and
 * notification audio that settings can switch on or off; strut and torque calibration passed
 * between the controller and the local configuration; and stepwise init and close sequences.
 * PollInitClose is called repeatedly and routes to LogicINIT or LogicCLOSE by InitClose.State,
 * which InitClose_Init and InitClose_Close set before starting the shared InitClose.Sequence. Each
 * sequence call runs at most one step, so connect and disconnect spread over many polls.
 * TickCueing runs cueing under Cueing.InfoLock, and VerifyAttract swaps in an attract profile
 * while the attract module is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Threading;
using PlatformCommon.Interface;
using PlatformCommon;
using System.IO;
using Platforms.Base.X01;

namespace Platforms.Base.X01
{
    public abstract partial class PlatformX01 : PlatformCommon.Interface.IPlatform
    {
        #region Fields (Do Not Call Directly)
        /// <summary>
        /// Set when PollAudio stops the door-ajar loop because its timeout ran out. While set, the
        /// loop is not restarted. It is cleared only when the door fault or its setting goes away
        /// while connected, so a disconnect alone does not re-arm the sound.
        /// </summary>
        bool timeOut;

        // Model
        double mPitchAngleScale;
        double mRollAngleScale;
        double mYawAngleScale;
        double mPitchAngleLimit;
        double mRollAngleLimit;
        double mPitchRateScale;
        double mRollRateScale;
        double mYawRateScale;
        double mPitchAngleRateLimiter;
        double mRollAngleRateLimiter;
        double mYawAngleRateLimiter;
        bool mSuspensionAngleEnabled;
        bool mSuspensionHeaveEnabled;
        double mSuspensionPitchAngleScale;
        double mSuspensionRollAngleScale;
        double mSuspensionVerticalScale;

        // Transitions
        double mLinearSpeed;
        double mRotationSpeed;
        double mLinearAccel;
        double mLinearDecel;
        double mRotationAccel;
        double mRotationDecel;

        // Fade Acceleration
        bool mFadeAccelVelocityEnabled;
        double mFadeAccelVelocity;

        // Vertical Position
        double mHeaveVerticalPositionScale;
        double mHeaveVerticalPositionRateLimiter;

        // Vertical Rate
        double mHeaveVerticalRateScale;
        double mHeaveVerticalRateWashout;

        // Longitudinal Lateral Magnitudes
        double mPitchLongitudinalScale;
        double mPitchLongitudinalLinear;
        double mPitchLongitudinalLinearCutoff;
        double mPitchLongitudinalBias;
        double mPitchLongitudinalAccelRateLimiter;
        double mPitchLongitudinalDecelRateLimiter;
        double mRollLateralScale;
        double mRollLateralLinear;
        double mRollLateralLinearCutoff;
        double mRollLateralRateLimiter;

        // Longitudinal Magnitudes
        double mSurgeLongitudinalScale;
        double mSurgeLongitudinalLinear;
        double mSurgeLongitudinalLinearCutoff;
        double mSurgeLongitudinalBias;
        double mSurgeLongitudinalAccelRateLimiter;
        double mSurgeLongitudinalDecelRateLimiter;

        // Lateral Magnitudes
        double mSwayLateralScale;
        double mSwayLateralLinear;
        double mSwayLateralLinearCutoff;
        double mSwayLateralRateLimiter;

        // Vertical Magnitudes
        double mHeaveVerticalScale;
        double mHeaveVerticalLinear;
        double mHeaveVerticalBias;
        double mHeaveVerticalFallBoost;
        double mHeaveVerticalLinearCutoff;
        double mHeaveVerticalRateLimiter;
        double mEngineInMin;
        double mEngineInMax;
        double mEngineOutMin;
        double mEngineOutMax;
        double mEngineMagnitude;
        double mRoadMagnitude;
        double mRoadInSpeedMin;
        double mRoadInSpeedMax;
        double mShiftFrequency;
        double mShiftFadeTime;
        double mShiftMagnitude;
        double mSlipRollFrequency;
        double mSlipRollStart;
        double mSlipRollMagnitude;
        double mABSPitchFrequency;
        double mABSPitchMagnitude;

        // Overall
        double mPitchCOR;
        double mRollCOR;
        double mPitchOffset;
        double mRollOffset;
        double mHeaveOffset;
        double mSurgeOffset;
        double mSwayOffset;
        bool mAccelThreshEnabled;
        double mPositionThresh;
        bool mOrientationThreshEnabled;
        double mOrientationThresh;
        double mAccelThresh;
        double mAccelRampTime;
        double mPitchVelocity;
        double mRollVelocity;
        double mHeaveVelocity;
        double mSurgeVelocity;
        double mSwayVelocity;
        double mYawVelocity;
        bool mThermalProtection;
        double mYawLimit;
        /// <summary>
        /// Records that the attract profile has already been applied. VerifyAttract uses it to act
        /// once on entering attract mode and once on leaving it, not on every tick.
        /// </summary>
        bool didAltProfile;
        double lastPitchForDir;
        double lastRollForDir;
        double lastHeaveForDir;
        bool pitchingUp;
        bool pitchingDown;
        bool rollingLeft;
        bool rollingRight;
        bool heavingUp;
        bool heavingDown;

        double lastPitch;
        double lastRoll;
        double lastHeave;
        double lastRotation;

        #endregion Fields (Do Not Call Directly)
        #region Fields (Helpers)


        Thread CueingThread;
        /// <summary>
        /// Declared volatile, so a write made on one thread is seen by a read on another thread
        /// without a lock.
        /// </summary>
        volatile bool CueingRunning;
        public double HighestAccelDelta;
        public double HighestPositionDelta;
        public double HighestOrientationDelta;

        /// <summary>
        /// Starts as null, so code that compares against the previous telemetry sample must handle
        /// the first pass, when there is no previous sample yet.
        /// </summary>
        TelemetryInfo TelemetryInfoLast = null;

 
        bool mRotationCenterStateLast;
        bool mRotationCenterStateExtIOLast;

        bool invertLimits;
        int servoTestIndex;
        int servoTestCount;
        bool moveBlocks;
        bool calibrateWaiting;
        bool closeHandles;
        bool _initialized;
        bool _connected;
        bool _virtual;
        bool _devmode;
        #endregion Fields (Helpers)
        #region Properties (Helpers)

        public NetworkManager Network;
        public GalilManager Galil;
        public CommandManager Command;
        public GeometryManager Geometry;
        public GeometryManager GeometryForward;
        public GeometryRelayManager GeometryRelay;
        public ConfigurationManager Configuration;
        public ParameterManager Parameter;
        public ActionManager Action;

        // Managers
        public FaultManager Fault;
        public CueingManager Cueing;
        public LogManager Log;
        public StateManager State;
        public SessionManager Session;
        public SettingsManager Settings;
        public ProfileManager Profile;
        public PreferredProfileManager PreferredProfile;
        public TelemetryInfo TelemetryInfo;
        public ServoManager Servo;
        public StatisticsManager Statistics;
        public PerformanceManager Performance;
        public PageManager Page;
        public InitCloseManager InitClose;
        PerformanceItem pGeometryForward;
        PerformanceItem pGeometry;
        PerformanceItem pAudio;
        PerformanceItem pTelemetry;
        PerformanceItem pFaultsAndInputs;
        PerformanceItem pServo;
        PerformanceItem pCueing;
        PerformanceItem pCueingGeometry;
        PerformanceItem pHistory;
        PerformanceItem pStatistics;
        PerformanceItem pDataRecord;
        PerformanceItem pNetwork;
        PerformanceItem pLogic;
        PerformanceItem pDataRecordCopy;
        PerformanceItem pMain;
        public bool recordUpdated;
        bool recordWasUpdated;
        double recordUpdateTime;
        SessionItem currentSession;
        #endregion Properties (Helpers)
        #region Methods (Interface)


        #region Methods (Public - Action) - Action List

        public void Action_Calibrate(string args)
        {
            State.SetState(StateType.Calibrate, false);
        }
        /// <summary>
        /// The force-park flag is set first, so it is already in place when the Calibrate state is
        /// requested.
        /// </summary>
        public void Action_ForcePark(string args)
        {
            State.Parameters.CalibrateForcePark = true;
            State.SetState(StateType.Calibrate, false);
        }
        public void Action_Settle(string args)
        {
            State.SetState(StateType.Settle, false);
        }
        public void Action_Test(string args)
        {
            State.SetState(StateType.Test, false);
        }
        public void Action_Torque(string args)
        {
            State.SetState(StateType.Torque, false);
        }
        public void Action_CalibrateRotation(string args)
        {
            State.SetState(StateType.CalibrateRotation, false);
        }
        /// <summary>
        /// Works as a toggle. If the platform is already in FreeRotate, this returns it to Enabled.
        /// Otherwise it enters FreeRotate. Only the exit path passes true as the second SetState
        /// argument.
        /// </summary>
        public void Action_FreeRotate(string args)
        {
            if (State.IsState(StateType.FreeRotate))
            {
                State.SetState(StateType.Enabled, true);
            }
            else
            {
                State.SetState(StateType.FreeRotate, false);
            }
        }
        public void Action_Disable(string args)
        {
            State.SetState(StateType.Enabled, false);
        }
        public void Action_Park(string args)
        {
            State.SetState(StateType.Park, false);
        }
        public void Action_Center(string args)
        {
            State.SetState(StateType.Center, false);
        }
        public void Action_Active(string args)
        {
            State.SetState(StateType.Active, false);
        }
        /// <summary>
        /// The four motion handlers below all go through LogicTOGGLEMOTION. Only MotionOffDisable
        /// passes true as its second argument, so that one variant also carries the disable
        /// request.
        /// </summary>
        public void Action_MotionToggle(string args)
        {
            LogicTOGGLEMOTION(ToggleMotion.TOGGLE, false);
        }
        public void Action_MotionOn(string args)
        {
            LogicTOGGLEMOTION(ToggleMotion.ON, false);
        }
        public void Action_MotionOff(string args)
        {
            LogicTOGGLEMOTION(ToggleMotion.OFF, false);
        }
        public void Action_MotionOffDisable(string args)
        {
            LogicTOGGLEMOTION(ToggleMotion.OFF, true);
        }
        public void Action_MotionOnAttract(string args)
        {
            // The ATTRACT module is selected before motion is turned on, so the first motion tick
            // after this already sees attract mode. VerifyAttract then switches to the attract
            // profile on that tick.
            ModuleManager.Select("ATTRACT");
            LogicTOGGLEMOTION(ToggleMotion.ON, false);
        }
        public void Action_MotionOnTimeout(string args)
        {
            if (args == string.Empty)
            {
                return;
            }

            Parameter.MotionTimeoutMinutes = Convert.ToDouble(args);

            if (State.CurrentState != StateType.Active)
            {
                LogicTOGGLEMOTION(ToggleMotion.ON, false);
            }
        }
        /// <summary>
        /// Same parsing as Action_MotionOnTimeout, but it only stores the minutes and never changes
        /// motion.
        /// </summary>
        public void Action_MotionTimeoutSet(string args)
        {
            if (args == string.Empty)
            {
                return;
            }

            Parameter.MotionTimeoutMinutes = Convert.ToDouble(args);
        }
        public void Action_EStop(string args)
        {
            Fault.SetFault(FaultsX01.SoftwareEStop);
        }
        public void Action_ClearFault(string args)
        {
            Fault.ClearAllFault();
        }
        /// <summary>
        /// The completion flag is cleared before Connect, so a later completion check reflects this
        /// request and not an earlier one. Action_Disconnect follows the same order.
        /// </summary>
        public void Action_Connect(string args)
        {
            Network.ClearConnectComplete();
            Network.Connect();
        }
        public void Action_Disconnect(string args)
        {
            Network.ClearDisconnectComplete();
            Network.Disconnect();
        }
        /// <summary>
        /// Accepts either "Name,Key" or just "Key". Example: with Name "P1", the string "P1,Sport"
        /// selects Sport, while "P2,Sport" is ignored. The string "Sport" selects Sport on any
        /// platform. Any other count of parts, such as "a,b,c", uses the first part as the key. An
        /// unknown key logs nothing and selects nothing.
        /// </summary>
        public void Action_SelectProfile(string args)
        {
            if (args == string.Empty)
            {
                return;
            }

            // RemoveEmptyEntries drops blanks, so "P1,,Sport" still splits into two parts.
            var split = args.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            if(split.Count() == 2)
            {
                if(split[0].Equals(this.Name))
                {
                    if(Profile.Get(split[1]) != null)
                    {
                        Profile.SelectByKey(split[1], true);
                        Log.Add("Preset (" + split[1] + ") loaded", LogType.Status);
                    }
                }
            }
            else
            {
                if (Profile.Get(split[0]) != null)
                {
                    Profile.SelectByKey(split[0], true);
                    Log.Add("Preset (" + split[0] + ") loaded", LogType.Status);
                }
            }
        }
        public void Action_SimpleToggle(string args)
        {
            Profile.SimpleMode = !Profile.SimpleMode;
            Log.Add((Profile.SimpleMode) ? "Simple Mode is set" : "Advanced Mode is set", LogType.Status);
        }
        /// <summary>
        /// Writes the fault, servo and status logs as three entries of one zip archive in this
        /// platform's log folder. The file name stamps the current time on a 12-hour clock with an
        /// AM/PM designator, so times twelve hours apart differ only in that designator.
        /// </summary>
        public void Action_SaveLogs(string args)
        {
            string logFile_name = string.Format("Log_{0:yyyy-MM-dd_hh-mm-ss-tt}.zip", DateTime.Now);
            string logFile_path = Path.Combine(Utilities.GetLogFolderPath(this._name), logFile_name);

            // The folder is created first, if needed, because the zip entries are written to a
            // path inside it.
            if (!Directory.Exists(Path.GetDirectoryName(logFile_path)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(logFile_path));
            }

            Utilities.ZipCreateEntry(logFile_path, "Fault.csv", Fault.GetLogCSV());
            Utilities.ZipCreateEntry(logFile_path, "Servo.csv", Servo.GetLogCSV());
            Utilities.ZipCreateEntry(logFile_path, "Status.csv", Log.GetLogCSV());

            if (Log != null)
                Log.Add("Log File(s) Saved", LogType.Status);
        }
        #endregion Methods (Public - Action)

        #region Methods (Interface - Audio)

        /// <summary>
        /// Manages the looping door-ajar sound and is meant to be polled. The loop starts only
        /// while connected, with the DoorBelt fault active and PlayDoorAjar enabled. It also needs
        /// the loop to be silent, VoiceWatch to be past 5000 ms and no earlier timeout. Any
        /// disconnect stops the loop.
        /// </summary>
        public void PollAudio()
        {
            if (IsConnected)
            {
                // Door Ajar
                if (Fault.IsFault(FaultsX01.DoorBelt) &&
                    Settings.GetBool(SettingsX01.PlayDoorAjar))
                {
                    // The 5000 ms check on VoiceWatch keeps the loop from starting within five
                    // seconds of the last voice output.
                    if (!AudioManager.IsDoorAjarPlaying &&
                        AudioManager.VoiceWatch.ElapsedMilliseconds > 5000 &&
                        !timeOut)
                    {
                        AudioManager.PlayDoorAjarLoop();
                    }

                    // A TimeoutDoorAjar of 0 or less turns the timeout off, so the loop runs until
                    // the fault clears. Example: a value of 2 stops the loop once DoorAjarWatch
                    // passes two minutes, then sets timeOut so the loop stays off.
                    if (AudioManager.IsDoorAjarPlaying &&
                        (Settings.GetDouble(SettingsX01.TimeoutDoorAjar) > 0) &&
                        (AudioManager.DoorAjarWatch.Elapsed > TimeSpan.FromMinutes(Settings.GetDouble(SettingsX01.TimeoutDoorAjar))))
                    {
                        AudioManager.StopDoorAjarLoop();
                        this.timeOut = true;
                    }
                }
                else
                {
                    if (AudioManager.IsDoorAjarPlaying)
                    {
                        AudioManager.StopDoorAjarLoop();
                    }

                    //makes sure the sound begins again if the issue is rectified without a disconnect
                    this.timeOut = false;
                }
            }
            else
            {
                if (AudioManager.IsDoorAjarPlaying)
                {
                    AudioManager.StopDoorAjarLoop();
                }
            }
        }

        /// <summary>
        /// The emergency-stop, seat-belt and PlaySpeak methods play only when PlayNotifications is
        /// on. The end-session message is gated by its own setting and ignores PlayNotifications.
        /// </summary>
        public void PlayEmergencyStopNotification()
        {
            if (Settings.GetBool(SettingsX01.PlayNotifications))
            {
                AudioManager.PlayEmergencyStop();
            }
        }

        public void PlaySeatBeltDoorNotification()
        {
            if (Settings.GetBool(SettingsX01.PlayNotifications))
            {
                AudioManager.PlaySeatBeltDoor();
            }
        }

        public void PlayEndSessionNotification()
        {
            if(Settings.GetBool(SettingsX01.PlayEndSessionNotification))
            {
                AudioManager.PlaySpeak(Settings.GetString(SettingsX01.NotificationEndSessionText));
            }
        }

        public void PlaySpeak(string message)
        {
            if (Settings.GetBool(SettingsX01.PlayNotifications))
            {
                AudioManager.PlaySpeak(message);
            }
        }

        #endregion Methods (Interface - Audio)

        #region Methods (Interface - Calibration)

        /// <summary>
        /// Accepts the value only if Configuration validates it. Marking it forced before
        /// UpdateCalibration means the value is stored locally but never written to the controller.
        /// Returns false and leaves everything unchanged for an invalid value.
        /// </summary>
        public bool ForceCalibration(double inchesCalibration)
        {
            bool result = false;

            if (Configuration.IsCalibrationValid(inchesCalibration) == true)
            {
                Configuration.StrutCalibrationForced = true;

                UpdateCalibration(inchesCalibration);

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Reads the calibration from the controller and keeps it only if valid. Clearing the
        /// forced flag first lets UpdateCalibration write the value back to the controller while
        /// connected.
        /// </summary>
        public bool ReadCalibration()
        {
            bool result = false;

            double inchesCalibration = Command.GetCalibration();

            if (Configuration.IsCalibrationValid(inchesCalibration) == true)
            {
                Configuration.StrutCalibrationForced = false;

                UpdateCalibration(inchesCalibration);

                result = true;
            }

            return result;
        }

        /// <summary>
        /// The forced flag is cleared along with the reset, so a later UpdateCalibration can send
        /// to the controller again.
        /// </summary>
        public void SetDefaultCalibration()
        {
            Configuration.StrutCalibrationForced = false;
            Configuration.SetDefaultCalibration();
        }

        /// <summary>
        /// Checks each servo's controller torque offset on its own. A valid offset is applied. An
        /// invalid one is replaced with 0 and makes the result false, but the loop still goes on to
        /// the remaining servos. With no servos, the result is true.
        /// </summary>
        public bool ReadTorqueCalibration()
        {
            bool result;

            result = true;

            foreach (ServoItem iServo in Servo.Items)
            {
                double torqueCalibration;

                torqueCalibration = Command.GetTorqueOffset(iServo.Index);

                if (iServo.IsTorqueCalibrationValid(torqueCalibration) == true)
                {
                    iServo.SetTorqueOffset(torqueCalibration);
                }
                else
                {
                    result = false;

                    iServo.SetTorqueOffset(0);
                }
            }

            return result;
        }

        /// <summary>
        /// Sends every servo's stored offset first, then calls UpdateTorqueOffset once to apply
        /// them together. Nothing is sent while disconnected.
        /// </summary>
        public void UpdateTorqueCalibration()
        {
            if (IsConnected == true)
            {
                foreach (ServoItem iServo in Servo.Items)
                {
                    Command.SetTorqueOffset(iServo.Index, iServo.GetTorqueOffset());
                }

                Command.UpdateTorqueOffset();
            }
        }

        /// <summary>
        /// The value is always stored in Configuration. It goes to the controller only when
        /// connected and not forced.
        /// </summary>
        public void UpdateCalibration(double inchesCalibration)
        {
            if (IsConnected == true)
            {
                if (Configuration.StrutCalibrationForced == false)
                {
                    Command.SetCalibration(inchesCalibration);
                }
            }

            Configuration.SetCalibration(inchesCalibration);
        }

        #endregion Methods (Interface - Calibration)
        /// <summary>
        /// Pushes changed configuration into the managers in a fixed order. The sample rates and
        /// history limits come first. Next, the servo and geometry strut calibration are set.
        /// GeometryForward is rebuilt only after Geometry has its calibration, because it is built
        /// from Geometry.Configuration. The current profile key is reselected last, against the
        /// updated objects.
        /// </summary>
        public void Configuration_Changed()
        {
            // Cueing
            Cueing.SetGeometrySampleRate(Configuration.Period_ms, false);
            // The same period in milliseconds goes to both the geometry sample rate and the cueing
            // sample rate.
            Cueing.SetSampleRate(Configuration.Period_ms);
            Cueing.SetSampleLimit(Configuration.CueingHistorySample_ct);
            Servo.SetSampleLimit(Configuration.ServoHistorySample_ct);

            // Servo
            Servo.SetAllLinearCalibrationInches(Configuration.StrutCalibrationInches, Configuration.StrutCenterInches);

                // Geometry
                Geometry.SetCalibration(Configuration.StrutCalibrationInches, Configuration.StrutCenterInches);
                // Replaces the previous GeometryForward instance. LogicCLOSE closes only whichever
                // instance is current when it runs.
                GeometryForward = new GeometryManager(Geometry.Configuration, true);

                // Profile
                Profile.OnProfileSelected(Profile.SelectedProfileKey);
        }

        #region Methods (Interface Functions)

        /// <summary>
        /// Called repeatedly. Each call advances the active init or close sequence by at most one
        /// step; the first call asks for the init.
        /// </summary>
        public void PollInitClose()
        {
            // Waiting for action
            switch (InitClose.State)
            {
                // InitClose.Init is called only while no init has been requested, so repeated
                // polls in this state ask for it once.
                case InitCloseState.None:
                    // The host only polls: the first poll asks for the init
                    if (!InitClose.IsInitRequested)
                    {
                        InitClose.Init();
                    }
                    break;
                case InitCloseState.Init:
                    // Initialize
                    LogicINIT();
                    break;
                case InitCloseState.Close:
                    // Close
                    LogicCLOSE();
                    break;
            }
        }
        #endregion Methods (Interface Functions)
        #region Methods (Interface - LOGIC)
        /// <summary>
        /// The sequence Step is read on every call, and each case ends by scheduling the next step
        /// with NextMS, or by finishing. Steps: log the variant, call SetupObjects, log completion
        /// with a 500 ms delay, auto-connect if set up, then report Success. Any exception ends the
        /// sequence and reports Failed.
        /// </summary>
        public void LogicINIT()
        {
            string LOGIC = "INIT";

            InitClose.Sequence.Increment(LOGIC);

            try
            {
                switch (InitClose.Sequence.Step)
                {
                    case 1:
                        // Log
                        Log.Add(LOGIC + ": " + Description.Variant, LogType.Indent);

                        // Delay
                        InitClose.Sequence.NextMS(10);
                        break;
                    case 2:
                        SetupObjects();

                        // Delay
                        InitClose.Sequence.NextMS(10);
                        break;
                    case 3:
                        // Log
                        Log.Add(LOGIC + ": Complete", LogType.Indent);

                        // Delay
                        InitClose.Sequence.NextMS(500);
                        break;
                    case 4:
                        //Only connect if we were initialized and auto-connect is enabled
                        if (IsInitialized &&
                            (Settings.GetBool(SettingsX01.AutoConnect) == true) &&
                            (Settings.GetString(SettingsX01.ControllerAddress) != string.Empty))
                        {
                            // Log
                            Log.Add(LOGIC + ": Auto Connecting...", LogType.Indent);
                            Network.Connect();
                        }

                        // Delay
                        InitClose.Sequence.NextMS(10);
                        break;
                    case 5:
                        InitClose.Sequence.Complete();
                        InitClose.Sequence.Stop();
                        InitClose.OnInitComplete(InitCloseResult.Success);
                        break;
                }
            }
            catch (Exception error)
            {
                // Fault
                Log.Add(LOGIC + ": " + error.Message, LogType.Error);

                // Complete
                InitClose.Sequence.Complete();
                InitClose.Sequence.Stop();
                InitClose.OnInitComplete(InitCloseResult.Failed);
            }
        }
        /// <summary>
        /// Shuts down in order. It disconnects and waits, saves profiles, saves settings, then
        /// closes Geometry, GeometryForward and GeometryRelay. If the platform was never
        /// initialized, step 1 finishes at once. An exception also calls OnCloseComplete, so a
        /// close always reports completion.
        /// </summary>
        public void LogicCLOSE()
        {
            string LOGIC = "CLOSE";

            InitClose.Sequence.Increment(LOGIC);

            try
            {
                switch (InitClose.Sequence.Step)
                {
                    case 1:
                        if (IsInitialized == false)
                        {
                            InitClose.Sequence.Complete();
                            InitClose.Sequence.Stop();
                            InitClose.OnCloseComplete();
                        }
                        else
                        {
                            // Log
                            Log.Add(LOGIC + ": Disconnecting...", LogType.Indent);

                            // Net Disconnect
                            Network.Disconnect();
                        }
                        break;
                    case 2:

                        // Retry keeps the sequence on this step, so later polls wait here until
                        // the network disconnect sequence reports complete.
                        if (!Network.NetworkSequence.IsComplete)
                        {
                            InitClose.Sequence.Retry();
                        }
                        else
                        {
                            // Delay
                            InitClose.Sequence.NextMS(10);
                        }
                        break;
                    case 3:
                        // Log
                        Log.Add(LOGIC + ": Saving Profiles...", LogType.Indent);

                        // Save Profiles
                        SaveProfiles();
                        SavePreferredProfiles();

                        // Delay
                        InitClose.Sequence.NextMS(10);
                        break;
                    case 4:
                        // Log
                        Log.Add(LOGIC + ": Saving Settings...", LogType.Indent);

                        // Save Settings
                        SaveSettings();

                        // Delay
                        InitClose.Sequence.NextMS(10);
                        break;
                    case 5:
                        // Log
                        Log.Add(LOGIC + ": Closing Geometry...", LogType.Indent);

                        // We don't want these anymore, close up
                        if (Geometry != null)
                        {
                            Geometry.Close();
                        }

                        if (this.GeometryForward != null)
                        {
                            this.GeometryForward.Close();
                        }

                        // Delay
                        InitClose.Sequence.NextMS(10);
                        break;
                    case 6:
                        // Log
                        Log.Add(LOGIC + ": Closing Geometry Relay...", LogType.Indent);

                        // We don't want these anymore, close up
                        if (GeometryRelay != null)
                        {
                            GeometryRelay.Close();
                        }

                        // Delay
                        InitClose.Sequence.NextMS(10);
                        break;
                    case 7:
                        // Log
                        Log.Add(LOGIC + ": Complete", LogType.Indent);

                        // Delay
                        InitClose.Sequence.NextMS(10);
                        break;
                    case 8:
                        InitClose.Sequence.Complete();
                        InitClose.Sequence.Stop();
                        InitClose.OnCloseComplete();
                        break;
                }
            }
            catch (Exception error)
            {
                // Fault
                Log.Add(LOGIC + ": " + error.Message, LogType.Error);

                // Complete
                InitClose.Sequence.Complete();
                InitClose.Sequence.Stop();
                InitClose.OnCloseComplete();
            }
        }
        #endregion Methods (Interface - LOGIC)
        #region Methods (Interface - Functions)

        /// <summary>
        /// State is set before the sequence starts, so the next PollInitClose call routes to
        /// LogicINIT. InitClose_Close does the same for LogicCLOSE.
        /// </summary>
        public void InitClose_Init()
        {
            // Start Logic
            InitClose.State = InitCloseState.Init;
            InitClose.Sequence.Start();
        }

        public void InitClose_Close()
        {
            // Start Logic
            InitClose.State = InitCloseState.Close;
            InitClose.Sequence.Start();
        }
        #endregion Methods (Interface - Functions)
        #endregion Methods (Interface)

        #region Methods (Platform Update)

        /// <summary>
        /// pCueing is checked because the performance items may not exist yet. PollCueing runs
        /// under Cueing.InfoLock, so other code taking the same lock never sees a half-updated
        /// cueing state.
        /// </summary>
        public void TickCueing()
        {
            if (pCueing != null)
                pCueing.Poll();

            lock (Cueing.InfoLock)
            {
                PollCueing();
            }
        }

        /// <summary>
        /// While attract mode is on, this selects the "Default - Attract" alt profile once.
        /// UseAltProfile is set only around UpdateCueingProfile, so that one update reads the alt
        /// profile and the flag is cleared again. On leaving attract mode, a single update with the
        /// flag off returns cueing to the normal profile.
        /// </summary>
        private void VerifyAttract()
        {
            if (ModuleManager.IsAttract)
            {
                if (!didAltProfile)
                {
                    // Begin viewing alt profile
                    Profile.SelectAltByKey(@"Default - Attract", true);
                    Profile.UseAltProfile = true;

                    UpdateCueingProfile();
                    Profile.UseAltProfile = false;

                    didAltProfile = true;
                }
            }
            else
            {
                if (didAltProfile)
                {
                    // Stop viewing alt profile
                    UpdateCueingProfile();

                    didAltProfile = false;
                }
            }
        }
        #endregion Methods (Platform Update)
    }
}
