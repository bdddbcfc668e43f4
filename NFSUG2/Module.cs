/*
 * Connects one game to the platform's IModule interface by forwarding lifecycle calls and
 * telemetry reads to a single Telemetry instance made in the constructor. The host calls Init to
 * start it up, Poll repeatedly, and Close to shut it down.
 */
using System;
using PlatformCommon;
using PlatformCommon.Interface;

namespace NFSUG2
{
  class Module : IModule
  {
    /// <summary>
    /// Built once in the constructor from this module and Key, so every Info, NewInfo and
    /// IsInitialized read comes from the same object.
    /// </summary>
    private Telemetry telemetry;

    public string Key { get { return "NFSUG2"; } }

    public string Name { get { return "Need For Speed Underground 2"; } }

    public string Description
    {
      get
      {
        return "==Supported Games==\r\n" +
                "\r\n" +
                         "Need For Speed Underground 2\r\n" +
                         "\r\n" +
                         "==Instructions==\r\n" +
                         "\r\n" +
                         "No special instructions.\r\n" +
                         "\r\n";
      }
    }

    public string[] ProcessName { get { return new string[] { "Speed2" }; } }

    public string[] WindowClass { get { return null; } }

    public string[] WindowTitle { get { return null; } }

    // ***** PUBLIC METHODS *****
    public TelemetryInfo Info { get { return telemetry.Info; } }

    public TelemetryInfo NewInfo { get { return telemetry.NewInfo; } }

    public bool IsInitialized { get { return telemetry.IsInitialized; } }

    public Module()
    {
      telemetry = new Telemetry(this, Key);
    }

    /// <summary>
    /// The window handle is ignored; startup needs only the telemetry.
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
      switch (strObject)
      {
        // Each request builds a new Options and replaces any earlier one on the telemetry.
        case "OPTIONS":
          // Setup options
          telemetry.Options = new Options();

          return telemetry.Options;
      }

      // Any other key, including null, yields null.
      return null;
    }
  }
}
