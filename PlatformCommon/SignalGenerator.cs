using System;

namespace PlatformCommon
{
    /// <summary>
    /// Periodic test and effect signals, from a frequency in Hz, a phase in degrees and a time in ms.
    /// </summary>
    public class SignalGenerator
    {
        /// <summary>
        /// The first five are the order of the wave generator's signal list.
        /// </summary>
        public enum EffectType
        {
            Sine,
            Square,
            Triangle,
            SawtoothUp,
            SawtoothDown,
            /// <summary>Rising ramp 0..1 over each period.</summary>
            Linear,
            /// <summary>Position within the period, as a sine of it (-1..1).</summary>
            Position,
            /// <summary>Sine sweeping from 1 Hz to 20 Hz every 4 s; the frequency is not used.</summary>
            Sweep,
            /// <summary>Sine taken from the real time, not from an accumulated phase.</summary>
            SineWaveReal,
        }

        public static double Generate(EffectType type, double frequency, double phase, double time)
        {
            double seconds = time * 0.001;
            if (type == EffectType.Sweep)
            {
                const double period = 4.0, start = 1.0, end = 20.0;
                double t = seconds % period;
                return Math.Sin(2.0 * Math.PI * (start * t + (end - start) * t * t / (2.0 * period)));
            }
            return Wave(type, frequency * seconds + phase / 360.0);
        }

        /// <summary>
        /// The wave's value at a position counted in cycles.
        /// </summary>
        internal static double Wave(EffectType type, double cycles)
        {
            double frac = cycles - Math.Floor(cycles);
            switch (type)
            {
                case EffectType.Square:
                    return frac < 0.5 ? 1.0 : -1.0;
                case EffectType.Triangle:
                    return frac < 0.5 ? 4.0 * frac - 1.0 : 3.0 - 4.0 * frac;
                case EffectType.SawtoothUp:
                    return 2.0 * frac - 1.0;
                case EffectType.SawtoothDown:
                    return 1.0 - 2.0 * frac;
                case EffectType.Linear:
                    return frac;
                default:
                    return Math.Sin(2.0 * Math.PI * frac);
            }
        }
    }

    /// <summary>
    /// A signal generator that keeps its phase when the frequency changes, so the output does not jump.
    /// </summary>
    public class SmoothSignalGenerator
    {
        private double mCycles;
        private double mLastTime = double.NaN;

        public double Generate(SignalGenerator.EffectType type, double frequency, double phase, double time)
        {
            if (type == SignalGenerator.EffectType.SineWaveReal || type == SignalGenerator.EffectType.Sweep)
                return SignalGenerator.Generate(type, frequency, phase, time);

            if (!double.IsNaN(mLastTime) && time > mLastTime && !double.IsInfinity(frequency) && !double.IsNaN(frequency))
                mCycles += frequency * (time - mLastTime) * 0.001;
            mLastTime = time;
            mCycles -= Math.Floor(mCycles);
            return SignalGenerator.Wave(type, mCycles + phase / 360.0);
        }
    }
}
