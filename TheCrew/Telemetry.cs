/*
 * Receives motion packets over UDP on port 33000 and turns them into TelemetryInfo for the
 * platform. StartUp opens a non-blocking socket. Each Poll calls PollNetwork, which reads at most
 * one waiting datagram, marshals it into RTCarInfo and fills newInfo, and then Poll copies newInfo
 * into info. newInfo is reset and marked off track when no packet has arrived for over a second or
 * when a read throws, and a throw also clears IsInitialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.InteropServices;

using System.Diagnostics;

using PlatformCommon;



using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;





namespace TheCrew
{
    public class UdpState
    {
        public UdpClient u;
        public IPEndPoint e;
    }

    class Telemetry
    {
        List<TelemetryInfo> lastInfos = new List<TelemetryInfo>();
        private bool isInitialized;
        public bool IsInitialized { get { return isInitialized; } }

        private TelemetryInfo info;
        public TelemetryInfo Info { get { return info; } }

        private TelemetryInfo newInfo;
        public TelemetryInfo NewInfo { get { return newInfo; } }

        public Options Options;

        private Stopwatch timeoutWatch;
        private RTCarInfo carInfo;
        public UdpClient udpClient;
        public IPEndPoint endPoint;



        public Telemetry(string key)
        {
            isInitialized = false;
            info = new TelemetryInfo(key);
            newInfo = new TelemetryInfo(key);
            timeoutWatch = new Stopwatch();
            timeoutWatch.Start();
        }

        public void StartUp()
        {
            try
            {
                // Listens on every local interface; if binding fails, the client is closed and
                // IsInitialized stays false, so PollNetwork later throws on the null or closed
                // client and keeps reporting off track.
                endPoint = new IPEndPoint(IPAddress.Any, 33000);
                udpClient = new UdpClient(endPoint);
                udpClient.Client.Blocking = false;
                udpClient.Client.ReceiveBufferSize = 1;

                isInitialized = true;
            }
            catch (Exception err)
            {
                if (udpClient != null)
                    udpClient.Close();

                isInitialized = false;
            }
        }

        private double lateral = 0;
        private double lastSpdX = 0;
        private double lastSpdY = 0;
        private double lastSpdZ = 0;

        private double lastPosX = 0;
        private double lastPosY = 0;
        private double lastPosZ = 0;

        private int lastTime = 0;
        private int lastDelta = 0;

        private Task networkTask = null;

        public void PollNetwork()
        {
            int size = 0;

            try
            {
                // Only one datagram is taken per call, so when several are queued the later ones
                // wait for later polls.
                if (udpClient.Available > 0)
                {
                    size = Marshal.SizeOf(carInfo);
                    IntPtr ptr;

                    byte[] data = udpClient.Receive(ref endPoint);

                    // A datagram shorter than RTCarInfo (68 bytes) is dropped without restarting
                    // timeoutWatch, so a stream of short packets still ends in the one-second
                    // timeout.
                    if (data == null || data.Length < size)
                        return;

                    // Allocate some unmanaged memory for those bytes.
                    ptr = Marshal.AllocHGlobal(data.Length);

                    // Copy the data over to unmanaged memory.
                    Marshal.Copy(data, 0, ptr, data.Length);

                    // Now copy to your struct.
                    carInfo = (RTCarInfo)Marshal
                         .PtrToStructure(ptr, typeof(RTCarInfo));

                    // Don't forget to free this memory you allocated.
                    Marshal.FreeHGlobal(ptr);

                    lastDelta = carInfo.time - lastTime;
                    lastTime = carInfo.time;

                    // angles
                    newInfo.Pitch = carInfo.rot_y;
                    newInfo.Roll = carInfo.rot_z;
                    // The packet's axes are remapped: rot_y feeds pitch, rot_z roll and rot_x yaw.
                    newInfo.Yaw = carInfo.rot_x;

                    // Acceleration.

                    double AccelG = 0.10197162129779283;
                    double updateElapsed = (lastDelta) *
                                           3.333 *
                                           0.001;
                    
                    // Multiplying by AccelG scales each axis so that 9.80665 becomes 1.0.
                    newInfo.Lateral = carInfo.acc_x * AccelG;
                    newInfo.Longitudinal = carInfo.acc_y * AccelG;
                    newInfo.Vertical = carInfo.acc_z * AccelG;

                    // spin rates
                    newInfo.SpinX = carInfo.spn_x;
                    newInfo.SpinY = carInfo.spn_y;
                    newInfo.SpinZ = carInfo.spn_z;

                    // velocity
                    newInfo.VelocityX = carInfo.spd_x;
                    newInfo.VelocityY = carInfo.spd_y;
                    newInfo.VelocityZ = carInfo.spd_z;

                    double PosNorm = 1.0 / 65536.0; // Position as percent of track
                    // For example, a raw value of 32768 becomes 0.5.
                    newInfo.PositionX = carInfo.pos_x * PosNorm;
                    newInfo.PositionY = carInfo.pos_y * PosNorm;
                    newInfo.PositionZ = carInfo.pos_z * PosNorm;

                    // slip angle
                    double vLength = Math.Sqrt(newInfo.VelocityX * newInfo.VelocityX +
                                               newInfo.VelocityY * newInfo.VelocityY + 
                                               newInfo.VelocityZ * newInfo.VelocityZ);
                    // At zero speed these divisions give NaN, but the vLength > 1.0 test below is
                    // then false, so SlipAngle falls back to 0.
                    double vx = newInfo.VelocityX / vLength;
                    double vy = newInfo.VelocityY / vLength;
                    double vz = newInfo.VelocityZ / vLength;
                    // The slip angle fades in with speed and reaches full weight at 10: a speed of
                    // 5 gives half of it.
                    double blend = Math.Min(1, vLength * 0.1);

                    var slipAngle = TelemetryUtilities.SubtractRadian(-newInfo.Yaw, Math.Atan2(vx, vy));
                    // Slip is only reported above speed 1 and when the heading and travel
                    // direction differ by less than 90 degrees, so reversing yields 0.
                    if (vLength > 1.0 && Math.Abs(slipAngle) < (Math.PI / 2))
                        newInfo.SlipAngle = slipAngle * blend;
                    else
                        newInfo.SlipAngle = 0;


                    newInfo.IsOnTrack = 1;
                    // The packet time field is scaled by 3.333 and truncated, so a time of 300
                    // gives 999.
                    newInfo.PacketTime = (int)((carInfo.time * 3.333));


                    timeoutWatch.Restart();
                }
                else
                {
                    // The silence has to last over a second before the values are cleared, so
                    // short gaps keep the last packet's values.
                    if (timeoutWatch.Elapsed > TimeSpan.FromSeconds(1))
                    {
                        this.newInfo.Reset();
                        this.newInfo.IsOnTrack = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a null udpClient after a failed StartUp, clears the data
                // and marks the telemetry uninitialised.
                this.newInfo.Reset();
                this.newInfo.IsOnTrack = 0;
                isInitialized = false;
            }
        }


        public void Poll()
        {
            PollNetwork();
            // info is a new copy taken on every call, so readers never see newInfo change halfway
            // through a packet.
            info = new TelemetryInfo(newInfo);
        }

        public void ShutDown()
        {
            if (udpClient != null)
                udpClient.Close();

            isInitialized = false;
        }




        /// <summary>
        /// Marshalled straight from the packet bytes in declaration order, so the field order and
        /// types must match the sender's layout.
        /// </summary>
        public struct RTCarInfo
        {
            public int time;
            // spin rates
            public float spn_x;
            public float spn_y;
            public float spn_z;
            // angles
            public float rot_x;
            public float rot_y;
            public float rot_z;
            // acceleration
            public float acc_x;
            public float acc_y;
            public float acc_z;
            // velocity
            public float spd_x;
            public float spd_y;
            public float spd_z;
            // position as percent of track
            public int pos_x;
            public int pos_y;
            public int pos_z;
            public int Game;
        }


    }
}
