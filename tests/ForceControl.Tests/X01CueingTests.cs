using System;
using System.Linq;
using System.Windows.Media.Media3D;

using PlatformCommon;
using PlatformCommon.Geometry;
using Xunit;

namespace ForceControl.Tests
{
    public class X01CueingTests
    {
        // The 401CR seat as PlatformX01.SetupGeometry lays it out, on 16.5 in struts.
        static GeometryConfiguration Seat()
        {
            return new GeometryConfiguration
            {
                StrutCount = 3, StrutMinInches = 0, StrutMaxInches = 16.5, StrutCenterInches = 8.25,
                StrutBottomLimitInches = 1, StrutTopLimitInches = 1, StrutUsagePercentage = 100, LegHeightInches = 38.5,
                PitchMinDegrees = -18, PitchMaxDegrees = 18, RollMinDegrees = -18, RollMaxDegrees = 18, HeaveMinInches = -7, HeaveMaxInches = 7,
                BaseJointPoints = new[] { new Vector3D(-24, 0, 0), new Vector3D(0, 0, 24), new Vector3D(24, 0, 0) },
                PlatformJointPoints = new[] { new Vector3D(-21, 0, 0), new Vector3D(0, 0, 21), new Vector3D(21, 0, 0) },
                HasNoseIntersection = true, BaseNosePoint = new Vector3D(0, 5.5, -36), PlatformNosePoint = new Vector3D(0, -26.5, -52),
                NoseToleranceInchesPitch = 1, NoseToleranceInchesHeave = 1,
            };
        }

        [Fact]
        public void APoseGoesToStrutLengthsAndBack()
        {
            var geometry = new GeometryManager(Seat(), true);
            geometry.InverseKinematic(new GeometryInfo());
            Assert.All(geometry.StrutPosition, s => Assert.Equal(8.25, s, 6));

            var pose = new GeometryInfo { PitchDegrees = 6, RollDegrees = -4, HeaveInches = 1.5, PitchCenterInches = 10, RollCenterInches = 5 };
            geometry.InverseKinematic(pose);
            // Nose up lowers the rear strut; right side down shortens the right strut more than the left.
            Assert.True(geometry.StrutPosition[1] < 8.25 + 1.5);
            Assert.True(geometry.StrutPosition[2] < geometry.StrutPosition[0]);

            var back = new GeometryManager(Seat(), true).ForwardKinematic(new GeometryInfo { PitchCenterInches = 10, RollCenterInches = 5 }, geometry.StrutPosition);
            Assert.Equal(6, back.PitchDegrees, 5);
            Assert.Equal(-4, back.RollDegrees, 5);
            Assert.Equal(1.5, back.HeaveInches, 5);
        }

        [Fact]
        public void ValidationKeepsStrutsInTravelAndTheNoseClear()
        {
            var geometry = new GeometryManager(Seat(), true);

            geometry.ValidateGeometry(new GeometryInfo { PitchDegrees = 3, RollDegrees = 2, HeaveInches = 1 });
            Assert.Equal(3, geometry.PitchLimited);
            Assert.Equal(2, geometry.RollLimited);

            // Beyond the angle limit it is clamped; beyond strut travel all three scale down together.
            geometry.ValidateGeometry(new GeometryInfo { RollDegrees = 30, HeaveInches = 7 });
            Assert.InRange(geometry.RollLimited, 1, 17);
            Assert.Equal(geometry.RollLimited / 18, geometry.HeaveLimited / 7, 6);
            geometry.InverseKinematic(new GeometryInfo { RollDegrees = geometry.RollLimited, HeaveInches = geometry.HeaveLimited });
            Assert.All(geometry.StrutPosition, s => Assert.InRange(s, 1 - 1e-6, 15.5 + 1e-6));

            // Nose down with heave down would put the seat's nose into the base.
            geometry.ValidateGeometry(new GeometryInfo { PitchDegrees = -18, HeaveInches = -7 });
            Assert.True(geometry.PitchLimited > -18);

            // The ramps shrink the envelope.
            geometry.PitchExtent = 0.5;
            geometry.ValidateGeometry(new GeometryInfo { PitchDegrees = 12 });
            Assert.Equal(9, geometry.PitchLimited, 6);
        }

        [Fact]
        public void FiltersWashOutSmoothAndLimitRates()
        {
            var washout = new WashoutFilter(0.5);
            washout.SetSampleRate(10);
            Assert.Equal(0, washout.Add(0));
            double onset = washout.Add(1);
            for (int i = 0; i < 500; i++)
                washout.Add(1);
            Assert.True(onset > 0.9 && washout.Add(1) < 0.01);
            Assert.Equal(3, new WashoutFilter(0).Add(3));

            var smooth = new SmoothFilter(0.1);
            smooth.SetSampleRate(10);
            Assert.Equal(170, smooth.AddDegree(170));
            Assert.InRange(smooth.AddDegree(-170), 170, 180);

            var limiter = new RateLimiter();
            limiter.SetSampleRate(100);
            limiter.Configure(10.0, 20.0);
            Assert.Equal(1, limiter.Add(5), 9);
            Assert.Equal(-1, limiter.Add(-5), 9);

            Assert.Equal(1.5, Filter.NonLinearScale(2.0, 1.0, 50L), 9);
            Assert.Equal(0.0, Filter.NonLinearFilter(0.3, -40, -40), 9);
            Assert.Equal(1.0, Filter.NonLinearFilter(1.0, -40, -40), 9);
            Assert.Equal(10.0, Filter.DegreeInversion(170.0), 9);
        }
    }
}
