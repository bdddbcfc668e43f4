using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Net.Sockets;
using PlatformCommon.Geometry;

namespace PlatformCommon
{
    public enum GeometryRelayType
    {
        Udp = 0,
        SharedMemory = 1,
    }

    /// <summary>
    /// Hands the platform's pose on to another program, once for each new pose (a new UpdateTime): as a
    /// UDP datagram to the address and port, or into the shared memory "GeometryOutput". The record is
    /// seven little-endian doubles: pitch, roll, yaw (degrees), heave, surge, sway (inches), update time (s).
    /// </summary>
    public class GeometryRelayManager
    {
        public const string SharedMemoryName = "GeometryOutput";
        public const int RecordSize = 7 * sizeof(double);

        readonly GeometryRelayType mType;
        readonly string mAddress;
        readonly int mPort;
        bool mEnabled;
        double mLastTime = double.NaN;
        UdpClient mUdp;
        MemoryMappedFile mMemory;
        MemoryMappedViewAccessor mView;

        public GeometryRelayManager(GeometryRelayType type, string address, int port)
        {
            mType = type;
            mAddress = address;
            mPort = port;
        }

        public void SetEnabled(bool enabled)
        {
            mEnabled = enabled;
        }

        public void Start()
        {
            if (mType == GeometryRelayType.Udp)
            {
                mUdp = new UdpClient();
                mUdp.Connect(mAddress, mPort);
            }
            else
            {
                mMemory = MemoryMappedFile.CreateOrOpen(SharedMemoryName, RecordSize);
                mView = mMemory.CreateViewAccessor(0, RecordSize);
            }
        }

        public void Poll(GeometryInfo pose)
        {
            if (!mEnabled || pose.UpdateTime == mLastTime)
                return;
            mLastTime = pose.UpdateTime;

            var stream = new MemoryStream(RecordSize);
            var writer = new BinaryWriter(stream);
            foreach (double value in new[] { pose.PitchDegrees, pose.RollDegrees, pose.YawDegrees, pose.HeaveInches, pose.SurgeInches, pose.SwayInches, pose.UpdateTime })
                writer.Write(value);
            byte[] record = stream.ToArray();

            if (mUdp != null)
                mUdp.Send(record, record.Length);
            else
                mView?.WriteArray(0, record, 0, record.Length);
        }

        public void Close()
        {
            mUdp?.Close();
            mView?.Dispose();
            mMemory?.Dispose();
            mUdp = null;
            mView = null;
            mMemory = null;
        }
    }
}
