/*
 * Keeps one HID connection to a turn box device: it opens the device, reads fixed-size input
 * reports and unpacks them into state structs, and sends setconfig, setprofile and setcustom
 * output reports. TryConnect is meant to be called repeatedly: it connects on the first call and
 * retries every 5 seconds while disconnected. Poll can send a poll request, then blocks on one
 * read and processes it. Any failed read or write goes through OnDisconnect, which clears the
 * flags and state, closes the handle and restarts the reconnect timer. The report sizes captured
 * at connect time size the buffers for every later read and write.
 */
using System;
using System.Collections.Generic;
using HidApi;
using System.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;


namespace Platforms.Base.TurnBox

{
    public class DeviceManager
    {
        #region Properties

        public const Int64 SampleIntervalMS = 100;
        private IntPtr mDevice;

        private List<byte[]> WritePackets = new List<byte[]>();
        private ManualResetEvent manualReset = new ManualResetEvent(false);

        public bool FirmwareUpdating = false;
        public bool IsOldVersion = false;

        public bool IsLegacyType = false; //if new is false, then this lets us know that legacy struct should be used

        public Thread readThread;
        public bool IsReading;

        #endregion Properties

        #region State

        /// <summary>
        /// Only reports parsed in the new layout add a copy of State here; legacy reports never do.
        /// </summary>
        public DeviceStateHistory StateHistory = new DeviceStateHistory(6000);
        public DeviceState State;
        public DeviceStateLegacy StateCompatible;

        public bool IsConnected = false;
        Stopwatch mReconnectTimer = new Stopwatch();

        Stopwatch mSampleTimer = new Stopwatch();

        public Int64 PerformanceMaxMS = 0;
        List<Int64> PerfList = new List<Int64>();
        Stopwatch mPerfTimer = new Stopwatch();
        private object lockObj = new object();

        #endregion State

        Stopwatch PollWaiter = Stopwatch.StartNew();

        public void Connect()
        {
            State.Reset();
            // State is cleared before opening so nothing from an earlier connection shows through.
            // hid_open takes vendor id, product id and serial; a null serial opens the first
            // match, so 0x120 is tried first and 0xD28 is the fallback, both with product 0x205.
            mDevice = HidAPI.hid_open(0x120, 0x205, null);

            if (mDevice == IntPtr.Zero)
            {
                mDevice = HidAPI.hid_open(0xD28, 0x205, null);
            }

            if (mDevice != IntPtr.Zero)
            {
                // These lengths size every read and write buffer; OnDisconnect does not reset
                // them, so they keep their last values after a disconnect.
                mInputReportSize = (int)HidAPI.GetDevice(mDevice).input_report_length;
                mOutputReportSize = (int)HidAPI.GetDevice(mDevice).output_report_length;

                // The layout flags start as new-format until the Version of the first report
                // decides them in ProcessData.
                IsLegacyType = false;
                IsOldVersion = false;
                IsConnected = true;
            }
        }

        public void Disconnect()
        {
            OnDisconnect();
            mReconnectTimer.Restart();
        }

        public byte[] Read()
        {
            //This function needs to abort the read and disconnect if we fail.
            try
            {
                byte[] buffer = new byte[mInputReportSize];
                // hid_read_timeout returns 0 on timeout and -1 on error, and both count as a
                // disconnect, so a device silent for 10 s is dropped. The buffer returned is the
                // full report size.
                if (HidAPI.hid_read_timeout(mDevice, buffer, (UIntPtr)buffer.Length, 10000) > 0)
                {
                    return buffer;
                }
                else
                {
                    OnDisconnect();
                    return null;
                }
            }
            catch (Exception)
            {
                OnDisconnect();
                return null;
            }
        }

        public void Write(byte[] data)
        {
            try
            {
                // hid_write returns bytes written or -1; zero or less means the device is gone.
                if ((HidAPI.hid_write(mDevice, data, (UIntPtr)data.Length) <= 0))
                {
                    OnDisconnect();
                }
            }
            catch (Exception)
            {
                OnDisconnect();
            }
        }

        public void OnDisconnect()
        {
            // tear everything down
            try
            {
                // Clearing IsConnected first makes SetConfig, SetProfile and SetCustom return
                // early from then on.
                IsConnected = false;
                IsLegacyType = false;
                IsOldVersion = false;
                State.Reset();
                PerfList.Clear();
                mPerfTimer.Reset();
                mReconnectTimer.Restart();
                if (mDevice != IntPtr.Zero)
                {
                    HidAPI.hid_close(mDevice);
                    mDevice = IntPtr.Zero;
                }
            }
            catch (Exception)
            {

            }
        }

        public void TryConnect()
        {
            // First call: connect at once and start the timer. Later calls retry only while
            // disconnected and over 5000 ms after the last attempt or disconnect, e.g. a drop at
            // t=0 means the next try comes on the first call after t=5 s.
            if (!mReconnectTimer.IsRunning)
            {
                Connect();
                mReconnectTimer.Start();
            }
            else
            {
                // try connect every 5 seconds
                if ((!IsConnected) && (mReconnectTimer.ElapsedMilliseconds > 5000))
                {
                    Connect();
                    mReconnectTimer.Restart();
                }
            }
        }


        public void ProcessData(byte[] data)
        {
            if (data == null)
            {
                return;
            }

            IntPtr udata;

            // Handle both legacy and new data structures
            if (IsLegacyType)
            {
                // Legacy reports only update State.Message; no history entry and no version check,
                // so the legacy layout stays until a disconnect resets the flag.
                udata = Marshal.AllocHGlobal(data.Length);
                Marshal.Copy(data, 0, udata, data.Length);
                StateCompatible =
                (DeviceStateLegacy)Marshal.PtrToStructure(udata, typeof(DeviceStateLegacy));
                Marshal.FreeHGlobal(udata);
                State.Message = StateCompatible.Message;
            }
            else
            {
                // PtrToStructure reads the struct from the report bytes, so the input report must
                // be at least as large as DeviceState.
                udata = Marshal.AllocHGlobal(data.Length);
                Marshal.Copy(data, 0, udata, data.Length);
                State =
                (DeviceState)Marshal.PtrToStructure(udata, typeof(DeviceState));
                Marshal.FreeHGlobal(udata);
                StateHistory.Add(new DeviceState(State));
                mSampleTimer.Restart();

                // The version in the report just parsed picks the layout for following reports. A
                // version 1 device has its first report parsed as DeviceState; from then on
                // reports go through DeviceStateLegacy. Versions 2 to 4 keep the new layout but
                // set IsOldVersion; 5 and any other value are current.
                switch (State.Version)
                {
                    case 0x00:
                    case 0x01:
                        IsLegacyType = true;
                        IsOldVersion = true;
                        State.Reset();
                        break;
                    case 0x02:
                        IsLegacyType = false;
                        IsOldVersion = true;
                        break;
                    case 0x03:
                        IsLegacyType = false;
                        IsOldVersion = true;
                        break;
                    case 0x04:
                        IsLegacyType = false;
                        IsOldVersion = true;
                        break;
                    case 0x05:
                        IsLegacyType = false;
                        IsOldVersion = false;
                        break;
                    default:
                        IsLegacyType = false;
                        IsOldVersion = false;
                        break;
                }
            }
        }


        public void Poll(bool sendRequest = false, bool timeout=true)
        {
            // need to collect data here, or wait until data is available

            if (sendRequest)
            {
                // Sends an empty payload, so the packet is the report type, CONFIG_POLL, then
                // zeros.
                SetConfig(ConfigType.CONFIG_POLL, new byte[] { });
            }

            ProcessData(Read());
        }

        #region sendData

        int mInputReportSize = 0;
        int mOutputReportSize = 0;

        public void SetConfig(ConfigType type, byte[] configdata)
        {
            // Calls made while disconnected are dropped, not queued.
            if (!IsConnected)
            {
                return;
            }

            int size = mOutputReportSize;
            byte[] outBuffer = new byte[size];

            // format as HID packet
            outBuffer[0] = (byte)ReportType.REPORT_SETCONFIG;
            outBuffer[1] = (byte)type;
            // Copies at most size - 2 bytes after the two header bytes, e.g. with a 64-byte report
            // and 70 bytes of configdata, 62 are sent and 8 are dropped.
            for (int i = 0; i < (configdata.Length > (size - 2) ? (size - 2) : configdata.Length); i++)
            {
                outBuffer[i + 2] = configdata[i];
            }

            Write(outBuffer);
        }


        public void SetProfile(ConfigPacket BinaryProfile)
        {
            if (!IsConnected)
            {
                return;
            }

            int size = mOutputReportSize;
            int psize = Marshal.SizeOf(BinaryProfile);
            byte[] outBuffer = new byte[size];

            // format as HID packet
            outBuffer[0] = (byte)ReportType.REPORT_SETPROFILE;
            IntPtr ptr = Marshal.AllocHGlobal(psize);
            Marshal.StructureToPtr(BinaryProfile, ptr, true);

            // The marshalled profile goes in after the report type byte, so its size must be at
            // most the output report size minus 1.
            Marshal.Copy(ptr, outBuffer, 1, psize);

            Marshal.FreeHGlobal(ptr);

            Write(outBuffer);
        }

        /// <summary>
        /// Sends [REPORT_SETCUSTOM, ABS, fan] to the ABS and fan module.
        /// </summary>
        public void SetCustom(byte[] customdata)
        {
            if (!IsConnected)
            {
                return;
            }

            byte[] outBuffer = new byte[mOutputReportSize];
            outBuffer[0] = (byte)ReportType.REPORT_SETCUSTOM;
            // No clamp here: customdata must be at most mOutputReportSize - 1 bytes, or Array.Copy
            // throws, and this method does not catch it.
            Array.Copy(customdata, 0, outBuffer, 1, customdata.Length);

            Write(outBuffer);
        }
        #endregion sendData

    }

}
