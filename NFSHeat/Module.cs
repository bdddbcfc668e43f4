/*
 * Adapts the Need For Speed Heat telemetry reader to the host's IModule contract. The metadata
 * properties identify the game and its process name. The lifecycle calls and the Info, NewInfo and
 * IsInitialized reads are forwarded to the one Telemetry created in the constructor.
 */
using System;

using PlatformCommon;
using PlatformCommon.Interface;

namespace NFSHeat
{
	class Module : IModule
	{
		// telemetry object
		private Telemetry telemetry;

		public string Key
		{
			get { return "NFSHEAT"; }
		}

		public string Name
		{
			get { return "Need For Speed Heat"; }
		}

		public string Description
		{
			get { return "==Supported Games==\r\n\r\n" + "Need For Speed: Heat\r\n\r\n" +
			"==Instructions==\r\n\r\n" + "No special instructions.\r\n\r\n"; }
		}

		public string[] ProcessName
		{
			get { return new string[] { "NeedForSpeedHeat" }; }
		}

		public string[] WindowClass
		{
			get { return null; }
		}

		public string[] WindowTitle
		{
			get { return null; }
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
			// The Key goes to Telemetry, which stamps both of its TelemetryInfo objects with it.
			telemetry = new Telemetry(this, this.Key);
		}

		/// <summary>
		/// The window handle is not used; start-up only looks for the game process.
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

		public object GetObject(string strObject)
		{
			// Each OPTIONS request builds a new Options and attaches it to the telemetry, so debug
			// text goes to the one returned last.
			if (strObject == "OPTIONS")
			{
				telemetry.Options = new Options();
				return telemetry.Options;
			}

			return null;
		}
	}
}
