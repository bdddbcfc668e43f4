/*
 * Keeps playback of a loaded telemetry recording in step with a GoPro player. UpdateGoPro reads
 * the player's position as milliseconds text and its state as an integer. When the position
 * changes, it seeks playback to that time plus the user's sync offset. It then plays, pauses or
 * stops playback to match the state and updates the labels on the control's thread. Opening an
 * .fcr file enables the other controls, a timer moves the track bar with playback, and a button
 * shows the frame editor.
 */
using System;
using System.Windows.Forms;
using PlatformCommon;

namespace GoPro
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class Options : System.Windows.Forms.UserControl
    {
        Editor frmEditor;

        public Options()
        {
            InitializeComponent();
        }

        public void UpdateDummy(int dummy)
        {
            Invoke(new MethodInvoker(delegate
            {
                labelGoProPosition.Text = "GoProPosition: " + dummy;
            }
            ));
        }

        /// <summary>
        /// The parsed state integer is cast straight to this enum, so 0, 1 and 2 mean Stopped,
        /// Playing and Paused. Any other value matches no case and leaves playback unchanged.
        /// </summary>
        enum GoProState { Stopped, Playing, Paused }
        Telemetry.GoProData mGoProData = new Telemetry.GoProData();
        TimeSpan mSyncOffset = TimeSpan.Zero;
        TimeSpan mGoProTime = TimeSpan.Zero;
        TimeSpan mGoProTimeLast = TimeSpan.Zero;

        public void UpdateGoPro(Telemetry.GoProData goProData)
        {
            // update GoPro data
            mGoProData = goProData;

            // update time
            mGoProTime = TimeSpan.FromMilliseconds(Double.Parse(mGoProData.position));
            // send time to telemetry playback
            if (mGoProTime != mGoProTimeLast) // only update telemetry playback if time changes (no need to update when stopped or paused)
            {
                // For example, a player position of 10000 ms with a 2 s offset seeks playback to
                // 12 s.
                PlatformCommon.TelemetryPlaybackManager.CurrentTime = mGoProTime + mSyncOffset;
                mGoProTimeLast = mGoProTime;
            }

            // handle state change
            switch ((GoProState)int.Parse(mGoProData.state))
            {
                case GoProState.Playing:
                    // Each branch checks the current playback state first, so a state that repeats
                    // on later calls triggers nothing.
                    if (!PlatformCommon.TelemetryPlaybackManager.IsPlaying)
                        PlatformCommon.TelemetryPlaybackManager.Play();
                    break;
                case GoProState.Stopped:
                    if (PlatformCommon.TelemetryPlaybackManager.IsPlaying || PlatformCommon.TelemetryPlaybackManager.IsPaused)
                        PlatformCommon.TelemetryPlaybackManager.Stop();
                    break;
                case GoProState.Paused:
                    if (PlatformCommon.TelemetryPlaybackManager.IsPlaying)
                        PlatformCommon.TelemetryPlaybackManager.Pause();
                    break;
            }


            // update GUI
            Invoke(new MethodInvoker(delegate
            {
                // An undefined state number is shown as the number itself.
                label5.Text = "GoProStatus: " + (GoProState)int.Parse(mGoProData.state);
                labelGoProPosition.Text = "GoProPosition: " + Utilities.TimeSpanToString(TimeSpan.FromMilliseconds(Double.Parse(mGoProData.position)), false, false);
            }
            ));
        }

        private void trackBar1_ValueChanged(System.Object sender, System.EventArgs e)
        {
        }


        // This event is raised when the Scroll event occurs. 
        private void trackBar1_Scroll(System.Object sender, System.EventArgs e)
        {
        }

        private void button1_Click(System.Object sender, System.EventArgs e)
        {
        }

        private void button2_Click(System.Object sender, System.EventArgs e)
        {
        }

        private void Config_Load(System.Object sender, System.EventArgs e)
        {
        }

        private void checkBox5_CheckedChanged(System.Object sender, System.EventArgs e)
        {

        }

        private void buttonOpen_Click(System.Object sender, System.EventArgs e)
        {
            System.Windows.Forms.OpenFileDialog f = new System.Windows.Forms.OpenFileDialog();
            f.Title = "Select file...";
            f.Filter = "*.fcr (*.fcr)|*.fcr";
            f.FilterIndex = 1;
            f.RestoreDirectory = true;

            if (f.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The controls are enabled only when the file loads.
                if (PlatformCommon.TelemetryPlaybackManager.Load(f.FileName))
                {
                    label3.Text = f.FileName;
                    trackBar1.Enabled = true;
                    button1.Enabled = true;
                    numericUpDown1.Enabled = true;
                }
            }
        }

        bool canUpdate = false;
        bool wasPlaying = false;
        private void timerGUI_Tick(object sender, EventArgs e)
        {
            if ((PlatformCommon.TelemetryPlaybackManager.IsLoaded) && (PlatformCommon.TelemetryPlaybackManager.TotalFrames > 0) && !canUpdate)
            {
                labelTime.Text = Utilities.TimeSpanToString(PlatformCommon.TelemetryPlaybackManager.CurrentTime, false, false) + "/ " + Utilities.TimeSpanToString(PlatformCommon.TelemetryPlaybackManager.TotalTime, false, false);
                // Maps the current frame onto the track bar range and clamps the result. With
                // Maximum 1000 and 500 frames, frame 250 gives (1000 / 500) × 250 = 500. The
                // TotalFrames check above rules out dividing by zero.
                trackBar1.Value = Math.Max(trackBar1.Minimum, Math.Min(trackBar1.Maximum, (int)(((double)trackBar1.Maximum / PlatformCommon.TelemetryPlaybackManager.TotalFrames) * PlatformCommon.TelemetryPlaybackManager.CurrentFrame)));
            }
        }

        private void trackBar1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
        }

        private void trackBar1_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
        }

        private void numericUpDown1_ValueChanged(object sender, System.EventArgs e)
        {
            // Takes effect the next time UpdateGoPro sees a new position. A value of -1.5 seeks
            // playback 1.5 s earlier than the player.
            mSyncOffset = TimeSpan.FromSeconds((double)numericUpDown1.Value);
        }

        private void button1_Click_1(object sender, EventArgs e)
        {
            // An open editor is shown again. Once it has been closed and disposed, a new one is
            // created, and that new editor reads the current frames when it is first shown.
            if (frmEditor != null && !frmEditor.IsDisposed)
                frmEditor.Show();
            else
            {
                frmEditor = new Editor();
                frmEditor.Show();
            }
        }
    }
}
