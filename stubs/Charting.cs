// Stands in for System.Windows.Forms.DataVisualization.Charting (Mono's assembly of that name is an unimplemented
// skeleton: its axes are null and adding a chart area throws NotImplementedException). Only the members that the
// program calls, with a plain renderer: FastLine series over the chart area's axes, zoom and pan through ScaleView,
// a legend of the series.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum ChartDashStyle { NotSet, Dash, Solid }
    public enum SeriesChartType { FastLine }
    public enum LegendStyle { Column, Table }
    public enum LegendTableStyle { Auto, Tall }
    public enum Docking { Top, Right }
    public enum GradientStyle { None, TopBottom }
    public enum TextOrientation { Auto, Rotated90 }

    /// <summary>
    /// A name not present makes the indexer throw from First, since no fallback is given.
    /// </summary>
    public class NamedCollection<T> : Collection<T> where T : class
    {
        private readonly Func<T, string> mName;
        internal NamedCollection(Func<T, string> name) { mName = name; }
        public T this[string name] { get { return this.First(item => mName(item) == name); } }
    }

    public class ElementPosition
    {
        public float X, Y, Width, Height;
        public ElementPosition() : this(0, 0, 100, 100) { }
        public ElementPosition(float x, float y, float width, float height) { X = x; Y = y; Width = width; Height = height; }
    }

    public class Grid { public Color LineColor = Color.Black; }
    public class TickMark { public bool Enabled = true; public Color LineColor = Color.Black; }
    public class AxisScrollBar { public double Size = 14; }
    public class Title { public Font Font = new Font(FontFamily.GenericSansSerif, 8f); }
    public class ScrollBarEventArgs : EventArgs { }

    public class LabelStyle
    {
        public bool Enabled = true;
        public string Format = "";
        public Font Font = new Font(FontFamily.GenericSansSerif, 8f);
    }

    /// <summary>
    /// The shown part of an axis: the whole axis until zoomed.
    /// </summary>
    public class AxisScaleView
    {
        private readonly Axis mAxis;
        private double mMin = double.NaN, mMax = double.NaN;
        internal AxisScaleView(Axis axis) { mAxis = axis; }

        public double ViewMinimum { get { return double.IsNaN(mMin) ? mAxis.Low : mMin; } }
        public double ViewMaximum { get { return double.IsNaN(mMax) ? mAxis.High : mMax; } }

        public double Position
        {
            get { return ViewMinimum; }
            set
            {
                double size = ViewMaximum - ViewMinimum;
                mMin = value;
                mMax = value + size;
            }
        }

        public void Zoom(double viewStart, double viewEnd)
        {
            mMin = viewStart;
            mMax = viewEnd;
        }

        public void ZoomReset()
        {
            mMin = mMax = double.NaN;
        }
    }

    public class Axis
    {
        internal Chart Chart;
        internal bool Vertical;
        internal float PixelStart, PixelLength = 1;
        internal double ViewMin, ViewMax = 1;
        public ChartDashStyle LineDashStyle;
        public Color LineColor = Color.Black;
        public Grid MajorGrid = new Grid();
        public TickMark MajorTickMark = new TickMark();
        public bool IsMarginVisible = true;
        /// <summary>
        /// Interval, IsReversed and IsMarginVisible are stored but never used when drawing here;
        /// the real axis applies them. This stub always draws five evenly spaced grid values.
        /// </summary>
        public double Maximum = double.NaN, Minimum = double.NaN, Interval;
        public bool IsReversed;
        public LabelStyle LabelStyle = new LabelStyle();
        public AxisScrollBar ScrollBar = new AxisScrollBar();
        public string Title = "";
        public TextOrientation TextOrientation;
        public Font TitleFont = new Font(FontFamily.GenericSansSerif, 8f);
        public AxisScaleView ScaleView;

        public Axis() { ScaleView = new AxisScaleView(this); }

        /// <summary>Minimum, or the lowest value of the series where it is not set.</summary>
        internal double Low { get { return double.IsNaN(Minimum) ? Values().DefaultIfEmpty(0).Min() : Minimum; } }
        internal double High { get { return double.IsNaN(Maximum) ? Values().DefaultIfEmpty(1).Max() : Maximum; } }

        private IEnumerable<double> Values()
        {
            if (Chart == null)
                return Enumerable.Empty<double>();
            return Chart.Series.SelectMany(s => s.Points).Select(p => Vertical ? p.YValues[0] : p.XValue);
        }

        public double PixelPositionToValue(double position)
        {
            double ratio = (position - PixelStart) / PixelLength;
            if (Vertical)
                ratio = 1 - ratio;
            return ScaleView.ViewMinimum + ratio * (ScaleView.ViewMaximum - ScaleView.ViewMinimum);
        }

        internal float ValueToPixel(double value)
        {
            double ratio = (value - ViewMin) / (ViewMax - ViewMin);
            if (Vertical)
                ratio = 1 - ratio;
            return (float)(PixelStart + Math.Max(-10, Math.Min(10, ratio)) * PixelLength);
        }
    }

    public class ChartArea
    {
        public string Name;
        public Color BackColor = Color.White;
        public Color BorderColor = Color.Black;
        public ChartDashStyle BorderDashStyle;
        public ElementPosition Position = new ElementPosition();
        public Axis AxisX = new Axis();
        public Axis AxisY = new Axis { Vertical = true };
        public Axis[] Axes { get { return new[] { AxisX, AxisY }; } }
    }

    public class Legend
    {
        public string DockedToChartArea;
        /// <summary>
        /// The legend's style, docking and gradient settings are ignored here. Entries are always
        /// stacked at the top right inside the plot, whereas the real chart places the legend as
        /// these settings say.
        /// </summary>
        public LegendStyle LegendStyle;
        public LegendTableStyle TableStyle;
        public bool IsDockedInsideChartArea;
        public Docking Docking;
        public Color BackSecondaryColor;
        public GradientStyle BackGradientStyle;
        public Font Font = new Font(FontFamily.GenericSansSerif, 8f);
    }

    public class DataPoint
    {
        public double XValue;
        public double[] YValues;
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        public int AddXY(double xValue, double yValue)
        {
            Add(new DataPoint { XValue = xValue, YValues = new[] { yValue } });
            return Count - 1;
        }
    }

    public class Series
    {
        public string Name;
        public SeriesChartType ChartType;
        public Color Color = Color.Blue;
        public ChartDashStyle BorderDashStyle;
        public DataPointCollection Points = new DataPointCollection();
    }

    public class Chart : Control
    {
        public NamedCollection<ChartArea> ChartAreas = new NamedCollection<ChartArea>(a => a.Name);
        public NamedCollection<Legend> Legends = new NamedCollection<Legend>(l => l.DockedToChartArea);
        public NamedCollection<Series> Series = new NamedCollection<Series>(s => s.Name);
        public List<Title> Titles = new List<Title>();

        /// <summary>
        /// Never raised in this stub, which draws no scroll bars; the real chart raises it when an
        /// axis scroll bar is clicked.
        /// </summary>
        public event EventHandler<ScrollBarEventArgs> AxisScrollBarClicked;

        public Chart()
        {
            DoubleBuffered = true;
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
        }

        private static DashStyle Dash(ChartDashStyle style)
        {
            return style == ChartDashStyle.Dash ? DashStyle.Dash : DashStyle.Solid;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (ChartAreas.Count == 0)
                return;
            Graphics g = e.Graphics;
            // Only the first chart area and the first legend are drawn, and Titles are not drawn
            // at all. The real chart lays out every area, legend and title.
            ChartArea area = ChartAreas[0];
            foreach (Axis axis in area.Axes)
            {
                axis.Chart = this;
                axis.ViewMin = axis.ScaleView.ViewMinimum;
                axis.ViewMax = axis.ScaleView.ViewMaximum;
            }
            var bounds = new RectangleF(Width * area.Position.X / 100, Height * area.Position.Y / 100, Width * area.Position.Width / 100, Height * area.Position.Height / 100);
            float left = area.AxisY.LabelStyle.Enabled ? 60 : 8, bottom = area.AxisX.LabelStyle.Enabled ? 18 : 6;
            var plot = new RectangleF(bounds.X + left, bounds.Y + 6, Math.Max(1, bounds.Width - left - 8), Math.Max(1, bounds.Height - 6 - bottom));
            area.AxisX.PixelStart = plot.Left;
            area.AxisX.PixelLength = plot.Width;
            area.AxisY.PixelStart = plot.Top;
            area.AxisY.PixelLength = plot.Height;

            using (var back = new SolidBrush(area.BackColor))
                g.FillRectangle(back, plot);
            Axis y = area.AxisY;
            double step = (y.ViewMax - y.ViewMin) / 4;
            using (var grid = new Pen(y.MajorGrid.LineColor))
            using (var text = new SolidBrush(ForeColor))
            {
                for (int i = 0; i <= 4; i++)
                {
                    double value = y.ViewMin + i * step;
                    float py = y.ValueToPixel(value);
                    g.DrawLine(grid, plot.Left, py, plot.Right, py);
                    if (y.LabelStyle.Enabled)
                        g.DrawString(value.ToString(y.LabelStyle.Format), y.LabelStyle.Font, text, plot.Left - 46, py - 6);
                }
                if (!string.IsNullOrEmpty(y.Title))
                {
                    var state = g.Save();
                    g.TranslateTransform(bounds.X + 2, plot.Top + plot.Height / 2 + g.MeasureString(y.Title, y.TitleFont).Width / 2);
                    g.RotateTransform(-90);
                    g.DrawString(y.Title, y.TitleFont, text, 0, 0);
                    g.Restore(state);
                }
            }

            var clip = g.Clip;
            g.SetClip(plot);
            foreach (Series series in Series)
            {
                if (series.Points.Count < 2)
                    continue;
                PointF[] points = series.Points.Select(p => new PointF(area.AxisX.ValueToPixel(p.XValue), y.ValueToPixel(p.YValues[0]))).ToArray();
                using (var pen = new Pen(series.Color) { DashStyle = Dash(series.BorderDashStyle) })
                    g.DrawLines(pen, points);
            }
            g.Clip = clip;
            using (var border = new Pen(area.BorderColor) { DashStyle = Dash(area.BorderDashStyle) })
                g.DrawRectangle(border, plot.X, plot.Y, plot.Width, plot.Height);

            if (Legends.Count > 0)
            {
                Legend legend = Legends[0];
                float top = plot.Top + 4;
                foreach (Series series in Series)
                {
                    SizeF size = g.MeasureString(series.Name, legend.Font);
                    float x = plot.Right - size.Width - 28;
                    using (var pen = new Pen(series.Color, 2))
                        g.DrawLine(pen, x, top + size.Height / 2, x + 18, top + size.Height / 2);
                    using (var text = new SolidBrush(ForeColor))
                        g.DrawString(series.Name, legend.Font, text, x + 22, top);
                    top += size.Height;
                }
            }
        }
    }
}
