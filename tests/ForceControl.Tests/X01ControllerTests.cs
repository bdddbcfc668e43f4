using System;
using System.Diagnostics;
using System.Threading;

using PlatformCommon;
using PlatformCommon.Galil;
using Xunit;

namespace ForceControl.Tests
{
    public class X01ControllerTests
    {
        private static bool WaitFor(Func<bool> condition, int timeout_ms)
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

        [Fact]
        public void RecordsFollowTheCommandedStrutUntilItsLimitAndStopWhenTheStreamIsLost()
        {
            var galil = new GalilManager(GalilType.Servo);
            galil.Connect("127.0.0.1");
            try
            {
                // Strut A counts down as it rises (the servos run reversed); it stops on its upper switch.
                galil.SendCommand("MO A;DP 0;SH A;AC 9000000;DC 9000000;SP 200000;PT 1;PA -400000", SendFlags.None);
                galil.StartDataRecord(8, true);
                Assert.True(WaitFor(() => galil.GetRecordData(true) && galil.UpdateDataRecord() && !galil.GetAxisStatus(0).Moving
                    && galil.GetAxisReferencePosition(0, true) > 0, 3000));
                Assert.False(galil.GetAxisStatus(0).MotorOff);
                Assert.False(galil.GetAxisSwitches(0).ForwardLimit);
                Assert.True(galil.GetAxisSwitches(0).ReverseLimit);
                Assert.Equal(2, galil.GetAxisStopCode(0));
                Assert.InRange(galil.GetAxisReferencePosition(0, true), 100000, 180000);
                Assert.Equal(-galil.GetAxisEncoderPosition(0, true), galil.GetAxisEncoderPosition(0, false));
                Assert.InRange(galil.GetAxisTorque(0), 0.5, 2.5);
                Assert.True(galil.IsRecordUpdating());

                galil.SendCommand("DR 0", SendFlags.None);
                Assert.False(galil.GetRecordData(true));
                Assert.True(WaitFor(() => !galil.IsRecordUpdating(), 1000));
            }
            finally
            {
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
            Assert.Throws<Exception>(() => new GalilManager(GalilType.Servo).Connect("10.0.0.1"));
        }
    }
}
