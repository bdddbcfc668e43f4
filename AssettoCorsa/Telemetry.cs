/*
 * Reads the Assetto Corsa physics shared-memory page and maps it into a TelemetryInfo. StartUp
 * opens the named mapping and a view over it. Each Poll copies the raw bytes from offset 0 and
 * marshals them into RTCarInfoMem. It then copies accelerations, angles, velocities, wheel speeds
 * and driver inputs into mInfo, and derives spin rates and an integrated position from the time
 * since the previous poll. The previous angles and the stopwatch carry state between polls, so the
 * expected order is StartUp, repeated Poll, then ShutDown, which disposes the mapping.
 */
using System;
using System.Linq;
using System.Security.AccessControl;

namespace AssettoCorsa
{
    class Telemetry
    {
        #region Vars
        private string mKey;
        private bool mIsInitialized;

        private PlatformCommon.TelemetryInfo mInfo;

        /// <summary>
        /// Angles from the previous successful poll, used as the baseline for spin rates; they
        /// start at zero, so the first spin is measured from zero.
        /// </summary>
        private double mPitch;
        private double mRoll;
        private double mYaw;

        private double mVelocityX;
        private double mVelocityY;
        private double mVelocityZ;

        /// <summary>
        /// Times the interval between successful polls; it is restarted once per poll, after every
        /// use of dT.
        /// </summary>
        private System.Diagnostics.Stopwatch mWatch;
        #endregion

        #region Properties
        public bool IsInitialized { get { return mIsInitialized; } }
        public PlatformCommon.TelemetryInfo Info { get { return mInfo; } }
        #endregion

        #region SM Vars

        /// <summary>
        /// Set by StartUp and nulled by ShutDown; Poll tests the view for null to decide whether it
        /// can read.
        /// </summary>
        System.IO.MemoryMappedFiles.MemoryMappedFile mFileMap;
        System.IO.MemoryMappedFiles.MemoryMappedViewAccessor mFileMapView;

        /// <summary>
        /// Replaced on every successful poll; Marshal.SizeOf takes its size from the struct layout,
        /// not from the arrays it holds.
        /// </summary>
        RTCarInfoMem mCarInfo = new RTCarInfoMem();

        DateTime datetimeout = DateTime.Now;

        // AC SHARED MEM
        [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode, Pack = 4)]
        public struct RTCarInfoMem
        {
            /// <summary>
            /// Field order, types and SizeConst counts fix the byte layout that PtrToStructure maps
            /// from offset 0 of the view; with sequential layout and Pack 4, adding, removing or
            /// resizing a field shifts every field after it.
            /// </summary>
            public int packetId;

            public float gas;
            public float brake;
            public float fuel;
            public int gear;

            public int rpms;
            public float steerAngle;
            public float speedKmh;

            /// <summary>
            /// Poll stores index 1 as VelocityZ and index 2 as VelocityY, swapping those two axes.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 3)]
            public float[] velocity;

            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 3)]
            public float[] accG;

            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] wheelSlip;

            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] wheelLoad;

            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] wheelsPressure;

            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] wheelAngularSpeed;

            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] tyreWear;

            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] tyreDirtyLevel;

            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] tyreCoreTemperature;

            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] camberRAD;

            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] suspensionTravel;

            public int drs;
            public float tc;
            public float heading;
            public float pitch;
            public float roll;
            public float cgHeight;

            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 5)]
            public float[] carDamage;

            public int numberOfTyresOut;
            public int pitLimiterOn;
            public float abs;
        };
        #endregion
        #region Main Funcs

        public Telemetry(string key)
        {
            mIsInitialized = false;
            // The info object is created once and reused; Poll overwrites its fields in place.
            mInfo = new PlatformCommon.TelemetryInfo(key);
            mWatch = new System.Diagnostics.Stopwatch();
            mWatch.Start();
        }

        // Converts the object into an array of bytes
        public byte[] ToByteArray(object source)
        {
            // Serializes the object with BinaryFormatter into a memory stream and returns the
            // stream's bytes.
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

            using (System.IO.MemoryStream memStream = new System.IO.MemoryStream())
            {
                formatter.Serialize(memStream, source);
                return memStream.ToArray();
            }
        }

        public void StartUp()
        {
            try
            {
                // Open the shared memory file.
                mFileMap = System.IO.MemoryMappedFiles.MemoryMappedFile.OpenExisting("Local\\acpmf_physics");
                // With no arguments, the view spans the whole mapping starting at offset 0.
                mFileMapView = mFileMap.CreateViewAccessor();
                mIsInitialized = true;
            }
            catch (Exception)
            {
                mIsInitialized = false;
            }
        }

        public void Poll()
        {
            int size = 0;

            try
            {
                if (mFileMapView != null)
                {
                    // Count the size of the incoming data structure.
                    size = System.Runtime.InteropServices.Marshal.SizeOf(mCarInfo);

                    byte[] aux = new byte[size];

                    // Read the binary data from the allocated shared memory
                    mFileMapView.ReadArray(0, aux, 0, size);

                    // Allocate memory for the incoming struct and copy the bytes into it
                    IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
                    // The struct is rebuilt from unmanaged memory because PtrToStructure reads
                    // from a pointer, not from a managed array.
                    System.Runtime.InteropServices.Marshal.Copy(aux, 0, ptr, size);

                    // Assign the read struct over the current one.
                    mCarInfo = (RTCarInfoMem)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(RTCarInfoMem));

                    System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);

                    // accG index 0 is lateral, 1 is vertical and 2 is longitudinal.
                    mInfo.Lateral = mCarInfo.accG[0];
                    mInfo.Vertical = mCarInfo.accG[1];
                    mInfo.Longitudinal = mCarInfo.accG[2];

                    mInfo.Pitch = mCarInfo.pitch;
                    // Roll and heading are negated before storage, so the spin rates below use the
                    // flipped sign as well.
                    mInfo.Roll = -mCarInfo.roll;
                    mInfo.Yaw = -mCarInfo.heading;

                    mInfo.VelocityX = mCarInfo.velocity[0];
                    mInfo.VelocityY = mCarInfo.velocity[2];
                    mInfo.VelocityZ = mCarInfo.velocity[1];

                    // Elapsed time since the previous poll. The stopwatch starts in the
                    // constructor, so the first step also counts the idle time before the first
                    // poll.
                    double dT = mWatch.Elapsed.TotalSeconds;

                    // The difference is wrapped before dividing; for example, yaw going from 3.1
                    // to -3.1 gives -6.2, wrapped to about 0.083, and with dT 0.01 that is about
                    // 8.3 rad/s. A zero dT gives infinity or NaN in double arithmetic rather than
                    // an exception.
                    mInfo.SpinX = calculateDifferenceBetweenAngles(mPitch, Info.Pitch) / dT;
                    mInfo.SpinY = calculateDifferenceBetweenAngles(mRoll, Info.Roll) / dT;
                    mInfo.SpinZ = calculateDifferenceBetweenAngles(mYaw, Info.Yaw) / dT;

                    // The baselines must be updated only after all three spins are computed, or
                    // each spin would come out as zero.
                    mPitch = Info.Pitch;
                    mRoll = Info.Roll;
                    mYaw = Info.Yaw;

                    // Euler integration of velocity: with VelocityX 20 and dT 0.05, PositionX
                    // grows by 1.0. Nothing here resets position, so it accumulates for as long as
                    // polling runs.
                    mInfo.PositionX += mInfo.VelocityX * dT;
                    mInfo.PositionY += mInfo.VelocityY * dT;
                    mInfo.PositionZ += mInfo.VelocityZ * dT;

                    mWatch.Restart();

                    // wheelAngularSpeed indices 0 to 3 map to FL, FR, RL and RR.
                    mInfo.WheelSpeedFL = mCarInfo.wheelAngularSpeed[0];
                    mInfo.WheelSpeedFR = mCarInfo.wheelAngularSpeed[1];
                    mInfo.WheelSpeedRL = mCarInfo.wheelAngularSpeed[2];
                    mInfo.WheelSpeedRR = mCarInfo.wheelAngularSpeed[3];

                    mInfo.Speed = mCarInfo.speedKmh;

                    mInfo.RPM = mCarInfo.rpms;
                    mInfo.Gear = mCarInfo.gear;
                    mInfo.Throttle = mCarInfo.gas;
                    mInfo.Brake = mCarInfo.brake;
                    mInfo.Steering = mCarInfo.steerAngle;

                    mInfo.ABS = mCarInfo.abs;

                    // The factor rises linearly from 0 at 0 km/h to 1 at 10 km/h and above. For
                    // example, at 5 km/h (factor 0.5), slips of 2, 2, 4 and 4 average 3, giving 3
                    // × 0.01 × 0.5 = 0.015.
                    double SpeedFactor = Math.Min(1.0, mCarInfo.speedKmh * 0.1);
                    mInfo.SlipAngle = mCarInfo.wheelSlip.Average() * 0.01 * SpeedFactor;

                    mInfo.IsOnTrack = 1;
                }
                else
                {
                    // With no view there is nothing to read, so the car is reported off track and
                    // the module as not initialized.
                    mInfo.IsOnTrack = 0;
                    mIsInitialized = false;
                    return;
                }
            }
            catch (Exception)
            {
                // Any read or marshalling failure reports off track but leaves IsInitialized
                // unchanged; fields already written in this poll keep their new values.
                mInfo.IsOnTrack = 0;
                return;
            }
        }

        public void ShutDown()
        {
            try
            {
                // The flag is cleared first, so it reads false even if a Dispose call below
                // throws.
                mIsInitialized = false;
                
                if (mFileMap != null)
                    mFileMap.Dispose();
                // Both references are nulled, so a later Poll takes the no-view branch and a
                // second ShutDown does nothing; the empty catch swallows dispose errors.
                mFileMap = null;

                if (mFileMapView != null)
                    mFileMapView.Dispose();
                mFileMapView = null;
            }
            catch (Exception)
            {
            }
        }

        void NoGameValues()
        {

        }
        #endregion
        #region Help Funcs
        /// <summary>
        /// Returns the signed change from the first angle to the second, wrapped into the range -π
        /// to π. The loops handle differences more than one turn away; for example, 7.0 becomes
        /// about 0.717.
        /// </summary>
        private double calculateDifferenceBetweenAngles(double firstAngle, double secondAngle)
        {
            double difference = secondAngle - firstAngle;
            while (difference < -Math.PI) difference += 2 * Math.PI;
            while (difference > Math.PI) difference -= 2 * Math.PI;
            return difference;
        }
        #endregion
    }
}
