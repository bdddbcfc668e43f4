/*
 * Exposes the Star Citizen telemetry source to the platform. The process name identifies the game,
 * and the Init, Poll and Close calls and the Info properties all pass straight through to the one
 * Telemetry instance created in the constructor.
 */
using System;

namespace StarCitizen
{
	class Module : PlatformCommon.Interface.IModule
	{
		Telemetry mTelemetry;

		public Module()
		{
			// The module's Key is passed on so that both TelemetryInfo buffers carry it.
			mTelemetry = new Telemetry(this, Key);
		}

		public string Key => "STCN";

		public string Name => "Star Citizen";

		public string Description => "==Supported Games==\r\n\r\nStar Citizen\r\n\r\n==Instructions==\r\n\r\nNo special instructions.\r\n\r\n";

		public string[] ProcessName => new string[] { "StarCitizen" };

        public string[] WindowClass => new string[] { };

		public string[] WindowTitle => null;

        public PlatformCommon.TelemetryInfo Info => mTelemetry.Info;

		public PlatformCommon.TelemetryInfo NewInfo => mTelemetry.NewInfo;

		public bool IsInitialized => mTelemetry.IsInitialized;

		public void Init(IntPtr m_hWnd)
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
			return null;
		}
	}
}
