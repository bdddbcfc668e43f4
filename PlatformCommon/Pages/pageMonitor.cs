/*
 * Refreshes four tables on the shared 250 ms tick from the platform's State, Fault and Servo
 * objects and from the picked module's telemetry. Each source is looked up again on every tick,
 * and a table keeps its last rows when its source is null; the servo table is also hidden in that
 * case. The telemetry rows are the public fields of TelemetryInfo, read by reflection from
 * ModuleManager.Telemetry's Info.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using PlatformCommon.Interface;

namespace PlatformCommon.Pages
{
    /// <summary>
    /// The platform live: state, servos (where the platform has them), faults and the picked module's telemetry.
    /// </summary>
    public class pageMonitor : PlatformPage
    {
        private readonly ListView listState = NewList(DockStyle.Top, "State", "Value");
        private readonly ListView listFaults = NewList(DockStyle.Top, "Fault", "Active", "Description");
        private readonly ListView listServos = NewList(DockStyle.Top, "Servo", "Enabled", "Moving", "Limit", "Brake", "Command", "Reference", "Encoder", "Error", "Torque", "Temperature", "Stop Code");
        private readonly ListView listTelemetry = NewList(DockStyle.Fill, "Telemetry", "Value");

        public pageMonitor(IPlatform platform) : base(platform)
        {
            listState.Height = 150;
            listFaults.Height = 200;
            listServos.Height = 110;
            // All twelve servo columns are narrowed to 75 pixels, from the 120 or 200 that NewList
            // gave them, so that more of them fit across.
            foreach (ColumnHeader column in listServos.Columns)
                column.Width = 75;
            // The fill list is added first, and the top lists in the reverse of their screen
            // order, because docking places the last-added control first; the result is state at
            // the top, then servos, then faults.
            Controls.Add(listTelemetry);
            Controls.Add(listFaults);
            Controls.Add(listServos);
            Controls.Add(listState);
            UpdatePage();
        }

        protected override void UpdatePage()
        {
            var state = Get<StateManager>("State");
            if (state != null)
            {
                SetRows(listState, new List<string[]>
                {
                    new[] { "Current", state.CurrentState.ToString() },
                    new[] { "Last", state.LastState.ToString() },
                    new[] { "Enabled", state.Enabled ? "Yes" : "No" },
                    new[] { "Locked", state.Locked ? "Yes: " + state.LockReason : "No" },
                    new[] { "Step", state.StateSequence.Tag + " " + (state.StateSequence.IsComplete ? "complete" : "running") },
                });
            }
            var fault = Get<FaultManager>("Fault");
            if (fault != null)
                SetRows(listFaults, fault.Items.Select(f => new[] { f.Attributes.DisplayName.Replace("&&", "&"), f.Bypass ? "Bypassed" : f.Active ? "FAULT" : "", f.Attributes.Description }).ToList());
            var servo = Get<ServoManager>("Servo");
            // The servo table is hidden, not emptied, when the platform has no servo object.
            listServos.Visible = servo != null;
            if (servo != null)
                SetRows(listServos, servo.Items.Select(s => new[] { s.Name, s.Output.Enable ? "Yes" : "No", s.Output.Moving ? "Yes" : "",
                    s.IsLimited() ? "Forward" : s.IsLimited(true) ? "Reverse" : "", s.Output.Brake ? "On" : "Off", s.Input.PositionAbsolute.ToString(),
                    s.Output.Reference.ToString(), s.Output.Encoder.ToString(), s.Output.Error.ToString(), s.Output.Torque.ToString("0.00"),
                    s.Output.Temperature.ToString("0.0"), s.Output.StopCode.ToString() }).ToList());
            // This is null when no module is picked or the module has no Info, and the telemetry
            // table then keeps its last rows.
            var info = ModuleManager.Telemetry?.Info;
            if (info != null)
                SetRows(listTelemetry, typeof(TelemetryInfo).GetFields().Select(f => new[] { f.Name, f.GetValue(info) is double d ? d.ToString("0.000") : System.Convert.ToString(f.GetValue(info)) }).ToList());
        }
    }
}
