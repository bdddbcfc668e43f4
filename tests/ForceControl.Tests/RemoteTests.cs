/*
 * Tests the remote-control layer against the real main window. It covers the stored host list, a
 * client driving the program's own remote server, the remote hosts window, and where volume
 * actions go. NewProgramSettings leaves fresh settings with one virtual seat and a free port,
 * which the frmMain created afterwards uses. Replies arrive through static client events and are
 * collected in concurrent queues, and every handler is detached in a finally block so later tests
 * do not inherit it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using PlatformCommon;
using PlatformCommon.Remote;
using Xunit;

namespace ForceControl.Tests
{
    public class RemoteTests
    {
        private static bool WaitFor(Func<bool> condition)
        {
            // Up to 3000 rounds of DoEvents and a 10 ms sleep, about 30 seconds, so forms created
            // on this thread keep processing their messages while the test waits.
            for (int i = 0; i < 3000 && !condition(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return condition();
        }

        /// <summary>
        /// Fresh settings holding one virtual 401CR named Seat, and a free port for the program's remote server.
        /// </summary>
        private static int NewProgramSettings()
        {
            SettingsManager.Root = Path.Combine(Path.GetTempPath(), "fc-tests-" + Guid.NewGuid());
            // Port 0 lets the system pick a free loopback port. The listener is stopped at once so
            // the program's server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Settings are loaded first so the two values below land in the fresh settings, which
            // the caller's frmMain reads afterwards.
            ForceControl.LoadSettings();
            ForceControl.Settings.SetValue(ForceControlSettings.Platforms, new[] { new PlatformItem { Key = "401CR", Name = "Seat", Virtual = true } }, false);
            ForceControl.Settings.SetValue(ForceControlSettings.RemotePort, port, false);
            return port;
        }

        [Fact]
        public void RemoteHostsAreAddedMovedAndRemovedAndComeBackInTheirOrder()
        {
            SettingsManager.Root = Path.Combine(Path.GetTempPath(), "fc-tests-" + Guid.NewGuid());
            // Starting the remote module with a new settings folder is expected to give an empty
            // host list.
            ForceControlRemote.ForceControlRemote.Start();
            Assert.Empty(RemoteHostManager.Hosts);
            RemoteHostManager.AddHost("A", "127.0.0.1", "30001");
            RemoteHostManager.AddHost("B", "127.0.0.1", "30002");
            RemoteHostManager.AddHost("C", "127.0.0.1", "30003");
            // Trace: A,B,C; moving C up gives A,C,B; A is already first, so moving it up changes
            // nothing; X is not in the list and is expected to be ignored; removing B leaves A,C.
            RemoteHostManager.Move(RemoteHostManager.Hosts[2], MoveDirection.Up);
            RemoteHostManager.Move(RemoteHostManager.Hosts[0], MoveDirection.Up);
            RemoteHostManager.Move(new RemoteHostItem("X", "", ""), MoveDirection.Down);
            RemoteHostManager.RemoveHostByName("B");
            ForceControlRemote.ForceControlRemote.Stop();

            // Stop then Start reloads the list, so the expected order reflects what was stored,
            // not the list in memory.
            ForceControlRemote.ForceControlRemote.Start();
            Assert.Equal(new[] { "A:30001", "C:30003" }, RemoteHostManager.Hosts.Select(h => h.name + ":" + h.port));
        }

        [Fact]
        public void AClientReadsTheProgramsPlatformRunsAnActionAndSavesAPresetPastMalformedLines()
        {
            int port = NewProgramSettings();
            var replies = new ConcurrentQueue<string>();
            var errors = new ConcurrentQueue<object>();
            // Each handler prefixes its reply with a word, so the assertions can tell the reply
            // kinds apart within one queue.
            RemoteClientManagerEventHandler platformReturned = item => replies.Enqueue("platform " + ((RemotePlatformItem)item).name + " " + ((RemotePlatformItem)item).key);
            RemoteClientManagerEventHandler stateReturned = item => replies.Enqueue("state " + ((RemoteStateItem)item).state);
            RemoteClientManagerEventHandler actionReturned = item => replies.Enqueue("action " + ((RemoteActionItem)item).key);
            RemoteClientManagerEventHandler presetReturned = item => replies.Enqueue("preset " + ((RemotePresetItem)item).name);
            RemoteClientManagerEventHandler profileReturned = item => replies.Enqueue("profile " + ((RemoteProfileItem)item).key + "=" + ((RemoteProfileItem)item).value);
            RemoteClientManagerEventHandler presetChanged = item => replies.Enqueue("preset changed");
            RemoteClientManagerEventHandler statusReturned = item => replies.Enqueue("status " + item);
            RemoteServerEventHandler serverError = item => errors.Enqueue(item);
            RemoteClientManager.PlatformReturned += platformReturned;
            RemoteClientManager.StateReturned += stateReturned;
            RemoteClientManager.ActionReturned += actionReturned;
            RemoteClientManager.PresetReturned += presetReturned;
            RemoteClientManager.ProfileReturned += profileReturned;
            RemoteClientManager.PresetChanged += presetChanged;
            RemoteClientManager.StatusReturned += statusReturned;
            RemoteServerManager.Error += serverError;
            // Closed and disposed in the finally block even if an assertion fails.
            var main = new frmMain();
            try
            {
                main.Show();
                var platform = PlatformManager.Platforms.Single();
                Assert.True(WaitFor(() => platform.IsInitialized));
                var state = (StateManager)platform.GetObject("State");
                // If the wait times out, the message shows the connection flag and the current
                // state.
                Assert.True(WaitFor(() => platform.IsConnected && state.CurrentState == StateType.Standby), "connected " + platform.IsConnected + ", " + state.CurrentState);

                RemoteClientManager.Start("127.0.0.1", port);
                RemoteClientManager.getPlatform();
                // Two malformed lines: a message name the server does not know, and a
                // SetProfileValue with no value. Exactly two server errors are expected, and the
                // requests after them must still be answered.
                RemoteClientManager.Send("NoSuchMessage|1");
                RemoteClientManager.Send(RemoteMessage.SetProfileValue + RemoteConstants.Separator + "PitchAngleScale");
                RemoteClientManager.setProfileValue("PitchAngleScale", "1.5");
                RemoteClientManager.getProfileCategory("Motion Cueing Model");
                RemoteClientManager.getAction();
                // Runs the park action; the state is later expected to reach Park.
                RemoteClientManager.setAction("park");
                RemoteClientManager.setPresetSave("Mine");
                RemoteClientManager.getPreset();

                // Waits for the reply to the last request, the preset list holding Mine. On
                // failure, the message lists every reply and error received.
                Assert.True(WaitFor(() => replies.Contains("preset Mine")), string.Join(", ", replies.Concat(errors)));
                Assert.Contains("platform Seat 401CR", replies);
                Assert.Contains("profile PitchAngleScale=1.5", replies);
                Assert.Contains("action motiontoggle", replies);
                Assert.Contains("preset changed", replies);
                Assert.Equal(2, errors.Count);
                Assert.True(WaitFor(() => state.CurrentState == StateType.Park));
                RemoteClientManager.getState();
                // getState is sent only after Park is reached, so its reply must carry that
                // current state.
                Assert.True(WaitFor(() => replies.Contains("state " + state.CurrentState)));

                //the operator prompt leads the status until it is dismissed
                RemoteServerManager.ShowMessage("Insert Shipping Blocks");
                RemoteClientManager.getStatus();
                // The status reply starts with the prompt and a newline, and still carries the
                // earlier Preset Added (Mine) line.
                Assert.True(WaitFor(() => replies.Any(r => r.StartsWith("status Insert Shipping Blocks\n") && r.Contains("Preset Added (Mine)"))));
                RemoteServerManager.DismissMessage();
                RemoteClientManager.getStatus();
                // Two status replies in all. The later one, last in the queue, must no longer hold
                // the prompt.
                Assert.True(WaitFor(() => replies.Count(r => r.StartsWith("status ")) == 2));
                Assert.DoesNotContain("Insert Shipping Blocks", replies.Last());
            }
            finally
            {
                main.Close();
                main.Dispose();
                // Stopping the client and detaching every handler resets the static managers.
                // DismissMessage runs again in case an assertion left the prompt shown.
                RemoteClientManager.Stop();
                RemoteClientManager.PlatformReturned -= platformReturned;
                RemoteClientManager.StateReturned -= stateReturned;
                RemoteClientManager.ActionReturned -= actionReturned;
                RemoteClientManager.PresetReturned -= presetReturned;
                RemoteClientManager.ProfileReturned -= profileReturned;
                RemoteClientManager.PresetChanged -= presetChanged;
                RemoteClientManager.StatusReturned -= statusReturned;
                RemoteServerManager.DismissMessage();
                RemoteServerManager.Error -= serverError;
            }
        }

        [Fact]
        public void TheRemoteHostsWindowConnectsToAHostSendsACommandAndShowsTheReply()
        {
            int port = NewProgramSettings();
            // The stored host list is loaded, then a host named Other is added that points at this
            // program's own remote port.
            ForceControlRemote.ForceControlRemote.Start();
            RemoteHostManager.AddHost("Other", "127.0.0.1", port.ToString());
            using (var main = new frmMain())
            using (var window = new ForceControlRemote.frmRemoteHosts())
            {
                try
                {
                    main.Show();
                    window.Show();
                    //connected before the close, which then disconnects it and leaves the controller free
                    Assert.True(WaitFor(() => PlatformManager.Platforms.Single().IsConnected));
                    // Other was added last, so the last index selects it.
                    Field<ListBox>(window, "listHosts").SelectedIndex = RemoteHostManager.Hosts.Count - 1;
                    Press(window, "Connect");
                    var commands = Field<ComboBox>(window, "comboCommands");
                    // The command box holds MethodInfo items, and getPlatform is picked by method
                    // name.
                    commands.SelectedItem = commands.Items.Cast<MethodInfo>().Single(m => m.Name == "getPlatform");
                    Press(window, "Send");
                    ListBox replies = Field<ListBox>(window, "listReplies");
                    // The reply is expected to show the event name, then Seat and 401CR joined by
                    // |.
                    Assert.True(WaitFor(() => replies.Items.Contains("PlatformReturned: Seat|401CR")), string.Join(", ", replies.Items.Cast<string>()));
                }
                finally
                {
                    window.Close();
                    main.Close();
                }
            }
        }

        private static T Field<T>(object owner, string name)
        {
            // Same reflection read of a private instance field as in HostTests; a missing field
            // ends in a NullReferenceException.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        private static void Press(Control parent, string text)
        {
            // Searches the whole control tree and clicks every button with the given text, at any
            // depth. PerformClick does nothing for a button that cannot be selected, which is why
            // both windows are shown before pressing.
            foreach (Control control in parent.Controls)
            {
                if (control is Button button && button.Text == text)
                    button.PerformClick();
                else
                    Press(control, text);
            }
        }

        [Fact]
        public void VolumeHotKeysGoToTheSystemsCallNotToThePlatforms()
        {
            bool handedOn = false;
            Action<string> handler = key => handedOn = true;
            ForceControl.ActionRequested += handler;
            try
            {
                //this machine has no keybd_event: the system's call is missing and fails
                Assert.ThrowsAny<TypeLoadException>(() => ForceControl.RunAction("volumemute"));
                // The volume action must not be raised on ActionRequested.
                Assert.False(handedOn);
            }
            finally
            {
                ForceControl.ActionRequested -= handler;
            }
        }
    }
}
