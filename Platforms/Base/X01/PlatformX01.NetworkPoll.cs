/*
 * Runs the platform's polling loop and its controller network handling. Poll calls the init/close
 * check on every call and, once initialized, runs the network, data-record, cueing, main,
 * geometry, misc, settings and final tasks in a fixed order. The network work is split into
 * stepped sequences that share Network.NetworkSequence: LogicCONNECT has fifteen steps and
 * LogicDISCONNECT has seven, and each poll runs one step. PollNetwork picks the sequence from
 * Network.State, and while connected it also services terminal commands and the watchdog. The
 * public Network_* methods only set Network.State and restart the sequence, so the real work
 * happens in later polls. PollFaultsAndInputs maps data-record inputs and servo status onto
 * faults, then locks or unlocks State.
 */
using Microsoft.Win32;
using PlatformCommon;
using PlatformCommon.Galil;
using PlatformCommon.Interface;
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Net.NetworkInformation;
using System.Net;
using System.Linq;
using Platforms.Base.X01.Panels;
using System.Drawing;

namespace Platforms.Base.X01
{
    public abstract partial class PlatformX01 : IPlatform
    {
        #region PlatformInterface
        /// <summary>
        /// Poll dispatches its tasks only when this is true. PollInitClose runs before that check
        /// on every call.
        /// </summary>
        public bool IsInitialized
        {
            get { return _initialized; }
            set { _initialized = value; }
        }
        public bool IsConnected
        {
            get { return _connected; }
            // Statistics change only on a real transition. Setting true while already true, or
            // false while already false, touches no timers.
            set
            {
                // From false to true, the CONDUR timer starts and CONCYC goes up by 1. From true
                // to false, CONDUR, AMPDUR and ESTDUR are stopped. When Statistics is null, only
                // the flag changes.
                if (value && value != _connected)
                {
                    if (Statistics != null)
                    {
                        Statistics.Get("CONDUR").Start();
                        Statistics.Get("CONCYC").Update(1);
                    }
                }
                else if (!value && value != _connected)
                {
                    if (Statistics != null)
                    {
                        Statistics.Get("CONDUR").Stop();
                        Statistics.Get("AMPDUR").Stop();
                        Statistics.Get("ESTDUR").Stop();
                    }
                }
              
                // The flag is assigned even when it is unchanged, so setting it repeatedly has no
                // effect.
                _connected = value;
            }
        }
        public virtual string Extension { get { return "X01"; } }
        public virtual string Name { get { return _name; } set { _name = value; } }
        public virtual IntPtr MainWindowHandle { get { return _mainwindowhandle; } set { _mainwindowhandle = value; } }
        public virtual bool Virtual { get { return _virtual; } set { _virtual = value; } }
        public virtual bool DevMode { get { return _devmode; } set { _devmode = value; } }
        public virtual string Key { get { return "401CR"; } }
        public virtual Bitmap Image { get { return Resource.p401cr; } }
        public virtual int PollRate { get { return 1; } }
        public virtual ThreadPriority PollPriority { get { return ThreadPriority.Normal; } }
        public virtual Type ControlPanel { get { return typeof(panelMain); } }
        public virtual Type TreePanel { get { return typeof(panelTree); } }
        /// <summary>
        /// A new PlatformDescription is built on every read, so changing a returned instance does
        /// not affect later reads.
        /// </summary>
        public virtual PlatformDescription Description { get { return new PlatformDescription() { Type = "401CR", Variant = "401CR (Series 5)", Base = "X01", Description = "Series 5 401CR 4DOF with Safety Relay, Unlimited Rotation", Caps = "Pitch, Roll, Yaw, Heave", HardwareRevision = "J" }; } }
        #endregion PlatformInterface

        #region setup
        public PlatformX01()
        {
            // SetupStatus runs before SetupInitClose, in that order.
            SetupStatus();
            SetupInitClose();
        }
        #endregion setup
        #region Intermodule
        eCategory rampCategory = eCategory.All;
        eGeometry rampGeometry = eGeometry.All;
        #endregion Intermodule
        #region NetworkTasks
        /// <summary>
        /// Forces the network-throttling index and the Nagle/delayed-ACK registry values, then
        /// returns how many values were written. Zero means every value was already set. The caller
        /// logs a restart recommendation whenever this is greater than zero. It needs write access
        /// to HKLM; a failure, including a lack of access, ends the checks and returns the count
        /// written so far, or -1 when none was written.
        /// </summary>
        private int CheckTCPThrottling(string ip)
        {
            // This counts the values written so far and is still in scope in the catch, so a
            // partial run reports how much it wrote.
            int modified = 0;

            try
            {
                RegistryKey localMachine = Registry.LocalMachine;

                // The key is opened writable because the same handle is used for SetValue below.
                RegistryKey RG = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Multimedia\SystemProfile", true);

                object o = RG.GetValue("NetworkThrottlingIndex");

                if (o == null)
                {
                    RG.SetValue("NetworkThrottlingIndex", -1, RegistryValueKind.DWord);
                    modified++;
                }
                else
                {
                    // The value is rewritten when it is not -1 or is stored as a string. For
                    // example, a string "-1" converts to -1 but is still replaced with a DWORD. A
                    // string that is not a number makes Convert.ToInt32 throw, which ends every
                    // remaining check.
                    if (Convert.ToInt32(o) != -1 || o is string)
                    {
                        RG.SetValue("NetworkThrottlingIndex", -1, RegistryValueKind.DWord);
                        modified++;
                    }
                }

                // OpenSubKey returns null when the key is absent, so a missing MSMQ or
                // SystemProfile key throws a NullReferenceException. The catch then returns
                // the count gathered so far (-1 where it is none), and every later check is skipped.
                RG.Close();
                RG = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\MSMQ", true);
                o = RG.GetValue("TCPNoDelay");
                if (o == null)
                {
                    RG.SetValue("TCPNoDelay", 1, RegistryValueKind.DWord);
                    modified++;
                }
                else
                {
                    // A DWORD with its top bit set reads back as a negative Int32.
                    // Convert.ToUInt32 throws an OverflowException for it, and the catch below
                    // returns the count so far.
                    if (Convert.ToUInt32(o) != 1)
                    {
                        RG.SetValue("TCPNoDelay", 1, RegistryValueKind.DWord);
                        modified++;
                    }
                }

                // If the Parameters subkey does not exist, it is created first and then reopened
                // writable. The key CreateSubKey returns is closed unused.
                RegistryKey param = RG.OpenSubKey("Parameters", true);
                if (param == null)
                {
                    RG.CreateSubKey("Parameters").Close();
                    param = RG.OpenSubKey("Parameters", true);
                }

                o = param.GetValue("TCPNoDelay");
                if (o == null)
                {
                    param.SetValue("TCPNoDelay", 1, RegistryValueKind.DWord);
                    modified++;
                }
                else
                {
                    if (Convert.ToUInt32(o) != 1)
                    {
                        param.SetValue("TCPNoDelay", 1, RegistryValueKind.DWord);
                        modified++;
                    }
                }
                param.Close();
                RG.Close();


                // Each subkey here holds the TCP/IP settings of one network interface. Only
                // interfaces whose first address shares the controller's subnet prefix are
                // changed.
                RegistryKey interfaces = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces", true);

                foreach (string sub in interfaces.GetSubKeyNames())
                {
                    RegistryKey subKey = interfaces.OpenSubKey(sub, true);

                    object ipAddress = subKey.GetValue("IPAddress");

                    if (ipAddress != null)
                    {
                        // IPAddress is expected as a multi-string value, which GetValue returns as
                        // string[]. Any other type fails the cast and ends the method through the
                        // catch. Only the first address in the list is compared.
                        if (((string[])ipAddress).Length > 0)
                        {
                            string ipaddr = ((string[])ipAddress)[0];

                            string ipaddr3 = ipaddr.Substring(0, ipaddr.LastIndexOf('.'));
                            // Both strings are cut at their last dot, which drops the final octet.
                            // For example, w.x.y.z and w.x.y.q both become w.x.y and match. The
                            // caller passes only a parsed IPv4 string, so ip always contains a
                            // dot.
                            string myipaddr3 = ip.Substring(0, ip.LastIndexOf('.'));

                            if (ipaddr3.Equals(myipaddr3))
                            {
                                object noDelay = subKey.GetValue("TCPNoDelay");
                                if (noDelay == null)
                                {
                                    subKey.SetValue("TCPNoDelay", 1, RegistryValueKind.DWord);
                                    modified++;
                                }
                                else
                                {
                                    if (Convert.ToUInt32(noDelay) != 1)
                                    {
                                        subKey.SetValue("TCPNoDelay", 1, RegistryValueKind.DWord);
                                        modified++;
                                    }
                                }
                                object ackFrequency = subKey.GetValue("TCPackFrequency");
                                if (ackFrequency == null)
                                {
                                    // SetValue without a kind stores an Int32 as a DWORD, so this
                                    // write ends up as the same type as the TCPNoDelay writes.
                                    subKey.SetValue("TCPackFrequency", 1);
                                    modified++;
                                }
                                else
                                {
                                    if (Convert.ToUInt32(ackFrequency) != 1)
                                    {
                                        subKey.SetValue("TCPackFrequency", 1);
                                        modified++;
                                    }
                                }
                            }

                        }
                    }
                    subKey.Close();
                }
                interfaces.Close();


            }
            catch (Exception)
            {
                // -1 is returned only when the failure came before any write. After one or more
                // writes, the positive count is returned, and the caller logs it as fixes applied
                // rather than as a failed check.
                if (modified == 0)
                    modified = -1;
            }

            return modified;
        }
        
        /// <summary>
        /// Only CONNECT and DISCONNECT run a sequence step, and any other state does nothing here.
        /// Terminal and watchdog handling run only while IsConnected is true. LogicCONNECT sets
        /// that flag only in its last step, so neither runs during connection steps 1 to 14.
        /// </summary>
        public void PollNetwork()
        {
            switch (Network.State)
            {
                case NetworkState.CONNECT:
                    LogicCONNECT();
                    break;

                case NetworkState.DISCONNECT:
                    LogicDISCONNECT();
                    break;
            }

            if (IsConnected)
            {
                LogicTERMINAL();
                LogicWATCHDOG();
            }
        }
        /// <summary>
        /// The watchdog uses its own Network.WatchSequence, separate from the connect/disconnect
        /// sequence. Step 1 does the work, and step 2 only restarts it, so the deadman command
        /// repeats on a cycle of about 250 ms.
        /// </summary>
        public void LogicWATCHDOG()
        {
            string tag = "WATCHDOG";

            Network.WatchSequence.Increment(tag);

            try
            {
                switch (Network.WatchSequence.Step)
                {
                    case 1:
                       
                        // LogicCONNECT sets the instance flag in step 11, so reading it as false
                        // while connected is logged as an unexpected trigger. AutoReconnect then
                        // decides whether to reconnect or disconnect.
                        if (Configuration.UseInstance)
                        {
                            if (!Command.GetInstance())
                            {
                                Log.Add(tag + ": Watchdog Triggered Unexpectedly", LogType.FATAL);

                                if (Settings.GetBool(SettingsX01.AutoReconnect))
                                {
                                    Network.Connect();
                                }
                                else
                                {
                                    Network.Disconnect();
                                }
                            }
                        }
                        // This is sent on every cycle, whether or not the instance check ran or
                        // failed.
                        Command.WatchdogDeadman();

                        Network.WatchSequence.NextMS(250);
                        break;

                    case 2:
                        Network.WatchSequence.Restart();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged as fatal, the watchdog waits 1000 ms, and the network is
                // closed. A reconnect is started only when the message begins with "-1100" and
                // AutoReconnect is on.
                Log.Add(tag + ": " + ex.Message, LogType.FATAL);
                Network.WatchSequence.NextMS(1000);
                Network.Close();
                if( ex.Message.StartsWith("-1100") && Settings.GetBool(SettingsX01.AutoReconnect))
                {
                    Network.Connect();
                }
            }
        }
        public void LogicTERMINAL()
        {
            // A pending command is sent once. On success or on any exception, TerminalResponse
            // gets the reply or the error message and the command is cleared, so it is not resent
            // on the next poll. The event is then set so the waiting caller can read the response.
            if (Network.TerminalCommand != null)
            {
                try
                {
                    Network.TerminalResponse = Galil.SendCommand(Network.TerminalCommand, SendFlags.PrependSpace);
                    Network.TerminalCommand = null;
                    Network.TerminalResponseEvent.Set(); //specific to terminal command signalling

                }
                catch(System.SystemException ex)
                {
                    Network.TerminalResponse = ex.Message;
                    Network.TerminalCommand = null;
                    Network.TerminalResponseEvent.Set(); //specific to terminal command signalling
                }
                catch (Exception ex)
                {
                    Network.TerminalResponse = ex.Message;
                    Network.TerminalCommand = null;
                    Network.TerminalResponseEvent.Set(); //specific to terminal command signalling
                }
            }
        }
       
        /// <summary>
        /// Each call runs one step of the connect sequence, chosen by Network.NetworkSequence.Step.
        /// An exception in any step goes to the shared retry handling at the end.
        /// </summary>
        public void LogicCONNECT()
        {
            string tag = "CONNECT";

            Network.NetworkSequence.Increment(tag);

            try
            {
                if (Network.NetworkSequence.Step == 1)
                {
                    IPAddress ipAddress;
                    // Both an unparsable address and a parsed non-IPv4 address end the sequence
                    // with a "Malformed" log entry. In that path no OnConnectComplete result is
                    // raised.
                    if (IPAddress.TryParse(Settings.GetString(SettingsX01.ControllerAddress), out ipAddress))
                    {
                        if (ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) 
                        {                            
                            // The registry throttle check runs only when AutoThrottle is enabled
                            // and IsWindows10 returns true. It is passed the normalized address
                            // text, not the raw setting.
                            if (Settings.GetBool(SettingsX01.AutoThrottle) && IsWindows10())
                            {
                                Log.Add(tag + ": Checking Throttle Info...", LogType.Normal);

                                var fixes = CheckTCPThrottling(ipAddress.ToString());

                                // CheckTCPThrottling returns a count of values written, 0 when
                                // everything was already set, and -1 when it failed before any
                                // write. A failure after some writes shows up here as a positive
                                // count.
                                if(fixes > 0)
                                {
                                    Log.Add(tag + ": " + fixes + " Throttle Fixes Applied (Restart Recommended)", LogType.Normal);
                                }
                                else if (fixes == 0)
                                {
                                    Log.Add(tag + ": Throttle Fixes Already Applied", LogType.Normal);
                                }
                                else
                                {
                                    Log.Add(tag + ": Throttle Check Failed", LogType.Warning);
                                }
                            }

                            // Before a connection attempt, the platform is forced OFFLINE, marked
                            // disconnected (which stops connection statistics if they were
                            // running) and any previous Galil link is dropped. Step 2 therefore
                            // always starts from a fresh link.
                            if (State.CurrentState != StateType.OFFLINE)
                            {
                                State.SetState(StateType.OFFLINE, false, true);
                            }

                            IsConnected = false;
                            Galil.Disconnect();
                            
                            Network.NetworkSequence.NextMS(10);
                        }
                        else
                        {
                            Log.Add(tag + ": Malformed Controller IP Address", LogType.Normal);
                            Network.NetworkSequence.Complete();
                            Network.NetworkSequence.Stop();
                            return;
                        }
                    }
                    else
                    {
                        Log.Add(tag + ": Malformed Controller IP Address", LogType.Normal);
                        Network.NetworkSequence.Complete();
                        Network.NetworkSequence.Stop();
                        return;
                    }
                }
                else if (Network.NetworkSequence.Step == 2)
                {
                    Log.Add(tag + ": Attempting Connection to " + Settings.GetString(SettingsX01.ControllerAddress) + "...", LogType.Normal);
                    // The address is read again from settings as a string here. The parsed
                    // IPAddress from step 1 is not kept between steps.
                    Galil.Connect(Settings.GetString(SettingsX01.ControllerAddress));
                    Network.NetworkSequence.NextMS(10);
                }
                else if (Network.NetworkSequence.Step == 3)
                {
                    Network.ConnectionInfo = Galil.GetInfo();
                    // The info string is logged before the null check, so an empty or null value
                    // still produces a "Connected to" line.
                    Log.Add(tag + ": Connected to " + Network.ConnectionInfo + "...", LogType.Normal);

                    if(Network.ConnectionInfo != null && Network.ConnectionInfo != string.Empty)
                    {
                        var parts = Network.ConnectionInfo.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length > 1)
                        {
                            // p > 0 requires "Rev " to appear after the start of the second field.
                            // For example, in "X Rev abcd", p is 2 and the length 10 is greater
                            // than 9. Substring(6) is "abcd", and 'd' is below 'r', so the warning
                            // is logged. The comparison is by character code, so digits and
                            // capital letters are all below 'r'.
                            int p = parts[1].IndexOf("Rev ");
                            if (p > 0)
                            {
                                // The firmware revision is read as the text after the first "Rev "
                                // in the second comma-separated field of the connection info, and
                                // its fourth character is compared against 'r'. A revision string
                                // shorter than four characters gives no warning.
                                if (parts[1].Length > p + 7 && parts[1].Substring(p + 4).ToCharArray()[3] < 'r')
                                {
                                    Log.Add(tag + ": Old Galil Firmware Detected, Upgrade Recommended...", LogType.Warning);
                                }
                            }
                        }
                        
                    }

                    Network.NetworkSequence.NextMS(10);
                }
                else if (Network.NetworkSequence.Step == 4)
                {
                    if (Configuration.UseInstance)
                    {
                        // The flag is set in step 11 and cleared in LogicDISCONNECT step 3.
                        // Finding it already set means it was not cleared after an earlier
                        // connection, and the attempt ends with CONNECT_INSTANCE.
                        if (Command.GetInstance())
                        {
                            Log.Add(tag + ": Instance Detected", LogType.FATAL);
                            Network.NetworkSequence.Stop();
                            Network.Close();                            
                            Network.OnConnectComplete(ConnectResult.CONNECT_INSTANCE);
                        }
                    }
                    Network.NetworkSequence.NextMS(10);
                }
                else if (Network.NetworkSequence.Step == 5)
                {
                    Log.Add(tag + ": Stopping Program and Data Records...", LogType.Normal);
                    // Data records and the running program are stopped before statistics,
                    // calibration, configuration and program work in steps 6 to 10.
                    Galil.TryStopDataRecord();
                    Command.StopProgram();
                    Network.NetworkSequence.NextMS(10);
                }
                else if (Network.NetworkSequence.Step == 6)
                {
                    Log.Add(tag + ": Reading Statistics...", LogType.Normal);
                    ReadStatistics();
                    Network.NetworkSequence.NextMS(10);
                }
                else if (Network.NetworkSequence.Step == 7)
                {
                    // Precedence is: the ForceCalibration setting first, then a fixed calibration
                    // in Configuration, then reading from the controller. When forcing or reading
                    // fails, the current StrutCalibrationInches value is kept and a warning is
                    // logged.
                    if (Settings.GetBool(SettingsX01.ForceCalibration))
                    {
                        if (ForceCalibration(Settings.GetDouble(SettingsX01.ForceCalibrationInches)))
                        {
                            Log.Add(tag + ": Calibration Data Forced Successfully ... (" + Configuration.StrutCalibrationInches.ToString() + " Inches)", LogType.Normal);
                        }
                        else
                        {
                            Log.Add(tag + ": Invalid Calibration Data, Using Current Value (" + Configuration.StrutCalibrationInches.ToString() + " Inches)", LogType.Warning);
                        }
                    }                    
                    else if(Configuration.HasFixedCalibration)
                    {
                        Log.Add(tag + ": Fixed Calibration Enabled, Using Default Value (" + Configuration.StrutCalibrationInches.ToString() + " Inches)", LogType.Normal);
                    }
                    else
                    {
                        Log.Add(tag + ": Reading Calibration Data...", LogType.Normal);
                        if(ReadCalibration())
                        {
                            Log.Add(tag + ": Calibration Data Read Successfully... (" + Configuration.StrutCalibrationInches.ToString() + " Inches)", LogType.Normal);
                        }
                        else
                        {
                            Log.Add(tag + ": Invalid Calibration Data, Using Current Value (" + Configuration.StrutCalibrationInches.ToString() + " Inches)", LogType.Warning);
                        }                            
                    }

                    Network.NetworkSequence.NextMS(10);
                }
                else if (Network.NetworkSequence.Step == 8)
                {
                    // With ForceTorqueCalibration set, the controller offsets are not read, and
                    // this step logs nothing.
                    if (!Settings.GetBool(SettingsX01.ForceTorqueCalibration))
                    {
                        Log.Add(tag + ": Reading Torque Offsets...", LogType.Normal);
                        if (ReadTorqueCalibration())
                        {
                            Log.Add(tag + ": Torque Offsets Read Successfully... ", LogType.Normal);
                        }
                        else
                        {
                            Log.Add(tag + ": Invalid Torque Offsets, Using Default Values (Recommend Calibrate Strut Torque Offsets)", LogType.Warning);
                        }
                    }
                    Network.NetworkSequence.NextMS(10);
                }
                else if (Network.NetworkSequence.Step == 9)
                {
                    Log.Add(tag + ": Writing Configuration Parameters...", LogType.Normal);
                    Command.Init();

                    Network.NetworkSequence.NextMS(10);
                }
                else if (Network.NetworkSequence.Step == 10)
                {
                    Log.Add(tag + ": Verifying Program...", LogType.Normal);
                    string currentProgramCode = Command.UploadProgram();
                    string loadProgramCode = Resource.ProgramCode;

                    // Tabs, carriage returns, line feeds, spaces and single quotes are removed
                    // from both texts before they are compared. Program texts that differ only in
                    // those characters count as matched, and no download or burn happens.
                    string pc = loadProgramCode.Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace(" ", "").Replace("'", "");

                    if (currentProgramCode.Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace(" ", "").Replace("'", "") == pc)
                    {
                        Log.Add(tag + ": Program Matched...", LogType.Normal);
                        Network.NetworkSequence.NextMS(10);
                    }
                    else
                    {
                        Log.Add(tag + ": Writing Program...", LogType.Normal);
                        // On a mismatch, the bundled program is downloaded unmodified, and then
                        // burned.
                        Command.DownloadProgram(loadProgramCode);

                        Log.Add(tag + ": Burning Program...", LogType.Normal);
                        Command.BurnProgram();

                        Network.NetworkSequence.NextMS(10);
                    }
                }
                else if (Network.NetworkSequence.Step == 11)
                {
                    if (Configuration.UseInstance)
                    {
                        Log.Add(tag + ": Setting Instance Flag...", LogType.Normal);
                        // The flag set here is what LogicWATCHDOG checks on each cycle and what
                        // step 4 of a later connection looks for.
                        Command.SetInstance(true);
                    }
                    Network.NetworkSequence.NextMS(10);
                }
                else if (Network.NetworkSequence.Step == 12)
                {
                    Log.Add(tag + ": Starting Data Records...", LogType.Normal);
                    // Records start at the configured DataRecord_ms rate. A 200 ms wait follows
                    // before step 13 reads the first record.
                    Galil.StartDataRecord(Configuration.DataRecord_ms, true);
                    
                    Network.NetworkSequence.NextMS(200);
                }
                else if (Network.NetworkSequence.Step == 13)
                {
                    Galil.GetRecordData(true);
                    Network.NetworkSequence.NextMS(10);
                }
                else if (Network.NetworkSequence.Step == 14)
                {
                    if (Configuration.UseWatchdog)
                    {
                        Log.Add(tag + ": Running Program...", LogType.Normal);
                        // The controller program is started at "WTCHDOG" with argument 1 only when
                        // UseWatchdog is enabled. Otherwise, this step only waits.
                        Command.RunProgram("WTCHDOG", 1);
                    }
                    Network.NetworkSequence.NextMS(10);
                }
                else if (Network.NetworkSequence.Step == 15)
                {                    
                    // Runtime flags, faults, automatic states and the retry count are reset before
                    // IsConnected becomes true. Setting IsConnected starts the CONDUR timer and
                    // counts one CONCYC.
                    Parameter.Relay1Running = false;
                    Parameter.MotionButton.Reset();
                    Fault.ClearAllFault();
                    State.ResetAutoStates();
                    Network.RetryCount = 0;
                    IsConnected = true;
                    // On tethered configurations, every new connection clears RotationCalibrated,
                    // so the rotation axis must be calibrated again.
                    if(Configuration.HasTether)
                    {
                        Parameter.RotationCalibrated = false;
                        Log.Add(tag + ": Rotation Axis Calibration Required", LogType.Warning);
                    }

                    Log.Add(tag + ": Complete", LogType.Normal);

                    // The sequence is completed and stopped before Standby is requested and
                    // CONNECT_OK is raised.
                    Network.NetworkSequence.Complete();
                    Network.NetworkSequence.Stop();
                    State.SetState(StateType.Standby, true, false);
                    Network.OnConnectComplete(ConnectResult.CONNECT_OK);
                }
            }
            catch (Exception ex)
            {
                // RetryCount is compared with a strict greater-than. With MaxRetryCount 3,
                // failures 1 to 3 restart from step 1 after about 5000 ms, and the fourth failure
                // gives up. On giving up, the count is reset, Network_Close starts the disconnect
                // sequence, and CONNECT_FAILURE is raised.
                Network.RetryCount++;

                if (Network.RetryCount > Network.MaxRetryCount)
                {
                    Log.Add(tag + ": Connection Error: " + ex.Message, LogType.FATAL);
                    Log.Add(tag + ": Connection Failed after Maximum Retry (" + Network.MaxRetryCount + ")", LogType.FATAL);
                    Network.RetryCount = 0;
                    Network_Close();
                    Network.OnConnectComplete(ConnectResult.CONNECT_FAILURE);
                }
                else
                {
                    Log.Add(tag + ": Connection Error: " + ex.Message, LogType.FATAL);
                    Log.Add(tag + ": Connection Failed, Retrying in 5 Seconds...  (" + Network.RetryCount + "/" + Network.MaxRetryCount + ")", LogType.FATAL);

                    // Restart sends a retry back to step 1, so the address check, throttle check
                    // and forced OFFLINE run again on each attempt.
                    Network.NetworkSequence.Restart();
                    Network.NetworkSequence.NextMS(5000);
                }
            }
        }
        /// <summary>
        /// Steps 1 to 3 do controller work only when IsConnected is true; otherwise they just
        /// advance. Steps 4 to 7 always run, so a close with no live session still drops the link
        /// and ends OFFLINE.
        /// </summary>
        public void LogicDISCONNECT()
        {
            string tag = "DISCONNECT";

            Network.NetworkSequence.Increment(tag);

            try
            {
                if (Network.NetworkSequence.Step == 1)
                {
                    if (IsConnected)
                    {
                        // The code waits in step 1, retrying, until the main state sequence
                        // finishes moving to Standby. Only then does it shut down the hardware.
                        if (State.Enabled && State.CurrentState != StateType.OFFLINE)
                        {
                            State.SetState(StateType.Standby, false, false);
                        }

                        if (!State.MainSequence.IsComplete)
                        {
                            Network.NetworkSequence.Retry();
                            return;
                        }
                        else
                        {
                            Log.Add(tag + ": Enabling Hardware Interlock...", LogType.Normal);
                            Command.Shutdown();
                        }
                    }
                    Network.NetworkSequence.NextMS(10);
                }
                else if (Network.NetworkSequence.Step == 2)
                {
                    if (IsConnected)
                    {
                        Log.Add(tag + ": Stopping Data Records...", LogType.Normal);                        
                        Galil.StopDataRecord();
                    }
                    Network.NetworkSequence.NextMS(10);
                }
                else if (Network.NetworkSequence.Step == 3)
                {
                    if (IsConnected)
                    {
                        Log.Add(tag + ": Clearing Instance Flag...", LogType.Normal);
                        Command.SetInstance(false);
                        // IsConnected is cleared before WriteStatistics. The setter has therefore
                        // already stopped the CONDUR, AMPDUR and ESTDUR timers when statistics are
                        // written.
                        IsConnected = false;

                        Log.Add(tag + ": Writing Statistics...", LogType.Normal);
                        WriteStatistics();

                        Log.Add(tag + ": Burning Variables...", LogType.Normal);
                        Command.BurnVariables();
                        // The variables are burned and the Ethernet handles closed while the link
                        // is still up. The Galil link itself is dropped in step 5.
                        Command.CloseEthernetHandles();

                    }
                    Network.NetworkSequence.NextMS(10);
                }
                else if (Network.NetworkSequence.Step == 4)
                {
                    // This is set again for runs where step 3 was skipped because the platform was
                    // not connected.
                    IsConnected = false;
                    Log.Add(tag + ": Closing Connections...", LogType.Normal);
                    Network.NetworkSequence.NextMS(10);
                    
                }
                else if (Network.NetworkSequence.Step == 5)
                {
                    if (Galil != null)
                    {
                        // Galil is checked for null only in this step. Earlier steps use it inside
                        // IsConnected checks.
                        Galil.Disconnect();
                    }
                    Network.RetryCount = 0;
                    Network.NetworkSequence.NextMS(10);
                }
                else if (Network.NetworkSequence.Step == 6)
                {
                    // This step only waits and does nothing else.
                    Network.NetworkSequence.NextMS(10);                    
                }
                else if (Network.NetworkSequence.Step == 7)
                {
                    Log.Add(tag + ": Complete", LogType.Normal);
                    Fault.ClearAllFault();
                    // The final step clears faults, forces OFFLINE, ends the sequence and then
                    // raises OnDisconnectComplete, in that order.
                    State.SetState(StateType.OFFLINE, false, true);
                    Network.NetworkSequence.Complete();
                    Network.NetworkSequence.Stop();
                    Network.OnDisconnectComplete();
                }
            }
            catch(System.Runtime.InteropServices.COMException ex)
            {
                // After any exception, the step is logged and the sequence still advances. A
                // failing disconnect step is skipped rather than retried.
                Log.Add(ex.ToString(), LogType.FATAL);
                Network.NetworkSequence.NextMS(10);
            }
            catch (Exception ex)
            {
                Log.Add(ex.ToString(), LogType.FATAL);
                Network.NetworkSequence.NextMS(10);
            }
        }
        public void Network_Browse()
        {
            Log.Add("Opening browse dialog...", LogType.CRITICAL);
            string ipaddress = Galil.Browse();
            // Only an empty string is treated as "no selection". Any other returned value is
            // passed to OnBrowseComplete.
            if( ipaddress != "" )
            {
                Network.OnBrowseComplete(ipaddress);
            }
        }
        /// <summary>
        /// This starts a connection with no checks. Network_Connect attaches it to
        /// DisconnectComplete so a connection starts after a running session has finished closing.
        /// </summary>
        public void ConnectAfterDisconnect()
        {
            Network.State = NetworkState.CONNECT;
            Network.ConnectionInfo = null;

            Network.NetworkSequence.Restart();
        }
        /// <summary>
        /// A reconnect request is ignored while connected or connecting. Otherwise, the new host is
        /// saved as the controller address before the sequence restarts, and step 1 then parses it.
        /// </summary>
        public void Network_Reconnect(string host)
        {
            if (IsConnected || Network.IsConnecting)
            {                
                return;
            }

            Network.State = NetworkState.CONNECT;
            Network.ConnectionInfo = null;

            Settings.SetValue(SettingsX01.ControllerAddress, host, false);

            Network.NetworkSequence.Restart();
        }
        public void Network_Connect()
        {
            // When a session exists or is starting, earlier DisconnectComplete handlers are
            // cleared and this one is attached once. The platform disconnects first and connects
            // afterwards.
            if (IsConnected || Network.IsConnecting)
            {
                Network.ClearDisconnectComplete();
                Network.DisconnectComplete += ConnectAfterDisconnect;
                Network.Disconnect();
                return;
            }

            Network.State = NetworkState.CONNECT;
            Network.ConnectionInfo = null;

            Network.NetworkSequence.Restart();
        }
        public void Network_Disconnect()
        {            
            // Only a disconnect already in progress is ignored. A call while not connected still
            // runs the sequence, whose steps skip the controller work.
            if (Network.IsDisconnecting)
            {
                return;
            }

            Network.State = NetworkState.DISCONNECT;

            Network.NetworkSequence.Restart();
        }
        public void Network_Close()
        {
            // IsConnected is cleared before the sequence restarts, so LogicDISCONNECT steps 1 to 3
            // skip shutdown, stopping records, clearing the instance flag, writing statistics and
            // burning. Only the link teardown in steps 4 to 7 runs.
            IsConnected = false;

            if (Network.IsDisconnecting)
            {
                return;
            }

            Network.State = NetworkState.DISCONNECT;

            Network.NetworkSequence.Restart();
        }
        private void NetworkTasks()
        {
            // The network sequence is stepped through the pNetwork poll helper.
            pNetwork.Poll(PollNetwork);
        }
        #endregion
        #region FaultTasks
        /// <summary>
        /// While connecting, disconnecting or not connected, the method returns at once and no
        /// fault or lock state is updated.
        /// </summary>
        public void PollFaultsAndInputs()
        {
            if (Network.IsConnecting || Network.IsDisconnecting || !IsConnected)
            {
                return;
            }
           
            // Input bits are read only after a new data record has been flagged. The fault checks
            // after this block run on every pass.
            if (recordUpdated)
            {
                #region DataRecord2103
                try
                {
                    // Axis Inputs//Outputs
                    Parameter.Relay1 = Galil.DataRecord2103.output_bank_0.GetBit(6);

                    if (Configuration.HasTether)
                    {
                        Parameter.RotationCenterStateExtIO = (Galil.DataRecord2103.axis_b_aux_position != 0);
                        Parameter.RotationCenterState = Galil.DataRecord2103.input_bank_0.GetBit(6);
                    }
                    // Judge Inputs

                    if (Configuration.HasTether)
                    {
                        PollRotation();
                    }

                    // The motion button is set when input bit 5 is clear.
                    Parameter.MotionButton.Set(!Galil.DataRecord2103.input_bank_0.GetBit(5));

                    bool estop = Galil.DataRecord2103.input_bank_0.GetBit(4);
                    // The EStop fault follows input bit 4 directly, or its inverse when
                    // HasInvertedEstop is set.
                    Fault.SetFault(FaultsX01.EStop, Configuration.HasInvertedEstop ? !estop : estop, null, false);

                    bool doormask = false;
                    if (Configuration.HasDoorBelt)
                    {
                        // The door bit (input 7) passes through the debouncer. Without a door
                        // belt, doormask stays false, so the DoorBelt fault is cleared on every
                        // pass.
                        doormask = Configuration.DoorBitDebouncer.Process(Galil.DataRecord2103.input_bank_0.GetBit(7));
                    }
                    Fault.SetFault(FaultsX01.DoorBelt, doormask, null, false); //dynamic

                    if (Servo.IsAnyEnabled())
                    {
                        ampWatch.Restart();
                    }

                    if (Servo.IsAnyEnabled() && ampWatch.ElapsedMilliseconds > 2000 && Servo.IsAnyInputEnabled())
                    {
                        bool fault = Galil.DataRecord2103.input_bank_0.GetBit(6);
                        Fault.SetFault(FaultsX01.Fault, !fault, null, false);
                    }



                }
                catch (Exception)
                {

                }
                #endregion
            }

            // The DataRecord fault is raised whenever Galil reports that records are not updating,
            // even on passes where no new record was flagged.
            Fault.SetFault(FaultsX01.DataRecord, !Galil.IsRecordUpdating(), null, false); //dynamic
            bool attractMode = ModuleManager.IsAttract;
            // Jam faults are suppressed while jogging. Error faults are suppressed while a program
            // is running or has just finished running. Sync faults count only while Active.
            Fault.SetFault(FaultsX01.Jam, Servo.IsAnyJammed(attractMode) && !State.IsState(StateType.JOGGING), new FaultItemExtraData(Servo.GetAllJammedNames), false); //dynamic
            Fault.SetFault(FaultsX01.Error, Servo.IsAnyErrored(attractMode) && !State.IsState(StateType.RUNNING_PROGRAM) && !State.LastState.Equals(StateType.RUNNING_PROGRAM), new FaultItemExtraData(Servo.GetAllErroredNames), false); //dynamic
            Fault.SetFault(FaultsX01.Sync, Servo.IsAnyUnsynced() && State.IsState(StateType.Active), new FaultItemExtraData(Servo.GetAllUnsyncedNames), false); //dynamic

            // The lock is re-evaluated on every pass. Any critical fault locks State with the
            // fault text, and none unlocks it.
            if (Fault.IsAnyCriticalFault)
            {
                State.Lock(Fault.GetCriticalFaultString());
            }
            else
            {
                State.Unlock();
            }
        }
        public void Fault_Event(FaultEventItem faultEventItem)
        {
            // Extra data is joined with commas into the log entry. Without it, only the fault key
            // is logged.
            if (faultEventItem.ExtraData != null)
            {
                Log.Add("Fault Event Added: " + faultEventItem.Key + " ExtraData: " + string.Join(",", faultEventItem.ExtraData), LogType.Warning);
            }
            else
            {
                Log.Add("Fault Event Added: " + faultEventItem.Key, LogType.Warning);
            }
        }
        #endregion
        #region CueingTasks
        AutoResetEvent CueingWait = new AutoResetEvent(false);
        public void CueingTasks()
        {
            // Poll calls this only when UseCueingThread is false.
            pCueingGeometry.Poll(PollCueing);
        }
        #endregion
        #region SimulatorTaks
        public Stopwatch watchTimeout = new Stopwatch();
        Stopwatch watchTestTimeout = new Stopwatch();
        #endregion
        #region DataRecordTasks
        private void DataRecordTasks()
        {
            pDataRecord.Poll(PollDataRecord);
        }
        #endregion
        #region MainTasks
        List<double> contourBuffers = new List<double>();
        /// <summary>
        /// This stopwatch starts when the platform object is constructed.
        /// </summary>
        Stopwatch ampWatch = Stopwatch.StartNew();

        public void MainTasks()
        {
            // The record copy runs before PollFaultsAndInputs in the same pass, followed by servo
            // and statistics polling, in this order.
            pDataRecordCopy.Poll(PollDataRecordCopy);
            pFaultsAndInputs.Poll(PollFaultsAndInputs);
            pServo.Poll(PollServo);
            pStatistics.Poll(PollStatistics);
        }
        #endregion
        #region GeometryTasks
        public void GeometryTasks()
        {
            pGeometry.Poll(PollGeometry);
        }
        #endregion
        #region MiscTasks

        public void MiscTasks()
        {
            pAudio.Poll(PollAudio);
        }

        #endregion
        #region SettingsTasks
        private Stopwatch mSettingsWatch = new Stopwatch();
        #endregion 
        #region FinalTasks
        private void FinalTasks()
        {
            pLogic.Poll(PollLogic);
        }
        #endregion
        #region mainPoll
        /// <summary>
        /// PollInitClose runs on every call. The remaining tasks run only after initialization,
        /// starting with network work and ending with FinalTasks and the argument-less pMain.Poll.
        /// </summary>
        public virtual void Poll()
        {
            PollInitClose();
            if (IsInitialized)
            {
                NetworkTasks();
                DataRecordTasks();
                if (!Configuration.UseCueingThread)
                {
                    CueingTasks();
                }
                MainTasks();
                GeometryTasks();
                MiscTasks();
                PollSettings();
                FinalTasks();

                pMain.Poll();
            }
        }
        #endregion
        #region Accessors
        public object GetResource(string name)
        {
            // ResourceManager.GetObject returns null when no resource has the given name.
            return Resource.ResourceManager.GetObject(name);
        }
        public object GetObject(string objectName)
        {
            // The match is case-sensitive. "Telemetry" returns TelemetryInfo, and any name not
            // listed returns null.
            switch (objectName)
            {
                case "Extension":
                    return Extension;
                case "Action":
                    return Action;
                case "Page":
                    return Page;
                case "Parameter":
                    return Parameter;
                case "Configuration":
                    return Configuration;
                case "Description":
                    return Description;
                case "Log":
                    return Log;
                case "Statistics":
                    return Statistics;
                case "Session":
                    return Session;
                case "Profile":
                    return Profile;
                case "PreferredProfile":
                    return PreferredProfile;
                case "Telemetry":
                    return TelemetryInfo;
                case "State":
                    return State;
                case "Cueing":
                    return Cueing;
                case "Fault":
                    return Fault;
                case "Settings":
                    return Settings;
                case "Galil":
                    return Galil;
                case "Command":
                    return Command;
                case "Performance":
                    return Performance;
                case "Servo":
                    return Servo;
                case "Geometry":
                    return Geometry;
                case "Network":
                    return Network;
                case "InitClose":
                    return InitClose;
                case "StateString":
                    // "StateString" returns the current state's name, or an empty string when
                    // State is null.
                    if (State != null)
                    {
                        return State.CurrentState.ToString();
                    }
                    return "";
                default:
                    break;
            }
            return null;
        }
        #endregion
        #region Included
        #region Managers

        private Stopwatch watchUpdate = Stopwatch.StartNew();
        
        #endregion
        #region PackNode
        string _name = "Default Name";
        IntPtr _mainwindowhandle = IntPtr.Zero;

        Stopwatch platformWatch = Stopwatch.StartNew();
        #endregion
        #endregion
    }
}
