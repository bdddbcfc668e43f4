/*
 * Declares every profile key as an enum member whose attribute gives its display name, group,
 * default, lower bound, upper bound and units, then builds the extra default profiles from the
 * generated default one. Profiles store and look up values by the member's name (key.ToString()),
 * so renaming a member changes the key that saved profiles use, while the display name can change
 * freely. GetExtraDefaults clones the default profile into one attract profile, with a lower
 * master percent and halved motion scales.
 */
using System.Collections.Generic;

namespace PlatformCommon.Profile
{
    /// <summary>
    /// The profile keys of the platforms and the default profiles beside the generated default.
    /// </summary>
    public static class ProfileCommon
    {
        /// <summary>
        /// Profile keys with their name, group, default, limits and units. The model to overall groups feed
        /// the motion cueing, one key a value; the simple group drives the others in simple mode.
        /// </summary>
        public enum Profile_01
        {
            // Motion Cueing Model
            [ProfileAttributes("Pitch Angle Scale", "Motion Cueing Model", 1, 0, 2, "x")]
            PitchAngleScale,
            /// <summary>
            /// The angle scales run 0 to 2 with a default of 1, so at the default a game angle
            /// passes through at its own size.
            /// </summary>
            [ProfileAttributes("Roll Angle Scale", "Motion Cueing Model", 1, 0, 2, "x")]
            RollAngleScale,
            [ProfileAttributes("Yaw Angle Scale", "Motion Cueing Model", 1, 0, 2, "x")]
            YawAngleScale,
            /// <summary>
            /// Pitch and roll angle limits default to 10 deg, with an upper bound of 18 deg that
            /// matches the defaults of Max Roll and Max Pitch in the Limits group.
            /// </summary>
            [ProfileAttributes("Pitch Angle Limit", "Motion Cueing Model", 10, 0, 18, "deg")]
            PitchAngleLimit,
            [ProfileAttributes("Roll Angle Limit", "Motion Cueing Model", 10, 0, 18, "deg")]
            RollAngleLimit,
            /// <summary>
            /// Pitch and roll rate scales default to 0, while the yaw rate scale below defaults to
            /// 1.
            /// </summary>
            [ProfileAttributes("Pitch Rate Scale", "Motion Cueing Model", 0, 0, 2, "x")]
            PitchRateScale,
            [ProfileAttributes("Roll Rate Scale", "Motion Cueing Model", 0, 0, 2, "x")]
            RollRateScale,
            [ProfileAttributes("Yaw Rate Scale", "Motion Cueing Model", 1, 0, 2, "x")]
            YawRateScale,
            /// <summary>
            /// Rate limits have a lower bound of 1, not 0; yaw's upper bound is 360 deg/s against
            /// 200 for pitch and roll.
            /// </summary>
            [ProfileAttributes("Pitch Angle Rate Limit", "Motion Cueing Model", 30, 1, 200, "deg/s")]
            PitchAngleRateLimiter,
            [ProfileAttributes("Roll Angle Rate Limit", "Motion Cueing Model", 30, 1, 200, "deg/s")]
            RollAngleRateLimiter,
            [ProfileAttributes("Yaw Angle Rate Limit", "Motion Cueing Model", 90, 1, 360, "deg/s")]
            YawAngleRateLimiter,
            /// <summary>
            /// On/off keys use the range 0 to 1 and default to 1 (on).
            /// </summary>
            [ProfileAttributes("Suspension Angle Enabled", "Motion Cueing Model", 1, 0, 1, "on/off")]
            SuspensionAngleEnabled,
            [ProfileAttributes("Suspension Heave Enabled", "Motion Cueing Model", 1, 0, 1, "on/off")]
            SuspensionHeaveEnabled,
            /// <summary>
            /// The suspension scales run up to 5, higher than the bound of 2 on the other scales in
            /// this group.
            /// </summary>
            [ProfileAttributes("Suspension Pitch Scale", "Motion Cueing Model", 1, 0, 5, "x")]
            SuspensionPitchAngleScale,
            [ProfileAttributes("Suspension Roll Scale", "Motion Cueing Model", 1, 0, 5, "x")]
            SuspensionRollAngleScale,
            [ProfileAttributes("Suspension Vertical Scale", "Motion Cueing Model", 1, 0, 5, "x")]
            SuspensionVerticalScale,
            // Transitions
            [ProfileAttributes("Linear Speed", "Transitions", 5, 0.5, 20, "in/s")]
            LinearSpeed,
            /// <summary>
            /// The default 45 deg/s of rotation speed with the default rotation accel of 90 deg/s2
            /// takes 0.5 s to reach full speed.
            /// </summary>
            [ProfileAttributes("Rotation Speed", "Transitions", 45, 5, 180, "deg/s")]
            RotationSpeed,
            /// <summary>
            /// The default linear accel of 20 in/s2 reaches the default linear speed of 5 in/s in
            /// 0.25 s.
            /// </summary>
            [ProfileAttributes("Linear Accel", "Transitions", 20, 1, 200, "in/s2")]
            LinearAccel,
            [ProfileAttributes("Linear Decel", "Transitions", 20, 1, 200, "in/s2")]
            LinearDecel,
            /// <summary>
            /// Rotation accel and decel share one range, 5 to 720 deg/s2, as linear accel and decel
            /// share 1 to 200 in/s2.
            /// </summary>
            [ProfileAttributes("Rotation Accel", "Transitions", 90, 5, 720, "deg/s2")]
            RotationAccel,
            [ProfileAttributes("Rotation Decel", "Transitions", 90, 5, 720, "deg/s2")]
            RotationDecel,
            /// <summary>
            /// The on/off switch for the fade below; the speed it pairs with is in m/s, unlike the
            /// inch units of the transition keys.
            /// </summary>
            [ProfileAttributes("Fade Accel at Low Speed", "Transitions", 1, 0, 1, "on/off")]
            FadeAccelVelocityEnabled,
            /// <summary>
            /// Defaults to 2 m/s within 0 to 20.
            /// </summary>
            [ProfileAttributes("Fade Accel Below Speed", "Transitions", 2, 0, 20, "m/s")]
            FadeAccelVelocity,
            // Vertical
            [ProfileAttributes("Heave Altitude Scale", "Vertical", 0, 0, 10, "in/m")]
            HeaveVerticalPositionScale,
            /// <summary>
            /// Heave altitude scale defaults to 0 in/m, with this rate limit defaulting to 2 in/s.
            /// </summary>
            [ProfileAttributes("Heave Altitude Rate Limit", "Vertical", 2, 0, 20, "in/s")]
            HeaveVerticalPositionRateLimiter,
            /// <summary>
            /// The vertical rate scale also defaults to 0; its washout time defaults to 0.5 s.
            /// </summary>
            [ProfileAttributes("Heave Vertical Rate Scale", "Vertical", 0, 0, 10, "in/(m/s)")]
            HeaveVerticalRateScale,
            [ProfileAttributes("Heave Vertical Rate Washout", "Vertical", 0.5, 0, 10, "s")]
            HeaveVerticalRateWashout,
            /// <summary>
            /// The units read 2 in per g of vertical acceleration at the default, so 1.5 g stands
            /// for 3 in, inside the 7 in of Max Heave Stroke.
            /// </summary>
            [ProfileAttributes("Heave Vertical G Scale", "Vertical", 2, 0, 7, "in/g")]
            HeaveVerticalScale,
            /// <summary>
            /// Linearity (percent) and cutoff (g) come as a pair for heave, pitch, roll, surge and
            /// sway, each defaulting to 50 % and 1 g.
            /// </summary>
            [ProfileAttributes("Heave Vertical Linearity", "Vertical", 50, 0, 100, "%")]
            HeaveVerticalLinear,
            /// <summary>
            /// Bias ranges are symmetric: -5 to 5 in for heave and surge, -10 to 10 deg for pitch.
            /// </summary>
            [ProfileAttributes("Heave Vertical Bias", "Vertical", 0, -5, 5, "in")]
            HeaveVerticalBias,
            /// <summary>
            /// Fall boost defaults to 0, a multiplier up to 5.
            /// </summary>
            [ProfileAttributes("Heave Fall Boost", "Vertical", 0, 0, 5, "x")]
            HeaveVerticalFallBoost,
            /// <summary>
            /// The cutoff lower bound is 0.1 g, not 0.
            /// </summary>
            [ProfileAttributes("Heave Vertical Cutoff", "Vertical", 1, 0.1, 5, "g")]
            HeaveVerticalLinearCutoff,
            /// <summary>
            /// Ranges 1 to 50 in/s with a default of 10.
            /// </summary>
            [ProfileAttributes("Heave Vertical Rate Limit", "Vertical", 10, 1, 50, "in/s")]
            HeaveVerticalRateLimiter,
            // Longitudinal and Lateral
            [ProfileAttributes("Pitch Longitudinal Scale", "Longitudinal and Lateral", 4, 0, 18, "deg/g")]
            PitchLongitudinalScale,
            /// <summary>
            /// Pitch and roll scales default to 4 deg/g, so 1 g reads as 4 deg; the upper bound of
            /// 18 deg/g matches the 18 deg angle limits.
            /// </summary>
            [ProfileAttributes("Pitch Longitudinal Linearity", "Longitudinal and Lateral", 50, 0, 100, "%")]
            PitchLongitudinalLinear,
            [ProfileAttributes("Pitch Longitudinal Cutoff", "Longitudinal and Lateral", 1, 0.1, 5, "g")]
            PitchLongitudinalLinearCutoff,
            [ProfileAttributes("Pitch Longitudinal Bias", "Longitudinal and Lateral", 0, -10, 10, "deg")]
            PitchLongitudinalBias,
            /// <summary>
            /// Pitch and surge have separate accel and decel rate limits; roll and sway each have
            /// one.
            /// </summary>
            [ProfileAttributes("Pitch Longitudinal Accel Rate Limit", "Longitudinal and Lateral", 30, 1, 200, "deg/s")]
            PitchLongitudinalAccelRateLimiter,
            [ProfileAttributes("Pitch Longitudinal Decel Rate Limit", "Longitudinal and Lateral", 30, 1, 200, "deg/s")]
            PitchLongitudinalDecelRateLimiter,
            /// <summary>
            /// Mirrors the pitch longitudinal scale, without a bias key.
            /// </summary>
            [ProfileAttributes("Roll Lateral Scale", "Longitudinal and Lateral", 4, 0, 18, "deg/g")]
            RollLateralScale,
            [ProfileAttributes("Roll Lateral Linearity", "Longitudinal and Lateral", 50, 0, 100, "%")]
            RollLateralLinear,
            [ProfileAttributes("Roll Lateral Cutoff", "Longitudinal and Lateral", 1, 0.1, 5, "g")]
            RollLateralLinearCutoff,
            [ProfileAttributes("Roll Lateral Rate Limit", "Longitudinal and Lateral", 30, 1, 200, "deg/s")]
            RollLateralRateLimiter,
            /// <summary>
            /// Surge and sway scales default to 0 in/g.
            /// </summary>
            [ProfileAttributes("Surge Longitudinal Scale", "Longitudinal and Lateral", 0, 0, 10, "in/g")]
            SurgeLongitudinalScale,
            [ProfileAttributes("Surge Longitudinal Linearity", "Longitudinal and Lateral", 50, 0, 100, "%")]
            SurgeLongitudinalLinear,
            [ProfileAttributes("Surge Longitudinal Cutoff", "Longitudinal and Lateral", 1, 0.1, 5, "g")]
            SurgeLongitudinalLinearCutoff,
            /// <summary>
            /// Defaults to 0 within -5 to 5 in.
            /// </summary>
            [ProfileAttributes("Surge Longitudinal Bias", "Longitudinal and Lateral", 0, -5, 5, "in")]
            SurgeLongitudinalBias,
            /// <summary>
            /// Surge and sway rate limits use in/s from 1 to 50 with a default of 10.
            /// </summary>
            [ProfileAttributes("Surge Accel Rate Limit", "Longitudinal and Lateral", 10, 1, 50, "in/s")]
            SurgeLongitudinalAccelRateLimiter,
            [ProfileAttributes("Surge Decel Rate Limit", "Longitudinal and Lateral", 10, 1, 50, "in/s")]
            SurgeLongitudinalDecelRateLimiter,
            /// <summary>
            /// Together with its linearity, cutoff and rate limit, mirrors the surge set, without a
            /// bias key.
            /// </summary>
            [ProfileAttributes("Sway Lateral Scale", "Longitudinal and Lateral", 0, 0, 10, "in/g")]
            SwayLateralScale,
            [ProfileAttributes("Sway Lateral Linearity", "Longitudinal and Lateral", 50, 0, 100, "%")]
            SwayLateralLinear,
            [ProfileAttributes("Sway Lateral Cutoff", "Longitudinal and Lateral", 1, 0.1, 5, "g")]
            SwayLateralLinearCutoff,
            /// <summary>
            /// The last key of this group before Effects.
            /// </summary>
            [ProfileAttributes("Sway Rate Limit", "Longitudinal and Lateral", 10, 1, 50, "in/s")]
            SwayLateralRateLimiter,
            // Effects
            [ProfileAttributes("Engine RPM Min", "Effects", 1000, 0, 20000, "rpm")]
            EngineInMin,
            /// <summary>
            /// Engine RPM min and max share the range 0 to 20000, with defaults of 1000 and 8000.
            /// </summary>
            [ProfileAttributes("Engine RPM Max", "Effects", 8000, 0, 20000, "rpm")]
            EngineInMax,
            /// <summary>
            /// Engine frequency min and max share 0 to 100 Hz, defaulting to 20 and 60.
            /// </summary>
            [ProfileAttributes("Engine Frequency Min", "Effects", 20, 0, 100, "Hz")]
            EngineOutMin,
            [ProfileAttributes("Engine Frequency Max", "Effects", 60, 0, 100, "Hz")]
            EngineOutMax,
            /// <summary>
            /// Every Magnitude key in Effects (engine, road, shift, slip roll, ABS pitch) defaults
            /// to 0.
            /// </summary>
            [ProfileAttributes("Engine Magnitude", "Effects", 0, 0, 1, "in")]
            EngineMagnitude,
            [ProfileAttributes("Road Magnitude", "Effects", 0, 0, 1, "in")]
            RoadMagnitude,
            /// <summary>
            /// Road speed min and max share 0 to 100 m/s, defaulting to 5 and 50.
            /// </summary>
            [ProfileAttributes("Road Speed Min", "Effects", 5, 0, 100, "m/s")]
            RoadInSpeedMin,
            [ProfileAttributes("Road Speed Max", "Effects", 50, 0, 100, "m/s")]
            RoadInSpeedMax,
            /// <summary>
            /// Shift, slip roll and ABS pitch frequencies share 0 to 50 Hz.
            /// </summary>
            [ProfileAttributes("Shift Frequency", "Effects", 10, 0, 50, "Hz")]
            ShiftFrequency,
            /// <summary>
            /// Defaults to 0.2 s, up to 2 s.
            /// </summary>
            [ProfileAttributes("Shift Fade Time", "Effects", 0.2, 0, 2, "s")]
            ShiftFadeTime,
            [ProfileAttributes("Shift Magnitude", "Effects", 0, 0, 1, "in")]
            ShiftMagnitude,
            [ProfileAttributes("Slip Roll Frequency", "Effects", 8, 0, 50, "Hz")]
            SlipRollFrequency,
            /// <summary>
            /// An angle from 0 to 90 deg, defaulting to 10.
            /// </summary>
            [ProfileAttributes("Slip Roll Start Angle", "Effects", 10, 0, 90, "deg")]
            SlipRollStart,
            [ProfileAttributes("Slip Roll Magnitude", "Effects", 0, 0, 2, "deg")]
            SlipRollMagnitude,
            /// <summary>
            /// Defaults to 12 Hz.
            /// </summary>
            [ProfileAttributes("ABS Pitch Frequency", "Effects", 12, 0, 50, "Hz")]
            ABSPitchFrequency,
            /// <summary>
            /// Up to 2 deg, like Slip Roll Magnitude.
            /// </summary>
            [ProfileAttributes("ABS Pitch Magnitude", "Effects", 0, 0, 2, "deg")]
            ABSPitchMagnitude,
            // Overall
            [ProfileAttributes("Pitch Center of Rotation", "Overall", 0, -20, 20, "in")]
            PitchCOR,
            /// <summary>
            /// Centers of rotation range -20 to 20 in, default 0.
            /// </summary>
            [ProfileAttributes("Roll Center of Rotation", "Overall", 0, -20, 20, "in")]
            RollCOR,
            /// <summary>
            /// Offsets default to 0; each range is symmetric: ±10 deg, ±7 in for heave, ±5 in for
            /// surge and sway.
            /// </summary>
            [ProfileAttributes("Pitch Offset", "Overall", 0, -10, 10, "deg")]
            PitchOffset,
            [ProfileAttributes("Roll Offset", "Overall", 0, -10, 10, "deg")]
            RollOffset,
            /// <summary>
            /// ±7 in matches the 7 in default of Max Heave Stroke.
            /// </summary>
            [ProfileAttributes("Heave Offset", "Overall", 0, -7, 7, "in")]
            HeaveOffset,
            [ProfileAttributes("Surge Offset", "Overall", 0, -5, 5, "in")]
            SurgeOffset,
            /// <summary>
            /// Sway has the same offset range as surge.
            /// </summary>
            [ProfileAttributes("Sway Offset", "Overall", 0, -5, 5, "in")]
            SwayOffset,
            /// <summary>
            /// The key name keeps "Accel" although the display name says crash; AccelThresh, its
            /// threshold (default 5 g), sits further down.
            /// </summary>
            [ProfileAttributes("Crash Detection Enabled", "Overall", 1, 0, 1, "on/off")]
            AccelThreshEnabled,
            /// <summary>
            /// Defaults to 10 m within 0 to 100.
            /// </summary>
            [ProfileAttributes("Respawn Position Threshold", "Overall", 10, 0, 100, "m")]
            PositionThresh,
            /// <summary>
            /// Display name says respawn; it pairs with OrientationThresh (45 deg) and, by its
            /// display name, with PositionThresh above.
            /// </summary>
            [ProfileAttributes("Respawn Detection Enabled", "Overall", 1, 0, 1, "on/off")]
            OrientationThreshEnabled,
            /// <summary>
            /// Ranges 0 to 180 deg.
            /// </summary>
            [ProfileAttributes("Respawn Orientation Threshold", "Overall", 45, 0, 180, "deg")]
            OrientationThresh,
            /// <summary>
            /// Defaults to 5 g, up to 20 g.
            /// </summary>
            [ProfileAttributes("Crash Threshold", "Overall", 5, 0, 20, "g")]
            AccelThresh,
            /// <summary>
            /// Defaults to 2 s.
            /// </summary>
            [ProfileAttributes("Accel Ramp Time", "Overall", 2, 0, 10, "s")]
            AccelRampTime,
            /// <summary>
            /// Pitch and roll velocities share 1 to 100 deg/s, default 10.
            /// </summary>
            [ProfileAttributes("Pitch Velocity", "Overall", 10, 1, 100, "deg/s")]
            PitchVelocity,
            [ProfileAttributes("Roll Velocity", "Overall", 10, 1, 100, "deg/s")]
            RollVelocity,
            /// <summary>
            /// Heave, surge and sway velocities share 0.5 to 20 in/s, default 3.
            /// </summary>
            [ProfileAttributes("Heave Velocity", "Overall", 3, 0.5, 20, "in/s")]
            HeaveVelocity,
            [ProfileAttributes("Surge Velocity", "Overall", 3, 0.5, 20, "in/s")]
            SurgeVelocity,
            [ProfileAttributes("Sway Velocity", "Overall", 3, 0.5, 20, "in/s")]
            SwayVelocity,
            /// <summary>
            /// Ranges 1 to 360 deg/s, default 45.
            /// </summary>
            [ProfileAttributes("Yaw Velocity", "Overall", 45, 1, 360, "deg/s")]
            YawVelocity,
            /// <summary>
            /// On/off, default on.
            /// </summary>
            [ProfileAttributes("Thermal Protection", "Overall", 1, 0, 1, "on/off")]
            ThermalProtection,
            /// <summary>
            /// Defaults to 180 deg within 0 to 360.
            /// </summary>
            [ProfileAttributes("Yaw Limit", "Overall", 180, 0, 360, "deg")]
            YawLimit,
            // Limits
            [ProfileAttributes("Max Strut Acceleration", "Limits", 200, 10, 400, "in/s2 x10")]
            Max_Acceleration,
            /// <summary>
            /// Ranges 1 to 20 in/s with a default of 10.
            /// </summary>
            [ProfileAttributes("Max Strut Velocity", "Limits", 10, 1, 20, "in/s")]
            Max_Velocity,
            /// <summary>
            /// Its units text carries the same x10 as Max Strut Acceleration.
            /// </summary>
            [ProfileAttributes("Max Yaw Acceleration", "Limits", 1200, 50, 2400, "deg/s2 x10")]
            Max_YawAccel,
            /// <summary>
            /// Ranges 5 to 120 deg/s, default 60.
            /// </summary>
            [ProfileAttributes("Max Yaw Velocity", "Limits", 60, 5, 120, "deg/s")]
            Max_YawVel,
            /// <summary>
            /// The default is also the upper bound, 7 in.
            /// </summary>
            [ProfileAttributes("Max Heave Stroke", "Limits", 7, 0, 7, "in")]
            Max_HeaveStroke,
            /// <summary>
            /// The stored key is Max_Rotation, while the display name says Max Roll.
            /// </summary>
            [ProfileAttributes("Max Roll", "Limits", 18, 0, 18, "deg")]
            Max_Rotation,
            /// <summary>
            /// 18 deg default, also the upper bound.
            /// </summary>
            [ProfileAttributes("Max Pitch", "Limits", 18, 0, 18, "deg")]
            Max_Pitch,
            /// <summary>
            /// Ranges 50 to 100 %, default 100.
            /// </summary>
            [ProfileAttributes("Max Strut Usage", "Limits", 100, 50, 100, "%")]
            Max_StrutUsage,
            // Simple
            [ProfileAttributes("Master %", "Simple", 100, 0, 100, "%", Simple = true)]
            Percent_Master,
            /// <summary>
            /// Only eight keys carry Simple = true: Master, Pitch, Roll, Heave, Yaw and Velocity
            /// percents, and Repositioning Accel P and Vel P.
            /// </summary>
            [ProfileAttributes("Pitch %", "Simple", 50, 0, 100, "%", Simple = true)]
            Percent_Pitch,
            [ProfileAttributes("Roll %", "Simple", 50, 0, 100, "%", Simple = true)]
            Percent_Roll,
            [ProfileAttributes("Heave %", "Simple", 50, 0, 100, "%", Simple = true)]
            Percent_Heave,
            [ProfileAttributes("Yaw %", "Simple", 50, 0, 100, "%", Simple = true)]
            Percent_Yaw,
            /// <summary>
            /// The last of the six flagged percents in a row.
            /// </summary>
            [ProfileAttributes("Velocity %", "Simple", 50, 0, 100, "%", Simple = true)]
            Percent_Velocity,
            /// <summary>
            /// Although grouped as Simple, this key and the others in the group without the flag
            /// are not marked Simple.
            /// </summary>
            [ProfileAttributes("Accel Rate P %", "Simple", 50, 0, 100, "%")]
            Percent_Accel_Rate_P,
            [ProfileAttributes("Decel Rate P %", "Simple", 50, 0, 100, "%")]
            Percent_Decel_Rate_P,
            [ProfileAttributes("Accel Rate R %", "Simple", 50, 0, 100, "%")]
            Percent_Accel_Rate_R,
            [ProfileAttributes("Decel Rate R %", "Simple", 50, 0, 100, "%")]
            Percent_Decel_Rate_R,
            [ProfileAttributes("Jerk Rate R %", "Simple", 50, 0, 100, "%")]
            Percent_Jerk_Rate_R,
            [ProfileAttributes("Trans Jerk Rate R %", "Simple", 50, 0, 100, "%")]
            Percent_Trans_Jerk_Rate_R,
            [ProfileAttributes("Velocity Rate H %", "Simple", 50, 0, 100, "%")]
            Percent_Velocity_Rate_H,
            [ProfileAttributes("Trans Jerk Rate H %", "Simple", 50, 0, 100, "%")]
            Percent_Trans_Jerk_Rate_H,
            [ProfileAttributes("Jerk Rate Y %", "Simple", 50, 0, 100, "%")]
            Percent_Jerk_Rate_Y,
            [ProfileAttributes("Accel Rate Y %", "Simple", 50, 0, 100, "%")]
            Percent_Accel_Rate_Y,
            [ProfileAttributes("Velocity Rate R %", "Simple", 50, 0, 100, "%")]
            Percent_Velocity_Rate_R,
            [ProfileAttributes("Velocity Rate S %", "Simple", 50, 0, 100, "%")]
            Percent_Velocity_Rate_S,
            [ProfileAttributes("Velocity Rate G %", "Simple", 50, 0, 100, "%")]
            Percent_Velocity_Rate_G,
            [ProfileAttributes("Low Accel %", "Simple", 50, 0, 100, "%")]
            Percent_Low_Accel,
            [ProfileAttributes("Low Vel %", "Simple", 50, 0, 100, "%")]
            Percent_Low_Vel,
            /// <summary>
            /// Each repositioning set (accel, jerk, vel) has six suffixes; only the P member of the
            /// accel and vel sets is flagged Simple.
            /// </summary>
            [ProfileAttributes("Repositioning Accel P %", "Simple", 50, 0, 100, "%", Simple = true)]
            Percent_Repositioning_Accel_P,
            [ProfileAttributes("Repositioning Accel Y %", "Simple", 50, 0, 100, "%")]
            Percent_Repositioning_Accel_Y,
            [ProfileAttributes("Repositioning Accel R %", "Simple", 50, 0, 100, "%")]
            Percent_Repositioning_Accel_R,
            [ProfileAttributes("Repositioning Accel H %", "Simple", 50, 0, 100, "%")]
            Percent_Repositioning_Accel_H,
            [ProfileAttributes("Repositioning Accel S %", "Simple", 50, 0, 100, "%")]
            Percent_Repositioning_Accel_S,
            [ProfileAttributes("Repositioning Accel G %", "Simple", 50, 0, 100, "%")]
            Percent_Repositioning_Accel_G,
            /// <summary>
            /// The jerk set has no member flagged Simple.
            /// </summary>
            [ProfileAttributes("Repositioning Jerk P %", "Simple", 50, 0, 100, "%")]
            Percent_Repositioning_Jerk_P,
            [ProfileAttributes("Repositioning Jerk Y %", "Simple", 50, 0, 100, "%")]
            Percent_Repositioning_Jerk_Y,
            [ProfileAttributes("Repositioning Jerk R %", "Simple", 50, 0, 100, "%")]
            Percent_Repositioning_Jerk_R,
            [ProfileAttributes("Repositioning Jerk H %", "Simple", 50, 0, 100, "%")]
            Percent_Repositioning_Jerk_H,
            [ProfileAttributes("Repositioning Jerk S %", "Simple", 50, 0, 100, "%")]
            Percent_Repositioning_Jerk_S,
            [ProfileAttributes("Repositioning Jerk G %", "Simple", 50, 0, 100, "%")]
            Percent_Repositioning_Jerk_G,
            /// <summary>
            /// Flagged Simple like Repositioning Accel P.
            /// </summary>
            [ProfileAttributes("Repositioning Vel P %", "Simple", 50, 0, 100, "%", Simple = true)]
            Percent_Repositioning_Vel_P,
            [ProfileAttributes("Repositioning Vel Y %", "Simple", 50, 0, 100, "%")]
            Percent_Repositioning_Vel_Y,
            [ProfileAttributes("Repositioning Vel R %", "Simple", 50, 0, 100, "%")]
            Percent_Repositioning_Vel_R,
            [ProfileAttributes("Repositioning Vel H %", "Simple", 50, 0, 100, "%")]
            Percent_Repositioning_Vel_H,
            [ProfileAttributes("Repositioning Vel S %", "Simple", 50, 0, 100, "%")]
            Percent_Repositioning_Vel_S,
            /// <summary>
            /// The last key of the Simple group.
            /// </summary>
            [ProfileAttributes("Repositioning Vel G %", "Simple", 50, 0, 100, "%")]
            Percent_Repositioning_Vel_G,
            // Other
            [ProfileAttributes("Pitch Offset Setting", "Other", 17, 0, 200, "")]
            PitchOffsetSetting,
            /// <summary>
            /// Pitch and roll offset settings and bias angles have empty units; roll's upper bounds
            /// reach 1200 against 200 for pitch.
            /// </summary>
            [ProfileAttributes("Roll Offset Setting", "Other", 100, 0, 1200, "")]
            RollOffsetSetting,
            [ProfileAttributes("Pitch Bias Angle", "Other", 0, 0, 200, "")]
            PitchBiasAngle,
            [ProfileAttributes("Roll Bias Angle", "Other", 0, 0, 1200, "")]
            RollBiasAngle,
            /// <summary>
            /// Both volumes are percents defaulting to 50.
            /// </summary>
            [ProfileAttributes("Highway Volume", "Other", 50, 0, 100, "%")]
            VolHighway,
            [ProfileAttributes("Collision and Brakes Volume", "Other", 50, 0, 100, "%")]
            VolCollisionBrakes,
            /// <summary>
            /// Ranges 0 to 1800 deg, defaulting to 180.
            /// </summary>
            [ProfileAttributes("Tether Max Stroke", "Other", 180, 0, 1800, "deg")]
            TetherMaxStroke,
            /// <summary>
            /// Unitless, 0 to 100, default 10.
            /// </summary>
            [ProfileAttributes("Tether Kd", "Other", 10, 0, 100, "")]
            TetherConfigKd,
        }

        /// <summary>
        /// The key of the attract profile that GetExtraDefaults builds.
        /// </summary>
        public const string AttractKey = "Default - Attract";

        /// <summary>
        /// The defaults made from the default profile: a gentle attract-mode profile.
        /// </summary>
        public static IEnumerable<ProfileItem> GetExtraDefaults(ProfileItem defaultProfile)
        {
            // Cloning under AttractKey carries over every value of the default profile; the lines
            // below change only some of them.
            ProfileItem attract = defaultProfile.Clone(AttractKey);
            // If the default profile has the enum default of 100, master drops from 100 % to 50 %.
            attract.SetValue(Profile_01.Percent_Master.ToString(), 50);
            // Each scale is read from defaultProfile and halved; with the enum defaults, angle
            // scales go 1 to 0.5, pitch and roll g scales go 4 to 2 deg/g, and heave goes 2 to 1
            // in/g.
            foreach (var key in new[] { Profile_01.PitchAngleScale, Profile_01.RollAngleScale, Profile_01.PitchLongitudinalScale, Profile_01.RollLateralScale, Profile_01.HeaveVerticalScale })
                attract.SetValue(key.ToString(), defaultProfile.GetValue(key.ToString()) * 0.5);
            // One profile; any profile added to this array becomes another default beside the
            // generated one.
            return new[] { attract };
        }
    }
}
