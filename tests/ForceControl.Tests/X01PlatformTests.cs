/*
 * Tests the 401CR platform's lifecycle with no polling thread. Each test creates platforms the way
 * the program does, then calls Poll in a loop until a condition holds or 30 s pass. Managers are
 * reached through GetObject by name and cast to their types. The tests cover init, settings and
 * profiles that must survive a close and restart, a locked settings file, attract motion through
 * to park, and hot-key actions. Dispose closes any platform a test left running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using PlatformCommon;
using PlatformCommon.Interface;
using PlatformCommon.Profile;
using Platforms.Base.X01;
using Xunit;

namespace ForceControl.Tests
{
    public class X01PlatformTests : IDisposable
    {
        /// <summary>
        /// Start adds to this list and Close removes from it. Dispose iterates over a copy because
        /// Close changes the list.
        /// </summary>
        private readonly List<IPlatform> mRunning = new List<IPlatform>();

        public X01PlatformTests()
        {
            SettingsManager.Root = Path.Combine(Path.GetTempPath(), "fc-tests-" + Guid.NewGuid());
        }

        public void Dispose()
        {
            foreach (IPlatform platform in mRunning.ToArray())
                Close(platform);
        }

        /// <summary>
        /// The 401CR platform as the program adds it: created, named, virtual, then polled until its init is done.
        /// </summary>
        private IPlatform Start(string name)
        {
            // The true argument lets Activator use a non-public constructor.
            var platform = (IPlatform)Activator.CreateInstance(typeof(Platforms.Variant.Standard401CR.Platform), true);
            platform.Name = name;
            platform.Virtual = true;
            platform.MainWindowHandle = IntPtr.Zero;
            var initClose = (InitCloseManager)platform.GetObject("InitClose");
            PollUntil(platform, () => initClose.IsInitComplete);
            mRunning.Add(platform);
            return platform;
        }

        /// <summary>
        /// Closes the platform (it disconnects and saves), as before the program restarts.
        /// </summary>
        private void Close(IPlatform platform)
        {
            var initClose = (InitCloseManager)platform.GetObject("InitClose");
            initClose.Close();
            PollUntil(platform, () => initClose.IsCloseComplete);
            mRunning.Remove(platform);
        }

        private static void PollUntil(IPlatform platform, Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            // Returns silently after 30 s, so callers assert the condition themselves afterwards.
            while (!done() && watch.ElapsedMilliseconds < 30000)
            {
                platform.Poll();
                Thread.Sleep(1);
            }
        }

        private static bool Logged(IPlatform platform, string text)
        {
            return ((LogManager)platform.GetObject("Log")).Items.Any(i => i.Text.Contains(text));
        }

        [Fact]
        public void VirtualPlatformFinishesItsInit()
        {
            IPlatform platform = Start("Seat");
            Assert.True(platform.IsInitialized);
            Assert.True(Logged(platform, "INIT: Complete"));
            Assert.Equal(InitCloseResult.Success, ((InitCloseManager)platform.GetObject("InitClose")).Result);
            Assert.Equal(9, ((PageManager)platform.GetObject("Page")).Items.Length);
        }

        [Fact]
        public void ChangedSettingIsSavedAndReadBackByTheNextStart()
        {
            IPlatform platform = Start("Seat");
            ((SettingsManager)platform.GetObject("Settings")).SetValue(SettingsX01.ForceCalibrationInches, 15.5m);
            ((SettingsManager)platform.GetObject("Settings")).SetValue(SettingsX01.TimeoutPark, 3.5m, true);
            // Waits for the save log entry before closing, so the next Start reads the written
            // values.
            PollUntil(platform, () => Logged(platform, "SETTINGS: Update and Save Complete"));
            Close(platform);

            platform = Start("Seat");
            Assert.Equal(3.5, ((SettingsManager)platform.GetObject("Settings")).GetDouble(SettingsX01.TimeoutPark));
            // The settings page shows the half inch of the strut length.
            using (var window = new Form())
            {
                var page = new Platforms.Base.X01.Pages.pageSettings(platform);
                window.Controls.Add(page);
                window.Show();
                // The force calibration value saved before the restart must appear in the settings
                // page control.
                Assert.Equal(15.5m, ((NumericUpDown)page.Controls.Find("numericUpDownForceCalibration", true)[0]).Value);
            }
            Close(platform);

            // A settings file that cannot be read or written is told in the log, and no save is claimed.
            using (File.Open(Path.Combine(SettingsManager.Root, "Platforms", "Seat", "Settings.xml"), FileMode.Open, FileAccess.Read, FileShare.None))
            {
                platform = Start("Seat");
                Assert.True(Logged(platform, "SETTINGS: Load Failed"));
                var log = (LogManager)platform.GetObject("Log");
                int failed = log.Items.Count(i => i.Text.StartsWith("SETTINGS: Save Failed"));
                ((SettingsManager)platform.GetObject("Settings")).SetValue(SettingsX01.TimeoutPark, 4.5m, true);
                // Counts earlier save failures first, then waits until one more appears after the
                // new SetValue.
                PollUntil(platform, () => log.Items.Count(i => i.Text.StartsWith("SETTINGS: Save Failed")) > failed);
                Assert.False(Logged(platform, "SETTINGS: Update and Save Complete"));
            }
        }

        [Fact]
        public void ProfileIsSavedWithinItsLimitsSelectedAndRemoved()
        {
            IPlatform platform = Start("Seat");
            var profile = (ProfileManager)platform.GetObject("Profile");
            // Saving under the default key is refused.
            Assert.False(profile.Save(ProfileManager.DefaultKey));
            profile.SetValue(ProfileCommon.Profile_01.Max_Pitch, 99, true);
            // 99 is stored as the 18 degree limit.
            Assert.Equal(18, profile.GetValue(ProfileCommon.Profile_01.Max_Pitch, false));
            profile.SetValue(ProfileCommon.Profile_01.Max_Pitch, 12, true);
            Assert.True(profile.Save("Mine"));
            Close(platform);

            platform = Start("Seat");
            profile = (ProfileManager)platform.GetObject("Profile");
            // The selected profile is remembered across the restart.
            Assert.Equal("Mine", profile.SelectedProfileKey);
            Assert.Equal(12, profile.GetValue(ProfileCommon.Profile_01.Max_Pitch, false));
            profile.SelectByKey(ProfileCommon.AttractKey, true);
            Assert.Equal(18, profile.GetValue(ProfileCommon.Profile_01.Max_Pitch, false));
            Assert.True(profile.Remove("Mine"));
            Close(platform);

            Assert.Null(((ProfileManager)Start("Seat").GetObject("Profile")).Get("Mine"));
        }

        [Fact]
        public void VirtualPlatformReachesMotionActiveWithAttractAndParksWithMotionOffWithinAMinute()
        {
            // This test needs modules running. ModuleManager is stopped in the finally block so
            // later tests start without it.
            ModuleManager.Start(IntPtr.Zero, typeof(ForceControl).Assembly);
            try
            {
                IPlatform platform = Start("Seat");
                var state = (StateManager)platform.GetObject("State");
                var action = (ActionManager)platform.GetObject("Action");
                PollUntil(platform, () => platform.IsConnected);
                // The turntable was left two turns round, as a session of continuous rotation leaves it.
                ((ServoManager)platform.GetObject("Servo")).Items.First(s => s.IsType(ServoType.Rotation)).SetRotationAbsoluteDegrees(720, 0);
                Assert.True(action.Run("motionattract"));
                PollUntil(platform, () => state.IsState(StateType.Active) && state.StateSequence.IsComplete);
                Assert.True(state.IsState(StateType.Active) && state.StateSequence.IsComplete);

                Assert.True(action.Run("motionoff"));
                PollUntil(platform, () => Logged(platform, "PARK: Park Complete"));
                Assert.True(Logged(platform, "PARK: Park Complete"));
            }
            finally
            {
                ModuleManager.Stop();
            }
        }

        [Fact]
        public void HotKeyActionReachesThePlatform()
        {
            IPlatform platform = Start("Seat");
            var action = (ActionManager)platform.GetObject("Action");

            // The hot-key key joins "Profile.", the platform name "Seat" and the profile key.
            HotKeyItem hotKey = HotKeyManager.Items.First(i => i.Key == "Profile.Seat." + ProfileCommon.AttractKey);
            Assert.True(action.Run(hotKey.ActionKey));
            Assert.Equal(ProfileCommon.AttractKey, ((ProfileManager)platform.GetObject("Profile")).SelectedProfileKey);

            Assert.True(action.Run("estop"));
            Assert.True(((FaultManager)platform.GetObject("Fault")).IsFault(FaultsX01.SoftwareEStop));
            // An action the platform does not handle returns false.
            Assert.False(action.Run("volumeup"));
        }
    }
}
