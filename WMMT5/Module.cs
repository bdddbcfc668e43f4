/*
 * Adapts the Telemetry reader to the IModule plugin interface for the wmn5r process. The
 * constructor creates one Telemetry keyed by Key, and Init, Poll and Close forward to its StartUp,
 * Poll and ShutDown. Info, NewInfo and IsInitialized read straight from it.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Windows.Forms;
using PlatformCommon;
using PlatformCommon.Interface;

namespace WMMT5
{
	class Module : IModule
	{
		public String Key { get { return "WMMT5"; } }
		public String Name { get { return "Wangan Midnight 5"; } }
		public String Description { get { return "==Supported Games==\r\n\r\nWangan Midnight Maximum Tune 5 (TeknoParrot)\r\n\r\n==Instructions==\r\n\r\nNo special instructions.\r\n\r\n"; } }
		public string[] ProcessName { get { return new string[] { "wmn5r" }; } }
		public string[] WindowClass { get { return new string[] { }; } }
		public string[] WindowTitle { get { return null; } }

		public TelemetryInfo Info
		{
			get { return mTelemetry.Info; }
		}

		public TelemetryInfo NewInfo
		{
			get { return mTelemetry.NewInfo; }
		}

		public bool IsInitialized
		{
			get { return mTelemetry.IsInitialized; }
		}

		public Module() { mTelemetry = new Telemetry( this, Key ); }
		public void Init( IntPtr m_hWnd ) { mTelemetry.StartUp(); }
		public void Close() { mTelemetry.ShutDown(); }

		public void Poll()
		{
			mTelemetry.Poll();
		}

		public object GetObject( string strObject )
		{
			if( strObject == "OPTIONS" )
			{
				// Each "OPTIONS" request builds a fresh Options and replaces the one Telemetry
				// holds, so status text then goes only to the newest one.
				mTelemetry.Options = new Options();
				return mTelemetry.Options;
			}
			else
				return null;
		}

		private Telemetry mTelemetry;
	}
}
