/*
 * Reads live car telemetry out of the game process's memory. Poll lets PollData run at most once
 * every 10 ms and then copies newInfo into a fresh info snapshot. PollData first finds two base
 * addresses by scanning for byte patterns and locks them until the process is lost. Every 5
 * seconds it follows pointer chains from those addresses to the car object and the timing block.
 * On each run it reads session time to decide whether the car is on track. It reads the car state
 * block and converts it to orientation, position, velocity, spin, body-frame acceleration in g,
 * RPM, gear and speed. Status text gathered along the way is pushed to Options when one is
 * attached.
 */
using PlatformCommon;
using PlatformCommon.Interface;
using PlatformCommon.ProcessMemory;
using static PlatformCommon.ProcessMemory.ProcessMath;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Media.Media3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;
using Quaternion = System.Windows.Media.Media3D.Quaternion;

namespace SegaRally
{
    public class Telemetry
    {
        private IModule _module;
        private bool isInitialized;
        /// <summary>
        /// True only once both base pointers are found; StartUp and a lost process clear it, and
        /// the pattern scan then runs again.
        /// </summary>
        private bool pointerLocked;
        private long pointer;
        private long timePointer;
        /// <summary>
        /// Refreshed at most every 5 seconds; while either is zero, PollData reports IsOnTrack as 0
        /// and reads nothing more.
        /// </summary>
        private long resultTime;
        private long result;

        private Stopwatch findWatch = Stopwatch.StartNew();
        private Stopwatch intervalWatch = Stopwatch.StartNew();
        /// <summary>
        /// resultWatch starts at construction and is restarted only after a chain refresh, so
        /// result stays 0 until more than 5 seconds have passed.
        /// </summary>
        private Stopwatch packetWatch = Stopwatch.StartNew();
        private Stopwatch resultWatch = Stopwatch.StartNew();
        private Stopwatch sessionWatch = Stopwatch.StartNew();
        private Stopwatch afterWatch = Stopwatch.StartNew();
        private TelemetryInfo info;
        private TelemetryInfo newInfo;
        private List<TelemetryInfo> lastInfos = new List<TelemetryInfo>();
        public Options Options;
        private Stopwatch watch;
        private GameVersion mGameVersion;
        private RTCarData mCarData;
        private Vector3D lastSpd = new Vector3D();
        /// <summary>
        /// Serves two purposes: it detects a stalled session time, and it gives the dt that skips
        /// physics reads when time has not moved.
        /// </summary>
        private double sessionTimeLast;
        private double watchTimeLast;
        private string ptrSearch = string.Empty;

        public enum GameVersion
        {
            None = 0,
            Forza6 = 1,
            Forza7 = 2,
        }

        /// <summary>
        /// Read as one block by ProcessMemory.Get at result + 0x88, so the reading depends on field
        /// order and sizes; PollData uses only Position1, Quat1, Mat1, Vel1, Spin1 and Accel.
        /// </summary>
        public struct RTCarData
        {
            public Vector3f Position1;  // Vector3f
            public Quaternionf Quat1;       // Quaternionf
            public Matrix3x3f Mat1;     // Matrix3x3f
            public Matrix3x3f Mat2;     // Matrix3x3f
            public Matrix3x3f Mat3;     // Matrix3x3f
            public Vector3f Position2;            // Vector3f
            public Matrix3x3f Mat4;     // Matrix3x3f
            public Vector3f Vel1;
            public Vector3f Spin1;      // Vector3f
            public Vector3f Vel2;                 // Vector3f
            public Vector3f Spin2;      // Vector3f
            public Vector3f Vel3;
            public Vector3f Spin3;
            public float unkF1;
            public Vector3f Accel;
            public Vector3f SpinAccel;
        }

        public bool IsInitialized
        {
            get { return this.isInitialized; }
        }

        public TelemetryInfo Info
        {
            get { return info; }
        }

        public TelemetryInfo NewInfo
        {
            get { return newInfo; }
        }

        public Telemetry(IModule module, string key)
        {
            _module = module;
            info = new TelemetryInfo(key);
            newInfo = new TelemetryInfo(key);
            watch = new Stopwatch();
            watch.Start();
        }

        /// <summary>
        /// Any exception from Find leaves isInitialized false; clearing pointerLocked forces a new
        /// pattern scan on the next PollData.
        /// </summary>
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
            catch (Exception)
            {

            }
        }

        public void PollData()
        {
            string data = string.Empty;

            if (ProcessMemory.IsRunning)
            {
                data += "Process: Found" + Environment.NewLine;

                try
                {
                    double elapsedWatchTime = watch.Elapsed.TotalSeconds - watchTimeLast;
                    watchTimeLast = watch.Elapsed.TotalSeconds;

                    data += "Game Version: " + mGameVersion.ToString() + Environment.NewLine;

                    data += "Pointer Locked: " + pointerLocked + Environment.NewLine;

                    // The scan repeats on every run until both patterns are found.
                    if (!pointerLocked)
                    {
                        string findPointer = "33 C0 BA ? ? ? ? A3 ? ? ? ? A3 ? ? ? ?";
                        string findTimePointer = "85 C0 74 06 C7 00 ? ? ? ? C7 05";

                        // A result of 0 or less is treated as not found.
                        long foundPointerPtr = ProcessMemory.FindKey(findPointer, -1, -1, -1);
                        long foundTimePointerPtr = ProcessMemory.FindKey(findTimePointer, -1, -1, -1);

                        if (foundPointerPtr > 0)
                        {
                            // With HexLen as the pattern length in bytes, ptr points just past the
                            // match, so the 4 bytes read end at the match's last byte, where the
                            // last wildcard run lies.
                            long ptr = foundPointerPtr + ProcessMemory.HexLen(findPointer);
                            pointer = ProcessMemory.GetInt(ptr - 4);

                            if (foundTimePointerPtr > 0)
                            {
                                // The extra -2 moves the read back two bytes: for this 12-token
                                // pattern, 12 - 2 - 4 = 6, which is the offset of the four
                                // wildcard bytes.
                                long tptr = foundTimePointerPtr + ProcessMemory.HexLen(findTimePointer) - 2;
                                timePointer = ProcessMemory.GetInt(tptr - 4);

                                // Locks only when both addresses are found; if only the first is
                                // found, pointer is simply read again on the next scan.
                                pointerLocked = true;
                            }
                        }
                    }
                    else
                    {
                        // Follows the chain pointer, then +4, +4 and +8, reading 32-bit values;
                        // the time block is read at timePointer + 124.
                        if (resultWatch.Elapsed.TotalSeconds > 5)
                        {
                            long result1 = ProcessMemory.GetUInt(pointer);
                            long result2 = ProcessMemory.GetUInt(result1 + 4);
                            long result3 = ProcessMemory.GetUInt(result2 + 4);
                            result = ProcessMemory.GetUInt(result3 + 8);

                            resultTime = ProcessMemory.GetUInt(timePointer + 124);

                            // Kept between refreshes so the status text still shows the address on
                            // the runs in between.
                            ptrSearch = string.Empty;
                            ptrSearch += "Time Pointer: " + timePointer.ToString("X") + Environment.NewLine;

                            resultWatch.Restart();
                        }

                        data += ptrSearch;

                        // Returns early; newInfo fields other than IsOnTrack keep their previous
                        // values.
                        if (result == 0 || resultTime == 0)
                        {
                            if (this.Options != null)
                            {
                                this.Options.UpdateData(data);
                            }

                            newInfo.IsOnTrack = 0;
                            return;
                        }

                        double sessionTime = ProcessMemory.GetFloat(resultTime + 0x80, false);
                        bool isValid = true;

                        // If session time has not changed for more than 1 second since it last
                        // changed, the car is reported as off track.
                        if (sessionTime == sessionTimeLast)
                        {
                            if (sessionWatch.Elapsed.TotalSeconds > 1)
                            {
                                isValid = false;
                            }
                        }
                        else
                        {
                            sessionWatch.Restart();
                        }

                        bool isValid2 = true;

                        // isValid2 is always true, so IsOnTrack is 1 or 0 following isValid.
                        newInfo.IsOnTrack = Convert.ToByte(isValid & isValid2);

                        double dt = sessionTime - sessionTimeLast;
                        sessionTimeLast = sessionTime;

                        // The cast truncates: a session time of 12.3456 s gives 12345.6, stored as
                        // 12345 ms.
                        newInfo.PacketTime = (long)(sessionTime * 1000.0);

                        // With no time step the physics values are left at their last reading.
                        if (dt == 0)
                        {
                            if (this.Options != null)
                            {
                                this.Options.UpdateData(data);
                            }

                            return;
                        }

                        mCarData = ProcessMemory.Get<RTCarData>(result + 0x88);

                        // Euler angles come from Mat1; with an identity matrix, Yaw = -atan2(1, 0)
                        // = -π/2, and Roll and Pitch are both 0.
                        newInfo.Yaw = -Math.Atan2(mCarData.Mat1.m11, mCarData.Mat1.m13);
                        newInfo.Roll = -Math.Atan2(mCarData.Mat1.m12, Math.Sqrt(mCarData.Mat1.m11 * mCarData.Mat1.m11 + mCarData.Mat1.m13 * mCarData.Mat1.m13));
                        newInfo.Pitch = Math.Atan2(mCarData.Mat1.m32, Math.Sqrt(mCarData.Mat1.m31 * mCarData.Mat1.m31 + mCarData.Mat1.m33 * mCarData.Mat1.m33));

                        // Game Y and Z are swapped and scaled by 0.1: a position of (100, 20, 50)
                        // gives X = 10, Y = 5, Z = 2.
                        newInfo.PositionX = mCarData.Position1.X * 0.1;
                        newInfo.PositionY = mCarData.Position1.Z * 0.1;
                        newInfo.PositionZ = mCarData.Position1.Y * 0.1;

                        newInfo.VelocityX = mCarData.Vel1.X;
                        newInfo.VelocityY = mCarData.Vel1.Z;
                        newInfo.VelocityZ = mCarData.Vel1.Y;

                        // Y and Z are swapped as for velocity, and X and the new Y are negated.
                        newInfo.SpinX = -mCarData.Spin1.X;
                        newInfo.SpinY = -mCarData.Spin1.Z;
                        newInfo.SpinZ = mCarData.Spin1.Y;

                        Transform3DGroup temp = new Transform3DGroup();
                        Quaternion quatBox = mCarData.Quat1.ToQuaternion();
                        quatBox.Invert();
                        QuaternionRotation3D qrb = new QuaternionRotation3D(quatBox);
                        temp.Children.Clear();
                        temp.Children.Add(new TranslateTransform3D(mCarData.Accel.ToVector3D()));
                        temp.Children.Add(new RotateTransform3D(qrb));

                        // Each row of Mat1 is dotted with Accel to put the acceleration into the
                        // car's frame; Lateral comes from the negated aX, Longitudinal from aZ and
                        // Vertical from aY.
                        double aX = (mCarData.Mat1.m11 * mCarData.Accel.X) + (mCarData.Mat1.m12 * mCarData.Accel.Y) + (mCarData.Mat1.m13 * mCarData.Accel.Z);
                        double aY = (mCarData.Mat1.m21 * mCarData.Accel.X) + (mCarData.Mat1.m22 * mCarData.Accel.Y) + (mCarData.Mat1.m23 * mCarData.Accel.Z);
                        double aZ = (mCarData.Mat1.m31 * mCarData.Accel.X) + (mCarData.Mat1.m32 * mCarData.Accel.Y) + (mCarData.Mat1.m33 * mCarData.Accel.Z);

                        newInfo.Lateral = -TelemetryUtilities.MS2ToGee(aX);
                        newInfo.Longitudinal = TelemetryUtilities.MS2ToGee(aZ);
                        newInfo.Vertical = TelemetryUtilities.MS2ToGee(aY);

                        // RPM is a float scaled by 10 and gear is an int, both at fixed offsets
                        // from result.
                        newInfo.RPM = ProcessMemory.GetFloat(result + 1040 + 4, false) * 10d;
                        newInfo.Gear = ProcessMemory.GetInt(result + 740 + 4);

                        // Dots the same third row of Mat1 used for Longitudinal with Vel1, so
                        // Speed is signed along that axis.
                        newInfo.Speed = (mCarData.Mat1.m31 * mCarData.Vel1.X) + (mCarData.Mat1.m32 * mCarData.Vel1.Y) + (mCarData.Mat1.m33 * mCarData.Vel1.Z);
                    }

                }
                catch (Exception)
                {
                    // Any failure clears newInfo, but pointerLocked stays set, so the next run
                    // reuses the same addresses.
                    newInfo.Reset();
                    newInfo.IsOnTrack = 0;
                }
            }
            else
            {
                data += "Process: Not Found" + Environment.NewLine;

                // The process search runs at most once per second while the game is absent.
                if (findWatch.Elapsed.TotalSeconds > 1)
                {
                    ProcessMemory.Find(_module.ProcessName);
                    findWatch.Restart();
                }

                pointerLocked = false;
                newInfo.Reset();
                newInfo.IsOnTrack = 0;
            }

            // Options gets the status text on every run that reaches this point.
            if (this.Options != null)
            {
                this.Options.UpdateData(data);
            }
        }

        /// <summary>
        /// Poll copies newInfo into info on every call, even when the 10 ms throttle skips
        /// PollData, so callers read a separate copy rather than the object being written.
        /// </summary>
        public void Poll()
        {
            if (afterWatch.Elapsed.TotalMilliseconds >= 10)
            {
                PollData();
                afterWatch.Restart();
            }

            info = new TelemetryInfo(newInfo);
        }
    }
}
