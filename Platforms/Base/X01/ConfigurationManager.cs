using System;
using System.Collections.Generic;
using System.Linq;

using PlatformCommon;
using PlatformCommon.Geometry;

namespace Platforms.Base.X01
{
    public delegate void ConfigurationEventHandler();

    /// <summary>
    /// An input that changes only once it has read the same for the given number of samples.
    /// </summary>
    public class Debouncer
    {
        private readonly int mSamples;
        private int mCount;
        private bool mLast;

        public bool State { get; private set; }

        public Debouncer(int samples)
        {
            mSamples = samples;
        }

        public bool Process(bool input)
        {
            mCount = input == mLast ? mCount + 1 : 1;
            mLast = input;
            if (mCount >= mSamples)
                State = input;
            return State;
        }
    }

    /// <summary>
    /// What the platform variant is built of and runs at: network rate, strut calibration, hardware options, the
    /// servo and geometry bases and the cueing limiters. Changed is raised when the rate or the calibration changes.
    /// </summary>
    public class ConfigurationManager
    {
        private readonly List<NetworkRateItem> mNetworkRates = new List<NetworkRateItem>();

        public event ConfigurationEventHandler Changed;

        // Network rate
        public string RateKey { get; private set; } = "";
        public double Period_ms { get; private set; } = 7.0;
        public double DataRecord_ms { get { return Period_ms; } }
        public bool AutoResync { get; private set; }
        public int AutoResyncMissedCount { get; private set; }

        // Strut calibration
        public double StrutCalibrationInchesDefault { get; private set; } = 16.5;
        public double StrutCalibrationInchesMin = 10.0;
        public double StrutCalibrationInchesMax = 17.0;
        public double StrutCalibrationInches { get; private set; } = 16.5;
        public double StrutCenterInches { get { return StrutCalibrationInches / 2.0; } }
        public bool StrutCalibrationForced;

        // Hardware
        public bool HasRotation;
        public bool HasTether;
        public bool HasExtendedIOCenter;
        public bool HasLimits = true;
        public bool HasInvertedLimits;
        public bool HasFixedCalibration;
        public bool HasInvertedEstop { get; private set; }
        public bool HasDoorBelt = true;
        public bool HasPretension;
        public bool ReverseServoOrder;
        public ProfileGeometry HasGeometry;
        public Debouncer DoorBitDebouncer = new Debouncer(5);
        public bool UseWatchdog = true;
        public bool UseInstance = true;
        public bool UseCueingThread;
        public bool UseSlipAngleYaw;
        public int ServoStartupDelay = 1000;

        /// <summary>
        /// The strut calibration follows the settings (forced value or controller) unless the variant fixes it.
        /// </summary>
        public bool HasCalibrationUpdate { get { return !HasFixedCalibration; } }

        // History and performance samples
        public int CueingHistorySample_ct = 1000;
        public int ServoHistorySample_ct = 1000;
        public int PerfSamples = 100;

        // Bases the servos and the geometry are made from
        public ServoConfiguration ServoBase = new ServoConfiguration();
        public ServoConfiguration ServoLinearBase;
        public ServoConfiguration ServoRotationBase;
        public GeometryConfiguration GeometryBase = new GeometryConfiguration();

        // Limiters of the cueing output (inches, degrees, per second)
        public double LinearLimiterVelocityOffset = 0.0;
        public double LinearLimiterVelocityLinear = 50.0;
        public double LinearLimiterVelocityLinearOffset = 0.0;
        public double LinearLimiterVelocity = 10.0;
        public double LinearLimiterVelocityReturn = 5.0;
        public double LinearLimiterAccel = 40.0;
        public double PitchLimiterVelocity = 20.0;
        public double PitchLimiterAccel = 40.0;
        public double RollLimiterVelocity = 20.0;
        public double RollLimiterAccel = 40.0;
        public double HeaveLimiterVelocity = 5.0;
        public double HeaveLimiterAccel = 10.0;

        public void AddNetworkRate(NetworkRateItem item)
        {
            mNetworkRates.Add(item);
        }

        public IEnumerable<NetworkRateItem> NetworkRates { get { return mNetworkRates; } }

        public NetworkRateItem GetNetworkRate(string key)
        {
            return mNetworkRates.FirstOrDefault(r => r.Key == key);
        }

        public void SetRateFromKey(string key)
        {
            NetworkRateItem rate = GetNetworkRate(key);
            if (rate == null || (rate.Key == RateKey && rate.Period_ms == Period_ms))
                return;
            RateKey = rate.Key;
            Period_ms = rate.Period_ms;
            Changed?.Invoke();
        }

        public void SetInvertedEstop(bool inverted)
        {
            HasInvertedEstop = inverted;
        }

        public void SetAutoResync(bool enabled, int missedCount)
        {
            AutoResync = enabled;
            AutoResyncMissedCount = missedCount;
        }

        /// <summary>
        /// A per-second amount as the amount of one period.
        /// </summary>
        public double SecondsToPeriod(double perSecond)
        {
            return perSecond * Period_ms / 1000.0;
        }

        public bool IsCalibrationValid(double inches)
        {
            return inches >= StrutCalibrationInchesMin && inches <= StrutCalibrationInchesMax;
        }

        public void SetCalibration(double inches)
        {
            StrutCalibrationInches = inches;
            Changed?.Invoke();
        }

        public void SetDefaultCalibration()
        {
            SetCalibration(StrutCalibrationInchesDefault);
        }

        /// <summary>
        /// A variant's own default strut length, taken as the calibration while it is set up.
        /// </summary>
        public void SetDefaultCalibration(double inches)
        {
            StrutCalibrationInchesDefault = inches;
            StrutCalibrationInches = inches;
        }
    }
}
