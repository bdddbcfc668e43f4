/*
 * Keeps the sessions of this run and tells listeners when one is added or changed. Add stores the
 * item under a lock and raises SessionAdded after the lock is released. Update stores nothing and
 * only raises SessionUpdated, so a caller changes the listed item in place first, for example with
 * SessionItem.Update. Items hands out a copy of the list.
 */
using System.Collections.Generic;

namespace PlatformCommon
{
    /// <summary>
    /// One row of the sessions table: an active-motion session's start and totals, as shown.
    /// </summary>
    public class SessionItem
    {
        public string Start;
        public string Duration;
        public string Respawns;
        public string Crashes;
        public string Syncs;
        public string Distance;
        public string Temperature;

        public SessionItem(string start, string duration, string respawns, string crashes, string syncs, string distance, string temperature)
        {
            Start = start;
            Duration = duration;
            Respawns = respawns;
            Crashes = crashes;
            Syncs = syncs;
            Distance = distance;
            Temperature = temperature;
        }

        /// <summary>
        /// Copies every column from the given item, so the object already in the list keeps its
        /// identity.
        /// </summary>
        public void Update(SessionItem item)
        {
            Start = item.Start;
            Duration = item.Duration;
            Respawns = item.Respawns;
            Crashes = item.Crashes;
            Syncs = item.Syncs;
            Distance = item.Distance;
            Temperature = item.Temperature;
        }

        public string[] ToArray()
        {
            // Same column order as the constructor's parameters.
            return new[] { Start, Duration, Respawns, Crashes, Syncs, Distance, Temperature };
        }
    }

    public delegate void SessionEventHandler(SessionItem item);

    /// <summary>
    /// The sessions of this run, newest last.
    /// </summary>
    public class SessionManager
    {
        private readonly List<SessionItem> mItems = new List<SessionItem>();

        public event SessionEventHandler SessionAdded;
        public event SessionEventHandler SessionUpdated;

        public SessionItem Add(SessionItem item)
        {
            // There is no duplicate check, so adding the same item twice lists it twice.
            lock (mItems)
                mItems.Add(item);
            SessionAdded?.Invoke(item);
            return item;
        }

        public void Update(SessionItem item)
        {
            SessionUpdated?.Invoke(item);
        }

        public SessionItem[] Items
        {
            get { lock (mItems) return mItems.ToArray(); }
        }
    }
}
