/*
 * Tests the X01 platform and its Galil link against a controller at 127.0.0.1. Most tests go
 * through Connected, which builds the 401CR variant on a fresh settings root, polls until it is
 * connected, runs the test body and then always disconnects, leaving the controller free for the
 * next test. PollUntil is the single wait loop; it polls the platform on every pass, and the tests
 * depend on those polls to move it forward. Controller opens its own gclib link to read the
 * controller's state directly, and some tests drive inputs through gclib.SimulatedController. The
 * last two tests use GalilManager on its own, without a platform.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using PlatformCommon;
using PlatformCommon.Galil;
using Platforms.Base.X01;
using Xunit;

namespace ForceControl.Tests
{
    public class X01ControllerTests
    {
        /// <summary>
        /// The 401CR variant as the host makes it, with fresh settings; not virtual, it is pointed at this machine.
        /// </summary>
        private static PlatformX01 NewPlatform(bool isVirtual, string address = "127.0.0.1")
        {
            // Each new platform gets a new settings root, so values saved by earlier tests are not
            // loaded.
            SettingsManager.Root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "fc-tests-" + Guid.NewGuid());
            // The variant type is found by name, and throwOnError is true. CreateInstance with
            // nonPublic true also accepts a non-public constructor.
            var type = typeof(PlatformX01).Assembly.GetType("Platforms.Variant.Standard401CR.Platform", true);
            var platform = (PlatformX01)Activator.CreateInstance(type, true);
            platform.Name = "Test401CR";
            platform.Virtual = isVirtual;
            // Waits up to 5 s for initialisation, polling the platform as it goes.
            Assert.True(PollUntil(platform, () => platform.InitClose.IsInitComplete, 5000));
            if (!isVirtual)
            {
                // Only a non-virtual platform gets the address and an explicit Connect. A virtual
                // one reaches IsConnected through polling alone, which Connected waits for.
                platform.Settings.SetValue(SettingsX01.ControllerAddress, address, false);
                platform.Network.Connect();
            }
            return platform;
        }

        /// <summary>
        /// Waits for a condition, polling the platform (if any) as the host does.
        /// </summary>
        private static bool PollUntil(PlatformX01 platform, Func<bool> condition, int timeout_ms)
        {
            var watch = Stopwatch.StartNew();
            // Returns false once the timeout passes, instead of asserting, so callers choose how
            // to fail. A null platform is allowed for the tests without one, and then the loop
            // only re-checks the condition.
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeout_ms)
                    return false;
                platform?.Poll();
                Thread.Sleep(1);
            }
            return true;
        }

        private static void Disconnect(PlatformX01 platform)
        {
            // Waits up to 10 s for the network sequence to finish and the link to drop.
            platform.Action.Run("disconnect");
            Assert.True(PollUntil(platform, () => platform.Network.NetworkSequence.IsComplete && !platform.IsConnected, 10000));
        }

        /// <summary>
        /// Connects a new platform, runs the test on it and disconnects it again, so that the controller is left free.
        /// </summary>
        private static void Connected(bool isVirtual, Action<PlatformX01> test)
        {
            var platform = NewPlatform(isVirtual);
            try
            {
                Assert.True(PollUntil(platform, () => platform.IsConnected, 10000));
                test(platform);
            }
            finally
            {
                // The disconnect runs in finally, so a failed assert inside the test body still
                // frees the controller.
                Disconnect(platform);
            }
        }

        private static string Controller(string command)
        {
            // A separate link for each call, so a check reads the controller itself rather than
            // anything the platform holds. The reply string is returned as the controller sends
            // it.
            var link = new gclib.gclib();
            link.GOpen("127.0.0.1");
            return link.GCommand(command);
        }

        [Fact]
        public void ConnectLoadsTheProgramRunsTheWatchdogAndDisconnectLeavesTheController()
        {
            var link = new gclib.gclib();
            link.GOpen("127.0.0.1");
            PlatformX01 connected = null;
            Connected(true, platform =>
            {
                connected = platform;
                // The uploaded program must equal the embedded program, ignoring line breaks.
                Assert.Equal(Resource.ProgramCode.Replace("\r", "").Replace("\n", ""), link.GProgramUpload().Replace("\r", "").Replace("\n", ""));
                // INST reads 1 while a session is open and 0 after the disconnect. _XQ1 not being
                // -1 shows that thread 1 is running.
                Assert.Equal("1.0000", link.GCommand("MG INST"));
                Assert.NotEqual("-1.0000", link.GCommand("MG _XQ1"));
                Assert.True(PollUntil(platform, () => platform.recordUpdated && !platform.Servo.Items[0].Output.Enable, 1000));
                Assert.Equal(StateType.Standby, platform.State.CurrentState);
            });
            Assert.Equal("0.0000", link.GCommand("MG INST"));
            Assert.Equal(StateType.OFFLINE, connected.State.CurrentState);
        }

        [Fact]
        public void WhenThePlatformStopsPettingTheWatchdogTheControllerDropsTheSessionAndTheLinkComesBack()
        {
            Connected(true, platform =>
            {
                // Sleeping without polling stops the platform's side of the watchdog for 2.5 s.
                // The controller must end the session (INST 0) and turn motor A off (_MOA 1), and
                // once polling resumes the platform must log the trigger and reconnect.
                Thread.Sleep(2500);
                Assert.Equal("0.0000", Controller("MG INST"));
                Assert.Equal("1.0000", Controller("MG _MOA"));
                Assert.True(PollUntil(platform, () => Array.Exists(platform.Log.Items, l => l.Text.Contains("Watchdog Triggered Unexpectedly")), 1000));
                Assert.True(PollUntil(platform, () => platform.IsConnected && Controller("MG INST") == "1.0000", 10000));
            });
        }

        [Fact]
        public void ADataRecordRunsAtTheChosenNetworkRate()
        {
            Connected(false, platform =>
            {
                // The new rate takes effect after a reconnect, so the link must drop and come
                // back. At 16 ms, ten record reads take about 160 ms, and the asserted range 140
                // to 200 ms allows for jitter.
                platform.Settings.SetValue(SettingsX01.NetworkRateKey2, "16ms", true);
                platform.Network.Connect();
                Assert.True(PollUntil(platform, () => !platform.IsConnected, 2000));
                Assert.True(PollUntil(platform, () => platform.IsConnected, 10000));
                Assert.Equal("1000.0000", Controller("MG _TM"));
                var watch = Stopwatch.StartNew();
                for (int i = 0; i < 10; i++)
                    Assert.True(platform.Galil.GetRecordData(true));
                Assert.InRange(watch.ElapsedMilliseconds, 140, 200);
            });
        }

        [Fact]
        public void WithoutAnAddressNoConnectIsTried()
        {
            // With an empty address the network sequence must finish without a connection and log
            // the malformed address.
            var platform = NewPlatform(false, "");
            Assert.True(PollUntil(platform, () => platform.Network.NetworkSequence.IsComplete, 2000));
            Assert.False(platform.IsConnected);
            Assert.Contains(platform.Log.Items, l => l.Text.Contains("Malformed Controller IP Address"));
        }

        [Fact]
        public void StatisticsAreReadFromTheControllerAndWrittenBack()
        {
            // CONCYC is set to 41 before connecting. The connect counts one more cycle, giving 42,
            // and writes it back, so the controller then reads 42.0000.
            Controller("CONCYC=41");
            Connected(false, platform => Assert.Equal(42, platform.Statistics.Get("CONCYC").ValueTotal));
            Assert.Equal("42.0000", Controller("MG CONCYC"));
        }

        [Fact]
        public void TheTerminalHandsACommandToTheControllerAndItsAnswerBack()
        {
            Connected(true, platform =>
            {
                // Setting TerminalCommand queues the command, and WaitOne(0) checks the response
                // event without blocking so that polling continues. The reply to 1+2 comes back as
                // 3.0000, and an unknown command returns the controller's error text.
                platform.Network.TerminalCommand = "MG 1+2";
                Assert.True(PollUntil(platform, () => platform.Network.TerminalResponseEvent.WaitOne(0), 1000));
                Assert.Equal("3.0000", platform.Network.TerminalResponse);
                platform.Network.TerminalCommand = "XX";
                Assert.True(PollUntil(platform, () => platform.Network.TerminalResponseEvent.WaitOne(0), 1000));
                Assert.Contains("Unrecognized command", platform.Network.TerminalResponse);
            });
        }

        [Fact]
        public void AnEStopInputFaultsAndLocksOutTheServos()
        {
            Connected(true, platform =>
            {
                var controller = gclib.SimulatedController.At("127.0.0.1");
                // Input 4 raises the EStop fault, which must lock the platform and refuse Park.
                // The input is cleared in finally so later tests start without it, and the lock
                // must then lift.
                controller.SetInput(4, true);
                try
                {
                    Assert.True(PollUntil(platform, () => platform.Fault.IsFault(FaultsX01.EStop), 1000));
                    Assert.True(platform.State.Locked);
                    Assert.False(platform.State.SetState(StateType.Park, false));
                }
                finally
                {
                    controller.SetInput(4, false);
                }
                Assert.True(PollUntil(platform, () => !platform.State.Locked, 1000));
            });
        }

        [Fact]
        public void AnOpenDoorFaultsAndAPressOfTheMotionButtonTogglesMotion()
        {
            Connected(true, platform =>
            {
                var controller = gclib.SimulatedController.At("127.0.0.1");
                // Input 7 raises the door/belt fault, and clearing it must remove the fault and
                // the lock.
                controller.SetInput(7, true);
                try
                {
                    Assert.True(PollUntil(platform, () => platform.Fault.IsFault(FaultsX01.DoorBelt), 1000));
                }
                finally
                {
                    controller.SetInput(7, false);
                }
                Assert.True(PollUntil(platform, () => !platform.Fault.IsFault(FaultsX01.DoorBelt) && !platform.State.Locked, 1000));

                // Driving input 5 low and then high again is logged as one press of the motion
                // button, which must leave the platform enabled.
                controller.SetInput(5, false);
                Assert.True(PollUntil(platform, () => Array.Exists(platform.Log.Items, l => l.Text == "BUTTON: Motion Button Pressed"), 1000));
                controller.SetInput(5, true);
                Assert.True(platform.State.Enabled);
            });
        }

        [Fact]
        public void ALostRecordStreamFaultsTheLink()
        {
            Connected(false, platform =>
            {
                Assert.False(platform.Fault.IsFault(FaultsX01.DataRecord));
                // DR 0, sent straight to the controller, stops the data record stream. The
                // platform must raise the DataRecord fault within 5 s and lock.
                platform.Galil.SendCommand("DR 0", SendFlags.None);
                Assert.True(PollUntil(platform, () => platform.Fault.IsFault(FaultsX01.DataRecord), 5000));
                Assert.True(platform.State.Locked);
            });
        }

        /// <summary>
        /// Runs a service action from Standby until the platform is back in Standby with its steps done.
        /// </summary>
        private static void RunService(PlatformX01 platform, string action, int timeout_ms)
        {
            // The action must start, leave Standby within 2 s (which shows it really began), and
            // return to Standby with both sequences complete and no error logged.
            Assert.True(platform.Action.Run(action));
            Assert.True(PollUntil(platform, () => !platform.State.IsState(StateType.Standby), 2000));
            Assert.True(PollUntil(platform, () => platform.State.IsState(StateType.Standby) && platform.State.StateSequence.IsComplete && platform.State.MainSequence.IsComplete, timeout_ms));
            Assert.DoesNotContain(platform.Log.Items, l => l.Type == LogType.Error);
        }

        [Fact]
        public void CalibrationMeasuresTheStrutTravelBetweenTheLimitsAndStoresIt()
        {
            Connected(false, platform =>
            {
                foreach (var servo in platform.Servo.Items)
                {
                    // The safe speed and acceleration are raised eightfold so that calibration
                    // fits within 30 s.
                    servo.Configuration.SpeedSafe *= 8;
                    servo.Configuration.AccelSafe *= 8;
                }
                RunService(platform, "calibrate", 30000);
                Assert.InRange(platform.Configuration.StrutCalibrationInches, 16.5, 17.0);
                // The measured travel, 16.5 to 17 in, must match the CALIN value on the controller
                // to three decimal places.
                Assert.Equal(platform.Configuration.StrutCalibrationInches, double.Parse(Controller("MG CALIN"), System.Globalization.CultureInfo.InvariantCulture), 3);
            });
        }

        [Fact]
        public void TorqueCalibrationTakesTheStrutLoadsAsOffsets()
        {
            Connected(true, platform =>
            {
                // After step 2/4 the LEFT offset must lie between 1 and 2, and the REAR offset
                // must equal TRQOFB on the controller to three decimals. Disable stops the
                // sequence before the disconnect.
                Assert.True(platform.Action.Run("torque"));
                Assert.True(PollUntil(platform, () => Logged(platform, "TORQUE: Stabilizing Torque Loads (2/4)"), 8000));
                Assert.InRange(platform.Servo.Get("LEFT").GetTorqueOffset(), 1.0, 2.0);
                Assert.Equal(platform.Servo.Get("REAR").GetTorqueOffset(), double.Parse(Controller("MG TRQOFB"), System.Globalization.CultureInfo.InvariantCulture), 3);
                platform.Action.Run("disable");
            });
        }

        private static bool Logged(PlatformX01 platform, string text)
        {
            return Array.Exists(platform.Log.Items, l => l.Text.StartsWith(text));
        }

        [Fact]
        public void ServoTestMovesEachServoOutAndBack()
        {
            Connected(true, platform =>
            {
                // Axis 0 (LEFT) must reach 9900 to 10000 during its reverse move, and be back at 0
                // to 2000 by the time REAR is tested.
                Assert.True(platform.Action.Run("test"));
                Assert.True(PollUntil(platform, () => Logged(platform, "TEST: Testing LEFT Reverse"), 6000));
                Assert.InRange(platform.Galil.GetAxisReferencePosition(0, true), 9900, 10000);
                Assert.True(PollUntil(platform, () => Logged(platform, "TEST: Testing REAR Forward"), 6000));
                Assert.InRange(platform.Galil.GetAxisReferencePosition(0, true), 0, 2000);
                platform.Action.Run("disable");
            });
        }

        [Fact]
        public void SettleStepsTheStrutTorqueLimitsDown()
        {
            Connected(true, platform =>
            {
                // After step 1/5 the torque limits on axes A and B must have the given values.
                Assert.True(platform.Action.Run("settle"));
                Assert.True(PollUntil(platform, () => Logged(platform, "SETTLE: Settle Left/Right Strut... (1/5)"), 8000));
                Assert.Equal("7.4850", Controller("MG _TLA"));
                Assert.Equal("9.9800", Controller("MG _TLB"));
                platform.Action.Run("disable");
            });
        }

        [Fact]
        public void RotationCalibrationEndsWhenTheJoggedTurntablePassesItsCenterSwitch()
        {
            Connected(true, platform =>
            {
                // A tethered turntable (as on the 401) has the centre switch.
                platform.Configuration.HasTether = true;
                Assert.True(platform.State.SetState(StateType.CalibrateRotation));
                Assert.True(PollUntil(platform, () => platform.Parameter.RotationCalibrating, 3000));
                Assert.False(platform.Parameter.RotationCalibrated);
                platform.Servo.Get("ROTATION").SetRotationJogDegrees(90);
                Assert.True(PollUntil(platform, () => platform.State.IsState(StateType.Standby), 8000));
                Assert.True(platform.Parameter.RotationCalibrated);
                Assert.Equal("0.0000", Controller("MG _RPD"));
                // The servos get 200 ms to start before the motion is aborted.
                Func<string, DateTime> logged = text => platform.Log.Items.First(i => i.Text == "CALIBRATEROTATION: " + text).Time;
                // The log times of the two steps must be at least 200 ms apart.
                Assert.True(logged("Abort Motion") - logged("Servo Startup") >= TimeSpan.FromMilliseconds(200));
            });
        }

        [Fact]
        public void FreeRotateReleasesTheTurntable()
        {
            Connected(true, platform =>
            {
                // Free rotate must clear output 4 and turn motor D off (_MOD 1).
                Assert.True(platform.Action.Run("freerotate"));
                Assert.True(PollUntil(platform, () => platform.State.IsState(StateType.FreeRotate) && platform.State.StateSequence.IsComplete, 3000));
                Assert.Equal("0.0000", Controller("MG @OUT[4]"));
                Assert.Equal("1.0000", Controller("MG _MOD"));
            });
        }

        [Fact]
        public void RecordsFollowTheCommandedStrutUntilItsLimitAndStopWhenTheStreamIsLost()
        {
            var galil = new GalilManager(GalilType.Servo);
            galil.Connect("127.0.0.1");
            try
            {
                // Strut A counts down as it rises (the servos run reversed); it stops on its upper switch.
                galil.SendCommand("TM 1000;MO A;DP 0;SH A;AC 9000000;DC 9000000;SP 200000;PT 1;PA -400000", SendFlags.None);
                // The wait needs a fresh record, a stopped axis and a positive reference. With the
                // flag true the reference reads with the opposite sign, as the encoder check below
                // asserts.
                galil.StartDataRecord(8, true);
                Assert.True(PollUntil(null, () => galil.GetRecordData(true) && galil.UpdateDataRecord() && !galil.GetAxisStatus(0).Moving
                    && galil.GetAxisReferencePosition(0, true) > 0, 3000));
                // The motor settles onto the stopped reference within a few samples; the load is read after that.
                Thread.Sleep(100);
                Assert.True(galil.GetRecordData(true) && galil.UpdateDataRecord());
                Assert.False(galil.GetAxisStatus(0).MotorOff);
                Assert.False(galil.GetAxisSwitches(0).ForwardLimit);
                Assert.True(galil.GetAxisSwitches(0).ReverseLimit);
                // After the move, stop code 2, the reverse switch and a reference between 100000
                // and 180000 show the axis stopped on the switch and not at the target.
                Assert.Equal(2, galil.GetAxisStopCode(0));
                Assert.InRange(galil.GetAxisReferencePosition(0, true), 100000, 180000);
                Assert.Equal(-galil.GetAxisEncoderPosition(0, true), galil.GetAxisEncoderPosition(0, false));
                Assert.InRange(galil.GetAxisTorque(0), 0.5, 2.5);
                Assert.True(galil.IsRecordUpdating());

                // After DR 0 the next read must fail at once, and IsRecordUpdating must turn false
                // within 1 s.
                galil.SendCommand("DR 0", SendFlags.None);
                Assert.False(galil.GetRecordData(true));
                Assert.True(PollUntil(null, () => !galil.IsRecordUpdating(), 1000));
            }
            finally
            {
                // MO A in finally turns the motor off again even when an assert failed.
                galil.SendCommand("MO A", SendFlags.None);
                galil.Disconnect();
            }
        }

        [Fact]
        public void CommandsAnswerAndARejectedOneThrowsTheControllersReason()
        {
            var galil = new GalilManager(GalilType.Servo);
            galil.Connect("127.0.0.1");
            try
            {
                // Replies come back with four decimals, so 12.5 reads as 12.5000. A rejected
                // command throws an Exception carrying the controller's reason.
                galil.SendCommand("TESTVAR=12.5", SendFlags.WaitForColonReply);
                Assert.Equal("12.5000", galil.SendCommand("TESTVAR=?", SendFlags.WaitForColonReply));
                Assert.Equal("15.0000", galil.SendCommand("MG TESTVAR+2.5", SendFlags.PrependSpace));
                var error = Assert.Throws<Exception>(() => galil.SendCommand("XQ #NOLABEL,1", SendFlags.None));
                Assert.Contains("Label not found", error.Message);
            }
            finally
            {
                galil.Disconnect();
            }
            // Connect must throw when the given address does not answer.
            Assert.Throws<Exception>(() => new GalilManager(GalilType.Servo).Connect("10.0.0.1"));
        }
    }
}
