using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

using PlatformCommon.Interface;

namespace PlatformCommon
{
    /// <summary>
    /// Raised when another module is picked.
    /// </summary>
    public delegate void ModuleChangedEventHandler(string moduleKey);

    /// <summary>
    /// Finds every game module, holds the picked one, initialises it and polls it in the background.
    /// </summary>
    public static class ModuleManager
    {
        private static volatile IModule mSelected;
        private static Thread mPollThread;
        private static volatile bool mRunning;
        private static IntPtr mWindowHandle;
        private static readonly object mSelectLock = new object();

        public static event ModuleChangedEventHandler ModuleChanged;

        /// <summary>
        /// Every module found, ordered by name.
        /// </summary>
        public static List<IModule> Modules { get; private set; } = new List<IModule>();

        /// <summary>
        /// The picked module; its Info is the telemetry the platforms follow.
        /// </summary>
        public static IModule Telemetry { get { return mSelected; } }

        public static bool IsAttract { get { return mSelected != null && mSelected.Key == "ATTRACT"; } }

        /// <summary>
        /// Creates every IModule class of the assembly and starts polling; picks the attract loop first.
        /// </summary>
        public static void Start(IntPtr windowHandle, Assembly assembly)
        {
            mWindowHandle = windowHandle;
            var modules = new List<IModule>();
            foreach (Type type in assembly.GetTypes().Where(t => typeof(IModule).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface))
            {
                try
                {
                    modules.Add((IModule)Activator.CreateInstance(type, true));
                }
                catch (Exception)
                {
                    //a module that cannot be created is not listed
                }
            }
            Modules = modules.OrderBy(m => m.Name).ToList();

            mRunning = true;
            mPollThread = new Thread(PollLoop) { IsBackground = true, Name = "ModulePoll" };
            mPollThread.Start();

            if (mSelected == null)
                Select("ATTRACT");
        }

        public static void Stop()
        {
            mRunning = false;
            mPollThread?.Join(1000);
            mSelected?.Close();
            mSelected = null;
        }

        /// <summary>
        /// Picks the module with this key: the one before it is closed, this one initialised.
        /// </summary>
        public static void Select(string moduleKey)
        {
            IModule module = Modules.FirstOrDefault(m => m.Key == moduleKey);
            if (module == null || module == mSelected)
                return;
            lock (mSelectLock)
            {
                IModule previous = mSelected;
                mSelected = null;
                previous?.Close();
                Init(module);
                mSelected = module;
            }
            ModuleChanged?.Invoke(module.Key);
        }

        private static void Init(IModule module)
        {
            try
            {
                module.Init(mWindowHandle);
            }
            catch (Exception)
            {
                //the module stays uninitialised and is initialised again by the poll loop
            }
        }

        /// <summary>
        /// The module whose game is running, found by its process name, window class or window title.
        /// </summary>
        public static IModule FindRunningGame()
        {
            //the process list is read once: each look-up by name reads all of it again
            Process[] processes = Process.GetProcesses();
            var running = new HashSet<string>(processes.Select(p => Read(() => p.ProcessName)), StringComparer.OrdinalIgnoreCase);
            var titles = new HashSet<string>(processes.Select(p => Read(() => p.MainWindowTitle)));
            foreach (IModule module in Modules)
            {
                if (module.ProcessName != null && module.ProcessName.Any(name => !string.IsNullOrEmpty(name) && running.Contains(name)))
                    return module;
                if (module.WindowTitle != null && module.WindowTitle.Any(title => !string.IsNullOrEmpty(title) && titles.Contains(title)))
                    return module;
                if (IsWindows && module.WindowClass != null && module.WindowClass.Any(c => !string.IsNullOrEmpty(c) && FindWindow(c, null) != IntPtr.Zero))
                    return module;
            }
            return null;
        }

        private static bool IsWindows { get { return Environment.OSVersion.Platform == PlatformID.Win32NT; } }

        /// <summary>
        /// A property of another process, or null where it has ended or may not be read.
        /// </summary>
        private static string Read(Func<string> property)
        {
            try { return property(); }
            catch (Exception) { return null; }
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        private static void PollLoop()
        {
            Stopwatch sinceInit = Stopwatch.StartNew();
            while (mRunning)
            {
                IModule module = mSelected;
                //a module whose game (its map, port or process) was not there when it was picked is initialised again about once a second
                if (module != null && !module.IsInitialized && sinceInit.ElapsedMilliseconds >= 1000)
                {
                    sinceInit.Restart();
                    lock (mSelectLock)
                        if (module == mSelected)
                            Init(module);
                }
                try
                {
                    module?.Poll();
                }
                catch (Exception)
                {
                    //a failed poll leaves the last values
                }
                Thread.Sleep(1);
            }
        }
    }
}
