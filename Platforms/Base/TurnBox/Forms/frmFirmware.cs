/*
 * Lets the user pick a .bin file and sends it to the device on a worker thread, reporting the
 * result in dialogs. buttonUpdate_Click checks that no update is running, that the file exists,
 * that the device is connected and that the user confirms, then starts UpdateFirmware.
 * UpdateFirmware sends the file's CRC, opens the firmware on the device, waits for START, writes
 * the file in counted chunks, closes it, waits for the reply, then restarts the device.
 * mDevice.FirmwareUpdating is the shared flag that blocks Browse and Update and makes closing the
 * form ask whether to abort. Worker code changes controls only through Utilities.ThreadSafe.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using PlatformCommon;
using PlatformCommon.Controls;
using Crc32 = Force.Crc32.Crc32Algorithm;

namespace Platforms.Base.TurnBox.Forms
{
    public partial class frmFirmware : Form
    {

        private PlatformCommon.Interface.IPlatform mPlatform;
        private DeviceManager mDevice;

        private string mFilePath = "";

        private Stopwatch mTimeoutWatch = new Stopwatch();
        private bool mTimeout = false;
        private bool mFWCancel = false;
        private Thread mUpdateThread;

        public frmFirmware(PlatformCommon.Interface.IPlatform platform)
        {
            mPlatform = platform;
            // The cast throws if the platform's "Device" object is some other type, so the form
            // cannot be built without a DeviceManager.
            mDevice = (DeviceManager)mPlatform.GetObject("Device");
            InitializeComponent();
            Utilities.FixChildControls(this, true, true, true);
        }

        private void buttonUpdate_Click(object sender, EventArgs e)
        {
            // The flag lives on the device object, not on this form, so an update started
            // elsewhere on the same device also blocks this one.
            if (mDevice.FirmwareUpdating)
            {
                BetterDialog.ShowDialog("Error", "Update in progress", "A firmware update is already in progress.", "", "OK", ResourceCommon.StatusAnnotations_Information_32xLG_color);
                return;
            }

            // The worker reads mFilePath, fixed here on the UI thread, so editing the text box
            // later has no effect on a running update.
            mFilePath = textFileName.Text;

            if (!File.Exists(mFilePath))
            {
                BetterDialog.ShowDialog("Error", "File not found", "The file cannot be found.", "", "OK", ResourceCommon.StatusAnnotations_Critical_32xLG_color);
                return;
            }

            if (!mDevice.IsConnected)
            {
                BetterDialog.ShowDialog("Error", "Disconnected", "Device disconnected.", "", "OK", ResourceCommon.StatusAnnotations_Critical_32xLG_color);
                return;
            }

            // The update starts only when the dialog returns OK; any other result leaves the form
            // idle.
            if (BetterDialog.ShowDialog("Update Firmware", "Continue with update?", "Please do not power off device or computer while firmware update is in progress.", "Yes", "No", ResourceCommon.StatusAnnotations_Help_and_inconclusive_32xLG_color) == DialogResult.OK)
            {
                // A Thread can be started only once, so each update runs on a new one; a window left
                // open after a timeout or an error can run the update again.
                mUpdateThread = new Thread(UpdateFirmware);
                mUpdateThread.Start();
            }
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            if (mDevice.FirmwareUpdating)
            {
                MessageBox.Show("Firmware is updating.", "Firmware Update", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            openFileDialog1.FileName = "";
            openFileDialog1.Filter = "BIN File (*.bin)| *.bin";
            openFileDialog1.InitialDirectory = Application.StartupPath;

            DialogResult result = openFileDialog1.ShowDialog();

            if (result == DialogResult.OK)
            {
                textFileName.Text = openFileDialog1.FileName;
            }
        }

        private void openFileDialog1_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void WorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Runs on mUpdateThread. Every path that gets past the open-firmware step sends
        /// CONFIG_RESTART, including the catch, which also handles the abort raised from
        /// frmFirmware_FormClosing.
        /// </summary>
        public void UpdateFirmware()
        {
            try
            {
                mDevice.FirmwareUpdating = true;
                Utilities.ThreadSafe(this, delegate ()
                {
                    UseWaitCursor = true;
                });

                Crc32 crc = new Crc32();
                using (FileStream fs = File.Open(mFilePath, FileMode.Open, FileAccess.Read))
                {
                    mFWCancel = false;

                    // ComputeHash reads the stream to its end, and the hash bytes are reversed
                    // before they are sent. The write loop seeks to each offset itself, so the
                    // stream position left by hashing does not matter.
                    byte[] hash = crc.ComputeHash(fs).Reverse().ToArray();
                    mDevice.SetConfig(ConfigType.CONFIG_SETCRC, hash);
                    mDevice.SetConfig(ConfigType.CONFIG_OPENFIRMWARE, new byte[] { 0 });
                    mTimeoutWatch.Restart();
                    mTimeout = false;
                    // Waits up to 10 s, checking every 10 ms, for the device state to report START
                    // before any data is sent.
                    while (mDevice.State.Message != CommandResponse.START)
                    {
                        if (mFWCancel) return;
                        if (mTimeoutWatch.ElapsedMilliseconds > 10000)
                        {
                            mTimeout = true;
                            break;
                        }
                        Thread.Sleep(10);
                    }
                    // On this timeout the form stays open with the flag cleared, so the user can
                    // try again.
                    if (mTimeout)
                    {
                        Utilities.ThreadSafe(this, delegate ()
                        {
                            UseWaitCursor = false;
                            BetterDialog.ShowDialog("Error", "Operation timed out", "Timed out while waiting for file to open for writing.\n\nDevice will now Reset.", "", "OK", ResourceCommon.StatusAnnotations_Critical_32xLG_color);
                        });
                        mDevice.SetConfig(ConfigType.CONFIG_RESTART, new byte[] { 0 });
                        mDevice.FirmwareUpdating = false;
                        return;
                    }

                    // Devices with Version 5 or later take 60 data bytes per write, and older ones
                    // take 8.
                    byte size = 8;
                    if (mDevice.State.Version >= 5)
                    {
                        size = 60;
                    }
                    // Byte 0 holds the number of valid data bytes that follow. On the last,
                    // shorter chunk, bytes past that count still hold data from the chunk before.
                    byte[] fwBuf = new byte[size + 1];
                    for (int i = 0; i < fs.Length; i += size)
                    {
                        if (mFWCancel) break;
                        // For example, a 130-byte file with size 60 is written at offsets 0, 60
                        // and 120, and the last chunk gets count 130 − 120 = 10.
                        if (i + size > fs.Length)
                        {
                            fwBuf[0] = (byte)(fs.Length - i);
                        }
                        else
                        {
                            fwBuf[0] = size;
                        }

                        fs.Seek(i, SeekOrigin.Begin);
                        fs.Read(fwBuf, 1, fwBuf[0]);
                        mDevice.SetConfig(ConfigType.CONFIG_WRITEFIRMWARE, fwBuf);
                        Utilities.ThreadSafe(this, delegate ()
                        {
                            // With 130 bytes, i = 120 gives (int)(100.0 / 130 * 120) = 92. The
                            // loop never reaches 100, which is why it is set afterwards.
                            progressBar.Value = (int)(100.0 / fs.Length * i);
                        });
                    }

                    Utilities.ThreadSafe(this, delegate ()
                    {
                        progressBar.Value = 100;
                    });

                    // After closing, this loop calls mDevice.Poll to refresh the state and waits
                    // up to 10 s for the message to leave START. The branches below then read that
                    // final message.
                    mDevice.SetConfig(ConfigType.CONFIG_CLOSEFIRMWARE, new byte[] { 0 });
                    mTimeoutWatch.Restart();
                    mTimeout = false;
                    while (mDevice.State.Message == CommandResponse.START)
                    {
                        if (mFWCancel) break;
                        if (mTimeoutWatch.ElapsedMilliseconds > 10000)
                        {
                            mTimeout = true;
                            break;
                        }
                        mDevice.Poll(false, true);
                        Thread.Sleep(10);
                    }
                    mTimeoutWatch.Stop();

                    if (mTimeout == true)
                    {
                        Utilities.ThreadSafe(this, delegate ()
                        {
                            BetterDialog.ShowDialog("Error", "Operation timed out", "Timed out waiting for confirmation.\n\nDevice will now Reset.", "", "OK", ResourceCommon.StatusAnnotations_Critical_32xLG_color);
                        });
                        mDevice.SetConfig(ConfigType.CONFIG_RESTART, new byte[] { 0 });
                    }
                    else if (mDevice.State.Message == CommandResponse.FAILED)
                    {
                        Utilities.ThreadSafe(this, delegate ()
                        {
                            BetterDialog.ShowDialog("Error", "Firmware update failed", "Device will now Reset.", "", "OK", ResourceCommon.StatusAnnotations_Critical_32xLG_color);
                        });
                        mDevice.SetConfig(ConfigType.CONFIG_RESTART, new byte[] { 0 });
                    }
                    else if (mDevice.State.Message == CommandResponse.DONE)
                    {
                        Utilities.ThreadSafe(this, delegate ()
                        {
                            BetterDialog.ShowDialog("Success", "Firmware update successful", "Device will now Reset.", "", "OK", ResourceCommon.StatusAnnotations_Complete_and_ok_32xLG_color);
                        });
                        mDevice.SetConfig(ConfigType.CONFIG_RESTART, new byte[] { 0 });
                    }
                    else
                    {
                        Utilities.ThreadSafe(this, delegate ()
                        {
                            BetterDialog.ShowDialog("Error", "Unknown response", "Device will now Reset.", "", "OK", ResourceCommon.StatusAnnotations_Critical_32xLG_color);
                        });
                        mDevice.SetConfig(ConfigType.CONFIG_RESTART, new byte[] { 0 });
                    }
                    // The flag is cleared before Close, so frmFirmware_FormClosing sees no update
                    // running and closes without asking to abort, even though this thread is still
                    // alive.
                    mDevice.FirmwareUpdating = false;
                    Utilities.ThreadSafe(this, delegate ()
                    {
                        progressBar.Value = 0;
                    });
                    Utilities.ThreadSafe(this, delegate ()
                    {
                        UseWaitCursor = false;
                    });
                    Utilities.ThreadSafe(this, delegate ()
                    {
                        Close();
                    });
                }
            }
            catch (Exception ex)
            {
                mDevice.FirmwareUpdating = false;

                // Showing the error or restarting the device can itself throw, for example once the
                // form or the device is gone. That is swallowed so the thread ends without an
                // unhandled exception. The restart comes first, so an update aborted by closing the
                // form restarts the device even where the closed form shows no error.
                try
                {
                    mDevice.SetConfig(ConfigType.CONFIG_RESTART, new byte[] { 0 });
                    Utilities.ThreadSafe(this, delegate ()
                    {
                        UseWaitCursor = false;
                        BetterDialog.ShowDialog("Error", "Firmware update error", ex.Message, "", "OK", ResourceCommon.StatusAnnotations_Critical_32xLG_color);
                    });
                }
                catch (Exception) { }

            }
        }

        private void backgroundWorker1_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            UpdateFirmware();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void frmFirmware_Load(object sender, EventArgs e)
        {
            // When the device is disconnected or reports version 0, the designer text "Unknown"
            // stays.
            if (mDevice.IsConnected && mDevice.State.Version > 0)
            {
                labelVersion.Text = "Current Version\nv" + mDevice.State.Version;
            }
        }

        private void frmFirmware_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Choosing Yes aborts this form's worker thread, whose catch restarts the device, and
            // clears the flag. Any other answer cancels the close.
            if (mDevice.FirmwareUpdating && mUpdateThread?.IsAlive == true)
            {
                if (BetterDialog.ShowDialog("Abort", "Abort firmware update?", "", "Yes", "No", ResourceCommon.StatusAnnotations_Help_and_inconclusive_32xLG_color) == DialogResult.OK)
                {
                    mUpdateThread.Abort();
                    mDevice.FirmwareUpdating = false;
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        private void timerGUI_Tick(object sender, EventArgs e)
        {

        }
    }
}
