/*
 * Keeps one fault entry per member of a faults enum, keyed by the member's name, and tracks
 * whether each is active, latched or bypassed. Causes call SetFault to raise or release a fault. A
 * raise on an inactive fault stamps its time and cause names, appends a log entry and then fires
 * FaultEvent. A release works only on faults that are neither latched nor marked without
 * AutoClear; others wait for ClearAllFault. One lock on the item dictionary also guards the log,
 * and GenerateFaults must run before any key is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace PlatformCommon
{
    /// <summary>
    /// Describes a fault, put on the members of a faults enum.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class FaultAttributes : System.Attribute
    {
        public string DisplayName { get; set; }
        public string Abbreviation { get; set; }
        public string Description { get; set; }
        public bool Safety { get; set; }
        /// <summary>
        /// The fault clears itself once its cause is gone; otherwise it waits for ClearAllFault.
        /// </summary>
        public bool AutoClear { get; set; } = true;
    }

    /// <summary>
    /// Names of what caused a fault (e.g. the jammed servos), read when the fault is raised.
    /// </summary>
    public class FaultItemExtraData
    {
        /// <summary>
        /// May be null; GetNames then returns null, as it also does when the function returns null.
        /// </summary>
        private readonly Func<IEnumerable<string>> mNames;

        public FaultItemExtraData(Func<IEnumerable<string>> names)
        {
            mNames = names;
        }

        /// <summary>
        /// Runs the function on each call, so SetFault captures the names as they are at the moment
        /// of the raise.
        /// </summary>
        public string[] GetNames()
        {
            return mNames?.Invoke()?.ToArray();
        }
    }

    public class FaultItem
    {
        public string Key;
        public FaultAttributes Attributes;
        /// <summary>
        /// Active is what IsFault and IsAnyCriticalFault report; Latched keeps it active against a
        /// release by SetFault until ClearAllFault or a bypass.
        /// </summary>
        public bool Active;
        public bool Latched;
        public bool Bypass;
        /// <summary>
        /// Local time of the raise that made the fault active; a repeat raise while active leaves
        /// it unchanged.
        /// </summary>
        public DateTime Time;
        public string[] ExtraData;
    }

    public class FaultEventItem
    {
        public string Key;
        public DateTime Time;
        public string[] ExtraData;
    }

    public delegate void FaultEventHandler(FaultEventItem item);

    /// <summary>
    /// The platform's faults, generated from a faults enum: set and cleared by their causes, bypassed, and
    /// recorded when raised.
    /// </summary>
    public class FaultManager
    {
        private readonly Dictionary<string, FaultItem> mItems = new Dictionary<string, FaultItem>();
        /// <summary>
        /// One entry per raise, in order; nothing in this class removes entries.
        /// </summary>
        private readonly List<FaultEventItem> mEvents = new List<FaultEventItem>();

        public event FaultEventHandler FaultEvent;

        public void GenerateFaults(Type faultsEnum)
        {
            lock (mItems)
            {
                // Public static fields of an enum type are its members; a name already present
                // gets a fresh item, dropping its state.
                foreach (FieldInfo field in faultsEnum.GetFields(BindingFlags.Public | BindingFlags.Static))
                    mItems[field.Name] = new FaultItem { Key = field.Name, Attributes = field.GetCustomAttribute<FaultAttributes>() ?? new FaultAttributes { DisplayName = field.Name } };
            }
        }

        public FaultItem[] Items
        {
            get { lock (mItems) return mItems.Values.ToArray(); }
        }

        private FaultItem Get(Enum key)
        {
            FaultItem item;
            // Callers hold the lock. A value with no named member (a cast number, say) finds
            // nothing, so the caller does nothing.
            mItems.TryGetValue(key.ToString(), out item);
            return item;
        }

        public void SetBypass(Enum key, bool bypass)
        {
            lock (mItems)
            {
                FaultItem item = Get(key);
                if (item == null)
                    return;
                item.Bypass = bypass;
                // Turning bypass on also drops the fault at once; while bypassed SetFault ignores
                // it.
                if (bypass)
                    item.Active = item.Latched = false;
            }
        }

        /// <summary>
        /// Raises a fault (active) or lets it go (not active). A latched fault, or one without AutoClear, stays
        /// until ClearAllFault.
        /// </summary>
        public void SetFault(Enum key, bool active = true, FaultItemExtraData extraData = null, bool latch = true)
        {
            FaultEventItem raised = null;
            lock (mItems)
            {
                FaultItem item = Get(key);
                if (item == null || item.Bypass)
                    return;
                if (active)
                {
                    // latch defaults to true, so a raise sticks until ClearAllFault unless the
                    // caller passes false; a later raise with latch false does not unlatch it.
                    item.Latched |= latch;
                    if (!item.Active)
                    {
                        item.Active = true;
                        item.Time = DateTime.Now;
                        item.ExtraData = extraData?.GetNames();
                        raised = new FaultEventItem { Key = item.Key, Time = item.Time, ExtraData = item.ExtraData };
                        mEvents.Add(raised);
                    }
                }
                else if (item.Active && !item.Latched && item.Attributes.AutoClear)
                {
                    item.Active = false;
                }
            }
            // Fired after the lock is released, and only for the raise that made the fault active.
            if (raised != null)
                FaultEvent?.Invoke(raised);
        }

        public void ClearAllFault()
        {
            lock (mItems)
            {
                foreach (FaultItem item in mItems.Values)
                    item.Active = item.Latched = false;
            }
        }

        public bool IsFault(Enum key)
        {
            lock (mItems)
                return Get(key)?.Active == true;
        }

        /// <summary>
        /// Any fault is active: the platform may not be enabled.
        /// </summary>
        public bool IsAnyCriticalFault
        {
            // Counts every active fault, whatever its Safety flag.
            get { lock (mItems) return mItems.Values.Any(i => i.Active); }
        }

        public string GetCriticalFaultString()
        {
            // Each doubled ampersand in a display name becomes one: "A && B" reads "A & B".
            lock (mItems)
                return string.Join(", ", mItems.Values.Where(i => i.Active).Select(i => i.Attributes.DisplayName.Replace("&&", "&")));
        }

        public string GetLogCSV()
        {
            var csv = new StringBuilder("Time,Fault,ExtraData\r\n");
            lock (mItems)
            {
                // Row: time to the millisecond, key, then cause names joined by commas inside
                // quotes, e.g. names X and Y give ,Key,"X,Y"; no names give "".
                foreach (FaultEventItem item in mEvents)
                    csv.Append(item.Time.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append(',').Append(item.Key).Append(",\"").Append(item.ExtraData == null ? "" : string.Join(",", item.ExtraData)).Append("\"\r\n");
            }
            return csv.ToString();
        }
    }
}
