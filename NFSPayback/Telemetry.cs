/*
 * Reads driving telemetry for Need For Speed Payback from the game's process memory, with the same
 * flow as the Heat reader but with two pointer chains. Poll throttles PollData to once per 10 ms
 * and then publishes Info from newInfo. PollData scans for two byte signatures once, re-walks a
 * car-data chain and a session-time chain every 5 seconds, and reads an RTCarInfo block. From that
 * block's matrix it derives angles and car-frame acceleration, and status text goes to Options
 * when one is attached.
 */
using PlatformCommon;
using PlatformCommon.Interface;
using PlatformCommon.ProcessMemory;
using static PlatformCommon.ProcessMemory.ProcessMath;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Media.Media3D;

namespace NFSPayback
{
    public class Telemetry
    {
        private IModule _module;
        private bool isInitialized;
        /// <summary>
        /// Becomes true only after both signatures have matched.
        /// </summary>
        private bool pointerLocked;
        /// <summary>
        /// Resolved from the TimeSig match and walked to reach the car data block.
        /// </summary>
        private long pointer;
        /// <summary>
        /// Resolved from the MainSig match and walked to reach the session-time block.
        /// </summary>
        private long timePointer;
        private long resultTime;
        private long result;

        public bool IsInitialized { get { return isInitialized; } }
        private TelemetryInfo info;
        private TelemetryInfo newInfo;

        public TelemetryInfo Info { get { return info; } }

        public TelemetryInfo NewInfo { get { return newInfo; } }

        public Options Options;

        Stopwatch watch;

        private Stopwatch findWatch = Stopwatch.StartNew();
        private Stopwatch intervalWatch = Stopwatch.StartNew();
        private Stopwatch packetWatch = Stopwatch.StartNew();
        private Stopwatch resultWatch = Stopwatch.StartNew();
        private Stopwatch sessionWatch = Stopwatch.StartNew();
        private Stopwatch afterWatch = Stopwatch.StartNew();

        List<TelemetryInfo> lastInfos = new List<TelemetryInfo>();

        public Telemetry(IModule module, string key)
        {
            _module = module;
            info = new TelemetryInfo(key);
            newInfo = new TelemetryInfo(key);
            watch = new Stopwatch();
            watch.Start();
        }

        public void StartUp()
        {
            try
            {
                pointerLocked = false;
                ProcessMemory.Find(_module.ProcessName);
                isInitialized = true;
            }
            catch (Exception)
            {
                isInitialized = false;
            }
        }

        public void ShutDown()
        {
            try
            {
                isInitialized = false;
            }
            catch (Exception) { }
        }

        public void PollData()
        {
            string stat = string.Empty;
            if (ProcessMemory.IsRunning)
            {
                stat += $"Process: Found" + Environment.NewLine;
                try
                {
                    double delta = watch.Elapsed.TotalSeconds - watchTimeLast;
                    watchTimeLast = watch.Elapsed.TotalSeconds;
                    stat += $"Pointer Locked: {pointerLocked.ToString()}" + Environment.NewLine;
                    if (pointerLocked == false)
                    {
                        string MainSig = "48 89 3D ? ? ? ? 8B 48 3C 8B D1";
                        string TimeSig = "48 89 81 10 01 00 00 48 83 B9 08 01 00 00 00 74 10 48 8B D1 48 8B 0D ? ? ? ?";
                        long sigPointer1 = ProcessMemory.FindKey(TimeSig);
                        long sigPointer2 = ProcessMemory.FindKey(MainSig);

                        // The lock is set only when both matches succeed, so a partial match
                        // rescans on the next poll.
                        if (sigPointer1 > 0)
                        {
                            // The absolute address is the position just past the match plus the
                            // signed 32-bit value in its last four bytes.
                            long add = sigPointer1 + ProcessMemory.HexLen(TimeSig);
                            pointer = add + ProcessMemory.GetInt(add - 4);

                            if (sigPointer2 > 0)
                            {
                                // For MainSig the 32-bit value sits at bytes 3 to 6 of the match,
                                // so the base is the match plus 7.
                                long add2 = sigPointer2 + 7;
                                timePointer = add2 + ProcessMemory.GetInt(add2 - 4);
                                pointerLocked = true;
                            }
                        }
                    }
                    else
                    {
                        // Both chains are re-walked every 5 seconds; the cached result and
                        // resultTime are used in between.
                        if (resultWatch.Elapsed.TotalSeconds > 5)
                        {
                            long wrapper = ProcessMemory.GetLong(pointer);
                            long getdata1 = ProcessMemory.GetLong(wrapper + 0x10);
                            long getdata2 = ProcessMemory.GetLong(getdata1 + 0x118);
                            long getdata3 = ProcessMemory.GetLong(getdata2 + 0xF0);

                            result = getdata3;

                            long timeStart = ProcessMemory.GetLong(timePointer);
                            long timeWindow = ProcessMemory.GetLong(timeStart + 0x2D8);
                            long timeSection1 = ProcessMemory.GetLong(timeWindow + 0x170);
                            long timeSection2 = ProcessMemory.GetLong(timeSection1 + 0x40);
                            long timeSection3 = ProcessMemory.GetLong(timeSection2 + 8);

                            resultTime = timeSection3;

                            ptrSearch = string.Empty;
                            ptrSearch += "Time Pointer: " + timePointer.ToString("X") + Environment.NewLine;
                            ptrSearch += "Main Pointer: " + pointer.ToString("X") + Environment.NewLine;
                            resultWatch.Restart();
                        }

                        // If either chain ends at zero, reading stops, and the debug text is
                        // flushed here because the update at the end of the method is skipped.
                        if (result == 0 || resultTime == 0)
                        {
                            if (Options != null)
                                Options.UpdateData(stat);

                            newInfo.IsOnTrack = 0;
                            return;
                        }

                        stat += ptrSearch;
                        long timeAdd = resultTime + 0x60;

                        double sessionTime = ProcessMemory.GetFloat(timeAdd);
                        bool sessionMoved = true;
                        // The car counts as moving unless the session time has been identical for
                        // more than one second.
                        if (sessionTime == sessionTimeLast)
                        {
                            if (sessionWatch.Elapsed.TotalSeconds > 1)
                                sessionMoved = false;
                        }
                        else
                        {
                            sessionWatch.Restart();
                        }

                        bool sessionTimeTest = true;
                        newInfo.IsOnTrack = Convert.ToByte(sessionMoved & sessionTimeTest);

                        double dt = sessionTime - sessionTimeLast;
                        sessionTimeLast = sessionTime;
                        // Session time times 1000, e.g. 3.25 gives 3250.
                        newInfo.PacketTime = (long)(sessionTime * 1000);

                        // A zero step would divide by zero below, so newInfo keeps its previous
                        // values.
                        if (dt == 0)
                        {
                            return;
                        }

                        // The whole RTCarInfo block at result is fetched with one Get call; only
                        // Matrix and Velocity are used afterwards.
                        carInfo = ProcessMemory.Get<RTCarInfo>(result);

                        // Yaw compares m11 with m13, e.g. m11=1 and m13=0 gives π/2. Roll and
                        // pitch compare m12 and m32 with the horizontal length of rows one and
                        // three, e.g. m12=0 gives roll 0.
                        newInfo.Yaw = Math.Atan2(carInfo.Matrix.m11, carInfo.Matrix.m13);
                        newInfo.Roll = Math.Atan2(carInfo.Matrix.m12, Math.Sqrt(carInfo.Matrix.m11 * carInfo.Matrix.m11 + carInfo.Matrix.m13 * carInfo.Matrix.m13));
                        newInfo.Pitch = Math.Atan2(carInfo.Matrix.m32, Math.Sqrt(carInfo.Matrix.m31 * carInfo.Matrix.m31 + carInfo.Matrix.m33 * carInfo.Matrix.m33));
                        // The fourth matrix row holds the position; as with velocity, game Y and Z
                        // are swapped when stored.
                        newInfo.PositionX = carInfo.Matrix.m41;
                        newInfo.PositionY = carInfo.Matrix.m43;
                        newInfo.PositionZ = carInfo.Matrix.m42;
                        newInfo.VelocityX = carInfo.Velocity.X;
                        newInfo.VelocityY = carInfo.Velocity.Z;
                        newInfo.VelocityZ = carInfo.Velocity.Y;

                        // World acceleration is the velocity change over the session-time step;
                        // lastSpd starts at zero, so the first sample equals velocity over dt.
                        Vector3D acceleration = ((carInfo.Velocity.ToVector3D() - lastSpd) / dt);
                        lastSpd = carInfo.Velocity.ToVector3D();

                        // Each matrix row is dotted with the acceleration to give car-frame parts:
                        // row one lateral, row two vertical, row three longitudinal. With an
                        // identity matrix these are X, Y and Z unchanged.
                        double lat = (carInfo.Matrix.m11 * acceleration.X
                        + carInfo.Matrix.m12 * acceleration.Y
                        + carInfo.Matrix.m13 * acceleration.Z);

                        double vrt = (carInfo.Matrix.m21 * acceleration.X
                        + carInfo.Matrix.m22 * acceleration.Y
                        + carInfo.Matrix.m23 * acceleration.Z);

                        double lon = (carInfo.Matrix.m31 * acceleration.X
                        + carInfo.Matrix.m32 * acceleration.Y
                        + carInfo.Matrix.m33 * acceleration.Z);

                        newInfo.Lateral = TelemetryUtilities.MS2ToGee(lat);
                        newInfo.Longitudinal = TelemetryUtilities.MS2ToGee(lon);
                        newInfo.Vertical = TelemetryUtilities.MS2ToGee(vrt);
                    }
                }
                catch (Exception)
                {
                    // Any failed read clears all values and marks the car off track.
                    newInfo.Reset();
                    newInfo.IsOnTrack = 0;
                }
            }
            else
            {
                stat += $"Process: Not Found" + Environment.NewLine;
                // The process is looked for at most once per second, and the lock is dropped so
                // both signatures are searched again when it returns.
                if (findWatch.Elapsed.TotalSeconds > 1)
                {
                    ProcessMemory.Find(_module.ProcessName);
                    findWatch.Restart();
                }

                pointerLocked = false;
                newInfo.Reset();
                newInfo.IsOnTrack = 0;
            }
            if (Options != null)
            {
                Options.UpdateData(stat);
            }
        }
        /// <summary>
        /// Previous session time, used for the pause check and the time step.
        /// </summary>
        private double sessionTimeLast;
        private double watchTimeLast;

        private RTCarInfo carInfo;
        /// <summary>
        /// Previous world velocity for differencing; zero until the first sample.
        /// </summary>
        private Vector3D lastSpd = new Vector3D(0, 0, 0);

        /// <summary>
        /// Chain debug text, rebuilt on each 5-second walk and appended to the status of every poll
        /// that reaches the car read.
        /// </summary>
        private string ptrSearch = string.Empty;

        public void Poll()
        {
            // PollData runs at most every 10 ms, yet Info is rebuilt from newInfo on every call.
            if (afterWatch.Elapsed.TotalMilliseconds >= 10)
            {
                PollData();
                afterWatch.Restart();
            }
            info = new TelemetryInfo(newInfo);
        }

        /// <summary>
        /// Filled by ProcessMemory.Get from the car-data chain result; only Matrix and Velocity are
        /// read from it.
        /// </summary>
        public struct RTCarInfo
        {
            public Matrix4x4f Matrix;
            public Vector4f Unk1;
            public Vector4f Unk2;
            public Vector4f Unk3;
            public Vector4f Velocity;
        }
    }
}
