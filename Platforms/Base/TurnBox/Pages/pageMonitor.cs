/*
 * Shows recent device state samples as live line charts that the user can pan, zoom, pause and
 * rescale. On load the category tree gets its only node, Steering, and selecting it builds one
 * Chart per ChartItem in flowCharts, fills every series with zero points, and then copies sample
 * fields into those points by reflection. timerGUI redraws from a fresh copy of the device's state
 * history every 16 ms. Trackbar moves are merged through timerRescale, which stores the new sample
 * count in settings and rebuilds the points. That stored count is shared state: ScaleCharts sizes
 * the point lists from it and UpdateForceCharts indexes them with it, and every mouse handler
 * routes into ScaleChartView, which keeps one drag state for all charts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using PlatformCommon;
using PlatformCommon.Interface;
using PlatformCommon.Controls;

using System.Windows.Forms.DataVisualization.Charting;

namespace Platforms.Base.TurnBox.Pages
{
    public partial class pageMonitor : UserControl
    {
        /// <summary>
        /// Describes one plotted line. DataSource is both the Series name and the name of a public
        /// field read by reflection from each sample, so it must match a field of the sample type
        /// exactly.
        /// </summary>
        public class SeriesItem
        {
            public string DataSource;
            public Color Color;
            public ChartDashStyle DashStyle;
            public SeriesItem(string dataSource, Color color, ChartDashStyle dashStyle)
            {
                this.DataSource = dataSource;
                this.Color = color;
                this.DashStyle = dashStyle;
            }
            /// <summary>
            /// Copy constructor that copies the three values into a new SeriesItem.
            /// </summary>
            public SeriesItem(SeriesItem seriesItem)
            {
                this.DataSource = seriesItem.DataSource;
                this.Color = seriesItem.Color;
                this.DashStyle = seriesItem.DashStyle;
            }
        }

        /// <summary>
        /// Describes one chart. Name forms the control name "chart"+Name that UpdateForceCharts
        /// looks up and is also the Y-axis title. MinY and MaxY fix the Y range and set the
        /// per-series offset step.
        /// </summary>
        public class ChartItem
        {
            public string Name;
            public double MaxY;
            public double MinY;
            public List<SeriesItem> SeriesItems = new List<SeriesItem>();
            public ChartItem(string name, List<SeriesItem> seriesItems, double minY, double maxY)
            {
                this.Name = name;
                // Copies the list so later changes to the caller's list do not alter this chart,
                // but the SeriesItem objects themselves are shared.
                this.SeriesItems = new List<SeriesItem>(seriesItems);
                this.MinY = minY;
                this.MaxY = maxY;
            }
        }

        /// <summary>
        /// Drag state for ScaleChartView. A left press sets it; a release or a scrollbar click
        /// clears it. mPoint holds the last mouse position, so each move pans by the delta since
        /// the previous move. One pair serves every chart.
        /// </summary>
        private bool mDown;
        private Point mPoint;
        /// <summary>
        /// Chart definitions, built once in the constructor and turned into controls by
        /// InitForceCharts.
        /// </summary>
        private List<ChartItem> mCuingCharts = new List<ChartItem>();
        /// <summary>
        /// Starts true and is not changed in this class, so the enable test in
        /// pageMonitor_EnabledChanged depends only on mUserPaused.
        /// </summary>
        private bool mPaused = true;
        /// <summary>
        /// Cached reference to the device's sample list. A refreshing update replaces it; other
        /// updates reuse it, so redraws while paused show the snapshot taken at Pause.
        /// </summary>
        private List<DeviceState> mForceSamples;
        /// <summary>
        /// Category whose charts timerGUI and the rescale timer update; it is set from the tree
        /// selection.
        /// </summary>
        private string mSelectedCategory;

        /// <summary>
        /// True after the user presses Pause and cleared by Resume.
        /// </summary>
        bool mUserPaused = false;

        IPlatform mPlatform;
        DeviceManager mDevice;
        SettingsManager mSettings;

        /// <summary>
        /// Fetches the device and settings services before InitializeComponent, then registers the
        /// single Force-Feedback chart with four series on a fixed -10000..10000 Y range. No chart
        /// controls exist until a category is selected.
        /// </summary>
        public pageMonitor(IPlatform platform)
        {
            mPlatform = platform;
            mDevice = (DeviceManager)mPlatform.GetObject("Device");
            mSettings = (SettingsManager)mPlatform.GetObject("Settings");

            InitializeComponent();

            Utilities.FixChildControls(this, true, true, true);

            if (Application.RenderWithVisualStyles)
            {
                trackTime.BackColor = SystemColors.Window; //Fix Black trackbar in windows 8
            }

            // Order matters: series j is drawn raised by j*(MaxY-MinY)/10000, and Series[j] is
            // matched to SeriesItems[j] by position.
            var forceFeedbackSeriesItems = new List<SeriesItem>();
            forceFeedbackSeriesItems.Add(new SeriesItem("DirectXTorque", Color.CornflowerBlue, ChartDashStyle.Dash));
            forceFeedbackSeriesItems.Add(new SeriesItem("CommandedTorque", Color.Blue, ChartDashStyle.Solid));
            forceFeedbackSeriesItems.Add(new SeriesItem("ActualTorque", Color.Firebrick, ChartDashStyle.Dash));
            forceFeedbackSeriesItems.Add(new SeriesItem("WaveGen", Color.Aqua, ChartDashStyle.Dash));
            mCuingCharts.Add(new ChartItem("Force-Feedback", forceFeedbackSeriesItems, -10000, 10000));

        }

        /// <summary>
        /// Selecting the Steering node inside UpdateCategories builds the charts. Maximum is raised
        /// from the designer's 1000 to 6000 before the stored sample count is applied, so the
        /// stored value must lie within 200..6000. A Value outside that range throws, and the error
        /// dialog is shown. A new Value raises ValueChanged, which schedules the rescale.
        /// </summary>
        private void pageMonitor_Load(object sender, EventArgs e)
        {
            try
            {
                UpdateCategories();

                trackTime.Maximum = 6000;
                trackTime.Value = mSettings.GetInt(SettingsTurnBox.SampleMonitor);
            }
            catch (Exception)
            {
                BetterDialog.ShowDialog("Error", "Error loading monitor page", "", "", "OK", ResourceCommon.StatusAnnotations_Critical_32xLG_color);
            }
        }

        /// <summary>
        /// Disabling always stops the redraw timer, and re-enabling restarts it unless the user
        /// paused.
        /// </summary>
        private void pageMonitor_EnabledChanged(object sender, EventArgs e)
        {
            if (!this.Enabled)
            {
                timerGUI.Enabled = false;
                return;
            }
            // With mPaused left at true, this reduces to !mUserPaused.
            timerGUI.Enabled = !mPaused || !mUserPaused;
        }

        /// <summary>
        /// Defers the row-height recalculation to timerNodeHeight's tick, so resizes that arrive
        /// before the tick share one update after the tree has its new height.
        /// </summary>
        private void treeCategory_Resize(object sender, EventArgs e)
        {
            timerNodeHeight.Enabled = true;
        }

        private void flowCharts_Resize(object sender, EventArgs e)
        {
            ResizeCharts();
        }

        private void trackTime_Scroll(object sender, EventArgs e)
        {
            UpdateTimeSpan();
        }

        private void trackTime_ValueChanged(object sender, EventArgs e)
        {
            UpdateTimeSpan();
        }

        /// <summary>
        /// Starts timerRescale, which does the rescale on its next tick and then stops itself, so a
        /// burst of scroll and value-change events before that tick collapses into one rescale.
        /// </summary>
        public void UpdateTimeSpan()
        {
            timerRescale.Start();
        }

        /// <summary>
        /// While running, this pulls a fresh sample list on every 16 ms tick and rewrites the
        /// points of the selected category.
        /// </summary>
        private void timerGUI_Tick(object sender, EventArgs e)
        {
            UpdateCharts(mSelectedCategory, true);
        }

        #region Cuing Category Support

        /// <summary>
        /// Only "Steering" has charts; any other category leaves flowCharts unchanged.
        /// </summary>
        public void InitCharts(string category)
        {
            switch (category)
            {
                case "Steering":
                    InitForceCharts();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// With refreshSamples true the device history is fetched again; with false the cached
        /// mForceSamples is reused, and it is fetched only if nothing is cached yet.
        /// </summary>
        public void UpdateCharts(string category, bool refreshSamples = false)
        {
            switch (category)
            {
                case "Steering":
                    UpdateForceCharts(refreshSamples);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Replaces all charts in flowCharts with new ones built from mCuingCharts. ScaleCharts
        /// then fills every series with zero points, and ResizeCharts lays the charts out. They
        /// hold no sample data until UpdateForceCharts runs.
        /// </summary>
        public void InitForceCharts()
        {
            var nSamples = mSettings.GetInt(SettingsTurnBox.SampleMonitor);
            flowCharts.Controls.Clear();

            foreach (var chart in mCuingCharts)
            {
                var chForceFeedback = new System.Windows.Forms.DataVisualization.Charting.Chart();
                new PlatformCommon.Controls.MouseWheelFocus(chForceFeedback);
                //Chart
                chForceFeedback.Name = "chart" + chart.Name;
                // Same width rule as ResizeCharts, which recomputes both sizes on every panel
                // resize.
                chForceFeedback.Width = flowCharts.Width - 50;
                chForceFeedback.Height = 150;
                chForceFeedback.BackColor = Color.Transparent;
                chForceFeedback.Margin = new Padding(0, 0, 0, 0);

                //ChartArea
                var chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
                chartArea1.Name = "chartArea1";
                chartArea1.BackColor = Color.White;
                chartArea1.BorderColor = Color.FromArgb(SystemColors.ControlDark.ToArgb());
                chartArea1.BorderDashStyle = ChartDashStyle.Solid;
                //X-Axis
                chartArea1.AxisX.LineDashStyle = ChartDashStyle.NotSet;
                chartArea1.AxisX.LineColor = Color.FromArgb(SystemColors.ControlDark.ToArgb());
                chartArea1.AxisX.MajorGrid.LineColor = Color.FromArgb(SystemColors.ControlLight.ToArgb());
                chartArea1.AxisX.MajorTickMark.Enabled = false;
                chartArea1.AxisX.MajorTickMark.LineColor = Color.FromArgb(SystemColors.ControlLight.ToArgb());
                chartArea1.AxisX.IsMarginVisible = false;
                // ScaleCharts, called at the end of this method, overwrites Maximum and Interval
                // with the sample count.
                chartArea1.AxisX.Maximum = nSamples + 1;
                chartArea1.AxisX.Interval = 1;
                chartArea1.AxisX.IsMarginVisible = false;
                chartArea1.AxisX.IsReversed = false;
                chartArea1.AxisX.LabelStyle.Enabled = false;
                chartArea1.AxisX.ScrollBar.Size = 5;
                //Y-Axis
                chartArea1.AxisY.LineDashStyle = ChartDashStyle.NotSet;
                chartArea1.AxisY.LineColor = Color.FromArgb(SystemColors.ControlDark.ToArgb());
                chartArea1.AxisY.MajorGrid.LineColor = Color.FromArgb(SystemColors.ControlLight.ToArgb());
                chartArea1.AxisY.MajorTickMark.Enabled = false;
                chartArea1.AxisY.MajorTickMark.LineColor = Color.FromArgb(SystemColors.ControlLight.ToArgb());
                // The "0." format shows the Y labels as whole numbers.
                chartArea1.AxisY.LabelStyle.Format = "0.";
                // Fixed Y range from the ChartItem. Zooming in ScaleChartView saves these limits
                // and puts them back.
                chartArea1.AxisY.Maximum = chart.MaxY;
                chartArea1.AxisY.Minimum = chart.MinY;
                chartArea1.AxisY.Title = chart.Name;
                chartArea1.AxisY.TextOrientation = TextOrientation.Rotated90;
                chartArea1.AxisY.TitleFont = new Font(chartArea1.AxisY.TitleFont.FontFamily, 10f, System.Drawing.FontStyle.Bold);
                chartArea1.AxisY.LabelStyle.Font = new Font(chartArea1.AxisY.LabelStyle.Font.FontFamily, 7f);
                chartArea1.AxisY.ScrollBar.Size = 5;
                //Finish
                chartArea1.Position = new System.Windows.Forms.DataVisualization.Charting.ElementPosition(0.0F, 0.0F, 100.0F, 100.0F);
                // The area fills the whole chart at 100% position, so the Drag case of
                // ScaleChartView gets the plot's pixel size equal to the chart's size.
                chForceFeedback.ChartAreas.Add(chartArea1);

                //Legend
                var legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
                legend1.DockedToChartArea = chartArea1.Name;
                legend1.LegendStyle = LegendStyle.Table;
                legend1.TableStyle = LegendTableStyle.Tall;
                legend1.IsDockedInsideChartArea = true;
                legend1.Docking = System.Windows.Forms.DataVisualization.Charting.Docking.Right;
                legend1.BackSecondaryColor = Color.Transparent;
                legend1.BackGradientStyle = GradientStyle.TopBottom;
                legend1.Font = new Font(legend1.Font.FontFamily, 7f);
                chForceFeedback.Legends.Add(legend1);
                //Series
                foreach (var seriesItem in chart.SeriesItems)
                {
                    // FastLine is also the type ScaleCharts checks before filling points, so a
                    // series of another type would get no points. Series are added in SeriesItems
                    // order.
                    var newSeries = new System.Windows.Forms.DataVisualization.Charting.Series();
                    newSeries.Name = seriesItem.DataSource;
                    newSeries.ChartType = SeriesChartType.FastLine;
                    newSeries.Color = seriesItem.Color;
                    newSeries.BorderDashStyle = seriesItem.DashStyle;
                    chForceFeedback.Series.Add(newSeries);
                }

                //Events
                chForceFeedback.MouseClick += chChart_MouseClick;
                // A right click resets the zoom; a left double click and the wheel zoom; a left
                // drag pans. All of these route to ScaleChartView.
                chForceFeedback.MouseDoubleClick += chChart_MouseDoubleClick;
                chForceFeedback.MouseWheel += chData_MouseWheel;
                chForceFeedback.MouseEnter += chChart_MouseEnter;
                chForceFeedback.MouseLeave += chChart_MouseLeave;
                chForceFeedback.MouseDown += chChart_MouseDown;
                chForceFeedback.MouseUp += chChart_MouseUp;
                chForceFeedback.MouseMove += chChart_MouseMove;

                // Clicking an axis scrollbar clears the drag flag, so later mouse moves do not pan
                // the view.
                chForceFeedback.AxisScrollBarClicked += chChart_AxisScrollBarClick;

                flowCharts.Controls.Add(chForceFeedback);

                // Set the Fonts of all Chart elements, including the Title.
                Utilities.FixChartFont(chForceFeedback);
            }

            ScaleCharts();
            ResizeCharts();
        }

        /// <summary>
        /// For each chart found by name, writes sample i into point i of every series, for each i
        /// below both the sample count and the list length. Points past the end of the list keep
        /// their earlier values. Each value is the sample field named by DataSource, converted to
        /// double, plus j times (MaxY-MinY)/10000. Any exception, such as a missing field or a
        /// point index beyond those ScaleCharts created, silently ends this update.
        /// </summary>
        public void UpdateForceCharts(bool refreshSamples = false)
        {
            try
            {
                int nSamples = mSettings.GetInt(SettingsTurnBox.SampleMonitor);

                if (refreshSamples || mForceSamples == null)
                {
                    mForceSamples = mDevice.StateHistory.Samples;
                }

                foreach (var chart in mCuingCharts)
                {
                    var curChart = (Chart)flowCharts.Controls.Find("chart" + chart.Name, false).FirstOrDefault();
                    if (curChart != null)
                    {
                        for (int i = 0; i < nSamples; i++)
                        {
                            if (i < mForceSamples.Count)
                            {
                                var stateItem = mForceSamples[i];
                                for (int j = 0; j < chart.SeriesItems.Count; j++)
                                {
                                    // For Force-Feedback, (10000 - (-10000)) / 10000 = 2, so
                                    // DirectXTorque is raised by 0, CommandedTorque by 2,
                                    // ActualTorque by 4 and WaveGen by 6, and equal values draw as
                                    // separate lines.
                                    var yOffset = (chart.MaxY - chart.MinY) / 10000.0;

                                    // Point i exists only if ScaleCharts built at least i+1 points
                                    // with the same sample count.
                                    curChart.Series[j].Points[i].YValues[0] = Convert.ToDouble(stateItem.GetType().GetField(chart.SeriesItems[j].DataSource).GetValue(stateItem)) + (yOffset * j);
                                }
                            }
                        }
                        // Repaints the chart after the point values were edited in place.
                        curChart.Invalidate();
                    }
                }

            }
            catch (Exception)
            {
            }
        }
        #endregion

        private void chChart_AxisScrollBarClick(object sender, ScrollBarEventArgs e)
        {
            var chart = (System.Windows.Forms.DataVisualization.Charting.Chart)sender;
            ScaleChartView(chart, ScaleType.DragUp, new Point());
        }

        /// <summary>
        /// A left press starts a drag at the cursor.
        /// </summary>
        private void chChart_MouseDown(object sender, MouseEventArgs e)
        {
            var chart = (System.Windows.Forms.DataVisualization.Charting.Chart)sender;

            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                ScaleChartView(chart, ScaleType.DragDown, e.Location);
            }
        }

        private void chChart_MouseUp(object sender, MouseEventArgs e)
        {
            System.Windows.Forms.DataVisualization.Charting.Chart chart = (System.Windows.Forms.DataVisualization.Charting.Chart)sender;

            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                ScaleChartView(chart, ScaleType.DragUp, e.Location);
            }
        }

        private void chChart_MouseMove(object sender, MouseEventArgs e)
        {
            System.Windows.Forms.DataVisualization.Charting.Chart chart = (System.Windows.Forms.DataVisualization.Charting.Chart)sender;
            // Moves are forwarded even without a press, and ScaleChartView pans only while mDown
            // is set.
            ScaleChartView(chart, ScaleType.Drag, e.Location);
        }

        private void chChart_MouseClick(object sender, MouseEventArgs e)
        {
            System.Windows.Forms.DataVisualization.Charting.Chart chart = (System.Windows.Forms.DataVisualization.Charting.Chart)sender;

            // A right click drops the zoom on both axes.
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                ScaleChartView(chart, ScaleType.Reset, e.Location);
            }
        }

        private void chChart_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            System.Windows.Forms.DataVisualization.Charting.Chart chart = (System.Windows.Forms.DataVisualization.Charting.Chart)sender;

            // A left double click halves the view around the cursor.
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                ScaleChartView(chart, ScaleType.In, e.Location);
            }
        }

        private void chChart_MouseLeave(object sender, EventArgs e)
        {
        }

        private void chChart_MouseEnter(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The wheel zooms around the cursor, out on a negative delta and in on a positive one. Any
        /// exception from the zoom is ignored.
        /// </summary>
        private void chData_MouseWheel(object sender, MouseEventArgs e)
        {
            System.Windows.Forms.DataVisualization.Charting.Chart chart = (System.Windows.Forms.DataVisualization.Charting.Chart)sender;
            try
            {
                if (e.Delta < 0) ScaleChartView(chart, ScaleType.Out, e.Location); //Scroll down
                if (e.Delta > 0) ScaleChartView(chart, ScaleType.In, e.Location); //Scroll up
            }
            catch { }
        }

        /// <summary>
        /// Every chart gets the panel width minus 50 and an equal share of its height; for example,
        /// 266 px with one chart gives 266. With no charts the loop body never runs, so the
        /// division is skipped. Every control in flowCharts is cast to Chart.
        /// </summary>
        public void ResizeCharts()
        {
            foreach (var control in flowCharts.Controls)
            {
                var chart = (System.Windows.Forms.DataVisualization.Charting.Chart)control;
                chart.Width = flowCharts.Width - 50;
                chart.Height = flowCharts.Height / flowCharts.Controls.Count;
            }
            flowCharts.AutoScroll = true;
        }

        /// <summary>
        /// Reads the sample count from settings and sets each chart's X maximum to it with a single
        /// grid interval. It then rebuilds every FastLine series as nSamples points at y 0 and x
        /// 0..nSamples-1. UpdateForceCharts writes Y values into these points by index, so it must
        /// run after this whenever the count changes. Exceptions are swallowed.
        /// </summary>
        public void ScaleCharts()
        {
            try
            {
                int nSamples = mSettings.GetInt(SettingsTurnBox.SampleMonitor);
                foreach (var control in flowCharts.Controls)
                {
                    var chart = (System.Windows.Forms.DataVisualization.Charting.Chart)control;
                    chart.ChartAreas[0].AxisX.Maximum = nSamples;
                    chart.ChartAreas[0].AxisX.Interval = nSamples;
                    chart.ChartAreas[0].AxisX.IsMarginVisible = false;
                    foreach (var series in chart.Series)
                    {
                        if (series.ChartType == SeriesChartType.FastLine)
                        {
                            series.Points.Clear();
                            for (int i = 0; i < nSamples; i++)
                            {
                                //Set Data Values
                                series.Points.AddXY(i, 0);
                            }
                        }
                    }

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Toggles on timerGUI.Enabled rather than on mUserPaused.
        /// </summary>
        private void buttonRecordStop_Click(object sender, EventArgs e)
        {
            if (timerGUI.Enabled)
            {
                Pause();
            }
            else
            {
                Resume();
            }
        }

        /// <summary>
        /// Actions for ScaleChartView: In and Out zoom around the cursor, DragDown, Drag and DragUp
        /// pan, and Reset drops the zoom.
        /// </summary>
        public enum ScaleType
        {
            In,
            Out,
            Drag,
            DragDown,
            DragUp,
            Reset
        }

        /// <summary>
        /// Every action works on the first chart area. The current view bounds are read first
        /// because Drag, In and Out derive the new view from the current span. location is in chart
        /// client pixels, and Reset and DragUp ignore it.
        /// </summary>
        public void ScaleChartView(System.Windows.Forms.DataVisualization.Charting.Chart chart, ScaleType modifyType, Point location = new Point())
        {
            double positionXStart = chart.ChartAreas[0].AxisX.ScaleView.ViewMinimum;
            double positionXFinish = chart.ChartAreas[0].AxisX.ScaleView.ViewMaximum;
            double positionYStart = chart.ChartAreas[0].AxisY.ScaleView.ViewMinimum;
            double positionYFinish = chart.ChartAreas[0].AxisY.ScaleView.ViewMaximum;

            switch (modifyType)
            {
                case ScaleType.Drag:
                    //http://forums.msdn.microsoft.com/en-US/winformsarea/thread/1aa8ea8c-38d0-4a14-9939-f50a080e1224

                    var areaPixelWidth = chart.Width * (chart.ChartAreas[0].Position.Width * 0.01);
                    // Plot area size in pixels, from the chart size and the area's percentage
                    // position.
                    var areaPixelHeight = chart.Height * (chart.ChartAreas[0].Position.Height * 0.01);

                    if (mDown)
                    {
                        // Pans by the pixel delta times units per pixel, so the content follows
                        // the cursor. Example: a view of 0..400 across 400 px is 1 unit per pixel;
                        // moving 20 px right gives (-20)*(-1) = 20, subtracted from Position, so
                        // the traces shift right.
                        double newXStart = chart.ChartAreas[0].AxisX.ScaleView.Position - (mPoint.X - location.X) * ((positionXStart - positionXFinish) / areaPixelWidth);
                        chart.ChartAreas[0].AxisX.ScaleView.Position = newXStart;

                        // Pixel Y grows downward, hence the plus here. Moving 10 px down at 1 unit
                        // per pixel gives (-10)*(-1) = +10, which raises the view, so the traces
                        // move down with the cursor.
                        double newYStart = chart.ChartAreas[0].AxisY.ScaleView.Position + (mPoint.Y - location.Y) * ((positionYStart - positionYFinish) / areaPixelHeight);
                        chart.ChartAreas[0].AxisY.ScaleView.Position = newYStart;
                        // Stores the current point so the next move pans only by the new delta.
                        mPoint.X = location.X;
                        mPoint.Y = location.Y;
                    }
                    break;
                case ScaleType.DragDown:
                    mDown = true;
                    mPoint = new Point(location.X, location.Y);
                    break;
                case ScaleType.DragUp:
                    mDown = false;
                    break;
                case ScaleType.In:

                    // The new view is the cursor's value plus or minus a quarter of the current
                    // span, which halves its width. Example: an X view of 0..400 with the cursor
                    // at 100 gives 0..200.
                    double xMinIn = chart.ChartAreas[0].AxisX.PixelPositionToValue(location.X) - (positionXFinish - positionXStart) * 0.25;
                    double xMaxIn = chart.ChartAreas[0].AxisX.PixelPositionToValue(location.X) + (positionXFinish - positionXStart) * 0.25;
                    double yMinIn = chart.ChartAreas[0].AxisY.PixelPositionToValue(location.Y) - (positionYFinish - positionYStart) * 0.25;
                    double yMaxIn = chart.ChartAreas[0].AxisY.PixelPositionToValue(location.Y) + (positionYFinish - positionYStart) * 0.25;

                    // The fixed axis limits are saved, cleared to NaN for the Zoom calls, and
                    // restored afterwards, so the range set by InitForceCharts and ScaleCharts
                    // stays in place.
                    var minXIn = chart.ChartAreas[0].AxisX.Minimum;
                    var maxXIn = chart.ChartAreas[0].AxisX.Maximum;
                    var minYIn = chart.ChartAreas[0].AxisY.Minimum;
                    var maxYIn = chart.ChartAreas[0].AxisY.Maximum;

                    chart.ChartAreas[0].AxisX.Minimum = double.NaN;
                    chart.ChartAreas[0].AxisX.Maximum = double.NaN;
                    chart.ChartAreas[0].AxisY.Minimum = double.NaN;
                    chart.ChartAreas[0].AxisY.Maximum = double.NaN;


                    chart.ChartAreas[0].AxisX.ScaleView.Zoom(xMinIn, xMaxIn);
                    chart.ChartAreas[0].AxisY.ScaleView.Zoom(yMinIn, yMaxIn);

                    chart.ChartAreas[0].AxisX.Minimum = minXIn;
                    chart.ChartAreas[0].AxisX.Maximum = maxXIn;
                    chart.ChartAreas[0].AxisY.Minimum = minYIn;
                    chart.ChartAreas[0].AxisY.Maximum = maxYIn;

                    break;
                case ScaleType.Out:
                    // The new view is the cursor's value plus or minus the whole current span,
                    // which doubles its width: 0..200 with the cursor at 100 becomes -100..300.
                    // The axis limits are handled as in zoom in.
                    double xMinOut = chart.ChartAreas[0].AxisX.PixelPositionToValue(location.X) - (positionXFinish - positionXStart) * 1;
                    double xMaxOut = chart.ChartAreas[0].AxisX.PixelPositionToValue(location.X) + (positionXFinish - positionXStart) * 1;
                    double yMinOut = chart.ChartAreas[0].AxisY.PixelPositionToValue(location.Y) - (positionYFinish - positionYStart) * 1;
                    double yMaxOut = chart.ChartAreas[0].AxisY.PixelPositionToValue(location.Y) + (positionYFinish - positionYStart) * 1;

                    var minXOut = chart.ChartAreas[0].AxisX.Minimum;
                    var maxXOut = chart.ChartAreas[0].AxisX.Maximum;
                    var minYOut = chart.ChartAreas[0].AxisY.Minimum;
                    var maxYOut = chart.ChartAreas[0].AxisY.Maximum;

                    chart.ChartAreas[0].AxisX.Minimum = double.NaN;
                    chart.ChartAreas[0].AxisX.Maximum = double.NaN;
                    chart.ChartAreas[0].AxisY.Minimum = double.NaN;
                    chart.ChartAreas[0].AxisY.Maximum = double.NaN;

                    chart.ChartAreas[0].AxisX.ScaleView.Zoom(xMinOut, xMaxOut);
                    chart.ChartAreas[0].AxisY.ScaleView.Zoom(yMinOut, yMaxOut);

                    chart.ChartAreas[0].AxisX.Minimum = minXOut;
                    chart.ChartAreas[0].AxisX.Maximum = maxXOut;
                    chart.ChartAreas[0].AxisY.Minimum = minYOut;
                    chart.ChartAreas[0].AxisY.Maximum = maxYOut;

                    break;
                case ScaleType.Reset:
                    // Drops the zoom on both axes.
                    chart.ChartAreas[0].AxisX.ScaleView.ZoomReset();
                    chart.ChartAreas[0].AxisY.ScaleView.ZoomReset();
                    break;
            }
        }

        /// <summary>
        /// Restarts redraws only if the control is enabled, then removes every chart's zoom so live
        /// data shows in the full range.
        /// </summary>
        public void Resume()
        {
            timerGUI.Enabled = this.Enabled;
            buttonRecordStop.Text = "Pause";
            this.mUserPaused = false;

            //Reset all chart zooms
            foreach (Chart chart in flowCharts.Controls)
            {
                ScaleChartView(chart, ScaleType.Reset);
            }
        }

        /// <summary>
        /// Stops redraws and does one last refreshing update, so the charts and mForceSamples hold
        /// the same snapshot while paused, and later non-refreshing updates redraw that snapshot.
        /// The category here is fixed to "Steering" and not taken from mSelectedCategory.
        /// </summary>
        public void Pause()
        {
            timerGUI.Enabled = false;
            buttonRecordStop.Text = "Resume";
            this.mUserPaused = true;

            UpdateCharts("Steering", true);
        }

        /// <summary>
        /// Runs once per scheduled rescale: it updates the label, the setting, the points and the
        /// data, then stops. The label uses integer division, so a value of 6000 gives 10*6000/1000
        /// = 60, shown as "60s", and 950 shows "9s". The setting is stored before ScaleCharts
        /// because ScaleCharts and UpdateForceCharts read the sample count from settings, not from
        /// the trackbar.
        /// </summary>
        private void timerRescale_Tick(object sender, EventArgs e)
        {
            SettingsManager mSettings = (SettingsManager)mPlatform.GetObject("Settings");
            labelTime.Text = "TimeSpan: " + (10 * trackTime.Value / 1000).ToString("#.") + "s";
            mSettings.SetValue(SettingsTurnBox.SampleMonitor, trackTime.Value, false);

            ScaleCharts();
            // Without refresh this redraws from mForceSamples, so changing the span while paused
            // keeps the paused snapshot.
            UpdateCharts(mSelectedCategory);
            timerRescale.Stop();
        }

        #region Category Tree View
        /// <summary>
        /// Runs once after a tree resize, then disables itself.
        /// </summary>
        private void timerNodeHeight_Tick(object sender, EventArgs e)
        {
            UpdateTreeNodeHeight();
            timerNodeHeight.Enabled = false;
        }

        /// <summary>
        /// Row height is the tree height shared among all nodes, minus 2 px, clamped to 10..40; for
        /// example, 266 px with one node gives 264, clamped to 40. An empty tree uses 40, and the
        /// count check avoids dividing by zero.
        /// </summary>
        private void UpdateTreeNodeHeight()
        {
            if (treeCategory.GetNodeCount(true) > 0)
            {
                treeCategory.ItemHeight = Math.Max(10, Math.Min(40, ((treeCategory.Height / treeCategory.GetNodeCount(true)) - 2)));
            }
            else
            {
                treeCategory.ItemHeight = 40;
            }
        }

        /// <summary>
        /// Rebuilds the tree with the single Steering category and selects it, which raises
        /// AfterSelect and builds that category's charts.
        /// </summary>
        public void UpdateCategories()
        {
            treeCategory.Nodes.Clear();
            var categories = new List<string>();
            categories.Add("Steering");

            foreach (var category in categories)
            {
                treeCategory.Nodes.Add(category);
            }
            treeCategory.ExpandAll();

            if (categories.Count > 0)
            {
                treeCategory.SelectedNode = treeCategory.Nodes[0];
            }
        }

        /// <summary>
        /// Records the category for the timers, builds its charts, then fills them once from the
        /// cached samples, fetching them only if none are cached yet.
        /// </summary>
        private void treeCategory_AfterSelect(object sender, TreeViewEventArgs e)
        {
            mSelectedCategory = e.Node.Text;
            InitCharts(mSelectedCategory);
            UpdateCharts(mSelectedCategory);
        }
        #endregion

        private void timerStopOnDisable_Tick(object sender, EventArgs e) { }
    }
}
