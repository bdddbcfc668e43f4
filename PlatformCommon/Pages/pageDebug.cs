/*
 * Shows the poll timings from the platform's "Performance" object and the public field and
 * property values of its "Parameter" object, which are read by reflection on each 250 ms tick. The
 * button asks the "Action" object to run "savelogs". Either table is left unchanged on a tick when
 * its object is missing.
 */
using System.Linq;
using System.Windows.Forms;

using PlatformCommon.Interface;

namespace PlatformCommon.Pages
{
    /// <summary>
    /// Timing of the poll tasks, the platform's parameters, and saving the logs.
    /// </summary>
    public class pageDebug : PlatformPage
    {
        private readonly ListView listPerformance = NewList(DockStyle.Top, "Task", "Last ms", "Average ms", "Highest ms");
        private readonly ListView listParameters = NewList(DockStyle.Fill, "Parameter", "Value");
        private readonly Button buttonSaveLogs = new Button { Text = "Save All Logs", Dock = DockStyle.Bottom, Height = 30 };

        public pageDebug(IPlatform platform) : base(platform)
        {
            listPerformance.Height = 200;
            buttonSaveLogs.Click += (s, e) => Get<ActionManager>("Action")?.Run("savelogs");
            Controls.Add(listParameters);
            // Docking lays out the last-added controls first, so the button takes the bottom, the
            // performance list takes the top 200 pixels, and the list added first fills what is
            // left.
            Controls.Add(listPerformance);
            Controls.Add(buttonSaveLogs);
            UpdatePage();
        }

        protected override void UpdatePage()
        {
            var performance = Get<PerformanceManager>("Performance");
            if (performance != null)
                SetRows(listPerformance, performance.Items.Select(p => new[] { p.Name, p.Last.ToString("0.000"), p.Average.ToString("0.000"), p.Max.ToString("0.000") }).ToList());
            object parameter = mPlatform.GetObject("Parameter");
            if (parameter != null)
                SetRows(listParameters, parameter.GetType().GetFields().Where(f => !f.FieldType.IsClass || f.FieldType == typeof(string))
                    .Select(f => new[] { f.Name, System.Convert.ToString(f.GetValue(parameter)) })
                    .Concat(parameter.GetType().GetProperties().Where(p => p.PropertyType.IsValueType).Select(p => new[] { p.Name, System.Convert.ToString(p.GetValue(parameter)) })).ToList());
        }
    }
}
