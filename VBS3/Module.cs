/*
 * Registers Virtual Battlespace 3 with the platform by supplying its key, display text and window
 * class, and passes Init, Poll and Close through to a Telemetry instance. Info, NewInfo and
 * IsInitialized are read straight from that instance.
 */
using System;
using System.Windows.Forms;

using PlatformCommon;
using PlatformCommon.Interface;

namespace VBS3
{
  class Module : PlatformCommon.Interface.IModule
  {
    public string Key
    {
      get { return ("VBS3"); }
    }
    public string Name
    {
      get { return ("Virtual Battlespace 3"); }
    }
    public string Description
    {
      get
      {
        return ("==Supported Games==\r\n\r\n" +
          "Virtual Battlespace 3" + "\r\n\r\n" +
          "==Instructions==\r\n\r\n" +
          "Requires supplied plugin files from 'VBS3_Plugin' folder." + "\r\n\r\n" +
          "==Automatic Method==\r\n\r\n" +
          "Use Install VBS3 Plugin button below." + "\r\n\r\n" +
          "==Manual Method==\r\n\r\n" +
          "Install supplied plugin into '[gamepath]\\plugins' folder." + "\r\n\r\n");
      }
    }
    /// <summary>
    /// Only a window class is supplied; the process name and window title both return null.
    /// </summary>
    public string[] ProcessName
    {
      get { return (null); }
    }
    public string[] WindowClass
    {
      get { return (new String[] { "VBS3" }); }
    }
    public string[] WindowTitle
    {
      get { return (null); }
    }

    private Telemetry mTelemetry;
    public TelemetryInfo Info
    {
      get { return (mTelemetry.Info); }
    }
    public TelemetryInfo NewInfo
    {
      get { return (mTelemetry.NewInfo); }
    }
    public bool IsInitialized
    {
      get { return (mTelemetry.IsInitialized); }
    }
    public Module()
    {
      // The telemetry is built with Key, so its TelemetryInfo objects carry "VBS3".
      mTelemetry = new Telemetry(Key);
    }
    public void Init(IntPtr m_hWnd)
    {
      // The window handle passed in is not used.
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
      object objRet = null;

      // Only "OPTIONS" is recognised; each request builds a fresh Options and stores it on the
      // telemetry, and any other name returns null.
      switch (strObject)
      {
        case "OPTIONS":
          mTelemetry.Options = new Options();
          objRet = mTelemetry.Options;
          break;
      }

      return(objRet);
    }
  }
}
