/*
 * Provides a window for managing remote hosts and sending remote commands. The host list mirrors
 * RemoteHostManager.Hosts and is rebuilt after every add, remove or move. Connect restarts
 * RemoteClientManager on the selected host, and Send calls a chosen RemoteClientManager method by
 * reflection with the typed-in arguments. The constructor subscribes to every public
 * RemoteClientManager event, and each handler writes a line to the reply list. Those handlers are
 * kept so they can be removed when the form closes, which also stops the client.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using PlatformCommon.Remote;

namespace ForceControlRemote
{
    /// <summary>
    /// The remote hosts: add, remove and order them; connect to one, send it the remote commands and see what
    /// comes back.
    /// </summary>
    public class frmRemoteHosts : Form
    {
        private readonly ListBox listHosts = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly ListBox listReplies = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false, HorizontalScrollbar = true };
        private readonly TextBox textName = new TextBox { Width = 120 };
        private readonly TextBox textAddress = new TextBox { Width = 120 };
        private readonly TextBox textPort = new TextBox { Width = 60 };
        private readonly ComboBox comboCommands = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 180, DisplayMember = "Name" };
        private readonly TextBox textArgs = new TextBox { Width = 200 };
        /// <summary>
        /// Holds the exact delegate added to each static event, so FormClosed can remove it. A
        /// newly created lambda would not match the added one, and the handler would stay attached.
        /// </summary>
        private readonly Dictionary<EventInfo, RemoteClientManagerEventHandler> mHandlers = new Dictionary<EventInfo, RemoteClientManagerEventHandler>();

        public frmRemoteHosts()
        {
            var panelHost = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 64 };
            // Add selects the last entry in Hosts after rebuilding the list. Remove acts only when
            // a host is selected, and then clears the selection.
            panelHost.Controls.AddRange(new Control[] { Label("Name"), textName, Label("Address"), textAddress, Label("Port"), textPort,
                Button("Add", (s, e) => { RemoteHostManager.AddHost(textName.Text.Trim(), textAddress.Text.Trim(), textPort.Text.Trim()); FillHosts(RemoteHostManager.Hosts.Last()); }),
                Button("Remove", (s, e) => { if (Host != null) { RemoteHostManager.RemoveHost(Host); FillHosts(null); } }),
                Button("Up", (s, e) => MoveHost(MoveDirection.Up)),
                Button("Down", (s, e) => MoveHost(MoveDirection.Down)),
                Button("Connect", (s, e) => Connect()),
                Button("Disconnect", (s, e) => { RemoteClientManager.Stop(); ShowReply("Disconnected", null); }) });

            //the commands RemoteClientManager offers: setPlatform, getState, ...
            comboCommands.Items.AddRange(typeof(RemoteClientManager).GetMethods(BindingFlags.Public | BindingFlags.Static)
                .Where(m => !m.IsSpecialName && char.IsLower(m.Name[0])).OrderBy(m => m.Name).ToArray());
            // The combo above holds MethodInfo objects shown by Name. It keeps public static
            // methods whose name starts with a lowercase letter, sorted by name, and drops
            // special-name methods such as property accessors.
            var panelCommand = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 64 };
            // SendCommand splits the arguments on each character of RemoteConstants.Separator, so
            // the label tells the user which separator to type.
            panelCommand.Controls.AddRange(new Control[] { comboCommands, Label("Arguments (" + RemoteConstants.Separator + " between)"), textArgs, Button("Send", (s, e) => SendCommand()) });

            // Docking is applied in reverse order of adding. panelHost, added last, takes the top
            // edge and split fills the rest. Likewise, panelCommand sits above listReplies.
            var split = new SplitContainer { Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(listHosts);
            split.Panel2.Controls.Add(listReplies);
            split.Panel2.Controls.Add(panelCommand);
            Controls.Add(split);
            Controls.Add(panelHost);
            ClientSize = new Size(900, 460);
            Text = "Remote Hosts";
            FillHosts(null);

            // Each lambda captures its own copy of name, so every reply line carries the name of
            // the event that raised it. The null target means these are static events.
            foreach (EventInfo info in typeof(RemoteClientManager).GetEvents())
            {
                string name = info.Name;
                mHandlers[info] = item => ShowReply(name, item);
                info.AddEventHandler(null, mHandlers[info]);
            }
            FormClosed += (s, e) =>
            {
                foreach (var handler in mHandlers)
                    handler.Key.RemoveEventHandler(null, handler.Value);
                RemoteClientManager.Stop();
            };
        }

        /// <summary>
        /// Null when nothing is selected.
        /// </summary>
        private RemoteHostItem Host { get { return listHosts.SelectedItem as RemoteHostItem; } }

        private static Label Label(string text)
        {
            return new Label { Text = text, AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
        }

        private static Button Button(string text, EventHandler click)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            return button;
        }

        /// <summary>
        /// Rebuilds the list from RemoteHostManager.Hosts on each call. Passing null leaves no row
        /// selected.
        /// </summary>
        private void FillHosts(RemoteHostItem selected)
        {
            listHosts.Items.Clear();
            listHosts.Items.AddRange(RemoteHostManager.Hosts.ToArray());
            listHosts.SelectedItem = selected;
        }

        /// <summary>
        /// After the move the same host object is selected again, so the selection follows it to
        /// its new position.
        /// </summary>
        private void MoveHost(MoveDirection direction)
        {
            RemoteHostItem host = Host;
            if (host != null)
            {
                RemoteHostManager.Move(host, direction);
                FillHosts(host);
            }
        }

        /// <summary>
        /// Any existing connection is stopped first. A non-numeric port makes int.Parse throw, and
        /// the message appears as an Error line.
        /// </summary>
        private void Connect()
        {
            RemoteHostItem host = Host;
            if (host == null)
                return;
            try
            {
                RemoteClientManager.Stop();
                RemoteClientManager.Start(host.address, int.Parse(host.port));
                ShowReply("Connecting to " + host, null);
            }
            catch (Exception ex)
            {
                ShowReply("Error", ex.Message);
            }
        }

        /// <summary>
        /// Arguments are matched to parameters by position and converted with Convert.ChangeType.
        /// For a (string, int) method, the pieces "a" and "5" become "a" and 5. Too few pieces
        /// throw and are reported as an Error, while extra pieces are ignored.
        /// </summary>
        private void SendCommand()
        {
            if (!(comboCommands.SelectedItem is MethodInfo method))
                return;
            try
            {
                string[] args = textArgs.Text.Split(RemoteConstants.Separator.ToCharArray());
                ParameterInfo[] parameters = method.GetParameters();
                method.Invoke(null, parameters.Select((p, i) => Convert.ChangeType(args[i], p.ParameterType)).ToArray());
                ShowReply("Sent " + method.Name, parameters.Length > 0 ? textArgs.Text : null);
            }
            catch (Exception ex)
            {
                // Invoke wraps exceptions thrown by the called method, so the inner message is the
                // one shown.
                ShowReply("Error", (ex.InnerException ?? ex).Message);
            }
        }

        /// <summary>
        /// A line for what came back: the event's name and the item's fields.
        /// </summary>
        private void ShowReply(string name, object item)
        {
            // A string item has its newlines replaced by two spaces. Any other item is shown as
            // its public field values joined with the separator, and a null item shows the name
            // alone.
            string text = name + (item == null ? "" : ": " + (item is string s ? s.Replace("\n", "  ").Trim()
                : string.Join(RemoteConstants.Separator, item.GetType().GetFields().Select(f => f.GetValue(item)))));
            // Events raised after the form is disposed are dropped, because BeginInvoke needs a
            // live window handle.
            if (IsDisposed)
                return;
            BeginInvoke((MethodInvoker)(() =>
            {
                listReplies.Items.Add(text);
                // Scrolls so the newest line is visible.
                listReplies.TopIndex = listReplies.Items.Count - 1;
            }));
        }
    }
}
