/*
 * Defines the plain message objects and helpers of the remote link: the delegates for its events,
 * the field separator, a list reordering helper, and one class for each kind of data exchanged,
 * such as hosts, platforms, presets, profile values, actions, state, connection and interlock.
 * Every value in the message classes is a string, so numbers and flags stay in text form until a
 * reader parses them. Apart from the extension method, the types hold data and have no behaviour.
 */
using System.Collections.Generic;

namespace PlatformCommon.Remote
{
    /// <summary>
    /// The handler takes object, so RemoteClient's received text arrives as an object, and a
    /// handler checks the type before using it.
    /// </summary>
    public delegate void RemoteClientManagerEventHandler(object item);
    public delegate void RemoteHostEventHandler(RemoteHostItem item);

    public static class RemoteConstants
    {
        /// <summary>
        /// Joins a message's name and fields on one line.
        /// </summary>
        public const string Separator = "|";
    }

    public enum MoveDirection
    {
        Up,
        Down,
    }

    public static class RemoteExtensions
    {
        /// <summary>
        /// Swaps the item at index with its neighbour above or below; nothing happens at either end or for index -1.
        /// </summary>
        public static void Move<T>(this List<T> list, int index, MoveDirection direction)
        {
            // With three items and index 2, Down gives other = 3, which is out of range, so the
            // list is unchanged. Up swaps items 2 and 1.
            int other = direction == MoveDirection.Up ? index - 1 : index + 1;
            if (index < 0 || index >= list.Count || other < 0 || other >= list.Count)
                return;
            T item = list[index];
            list[index] = list[other];
            list[other] = item;
        }
    }

    /// <summary>
    /// A remote host as kept in the settings: a program whose remote server listens at address and port.
    /// </summary>
    public class RemoteHostItem
    {
        public string name;
        public string address;
        /// <summary>
        /// Kept as text; nothing here parses it.
        /// </summary>
        public string port;

        public RemoteHostItem() { }

        public RemoteHostItem(string name, string address, string port)
        {
            this.name = name;
            this.address = address;
            this.port = port;
        }

        public override string ToString()
        {
            // Name Lab, address host1 and port 9000 give Lab (host1:9000).
            return name + " (" + address + ":" + port + ")";
        }
    }

    public class RemotePlatformItem
    {
        public string name;
        public string key;

        public RemotePlatformItem(string name, string key)
        {
            this.name = name;
            this.key = key;
        }
    }

    public class RemotePresetItem
    {
        public string name;

        public RemotePresetItem(string name) { this.name = name; }
    }

    /// <summary>
    /// A profile value with its attribute: the current, default and saved (selected profile's) values and its limits.
    /// </summary>
    public class RemoteProfileItem
    {
        /// <summary>
        /// Every number and flag, value included, is kept as text. savedValue holds the selected
        /// profile's value, apart from the current value.
        /// </summary>
        public string key, name, group, units, value, defaultValue, savedValue, min, max, optimalStart, optimalEnd, simple, visible, readOnly;

        /// <summary>
        /// Arguments follow the field order exactly. Since all of them are strings, two swapped
        /// arguments still compile.
        /// </summary>
        public RemoteProfileItem(string key, string name, string group, string units, string value, string defaultValue, string savedValue,
            string min, string max, string optimalStart, string optimalEnd, string simple, string visible, string readOnly)
        {
            this.key = key;
            this.name = name;
            this.group = group;
            this.units = units;
            this.value = value;
            this.defaultValue = defaultValue;
            this.savedValue = savedValue;
            this.min = min;
            this.max = max;
            this.optimalStart = optimalStart;
            this.optimalEnd = optimalEnd;
            this.simple = simple;
            this.visible = visible;
            this.readOnly = readOnly;
        }
    }

    public class RemoteProfileCategoryItem
    {
        public string category;

        public RemoteProfileCategoryItem(string category) { this.category = category; }
    }

    public class RemoteActionItem
    {
        public string key;
        public string name;
        public string category;

        public RemoteActionItem(string key, string name, string category)
        {
            this.key = key;
            this.name = name;
            this.category = category;
        }
    }

    /// <summary>
    /// This class and the two after it each carry a single text value.
    /// </summary>
    public class RemoteStateItem
    {
        public string state;

        public RemoteStateItem(string state) { this.state = state; }
    }

    public class RemoteConnectedItem
    {
        public string connected;

        public RemoteConnectedItem(string connected) { this.connected = connected; }
    }

    public class RemoteInterlockItem
    {
        public string interlock;

        public RemoteInterlockItem(string interlock) { this.interlock = interlock; }
    }
}
