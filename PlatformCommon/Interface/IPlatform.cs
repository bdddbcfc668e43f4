using System;
using System.Drawing;
using System.Threading;

namespace PlatformCommon.Interface
{
    /// <summary>
    /// A motion platform: created by the host, named, polled every PollRate ms and shown through its panels.
    /// </summary>
    public interface IPlatform
    {
        bool IsInitialized { get; set; }
        bool IsConnected { get; set; }
        string Extension { get; }
        string Name { get; set; }
        IntPtr MainWindowHandle { get; set; }
        bool Virtual { get; set; }
        bool DevMode { get; set; }
        string Key { get; }
        Bitmap Image { get; }
        int PollRate { get; }
        ThreadPriority PollPriority { get; }
        Type ControlPanel { get; }
        Type TreePanel { get; }
        PlatformDescription Description { get; }
        void Poll();
        object GetResource(string name);
        object GetObject(string objectName);
    }
}
