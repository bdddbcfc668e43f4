/*
 * Builds this platform's managers and runs one logic pass per poll. Each Setup method creates one
 * manager, attaches this class's handlers to its events and logs success; any exception is logged
 * as an error and rethrown to the caller. The Setup methods depend on one another through shared
 * fields: SetupProfileDefaults and SetupProfile use the Profile that SetupProfileAttributes
 * creates, and SetupStatistics, SetupCueing and SetupActions read Servo, so those must run first.
 * PollLogic reads State, Parameter, Settings, Cueing and Command on every pass, so all of them
 * must be set before polling starts. PollLogic dispatches to per-state handlers, then advances the
 * relay, park, off-track and motion timeouts.
 */
using PlatformCommon;
using PlatformCommon.Galil;
using PlatformCommon.Interface;
using PlatformCommon.Pages;
using PlatformCommon.Profile;
using static PlatformCommon.Profile.ProfileCommon;
using Platforms.Base.X01.Pages;
using System;
using System.Threading;

namespace Platforms.Base.X01
{
    public abstract partial class PlatformX01 : IPlatform
    {
        #region Setup

        /// <summary>
        /// Reads the linear and rotation tuning keys from settings and passes each string to Servo
        /// separately. This method has no try/catch, so a failure reaches the caller without a log
        /// entry.
        /// </summary>
        public void UpdateServoTuning()
        {
            Servo.SetLinearTuningByKey(Settings.GetString(SettingsX01.LinearServoTuningKey));
            Servo.SetRotationTuningByKey(Settings.GetString(SettingsX01.RotationServoTuningKey));
        }

        /// <summary>
        /// Replaces TelemetryInfo with a new instance on every call. The catch block follows the
        /// pattern used by every Setup method in this file: it logs an error line and rethrows, so
        /// the caller still sees the exception.
        /// </summary>
        public virtual void SetupTelemetry()
        {
            try
            {
                TelemetryInfo = new TelemetryInfo();
                Log.Add("Telemetry Manager Initialized", LogType.Message);
            }
            catch (Exception ex)
            {
                Log.Add("Telemetry Manager Failed to Initialize", LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Each call creates a new StateManager and subscribes five handlers to it. Nothing
        /// unsubscribes them, so a previous instance keeps its handlers attached after State is
        /// replaced.
        /// </summary>
        public virtual void SetupStates()
        {
            try
            {
                State = new StateManager();
                State.StateChanged += State_Changed;
                State.StateRequestValid += State_RequestValid;
                State.StateRequestInvalid += State_RequestInvalid;
                State.StateLocked += State_Locked;
                State.StateUnlocked += State_Unlocked;
                Log.Add("State Manager Initialized", LogType.Message);
            }
            catch (Exception ex)
            {
                Log.Add("State Manager Failed to Initialize", LogType.Error);
                throw ex;
            }
        }

        public virtual void SetupProfileAttributes()
        {
            try
            {
                Profile = new ProfileManager(_units: true, _bIgnoreReadOnly: false, _bIgnoreVisible: false, _bIgnoreOnState: false);
                Profile.ProfileItemChanged += ProfileItem_Changed;
                Profile.ProfileSelected += Profile_Changed;
                Profile.ProfileUpdated += Profile_Updated;
                Profile.ProfileRemoved += Profile_Removed;
                Profile.ProfileAdded += Profile_Added;
                Profile.AddExtraType(typeof(HotKeyItem));
                Profile.GenerateAttributes(typeof(Profile_01));

                // These overrides must run after GenerateAttributes, because GetAttributes looks
                // up attributes generated from Profile_01. Values set here replace the generated
                // default, min, max and optimal band for the pitch offset.
                ProfileAttribute pitchOffsetSetting = Profile.GetAttributes(Profile_01.PitchOffsetSetting);
                pitchOffsetSetting.DefaultValue = 17d;
                pitchOffsetSetting.Min = 130;
                pitchOffsetSetting.Max = 200;
                pitchOffsetSetting.OptimalStart = 50;
                pitchOffsetSetting.OptimalEnd = 90;

                // Roll offset gets its own default, range and optimal band. The values are written
                // in the same order as for pitch.
                ProfileAttribute rollOffsetSetting = Profile.GetAttributes(Profile_01.RollOffsetSetting);
                rollOffsetSetting.DefaultValue = 100d;
                rollOffsetSetting.Min = 600;
                rollOffsetSetting.Max = 1200;
                rollOffsetSetting.OptimalStart = 10;
                rollOffsetSetting.OptimalEnd = 90;

                // These four attributes only have their default replaced. Their generated limits
                // are left unchanged.
                Profile.GetAttributes(Profile_01.VolHighway).DefaultValue = 50d;
                Profile.GetAttributes(Profile_01.VolCollisionBrakes).DefaultValue = 50d;
                Profile.GetAttributes(Profile_01.PitchBiasAngle).DefaultValue = 17d;
                Profile.GetAttributes(Profile_01.RollBiasAngle).DefaultValue = 100d;

                // Hides each attribute tied to a geometry that this configuration lacks. HasFlag
                // requires every bit of item.Geometry to be set in HasGeometry. For example, an
                // attribute tagged with two geometry flags stays visible only if the configuration
                // has both. Attributes with None are skipped. This loop only sets Visible to false
                // and never back to true, so it cannot undo a hide made elsewhere.
                foreach (ProfileAttribute item in Profile.Attributes)
                {
                    if (item.Geometry != ProfileGeometry.None)
                    {
                        if (!Configuration.HasGeometry.HasFlag(item.Geometry))
                        {
                            item.Visible = false;
                        }
                    }
                }

                // The tether attributes are adjusted only on tethered configurations. Without a
                // tether they keep whatever GenerateAttributes gave them.
                if (Configuration.HasTether)
                {
                    ProfileAttribute tetherMaxStroke = Profile.GetAttributes(Profile_01.TetherMaxStroke);
                    tetherMaxStroke.DefaultValue = 180d;
                    tetherMaxStroke.Max = 1800;

                    ProfileAttribute tetherConfigKd = Profile.GetAttributes(Profile_01.TetherConfigKd);
                    tetherConfigKd.DefaultValue = 7.5;
                    tetherConfigKd.Min = 10;
                }

                Log.Add("Profile Manager Initialized", LogType.Message);
            }
            catch (Exception ex)
            {
                Log.Add("Profile Manager Failed to Initialize", LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Requires Profile from SetupProfileAttributes; if Profile is null, the
        /// NullReferenceException is logged here and rethrown. GenerateDefaultProfile must run
        /// before GetExtraDefaults, which reads Profile.DefaultProfile. Passing false adds only the
        /// generated default profile.
        /// </summary>
        public virtual void SetupProfileDefaults(bool extraDefaults = true)
        {
            try
            {
                Profile.GenerateDefaultProfile();

                if (extraDefaults)
                {
                    Profile.Add(ProfileCommon.GetExtraDefaults(Profile.DefaultProfile));
                }

                Log.Add("Profile Defaults Loaded", LogType.Message);
            }
            catch (Exception ex)
            {
                Log.Add("Profile Defaults Failed to Load", LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Loads the stored profiles under this platform's Name and checks them against the
        /// generated attributes. It then adds the hotkey default profiles and registers hotkeys
        /// under the same Name. Selecting by SelectedProfileKey comes last, so the key is looked up
        /// in the list after loading, verification and the hotkey additions.
        /// </summary>
        public virtual void SetupProfile()
        {
            try
            {
                Profile.LoadFromFile(Name);
                Profile.VerifyProfilesWithAttributes();
                Profile.AddDefaultProfilesForHotKey();
                Profile.RegisterHotKeys(Name);
                Profile.SelectByKey(Profile.SelectedProfileKey, true, true);
                Log.Add("Profiles Loaded", LogType.Message);
            }
            catch (Exception ex)
            {
                Log.Add("Profiles Failed to Load", LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// The manager receives this platform. Its Module_Changed handler is attached before
        /// LoadPreferredProfiles runs, so a module change raised during or after loading reaches
        /// it.
        /// </summary>
        public virtual void SetupPreferredProfile()
        {
            try
            {
                PreferredProfile = new PreferredProfileManager(this);
                ModuleManager.ModuleChanged += PreferredProfile.Module_Changed;
                LoadPreferredProfiles();
                Log.Add("Preferred Profile Manager Initialized", LogType.Message);
            }
            catch (Exception ex)
            {
                Log.Add("Preferred Profile Manager Failed to Initialize", LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Registers the fixed statistics first. Six items, all with keys starting "ACT", are
        /// marked Persistent = false. The rest leave Persistent at the StatisticItem default. The
        /// format strings control display; for example, "{0:0.0}C" shows 45.67 as "45.7C".
        /// </summary>
        public virtual void SetupStatistics()
        {
            try
            {
                Statistics = new StatisticsManager();
                Statistics.AddItem(new StatisticItem("CONDUR", "Connected Duration", StatisticType.TimeSpan, "{0}"));
                Statistics.AddItem(new StatisticItem("AMPDUR", "Amp Powered Duration", StatisticType.TimeSpan, "{0}"));
                Statistics.AddItem(new StatisticItem("ACTRSP", "Total Respawn Events", StatisticType.Amount, "{0:0}x") { Persistent = false });
                Statistics.AddItem(new StatisticItem("ACTSYN", "Total Sync Events", StatisticType.Amount, "{0:0}x") { Persistent = false });
                Statistics.AddItem(new StatisticItem("ACTCRH", "Total Crash Events", StatisticType.Amount, "{0:0}x") { Persistent = false });
                Statistics.AddItem(new StatisticItem("ACTDUR", "Total Duration", StatisticType.TimeSpan, "{0}") { Persistent = false });
                Statistics.AddItem(new StatisticItem("ACTDST", "Total Distance", StatisticType.Distance, "{0:N}m cts") { Persistent = false });
                Statistics.AddItem(new StatisticItem("ACTTMP", "Highest Temperature", StatisticType.Temperature, "{0:0.0}C") { Persistent = false });
                Statistics.AddItem(new StatisticItem("ESTDUR", "EStop Duration", StatisticType.TimeSpan, "{0}"));
                Statistics.AddItem(new StatisticItem("CONCYC", "Connect Cycles", StatisticType.Amount, "{0:0}x"));
                Statistics.AddItem(new StatisticItem("AMPCYC", "Amp Power Cycles", StatisticType.Amount, "{0:0}x"));
                Statistics.AddItem(new StatisticItem("ESTCYC", "EStop Cycles", StatisticType.Amount, "{0:0}x"));
                Statistics.AddItem(new StatisticItem("MAXTMP", "Highest Temperature", StatisticType.Temperature, "{0:0.0}C"));

                // Each of the seven loops below walks every servo and builds its key from a prefix
                // plus the servo's axis letter. The letter comes from GUtil.GetAxisLetter applied
                // to the servo's index. Because each loop finishes all servos before the next
                // begins, items are added grouped by kind. With n servos the loops add 7n items.
                // "{0:N0} cts" shows 1234.5 as "1,235 cts" under a culture that uses comma
                // grouping.
                foreach (ServoItem servo in Servo.Items)
                {
                    string servoletter = GUtil.GetAxisLetter(Servo.GetIndexFromName(servo.Name));
                    Statistics.AddItem(new StatisticItem("HERR" + servoletter, "Highest Error Axis " + GUtil.GetAxisLetter(Servo.GetIndexFromName(servo.Name)), StatisticType.Temperature, "{0:N0} cts"));
                }
                foreach (ServoItem servo in Servo.Items)
                {
                    string servoletter = GUtil.GetAxisLetter(Servo.GetIndexFromName(servo.Name));
                    Statistics.AddItem(new StatisticItem("HCRERR" + servoletter, "Highest Com Ref Error Axis " + GUtil.GetAxisLetter(Servo.GetIndexFromName(servo.Name)), StatisticType.Temperature, "{0:N0} cts"));
                }
                foreach (ServoItem servo in Servo.Items)
                {
                    string servoletter = GUtil.GetAxisLetter(Servo.GetIndexFromName(servo.Name));
                    Statistics.AddItem(new StatisticItem("HCEERR" + servoletter, "Highest Com Enc Error Axis " + GUtil.GetAxisLetter(Servo.GetIndexFromName(servo.Name)), StatisticType.Temperature, "{0:N0} cts"));
                }
                foreach (ServoItem servo in Servo.Items)
                {
                    string servoletter = GUtil.GetAxisLetter(Servo.GetIndexFromName(servo.Name));
                    Statistics.AddItem(new StatisticItem("HGHVEL" + servoletter, "Highest Velocity Axis " + GUtil.GetAxisLetter(Servo.GetIndexFromName(servo.Name)), StatisticType.Temperature, "{0:N0} cts/s"));
                }
                foreach (ServoItem servo in Servo.Items)
                {
                    string servoletter = GUtil.GetAxisLetter(Servo.GetIndexFromName(servo.Name));
                    // Torque uses two-decimal formatting, so 3.456 appears as "3.46A". The RMS
                    // loop below uses the same precision with an "ARMS" suffix.
                    Statistics.AddItem(new StatisticItem("HGHTRQ" + servoletter, "Highest Torque Axis " + GUtil.GetAxisLetter(Servo.GetIndexFromName(servo.Name)), StatisticType.Temperature, "{0:0.00}A"));
                }
                foreach (ServoItem servo in Servo.Items)
                {
                    string servoletter = GUtil.GetAxisLetter(Servo.GetIndexFromName(servo.Name));
                    Statistics.AddItem(new StatisticItem("HGHRMS" + servoletter, "Highest Torque RMS Axis " + GUtil.GetAxisLetter(Servo.GetIndexFromName(servo.Name)), StatisticType.Temperature, "{0:0.00}ARMS"));
                }
                foreach (ServoItem servo in Servo.Items)
                {
                    string servoletter = GUtil.GetAxisLetter(Servo.GetIndexFromName(servo.Name));
                    Statistics.AddItem(new StatisticItem("TTLDSTM" + servoletter, "Total Distance Axis " + GUtil.GetAxisLetter(Servo.GetIndexFromName(servo.Name)), StatisticType.Distance, "{0:N}m cts"));
                }
                // This all-axis total uses the bare prefix with no axis letter. The per-axis keys
                // above are the same prefix with a letter appended.
                Statistics.AddItem(new StatisticItem("TTLDSTM", "Total Distance All Axis", StatisticType.Distance, "{0:N}m cts"));
                Log.Add("Statistics Manager Initialized", LogType.Message);
            }
            catch (Exception ex)
            {
                Log.Add("Statistics Manager Failed to Initialize", LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Faults are generated from the FaultsX01 type, and the FaultEvent handler is attached
        /// afterwards. In virtual mode the DataRecord fault is bypassed.
        /// </summary>
        public virtual void SetupFaults()
        {
            try
            {
                Fault = new FaultManager();
                Fault.GenerateFaults(typeof(FaultsX01));
                Fault.FaultEvent += Fault_Event;

                if (_virtual)
                {
                    Fault.SetBypass(FaultsX01.DataRecord, true);
                }

                Log.Add("Fault Manager Initialized", LogType.Message);
            }
            catch (Exception ex)
            {
                Log.Add("Fault Manager Failed to Initialize", LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// The three strut arrays are sized to the number of linear servos, so Servo must already
        /// be set. For example, six linear servos give three new six-element arrays, each starting
        /// at 0.0. The geometry sample rate and the general sample rate both come from
        /// Configuration.Period_ms.
        /// </summary>
        public virtual void SetupCueing()
        {
            try
            {
                Cueing = new CueingManager(Configuration.CueingHistorySample_ct);
                Cueing.SetGeometrySampleRate(Configuration.Period_ms);
                Cueing.StrutPosition = new double[Servo.GetCountByType(ServoType.Linear)];
                Cueing.StrutGeometryEncoder = new double[Servo.GetCountByType(ServoType.Linear)];
                Cueing.StrutGeometryReference = new double[Servo.GetCountByType(ServoType.Linear)];
                Cueing.SetSampleRate(Configuration.Period_ms);
                Log.Add("Cueing Manager Initialized", LogType.Message);
            }
            catch (Exception ex)
            {
                Log.Add("Cueing Manager Failed to Initialize", LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Registers twelve timing items, all sharing the same Configuration.PerfSamples sample
        /// count. Each item is also stored in its own field (pMain, pNetwork and so on), so it can
        /// be used directly without a lookup through Performance.
        /// </summary>
        public virtual void SetupPerformance()
        {
            try
            {
                Performance = new PerformanceManager();
                Performance.AddItem(pMain = new PerformanceItem("Main", Configuration.PerfSamples));
                Performance.AddItem(pNetwork = new PerformanceItem("Network", Configuration.PerfSamples));
                Performance.AddItem(pAudio = new PerformanceItem("Audio", Configuration.PerfSamples));
                Performance.AddItem(pDataRecord = new PerformanceItem("DataRecord", Configuration.PerfSamples));
                Performance.AddItem(pDataRecordCopy = new PerformanceItem("DataRecordCopy", Configuration.PerfSamples));
                Performance.AddItem(pLogic = new PerformanceItem("Logic", Configuration.PerfSamples));
                Performance.AddItem(pCueing = new PerformanceItem("Cueing", Configuration.PerfSamples));
                Performance.AddItem(pCueingGeometry = new PerformanceItem("CueingGeometry", Configuration.PerfSamples));
                Performance.AddItem(pFaultsAndInputs = new PerformanceItem("FaultsAndInputs", Configuration.PerfSamples));
                Performance.AddItem(pServo = new PerformanceItem("Servo", Configuration.PerfSamples));
                Performance.AddItem(pStatistics = new PerformanceItem("Statistics", Configuration.PerfSamples));
                Performance.AddItem(pGeometry = new PerformanceItem("Geometry", Configuration.PerfSamples));
                Log.Add("Performance Manager Initialized", LogType.Message);
            }
            catch (Exception ex)
            {
                Log.Add("Performance Manager Failed to Initialize", LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Connects the manager's browse, connect, disconnect and close requests to this platform's
        /// handlers.
        /// </summary>
        public virtual void SetupNetwork()
        {
            try
            {
                Network = new NetworkManager();
                Network.BrowseRequest += Network_Browse;
                Network.ConnectRequest += Network_Connect;
                Network.DisconnectRequest += Network_Disconnect;
                Network.CloseRequest += Network_Close;
                Log.Add("Network Manager Initialized", LogType.Message);
            }
            catch (Exception ex)
            {
                Log.Add("Network Manager Failed to Initialize", LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Writes the current managed thread id to the console before creating anything.
        /// CommandManager is created after GalilManager, and GetVersion is called before Virtual is
        /// set, so the version query runs in virtual mode too. The error text points to the Galil
        /// COM library as the thing to check when construction fails.
        /// </summary>
        public virtual void SetupGalil()
        {
            try
            {
                Console.WriteLine("Galil Thread: " + Thread.CurrentThread.ManagedThreadId);

                Galil = new GalilManager(GalilType.Servo);
                Command = new CommandManager(this);
                Galil.GetVersion();

                if (_virtual)
                {
                    Galil.Virtual = true;
                }

                Log.Add("Galil Manager Initialized", LogType.Message);
            }
            catch (Exception ex)
            {
                Log.Add("Galil Manager Failed to Initialize, Verify Galil COM Library is installed.", LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Registers actions under the "service", "control" and "profile" categories, each tagged
        /// with this platform's Name. The Servo null checks only guard the two rotation actions;
        /// every other action is added whether or not Servo is set.
        /// </summary>
        public virtual void SetupActions()
        {
            try
            {
                Action = new ActionManager();

                Action.Add("calibrate", "Calibrate Strut Servos", "service", this.Name, Action_Calibrate);
                Action.Add("forcepark", "Force Park Strut Servos", "service", this.Name, Action_ForcePark);
                Action.Add("settle", "Settle Strut Servos", "service", this.Name, Action_Settle);
                Action.Add("test", "Test Servos", "service", this.Name, Action_Test);
                Action.Add("torque", "Calibrate Strut Torque Offsets", "service", this.Name, Action_Torque);

                if (Servo != null && Servo.GetCountByType(ServoType.Rotation) > 0)
                {
                    Action.Add("freerotate", "Toggle Free-Rotate", "service", this.Name, Action_FreeRotate);
                }
                // Only a tethered turntable has a centre switch to calibrate against.
                if (Servo != null && Servo.GetCountByType(ServoType.Rotation) > 0 && Configuration.HasTether)
                {
                    Action.Add("calibraterotation", "Calibrate Rotation Center", "service", this.Name, Action_CalibrateRotation);
                }

                Action.Add("connect", "Connect", "control", this.Name, Action_Connect);
                Action.Add("disconnect", "Disconnect", "control", this.Name, Action_Disconnect);
                Action.Add("motiontoggle", "Toggle Motion", "control", this.Name, Action_MotionToggle);
                Action.Add("motionon", "Motion On", "control", this.Name, Action_MotionOn);
                Action.Add("motionoff", "Motion Off", "control", this.Name, Action_MotionOff);
                Action.Add("motionoffdisable", "Motion Off and Disable", "control", this.Name, Action_MotionOffDisable);
                Action.Add("park", "Enable/Park", "control", this.Name, Action_Park);
                Action.Add("disable", "Disable", "control", this.Name, Action_Disable);
                Action.Add("center", "Center", "control", this.Name, Action_Center);
                Action.Add("active", "Active", "control", this.Name, Action_Active);
                Action.Add("estop", "Software EStop", "control", this.Name, Action_EStop);
                Action.Add("clearfault", "Clear Faults", "control", this.Name, Action_ClearFault);
                Action.Add("selectprofile", "Select Profile", "profile", this.Name, Action_SelectProfile, true);
                Action.Add("togglesimple", "Toggle Simple/Advanced", "control", this.Name, Action_SimpleToggle);
                Action.Add("motionattract", "Motion On with Attract", "control", this.Name, Action_MotionOnAttract);
                Action.Add("motiontimeout", "Motion On with Timeout", "control", this.Name, Action_MotionOnTimeout, true);
                Action.Add("motiontimeoutset", "Motion Timeout Set", "control", this.Name, Action_MotionTimeoutSet, true);
                Action.Add("savelogs", "Save All Logs", "control", this.Name, Action_SaveLogs);

                Log.Add("Action Manager Initialized", LogType.Message);
            }
            catch (Exception ex)
            {
                Log.Add("Action Manager Failed to Initialize", LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Registers the pages in display order. Only the "platform" page uses ResourceCommon and
        /// omits Name. Unlike the other Setup methods, this one logs nothing on success.
        /// </summary>
        public virtual void SetupPages()
        {
            try
            {
                Page = new PageManager();
                Page.Add("platform", "Platform", typeof(pagePlatform), ResourceCommon.platform);
                Page.Add("profile", "Profile", typeof(pageProfile), Resource.profile2, this.Name);
                Page.Add("monitor", "Monitor", typeof(pageMonitor), Resource.monitor, this.Name);
                Page.Add("sessions", "Sessions", typeof(pageSession), Resource.session, this.Name);
                Page.Add("connection", "Connection", typeof(pageConnection), Resource.connect, this.Name);
                Page.Add("terminal", "Terminal", typeof(pageTerminal), Resource.terminal2, this.Name);
                Page.Add("settings", "Settings", typeof(pageSettings), Resource.settings2, this.Name);
                Page.Add("service", "Service", typeof(pageService), Resource.service, this.Name);
                Page.Add("debug", "Debug", typeof(pageDebug), Resource.debug, this.Name);
            }
            catch (Exception ex)
            {
                Log.Add("Page Manager Failed to Initialize", LogType.Error);
                throw ex;
            }
        }

        #endregion

        #region Poll

        #region Poll Logic

        /// <summary>
        /// Runs one logic pass per poll. The first part dispatches on connection, startup and
        /// enabled state; the second part checks the relay, park, off-track and motion timers in
        /// that order.
        /// </summary>
        public void PollLogic()
        {
            // While disconnected, nothing in this method runs, including the timer checks below.
            if (!IsConnected)
            {
                return;
            }

            // During Startup, a poll only marks the main sequence complete and returns. Button and
            // state logic wait for a later poll.
            if (State.IsState(StateType.Startup))
            {
                State.MainSequence.Complete();
                return;
            }

            // Button handling runs on every connected poll after startup, whether or not the
            // platform is enabled.
            LogicBUTTON();

            // LogicENABLED runs on every enabled poll. The per-state handlers run only once
            // MainSequence is complete, so they never run mid-transition. The Motion state is
            // routed to LogicNOTACTIVE. Enabled states not listed here, such as Standby, get only
            // LogicENABLED.
            if (State.Enabled)
            {
                LogicENABLED();

                if (State.MainSequence.IsComplete)
                {
                    switch (State.CurrentState)
                    {
                        case StateType.Park:
                            LogicPARK();
                            break;
                        case StateType.Center:
                            LogicCENTER();
                            break;
                        case StateType.Ready:
                            LogicREADY();
                            break;
                        case StateType.Active:
                            LogicACTIVE();
                            break;
                        case StateType.Motion:
                            LogicNOTACTIVE();
                            break;
                        case StateType.Sync:
                            LogicSYNC();
                            break;
                        case StateType.Calibrate:
                            LogicCALIBRATE();
                            break;
                        case StateType.Test:
                            LogicTEST();
                            break;
                        case StateType.Settle:
                            LogicSETTLE();
                            break;
                        case StateType.Torque:
                            LogicTORQUE();
                            break;
                    }
                }
            }
            else
            {
                // On the disabled side, only CalibrateRotation and FreeRotate have per-state
                // handlers. They are likewise gated on a completed main sequence.
                LogicDISABLED();

                if (State.MainSequence.IsComplete)
                {
 
                    switch (State.CurrentState)
                    {
                        case StateType.CalibrateRotation:
                            LogicCALIBRATEROTATION();
                            break;
                        case StateType.FreeRotate:
                            LogicFREEROTATE();
                            break;
                    }
                }
            }

            //Timer to run hardware interlock in disabled states (StateType.Standby/StateType.Diagnostic with disable timeout enabled)
            if (Parameter.Relay1Running)
            {
                //Standby/Diagnostic
                if ((State.IsState(StateType.Standby) || State.IsState(StateType.Diagnostic)))
                {
                    // A TimeoutDisable of 0 or less turns this check off. For example, with 10,
                    // once the relay timer passes 10 minutes in Standby or Diagnostic,
                    // Command.Shutdown runs if Relay1 is set. Relay1Running is then cleared either
                    // way, so the check fires only once per timer start.
                    if (Settings.GetDouble(SettingsX01.TimeoutDisable) > 0 && Parameter.Relay1Elapsed > TimeSpan.FromMinutes(Settings.GetDouble(SettingsX01.TimeoutDisable)))
                    {
                        if (Parameter.Relay1)
                        {
                            Command.Shutdown();
                            Log.Add("Hardware Interlock Enabled after " + Settings.GetDouble(SettingsX01.TimeoutDisable) + " Minute(s) " + StateType.Standby + " or " + StateType.Diagnostic, LogType.Message);
                        }

                        Parameter.Relay1Running = false;
                    }
                }
                else
                {
                    // Leaving Standby and Diagnostic stops the relay timer without any shutdown.
                    Parameter.Relay1Running = false;
                }
            }

            //Timer to shutdown servos after some time in StateType.Park
            if (Parameter.ParkTimeoutRunning && State.IsState(StateType.Park) && State.StateSequence.IsComplete)
            {
                // The park limit depends on where Park was entered from. Coming from Standby or
                // Calibrate uses TimeoutPark; any other previous state uses TimeoutParkMotion. For
                // example, with TimeoutParkMotion at 5, a platform parked after Active returns to
                // Standby once more than 5 minutes have elapsed. There is no greater-than-zero
                // guard here, so a setting of 0 fires as soon as any time has elapsed.
                if (State.LastState.Equals(StateType.Standby) || State.LastState.Equals(StateType.Calibrate))
                {
                    if (Parameter.ParkTimeoutElapsed > TimeSpan.FromMinutes(Settings.GetDouble(SettingsX01.TimeoutPark)))
                    {
                        State.SetState(StateType.Standby);
                        Log.Add("State changed to " + StateType.Standby.ToString() + " after " + Settings.GetDouble(SettingsX01.TimeoutPark) + " Minute(s) " + StateType.Park, LogType.Message);
                        Parameter.ParkTimeoutRunning = false;
                    }
                }
                else
                {
                    if (Parameter.ParkTimeoutElapsed > TimeSpan.FromMinutes(Settings.GetDouble(SettingsX01.TimeoutParkMotion)))
                    {
                        State.SetState(StateType.Standby);
                        Log.Add("State changed to " + StateType.Standby.ToString() + " after " + Settings.GetDouble(SettingsX01.TimeoutParkMotion) + " Minute(s) " + StateType.Park, LogType.Message);
                        Parameter.ParkTimeoutRunning = false;
                    }
                }
            }
            else
            {
                // The park timer is cleared whenever the platform is not in Park with a completed
                // state sequence. Nothing in this method sets it again, so it has to be restarted
                // outside this method.
                Parameter.ParkTimeoutRunning = false;
            }

            // The off-track countdown applies only in Active with a completed state sequence, and
            // only once the cueing has been on track at least once and is now off. Before the
            // first on-track moment, being off track never starts it.
            if (!Cueing.IsOnTrack && Cueing.WasOnTrackOnce && State.IsState(StateType.Active) && State.StateSequence.IsComplete)
            {
                // Starts the countdown once, copying the configured TimeoutMotionOffTrack value
                // into Parameter. A setting of 0 or less never starts it.
                if (Settings.GetDouble(SettingsX01.TimeoutMotionOffTrack) > 0 && !Parameter.MotionTimeoutOffTrackRunning)
                {
                    Parameter.MotionTimeoutOffTrackSeconds = Settings.GetDouble(SettingsX01.TimeoutMotionOffTrack);
                    Parameter.MotionTimeoutOffTrackRunning = true;
                }

                // While the countdown is active, the warning branch logs, plays the session-end
                // cue and sets the warning flag. On expiry, motion is deactivated with expired set
                // to true and the timer is stopped.
                if (Parameter.IsMotionTimeoutOffTrackActive)
                {
                    if (Parameter.IsMotionTimeoutOffTrackWarning)
                    {
                        Log.Add("Motion Timeout Warning", LogType.Warning);
                        AudioManager.PlaySessionEnd();
                        Parameter.MotionTimeoutOffTrackWarning = true;
                    }

                    if (Parameter.IsMotionTimeoutOffTrackExpired)
                    {
                        LogicDEACTIVATEMOTION(expired: true);
                        Log.Add("State changed to " + StateType.Park.ToString() + " after " + Parameter.MotionTimeoutOffTrackSeconds + " Minute(s) " + StateType.Active, LogType.Message);
                        Parameter.MotionTimeoutOffTrackRunning = false;
                    }
                }
            }
            else
            {
                // Getting back on track, or leaving a completed Active state, clears the
                // countdown. The next off-track spell starts again from the full configured value.
                Parameter.MotionTimeoutOffTrackRunning = false;
            }

            //Timer to shutdown servos while in Active
            if (Parameter.MotionTimeoutRunning && State.IsState(StateType.Active) && State.StateSequence.IsComplete)
            {
                // Unlike the off-track countdown, this timer is never started here. This block
                // only checks a timer that is already running, warns with the out-of-time cue, and
                // deactivates motion on expiry.
                if (Parameter.IsMotionTimeoutActive)
                {
                    if (Parameter.IsMotionTimeoutWarning)
                    {
                        Log.Add("Motion Timeout Warning", LogType.Warning);
                        AudioManager.PlayOutOfTime();
                        Parameter.MotionTimeoutWarning = true;
                    }

                    if (Parameter.IsMotionTimeoutExpired)
                    {
                        LogicDEACTIVATEMOTION(expired: true);
                        Log.Add("State changed to " + StateType.Park.ToString() + " after " + Parameter.MotionTimeoutMinutes + " Minute(s) " + StateType.Active, LogType.Message);
                        Parameter.MotionTimeoutRunning = false;
                    }
                }
            }
            else
            {
                // Leaving Active, or an incomplete state sequence, cancels the motion timeout.
                Parameter.MotionTimeoutRunning = false;
            }
        }

        #endregion

        #endregion
    }
}
