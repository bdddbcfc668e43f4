/*
 * Receives car motion packets over UDP on port 20782 and turns them into
 * PlatformCommon.TelemetryInfo values. StartUp binds a non-blocking socket. Poll calls
 * PollNetwork, which reads at most one waiting datagram, lays its first 64 bytes onto RTCarInfo
 * and writes converted fields into newInfo, and then Poll publishes the result as Info. A
 * stopwatch restarted on each packet clears IsOnTrack after one second without data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading.Tasks;

namespace FURUDASHI
{
    public class UdpState
    {
        public System.Net.IPEndPoint e;

        public System.Net.Sockets.UdpClient u;
    }
    public class Telemetry
    {

        /// <summary>
        /// Sequential layout with sixteen four-byte fields gives the 64 bytes that PollNetwork
        /// copies; reordering or adding fields changes how incoming bytes map onto them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RTCarInfo
        {
          //sizeof 64
          public int signature;          // int 4 status of data packet
          public int game_id;            // int 4 game_id code
          public float pitch;            // float points down is "+" (rad*)
          public float roll;             // float
          public float headings;         // float
          public float acc_longitude;    // float in mitres/sec^2
          public float acc_latitude;     // float in mitres/sec^2
          public float acc_vertical;     // float in mitres/sec^2
          public float traction_loss;    // float
          public float suspension_FR;    // float
          public float suspension_FL;    // float
          public float suspension_RR;    // float
          public float suspension_RL;    // float
          public float speed;            // float in km/h
          public float RPM;              // float
   public int gear;               // int - - 1 is r, 0 is n, 1 is 1st, etc.
        };

        private PlatformCommon.TelemetryInfo info, newInfo;
        private Stopwatch watch, sessionWatch = Stopwatch.StartNew();
        public Options           Options;
        public UdpClient         udpClient;
        public IPEndPoint        endPoint;

        public bool IsInitialized
        {
            get
            {
                return isInitialized;
            }
        }
        public PlatformCommon.TelemetryInfo Info
        {
            get
            {
                return info;
            }
        }
        public PlatformCommon.TelemetryInfo NewInfo
        {
            get
            {
                return newInfo;
            }
        }
        private bool isInitialized = false;
        private List<PlatformCommon.TelemetryInfo> lastInfos = new List<PlatformCommon.TelemetryInfo>();
        private int lastDelta = 0;
        RTCarInfo                carInfo;

        public Telemetry(string key)
        {
            isInitialized = false;
            info = new PlatformCommon.TelemetryInfo(key);
            newInfo = new PlatformCommon.TelemetryInfo(key);

            // Measures the time since the last packet: PollNetwork restarts it on each datagram
            // and clears IsOnTrack once it passes one second.
            watch = new Stopwatch();
            watch.Start();
        }
        private Task                      networkTask = null;
        public void StartUp()
        {
            try
            {
                endPoint = new IPEndPoint(IPAddress.Any, 20782);
                udpClient = new UdpClient(endPoint);
                // With a non-blocking socket, PollNetwork checks Available before Receive, so a
                // poll with nothing waiting returns at once instead of stalling its caller.
                udpClient.Client.Blocking = false;
                udpClient.Client.ReceiveBufferSize = 1;

                isInitialized = true;
            }
            catch (Exception e)
            {
                if (udpClient != null)
                    udpClient.Close();
                // A failed bind leaves isInitialized false; StartUp can be called again to retry.
                isInitialized = false;
            }
        }

        public void PollNetwork()
        {
            int size = 0;
            try
            {
                // Reads at most one datagram per call; any others stay queued for later polls.
                if (udpClient.Available > 0)
                {
                    // Get RT_CAR_INFO structure
                    // ( Sequential .NET structure - fits data layout of 64 byte exactly )
                    size = System.Runtime.InteropServices.Marshal.SizeOf(carInfo);
                    IntPtr ptr;
                    byte[] b = udpClient.Receive(ref endPoint);
                    // Short datagrams are ignored without touching newInfo or the stopwatch; for
                    // longer ones only the first 64 bytes are used.
                    if (b == null || b.Length < size)
                        return;

                    // The bytes pass through unmanaged memory so that PtrToStructure can lay them
                    // onto RTCarInfo; the block is freed right after.
                    ptr = Marshal.AllocHGlobal(size);
                    Marshal.Copy(b, 0, ptr, size);

                    // Get values	
                    carInfo = (RTCarInfo)Marshal.PtrToStructure(ptr, typeof(RTCarInfo));
                    Marshal.FreeHGlobal(ptr);

                    newInfo.Pitch       = carInfo.pitch;
                    // Roll, heading and lateral acceleration change sign while the others keep
                    // theirs; accelerations go from m/s² to g, and VelocityY is in m/s while Speed
                    // keeps km/h.
                    newInfo.Roll        = -carInfo.roll;
                    newInfo.Yaw         = -carInfo.headings;
                    newInfo.Lateral     = -PlatformCommon.TelemetryUtilities.MS2ToGee(carInfo.acc_latitude);
                    newInfo.Longitudinal = PlatformCommon.TelemetryUtilities.MS2ToGee(carInfo.acc_longitude);
                    newInfo.Vertical    = PlatformCommon.TelemetryUtilities.MS2ToGee(carInfo.acc_vertical);
                    newInfo.VelocityY   = PlatformCommon.TelemetryUtilities.KMHToMS(carInfo.speed);
                    newInfo.RPM         = carInfo.RPM * 10000.0;
                    // Shifts the raw gear up by one, so raw 0 becomes 1, raw -1 becomes 0 and raw
                    // 3 becomes 4.
                    newInfo.Gear        = carInfo.gear + 1;
                    newInfo.Speed       = carInfo.speed;
                    newInfo.IsOnTrack   = 1;
                    watch.Restart();
                }
                else
                {
                    if (watch.Elapsed > TimeSpan.FromSeconds(1.0))
                    {
                        newInfo.IsOnTrack = 0;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including a null udpClient when StartUp never succeeded, clears
                // both IsOnTrack and isInitialized.
                newInfo.IsOnTrack = 0;
                isInitialized = false;
            }
        }

        public void Poll()
        {
            PollNetwork();

            // Info is replaced by a new TelemetryInfo built from newInfo on every call, even when
            // no packet arrived.
            info = new PlatformCommon.TelemetryInfo(newInfo);
        }

        public void ShutDown()
        {
            if (udpClient != null)
                udpClient.Close();

            isInitialized = false;
        }
    }
}
