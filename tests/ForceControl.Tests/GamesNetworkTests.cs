using System;
using System.Diagnostics;
using System.IO;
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
            var module = (IModule)Activator.CreateInstance(typeof(TelemetryInfo).Assembly.GetType(moduleType, true), true);
            module.Init(IntPtr.Zero);
            Assert.True(module.IsInitialized);
            return module;
        }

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
            var watch = Stopwatch.StartNew();
            do
            {
                module.Poll();
                Thread.Sleep(2);
            } while (!arrived(module.Info) && watch.ElapsedMilliseconds < 3000);
            return module.Info;
        }

        [Fact]
        public void LfsTurnsOutSimAndOutGaugePacketsIntoValues()
        {
            IModule module = Start("LFS.Module");
            try
            {
                const float g = 9.80665f;
                Send(32002, Bytes(w =>
                {
                    w.Write(1000);
                    Floats(w, 0.1f, 0.2f, 0.3f, 0f, 0.25f, -0.5f, g / 2, g, -g, 1f, 2f, 3f);
                    w.Write(2 * 65536); w.Write(0); w.Write(0); w.Write(0);
                }));
                Send(32003, Bytes(w =>
                {
                    w.Write(1000); w.Write(new byte[4]); w.Write((short)0); w.Write((byte)3); w.Write((byte)0);
                    Floats(w, 20f, 3000f, 0f, 0f, 0f, 0f, 0f);
                    w.Write(0); w.Write(0x400);
                    Floats(w, 0.75f, 0.25f, 0f);
                    w.Write(new byte[32]); w.Write(0);
                }));
                TelemetryInfo info = PollUntil(module, i => i.IsOnTrack == 1 && i.RPM > 0);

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
            finally { module.Close(); }
        }

        [Fact]
        public void FuridashiTurnsMotionPacketsIntoValuesInGAndMetresPerSecond()
        {
            IModule module = Start("FURUDASHI.Module");
            try
            {
                const float g = 9.80665f;
                Send(20782, Bytes(w =>
                {
                    w.Write(0); w.Write(0);
                    Floats(w, 0.1f, 0.2f, 0.3f, g, g / 2, 0f, 0f, 0f, 0f, 0f, 0f, 36f, 0.5f);
                    w.Write(2);
                }));
                TelemetryInfo info = PollUntil(module, i => i.IsOnTrack == 1);

                Assert.Equal(-0.2, info.Roll, 5);
                Assert.Equal(-0.3, info.Yaw, 5);
                Assert.Equal(1.0, info.Longitudinal, 5);
                Assert.Equal(-0.5, info.Lateral, 5);
                Assert.Equal(10.0, info.VelocityY, 5);
                Assert.Equal(5000, info.RPM);
                Assert.Equal(3, info.Gear);
            }
            finally { module.Close(); }
        }

        [Fact]
        public void TheCrewTurnsPacketsIntoValuesAndClearsThemAfterASecondOfSilence()
        {
            IModule module = Start("TheCrew.Module");
            try
            {
                const float g = 9.80665f;
                Send(33000, Bytes(w =>
                {
                    w.Write(300);
                    Floats(w, 0.1f, 0.2f, 0.3f, 0.5f, 0.25f, -0.5f, g, -g, g / 2, 1f, 2f, 3f);
                    w.Write(65536); w.Write(0); w.Write(0); w.Write(0);
                }));
                TelemetryInfo info = PollUntil(module, i => i.IsOnTrack == 1);

                Assert.Equal(0.5, info.Yaw, 5);
                Assert.Equal(0.25, info.Pitch, 5);
                Assert.Equal(1.0, info.Lateral, 4);
                Assert.Equal(-1.0, info.Longitudinal, 4);
                Assert.Equal(1.0, info.PositionX);
                Assert.Equal(3.0, info.VelocityZ, 5);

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
    }
}
