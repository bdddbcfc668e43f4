using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using PlatformCommon;
using PlatformCommon.Interface;

namespace ForceControl
{
    /// <summary>
    /// A platform the user added, as kept in the settings.
    /// </summary>
    public class PlatformItem
    {
        public string Key;
        public string Name;
        public bool Virtual;
    }

    /// <summary>
    /// Finds the platform variants, creates the added platforms and polls each in its own thread.
    /// </summary>
    public static class PlatformManager
    {
        private static readonly Dictionary<IPlatform, Thread> mThreads = new Dictionary<IPlatform, Thread>();

        private static List<IPlatform> mVariants;

        /// <summary>
        /// One instance of every platform class of the program, to show its Key, Description and Image.
        /// </summary>
        public static List<IPlatform> Variants
        {
            get
            {
                return mVariants ?? (mVariants = typeof(PlatformManager).Assembly.GetTypes()
                    .Where(t => typeof(IPlatform).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
                    .Select(t => (IPlatform)Activator.CreateInstance(t, true)).OrderBy(p => p.Key).ToList());
            }
        }

        public static List<IPlatform> Platforms { get; } = new List<IPlatform>();

        /// <summary>
        /// Creates a platform of the variant with this key under a name, and starts polling it.
        /// </summary>
        public static IPlatform Add(PlatformItem item, IntPtr mainWindowHandle)
        {
            IPlatform variant = Variants.FirstOrDefault(v => v.Key == item.Key);
            if (variant == null || string.IsNullOrEmpty(item.Name) || Platforms.Any(p => p.Name == item.Name))
                return null;
            IPlatform platform = (IPlatform)Activator.CreateInstance(variant.GetType(), true);
            platform.Name = item.Name;
            platform.MainWindowHandle = mainWindowHandle;
            platform.Virtual = item.Virtual;
            Platforms.Add(platform);

            var thread = new Thread(() => PollLoop(platform)) { IsBackground = true, Priority = platform.PollPriority, Name = "Platform " + item.Name };
            mThreads[platform] = thread;
            thread.Start();
            return platform;
        }

        public static void Remove(IPlatform platform)
        {
            Close(new[] { platform });
            Platforms.Remove(platform);
            mThreads.Remove(platform);
            HotKeyManager.Items.RemoveAll(i => i.Category == platform.Name && i.Key.StartsWith("Profile."));
        }

        public static PlatformItem[] Items
        {
            get { return Platforms.Select(p => new PlatformItem { Key = p.Key, Name = p.Name, Virtual = p.Virtual }).ToArray(); }
        }

        /// <summary>
        /// Hands a hot key's action to every platform.
        /// </summary>
        public static void RunAction(string actionKey)
        {
            foreach (IPlatform platform in Platforms.ToArray())
                (platform.GetObject("Action") as ActionManager)?.Run(actionKey);
        }

        /// <summary>
        /// Asks each platform to close (it saves its settings and disconnects) and keeps polling it until it has.
        /// </summary>
        private static void Close(IEnumerable<IPlatform> platforms)
        {
            var closing = platforms.Select(p => p.GetObject("InitClose") as InitCloseManager).Where(m => m != null).ToList();
            closing.ForEach(m => m.Close());
            var watch = Stopwatch.StartNew();
            while (closing.Any(m => !m.IsCloseComplete) && watch.ElapsedMilliseconds < 10000)
                Thread.Sleep(10);
        }

        public static void Stop()
        {
            Close(Platforms.ToArray());
            Platforms.Clear();
            foreach (Thread thread in mThreads.Values)
                thread.Join(1000);
            mThreads.Clear();
        }

        private static void PollLoop(IPlatform platform)
        {
            while (Platforms.Contains(platform))
            {
                try
                {
                    platform.Poll();
                }
                catch (Exception)
                {
                    //the platform logs its own faults; polling goes on
                }
                Thread.Sleep(Math.Max(1, platform.PollRate));
            }
        }
    }
}
