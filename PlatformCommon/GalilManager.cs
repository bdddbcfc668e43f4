/*
 * Wraps one connection to the motion controller through gclib. Commands, program upload and
 * download, and the record rate go through the Link property under one command lock, and throw
 * while not connected. GetRecordData stores the latest record bytes under a record lock and marks
 * them new; UpdateDataRecord takes a new record as current and marshals it into DataRecord2103.
 * The per-axis getters read fields from the current record's bytes, so they see a record only once
 * UpdateDataRecord has taken it. When Virtual, UpdateDataRecord reads a record itself on each call
 * while records are started.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using gclib;
using PlatformCommon.Galil;

namespace PlatformCommon
{
    /// <summary>
    /// The link to the motion controller through its vendor library: commands, the controller program, and the data
    /// records (streamed at a set period, or read on each copy when virtual, where nothing pulls the stream).
    /// </summary>
    public class GalilManager
    {
        /// <summary>
        /// Axis blocks begin AxisOffset bytes into the record, AxisSize bytes apart: axis 1's
        /// velocity (offset 20) sits at 44 + 28 + 20 = 92.
        /// </summary>
        private const int AxisOffset = 44, AxisSize = 28;

        /// <summary>
        /// GRecord in GetRecordData is not taken under this lock.
        /// </summary>
        private readonly object mCommandLock = new object();
        private readonly object mRecordLock = new object();
        /// <summary>
        /// Time since the last successful record read, or since StartDataRecord; read by
        /// IsRecordUpdating.
        /// </summary>
        private readonly Stopwatch mRecordWatch = new Stopwatch();
        private gclib.gclib mLink;
        private byte[] mRecordLatest;
        /// <summary>
        /// The record the axis getters read, replaced only by UpdateDataRecord; mRecordLatest is
        /// the last one received.
        /// </summary>
        private byte[] mRecord;
        private bool mRecordNew;
        private double mRecordPeriod_ms;

        public GalilType Type { get; private set; }
        public bool Virtual { get; set; }
        public bool RecordStart { get; private set; }
        public GDataRecord2103 DataRecord2103 { get; private set; }

        public GalilManager(GalilType type)
        {
            Type = type;
        }

        public string GetVersion()
        {
            return new gclib.gclib().GVersion();
        }

        public void Connect(string address)
        {
            // mLink is set only after GOpen succeeds, so a failed open leaves the manager
            // disconnected.
            Disconnect();
            var link = new gclib.gclib();
            link.GOpen(address + " --direct");
            link.GTimeout(1000);
            mLink = link;
        }

        public void Disconnect()
        {
            RecordStart = false;
            var link = mLink;
            // Cleared before closing so later calls through Link throw instead of using a closed
            // link.
            mLink = null;
            link?.GClose();
        }

        /// <summary>
        /// "address, model Rev firmware, serial".
        /// </summary>
        public string GetInfo()
        {
            return Link.GInfo();
        }

        /// <summary>
        /// Lists the controllers the library finds and returns the one picked, or "".
        /// </summary>
        public string Browse()
        {
            using (var form = new Form { Text = "Controllers", Width = 300, Height = 250, StartPosition = FormStartPosition.CenterScreen })
            {
                var list = new ListBox { Dock = DockStyle.Fill };
                list.Items.AddRange(new gclib.gclib().GAddresses());
                var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                form.Controls.Add(list);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                // Returns "" when the dialog closes without OK or with no entry selected.
                return form.ShowDialog() == DialogResult.OK && list.SelectedItem != null ? (string)list.SelectedItem : "";
            }
        }

        public string SendCommand(string command, SendFlags flags)
        {
            // Only PrependSpace changes what is sent here.
            if (flags.HasFlag(SendFlags.PrependSpace))
            {
                command = " " + command;
            }
            lock (mCommandLock)
            {
                return Link.GCommand(command);
            }
        }

        public string UploadProgram()
        {
            lock (mCommandLock)
            {
                return Link.GProgramUpload();
            }
        }

        public void DownloadProgram(string program)
        {
            lock (mCommandLock)
            {
                Link.GProgramDownload(program);
            }
        }

        public void StartDataRecord(double period_ms, bool async)
        {
            lock (mCommandLock)
            {
                Link.GRecordRate(period_ms);
            }
            mRecordPeriod_ms = period_ms;
            // Restarting the watch gives the stream its timeout window before the first record
            // arrives.
            mRecordWatch.Restart();
            RecordStart = true;
        }

        public void StopDataRecord()
        {
            // Cleared before the controller call, so it stays false even if that call throws.
            RecordStart = false;
            lock (mCommandLock)
            {
                Link.GRecordRate(0);
            }
        }

        public void TryStopDataRecord()
        {
            try
            {
                // Errors are swallowed, including the exception Link throws when not connected.
                StopDataRecord();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads one record, the next of the stream (async) or the current one; false when none comes.
        /// </summary>
        public bool GetRecordData(bool async)
        {
            try
            {
                // On any failure the watch is not restarted, so IsRecordUpdating turns false once
                // failures last long enough.
                byte[] record = Link.GRecord(async);
                lock (mRecordLock)
                {
                    mRecordLatest = record;
                    // A record not yet taken is overwritten; UpdateDataRecord only sees the
                    // newest.
                    mRecordNew = true;
                }
                mRecordWatch.Restart();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Makes the latest record the current one; true when it is new.
        /// </summary>
        public bool UpdateDataRecord()
        {
            // In virtual mode nothing else pulls records, so each call reads the current one
            // synchronously.
            if (Virtual && RecordStart)
            {
                GetRecordData(false);
            }
            lock (mRecordLock)
            {
                if (!mRecordNew)
                {
                    return false;
                }
                // Each record is taken once; a call with nothing new returns false and keeps the
                // previous DataRecord2103.
                mRecordNew = false;
                mRecord = mRecordLatest;
            }
            // Pinned so its address stays fixed while the structure is copied out, and freed in
            // finally even if marshalling throws.
            var handle = GCHandle.Alloc(mRecord, GCHandleType.Pinned);
            try
            {
                DataRecord2103 = Marshal.PtrToStructure<GDataRecord2103>(handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
            return true;
        }

        /// <summary>
        /// False once records are stopped or none came for ten periods (half a second at least).
        /// </summary>
        public bool IsRecordUpdating()
        {
            // A 20 ms period allows max(500, 200) = 500 ms without a record; a 100 ms period
            // allows 1000 ms.
            return RecordStart && mRecordWatch.ElapsedMilliseconds < Math.Max(500, 10 * mRecordPeriod_ms);
        }

        public AxisStatus GetAxisStatus(int axis)
        {
            // Read unsigned so bit 15 is tested on the raw word, not a sign-extended value.
            int status = UInt16(axis, 0);
            return new AxisStatus { MotorOff = (status & 0x0001) != 0, Moving = (status & 0x8000) != 0 };
        }

        public AxisSwitches GetAxisSwitches(int axis)
        {
            byte switches = (byte)Field(axis, 2, 1);
            // Single-byte fields come back unsigned.
            return new AxisSwitches { ForwardLimit = switches.GetBit(3), ReverseLimit = switches.GetBit(2) };
        }

        public int GetAxisStopCode(int axis)
        {
            return (int)Field(axis, 3, 1);
        }

        public long GetAxisReferencePosition(int axis, bool reverse)
        {
            // Positions, error and velocity are signed 32-bit fields, negated when reverse is set.
            return Direction(reverse) * Field(axis, 4, 4);
        }

        public long GetAxisEncoderPosition(int axis, bool reverse)
        {
            return Direction(reverse) * Field(axis, 8, 4);
        }

        public long GetAxisError(int axis, bool reverse)
        {
            return Direction(reverse) * Field(axis, 12, 4);
        }

        public long GetAxisVelocity(int axis, bool reverse)
        {
            return Direction(reverse) * Field(axis, 20, 4);
        }

        /// <summary>
        /// Torque output in volts: the record's full scale is +/-9.998 V.
        /// </summary>
        public double GetAxisTorque(int axis)
        {
            // Signed 16-bit: 32767 gives 9.998 V, 16384 about 4.999 V.
            return Field(axis, 24, 2) * 9.998 / 32767.0;
        }

        /// <summary>
        /// Analog input in volts (+/-10 V over 16 bits).
        /// </summary>
        public double GetAxisAnalogIn(int axis)
        {
            // Cast back to short to restore the sign: 0x8000 gives -10 V, 0x4000 gives 5 V.
            return (short)UInt16(axis, 26) * 10.0 / 32768.0;
        }

        private gclib.gclib Link
        {
            get
            {
                // Copied once so a concurrent Disconnect cannot null it between the check and the
                // return.
                var link = mLink;
                if (link == null)
                {
                    throw new InvalidOperationException("Controller not connected");
                }
                return link;
            }
        }

        private static long Direction(bool reverse)
        {
            return reverse ? -1 : 1;
        }

        private int UInt16(int axis, int offset)
        {
            return (int)Field(axis, offset, 2) & 0xFFFF;
        }

        /// <summary>
        /// A signed little-endian field of an axis's block in the current record; 0 before the first record.
        /// </summary>
        private long Field(int axis, int offset, int size)
        {
            // Read once, so a record swapped in mid-call cannot mix two records in one field.
            byte[] record = mRecord;
            int at = AxisOffset + axis * AxisSize + offset;
            // An axis block past the record's end also reads as zeros.
            if (record == null || at + size > record.Length)
            {
                return 0;
            }
            switch (size)
            {
                case 1: return record[at];
                case 2: return BitConverter.ToInt16(record, at);
                default: return BitConverter.ToInt32(record, at);
            }
        }
    }
}
