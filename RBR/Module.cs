/*
 * Connects the RBR telemetry reader to the platform's IModule contract. The constructor builds one
 * Telemetry keyed by "RBR", and Init, Poll and Close pass straight through to its StartUp, Poll
 * and ShutDown. Info and IsInitialized read directly from that same instance. GetObject hands out
 * the settings control and stores it on the telemetry.
 */
using PlatformCommon.Interface;
using PlatformCommon;

#pragma warning disable CS0067

namespace RBR
{
    class Module : IModule
    {
        private Telemetry mTelemetry;

        public string Key
        {
            get { return "RBR"; }
        }

        public string Name
        {
            get { return "Richard Burns Rally"; }
        }

        public string Description
        {
            get { return "==Supported Games==\r\n\r\nRichard Burns Rally v1.02\r\n\r\n==Instructions==\r\n\r\nRequires supplied plugin files from 'RBR_Plugin' folder.\r\n\r\n==Automatic Method==\r\n\r\nUse Install RBR Plugin button below.\r\n\r\n==Manual Method==\r\n\r\nInstall supplied plugin into '[gamepath]\\plugins' folder.\r\n\r\n";}
        }

        public string[] ProcessName
        {
            get { return null; }
        }

        public string[] WindowClass
        {
            // Only a window class is supplied; the process name and window title are left null.
            get { return new string[] { "D3D Window" }; }
        }

        public string[] WindowTitle
        {
            get { return null; }
        }

        /// <summary>
        /// NewInfo and Info both read mTelemetry.Info.
        /// </summary>
        public TelemetryInfo NewInfo { get { return Info; } }
        public TelemetryInfo Info
        {
            get { return mTelemetry.Info; }
        }

        public bool IsInitialized
        {
            get { return mTelemetry.IsInitialized; }
        }

        public Module()
        {
            mTelemetry = new Telemetry(Key);
        }

        /// <summary>
        /// The window handle is ignored; startup only tries to open the shared memory, and
        /// IsInitialized reports whether that worked.
        /// </summary>
        public void Init(System.IntPtr hWnd)
        {
            mTelemetry.StartUp();
        }

        public void Close()
        {
            mTelemetry.ShutDown();
        }

        public void Poll()
        {
            mTelemetry.Poll();
        }

        public object GetObject(string strObject)
        {
            switch (strObject)
            {
                // Each request builds a fresh Options control and replaces the one stored on the
                // telemetry.
                case "OPTIONS":
                    {
                        mTelemetry.Options = new Options();
                        return mTelemetry.Options;
                    }
   
                // Any other key, including null, yields null.
                default:
                    return null;
            }
        }
    }
}
