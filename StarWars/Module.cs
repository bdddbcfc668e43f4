/*
 * Exposes one Telemetry object, created in the constructor with the module key, through the
 * IModule interface for Star Wars games. Init, Poll and Close forward to the telemetry's StartUp,
 * Poll and ShutDown, and Info, NewInfo and IsInitialized read its state directly.
 */
using System;
using System.Windows.Forms;

using PlatformCommon;
using PlatformCommon.Interface;

namespace StarWars
{
  class Module : IModule
  {
    #region IModule
    public String Key
    {
      get { return "StarWars"; }
    }

    public String Name
    {
      get { return "Star Wars"; }
    }

    public String Description
    {
      get
      {
        return "==Supported Games==\r\n\r\nStar Wars Battlefront\r\n\r\n==Instructions==\r\n\r\nNo special instructions.\r\n\r\n\r\n\r\n";
      }
    }

    public String[] ProcessName
    {
      get { return null; }
    }

    public String[] WindowClass
    {
      // Games are identified by these window class names only; the process name and title lists
      // are null.
      get { return new String[] { "STAR WARS Battlefront", "STAR WARS Squadrons" }; }
    }

    public String[] WindowTitle
    {
      get { return null; }
    }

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




        #endregion

        private Telemetry mTelemetry;

    public Module()
    {
      mTelemetry = new Telemetry(Key);
    }

    /// <summary>
    /// The window handle is ignored.
    /// </summary>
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



    /// <summary>
    /// Only the exact, case-sensitive string "OPTIONS" returns an object; any other value,
    /// including null, returns null.
    /// </summary>
    public object GetObject(String strObject)
    {
      if (strObject == "OPTIONS")
        return mTelemetry.Options;

      return null;
    }
  }
}
