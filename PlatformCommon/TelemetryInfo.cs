/*
 * Holds one telemetry frame as public fields, with copying, clearing and a speed computed from the
 * velocity components.
 */
using System;

namespace PlatformCommon
{
    /// <summary>
    /// One frame of game telemetry: angles in radians, accelerations in g, velocities in m/s.
    /// </summary>
    public class TelemetryInfo
    {
        /// <summary>
        /// Names the source of the frame; the playback manager uses "PLAYBACK".
        /// </summary>
        public string Key;
        public byte IsOnTrack;
        public long PacketId, PacketTime;
        public double Pitch, Roll, Yaw;
        public double Lateral, Longitudinal, Vertical;
        public double PositionX, PositionY, PositionZ;
        public double VelocityX, VelocityY, VelocityZ;
        public double SpinX, SpinY, SpinZ;
        public double Speed, RPM, Gear;
        public double Throttle, Brake, Steering, ABS;
        public double SlipAngle;
        public double WheelSpeedFL, WheelSpeedFR, WheelSpeedRL, WheelSpeedRR;
        public double SuspensionFL, SuspensionFR, SuspensionRL, SuspensionRR;
        public double Clutch;

        public TelemetryInfo()
        {
        }

        public TelemetryInfo(string key)
        {
            Key = key;
        }

        /// <summary>
        /// Copies every public field by reflection, so no field has to be listed here; a null
        /// source leaves all values at their defaults and Key null.
        /// </summary>
        public TelemetryInfo(TelemetryInfo src)
        {
            if (src != null)
            {
                foreach (var field in typeof(TelemetryInfo).GetFields())
                    field.SetValue(this, field.GetValue(src));
            }
        }

        /// <summary>
        /// The speed from the three velocities (m/s).
        /// </summary>
        public double TotalVelocity()
        {
            // For example, velocities of 3, 4 and 0 give 5.
            return Math.Sqrt(VelocityX * VelocityX + VelocityY * VelocityY + VelocityZ * VelocityZ);
        }

        /// <summary>
        /// Clears every value but the key.
        /// </summary>
        public void Reset()
        {
            string key = Key;
            foreach (var field in typeof(TelemetryInfo).GetFields())
                field.SetValue(this, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            Key = key;
        }
    }
}
