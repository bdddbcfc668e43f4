/*
 * Tests the turn box platforms against a simulated wheel: each test adds a platform variant,
 * drives its pages, forms or settings, and checks what the wheel received or reports back. Every
 * platform made by Add is closed again in Dispose. The wheel is shared through the static
 * SimulatedWheel.Device, and a test that wants a fresh device replaces both that and mWheel. While
 * waiting, Until pumps this thread's messages, which lets the Answer timer close dialogs and
 * record their headings in mDialogs for the asserts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

using HidApi;
using PlatformCommon;
using PlatformCommon.Controls;
using PlatformCommon.Interface;
using Platforms.Base.TurnBox;
using Platforms.Base.TurnBox.Forms;
using Platforms.Base.TurnBox.Pages;
using Xunit;

namespace ForceControl.Tests
{
    public class TurnBoxTests : IDisposable
    {
        /// <summary>
        /// The initializer sets the static device and keeps the same instance here, so the asserts
        /// read the wheel the platforms connect to. xUnit makes a new class instance for each test,
        /// so each test starts with a new wheel.
        /// </summary>
        private SimulatedWheel mWheel = SimulatedWheel.Device = new SimulatedWheel();
        private List<PlatformTurnBox> mPlatforms = new List<PlatformTurnBox>();
        private List<string> mDialogs = new List<string>();

        public TurnBoxTests()
        {
            // A new root for each test instance keeps saved settings apart between tests. Within
            // one test the root stays the same, which lets a second Add load the values the first
            // one saved.
            SettingsManager.Root = Path.Combine(Path.GetTempPath(), "fc-tests-" + Guid.NewGuid());
        }

        public void Dispose()
        {
            // Dispose is also called partway through a test, to drop the connection before a new
            // wheel is plugged in.
            foreach (PlatformTurnBox platform in mPlatforms)
                platform.InitClose.Close();
        }

        /// <summary>
        /// A variant as the program adds it: created, named, polled; then wait for the device.
        /// </summary>
        private PlatformTurnBox Add(Type variant, string name = "Wheel")
        {
            // CreateInstance without further arguments needs a public parameterless constructor on
            // the variant.
            var platform = (PlatformTurnBox)Activator.CreateInstance(variant);
            platform.Name = name;
            platform.Virtual = false;
            // The first Poll starts the platform. The wait then needs the device connected and
            // reporting version 5, and a second Poll runs one more cycle with the device ready
            // before the test uses it.
            platform.Poll();
            mPlatforms.Add(platform);
            // Until asserts, so a device that is not ready within 3 s fails the test here.
            Until(() => platform.Device.IsConnected && platform.Device.State.Version == 5);
            platform.Poll();
            return platform;
        }

        /// <summary>
        /// Waits for the condition, running this thread's messages (the dialogs that an update thread opens through its window).
        /// </summary>
        private static void Until(Func<bool> condition)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // The loop checks at most every 10 ms for up to 3000 ms. The final assert evaluates
            // the condition once more, so a condition that turns true just after the deadline
            // still passes.
            while (!condition() && watch.ElapsedMilliseconds < 3000)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// The page in a shown window, as PageItem shows it: its Load has run.
        /// </summary>
        private T Show<T>(T page) where T : Control
        {
            // Showing the window runs the page's Load. A modal dialog opened there runs its own
            // message loop, which lets the Answer timer tick and close it, and Assert.Empty then
            // fails the test if any dialog appeared.
            var window = new Form();
            window.Controls.Add(page);
            using (Answer(DialogResult.OK))
                window.Show();
            Assert.Empty(mDialogs);
            return page;
        }

        private static T Find<T>(Control parent, string name) where T : Control
        {
            // Controls.Find searches all descendants; indexing [0] throws when no control has that
            // name.
            return (T)parent.Controls.Find(name, true)[0];
        }

        private static void Click(object target, string handler)
        {
            // Calls a private instance handler by name with a null sender, as a click would,
            // without the control having to be shown. A misspelled handler name makes GetMethod
            // return null, so Invoke throws.
            target.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, new object[] { null, EventArgs.Empty });
        }

        /// <summary>
        /// Answers each BetterDialog that opens on this thread, noting its heading.
        /// </summary>
        private System.Windows.Forms.Timer Answer(DialogResult result)
        {
            // A Windows Forms timer ticks only while this thread pumps messages, so dialogs get
            // answered inside Until, Show or a modal loop. Callers dispose it with using, which
            // stops it.
            var timer = new System.Windows.Forms.Timer { Interval = 20 };
            timer.Tick += (s, e) =>
            {
                // ToList copies the open forms, since setting DialogResult closes a modal dialog
                // and changes OpenForms during the loop.
                foreach (Form dialog in Application.OpenForms.OfType<BetterDialog>().ToList())
                {
                    mDialogs.Add(dialog.Controls[1].Text);
                    dialog.DialogResult = result;
                }
            };
            timer.Start();
            return timer;
        }

        private bool Sent(ConfigType type)
        {
            // Reads Reports under a lock on the wheel. A match is a report whose first byte is 90
            // and whose second byte is the given ConfigType.
            lock (mWheel)
                return mWheel.Reports.Any(r => r[0] == 90 && r[1] == (byte)type);
        }

        [Fact]
        public void SettingsPageValuesReachTheWheelAndComeBackOnTheNextConnect()
        {
            var platform = Add(typeof(Platforms.Variant.StandardTurnBox.Platform));
            var page = Show(new pageSettings(platform));
            // Changing each control fires its handler. The asserts that follow read the wheel
            // without waiting, so the values must be sent at once.
            Find<ComboBox>(page, "comboPID").SelectedIndex = 4;
            Find<TrackBar>(page, "trackTorqueBias").Value = -250;
            Find<TrackBar>(page, "trackTorqueSmooth").Value = 10;
            Find<CheckBox>(page, "checkTorqueLimiter").Checked = false;
            Find<CheckBox>(page, "checkDisablePedals").Checked = true;

            Assert.Equal(4, mWheel.FrequencyResponse);
            Assert.Equal(-250, mWheel.TorqueBias);
            Assert.Equal(10, mWheel.TorqueSmooth);
            Assert.False(mWheel.TorqueLimiter);
            Assert.True(mWheel.PedalsDisabled);

            // Closes the platforms, plugs in a wheel with default values and adds the variant
            // again under the same settings root. The wait passes only if the stored bias,
            // response and pedal setting are written to the new device on connect.
            Dispose();
            mWheel = SimulatedWheel.Device = new SimulatedWheel();
            Add(typeof(Platforms.Variant.StandardTurnBox.Platform));
            Until(() => mWheel.TorqueBias == -250 && mWheel.FrequencyResponse == 4 && mWheel.PedalsDisabled);
        }

        [Fact]
        public void ServicePageCentresTheWheelAndResetsItOnlyWhenConfirmed()
        {
            var platform = Add(typeof(Platforms.Variant.StandardTurnBox.Platform));
            var page = new pageService(platform);
            // The raw angle set on the wheel comes back as State.X once the device thread reads
            // it.
            mWheel.RawAngle = 500;
            Until(() => platform.Device.State.X == 500);

            Click(page, "buttonCenter_Click");
            Assert.True(Sent(ConfigType.CONFIG_SETCENTER));
            Until(() => platform.Device.State.X == 0);

            // Cancel on the confirmation must send no restart. OK must send exactly one restart
            // and log it.
            using (Answer(DialogResult.Cancel))
                Click(page, "buttonReset_Click");
            Assert.Equal(0, mWheel.Restarts);
            using (Answer(DialogResult.OK))
                Click(page, "buttonReset_Click");
            Assert.Equal(1, mWheel.Restarts);
            Assert.Contains("Restart Command Sent", platform.Log.Items.Select(i => i.Text));
        }

        [Fact]
        public void ServicePageRefusesWhileTheWheelIsUnplugged()
        {
            var platform = Add(typeof(Platforms.Variant.StandardTurnBox.Platform));
            var page = new pageService(platform);
            mWheel.Plugged = false;
            Until(() => !platform.Device.IsConnected);
            // The report count is taken after the unplug. The click may then only show the
            // Disconnected dialog and must add no report.
            int reports = mWheel.Reports.Count;

            using (Answer(DialogResult.OK))
                Click(page, "buttonCenter_Click");
            Assert.Equal(new[] { "Disconnected" }, mDialogs);
            Assert.Equal(reports, mWheel.Reports.Count);
        }

        [Fact]
        public void PedalCalibrationStoresReleasedAndPressedAndCancelRestores()
        {
            var platform = Add(typeof(Platforms.Variant.StandardTurnBox.Platform));
            // Released stores the current raw pedal value as the minimum, and Pressed stores it as
            // the maximum. With 100 and 900 stored, a raw 500 is the midpoint, so the calibrated
            // State.Y must read within 100 of zero.
            var form = new frmCalibrate(platform);
            form.Show();
            mWheel.RawPedals[0] = 100;
            Find<Button>(form, "buttonReleased0").PerformClick();
            mWheel.RawPedals[0] = 900;
            Find<Button>(form, "buttonPressed0").PerformClick();
            form.DialogResult = DialogResult.OK;
            Assert.Equal(new short[] { 100, 900 }, new[] { mWheel.PedalMin[0], mWheel.PedalMax[0] });
            mWheel.RawPedals[0] = 500;
            Until(() => Math.Abs((int)platform.Device.State.Y) < 100);

            // A second calibration that presses at 300 but is closed without OK must leave the
            // stored maximum at 900.
            form = new frmCalibrate(platform);
            form.Show();
            mWheel.RawPedals[0] = 300;
            Find<Button>(form, "buttonPressed0").PerformClick();
            form.Close();
            Assert.Equal(900, mWheel.PedalMax[0]);
        }

        [Fact]
        public void FirmwareIsSentInChunksAfterItsCrc()
        {
            var platform = Add(typeof(Platforms.Variant.StandardTurnBox.Platform));
            // 150 bytes of i*7, truncated to a byte. At 60 bytes per write this gives chunks of
            // 60, 60 and 30; the third byte of each write report holds the chunk length.
            byte[] firmware = Enumerable.Range(0, 150).Select(i => (byte)(i * 7)).ToArray();
            string path = Path.Combine(SettingsManager.Root, "firmware.bin");
            Directory.CreateDirectory(SettingsManager.Root);
            File.WriteAllBytes(path, firmware);

            var form = new frmFirmware(platform);
            // Setting the private path field directly skips the file box of the window.
            typeof(frmFirmware).GetField("mFilePath", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, path);
            using (Answer(DialogResult.OK))
                form.UpdateFirmware();

            Assert.Equal(new[] { "Firmware update successful" }, mDialogs);
            Assert.Equal(firmware, mWheel.Firmware.ToArray());
            Assert.Equal(SimulatedWheel.Crc32(firmware), mWheel.Crc);
            var chunks = mWheel.Reports.Where(r => r[0] == 90 && r[1] == (byte)ConfigType.CONFIG_WRITEFIRMWARE).Select(r => (int)r[2]);
            Assert.Equal(new[] { 60, 60, 30 }, chunks);
            Assert.Equal(1, mWheel.Restarts);
            Assert.False(platform.Device.FirmwareUpdating);
        }

        [Fact]
        public void AFailedFirmwareUpdateRestartsTheWheelAndLeavesItAndTheWindowFreeForMore()
        {
            var platform = Add(typeof(Platforms.Variant.StandardTurnBox.Platform));
            var form = new frmFirmware(platform);
            // A missing file must still end in one restart, clear the wait cursor and leave
            // settings writes working (TorqueSmooth 20 reaches the wheel).
            typeof(frmFirmware).GetField("mFilePath", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, Path.Combine(SettingsManager.Root, "missing.bin"));
            using (Answer(DialogResult.OK))
                form.UpdateFirmware();

            Assert.Equal(new[] { "Firmware update error" }, mDialogs);
            Assert.Equal(1, mWheel.Restarts);
            Assert.False(form.UseWaitCursor);
            platform.Settings.SetValue(SettingsTurnBox.TorqueSmooth, 20, true);
            Assert.Equal(20, mWheel.TorqueSmooth);

            // From the window: an update whose file cannot be read leaves it open, and Update runs again.
            string path = Path.Combine(SettingsManager.Root, "firmware.bin");
            File.WriteAllBytes(path, new byte[100]);
            form.Show();
            Find<TextBox>(form, "textFileName").Text = path;
            using (Answer(DialogResult.OK))
            {
                // Opening the file with FileShare.None makes the read inside the update fail. That
                // attempt ends in the second restart, and the next click, with the file released,
                // must succeed, restart a third time and close the window.
                using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    Click(form, "buttonUpdate_Click");
                    Until(() => mWheel.Restarts == 2);
                }
                Click(form, "buttonUpdate_Click");
                Until(() => mWheel.Restarts == 3 && !form.Visible);
            }
            Assert.Equal(new byte[100], mWheel.Firmware.ToArray());
            Assert.Contains("Firmware update successful", mDialogs);

            // A window that runs no update closes without stopping another window's update.
            platform.Device.FirmwareUpdating = true;
            var idle = new frmFirmware(platform);
            idle.Show();
            using (Answer(DialogResult.OK))
                idle.Close();
            Assert.True(platform.Device.FirmwareUpdating);
        }

        [Fact]
        public void RcRelayHostTakesTheClientsSteeringAndStartsAgainOnItsPort()
        {
            // The host listens on port 30010 and the client sends to it over loopback.
            var host = new TurnBoxRCRelayManager(TurnBoxRCRelayMode.Host, port: 30010);
            var client = new TurnBoxRCRelayManager(TurnBoxRCRelayMode.Client, "127.0.0.1", 30010);
            var sent = new TurnBoxRCRelayData { Steering = 0.25f, Throttle = 0.5f };
            var received = new TurnBoxRCRelayData();
            try
            {
                host.Start();
                client.Start();
                Assert.True(client.Poll(ref sent));
                // The wait ends once the host's Poll returns true or the received data already
                // holds the sent steering.
                Until(() => host.Poll(ref received) || received.Steering == 0.25f);

                // Starting the running host again must bind the same port again, which the later
                // throttle value of 1 reaching it shows.
                host.Start();
                sent.Throttle = 1;
                client.Poll(ref sent);
                Until(() => host.Poll(ref received) || received.Throttle == 1);
            }
            finally
            {
                host.Close();
                client.Close();
            }
        }

        [Fact]
        public void MonitorChartsTheTorqueReadFromTheWheel()
        {
            var platform = Add(typeof(Platforms.Variant.StandardTurnBox.Platform));
            // The simulated force is 1234 for every time t; the wait ensures the torque read back
            // has reached the device state before the page is shown.
            mWheel.Force = t => 1234;
            Until(() => platform.Device.State.ActualTorque > 1200);

            var page = Show(new pageMonitor(platform));
            // Pause is called before the chart is read, and the first points are checked: the
            // commanded 1234 exactly, and the measured torque within 1200 to 1240.
            page.Pause();
            Chart chart = Find<Chart>(page, "chartForce-Feedback");
            Assert.Equal(1234, chart.Series["DirectXTorque"].Points[0].YValues[0]);
            Assert.InRange(chart.Series["ActualTorque"].Points[0].YValues[0], 1200, 1240);
        }

        [Fact]
        public void OnlyTheABSFanVariantSendsABSAndFanFromTheTelemetry()
        {
            // The module manager is started with the ABSFan assembly, and telemetry is set to ABS
            // 1 and half the fan's full speed. Stop in finally keeps this state from reaching
            // other tests.
            ModuleManager.Start(IntPtr.Zero, typeof(Platforms.Variant.ABSFanTurnBox.Platform).Assembly);
            try
            {
                ModuleManager.Select("WAVEGEN");
                ModuleManager.Telemetry.Info.ABS = 1;
                ModuleManager.Telemetry.Info.Speed = PlatformTurnBox.FanFullSpeed / 2;
                var standard = Add(typeof(Platforms.Variant.StandardTurnBox.Platform), "Standard");
                standard.Poll();
                // No report from the standard variant may start with byte 14.
                Assert.DoesNotContain(mWheel.Reports, r => r[0] == 14);

                var absFan = Add(typeof(Platforms.Variant.ABSFanTurnBox.Platform), "ABSFan");
                // The ABSFan variant must send ABS 255 and fan 127 for half speed. The device then
                // reports an RPM of 127 * 20 = 2540.
                Assert.Equal(255, mWheel.Abs);
                Assert.Equal(127, mWheel.Fan);
                Until(() => absFan.Device.State.RPM == 127 * 20);
            }
            finally
            {
                ModuleManager.Stop();
            }
        }
    }
}
