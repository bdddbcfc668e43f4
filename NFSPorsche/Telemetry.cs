/*
 * Reads live car telemetry out of a running game's memory and fills a TelemetryInfo. A host calls
 * StartUp and then Poll repeatedly. Poll runs PollData at most once per 10 ms and then publishes a
 * copy of newInfo as Info. PollData first scans the process for a byte pattern to lock a pointer,
 * then re-reads a base address through it every five seconds. Each read takes a session clock, car
 * matrix, velocity, spin, acceleration, RPM and gear at fixed offsets from that base, and
 * IsOnTrack is cleared when the process, base or clock is missing or frozen, or a read throws.
 */
namespace NFSPorsche {
    using System;
    using System.Diagnostics;
    using PlatformCommon;
    using PlatformCommon.Interface;
    using PlatformCommon.ProcessMemory;
    using System.Collections.Generic;

    public class Telemetry {
        private IModule _module;

        private bool isInitialized;

        /// <summary>
        /// Set once the pattern scan finds the pointer; StartUp clears it, and so does every poll
        /// without the process, which forces a new scan.
        /// </summary>
        private bool pointerLocked;

        /// <summary>
        /// pointer is the address read out of the matched code; result is the base read through it,
        /// zero until the first refresh.
        /// </summary>
        private long pointer;
        private long result;

        private TelemetryInfo info;
        /// <summary>
        /// PollData writes only newInfo; Poll replaces info with a copy of it, so readers of Info
        /// see a snapshot.
        /// </summary>
        private TelemetryInfo newInfo;
        public Options Options;
        private Stopwatch watch;
        
        private RTCarInfo carInfo;
        private Stopwatch findWatch = Stopwatch.StartNew();
        private Stopwatch intervalWatch = Stopwatch.StartNew();
        private Stopwatch packetWatch = Stopwatch.StartNew();
        private Stopwatch resultWatch = Stopwatch.StartNew();
        private Stopwatch sessionWatch = Stopwatch.StartNew();
        private List<TelemetryInfo> lastInfos = new List<TelemetryInfo>();

        private double sessionTimeLast = 0;
        private Stopwatch afterWatch = Stopwatch.StartNew();

        string ptrSearch = string.Empty;

        public bool IsInitialized { get { return this.isInitialized; } }

        public TelemetryInfo Info { get { return this.info; } }

        public TelemetryInfo NewInfo { get { return this.newInfo; } }

        public Telemetry(IModule module, string key) {
            this._module = module;

            this.info = new TelemetryInfo(key);
            this.newInfo = new TelemetryInfo(key);
            this.watch = new Stopwatch();
            this.watch.Start();
        }

        /// <summary>
        /// IsInitialized becomes true unless Find throws; it does not tell whether the process was
        /// actually found.
        /// </summary>
        public void StartUp() {
            try {
                this.pointerLocked = false;
                ProcessMemory.Find(this._module.ProcessName);
                this.isInitialized = true;
            }
            catch (Exception) {
                this.isInitialized = false;
            }
        }

        /// <summary>
        /// Only the flag is cleared; the lock and addresses are kept.
        /// </summary>
        public void ShutDown() {
            try {
                this.isInitialized = false;
            }
            catch (Exception) {
            }
        }
        double watchTimeLast = 0;
        public void PollData() {
            string debug = string.Empty;

            if (ProcessMemory.IsRunning) {

                debug += "Process: Found" + Environment.NewLine;

                try {
                    this.watchTimeLast = this.watch.Elapsed.TotalSeconds;

                    debug += "Pointer Locked: " + this.pointerLocked.ToString() + Environment.NewLine;

                    // While unlocked, each poll scans once; if the pattern is not found, nothing
                    // else is read and the next poll scans again.
                    if (!pointerLocked) {
                        string needle = "39 3D ? ? ? ? 75 0D 39 B8 C0 10 00 00 75 05";
                        long needleAddress = ProcessMemory.FindKey(needle, -1, -1, -1);

                        if (needleAddress > 0) {
                            // pos - 4 equals needleAddress + 2, the four bytes matched by the
                            // wildcards, read as a 32-bit address.
                            long pos = needleAddress + 6;
                            this.pointer = ProcessMemory.GetInt(pos - 4);
                            this.pointerLocked = true;
                        }
                    }
                    else {
                        // resultWatch starts at construction, so result stays zero and the poll
                        // returns early until more than five seconds have passed; after that the
                        // base is re-read at most once per five seconds.
                        if (resultWatch.Elapsed.TotalSeconds > 5) {
                            result = ProcessMemory.GetUInt(pointer + 4);
                            ptrSearch = string.Empty;
                            ptrSearch += "Main Pointer: " + pointer.ToString("X") + Environment.NewLine;
                            resultWatch.Restart();
                        }
                        // A zero base means no car data; the debug text is still pushed to Options
                        // before returning.
                        if (result == 0) {
                            if (this.Options != null)
                                this.Options.UpdateData(debug);
                            newInfo.IsOnTrack = 0;
                            return;
                        }

                        debug += ptrSearch;

                        long addr = result + 0x88;

                        // The raw counter is divided by 62.5, so 125 becomes 2.0 and 6250 becomes
                        // 100.0.
                        double sessionTimeCurrent = (ProcessMemory.GetUInt(addr)/62.5);
                        bool valid = true;
                        // The clock counts as frozen only after staying unchanged for more than
                        // one second, so a short stall keeps IsOnTrack at 1.
                        if (sessionTimeCurrent == sessionTimeLast) {
                            if (sessionWatch.Elapsed.TotalSeconds > 1)
                                valid = false;
                        }
                        else
                            sessionWatch.Restart();

                        bool onTrack = true;
                        newInfo.IsOnTrack = Convert.ToByte(valid & onTrack);

                        double sessionTimeDelta = (sessionTimeCurrent - sessionTimeLast);
                        sessionTimeLast = sessionTimeCurrent;
                        // Seconds to milliseconds, so 2.0 becomes 2000.
                        newInfo.PacketTime = (long)(sessionTimeCurrent*1000);
                        // if session time has not increased, assume no new data
                        if (sessionTimeDelta == 0)
                            return;
                        // The return on a zero delta also skips the Options update at the end, so
                        // the debug text is not refreshed on those polls.
                        long fOffset = result + 0x330;
                        // RTCarInfo is read as one block 0x330 past the base, so its field order
                        // decides each value's offset.
                        carInfo = ProcessMemory.Get<RTCarInfo>(fOffset);

                        long aOffset = result + 0xD40;

                        ProcessMath.Vector3f accel = ProcessMemory.Get<ProcessMath.Vector3f>(aOffset);

                        // Orientation comes straight from matrix entries; yaw and roll are
                        // negated.
                        newInfo.Yaw = -System.Math.Atan2(carInfo.Matrix.m11, carInfo.Matrix.m13);
                        newInfo.Roll = -System.Math.Atan2(carInfo.Matrix.m12, System.Math.Sqrt(carInfo.Matrix.m11 * carInfo.Matrix.m11 + carInfo.Matrix.m13 * carInfo.Matrix.m13));
                        newInfo.Pitch = System.Math.Atan2(carInfo.Matrix.m32, System.Math.Sqrt(carInfo.Matrix.m31 * carInfo.Matrix.m31 + carInfo.Matrix.m33 * carInfo.Matrix.m33));


                        newInfo.VelocityX = carInfo.Velocity.X;
                        // Y and Z are swapped here, as they are for spin and acceleration below.
                        newInfo.VelocityY = carInfo.Velocity.Z;
                        newInfo.VelocityZ = carInfo.Velocity.Y;

                        // Spin is transformed by the car matrix, then each axis is scaled by 4,
                        // with Y and Z swapped and the X and Z outputs negated.
                        var gvel = ProcessMath.matrixTransform(carInfo.Matrix, carInfo.Spin);

                        newInfo.SpinX = -gvel.X * 4;
                        newInfo.SpinY = gvel.Z * 4;
                        newInfo.SpinZ = -gvel.Y * 4;

                        // The acceleration read 0xD40 past the base is transformed the same way
                        // and passed through MS2ToGee; lateral is negated.
                        var g = ProcessMath.matrixTransform(carInfo.Matrix, accel);

                        newInfo.Lateral = -TelemetryUtilities.MS2ToGee(g.X);
                        newInfo.Longitudinal = TelemetryUtilities.MS2ToGee(g.Z);
                        newInfo.Vertical = TelemetryUtilities.MS2ToGee(g.Y);

                        // RPM and gear sit at their own offsets from the base, outside RTCarInfo.
                        newInfo.RPM = ProcessMemory.GetFloat(result + 0xDB4, false);
                        newInfo.Gear = ProcessMemory.GetByte(result + 0xD82);
                        newInfo.Speed = carInfo.Speed;

                    }
                }
                catch (Exception) {
                    // Ignore exceptions for any value that may have not be read correctly.
                    newInfo.IsOnTrack = 0;
                }
            }
            else {
                
                // Without the process, the search is retried at most once per second, and the lock
                // is dropped so a fresh scan runs once it appears.
                debug += "Process: Not Found" + Environment.NewLine;
                if (this.findWatch.Elapsed.TotalSeconds > 1) {
                    ProcessMemory.Find(this._module.ProcessName);
                    findWatch.Restart();
                }
                this.pointerLocked = false;
                newInfo.IsOnTrack = 0;
            }

            if (this.Options != null)
                this.Options.UpdateData(debug);

        }

        /// <summary>
        /// PollData runs at most once per 10 ms, but info is replaced with a new copy of newInfo on
        /// every call, even when nothing was read.
        /// </summary>
        public void Poll() {
            if (afterWatch.Elapsed.TotalMilliseconds >= 10) {
                this.PollData();
                afterWatch.Restart();
            }
            this.info = new TelemetryInfo(this.newInfo);
            
        }

        /// <summary>
        /// Layout read straight from game memory; inserting or resizing a field shifts where every
        /// later field, such as Matrix and Spin, is read.
        /// </summary>
        public struct RTCarInfo {
            public ProcessMath.Vector3f Pos;
            public ProcessMath.Vector3f Velocity;
            public ProcessMath.Vector3f UnkV1;
            public float UnkF1;
            public float UnkF2;
            public float Speed;
            public float UnkF3;

            public ProcessMath.Matrix3x3f Matrix;

            public ProcessMath.Vector3f Spin;
        }
    }
}
