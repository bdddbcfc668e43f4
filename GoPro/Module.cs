/*
 * Wraps one Telemetry object in the platform module interface. The constructor builds it with the
 * "GOPRO" key. Init starts UDP listening, Poll forwards each host poll, and Close shuts the
 * socket. Info, NewInfo and IsInitialized read straight through to it.
 */
using System;
using System.ComponentModel;

namespace GoPro
{
    internal class Module : PlatformCommon.Interface.IModule
    {
        Telemetry telemetry;
        public string Key { get { return "GOPRO"; } }

        public string Name { get { return "GoPro VR Player"; } }
        public string Description { get { return "==Supported Software==\r\n\r\nGoPro VR Player 3.0\r\n\r\n==Instructions==\r\n\r\nUnder Preferences put a check on 'Primary' with UDP port 7755\r\n\r\n \r\n"; } }

        public string[] ProcessName { get { return null; } }
        public string[] WindowClass { get { return null; } }
        public string[] WindowTitle { get { return null; } }

        public PlatformCommon.TelemetryInfo Info { get { return telemetry.Info; } }

        public PlatformCommon.TelemetryInfo NewInfo { get { return telemetry.NewInfo; } }

        public bool IsInitialized { get { return telemetry.IsInitialized; } }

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

        public void Poll()
        {
            telemetry.Poll();
        }

        /// <summary>
        /// Only the exact string "OPTIONS" returns the Options control. Any other value, including
        /// a different case, returns null.
        /// </summary>
        public object GetObject(string strObject)
        {
            if (strObject == "OPTIONS")
                return telemetry.Options;
            else
                return null;
        }


    }
}
