using System;

namespace PlatformCommon
{
    /// <summary>
    /// Unit conversions and angle helpers shared by the telemetry modules and platforms.
    /// </summary>
    public static class TelemetryUtilities
    {
        public const double Gravity = 9.80665;

        public static double MS2ToGee(double value) { return value / Gravity; }
        public static double GeeToMS2(double value) { return value * Gravity; }
        public static double DegToRad(double value) { return value * Math.PI / 180.0; }
        public static double RadToDeg(double value) { return value * 180.0 / Math.PI; }
        /// <summary>km/h to m/s.</summary>
        public static double KMHToMS(double value) { return value / 3.6; }
        public static double MToIn(double value) { return value / 0.0254; }

        /// <summary>a - b, wrapped into -PI..PI.</summary>
        public static double SubtractRadian(double a, double b)
        {
            return Math.IEEERemainder(a - b, 2.0 * Math.PI);
        }

        /// <summary>a - b, wrapped into -180..180.</summary>
        public static double SubtractDegree(double a, double b)
        {
            return Math.IEEERemainder(a - b, 360.0);
        }

        /// <summary>
        /// The body's pitch (nose up positive) and roll (left side down positive) in degrees and its mean
        /// vertical travel (m), from the four suspension travels (m, compression positive) over a nominal
        /// 2.6 m wheelbase and 1.6 m track.
        /// </summary>
        public static double[] SuspensionKinematic(TelemetryInfo info)
        {
            const double wheelbase = 2.6, track = 1.6;
            double front = (info.SuspensionFL + info.SuspensionFR) * 0.5, rear = (info.SuspensionRL + info.SuspensionRR) * 0.5;
            double left = (info.SuspensionFL + info.SuspensionRL) * 0.5, right = (info.SuspensionFR + info.SuspensionRR) * 0.5;
            return new double[]
            {
                RadToDeg(Math.Atan2(rear - front, wheelbase)),
                RadToDeg(Math.Atan2(left - right, track)),
                (front + rear) * 0.5,
            };
        }

        /// <summary>An angle wrapped into 0..360.</summary>
        public static double FloorDegree(double value)
        {
            return value - 360.0 * Math.Floor(value / 360.0);
        }
    }
}
