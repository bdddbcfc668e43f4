/*
 * Listens for X-Plane UDP data packets on port 49001 and turns them into
 * PlatformCommon.TelemetryInfo values. StartUp opens a non-blocking UdpClient, Poll reads at most
 * one datagram per call and walks its fixed 36-byte records, and ShutDown closes the client.
 * Record ids 4, 16, 17, 20 and 21 fill g-load, angular rates, attitude, position and velocity.
 * After each datagram, Poll adds a rotated unit offset to the g-load to produce the Lateral,
 * Longitudinal and Vertical values. A stopwatch clears IsOnTrack after a second without data.
 */
using System;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Windows.Media.Media3D;

namespace XPLANE
{
    public class UdpState
    {
        public IPEndPoint e;
        public UdpClient u;
    }

    class Telemetry
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct DATAPACKET
        {
            public int id;
            public float data1;
            public float data2;
            public float data3;
            public float data4;
            public float data5;
            public float data6;
            public float data7;
            public float data8;
        }

        private bool mIsInitialized;

        private DATAPACKET mDataPacket = new DATAPACKET();

        private PlatformCommon.TelemetryInfo mInfo;
        public bool IsInitialized { get { return mIsInitialized; } }
        public PlatformCommon.TelemetryInfo Info { get { return mInfo; } }

        private Stopwatch mWatch;

        public UdpClient mUDPClient;
        public Socket mSocket;
        public IPAddress mAddress;
        public IPEndPoint mEndPoint;

        /// <summary>
        /// Holds the latest g-load from record 4 across polls, because a datagram may not carry
        /// that record every time.
        /// </summary>
        public Vector3D gload;
        public Vector3D velocity;
        private double mVelocityXLast;
        private double mVelocityYLast;
        private double mVelocityZLast;
        private PlatformCommon.Filter.TrapezoidalTrajectory mLateralFilter = new PlatformCommon.Filter.TrapezoidalTrajectory();
        private double mLateralEst;
        private PlatformCommon.Filter.TrapezoidalTrajectory mLongitudinalFilter = new PlatformCommon.Filter.TrapezoidalTrajectory();
        private double mLongitudinalEst;
        private PlatformCommon.Filter.TrapezoidalTrajectory mVerticalFilter = new PlatformCommon.Filter.TrapezoidalTrajectory();
        private double mVerticalEst;
        private double mFrame;
        private double mFrameSkip;

        public Telemetry(string key)
        {
            mIsInitialized = false;
            mInfo = new PlatformCommon.TelemetryInfo(key);
            mWatch = new Stopwatch();
            mWatch.Start();

            mLateralFilter.Configure(16, 100, 10000, 10000, true, true, true);
            mLongitudinalFilter.Configure(16, 100, 10000, 10000, true, true, true);
            mVerticalFilter.Configure(16, 100, 10000, 10000, true, true, true);
        }

        public void StartUp()
        {
            try
            {
                mEndPoint = new IPEndPoint(IPAddress.Any, 49001);
                mUDPClient = new UdpClient(mEndPoint);
                // Non-blocking mode lets Poll check Available and return immediately when nothing
                // has arrived.
                mUDPClient.Client.Blocking = false;
                mUDPClient.Client.ReceiveBufferSize = 1;
                mIsInitialized = true;
            }
            catch (Exception)
            {
                // A failed bind leaves IsInitialized false; a later Poll then fails on the null
                // client and its catch also keeps IsInitialized false.
                if (mUDPClient != null)
                {
                    mUDPClient.Close();
                }
                mIsInitialized = false;
            }
        }

        public void Poll()
        {
            try
            {
                // At most one datagram is consumed per call, so a backlog drains one packet per
                // Poll.
                if (mUDPClient.Available > 0)
                {
                    IntPtr recordPtr;

                    Byte[] receiveBytes = mUDPClient.Receive(ref mEndPoint);

                    // Records start after a 5-byte header and repeat every 36 bytes; for example,
                    // a 77-byte datagram yields records at offsets 5 and 41.
                    for (int i = 5; i < receiveBytes.Length; i += 36)
                    {
                        // Each record is copied into unmanaged memory so PtrToStructure can read
                        // it, and that memory is released before the next record is read.
                        recordPtr = Marshal.AllocHGlobal(36);

                        Marshal.Copy(receiveBytes, i, recordPtr, 36);

                        mDataPacket = (DATAPACKET)Marshal.PtrToStructure(recordPtr, typeof(DATAPACKET));

                        Marshal.FreeHGlobal(recordPtr);

                        switch (mDataPacket.id)
                        {
                            case 4:
                                gload.X = mDataPacket.data5;
                                gload.Y = mDataPacket.data6;
                                gload.Z = mDataPacket.data7;
                                break;
                            case 16:
                                mInfo.SpinX = mDataPacket.data1;
                                mInfo.SpinY = mDataPacket.data2;
                                mInfo.SpinZ = mDataPacket.data3;
                                break;
                            case 17:
                                mInfo.Pitch = PlatformCommon.TelemetryUtilities.DegToRad(mDataPacket.data1);
                                mInfo.Roll = PlatformCommon.TelemetryUtilities.DegToRad(mDataPacket.data2);
                                // Heading is negated and shifted by pi: a heading of 90 degrees
                                // gives pi/2, and 0 degrees gives pi.
                                mInfo.Yaw = Math.PI + (-PlatformCommon.TelemetryUtilities.DegToRad(mDataPacket.data3));
                                break;
                            case 20:
                                mInfo.PositionX = mDataPacket.data1;
                                mInfo.PositionY = mDataPacket.data2;
                                mInfo.PositionZ = mDataPacket.data3;
                                break;
                            case 21:
                                // Packet fields 5 and 6 are swapped into VelocityZ and VelocityY.
                                mInfo.VelocityX = mDataPacket.data4;
                                mInfo.VelocityY = mDataPacket.data6;
                                mInfo.VelocityZ = mDataPacket.data5;
                                break;
                            default:
                                break;
                        }
                    }

                    // Translating the point (-1,0,0) and then rotating it about X by yaw, Y by
                    // roll and Z by pitch puts the rotated point in the group's matrix offset;
                    // with all three angles at zero the offset stays (-1,0,0), so Vertical becomes
                    // gload.X minus 1.
                    Transform3DGroup transform = new Transform3DGroup();
                    transform.Children.Add(new TranslateTransform3D(new Vector3D(-1, 0, 0)));
                    transform.Children.Add(new RotateTransform3D(new AxisAngleRotation3D { Axis = new Vector3D(1, 0, 0), Angle = PlatformCommon.TelemetryUtilities.RadToDeg(mInfo.Yaw) }));
                    transform.Children.Add(new RotateTransform3D(new AxisAngleRotation3D { Axis = new Vector3D(0, 1, 0), Angle = PlatformCommon.TelemetryUtilities.RadToDeg(mInfo.Roll) }));
                    transform.Children.Add(new RotateTransform3D(new AxisAngleRotation3D { Axis = new Vector3D(0, 0, 1), Angle = PlatformCommon.TelemetryUtilities.RadToDeg(mInfo.Pitch) }));
                    // Lateral is the negated g-load Z plus the offset Z, and the other two axes
                    // pair g-load Y with offset Y and g-load X with offset X.
                    mInfo.Lateral = -gload.Z + transform.Value.OffsetZ;
                    mInfo.Longitudinal = gload.Y + transform.Value.OffsetY;
                    mInfo.Vertical = gload.X + transform.Value.OffsetX;
                    mInfo.IsOnTrack = 1;
                    // Restarting the watch on every datagram means the one-second timeout below
                    // counts from the last packet received.
                    mWatch.Restart();
                }
                else
                {
                    if (mWatch.Elapsed > TimeSpan.FromSeconds(1))
                    {
                        // IsOnTrack drops to 0 only after more than one second without a datagram,
                        // so brief gaps keep the last values live.
                        mInfo.IsOnTrack = 0;
                    }
                }
            }
            catch (Exception)
            {
                // Any receive or parse failure stops the track flag and marks the reader
                // uninitialized; nothing here reopens the socket.
                mInfo.IsOnTrack = 0;
                mIsInitialized = false;
            }
        }

        public void ShutDown()
        {
            // The null check covers ShutDown being called without a successful StartUp.
            if (mUDPClient != null)
            {
                mUDPClient.Close();
            }
        }
    }
}
