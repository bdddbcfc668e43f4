/*
 * Reads the game's telemetry from a named shared memory block and converts it into the platform's
 * TelemetryInfo, with a WinForms form that shows the raw struct fields. StartUp opens the map.
 * Poll calls PollData to fill mNewInfo, then replaces mInfo with a new TelemetryInfo built from
 * it. ShutDown disposes the view. While the game process is not found, PollData searches for it at
 * most once per second and marks the boat off track. Form1.Init must run before Update, because
 * Update looks up the rows that Init creates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;
using System.Linq;
using PlatformCommon;
using PlatformCommon.ProcessMemory;
using System.Collections.Concurrent;
using System.IO.MemoryMappedFiles;

namespace Speedboats
{
    public class Form1 : Form
    {
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.ComponentModel.IContainer components = null;

        public Form1()
        {
            InitializeComponent();

            Utilities.EnableDoubleBuffer(listView1);
        }

        public void Init()
        {
            // Invoke runs the list changes on the form's UI thread and blocks until they finish,
            // so the form's handle must already exist.
            Invoke(new MethodInvoker(() =>
            {
                listView1.BeginUpdate();
                // Reflection does not guarantee any field order, so sorting by MetadataToken gives
                // declaration order. One row is made per public field of RTBoatInfo.
                var fields = typeof(RTBoatInfo).GetFields().OrderBy(field => field.MetadataToken).ToArray();
                listView1.Items.Clear();

                foreach (var field in fields)
                {
                    // The field name is used as the item key so that Update can find the row with
                    // Items.Find.
                    var item = listView1.Items.Add(field.Name, field.Name, 0);
                    item.SubItems.Add(string.Empty);
                }

                listView1.EndUpdate();
            }));
        }

        public void Update(RTBoatInfo info)
        {
            Invoke(new MethodInvoker(() =>
            {
                listView1.BeginUpdate();

                var fields = info.GetType().GetFields().OrderBy(field => field.MetadataToken).ToArray();

                foreach (var field in fields)
                {
                    var val = field.GetValue(info);

                    // Init must have added a row for every field; otherwise item is null here.
                    var item = listView1.Items.Find(field.Name, true).FirstOrDefault();
                    item.SubItems[1].Text = val.ToString();

                }

                listView1.EndUpdate();
            }));
        }

        Stopwatch mLimit = Stopwatch.StartNew();

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.listView1.Location = new System.Drawing.Point(12, 12);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(588, 441);
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Width = 140;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Width = 400;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(612, 465);
            this.Controls.Add(this.listView1);
            this.DoubleBuffered = true;
            this.Name = "Form1";
            this.Text = "Form1";
            this.ResumeLayout(false);
        }
    }
}

namespace Speedboats
{
    /// <summary>
    /// Holds two TelemetryInfo objects. PollData writes game values into mNewInfo, and Poll then
    /// publishes a new object built from it as Info.
    /// </summary>
    public class Telemetry
    {
        private PlatformCommon.Interface.IModule mModule;

        private bool isInitialized;
        public bool IsInitialized { get { return isInitialized; } }

        private PlatformCommon.TelemetryInfo mInfo;
        private PlatformCommon.TelemetryInfo mNewInfo;
        public PlatformCommon.TelemetryInfo Info { get { return mInfo; } }
        public PlatformCommon.TelemetryInfo NewInfo { get { return mNewInfo; } }

        private long mScanPointer;
        private bool mScanSuccess;

        /// <summary>
        /// Limits the process search to at most once per second while the game is not running.
        /// </summary>
        private Stopwatch mFindWatch = Stopwatch.StartNew();
        private Stopwatch mWatch;
        private Stopwatch mIntervalWatch = Stopwatch.StartNew();
        /// <summary>
        /// PacketTime is the number of milliseconds since this Telemetry was created.
        /// </summary>
        private Stopwatch mPacketWatch = Stopwatch.StartNew();
        private Stopwatch mAfter = Stopwatch.StartNew();

        private List<TelemetryInfo> mLastInfos = new List<TelemetryInfo>();
        public Options Options;

        public Telemetry(PlatformCommon.Interface.IModule module, string key)
        {
            mModule = module;
            isInitialized = false;

            mInfo = new TelemetryInfo(key);
            mNewInfo = new TelemetryInfo(key);

            mWatch = new Stopwatch();
            mWatch.Start();
        }


        RTBoatInfo mBoatInfo = new RTBoatInfo();

        private MemoryMappedFile mFileMap;
        private MemoryMappedViewAccessor mFileMapView;

        public void StartUp()
        {
            try
            {
                // OpenExisting throws if the game has not created the map. The catch leaves
                // isInitialized false and mFileMapView null, so PollData then skips reading.
                mFileMap = MemoryMappedFile.OpenExisting("DIDIMapView");
                mFileMapView = mFileMap.CreateViewAccessor();

                isInitialized = true;
                isInitialized = true;
            }
            catch (Exception)
            {
                isInitialized = false;
            }
        }
        public void PollData()
        {
            if (ProcessMemory.IsRunning)
            {
                try
                {
                    if (mFileMapView != null)
                    {
                        // The byte count comes from the marshalled size of RTBoatInfo, and the
                        // read always starts at offset 0 of the view.
                        int size = Marshal.SizeOf(mBoatInfo);
                        byte[] bytes = new byte[size];

                        mFileMapView.ReadArray(0, bytes, 0, bytes.Length);

                        // The bytes are copied into an unmanaged buffer because PtrToStructure
                        // reads from a pointer. The buffer is freed once the struct is built.
                        IntPtr ptr = Marshal.AllocHGlobal(bytes.Length);
                        Marshal.Copy(bytes, 0, ptr, bytes.Length);

                        mBoatInfo = (RTBoatInfo)Marshal.PtrToStructure(ptr, typeof(RTBoatInfo));

                        Marshal.FreeHGlobal(ptr);

                        Console.WriteLine(bytes[0]);

                        // Each matrix row is dotted with Acceleration to give components along the
                        // boat's axes: row 1 is lateral, row 2 vertical and row 3 longitudinal.
                        // With an identity matrix and Acceleration (0, 9.8, 0), vertacc is 9.8 and
                        // the others are 0.
                        var latacc = mBoatInfo.Matrix.m11 * mBoatInfo.Acceleration.X +
             mBoatInfo.Matrix.m12 * mBoatInfo.Acceleration.Y +
             mBoatInfo.Matrix.m13 * mBoatInfo.Acceleration.Z;
                        var vertacc = mBoatInfo.Matrix.m21 * mBoatInfo.Acceleration.X +
                                      mBoatInfo.Matrix.m22 * mBoatInfo.Acceleration.Y +
                                      mBoatInfo.Matrix.m23 * mBoatInfo.Acceleration.Z;
                        var longacc = mBoatInfo.Matrix.m31 * mBoatInfo.Acceleration.X +
                                      mBoatInfo.Matrix.m32 * mBoatInfo.Acceleration.Y +
                                      mBoatInfo.Matrix.m33 * mBoatInfo.Acceleration.Z;

                        // Converts to units of g: a vertacc of 9.8 becomes Vertical 1.0.
                        double accscale = 1.0 / 9.8;

                        mNewInfo.Lateral = -latacc * accscale;
                        mNewInfo.Longitudinal = longacc * accscale;
                        mNewInfo.Vertical = vertacc * accscale;

                        // Pitch and Roll arrive in degrees and are converted to radians. Roll and
                        // lateral acceleration are negated to flip their sign convention.
                        mNewInfo.Pitch = TelemetryUtilities.DegToRad(mBoatInfo.Pitch);
                        mNewInfo.Roll = -TelemetryUtilities.DegToRad(mBoatInfo.Roll);
                        // Yaw comes from the first matrix row. For example, m11=0 and m13=1 give
                        // -Atan2(0,1)=0, while m11=1 and m13=0 give -π/2.
                        mNewInfo.Yaw = -Math.Atan2(mBoatInfo.Matrix.m11, mBoatInfo.Matrix.m13);

                        mNewInfo.VelocityY = mBoatInfo.Speed;

                        // The axes are remapped: game Y becomes negated SpinZ, and game Z becomes
                        // SpinY.
                        mNewInfo.SpinX = mBoatInfo.AngularVelocity.X;
                        mNewInfo.SpinZ = -mBoatInfo.AngularVelocity.Y;
                        mNewInfo.SpinY = mBoatInfo.AngularVelocity.Z;

                        mNewInfo.Speed = mBoatInfo.Speed;
                        mNewInfo.RPM = mBoatInfo.RPM;

                        // IsPlaying is truncated to a byte to serve as the on-track flag.
                        mNewInfo.IsOnTrack = (byte)mBoatInfo.IsPlaying;
                        mNewInfo.PacketTime = mPacketWatch.ElapsedMilliseconds;
                    }

                }

                catch (Exception)
                {
                    // Any read or conversion failure marks the boat off track, while the other
                    // fields keep their last written values.
                    mNewInfo.IsOnTrack = 0;
                }
            }
            else
            {
                if (mFindWatch.Elapsed.TotalSeconds > 1.0f)
                {
                    ProcessMemory.Find(mModule.ProcessName);
                    mFindWatch.Restart();
                }

                mNewInfo.IsOnTrack = 0;
                mScanSuccess = false;
            }
        }

        public void Poll()
        {
            PollData();
            // Info is replaced on every poll by a new object, so readers of Info get a different
            // object from the one PollData writes into.
            mInfo = new TelemetryInfo(mNewInfo);
        }

        public void ShutDown()
        {
            // The null-conditional calls let ShutDown run even when StartUp failed or ShutDown was
            // already called.
            mFileMapView?.Dispose();
            mFileMap?.Dispose();
            mFileMap = null;
            mFileMapView = null;
            isInitialized = false;
            mScanSuccess = false;
        }
    }
}
