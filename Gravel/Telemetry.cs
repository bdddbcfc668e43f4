/*
 * Reads a running game process's memory and turns it into motion telemetry in a TelemetryInfo.
 * Poll runs PollData at most once every 10 ms and then rebuilds Info from NewInfo, which PollData
 * fills in place. PollData first scans the process for a byte pattern and derives a base address
 * from it. Every five seconds it then follows a three-step pointer chain from that base to a data
 * block, whose fields give orientation, position, acceleration, velocity and spin. While the
 * process is missing it retries ProcessMemory.Find once a second and clears the lock so the scan
 * runs again. Status text is sent to Options whenever Options has been set.
 */
using PlatformCommon;
using PlatformCommon.Interface;
using PlatformCommon.ProcessMemory;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Gravel
{
    public class Telemetry
    {
        /// <summary>
        /// Supplies the process name passed to ProcessMemory.Find, both in StartUp and in the retry
        /// inside PollData.
        /// </summary>
        private IModule _module;

        /// <summary>
        /// Base address derived from the pattern match. It is meaningful only while pointerLocked
        /// is true and is the start of the pointer chain read in PollData.
        /// </summary>
        private long pointer = 0;

        /// <summary>
        /// End of the pointer chain, re-read at most every five seconds. Zero makes PollData mark
        /// the car off track and return before reading any fields.
        /// </summary>
        private long result = 0;

        private bool isInitialized = false;
        /// <summary>
        /// Cleared by StartUp and whenever the process is not found, so the pattern scan runs again
        /// after the game restarts.
        /// </summary>
        private bool pointerLocked = false;
        /// <summary>
        /// Limits ProcessMemory.Find retries to one per second while the process is missing.
        /// </summary>
        private Stopwatch findWatch = Stopwatch.StartNew();

        Stopwatch intervalWatch = Stopwatch.StartNew();
        Stopwatch packetWatch = Stopwatch.StartNew();
        /// <summary>
        /// resultWatch paces the pointer-chain refresh, and sessionWatch measures how long the
        /// session time has stayed unchanged.
        /// </summary>
        Stopwatch resultWatch = Stopwatch.StartNew();
        Stopwatch sessionWatch = Stopwatch.StartNew();

        public bool IsInitialized { get => isInitialized; }

        Stopwatch watch;

        public TelemetryInfo Info { get => info; }
        /// <summary>
        /// NewInfo is written field by field inside PollData, while Info is a fresh TelemetryInfo
        /// built from it on each Poll.
        /// </summary>
        public TelemetryInfo NewInfo { get => newInfo; }

        private TelemetryInfo info;
        private TelemetryInfo newInfo;
        Stopwatch afterWatch = Stopwatch.StartNew();
        List<TelemetryInfo> lastInfos = new List<TelemetryInfo>();

        public enum GameVersion
        {
            None
        };
        GameVersion mGameVersion = GameVersion.None;

        private RTCarInfo carInfo = new RTCarInfo();
        public Options Options;
        public struct RTCarInfo
        {
            public float mUnkX, mUnkY, mUnkZ, mUnkW, mSpdX, mSpdY, mSpdZ, mSpdW, mSpnX, mSpnY, mSpnZ, mSpnW, mPosX, mPosY, mPosZ, mPosW,
                   m11, m12, m13, m14, m21, m22, m23, m24, m31, m32, m33, m34;
        };

        /// <summary>
        /// Both snapshots start from the same key, and watch is started so the first PollData has a
        /// running timer to read.
        /// </summary>
        public Telemetry(IModule module, String key)
        {
            _module = module;
            info = new TelemetryInfo(key);
            newInfo = new TelemetryInfo(key);

            watch = new Stopwatch();
            watch.Start();
        }

        /// <summary>
        /// If ProcessMemory.Find throws, isInitialized ends false; the lock is cleared either way
        /// so the pattern scan is repeated.
        /// </summary>
        public void StartUp()
        {
            try
            {
                pointerLocked = false;
                ProcessMemory.Find(_module.ProcessName);
                isInitialized = true;
            }
            catch (Exception ex)
            {
                isInitialized = false;
            }
        }

        /// <summary>
        /// Only the flag is cleared; ProcessMemory and the locked pointer are left as they are.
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

            return;
        }

        /// <summary>
        /// Debug text for the pointer chain. It is rebuilt only when the chain is re-read but
        /// appended on every locked poll, so the readout persists between refreshes.
        /// </summary>
        private String ptrSearch = String.Empty;
        
        public void PollData()
        {
            String strOutput = String.Empty;

            if (ProcessMemory.IsRunning)
            {
                strOutput += "Process: Found" + Environment.NewLine;

                try
                {
                    double hz = 1000.00 / watch.Elapsed.TotalMilliseconds;
                    watch.Restart();
                    strOutput += "Game Version: " + mGameVersion.ToString() + Environment.NewLine;
                    strOutput += "Pointer Locked: " + pointerLocked.ToString() + Environment.NewLine;

                    if (!pointerLocked)
                    {
                        byte[] pattern = { 0x48, 0x8D, 0x54, 0x24, 0x58, 0x33, 0xFF, 0x48, 0x8D, 0x0D };

                        // A result of zero or below leaves pointerLocked false, so the scan is
                        // tried again on the next poll.
                        long ptr1 = ProcessMemory.FindKey(pattern, -1, -1, -1);
                        if (ptr1 > 0)
                        {
                            // The 32-bit value just after the pattern is a relative offset counted
                            // from the end of those four bytes. A match at 0x1000 gives ptr2 =
                            // 0x1000 + 10 + 4 = 0x100E and the offset is read at 0x100A; an offset
                            // of 0x200 then makes pointer 0x120E.
                            long ptr2 = ptr1 + pattern.Length + 4;
                            pointer = ptr2 + ProcessMemory.GetInt(ptr2 - 4);
                            // Clearing result drops any chain end from before the lock.
                            // resultWatch is not restarted, so the chain is read on the first
                            // locked poll once five seconds have passed since its last restart.
                            result = 0;
                            pointerLocked = true;
                        }
                    }
                    else
                    {
                        // Between refreshes the cached result and ptrSearch are reused, so each
                        // poll costs only the field reads below.
                        if (resultWatch.Elapsed.TotalSeconds > 5)
                        {
                            // Each level reads a long at the previous address plus 0x8, then 0x18,
                            // then 0x38.
                            var ptr1 = ProcessMemory.GetLong(pointer);
                            var ptr2 = ProcessMemory.GetLong(ptr1 + 0x008);
                            var ptr3 = ProcessMemory.GetLong(ptr2 + 0x018);
                            result = ProcessMemory.GetLong(ptr3 + 0x038);

                            ptrSearch = String.Empty;
                            ptrSearch += "Main Pointer: " + pointer.ToString("X")  + Environment.NewLine;
                            ptrSearch += "Level 1: " + ptr1.ToString("X") + Environment.NewLine;
                            ptrSearch += "Level 2: " + ptr2.ToString("X") + Environment.NewLine;
                            ptrSearch += "Level 3: " + ptr3.ToString("X") + Environment.NewLine;

                            resultWatch.Restart();
                        }

                        strOutput += ptrSearch;
                        strOutput += "Result: " + result.ToString("X") + Environment.NewLine;


                        // This early return skips the Options update at the end of PollData, so it
                        // sends the status text itself.
                        if (result == 0)
                        {
                            newInfo.IsOnTrack = Convert.ToByte(false);
                            strOutput += "OnTrack: " + Convert.ToBoolean(newInfo.IsOnTrack).ToString() + Environment.NewLine;
                            if (Options != null)
                                Options.UpdateData(strOutput);
                            return;
                        }

                        var ptr4 = ProcessMemory.GetLong(result + 0xA0);
                        // ptr5 is the base for every player field read below.
                        var ptr5 = ProcessMemory.GetLong(result + 0x368);

                        // Time
                        double dblSessionTime = ProcessMemory.GetFloat(ptr5 + 0x5E8);

                        // The car counts as off track once the session time has stayed the same
                        // for over a second. A value stuck at 12.5 for 1.2 s gives false, and any
                        // change restarts sessionWatch.
                        bool onTrack = true;

                        if (dblSessionTime == sessionTimeLast)
                        {
                            if (sessionWatch.Elapsed.TotalSeconds > 1)
                                onTrack = false;
                        }
                        else
                        {
                            sessionWatch.Restart();
                        }

                        newInfo.IsOnTrack = Convert.ToByte(onTrack);

                        // Stored after the comparison so the next poll compares against this
                        // reading.
                        sessionTimeLast = dblSessionTime;

                        // Seconds become truncated whole milliseconds: 12.3456 gives 12345.
                        newInfo.PacketTime = (long)(dblSessionTime * 1000);

                        // Rot X Y Z
                        ProcessMath.Quaternionf wRqPlayerQuat = new ProcessMath.Quaternionf();
                        // The quaternion is converted with the xyz rotation sequence, and the axes
                        // are then remapped and negated: Roll from -Y, Pitch from -X, Yaw from -Z.
                        wRqPlayerQuat = ProcessMemory.Get<ProcessMath.Quaternionf>(ptr5 + 0x4F0);
                        ProcessMath.Vector3f eulerAngles = new ProcessMath.Vector3f();
                        ProcessMath.quaternion2Euler(wRqPlayerQuat, ref eulerAngles, ProcessMath.RotSeq.xyz);

                        newInfo.Roll = - eulerAngles.Y;
                        newInfo.Pitch = - eulerAngles.X;
                        newInfo.Yaw = -eulerAngles.Z;

                        // PosX Y Z
                        ProcessMath.Vector3f wPlayerPos = new ProcessMath.Vector3f();
                        wPlayerPos = ProcessMemory.Get<ProcessMath.Vector3f>(ptr5 + 0x500);

                        // Raw values are scaled by 0.01, so a raw 250 becomes 2.5.
                        newInfo.PositionX = wPlayerPos.X * 0.01;
                        newInfo.PositionY = wPlayerPos.Y * 0.01;
                        newInfo.PositionZ = wPlayerPos.Z * 0.01;

                        // Lateral Longitudinal Vertical
                        ProcessMath.Vector3f wAccel = new ProcessMath.Vector3f();
                        wAccel = ProcessMemory.Get<ProcessMath.Vector3f>(ptr5 + 0x5AC);

                        // The group's matrix is the translation by the acceleration followed by
                        // the inverse player rotation. Its offset row is therefore the
                        // acceleration rotated into the player's frame.
                        Transform3DGroup globalTransform = new Transform3DGroup();

                        Quaternion PlayerQuat = new Quaternion(wRqPlayerQuat.X, wRqPlayerQuat.Y, wRqPlayerQuat.Z, wRqPlayerQuat.W);
                        PlayerQuat.Invert();
                        QuaternionRotation3D qrPlayer = new QuaternionRotation3D(PlayerQuat);
                        Vector3D vec3PlayerAccel = new Vector3D(wAccel.X, wAccel.Y, wAccel.Z);

                        globalTransform.Children.Clear();
                        globalTransform.Children.Add(new TranslateTransform3D(vec3PlayerAccel));
                        globalTransform.Children.Add(new RotateTransform3D(qrPlayer));

                        // The rotated components are scaled by 0.01 and converted to g. Lateral
                        // comes from negated Y, longitudinal from X and vertical from Z.
                        newInfo.Lateral = -TelemetryUtilities.MS2ToGee(globalTransform.Value.OffsetY * 0.01);
                        newInfo.Longitudinal = TelemetryUtilities.MS2ToGee(globalTransform.Value.OffsetX * 0.01);
                        newInfo.Vertical = TelemetryUtilities.MS2ToGee(globalTransform.Value.OffsetZ * 0.01);

                        // Vel XYZ
                        ProcessMath.Vector3f wVelocity = new ProcessMath.Vector3f();
                        // Velocity uses the same 0.01 scaling as position.
                        wVelocity = ProcessMemory.Get<ProcessMath.Vector3f>(ptr5 + 0x56C);

                        newInfo.VelocityX = wVelocity.X * 0.01;
                        newInfo.VelocityY = wVelocity.Y * 0.01;
                        newInfo.VelocityZ = wVelocity.Z * 0.01;

                        // Spin XYZ
                        ProcessMath.Vector3f wRotSpd = new ProcessMath.Vector3f();
                        wRotSpd = ProcessMemory.Get<ProcessMath.Vector3f>(ptr5 + 0x50C);

                        // Spin rates are converted from degrees to radians and negated, so a raw
                        // 90 gives about -1.571.
                        newInfo.SpinX = -TelemetryUtilities.DegToRad(wRotSpd.X);
                        newInfo.SpinY = -TelemetryUtilities.DegToRad(wRotSpd.Y);
                        newInfo.SpinZ = -TelemetryUtilities.DegToRad(wRotSpd.Z);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in a read clears the snapshot, but pointerLocked stays set so
                    // the next poll retries the same chain.
                    newInfo.Reset();
                    newInfo.IsOnTrack = Convert.ToByte(false);
                }
            }
            else
            {
                strOutput += "Process: Not Found" + Environment.NewLine;
                if (findWatch.Elapsed.TotalSeconds > 1)
                {
                    ProcessMemory.Find(_module.ProcessName);
                    findWatch.Restart();
                }
                // Dropping the lock makes the next poll with a running process scan for the
                // pattern again.
                pointerLocked = false;
                newInfo.Reset();
                newInfo.IsOnTrack = Convert.ToByte(false);
            }

            // Skipped while no Options page has been created.
            if (Options != null)
                Options.UpdateData(strOutput);
        }

        private double sessionTimeLast = 0;

        public void Poll()
        {
            // PollData runs at most about 100 times a second. Restarting the timer after it means
            // the 10 ms is counted from the end of the previous poll.
            if (afterWatch.Elapsed.TotalMilliseconds >= 10)
            {
                PollData();
                afterWatch.Restart();
            }

            // Runs on every call, even when PollData was skipped, so Info always carries the
            // latest NewInfo values.
            info = new TelemetryInfo(newInfo);
        }
    }
}
