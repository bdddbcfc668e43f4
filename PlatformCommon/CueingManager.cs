using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using PlatformCommon.Geometry;

namespace PlatformCommon
{
    /// <summary>
    /// The motion cue of one cueing tick: every stage from the raw telemetry to the geometry that is sent,
    /// angles in degrees and offsets in inches.
    /// </summary>
    public class CueingInfo
    {
        public double PitchGeometry, RollGeometry, YawGeometry, YawRateGeometry, SurgeGeometry, SwayGeometry, HeaveGeometry;
        public double PitchAngle, RollAngle, YawAngle, PitchAngleFiltered, RollAngleFiltered, YawAngleFiltered;
        public double PitchRate, RollRate, YawRate, PitchRateIntegral, RollRateIntegral, YawRateIntegral;
        public double PitchRateFiltered, RollRateFiltered, YawRateFiltered, SpeedFadeFactor;
        public double PitchSuspensionAngle, RollSuspensionAngle, HeaveSuspensionVertical;
        public double PitchSuspensionAngleFiltered, RollSuspensionAngleFiltered, HeaveSuspensionVerticalFiltered;
        public double HeaveVerticalPosition, HeaveVerticalPositionFiltered, HeaveVerticalRate, HeaveVerticalRateFiltered;
        public double PitchLongitudinalLinearity, RollLateralLinearity, HeaveVerticalLinearity, SurgeLongitudinalLinearity, SwayLateralLinearity;
        public double PitchLongitudinal, RollLateral, HeaveVertical, SurgeLongitudinal, SwayLateral;
        public double PitchLongitudinalFiltered, RollLateralFiltered, HeaveVerticalFiltered;
        public double SurgeLongitudinalIntegral, SwayLateralIntegral, SurgeLongitudinalFiltered, SwayLateralFiltered;
        public double PitchGeometryFiltered, RollGeometryFiltered, SurgeGeometryFiltered, SwayGeometryFiltered, HeaveGeometryFiltered;
        public double YawGeometryFiltered, YawRateGeometryFiltered;
        public double PitchGeometryTrajectory, RollGeometryTrajectory, HeaveGeometryTrajectory, SurgeGeometryTrajectory, SwayGeometryTrajectory, YawGeometryTrajectory;
        public double PitchGeometryEncoder, RollGeometryEncoder, SurgeGeometryEncoder, SwayGeometryEncoder, HeaveGeometryEncoder;

        public CueingInfo Copy()
        {
            return (CueingInfo)MemberwiseClone();
        }
    }

    /// <summary>
    /// A first-order filter run once a sample. Its time constant is in seconds and becomes a per-sample
    /// weight at the sample rate; a time constant of 0 turns the filter off.
    /// </summary>
    public abstract class CueingFilter
    {
        protected double mSeconds, mPeriod = 0.001, mWeight;

        protected CueingFilter(double seconds)
        {
            SetTimeConstant(seconds);
        }

        public void SetTimeConstant(double seconds)
        {
            mSeconds = Math.Max(0.0, seconds);
            mWeight = mSeconds > 0 ? mSeconds / (mSeconds + mPeriod) : 0.0;
        }

        public void SetSampleRate(double period_ms)
        {
            mPeriod = period_ms * 0.001;
            SetTimeConstant(mSeconds);
        }

        public abstract void Reset();
    }

    /// <summary>
    /// High-pass: passes changes and lets a held value fade back to zero. Off (weight 0) it passes the
    /// value unchanged.
    /// </summary>
    public class WashoutFilter : CueingFilter
    {
        protected double mLast, mOutput;
        protected bool mInitial = true;

        public WashoutFilter(double seconds) : base(seconds) { }

        public double GetWeight()
        {
            return mWeight;
        }

        public double Add(double value, bool isInverted = false)
        {
            mOutput = mWeight == 0 ? value : mInitial ? 0.0 : mWeight * (mOutput + value - mLast);
            mLast = value;
            mInitial = false;
            return isInverted ? -mOutput : mOutput;
        }

        public override void Reset()
        {
            mOutput = mLast = 0;
            mInitial = true;
        }
    }

    /// <summary>
    /// A washout that can be paused: while paused the input's changes are left out, so the output holds
    /// (or fades to zero when the washout is on) and carries on from there afterwards, without a jump.
    /// </summary>
    public class PauseWashoutFilter : WashoutFilter
    {
        public PauseWashoutFilter(double seconds) : base(seconds) { }

        public new double Add(double value, bool pause)
        {
            double change = mInitial || pause ? 0.0 : value - mLast;
            mOutput = mWeight == 0 ? (mInitial ? value : mOutput + change) : mWeight * (mOutput + change);
            mLast = value;
            mInitial = false;
            return mOutput;
        }
    }

    /// <summary>
    /// Low-pass: follows the value with a lag. The first value after a reset is taken as it is.
    /// </summary>
    public class SmoothFilter : CueingFilter
    {
        double mOutput;

        public bool IsInitial { get; private set; } = true;

        public SmoothFilter(double seconds) : base(seconds) { }

        public double Add(double value)
        {
            mOutput = IsInitial ? value : mOutput + (1.0 - mWeight) * (value - mOutput);
            IsInitial = false;
            return mOutput;
        }

        /// <summary>
        /// For an angle in degrees: follows it the short way round, and stays within -180..180.
        /// </summary>
        public double AddDegree(double value)
        {
            mOutput = IsInitial ? value : mOutput + (1.0 - mWeight) * TelemetryUtilities.SubtractDegree(value, mOutput);
            mOutput = TelemetryUtilities.SubtractDegree(mOutput, 0.0);
            IsInitial = false;
            return mOutput;
        }

        public void SetInitial()
        {
            IsInitial = true;
        }

        public override void Reset()
        {
            SetInitial();
        }
    }

    /// <summary>
    /// The fast band of a cue: the value's changes over the time constant, times a gain, added on top of
    /// the slow band to sharpen the onset.
    /// </summary>
    public class HighBandFilter : WashoutFilter
    {
        public double Gain;

        public HighBandFilter(double seconds, double gain) : base(seconds)
        {
            Gain = gain;
        }

        public double Add(double value)
        {
            return mWeight == 0 ? 0.0 : Gain * base.Add(value);
        }
    }

    /// <summary>
    /// Moves its output toward the value by at most the rate (units per second) each sample. With two rates,
    /// the first applies while the output moves away from zero and the second while it returns.
    /// </summary>
    public class RateLimiter : CueingFilter
    {
        double mOutput, mAccelRate = double.MaxValue, mDecelRate = double.MaxValue;

        public RateLimiter() : base(0) { }

        public void Configure(double rate, bool useRotation = false)
        {
            Configure(rate, rate);
        }

        public void Configure(double accelRate, double decelRate)
        {
            mAccelRate = Math.Abs(accelRate);
            mDecelRate = Math.Abs(decelRate);
        }

        public double Add(double value)
        {
            return mOutput = Step(mOutput, value - mOutput);
        }

        public double AddDegree(double value)
        {
            return mOutput = TelemetryUtilities.SubtractDegree(Step(mOutput, TelemetryUtilities.SubtractDegree(value, mOutput)), 0.0);
        }

        double Step(double from, double change)
        {
            double rate = from != 0 && Math.Sign(change) != Math.Sign(from) ? mDecelRate : mAccelRate;
            double step = double.IsInfinity(rate) || double.IsNaN(rate) ? double.MaxValue : rate * mPeriod;
            return from + Math.Max(-step, Math.Min(step, change));
        }

        public void SetPosition(double position)
        {
            mOutput = position;
        }

        public override void Reset()
        {
            mOutput = 0;
        }
    }

    /// <summary>
    /// A trajectory for a ramp's share (0..1): without position it follows the target at once, without
    /// velocity or acceleration those limits are left off. It starts at 1 (full share).
    /// </summary>
    public class RampTrajectory : Filter.TrapezoidalTrajectory
    {
        bool mUsePosition = true;

        public RampTrajectory()
        {
            SetPosition(1.0);
        }

        public new void Configure(double velocity, double acceleration, double deceleration, bool usePosition, bool useVelocity, bool useAcceleration)
        {
            mUsePosition = usePosition;
            base.Configure(useVelocity ? velocity : double.MaxValue, useAcceleration ? acceleration : double.MaxValue, useAcceleration ? deceleration : double.MaxValue, true, true, true);
        }

        public new double Update(double target)
        {
            if (!mUsePosition)
            {
                SetPosition(target);
                return target;
            }
            return base.Update(target);
        }
    }

    /// <summary>
    /// The pitch shake of a gear change: a sine at the frequency (Hz), fading out over the fade time (s).
    /// </summary>
    public class ShiftRumble
    {
        readonly Stopwatch mWatch = new Stopwatch();
        double mFrequency, mFadeTime, mMagnitude, mPhase;

        public void Start(double frequency, double fadeTime, double magnitude, double phase = 0)
        {
            mFrequency = frequency;
            mFadeTime = fadeTime;
            mMagnitude = magnitude;
            mPhase = phase;
            mWatch.Restart();
        }

        public double Process()
        {
            double t = mWatch.Elapsed.TotalSeconds;
            if (!mWatch.IsRunning || t >= mFadeTime)
                return 0.0;
            return mMagnitude * (1.0 - t / mFadeTime) * Math.Sin(2.0 * Math.PI * mFrequency * t + mPhase);
        }
    }

    /// <summary>
    /// The state of the motion cueing: the telemetry it follows, its filters by stage and axis, the
    /// ramps, the geometry it asks for and the strut and turntable positions, with a history of samples.
    /// The platform runs the cue under InfoLock.
    /// </summary>
    public class CueingManager
    {
        public readonly object InfoLock = new object();
        public CueingInfo Info = new CueingInfo();
        public TelemetryInfo Telemetry = new TelemetryInfo();
        public readonly Queue<CueingInfo> History = new Queue<CueingInfo>();
        int mSampleLimit;
        double mPeriod = 0.001;

        public bool IsRunning, IsPaused, Contouring, RequestPause, EffectsPlaying, PitchAsHeave;
        public bool IsOnTrack, WasOnTrack, WasOnTrackOnce, WasRunning, IsCrashing, IsAccelRamping;
        public bool IsPitchLimited, IsRollLimited, IsHeaveLimited, ThermalProtection;

        public double PitchInchPerDegree = 1, RollInchPerDegree = 1, HeaveInchPerInch = 1;
        public double SpeedFadeVelocity, GearPrev, PitchHeaveRatio = 1, YawRateConstant;
        public double VerticalRateScale = 1, VerticalRateDelta, VerticalRateDeltaLimit = 1, VerticalRateDeltaLimited, VerticalRate, VerticalRatePrev;
        public double LinearVelocityRatio = 1, LinearSpeedAvailable;
        public double ThermalCelsius, ThermalLimitStart = 60, ThermalLimitEnd = 80, ThermalRampDelta = 1;
        public double YawAngleDelta, YawAnglePrev, YawRateDelta, YawRatePrev, YawAngleDeltaLimited, RotationSpeedAvailable;
        public double RotationGeometryYawDegrees, RotationGeometryWashout, RotationGeometryWashoutOffset, RotationGeometryWashoutOffsetTrajectory;
        public double RotationGeometry, RotationGeometryOffset, RotationGeometryFinal, RotationGeometryEncoder, RotationGeometryReference;
        public double CrashDelta = 1, AccelRampDelta = 1, AccelRampDeltaNonLinear = 1;
        public double PitchLimitRampDelta = 1, PitchLimitRampDeltaTarget = 1, RollLimitRampDelta = 1, RollLimitRampDeltaTarget = 1;
        public double HeaveLimitRampDelta = 1, HeaveLimitRampDeltaTarget = 1;
        public int GCCollectionCount;

        public double[] StrutPosition = new double[0], StrutGeometryEncoder = new double[0], StrutGeometryReference = new double[0];

        public GeometryInfo Geometry = new GeometryInfo(), GeometryLimitTest = new GeometryInfo();
        public GeometryInfo ForwardGeometryEncoder = new GeometryInfo(), ForwardGeometryReference = new GeometryInfo();

        public readonly Stopwatch SignalWatch = Stopwatch.StartNew();
        public readonly SmoothSignalGenerator EngineSignal = new SmoothSignalGenerator();
        public readonly ShiftRumble ShiftRumble = new ShiftRumble();

        // Telemetry side (time constants in seconds; 0 is off)
        public WashoutFilter PitchAngleWashout = new WashoutFilter(0), RollAngleWashout = new WashoutFilter(0);
        public SmoothFilter PitchAngleSmooth = new SmoothFilter(0.1), RollAngleSmooth = new SmoothFilter(0.1), YawAngleSmooth = new SmoothFilter(0.1);
        public RateLimiter PitchAngleRateLimiter = new RateLimiter(), RollAngleRateLimiter = new RateLimiter(), YawAngleRateLimiter = new RateLimiter();
        public WashoutFilter PitchRateIntegralWashout = new WashoutFilter(0), RollRateIntegralWashout = new WashoutFilter(0), YawRateIntegralWashout = new WashoutFilter(0);
        public PauseWashoutFilter PitchRateWashout = new PauseWashoutFilter(0), RollRateWashout = new PauseWashoutFilter(0), YawRateWashout = new PauseWashoutFilter(0);
        public SmoothFilter PitchRateSmooth = new SmoothFilter(0.1), RollRateSmooth = new SmoothFilter(0.1), YawRateSmooth = new SmoothFilter(0.1);
        public SmoothFilter SpeedFadeFilter = new SmoothFilter(1.0);
        public SmoothFilter SuspensionPitchAngleSmooth = new SmoothFilter(0.05), SuspensionRollAngleSmooth = new SmoothFilter(0.05), SuspensionVerticalSmooth = new SmoothFilter(0.05);
        public WashoutFilter SuspensionVerticalWashout = new WashoutFilter(0.5);
        public HighBandFilter SuspensionVerticalHigh = new HighBandFilter(0.1, 0.5);
        public WashoutFilter VerticalPositionWashout = new WashoutFilter(2.0), VerticalRateWashout = new WashoutFilter(1.0);
        public RateLimiter VerticalPositionRateLimiter = new RateLimiter();
        public SmoothFilter VerticalPositionSmooth = new SmoothFilter(0.1), VerticalRateSmooth = new SmoothFilter(0.1);
        public WashoutFilter LongitudinalWashout = new WashoutFilter(0), LateralWashout = new WashoutFilter(0), VerticalWashout = new WashoutFilter(1.0);
        public SmoothFilter LongitudinalSmooth = new SmoothFilter(0.1), LateralSmooth = new SmoothFilter(0.1), VerticalSmooth = new SmoothFilter(0.1);
        public HighBandFilter LongitudinalHigh = new HighBandFilter(0.1, 0.5), LateralHigh = new HighBandFilter(0.1, 0.5), VerticalHigh = new HighBandFilter(0.1, 0.5);
        public RateLimiter LongitudinalRateLimiter = new RateLimiter(), LateralRateLimiter = new RateLimiter(), VerticalRateLimiter = new RateLimiter();
        public WashoutFilter LongitudinalSurgeIntegralWashout = new WashoutFilter(0), LateralSwayIntegralWashout = new WashoutFilter(0);
        public WashoutFilter LongitudinalSurgeWashout = new WashoutFilter(1.0), LateralSwayWashout = new WashoutFilter(1.0);
        public SmoothFilter LongitudinalSurgeSmooth = new SmoothFilter(0.1), LateralSwaySmooth = new SmoothFilter(0.1);
        public HighBandFilter LongitudinalSurgeHigh = new HighBandFilter(0.1, 0.5), LateralSwayHigh = new HighBandFilter(0.1, 0.5);
        public RampTrajectory PitchLimitRampTrajectory = new RampTrajectory(), RollLimitRampTrajectory = new RampTrajectory(), HeaveLimitRampTrajectory = new RampTrajectory();

        // Geometry side
        public SmoothFilter GeometryPitchSmooth = new SmoothFilter(0.05), GeometryRollSmooth = new SmoothFilter(0.05), GeometryHeaveSmooth = new SmoothFilter(0.05);
        public SmoothFilter GeometrySurgeSmooth = new SmoothFilter(0.05), GeometrySwaySmooth = new SmoothFilter(0.05);
        public SmoothFilter GeometryYawSmooth = new SmoothFilter(0.05), GeometryYawRateSmooth = new SmoothFilter(0.05);
        public RateLimiter GeometryPitchRateLimitTest = new RateLimiter(), GeometryRollRateLimitTest = new RateLimiter(), GeometryHeaveRateLimitTest = new RateLimiter();
        public PauseWashoutFilter GeometryRotationWashout = new PauseWashoutFilter(0);
        public Filter.TrapezoidalTrajectory GeometryPitchTrajectory = new Filter.TrapezoidalTrajectory(), GeometryRollTrajectory = new Filter.TrapezoidalTrajectory();
        public Filter.TrapezoidalTrajectory GeometryHeaveTrajectory = new Filter.TrapezoidalTrajectory(), GeometrySurgeTrajectory = new Filter.TrapezoidalTrajectory();
        public Filter.TrapezoidalTrajectory GeometrySwayTrajectory = new Filter.TrapezoidalTrajectory(), GeometryYawTrajectory = new Filter.TrapezoidalTrajectory();
        public Filter.TrapezoidalTrajectory GeometryRotationWashoutOffsetTrajectory = new Filter.TrapezoidalTrajectory();
        public Filter.TrapezoidalTrajectory GeometryLimiterTrajectory = new Filter.TrapezoidalTrajectory();

        public CueingManager(int historySamples)
        {
            mSampleLimit = historySamples;
        }

        IEnumerable<FieldInfo> Filters(bool geometry)
        {
            return GetType().GetFields().Where(f => f.Name.StartsWith("Geometry") == geometry &&
                (typeof(CueingFilter).IsAssignableFrom(f.FieldType) || typeof(Filter.TrapezoidalTrajectory).IsAssignableFrom(f.FieldType)));
        }

        static void SetSampleRate(object filter, double period_ms)
        {
            if (filter is CueingFilter cueingFilter)
                cueingFilter.SetSampleRate(period_ms);
            else
                ((Filter.TrapezoidalTrajectory)filter).SetSampleRate(period_ms);
        }

        /// <summary>
        /// The period of the geometry filters and trajectories; with reset they also start again from rest
        /// at zero.
        /// </summary>
        public void SetGeometrySampleRate(double period_ms, bool reset = true)
        {
            foreach (FieldInfo field in Filters(true))
            {
                object filter = field.GetValue(this);
                SetSampleRate(filter, period_ms);
                if (reset)
                {
                    if (filter is CueingFilter cueingFilter)
                        cueingFilter.Reset();
                    else
                        ((Filter.TrapezoidalTrajectory)filter).Reset();
                }
            }
        }

        public void SetSampleRate(double period_ms)
        {
            mPeriod = period_ms * 0.001;
            foreach (FieldInfo field in Filters(false))
                SetSampleRate(field.GetValue(this), period_ms);
        }

        /// <summary>
        /// Clears the telemetry-side filters and the cue, so the cue starts again from the next telemetry.
        /// The geometry side keeps where the platform is; only the yaw smoothing starts again, so the turntable
        /// takes no step from a stale heading.
        /// </summary>
        public void ResetFilters()
        {
            foreach (FieldInfo field in Filters(false))
                (field.GetValue(this) as CueingFilter)?.Reset();
            GeometryYawSmooth.SetInitial();
            GeometryYawRateSmooth.SetInitial();
            Info = new CueingInfo();
            VerticalRate = VerticalRatePrev = 0;
            SpeedFadeVelocity = 0;
        }

        public void SetSampleLimit(int samples)
        {
            mSampleLimit = samples;
        }

        public void AddSample()
        {
            History.Enqueue(Info.Copy());
            while (History.Count > Math.Max(0, mSampleLimit))
                History.Dequeue();
        }

        /// <summary>
        /// A per-second amount as its share of one period.
        /// </summary>
        public double SecondsToPeriod(double perSecond)
        {
            return perSecond * mPeriod;
        }

        /// <summary>
        /// The number of periods in this many seconds.
        /// </summary>
        public double PeriodToSeconds(double seconds)
        {
            return seconds / mPeriod;
        }
    }
}
