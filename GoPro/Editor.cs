/*
 * Shows the frames of the recording loaded in TelemetryPlaybackManager as a virtual list. The
 * array is captured when the form is first shown, and rows are built only as the list asks for
 * them. Double-clicking a row seeks playback to that frame's Time, read as milliseconds.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using PlatformCommon;
using PlatformCommon.Telemetry;

namespace GoPro
{
    /// <summary>
    /// Lists the frames of the loaded recording; double-clicking a frame moves playback to its time.
    /// </summary>
    public class Editor : Form
    {
        /// <summary>
        /// Time followed by fifteen values, in the same order as the values array built in
        /// listFrames_RetrieveVirtualItem. The two must stay aligned.
        /// </summary>
        private static readonly string[] Columns = { "Time", "PosX", "PosY", "PosZ", "RotX", "RotY", "RotZ", "AccX", "AccY", "AccZ", "SpdX", "SpdY", "SpdZ", "SpnX", "SpnY", "SpnZ" };
        private readonly ListView listFrames;
        private LegacyTelemetryInfo[] mFrames;

        public Editor()
        {
            Text = "Editor";
            ClientSize = new System.Drawing.Size(900, 400);
            listFrames = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true, VirtualMode = true };
            foreach (string column in Columns)
                listFrames.Columns.Add(column, 54);
            listFrames.RetrieveVirtualItem += listFrames_RetrieveVirtualItem;
            listFrames.DoubleClick += listFrames_DoubleClick;
            Controls.Add(listFrames);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // mFrames is set before VirtualListSize, so no row is requested before the array
            // exists.
            mFrames = TelemetryPlaybackManager.Frames;
            listFrames.VirtualListSize = mFrames.Length;
        }

        private void listFrames_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            LegacyTelemetryInfo f = mFrames[e.ItemIndex];
            float[] values = { f.PosX, f.PosY, f.PosZ, f.RotX, f.RotY, f.RotZ, f.AccX, f.AccY, f.AccZ, f.SpdX, f.SpdY, f.SpdZ, f.SpnX, f.SpnY, f.SpnZ };
            // Time is shown unformatted and every other value to three decimals, so 1.5 shows as
            // "1.500".
            e.Item = new ListViewItem(new[] { f.Time.ToString() }.Concat(values.Select(v => v.ToString("0.000"))).ToArray());
        }

        private void listFrames_DoubleClick(object sender, EventArgs e)
        {
            // Only the first selected row is used.
            if (listFrames.SelectedIndices.Count > 0)
                TelemetryPlaybackManager.CurrentTime = TimeSpan.FromMilliseconds(mFrames[listFrames.SelectedIndices[0]].Time);
        }
    }
}
