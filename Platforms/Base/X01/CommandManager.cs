using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using PlatformCommon;
using PlatformCommon.Galil;

namespace Platforms.Base.X01
{
    /// <summary>
    /// The platform's operations on the controller, as commands and controller-program variables: SHIP (struts on
    /// shipping blocks), COLD (cold start asked), INST (a session holds the controller), WDOG (watchdog deadman, see
    /// #WTCHDOG in the program), CALIN (strut calibration, inches) and TRQOFA-D (torque offsets). Outputs 1-4 hold the
    /// axis brakes (set = engaged), output 7 the safety relay. Positions go out in the controller's counting
    /// direction (flipped for a reversed servo) and track with PT/PA; a jogging servo (input mode Enabled) with JG/BG.
    /// </summary>
    public class CommandManager
    {
        private const int RelayOutput = 7;
        private readonly PlatformX01 mPlatform;
        private readonly Dictionary<int, double> mTorqueOffsets = new Dictionary<int, double>();

        public CommandManager(PlatformX01 platform)
        {
            mPlatform = platform;
        }

        private GalilManager Galil
        {
            get { return mPlatform.Galil; }
        }

        private ServoManager Servo
        {
            get { return mPlatform.Servo; }
        }

        private string Send(string command, SendFlags flags = SendFlags.None)
        {
            return Galil.SendCommand(command, flags);
        }

        private static string Number(double value)
        {
            return value.ToString("0.####", CultureInfo.InvariantCulture);
        }

        private double GetVariable(string name)
        {
            return double.Parse(Send(name + "=?", SendFlags.WaitForColonReply), NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        private void SetVariable(string name, double value)
        {
            Send(name + "=" + Number(value), SendFlags.WaitForColonReply);
        }

        /// <summary>
        /// The servos an axis index names (-1: all of them).
        /// </summary>
        private List<ServoItem> Selected(int axisIndex)
        {
            return Servo.Items.Where(s => axisIndex < 0 || s.Index == axisIndex).ToList();
        }

        private static string Letters(IEnumerable<ServoItem> servos)
        {
            return string.Concat(servos.Select(s => GUtil.GetAxisLetter(s.Index)));
        }

        /// <summary>
        /// A per-axis argument list ("1,,3,"): a value for each servo given, nothing for the other axes.
        /// </summary>
        private string Values(IEnumerable<ServoItem> servos, Func<ServoItem, double> value)
        {
            var fields = new string[Servo.Items.Count == 0 ? 0 : Servo.Items.Max(s => s.Index) + 1];
            foreach (var servo in servos)
            {
                fields[servo.Index] = Number(value(servo));
            }
            return string.Join(",", fields.Select(f => f ?? ""));
        }

        private static long Counts(ServoItem servo, long counts)
        {
            return servo.Configuration.Reverse ? -counts : counts;
        }

        /// <summary>
        /// Writes the configuration parameters: sample time of the chosen network rate (taken up at once, so that a
        /// reconnect asked for by a new rate runs at it), limit switch polarity, torque limits, gains, speeds.
        /// </summary>
        public void Init()
        {
            mPlatform.Configuration.SetRateFromKey(mPlatform.Settings.GetString(SettingsX01.NetworkRateKey2));
            var rate = mPlatform.Configuration.GetNetworkRate(mPlatform.Configuration.RateKey);
            if (rate != null)
            {
                Send("TM " + rate.Clock);
            }
            SetLimits(mPlatform.Configuration.HasInvertedLimits);
            SetTorqueLimitNormal();
            UpdateParameters();
        }

        /// <summary>
        /// Closes the safety relay so that the amplifiers get power.
        /// </summary>
        public void Startup()
        {
            Send("SB " + RelayOutput);
        }

        /// <summary>
        /// Hardware interlock: servos off, safety relay open.
        /// </summary>
        public void Shutdown()
        {
            Send("MO;CB " + RelayOutput);
        }

        public void SetEnabled(bool enable)
        {
            Send((enable ? "SH " : "MO ") + Letters(Servo.Items));
        }

        public void SetEnabled(int axisIndex, bool enable)
        {
            Send((enable ? "SH " : "MO ") + Letters(Selected(axisIndex)));
        }

        /// <summary>
        /// Stops all motion at once; program threads (the watchdog) keep running.
        /// </summary>
        public void AbortMotion()
        {
            Send("AB 1");
        }

        /// <summary>
        /// Starts the servos of an axis index (-1: all) on their commands: tracking of the commanded position, or the
        /// jog.
        /// </summary>
        public void BeginMotion(int axisIndex)
        {
            var servos = Selected(axisIndex);
            var tracking = servos.Where(s => s.Input.Mode == ServoMode.Disabled).ToList();
            var jogging = servos.Where(s => s.Input.Mode == ServoMode.Enabled).ToList();
            if (tracking.Count > 0)
            {
                Send("PT " + Values(tracking, s => 1) + ";PA " + Values(tracking, s => Counts(s, s.Input.PositionAbsolute)));
            }
            if (jogging.Count > 0)
            {
                Send("JG " + Values(jogging, s => Counts(s, s.Input.Jog)) + ";BG " + Letters(jogging));
            }
        }

        /// <summary>
        /// Sends the commanded positions (jog speeds for jogging servos) of an axis index (-1: all); enabledOnly
        /// leaves out servos not enabled. printCommand logs the command, printTransport how long the controller took.
        /// </summary>
        public void UpdateMotion(int axisIndex, bool printCommand = false, bool printTransport = false, SendFlags flags = SendFlags.None, bool enabledOnly = false)
        {
            var servos = Selected(axisIndex).Where(s => !enabledOnly || s.IsEnabled()).ToList();
            var tracking = servos.Where(s => s.Input.Mode == ServoMode.Disabled).ToList();
            var jogging = servos.Where(s => s.Input.Mode == ServoMode.Enabled).ToList();
            var commands = new List<string>();
            if (tracking.Count > 0)
            {
                commands.Add("PA " + Values(tracking, s => Counts(s, s.Input.PositionAbsolute)));
            }
            if (jogging.Count > 0)
            {
                commands.Add("JG " + Values(jogging, s => Counts(s, s.Input.Jog)));
            }
            if (commands.Count == 0)
            {
                return;
            }
            string command = string.Join(";", commands);
            if (printCommand)
            {
                mPlatform.Log.Add("COMMAND: " + command, LogType.Debug);
            }
            var watch = Stopwatch.StartNew();
            Send(command, flags);
            if (printTransport)
            {
                mPlatform.Log.Add("COMMAND: Sent in " + watch.Elapsed.TotalMilliseconds.ToString("0.0") + " ms", LogType.Debug);
            }
        }

        /// <summary>
        /// Acceleration, deceleration, speed and the gains of each servo's tuning.
        /// </summary>
        public void UpdateParameters()
        {
            var servos = Servo.Items;
            var tuned = servos.Where(s => s.Tuning != null).ToList();
            string command = "AC " + Values(servos, s => s.Input.Accel) + ";DC " + Values(servos, s => s.Input.Decel) + ";SP " + Values(servos, s => s.Input.Speed);
            if (tuned.Count > 0)
            {
                command += ";KP " + Values(tuned, s => s.Tuning.ProportionalGain) + ";KI " + Values(tuned, s => s.Tuning.IntegralGain) + ";KD " + Values(tuned, s => s.Tuning.DerivativeGain);
            }
            Send(command);
        }

        public void DefineZero()
        {
            Send("DP " + Values(Servo.Items, s => 0));
        }

        public void DefineZero(ServoType type)
        {
            Send("DP " + Values(Servo.Items.Where(s => s.IsType(type)), s => 0));
        }

        public void SetBrake(bool engaged, ServoType type)
        {
            foreach (var servo in Servo.Items.Where(s => s.IsType(type)))
            {
                Send((engaged ? "SB " : "CB ") + (servo.Index + 1));
            }
        }

        /// <summary>
        /// Limit switch polarity: active high when inverted, else active low.
        /// </summary>
        public void SetLimits(bool inverted)
        {
            Send("CN " + (inverted ? "1" : "-1"));
        }

        public void SetTorqueLimitNormal()
        {
            Send("TL " + Values(Servo.Items, s => s.Configuration.TorqueLimit));
        }

        /// <summary>
        /// The settle torque limit, scaled by each servo's settle ratio.
        /// </summary>
        public void SetTorqueLimitSettle()
        {
            Send("TL " + Values(Servo.Items, s => s.Configuration.TorqueLimitSettle * s.Input.SettleRatio));
        }

        /// <summary>
        /// Turntable free to turn by hand: its servo off and its brake released.
        /// </summary>
        public void FreeRotate()
        {
            var rotation = Servo.Items.Where(s => s.IsType(ServoType.Rotation)).ToList();
            if (rotation.Count > 0)
            {
                Send("MO " + Letters(rotation));
            }
            SetBrake(false, ServoType.Rotation);
        }

        /// <summary>
        /// Moves a servo a test distance (CountsTest) off where the controller has it, back down (reverse) or up.
        /// </summary>
        public void Bump(int axisIndex, bool reverse)
        {
            var servo = Servo.GetByIndex(axisIndex);
            long position = Galil.GetAxisReferencePosition(axisIndex, servo.Configuration.Reverse);
            servo.SetAbsolute(position + (reverse ? -1 : 1) * servo.Configuration.CountsTest, servo.Input.Time);
            BeginMotion(axisIndex);
        }

        public bool GetShip()
        {
            return GetVariable("SHIP") != 0;
        }

        public void SetShip(bool ship)
        {
            SetVariable("SHIP", ship ? 1 : 0);
        }

        public void SetColdStart(bool coldStart)
        {
            SetVariable("COLD", coldStart ? 1 : 0);
        }

        public bool GetInstance()
        {
            return GetVariable("INST") != 0;
        }

        public void SetInstance(bool instance)
        {
            SetVariable("INST", instance ? 1 : 0);
        }

        public void WatchdogDeadman()
        {
            SetVariable("WDOG", 1);
        }

        public double GetCalibration()
        {
            return GetVariable("CALIN");
        }

        public void SetCalibration(double inches)
        {
            SetVariable("CALIN", inches);
        }

        public double GetTorqueOffset(int axisIndex)
        {
            return GetVariable("TRQOF" + GUtil.GetAxisLetter(axisIndex));
        }

        /// <summary>
        /// Keeps a torque offset to be written by UpdateTorqueOffset.
        /// </summary>
        public void SetTorqueOffset(int axisIndex, double offset)
        {
            mTorqueOffsets[axisIndex] = offset;
        }

        public void UpdateTorqueOffset()
        {
            if (mTorqueOffsets.Count == 0)
            {
                return;
            }
            Send(string.Join(";", mTorqueOffsets.Select(o => "TRQOF" + GUtil.GetAxisLetter(o.Key) + "=" + Number(o.Value))), SendFlags.WaitForColonReply);
        }

        public void BurnVariables()
        {
            Send("BV");
        }

        public void StopProgram()
        {
            Send("HX");
        }

        public string UploadProgram()
        {
            return Galil.UploadProgram();
        }

        public void DownloadProgram(string code)
        {
            Galil.DownloadProgram(code);
        }

        public void BurnProgram()
        {
            Send("BP");
        }

        public void RunProgram(string label, int thread)
        {
            Send("XQ #" + label + "," + thread);
        }

        /// <summary>
        /// Closes the controller's other Ethernet handles (sessions left open).
        /// </summary>
        public void CloseEthernetHandles()
        {
            Send("IHT=>-2");
        }
    }
}
