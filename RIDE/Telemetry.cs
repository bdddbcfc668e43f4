/*
 * Reads live motion and driver-input values from the game process named by the module into a
 * TelemetryInfo. Poll runs PollData at most once every 10 ms, then rebuilds info from newInfo, so
 * Info and NewInfo are separate objects. PollData first scans the process for a byte pattern to
 * get a base address. After that it walks pointer chains from that address to control, physics and
 * engine blocks, at most every five seconds, and reads values from the cached block addresses on
 * every call. It builds a status text as it goes and pushes it to Options when one is attached.
 */
using PlatformCommon;
using PlatformCommon.ProcessMemory;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Media.Media3D;
using static PlatformCommon.ProcessMemory.ProcessMath;

namespace RIDE
{
    public class Telemetry
    {
        private PlatformCommon.Interface.IModule _module;

        /// <summary>
        /// Address worked out from the pattern match; every pointer chain walked in PollData starts
        /// here.
        /// </summary>
        private long pointer;
        private long result;
        /// <summary>
        /// The end addresses of the chains are kept between five-second walks, and every read
        /// between walks uses them as they are.
        /// </summary>
        private long physPointer;
        private long physPointer2;
        private long controlPointer;
        private long timePointer;
        private long enginePointer;
        private Vector3D velocityLast;

        private bool isInitialized = false;

        private Stopwatch watch;
        /// <summary>
        /// Limits the search for the process to once a second while it is not running.
        /// </summary>
        private Stopwatch findWatch = Stopwatch.StartNew();
        private Stopwatch intervalWatch = Stopwatch.StartNew();
        private Stopwatch packetWatch = Stopwatch.StartNew();
        /// <summary>
        /// Starts when the object is built and is restarted only after a chain walk, so the first
        /// walk after locking happens once five seconds have passed since construction.
        /// </summary>
        private Stopwatch resultWatch = Stopwatch.StartNew();
        /// <summary>
        /// Measures how long the session time has stayed the same.
        /// </summary>
        private Stopwatch sessionWatch = Stopwatch.StartNew();
        /// <summary>
        /// Limits PollData to one run per 10 ms.
        /// </summary>
        private Stopwatch afterWatch = Stopwatch.StartNew();

        private List<TelemetryInfo> lastInfos = new List<TelemetryInfo>();

        private TelemetryInfo info;
        private TelemetryInfo newInfo;

        private RTCarInfo carInfo = new RTCarInfo();

        public Options Options;

        public enum GameVersion
        {
            None
        }

        public TelemetryInfo Info
        {
            get { return info; }
        }

        public TelemetryInfo NewInfo
        {
            get { return newInfo; }
        }

        public bool IsInitialized
        {
            get { return isInitialized; }
        }
        /// <summary>
        /// Stays false until the pattern is found. StartUp clears it, and so does any poll where
        /// the process is not running, which forces a new scan.
        /// </summary>
        private bool pointerLocked = false;

        private GameVersion mGameVersion;

        private string ptrSearch = String.Empty;

        private double sessionTimeLast = 0;

        public Telemetry(PlatformCommon.Interface.IModule module, string key)
        {
            _module = module;

            info = new TelemetryInfo(key);
            newInfo = new TelemetryInfo(key);

            watch = new Stopwatch();
            watch.Start();
        }

        public void StartUp()
        {
            // An exception from Find is swallowed and leaves the module not initialized.
            try
            {
                pointerLocked = false;

                ProcessMemory.Find(_module.ProcessName);

                isInitialized = true;
            }
            catch (Exception exc)
            {
                isInitialized = false;
            }
        }

        public void ShutDown()
        {
            // Clears only the flag. Cached addresses and pointerLocked stay as they are, which is
            // why StartUp clears pointerLocked.
            try
            {
                isInitialized = false;
            }
            catch (Exception exc)
            {
            }
        }

        public void PollData()
        {
            var workingString = String.Empty;

            if (ProcessMemory.IsRunning)
            {
                workingString += "Process: Found" + Environment.NewLine;
                try
                {
                    // Calls per second, taken from the time since the previous call; for example,
                    // 20 ms gives 1000 / 20 = 50. Restarting the stopwatch makes each call measure
                    // only its own interval.
                    var updateRate = 1000.0 / watch.Elapsed.TotalMilliseconds;
                    watch.Restart();

                    workingString += "Game Version: " + mGameVersion.ToString() + Environment.NewLine;
                    workingString += "Pointer Locked: " + pointerLocked.ToString() + Environment.NewLine;

                    if (!pointerLocked)
                    {
                        var searchPattern = "48 89 3D ? ? ? ? C7 05 ? ? ? ? 00 00 B4 42 89 05";
                        var pointerAddress = ProcessMemory.FindKey(searchPattern);

                        // A result of zero or less counts as no match, and the scan runs again on
                        // the next call.
                        if (pointerAddress > 0)
                        {
                            // The 32-bit value stored just before byte 7 of the match is an offset
                            // from that byte. For example, a match at 0x1000 holding 0x200 gives
                            // 0x1007 + 0x200 = 0x1207.
                            var aob = pointerAddress + 0x7;
                            pointer = aob + ProcessMemory.GetInt(aob - 0x4);
                            pointerLocked = true;
                            result = 0;
                        }
                    }
                    else
                    {
                        // The lock is set on one call and the chain is walked no earlier than the
                        // next call; until then, the addresses from the previous walk are used.
                        if (resultWatch.Elapsed.TotalSeconds > 5)
                        {
                            var level1 = ProcessMemory.GetLong(pointer);

                            var level2 = ProcessMemory.GetLong(level1 + 0x30);

                            var level3 = ProcessMemory.GetLong(level2 + 0x908);
                            // The session time is read from this block further down.
                            controlPointer = ProcessMemory.GetLong(level3 + 0xD8);

                            // The chain branches at level3 + 0xE0. One branch leads to the pose
                            // and velocity block, one to the acceleration source, and one to the
                            // engine block.
                            var level4_A = ProcessMemory.GetLong(level3 + 0xE0);

                            var wmPointer = ProcessMemory.GetLong(level4_A + 0x9B0);
                            var rootPointer = ProcessMemory.GetLong(wmPointer + 0x1E0);
                            var vehPointer = ProcessMemory.GetLong(rootPointer + 0x988);
                            var phyClass = ProcessMemory.GetLong(vehPointer + 0x1E0);

                            physPointer = ProcessMemory.GetLong(phyClass + 0x28);

                            var phyClass2 = ProcessMemory.GetLong(level4_A + 0xA0);

                            physPointer2 = ProcessMemory.GetLong(phyClass2 + 0x738);

                            var level4_B = ProcessMemory.GetLong(level3 + 0xE0);

                            var level5_B = ProcessMemory.GetLong(level4_B + 0x20);

                            var engine = ProcessMemory.GetLong(level5_B + 0x118);

                            var engineClass = ProcessMemory.GetLong(engine + 0x990);

                            enginePointer = engineClass;

                            // The text lists every address in the walk. It is kept so that status
                            // output between walks still shows the last chain.
                            ptrSearch = String.Empty;
                            ptrSearch += "Main Pointer: " + pointer.ToString("X") + Environment.NewLine;
                            ptrSearch += "Base Level 1: " + level1.ToString("X") + Environment.NewLine;
                            ptrSearch += "Base Level 2: " + level2.ToString("X") + Environment.NewLine;
                            ptrSearch += "Base Level 3: " + level3.ToString("X") + Environment.NewLine;
                            ptrSearch += "Phys Level 1: " + level4_A.ToString("X") + Environment.NewLine;
                            ptrSearch += "Phys Level 2: " + wmPointer.ToString("X") + Environment.NewLine;
                            ptrSearch += "Phys Level 3: " + vehPointer.ToString("X") + Environment.NewLine;
                            ptrSearch += "Phys Level 4: " + physPointer.ToString("X") + Environment.NewLine;
                            ptrSearch += "Engine Level 1: " + level4_B.ToString("X") + Environment.NewLine;
                            ptrSearch += "Engine Level 2: " + level5_B.ToString("X") + Environment.NewLine;
                            ptrSearch += "Engine Level 3: " + engine.ToString("X") + Environment.NewLine;
                            ptrSearch += "Engine Level 4: " + engineClass.ToString("X") + Environment.NewLine;

                            resultWatch.Restart();
                        }

                        workingString += ptrSearch;
                        workingString += "Result: " + result.ToString("X") + Environment.NewLine;

                        // A zero physics address means the chain did not resolve. Status is pushed
                        // to Options here because the early return skips the push at the end.
                        if (physPointer == 0)
                        {
                            newInfo.IsOnTrack = 0;
                            workingString += "OnTrack: " + Convert.ToBoolean(newInfo.IsOnTrack).ToString() + Environment.NewLine;
                            if (Options != null)
                                Options.UpdateData(workingString);
                            return;
                        }
                        else
                            newInfo.IsOnTrack = 1;

                        // If the session time has not changed for more than a second, IsOnTrack
                        // drops to 0; any change restarts the timer and keeps it at 1.
                        double time = ProcessMemory.GetFloat(controlPointer + 0x114);
                        var liveTiming = true;
                        if (time == sessionTimeLast)
                        {
                            if (sessionWatch.Elapsed.TotalSeconds > 1)
                                liveTiming = false;
                        }
                        else
                            sessionWatch.Restart();
                        
                        newInfo.IsOnTrack = Convert.ToByte(liveTiming);

                        double increment = time - sessionTimeLast;

                        sessionTimeLast = time;

                        // Seconds to whole milliseconds, truncated: 12.3456 becomes 12345.
                        newInfo.PacketTime = (Int64)(time * 1000);

                        // The block at physPointer + 0x90 is read as RTCarInfo, so the struct's
                        // field order and types decide where each value is taken from.
                        carInfo = ProcessMemory.Get<RTCarInfo>(physPointer + 0x90);

                        var worldAccel = new Vector3f();
                        worldAccel = ProcessMemory.Get<Vector3f>(physPointer2 + 0x934);

                        var rot = new Vector3f();
                        // Euler angles are taken from the car quaternion in z-x-y order, and each
                        // one is negated when stored.
                        quaternion2Euler(carInfo.Quat, ref rot, RotSeq.zxy);
                        newInfo.Roll = -rot.Y;
                        newInfo.Pitch = -rot.X;
                        newInfo.Yaw = -rot.Z;

                        // Scaled by 0.01; for example, 12345 becomes 123.45. Velocity below uses
                        // the same factor.
                        newInfo.PositionX = carInfo.Pos.X * 0.01;
                        newInfo.PositionY = carInfo.Pos.Y * 0.01;
                        newInfo.PositionZ = carInfo.Pos.Z * 0.01;

                        var velMult = 0.01;
                        newInfo.VelocityX = carInfo.Velocity.X * velMult;
                        newInfo.VelocityY = carInfo.Velocity.Y * velMult;
                        newInfo.VelocityZ = carInfo.Velocity.Z * velMult;

                        // The world-frame acceleration is scaled by a fixed factor, then rotated
                        // by the inverse of the car's orientation into the car's own frame. Local
                        // X feeds Longitudinal, Y feeds Lateral and Z feeds Vertical.
                        var quat = carInfo.Quat.ToQuaternion();
                        quat.Invert();
                        var inverseRotation = new Matrix3D();
                        inverseRotation.Rotate(quat);
                        var localAccel = inverseRotation.Transform(worldAccel.ToVector3D() * 0.0001331974176010873);

                        newInfo.Lateral = -TelemetryUtilities.MS2ToGee(localAccel.Y);
                        newInfo.Longitudinal = TelemetryUtilities.MS2ToGee(localAccel.X);
                        // Subtracting 1 makes a Z reading of exactly 1 g report as 0.
                        newInfo.Vertical = TelemetryUtilities.MS2ToGee(localAccel.Z) - 1;

                        newInfo.SpinX = -TelemetryUtilities.DegToRad(carInfo.Spin.X);
                        newInfo.SpinY = -TelemetryUtilities.DegToRad(carInfo.Spin.Y);
                        newInfo.SpinZ = -TelemetryUtilities.DegToRad(carInfo.Spin.Z);

                        newInfo.Throttle = ProcessMemory.GetFloat(enginePointer + 0x268);
                        newInfo.Brake = ProcessMemory.GetFloat(enginePointer + 0x26C);
                        // The stored gear value plus one, so a stored 0 reports gear 1.
                        newInfo.Gear = ProcessMemory.GetInt(enginePointer + 0x28C) + 1;
                        newInfo.RPM = ProcessMemory.GetFloat(enginePointer + 0x27C);
                        newInfo.Speed = TelemetryUtilities.KMHToMS(ProcessMemory.GetFloat(enginePointer + 0x284));
                        // A single byte, so ABS ranges from 0 to 255.
                        newInfo.ABS = Convert.ToDouble(ProcessMemory.GetByte(enginePointer + 0xD68));
                    }
                }
                catch (Exception exc)
                {
                    // Any failed read clears newInfo and marks the car off track. pointerLocked
                    // stays set, so the cached addresses keep being used until the next
                    // five-second walk.
                    newInfo.Reset();
                    newInfo.IsOnTrack = 0;
                }
            }
            else
            {
                workingString += "Process: Not Found" + Environment.NewLine;
                // While the process is absent, the search is retried once a second rather than on
                // every poll.
                if (findWatch.Elapsed.TotalSeconds > 1)
                {
                    ProcessMemory.Find(_module.ProcessName);
                    findWatch.Restart();
                }

                // Clearing the lock forces a new pattern scan once the process is found again,
                // instead of reusing addresses from the earlier process.
                pointerLocked = false;

                newInfo.Reset();
                newInfo.IsOnTrack = 0;

            }

            if (Options != null)
                Options.UpdateData(workingString);
        }

        public void Poll()
        {
            // When PollData is skipped, info is still rebuilt from the current newInfo on every
            // call.
            if (afterWatch.Elapsed.TotalMilliseconds >= 10)
            {
                PollData();
                afterWatch.Restart();
            }

            info = new TelemetryInfo(newInfo);
        }

        /// <summary>
        /// Mirrors a block of game memory. Unk1, Unk2 and UnkF1 are never read, but removing or
        /// resizing them would shift where Velocity and Spin are read from.
        /// </summary>
        public struct RTCarInfo
        {
            public Quaternionf Quat;

            public Vector3f Pos;
            public Vector4f Unk1;

            public Vector4f Unk2;
            public float UnkF1;

            public Vector4f Velocity;

            public Vector4f Spin;
        }
    }
}
