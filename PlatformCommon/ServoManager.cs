/*
 * Holds the platform's servo axes in the order added, the tuning sets they draw from and a bounded
 * history of per-servo samples. Add gives each servo an index and the current tuning for its kind,
 * and the tuning setters swap the tuning on every servo of that kind. The IsAny, GetAll and SetAll
 * members apply a query or command to all servos or only the linear ones. AddSample appends
 * comma-separated rows that GetLogCSV joins under a header built from the servo names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PlatformCommon
{
    /// <summary>
    /// The platform's servos (axes in the order added), their tunings and a history of samples.
    /// </summary>
    public class ServoManager
    {
        /// <summary>
        /// Guards only mSamples and mSampleLimit, so AddSample, SetSampleLimit and GetLogCSV can
        /// run on different threads.
        /// </summary>
        private readonly object mLock = new object();
        private readonly List<ServoTuning> mTunings = new List<ServoTuning>();
        /// <summary>
        /// Oldest row first. AddSample trims it to mSampleLimit rows.
        /// </summary>
        private readonly Queue<string> mSamples = new Queue<string>();
        /// <summary>
        /// Started at construction, so sample times are seconds since then.
        /// </summary>
        private readonly System.Diagnostics.Stopwatch mWatch = System.Diagnostics.Stopwatch.StartNew();
        private int mSampleLimit;

        public List<ServoItem> Items { get; } = new List<ServoItem>();
        public ServoTuning LinearTuning { get; private set; }
        public ServoTuning RotationTuning { get; private set; }

        public ServoManager(int samples)
        {
            mSampleLimit = samples;
        }

        public int Count
        {
            get { return Items.Count; }
        }

        public IEnumerable<ServoTuning> TuningItems
        {
            get { return mTunings; }
        }

        public void Add(ServoItem item)
        {
            // A negative index becomes the servo's position in Items: with two servos already
            // held, the next one gets index 2.
            if (item.Index < 0)
            {
                item.Index = Items.Count;
            }
            // Takes whatever tuning is current for the kind, which is null until the matching
            // tuning setter has run.
            item.Tuning = item.IsType(ServoType.Linear) ? LinearTuning : RotationTuning;
            Items.Add(item);
        }

        public ServoItem Get(string name)
        {
            return Items.FirstOrDefault(s => s.Name == name);
        }

        public ServoItem GetByIndex(int index)
        {
            return Items.FirstOrDefault(s => s.Index == index);
        }

        public int GetIndexFromName(string name)
        {
            return Get(name)?.Index ?? -1;
        }

        public int GetCountByType(ServoType type)
        {
            return Items.Count(s => s.IsType(type));
        }

        /// <summary>
        /// The index-th servo of a kind, counted from the last one when reverseOrder is set; null if none.
        /// </summary>
        public ServoItem GetTypeByIndex(int index, ServoType type, bool reverseOrder = false)
        {
            var ofType = OfType(type, reverseOrder);
            // Out-of-range indexes give null instead of throwing. Example: with linear A, rotation
            // B, linear C and linear D added in that order, linear index 0 in reverse order is D
            // and index 2 is A.
            return index >= 0 && index < ofType.Count ? ofType[index] : null;
        }

        public int IndexOfType(ServoItem item, bool reverseOrder)
        {
            // Returns -1 when the servo is not held here.
            return OfType(item.Configuration.Type, reverseOrder).IndexOf(item);
        }

        private List<ServoItem> OfType(ServoType type, bool reverseOrder)
        {
            // A new filtered list on each call, so reversing it leaves Items unchanged.
            var ofType = Items.Where(s => s.IsType(type)).ToList();
            if (reverseOrder)
            {
                ofType.Reverse();
            }
            return ofType;
        }

        public void AddTuning(ServoTuning tuning)
        {
            mTunings.Add(tuning);
        }

        public void ClearTuning()
        {
            mTunings.Clear();
        }

        public ServoTuning GetTuningFromKey(string key)
        {
            return mTunings.FirstOrDefault(t => t.Key == key);
        }

        public void SetLinearTuningByKey(string key)
        {
            // An unknown key keeps the previous tuning but still applies it again to every linear
            // servo.
            LinearTuning = GetTuningFromKey(key) ?? LinearTuning;
            foreach (var servo in Items.Where(s => s.IsType(ServoType.Linear)))
            {
                servo.Tuning = LinearTuning;
            }
        }

        public void SetRotationTuningByKey(string key)
        {
            // Rotary and Roll share the Rotation value, so those servos are included. An unknown
            // key keeps the previous tuning.
            RotationTuning = GetTuningFromKey(key) ?? RotationTuning;
            foreach (var servo in Items.Where(s => s.IsType(ServoType.Rotation)))
            {
                servo.Tuning = RotationTuning;
            }
        }

        public bool IsAnyEnabled()
        {
            return Items.Any(s => s.Output.Enable);
        }

        public bool IsAnyInputEnabled()
        {
            return Items.Any(s => s.Input.Enable);
        }

        public bool IsAnyMoving()
        {
            return Items.Any(s => s.Output.Moving);
        }

        public bool IsAnyWaiting()
        {
            return Items.Any(s => s.IsWaitingForward() || s.IsWaitingReverse());
        }

        public bool IsAnyJammed(bool attract)
        {
            return Items.Any(s => s.IsJammed());
        }

        public bool IsAnyErrored(bool attract)
        {
            return Items.Any(s => s.IsErrored());
        }

        public bool IsAnyUnsynced()
        {
            return Items.Any(s => s.IsUnsynced());
        }

        public IEnumerable<string> GetAllJammedNames()
        {
            return Items.Where(s => s.IsJammed()).Select(s => s.Name).ToList();
        }

        public IEnumerable<string> GetAllErroredNames()
        {
            return Items.Where(s => s.IsErrored()).Select(s => s.Name).ToList();
        }

        public IEnumerable<string> GetAllUnsyncedNames()
        {
            return Items.Where(s => s.IsUnsynced()).Select(s => s.Name).ToList();
        }

        public void SetAllInputEnable(bool enable)
        {
            Items.ForEach(s => s.SetInputEnable(enable));
        }

        public void SetAllInputMode(ServoMode mode)
        {
            Items.ForEach(s => s.SetInputMode(mode));
        }

        public void SetAllParamSafe(bool keepRatio)
        {
            Items.ForEach(s => s.SetParamSafe(keepRatio));
        }

        public void SetAllSettleRatioInitial()
        {
            Items.ForEach(s => s.SetSettleRatioInitial());
        }

        public void SetAllLinearAbsoluteInchesCalibrate(bool down)
        {
            Linear.ForEach(s => s.SetLinearAbsoluteInchesCalibrate(down));
        }

        public void SetAllLinearAbsoluteInchesShip(bool reverse)
        {
            Linear.ForEach(s => s.SetLinearAbsoluteInchesShip(reverse));
        }

        public void SetAllLinearCalibrationInches(double calibrationInches, double centerInches)
        {
            Linear.ForEach(s => s.SetLinearCalibrationInches(calibrationInches, centerInches));
        }

        public void SetAllLinearTorqueOffsetCurrent()
        {
            Linear.ForEach(s => s.SetTorqueOffsetCurrent());
        }

        public void SetAllLinearWaitingLimit(bool reverse, bool waiting)
        {
            Linear.ForEach(s => s.SetLinearWaitingLimit(reverse, waiting));
        }

        public void SetAllLinearWaitingLimitReset()
        {
            // Runs over every servo, not only linear ones, and clears both the forward and the
            // reverse flag.
            Items.ForEach(s => { s.SetLinearWaitingLimit(false, false); s.SetLinearWaitingLimit(true, false); });
        }

        /// <summary>
        /// The shortest travel the struts measured, so that every strut fits the calibration.
        /// </summary>
        public double GetAllLinearCalibrationResult()
        {
            // Zero with no linear servos. Example: struts measuring 10.2, 10.0 and 10.1 inches
            // give 10.0.
            return Linear.Count == 0 ? 0 : Linear.Min(s => s.CalibrationResult);
        }

        public double GetAllTemperatureMax()
        {
            // Zero when there are no servos.
            return Items.Count == 0 ? 0 : Items.Max(s => s.Output.Temperature);
        }

        public void SetSampleLimit(int samples)
        {
            lock (mLock)
            {
                mSampleLimit = samples;
            }
        }

        /// <summary>
        /// Adds a history row: time, then each servo's command, reference, encoder, error and torque.
        /// </summary>
        public void AddSample()
        {
            // The row starts with elapsed seconds to three decimals, then five columns per servo
            // in Items order.
            var row = new StringBuilder(mWatch.Elapsed.TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture));
            foreach (var s in Items)
            {
                row.Append(string.Format(CultureInfo.InvariantCulture, ",{0},{1},{2},{3},{4:0.000}", s.Input.PositionAbsolute, s.Output.Reference, s.Output.Encoder, s.Output.Error, s.Output.Torque));
            }
            lock (mLock)
            {
                mSamples.Enqueue(row.ToString());
                // Drops the oldest rows until the count is within the limit. With a limit of 3 the
                // fourth row pushes out the first, and a limit of zero or less leaves the history
                // empty.
                while (mSamples.Count > Math.Max(0, mSampleLimit))
                {
                    mSamples.Dequeue();
                }
            }
        }

        public string GetLogCSV()
        {
            var csv = new StringBuilder("Time");
            foreach (var s in Items)
            {
                // Header columns follow the current Items order and names, five per servo,
                // matching the values AddSample writes.
                csv.Append(string.Format(",{0} Command,{0} Reference,{0} Encoder,{0} Error,{0} Torque", s.Name));
            }
            lock (mLock)
            {
                foreach (string row in mSamples)
                {
                    // Each row goes on its own line after the header, with no newline after the
                    // last row.
                    csv.AppendLine().Append(row);
                }
            }
            return csv.ToString();
        }

        private List<ServoItem> Linear
        {
            // Rebuilt on each read, so the SetAll linear methods act on the servos held at the
            // time of the call.
            get { return Items.Where(s => s.IsType(ServoType.Linear)).ToList(); }
        }
    }
}
