/*
 * Reads car state directly from the running game's process memory and converts it into the host's
 * telemetry record. StartUp searches for the process by the module's process name. Poll runs
 * PollData at most every 10 ms and then replaces Info with a new record built from newInfo.
 * PollData locates two addresses by byte-pattern search, re-reads a main pointer every 5 seconds,
 * and, while the game timer advances, reads position, orientation matrix, velocities,
 * accelerations and inputs at fixed offsets from that pointer. Several values are differences
 * against vectors stored by the previous poll, and each poll's status text goes to Options once
 * the host has requested them.
 */
using PlatformCommon;
using PlatformCommon.Interface;
using PlatformCommon.ProcessMemory;
using static PlatformCommon.ProcessMemory.ProcessMath;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Media.Media3D;

namespace CMR2
{
    public class Telemetry
    {
        public Options Options;

        /// <summary>
        /// Module whose ProcessName is used for every process search.
        /// </summary>
        private IModule _module;

        #region Public Properties

        public bool IsInitialized { get { return this.isInitialized; } }
        public TelemetryInfo Info { get { return this.info; } }
        public TelemetryInfo NewInfo { get { return this.newInfo; } }

        #endregion

        #region Private Properties

        /// <summary>
        /// pointer and timePointer are read once the byte patterns match and are kept until the
        /// process is lost, which clears pointerLocked and forces a new search.
        /// </summary>
        private long pointer;
        private long timePointer;
        private long controlPointer;
        private long timeOffset;
        private long dataOffset;
        private long rpmOffset;

        /// <summary>
        /// Refreshed every 5 seconds from pointer and timePointer; until the first refresh, result
        /// is 0 and PollData reports off track.
        /// </summary>
        private long resultTime;
        private long result;
        private string strResult = string.Empty;

        private bool gameRan;
        private bool isInitialized;
        private bool patched;
        private bool pointerLocked;

        private TelemetryInfo info;
        private TelemetryInfo newInfo;

        /// <summary>
        /// findWatch limits process searches to once a second, resultWatch limits pointer refreshes
        /// to every 5 s, sessionWatch measures how long the game timer has stood still, and
        /// afterWatch spaces polls 10 ms apart.
        /// </summary>
        private Stopwatch findWatch = Stopwatch.StartNew();
        private Stopwatch intervalWatch = Stopwatch.StartNew();
        private Stopwatch packetWatch = Stopwatch.StartNew();
        private Stopwatch resultWatch = Stopwatch.StartNew();
        private Stopwatch sessionWatch = Stopwatch.StartNew();
        private Stopwatch afterWatch = Stopwatch.StartNew();
        private Stopwatch deltaWatch = Stopwatch.StartNew();

        private List<TelemetryInfo> lastInfo = new List<TelemetryInfo>();

        private int modeLast;
        private GameVersion gameVersion = GameVersion.None;

        /// <summary>
        /// Last game timer value in seconds; it is used both for the pause test and as the time
        /// step of every difference below.
        /// </summary>
        double sessionTimeLast = 0.0d;
        double watchTimeLast = 0.0d;

        RTCarData carData;
        RTCarData2 carData2;
        RTCarData3 carData3;
        RTCarData4 carData4;
        /// <summary>
        /// Previous-poll vectors for the finite differences. They start at zero, so the first
        /// differences after locking are taken against the origin.
        /// </summary>
        private Vector3D lastSpd;
        private Vector3D lastSpd2;
        private Vector3D lastPos;
        private Vector3D lastPosSpd;

        #endregion

        #region Constructor

        public Telemetry(IModule module, string key)
        {
            this._module = module;

            this.info = new TelemetryInfo(key);
            this.newInfo = new TelemetryInfo(key);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Clears the lock so the pattern search runs again. isInitialized becomes true unless Find
        /// throws, and PollData keeps searching while the process is not running.
        /// </summary>
        public void StartUp()
        {
            try
            {
                this.patched = false;
                this.pointerLocked = false;

                ProcessMemory.Find(_module.ProcessName);

                isInitialized = true;
            }
            catch (Exception)
            {
                isInitialized = false;
            }
        }

        /// <summary>
        /// Only clears the flag.
        /// </summary>
        public void ShutDown()
        {
            try
            {
                isInitialized = false;
            }
            catch (Exception) { }
        }

        public enum GameVersion
        {
            None,
            Forza6,
            Forza7
        }

        /// <summary>
        /// Consecutive integer vectors read in one call at result + 0x408; PollData uses Velocity,
        /// Spin and Velocity3, and field order decides which memory each maps to.
        /// </summary>
        public struct RTCarData
        {
            public Vector3i Velocity;
            public Vector3i Velocity2;
            public Vector3i Spin;
            public Vector3i Velocity3;
            public Vector3i Velocity4;
            public Vector3i Velocity5;
            public Vector3i Velocity6;
            public Vector3i Velocity7;
        }

        public struct RTCarData2
        {
            /// <summary>
            /// Integer matrix, scaled by 1/65536 into the orientation matrix.
            /// </summary>
            public Matrix3x3i Mat;
        }

        /// <summary>
        /// Three integer vectors read at result + 0x648, each scaled by 1/262144.
        /// </summary>
        public struct RTCarData3
        {
            public Vector3i Accel;
            public Vector3i Accel2;
            public Vector3i Accel3;
        };

        public struct RTCarData4
        {
            public int accelX1, accelX2;
            public int accelY1, accelY2;
            public int accelZ1, accelZ2;
        }

        public void PollData()
        {
            int deltaMS = 0;
            string debugString = string.Empty;

            // Each branch adds status lines to debugString, which is handed to Options at every
            // exit point.
            if (ProcessMemory.IsRunning)
            {
                debugString += "Process: Found" + Environment.NewLine;
                
                try
                {
                    double interval = deltaWatch.Elapsed.TotalSeconds - watchTimeLast;
                    watchTimeLast = deltaWatch.Elapsed.TotalSeconds;

                    debugString += "Game Version: " + gameVersion.ToString() + Environment.NewLine;
                    debugString += "Pointer Locked: " + pointerLocked.ToString() +  Environment.NewLine;

                    // Each poll rescans until both patterns are found; the pointer locks only when
                    // the second one matches as well.
                    if (!pointerLocked)
                    {
                        string sigString = "A1 ? ? ? ? 53 56 57 33 DB 33 F6 33 FF 33 C9";
                        string sigString2 = "2B 04 B5 ? ? ? ? 89 04 B5 ? ? ? ? 5E C2 04 00";

                        long sigOffset = ProcessMemory.FindKey(sigString);
                        long sigOffset2 = ProcessMemory.FindKey(sigString2);

                        if (sigOffset > 0)
                        {
                            long ptrOffset = sigOffset + 5;
                            // Reads the 4-byte value at sigOffset + 1, where the first pattern's
                            // wildcards sit.
                            pointer = ProcessMemory.GetInt(ptrOffset - 4);

                            if (sigOffset2 > 0)
                            {
                                long ptrOffset2 = sigOffset2 + 7;
                                // Likewise reads timePointer at sigOffset2 + 3, the position of
                                // the second pattern's first wildcards.
                                timePointer = ProcessMemory.GetInt(ptrOffset2 - 4);
                                pointerLocked = true;
                            }
                        }
                    }
                    else
                    {
                        // The main pointer is re-read only every 5 s, so a changed address is
                        // picked up with up to 5 s of delay. resultWatch starts at construction,
                        // so no car data is read earlier than 5 s after that.
                        if (resultWatch.Elapsed.TotalSeconds > 5.0d)
                        {
                            this.result = ProcessMemory.GetUInt(pointer);

                            resultTime = timePointer;
                            strResult = string.Empty;
                            strResult += "Time Pointer: " + timePointer.ToString("X") + Environment.NewLine;
                            strResult += "Main Pointer: " + pointer.ToString("X") + Environment.NewLine;
                            resultWatch.Restart();
                        }

                        debugString += strResult;

                        // A zero main pointer leaves nothing to read, so the poll reports off
                        // track and stops.
                        if (result == 0)
                        {
                            if (this.Options != null)
                            {
                                this.Options.UpdateData(debugString);
                            }

                            newInfo.IsOnTrack = 0;

                            return;
                        }

                        long sessionOffset = this.resultTime + 32;

                        // The value 32 bytes past the time pointer is divided by 100, so a raw
                        // 12345 becomes 123.45 s and a packet time of 123450 ms.
                        double gameTimer = ProcessMemory.GetUInt(sessionOffset) / 100.0d;

                        bool changed = true;

                        // An unchanged timer turns IsOnTrack off only after standing still for
                        // over 1 s, so a repeated value within a second keeps the car on track.
                        if (gameTimer == sessionTimeLast)
                        {
                            if (sessionWatch.Elapsed.TotalSeconds > 1.0d)
                            {
                                changed = false;
                            }
                        }
                        else
                        {
                            sessionWatch.Restart();
                        }

                        bool isRacing = true;
                       
                        this.newInfo.IsOnTrack = Convert.ToByte(changed & isRacing);

                        // The time step for all differences below comes from the game timer, not a
                        // stopwatch, so it stops when the game timer stops.
                        double interval2 = gameTimer - sessionTimeLast;
                        sessionTimeLast = gameTimer;

                        newInfo.PacketTime = (long)((gameTimer) * 1000);

                        // don't update if game is paused
                        if (interval2 == 0.0)
                        {
                            // Returning here also avoids dividing by a zero step below, and the
                            // last car values stay in newInfo.
                            if (this.Options != null)
                            {
                                this.Options.UpdateData(debugString);
                            }

                            return;
                        }

                        long cd1Offset = result + 0x408;
                        carData = ProcessMemory.Get<RTCarData>(cd1Offset);

                        cd1Offset = result + 0x2D0;
                        Vector3i rawPos = ProcessMemory.Get<Vector3i>(cd1Offset);

                        // this is the matrix
                        cd1Offset = result + 0x360;
                        carData2 = ProcessMemory.Get<RTCarData2>(cd1Offset);

                        cd1Offset = result + 0x648;
                        carData3 = ProcessMemory.Get<RTCarData3>(cd1Offset);

                        // Raw integers are scaled by 1/65536 for the matrix and by 1/262144 for
                        // position.
                        Matrix3x3f mat2 = carData2.Mat.ToMatrix3x3f(1.0f / (1 << 16));
                        Vector3D pos = rawPos.ToVector3D((1.0f / (1 << 18)));
                        newInfo.PositionX = pos.X;
                        // Y and Z are swapped into the host's axes.
                        newInfo.PositionY = pos.Z;
                        newInfo.PositionZ = pos.Y;
                        // Position change per second of game time, then rotated by the matrix into
                        // pos3; lastPos is updated at once for the next poll.
                        Vector3D pos2 = (pos - lastPos) / interval2;
                        lastPos = pos;
                        Vector3D pos3 = new Vector3D((mat2.m11 * pos2.X + mat2.m12 * pos2.Y + mat2.m13 * pos2.Z),
                                                  (mat2.m21 * pos2.X + mat2.m22 * pos2.Y + mat2.m23 * pos2.Z),
                                                  (mat2.m31 * pos2.X + mat2.m32 * pos2.Y + mat2.m33 * pos2.Z));

                        // Yaw comes from the first row's X and Z entries, pitch from its Y entry
                        // against their horizontal length, and roll the same way from the third
                        // row.
                        newInfo.Yaw = -Math.Atan2(mat2.m11, mat2.m13);
                        newInfo.Pitch = Math.Atan2(mat2.m12, Math.Sqrt(mat2.m11 * mat2.m11 + mat2.m13 * mat2.m13));
                        newInfo.Roll = Math.Atan2(mat2.m32, Math.Sqrt(mat2.m31 * mat2.m31 + mat2.m33 * mat2.m33));

                        // Velocities are scaled by 1/2200, so a raw 4400 becomes 2.0.
                        Vector3D localV = carData.Velocity.ToVector3D(1.0f / 2200.0f);
                        Vector3D localV2 = carData.Velocity3.ToVector3D(1.0f / 2200.0f);

                        newInfo.VelocityX = localV.X;
                        newInfo.VelocityY = localV.Z;
                        newInfo.VelocityZ = localV.Y;

                        // Both velocity vectors are rotated by the same matrix; posSpd gives the
                        // speed and, once differenced, the lateral g.
                        Vector3D posSpd = new Vector3D((mat2.m11 * localV.X + mat2.m12 * localV.Y + mat2.m13 * localV.Z),
                                                    (mat2.m21 * localV.X + mat2.m22 * localV.Y + mat2.m23 * localV.Z),
                                                    (mat2.m31 * localV.X + mat2.m32 * localV.Y + mat2.m33 * localV.Z));
                        Vector3D posSpd2 = new Vector3D((mat2.m11 * localV2.X + mat2.m12 * localV2.Y + mat2.m13 * localV2.Z),
                                                    (mat2.m21 * localV2.X + mat2.m22 * localV2.Y + mat2.m23 * localV2.Z),
                                                    (mat2.m31 * localV2.X + mat2.m32 * localV2.Y + mat2.m33 * localV2.Z));

                        // Each difference divides by the game-time step and then stores the
                        // current vector, so every poll with a nonzero step updates all three
                        // stored vectors.
                        Vector3D posSpd3 = (pos3 - lastPosSpd) / interval2;
                        lastPosSpd = pos3;

                        Vector3D posSpd4 = (posSpd2 - lastSpd2) / interval2;
                        lastSpd2 = posSpd2;


                        Vector3D posSpd5 = (posSpd - lastSpd) / interval2;
                        lastSpd = posSpd;

                        double spinM = 2200.0d;

                        // Spin is scaled by 1/2200 like velocity, with Y and Z swapped and the new
                        // Z negated.
                        newInfo.SpinX = carData.Spin.X / spinM;
                        newInfo.SpinY = carData.Spin.Z / spinM;
                        newInfo.SpinZ = -carData.Spin.Y / spinM;

                        Vector3D localA = carData3.Accel.ToVector3D((1.0f / (1 << 18)));
                        Vector3D localA2 = carData3.Accel2.ToVector3D((1.0f / (1 << 18)));
                        Vector3D localA3 = carData3.Accel3.ToVector3D((1.0f / (1 << 18)));

                        Vector3D posA = new Vector3D((mat2.m11 * localA.X + mat2.m12 * localA.Y + mat2.m13 * localA.Z),
                                                  (mat2.m21 * localA.X + mat2.m22 * localA.Y + mat2.m23 * localA.Z),
                                                  (mat2.m31 * localA.X + mat2.m32 * localA.Y + mat2.m33 * localA.Z));
                        Vector3D posA2 = new Vector3D((mat2.m11 * localA2.X + mat2.m12 * localA2.Y + mat2.m13 * localA2.Z),
                                                  (mat2.m21 * localA2.X + mat2.m22 * localA2.Y + mat2.m23 * localA2.Z),
                                                  (mat2.m31 * localA2.X + mat2.m32 * localA2.Y + mat2.m33 * localA2.Z));
                        Vector3D posA3 = new Vector3D((mat2.m11 * localA3.X + mat2.m12 * localA3.Y + mat2.m13 * localA3.Z),
                                                  (mat2.m21 * localA3.X + mat2.m22 * localA3.Y + mat2.m23 * localA3.Z),
                                                  (mat2.m31 * localA3.X + mat2.m32 * localA3.Y + mat2.m33 * localA3.Z));

                        // The three g values come from different sources: lateral from the change
                        // in rotated velocity, longitudinal from the rotated first acceleration
                        // vector, and vertical from the second difference of position.
                        newInfo.Lateral = -TelemetryUtilities.MS2ToGee(posSpd5.Z);
                        newInfo.Longitudinal = TelemetryUtilities.MS2ToGee(posA.X);
                        newInfo.Vertical = TelemetryUtilities.MS2ToGee(posSpd3.Y);

                        // Speed is the X component of the rotated velocity, in the units left by
                        // the 1/2200 scale.
                        newInfo.Speed = posSpd.X;

                        double rpmM = 86.0d;

                        // Raw value divided by 86.
                        newInfo.RPM = ProcessMemory.GetInt(this.result + 0x79c) / rpmM;

                        // The stored byte plus one gives the gear, and a result of 8 is turned
                        // into 0.
                        newInfo.Gear = ProcessMemory.GetByte(this.result + 0xb20) + 1;

                        if (newInfo.Gear == 8.0d)
                        {
                            newInfo.Gear = 0.0d;
                        }

                        byte steer = ProcessMemory.GetByte(this.result + 0x1d0);
                        byte steer2 = ProcessMemory.GetByte(this.result + 0x1d1);

                        byte throttle = ProcessMemory.GetByte(this.result + 0x1d2);
                        byte brake = ProcessMemory.GetByte(this.result + 0x1d3);

                        double inputScale = (1.0d / 63.0d);

                        // Input bytes are scaled so 63 gives 1.0; steering subtracts the first
                        // byte from the second, so steer 63 with steer2 0 gives -1.0.
                        newInfo.Steering = -steer * inputScale + (steer2 * inputScale);
                        newInfo.Throttle = throttle * inputScale;
                        newInfo.Brake = brake * inputScale;
                    }
                }
                catch (Exception)
                {
                    // A failed read marks the car off track and still falls through to the status
                    // update below.
                    newInfo.IsOnTrack = 0;
                }
            }
            else
            {
                debugString += "Process: Not Found" + Environment.NewLine;

                // While the process is missing, it is searched for at most once a second, and the
                // pattern lock is dropped so both addresses are found anew.
                if (findWatch.Elapsed.TotalSeconds > 1.0d)
                {
                    ProcessMemory.Find(_module.ProcessName);
                    findWatch.Restart();
                }

                this.patched = false;
                this.pointerLocked = false;
                newInfo.IsOnTrack = 0;
            }

            // Status text reaches the host only after it has requested Options through the module.
            if (this.Options != null)
            {
                this.Options.UpdateData(debugString);
            }
        }

        public void Poll()
        {
            // PollData runs at most once per 10 ms, but Info is rebuilt from newInfo on every
            // call, so between reads it repeats the last data.
            if (afterWatch.Elapsed.TotalMilliseconds >= 10.0d)
            {
                PollData();
                afterWatch.Restart();
            }

            info = new TelemetryInfo(newInfo);
        }

        #endregion

    }
}
