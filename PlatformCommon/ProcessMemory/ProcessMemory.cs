using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace PlatformCommon.ProcessMemory
{
    /// <summary>
    /// Reads the memory of one game process (Windows, kernel32): finds the process, scans its modules for byte
    /// patterns ("48 8B 05 ? ? ? ?", '?' matches any byte) and reads typed values at absolute addresses.
    /// A failed read throws.
    /// </summary>
    public static class ProcessMemory
    {
        private const int PROCESS_VM_READ = 0x0010;
        private const int PROCESS_QUERY_INFORMATION = 0x0400;
        private const int LIST_MODULES_32BIT = 1;
        private const int LIST_MODULES_ALL = 3;
        private const int ChunkSize = 1 << 20;

        private static IntPtr mHandle = IntPtr.Zero;

        /// <summary>
        /// The process found last, or null.
        /// </summary>
        public static Process Process { get; private set; }

        public static bool IsRunning
        {
            get
            {
                try { return Process != null && !Process.HasExited; }
                catch (Exception) { return false; }
            }
        }

        /// <summary>
        /// Opens the first running process with one of these names (without ".exe").
        /// </summary>
        public static bool Find(string[] processNames)
        {
            Close();
            if (processNames == null)
                return false;
            foreach (string name in processNames.Where(n => !string.IsNullOrEmpty(n)))
            {
                Process process = Process.GetProcessesByName(name).FirstOrDefault();
                if (process != null)
                    return Open(process);
            }
            return false;
        }

        /// <summary>
        /// Opens the process that owns the top window with this class (and title, when given).
        /// </summary>
        public static bool Find(string windowClass, string windowTitle = null)
        {
            Close();
            //only Windows has such windows
            IntPtr window = Environment.OSVersion.Platform == PlatformID.Win32NT ? FindWindow(windowClass, windowTitle) : IntPtr.Zero;
            if (window == IntPtr.Zero)
                return false;
            GetWindowThreadProcessId(window, out uint processId);
            return Open(Process.GetProcessById((int)processId));
        }

        private static bool Open(Process process)
        {
            mHandle = OpenProcess(PROCESS_VM_READ | PROCESS_QUERY_INFORMATION, false, process.Id);
            if (mHandle == IntPtr.Zero)
                return false;
            Process = process;
            return true;
        }

        private static void Close()
        {
            if (mHandle != IntPtr.Zero)
                CloseHandle(mHandle);
            mHandle = IntPtr.Zero;
            Process = null;
        }

        /// <summary>
        /// Drops what is cached about the process (its modules), e.g. after it loaded more of them.
        /// </summary>
        public static void Refresh()
        {
            Process?.Refresh();
        }

        /// <summary>
        /// The base address of the process's main module.
        /// </summary>
        public static long GetMainModuleOffset()
        {
            return GetModule(null, LIST_MODULES_ALL).Item1;
        }

        /// <summary>
        /// The base address of a module of a 32-bit process (read from a 64-bit host too).
        /// </summary>
        public static long GetModuleOffset32(string moduleName)
        {
            return GetModule(moduleName, LIST_MODULES_32BIT).Item1;
        }

        /// <summary>
        /// Base address and size of the named module (case-insensitive), or of the main module when the name is null.
        /// </summary>
        private static Tuple<long, long> GetModule(string moduleName, int filter)
        {
            var modules = new IntPtr[1024];
            if (!EnumProcessModulesEx(mHandle, modules, modules.Length * IntPtr.Size, out int needed, filter))
                throw new Win32Exception();
            var name = new StringBuilder(260);
            for (int i = 0; i < Math.Min(needed / IntPtr.Size, modules.Length); i++)
            {
                name.Length = 0;
                GetModuleBaseName(mHandle, modules[i], name, name.Capacity);
                if (moduleName == null || string.Equals(name.ToString(), moduleName, StringComparison.OrdinalIgnoreCase))
                {
                    GetModuleInformation(mHandle, modules[i], out MODULEINFO info, Marshal.SizeOf(typeof(MODULEINFO)));
                    return Tuple.Create(info.lpBaseOfDll.ToInt64(), (long)info.SizeOfImage);
                }
            }
            throw new ArgumentException("Module not found: " + moduleName);
        }

        /// <summary>
        /// The number of bytes a pattern stands for.
        /// </summary>
        public static int HexLen(string pattern)
        {
            return ParsePattern(pattern, out _).Length;
        }

        /// <summary>
        /// The bytes of a pattern; mask[i] is false where the pattern has '?' (any byte).
        /// </summary>
        public static byte[] ParsePattern(string pattern, out bool[] mask)
        {
            string[] tokens = pattern.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            mask = tokens.Select(t => !t.StartsWith("?")).ToArray();
            return tokens.Select(t => t.StartsWith("?") ? (byte)0 : Convert.ToByte(t, 16)).ToArray();
        }

        /// <summary>
        /// The index of the first match of the pattern in buffer[0..count), trying every alignment-th index; -1 if none.
        /// </summary>
        public static int Match(byte[] buffer, int count, byte[] pattern, bool[] mask, int alignment = 1)
        {
            for (int i = 0; i <= count - pattern.Length; i += Math.Max(1, alignment))
            {
                int j = 0;
                while (j < pattern.Length && (!mask[j] || buffer[i + j] == pattern[j]))
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// The address of the first match in the main module, from offset bytes into it (-1: its start)
        /// over length bytes (-1: to its end); 0 if none.
        /// </summary>
        public static long FindKey(string pattern, long offset = -1, long length = -1, int alignment = -1)
        {
            byte[] bytes = ParsePattern(pattern, out bool[] mask);
            return FindKey(bytes, mask, GetModule(null, LIST_MODULES_ALL), offset, length, alignment);
        }

        /// <summary>
        /// The first match in the main module at or after an absolute address; 0 if none.
        /// </summary>
        public static long FindKey(string pattern, long start)
        {
            Tuple<long, long> module = GetModule(null, LIST_MODULES_ALL);
            byte[] bytes = ParsePattern(pattern, out bool[] mask);
            return FindKey(bytes, mask, module, start - module.Item1, -1, -1);
        }

        /// <summary>
        /// The first match in the named module; 0 if none.
        /// </summary>
        public static long FindKey(string pattern, string moduleName)
        {
            byte[] bytes = ParsePattern(pattern, out bool[] mask);
            return FindKey(bytes, mask, GetModule(moduleName, LIST_MODULES_ALL), -1, -1, -1);
        }

        /// <summary>
        /// As the string form, every byte must match.
        /// </summary>
        public static long FindKey(byte[] pattern, long offset = -1, long length = -1, int alignment = -1)
        {
            return FindKey(pattern, pattern.Select(b => true).ToArray(), GetModule(null, LIST_MODULES_ALL), offset, length, alignment);
        }

        private static long FindKey(byte[] pattern, bool[] mask, Tuple<long, long> module, long offset, long length, int alignment)
        {
            long from = module.Item1 + Math.Max(0, offset);
            long end = length < 0 ? module.Item1 + module.Item2 : from + length;
            var buffer = new byte[ChunkSize + pattern.Length];
            for (long address = from; address < end; address += ChunkSize)
            {
                int count = (int)Math.Min(buffer.Length, end - address);
                if (!ReadProcessMemory(mHandle, new IntPtr(address), buffer, new IntPtr(count), out IntPtr read))
                    continue;
                int index = Match(buffer, read.ToInt32(), pattern, mask, alignment);
                if (index >= 0 && index < ChunkSize)
                    return address + index;
            }
            return 0;
        }

        public static byte[] GetBytes(long address, int count)
        {
            var buffer = new byte[count];
            if (!ReadProcessMemory(mHandle, new IntPtr(address), buffer, new IntPtr(count), out IntPtr read) || read.ToInt64() != count)
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Read failed at " + address.ToString("X"));
            return buffer;
        }

        public static byte GetByte(long address) { return GetBytes(address, 1)[0]; }
        public static short GetInt16(long address) { return BitConverter.ToInt16(GetBytes(address, 2), 0); }
        public static int GetInt(long address) { return BitConverter.ToInt32(GetBytes(address, 4), 0); }
        public static uint GetUInt(long address) { return BitConverter.ToUInt32(GetBytes(address, 4), 0); }
        public static long GetLong(long address) { return BitConverter.ToInt64(GetBytes(address, 8), 0); }
        public static double GetDouble(long address) { return BitConverter.ToDouble(GetBytes(address, 8), 0); }

        /// <summary>
        /// A float, stored big-endian when bigEndian is set.
        /// </summary>
        public static float GetFloat(long address, bool bigEndian = false)
        {
            byte[] bytes = GetBytes(address, 4);
            if (bigEndian)
                Array.Reverse(bytes);
            return BitConverter.ToSingle(bytes, 0);
        }

        /// <summary>
        /// A sequential struct read as laid out in the game's memory.
        /// </summary>
        public static T Get<T>(long address) where T : struct
        {
            GCHandle pinned = GCHandle.Alloc(GetBytes(address, Marshal.SizeOf(typeof(T))), GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(pinned.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                pinned.Free();
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MODULEINFO
        {
            public IntPtr lpBaseOfDll;
            public uint SizeOfImage;
            public IntPtr EntryPoint;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(int access, bool inheritHandle, int processId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool ReadProcessMemory(IntPtr process, IntPtr address, byte[] buffer, IntPtr size, out IntPtr read);

        [DllImport("psapi.dll", SetLastError = true)]
        private static extern bool EnumProcessModulesEx(IntPtr process, [Out] IntPtr[] modules, int size, out int needed, int filter);

        [DllImport("psapi.dll", CharSet = CharSet.Unicode)]
        private static extern uint GetModuleBaseName(IntPtr process, IntPtr module, StringBuilder name, int size);

        [DllImport("psapi.dll", SetLastError = true)]
        private static extern bool GetModuleInformation(IntPtr process, IntPtr module, out MODULEINFO info, int size);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr window, out uint processId);
    }
}
