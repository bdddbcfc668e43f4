/*
 * Reads aircraft state from a named shared-memory block and maps it into a TelemetryInfo. StartUp
 * must run first to open the mapping. Each Poll copies the block's leading bytes into an
 * MSFSVehInfo and rewrites fields of the same TelemetryInfo instance. ShutDown releases the
 * mapping. When no mapping is open or a read fails, Poll only sets IsOnTrack to 0, leaving the
 * last values in place.
 */
using System;
using System.Diagnostics;
using PlatformCommon;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

namespace MSFS
{
    public class Telemetry
    {
        public bool IsInitialized { get { return mIsInitialized; } }
        public TelemetryInfo Info { get { return mInfo; } }

        /// <summary>
        /// Module.GetObject assigns this field.
        /// </summary>
        public Options Options;




        private MSFSVehInfo mVehInfo = new MSFSVehInfo();
        

        private bool mIsInitialized;
        private TelemetryInfo mInfo;
        private Stopwatch mWatch;

        private MemoryMappedFile mFileMap = null;
        private MemoryMappedViewAccessor mFileMapView = null;

        public string mGameMap;
        private object lockObject = new object();


        public Telemetry(string key)
        {
            mIsInitialized = false;

            mInfo = new TelemetryInfo(key);

            mWatch = new Stopwatch();
            mWatch.Start();

            // This is the name of the mapping that StartUp opens.
            mGameMap = "SimConnect";
        }


        public void StartUp()
        {

            try
            {
                // OpenExisting throws when no block of that name exists yet. The view then stays
                // null, so Poll reports IsOnTrack 0.
                mFileMap = MemoryMappedFile.OpenExisting(mGameMap);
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

            try
            {
                if (mFileMapView != null)
                {

                    // Read the memory mapped file
                    Int32 vSize = Marshal.SizeOf(mVehInfo);
                    byte[] vBuffer = new byte[vSize];
                    mFileMapView.ReadArray(0, vBuffer, 0, vBuffer.Length);

                    // The bytes are staged in unmanaged memory so PtrToStructure can build the
                    // struct, and the block is freed straight after.
                    IntPtr vPointer = Marshal.AllocHGlobal(vBuffer.Length);
                    Marshal.Copy(vBuffer, 0, vPointer, vBuffer.Length);
                    mVehInfo = (MSFSVehInfo)Marshal.PtrToStructure(vPointer, typeof(MSFSVehInfo));
                    Marshal.FreeHGlobal(vPointer);


                    // Latitude, longitude and altitude pass into the position fields without
                    // conversion.
                    mInfo.PositionX = mVehInfo.Lat;
                    mInfo.PositionY = mVehInfo.Long;
                    mInfo.PositionZ = mVehInfo.Altitude;
                    // Angles are negated, and yaw is also offset by Math.PI. For example, a raw
                    // yaw of 0.5 becomes -0.5 + 3.14159 ≈ 2.64.
                    mInfo.Pitch = -mVehInfo.Pitch;
                    mInfo.Roll = -mVehInfo.Roll;
                    mInfo.Yaw = -mVehInfo.Yaw + Math.PI;
                    // Accelerations are converted from m/s² to g. X maps to lateral, Y to vertical
                    // and Z to longitudinal.
                    mInfo.Lateral = TelemetryUtilities.MS2ToGee(mVehInfo.AccelX);
                    mInfo.Vertical = TelemetryUtilities.MS2ToGee(mVehInfo.AccelY);
                    mInfo.Longitudinal = TelemetryUtilities.MS2ToGee(mVehInfo.AccelZ);
                    // The source's Y and Z axes are swapped into TelemetryInfo's Z and Y. Spin
                    // follows the same swap and is also negated.
                    mInfo.VelocityX = mVehInfo.VelX;
                    mInfo.VelocityZ = mVehInfo.VelY;
                    mInfo.VelocityY = mVehInfo.VelZ;
                    mInfo.SpinX = -mVehInfo.SpinX;
                    mInfo.SpinZ = -mVehInfo.SpinY;
                    mInfo.SpinY = -mVehInfo.SpinZ;


                    // Every successful read sets 1, even when the block's contents have not
                    // changed since the previous poll.
                    mInfo.IsOnTrack = 1;
                }
                else
                {
                    mInfo.IsOnTrack = 0;
                }
            }
            catch (Exception)
            {
                // A failed read, for example a block shorter than 120 bytes, only clears
                // IsOnTrack.
                mInfo.IsOnTrack = 0;
            }



        }


        public void ShutDown()
        {
            // The view is disposed before the map. The null checks let ShutDown run after a failed
            // StartUp, and nulling the fields makes later Polls report IsOnTrack 0.
            mFileMapView?.Dispose();
            mFileMap?.Dispose();
            mFileMap = null;
            mFileMapView = null;

            mIsInitialized = false;
        }

        /// <summary>
        /// With sequential layout and Pack = 1, the field order and offsets must match exactly what
        /// the plugin writes. Reordering or adding fields shifts every value read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct MSFSVehInfo
        {
            public double Pitch;
            public double Roll;
            public double Yaw;
            public double Lat;
            public double Long;
            public double Altitude;
            public double AccelX;
            public double AccelY;
            public double AccelZ;
            public double VelX;
            public double VelY;
            public double VelZ;
            public double SpinX;
            public double SpinY;
            public double SpinZ;
        };

    }
}
