/*
 * Exercises the host program around its platforms and game modules. It covers settings files, the
 * static ModuleManager with the wave generator and attract mode, recognising a game by process
 * name, adding, closing and removing a virtual platform in the main window, and hot keys stored in
 * the registry. Most tests first point SettingsManager.Root at a new temporary folder, so files
 * written by other tests are never read back. Private fields and handlers are reached through
 * reflection by Field and Call. Static managers started in a test are stopped in a finally block.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using PlatformCommon;
using Xunit;

namespace ForceControl.Tests
{
    public class HostTests
    {
        /// <summary>
        /// Count has a numeric default of 5, and Port has a string default that GetInt must
        /// convert. Window has no default, so it reads as null until set.
        /// </summary>
        public enum SampleSettings
        {
            [SettingsAttributes(DefaultValue = 5)]
            Count,
            [SettingsAttributes(DefaultValue = "30000")]
            Port,
            [SettingsAttributes]
            Window,
        }

        [Fact]
        public void SettingsRoundTripThroughTheirFileAndConvertOnRead()
        {
            // A new folder on each run, so LoadFromFile below can only read what SaveToFile wrote
            // here.
            SettingsManager.Root = Path.Combine(Path.GetTempPath(), "fc-tests-" + Guid.NewGuid());
            var settings = new SettingsManager();
            settings.GenerateSettings(typeof(SampleSettings));
            // Rectangle is registered as an extra type on both managers, the reader as well as the
            // writer, before any value of that type is stored or loaded.
            settings.AddExtraType(typeof(Rectangle));
            Assert.Null(settings.GetValue(SampleSettings.Window));
            Assert.Equal(30000, settings.GetInt(SampleSettings.Port));

            // 7.5 is stored as a decimal and read back with GetDouble, so the round trip checks
            // the conversion on read as well as the file.
            settings.SetValue(SampleSettings.Count, 7.5m, false);
            settings.SetValue(SampleSettings.Window, new Rectangle(10, 20, 300, 400), false);
            settings.SaveToFile("Modules", "Sample");

            var again = new SettingsManager();
            again.GenerateSettings(typeof(SampleSettings));
            again.AddExtraType(typeof(Rectangle));
            again.LoadFromFile("Modules", "Sample");
            again.VerifySettings();
            Assert.Equal(new Rectangle(10, 20, 300, 400), again.GetValue(SampleSettings.Window));
            Assert.Equal(7.5, again.GetDouble(SampleSettings.Count));

            bool raised = false;
            again.SettingsChanged += () => raised = true;
            // With true, SetValueDefault raises SettingsChanged and puts Count back to its
            // attribute default of 5.
            again.SetValueDefault(SampleSettings.Count, true);
            Assert.True(raised);
            Assert.Equal(5, again.GetInt(SampleSettings.Count));
        }

        private static T Field<T>(object owner, string name)
        {
            // Reads a private instance field by name. If no such field exists, GetField returns
            // null and the call throws a NullReferenceException.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        private static void Call(object owner, string method)
        {
            // Invokes a private instance handler with the owner as sender and empty event args, so
            // the named method must take exactly those two arguments.
            owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, new object[] { owner, EventArgs.Empty });
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // Up to 1000 checks 10 ms apart, about ten seconds in all. The final check is
            // returned, so a condition that turns true during the last sleep still passes. This
            // version does not pump window messages.
            for (int i = 0; i < 1000 && !condition(); i++)
                Thread.Sleep(10);
            return condition();
        }

        [Fact]
        public void PickedModulesArePolledAndWaveGeneratorAndAttractMoveTheTelemetry()
        {
            SettingsManager.Root = Path.Combine(Path.GetTempPath(), "fc-tests-" + Guid.NewGuid());
            ModuleManager.Start(IntPtr.Zero, typeof(ForceControl).Assembly);
            try
            {
                Assert.Contains(ModuleManager.Modules, m => m.Key == "WAVEGEN");
                // With no module picked the manager is in attract mode, and the wait expects
                // attract mode to move Pitch by itself.
                Assert.True(ModuleManager.IsAttract);
                Assert.True(WaitFor(() => ModuleManager.Telemetry.Info.Pitch != 0));

                string changed = null;
                // The handler is attached only around Select, so changed holds the key reported
                // for this pick.
                ModuleChangedEventHandler handler = key => changed = key;
                ModuleManager.ModuleChanged += handler;
                ModuleManager.Select("WAVEGEN");
                ModuleManager.ModuleChanged -= handler;
                Assert.Equal("WAVEGEN", changed);
                Assert.False(ModuleManager.IsAttract);

                // The selected module's options control, fetched by its OPTIONS key. The private
                // checkBox1 is ticked and button1_Click is invoked as a user would.
                var options = (Control)ModuleManager.Telemetry.GetObject("OPTIONS");
                Field<CheckBox>(options, "checkBox1").Checked = true;
                Call(options, "button1_Click");
                Assert.True(WaitFor(() => ModuleManager.Telemetry.Info.IsOnTrack == 1 && ModuleManager.Telemetry.Info.Pitch != 0));
                // Roll is expected to stay 0 while Pitch moves.
                Assert.Equal(0, ModuleManager.Telemetry.Info.Roll);
            }
            finally
            {
                ModuleManager.Stop();
            }
        }

        [Fact]
        public void ARunningGameIsRecognisedByItsProcessName()
        {
            ModuleManager.Start(IntPtr.Zero, typeof(ForceControl).Assembly);
            string game = Path.Combine(Path.GetTempPath(), "Speed2");
            // A copy of /bin/sleep named Speed2 gives a real process of that name, and the
            // argument 10 keeps it alive through the wait. The NFSUG2 module is expected to be
            // recognised from it.
            File.Copy("/bin/sleep", game, true);
            using (var process = System.Diagnostics.Process.Start(game, "10"))
            {
                try
                {
                    Assert.True(WaitFor(() => ModuleManager.FindRunningGame()?.Key == "NFSUG2"));
                }
                finally
                {
                    // The process is killed and the manager stopped whether or not the wait
                    // succeeded.
                    process.Kill();
                    ModuleManager.Stop();
                }
            }
        }

        /// <summary>
        /// The program's window, started with a virtual 401CR "Seat" among the added platforms, once the seat is connected.
        /// </summary>
        private static frmMain StartWithSeat()
        {
            SettingsManager.Root = Path.Combine(Path.GetTempPath(), "fc-tests-" + Guid.NewGuid());
            ForceControl.LoadSettings();
            // The platform list is set before frmMain is built, so the window finds one virtual
            // seat to create.
            ForceControl.Settings.SetValue(ForceControlSettings.Platforms, new[] { new PlatformItem { Key = "401CR", Name = "Seat", Virtual = true } }, false);
            var main = new frmMain();
            main.Show();
            // Single throws unless exactly one platform exists. The caller owns the shown window
            // that is returned and must close it.
            var platform = PlatformManager.Platforms.Single();
            Assert.True(WaitFor(() => platform.IsInitialized && platform.IsConnected));
            return main;
        }

        [Fact]
        public void AddedPlatformsComeBackAtTheStartAndAreClosedAtTheEnd()
        {
            using (var main = StartWithSeat())
            {
                var platform = PlatformManager.Platforms.Single();
                Assert.Equal("Seat", platform.Name);
                Assert.True(platform.Virtual);
                // Closing the window is expected to complete the platform's close sequence and
                // empty the platform list.
                main.Close();
                Assert.True(((InitCloseManager)platform.GetObject("InitClose")).IsCloseComplete);
                Assert.Empty(PlatformManager.Platforms);
            }
        }

        [Fact]
        public void RemovingAPlatformWhosePageHasTheFocusDropsItsTabSettingAndHotKeys()
        {
            using (var main = StartWithSeat())
            {
                Assert.Contains(HotKeyManager.Items, i => i.Category == "Seat");
                var tabs = Field<TabControl>(main, "tabMain");
                Control inside = tabs.SelectedTab;
                // Walks down the selected tab through each last child to the innermost control, so
                // the removal below happens while the platform's page holds the focus.
                while (inside.Controls.Count > 0)
                    inside = inside.Controls[inside.Controls.Count - 1];
                inside.Focus();
                // DoEvents lets the focus change be processed before the removal.
                Application.DoEvents();

                // RemovePlatform is private and takes no arguments. Afterwards one tab remains,
                // and the stored platform list and the Seat hot keys are empty.
                main.GetType().GetMethod("RemovePlatform", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, null);
                Assert.Equal(1, tabs.TabCount);
                Assert.Empty(PlatformManager.Platforms);
                Assert.Empty((PlatformItem[])ForceControl.Settings.GetValue(ForceControlSettings.Platforms));
                Assert.DoesNotContain(HotKeyManager.Items, i => i.Category == "Seat");
                main.Close();
            }
        }

        [Fact]
        public void AttractOptionsPersist()
        {
            SettingsManager.Root = Path.Combine(Path.GetTempPath(), "fc-tests-" + Guid.NewGuid());
            var options = new ATTRACT.Options();
            // Setting Value on a TrackBar does not raise Scroll, so the handler is called directly
            // to store the change.
            Field<TrackBar>(options, "trackMagRoll").Value = 7;
            Call(options, "trackMagRoll_Scroll");

            // A second Options instance must read the stored 7 back into both its members and its
            // track bar.
            var again = new ATTRACT.Options();
            Assert.Equal(7, again.Members.RollMagnitude);
            Assert.Equal(7, Field<TrackBar>(again, "trackMagRoll").Value);
        }

        [Fact]
        public void TelemetryWindowKeepsItsPlaceAcrossARestart()
        {
            SettingsManager.Root = Path.Combine(Path.GetTempPath(), "fc-tests-" + Guid.NewGuid());
            ForceControl.LoadSettings();
            using (var main = new frmMain())
            {
                frmPageWindow window = main.ShowPageWindow(PageWindowType.Telemetry);
                // The bounds are set and the settings saved while the first window still exists.
                // After LoadSettings, the second main window must reopen the telemetry window at
                // the same rectangle.
                window.DesktopBounds = new Rectangle(120, 90, 700, 500);
                window.Hide();
                ForceControl.SaveSettings();
            }

            ForceControl.LoadSettings();
            using (var main = new frmMain())
            {
                frmPageWindow window = main.ShowPageWindow(PageWindowType.Telemetry);
                Assert.Equal(new Rectangle(120, 90, 700, 500), window.DesktopBounds);
                window.Hide();
            }
        }

        [Fact]
        public void HotKeysAreMatchedInTheMainWindowAndACustomKeyComesBackFromTheRegistry()
        {
            // A new registry path on each run, so Register starts with no saved custom keys.
            HotKeyManager.RegistryPath = @"Software\ForceControlTests\" + Guid.NewGuid();
            HotKeyManager.Register(typeof(ForceControlHotKey));
            HotKeyItem park = HotKeyManager.Items.Single(i => i.ActionKey == "park");
            HotKeyManager.Save(park, Keys.P, Keys.Control | Keys.Shift);
            // This changes HotKey only in memory. The second Register must restore P from the
            // registry, so the saved key wins over the in-memory one.
            park.HotKey = Keys.F3;
            HotKeyManager.Register(typeof(ForceControlHotKey));
            park = HotKeyManager.Items.Single(i => i.ActionKey == "park");
            Assert.Equal(Keys.P, park.HotKey);

            string action = null;
            Action<string> handler = key => action = key;
            ForceControl.ActionRequested += handler;
            try
            {
                using (var main = new frmMain())
                {
                    // OnKeyDown is protected on Control, so it is called through reflection on the
                    // form with the saved combination Ctrl+Shift+P.
                    typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(main, new object[] { new KeyEventArgs(Keys.P | Keys.Control | Keys.Shift) });
                }
            }
            finally
            {
                // Detached before the assertions, so the static event keeps no handler from this
                // test.
                ForceControl.ActionRequested -= handler;
            }
            Assert.Equal("park", action);
            // F3 with Control matches nothing, because the in-memory F3 was replaced by the key
            // read from the registry.
            Assert.Null(HotKeyManager.Match(Keys.F3 | Keys.Control));
        }
    }
}
