/*
 * Wraps the TurnBox wheel as a platform. The constructor creates only the log and the close
 * manager; everything else is built on the first Poll. A background thread then loops until
 * IsReading is cleared: it connects, pushes the settings and polls reports. Settings changes save
 * the file and push the settings again. Later Polls copy the connection state and send ABS and fan
 * bytes taken from telemetry, but only when they change. Before the first Poll, Settings, Device,
 * Page and Configuration are null.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;

using PlatformCommon;
using PlatformCommon.Interface;
using Platforms.Base.TurnBox.Pages;
using Platforms.Base.TurnBox.Panels;

namespace Platforms.Base.TurnBox
{
    /// <summary>
    /// The TurnBox USB force-feedback wheel as a platform. The first Poll sets it up (settings of its Name,
    /// configuration, device, pages); a thread of its own then reads the device, and the wheel is given the
    /// settings on each connect and each change. A variant with ABS or fan sends them from the game's telemetry.
    /// </summary>
    public abstract class PlatformTurnBox : IPlatform
    {
        /// <summary>
        /// Game speed (m/s) at which the fan runs full.
        /// </summary>
        public const double FanFullSpeed = 50;

        private bool _initialized;
        private bool _connected;
        private string _name;
        private IntPtr _mainwindowhandle;
        private bool _virtual;
        private bool _devmode;

        public LogManager Log;
        public InitCloseManager InitClose;
        public SettingsManager Settings;
        public ConfigurationTurnBox Configuration;
        public DeviceManager Device;
        public PageManager Page;
        /// <summary>
        /// Holds the last ABS and fan bytes sent. Null means nothing has been sent yet, which
        /// forces the next UpdateABSFan to send.
        /// </summary>
        private byte[] mCustomSent;

        #region PlatformInterface
        public bool IsInitialized { get { return _initialized; } set { _initialized = value; } }
        public bool IsConnected { get { return _connected; } set { _connected = value; } }
        public virtual string Extension { get { return "TurnBox"; } }
        public virtual string Name { get { return _name; } set { _name = value; } }
        public virtual IntPtr MainWindowHandle { get { return _mainwindowhandle; } set { _mainwindowhandle = value; } }
        public virtual bool Virtual { get { return _virtual; } set { _virtual = value; } }
        public virtual bool DevMode { get { return _devmode; } set { _devmode = value; } }
        public virtual string Key { get { return "TURNBOX"; } }
        public virtual Bitmap Image { get { return Resource.turnbox; } }
        public virtual int PollRate { get { return 10; } }
        public virtual ThreadPriority PollPriority { get { return ThreadPriority.Normal; } }
        public virtual Type ControlPanel { get { return typeof(panelMain); } }
        public virtual Type TreePanel { get { return typeof(panelTree); } }
        /// <summary>
        /// A new description object is built on every access.
        /// </summary>
        public virtual PlatformDescription Description { get { return new PlatformDescription() { Type = "Input", Variant = "Standard TurnBox", Base = "TurnBox", Description = "USB Steering Wheel with Force-Feedback", Caps = "Steering Wheel with Force-Feedback", HardwareRevision = "N/A" }; } }
        #endregion PlatformInterface

        /// <summary>
        /// Only the log and the close handler exist after construction, so a close request before
        /// setup goes straight to OnCloseComplete.
        /// </summary>
        public PlatformTurnBox()
        {
            Log = new LogManager();
            Log.Add("Status Manager Initialized", LogType.Initialize);
            InitClose = new InitCloseManager();
            InitClose.CloseRequest += InitClose_Close;
        }

        /// <summary>
        /// Stops the device thread, lets the wheel go and saves the settings.
        /// </summary>
        public void InitClose_Close()
        {
            // Device is null until the first Poll, and Settings is set up before it, so Settings
            // is usable whenever this branch runs.
            if (Device != null)
            {
                Device.IsReading = false;
                // Clearing IsReading ends the read loop after its current pass. The Join waits up
                // to 11 s, and Disconnect follows even if the thread has not finished.
                Device.readThread.Join(11000);
                Device.Disconnect();
                Settings.SaveToFile(SettingsFolder, "Settings");
                Log.Add("Device Closed", LogType.Normal);
            }
            // OnCloseComplete is reached whether or not a device was ever set up.
            InitClose.OnCloseComplete();
        }

        #region setup
        public virtual void SetupObjects()
        {
            // Settings must come before the device, because the read thread calls UpdateDevice,
            // which reads Settings, as soon as it connects. Pages use Name.
            SetupSettings();
            SetupConfiguration();
            SetupDevice();
            SetupPages();
            // IsInitialized is set last, so Poll runs SetupObjects only once.
            IsInitialized = true;
            Log.Add(Description.Variant + " Initialized", LogType.Initialize);
        }

        /// <summary>
        /// A relative path, so it resolves against the process's current directory.
        /// </summary>
        private string SettingsFolder { get { return Path.Combine("Platforms", Name); } }

        public virtual void SetupSettings()
        {
            Settings = new SettingsManager();
            Settings.GenerateAttributes(typeof(SettingsTurnBox));
            Settings.GenerateDefaultSettings();
            Settings.LoadFromFile(SettingsFolder, "Settings");
            Settings.VerifySettings();
            // The handler is attached only after load and verify, so none of those setup steps
            // reach Settings_Changed.
            Settings.SettingsChanged += Settings_Changed;
        }

        public virtual void SetupConfiguration()
        {
            Configuration = new ConfigurationTurnBox();
        }

        public virtual void SetupDevice()
        {
            Device = new DeviceManager();
            Device.IsReading = true;
            // IsBackground keeps this thread from holding the process open on exit.
            Device.readThread = new Thread(ReadDevice) { IsBackground = true, Name = "TurnBox " + Name };
            Device.readThread.Start();
        }

        public virtual void SetupPages()
        {
            Page = new PageManager();
            Page.Add("settings", "Settings", typeof(pageSettings), Resource.settings, Name);
            Page.Add("service", "Service", typeof(pageService), Resource.service, Name);
            Page.Add("monitor", "Monitor", typeof(pageMonitor), Resource.monitor, Name);
        }
        #endregion setup

        /// <summary>
        /// The device thread: connects (every 5 s while there is none), then reads each report.
        /// </summary>
        private void ReadDevice()
        {
            while (Device.IsReading)
            {
                if (!Device.IsConnected)
                {
                    Device.TryConnect();
                    if (!Device.IsConnected)
                    {
                        // Each failed connect attempt waits 100 ms before the loop tries again,
                        // and IsReading is re-checked each time.
                        Thread.Sleep(100);
                        continue;
                    }
                    Log.Add("Device Connected", LogType.Normal);
                    // Clearing mCustomSent makes the next UpdateABSFan resend even unchanged
                    // values to the newly connected wheel.
                    mCustomSent = null;
                    UpdateDevice();
                }
                Device.Poll();
                // If Poll leaves the device disconnected, the warning is logged and the next pass
                // goes back to TryConnect.
                if (!Device.IsConnected)
                    Log.Add("Device Disconnected", LogType.Warning);
            }
        }

        private void Settings_Changed()
        {
            // Every change is saved first and then pushed to the wheel, if it is connected and not
            // updating firmware.
            Settings.SaveToFile(SettingsFolder, "Settings");
            UpdateDevice();
        }

        /// <summary>
        /// Gives the wheel its settings; not while the firmware is being written.
        /// </summary>
        public void UpdateDevice()
        {
            if (!Device.IsConnected || Device.FirmwareUpdating)
                return;
            // The byte casts are unchecked and keep the low 8 bits. For example, a setting of 300
            // would go out as 44.
            Device.SetConfig(ConfigType.CONFIG_TUNEPID, new byte[] { (byte)Settings.GetInt(SettingsTurnBox.FrequencyResponse) });
            // BitConverter uses the machine's byte order. On little-endian hardware a bias of 256
            // is sent as {0, 1}.
            Device.SetConfig(ConfigType.CONFIG_TORQUEBIAS, BitConverter.GetBytes((short)Settings.GetInt(SettingsTurnBox.TorqueBias)));
            Device.SetConfig(ConfigType.CONFIG_TORQUESMOOTH, new byte[] { (byte)Settings.GetInt(SettingsTurnBox.TorqueSmooth) });
            // The booleans go out as a single byte, 1 or 0.
            Device.SetConfig(ConfigType.CONFIG_RMS, new byte[] { (byte)(Settings.GetBool(SettingsTurnBox.TorqueLimiter) ? 1 : 0) });
            Device.SetConfig(ConfigType.CONFIG_PEDAL, new byte[] { (byte)(Settings.GetBool(SettingsTurnBox.DisablePedals) ? 1 : 0) });
        }

        /// <summary>
        /// ABS (0..1) and fan (speed up to FanFullSpeed) from the picked module's telemetry, sent when they change.
        /// </summary>
        private void UpdateABSFan()
        {
            if (!(Configuration.HasABS || Configuration.HasFan) || !Device.IsConnected || Device.FirmwareUpdating)
                return;
            // The telemetry may be missing. With null info, both bytes stay 0.
            TelemetryInfo info = ModuleManager.Telemetry?.Info;
            var custom = new byte[2];
            if (info != null && Configuration.HasABS)
                custom[0] = (byte)(Math.Max(0, Math.Min(1, info.ABS)) * 255);
            if (info != null && Configuration.HasFan)
                custom[1] = (byte)(Math.Max(0, Math.Min(1, info.Speed / FanFullSpeed)) * 255);
            // Nothing is sent when both bytes match the last bytes sent.
            if (mCustomSent != null && mCustomSent[0] == custom[0] && mCustomSent[1] == custom[1])
                return;
            Device.SetCustom(custom);
            // A new array is made on every call, so the stored reference is never changed after it
            // is sent.
            mCustomSent = custom;
        }

        public virtual void Poll()
        {
            // The first Poll only builds the platform and returns, and every later call skips this
            // branch.
            if (!IsInitialized)
            {
                SetupObjects();
                return;
            }
            IsConnected = Device.IsConnected;
            UpdateABSFan();
        }

        #region Accessors
        public object GetResource(string name)
        {
            return Resource.ResourceManager.GetObject(name);
        }

        public object GetObject(string objectName)
        {
            switch (objectName)
            {
                case "Extension":
                    return Extension;
                case "Description":
                    return Description;
                case "Configuration":
                    return Configuration;
                case "Device":
                    return Device;
                case "Settings":
                    return Settings;
                case "Status":
                // "Status" and "Log" both return the same log manager.
                case "Log":
                    return Log;
                case "Page":
                    return Page;
                case "InitClose":
                    return InitClose;
                default:
                    break;
            }
            // Unknown names return null, as do objects that have not been created yet.
            return null;
        }
        #endregion Accessors
    }
}
