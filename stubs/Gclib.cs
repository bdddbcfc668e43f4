// Stands in for the X01 motion controller (a 4-axis DMC-21x3-class Ethernet controller: axes A-C drive the LEFT, REAR
// and RIGHT struts, axis D the turntable) and for its vendor library (gclib). The controller is simulated in process
// and answers at 127.0.0.1: it runs the commands sent (motion, I/O, variables, program), keeps the program text it is
// given, and produces binary data records whose inputs, outputs, axis status, positions and torque follow the
// commanded motion. Program threads started with XQ run the program's statements (commands, WT, AM, IF/ELSE/ENDIF, JP,
// EN). Struts travel between a lower and an upper limit switch inside hard stops; a variable never assigned reads 0.
// SetInput stands for the wiring of the inputs (E-stop, motion button, door/belt).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace gclib
{
    /// <summary>
    /// The DMC-21x3 data record of a 4-axis controller, little-endian, as the library hands it over.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GDataRecord2103
    {
        public byte header_0, header_1, header_2, header_3;
        public ushort sample_number;
        public byte input_bank_0, input_bank_1, input_bank_2, input_bank_3, input_bank_4, input_bank_5, input_bank_6, input_bank_7, input_bank_8, input_bank_9;
        public byte output_bank_0, output_bank_1, output_bank_2, output_bank_3, output_bank_4, output_bank_5, output_bank_6, output_bank_7, output_bank_8, output_bank_9;
        public byte error_code, general_status;
        public ushort s_plane_segment_count, s_plane_move_status;
        public int s_distance;
        public ushort t_plane_segment_count, t_plane_move_status;
        public int t_distance;
        public ushort axis_a_status; public byte axis_a_switches, axis_a_stop_code;
        public int axis_a_reference_position, axis_a_motor_position, axis_a_position_error, axis_a_aux_position, axis_a_velocity;
        public short axis_a_torque; public ushort axis_a_analog_in;
        public ushort axis_b_status; public byte axis_b_switches, axis_b_stop_code;
        public int axis_b_reference_position, axis_b_motor_position, axis_b_position_error, axis_b_aux_position, axis_b_velocity;
        public short axis_b_torque; public ushort axis_b_analog_in;
        public ushort axis_c_status; public byte axis_c_switches, axis_c_stop_code;
        public int axis_c_reference_position, axis_c_motor_position, axis_c_position_error, axis_c_aux_position, axis_c_velocity;
        public short axis_c_torque; public ushort axis_c_analog_in;
        public ushort axis_d_status; public byte axis_d_switches, axis_d_stop_code;
        public int axis_d_reference_position, axis_d_motor_position, axis_d_position_error, axis_d_aux_position, axis_d_velocity;
        public short axis_d_torque; public ushort axis_d_analog_in;
    }

    /// <summary>
    /// The vendor library: one connection (handle) to a controller. Errors are thrown as "code text".
    /// </summary>
    public class gclib
    {
        private SimulatedController mController;
        private int mTimeout = 5000;

        public void GOpen(string address)
        {
            string ip = address.Trim().Split(' ')[0];
            mController = SimulatedController.At(ip);
            if (mController == null)
                throw new Exception("-1100 TIMEOUT ERROR. No controller answered at " + ip);
        }

        public void GClose()
        {
            mController = null;
        }

        public string GInfo()
        {
            // A fixed string; the real GInfo describes the connected controller.
            return Controller.Address + ", DMC2143 Rev 1.0r, 21430";
        }

        public string GVersion()
        {
            // A fixed string; the real GVersion reports the installed library's version.
            return "1.0 (stand-in)";
        }

        public string[] GAddresses()
        {
            // Always this one loopback address; the real GAddresses lists the controllers it
            // finds.
            return new[] { "127.0.0.1" };
        }

        public void GTimeout(int timeout_ms)
        {
            // Here the timeout bounds only GRecord's wait for a streamed record; in the real
            // library it applies to its calls generally.
            mTimeout = timeout_ms;
        }

        public string GCommand(string command, bool trim = true)
        {
            string response = Controller.Command(command);
            return trim ? response.Trim() : response;
        }

        public void GProgramDownload(string program, string preprocessor = "")
        {
            // The preprocessor argument is ignored; the real download uses it to process the
            // program text before sending.
            Controller.Download(program);
        }

        public string GProgramUpload()
        {
            return Controller.Upload();
        }

        /// <summary>
        /// Asks for a record every period_ms (DR in samples of the controller's TM); 0 stops them.
        /// </summary>
        public void GRecordRate(double period_ms)
        {
            double sampleMs = double.Parse(GCommand("MG _TM"), CultureInfo.InvariantCulture) / 1000.0;
            GCommand("DR " + (int)Math.Round(period_ms / sampleMs));
        }

        /// <summary>
        /// The next streamed record (async) or the current one (QR). A streamed record that does not come within the
        /// timeout throws.
        /// </summary>
        public byte[] GRecord(bool async)
        {
            byte[] record = async ? Controller.WaitRecord(mTimeout) : Controller.Record();
            if (record == null)
                throw new Exception("-1100 TIMEOUT ERROR. No data record within " + mTimeout + " ms");
            return record;
        }

        private SimulatedController Controller
        {
            get
            {
                if (mController == null)
                    throw new Exception("-1102 CONNECTION NOT OPEN");
                return mController;
            }
        }
    }

    /// <summary>
    /// The simulated controller and the machine wired to it. Motion is integrated sample by sample up to the present
    /// whenever the controller is addressed.
    /// </summary>
    public class SimulatedController
    {
        private const int AxisCount = 4;
        private const double Stroke = 175000, LowerSwitch = 2500, UpperSwitch = 172500, StrutLoad = 1.5;
        private const double TurnCounts = 360 * 1630, CenterWindow = 1630, Stiffness = 0.005, Follow = 0.3;
        private static readonly Dictionary<string, SimulatedController> sControllers = new Dictionary<string, SimulatedController>();
        private static readonly string[] sErrors = { "0 No error", "1 Unrecognized command", "4 Operand error", "6 Number out of range",
            "7 Command not valid while running", "20 Begin not valid with motor off", "21 Begin not valid while running", "52 Label not found" };

        private class Axis
        {
            public bool Strut, MotorOff = true, Tracking, Independent, Jogging, JogMode;
            public double Physical, Offset, Motor, Reference, Velocity, MotorVelocity, Target, Jog, Torque;
            public double Accel = 256000, Decel = 256000, Speed = 25000, TorqueLimit = 9.998;
            public int Sign = 1;
            public byte StopCode;
        }

        private readonly object mLock = new object();
        private readonly Stopwatch mClock = Stopwatch.StartNew();
        private readonly Axis[] mAxes = new Axis[AxisCount];
        private readonly Dictionary<string, double> mVariables = new Dictionary<string, double>();
        private readonly Dictionary<string, double> mVariablesBurned = new Dictionary<string, double>();
        private readonly int[] mThreads = Enumerable.Repeat(-1, 8).ToArray();
        private readonly double[] mThreadWait = new double[8];
        private readonly bool[] mThreadWaitMotion = new bool[8];
        private string[] mLines = new string[0];
        private double mTime;
        private int mSampleUs = 1000, mRecordSamples, mLimitPolarity = -1, mError;
        private double mNextRecord;
        private ushort mSampleNumber;
        private byte mInputs = 0x6F, mOutputs;
        private string mProgram = "", mProgramBurned = "";

        public string Address { get; private set; }

        /// <summary>
        /// The controller at this address, or null when none answers there (only this machine's loopback does).
        /// </summary>
        public static SimulatedController At(string address)
        {
            if (address != "127.0.0.1")
                return null;
            lock (sControllers)
            {
                if (!sControllers.TryGetValue(address, out var controller))
                    sControllers[address] = controller = new SimulatedController { Address = address };
                return controller;
            }
        }

        private SimulatedController()
        {
            for (int i = 0; i < AxisCount; i++)
                mAxes[i] = new Axis { Strut = i < 3, Sign = i < 3 ? -1 : 1, Physical = i < 3 ? 1000 : 0 };
            foreach (var axis in mAxes)
                axis.Motor = axis.Reference = axis.Sign * axis.Physical;
        }

        /// <summary>
        /// Drives input n (0-7 of bank 0) high or low: 4 E-stop (high = pressed), 5 motion button (low = pressed),
        /// 7 door/belt (high = open).
        /// </summary>
        public void SetInput(int bit, bool high)
        {
            lock (mLock)
                mInputs = (byte)(high ? mInputs | (1 << bit) : mInputs & ~(1 << bit));
        }

        public string Command(string text)
        {
            lock (mLock)
            {
                Advance();
                var responses = new List<string>();
                foreach (string part in text.Split(';'))
                {
                    string command = part.Trim();
                    if (command.Length == 0)
                        continue;
                    try
                    {
                        string response = Execute(command);
                        if (response != null)
                            responses.Add(response);
                    }
                    catch (ArgumentException)
                    {
                        throw new Exception("-1010 QUESTION MARK RETURNED BY CONTROLLER (" + sErrors.First(e => e.StartsWith(mError + " ")) + ")");
                    }
                }
                return string.Join("\r\n", responses);
            }
        }

        public void Download(string program)
        {
            lock (mLock)
            {
                mProgram = string.Join("\r\n", program.Replace("\r", "").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
                mLines = mProgram.Split(new[] { "\r\n" }, StringSplitOptions.None);
            }
        }

        public string Upload()
        {
            lock (mLock)
                return mProgram;
        }

        public byte[] Record()
        {
            lock (mLock)
            {
                Advance();
                return BuildRecord();
            }
        }

        /// <summary>
        /// Waits for the next record of the DR stream; null when none comes within the timeout.
        /// </summary>
        public byte[] WaitRecord(int timeout_ms)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeout_ms)
            {
                lock (mLock)
                {
                    Advance();
                    if (mRecordSamples > 0 && mTime >= mNextRecord)
                    {
                        double period = mRecordSamples * mSampleUs / 1e6;
                        mNextRecord = Math.Max(mNextRecord + period, mTime);
                        return BuildRecord();
                    }
                }
                Thread.Sleep(1);
            }
            return null;
        }

        private string Execute(string command)
        {
            // IH and EO are accepted and do nothing here; on a real controller they set up handles
            // and set command echo.
            if (command.StartsWith("IH", StringComparison.OrdinalIgnoreCase) || command.StartsWith("EO", StringComparison.OrdinalIgnoreCase))
                return null;
            Match assign = Regex.Match(command, @"^([A-Za-z][A-Za-z0-9]{0,7})\s*=\s*(.*)$");
            if (assign.Success && !Regex.IsMatch(assign.Groups[1].Value, "^[A-Z]{2}[A-D]?$"))
            {
                string name = assign.Groups[1].Value;
                if (assign.Groups[2].Value.Trim() == "?")
                    return Format(Variable(name));
                mVariables[name] = Evaluate(assign.Groups[2].Value);
                return null;
            }
            string code = command.Length >= 2 ? command.Substring(0, 2).ToUpperInvariant() : command;
            string args = command.Length > 2 ? command.Substring(2).Trim() : "";
            if (args.Length > 0 && "ABCD".IndexOf(args[0]) >= 0 && args.Length > 1 && args[1] == '=')
                args = new string(',', args[0] - 'A') + args.Substring(2);
            switch (code)
            {
                case "MG":
                    return string.Join(" ", SplitArgs(args).Select(a => a.StartsWith("\"") ? a.Trim('"') : Format(Evaluate(a))));
                case "TP": return Report(a => a.Motor, "0");
                case "RP": return Report(a => a.Reference, "0");
                case "TE": return Report(a => a.Reference - a.Motor, "0");
                case "TV": return Report(a => a.MotorVelocity, "0");
                case "TT": return Report(a => a.Torque, "0.0000");
                case "SC": return Report(a => a.StopCode, "0");
                case "TS": return Report(a => Switches(a), "0");
                case "TI": return mInputs.ToString(CultureInfo.InvariantCulture);
                case "TC": return args == "1" ? sErrors.First(e => e.StartsWith(mError + " ")) : mError.ToString(CultureInfo.InvariantCulture);
                case "TM":
                    mSampleUs = (int)Number(args, 62.5, 20000);
                    return null;
                case "DR":
                    mRecordSamples = (int)Number(SplitArgs(args).FirstOrDefault() ?? "0", 0, 256);
                    mNextRecord = mTime;
                    return null;
                case "SH":
                case "MO":
                    foreach (var axis in Selected(args))
                    {
                        axis.MotorOff = code == "MO";
                        axis.Tracking = axis.Independent = axis.Jogging = false;
                        axis.Velocity = 0;
                        axis.Target = axis.Reference = axis.Motor;
                    }
                    return null;
                case "AB":
                case "ST":
                    foreach (var axis in code == "AB" ? mAxes : Selected(args))
                    {
                        axis.Tracking = axis.Independent = axis.Jogging = false;
                        if (code == "AB")
                            axis.Velocity = 0;
                        axis.StopCode = (byte)(code == "AB" ? 8 : 4);
                    }
                    if (code == "AB" && args != "1")
                        StopThreads();
                    return null;
                case "PT":
                    ForValues(args, (axis, value) =>
                    {
                        if (!axis.Tracking)
                            axis.Target = axis.Reference;
                        axis.Tracking = value != 0;
                        axis.StopCode = 0;
                    });
                    return null;
                case "PA":
                    ForValues(args, (axis, value) => { axis.Target = value; axis.JogMode = false; });
                    return null;
                case "PR":
                    ForValues(args, (axis, value) => { axis.Target = axis.Reference + value; axis.JogMode = false; });
                    return null;
                case "JG":
                    ForValues(args, (axis, value) => { axis.Jog = value; axis.JogMode = true; });
                    return null;
                case "BG":
                    foreach (var axis in Selected(args))
                    {
                        if (axis.MotorOff)
                            throw Error(20);
                        if (axis.Independent || axis.Jogging)
                            throw Error(21);
                        axis.Jogging = !axis.Tracking && axis.JogMode;
                        axis.Independent = !axis.Tracking && !axis.Jogging;
                        axis.StopCode = 0;
                    }
                    return null;
                case "AC": ForValues(args, (axis, value) => axis.Accel = value, 1024, 67107840); return null;
                case "DC": ForValues(args, (axis, value) => axis.Decel = value, 1024, 67107840); return null;
                case "SP": ForValues(args, (axis, value) => axis.Speed = value, 0, 22000000); return null;
                case "TL": ForValues(args, (axis, value) => axis.TorqueLimit = value, 0, 9.998); return null;
                // The gains are only range-checked and then discarded, so they never affect
                // simulated motion; on a real controller KP, KD and KI set the servo loop gains.
                case "KP": ForValues(args, (axis, value) => { }, 0, 1023.875); return null;
                case "KD": ForValues(args, (axis, value) => { }, 0, 4095.875); return null;
                case "KI": ForValues(args, (axis, value) => { }, 0, 255.999); return null;
                case "DP":
                    ForValues(args, (axis, value) =>
                    {
                        if (axis.Independent || axis.Jogging)
                            throw Error(7);
                        axis.Offset += value - axis.Motor;
                        axis.Motor = axis.Reference = axis.Target = value;
                    });
                    return null;
                case "CN":
                    mLimitPolarity = (int)Number(SplitArgs(args).FirstOrDefault() ?? "-1", -1, 1) >= 0 ? 1 : -1;
                    return null;
                case "SB":
                case "CB":
                    int output = (int)Number(args, 1, 8) - 1;
                    mOutputs = (byte)(code == "SB" ? mOutputs | (1 << output) : mOutputs & ~(1 << output));
                    return null;
                case "XQ":
                    string[] xq = SplitArgs(args);
                    string label = xq[0].TrimStart('#');
                    int thread = xq.Length > 1 ? (int)Number(xq[1], 0, 7) : 0;
                    mThreads[thread] = Label(label);
                    mThreadWait[thread] = 0;
                    mThreadWaitMotion[thread] = false;
                    return null;
                case "HX":
                    if (args.Length == 0)
                        StopThreads();
                    else
                        mThreads[(int)Number(args, 0, 7)] = -1;
                    return null;
                case "BP":
                    mProgramBurned = mProgram;
                    return null;
                case "BV":
                    mVariablesBurned.Clear();
                    foreach (var variable in mVariables)
                        mVariablesBurned[variable.Key] = variable.Value;
                    return null;
                case "RS":
                    Download(mProgramBurned);
                    mVariables.Clear();
                    foreach (var variable in mVariablesBurned)
                        mVariables[variable.Key] = variable.Value;
                    StopThreads();
                    mOutputs = 0;
                    foreach (var axis in mAxes)
                    {
                        axis.MotorOff = true;
                        axis.Tracking = axis.Independent = axis.Jogging = false;
                    }
                    return null;
                case "BN":
                    // Accepted without effect; on a real controller BN burns parameters to
                    // non-volatile memory.
                    return null;
            }
            throw Error(1);
        }

        private void StopThreads()
        {
            for (int thread = 0; thread < mThreads.Length; thread++)
                mThreads[thread] = -1;
        }

        /// <summary>
        /// The line after a label of the program.
        /// </summary>
        private int Label(string label)
        {
            int line = Array.FindIndex(mLines, l => Regex.IsMatch(l, "^#" + Regex.Escape(label) + @"\b"));
            if (line < 0)
                throw Error(52);
            return line + 1;
        }

        /// <summary>
        /// Runs a program thread for one sample: up to 20 statements, until a wait (WT, AM) or its end (EN). IF/ELSE/
        /// ENDIF, JP and any command are understood; an error ends the thread.
        /// </summary>
        private void RunThread(int thread)
        {
            for (int count = 0; count < 20 && mThreads[thread] >= 0; count++)
            {
                if (mTime < mThreadWait[thread] || (mThreadWaitMotion[thread] && mAxes.Any(Moving)))
                    return;
                mThreadWaitMotion[thread] = false;
                int line = mThreads[thread];
                if (line >= mLines.Length)
                {
                    mThreads[thread] = -1;
                    return;
                }
                mThreads[thread] = line + 1;
                string statement = mLines[line].Split('\'')[0].Trim();
                string code = statement.Length >= 2 ? statement.Substring(0, 2).ToUpperInvariant() : statement;
                string args = statement.Length > 2 ? statement.Substring(2).Trim() : "";
                try
                {
                    if (statement.Length == 0 || statement.StartsWith("#"))
                        continue;
                    if (statement == "EN")
                        mThreads[thread] = -1;
                    else if (code == "WT")
                        mThreadWait[thread] = mTime + Number(args, 0, 2147483647) / 1000.0;
                    else if (statement == "AM")
                        mThreadWaitMotion[thread] = true;
                    else if (code == "JP")
                    {
                        string[] jump = SplitArgs(args);
                        if (jump.Length < 2 || Evaluate(jump[1]) != 0)
                            mThreads[thread] = Label(jump[0].TrimStart('#'));
                    }
                    else if (code == "IF")
                    {
                        if (Evaluate(args) == 0)
                            mThreads[thread] = SkipBlock(line + 1, true);
                    }
                    else if (statement == "ELSE")
                        mThreads[thread] = SkipBlock(line + 1, false);
                    else if (statement != "ENDIF")
                        foreach (string part in statement.Split(';'))
                            Execute(part.Trim());
                }
                catch (ArgumentException)
                {
                    mThreads[thread] = -1;
                }
            }
        }

        /// <summary>
        /// The line after the ENDIF (or, taking an ELSE, after the ELSE) that closes the block starting at a line.
        /// </summary>
        private int SkipBlock(int line, bool takeElse)
        {
            for (int depth = 0; line < mLines.Length; line++)
            {
                string statement = mLines[line].Split('\'')[0].Trim().ToUpperInvariant();
                if (statement.StartsWith("IF"))
                    depth++;
                else if (statement == "ENDIF" && depth-- == 0)
                    return line + 1;
                else if (statement == "ELSE" && depth == 0 && takeElse)
                    return line + 1;
            }
            return line;
        }

        private ArgumentException Error(int code)
        {
            mError = code;
            return new ArgumentException();
        }

        private double Variable(string name)
        {
            return mVariables.TryGetValue(name, out double value) ? value : 0;
        }

        private static string[] SplitArgs(string args)
        {
            return Regex.Split(args, ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)").Select(a => a.Trim()).ToArray();
        }

        private double Number(string text, double min, double max)
        {
            double value = Evaluate(text);
            if (value < min || value > max)
                throw Error(6);
            return value;
        }

        /// <summary>
        /// Axes named by letters ("ABD"), or all when none.
        /// </summary>
        private IEnumerable<Axis> Selected(string args)
        {
            if (args.Length == 0)
                return mAxes;
            if (args.Any(c => "ABCD".IndexOf(char.ToUpperInvariant(c)) < 0))
                throw Error(4);
            return args.Select(c => mAxes[char.ToUpperInvariant(c) - 'A']);
        }

        /// <summary>
        /// One value per axis, A to D; an empty field leaves its axis alone.
        /// </summary>
        private void ForValues(string args, Action<Axis, double> set, double min = double.MinValue, double max = double.MaxValue)
        {
            string[] values = SplitArgs(args);
            if (values.Length > AxisCount)
                throw Error(4);
            for (int i = 0; i < values.Length; i++)
                if (values[i].Length > 0)
                    set(mAxes[i], Number(values[i], min, max));
        }

        private string Report(Func<Axis, double> value, string format)
        {
            return " " + string.Join(", ", mAxes.Select(a => Math.Round(value(a), 4).ToString(format, CultureInfo.InvariantCulture)));
        }

        private static string Format(double value)
        {
            return " " + value.ToString("0.0000", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Evaluates left to right, as the controller does: numbers, variables, operands (_TPA, _XQ0, @IN[5], TIME),
        /// + - * / and comparisons, with parentheses.
        /// </summary>
        private double Evaluate(string text)
        {
            int position = 0;
            double value = Expression(text.Replace(" ", ""), ref position);
            if (position != text.Replace(" ", "").Length)
                throw Error(4);
            return value;
        }

        private double Expression(string text, ref int position)
        {
            double value = Term(text, ref position);
            while (position < text.Length && text[position] != ')')
            {
                Match op = Regex.Match(text.Substring(position), @"^(<=|>=|<>|[-+*/=<>&|])");
                if (!op.Success)
                    throw Error(4);
                position += op.Length;
                double right = Term(text, ref position);
                switch (op.Value)
                {
                    case "+": value += right; break;
                    case "-": value -= right; break;
                    case "*": value *= right; break;
                    case "/": value = right == 0 ? throw Error(6) : value / right; break;
                    case "=": value = value == right ? 1 : 0; break;
                    case "<": value = value < right ? 1 : 0; break;
                    case ">": value = value > right ? 1 : 0; break;
                    case "<=": value = value <= right ? 1 : 0; break;
                    case ">=": value = value >= right ? 1 : 0; break;
                    case "<>": value = value != right ? 1 : 0; break;
                    case "&": value = (value != 0 && right != 0) ? 1 : 0; break;
                    case "|": value = (value != 0 || right != 0) ? 1 : 0; break;
                }
            }
            return value;
        }

        private double Term(string text, ref int position)
        {
            if (position >= text.Length)
                throw Error(4);
            if (text[position] == '-')
            {
                position++;
                return -Term(text, ref position);
            }
            if (text[position] == '(')
            {
                position++;
                double inner = Expression(text, ref position);
                if (position >= text.Length || text[position] != ')')
                    throw Error(4);
                position++;
                return inner;
            }
            Match token = Regex.Match(text.Substring(position), @"^(\d+\.?\d*|\.\d+|@(IN|OUT)\[\d+\]|_[A-Z]{2}[A-D0-7]?|[A-Za-z][A-Za-z0-9]{0,7})");
            if (!token.Success)
                throw Error(4);
            position += token.Length;
            string t = token.Value;
            if (char.IsDigit(t[0]) || t[0] == '.')
                return double.Parse(t, CultureInfo.InvariantCulture);
            if (t.StartsWith("@"))
            {
                int n = int.Parse(Regex.Match(t, @"\d+").Value) - 1;
                return n < 0 || n > 7 ? throw Error(6) : ((t.StartsWith("@IN") ? mInputs : mOutputs) >> n) & 1;
            }
            if (t == "TIME")
                return Math.Floor(mTime * 1e6 / mSampleUs);
            if (!t.StartsWith("_"))
                return Variable(t);
            string operand = t.Substring(1, 2);
            if (operand == "TM")
                return mSampleUs;
            if (operand == "XQ")
                return mThreads[t.Length > 3 ? t[3] - '0' : 0];
            if (t.Length < 4 || t[3] < 'A' || t[3] > 'D')
                throw Error(4);
            Axis axis = mAxes[t[3] - 'A'];
            switch (operand)
            {
                case "TP": return Math.Round(axis.Motor);
                case "RP": return Math.Round(axis.Reference);
                case "TE": return Math.Round(axis.Reference - axis.Motor);
                case "TT": return axis.Torque;
                case "TV": return Math.Round(axis.MotorVelocity);
                case "SC": return axis.StopCode;
                case "MO": return axis.MotorOff ? 1 : 0;
                case "BG": return Moving(axis) ? 1 : 0;
                case "LF": return (Switches(axis) >> 3) & 1;
                case "LR": return (Switches(axis) >> 2) & 1;
                case "TL": return axis.TorqueLimit;
                case "AC": return axis.Accel;
                case "DC": return axis.Decel;
                case "SP": return axis.Speed;
            }
            throw Error(4);
        }

        private bool UpperActive(Axis axis)
        {
            return axis.Strut && (axis.Physical >= UpperSwitch) == (mLimitPolarity < 0);
        }

        private bool LowerActive(Axis axis)
        {
            return axis.Strut && (axis.Physical <= LowerSwitch) == (mLimitPolarity < 0);
        }

        /// <summary>
        /// Switch byte: bit 3 forward limit (the upper switch), bit 2 reverse limit (the lower one), each 0 while
        /// active, bit 1 home.
        /// </summary>
        private byte Switches(Axis axis)
        {
            return (byte)((UpperActive(axis) ? 0 : 8) | (LowerActive(axis) ? 0 : 4) | 2);
        }

        private static bool Moving(Axis axis)
        {
            return axis.Independent || axis.Jogging || axis.Velocity != 0;
        }

        /// <summary>
        /// Integrates every axis sample by sample up to now (at most five seconds are caught up).
        /// </summary>
        private void Advance()
        {
            double now = mClock.Elapsed.TotalSeconds;
            double dt = mSampleUs / 1e6;
            if (now - mTime > 5)
                mTime = now - 5;
            while (mTime + dt <= now)
            {
                mTime += dt;
                mSampleNumber++;
                foreach (var axis in mAxes)
                    Step(axis, dt);
                for (int thread = 0; thread < mThreads.Length; thread++)
                    RunThread(thread);
            }
            bool center = Math.Abs(Math.IEEERemainder(mAxes[3].Physical, TurnCounts)) < CenterWindow;
            mInputs = (byte)(center ? mInputs & ~0x40 : mInputs | 0x40);
        }

        private void Step(Axis axis, double dt)
        {
            if (axis.MotorOff)
            {
                axis.Reference = axis.Target = axis.Motor;
                axis.Velocity = axis.MotorVelocity = axis.Torque = 0;
                return;
            }
            if (axis.Jogging)
                axis.Velocity = Approach(axis.Velocity, axis.Jog, (Math.Abs(axis.Jog) > Math.Abs(axis.Velocity) ? axis.Accel : axis.Decel) * dt);
            else if (axis.Tracking || axis.Independent)
                Profile(axis, dt);
            else
                axis.Velocity = Approach(axis.Velocity, 0, axis.Decel * dt);

            // Motion into an active limit switch is stopped.
            double upward = axis.Sign * axis.Velocity;
            if ((upward > 0 && UpperActive(axis)) || (upward < 0 && LowerActive(axis)))
            {
                axis.Velocity = 0;
                axis.Independent = axis.Jogging = false;
                axis.StopCode = (byte)(upward > 0 ? 2 : 3);
            }
            axis.Reference += axis.Velocity * dt;
            if (axis.Independent && axis.Reference == axis.Target && axis.Velocity == 0)
            {
                axis.Independent = false;
                axis.StopCode = 1;
            }

            // The motor follows the reference unless a hard stop holds it; torque carries the strut's load and the
            // following error, up to the torque limit.
            double last = axis.Motor;
            axis.Motor += (axis.Reference - axis.Motor) * Follow;
            axis.Physical = (axis.Motor - axis.Offset) * axis.Sign;
            if (axis.Strut && (axis.Physical < 0 || axis.Physical > Stroke))
            {
                axis.Physical = Math.Max(0, Math.Min(Stroke, axis.Physical));
                axis.Motor = axis.Physical * axis.Sign + axis.Offset;
            }
            axis.MotorVelocity = (axis.Motor - last) / dt;
            double torque = (axis.Strut ? StrutLoad : 0) + (axis.Reference - axis.Motor) * Stiffness;
            axis.Torque = Math.Max(-axis.TorqueLimit, Math.Min(axis.TorqueLimit, torque));
        }

        /// <summary>
        /// Trapezoidal profile toward the target with the axis's acceleration, deceleration and speed.
        /// </summary>
        private static void Profile(Axis axis, double dt)
        {
            double distance = axis.Target - axis.Reference;
            double direction = Math.Sign(distance);
            if (Math.Abs(distance) < 1 && Math.Abs(axis.Velocity) <= axis.Decel * dt)
            {
                axis.Reference = axis.Target;
                axis.Velocity = 0;
                return;
            }
            bool braking = axis.Velocity * direction > 0 && axis.Velocity * axis.Velocity / (2 * axis.Decel) >= Math.Abs(distance);
            if (braking || axis.Velocity * direction < 0)
                axis.Velocity = Approach(axis.Velocity, 0, axis.Decel * dt);
            else
                axis.Velocity = Approach(axis.Velocity, direction * axis.Speed, axis.Accel * dt);
            if (Math.Abs(axis.Velocity * dt) > Math.Abs(distance) && axis.Velocity * direction > 0)
                axis.Velocity = distance / dt;
        }

        private static double Approach(double value, double target, double step)
        {
            return value < target ? Math.Min(target, value + step) : Math.Max(target, value - step);
        }

        private byte[] BuildRecord()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(new byte[] { 0x80, 0x0F, 156, 0 });
                writer.Write(mSampleNumber);
                writer.Write(mInputs);
                writer.Write(new byte[9]);
                writer.Write(mOutputs);
                writer.Write(new byte[9]);
                writer.Write((byte)mError);
                writer.Write((byte)(mThreads.Any(t => t >= 0) ? 0x80 : 0));
                writer.Write(new byte[16]);
                foreach (var axis in mAxes)
                {
                    writer.Write((ushort)((Moving(axis) ? 0x8000 : 0) | (axis.Velocity < 0 ? 0x80 : 0) | (axis.MotorOff ? 1 : 0)));
                    writer.Write(Switches(axis));
                    writer.Write(axis.StopCode);
                    writer.Write((int)Math.Round(axis.Reference));
                    writer.Write((int)Math.Round(axis.Motor));
                    writer.Write((int)Math.Round(axis.Reference - axis.Motor));
                    writer.Write(0);
                    writer.Write((int)Math.Round(axis.MotorVelocity));
                    writer.Write((short)Math.Round(axis.Torque * 32767 / 9.998));
                    writer.Write((ushort)0);
                }
                return stream.ToArray();
            }
        }
    }
}
