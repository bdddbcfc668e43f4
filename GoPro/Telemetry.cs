/*
 * Receives JSON playback state from the player over UDP port 7755 and passes it to the Options
 * control and to the platform playback manager. StartUp binds the socket and resets the manager.
 * Poll then reads at most one waiting datagram, lets TelemetryPlaybackManager.PollGoPro run, and
 * copies its Info. ShutDown closes the socket. Info and NewInfo return the same object.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Web;
using System.Web.Script.Serialization;
using System.Text;
using System.Diagnostics;

namespace GoPro
{
    public class Telemetry
    {
        bool isInitialized;
        PlatformCommon.TelemetryInfo info;
        public Options Options;
        Stopwatch watch;
        private int currentFrame;

        // Network
        public UdpClient udpClient;
        public IPEndPoint endPoint;
        int dummy = 0;
        int lastpos;


        public bool IsInitialized
        {
            get { return isInitialized; }
        }

        public PlatformCommon.TelemetryInfo Info
        {
            get { return info; }
        }

        public PlatformCommon.TelemetryInfo NewInfo
        {
            get { return info; }
        }

        public GoProData goProData = new GoProData();

        public Telemetry(string key)
        {
            watch = new Stopwatch();
            watch.Start();
            isInitialized = false;
            info = new PlatformCommon.TelemetryInfo(key);
            Options = new Options();
        }

        public void StartUp()
        {
            // UDP Startup
            try
            {
                // Closing any earlier client first lets StartUp run again without the old socket
                // still holding port 7755.
                if (udpClient != null)
                    udpClient.Close();

                // IPAddress.Any accepts datagrams on every local interface. The port matches the
                // one the module's Description tells the user to set.
                endPoint = new IPEndPoint(IPAddress.Any, 7755);
                udpClient = new UdpClient(endPoint);

                PlatformCommon.TelemetryPlaybackManager.Reset();

                isInitialized = true;
            }
            catch (Exception)
            {
                // A bind failure, such as the port already being in use, leaves the module
                // uninitialized and the exception is discarded.
                isInitialized = false;
            }
        }

        public void PollNetwork()
        {
            try
            {
                // Checking Available keeps Receive from blocking the poll. Only one datagram is
                // read per Poll, so a backlog drains one per call.
                if (udpClient.Available > 0)
                {
                    byte[] content = udpClient.Receive(ref endPoint);
                    var serializer = new JavaScriptSerializer();
                    // JSON keys must match GoProData property names. Any that are absent stay
                    // null.
                    goProData = serializer.Deserialize<GoProData>(Encoding.UTF8.GetString(content));
                    if (Options != null)
                        Options.UpdateGoPro(goProData);

                    // A value such as "12.5" makes Convert.ToInt32 throw, and the catch swallows
                    // it after Options has already been updated. A null position gives 0.
                    int pos = Convert.ToInt32(goProData.position);
                    if (pos != lastpos)
                    {
                        // Prints the time between position changes. For example, a change from 3
                        // to 4 after 40 ms prints 40.
                        Console.WriteLine(watch.ElapsedMilliseconds);
                        watch.Restart();
                        lastpos = pos;
                    }
                }

            }
            catch (Exception)
            {
                
            }


        }

        public void Poll()
        {
            PollNetwork();

            PlatformCommon.TelemetryPlaybackManager.PollGoPro();

            info = PlatformCommon.TelemetryPlaybackManager.Info;
        }

        public void ShutDown()
        {
            if (udpClient != null)
                udpClient.Close();

            isInitialized = false;
        }

        public class GoProData
        {
            public string id { get; set; }
            public string yaw { get; set; }
            public string pitch { get; set; }
            public string roll { get; set; }
            public string fov { get; set; }
            public string url { get; set; }
            public string state { get; set; }
            public string position { get; set; }
            public string stereoMode { get; set; }
        }
    }
}
