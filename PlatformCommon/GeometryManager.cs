using System;
using System.Linq;
using System.Windows.Media.Media3D;
using PlatformCommon.Geometry;

namespace PlatformCommon
{
    /// <summary>
    /// Kinematics of a strut seat from its GeometryConfiguration. Base coordinates: x to the right, y up,
    /// z to the rear; the platform joints sit LegHeightInches above the base joints. Pitch turns about x
    /// (nose up positive), roll about z (right side up positive), each about its centre (inches above the
    /// platform joints); heave moves along y, sway along x and surge forward (-z). Strut positions are the
    /// actuators' extensions in inches, StrutCenterInches at the neutral pose.
    /// </summary>
    public class GeometryManager
    {
        public GeometryConfiguration Configuration { get; private set; }

        /// <summary>
        /// The share (0..1) of the configured pitch, roll and heave limits that ValidateGeometry allows.
        /// </summary>
        public double PitchExtent = 1, RollExtent = 1, HeaveExtent = 1;

        public double PitchLimited, RollLimited, HeaveLimited;
        public double[] StrutPosition;

        /// <summary>
        /// Inches each strut has left before the end of its usable travel, and the least of them.
        /// </summary>
        public double[] StrutRemainder;
        public double RemainderMin;

        readonly bool mNoseOnPlatform;

        /// <summary>
        /// With newPlatformNosePosition the PlatformNosePoint is given from the platform joints; without,
        /// from the base joints at the neutral pose.
        /// </summary>
        public GeometryManager(GeometryConfiguration configuration, bool newPlatformNosePosition)
        {
            Configuration = configuration;
            mNoseOnPlatform = newPlatformNosePosition;
            StrutPosition = Enumerable.Repeat(configuration.StrutCenterInches, configuration.StrutCount).ToArray();
            StrutRemainder = new double[configuration.StrutCount];
        }

        public void SetCalibration(double calibrationInches, double centerInches)
        {
            Configuration.StrutMaxInches = calibrationInches;
            Configuration.StrutCenterInches = centerInches;
        }

        public void Close()
        {
        }

        Vector3D Transform(Vector3D p, GeometryInfo pose)
        {
            double x = p.X, y = p.Y, z = p.Z;

            double roll = TelemetryUtilities.DegToRad(pose.RollDegrees), rc = pose.RollCenterInches;
            double xr = x * Math.Cos(roll) - (y - rc) * Math.Sin(roll);
            double yr = x * Math.Sin(roll) + (y - rc) * Math.Cos(roll) + rc;

            double pitch = TelemetryUtilities.DegToRad(pose.PitchDegrees), pc = pose.PitchCenterInches;
            double yp = (yr - pc) * Math.Cos(pitch) - z * Math.Sin(pitch) + pc;
            double zp = (yr - pc) * Math.Sin(pitch) + z * Math.Cos(pitch);

            return new Vector3D(xr + pose.SwayInches, yp + Configuration.LegHeightInches + pose.HeaveInches, zp - pose.SurgeInches);
        }

        /// <summary>
        /// The strut extensions that hold this pose.
        /// </summary>
        public double[] GetStruts(GeometryInfo pose)
        {
            var neutral = new GeometryInfo();
            var struts = new double[Configuration.StrutCount];
            for (int i = 0; i < struts.Length; i++)
            {
                Vector3D b = Configuration.BaseJointPoints[i], p = Configuration.PlatformJointPoints[i];
                struts[i] = (Transform(p, pose) - b).Length - (Transform(p, neutral) - b).Length + Configuration.StrutCenterInches;
            }
            return struts;
        }

        /// <summary>
        /// The largest strut travel from centre that this pose takes.
        /// </summary>
        public double GetStrutTravel(GeometryInfo pose)
        {
            return GetStruts(pose).Max(s => Math.Abs(s - Configuration.StrutCenterInches));
        }

        void GetUsableRange(out double low, out double high)
        {
            double center = Configuration.StrutCenterInches;
            double half = Math.Min(center - (Configuration.StrutMinInches + Configuration.StrutBottomLimitInches),
                                   Configuration.StrutMaxInches - Configuration.StrutTopLimitInches - center);
            half = Math.Max(0.0, half) * Configuration.StrutUsagePercentage * 0.01;
            low = center - half;
            high = center + half;
        }

        bool IsReachable(GeometryInfo pose)
        {
            GetUsableRange(out double low, out double high);
            if (GetStruts(pose).Any(s => s < low - 1e-9 || s > high + 1e-9))
                return false;

            if (Configuration.HasNoseIntersection)
            {
                Vector3D nose = Configuration.PlatformNosePoint;
                if (!mNoseOnPlatform)
                    nose = new Vector3D(nose.X, nose.Y - Configuration.LegHeightInches, nose.Z);
                double clearance = Transform(nose, pose).Y - Configuration.BaseNosePoint.Y;
                if (clearance < Math.Max(Configuration.NoseToleranceInchesPitch, Configuration.NoseToleranceInchesHeave))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Clamps the pose's pitch, roll and heave to the limits (times their extents), then scales the three
        /// down together until every strut stays within its usable travel and the nose clears the base. The
        /// result is in PitchLimited, RollLimited and HeaveLimited.
        /// </summary>
        public void ValidateGeometry(GeometryInfo pose)
        {
            var test = new GeometryInfo(pose);
            test.PitchDegrees = Math.Max(Configuration.PitchMinDegrees * PitchExtent, Math.Min(Configuration.PitchMaxDegrees * PitchExtent, pose.PitchDegrees));
            test.RollDegrees = Math.Max(Configuration.RollMinDegrees * RollExtent, Math.Min(Configuration.RollMaxDegrees * RollExtent, pose.RollDegrees));
            test.HeaveInches = Math.Max(Configuration.HeaveMinInches * HeaveExtent, Math.Min(Configuration.HeaveMaxInches * HeaveExtent, pose.HeaveInches));

            double scale = 1.0;
            if (!IsReachable(Scaled(test, 1.0)))
            {
                double low = 0.0, high = 1.0;
                for (int i = 0; i < 20; i++)
                {
                    double mid = (low + high) * 0.5;
                    if (IsReachable(Scaled(test, mid)))
                        low = mid;
                    else
                        high = mid;
                }
                scale = low;
            }

            PitchLimited = test.PitchDegrees * scale;
            RollLimited = test.RollDegrees * scale;
            HeaveLimited = test.HeaveInches * scale;
        }

        static GeometryInfo Scaled(GeometryInfo pose, double scale)
        {
            return new GeometryInfo(pose) { PitchDegrees = pose.PitchDegrees * scale, RollDegrees = pose.RollDegrees * scale, HeaveInches = pose.HeaveInches * scale };
        }

        public void UpdateRemainders(GeometryInfo pose)
        {
            GetUsableRange(out double low, out double high);
            double[] struts = GetStruts(pose);
            for (int i = 0; i < struts.Length; i++)
                StrutRemainder[i] = Math.Min(struts[i] - low, high - struts[i]);
            RemainderMin = StrutRemainder.Length > 0 ? StrutRemainder.Min() : 0.0;
        }

        /// <summary>
        /// Strut positions for the pose, kept within the struts' usable travel.
        /// </summary>
        public void InverseKinematic(GeometryInfo pose)
        {
            GetUsableRange(out double low, out double high);
            StrutPosition = GetStruts(pose).Select(s => Math.Max(low, Math.Min(high, s))).ToArray();
        }

        /// <summary>
        /// The pitch, roll and heave that these strut positions hold, solved from the current pose (whose
        /// surge, sway, yaw and centres are kept, the struts cannot tell them).
        /// </summary>
        public GeometryInfo ForwardKinematic(GeometryInfo current, double[] strutInches)
        {
            var pose = new GeometryInfo(current);
            double[] x = { pose.PitchDegrees, pose.RollDegrees, pose.HeaveInches };
            for (int iteration = 0; iteration < 20; iteration++)
            {
                double[] error = Residual(pose, x, strutInches);
                if (error.Max(e => Math.Abs(e)) < 1e-7)
                    break;

                var jacobian = new double[3, 3];
                for (int j = 0; j < 3; j++)
                {
                    double[] moved = (double[])x.Clone();
                    moved[j] += 1e-4;
                    double[] e2 = Residual(pose, moved, strutInches);
                    for (int i = 0; i < 3; i++)
                        jacobian[i, j] = (e2[i] - error[i]) / 1e-4;
                }

                double[] step = Solve(jacobian, error);
                if (step == null)
                    break;
                for (int j = 0; j < 3; j++)
                    x[j] -= step[j];
            }

            pose.PitchDegrees = x[0];
            pose.RollDegrees = x[1];
            pose.HeaveInches = x[2];
            return pose;
        }

        double[] Residual(GeometryInfo pose, double[] x, double[] strutInches)
        {
            double[] struts = GetStruts(new GeometryInfo(pose) { PitchDegrees = x[0], RollDegrees = x[1], HeaveInches = x[2] });
            return new[] { struts[0] - strutInches[0], struts[1] - strutInches[1], struts[2] - strutInches[2] };
        }

        static double Determinant(double[,] m)
        {
            return m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1])
                 - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0])
                 + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
        }

        static double[] Solve(double[,] m, double[] b)
        {
            double det = Determinant(m);
            if (Math.Abs(det) < 1e-12)
                return null;
            var result = new double[3];
            for (int c = 0; c < 3; c++)
            {
                var mc = (double[,])m.Clone();
                for (int r = 0; r < 3; r++)
                    mc[r, c] = b[r];
                result[c] = Determinant(mc) / det;
            }
            return result;
        }
    }
}
