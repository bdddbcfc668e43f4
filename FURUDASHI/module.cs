/*
 * Exposes a Telemetry instance through the platform's IModule interface. Fixed strings give the
 * module key, display name, help text and the process names "Furidashi" and "RDS". The lifecycle
 * calls Init, Poll and Close forward to StartUp, Poll and ShutDown on the same instance. Info,
 * NewInfo and IsInitialized read straight from it.
 */
using System;
using System.Windows.Forms;
using PlatformCommon.Interface;

namespace FURUDASHI
{
    class Module : PlatformCommon.Interface.IModule
    {
        private Telemetry telemetry;

        public string Key
        {
            get
            {
                // Also passed to the Telemetry constructor, so the key the platform sees matches
                // the one given to telemetry.
                return "FURIDASHI";
            }
        }
        public string Name
        {
            get
            {
                return "FURIDASHI/RDS";
            }
        }
        public string Description
        {
            get
            {
                return "==Supported Games==\r\n\r\nFURIDASHI Drift Cyber Sport, Russian Drift Series\r\n\r\n==Instructions==\r\n\r\nGo to Settings>Gameplay in game and enable UDP motion output B\r\n\r\nNote: Game does not provide Position, Velocity, Spin or Time\r\n\r\n";
            }
        }
        public string[] ProcessName
        {
            get
            {
                return new string[] { "Furidashi", "RDS" };
            }
        }
        public string[] WindowClass
        {
            get
            {
                // Returns null instead of a list of window classes. WindowTitle does the same.
                return null;
            }
        }

        public string[] WindowTitle
        {
            get
            {
                return null;
            }
        }
        public PlatformCommon.TelemetryInfo Info
        {
            get
            {
                return telemetry.Info;
            }
        }
        public PlatformCommon.TelemetryInfo NewInfo
        {
            get
            {
                return telemetry.NewInfo;
            }
        }
        public bool IsInitialized
        {
            get
            {
                return telemetry.IsInitialized;
            }
        }

        /// <summary>
        /// Telemetry is created here, so the forwarding properties can be read before Init.
        /// </summary>
        public Module()
        {
            telemetry = new Telemetry(Key);
        }

        /// <summary>
        /// The window handle is not used. Startup only starts the telemetry.
        /// </summary>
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
        /// Returns null for every name, so this module exposes no extra objects.
        /// </summary>
        public object GetObject(string strObject)
        {
            return null;
        }
    }
}
