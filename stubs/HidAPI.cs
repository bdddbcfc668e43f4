// Stands in for the hidapi native library with its HidApi.HidAPI wrapper (the members that the TurnBox's
// DeviceManager calls) and for the TurnBox USB wheel itself: a simulated wheel, VID 0x0120, PID 0x0205,
// that sends a state report in the current 42-byte layout every 10 ms and takes the config (90),
// profile (99) and ABS/fan (14) reports.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace HidApi
{
    /// <summary>
    /// The two fields of hidapi's device struct that are read: the report lengths, report ID included.
    /// </summary>
    public struct hid_device_
    {
        public ushort output_report_length;
        public UIntPtr input_report_length;
    }

    public static class HidAPI
    {
        /// <summary>
        /// The serial_number argument is ignored in this stub; hidapi, given a non-null serial,
        /// opens only a device with that serial number.
        /// </summary>
        public static IntPtr hid_open(ushort vendor_id, ushort product_id, string serial_number)
        {
            return SimulatedWheel.Device.Open(vendor_id, product_id);
        }

        public static hid_device_ GetDevice(IntPtr device)
        {
            return new hid_device_ { input_report_length = (UIntPtr)SimulatedWheel.InputReportLength, output_report_length = SimulatedWheel.OutputReportLength };
        }

        /// <summary>
        /// The milliseconds argument is ignored in this stub: every call blocks until the next 10
        /// ms tick and returns a report, whereas hidapi waits at most that long and gives 0 when no
        /// report arrives.
        /// </summary>
        public static int hid_read_timeout(IntPtr device, byte[] data, UIntPtr length, int milliseconds)
        {
            return SimulatedWheel.Device.Read(device, data, (int)length);
        }

        public static int hid_write(IntPtr device, byte[] data, UIntPtr length)
        {
            return SimulatedWheel.Device.Write(device, data, (int)length);
        }

        public static void hid_close(IntPtr device)
        {
            SimulatedWheel.Device.Close(device);
        }
    }

    /// <summary>
    /// The wheel: its torque follows the game's force (Force) through bias, smoothing, limiter and the
    /// frequency response it was told; its pedals are mapped through their calibration; it takes firmware.
    /// </summary>
    public class SimulatedWheel
    {
        public const ushort VendorId = 0x0120, ProductId = 0x0205;
        public const int InputReportLength = 42, OutputReportLength = 65;
        public const short TorqueLimit = 8000;

        public static SimulatedWheel Device = new SimulatedWheel();

        public bool Plugged = true;
        public short Version = 5;
        /// <summary>Force-feedback torque that a game asks for at time t (s).</summary>
        public Func<double, short> Force = t => (short)(3000 * Math.Sin(t * Math.PI));
        public short RawAngle, Center;
        public short[] RawPedals = new short[3];
        public short[] PedalMin = { 0, 0, 0 }, PedalMax = { 1023, 1023, 1023 };

        public readonly List<byte[]> Reports = new List<byte[]>();
        public byte FrequencyResponse = 2, TorqueSmooth = 50, Abs, Fan, Message;
        public short TorqueBias;
        public bool TorqueLimiter = true, PedalsDisabled;
        public byte[] Profile;
        public uint Crc;
        public MemoryStream Firmware = new MemoryStream();
        public int Restarts;

        private readonly Stopwatch mClock = Stopwatch.StartNew();
        private readonly HashSet<IntPtr> mHandles = new HashSet<IntPtr>();
        private int mNextHandle = 1;
        private long mTick;
        private double mCommanded, mActual;
        private short mDirectX, mWaveGen;
        private bool mSimulateSteer;
        private short[] mSavedMin, mSavedMax;

        public IntPtr Open(ushort vendorId, ushort productId)
        {
            lock (this)
            {
                if (!Plugged || vendorId != VendorId || productId != ProductId)
                    return IntPtr.Zero;
                var handle = new IntPtr(mNextHandle++);
                mHandles.Add(handle);
                return handle;
            }
        }

        public void Close(IntPtr handle)
        {
            lock (this)
                mHandles.Remove(handle);
        }

        /// <summary>
        /// Waits for the next 10 ms tick and gives the state report.
        /// </summary>
        public int Read(IntPtr handle, byte[] data, int length)
        {
            long now = mClock.ElapsedMilliseconds;
            Thread.Sleep((int)(10 - now % 10));
            lock (this)
            {
                if (!Plugged || !mHandles.Contains(handle))
                    return -1;
                Step(mClock.ElapsedMilliseconds / 10);
                byte[] report = StateReport();
                Array.Copy(report, data, Math.Min(length, report.Length));
                // This returns the full report length even when length is smaller and fewer bytes
                // were copied; hidapi returns only the number of bytes placed in the buffer.
                return report.Length;
            }
        }

        public int Write(IntPtr handle, byte[] data, int length)
        {
            lock (this)
            {
                if (!Plugged || !mHandles.Contains(handle))
                    return -1;
                var report = new byte[length];
                Array.Copy(data, report, length);
                Reports.Add(report);
                if (report[0] == 90)
                    Config(report[1], report.Skip(2).ToArray());
                else if (report[0] == 99)
                    Profile = report.Skip(1).Take(8).ToArray();
                else if (report[0] == 14)
                {
                    Abs = report[1];
                    Fan = report[2];
                }
                return length;
            }
        }

        private void Config(int type, byte[] p)
        {
            switch (type)
            {
                case 1: Firmware = new MemoryStream(); Message = 1; break;
                case 2: Firmware.Write(p, 1, p[0]); break;
                case 3: Message = (byte)(Crc32(Firmware.ToArray()) == Crc ? 3 : 4); break;
                case 4: Crc = BitConverter.ToUInt32(p, 0); break;
                case 6: Restarts++; Message = 0; mCommanded = mActual = 0; mSimulateSteer = false; break;
                case 7: Center = RawAngle; break;
                case 8: Center = 0; break;
                case 9: TorqueBias = BitConverter.ToInt16(p, 0); break;
                case 10: mSavedMin = (short[])PedalMin.Clone(); mSavedMax = (short[])PedalMax.Clone(); break;
                case 11: case 12: case 13: PedalMax[type - 11] = RawPedals[type - 11]; break;
                case 14: case 15: case 16: PedalMin[type - 14] = RawPedals[type - 14]; break;
                case 17:
                    if (mSavedMin != null) { PedalMin = mSavedMin; PedalMax = mSavedMax; }
                    break;
                case 18: FrequencyResponse = p[0]; break;
                case 19: mSimulateSteer = true; break;
                case 20: mSimulateSteer = false; break;
                case 21: TorqueLimiter = p[0] != 0; break;
                case 22: PedalsDisabled = p[0] != 0; break;
                case 23: TorqueSmooth = p[0]; break;
            }
        }

        private void Step(long tick)
        {
            if (tick - mTick > 100)
                mTick = tick - 100;
            double[] response = { 0.05, 0.1, 0.2, 0.4, 0.8 };
            for (; mTick < tick; mTick++)
            {
                double t = mTick / 100.0;
                mDirectX = Force(t);
                mWaveGen = (short)(mSimulateSteer ? 2000 * Math.Sin(t * 2 * Math.PI) : 0);
                mCommanded += (mDirectX + mWaveGen + TorqueBias - mCommanded) * (100 - TorqueSmooth) / 100.0;
                if (TorqueLimiter)
                    mCommanded = Math.Max(-TorqueLimit, Math.Min(TorqueLimit, mCommanded));
                mActual += (mCommanded - mActual) * response[Math.Min((int)FrequencyResponse, 4)];
            }
        }

        private short Pedal(int i)
        {
            if (PedalsDisabled || PedalMax[i] == PedalMin[i])
                return short.MaxValue;
            double travel = Math.Max(0, Math.Min(1, (RawPedals[i] - PedalMin[i]) / (double)(PedalMax[i] - PedalMin[i])));
            return (short)(short.MaxValue - travel * ushort.MaxValue);
        }

        private byte[] StateReport()
        {
            var stream = new MemoryStream(InputReportLength);
            var w = new BinaryWriter(stream);
            w.Write((byte)1);
            w.Write((short)(RawAngle - Center));
            w.Write(Pedal(0));
            w.Write(Pedal(1));
            w.Write(Pedal(2));
            w.Write((byte)0);
            w.Write(Message);
            w.Write((short)0);
            w.Write((short)(Fan * 20));
            foreach (short value in new[] { RawPedals[0], RawPedals[1], RawPedals[2], RawAngle, (short)mActual, (short)mCommanded, mDirectX, mWaveGen, Version, (short)0, (short)0, (short)0, (short)0 })
                w.Write(value);
            w.Write((byte)0);
            return stream.ToArray();
        }

        public static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            return ~crc;
        }
    }
}
