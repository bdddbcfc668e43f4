using System;

namespace PlatformCommon
{
    /// <summary>
    /// Scaling curves and filters used on telemetry and cueing signals.
    /// </summary>
    public class Filter
    {
        /// <summary>
        /// Maps value (0..range) onto an exponential curve over the same range; a negative curve bends it up
        /// early, a positive one late. The deadband is taken off the input and the offset added to the output.
        /// </summary>
        public static double NonLinearScale(double value, double range, double curve, double deadband, double offset)
        {
            if (range == 0)
                return offset;
            double t = Math.Max(0.0, Math.Abs(value) - deadband) / range;
            double k = curve / 10.0;
            double scaled = k == 0 ? t : (Math.Exp(k * t) - 1.0) / (Math.Exp(k) - 1.0);
            return Math.Sign(value) * scaled * range + offset;
        }
    
        /// <summary>
        /// Below the cutoff the value passes unchanged; beyond it only `linear` percent of the excess passes
        /// (100 keeps it linear, 0 holds it at the cutoff). A cutoff of zero or less leaves the value linear.
        /// </summary>
        public static double NonLinearScale(double value, double cutoff, long linear)
        {
            if (cutoff <= 0 || Math.Abs(value) <= cutoff)
                return value;
            return Math.Sign(value) * (cutoff + (Math.Abs(value) - cutoff) * linear * 0.01);
        }

        /// <summary>
        /// Shapes a 0..1 value: a negative offset (percent) holds the output at 0 until the value passes it,
        /// then the rest is bent by the curve `linear` (negative rises early, positive late, 0 straight). The
        /// deadband (percent) is held at 0 as well. The output stays within 0..1.
        /// </summary>
        public static double NonLinearFilter(double value, long linear, long offset, long deadband = 0)
        {
            double start = -offset * 0.01 + deadband * 0.01;
            double t = start >= 1.0 ? 0.0 : Math.Max(0.0, Math.Min(1.0, (value - start) / (1.0 - start)));
            return NonLinearScale(t, 1.0, linear, 0.0, 0.0);
        }

        /// <summary>
        /// An angle in degrees folded into -90..90, so that a car on its roof (near 180) reads as a small
        /// angle again and not as a full turn.
        /// </summary>
        public static double DegreeInversion(double degrees)
        {
            double a = Math.IEEERemainder(degrees, 360.0);
            if (a > 90.0)
                return 180.0 - a;
            if (a < -90.0)
                return -180.0 - a;
            return a;
        }

        /// <summary>
        /// Moves its output toward a target with a velocity limit and acceleration and deceleration limits,
        /// one step each sample.
        /// </summary>
        public class TrapezoidalTrajectory
        {
            private double mPeriod = 0.001;
            private double mVelocityMax = double.MaxValue, mAcceleration = double.MaxValue, mDeceleration = double.MaxValue;
            private double mPosition, mVelocity;

            /// <summary>
            /// The sample period in ms.
            /// </summary>
            public void SetSampleRate(double periodMs)
            {
                mPeriod = periodMs * 0.001;
            }

            /// <summary>
            /// Limits in units per second and units per second squared; the axis flags say which axes it serves.
            /// </summary>
            public void Configure(double velocity, double acceleration, double deceleration, bool pitch, bool roll, bool heave)
            {
                mVelocityMax = Math.Abs(velocity);
                mAcceleration = Math.Abs(acceleration);
                mDeceleration = Math.Abs(deceleration);
            }

            /// <summary>
            /// The sample period in ms and the limits in one call.
            /// </summary>
            public void Configure(double periodMs, double velocity, double acceleration, double deceleration, bool pitch, bool roll, bool heave)
            {
                SetSampleRate(periodMs);
                Configure(velocity, acceleration, deceleration, pitch, roll, heave);
            }

            /// <summary>
            /// The present velocity in units per second.
            /// </summary>
            public double GetVelocity()
            {
                return mVelocity;
            }

            public void Reset()
            {
                mPosition = 0;
                mVelocity = 0;
            }

            /// <summary>
            /// Puts the output at this position, at rest.
            /// </summary>
            public void SetPosition(double position)
            {
                mPosition = position;
                mVelocity = 0;
            }

            public double Update(double target)
            {
                double error = target - mPosition;
                double wanted = Math.Sign(error) * Math.Min(mVelocityMax, Math.Sqrt(2.0 * mDeceleration * Math.Abs(error)));
                bool speedingUp = Math.Abs(wanted) > Math.Abs(mVelocity) && Math.Sign(wanted) * Math.Sign(mVelocity) >= 0;
                double step = (speedingUp ? mAcceleration : mDeceleration) * mPeriod;
                mVelocity += Math.Max(-step, Math.Min(step, wanted - mVelocity));
                double move = mVelocity * mPeriod;
                if (Math.Abs(move) >= Math.Abs(error) && Math.Sign(move) == Math.Sign(error))
                {
                    mPosition = target;
                    mVelocity = 0;
                }
                else
                {
                    mPosition += move;
                }
                return mPosition;
            }
        }

        /// <summary>
        /// Weighted average of the last samples: each older sample counts weight times the one after it.
        /// </summary>
        public class WeightedAverage
        {
            private readonly double[] mSamples;
            private double mWeight;
            private int mCount, mNext;

            public WeightedAverage(int size, double weight)
            {
                mSamples = new double[Math.Max(1, size)];
                mWeight = weight;
            }

            public void SetWeight(double weight)
            {
                mWeight = weight;
            }

            /// <summary>
            /// Forgets the samples: the next one added fills the whole window.
            /// </summary>
            public void SetInitial()
            {
                mCount = 0;
            }

            public double Add(double value)
            {
                if (mCount == 0)
                {
                    for (int i = 0; i < mSamples.Length; i++)
                        mSamples[i] = value;
                    mCount = mSamples.Length;
                }
                mSamples[mNext] = value;
                double sum = 0, total = 0, w = 1;
                for (int i = 0; i < mSamples.Length; i++, w *= mWeight)
                {
                    sum += w * mSamples[(mNext - i + mSamples.Length) % mSamples.Length];
                    total += w;
                }
                mNext = (mNext + 1) % mSamples.Length;
                return total == 0 ? value : sum / total;
            }
        }

        /// <summary>
        /// The largest of the last samples.
        /// </summary>
        public class MaxNative
        {
            private readonly double[] mSamples;
            private int mNext;

            public MaxNative(double size)
            {
                mSamples = new double[Math.Max(1, (int)size)];
            }

            public double Add(double value)
            {
                mSamples[mNext] = value;
                mNext = (mNext + 1) % mSamples.Length;
                double max = double.MinValue;
                foreach (double sample in mSamples)
                    max = Math.Max(max, sample);
                return max;
            }
        }
    }
}
