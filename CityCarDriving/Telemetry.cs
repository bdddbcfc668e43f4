/*
 * Reads a running driving game's memory to fill a telemetry record. Poll calls PollData at most
 * once per 10 ms and then copies newInfo into Info. PollData searches for the process once per
 * second while it is absent. Once the process is found, PollData scans physics.dll for a code
 * pattern to lock a base pointer, and re-reads the derived addresses from it every 5 s. From those
 * it reads session time, orientation, position, velocity, spin, gear, RPM and speed, and derives
 * accelerations from the velocity change between samples, rotated into the car's frame.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using PlatformCommon;
using PlatformCommon.ProcessMemory;

namespace CityCarDriving
{
    public class Telemetry                 
    {
        public Options Options;

        private PlatformCommon.Interface.IModule _module;

        /// <summary>
        /// Read as one block from result + 0xF0, so the field order and sizes must match the game's
        /// memory layout; only Quat2, Pos2, Vel and Spn are used.
        /// </summary>
        public struct RTCarInfo
        {
            public ProcessMath.Matrix4x4f Matrix1;
            public ProcessMath.Vector4f Pos2;
            public ProcessMath.Vector4f Pos3;
            public ProcessMath.Quaternionf Quat1;
            public ProcessMath.Quaternionf Quat2;
            public ProcessMath.Matrix4x4f Matrix2;
            public ProcessMath.Vector4f Vel;
            public ProcessMath.Vector4f Spn;
        }
        /// <summary>
        /// pointer is the absolute address taken from the matched instruction's operand, and is
        /// dereferenced to reach the game object.
        /// </summary>
        private long pointer, timePointer;
        /// <summary>
        /// resultTime is the object read through pointer, and result is read from it at +0xF0; zero
        /// in either means the data is not ready.
        /// </summary>
        private long resultEngine, resultTime, result;

        private bool isInitialized = false;
        /// <summary>
        /// Stays false until the pattern scan succeeds, and is cleared by StartUp or when the
        /// process disappears, which forces a rescan.
        /// </summary>
        private bool pointerLocked = false;

        private TelemetryInfo info;
        private TelemetryInfo newInfo;

        public bool IsInitialized => isInitialized;
        public TelemetryInfo Info => info;
        public TelemetryInfo NewInfo => newInfo;

        private Stopwatch findWatch = Stopwatch.StartNew();
        private Stopwatch intervalWatch = Stopwatch.StartNew();
        private Stopwatch packetWatch = Stopwatch.StartNew();
        /// <summary>
        /// The chain is first read only once 5 s have passed since construction; until then result
        /// is zero and the frame is reported off track.
        /// </summary>
        private Stopwatch resultWatch = Stopwatch.StartNew();
        /// <summary>
        /// Times how long the session clock has stayed unchanged.
        /// </summary>
        private Stopwatch sessionWatch = Stopwatch.StartNew();

        private RTCarInfo mCarInfo;

        private double sessionTimeLast = 0.0;

        private string ptrSearch = string.Empty;

        private Stopwatch afterWatch = Stopwatch.StartNew();
        private double watchTimeLast = 0.0;
        private Stopwatch watch;

        public Telemetry(PlatformCommon.Interface.IModule module, string key)
        {
            _module = module;
            info = new TelemetryInfo(key);
            newInfo = new TelemetryInfo(key);

            watch = new Stopwatch();
            watch.Start();
        }

        private List<TelemetryInfo> lastInfos = new List<TelemetryInfo>();

        /// <summary>
        /// Previous velocity for the acceleration difference; it starts as the zero vector.
        /// </summary>
        private Vector3D lastSpd;
        /// <summary>
        /// Passes the module's first window class to ProcessMemory.Find and stops once
        /// ProcessMemory reports the process running; nothing happens if the module lists no window
        /// classes.
        /// </summary>
        private void FindProcess()
        {
            foreach (var windowClass in _module.WindowClass)
            {
                ProcessMemory.Find(_module.WindowClass.First(), null);

                if (ProcessMemory.IsRunning) break;
            }
        }
        /// <summary>
        /// Clearing the lock first makes the next PollData repeat the pattern scan; an exception
        /// leaves isInitialized false.
        /// </summary>
        public void StartUp()
        {
            try
            {
                pointerLocked = false;

                FindProcess();

                isInitialized = true;
            }
            catch (Exception)
            {
                // Throw it out since it will be in the log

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
                // Eat it since it will not be logged 
            }
        }

        /// <summary>
        /// Builds a status text alongside the data and passes it to Options when set.
        /// </summary>
        public void PollData()
        {
            string options = string.Empty;
            if (ProcessMemory.IsRunning)
            {
                options += "Process: Found" + Environment.NewLine;

                try
                {
                    double deltaTime = watch.Elapsed.TotalSeconds - watchTimeLast;
                    watchTimeLast = watch.Elapsed.TotalSeconds;

                    options += "Pointer Locked: " + pointerLocked + Environment.NewLine;

                    if (!pointerLocked)
                    {
                        //000e:8b 41 04     MOV EAX,dword ptr [RCX + 0x4]
                        //0011 : 89 41 08     MOV dword ptr[RCX + 0x8],EAX
                        //0014 : a1 00 66 f9     MOV EAX,[0x1f966600]
                        //	  1f

                        string ptrKey = "8B 41 04 89 41 08 A1 ? ? ? ?";

                        ProcessMemory.Refresh();

                        // The four ? wildcards match the absolute address operand of the final
                        // MOV, whatever its value.
                        var ptrReference = ProcessMemory.FindKey(ptrKey, "physics.dll");

                        if (ptrReference > 0)
                        {
                            // offSet is the end of the match, so the last four bytes of the
                            // pattern, at offSet - 4, hold that operand.
                            var offSet = ptrReference + ProcessMemory.HexLen(ptrKey);

                            pointer = ProcessMemory.GetInt(offSet - 4);

                            pointerLocked = true;
                        }
                    }
                    else
                    {
                        // Re-reads the object chain every 5 s, so addresses that move in the game
                        // are picked up again.
                        if (resultWatch.Elapsed.TotalSeconds > 5.0)
                        {
                            var tempPtr = ProcessMemory.GetUInt(pointer);
                            result = ProcessMemory.GetUInt(tempPtr + 0xF0);
                            resultTime = tempPtr;
                            resultEngine = ProcessMemory.GetUInt(tempPtr + 0x1B4);

                            ptrSearch = string.Empty;
                            ptrSearch += "Time Pointer: " + timePointer.ToString("X") + Environment.NewLine;
                            ptrSearch += "Main Pointer: " + pointer.ToString("X") + Environment.NewLine;
                            resultWatch.Restart();
                        }

                        options += ptrSearch;

                        // This early return skips the status update at the end, so it is sent
                        // here.
                        if (result == 0 || resultTime == 0)
                        {
                            if (Options != null)
                                Options.UpdateData(options);

                            newInfo.IsOnTrack = 0;
                            return;
                        }

                        // Session and Player Info
                        double sessionTime = ProcessMemory.GetFloat(resultTime + 0x40C);

                        bool isRunning = true;

                        // A clock frozen for more than 1 s is taken as paused, and IsOnTrack
                        // becomes 0.
                        if (sessionTime == sessionTimeLast)
                        {
                            if (sessionWatch.Elapsed.TotalSeconds > 1)
                            {
                                isRunning = false;
                            }
                        }
                        else
                        {
                            sessionWatch.Restart();
                        }

                        bool isPaused = true;

                        newInfo.IsOnTrack = Convert.ToByte(isRunning && isPaused);

                        double sessionTimeInterval = sessionTime - sessionTimeLast;
                        sessionTimeLast = sessionTime;
                        // Seconds to milliseconds: 12.345 s gives 12345.
                        newInfo.PacketTime = (long)(sessionTime * 1000);
                        
                        // A zero or negative step means a paused or reset clock; returning here
                        // keeps the previous values and avoids dividing by zero below.
                        if (sessionTimeInterval <= 0.0)
                            return;

                        mCarInfo = ProcessMemory.Get<RTCarInfo>(result + 0xF0);

                        // Orientation

                        ProcessMath.Vector3f eulers = new ProcessMath.Vector3f();

                         ProcessMath.quaternion2Euler(mCarInfo.Quat2, ref eulers);
                       
                        newInfo.Roll = -eulers.Y;
                        newInfo.Pitch = eulers.X;
                        newInfo.Yaw = eulers.Z;

                        // Position

                        newInfo.PositionX = mCarInfo.Pos2.X;
                        newInfo.PositionY = mCarInfo.Pos2.Y;
                        newInfo.PositionZ = mCarInfo.Pos2.Z;

                        // Speed

                        newInfo.VelocityX = mCarInfo.Vel.X;
                        // Y and Z are swapped relative to the game's component order.
                        newInfo.VelocityY = mCarInfo.Vel.Z;
                        newInfo.VelocityZ = mCarInfo.Vel.Y;

                        // Spin
                        
                        newInfo.SpinX = mCarInfo.Spn.Z;
                        // Spin is rotated through the components: game Z, X and Y fill X, Y and Z.
                        newInfo.SpinY = mCarInfo.Spn.X;
                        newInfo.SpinZ = mCarInfo.Spn.Y;



                        // G-Forces
                        Vector3D acceleration = (mCarInfo.Vel.ToVector3D() - lastSpd) / sessionTimeInterval;
                        // Stored after the difference is taken; a change of 2 over a 0.02 s step
                        // gives an acceleration of 100.
                        lastSpd = mCarInfo.Vel.ToVector3D();
                        // The inverted orientation turns the world-space acceleration into the
                        // car's own frame.
                        Quaternion q = mCarInfo.Quat2.ToQuaternion();
                        q.Invert();
                        Matrix3D M = new Matrix3D();
                        M.Rotate(q);
                        Vector3D accel = M.Transform(acceleration);

                        // All three axes are negated and converted from m/s² to g.
                        newInfo.Lateral = -TelemetryUtilities.MS2ToGee(accel.X);
                        newInfo.Longitudinal = -TelemetryUtilities.MS2ToGee(accel.Z);
                        newInfo.Vertical = -TelemetryUtilities.MS2ToGee(accel.Y);

                        // Player Data

                        newInfo.Gear = ProcessMemory.GetByte(result - 0xEC);

                        // Engine

                        newInfo.RPM = ProcessMemory.GetFloat(result - 0x38);

                        var speed = ProcessMemory.GetFloat(result - 0x40);
                        // The game value is in km/h: 36 becomes 10 m/s.
                        newInfo.Speed = TelemetryUtilities.KMHToMS(speed);

                        
                    }
                }
                catch (Exception)
                {
                    // Any failed read clears the whole frame rather than leaving a partial one.
                    newInfo.Reset();
                    newInfo.IsOnTrack = 0;
                }
            }
            else
            {
                options += "Process: Not Found" + Environment.NewLine;

                if (findWatch.Elapsed.TotalSeconds > 1)
                {                    
                    FindProcess();

                    findWatch.Restart();
                }

                // Addresses may differ when the game restarts, so the pattern is scanned again.
                pointerLocked = false;

                newInfo.Reset();
                newInfo.IsOnTrack = 0;
            }

            if (Options != null)
                Options.UpdateData(options);
        }

        public void Poll()
        {
            // Reads memory at most once every 10 ms, however often Poll is called.
            if (afterWatch.Elapsed.TotalMilliseconds >= 10)
            {
                PollData();
                afterWatch.Restart();
            }

            // Info is copied from newInfo on every call, so readers get a complete snapshot.
            info= new TelemetryInfo(newInfo);
        }
    }
}
