/*
 * Registers the game with the host as an IModule. It supplies a fixed key, a name, a description
 * and the process names to look for, and forwards Init, Poll, Close and the telemetry properties
 * to one Telemetry instance. Telemetry reads ProcessName back through this module whenever it
 * searches for the game process.
 */
using System;
using PlatformCommon.Interface;
using PlatformCommon;

namespace EVE {
  class Module : IModule {
    private Telemetry telemetry;

    public string Key {
      get { return "EVE"; }
    }

    public string Name {
      get { return "EVE Valkyrie"; }
    }

    public string Description {
      get {
        return @"==Supported Games==

EVE Valkyrie - Warzone Steam

==Instructions==

No special instructions.

";
      }
    }

    public string[] ProcessName {
      get {
        return new string[] {
            "EVE-Valkyrie",
            "EVE Valkyrie - Warzone"
        };
      }
    }

    public string[] WindowClass {
      get {
        return new string[] {  };
      }
    }

    public string[] WindowTitle {
      get {
        return null;
      }
    }

    /*
     * Telemetry Interface
     */

    public TelemetryInfo Info {
      get { return telemetry.Info; }
    }

    public TelemetryInfo NewInfo {
      get { return telemetry.NewInfo; }
    }

    public bool IsInitialized {
      get { return telemetry.IsInitialized; }
    }

    /// <summary>
    /// The Telemetry is built here, before Init, so Info, NewInfo and IsInitialized are usable from
    /// construction on.
    /// </summary>
    public Module() {
      telemetry = new Telemetry(this, Key);
    }

    public void Init(IntPtr m_hWnd) { telemetry.StartUp(); }
    public void Close() { telemetry.ShutDown(); }
    public void Poll() { telemetry.Poll(); }

    /// <summary>
    /// The argument is ignored; every name gets null.
    /// </summary>
    public object GetObject(string strObject) {
      return null;
    }
  }
}
