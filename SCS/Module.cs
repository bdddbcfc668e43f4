/*
 * Adapts a Telemetry reader to the IModule interface: the constructor creates one reader, and
 * Init, Poll and Close pass straight through to its StartUp, Poll and ShutDown. The host reads
 * results through Info (and NewInfo, which returns the same object), and each Poll updates that
 * TelemetryInfo in place.
 */
using System;

using PlatformCommon;
using PlatformCommon.Interface;

namespace SCS
{
    class Module : IModule
    {
        public String Key { get { return "ETS2"; } }
        public String Name { get { return "Truck Simulator"; } }
		public String Description { get { return "==Supported Games==\r\n\r\nEuro Truck Simulator 2, American Truck Simulator\r\n\r\n==Instructions==\r\n\r\nRequires supplied plugin files from 'EuroTruckSimulator2_Plugin' folder.\r\n\r\n=Automatic Method=\r\n\r\nUse Install SCS Plugin button below.\r\n\r\n==Manual Method==\r\n\r\nInstall supplied folders (win_x64, win_x86) into '[gamepath]' folder.\r\n\r\n"; } }

        public string[] ProcessName { get { return null; } }
        public string[] WindowClass { get { return new string[] { "prism3d" }; } }
        public string[] WindowTitle { get { return null; } }
		
        public TelemetryInfo NewInfo { get { return Info; } }
        public TelemetryInfo Info { get { return mTelemetry.Info; } }

		        private Telemetry mTelemetry;

        public bool IsInitialized { get { return mTelemetry.IsInitialized; } }

        public Module()
        {
            mTelemetry = new Telemetry(Key);
        }

        /// <summary>
        /// hWnd is not used. Initialization only tries to open the shared memory, and IsInitialized
        /// reports whether that worked.
        /// </summary>
        public void Init(IntPtr hWnd)
        {
            mTelemetry.StartUp();
        }

        public void Close()
        {
            mTelemetry.ShutDown();
        }//Close

        public void Poll()
        {
            mTelemetry.Poll();
        }

        /// <summary>
        /// Each "OPTIONS" request builds a new Options control and replaces the one the Telemetry
        /// holds. Any other string returns null.
        /// </summary>
        public object GetObject(string strObject)
        {
            if (strObject == "OPTIONS")
            {
                mTelemetry.Options = new Options();
                return mTelemetry.Options;
            }
            return null;
        }
    }
}
