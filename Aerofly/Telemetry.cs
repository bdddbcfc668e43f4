/*
 * Reads aircraft state exported by the simulator through a named memory-mapped file and converts
 * it into the host's telemetry record. StartUp opens the mapping and a view on it. Each Poll calls
 * PollData, which copies the start of the view into an FSVehInfo, remaps axes and units into
 * newInfo, and derives a slip angle and an on-track flag. Poll then replaces Info with a new
 * record built from newInfo. ShutDown releases the view and the mapping.
 */
using System;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Collections.Generic;

using System.Runtime.InteropServices;

using PlatformCommon.Interface;

namespace Aerofly
{
    public class Telemetry
    {
        /// <summary>
        /// Sequential with Pack = 1, so the 23 doubles lie back to back in 184 bytes, read from
        /// offset 0 of the view. Field order decides which bytes land in which field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FSVehInfo
        {
            public double Paused;
            public double Crashed;
            public double OnGround;
            public double OnRunway;
            public double Pitch;
            public double Bank;
            public double Heading;
            public double PosX;
            public double PosY;
            public double PosZ;
            public double AccelX;
            public double AccelY;
            public double AccelZ;
            public double VelX;
            public double VelY;
            public double VelZ;
            public double SpinX;
            public double SpinY;
            public double SpinZ;
            public double Speed;
            public double Throttle;
            public double Brake;
            public double Time;
        }

        public Options Options;

        bool isInitialized;

        readonly List<PlatformCommon.TelemetryInfo> lastInfo = new List<PlatformCommon.TelemetryInfo>();

        PlatformCommon.TelemetryInfo info;
        public PlatformCommon.TelemetryInfo Info { get { return info; } }

        PlatformCommon.TelemetryInfo newInfo;
        public PlatformCommon.TelemetryInfo NewInfo { get { return newInfo; } }

        readonly Stopwatch watchInterval = Stopwatch.StartNew();
        readonly Stopwatch watchPacket = Stopwatch.StartNew();
        readonly Stopwatch watchDelta = Stopwatch.StartNew();

        readonly Stopwatch onTrackWatch = Stopwatch.StartNew();

        /// <summary>
        /// Null until StartUp succeeds and again after ShutDown; PollData tests the view for null
        /// to decide whether to read.
        /// </summary>
        MemoryMappedFile fileMap;
        MemoryMappedViewAccessor fileMapView;

        string gameMap;

        FSVehInfo vehInfo;

        /// <summary>
        /// Packet time of the previous read, used to detect when the exported data stops changing.
        /// </summary>
        long oldTime = 0;

        public bool IsInitialized { get { return this.isInitialized; } }

		public Telemetry(string key)
		{
            this.isInitialized = false;

            // Name of the mapping StartUp opens; StartUp fails while no mapping of this name
            // exists.
            this.gameMap = "AeroflyExportData";

            this.info = new PlatformCommon.TelemetryInfo(key);
            this.newInfo = new PlatformCommon.TelemetryInfo(key);
            this.watchDelta = new Stopwatch();
        }

        public void StartUp()
        {
            try
            {
                // OpenExisting throws when the mapping is absent, leaving isInitialized false so
                // StartUp can be called again later.
                fileMap = MemoryMappedFile.OpenExisting(gameMap);
                fileMapView = fileMap.CreateViewAccessor();

                isInitialized = true;
            }
            catch (Exception)
            {
                isInitialized = false;
            }
        }

        public void PollData()
        {
            try
            {
                if (fileMapView != null)
                {
                    // The struct's unmanaged size, 184 bytes with Pack = 1.
                    int size = Marshal.SizeOf(vehInfo);
                    byte[] bytes = new byte[size];

                    fileMapView.ReadArray(0, bytes, 0, bytes.Length);

                    IntPtr ptr = Marshal.AllocHGlobal(bytes.Length);
                    Marshal.Copy(bytes, 0, ptr, bytes.Length);

                    vehInfo = (FSVehInfo)Marshal.PtrToStructure(ptr, typeof(FSVehInfo));

                    Marshal.FreeHGlobal(ptr);
                    
                    // Heading is shifted by π to become the host's yaw.
                    newInfo.Yaw = vehInfo.Heading - Math.PI;
                    newInfo.Pitch = vehInfo.Pitch;
                    newInfo.Roll = vehInfo.Bank;

                    // X and Y are swapped for velocity and position to match the host's axes.
                    newInfo.VelocityY = vehInfo.VelX;
                    newInfo.VelocityX = vehInfo.VelY;
                    newInfo.VelocityZ = vehInfo.VelZ;

                    newInfo.PositionY = vehInfo.PosX;
                    newInfo.PositionX = vehInfo.PosY;
                    newInfo.PositionZ = vehInfo.PosZ;

                    // Accelerations are divided by 9.8 to give g, so 19.6 becomes 2.0.
                    const double GAmp = 1.0d / 9.8;

                    newInfo.Longitudinal = vehInfo.AccelX * GAmp;
                    newInfo.Lateral = vehInfo.AccelY * GAmp;
                    newInfo.Vertical = vehInfo.AccelZ * GAmp;

                    // Spin X and Y are swapped too, with the new X negated.
                    newInfo.SpinY = vehInfo.SpinX;
                    newInfo.SpinX = -vehInfo.SpinY;
                    newInfo.SpinZ = vehInfo.SpinZ;

                    newInfo.Brake = vehInfo.Brake;
                    newInfo.Throttle = vehInfo.Throttle;

                    newInfo.Speed = vehInfo.Speed; 
                    
                    double mag = Math.Sqrt((newInfo.VelocityX * newInfo.VelocityX) + (newInfo.VelocityY * newInfo.VelocityY) + (newInfo.VelocityZ * newInfo.VelocityZ));

                    double velNormX = newInfo.VelocityX / mag;
                    double velNormY = newInfo.VelocityY / mag;
                    double velNormZ = newInfo.VelocityZ / mag;

                    // Slip weight rises linearly to 1 at a speed of 10, so a speed of 5 gives 0.5.
                    double smooth = Math.Min(1.0, mag * 0.1);

                    // Angle between the negated yaw and the direction of horizontal velocity.
                    double angleV = PlatformCommon.TelemetryUtilities.SubtractRadian(-newInfo.Yaw, Math.Atan2(-velNormX, -velNormY));

                    // Slip is kept only above a speed of 1 and within 90 degrees of the heading.
                    // At zero speed the normalized components are NaN, but the speed test sends
                    // that case to 0.
                    if (mag > 1.0 && Math.Abs(angleV) < (Math.PI * 0.5))
                    {
                        newInfo.SlipAngle = angleV * smooth;
                    }
                    else
                    {
                        newInfo.SlipAngle = 0;
                    }

                    // Export time in seconds becomes milliseconds, so 12.5 s gives 12500.
                    newInfo.PacketTime = (long)(vehInfo.Time * 1000.0);

                    // A changed time marks the aircraft on track at once. An unchanged time marks
                    // it off only after 0.25 s without change; in between, the previous flag
                    // stays.
                    if (oldTime != newInfo.PacketTime)
                    {
                        onTrackWatch.Restart();
                        newInfo.IsOnTrack = 1;
                    }
                    else if (onTrackWatch.Elapsed.TotalSeconds > 0.25)
                    {
                        newInfo.IsOnTrack = 0;
                    }

                    oldTime = newInfo.PacketTime;
                }
                else
                {
                    // With no view open, the record is cleared on every poll.
                    newInfo.Reset();
                    newInfo.IsOnTrack = 0;
                }
            }
            catch (Exception)
            {
                // Any read or conversion failure clears the record and marks it off track.
                newInfo.Reset();
                newInfo.IsOnTrack = 0;
            }
        }

        public void Poll()
        {
            PollData();

            // Info is replaced with a new object after every read, so code holding an earlier Info
            // object does not see later polls.
            this.info = new PlatformCommon.TelemetryInfo(this.newInfo);
        }

        public void ShutDown()
        {
            // The view is disposed before the mapping it came from, and both are nulled so a later
            // PollData takes the no-view branch.
            this.fileMapView?.Dispose();
            this.fileMap?.Dispose();
            this.fileMap = null;
            this.fileMapView = null;

            this.isInitialized = false;
        }
    }
}
