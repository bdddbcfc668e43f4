/*
 * Reads a spacecraft's orientation, position and velocity from the game's process memory and turns
 * them into motion telemetry. Poll runs PollData at most once per 10 ms and then publishes newInfo
 * as Info, so readers get a snapshot while PollData keeps writing newInfo. PollData first scans
 * for a byte pattern to find a base pointer, and on later calls follows that pointer to the craft.
 * It then reads the craft's state and rotates position and velocity into the craft's own frame.
 * Smoothed velocity is differenced against the previous read to estimate accelerations, which are
 * filtered again and converted to g. While the game isn't running, the process is searched for
 * again and the pointer lock is dropped.
 */
using PlatformCommon;
using static PlatformCommon.Filter;
using PlatformCommon.Interface;
using PlatformCommon.ProcessMemory;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Media.Media3D;

namespace StarCitizen
{
    public class Telemetry
    {
        public bool IsInitialized { get { return isInitialized; } }
        public TelemetryInfo Info { get { return info; } }
        public TelemetryInfo NewInfo { get { return newInfo; } }

        IModule _module;
        bool isInitialized;
        TelemetryInfo info;
        TelemetryInfo newInfo;
        /// <summary>
        /// Limits process searches to one per second while the game isn't running.
        /// </summary>
        Stopwatch findWatch = Stopwatch.StartNew();

        Stopwatch intervalWatch = Stopwatch.StartNew();
        /// <summary>
        /// Runs from construction, and its milliseconds become PacketTime.
        /// </summary>
        Stopwatch packetWatch = Stopwatch.StartNew();
        /// <summary>
        /// Gates PollData in Poll to at most once per 10 ms.
        /// </summary>
        Stopwatch afterWatch = Stopwatch.StartNew();
        
        /// <summary>
        /// Address resolved from the pattern match and read as the craft pointer. It only holds
        /// meaning while pointerLocked is true.
        /// </summary>
        long mainPointer;
        Boolean pointerLocked;

        public struct RTCarInfo
        {
            public ProcessMath.Quaternionf quat;
            public float velX;
            public float velY;
            public float velZ;
            public float posX;
            public float posY;
            public float posZ;
        };

        public struct RTCarSpin
        {
            public ProcessMath.Vector3f vec;
            public ProcessMath.Quaternionf quat;
        };

        public Telemetry(IModule module,string key)
        {
            _module = module;
            isInitialized = false;
            info = new TelemetryInfo(key);
            newInfo = new TelemetryInfo(key);
            // Measures the time between data reads. The first interval runs from construction to
            // the first read after the pointer is locked.
            mWatch = new System.Diagnostics.Stopwatch();
            mWatch.Start();
        }

        public void StartUp()
        {
            // Any exception from Find leaves the module uninitialized instead of reaching the
            // caller.
            try
            {
                ProcessMemory.Find(_module.ProcessName);
                isInitialized = true;
            }
            catch (Exception)
            {
                isInitialized = false;
            }
        }

        private double mPositionXLast = 0.0;
        private double mPositionYLast = 0.0;
        private double mPositionZLast = 0.0;

        private double mVelocityXLast = 0.0;
        private double mVelocityYLast = 0.0;
        private double mVelocityZLast = 0.0;
        private double mVelocityXEst = 0.0;
        private double mVelocityYEst = 0.0;
        private double mVelocityZEst = 0.0;

        private double mLateralEst = 0.0;
        private double mLongitudinalEst = 0.0;
        private double mVerticalEst = 0.0;

        private const double mWeightLive = 0.9;

        private WeightedAverage mLiveFilter = new WeightedAverage(10, 0.9);

        private WeightedAverage mPositionXFilter = new WeightedAverage(10, 0.9);
        private WeightedAverage mPositionYFilter = new WeightedAverage(10, 0.9);
        private WeightedAverage mPositionZFilter = new WeightedAverage(10, 0.9);

        private WeightedAverage mVelocityXFilter = new WeightedAverage(10, 0.9);
        private WeightedAverage mVelocityYFilter = new WeightedAverage(10, 0.9);
        private WeightedAverage mVelocityZFilter = new WeightedAverage(10, 0.9);

        private WeightedAverage mLateralFilter = new WeightedAverage(10, 0.9);
        private WeightedAverage mLongitudinalFilter = new WeightedAverage(10, 0.9);
        private WeightedAverage mVerticalFilter = new WeightedAverage(10, 0.9);

        private MaxNative mHealthDeltaMax = new MaxNative(20);

        private Stopwatch mWatch;
        private RTCarInfo mCarInfo;
        private RTCarSpin mCarSpin;

        private SmoothSignalGenerator mSignalGenerator = new SmoothSignalGenerator();

        /// <summary>
        /// Sets the previous-velocity values to the current smoothed estimates, so the next
        /// acceleration difference is measured from them.
        /// </summary>
        private void ResetVelocityFilter()
        {
            mVelocityXLast = mVelocityXEst;
            mVelocityYLast = mVelocityYEst;
            mVelocityZLast = mVelocityZEst;
        }

        public void PollData()
        {
            if (ProcessMemory.IsRunning)
            {
                try
                {
                    // The pattern scan repeats on each call until it finds a match; after that,
                    // every call reads data through the locked pointer.
                    if (!pointerLocked)
                    {
                        byte[] pattern = { 0x4C, 0x89, 0x74, 0x24, 0x38, 0x4C, 0x8D, 0x73, 0x10, 0x66, 0x90 };
                        var match = ProcessMemory.FindKey(pattern);
                        if (match > 0)
                        {
                            // The value read just before the match is an offset, and adding the
                            // match address makes it absolute. For example, a match at 0x1000 with
                            // an offset of 0x200 gives 0x1200.
                            mainPointer = ProcessMemory.GetInt(match - 4);
                            mainPointer = mainPointer + match;
                            pointerLocked = true;
                        }
                    }
                    else
                    {
                        // Reads per second, taken from the time since the previous read. For
                        // example, 20 ms elapsed gives 50. The watch restarts right after, so each
                        // read measures only its own interval.
                        double pollRate = (1000.0 / mWatch.Elapsed.TotalMilliseconds);

                        mWatch.Restart();

                        long craftPointer = ProcessMemory.GetLong(mainPointer);
                        // A zero craft pointer means there is no craft to read, so the craft is
                        // marked off track and the reads are skipped.
                        if (craftPointer == 0)
                        {
                            newInfo.IsOnTrack = 0;
                            return;
                        }

                        ProcessMath.Vector3f vel = new ProcessMath.Vector3f();
                        int size = Marshal.SizeOf(vel);
                        // The raw bytes are copied into unmanaged memory and marshalled into the
                        // struct. Their size is the struct's marshalled size, so the read matches
                        // its layout.
                        byte[] bytes = ProcessMemory.GetBytes(craftPointer + 0x4BC, size);
                        IntPtr ptr = Marshal.AllocHGlobal(bytes.Length);
                        Marshal.Copy(bytes, 0, ptr, bytes.Length);
                        vel = (ProcessMath.Vector3f)Marshal.PtrToStructure(ptr, typeof(ProcessMath.Vector3f));
                        Marshal.FreeHGlobal(ptr);

                        ProcessMath.Vector3f pos = new ProcessMath.Vector3f();
                        size = Marshal.SizeOf(pos);
                        bytes = ProcessMemory.GetBytes(craftPointer + 0x4B0, size);
                        ptr = Marshal.AllocHGlobal(bytes.Length);
                        Marshal.Copy(bytes, 0, ptr, bytes.Length);
                        pos = (ProcessMath.Vector3f)Marshal.PtrToStructure(ptr, typeof(ProcessMath.Vector3f));
                        Marshal.FreeHGlobal(ptr);

                        ProcessMath.Quaternionf quat = new ProcessMath.Quaternionf();
                        size = Marshal.SizeOf(quat);
                        bytes = ProcessMemory.GetBytes(craftPointer + 0x338, size);
                        ptr = Marshal.AllocHGlobal(bytes.Length);
                        Marshal.Copy(bytes, 0, ptr, bytes.Length);
                        quat = (ProcessMath.Quaternionf)Marshal.PtrToStructure(ptr, typeof(ProcessMath.Quaternionf));
                        Marshal.FreeHGlobal(ptr);

                        ProcessMath.Vector3f euler = new ProcessMath.Vector3f();
                        // The components of the zyx result are assigned crosswise: Y becomes roll,
                        // Z becomes pitch and X becomes yaw.
                        ProcessMath.quaternion2Euler(quat, ref euler, ProcessMath.RotSeq.zyx);
                        newInfo.Roll = euler.Y;
                        newInfo.Pitch = euler.Z;
                        newInfo.Yaw = euler.X;


                        // remove rotation so we can calc spin and velocity in true sense
                        Transform3DGroup transformGroup = new Transform3DGroup();
                        Quaternion q = new Quaternion(quat.X, quat.Y, quat.Z, quat.W);
                        // Inverting the orientation turns the rotation into one that carries
                        // world-frame vectors into the craft's frame.
                        q.Invert();
                        QuaternionRotation3D r = new QuaternionRotation3D(q);
                        Vector3D v = new Vector3D(pos.X, pos.Y, pos.Z);

                        transformGroup.Children.Clear();
                        // The group translates by the vector and then rotates, so the composed
                        // matrix's offset is the vector rotated by the inverse orientation. Only
                        // that offset is read.
                        transformGroup.Children.Add(new TranslateTransform3D(v));
                        transformGroup.Children.Add(new RotateTransform3D(r));

                        newInfo.SpinX = transformGroup.Value.OffsetX;
                        newInfo.SpinY = transformGroup.Value.OffsetY;
                        newInfo.SpinZ = transformGroup.Value.OffsetZ;

                        v = new Vector3D(vel.X, vel.Y, vel.Z);

                        transformGroup.Children.Clear();
                        transformGroup.Children.Add(new TranslateTransform3D(v));
                        transformGroup.Children.Add(new RotateTransform3D(r));

                        // X is negated, and all three axes are scaled by 5.0 before filtering.
                        newInfo.VelocityX = -transformGroup.Value.OffsetX * 5.0;
                        newInfo.VelocityY = transformGroup.Value.OffsetY * 5.0;
                        newInfo.VelocityZ = transformGroup.Value.OffsetZ * 5.0;

                        // Each velocity axis is smoothed by its own WeightedAverage before
                        // differencing, which keeps single-sample jumps from turning into
                        // acceleration spikes.
                        mVelocityXEst = mVelocityXFilter.Add(newInfo.VelocityX);
                        mVelocityYEst = mVelocityYFilter.Add(newInfo.VelocityY);
                        mVelocityZEst = mVelocityZFilter.Add(newInfo.VelocityZ);

                        // Acceleration is the change in smoothed velocity since the last read,
                        // multiplied by the reads per second. For example, a rise of 0.5 at a
                        // pollRate of 50 gives 25.
                        mLateralEst = (mVelocityXEst - mVelocityXLast) * pollRate;
                        mLongitudinalEst = (mVelocityYEst - mVelocityYLast) * pollRate;
                        mVerticalEst = (mVelocityZEst - mVelocityZLast) * pollRate;

                        // These are stored only after differencing, so the next read compares
                        // against this one.
                        mVelocityXLast = mVelocityXEst;
                        mVelocityYLast = mVelocityYEst;
                        mVelocityZLast = mVelocityZEst;

                        mPositionXLast = mCarInfo.posX;
                        mPositionYLast = mCarInfo.posY;
                        mPositionZLast = mCarInfo.posZ;

                        // The published velocities are replaced with the smoothed estimates,
                        // overwriting the raw values set above.
                        newInfo.VelocityX = mVelocityXEst;
                        newInfo.VelocityY = mVelocityYEst;
                        newInfo.VelocityZ = mVelocityZEst;

                        // Each acceleration axis is smoothed again and converted from m/s² to g.
                        newInfo.Lateral = TelemetryUtilities.MS2ToGee(mLateralFilter.Add(mLateralEst));
                        newInfo.Longitudinal = TelemetryUtilities.MS2ToGee(mLongitudinalFilter.Add(mLongitudinalEst));
                        newInfo.Vertical = TelemetryUtilities.MS2ToGee(mVerticalFilter.Add(mVerticalEst));

                        newInfo.IsOnTrack = 1;
                        // PacketId increases once per completed read. A skipped read, a zero craft
                        // pointer or an exception leaves it unchanged.
                        ++newInfo.PacketId;
                        newInfo.PacketTime = packetWatch.ElapsedMilliseconds;

                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // The process search retries at most once per second. Clearing pointerLocked makes
                // the pattern scan run again once the game is back.
                if (findWatch.Elapsed.TotalSeconds > 1)
                {
                    ProcessMemory.Find(_module.ProcessName);
                    findWatch.Restart();
                }
                newInfo.IsOnTrack = 0;
                pointerLocked = false;
            }
        }

        public void Poll()
        {
            
            // PollData runs at most once per 10 ms, however often Poll is called.
            if (afterWatch.Elapsed.TotalMilliseconds >= 10)
            {
                PollData();
                afterWatch.Restart();
            }

            // Info is rebuilt from newInfo on every call, even when PollData was skipped.
            info = new TelemetryInfo(newInfo);
        }


        /// <summary>
        /// Clearing pointerLocked makes the next data read scan for the pattern again.
        /// </summary>
        public void ShutDown()
        {
            isInitialized = false;
            pointerLocked = false;
        }
    }
}
