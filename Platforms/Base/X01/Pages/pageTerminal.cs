/*
 * Runs a one-line terminal: the typed command is echoed, handed to the network manager on a
 * background thread, and the answer is appended back on the UI thread. If no answer comes within 3
 * seconds, "No answer" is appended instead.
 */
using System;
using System.Threading;
using System.Windows.Forms;

using PlatformCommon;
using PlatformCommon.Interface;
using PlatformCommon.Pages;

namespace Platforms.Base.X01.Pages
{
    /// <summary>
    /// Sends a command line to the controller and shows its answer (while connected).
    /// </summary>
    public class pageTerminal : PlatformPage
    {
        private readonly TextBox textCommand = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox textOutput = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9F) };

        public pageTerminal(IPlatform platform) : base(platform)
        {
            var bar = new Panel { Dock = DockStyle.Top, Height = 26 };
            var buttonSend = new Button { Text = "Send", Dock = DockStyle.Right, Width = 80 };
            buttonSend.Click += (s, e) => Send();
            // Enter sends just as the button does, and suppressing the key press keeps Enter from
            // reaching the text box.
            textCommand.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) { Send(); e.SuppressKeyPress = true; } };
            bar.Controls.Add(textCommand);
            bar.Controls.Add(buttonSend);
            // Docking is laid out from the last-added control first. Adding the output before the
            // bar lets the bar take the top strip and the output fill the rest.
            Controls.Add(textOutput);
            Controls.Add(bar);
        }

        private void Send()
        {
            string command = textCommand.Text.Trim();
            var network = Get<NetworkManager>("Network");
            // Empty input or a missing network manager returns early and leaves the typed text in
            // place.
            if (command == "" || network == null)
                return;
            textCommand.Clear();
            textOutput.AppendText("> " + command + Environment.NewLine);
            if (!mPlatform.IsConnected)
            {
                textOutput.AppendText("Not connected" + Environment.NewLine);
                return;
            }
            new Thread(() =>
            {
                // The event is reset before the command is set, so a signal left over from an
                // earlier command is not taken as this command's answer.
                network.TerminalResponseEvent.Reset();
                network.TerminalCommand = command;
                string response = network.TerminalResponseEvent.WaitOne(3000) ? network.TerminalResponse : "No answer";
                BeginInvoke((MethodInvoker)(() => textOutput.AppendText(response + Environment.NewLine)));
            }) { IsBackground = true }.Start();
        }
    }
}
