/*
 * Reads vehicle data from a named memory-mapped file and converts it into one TelemetryInfo
 * object. StartUp opens the mapping and a view; each Poll copies the bytes at offset 0 into an
 * RTCarInfo, turns angles into radians, rotates velocity into world axes, adds velocity times
 * elapsed time to position, and derives g-forces and slip angle. After ShutDown releases the view
 * and mapping, Poll only clears IsOnTrack.
 */
#region Using Directives

using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using PlatformCommon.Interface;
using PlatformCommon;

#endregion

namespace SCS
{
    public class Telemetry
    {
        #region Constructors and Destructor

        /// <summary>
        /// The Stopwatch is created but not started, so the first Poll measures zero elapsed time
        /// and adds nothing to position.
        /// </summary>
        public Telemetry(string key)
        {
            mIsInitialized = false;
            mPitchBak = 0.0f;
            mRollBak = 0.0f;
            mYawBak = 0.0f;
            mGameMap = "ETS2ExportData";
            mInfo = new TelemetryInfo(key);
            mWatch = new System.Diagnostics.Stopwatch();
        }

        #endregion
		
		#region Public Methods

        public void StartUp()
        {
            try
            {
                // OpenExisting throws if the mapping does not exist yet. IsInitialized then stays
                // false and no view is made, and nothing here retries, so StartUp has to be called
                // again.
                mFileMap = MemoryMappedFile.OpenExisting(mGameMap);
                mFileMapView = mFileMap.CreateViewAccessor();
                mIsInitialized = true;
            }
            catch (Exception) { mIsInitialized = false; return; }
        }

        public void Poll()
        {
            try
            {
                if (mFileMapView != null)
                {
                    // The bytes are marshaled through unmanaged memory so the ByValArray fields
                    // are filled. The size comes from RTCarInfo's marshaled layout, not from the
                    // mapping.
                    int size = Marshal.SizeOf(mCarInfo);
                    byte[] readBuffer = new byte[size];
                    mFileMapView.ReadArray(0, readBuffer, 0, readBuffer.Length);
                    IntPtr ptr = Marshal.AllocHGlobal(readBuffer.Length);
                    Marshal.Copy(readBuffer, 0, ptr, readBuffer.Length);
                    mCarInfo = (RTCarInfo)Marshal.PtrToStructure(ptr, typeof(RTCarInfo));
                    Marshal.FreeHGlobal(ptr);
										
					// Orientation arrives in degrees. Yaw is offset by 180 and negated, so 180
					// gives 0 and 90 gives -π/2 radians; roll is negated and pitch is kept as is.
					mInfo.Yaw = -(180.0 - mCarInfo.mOrientation[0]) * (Math.PI / 180.0);
					mInfo.Pitch = (mCarInfo.mOrientation[1]) * (Math.PI / 180.0);
					mInfo.Roll = -(mCarInfo.mOrientation[2]) * (Math.PI / 180.0);
					
					// Rotates the horizontal velocity components 0 and 2 by yaw. At yaw 0,
					// VelocityX is component 0 and VelocityY is component 2; component 1 is taken
					// as vertical.
					mInfo.VelocityX = -Math.Sin(mInfo.Yaw) * mCarInfo.mVelocity[2] + Math.Cos(mInfo.Yaw) * mCarInfo.mVelocity[0];
					mInfo.VelocityY = Math.Cos(mInfo.Yaw) * mCarInfo.mVelocity[2] + Math.Sin(mInfo.Yaw) * mCarInfo.mVelocity[0];
					mInfo.VelocityZ = mCarInfo.mVelocity[1];

					// This is the time in seconds since the last Restart, so 16 ms gives 0.016.
					// Position is a running sum that this class never resets.
					double dt = mWatch.ElapsedMilliseconds / 1000.0;
					
					mInfo.PositionX += mInfo.VelocityX * dt;
					mInfo.PositionY += mInfo.VelocityY * dt;
					mInfo.PositionZ += mInfo.VelocityZ * dt;
					
					mWatch.Restart();
					
        			// Dividing by 9.81 gives g. Lateral and longitudinal are negated, so -4.905 on
        			// component 0 gives +0.5 lateral.
        			mInfo.Lateral = -(mCarInfo.mAcceleration[0]) * (1.0 / 9.81); 
					mInfo.Vertical = (mCarInfo.mAcceleration[1]) * (1.0 / 9.81); 
					mInfo.Longitudinal = -(mCarInfo.mAcceleration[2]) * (1.0 / 9.81); 
					   					   		
					// Components are scaled by 2π and assigned to the axes in a rotated order,
					// with the last one negated. A reading of 0.5 becomes about 3.14.
					mInfo.SpinZ =  (mCarInfo.mAngularVelocity[0]) * 2.0 * Math.PI;
					mInfo.SpinX =  (mCarInfo.mAngularVelocity[1]) * 2.0 * Math.PI;
					mInfo.SpinY = -(mCarInfo.mAngularVelocity[2]) * 2.0 * Math.PI;					
					
					mInfo.Brake = mCarInfo.mBrake;
					mInfo.Throttle = mCarInfo.mThrottle;
					mInfo.Clutch = mCarInfo.mClutch;
					mInfo.Steering = mCarInfo.mSteering;
					mInfo.RPM = mCarInfo.mRpm;
					mInfo.Speed = mCarInfo.mSpeed;
					mInfo.Gear = mCarInfo.mGear;
								
					double fSpeed = Math.Sqrt(mInfo.VelocityX * mInfo.VelocityX + mInfo.VelocityY * mInfo.VelocityY +
					                        mInfo.VelocityZ * mInfo.VelocityZ);
								
					double nvx = mInfo.VelocityX / fSpeed;
					double nvy = mInfo.VelocityY / fSpeed;
						
					// Slip angle fades in with speed: 5 m/s scales it by 0.5, and 10 m/s or more
					// by 1.
					double fSAmod = Math.Min(1.0, fSpeed * 0.1);

					// Compares the direction of horizontal travel with the negated yaw to get the
					// angle between motion and heading.
					double fSA = TelemetryUtilities.SubtractRadian(Math.Atan2(-nvx, -nvy), (-mInfo.Yaw));				
				
					// Below 1 m/s total speed, or at a difference of π/2 or more, the slip angle
					// is forced to zero.
					if (fSpeed > 1.00F && Math.Abs(fSA) < Math.PI * 0.5F)
					{
						mInfo.SlipAngle = fSA * fSAmod;
					}
					else
					{
						mInfo.SlipAngle = 0.0f;
					}		
					
					// IsOnTrack depends on engine speed alone: 29 RPM reports 0 and 30 reports 1.
					if (mCarInfo.mRpm < 30)
						mInfo.IsOnTrack = 0;
					else
						mInfo.IsOnTrack = 1;
                }
                else
                {
                    mInfo.IsOnTrack = 0;
                }
            }
            catch (Exception ex)
            {
                // Any read or marshal failure clears only IsOnTrack, and the other fields keep
                // their last values.
                mInfo.IsOnTrack = 0;
            }
        }

        public void ShutDown()
        {
            // The view is disposed before the mapping it came from. Nulling both makes later Polls
            // take the else branch and makes a second ShutDown do nothing more.
            mFileMapView?.Dispose();
            mFileMap?.Dispose();
            mFileMap = null;
            mFileMapView = null;
			mIsInitialized = false;
        }

        #endregion

        #region Public Members
        public bool IsInitialized
        {
            get { return mIsInitialized; }
        }

        
        public Options Options;
		#endregion
		
		#region Private Members

        private RTCarInfo mCarInfo = new RTCarInfo();
        private bool mIsInitialized;
        private TelemetryInfo mInfo;
        public TelemetryInfo Info { get { return mInfo; } }


        private double mPitchBak;
        private double mRollBak;
        private double mYawBak;

        private System.Diagnostics.Stopwatch mWatch;

        private MemoryMappedFile mFileMap;
		private MemoryMappedViewAccessor mFileMapView;
        private String mGameMap;
		
		#endregion
		
		#region Structures

        #region RTCarInfo structure
        /// <summary>
        /// This layout must match the bytes in the mapping. Fields are read in declaration order,
        /// arrays take their SizeConst lengths, and bool marshals as 4 bytes by default, so
        /// reordering or resizing any field shifts every later offset.
        /// </summary>
        public struct RTCarInfo
        {
            public long timestamp;
            public long raw_rendering_timestamp;
            public long raw_simulation_timestamp;
            public long raw_paused_simulation_timestamp;
            public bool orientation_available;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public float[] mOrientation;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public float[] mVelocity;            // m/s	
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public float[] mAngularVelocity;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public float[] mAcceleration;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] mTyreRPS;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public int[] mTerrain;

            public float mSpeed;
            public float mRpm;
            public float mSteering;
            public float mThrottle;            // normalized 0 to 1
            public float mBrake;                // normalized 0 to 1
            public float mClutch;                // normalized 0 to 1
            public int mGear;
        }

        public struct RTCarInfoNew
        {
            public Byte running;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public double[] mWorldPosition;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public float[] mOrientation;

            public int mPadding;

            public float mSpeed;
            public float mRpm;
            public int mGear;
            public float mSteering;
            public float mThrottle;            // normalized 0 to 1
            public float mBrake;                // normalized 0 to 1
            public float mClutch;                // normalized 0 to 1

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public float[] mVelocity;  // m/s	

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public float[] mAngularVelocity;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public float[] mAcceleration;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public float[] mAngularAcceleration;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public float[] mCabinAngularVelocity;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public float[] mCabinAngularAcceleration;

            public int mWheelCount;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public float[] mWheelDeflections;
        }

        #endregion

        #endregion

    }//class Telemetry
}//namespace
