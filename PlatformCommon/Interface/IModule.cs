using System;

namespace PlatformCommon.Interface
{
    /// <summary>
    /// A game telemetry module: found by the host, initialised with the main window's handle and polled.
    /// </summary>
    public interface IModule
    {
        string Key { get; }
        string Name { get; }
        string Description { get; }
        string[] ProcessName { get; }
        string[] WindowClass { get; }
        string[] WindowTitle { get; }
        TelemetryInfo Info { get; }
        TelemetryInfo NewInfo { get; }
        bool IsInitialized { get; }
        void Init(IntPtr hWnd);
        void Close();
        void Poll();
        object GetObject(string name);
    }
}
