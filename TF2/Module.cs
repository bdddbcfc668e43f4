/*
 * Exposes the Team Fortress 2 plugin to the platform through IModule and hands all lifecycle and
 * data work to one Telemetry instance built in the constructor. Init starts it, Poll refreshes it
 * and Close shuts it down, while Info and NewInfo read straight through to its snapshots.
 */
using System;
using System.Resources;
using System.Windows;

namespace TF2
{
	class Module : PlatformCommon.Interface.IModule
	{
		#region Public

		Telemetry mTelemetry;

		#endregion

		#region Public Plugin Methods

		public Module()
		{
			// Passes itself so Telemetry can read ProcessName when it searches for the game
			// process.
			mTelemetry = new Telemetry(this, this.Key);
		}



		#endregion

		#region Plugin Conversions


		#endregion

		#region Plugin Specific Methods

		#endregion

		#region Windows DLL IMports

		#endregion

		#region SDK Requirements

		#region Plugin Interface

		#region Properties

		public string Key => "TF2";
		public string Name => "Team Fortress 2";
		public string Description => "==Supported Games==\r\n\r\n" +
			"Team Fortress 2 Steam\r\n\r\n" +
			"==Instructions==\r\n\r\n" +
			"No special instructions.\r\n\r\n";

		public string[] ProcessName => new string[] { "hl2" };
		public string[] WindowClass => new string[] { };
		public string[] WindowTitle { get; }

		public PlatformCommon.TelemetryInfo Info => mTelemetry.Info;

		public PlatformCommon.TelemetryInfo NewInfo => mTelemetry.NewInfo;

		#endregion

		#region Methods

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
			// No named objects are offered, so every request returns null.
			return null;
		}

		#endregion

		#endregion

		#region AMS2 Interface

		#region Methods

		#endregion

		#endregion

		#endregion


	}
}
