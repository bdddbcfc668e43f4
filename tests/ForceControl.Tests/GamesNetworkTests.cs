/*
 * Runs each game's telemetry module as the program does: it is created by reflection from the
 * assembly holding TelemetryInfo, initialized, fed hand-built packets on loopback and polled until
 * its Info shows the expected values. The packets are UDP datagrams to a fixed port, or, for
 * NoLimits, replies from a local TCP listener. Receive chains Start, Send and PollUntil for the
 * one-shot UDP cases. Packets go out only after Start, and each test closes its module in a
 * finally block.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using PlatformCommon;
using PlatformCommon.Interface;
using Xunit;

namespace ForceControl.Tests
{
    /// <summary>
    /// Game modules fed over UDP or TCP: each is created as the program creates it, fed on 127.0.0.1 and polled.
    /// </summary>
    public class GamesNetworkTests
    {
        internal static IModule Start(string moduleType)
        {
            // GetType with true throws if the name is missing from that assembly, and
            // CreateInstance with true also accepts a non-public parameterless constructor; the
            // test stops unless Init leaves IsInitialized true.
            var module = (IModule)Activator.CreateInstance(typeof(TelemetryInfo).Assembly.GetType(moduleType, true), true);
            module.Init(IntPtr.Zero);
            Assert.True(module.IsInitialized);
            return module;
        }

        /// <summary>
        /// BinaryWriter writes little-endian, so every int and float lands in that byte order
        /// unless reversed later, as in the NoLimits test.
        /// </summary>
        internal static byte[] Bytes(Action<BinaryWriter> write)
        {
            var stream = new MemoryStream();
            write(new BinaryWriter(stream));
            return stream.ToArray();
        }

        internal static void Floats(BinaryWriter w, params float[] values)
        {
            foreach (float value in values)
                w.Write(value);
        }

        private static void Send(int port, byte[] data)
        {
            using (var udp = new UdpClient())
                udp.Send(data, data.Length, "127.0.0.1", port);
        }

        /// <summary>
        /// Polls as the program does until the values arrive (at most 3 s).
        /// </summary>
        internal static TelemetryInfo PollUntil(IModule module, Func<TelemetryInfo, bool> arrived)
        {
            // The do-while polls at least once, 2 ms apart; after 3 s without a match it returns
            // the Info as it stands, so the caller's asserts report the failure.
            var watch = Stopwatch.StartNew();
            do
            {
                module.Poll();
                Thread.Sleep(2);
            } while (!arrived(module.Info) && watch.ElapsedMilliseconds < 3000);
            return module.Info;
        }

        /// <summary>
        /// Starts the module, sends each packet to its port and polls until the module is on track.
        /// </summary>
        private static TelemetryInfo Receive(string moduleType, params Tuple<int, byte[]>[] packets)
        {
            IModule module = Start(moduleType);
            try
            {
                // All packets go out in argument order before the first Poll; polling stops at the
                // first Info with IsOnTrack == 1.
                foreach (var packet in packets)
                    Send(packet.Item1, packet.Item2);
                return PollUntil(module, i => i.IsOnTrack == 1);
            }
            finally { module.Close(); }
        }

        /// <summary>
        /// Standard gravity in m/s²: accelerations written as G, G / 2 or -G are expected back in
        /// the asserts as ±1 or ±0.5.
        /// </summary>
        private const float G = 9.80665f;

        [Fact]
        public void LfsTurnsOutSimAndOutGaugePacketsIntoValues()
        {
            TelemetryInfo info = Receive("LFS.Module",
                Tuple.Create(32002, Bytes(w =>
                {
                    w.Write(1000);
                    // Expected back: 0.25 and -0.5 as Pitch and Roll, 0.3 as SpinZ, and G / 2, G,
                    // -G as Lateral -0.5, Longitudinal 1, Vertical 1, that is divided by G with
                    // the first and last negated; the int 2 * 65536 below gives PositionX 2.0.
                    Floats(w, 0.1f, 0.2f, 0.3f, 0f, 0.25f, -0.5f, G / 2, G, -G, 1f, 2f, 3f);
                    w.Write(2 * 65536); w.Write(0); w.Write(0); w.Write(0);
                })),
                Tuple.Create(32003, Bytes(w =>
                {
                    // The byte 3 is expected as Gear 3, and 3000 and 0.75 among the following
                    // floats as RPM and Throttle.
                    w.Write(1000); w.Write(new byte[4]); w.Write((short)0); w.Write((byte)3); w.Write((byte)0);
                    Floats(w, 20f, 3000f, 0f, 0f, 0f, 0f, 0f);
                    w.Write(0); w.Write(0x400);
                    Floats(w, 0.75f, 0.25f, 0f);
                    w.Write(new byte[32]); w.Write(0);
                })));

            Assert.Equal(0.25, info.Pitch, 5);
            Assert.Equal(-0.5, info.Roll, 5);
            Assert.Equal(-0.5, info.Lateral, 5);
            Assert.Equal(1.0, info.Longitudinal, 5);
            Assert.Equal(1.0, info.Vertical, 5);
            Assert.Equal(2.0, info.PositionX);
            Assert.Equal(0.3, info.SpinZ, 5);
            Assert.Equal(3000, info.RPM);
            Assert.Equal(3, info.Gear);
            Assert.Equal(0.75, info.Throttle);
            Assert.Equal(1, info.ABS);
        }

        [Fact]
        public void FuridashiTurnsMotionPacketsIntoValuesInGAndMetresPerSecond()
        {
            TelemetryInfo info = Receive("FURUDASHI.Module", Tuple.Create(20782, Bytes(w =>
            {
                // Expected back: 0.2 and 0.3 negated as Roll and Yaw, G and G / 2 as Longitudinal
                // 1 and Lateral -0.5, 36 as VelocityY 10 (36 / 3.6) and the closing 2 as Gear 3.
                w.Write(0); w.Write(0);
                Floats(w, 0.1f, 0.2f, 0.3f, G, G / 2, 0f, 0f, 0f, 0f, 0f, 0f, 36f, 0.5f);
                w.Write(2);
            })));

            Assert.Equal(-0.2, info.Roll, 5);
            Assert.Equal(-0.3, info.Yaw, 5);
            Assert.Equal(1.0, info.Longitudinal, 5);
            Assert.Equal(-0.5, info.Lateral, 5);
            Assert.Equal(10.0, info.VelocityY, 5);
            Assert.Equal(5000, info.RPM);
            Assert.Equal(3, info.Gear);
        }

        [Fact]
        public void TheCrewTurnsPacketsIntoValuesAndClearsThemAfterASecondOfSilence()
        {
            IModule module = Start("TheCrew.Module");
            try
            {
                Send(33000, Bytes(w =>
                {
                    w.Write(300);
                    // Expected back: 0.5 and 0.25 as Yaw and Pitch, G and -G as Lateral 1 and
                    // Longitudinal -1, and 3 as VelocityZ; 65536 below gives PositionX 1.0.
                    Floats(w, 0.1f, 0.2f, 0.3f, 0.5f, 0.25f, -0.5f, G, -G, G / 2, 1f, 2f, 3f);
                    w.Write(65536); w.Write(0); w.Write(0); w.Write(0);
                }));
                TelemetryInfo info = PollUntil(module, i => i.IsOnTrack == 1);

                Assert.Equal(0.5, info.Yaw, 5);
                Assert.Equal(0.25, info.Pitch, 5);
                Assert.Equal(1.0, info.Lateral, 4);
                Assert.Equal(-1.0, info.Longitudinal, 4);
                Assert.Equal(1.0, info.PositionX);
                Assert.Equal(3.0, info.VelocityZ, 5);

                // Nothing more is sent, so the module has to drop IsOnTrack and zero Yaw by
                // itself, and must do so within PollUntil's 3 s.
                info = PollUntil(module, i => i.IsOnTrack == 0);
                Assert.Equal(0, info.IsOnTrack);
                Assert.Equal(0, info.Yaw);
            }
            finally { module.Close(); }
        }

        [Fact]
        public void GoProPlayerTimePlaysTheRecordedFrameOfThatTime()
        {
            string path = Path.Combine(Path.GetTempPath(), "fc-tests-" + Guid.NewGuid() + ".fcr");
            File.WriteAllBytes(path, Bytes(w =>
            {
                w.Write(0); w.Write(1); w.Write(2); w.Write(1f);
                // Two frames, at times 0 and 1000; each frame's first float is its time and its
                // fourth is time / 10000, so PositionX 1000 and Pitch 0.1 below can only come from
                // the second frame.
                foreach (int time in new[] { 0, 1000 })
                {
                    w.Write(time);
                    Floats(w, time, 0f, 0f, time / 10000f, 0.5f, 0f, 0.25f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f);
                    w.Write(0);
                }
            }));
            Assert.True(TelemetryPlaybackManager.Load(path));
            IModule module = Start("GoPro.Module");
            try
            {
                // State 1 with position 1000 is expected to start playback on frame 1, whose time
                // is 1000; the state 0 message below is expected to take the module off track.
                Send(7755, Encoding.UTF8.GetBytes("{\"id\":\"1\",\"state\":\"1\",\"position\":\"1000\"}"));
                TelemetryInfo info = PollUntil(module, i => i.IsOnTrack == 1);

                Assert.True(TelemetryPlaybackManager.IsPlaying);
                Assert.Equal(1, TelemetryPlaybackManager.CurrentFrame);
                Assert.Equal(1000, info.PositionX);
                Assert.Equal(0.1, info.Pitch, 5);
                Assert.Equal(0.5, info.Yaw);
                Assert.Equal(0.25, info.Lateral);

                Send(7755, Encoding.UTF8.GetBytes("{\"id\":\"1\",\"state\":\"0\",\"position\":\"0\"}"));
                Assert.Equal(0, PollUntil(module, i => i.IsOnTrack == 0).IsOnTrack);
            }
            finally
            {
                module.Close();
                File.Delete(path);
            }
        }

        [Fact]
        public void DcsTurnsTheExportScriptsLineIntoValuesWithGravityCarriedThroughTheAttitude()
        {
            // A machine whose regional settings use a comma as the decimal mark reads the same line.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            TelemetryInfo info;
            try
            {
                // π is formatted with the invariant culture and "R" so the line keeps '.' marks;
                // under de-DE a plain ToString would write a comma and split π into two fields.
                info = Receive("DCS.Module", Tuple.Create(8080, Encoding.ASCII.GetBytes(
                    "1,10,20,1,2,3,0.1,0.2," + Math.PI.ToString("R", CultureInfo.InvariantCulture) + ",0,0,0,4,5,6,0.1,0.2,0.3,0,100")));
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }

            // Expected back: 0.1 and 0.2 as Pitch and Roll, π as Yaw 0, 3 and 6 as PositionX and
            // VelocityX, 0.3 as SpinX and the final 100 as Speed.
            Assert.Equal(0.1, info.Pitch);
            Assert.Equal(0.2, info.Roll);
            Assert.Equal(0, info.Yaw);
            Assert.Equal(3, info.PositionX);
            Assert.Equal(6, info.VelocityX);
            Assert.Equal(0.3, info.SpinX);
            Assert.Equal(100, info.Speed);
            // Gravity alone through roll 0.2 and pitch 0.1: Lateral ≈ -0.1987, Longitudinal ≈
            // 0.980 · 0.0998 ≈ 0.0978, Vertical ≈ -0.980 · 0.995 ≈ -0.9752.
            Assert.Equal(-Math.Sin(0.2), info.Lateral, 6);
            Assert.Equal(Math.Cos(0.2) * Math.Sin(0.1), info.Longitudinal, 6);
            Assert.Equal(-Math.Cos(0.2) * Math.Cos(0.1), info.Vertical, 6);
        }

        [Fact]
        public void XPlaneTurnsDataGroupsIntoValuesWithGravityCarriedThroughTheAttitude()
        {
            TelemetryInfo info = Receive("XPLANE.Module", Tuple.Create(49001, Bytes(w =>
            {
                // The raw header "DATA*" comes first, then groups of an int index and eight
                // floats, 36 bytes each.
                w.Write(Encoding.ASCII.GetBytes("DATA*"));
                w.Write(4); Floats(w, 0, 0, 0, 0, 1, 0.1f, 0.2f, 0);
                w.Write(16); Floats(w, 0.1f, 0.2f, 0.3f, 0, 0, 0, 0, 0);
                w.Write(17); Floats(w, 10, 20, 90, 0, 0, 0, 0, 0);
                w.Write(20); Floats(w, 45, 7, 1000, 0, 0, 0, 0, 0);
                w.Write(21); Floats(w, 0, 0, 0, 1, 2, 3, 0, 0);
            })));

            // Group 17's 10, 20 and 90 are degrees, expected back in radians as Pitch, roll and
            // Yaw π/2. Group 4's 1, 0.1 and 0.2 are combined with gravity: Vertical 1 - 0.9397 ·
            // 0.9848 ≈ 0.0746, Longitudinal 0.1 - 0.9397 · 0.1736 ≈ -0.0632, Lateral -0.2 + 0.3420
            // ≈ 0.1420.
            double pitch = 10 * Math.PI / 180, roll = 20 * Math.PI / 180;
            Assert.Equal(pitch, info.Pitch, 6);
            Assert.Equal(Math.PI / 2, info.Yaw, 6);
            Assert.Equal(0.3, info.SpinZ, 6);
            Assert.Equal(1000, info.PositionZ);
            Assert.Equal(3, info.VelocityY);
            Assert.Equal(-0.2 + Math.Sin(roll), info.Lateral, 6);
            Assert.Equal(0.1 - Math.Cos(roll) * Math.Sin(pitch), info.Longitudinal, 6);
            Assert.Equal(1 - Math.Cos(roll) * Math.Cos(pitch), info.Vertical, 6);
        }

        [Fact]
        public void NoLimitsAsksTheCoasterForTelemetryAndTurnsItsRepliesIntoValues()
        {
            // Listening starts before the module does, because the module is the side that
            // connects, and AcceptSocket below blocks until it has.
            var listener = new TcpListener(IPAddress.Loopback, 15151);
            listener.Start();
            IModule module = Start("NoLimits.Module");
            Socket coaster = listener.AcceptSocket();
            // Answers two requests, with X = 10 and then 12, each only after Receive has taken a
            // request from the module; as a background thread it cannot keep the process alive if
            // a Receive never returns.
            var server = new Thread(() =>
            {
                var request = new byte[10];
                foreach (float x in new[] { 10f, 12f })
                {
                    coaster.Receive(request);
                    Thread.Sleep(20);
                    // Every field big-endian: state, frame, view, coaster, style, train, car, seat, speed, position, rotation quaternion, g forces.
                    double yaw = Math.PI / 8, pitch = Math.PI / 12;
                    byte[] payload = Bytes(w =>
                    {
                        foreach (int n in new[] { 1, 7, 0, 2, 5, 0, 0, 0 }) w.Write(n);
                        // Yaw and pitch are half angles, so this quaternion is expected back as
                        // Yaw π/4, Pitch π/6 and Roll 0; the int 5 above is expected as Steering
                        // and X as PositionX.
                        Floats(w, 20, x, 2, 3, (float)(Math.Cos(yaw) * Math.Sin(pitch)), (float)(Math.Sin(yaw) * Math.Cos(pitch)), (float)(-Math.Sin(yaw) * Math.Sin(pitch)), (float)(Math.Cos(yaw) * Math.Cos(pitch)), 0.5f, 1.5f, -0.25f);
                    });
                    // Reversing each 4-byte word turns the little-endian ints and floats
                    // big-endian; the framing bytes are written afterwards so they are left as
                    // they are.
                    for (int i = 0; i < payload.Length; i += 4)
                        Array.Reverse(payload, i, 4);
                    coaster.Send(Bytes(w =>
                    {
                        // The last header byte, 76, equals the payload's length: 8 ints and 11
                        // floats of 4 bytes each.
                        w.Write((byte)'N'); w.Write(new byte[] { 0, 6, 0, 0, 0, 0, 0, 76 }); w.Write(payload); w.Write((byte)'L');
                    }));
                }
            }) { IsBackground = true };
            server.Start();
            try
            {
                // X reaches 12 only with the second reply, so the module must have asked twice;
                // VelocityX > 0 is expected from X moving from 10 to 12.
                TelemetryInfo info = PollUntil(module, i => i.PositionX == 12);

                Assert.Equal(1, info.IsOnTrack);
                Assert.Equal(5, info.Steering);
                Assert.Equal(0.5, info.Lateral);
                Assert.Equal(1.5, info.Vertical);
                Assert.Equal(3, info.PositionY);
                Assert.Equal(Math.PI / 4, info.Yaw, 5);
                Assert.Equal(Math.PI / 6, info.Pitch, 5);
                Assert.Equal(0, info.Roll, 5);
                Assert.Equal(20, info.Speed);
                Assert.True(info.VelocityX > 0);
            }
            finally
            {
                module.Close();
                coaster.Close();
                listener.Stop();
            }
        }
    }
}
