/*
 * Reads car state that the game side publishes in the named shared memory "RBRExportData" and
 * turns it into the shared TelemetryInfo. StartUp must run first to open the mapping. Each Poll
 * then copies the whole RTCarInfo block from offset 0 and rewrites mInfo, flipping some axis
 * signs, rotating acceleration by yaw and deriving a slip angle. ShutDown releases the mapping,
 * after which Poll does nothing until StartUp succeeds again.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using PlatformCommon;

namespace RBR
{
    class Telemetry
    {
        #region Variables
        private bool mIsInitialized;
        private TelemetryInfo mInfo;
        public Options Options;

        RTCarInfo mCarInfo = new RTCarInfo();
        MemoryMappedFile mFileMap;
        MemoryMappedViewAccessor mFileMapView;
        DateTime mDate = DateTime.Now;
        #endregion
        #region Constructor
        public Telemetry(string key)
        {
            mIsInitialized = false;
            mInfo = new TelemetryInfo(key);
        }

        public bool IsInitialized => mIsInitialized;

        public TelemetryInfo Info => mInfo;
        #endregion 
        #region Startup
        public void StartUp()
        {
            try
            {
                // OpenExisting throws when no process has created the mapping yet; the catch then
                // leaves IsInitialized false and the view null.
                mFileMap = MemoryMappedFile.OpenExisting("RBRExportData");
                mFileMapView = mFileMap.CreateViewAccessor();

                mIsInitialized = true;
            }
            catch (Exception)
            {
                mIsInitialized = false;
            }
        }
        #endregion 
        #region Polling
        public void Poll()
        {
            // If any step here throws, the catch sets IsOnTrack to 0 and leaves every other field
            // as last written.
            try
            {
                // A null view means StartUp failed or ShutDown ran, so the call is skipped and
                // mInfo keeps its last values.
                if (mFileMapView != null)
                {

                    // SizeOf gives the marshaled size: 26 floats plus a bool marshaled as a 4-byte
                    // Win32 BOOL, 108 bytes in all. The bytes pass through unmanaged memory
                    // because PtrToStructure needs a pointer.
                    int size = Marshal.SizeOf(mCarInfo);
                    byte[] data = new byte[size];
                    mFileMapView.ReadArray(0, data, 0, size);
                    IntPtr ptr = Marshal.AllocHGlobal(size);
                    Marshal.Copy(data, 0, ptr, size);
                    mCarInfo = (RTCarInfo)Marshal.PtrToStructure(ptr, typeof(RTCarInfo));
                    Marshal.FreeHGlobal(ptr);

                    //POSITION
                    mInfo.PositionX = mCarInfo.pos_x;
                    mInfo.PositionY = mCarInfo.pos_y;
                    mInfo.PositionZ = mCarInfo.pos_z;

                    //ORIENTATION
                    mInfo.Pitch = -mCarInfo.rot_x;
                    mInfo.Roll = -mCarInfo.rot_y;
                    // Yaw must be set before the acceleration block, which reads mInfo.Yaw rather
                    // than rot_z.
                    mInfo.Yaw = mCarInfo.rot_z;

                    //VELOCITY
                    mInfo.VelocityX = -mCarInfo.spd_x;
                    mInfo.VelocityY = -mCarInfo.spd_y;
                    mInfo.VelocityZ = -mCarInfo.spd_z;

                    //ACCELERATION
                    mInfo.Longitudinal = -(float)(-Math.Sin(mInfo.Yaw) * mCarInfo.acc_x + Math.Cos(mInfo.Yaw) * mCarInfo.acc_y) * 0.010204081f * 9.81f;
                    // With yaw 0, Longitudinal is -acc_y and Lateral is acc_x, each times
                    // 0.010204081 × 9.81 ≈ 0.1001. At yaw π/2 the roles swap: Longitudinal becomes
                    // acc_x and Lateral acc_y, times the same factor.
                    mInfo.Lateral = (float)(Math.Cos(mInfo.Yaw) * mCarInfo.acc_x + Math.Sin(mInfo.Yaw) * mCarInfo.acc_y) * 0.010204081f * 9.81f;
                    mInfo.Vertical = mCarInfo.acc_z * 0.010204081f * 9.81f;
                    //WHEELSPEED
                    mInfo.WheelSpeedFL = mCarInfo.wheelspeed_fl;
                    mInfo.WheelSpeedFR = mCarInfo.wheelspeed_fr;
                    mInfo.WheelSpeedRL = mCarInfo.wheelspeed_rl;
                    mInfo.WheelSpeedRR = mCarInfo.wheelspeed_rr;
                    //ANGULARVELOCITY
                    mInfo.SpinX = -mCarInfo.spn_x;
                    mInfo.SpinY = -mCarInfo.spn_y;
                    mInfo.SpinZ = mCarInfo.spn_z;

                    //VEHICLE
                    mInfo.Speed = mCarInfo.speed;
                    mInfo.RPM = mCarInfo.rpm;
                    mInfo.Gear = mCarInfo.gear;

                    //INPUTS
                    mInfo.Throttle = mCarInfo.throttle;
                    mInfo.Brake = mCarInfo.brake;
                    mInfo.Clutch = mCarInfo.clutch;
                    mInfo.Steering = mCarInfo.steering;

                    //SLIP ANGLE
                    double speed = Math.Sqrt(mInfo.VelocityX * mInfo.VelocityX +
                                      mInfo.VelocityY * mInfo.VelocityY +
                                      mInfo.VelocityZ * mInfo.VelocityZ);
                    double normVelocityX = mInfo.VelocityX / speed;
                    double normVelocityY = mInfo.VelocityY / speed;

                    // multi scales the slip from 0 up to full strength as speed rises from 0 to
                    // 10; for example, speed 5 gives 0.5, so a 0.2 rad difference is reported as
                    // 0.1.
                    double multi = Math.Min(1, speed * 0.1);
                    // Atan2(x, y) measures the direction of travel from the Y axis, and
                    // subtracting the negated yaw gives the angle between heading and motion.
                    double deltaRadian = TelemetryUtilities.SubtractRadian(Math.Atan2(normVelocityX, normVelocityY), -mInfo.Yaw);
                    // At or below speed 1 the slip is zero. This also covers speed = 0, where the
                    // divisions above give NaN. Angles beyond ±90°, as when reversing, also report
                    // zero.
                    if (speed > 1.0 && Math.Abs(deltaRadian) < Math.PI / 2)
                        mInfo.SlipAngle = deltaRadian * multi;
                    else
                        mInfo.SlipAngle = 0.0;
                    mDate = DateTime.Now;

                    //ISONTRACK
                    mInfo.IsOnTrack = Convert.ToByte(mCarInfo.isontrack);
                }
            }

            catch (Exception) { mInfo.IsOnTrack = 0; }
        }
        #endregion
        #region Shutdown
        public void ShutDown()
        {
            // The view is disposed before the mapping it came from. Nulling both makes Poll skip
            // reading and lets StartUp open them again, and a repeated call does nothing.
            mFileMapView?.Dispose();
            mFileMap?.Dispose();
            mFileMap = null;
            mFileMapView = null;

            mIsInitialized = false;

        }
        #endregion
        #region Data Data Structure

        /// <summary>
        /// Fields are marshaled sequentially in declaration order and must match the byte layout
        /// the game side writes; reordering or adding a field shifts every value after it.
        /// </summary>
        public struct RTCarInfo
        {
            //POSITION
            public float pos_x;
            public float pos_y;
            public float pos_z;

            //ORIENTATION
            public float rot_x;
            public float rot_y;
            public float rot_z;

            //ACCELERATION 
            public float acc_x;
            public float acc_y;
            public float acc_z;

            //VELOCITY
            public float spd_x;
            public float spd_y;
            public float spd_z;

            //SPIN 
            public float spn_x;
            public float spn_y;
            public float spn_z;

            //WHEELSPEED
            public float wheelspeed_fl;
            public float wheelspeed_fr;
            public float wheelspeed_rl;
            public float wheelspeed_rr;

            //VEHICLE
            public float speed;
            public float gear;
            public float rpm;

            //INPUTS
            public float throttle;
            public float brake;
            public float clutch;
            public float steering;

            //ISONTRACK
            public bool isontrack;
        };
        #endregion
    }
}
