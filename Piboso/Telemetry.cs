/*
 * Reads a fixed 84-byte block of floats from a named shared-memory mapping and turns it into the
 * TelemetryInfo values the host polls. StartUp must run first to open the mapping. Poll then
 * copies the block, converts the fields, and derives position, angular rates and slip angle from
 * the time since the previous poll. ShutDown disposes the view and the mapping. State carried
 * between polls is the stopwatch, the previous pitch, roll and yaw, and the position accumulated
 * in mInfo.
 */
using PlatformCommon;

using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace Piboso
{

    public class Telemetry
    {

        private byte mID = 0;
        private bool mIsInitialized = false;
        public bool IsInitialized { get { return mIsInitialized; } }
        TelemetryInfo mInfo;
        public TelemetryInfo Info { get { return mInfo; } }
        /// <summary>
        /// Times the interval between polls that read data; it starts at construction and is
        /// restarted once per such poll, after the rate calculations.
        /// </summary>
        Stopwatch mWatch;
        /// <summary>
        /// Orientation from the previous poll, in radians; Poll differences the new angles against
        /// these to get spin rates.
        /// </summary>
        double mPitch = 0;
        double mRoll = 0;
        double mYaw = 0;

        //MemoryMapped File
        MemoryMappedFile mFileMap;
        /// <summary>
        /// Null until StartUp succeeds and null again after ShutDown; Poll checks it to decide
        /// whether any data can be read.
        /// </summary>
        MemoryMappedViewAccessor mFileMapView;
        public Options Options;

        public Telemetry(string key)
        {
            this.mIsInitialized = false;

            mInfo = new TelemetryInfo(key);

            mWatch = new Stopwatch();
            mWatch.Start();
        }

        /// <summary>
        /// Call Back On Startup
        /// </summary>
		public void StartUp()
        {
            try
            {
                // OpenExisting only attaches to a mapping that another process has already
                // created, so while none exists this throws and the module stays uninitialized.
                mFileMap = MemoryMappedFile.OpenExisting("KRProExportData");
                mFileMapView = mFileMap.CreateViewAccessor();

                this.mIsInitialized = true;
            }
            catch (Exception)
            {
                this.mIsInitialized = false;
            }

        }

        /// <summary>
        /// Call Back On Poll
        /// </summary>
		public void Poll()
        {

            try
            {

                if (mFileMapView != null)
                {

                    // The 84 bytes hold 21 four-byte floats at offsets 0 through 80; BitConverter
                    // reads them in the machine's byte order.
                    byte[] data = new byte[84];
                    for (int i = 0; i < 84; i++)
                    {
                        data[i] = mFileMapView.ReadByte(i);
                    }

                    mInfo.Gear = BitConverter.ToSingle(data, 0);
                    mInfo.RPM = BitConverter.ToSingle(data, 4);
                    mInfo.Speed = BitConverter.ToSingle(data, 8);
                    mInfo.Lateral = -BitConverter.ToSingle(data, 24);
                    mInfo.Vertical = -BitConverter.ToSingle(data, 28);
                    mInfo.Longitudinal = BitConverter.ToSingle(data, 32);
                    // Angles are multiplied by pi/180, converting degrees to radians; pitch, roll,
                    // lateral and vertical values are negated, flipping their sign relative to the
                    // source.
                    mInfo.Pitch = -BitConverter.ToSingle(data, 36) * 0.017453292519943295;
                    mInfo.Roll = -BitConverter.ToSingle(data, 40) * 0.017453292519943295;
                    mInfo.Yaw = BitConverter.ToSingle(data, 44) * 0.017453292519943295;
                    mInfo.VelocityX = BitConverter.ToSingle(data, 12);
                    mInfo.VelocityY = BitConverter.ToSingle(data, 16);
                    mInfo.VelocityZ = BitConverter.ToSingle(data, 20);



                    // Seconds since the previous poll, or since construction on the first poll.
                    double dT = mWatch.Elapsed.TotalSeconds;

                    // Position comes from integrating velocity over time rather than from the
                    // game: at VelocityX 10 and dT 0.02 s, PositionX grows by 0.2 per poll,
                    // accumulating from its starting value.
                    mInfo.PositionX += mInfo.VelocityX * dT;
                    mInfo.PositionY += mInfo.VelocityY * dT;
                    mInfo.PositionZ += mInfo.VelocityZ * dT;

                    // Each spin rate is the angle change since the last poll divided by dT, in
                    // radians per second; the current angles are stored right after so the next
                    // poll differences against them.
                    mInfo.SpinX = TelemetryUtilities.SubtractRadian(Info.Pitch, mPitch) / dT;
                    mInfo.SpinY = TelemetryUtilities.SubtractRadian(Info.Roll, mRoll) / dT;
                    mInfo.SpinZ = TelemetryUtilities.SubtractRadian(Info.Yaw, mYaw) / dT;
                    mPitch = mInfo.Pitch;
                    mRoll = mInfo.Roll;
                    mYaw = mInfo.Yaw;
                    // Restarting after the rate calculations makes the next dT cover exactly one
                    // poll interval.
                    mWatch.Restart();

                    mInfo.WheelSpeedFL = BitConverter.ToSingle(data, 48);
                    mInfo.WheelSpeedFR = BitConverter.ToSingle(data, 52);
                    mInfo.WheelSpeedRL = BitConverter.ToSingle(data, 56);
                    mInfo.WheelSpeedRR = BitConverter.ToSingle(data, 60);

                    mInfo.Throttle = BitConverter.ToSingle(data, 64);
                    mInfo.Brake = BitConverter.ToSingle(data, 68);
                    mInfo.Clutch = BitConverter.ToSingle(data, 72);
                    mInfo.Steering = BitConverter.ToSingle(data, 76);

                    {
                        double speed = Math.Sqrt(mInfo.VelocityX * mInfo.VelocityX + mInfo.VelocityY * mInfo.VelocityY + mInfo.VelocityZ * mInfo.VelocityZ);
                        double vectorXnorm = mInfo.VelocityX / speed;
                        double vectorZnorm = mInfo.VelocityZ / speed;
                        // Slip fades in with speed: factor = min(1, speed * 0.1), so it is 0.5 at
                        // speed 5 and 1 from speed 10 upward.
                        double normelizeSlipFactor = System.Math.Min(1, speed * 0.1);
                        // Atan2(x, z) gives the direction of travel in the X-Z plane; subtracting
                        // yaw leaves the angle between where the vehicle moves and where it faces.
                        double angleOffset = TelemetryUtilities.SubtractRadian(Math.Atan2(vectorXnorm, vectorZnorm), mInfo.Yaw);

                        // Slip is only reported above speed 1 and when travel is within 90 degrees
                        // of the facing direction; otherwise, for example when moving backwards,
                        // it is set to zero.
                        if (speed > 1 && Math.Abs(angleOffset) < Math.PI / 2)
                        {
                            mInfo.SlipAngle = angleOffset * normelizeSlipFactor;
                        }
                        else
                        {
                            mInfo.SlipAngle = 0;
                        }

                    }

                    // Any non-zero float at offset 80 counts as on track.
                    double onTrack = BitConverter.ToSingle(data, 80);
                    if (onTrack == 0)
                    {
                        mInfo.IsOnTrack = 0;
                    }
                    else
                    {
                        mInfo.IsOnTrack = 1;
                    }

                }
                else
                {
                    // Without a mapping, or when reading throws, the vehicle is reported off track
                    // and every other field keeps its last value.
                    mInfo.IsOnTrack = 0;
                }
            }
            catch (Exception)
            {
                mInfo.IsOnTrack = 0;
            }

        }

        /// <summary>
        /// Call Back On Shut Down
        /// </summary>
		public void ShutDown()
        {
            // Disposes the view before the mapping it came from, then nulls both, so Poll stops
            // reading and a later StartUp can open them again.
            mFileMapView?.Dispose();
            mFileMap?.Dispose();
            mFileMap = null;
            mFileMapView = null;
            this.mIsInitialized = false;
        }


    }
}
