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
            // Strut center 8.25 is half of the 16.5 in stroke, and the 1 in bottom and top limits
            // leave 1 to 15.5 in of usable travel. Base joints sit 24 in from center and platform
            // joints 21 in. The nose points give ValidateGeometry a clearance to check.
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
            // A default GeometryInfo is the zero pose, which must put every strut at
            // StrutCenterInches, 8.25, to six decimals.
            geometry.InverseKinematic(new GeometryInfo());
            Assert.All(geometry.StrutPosition, s => Assert.Equal(8.25, s, 6));

            var pose = new GeometryInfo { PitchDegrees = 6, RollDegrees = -4, HeaveInches = 1.5, PitchCenterInches = 10, RollCenterInches = 5 };
            geometry.InverseKinematic(pose);
            // Nose up lowers the rear strut; right side down shortens the right strut more than the left.
            Assert.True(geometry.StrutPosition[1] < 8.25 + 1.5);
            Assert.True(geometry.StrutPosition[2] < geometry.StrutPosition[0]);

            // A fresh manager solves the pose from the strut lengths using the same pitch and roll
            // centers. The round trip must give back 6, -4 and 1.5 to five decimals, so both
            // directions have to agree on centers and joint layout.
            var back = new GeometryManager(Seat(), true).ForwardKinematic(new GeometryInfo { PitchCenterInches = 10, RollCenterInches = 5 }, geometry.StrutPosition);
            Assert.Equal(6, back.PitchDegrees, 5);
            Assert.Equal(-4, back.RollDegrees, 5);
            Assert.Equal(1.5, back.HeaveInches, 5);
        }

        [Fact]
        public void ValidationKeepsStrutsInTravelAndTheNoseClear()
        {
            var geometry = new GeometryManager(Seat(), true);

            // A small pose inside the envelope passes through unchanged.
            geometry.ValidateGeometry(new GeometryInfo { PitchDegrees = 3, RollDegrees = 2, HeaveInches = 1 });
            Assert.Equal(3, geometry.PitchLimited);
            Assert.Equal(2, geometry.RollLimited);

            // Beyond the angle limit it is clamped; beyond strut travel all three scale down together.
            geometry.ValidateGeometry(new GeometryInfo { RollDegrees = 30, HeaveInches = 7 });
            // Roll 30 is first clamped to the 18 limit and then scaled further by the strut-travel
            // check, so it lands strictly inside 1 to 17.
            Assert.InRange(geometry.RollLimited, 1, 17);
            // Both axes shrink by one factor measured against their limits. For example, a factor
            // of 0.5 gives roll 9 of 18 and heave 3.5 of 7.
            Assert.Equal(geometry.RollLimited / 18, geometry.HeaveLimited / 7, 6);
            geometry.InverseKinematic(new GeometryInfo { RollDegrees = geometry.RollLimited, HeaveInches = geometry.HeaveLimited });
            // The limited pose, fed back through inverse kinematics, must keep every strut inside
            // the 1 to 15.5 in travel, with 1e-6 of slack for rounding.
            Assert.All(geometry.StrutPosition, s => Assert.InRange(s, 1 - 1e-6, 15.5 + 1e-6));

            // Nose down with heave down would put the seat's nose into the base.
            geometry.ValidateGeometry(new GeometryInfo { PitchDegrees = -18, HeaveInches = -7 });
            // Only pitch is checked here; it has to be pulled up from -18 so the nose point stays
            // clear of the base.
            Assert.True(geometry.PitchLimited > -18);

            // The ramps shrink the envelope.
            geometry.PitchExtent = 0.5;
            geometry.ValidateGeometry(new GeometryInfo { PitchDegrees = 12 });
            // The request of 12 comes out as 9, which is half the 18 degree limit and not half of
            // 12.
            Assert.Equal(9, geometry.PitchLimited, 6);
        }

        [Fact]
        public void FiltersWashOutSmoothAndLimitRates()
        {
            // At 10 Hz, a steady zero gives zero. A step to 1 passes almost whole at onset (above
            // 0.9), and after 500 more samples (50 s) it has decayed below 0.01.
            var washout = new WashoutFilter(0.5);
            washout.SetSampleRate(10);
            Assert.Equal(0, washout.Add(0));
            double onset = washout.Add(1);
            for (int i = 0; i < 500; i++)
                washout.Add(1);
            Assert.True(onset > 0.9 && washout.Add(1) < 0.01);
            // With a zero argument the input passes through unchanged: 3 in, 3 out.
            Assert.Equal(3, new WashoutFilter(0).Add(3));

            var smooth = new SmoothFilter(0.1);
            smooth.SetSampleRate(10);
            Assert.Equal(170, smooth.AddDegree(170));
            // The first sample, 170, is returned as is. -170 is only 20 degrees away across the
            // 180 wrap, so the output moves from 170 toward 180 rather than swinging back through
            // zero.
            Assert.InRange(smooth.AddDegree(-170), 170, 180);

            var limiter = new RateLimiter();
            limiter.SetSampleRate(100);
            limiter.Configure(10.0, 20.0);
            // With this configuration at 100 Hz, a request of 5 from rest comes out as 1. The
            // following request of -5 reaches only -1, so the limit holds in both directions.
            Assert.Equal(1, limiter.Add(5), 9);
            Assert.Equal(-1, limiter.Add(-5), 9);

            Assert.Equal(1.5, Filter.NonLinearScale(2.0, 1.0, 50L), 9);
            // With both settings at -40, 0.3 is cut to 0 while the full value 1.0 is kept.
            Assert.Equal(0.0, Filter.NonLinearFilter(0.3, -40, -40), 9);
            Assert.Equal(1.0, Filter.NonLinearFilter(1.0, -40, -40), 9);
            // Here the result is 180 minus 170.
            Assert.Equal(10.0, Filter.DegreeInversion(170.0), 9);
        }

        [Fact]
        public void VariantsCarryTheirKeyDescriptionAndConfiguration()
        {
            // A fresh temp folder per run keeps settings saved by other tests or earlier runs from
            // being read back.
            SettingsManager.Root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "fc-tests-" + Guid.NewGuid());
            // Each variant is created and set up, then checked for its key, its variant
            // description and rotation support before its own checks run.
            T Setup<T>(string key, string variant) where T : Platforms.Base.X01.PlatformX01, new()
            {
                var platform = new T();
                platform.SetupObjects();
                Assert.Equal(key, platform.Key);
                Assert.Equal(variant, platform.Description.Variant);
                Assert.True(platform.Configuration.HasRotation);
                return platform;
            }

            var il = Setup<Platforms.Variant.Standard401IL.Platform>("401IL", "Standard 401IL");
            Assert.True(il.Configuration.HasTether && il.Configuration.HasExtendedIOCenter && il.Configuration.HasInvertedLimits);
            var standard = Setup<Platforms.Variant.Standard401.Platform>("401", "Standard 401");
            Assert.True(standard.Configuration.HasTether && !standard.Configuration.HasInvertedLimits);
            Assert.False(Setup<Platforms.Variant.Standard401CR.Platform>("401CR", "401CR (Series 5)").Configuration.HasTether);

            var noLimits = Setup<Platforms.Variant.Standard401CRNL.Platform>("401CRNL", "Standard 401CRNL");
            var flight = Setup<Platforms.Variant.Flight401CRNL.Platform>("F401CRNL", "Flight 401CRNL");
            foreach (var platform in new Platforms.Base.X01.PlatformX01[] { noLimits, flight })
            {
                Assert.True(!platform.Configuration.HasLimits && platform.Configuration.HasFixedCalibration);
                Assert.Equal(16.5, platform.Configuration.StrutCalibrationInches);
                Assert.False(platform.Servo.Items[0].Configuration.HasForwardLimit);
            }

            var convertible = Setup<Platforms.Variant.Convertible401CR.Platform>("C401CR", "Convertible 401CR");
            // Both variants use a nose point Y of -33.5, against -26.5 in the Seat geometry above.
            foreach (var platform in new Platforms.Base.X01.PlatformX01[] { convertible, flight })
                Assert.Equal(-33.5, platform.Geometry.Configuration.PlatformNosePoint.Y);

            var kinco = Setup<Platforms.Variant.Kinco401CR.Platform>("K401CR", "Kinco 401CR");
            Assert.Equal(4000, kinco.Configuration.ServoStartupDelay);
            Assert.Equal(33300, kinco.Servo.Items[0].Configuration.CountsPerInch);
            // 8325 counts at 33300 counts per inch is a quarter inch.
            Assert.Equal(8325, kinco.Servo.Items[0].Configuration.CountsThreshCommandEnc);
            Assert.Equal(0.5, kinco.Servo.LinearTuning.ProportionalGain);
        }
    }
}

namespace ForceControl.Tests
{
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using gclib;
    using PlatformCommon.Interface;
    using Platforms.Base.X01;

    /// <summary>
    /// The 401CR seat as the program runs it: polled in its own thread, connected to the controller stand-in at
    /// 127.0.0.1, following the picked module. Its safe moves are sped up so the tests do not wait on them.
    /// </summary>
    public class X01Seat : IDisposable
    {
        /// <summary>
        /// The fixture, its poll thread and every test in X01JobTests share this one platform
        /// instance.
        /// </summary>
        public readonly Platforms.Variant.Standard401CR.Platform Platform = new Platforms.Variant.Standard401CR.Platform();
        /// <summary>
        /// The seat sends geometry records to this port, and the UDP test listens on it.
        /// </summary>
        public const int GeometryPort = 30123;
        /// <summary>
        /// Marked volatile so the poll thread sees the stop request set by Dispose.
        /// </summary>
        volatile bool mStop;
        readonly Thread mPoll;

        public X01Seat()
        {
            SettingsManager.Root = Path.Combine(Path.GetTempPath(), "fc-tests-" + Guid.NewGuid());
            ModuleManager.Start(IntPtr.Zero, typeof(ForceControl).Assembly);
            Platform.Name = "Seat";
            // Exceptions from Poll are swallowed so a failing poll does not end the loop.
            // IsBackground stops the thread from keeping the test process alive.
            mPoll = new Thread(() => { while (!mStop) { try { Platform.Poll(); } catch (Exception) { } Thread.Sleep(1); } }) { IsBackground = true };
            mPoll.Start();
            Assert.True(X01JobTests.WaitFor(() => Platform.InitClose.IsInitComplete, 30000));

            // These changes come after init completes. They shorten the servo startup delay and
            // multiply the servos' SpeedSafe, AccelSafe and DecelSafe by ten so park and center
            // moves finish quickly.
            Platform.Configuration.ServoStartupDelay = 100;
            foreach (ServoItem servo in Platform.Servo.Items)
            {
                servo.Configuration.SpeedSafe *= 10;
                servo.Configuration.AccelSafe *= 10;
                servo.Configuration.DecelSafe *= 10;
            }
            Platform.Settings.SetValue(SettingsX01.GeometryOutputMode, 0);
            Platform.Settings.SetValue(SettingsX01.GeometryOutputPort, GeometryPort, true);
            Platform.Settings.SetValue(SettingsX01.ControllerAddress, "127.0.0.1");
            Platform.Action.Run("connect");
            Assert.True(X01JobTests.WaitFor(() => Platform.IsConnected, 30000));
        }

        public void Dispose()
        {
            // Dispose waits for the disconnect while the poll thread is still running. Only then
            // does it stop and join the thread and stop the module manager.
            Platform.Action.Run("disconnect");
            X01JobTests.WaitFor(() => !Platform.IsConnected, 10000);
            mStop = true;
            mPoll.Join();
            ModuleManager.Stop();
        }
    }

    /// <summary>
    /// Telemetry the tests set by hand.
    /// </summary>
    public class HandModule : IModule
    {
        public string Key { get { return "HAND"; } }
        public string Name { get { return "Hand"; } }
        public string Description { get { return ""; } }
        public string[] ProcessName { get { return null; } }
        public string[] WindowClass { get { return null; } }
        public string[] WindowTitle { get { return null; } }
        /// <summary>
        /// Starts on track. NewInfo returns this same object, so a test's writes to Info fields are
        /// what the seat reads.
        /// </summary>
        public TelemetryInfo Info { get; } = new TelemetryInfo("HAND") { IsOnTrack = 1 };
        public TelemetryInfo NewInfo { get { return Info; } }
        public bool IsInitialized { get { return true; } }
        public void Init(IntPtr hWnd) { }
        public void Close() { }
        public void Poll() { }
        public object GetObject(string name) { return null; }
    }

    /// <summary>
    /// IClassFixture gives every test in this class one X01Seat, so state carries from test to
    /// test. That is why the constructor resets it.
    /// </summary>
    public class X01JobTests : IClassFixture<X01Seat>
    {
        readonly PlatformX01 seat;

        /// <summary>
        /// Checks the condition every 5 ms and returns false rather than throwing once the timeout,
        /// 15 s by default, has passed.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int timeout_ms = 15000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeout_ms)
                    return false;
                Thread.Sleep(5);
            }
            return true;
        }

        // Each job starts from a disabled seat without faults, on the attract loop.
        public X01JobTests(X01Seat fixture)
        {
            seat = fixture.Platform;
            ModuleManager.Select("ATTRACT");
            Run("clearfault");
            Run("motionoffdisable");
            // Standby alone is not enough; the main sequence must be complete and the seat
            // unlocked before the next job starts.
            Assert.True(WaitFor(() => seat.State.IsState(StateType.Standby) && seat.State.MainSequence.IsComplete && !seat.State.Locked));
        }

        void Run(string action)
        {
            Assert.True(seat.Action.Run(action));
        }

        double Strut(int index)
        {
            return seat.Servo.GetTypeByIndex(index, ServoType.Linear).GetLinearEncoderInches();
        }

        double Turntable()
        {
            return seat.Servo.GetTypeByIndex(0, ServoType.Rotation).GetRotationEncoderDegrees();
        }

        bool IsActive()
        {
            // Active requires both the state machine and the cueing loop to be running.
            return seat.State.IsState(StateType.Active) && seat.Cueing.IsRunning;
        }

        bool Logged(string text)
        {
            // Matches any entry in the log, including entries left by earlier tests on the shared
            // seat.
            return seat.Log.Items.Any(i => i.Text.Contains(text));
        }

        [Fact]
        public void MotionOnMovesStrutsAndTurntableWithTheTelemetryWithinTheirTravelAndMotionOffParks()
        {
            Run("motionon");
            Assert.True(WaitFor(IsActive));
            double turntable = Turntable();
            // Waits until attract telemetry has moved the struts apart by more than 0.2 in and
            // turned the turntable more than 2 degrees.
            Assert.True(WaitFor(() => Math.Abs(Strut(0) - Strut(2)) > 0.2 && Math.Abs(Strut(1) - Strut(0)) > 0.2 && Math.Abs(Turntable() - turntable) > 2));
            // Samples for about one second (50 × 20 ms) that no strut leaves the 1 to 15.5 in
            // travel.
            for (int i = 0; i < 50; i++, Thread.Sleep(20))
                Assert.All(new[] { 0, 1, 2 }, s => Assert.InRange(Strut(s), 1.0, 15.5));

            Run("motionoff");
            Assert.True(WaitFor(() => seat.State.IsState(StateType.Standby)));
            Assert.False(seat.Cueing.IsRunning);
            // Parked struts rest between 0.3 and 0.4 in.
            Assert.All(new[] { 0, 1, 2 }, s => Assert.InRange(Strut(s), 0.3, 0.4));
        }

        [Fact]
        public void MotionButtonAndToggleStartAndStopMotion()
        {
            SimulatedController controller = SimulatedController.At("127.0.0.1");
            // Input 5 held false and then set true 100 ms later starts motion without any action
            // call.
            controller.SetInput(5, false);
            Thread.Sleep(100);
            controller.SetInput(5, true);
            Assert.True(WaitFor(IsActive));

            Run("motiontoggle");
            Assert.True(WaitFor(() => seat.State.IsState(StateType.Standby)));
            Run("motiontoggle");
            Assert.True(WaitFor(IsActive));
        }

        [Fact]
        public void AttractPicksTheAttractModuleAndItsGentlerProfile()
        {
            ModuleManager.Select("WAVEGEN");
            Run("motionattract");
            Assert.True(ModuleManager.IsAttract);
            Assert.True(WaitFor(() => IsActive() && !seat.Cueing.IsCrashing));
            // Holding InfoLock reads Telemetry and Info from the same cueing step.
            lock (seat.Cueing.InfoLock)
            {
                double pitch = Filter.DegreeInversion(TelemetryUtilities.RadToDeg(seat.Cueing.Telemetry.Pitch));
                // Expected pitch is the telemetry pitch in degrees, inverted, halved and clamped
                // to ±10. For example, 30 inverted becomes 15 after halving and then 10 after
                // clamping.
                Assert.Equal(Math.Max(-10, Math.Min(10, pitch * 0.5)), seat.Cueing.Info.PitchAngle, 6);
            }
        }

        [Fact]
        public void MotionTimeoutEndsTheSessionAndParks()
        {
            Run("motiontimeout:0.02");
            Assert.True(WaitFor(() => Logged("Motion Timeout Expired") && seat.State.IsState(StateType.Standby)));
            Assert.False(seat.Cueing.IsRunning);
        }

        [Fact]
        public void ParkAndCenterBringTheStrutsHomeAndDisableSwitchesTheServosOff()
        {
            Run("center");
            Assert.True(WaitFor(() => seat.State.IsState(StateType.Center) && seat.State.StateSequence.IsComplete));
            Assert.All(new[] { 0, 1, 2 }, s => Assert.InRange(Strut(s), 8.2, 8.3));
            // SubtractDegree compares across the wrap, so a reading of 360 also counts as 0.
            Assert.Equal(0, TelemetryUtilities.SubtractDegree(Turntable(), 0), 0);

            Run("disable");
            Assert.True(WaitFor(() => seat.State.IsState(StateType.Standby) && seat.State.MainSequence.IsComplete));
            Assert.True(WaitFor(() => seat.Servo.Items.All(s => !s.Output.Enable)));

            Run("park");
            Assert.True(WaitFor(() => seat.State.IsState(StateType.Park) && seat.State.StateSequence.IsComplete));
            Assert.All(new[] { 0, 1, 2 }, s => Assert.InRange(Strut(s), 0.3, 0.4));
        }

        [Fact]
        public void EStopStopsTheMotionAndClearFaultLetsItStartAgain()
        {
            Run("motionon");
            Assert.True(WaitFor(IsActive));
            Run("estop");
            Assert.True(WaitFor(() => seat.State.Locked && seat.State.IsState(StateType.Standby) && seat.State.MainSequence.IsComplete));
            Assert.False(seat.Cueing.IsRunning);
            double[] stopped = { Strut(0), Strut(1), Strut(2) };
            Thread.Sleep(300);
            // After the estop the struts must hold still: readings 300 ms apart must be exactly
            // equal.
            Assert.Equal(stopped, new[] { Strut(0), Strut(1), Strut(2) });

            Run("motionon");
            Thread.Sleep(100);
            // While locked, motionon must not bring the seat to Ready; only clearfault unlocks it.
            Assert.False(seat.State.IsState(StateType.Ready));
            Run("clearfault");
            Assert.True(WaitFor(() => !seat.State.Locked));
            Run("motionon");
            Assert.True(WaitFor(IsActive));
        }

        [Fact]
        public void OffTrackRespawnAndCrashRestartTheCue()
        {
            var hand = new HandModule();
            // The module is added to the global list. The finally block reselects ATTRACT and
            // removes it so the shared seat is left as the next test expects.
            ModuleManager.Modules.Add(hand);
            try
            {
                ModuleManager.Select(hand.Key);
                Run("motionon");
                Assert.True(WaitFor(() => IsActive() && seat.Cueing.WasRunning));

                hand.Info.IsOnTrack = 0;
                Assert.True(WaitFor(() => Logged("Off-Track Event")));
                hand.Info.IsOnTrack = 1;
                Assert.True(WaitFor(() => Logged("On-Track Event (IsOnTrack Flag)")));
                Assert.True(WaitFor(() => IsActive() && seat.Cueing.WasRunning));

                // A jump of 100 in PositionX is logged as a respawn and counted once in the ACTRSP
                // session statistic.
                hand.Info.PositionX += 100;
                Assert.True(WaitFor(() => Logged("Position Respawn Event")));
                Assert.Equal(1, seat.Statistics.Get("ACTRSP").ValueSession);

                Assert.True(WaitFor(() => !seat.Cueing.IsCrashing));
                // A Longitudinal value of 10 must be logged as a G-force crash, set IsCrashing and
                // be counted once in ACTCRH.
                hand.Info.Longitudinal = 10;
                Assert.True(WaitFor(() => Logged("G-Force Crash Event")));
                Assert.True(seat.Cueing.IsCrashing && seat.Cueing.CrashDelta < 1);
                Assert.Equal(1, seat.Statistics.Get("ACTCRH").ValueSession);
            }
            finally
            {
                ModuleManager.Select("ATTRACT");
                ModuleManager.Modules.Remove(hand);
            }
        }

        [Fact]
        public void GeometryOutputSendsTheMeasuredPoseOverUdp()
        {
            Run("center");
            Assert.True(WaitFor(() => seat.State.IsState(StateType.Center) && seat.State.StateSequence.IsComplete));
            // Binds to the loopback port the fixture set as GeometryOutputPort, after centering.
            using (var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, X01Seat.GeometryPort)))
            {
                IPEndPoint from = null;
                // Poll takes microseconds, so this waits up to 3 s for a record to arrive.
                Assert.True(listener.Client.Poll(3000000, SelectMode.SelectRead));
                byte[] record = listener.Receive(ref from);

                Assert.Equal(GeometryRelayManager.RecordSize, record.Length);
                // At center the doubles at byte offsets 0, 8 and 24 must each lie within ±0.5.
                Assert.All(new[] { 0, 8, 24 }, offset => Assert.InRange(BitConverter.ToDouble(record, offset), -0.5, 0.5));
            }
        }
    }
}
