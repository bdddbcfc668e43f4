/*
 * Adapts the Monster Games telemetry reader to the host's IModule contract. The constructor builds
 * a Telemetry bound to this module and its key, and Init, Poll and Close forward to StartUp, Poll
 * and ShutDown. Info and NewInfo pass through the two snapshots Telemetry keeps, and IsInitialized
 * passes through its flag.
 */
using System;
using PlatformCommon;
using PlatformCommon.Interface;
using PlatformCommon.ProcessMemory;

namespace NASCAR
{
    internal class Module : IModule
    {
        public string Key
        {
            get { return "NASCAR"; }
        }
        public string Name
        {
            get { return "Monster Games"; }
        }
        public string Description
        {
            get { return "==Supported Games==\r\n\r\nNASCAR Heat 3, NASCAR Heat 4, NASCAR Heat 5, Tony Stewarts Sprint Car Racing, Tony Stewarts All American Racing\r\n\r\n==Instructions==\r\n\r\nNo special instructions.\r\n\r\n"; }
        }
        public string[] ProcessName
        {
            // Telemetry hands this list to ProcessMemory.Find, both when starting up and when
            // searching again after the game is not found.
            get { return new string[] { "NASCARHeat3", "NASCARHeat4", "NASCARHeat5", "NASCARHeat6", "SprintCarRacing", "AllAmericanRacing" }; }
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
            get { return telemetry.Info; }
        }
        public PlatformCommon.TelemetryInfo NewInfo
        {
            get { return telemetry.NewInfo; }
        }

        public bool IsInitialized
        {
            get { return telemetry.IsInitialized; }
        }
        private Telemetry telemetry;
        public Module()
        {
            // Passing this module lets Telemetry read ProcessName back whenever it searches for
            // the game process.
            telemetry = new Telemetry(this, Key);
        }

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
            // Each OPTIONS request builds a new panel, which Telemetry then fills with status text
            // on every read; any other name returns null.
            if (strObject == "OPTIONS")
            {
                telemetry.Options = new Options();
                return telemetry.Options;
            }
            return null;
        }
    }
}
