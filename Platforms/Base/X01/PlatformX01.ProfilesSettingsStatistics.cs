/*
 * Turns profile edits into servo, geometry and cueing limits, applies saved settings once edits
 * settle, and keeps usage statistics for the platform. A profile change flows through
 * ProfileItem_Changed, which in simple mode first derives many percent values from a few master
 * sliders, then converts limits into servo counts and symmetric geometry ranges. Settings_Changed
 * and PollSettings form a one-second debounce around UpdateSettings. PollStatistics folds each
 * servo's output into named statistics on every poll. StartActiveStatistics creates the session
 * entry that UpdateActiveStatistics refreshes at most once a second, and
 * ReadStatistics/WriteStatistics move persistent totals to and from controller variables.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Globalization;
using System.Threading;
using PlatformCommon.Interface;
using PlatformCommon;
using PlatformCommon.Galil;
using PlatformCommon.Profile;

namespace Platforms.Base.X01
{
    public abstract partial class PlatformX01 : IPlatform
    {
        public void ProfileItem_Changed(string key)
        {
            // Simple mode scales each axis slider by the master slider. For example, master 80 and
            // pitch 50 give multi 0.8 and pitch 40, which is written to the pitch accel and decel
            // rates. The repositioning and velocity groups further down are copied unscaled.
            if(Profile.SimpleMode)
            {
                var multi = Profile.GetValue(ProfileCommon.Profile_01.Percent_Master, false) * 0.01;

                var pitch = Profile.GetValue(ProfileCommon.Profile_01.Percent_Pitch, false) * multi;
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Accel_Rate_P, pitch, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Decel_Rate_P, pitch, false);

                var roll = Profile.GetValue(ProfileCommon.Profile_01.Percent_Roll, false) * multi;
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Accel_Rate_R, roll, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Decel_Rate_R, roll, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Jerk_Rate_R, roll, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Trans_Jerk_Rate_R, roll, false);

                var heave = Profile.GetValue(ProfileCommon.Profile_01.Percent_Heave, false) * multi;
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Velocity_Rate_H, heave, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Trans_Jerk_Rate_H, heave, false);

                var yaw = Profile.GetValue(ProfileCommon.Profile_01.Percent_Yaw, false) * multi;
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Jerk_Rate_Y, yaw, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Accel_Rate_Y, yaw, false);

                // A single repositioning pitch-acceleration value drives the jerk and accel of
                // every repositioning axis and the low accel.
                var pitchAccel = Profile.GetValue(ProfileCommon.Profile_01.Percent_Repositioning_Accel_P, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Repositioning_Jerk_P, pitchAccel, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Repositioning_Jerk_Y, pitchAccel, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Repositioning_Jerk_R, pitchAccel, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Repositioning_Jerk_H, pitchAccel, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Repositioning_Jerk_S, pitchAccel, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Repositioning_Jerk_G, pitchAccel, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Repositioning_Accel_Y, pitchAccel, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Repositioning_Accel_R, pitchAccel, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Repositioning_Accel_H, pitchAccel, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Repositioning_Accel_S, pitchAccel, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Repositioning_Accel_G, pitchAccel, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Low_Accel, pitchAccel, false);

                var pitchVel = Profile.GetValue(ProfileCommon.Profile_01.Percent_Repositioning_Vel_P, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Repositioning_Vel_Y, pitchVel, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Repositioning_Vel_R, pitchVel, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Repositioning_Vel_H, pitchVel, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Low_Vel, pitchVel, false);

                // Percent_Velocity, not a roll value, feeds these repositioning and rate
                // velocities despite the variable name.
                var rollVel = Profile.GetValue(ProfileCommon.Profile_01.Percent_Velocity, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Repositioning_Vel_S, rollVel, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Repositioning_Vel_G, rollVel, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Velocity_Rate_R, rollVel, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Velocity_Rate_S, rollVel, false);
                Profile.SetValuePercent(ProfileCommon.Profile_01.Percent_Velocity_Rate_G, rollVel, false);
            }

            // Update each linear and rotary servo, converting profile limits to counts
            foreach (var item in Servo.Items)
            {
                // Servos that are neither linear nor rotation keep their current accel, decel and
                // speed.
                if(item.IsType(ServoType.Linear))
                {
                    // Accel is the profile limit times counts per inch times 0.1. For example,
                    // Max_Acceleration 20 with 1000 counts per inch gives 2000; decel uses the
                    // same value. Speed has no 0.1 factor: 10 × 1000 gives 10000.
                    item.Configuration.AccelActive = (long)(Profile.GetValue(ProfileCommon.Profile_01.Max_Acceleration, false) * item.Configuration.CountsPerInch * 0.1);
                    item.Configuration.DecelActive = (long)(Profile.GetValue(ProfileCommon.Profile_01.Max_Acceleration, false) * item.Configuration.CountsPerInch * 0.1);
                    item.Configuration.SpeedActive = (long)(Profile.GetValue(ProfileCommon.Profile_01.Max_Velocity, false) * item.Configuration.CountsPerInch);
                }
                else if (item.IsType(ServoType.Rotation))
                {
                    item.Configuration.AccelActive = (long)(Profile.GetValue(ProfileCommon.Profile_01.Max_YawAccel, false) * item.Configuration.CountsPerDegree * 0.1);
                    item.Configuration.DecelActive = (long)(Profile.GetValue(ProfileCommon.Profile_01.Max_YawAccel, false) * item.Configuration.CountsPerDegree * 0.1);
                    item.Configuration.SpeedActive = (long)(Profile.GetValue(ProfileCommon.Profile_01.Max_YawVel, false) * item.Configuration.CountsPerDegree);
                }
            }

            // Each range is made symmetric about zero from one profile value. For example,
            // Max_HeaveStroke 3 gives heave limits −3 to 3.
            Geometry.Configuration.HeaveMinInches = -Profile.GetValue(ProfileCommon.Profile_01.Max_HeaveStroke, false);
            Geometry.Configuration.HeaveMaxInches = Profile.GetValue(ProfileCommon.Profile_01.Max_HeaveStroke, false);
            Geometry.Configuration.RollMinDegrees = -Profile.GetValue(ProfileCommon.Profile_01.Max_Rotation, false);
            Geometry.Configuration.RollMaxDegrees = Profile.GetValue(ProfileCommon.Profile_01.Max_Rotation, false);
            Geometry.Configuration.PitchMinDegrees = -Profile.GetValue(ProfileCommon.Profile_01.Max_Pitch, false);
            Geometry.Configuration.PitchMaxDegrees = Profile.GetValue(ProfileCommon.Profile_01.Max_Pitch, false);
            Geometry.Configuration.StrutUsagePercentage = Profile.GetValue(ProfileCommon.Profile_01.Max_StrutUsage, false);

            // Runs last so the cueing profile sees the servo and geometry values just set.
            UpdateCueingProfile();
        }

        /// <summary>
        /// Applies the change before saving, so the saved profile includes the values derived in
        /// simple mode.
        /// </summary>
        public void Profile_Changed(string key)
        {
            ProfileItem_Changed(key);
            SaveProfiles();
        }

        public void Profile_Updated(string key)
        {
            Log.Add("Preset Saved (" + key + ")", LogType.Info);
        }

        public void Profile_Removed(string key)
        {
            Log.Add("Preset Removed (" + key + ")", LogType.Info);
        }

        public void Profile_Added(string key)
        {
            Log.Add("Preset Added (" + key + ")", LogType.Info);
        }

        /// <summary>
        /// Each of these three methods does nothing when its profile object is null; files are
        /// keyed by the platform Name.
        /// </summary>
        public void SaveProfiles()
        {
            if (Profile != null)
            {
                Profile.SaveToFile(Name);
            }
        }

        public void LoadPreferredProfiles()
        {
            if (PreferredProfile != null)
            {
                PreferredProfile.LoadFromFile(Name);
            }
        }

        public void SavePreferredProfiles()
        {
            if (PreferredProfile != null)
            {
                PreferredProfile.SaveToFile(Name);
            }
        }

        /// <summary>
        /// Paces the data-record loop. The never-signalled event makes WaitOne a plain sleep of
        /// DataRecord_ms − 1 ms (10 gives 9). A value of 0 would give −1, which WaitOne treats as
        /// an infinite wait.
        /// </summary>
        public void PollDataRecord()
        {
            // In virtual mode no data is read, but recordUpdateTime still advances as if a fresh
            // record arrived.
            if (Galil.Virtual)
            {
                new ManualResetEvent(false).WaitOne((int)Configuration.DataRecord_ms - 1);
                recordUpdateTime = platformWatch.Elapsed.TotalSeconds;

                return;
            }

            // When disconnected or not yet recording, the loop sleeps without touching
            // recordUpdateTime, so the time of the last record stays as it was.
            if (!IsConnected || !Galil.RecordStart)
            {
                new ManualResetEvent(false).WaitOne((int)Configuration.DataRecord_ms - 1);
                return;
            }

            if(Galil.GetRecordData(true))
            {
                recordUpdateTime = platformWatch.Elapsed.TotalSeconds;
                return;
            }
            else
            {
                // A failed read returns at once without sleeping, after asking the controller to
                // stop recording.
                Galil.TryStopDataRecord();
            }
        }

        public void PollDataRecordCopy()
        {
            if (!IsConnected)
            {
                return;
            }

            // Both flags receive the same result of the copy.
            recordUpdated = recordWasUpdated = Galil.UpdateDataRecord();
        }

        public void Settings_Changed()
        {
            // Each change restarts the watch, so a burst of edits delays the update until the
            // edits stop.
            mSettingsWatch.Restart();
        }

        public void PollSettings()
        {
            // Fires only after more than 1000 ms without a further change. Reset stops the watch
            // at zero, so it cannot fire again until Settings_Changed restarts it.
            if (mSettingsWatch.ElapsedMilliseconds > 1000)
            {
                mSettingsWatch.Reset();
                UpdateSettings();
            }
        }

        public void UpdateSettings()
        {
            try
            {
                // Calibration is chosen three ways. Forced calibration is reapplied only when the
                // inches setting differs from the current value or the current value is not
                // forced. Leaving forced mode reads calibration from the controller, and only
                // while connected. Otherwise the default range is set.
                if(Configuration.HasCalibrationUpdate)
                {
                    if(Settings.GetBool(SettingsX01.ForceCalibration))
                    {                        
                        if (Configuration.StrutCalibrationInches != Settings.GetDouble(SettingsX01.ForceCalibrationInches) 
                            || !Configuration.StrutCalibrationForced)
                        {
                            if (ForceCalibration(Settings.GetDouble(SettingsX01.ForceCalibrationInches)))
                            {
                                Log.Add("SETTINGS: Calibration Data Forced Successfully ... (" + Configuration.StrutCalibrationInches.ToString() + " Inches)", LogType.Information);
                            }
                            else
                            {
                                Log.Add("SETTINGS: Invalid Calibration Data, Using Current Value (" + Configuration.StrutCalibrationInches.ToString() + " Inches)", LogType.Problem);
                            }
                        }
                    }
                    else if(Configuration.StrutCalibrationForced)
                    {                  
                        if (IsConnected)
                        {
                            Log.Add("SETTINGS: Reading Calibration Data...", LogType.Information);

                            if (ReadCalibration())
                            {
                                Log.Add("SETTINGS: Calibration Data Read Successfully... (" + Configuration.StrutCalibrationInches.ToString() + " Inches)", LogType.Information);
                            }
                            else
                            {
                                Log.Add("SETTINGS: Invalid Calibration Data, Using Current Value (" + Configuration.StrutCalibrationInches.ToString() + " Inches)", LogType.Problem);
                            }
                        }
                    }
                    else
                    {
                        SetDefaultCalibration();
                        Log.Add("SETTINGS: Set Default Calibration Range Successfully ... (" + Configuration.StrutCalibrationInches.ToString() + " Inches)", LogType.Information);
                    }
                }
                
                Configuration.SetAutoResync(Settings.GetBool(SettingsX01.AutoResync), Settings.GetInt(SettingsX01.AutoResyncMissedCount));
                Configuration.SetInvertedEstop(Settings.GetBool(SettingsX01.InvertEStop));
                Configuration.SetRateFromKey(Settings.GetString(SettingsX01.NetworkRateKey2));

                // The door and belt check is bypassed only when the setting is on and DevMode is
                // true; either one alone keeps it.
                if (Settings.GetBool(SettingsX01.BypassDoorSwitch) && DevMode)
                {
                    Configuration.HasDoorBelt = false;
                }
                else
                {
                    Configuration.HasDoorBelt = true;
                }

                UpdateServoTuning();
                UpdateGeometryRelay();
                UpdateAudio();
                // Only success is logged here; SaveSettings logs its own failure.
                if (SaveSettings())
                {
                    Log.Add("SETTINGS: Update and Save Complete", LogType.Information);
                }
            }
            catch (Exception ex)
            {
                Log.Add("SETTINGS: Update Failed: " + ex.Message, LogType.Error);
            }
        }

        public void LoadSettings()
        {
            try
            {
                // Builds the setting definitions from SettingsX01, fills defaults, reads
                // Platforms\<Name>\Settings, then verifies the result; a failure at any step stops
                // the rest and is logged.
                Settings.GenerateAttributes(typeof(SettingsX01));
                Settings.GenerateDefaultSettings();
                Settings.LoadFromFile(Path.Combine("Platforms", Name), "Settings");
                Settings.VerifySettings();
            }
            catch (Exception ex)
            {
                Log.Add("SETTINGS: Load Failed: " + ex.Message, LogType.Error);
            }
        }

        /// <summary>
        /// False, with the reason in the log, where the file could not be written.
        /// </summary>
        public bool SaveSettings()
        {
            try
            {
                Settings.SaveToFile(Path.Combine("Platforms", Name), "Settings");
                return true;
            }
            catch (Exception ex)
            {
                Log.Add("SETTINGS: Save Failed: " + ex.Message, LogType.Error);
                return false;
            }
        }

        public void DeleteSettings()
        {
            try
            {
                Settings.DeleteAllFile(Path.Combine("Platforms", Name));
            }
            catch (Exception ex)
            {
                Log.Add("SETTINGS: Delete Failed: " + ex.Message, LogType.Error);
            }
        }

        public void State_Locked(StateEventArgs e)
        {
            // On a lock, the reason is logged, automatic states are reset, and both linear waiting
            // limits are cleared.
            Log.Add("Locked for " + State.LockReason, LogType.Problem);

            State.ResetAutoStates();

            // Reset the lower and upper limits
            Servo.SetAllLinearWaitingLimit(false, false);
            Servo.SetAllLinearWaitingLimit(true, false);

            // Disable logging is flagged only when neither a door/belt fault nor a data-record
            // fault is active.
            if(!Fault.IsFault(FaultsX01.DoorBelt) && !Fault.IsFault(FaultsX01.DataRecord))
            {
                State.Parameters.LogAfterDisable = true;
            }

            // Marks a lock that interrupts Park before its state sequence completes.
            if(e.CurrentState.Equals(StateType.Park) && !State.StateSequence.IsComplete)
            {
                State.Parameters.LockedWhileParking = true;
            }
        }

        public void State_Unlocked(StateEventArgs e)
        {

        }
       
        public void State_Changed(StateEventArgs e)
        {

        }

        public void State_EnableChanged(StateEventArgs e)
        {
       
        }
      
        public void State_ChangeReset(StateEventArgs e)
        {
            // Always names Standby; the event argument is not read.
            Log.Add("State Reset to " + StateType.Standby.ToString(), LogType.Information);
        }

        public void State_RequestValid(StateEventArgs e)
        {
            Log.Add("State change to " + e.RequestedState.ToString() + " was Successful", LogType.Info);
        }

        public void State_RequestInvalid(StateEventArgs e)
        {
            Log.Add("State change to " + e.RequestedState.ToString() + " from " + e.CurrentState.ToString() + " is Invalid", LogType.Warning);
        }

        public void PollStatistics()
        {
            if (!IsConnected)
            {
                return;
            }

            // Statistics are looked up by key on each poll.
            var statTotalDistance = Statistics.Get("TTLDSTM");
            var statActiveDistance = Statistics.Get("ACTDST");
            var statActiveTemper = Statistics.Get("ACTTMP");
            var statHighTemper = Statistics.Get("MAXTMP");

            double totalServoDistance = 0;
            double servoCountsToKm = 0.000001; // Convert counts to km

            foreach (var servo in Servo.Items)
            {
                string axis = GUtil.GetAxisLetter(servo.Index);
                var totalAxisDist = Statistics.Get("TTLDSTM" + axis);
                var highAxisVel = Statistics.Get("HGHVEL" + axis);
                var highAxisTorque = Statistics.Get("HGHTRQ" + axis);
                var highAxisRMSTorque = Statistics.Get("HGHRMS" + axis);

                var highAxisCmdEncErr = Statistics.Get("HCEERR" + axis);
                var highAxisCmdRefErr = Statistics.Get("HCRERR" + axis);
                var highAxisCrtlError = Statistics.Get("HERR" + axis);

                // Peak errors, velocity and torque are tracked only while enabled and Active; peak
                // RMS torque only needs enabled.
                if (State.Enabled)
                {
                    if (State.IsState(StateType.Active))
                    {
                        highAxisCmdEncErr.Update(Math.Abs(servo.Output.CommandEncError));
                        highAxisCmdRefErr.Update(Math.Abs(servo.Output.CommandRefError));
                        highAxisCrtlError.Update(Math.Abs(servo.Output.Error));

                        highAxisVel.Update(Math.Abs(servo.Output.VelocityEncoder));
                        highAxisTorque.Update(Math.Abs(servo.Output.Torque));
                    }

                    highAxisRMSTorque.Update(servo.Output.TorqueRMS);
                }

                // Distance accrues whatever the state. For example, a DistanceReference of 250000
                // counts adds 0.25 to the axis total and to the platform total.
                var axisDistDelta = servo.Output.DistanceReference * servoCountsToKm;
                totalAxisDist.Update(axisDistDelta);
                totalServoDistance += axisDistDelta;

                // Runs once per servo with the same all-servo maximum.
                statHighTemper.Update(Servo.GetAllTemperatureMax());
            }

            statTotalDistance.Update(totalServoDistance);

            if (State.IsState(StateType.Active))
            {
                statActiveDistance.Update(totalServoDistance);
                statActiveTemper.Update(Servo.GetAllTemperatureMax());
            }

            // ESTDUR starts and ESTCYC gains 1 only on the poll where the e-stop fault first
            // appears, so ESTCYC counts e-stop events rather than polls; the timer stops on the
            // first poll without the fault.
            if (Fault.IsFault(FaultsX01.EStop))
            {
                if (!Statistics.Get("ESTDUR").IsRunning())
                {                    
                    Statistics.Get("ESTDUR").Start();
                    Statistics.Get("ESTCYC").Update(1);
                }
            }
            else
            {
                if (Statistics.Get("ESTDUR").IsRunning())
                {
                    Statistics.Get("ESTDUR").Stop();
                }
            }

            // Called on every poll; the method itself limits refreshes to once a second.
            UpdateActiveStatistics();
        }

        public void UpdateActiveStatistics()
        {
            // Does nothing until StartActiveStatistics has created a session entry; that entry is
            // not cleared afterwards, so later polls keep refreshing it.
            if(currentSession == null)
            {
                return;
            }

            // Throttles refreshes: returns until at least one second has passed since the previous
            // refresh.
            if (watchUpdate.Elapsed < TimeSpan.FromSeconds(1))
            {
                return;
            }

            watchUpdate.Restart();

            var statDistance = Statistics.Get("ACTDST");
            var statTemperature = Statistics.Get("ACTTMP");
            var statDuration = Statistics.Get("ACTDUR");
            var statRespawn = Statistics.Get("ACTRSP");
            var statCrash = Statistics.Get("ACTCRH");
            var statSync = Statistics.Get("ACTSYN");

            var duration = statDuration.TimeSession;
 
            // Fields are start time, duration, respawns, crashes, syncs, distance and temperature,
            // each formatted with its statistic's own format string.
            currentSession.Update(new SessionItem(statDuration.StartTime.ToString("HH:mm:ss"),
                                                    Utilities.TimeSpanToString(duration, false, false), 
                                                    string.Format(statRespawn.Format, statRespawn.ValueSession), 
                                                    string.Format(statCrash.Format, statCrash.ValueSession),
                                                    string.Format(statSync.Format, statSync.ValueSession),
                                                    string.Format(statDistance.Format, statDistance.ValueSession),
                                                    string.Format(statTemperature.Format, statTemperature.ValueSession)));

            Session.Update(currentSession);
        }

        public void UpdateActiveStatisticsRespawnEvent()
        {
            Statistics.Get("ACTRSP").Update(1);
        }

        public void UpdateActiveStatisticsCrashEvent()
        {
            Statistics.Get("ACTCRH").Update(1);
        }

        public void UpdateActiveStatisticsSyncEvent()
        {
            Statistics.Get("ACTSYN").Update(1);
        }

        /// <summary>
        /// Must run before UpdateActiveStatistics can do anything, since it sets currentSession.
        /// </summary>
        public void StartActiveStatistics()
        {
            // Reset
            Statistics.Get("ACTDUR").Restart();
            Statistics.Get("ACTDST").Restart();
            Statistics.Get("ACTTMP").Restart();
            Statistics.Get("ACTRSP").Restart();
            Statistics.Get("ACTCRH").Restart();
            Statistics.Get("ACTSYN").Restart();

            // Add to session
            var statDistance = Statistics.Get("ACTDST");
            var statTemperature = Statistics.Get("ACTTMP");
            var statDuration = Statistics.Get("ACTDUR");
            var statRespawn = Statistics.Get("ACTRSP");
            var statCrash = Statistics.Get("ACTCRH");
            var statSync = Statistics.Get("ACTSYN");

            var duration = statDuration.TimeSession;

            // The returned entry is kept in currentSession, so later refreshes update this entry
            // instead of adding a new one.
            currentSession = Session.Add(new SessionItem(statDuration.StartTime.ToString("HH:mm:ss"), 
                                         Utilities.TimeSpanToString(duration, false, false), 
                                         string.Format(statRespawn.Format, statRespawn.ValueSession), 
                                         string.Format(statCrash.Format, statCrash.ValueSession),
                                         string.Format(statSync.Format, statSync.ValueSession),
                                         string.Format(statDistance.Format, statDistance.ValueSession),
                                         string.Format(statTemperature.Format, statTemperature.ValueSession)));
        }

        public void StopAndDisplayActiveStatistics()
        {
            var statDistance = Statistics.Get("ACTDST");
            var statTemperature = Statistics.Get("ACTTMP");
            var statDuration = Statistics.Get("ACTDUR");
            var statRespawn = Statistics.Get("ACTRSP");
            var statCrash = Statistics.Get("ACTCRH");
            var statSync = Statistics.Get("ACTSYN");

            // Stop ends the duration timer and returns the elapsed time logged below.
            var duration = statDuration.Stop();
            Log.Add(statDuration.Name + ": " + Utilities.TimeSpanToString(duration, false, false), LogType.Problem);
            Log.Add(statDistance.Name + ": " + string.Format(statDistance.Format, statDistance.ValueSession), LogType.Problem);
            Log.Add(statRespawn.Name + ": " + string.Format(statRespawn.Format, statRespawn.ValueSession), LogType.Problem);
            Log.Add(statCrash.Name + ": " + string.Format(statCrash.Format, statCrash.ValueSession), LogType.Problem);
            Log.Add(statSync.Name + ": " + string.Format(statSync.Format, statSync.ValueSession), LogType.Problem);
            Log.Add(statTemperature.Name + ": " + string.Format(statTemperature.Format, statTemperature.ValueSession), LogType.Problem);

            // This final refresh is still throttled, so it is skipped when the previous refresh
            // ran less than a second ago.
            UpdateActiveStatistics();
        }

        /// <summary>
        /// Loads each persistent statistic from the controller variable named by its key via
        /// "key=?", parsing the reply with the invariant culture. Time statistics are stored as
        /// seconds, and a reply that does not parse throws out of the method.
        /// </summary>
        public void ReadStatistics()
        {
            if (Galil.Virtual)
            {
                return;
            }

            foreach (var stat in Statistics.Items)
            {
                if (stat.Persistent)
                {
                    if (stat.Type == StatisticType.Time)
                    {
                        stat.TimeTotal = TimeSpan.FromSeconds(Double.Parse(Galil.SendCommand(stat.Key + "=?", SendFlags.WaitForColonReply), NumberStyles.Any, CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        stat.ValueTotal = Double.Parse(Galil.SendCommand(stat.Key + "=?", SendFlags.WaitForColonReply), NumberStyles.Any, CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        /// <summary>
        /// Writes each persistent total back as "key=value", formatted with the en-GB culture so
        /// the decimal point matches the invariant parse in ReadStatistics; unlike ReadStatistics,
        /// there is no virtual check.
        /// </summary>
        public void WriteStatistics()
        {
            foreach (var stat in Statistics.Items)
            {
                if (stat.Persistent)
                {
                    if (stat.Type == StatisticType.Time)
                    {
                        Galil.SendCommand(stat.Key + "=" + stat.TimeTotal.TotalSeconds.ToString(CultureInfo.GetCultureInfo("en-GB")), SendFlags.WaitForColonReply);
                    }
                    else
                    {
                        Galil.SendCommand(stat.Key + "=" + stat.ValueTotal.ToString(CultureInfo.GetCultureInfo("en-GB")), SendFlags.WaitForColonReply);
                    }
                }
            }
        }

        public void PollTelemetry()
        {
            // Replaces TelemetryInfo with a new object on each poll.
            TelemetryInfo = new TelemetryInfo(ModuleManager.Telemetry.Info);
        }
        
        [Flags]
        public enum eCategory
        {
            GForce      = 0x0001,
            Angle       = 0x0002,
            Suspension  = 0x0004,
            Altitude    = 0x0008,
            /// <summary>
            /// All is a separate bit (16), not the union of the other four (15).
            /// </summary>
            All         = 0x0010,
        }

        [Flags]
        public enum eGeometry
        {
            Pitch   = 0x0001,
            Roll    = 0x0002,
            Heave   = 0x0004,
            Yaw     = 0x0008,
            Surge   = 0x0010,
            Sway    = 0x0020,
            /// <summary>
            /// All is its own bit (64), not the union of the six axes (63).
            /// </summary>
            All     = 0x0040
        };

        public enum ToggleMotion
        {
            TOGGLE,
            ON,
            OFF
        }
    }
}
