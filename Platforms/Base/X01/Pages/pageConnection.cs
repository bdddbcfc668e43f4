/*
 * Shows the controller link on one page: a top bar holds the address box, the Connect and
 * Disconnect buttons and the auto-connect box, and a two-column list below reports what the
 * platform and its managers say about the link. Edits to the address and the auto-connect box go
 * straight to SettingsManager. The buttons hand their work to ActionManager by key, and UpdatePage
 * rebuilds the list rows from current state each time it runs.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using PlatformCommon;
using PlatformCommon.Interface;
using PlatformCommon.Pages;

namespace Platforms.Base.X01.Pages
{
    /// <summary>
    /// The controller link: its address, auto connect, connect and disconnect, and what the controller reported.
    /// </summary>
    public class pageConnection : PlatformPage
    {
        private readonly TextBox textAddress = new TextBox { Width = 160 };
        private readonly CheckBox checkAutoConnect = new CheckBox { Text = "Connect at Start", AutoSize = true };
        private readonly ListView listInfo = NewList(DockStyle.Fill, "Item", "Value");

        public pageConnection(IPlatform platform) : base(platform)
        {
            var settings = Get<SettingsManager>("Settings");
            textAddress.Text = settings.GetString(SettingsX01.ControllerAddress);
            checkAutoConnect.Checked = settings.GetBool(SettingsX01.AutoConnect);
            textAddress.Enabled = !platform.Virtual;
            // The raw text is compared with the stored value but the trimmed text is what gets
            // stored, so leaving the box with only added surrounding spaces writes the same
            // address again.
            textAddress.Leave += (s, e) => { if (textAddress.Text != settings.GetString(SettingsX01.ControllerAddress)) settings.SetValue(SettingsX01.ControllerAddress, textAddress.Text.Trim(), true); };
            checkAutoConnect.CheckedChanged += (s, e) => settings.SetValue(SettingsX01.AutoConnect, checkAutoConnect.Checked, true);

            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            bar.Controls.Add(new Label { Text = "Controller Address", AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
            bar.Controls.Add(textAddress);
            bar.Controls.Add(ActionButton("Connect", "connect"));
            bar.Controls.Add(ActionButton("Disconnect", "disconnect"));
            bar.Controls.Add(checkAutoConnect);
            // The Fill list is added before the Top bar. Docking lays out the later-added control
            // first, so the bar takes the top strip and the list fills the rest; swapping the two
            // adds would let the list run under the bar.
            Controls.Add(listInfo);
            Controls.Add(bar);
            UpdatePage();
        }

        private Button ActionButton(string text, string actionKey)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (s, e) => Get<ActionManager>("Action")?.Run(actionKey);
            return button;
        }

        protected override void UpdatePage()
        {
            // A missing manager gives an empty Controller or Network Rate cell instead of failing;
            // a rate key K with a 100 ms period shows "K (100 ms)".
            var network = Get<NetworkManager>("Network");
            var configuration = Get<ConfigurationManager>("Configuration");
            SetRows(listInfo, new List<string[]>
            {
                new[] { "Connected", mPlatform.IsConnected ? "Yes" : "No" },
                new[] { "Virtual", mPlatform.Virtual ? "Yes (controller stand-in at 127.0.0.1)" : "No" },
                new[] { "Controller", network?.ConnectionInfo ?? "" },
                new[] { "Network Rate", configuration == null ? "" : configuration.RateKey + " (" + configuration.Period_ms + " ms)" },
                new[] { "State", mPlatform.GetObject("StateString") as string },
            });
        }
    }
}
