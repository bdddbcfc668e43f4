/*
 * Presents the LFS/BeamNG telemetry to the host through IModule. It gives no process name and
 * lists two window classes instead. It builds its Telemetry from the key alone and forwards Init,
 * Close and Poll to it. Both snapshot properties return the same Info, and each OPTIONS request
 * installs a new Options page.
 */
using PlatformCommon.Interface;
using PlatformCommon;
using Microsoft.Win32;

namespace LFS
{
	internal class Module : IModule
	{
		private Telemetry mTelemetry;

		public string Key
		{
			get { return "LFSBNG"; }
		}

		public string Name
		{
			get { return "Live For Speed/BeamNG"; }
		}

		public string Description
		{
			get { return
@"==Supported Games==

Live For Speed, BeamNG.drive 

==Instructions==

LFS:

Requires edit of configuration file with NOTEPAD:
'[gamepath]\cfg.txt'

=Automatic Method=

Use Auto Configuration button below

=Manual Method=

Find and update these entries:

OutSim Mode 2
OutSim Delay 1
OutSim IP 127.0.0.1
OutSim Port 32002
OutSim ID 0
OutGauge Mode 2
OutGauge Delay 1
OutGauge IP 127.0.0.1
OutGauge Port 32003
OutGauge ID 0

BeamNG.drive:

Requires supplied script files from 'BeamNG_Plugin' folder

=Automatic Method=

Use Install BeamNG Plugin button below

=Manual Method=

Install supplied script files (outgauge.lua, outsim.lua, main.lua) into '[gamepath]\lua\vehicle' folder




"; }
		}

		public string[] ProcessName
		{
			// Null here, with WindowClass listing the games' windows instead.
			get { return null; }
		}

		public string[] WindowClass
		{
			// LFS's main window class is 'LFS', BeamNG.drive's is 'GameEngineMainWindow'.
			get
			{
				return new string[2] { "LFS", "GameEngineMainWindow" };
			}
		}

		public string[] WindowTitle
		{
			get { return null; }
		}

		/// <summary>
		/// NewInfo returns the same object as Info, so both views always match.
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
			// Telemetry is built from the key alone, with no reference back to the module.
			this.mTelemetry = new Telemetry(this.Key);
		}

		/// <summary>
		/// The window handle is not used.
		/// </summary>
		public void Init(System.IntPtr hWnd)
		{
			this.mTelemetry.StartUp();
		}

		public void Close()
		{
			this.mTelemetry.ShutDown();
		}

		public void Poll()
		{
			this.mTelemetry.Poll();
		}

		public object GetObject(string strObject)
		{
			switch (strObject)
			{
				// Each request for OPTIONS replaces the telemetry options with a fresh instance.
				case "OPTIONS":	mTelemetry.Options = new Options(); return mTelemetry.Options;
			}
			// Any other request, including a null string, returns null.
			return null;
		}
	}
}
