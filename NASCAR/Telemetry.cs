/*
 * Reads car motion and driver inputs directly out of a running Monster Games title's memory and
 * fills a TelemetryInfo. StartUp searches for the process. Poll calls PollData at most once every
 * 10 ms; PollData first scans loaded modules for byte patterns to find two base pointers, then, at
 * most every five seconds, follows pointer chains from them to three working addresses. Each read
 * uses those addresses to decode orientation, position, velocity, spin, derived acceleration and
 * per-title input fields into newInfo. Poll then builds info from newInfo, and status text goes to
 * the Options panel when one is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Media3D;
using System.Diagnostics;
using PlatformCommon;
using PlatformCommon.Interface;
using ProcessMemory = PlatformCommon.ProcessMemory;
using MathCommon = PlatformCommon.ProcessMemory.ProcessMath;

namespace NASCAR
{
    public class Telemetry
    {
        public enum GameVersion
        {
            None,
            Forza6,
            Forza7
        }

        private bool isInitialized = false;
        /// <summary>
        /// True once both pattern scans have succeeded. While it is false, each read scans again,
        /// and losing the process clears it so the next attach scans afresh.
        /// </summary>
        private bool pointerLocked = false;
        private IModule _module = null;
        /// <summary>
        /// Found by scanning: mainPointer leads to the session clock and the physics record, and
        /// infoPointer leads to the record holding gear, RPM and pedal values.
        /// </summary>
        private long mainPointer;
        private long infoPointer;
        /// <summary>
        /// Results of the last chain walk; all three stay 0 until the first walk, which makes
        /// PollData exit early.
        /// </summary>
        private long infoResult;
        private long timeResult;
        private long physResult;
        private long resultOffset;
        /// <summary>
        /// Limits process searches to one per second while the game is absent.
        /// </summary>
        private Stopwatch findWatch = Stopwatch.StartNew();
        private Stopwatch intervalWatch = Stopwatch.StartNew();
        private Stopwatch packetWatch = Stopwatch.StartNew();
        /// <summary>
        /// Times chain walks, and also runs from construction, so the first walk happens once five
        /// seconds have passed since then.
        /// </summary>
        private Stopwatch resultWatch = Stopwatch.StartNew();
        /// <summary>
        /// Measures how long the game clock has stayed unchanged.
        /// </summary>
        private Stopwatch sessionWatch = Stopwatch.StartNew();
        /// <summary>
        /// Throttles PollData to one run per 10 ms.
        /// </summary>
        private Stopwatch afterWatch = Stopwatch.StartNew();
        private TelemetryInfo info;
        private List<TelemetryInfo> lastInfos = new List<TelemetryInfo>();
        private RTCarInfo mCarInfo = new RTCarInfo();
        private TelemetryInfo newInfo;
        /// <summary>
        /// Chain-walk addresses in hex, kept between walks so every status update can repeat them.
        /// </summary>
        private string ptrSearch = String.Empty;
        /// <summary>
        /// Game clock from the previous read; the difference from it gives the time step used for
        /// acceleration and for the frozen-clock check.
        /// </summary>
        private double sessionTimeLast = 0;
        public Options Options = null;
        private Stopwatch watch;
        private double watchTimeLast = 0;
        /// <summary>
        /// Velocity from the previous accepted read. It starts as the zero vector, so the first
        /// accepted read measures acceleration from rest.
        /// </summary>
        private Vector3D lastSpd;
        public bool IsInitialized
        {
            get { return isInitialized; }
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
        /// Clears the lock so the next read scans again. isInitialized only records that Find did
        /// not throw; PollData checks IsRunning on its own.
        /// </summary>
        public void StartUp()
        {
            try
            {
                pointerLocked = false;
                ProcessMemory.ProcessMemory.Find(_module.ProcessName);
                isInitialized = true;
            }
            catch (Exception ex)
            {
                isInitialized = false;
            }
        }
        /// <summary>
        /// Only clears the flag; the pointers, the lock and the process search are left as they
        /// are.
        /// </summary>
        public void ShutDown()
        {
            try
            {
                isInitialized = false;
            }
            catch (Exception ex)
            {
            }
        }
        private GameVersion mGameVersion;
        /// <summary>
        /// Every path, including the early returns, ends by handing the accumulated status text to
        /// Options when it is set.
        /// </summary>
        public void PollData()
        {
            String result = String.Empty;

            if (ProcessMemory.ProcessMemory.IsRunning)
            {
                result += "Process: Found" + System.Environment.NewLine;

                try
                {
                    // The lower-cased executable name chooses the scan patterns, the pointer
                    // chains and the field offsets below. Only allamericanracing.exe has its own
                    // scan and chain; every other name uses the default ones.
                    string moduleName = Path.GetFileName(ProcessMemory.ProcessMemory.Process.MainModule.FileName).ToLower();

                    double elTime = watch.Elapsed.TotalSeconds - watchTimeLast;
                    watchTimeLast = watch.Elapsed.TotalSeconds;

                    result += "Game Version: " + mGameVersion.ToString() + System.Environment.NewLine;
                    result += "Pointer Locked: " + pointerLocked + System.Environment.NewLine;

                    if (!pointerLocked)
                    {
                        ProcessMemory.ProcessMemory.Refresh();

                        switch (moduleName)
                        {
                            case "allamericanracing.exe":
                                {
                                    // Main pointer
                                    string keyPtr1 = @"48 8B D9 48 89 01 48 8B D1 48 8B 0D ? ? ? ? E8";
                                    string keyPtr2 = @"48 8B 05 ? ? ? ? 33 DB 8B F9 48 85 C0";
                                    long ptrStart = ProcessMemory.ProcessMemory.FindKey(keyPtr1, "UnityPlayer.dll");

                                    if (ptrStart > 0)
                                    {
                                        // Align to instruction
                                        ptrStart += ProcessMemory.ProcessMemory.HexLen(keyPtr1) - 1;

                                        mainPointer = ptrStart + ProcessMemory.ProcessMemory.GetInt(ptrStart - 4);

                                        // Telemetry Pointer
                                        long ptrResult = ProcessMemory.ProcessMemory.FindKey(keyPtr2, "physimpl.dll");

                                        if (ptrResult > 0)
                                        {
                                            // Here the advance is 7 and the value sits 4 bytes
                                            // back. For a match at 0x1000 holding 0x200 at 0x1003,
                                            // ptrLoc is 0x1007 and infoPointer becomes 0x1207.
                                            long ptrLoc = ptrResult + 7;
                                            infoPointer = ptrLoc + ProcessMemory.ProcessMemory.GetInt(ptrLoc - 4);

                                            // Locking needs both scans. If the second one fails,
                                            // mainPointer is kept, but the next read scans again.
                                            pointerLocked = true;
                                        }
                                    }
                                }
                                break;
                            default:
                                {
                                    // Main pointer
                                    string keyPtr1 = "48 89 45 77 4C 8D 35 ? ? ? ? 33 C0";
                                    string keyPtr2 = "48 C7 05 ? ? ? ? 00 00 00 00 C7 05 ? ? ? ? FF FF FF FF";
                                    long ptrStart = ProcessMemory.ProcessMemory.FindKey(keyPtr1, "unityplayer.dll");

                                    if (ptrStart > 0)
                                    {
                                        // Align to instruction
                                        ptrStart += 11;

                                        mainPointer = ptrStart + ProcessMemory.ProcessMemory.GetInt(ptrStart - 4);

                                        // Telemetry Pointer
                                        long ptrResult = ProcessMemory.ProcessMemory.FindKey(keyPtr2, "physimpl.dll");

                                        if (ptrResult > 0)
                                        {
                                            // The advance is 11 here, but the value is read 8
                                            // bytes back rather than 4.
                                            long ptrLoc = ptrResult + 11;
                                            infoPointer = ptrLoc + ProcessMemory.ProcessMemory.GetInt(ptrLoc - 8);

                                            pointerLocked = true;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                    else
                    {
                        // Chains are walked again at most every five seconds, so the stored
                        // addresses are refreshed without walking them on every read.
                        if (resultWatch.Elapsed.TotalSeconds > 5)
                        {
                            long s0;
                            long s1;
                            long s2;
                            long s3;
                            long s4;
                            long s5;
                            long s6;

                            switch (moduleName)
                            {
                                case "allamericanracing.exe":
                                    {
                                        // Three hops from mainPointer lead to an object whose two
                                        // slots give timeResult and physResult; infoResult takes
                                        // four reads starting from infoPointer.
                                        s0 = ProcessMemory.ProcessMemory.GetLong(mainPointer);
                                        s1 = ProcessMemory.ProcessMemory.GetLong(s0 + 0x430);
                                        s2 = ProcessMemory.ProcessMemory.GetLong(s1 + 0x28);

                                        // timeResult
                                        s3 = ProcessMemory.ProcessMemory.GetLong(s2 + 0x30);
                                        // physResult
                                        s4 = ProcessMemory.ProcessMemory.GetLong(s2 + 0x28);

                                        s5 = ProcessMemory.ProcessMemory.GetLong(infoPointer);
                                        s6 = ProcessMemory.ProcessMemory.GetLong(s5 + 0x108);
                                        s6 = ProcessMemory.ProcessMemory.GetLong(s6 + 0x5C0);
                                        s6 = ProcessMemory.ProcessMemory.GetLong(s6 + 0x80);
                                        infoResult = s6;

                                        timeResult = s3;
                                        physResult = s4;
                                        ptrSearch = String.Empty;
                                        ptrSearch += "Main Pointer: " + mainPointer.ToString("X") + System.Environment.NewLine;
                                        ptrSearch += "Level 1: " + s0.ToString("X") + System.Environment.NewLine;
                                        ptrSearch += "Level 1: " + s1.ToString("X") + System.Environment.NewLine;
                                    }
                                    break;
                                default:
                                    {
                                        // Default chain: timeResult is the first hop from
                                        // mainPointer + 0x38, physResult is the third hop, and
                                        // infoResult is the single value stored at infoPointer.
                                        s0 = ProcessMemory.ProcessMemory.GetLong(mainPointer + 0x38);
                                        s1 = ProcessMemory.ProcessMemory.GetLong(s0 + 0x268);
                                        s2 = ProcessMemory.ProcessMemory.GetLong(s1 + 0x28);
                                        physResult = s2;
                                        timeResult = s0;

                                        s3 = ProcessMemory.ProcessMemory.GetLong(infoPointer);
                                        infoResult = s3;

                                        ptrSearch = String.Empty;
                                        ptrSearch += "Main Pointer: " + mainPointer.ToString("X") + System.Environment.NewLine;
                                        ptrSearch += "Level 1: " + s0.ToString("X") + System.Environment.NewLine;
                                        ptrSearch += "Level 2: " + s1.ToString("X") + System.Environment.NewLine;
                                        ptrSearch += "Level 3: " + s2.ToString("X") + System.Environment.NewLine;
                                    }
                                    break;
                            }

                            // Restarted only after a walk, so the next one comes five seconds
                            // later.
                            resultWatch.Restart();
                        }

                        // The last walk's addresses are appended on every read, not only when they
                        // are refreshed.
                        result += ptrSearch;

                        // A zero physResult, either before any walk or from a chain that read
                        // zero, stops the read here with IsOnTrack 0; the other fields keep their
                        // last values.
                        if (physResult == 0)
                        {
                            if(Options != null) Options.UpdateData(result);
                            newInfo.IsOnTrack = 0;
                            return;
                        }

                        double time;
                        switch(moduleName)
                        {
                            case "allamericanracing.exe":
                                // This title stores an integer clock divided by 100, so 12345
                                // becomes 123.45; the others read a double directly. PacketTime
                                // below multiplies it by 1000.
                                time = ProcessMemory.ProcessMemory.GetInt(timeResult + 0x07C8) / 100.0;
                                break;
                            default:
                                time = ProcessMemory.ProcessMemory.GetDouble(timeResult + 0x718);
                                break;
                        }

                        bool run = true;

                        // A clock unchanged for over a second marks the car off track; any change
                        // restarts that timer.
                        if (time == sessionTimeLast)
                        {
                            if (sessionWatch.Elapsed.TotalSeconds > 1)
                                run = false;
                        }
                        else
                        {
                            sessionWatch.Restart();
                        }

                        bool notInMenu = true;

                        // Set before the time-step check, so a stalled clock still reports 0 even
                        // though the early return below skips the physics.
                        newInfo.IsOnTrack = Convert.ToByte(run & notInMenu);

                        // sessionTimeLast is updated here even when the read stops just below.
                        double secs = time - sessionTimeLast;
                        sessionTimeLast = time;
                        newInfo.PacketTime = (long)(time * 1000);

                        // A zero or negative step, such as the same clock value read twice or a
                        // clock that went back, leaves the motion fields as they were and avoids
                        // dividing by zero in the acceleration.
                        if (secs <= 0)
                        {
                            if (Options != null) Options.UpdateData(result);
                            return;
                        }

                        // The motion record starts 144 bytes into the physics object and is read
                        // as RTCarInfo.
                        long carInfoAddress = physResult + 144;
                        mCarInfo = ProcessMemory.ProcessMemory.Get<RTCarInfo>(carInfoAddress);

                        MathCommon.Vector3f eulerAngles = new MathCommon.Vector3f();
                        // The quaternion becomes Euler angles in z-y-x order; each angle is
                        // negated, with roll taken from Y, pitch from X and yaw from Z.
                        MathCommon.quaternion2Euler(mCarInfo.Quat, ref eulerAngles, MathCommon.RotSeq.zyx);

                        newInfo.Roll = -eulerAngles.Y;
                        newInfo.Pitch = -eulerAngles.X;
                        newInfo.Yaw = -eulerAngles.Z;

                        newInfo.PositionX = mCarInfo.Pos.X;
                        newInfo.PositionY = mCarInfo.Pos.Y;
                        newInfo.PositionZ = mCarInfo.Pos.Z;

                        newInfo.VelocityX = mCarInfo.Vel.X;
                        // The game's Y and Z are swapped for velocity and for spin, and spin is
                        // also negated.
                        newInfo.VelocityY = mCarInfo.Vel.Z;
                        newInfo.VelocityZ = mCarInfo.Vel.Y;

                        newInfo.SpinX = -mCarInfo.Spn.X;
                        newInfo.SpinY = -mCarInfo.Spn.Z;
                        newInfo.SpinZ = -mCarInfo.Spn.Y;

                        // Acceleration is the velocity change over the game-time step: 2 m/s more
                        // over 0.02 s gives 100 m/s². lastSpd is updated right after, so the next
                        // read measures from here.
                        Vector3D accel = (mCarInfo.Vel.ToVector3D() - lastSpd) / secs;
                        lastSpd = mCarInfo.Vel.ToVector3D();

                        Transform3DGroup g_force = new Transform3DGroup();

                        // The orientation is inverted, so the rotation carries world-frame vectors
                        // into the car's frame.
                        Quaternion orientation = mCarInfo.Quat.ToQuaternion();
                        orientation.Invert();
                        QuaternionRotation3D quat = new QuaternionRotation3D(orientation);

                        g_force.Children.Clear();
                        // Translate first, then rotate: the group's matrix offset is the
                        // acceleration vector after that rotation, which is the car-relative
                        // acceleration read below.
                        g_force.Children.Add(new TranslateTransform3D(accel));
                        g_force.Children.Add(new RotateTransform3D(quat));

                        // Offsets are converted from m/s² to G; lateral comes from X negated,
                        // longitudinal from Z and vertical from Y.
                        newInfo.Lateral = -TelemetryUtilities.MS2ToGee(g_force.Value.OffsetX);
                        newInfo.Longitudinal = TelemetryUtilities.MS2ToGee(g_force.Value.OffsetZ);
                        newInfo.Vertical = TelemetryUtilities.MS2ToGee(g_force.Value.OffsetY);

                        // Inputs come from the info record at per-title offsets. The stored gear
                        // is shifted by one, so a stored 0 reports 1.
                        switch(moduleName)
                        {
                            case "allamericanracing.exe":
                                {
                                    newInfo.Gear = ProcessMemory.ProcessMemory.GetInt(infoResult + 0x71C) + 1;
                                    newInfo.RPM = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x720, false);
                                    newInfo.Throttle = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x768, false);
                                    newInfo.Brake = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x76C, false);
                                    // This title and the sprint car title take speed from the
                                    // velocity length; the Heat titles read a stored value.
                                    newInfo.Speed = mCarInfo.Vel.ToVector3D().Length;
                                    // Front wheels share one read and rear wheels share another.
                                    newInfo.WheelSpeedFL = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x764, false);
                                    newInfo.WheelSpeedFR = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x764, false);
                                    newInfo.WheelSpeedRL = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x760, false);
                                    newInfo.WheelSpeedRR = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x760, false);
                                }
                                break;
                            case "sprintcarracing.exe":
                                {
                                    newInfo.Gear = ProcessMemory.ProcessMemory.GetInt(infoResult + 0x1374) + 1;
                                    newInfo.RPM = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x1378, false);
                                    newInfo.Throttle = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x13C8, false);
                                    newInfo.Brake = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x13D0, false);
                                    newInfo.Speed = mCarInfo.Vel.ToVector3D().Length;
                                    newInfo.WheelSpeedFL = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x13C4, false);
                                    newInfo.WheelSpeedFR = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x13C4, false);
                                    newInfo.WheelSpeedRL = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x13C0, false);
                                    newInfo.WheelSpeedRR = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x13C0, false);
                                }
                                break;
                            case "nascarheat3.exe":
                                {
                                    newInfo.Gear = ProcessMemory.ProcessMemory.GetInt(infoResult + 0x113C) + 1;
                                    newInfo.RPM = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x1140, false);
                                    newInfo.Throttle = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x11A0, false);
                                    newInfo.Brake = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x11A8, false);
                                    newInfo.Speed = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x11BC, false);
                                    newInfo.WheelSpeedFL = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x119C, false);
                                    newInfo.WheelSpeedFR = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x119C, false);
                                    newInfo.WheelSpeedRL = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x1198, false);
                                    newInfo.WheelSpeedRR = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x1198, false);
                                }
                                break;
                            // Heat 4 and 5 share one layout. A name that matches no case, such as
                            // nascarheat6.exe, leaves gear, RPM, pedals, speed and wheel speeds
                            // unchanged.
                            case "nascarheat4.exe":
                            case "nascarheat5.exe":
                                {
                                    newInfo.Gear = ProcessMemory.ProcessMemory.GetInt(infoResult + 0x13C4) + 1;
                                    newInfo.RPM = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x13C8, false);
                                    newInfo.Throttle = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x1424, false);
                                    newInfo.Brake = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x142C, false);
                                    newInfo.Speed = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x1440, false);
                                    newInfo.WheelSpeedFL = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x1420, false);
                                    newInfo.WheelSpeedFR = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x1420, false);
                                    newInfo.WheelSpeedRL = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x141C, false);
                                    newInfo.WheelSpeedRR = ProcessMemory.ProcessMemory.GetFloat(infoResult + 0x141C, false);
                                }
                                break;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure during a read clears the whole snapshot and marks it off track;
                    // the lock stays, so the next read retries the same addresses.
                    newInfo.Reset();
                    newInfo.IsOnTrack = 0;
                }
            }
            else
            {
                result += "Process: Not Found" + System.Environment.NewLine;

                // Find is retried once a second while the game is not running.
                if (findWatch.Elapsed.TotalSeconds > 1)
                {
                    ProcessMemory.ProcessMemory.Find(_module.ProcessName);
                    findWatch.Restart();
                }

                // reset vars
                pointerLocked = false;

                // The snapshot is cleared so no stale motion is reported while the game is gone.
                newInfo.Reset();
                newInfo.IsOnTrack = 0;
            }
            if(Options != null) Options.UpdateData(result);
        }
        /// <summary>
        /// PollData runs only when 10 ms have passed since its last run, but info is replaced with
        /// a new TelemetryInfo built from newInfo on every call, so Info is never the object
        /// PollData writes into.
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
        /// <summary>
        /// Layout of the motion record at physResult + 144: orientation quaternion, position, two
        /// fields not read here, velocity and spin, with all vector fields of four components; only
        /// X, Y and Z of the vectors are used.
        /// </summary>
        public struct RTCarInfo
        {
            public MathCommon.Quaternionf Quat;
            public MathCommon.Vector4f Pos;
            public MathCommon.Vector4f Unk1;
            public MathCommon.Vector4f Unk2;
            public MathCommon.Vector4f Vel;
            public MathCommon.Vector4f Spn;
        }
    }
}
