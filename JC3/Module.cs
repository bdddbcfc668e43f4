/*
 * Connects the game's telemetry to the host through IModule. It supplies the module's identity and
 * process name and forwards Init, Close, Poll and the telemetry snapshots to a Telemetry it owns.
 */
using System;
using System.Windows.Forms;

using PlatformCommon;
using PlatformCommon.Interface;

namespace JC3
{
  //
  // Module class for JC3
  //
  class Module : IModule
  {
    public string Key
    { get { return "JC3"; } }

    public string Name
    { get { return "Just Cause 3"; } }

    public string Description
    {
      get
      {
        return (
             "==Supported Games==" + "\r\n" +
             "" + "\r\n" +
             "Just Cause 3" + "\r\n" + 
             "" + "\r\n" +
             "==Instructions==" + "\r\n" +
             "" + "\r\n" +
             "No special instructions." + "\r\n" +
             "" + "\r\n"
             );
      }
    }

    /// <summary>
    /// Telemetry passes this list to ProcessMemory.Find to locate the game.
    /// </summary>
    public string[] ProcessName
    { get { return new string[] { "JustCause3" }; } }

    public string[]  WindowClass
    { get { return null; } }

    public string[]  WindowTitle
    { get { return null; } }

    public TelemetryInfo Info
    { get { return mTelemetry.Info; } }

    public TelemetryInfo NewInfo
    { get { return mTelemetry.NewInfo; } }

    public bool IsInitialized
    { get { return mTelemetry.IsInitialized; } }

    private Telemetry mTelemetry;

    public Module()
    {
      // The module passes itself so Telemetry can read ProcessName.
      mTelemetry = new Telemetry(this, Key);
    }

    /// <summary>
    /// The window handle is not used.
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

    public object GetObject(String strObject)
    {
      if (strObject == "OPTIONS")
      {
        // Each OPTIONS request replaces the options, and status text goes to the newest instance.
        mTelemetry.Options = new PlatformCommon.Options();

        return mTelemetry.Options;
      }
      else
      {
        return null;
      }
    }
  }
}
