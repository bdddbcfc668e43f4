/*
 * Turns vehicle telemetry into a motion platform pose each cycle and sends it to the servos.
 * PollCueing feeds the angle, rate, suspension, vertical, acceleration and effect channels through
 * washout, smoothing and rate-limit filters held on the shared Cueing object. It adds the results
 * into per-axis geometry sums and then calls PollCueingGeometry. PollCueingGeometry clamps pitch,
 * roll and heave to Geometry's limits, shapes every axis with trajectories, solves the strut
 * positions and commands the linear and rotation servos. PollCueingMotion is reached from
 * PollCueing only when Configuration.UseCueingThread is set; it either idles for about one period
 * or pushes a motion update through Command.
 */
using System;
using System.Linq;
using System.Threading;
using PlatformCommon;
using PlatformCommon.Galil;

namespace Platforms.Base.X01;

public abstract partial class PlatformX01 : PlatformCommon.Interface.IPlatform
{
	/// <summary>
	/// Does nothing unless cueing is running and not paused. The whole chain below feeds
	/// Cueing.Info, so the order of the blocks matters: each stage adds into sums that
	/// PollCueingGeometry reads at the end.
	/// </summary>
	public void PollCueing()
	{
		// An exception from any stage is caught and discarded. That cycle then ends early, and the
		// Info values and servo targets stay as they were last set.
		try
		{
			if (!Cueing.IsRunning || Cueing.IsPaused)
			{
				return;
			}
			VerifyCueing();
			VerifyAttract();
			// Every geometry sum is rebuilt from zero on each call and later stages only add into
			// it. Without this reset, each cycle would pile on top of the previous pose.
			Cueing.Info.PitchGeometry = 0.0;
			Cueing.Info.RollGeometry = 0.0;
			Cueing.Info.YawGeometry = 0.0;
			Cueing.Info.YawRateGeometry = 0.0;
			Cueing.Info.SurgeGeometry = 0.0;
			Cueing.Info.SwayGeometry = 0.0;
			Cueing.Info.HeaveGeometry = 0.0;
			// Converts radians to degrees, applies Filter.DegreeInversion and the scale, then
			// clamps to ±mPitchAngleLimit. For example, with a limit of 10, a scaled 15 becomes 10
			// and a scaled -15 becomes -10.
			Cueing.Info.PitchAngle = Math.Max(Math.Min(Filter.DegreeInversion(TelemetryUtilities.RadToDeg(Cueing.Telemetry.Pitch)) * mPitchAngleScale, mPitchAngleLimit), 0.0 - mPitchAngleLimit);
			Cueing.Info.RollAngle = Math.Max(Math.Min(Filter.DegreeInversion(TelemetryUtilities.RadToDeg(Cueing.Telemetry.Roll)) * mRollAngleScale, mRollAngleLimit), 0.0 - mRollAngleLimit);
			// Yaw comes from either slip angle or heading, and is neither scaled nor clamped,
			// unlike pitch and roll.
			if (Configuration.UseSlipAngleYaw)
			{
				Cueing.Info.YawAngle = TelemetryUtilities.RadToDeg(Cueing.Telemetry.SlipAngle);
			}
			else
			{
				Cueing.Info.YawAngle = TelemetryUtilities.RadToDeg(Cueing.Telemetry.Yaw);
			}
			// mLinearSpeed is divided by PitchInchPerDegree to give degrees, and the limiter
			// setting is read as a percent. For example, 10 / 0.5 × 50% gives 10. The limiters are
			// reconfigured on every call, so a settings change takes effect on the next cycle.
			double pitchAngleRateLimit = mLinearSpeed / Cueing.PitchInchPerDegree * (mPitchAngleRateLimiter * 0.01);
			Cueing.PitchAngleRateLimiter.Configure(pitchAngleRateLimit);
			double rollAngleRateLimit = mLinearSpeed / Cueing.RollInchPerDegree * (mRollAngleRateLimiter * 0.01);
			Cueing.RollAngleRateLimiter.Configure(rollAngleRateLimit);
			// Yaw uses mRotationSpeed directly, with no inch-per-degree conversion, and flags the
			// limiter as rotational.
			double yawAngleRateLimit = mRotationSpeed / 1.0 * (mYawAngleRateLimiter * 0.01);
			Cueing.YawAngleRateLimiter.Configure(yawAngleRateLimit, useRotation: true);
			// Pitch and roll go through washout, then smoothing, then rate limiting. Yaw angle
			// only gets smoothing.
			Cueing.Info.PitchAngleFiltered = Cueing.PitchAngleRateLimiter.AddDegree(Cueing.PitchAngleSmooth.AddDegree(Cueing.PitchAngleWashout.Add(Cueing.Info.PitchAngle)));
			Cueing.Info.RollAngleFiltered = Cueing.RollAngleRateLimiter.AddDegree(Cueing.RollAngleSmooth.AddDegree(Cueing.RollAngleWashout.Add(Cueing.Info.RollAngle)));
			Cueing.Info.YawAngleFiltered = Cueing.YawAngleSmooth.AddDegree(Cueing.Info.YawAngle);
			Cueing.Info.PitchGeometry += Cueing.Info.PitchAngleFiltered;
			Cueing.Info.RollGeometry += Cueing.Info.RollAngleFiltered;
			Cueing.Info.YawGeometry += Cueing.Info.YawAngleFiltered;
			// Body rates come from SpinX, SpinY and SpinZ, converted to degrees and scaled per
			// axis.
			Cueing.Info.PitchRate = TelemetryUtilities.RadToDeg(Cueing.Telemetry.SpinX) * mPitchRateScale;
			Cueing.Info.RollRate = TelemetryUtilities.RadToDeg(Cueing.Telemetry.SpinY) * mRollRateScale;
			Cueing.Info.YawRate = TelemetryUtilities.RadToDeg(Cueing.Telemetry.SpinZ) * mYawRateScale;
			// A zero integral-washout weight passes the rate straight through. Otherwise the
			// washed-out rate is multiplied by a fixed 0.02, accumulated and clamped to ±30. For
			// example, a steady 10 adds 0.2 per call and reaches 30 after 150 calls.
			if (Cueing.PitchRateIntegralWashout.GetWeight() == 0.0)
			{
				Cueing.Info.PitchRateIntegral = Cueing.Info.PitchRate;
			}
			else
			{
				Cueing.Info.PitchRateIntegral += Cueing.PitchRateIntegralWashout.Add(Cueing.Info.PitchRate, isInverted: false) * 0.02;
				Cueing.Info.PitchRateIntegral = Math.Min(30.0, Math.Max(-30.0, Cueing.Info.PitchRateIntegral));
			}
			if (Cueing.RollRateIntegralWashout.GetWeight() == 0.0)
			{
				Cueing.Info.RollRateIntegral = Cueing.Info.RollRate;
			}
			else
			{
				Cueing.Info.RollRateIntegral += Cueing.RollRateIntegralWashout.Add(Cueing.Info.RollRate, isInverted: false) * 0.02;
				Cueing.Info.RollRateIntegral = Math.Min(30.0, Math.Max(-30.0, Cueing.Info.RollRateIntegral));
			}
			// Yaw differs: with zero weight it still accumulates, using Cueing.SecondsToPeriod,
			// and that branch has no ±30 clamp.
			if (Cueing.YawRateIntegralWashout.GetWeight() == 0.0)
			{
				Cueing.Info.YawRateIntegral += Cueing.SecondsToPeriod(Cueing.Info.YawRate);
			}
			else
			{
				Cueing.Info.YawRateIntegral += Cueing.YawRateIntegralWashout.Add(Cueing.Info.YawRate, isInverted: false) * 0.02;
				Cueing.Info.YawRateIntegral = Math.Min(30.0, Math.Max(-30.0, Cueing.Info.YawRateIntegral));
			}
			// These washouts also receive Cueing.RequestPause. The angle washouts above do not.
			Cueing.Info.PitchRateFiltered = Cueing.PitchRateSmooth.Add(Cueing.PitchRateWashout.Add(Cueing.Info.PitchRateIntegral, Cueing.RequestPause));
			Cueing.Info.RollRateFiltered = Cueing.RollRateSmooth.Add(Cueing.RollRateWashout.Add(Cueing.Info.RollRateIntegral, Cueing.RequestPause));
			Cueing.Info.YawRateFiltered = Cueing.YawRateSmooth.Add(Cueing.YawRateWashout.Add(Cueing.Info.YawRateIntegral, Cueing.RequestPause));
			Cueing.Info.PitchGeometry += Cueing.Info.PitchRateFiltered;
			Cueing.Info.RollGeometry += Cueing.Info.RollRateFiltered;
			Cueing.Info.YawRateGeometry += Cueing.Info.YawRateFiltered;
			// When the current total velocity exceeds the last filtered value, the speed fade
			// filter is re-initialised before the new sample is added. Rises therefore restart the
			// filter, while drops go through its smoothing.
			if (Cueing.Telemetry.TotalVelocity() > Cueing.SpeedFadeVelocity)
			{
				Cueing.SpeedFadeFilter.SetInitial();
			}
			Cueing.SpeedFadeVelocity = Cueing.SpeedFadeFilter.Add(Cueing.Telemetry.TotalVelocity());
			// The fade factor is velocity / mFadeAccelVelocity, capped at 1. For example, with a
			// fade velocity of 20, a speed of 5 gives 0.25 and 30 gives 1. A zero setting divides
			// by zero, and the result is replaced with 1 just below.
			Cueing.Info.SpeedFadeFactor = Math.Min(Cueing.SpeedFadeVelocity * (1.0 / mFadeAccelVelocity), 1.0);
			if (mFadeAccelVelocity == 0.0)
			{
				Cueing.Info.SpeedFadeFactor = 1.0;
			}
			// The suspension result is read as index 0 pitch, 1 roll and 2 vertical. Only the
			// vertical term is scaled by the speed fade.
			double[] suspension = TelemetryUtilities.SuspensionKinematic(Cueing.Telemetry);
			Cueing.Info.PitchSuspensionAngle = Filter.DegreeInversion(suspension[0]) * mSuspensionPitchAngleScale;
			Cueing.Info.RollSuspensionAngle = Filter.DegreeInversion(suspension[1]) * mSuspensionRollAngleScale;
			Cueing.Info.HeaveSuspensionVertical = suspension[2] * mSuspensionVerticalScale * Cueing.Info.SpeedFadeFactor;
			// The enable flags gate only the smoothing and the addition into geometry. The raw
			// suspension values above are still computed every cycle.
			if (mSuspensionAngleEnabled)
			{
				Cueing.Info.PitchSuspensionAngleFiltered = Cueing.SuspensionPitchAngleSmooth.AddDegree(Cueing.Info.PitchSuspensionAngle);
				Cueing.Info.RollSuspensionAngleFiltered = Cueing.SuspensionRollAngleSmooth.AddDegree(Cueing.Info.RollSuspensionAngle);
				Cueing.Info.PitchGeometry += Cueing.Info.PitchSuspensionAngleFiltered;
				Cueing.Info.RollGeometry += Cueing.Info.RollSuspensionAngleFiltered;
			}
			if (mSuspensionHeaveEnabled)
			{
				// Two bands are summed: a washed-out and smoothed low band, plus a separate high
				// band taken from the unwashed input.
				Cueing.Info.HeaveSuspensionVerticalFiltered = Cueing.SuspensionVerticalSmooth.Add(Cueing.SuspensionVerticalWashout.Add(Cueing.Info.HeaveSuspensionVertical)) + Cueing.SuspensionVerticalHigh.Add(Cueing.Info.HeaveSuspensionVertical);
				Cueing.Info.HeaveGeometry += Cueing.Info.HeaveSuspensionVerticalFiltered;
			}
			// Position Z is converted from metres to inches. Its rate limit is derived like the
			// pitch one, but through HeaveInchPerInch. The order is washout, then rate limit, then
			// smoothing.
			double verticalPositionInput = TelemetryUtilities.MToIn(Cueing.Telemetry.PositionZ) * mHeaveVerticalPositionScale;
			double verticalPositionRateLimit = mLinearSpeed / Cueing.HeaveInchPerInch * (mHeaveVerticalPositionRateLimiter * 0.01);
			Cueing.VerticalPositionRateLimiter.Configure(verticalPositionRateLimit);
			Cueing.Info.HeaveVerticalPosition = Cueing.VerticalPositionRateLimiter.Add(Cueing.VerticalPositionWashout.Add(verticalPositionInput));
			Cueing.Info.HeaveVerticalPositionFiltered = Cueing.VerticalPositionSmooth.Add(Cueing.Info.HeaveVerticalPosition);
			Cueing.Info.HeaveGeometry += Cueing.Info.HeaveVerticalPositionFiltered;
			double verticalRateInput = TelemetryUtilities.MToIn(Cueing.Telemetry.VelocityZ) * mHeaveVerticalRateScale * Cueing.VerticalRateScale;
			// With a positive mHeaveVerticalRateWashout, each call's change in input is clipped to
			// ±VerticalRateDeltaLimit before it is accumulated. For example, prev 2, input 10 and
			// limit 3 raise VerticalRate by 3. VerticalRatePrev stores the raw input, so the
			// clipped excess is dropped, not carried into later calls.
			if (mHeaveVerticalRateWashout > 0.0)
			{
				Cueing.VerticalRateDelta = verticalRateInput - Cueing.VerticalRatePrev;
				Cueing.VerticalRateDeltaLimited = Math.Min(Cueing.VerticalRateDeltaLimit, Math.Max(0.0 - Cueing.VerticalRateDeltaLimit, Cueing.VerticalRateDelta));
				Cueing.VerticalRate += Cueing.VerticalRateDeltaLimited;
				Cueing.VerticalRatePrev = verticalRateInput;
				Cueing.Info.HeaveVerticalRate = Cueing.VerticalRateWashout.Add(Cueing.VerticalRate);
			}
			else
			{
				Cueing.Info.HeaveVerticalRate = Cueing.VerticalRateWashout.Add(verticalRateInput);
			}
			Cueing.Info.HeaveVerticalRateFiltered = Cueing.VerticalRateSmooth.Add(Cueing.Info.HeaveVerticalRate);
			Cueing.Info.HeaveGeometry += Cueing.Info.HeaveVerticalRateFiltered;
			// The exponent settings are cast to long, so fractional values are truncated. Heave,
			// surge and sway are negated; pitch and roll keep their sign.
			Cueing.Info.PitchLongitudinalLinearity = Filter.NonLinearScale(Cueing.Telemetry.Longitudinal, mPitchLongitudinalLinearCutoff, (long)mPitchLongitudinalLinear);
			Cueing.Info.RollLateralLinearity = Filter.NonLinearScale(Cueing.Telemetry.Lateral, mRollLateralLinearCutoff, (long)mRollLateralLinear);
			Cueing.Info.HeaveVerticalLinearity = 0.0 - Filter.NonLinearScale(Cueing.Telemetry.Vertical, mHeaveVerticalLinearCutoff, (long)mHeaveVerticalLinear);
			Cueing.Info.SurgeLongitudinalLinearity = 0.0 - Filter.NonLinearScale(Cueing.Telemetry.Longitudinal, mSurgeLongitudinalLinearCutoff, (long)mSurgeLongitudinalLinear);
			Cueing.Info.SwayLateralLinearity = 0.0 - Filter.NonLinearScale(Cueing.Telemetry.Lateral, mSwayLateralLinearCutoff, (long)mSwayLateralLinear);
			// Every acceleration channel is multiplied by the speed fade factor, so near
			// standstill these cues shrink towards zero.
			Cueing.Info.PitchLongitudinal = Cueing.Info.PitchLongitudinalLinearity * Cueing.Info.SpeedFadeFactor * mPitchLongitudinalScale;
			Cueing.Info.RollLateral = Cueing.Info.RollLateralLinearity * Cueing.Info.SpeedFadeFactor * mRollLateralScale;
			Cueing.Info.HeaveVertical = Cueing.Info.HeaveVerticalLinearity * Cueing.Info.SpeedFadeFactor * mHeaveVerticalScale;
			Cueing.Info.SurgeLongitudinal = Cueing.Info.SurgeLongitudinalLinearity * Cueing.Info.SpeedFadeFactor * mSurgeLongitudinalScale;
			Cueing.Info.SwayLateral = Cueing.Info.SwayLateralLinearity * Cueing.Info.SpeedFadeFactor * mSwayLateralScale;
			// Longitudinal has separate accel and decel limits. Lateral and vertical use one value
			// for both directions.
			double longitudinalAccelRateLimit = mLinearSpeed / Cueing.PitchInchPerDegree * (mPitchLongitudinalAccelRateLimiter * 0.01);
			double longitudinalDecelRateLimit = mLinearSpeed / Cueing.PitchInchPerDegree * (mPitchLongitudinalDecelRateLimiter * 0.01);
			Cueing.LongitudinalRateLimiter.Configure(longitudinalAccelRateLimit, longitudinalDecelRateLimit);
			double lateralRateLimit = mLinearSpeed / Cueing.RollInchPerDegree * (mRollLateralRateLimiter * 0.01);
			Cueing.LateralRateLimiter.Configure(lateralRateLimit, lateralRateLimit);
			double verticalRateLimit = mLinearSpeed / Cueing.HeaveInchPerInch * (mHeaveVerticalRateLimiter * 0.01);
			Cueing.VerticalRateLimiter.Configure(verticalRateLimit, verticalRateLimit);
			double longitudinalLow = Cueing.LongitudinalSmooth.Add(Cueing.LongitudinalWashout.Add(Cueing.Info.PitchLongitudinal, isInverted: false));
			// The bias only enlarges the side matching its sign. With bias 0.2, a low band of 5
			// becomes 6 and -5 is unchanged. With bias -0.2, -5 becomes -6.
			if (longitudinalLow > 0.0 && mPitchLongitudinalBias > 0.0)
			{
				longitudinalLow *= 1.0 + mPitchLongitudinalBias;
			}
			if (longitudinalLow < 0.0 && mPitchLongitudinalBias < 0.0)
			{
				longitudinalLow *= 1.0 - mPitchLongitudinalBias;
			}
			// The high band is built from the unwashed input and added to the low band before the
			// combined value is rate-limited.
			double longitudinalHigh = Cueing.LongitudinalHigh.Add(Cueing.Info.PitchLongitudinal);
			Cueing.Info.PitchLongitudinalFiltered = Cueing.LongitudinalRateLimiter.Add(longitudinalLow + longitudinalHigh);
			double lateralLow = Cueing.LateralSmooth.Add(Cueing.LateralWashout.Add(Cueing.Info.RollLateral, isInverted: false));
			double lateralHigh = Cueing.LateralHigh.Add(Cueing.Info.RollLateral);
			Cueing.Info.RollLateralFiltered = Cueing.LateralRateLimiter.Add(lateralLow + lateralHigh);
			double verticalLow = Cueing.VerticalSmooth.Add(Cueing.VerticalWashout.Add(Cueing.Info.HeaveVertical));
			if (verticalLow > 0.0 && mHeaveVerticalBias > 0.0)
			{
				verticalLow *= 1.0 + mHeaveVerticalBias;
			}
			if (verticalLow < 0.0 && mHeaveVerticalBias < 0.0)
			{
				verticalLow *= 1.0 - mHeaveVerticalBias;
			}
			double verticalHigh = Cueing.VerticalHigh.Add(Cueing.Info.HeaveVertical);
			Cueing.Info.HeaveVerticalFiltered = Cueing.VerticalRateLimiter.Add(verticalLow + verticalHigh);
			// Same pattern as the rate integrals, but without the 0.02 factor, so each call adds
			// the full washed-out value before the ±30 clamp.
			if (Cueing.LongitudinalSurgeIntegralWashout.GetWeight() == 0.0)
			{
				Cueing.Info.SurgeLongitudinalIntegral = Cueing.Info.SurgeLongitudinal;
			}
			else
			{
				Cueing.Info.SurgeLongitudinalIntegral += Cueing.LongitudinalSurgeIntegralWashout.Add(Cueing.Info.SurgeLongitudinal, isInverted: false);
				Cueing.Info.SurgeLongitudinalIntegral = Math.Min(30.0, Math.Max(-30.0, Cueing.Info.SurgeLongitudinalIntegral));
			}
			if (Cueing.LateralSwayIntegralWashout.GetWeight() == 0.0)
			{
				Cueing.Info.SwayLateralIntegral = Cueing.Info.SwayLateral;
			}
			else
			{
				Cueing.Info.SwayLateralIntegral += Cueing.LateralSwayIntegralWashout.Add(Cueing.Info.SwayLateral, isInverted: false);
				Cueing.Info.SwayLateralIntegral = Math.Min(30.0, Math.Max(-30.0, Cueing.Info.SwayLateralIntegral));
			}
			double surgeLow = Cueing.LongitudinalSurgeSmooth.Add(Cueing.LongitudinalSurgeWashout.Add(Cueing.Info.SurgeLongitudinalIntegral, isInverted: false));
			if (surgeLow > 0.0 && mSurgeLongitudinalBias > 0.0)
			{
				surgeLow *= 1.0 + mSurgeLongitudinalBias;
			}
			if (surgeLow < 0.0 && mSurgeLongitudinalBias < 0.0)
			{
				surgeLow *= 1.0 - mSurgeLongitudinalBias;
			}
			double surgeHigh = Cueing.LongitudinalSurgeHigh.Add(Cueing.Info.SurgeLongitudinal);
			// Surge and sway are sums of low and high bands with no rate limiter, unlike pitch,
			// roll and heave.
			Cueing.Info.SurgeLongitudinalFiltered = surgeLow + surgeHigh;
			double swayLow = Cueing.LateralSwaySmooth.Add(Cueing.LateralSwayWashout.Add(Cueing.Info.SwayLateralIntegral, isInverted: false));
			double swayHigh = Cueing.LateralSwayHigh.Add(Cueing.Info.SwayLateral);
			Cueing.Info.SwayLateralFiltered = swayLow + swayHigh;
			Cueing.Info.PitchGeometry += Cueing.Info.PitchLongitudinalFiltered;
			Cueing.Info.RollGeometry += Cueing.Info.RollLateralFiltered;
			Cueing.Info.SurgeGeometry += Cueing.Info.SurgeLongitudinalFiltered;
			Cueing.Info.SwayGeometry += Cueing.Info.SwayLateralFiltered;
			Cueing.Info.HeaveGeometry += Cueing.Info.HeaveVerticalFiltered;
			// All effects sample one shared elapsed time from SignalWatch.
			double elapsedMilliseconds = Cueing.SignalWatch.ElapsedMilliseconds;
			double slipRollSignal = SignalGenerator.Generate(SignalGenerator.EffectType.Position, mSlipRollFrequency, 0.0, elapsedMilliseconds);
			double absPitchSignal = SignalGenerator.Generate(SignalGenerator.EffectType.Position, mABSPitchFrequency, 0.0, elapsedMilliseconds);
			// RPM is clamped into the input range before mapping. Clamping alone would map a low
			// RPM to the output's low end, so below mEngineInMin the frequency is forced to zero.
			// Only the engine uses a per-instance generator, Cueing.EngineSignal.
			double engineFrequency = Utilities.Map(Math.Max(Math.Min(Cueing.Telemetry.RPM, mEngineInMax), mEngineInMin), mEngineInMin, mEngineInMax, mEngineOutMin, mEngineOutMax);
			if (Cueing.Telemetry.RPM < mEngineInMin)
			{
				engineFrequency = 0.0;
			}
			double engineSignal = Cueing.EngineSignal.Generate(SignalGenerator.EffectType.Position, engineFrequency, 0.0, elapsedMilliseconds);
			// The road share follows the same pattern: speed clamped and mapped to 0..1, then
			// forced to 0 below mRoadInSpeedMin.
			double roadSpeedShare = Utilities.Map(Math.Max(Math.Min(Cueing.Telemetry.Speed, mRoadInSpeedMax), mRoadInSpeedMin), mRoadInSpeedMin, mRoadInSpeedMax, 0.0, 1.0);
			if (Cueing.Telemetry.Speed < mRoadInSpeedMin)
			{
				roadSpeedShare = 0.0;
			}
			double roadSignal = SignalGenerator.Generate(SignalGenerator.EffectType.Sweep, 0.0, 0.0, elapsedMilliseconds) * roadSpeedShare;
			// A change of gear starts the shift rumble. An upshift and a downshift differ by an
			// extra Math.PI argument, and a change into gear 1 starts nothing. GearPrev is updated
			// on every call.
			if (Cueing.Telemetry.Gear != Cueing.GearPrev)
			{
				if (Cueing.Telemetry.Gear > Cueing.GearPrev && Cueing.Telemetry.Gear != 1.0)
				{
					Cueing.ShiftRumble.Start(mShiftFrequency, mShiftFadeTime, mShiftMagnitude * 100.0);
				}
				else if (Cueing.Telemetry.Gear < Cueing.GearPrev && Cueing.Telemetry.Gear != 1.0)
				{
					Cueing.ShiftRumble.Start(mShiftFrequency, mShiftFadeTime, mShiftMagnitude * 100.0, Math.PI);
				}
			}
			Cueing.GearPrev = Cueing.Telemetry.Gear;
			// Process runs every cycle, whether or not effects are added below.
			double shiftRumble = Cueing.ShiftRumble.Process();
			double slipRollStartRadians = TelemetryUtilities.DegToRad(mSlipRollStart);
			double maxSlipRadians = Math.PI / 2.0;
			// Slip beyond mSlipRollStart is rescaled so the span from the start angle to 90° maps
			// to 0..1. For example, start 30° and slip 60° give 0.5236 × 1.5 = 0.7854 rad, then
			// 0.7854 / 1.5708 = 0.5.
			double slipWeight = Math.Min(maxSlipRadians, Math.Max(0.0, Math.Abs(Cueing.Telemetry.SlipAngle) - slipRollStartRadians) * (maxSlipRadians / (maxSlipRadians - slipRollStartRadians))) * (1.0 / maxSlipRadians);
			double slipRoll = slipRollSignal * slipWeight * mSlipRollMagnitude;
			// The ABS gate is 1 when Telemetry.ABS is above zero, otherwise 0.
			double absPitch = absPitchSignal * Math.Min(1.0, Math.Max(0.0, (Cueing.Telemetry.ABS > 0.0) ? 1 : 0)) * mABSPitchMagnitude;
			double engine = engineSignal * mEngineMagnitude;
			double road = roadSignal * mRoadMagnitude;
			// Effects are computed every call but added only while EffectsPlaying. Road goes into
			// both pitch and roll, and engine into heave.
			if (Cueing.EffectsPlaying)
			{
				Cueing.Info.PitchGeometry += absPitch;
				Cueing.Info.RollGeometry += slipRoll;
				Cueing.Info.HeaveGeometry += engine;
				Cueing.Info.PitchGeometry += road;
				Cueing.Info.RollGeometry += road;
				Cueing.Info.PitchGeometry += shiftRumble;
			}
			// Offsets are added before the final smoothing, so changes to them are smoothed too.
			Cueing.Info.PitchGeometry += mPitchOffset;
			Cueing.Info.RollGeometry += mRollOffset;
			Cueing.Info.HeaveGeometry += mHeaveOffset;
			Cueing.Info.SurgeGeometry += mSurgeOffset;
			Cueing.Info.SwayGeometry += mSwayOffset;
			// Yaw is left out here; PollCueingGeometry smooths it separately.
			Cueing.Info.PitchGeometryFiltered = Cueing.GeometryPitchSmooth.AddDegree(Cueing.Info.PitchGeometry);
			Cueing.Info.RollGeometryFiltered = Cueing.GeometryRollSmooth.AddDegree(Cueing.Info.RollGeometry);
			Cueing.Info.SurgeGeometryFiltered = Cueing.GeometrySurgeSmooth.Add(Cueing.Info.SurgeGeometry);
			Cueing.Info.SwayGeometryFiltered = Cueing.GeometrySwaySmooth.Add(Cueing.Info.SwayGeometry);
			Cueing.Info.HeaveGeometryFiltered = Cueing.GeometryHeaveSmooth.Add(Cueing.Info.HeaveGeometry);
			// In this mode the heave is folded into pitch by PitchHeaveRatio and the heave axis
			// is held at zero.
			if (Cueing.PitchAsHeave)
			{
				// For example, a heave of 2 with a ratio of 1.5 lowers pitch by 3.
				Cueing.Info.PitchGeometryFiltered -= Cueing.Info.HeaveGeometryFiltered * Cueing.PitchHeaveRatio;
				Cueing.Info.HeaveGeometryFiltered = 0.0;
			}
			// Reads the filtered values just written, so it must run after the stages above in the
			// same cycle.
			PollCueingGeometry();
			if (Configuration.UseCueingThread)
			{
				PollCueingMotion();
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Turns the filtered pose into servo commands. It reads the filtered values in Cueing.Info
	/// that PollCueing wrote, and it also writes YawGeometryFiltered and the yaw rotation values
	/// itself.
	/// </summary>
	public void PollCueingGeometry()
	{
		if (!Cueing.IsRunning || Cueing.IsPaused)
		{
			return;
		}
		// Candidates pass through the test rate limiters before Geometry.ValidateGeometry. When a
		// validated value differs from its candidate, that test limiter is repositioned to the
		// limited value and the matching Is*Limited flag is set.
		Cueing.GeometryLimitTest.PitchDegrees = Cueing.GeometryPitchRateLimitTest.Add(Cueing.Info.PitchGeometryFiltered);
		Cueing.GeometryLimitTest.RollDegrees = Cueing.GeometryRollRateLimitTest.Add(Cueing.Info.RollGeometryFiltered);
		Cueing.GeometryLimitTest.HeaveInches = Cueing.GeometryHeaveRateLimitTest.Add(Cueing.Info.HeaveGeometryFiltered);
		Cueing.GeometryLimitTest.RollCenterInches = mRollCOR;
		Cueing.GeometryLimitTest.PitchCenterInches = mPitchCOR;
		Geometry.ValidateGeometry(Cueing.GeometryLimitTest);
		double pitchLimited = Geometry.PitchLimited;
		double rollLimited = Geometry.RollLimited;
		double heaveLimited = Geometry.HeaveLimited;
		// An exact comparison: the flag is set only if validation changed the value.
		if (pitchLimited != Cueing.GeometryLimitTest.PitchDegrees)
		{
			Cueing.GeometryPitchRateLimitTest.SetPosition(pitchLimited);
			Cueing.IsPitchLimited = true;
		}
		else
		{
			Cueing.IsPitchLimited = false;
		}
		if (rollLimited != Cueing.GeometryLimitTest.RollDegrees)
		{
			Cueing.GeometryRollRateLimitTest.SetPosition(rollLimited);
			Cueing.IsRollLimited = true;
		}
		else
		{
			Cueing.IsRollLimited = false;
		}
		if (heaveLimited != Cueing.GeometryLimitTest.HeaveInches)
		{
			Cueing.GeometryHeaveRateLimitTest.SetPosition(heaveLimited);
			Cueing.IsHeaveLimited = true;
		}
		else
		{
			Cueing.IsHeaveLimited = false;
		}
		Cueing.Geometry.UpdateTime = platformWatch.Elapsed.TotalSeconds;
		Cueing.Geometry.RollCenterInches = mRollCOR;
		Cueing.Geometry.PitchCenterInches = mPitchCOR;
		// Only pitch, roll and heave are validated. Yaw uses RotationGeometryFinal, which is
		// computed further down, so it is the value from the previous call.
		Cueing.Geometry.PitchDegrees = Cueing.GeometryPitchTrajectory.Update(pitchLimited);
		Cueing.Geometry.RollDegrees = Cueing.GeometryRollTrajectory.Update(rollLimited);
		Cueing.Geometry.SurgeInches = Cueing.GeometrySurgeTrajectory.Update(Cueing.Info.SurgeGeometryFiltered);
		Cueing.Geometry.SwayInches = Cueing.GeometrySwayTrajectory.Update(Cueing.Info.SwayGeometryFiltered);
		Cueing.Geometry.YawDegrees = Cueing.RotationGeometryFinal;
		Cueing.Geometry.HeaveInches = Cueing.GeometryHeaveTrajectory.Update(heaveLimited);
		Cueing.Info.PitchGeometryTrajectory = Cueing.Geometry.PitchDegrees;
		Cueing.Info.RollGeometryTrajectory = Cueing.Geometry.RollDegrees;
		Cueing.Info.HeaveGeometryTrajectory = Cueing.Geometry.HeaveInches;
		// Surge and sway are reported with their sign flipped.
		Cueing.Info.SurgeGeometryTrajectory = 0.0 - Cueing.Geometry.SurgeInches;
		Cueing.Info.SwayGeometryTrajectory = 0.0 - Cueing.Geometry.SwayInches;
		// InverseKinematic fills Geometry.StrutPosition, which the strut loop below reads, so
		// these calls must precede it.
		Geometry.UpdateRemainders(Cueing.Geometry);
		UpdateSoftLimits(Cueing.Geometry);
		Geometry.InverseKinematic(Cueing.Geometry);
		// A ratio is derived from the current pose and clamped to 0.1..1, so the speed target
		// never drops below 10% of mLinearSpeed. For example, 0.1 × 10 gives 1.
		Cueing.LinearVelocityRatio = Math.Min(1.0, Math.Max(0.1, Filter.NonLinearFilter(GetLinearSpeedRatio(Cueing.Geometry.PitchDegrees, Cueing.Geometry.RollDegrees, Cueing.Geometry.HeaveInches) - Configuration.LinearLimiterVelocityOffset, (long)Configuration.LinearLimiterVelocityLinear, (long)Configuration.LinearLimiterVelocityLinearOffset)));
		double linearSpeedTarget = Cueing.LinearVelocityRatio * mLinearSpeed;
		// Lowering the available speed uses LinearLimiterVelocity, while recovering towards the
		// target uses LinearLimiterVelocityReturn.
		if (linearSpeedTarget < Cueing.LinearSpeedAvailable)
		{
			Cueing.GeometryLimiterTrajectory.Configure(Configuration.LinearLimiterVelocity, Configuration.LinearLimiterAccel, Configuration.LinearLimiterAccel, pitch: true, roll: true, heave: true);
		}
		else
		{
			Cueing.GeometryLimiterTrajectory.Configure(Configuration.LinearLimiterVelocityReturn, Configuration.LinearLimiterAccel, Configuration.LinearLimiterAccel, pitch: true, roll: true, heave: true);
		}
		Cueing.LinearSpeedAvailable = Cueing.GeometryLimiterTrajectory.Update(linearSpeedTarget);
		Cueing.ThermalProtection = mThermalProtection;
		Cueing.ThermalCelsius = Servo.GetAllTemperatureMax();
		// The share is 0 at ThermalLimitStart and 1 at ThermalLimitEnd. For example, start 60, end
		// 80 and a servo maximum of 70 give 0.5, so the ramp becomes 0.5 when protection is on.
		double thermalShare = Math.Min(1.0, Math.Max(0.0, Cueing.ThermalCelsius - Cueing.ThermalLimitStart) * (1.0 / (Cueing.ThermalLimitEnd - Cueing.ThermalLimitStart)));
		if (Cueing.ThermalProtection)
		{
			Cueing.ThermalRampDelta = 1.0 - thermalShare;
		}
		else
		{
			Cueing.ThermalRampDelta = 1.0;
		}
		// A fixed pretension offset is added to every strut command only when
		// Configuration.HasPretension is set.
		double pretensionInches = 0.0;
		if (Configuration.HasPretension)
		{
			pretensionInches = 0.325;
		}
		// The strut count comes from Cueing.StrutPosition. Servos are looked up by index,
		// honouring ReverseServoOrder, and each command carries the current platform time.
		for (int i = 0; i < Cueing.StrutPosition.Count(); i++)
		{
			Cueing.StrutPosition[i] = Geometry.StrutPosition[i];
			Servo.GetTypeByIndex(i, ServoType.Linear, Configuration.ReverseServoOrder).SetLinearAbsoluteInches(Cueing.StrutPosition[i] + pretensionInches, platformWatch.Elapsed.TotalSeconds);
		}
		// IsInitial is captured before AddDegree. The first sample after a reset therefore yields
		// a zero delta instead of a jump from a stale YawAnglePrev.
		bool yawAngleInitial = Cueing.GeometryYawSmooth.IsInitial;
		Cueing.Info.YawGeometryFiltered = Cueing.GeometryYawSmooth.AddDegree(Cueing.Info.YawGeometry);
		// SubtractDegree takes the difference across the angle wrap. mYawAngleScale applies to the
		// angle delta but not to the rate delta.
		Cueing.YawAngleDelta = ((!yawAngleInitial) ? (TelemetryUtilities.SubtractDegree(Cueing.Info.YawGeometryFiltered, Cueing.YawAnglePrev) * mYawAngleScale) : 0.0);
		Cueing.YawAnglePrev = Cueing.Info.YawGeometryFiltered;
		bool yawRateInitial = Cueing.GeometryYawRateSmooth.IsInitial;
		Cueing.Info.YawRateGeometryFiltered = Cueing.GeometryYawRateSmooth.AddDegree(Cueing.Info.YawRateGeometry);
		Cueing.YawRateDelta = ((!yawRateInitial) ? TelemetryUtilities.SubtractDegree(Cueing.Info.YawRateGeometryFiltered, Cueing.YawRatePrev) : 0.0);
		Cueing.YawRatePrev = Cueing.Info.YawRateGeometryFiltered;
		// The combined step is clamped to the per-period step of RotationSpeedAvailable. That
		// value is refreshed from mRotationSpeed only later in this method, so this uses the
		// previous call's value.
		Cueing.YawAngleDeltaLimited = Math.Min(Configuration.SecondsToPeriod(Cueing.RotationSpeedAvailable), Math.Max(0.0 - Configuration.SecondsToPeriod(Cueing.RotationSpeedAvailable), Cueing.YawAngleDelta + Cueing.YawRateDelta));
		Cueing.RotationGeometryYawDegrees += Cueing.YawAngleDeltaLimited;
		// The accumulated yaw is washed out, honouring RequestPause, and then shaped by the yaw
		// trajectory. The washout offset trajectory and the fixed offset are added afterwards.
		Cueing.RotationGeometryWashout = Cueing.GeometryRotationWashout.Add(Cueing.RotationGeometryYawDegrees, Cueing.RequestPause);
		Cueing.RotationGeometryWashoutOffsetTrajectory = Cueing.GeometryRotationWashoutOffsetTrajectory.Update(Cueing.RotationGeometryWashoutOffset);
		Cueing.RotationGeometry = Cueing.GeometryYawTrajectory.Update(Cueing.RotationGeometryWashout);
		Cueing.RotationGeometryFinal = Cueing.RotationGeometry + Cueing.RotationGeometryWashoutOffsetTrajectory + Cueing.RotationGeometryOffset;
		// The reported yaw is the shaped rotation, negated and passed through FloorDegree; offsets
		// are excluded.
		Cueing.Info.YawGeometryTrajectory = TelemetryUtilities.FloorDegree(0.0 - Cueing.RotationGeometry);
		Cueing.RotationSpeedAvailable = mRotationSpeed;
		// The rotation is commanded when there is no tether or when rotation is calibrated. The
		// null-conditional skips it when no rotation servo exists.
		if (!Configuration.HasTether || (Configuration.HasTether && Parameter.RotationCalibrated))
		{
			Servo.GetTypeByIndex(0, ServoType.Rotation)?.SetRotationAbsoluteDegrees(Cueing.RotationGeometryFinal, platformWatch.Elapsed.TotalSeconds);
		}
		// Records a sample after every output for this cycle has been set.
		Cueing.AddSample();
	}

	/// <summary>
	/// Either idles or sends one motion update through Command, depending on the cueing state and
	/// whether Galil is virtual.
	/// </summary>
	public void PollCueingMotion()
	{
		if (!Cueing.IsRunning || Cueing.IsPaused || !Cueing.Contouring || Galil.Virtual)
		{
			// Waits Period_ms - 1 ms on an event that is never signalled, which acts as a timed
			// pause. For example, 20 gives 19 ms. Period_ms must be at least 1, since 0 becomes -1
			// and WaitOne treats that as an infinite wait.
			using (var idle = new ManualResetEvent(initialState: false))
				idle.WaitOne((int)Configuration.Period_ms - 1);
		}
		else
		{
			// Stores the count of generation-2 collections on Cueing before each motion update.
			Cueing.GCCollectionCount = GC.CollectionCount(2);
			Command.UpdateMotion(-1, printCommand: false, printTransport: false, SendFlags.Response | SendFlags.Unsolicited, true);
		}
	}
}
