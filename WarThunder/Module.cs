/*
 * Describes the War Thunder game module to the host through fixed identity properties. A single
 * Telemetry object, created in the constructor with this module and its Key, backs all telemetry
 * state. Init, Poll and Close forward to StartUp, Poll and ShutDown on that object, and Info,
 * NewInfo and IsInitialized read from it.
 */
using PlatformCommon.Interface;
using System;

namespace WarThunder
{
  class Module : IModule
  {
    public string Key
    {
      get
      {
        return "WARTHUNDER";
      }
    }

    public string Name
    {
      get
      {
        return "War Thunder";
      }
    }

    public string Description
    {
      get
      {
        return
@"==Supported Games==

War Thunder

==Instructions==

No special instructions.

";
      }
    }

    public string[] ProcessName
    {
      get
      {
        // The game is matched by the process name "aces"; WindowClass returns an empty array and
        // WindowTitle returns null.
        return new string[] { "aces" };
      }
    }

    public string[] WindowClass
    {
      get
      {
        return new string[] {  };
      }
    }

    public string[] WindowTitle
    {
      get
      {
        return null;
      }
    }

    private Telemetry mTelemetry;

    public PlatformCommon.TelemetryInfo Info
    {
      get
      {
        return mTelemetry.Info;
      }
    }
    public PlatformCommon.TelemetryInfo NewInfo
    {
      get
      {
        return mTelemetry.NewInfo;
      }
    }
    public bool IsInitialized
    {
      get
      {
        return mTelemetry.IsInitialized;
      }
    }

    public Module()
    {
      mTelemetry = new Telemetry(this, Key);
    }

    /// <summary>
    /// The window handle is not used; start-up depends only on the telemetry object.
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

    public object GetObject(string strObject)
    {
      // No named objects are exposed, so every request returns null.
      return null;
    }
  }
}
