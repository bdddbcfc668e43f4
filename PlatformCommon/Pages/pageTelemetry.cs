/*
 * Builds one row per TelemetryInfo field once, at construction, and a 100 ms timer fills in their
 * values from the Info of ModuleManager.Telemetry. Each row keeps its FieldInfo in Tag, so a tick
 * only reads values and never rebuilds the list. The label shows the module's name, marked when
 * the module is not initialized, or "No module". This timer does its work on every tick, whether
 * or not the page is visible.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace PlatformCommon.Pages
{
    /// <summary>
    /// Shows the picked module's telemetry, refreshed ten times a second.
    /// </summary>
    public class pageTelemetry : UserControl
    {
        private readonly Form _parent;
        private readonly Label labelModule;
        private readonly ListView listValues;
        private readonly Timer timerUpdate;

        public pageTelemetry(Form parent)
        {
            _parent = parent;

            labelModule = new Label { Dock = DockStyle.Top, Height = 24, Font = new System.Drawing.Font(Font.FontFamily, 10F) };
            listValues = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true };
            listValues.Columns.Add("Name", 200);
            listValues.Columns.Add("Value", 200);
            foreach (FieldInfo field in typeof(TelemetryInfo).GetFields())
            {
                // The Key field gets no row.
                if (field.Name != "Key")
                    listValues.Items.Add(new ListViewItem(new[] { field.Name, "" }) { Tag = field });
            }
            Controls.Add(listValues);
            Controls.Add(labelModule);

            timerUpdate = new Timer { Interval = 100 };
            timerUpdate.Tick += timerUpdate_Tick;
            timerUpdate.Start();
        }

        private void timerUpdate_Tick(object sender, EventArgs e)
        {
            var module = ModuleManager.Telemetry;
            TelemetryInfo info = module?.Info;
            labelModule.Text = module == null ? "No module" : module.Name + (module.IsInitialized ? "" : " (not running)");
            listValues.BeginUpdate();
            foreach (ListViewItem item in listValues.Items)
            {
                // With no module or no Info, value is null and Convert.ToString gives an empty
                // string, so every value cell is cleared.
                object value = info == null ? null : ((FieldInfo)item.Tag).GetValue(info);
                // Doubles show with four decimals; for example, 0.123456 shows as "0.1235".
                item.SubItems[1].Text = value is double d ? d.ToString("0.0000") : Convert.ToString(value);
            }
            listValues.EndUpdate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                timerUpdate.Dispose();
            base.Dispose(disposing);
        }
    }
}
