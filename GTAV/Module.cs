/*
 * Adapts the Telemetry reader to the platform's IModule contract. The game is recognised by the
 * window class "grcWindow" alone, with no process name or title. Init, Poll and Close forward to
 * Telemetry's StartUp, Poll and ShutDown, and Info and NewInfo both return the same Telemetry
 * object.
 */
using System;
using PlatformCommon;
using PlatformCommon.Interface;
using PlatformCommon.ProcessMemory;

namespace GTAV
{
    class Module : IModule
    {
        public string Key { get { return "GTAV"; } }
        public string Name { get { return "Grand Theft Auto V"; } }
        public string Description { get { return "==Supported Games==\r\n\r\n" + "GTAV\r\n\r\n" + "==Instructions==\r\n\r\n" + "No special instructions.\r\n\r\n"; } }
        public string[] ProcessName { get { return null; } }
        public string[] WindowClass { get { return new string[] { "grcWindow" }; } }
        public string[] WindowTitle { get { return null; } }
        public PlatformCommon.TelemetryInfo Info { get { return telemetry.Info; } }
        public PlatformCommon.TelemetryInfo NewInfo { get { return telemetry.NewInfo; } }
        public bool IsInitialized { get { return telemetry.IsInitialized; } }
        private Telemetry telemetry;

        public Module()
        {
            telemetry = new Telemetry(Key);
        }

        public void Init(IntPtr m_hWnd)
        {
            telemetry.StartUp();
        }

        public void Close()
        {
            telemetry.ShutDown();
        }
        public void Poll() //This does the actual processing
        {
            telemetry.Poll();
        }

        public object GetObject(string strObject)
        {
            switch (strObject)
            {
                case "OPTIONS":
                    // Each OPTIONS request builds a fresh Options and hands it to Telemetry, so
                    // Poll sends its status text only to the latest instance.
                    telemetry.Options = new Options();
                    return telemetry.Options;

                default:
                    return null;
            }
        }
    }
}
