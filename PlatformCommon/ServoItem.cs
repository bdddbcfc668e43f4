using System;
using System.Linq;
using System.Reflection;

namespace PlatformCommon
{
    /// <summary>
    /// Servo kinds. Strut and Roll/Rotary are the names other parts use for the same kinds.
    /// </summary>
    public enum ServoType
    {
        Linear,
        Strut = Linear,
        Rotation,
        Rotary = Rotation,
        Roll = Rotation,
    }

    /// <summary>
    /// Input mode: Enabled servos follow their jog speed, Disabled ones their commanded position.
    /// </summary>
    public enum ServoMode
    {
        Disabled,
        Enabled,
    }

    /// <summary>
    /// A servo's limits and thresholds, in controller counts unless named otherwise.
    /// </summary>
    public class ServoConfiguration
    {
        public ServoType Type;
        public bool HasTorqueOutput, Reverse, HasForwardLimit, HasReverseLimit;
        public long CountsThreshCommandEnc, CountsThreshCommandRef, CountsThreshError, CountsThreshErrorSafe, CountsThreshUnsync,
            CountsThreshUnsyncPS, CountsThreshTolerance, CountsThreshTest, CountsMin, CountsMax, CountsTest, CountsTestSmall,
            CountsThreshGalilError, AccelActive, DecelActive, SpeedActive, AccelSafe, DecelSafe, SpeedSafe, CountsPerInch, CountsPerDegree;
        public double TorqueLimit, TorqueLimitSettle, TorqueThreshSafe, TorqueThreshHardStop, TorqueThreshJam, TorqueOffset,
            TorqueOffsetMin, TorqueOffsetMax, Period_ms, AmbientTemperature, ThermalResistance, RMSSamples, AmpsMax;
        public double InchesMin, InchesMax, InchesCenter, InchesSafe, InchesShip, InchesForwardLimit, InchesReverseLimit, InchesCalibrationRange;
        public int TorqueSamples, VelocitySamples, VelocityCommandSamples, VelocityEncoderSamples, VelocityReferenceSamples;

        public ServoConfiguration()
        {
        }

        public ServoConfiguration(ServoConfiguration other)
        {
            foreach (FieldInfo field in typeof(ServoConfiguration).GetFields())
            {
                field.SetValue(this, field.GetValue(other));
            }
        }
    }

    /// <summary>
    /// Gains applied to the servos of one kind: integrator limit, KP, KI, KD, velocity and acceleration feed-forward.
    /// </summary>
    public class ServoTuning
    {
        public string Key, Name;
        public double IntegratorLimit, ProportionalGain, IntegralGain, DerivativeGain;
        public long VelocityFeedForward, AccelerationFeedForward;

        public ServoTuning(string key, string name, double integratorLimit, double proportionalGain, double integralGain, double derivativeGain, long velocityFeedForward, long accelerationFeedForward)
        {
            Key = key;
            Name = name;
            IntegratorLimit = integratorLimit;
            ProportionalGain = proportionalGain;
            IntegralGain = integralGain;
            DerivativeGain = derivativeGain;
            VelocityFeedForward = velocityFeedForward;
            AccelerationFeedForward = accelerationFeedForward;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// What the platform asks of a servo.
    /// </summary>
    public class ServoInput
    {
        public bool Enable;
        public ServoMode Mode;
        public long PositionAbsolute, VelocityCommand, Jog;
        public double Time;
        public long Accel, Decel, Speed;
        public bool Safe = true;
        public double ParamRatio = 1.0, SettleRatio = 1.0;
    }

    /// <summary>
    /// What the controller reports of a servo (filled from each data record).
    /// </summary>
    public class ServoOutput
    {
        public bool Enable, Moving, LimitReverse, LimitForward, Brake;
        public double Analog, TorqueRaw, Torque, TorqueRMS, Temperature;
        public long Reference, Encoder, VelocityReference, VelocityEncoder, DistanceReference, DistanceEncoder, Velocity, Error;
        public long CommandEncError, CommandRefError;
        public int StopCode;
    }

    /// <summary>
    /// One axis of the controller: its own copy of a configuration, what is asked of it and what it reports. Counts
    /// are the servo's own (Configuration.Reverse flips them against the controller's).
    /// </summary>
    public class ServoItem
    {
        private double[] mTorqueSamples = new double[0];
        private int mTorqueCount;
        private double mTorqueSquare;
        private bool mWaitingForward, mWaitingReverse;

        public string Name;
        public int Index;
        public ServoConfiguration Configuration;
        public ServoTuning Tuning;
        public ServoInput Input = new ServoInput();
        public ServoOutput Output = new ServoOutput();
        public double CalibrationResult;

        /// <summary>
        /// An index below 0 is given by the manager when the servo is added.
        /// </summary>
        public ServoItem(string name, ServoConfiguration configuration, int index)
        {
            Name = name;
            Index = index;
            Configuration = new ServoConfiguration(configuration);
            SetParamSafe(false);
        }

        public bool IsType(ServoType type)
        {
            return Configuration.Type == type;
        }

        public bool IsEnabled()
        {
            return Input.Enable;
        }

        public void SetInputEnable(bool enable)
        {
            Input.Enable = enable;
        }

        public void SetInputMode(ServoMode mode)
        {
            Input.Mode = mode;
        }

        public double GetJog()
        {
            return Input.Jog;
        }

        public void SetRotationJogDegrees(double degreesPerSecond)
        {
            Input.Jog = (long)Math.Round(degreesPerSecond * Configuration.CountsPerDegree);
        }

        /// <summary>
        /// Commands an absolute position (clamped to CountsMin..CountsMax) at a time in seconds, which gives the
        /// commanded velocity.
        /// </summary>
        public void SetAbsolute(long counts, double time)
        {
            counts = Math.Max(Configuration.CountsMin, Math.Min(Configuration.CountsMax, counts));
            if (time > Input.Time)
            {
                Input.VelocityCommand = (long)((counts - Input.PositionAbsolute) / (time - Input.Time));
            }
            Input.PositionAbsolute = counts;
            Input.Time = time;
        }

        /// <summary>
        /// Strut length above the calibrated zero, kept within InchesMin..InchesMax.
        /// </summary>
        public void SetLinearAbsoluteInches(double inches, double time)
        {
            inches = Math.Max(Configuration.InchesMin, Math.Min(Configuration.InchesMax, inches));
            SetAbsolute((long)Math.Round(inches * Configuration.CountsPerInch), time);
        }

        public void SetRotationAbsoluteDegrees(double degrees, double time)
        {
            SetAbsolute((long)Math.Round(degrees * Configuration.CountsPerDegree), time);
        }

        /// <summary>
        /// Calibration travel target from the current zero: up, or down when down is set.
        /// </summary>
        public void SetLinearAbsoluteInchesCalibrate(bool down)
        {
            SetAbsolute((long)Math.Round((down ? -1 : 1) * Configuration.InchesCalibrationRange * Configuration.CountsPerInch), Input.Time);
        }

        /// <summary>
        /// The shipping position: InchesShip above the zero (below it when reverse is set).
        /// </summary>
        public void SetLinearAbsoluteInchesShip(bool reverse)
        {
            SetAbsolute((long)Math.Round((reverse ? -1 : 1) * Configuration.InchesShip * Configuration.CountsPerInch), Input.Time);
        }

        public void SetLinearCalibrationInches(double calibrationInches, double centerInches)
        {
            Configuration.InchesMax = calibrationInches;
            Configuration.InchesCenter = centerInches;
        }

        public double GetLinearReferenceInches()
        {
            return (double)Output.Reference / Configuration.CountsPerInch;
        }

        public double GetLinearEncoderInches()
        {
            return (double)Output.Encoder / Configuration.CountsPerInch;
        }

        public double GetRotationReferenceDegrees()
        {
            return (double)Output.Reference / Configuration.CountsPerDegree;
        }

        public double GetRotationEncoderDegrees()
        {
            return (double)Output.Encoder / Configuration.CountsPerDegree;
        }

        public long GetCommandEncoderError()
        {
            return Input.PositionAbsolute - Output.Encoder;
        }

        public long GetCommandReferenceError()
        {
            return Input.PositionAbsolute - Output.Reference;
        }

        /// <summary>
        /// Safe acceleration, deceleration and speed; keepRatio keeps the parameter ratio set before.
        /// </summary>
        public void SetParamSafe(bool keepRatio)
        {
            SetParamRatio(keepRatio ? Input.ParamRatio : 1.0, false);
        }

        /// <summary>
        /// Acceleration, deceleration and speed from the active (profile) or safe values, times a ratio.
        /// </summary>
        public void SetParamRatio(double ratio, bool active)
        {
            Input.ParamRatio = ratio;
            Input.Safe = !active;
            Input.Accel = (long)((active ? Configuration.AccelActive : Configuration.AccelSafe) * ratio);
            Input.Decel = (long)((active ? Configuration.DecelActive : Configuration.DecelSafe) * ratio);
            Input.Speed = (long)((active ? Configuration.SpeedActive : Configuration.SpeedSafe) * ratio);
        }

        /// <summary>
        /// Fraction of the settle torque limit this servo is given.
        /// </summary>
        public void SetSettleRatio(double ratio)
        {
            Input.SettleRatio = ratio;
        }

        public void SetSettleRatioInitial()
        {
            Input.SettleRatio = 1.0;
        }

        public bool IsLimited(bool reverse = false)
        {
            return reverse ? Configuration.HasReverseLimit && Output.LimitReverse : Configuration.HasForwardLimit && Output.LimitForward;
        }

        /// <summary>
        /// Pushing on a hard stop: the mean torque of the last TorqueSamples records is above TorqueThreshHardStop.
        /// </summary>
        public bool IsHardStop()
        {
            return Output.Enable && Math.Abs(GetTorqueMean() - Configuration.TorqueOffset) > Configuration.TorqueThreshHardStop;
        }

        public bool IsLimitedOrHardStop(bool reverse = false)
        {
            return IsLimited(reverse) || IsHardStop();
        }

        public bool IsJammed()
        {
            return Output.Enable && Math.Abs(GetTorqueMean() - Configuration.TorqueOffset) > Configuration.TorqueThreshJam;
        }

        /// <summary>
        /// Following error past its threshold, the safe one while safe parameters are in use.
        /// </summary>
        public bool IsErrored()
        {
            return Output.Enable && Math.Abs(Output.Error) > (Input.Safe ? Configuration.CountsThreshErrorSafe : Configuration.CountsThreshError);
        }

        /// <summary>
        /// The reported position has fallen behind the commanded one by more than CountsThreshUnsync.
        /// </summary>
        public bool IsUnsynced()
        {
            return Output.Enable && Input.Mode == ServoMode.Disabled && Math.Abs(GetCommandReferenceError()) > Configuration.CountsThreshUnsync;
        }

        public bool IsWaitingForward()
        {
            return mWaitingForward;
        }

        public bool IsWaitingReverse()
        {
            return mWaitingReverse;
        }

        public void SetLinearWaitingLimit(bool reverse, bool waiting)
        {
            if (reverse)
            {
                mWaitingReverse = waiting;
            }
            else
            {
                mWaitingForward = waiting;
            }
        }

        /// <summary>
        /// Travel from the top (the zero of the down pass) to where the strut stopped, in inches.
        /// </summary>
        public void SetLinearCalibrationResult()
        {
            CalibrationResult = Math.Abs((double)Output.Encoder) / Configuration.CountsPerInch;
        }

        public bool IsTorqueCalibrationValid(double offset)
        {
            return offset >= Configuration.TorqueOffsetMin && offset <= Configuration.TorqueOffsetMax;
        }

        public void SetTorqueOffset(double offset)
        {
            Configuration.TorqueOffset = offset;
        }

        public double GetTorqueOffset()
        {
            return Configuration.TorqueOffset;
        }

        /// <summary>
        /// Takes the present mean torque as the offset that zeroes the torque reading.
        /// </summary>
        public void SetTorqueOffsetCurrent()
        {
            Configuration.TorqueOffset = GetTorqueMean();
        }

        /// <summary>
        /// Keeps the last TorqueSamples raw torque readings; called on each new record.
        /// </summary>
        public void UpdateSamples()
        {
            int size = Math.Max(1, Configuration.TorqueSamples);
            if (mTorqueSamples.Length != size)
            {
                mTorqueSamples = new double[size];
                mTorqueCount = 0;
            }
            mTorqueSamples[mTorqueCount++ % size] = Output.TorqueRaw;
        }

        /// <summary>
        /// Running RMS of the torque over about RMSSamples polls, and the winding temperature it gives:
        /// ambient plus RMS squared times the thermal resistance.
        /// </summary>
        public void UpdateRMS()
        {
            double samples = Math.Max(1.0, Configuration.RMSSamples);
            mTorqueSquare += (Output.Torque * Output.Torque - mTorqueSquare) / samples;
            Output.TorqueRMS = Math.Sqrt(mTorqueSquare);
            Output.Temperature = Configuration.AmbientTemperature + mTorqueSquare * Configuration.ThermalResistance;
        }

        private double GetTorqueMean()
        {
            int count = Math.Min(mTorqueCount, mTorqueSamples.Length);
            return count == 0 ? Output.TorqueRaw : mTorqueSamples.Take(count).Average();
        }
    }
}
