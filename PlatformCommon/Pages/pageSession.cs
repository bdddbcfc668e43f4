/*
 * Fills two tables on the shared 250 ms tick: one row for each item of the platform's Session
 * object, with the cells taken from that item's own ToArray, and one row for each statistic, with
 * its session value and total.
 */
using System.Linq;
using System.Windows.Forms;

using PlatformCommon.Interface;

namespace PlatformCommon.Pages
{
    /// <summary>
    /// The motion sessions of this run and the platform's statistics.
    /// </summary>
    public class pageSession : PlatformPage
    {
        private readonly ListView listSessions = NewList(DockStyle.Fill, "Start", "Duration", "Respawns", "Crashes", "Syncs", "Distance", "Temperature");
        private readonly ListView listStatistics = NewList(DockStyle.Bottom, "Statistic", "Session", "Total");

        public pageSession(IPlatform platform) : base(platform)
        {
            listStatistics.Height = 260;
            Controls.Add(listSessions);
            Controls.Add(listStatistics);
            UpdatePage();
        }

        protected override void UpdatePage()
        {
            var session = Get<SessionManager>("Session");
            if (session != null)
                SetRows(listSessions, session.Items.Select(s => s.ToArray()).ToList());
            var statistics = Get<StatisticsManager>("Statistics");
            if (statistics != null)
            {
                SetRows(listStatistics, statistics.Items.Select(s => new[]
                {
                    s.Name + " (" + s.Key + ")",
                    s.Type == StatisticType.TimeSpan ? Utilities.TimeSpanToString(s.TimeSession, false, false) : string.Format(s.Format, s.ValueSession),
                    s.TotalText,
                }).ToList());
            }
        }
    }
}
