using System;
using System.Collections.Generic;
using System.Linq;

namespace PlatformCommon.Remote
{
    /// <summary>
    /// RemoteHostManager handles managing registered remote hosts.
    /// </summary>
    public static class RemoteHostManager
    {
        public static event RemoteHostEventHandler HostAdded;
        public static event RemoteHostEventHandler HostRemoved;

        public static List<RemoteHostItem> Hosts;

        public static void OnHostAdded(RemoteHostItem remoteHostItem)
        {
            if (HostAdded != null) { HostAdded(remoteHostItem); }
        }

        public static void OnHostRemoved(RemoteHostItem remoteHostItem)
        {
            if (HostRemoved != null) { HostRemoved(remoteHostItem); }
        }

        /// <summary>
        /// Start the manager using a list of remote host items.
        /// </summary>
        /// <param name="remoteHostItems">An enumerable list of remote host items.</param>
        public static void Start(List<RemoteHostItem> remoteHostItems)
        {
            // Start always replaces the list, so hosts added before a second Start are dropped
            // without HostRemoved events. A null argument leaves an empty list.
            Hosts = new List<RemoteHostItem>();
                       
            if (remoteHostItems != null)
            {
                foreach (var remoteHostItem in remoteHostItems)
                {
                    // Going through AddHost raises HostAdded once per initial host.
                    AddHost(remoteHostItem);
                }
            }
        }

        /// <summary>
        /// Stop the manager.
        /// </summary>
        public static void Stop()
        {
           
        }

        /// <summary>
        /// Add a host to the list of remote hosts.
        /// </summary>
        /// <param name="remoteHostItem">A valid remote host item.</param>
        public static void AddHost(RemoteHostItem remoteHostItem)
        {
            // Hosts is only created by Start, so calling this before Start throws. The host is
            // appended before HostAdded fires, so handlers already see it in the list.
            Hosts.Add(remoteHostItem);
            OnHostAdded(remoteHostItem);
        }

        /// <summary>
        /// Add a host to the list of remote hosts using individual parameters.
        /// </summary>
        /// <param name="name">The host name.</param>
        /// <param name="address">The host address.</param>
        /// <param name="port">The host port.</param>
        public static void AddHost(string name, string address, string port)
        {
            // Builds the item from the three strings and then does the same as the other overload:
            // append, then raise HostAdded.
            var hostItem = new RemoteHostItem(name, address, port);
            Hosts.Add(hostItem);
            OnHostAdded(hostItem);
        }

        /// <summary>
        /// Remove a remote host by its unique name.
        /// </summary>
        /// <param name="name">The remote host name.</param>
        public static void RemoveHostByName(string name)
        {
            // Iterates over a copy so removing from Hosts inside the loop does not invalidate the
            // enumerator. Every host with a matching name is removed and gets its own HostRemoved
            // event, not just the first.
            foreach (var host in Hosts.ToList())
            {
                // Equals is ordinal and case-sensitive here; a host whose name is null throws at
                // this point.
                if (host.name.Equals(name))
                {
                    Hosts.Remove(host);
                    OnHostRemoved(host);
                }
            }
        }

        /// <summary>
        /// Remove a remote host using its remote host item.
        /// </summary>
        /// <param name="remoteHostItem">The remote host item.</param>
        public static void RemoveHost(RemoteHostItem remoteHostItem)
        {
            // HostRemoved is raised even if the item was not in the list and nothing was removed.
            Hosts.Remove(remoteHostItem);
            OnHostRemoved(remoteHostItem);
        }

        /// <summary>
        /// Move a remote host in the list in the supplied direction. 
        /// </summary>
        /// <param name="remoteHostItem">The remote host to move.</param>
        /// <param name="direction">The direction of movement. Up or down.</param>
        public static void Move(RemoteHostItem remoteHostItem, MoveDirection direction)
        { Hosts.Move(Hosts.IndexOf(remoteHostItem), direction); }
    }
}
