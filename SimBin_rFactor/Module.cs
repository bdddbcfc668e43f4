/*
 * Connects the platform's module interface to this namespace's memory-map Telemetry reader. The
 * constructor builds the reader from Key. Init opens the game's shared data through StartUp, Poll
 * refreshes it, and Close releases it, so Poll only gives live data between Init and Close. Info
 * and NewInfo hand out the reader's single TelemetryInfo, which Poll changes in place.
 */
namespace SimBin_rFactor
{
  using PlatformCommon;

  /// <summary>
  /// Platform entry point. Every call is passed to a single Telemetry built with this module's Key.
  /// </summary>
  class Module : PlatformCommon.Interface.IModule
  {
    public string Key
    {
      // Also handed to TelemetryInfo in the constructor.
      get { return "RFSBS3"; }
    }

    public string Name
    {
      get { return "rFactor/SimBin/Sector3"; }
    }

    public string Description
    {
      get { return "==Supported Games==\r\n\r\n" +
              "GTL, GTR2, STCC, RACE07, RaceRoom, rFactor, rFactor 2, etc..\r\n\r\n" +
              "Note: GTL, GTR, GTR2 do not provide orientation data\r\n\r\n" +
              "==Instructions==\r\n" +
              "SimBin/Sector3:\r\n\r\n" +
              "No special instructions.\r\n\r\n" +
              "rFactor:\r\n\r\n" +
              "Requires supplied plugin file from 'rFactor_Plugin' folder.\r\n\r\n" +
              "==Automatic Method==\r\n\r\n" +
              "Use Install rFactor Plugin button below.\r\n\r\n" +
              "==Manual Method==\r\n\r\n" +
              "Install supplied plugin (rF1-PlatformOutput.dll) into '[gamepath]\\Plugins' folder.\r\n\r\n" +
              "rFactor2: \r\n\r\n" +
              "Requires supplied plugin files from 'rFactor2_Plugin' folder.\r\n\r\n" +
              "==Automatic Method==\r\n\r\n" +
              "Use Install rFactor2 Plugin button below.\r\n\r\n" +
              "==Manual Method==\r\n\r\n" +
              "Install supplied plugin folders (Bin32, Bin64) into '[gamepath]' folder.\r\n\r\n"
           ; }
    }

    public string[] ProcessName
    {
      get { return null; }
    }

    public string[] WindowClass
    {
      get { return new string[] { "CUBERealtime", "CUBEApp" }; }
    }

    public string[] WindowTitle
    {
      get { return null; }
    }

    /// <summary>
    /// Returns the same object as Info, not a separate copy, so both show the values from the
    /// latest Poll.
    /// </summary>
    public TelemetryInfo NewInfo { get { return Info; } }
    public TelemetryInfo Info
    {
      get { return this.mTelemetry.Info; }
    }

    public bool IsInitialized
    {
      get { return this.mTelemetry.IsInitialized; }
    }

    public Module()
    {
      this.mTelemetry = new Telemetry(this.Key);
    }

    public void Init(System.IntPtr hWnd)
    {
      // hWnd is not used. StartUp tries each known map name, and IsInitialized reports whether a
      // view could be opened.
      this.mTelemetry.StartUp();
    }

    public void Close()
    {
      // ShutDown disposes the map and view and nulls them, so Init can open them again later.
      this.mTelemetry.ShutDown();
    }

    public void Poll()
    {
      // Each call reads the shared map straight away, with no rate limit in this module.
      this.mTelemetry.Poll();
    }

    /// <summary>
    /// Each "OPTIONS" request builds a new panel and replaces the one held by Telemetry. Any other
    /// name returns null.
    /// </summary>
    public object GetObject(string strObject)
    {
      if (strObject == "OPTIONS")
      {
        this.mTelemetry.Options = new Options();
        return this.mTelemetry.Options;
      }

      return null;
    }

    /// <summary>
    /// Assigned only in the constructor, so it is never null when the members above use it.
    /// </summary>
    private Telemetry mTelemetry;
  }
}
