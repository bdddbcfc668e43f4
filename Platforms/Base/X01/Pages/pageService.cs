/*
 * Builds a service page from the platform's managers: one button per action in the "service"
 * group, optional hold-to-jog buttons for the turntable, and a list that sums up calibration and
 * state. Action buttons pass their key to ActionManager.Run, while the jog buttons drive the
 * ROTATION servo directly for as long as they are held. UpdatePage refreshes the list and leaves
 * it unchanged when any of the three managers it reads is missing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using PlatformCommon;
using PlatformCommon.Interface;
using PlatformCommon.Pages;

namespace Platforms.Base.X01.Pages
{
    /// <summary>
    /// The service procedures (calibrate, force park, settle, test, torque offsets, free rotate, rotation centre) and the calibration they keep.
    /// </summary>
    public class pageService : PlatformPage
    {
        private readonly FlowLayoutPanel panelActions = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        private readonly ListView listInfo = NewList(DockStyle.Fill, "Item", "Value");

        public pageService(IPlatform platform) : base(platform)
        {
            var action = Get<ActionManager>("Action");
            foreach (ActionItem item in action.Items.Where(i => i.Group == "service"))
            {
                // The key travels in the button's Tag and is read back from the sender on click,
                // so each button runs its own action.
                var button = new Button { Text = item.Title, AutoSize = true, Tag = item.Key };
                button.Click += (s, e) => action.Run((string)((Button)s).Tag);
                panelActions.Controls.Add(button);
            }
            // Held down, these jog the turntable (the rotation calibration turns it onto its centre switch).
            var rotation = Get<ServoManager>("Servo")?.Get("ROTATION");
            // Jog buttons appear only when a ROTATION servo exists and a calibraterotation action
            // is listed; otherwise the empty array adds none. The order -1 then 1 puts "<" before
            // ">".
            foreach (int direction in rotation == null || !action.Items.Any(i => i.Key == "calibraterotation") ? new int[0] : new[] { -1, 1 })
            {
                var jog = new Button { Text = direction < 0 ? "Jog Rotation <" : "Jog Rotation >", AutoSize = true };
                // Pressing sets a jog of direction times 10 degrees, so "<" gives -10.0 and ">"
                // gives 10.0; releasing sets 0.0 again.
                jog.MouseDown += (s, e) => rotation.SetRotationJogDegrees(direction * 10.0);
                jog.MouseUp += (s, e) => rotation.SetRotationJogDegrees(0.0);
                panelActions.Controls.Add(jog);
            }
            Controls.Add(listInfo);
            Controls.Add(panelActions);
            UpdatePage();
        }

        protected override void UpdatePage()
        {
            var configuration = Get<ConfigurationManager>("Configuration");
            var parameter = Get<ParameterManager>("Parameter");
            var state = Get<StateManager>("State");
            if (configuration == null || parameter == null || state == null)
                return;
            // Strut Calibration shows "(forced)" ahead of "(fixed)" when both hold, so 12.5 forced
            // reads "12.50 in (forced)". Rotation reads "None" without rotation, "Unlimited" with
            // rotation but no tether, and the calibration state only when tethered.
            SetRows(listInfo, new List<string[]>
            {
                new[] { "State", state.CurrentState + (state.StateSequence.IsComplete ? "" : " (" + state.StateSequence.Tag + " running)") },
                new[] { "Strut Calibration", configuration.StrutCalibrationInches.ToString("0.00") + " in" + (configuration.StrutCalibrationForced ? " (forced)" : configuration.HasFixedCalibration ? " (fixed)" : "") },
                new[] { "Strut Center", configuration.StrutCenterInches.ToString("0.00") + " in" },
                new[] { "Rotation", configuration.HasRotation ? (configuration.HasTether ? (parameter.RotationCalibrated ? "Calibrated" : "Not calibrated") : "Unlimited") : "None" },
                new[] { "Limit Switches", configuration.HasLimits ? "Yes" : "No" },
                new[] { "Operator Prompt", PlatformCommon.Remote.RemoteServerManager.Message },
            });
        }
    }
}
