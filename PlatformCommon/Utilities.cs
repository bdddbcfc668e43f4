using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace PlatformCommon
{
    /// <summary>
    /// Helpers shared by the host, the platforms and the modules' windows.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Background colour of a tab page drawn with visual styles.
        /// </summary>
        public static Color TabPageColor { get { return Application.RenderWithVisualStyles ? SystemColors.Window : SystemColors.Control; } }

        /// <summary>
        /// value mapped linearly from inMin..inMax onto outMin..outMax.
        /// </summary>
        public static double Map(double value, double inMin, double inMax, double outMin, double outMax)
        {
            return (value - inMin) * (outMax - outMin) / (inMax - inMin) + outMin;
        }

        /// <summary>
        /// "hh:mm:ss", with days in front and milliseconds behind when asked for.
        /// </summary>
        public static string TimeSpanToString(TimeSpan time, bool showDays, bool showMilliseconds)
        {
            string text = showDays ? time.ToString(@"d\.hh\:mm\:ss") : string.Format("{0:00}:{1:mm\\:ss}", Math.Floor(Math.Abs(time.TotalHours)), time);
            if (showMilliseconds)
                text += time.ToString(@"\.fff");
            return (time < TimeSpan.Zero ? "-" : "") + text;
        }

        /// <summary>
        /// Runs the action on the control's UI thread and waits for it.
        /// </summary>
        public static void ThreadSafe(Control control, MethodInvoker action)
        {
            if (control.InvokeRequired)
                control.Invoke(action);
            else
                action();
        }

        public static void EnableDoubleBuffer(Control control)
        {
            typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(control, true, null);
        }

        /// <summary>
        /// Gives the child controls the system's UI font in place of the designer's, double buffering and system-drawn buttons.
        /// </summary>
        public static void FixChildControls(Control parent, bool font, bool doubleBuffer, bool recursive, bool systemButtons = false)
        {
            foreach (Control control in parent.Controls)
            {
                if (font)
                    control.Font = new Font(SystemFonts.MessageBoxFont.FontFamily, control.Font.Size, control.Font.Style);
                if (doubleBuffer)
                    EnableDoubleBuffer(control);
                if (systemButtons && control is ButtonBase button)
                    button.FlatStyle = FlatStyle.System;
                if (recursive)
                    FixChildControls(control, font, doubleBuffer, recursive, systemButtons);
            }
        }

        /// <summary>
        /// Sets the system's UI font on every text element of the chart, the title included.
        /// </summary>
        public static void FixChartFont(Chart chart)
        {
            FontFamily family = SystemFonts.MessageBoxFont.FontFamily;
            foreach (Title title in chart.Titles)
                title.Font = new Font(family, title.Font.Size, title.Font.Style);
            foreach (Legend legend in chart.Legends)
                legend.Font = new Font(family, legend.Font.Size, legend.Font.Style);
            foreach (ChartArea area in chart.ChartAreas)
            {
                foreach (Axis axis in area.Axes)
                {
                    axis.TitleFont = new Font(family, axis.TitleFont.Size, axis.TitleFont.Style);
                    axis.LabelStyle.Font = new Font(family, axis.LabelStyle.Font.Size, axis.LabelStyle.Font.Style);
                }
            }
        }

        /// <summary>
        /// Folder of the saved logs of one platform.
        /// </summary>
        public static string GetLogFolderPath(string name)
        {
            return Path.Combine(SettingsManager.Root, "Logs", name);
        }

        /// <summary>
        /// Writes the text as an entry of the zip file, creating the file or replacing an entry of the same name.
        /// </summary>
        public static void ZipCreateEntry(string zipPath, string entryName, string content)
        {
            using (var archive = new ZipArchive(new FileStream(zipPath, FileMode.OpenOrCreate), ZipArchiveMode.Update))
            {
                archive.GetEntry(entryName)?.Delete();
                using (var writer = new StreamWriter(archive.CreateEntry(entryName).Open(), Encoding.UTF8))
                    writer.Write(content);
            }
        }

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte key, byte scan, uint flags, UIntPtr extraInfo);

        /// <summary>
        /// Changes the system volume as the keyboard's volume keys do (Keys.VolumeUp, VolumeDown or VolumeMute).
        /// </summary>
        public static void SystemVolume(Keys key)
        {
            keybd_event((byte)key, 0, 0, UIntPtr.Zero);
            keybd_event((byte)key, 0, 2, UIntPtr.Zero);
        }

        /// <summary>
        /// Shuts the computer down, or restarts it, through the system's shutdown command.
        /// </summary>
        public static void SystemShutdown(bool restart)
        {
            Process.Start(new ProcessStartInfo("shutdown.exe", restart ? "/r /t 0" : "/s /t 0") { UseShellExecute = false, CreateNoWindow = true });
        }
    }
}
