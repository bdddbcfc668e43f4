/*
 * Adapts Aerofly FS2 to the IModule contract by forwarding nearly everything to one Telemetry
 * object, which the constructor creates with the module key. The host calls Init to start it, Poll
 * to read it and Close to shut it down, while Info, NewInfo and IsInitialized read its state
 * directly. GetObject hands out the settings control and also stores it on the telemetry object.
 */
using System;

using PlatformCommon.Interface;

namespace Aerofly
{
    class Module : IModule
    {
        Telemetry telemetry;

		public string Key {
			get { return "AEROFLY"; }
		}

		public string Name 
		{
			get { return "Aerofly FS2"; }
		}

        public string Description
        {
            get
            {
                return "==Supported Games==\r\n" +
                    "\r\n" +
                    "Aerofly FS2\r\n" +
                    "\r\n" +
                    "==Instructions==\r\n" +
                    "\r\n" +
                    "Requires supplied plugin files from 'AeroflyFS2_Plugin' folder.\r\n" +
                    "\r\n" +
                    "=Automatic Method=\r\n" +
                    "\r\n" +
                    "Use Install Aerofly FS2 Plugin button below.\r\n" +
                    "\r\n" +
                    "==Manual Method==\r\n" +
                    "\r\n" + 
                    "Install supplied folders (win_x64, win_x86) into '[gamepath]' folder.\r\n" +
                    "\r\n";
            }
        }

		public string[] ProcessName 
		{
			get
			{
				return new string[] { "aerofly_fs_2" };
			}
		}

		public string[] WindowClass 
		{
			get 
			{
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

		public Module()
		{
			// Telemetry is built here rather than in Init, so the pass-through properties can be
			// read before Init runs.
			this.telemetry = new Telemetry(Key);
		}

        public void Init(IntPtr m_hWnd)
        {
            this.telemetry.StartUp();
        }

        public void Close()
		{
			this.telemetry.ShutDown();
		}

        public void Poll()
        {
            telemetry.Poll();
        }

        public object GetObject(string strObject)
        {
            if (strObject == "OPTIONS")
            {
                // Each "OPTIONS" request builds a new control and replaces whatever control the
                // telemetry held before.
                telemetry.Options = new Options();
                return telemetry.Options;
            }

            // Any other key, including null, gives null.
            return null;
        }
    }
}
