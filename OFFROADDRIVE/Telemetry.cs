/*
 * Reads a running game's memory to fill a TelemetryInfo with orientation, position, velocity and
 * acceleration. Module connects this to the host: it names the process and forwards Init, Poll and
 * Close to one Telemetry instance. Each Poll does one of three things: it looks for the process,
 * scans once for a byte pattern to get a root pointer, or follows a pointer chain from that root
 * to a car record and converts it. The previous session time and velocity are kept between polls,
 * to tell whether the game clock is moving and to derive acceleration.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Windows.Media.Media3D;
using PlatformCommon;
using PlatformCommon.ProcessMemory;

namespace OFFROADDRIVE
{
    public class Telemetry
    {
        private PlatformCommon.Interface.IModule mModule;
        private bool isInitialized;
        private TelemetryInfo mInfo;

        /// <summary>
        /// Root pointer read next to the pattern match. It counts only while mScanSuccess is true,
        /// which is cleared when the process goes away or on ShutDown.
        /// </summary>
        private long mScanPointer;
        private bool mScanSuccess;
        /// <summary>
        /// Base address at the end of the pointer chain, where zero means no car. It keeps its
        /// value between the five-second refreshes.
        /// </summary>
        private long mResult;
        /// <summary>
        /// Velocity from the last poll that read the car record, used as the start point for the
        /// finite-difference acceleration. It starts at zero, so the first sample is measured from
        /// rest.
        /// </summary>
        private Vector3D mLastVelocity;
        private Stopwatch mWatch; 

        private RTCarInfo mCarInfo;

        private MemoryMappedFile mFileMap;
        private MemoryMappedViewAccessor mFileMapView;

        /// <summary>
        /// Session time from the previous poll; an equal new value means the game clock has not
        /// advanced.
        /// </summary>
        private double sessionTimeLast;

        private Stopwatch mFindWatch = Stopwatch.StartNew();
        /// <summary>
        /// Started at construction, so the first chain walk waits until five seconds after the
        /// object was created; until then mResult is zero and the poll reports off track.
        /// </summary>
        private Stopwatch mResultWatch = Stopwatch.StartNew();
        /// <summary>
        /// Measures how long the session time has stayed unchanged.
        /// </summary>
        private Stopwatch mSessionWatch = Stopwatch.StartNew();

        public bool IsInitialized { get { return isInitialized; } }
        public TelemetryInfo Info { get { return mInfo; } }
        public TelemetryInfo NewInfo { get { return mInfo; } }

        public Telemetry(PlatformCommon.Interface.IModule module, string key)
        {
            mModule = module;
            isInitialized = false;
            // Created once; Info and NewInfo both return this same instance, so callers see its
            // fields change in place.
            mInfo = new TelemetryInfo(key);

            mWatch = new Stopwatch();
            mWatch.Start();
        }

        public void StartUp()
        {
            try
            {
                // Only sets the flag; no memory is touched until Poll.
                isInitialized = true;
            }
            catch (Exception)
            {
                isInitialized = false;
            }

        }

        string ptrSearch = string.Empty;


        public void Poll()
        {

            string txt = string.Empty;


            if(ProcessMemory.IsRunning)
            {
                try
                {

                    // The byte pattern is searched until it matches, once per process lifetime.
                    if(!mScanSuccess)
                    {
                        byte[] findKey = new byte[] { 0x8D, 0x04, 0x90, 0x85, 0xC0, 0x74, 0x0A, 0x83, 0xC0, 0x04, 0x74, 0x05, 0x8B, 0x00};

                        long addr = ProcessMemory.FindKey(findKey, -1, -1, -1);


                        // A result of zero or less means no match, and the scan runs again on the
                        // next poll.
                        if (addr > 0)
                        {
                            // The 32-bit value four bytes before the match is taken as the address
                            // of the root pointer.
                            mScanPointer = ProcessMemory.GetInt(addr - 0x4);
                            mScanSuccess = true;
                        }
                    }
                    else
                    {

                        mInfo.IsOnTrack = 1;

                        // Each step reads a 32-bit value at the previous value plus a fixed
                        // offset, and the last value is the car base. Because this runs at most
                        // every five seconds, a record that moves is followed only after that
                        // delay.
                        if (mResultWatch.Elapsed.TotalSeconds > 5)
                        {
                            uint o = ProcessMemory.GetUInt(mScanPointer);

                            uint p = ProcessMemory.GetUInt(o + 0x18);

                            uint r = ProcessMemory.GetUInt(p + 8);

                            uint q = ProcessMemory.GetUInt(r + 152);
                            uint w = ProcessMemory.GetUInt(q + 16);

                            mResult = w;

                            ptrSearch = string.Empty;

                            ptrSearch += "Main Pointer: " + mScanPointer.ToString("X") + Environment.NewLine;
                            mResultWatch.Restart();

                        }

                        // A zero chain result means there is no car record, so the poll reports
                        // off track and stops.
                        if (mResult == 0x00)
                        {
                            mInfo.IsOnTrack = 0;
                            return;
                        }


                        // The car record starts 0x450 past the chain result, and the session time
                        // is a float 0xFC further on.
                        long address = mResult + 0x450;
                        long sessionTimeAddress = address + 0xFC;
                        double sessionTime = ProcessMemory.GetFloat(sessionTimeAddress, false);



                        bool isOnTrack = true;
                        // Off track is reported only after the clock has been frozen for more than
                        // one second; a 0.5 s stall still reads as on track.
                        if (sessionTime == sessionTimeLast)
                        {
                            if (mSessionWatch.Elapsed.TotalSeconds > 1)
                                isOnTrack = false;
                        }
                        else
                        {
                            mSessionWatch.Restart();
                        }

                        bool onPause = true;

                        mInfo.IsOnTrack = Convert.ToByte(isOnTrack && onPause);

                        // Example: going from 12.50 to 12.52 gives a delta of 0.02 and a
                        // PacketTime of 12520 ms.
                        double delta = sessionTime - sessionTimeLast;
                        sessionTimeLast = sessionTime;

                        mInfo.PacketTime = (long)(sessionTime * 1000.0);

                        // A zero delta would divide by zero in the acceleration step, so the poll
                        // stops here and the motion fields keep their last values.
                        if (delta == 0)
                            return;


                        mCarInfo = ProcessMemory.Get<RTCarInfo>(address);


                        // Yaw comes from the first two entries of matrix row 1, and pitch from its
                        // third entry against their horizontal length. Roll uses row 2 the same
                        // way, with its sign flipped.
                        mInfo.Yaw = Math.Atan2(mCarInfo.matrix.m11, mCarInfo.matrix.m12);
                        mInfo.Pitch = Math.Atan2(mCarInfo.matrix.m13, Math.Sqrt(mCarInfo.matrix.m11 * mCarInfo.matrix.m11 + mCarInfo.matrix.m12 * mCarInfo.matrix.m12));
                        mInfo.Roll = -Math.Atan2(mCarInfo.matrix.m23, Math.Sqrt(mCarInfo.matrix.m21 * mCarInfo.matrix.m21 + mCarInfo.matrix.m22 * mCarInfo.matrix.m22));



                        // m41 -> X
                        // m42 -> Y
                        // m43 -> Z

                        mInfo.PositionX = mCarInfo.matrix.m41;
                        mInfo.PositionY = mCarInfo.matrix.m42;
                        mInfo.PositionZ = mCarInfo.matrix.m43;


                        const double velocityScale = 0.1;

                        mInfo.VelocityX = mCarInfo.vel.X * velocityScale;
                        mInfo.VelocityY = mCarInfo.vel.Y * velocityScale;
                        mInfo.VelocityZ = mCarInfo.vel.Z * velocityScale;


                        // Raw, unscaled velocity change divided by the session-time delta. For
                        // example, an X change of 5 over 0.02 gives 250 per second in world axes.
                        Vector3D accel = (mCarInfo.vel.ToVector3D() - mLastVelocity) / delta;

                        mLastVelocity = mCarInfo.vel.ToVector3D();

                        // Dot products with the three rows of the upper 3x3 matrix express the
                        // world acceleration along the car's own axes.
                        Vector3D localAccel = new Vector3D(

                            mCarInfo.matrix.m11 * accel.X + mCarInfo.matrix.m12 * accel.Y + mCarInfo.matrix.m13 * accel.Z, // X
                            mCarInfo.matrix.m21 * accel.X + mCarInfo.matrix.m22 * accel.Y + mCarInfo.matrix.m23 * accel.Z, // Y
                            mCarInfo.matrix.m31 * accel.X + mCarInfo.matrix.m32 * accel.Y + mCarInfo.matrix.m33 * accel.Z  // Z

                            );

                        // Continuing the example, 250 times 0.01 gives 2.5 before MS2ToGee.
                        // Lateral is negated and uses the Y component, while longitudinal uses X.
                        const double accelScale = 0.01;

                        mInfo.Lateral = -TelemetryUtilities.MS2ToGee(localAccel.Y * accelScale);
                        mInfo.Longitudinal = TelemetryUtilities.MS2ToGee(localAccel.X * accelScale);
                        mInfo.Vertical = TelemetryUtilities.MS2ToGee(localAccel.Z * accelScale);

                    }

                }
                catch (Exception e)
                {
                    // Any read failure ends this poll and clears the driving flag; the next poll
                    // tries again with the same state.
                    Console.WriteLine(e.Message);
                    mInfo.IsOnTrack = 0;
                }
            }
            else
            {
                txt += "Process: Not Found" + Environment.NewLine;

                // Process lookup is retried at most once a second.
                if (mFindWatch.Elapsed.TotalSeconds > 1)
                {
                    ProcessMemory.Find(mModule.ProcessName);
                    mFindWatch.Restart();
                }

                // Clearing this forces a fresh pattern scan once a new process instance is found,
                // because the match address can differ between runs.
                mScanSuccess = false;
                mInfo.IsOnTrack = 0;
            }
        }


        /// <summary>
        /// Field order and sizes must match the game's memory: the 38-float inline array fills the
        /// gap so that vel is read from the bytes right after it.
        /// </summary>
        private struct RTCarInfo
        {
            public ProcessMath.Matrix4x4f matrix; //(m can be seen as mathematical matrix (so m41 -> X))
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 38)]
            public float[] unk1;
            public ProcessMath.Vector3f vel;
        };

        /// <summary>
        /// Disposes the mapped-file objects if present and clears both flags, so a later Poll scans
        /// again.
        /// </summary>
        public void ShutDown()
        {
            mFileMapView?.Dispose();
            mFileMap?.Dispose();
            mFileMap = null;
            mFileMapView = null;
            isInitialized = false;
            mScanSuccess = false;
        }
    }

    /// <summary>
    /// Host entry point, identified by process name only; window class and title are null.
    /// </summary>
    class Module : PlatformCommon.Interface.IModule
    {
        private Telemetry mTelemetry;

        public string Key { get { return "OFFROADDRIVE"; } }
        public string Name { get { return "Off Road Drive"; } }

        public string Description { get { return
                    "==Supported Games==\r\n\r\n" +
                    "Off Road Drive\r\n\r\n" +
                    "==Instructions==\r\n\r\n" +
                    "No special instructions.\r\n\r\n"; } }

        public string[] ProcessName { get { return new string[] { "ShippingPC-PP3WorkGame" }; } }
        public string[] WindowClass { get { return null; } }
        public string[] WindowTitle { get { return null; } }

        public TelemetryInfo Info { get { return mTelemetry.Info; } }
        public TelemetryInfo NewInfo { get { return mTelemetry.NewInfo; } }
        public bool IsInitialized { get { return mTelemetry.IsInitialized; } }

        public Module()
        {
            // Telemetry keeps this module so it can pass ProcessName when searching for the
            // process.
            mTelemetry = new Telemetry(this, Key);
        }

        public void Init(IntPtr m_hWnd)
        {
            mTelemetry.StartUp();
        }

        public void Close()
        {
            mTelemetry.ShutDown();
        }

        public void Poll()
        {
            mTelemetry.Poll();
        }

        /// <summary>
        /// No named objects are exposed; every name returns null.
        /// </summary>
        public object GetObject(string strObject)
        {
            return null;
        }
    }

}
