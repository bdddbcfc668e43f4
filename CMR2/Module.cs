/*
 * Host-facing adapter for Colin McRae Rally 2.0. It forwards the lifecycle calls to one Telemetry
 * instance, and the game process is looked up by the process name it declares.
 */
using PlatformCommon;
using PlatformCommon.Interface;
using System;

namespace CMR2
{
    class Module : IModule
    {
        private Telemetry telemetry;

        public Module()
        {
            // The module passes itself so Telemetry can read ProcessName whenever it searches for
            // the game process.
            this.telemetry = new Telemetry(this, Key);
        }

        #region Public Properties

        public string Key => "CMR2";
        public string Name => "Colin McRae Rally 2.0";
        public string Description => "==Supported Games==\r\n\r\nColin McRae Rally 2.0\r\n\r\n==Instructions==\r\n\r\nNo special instructions.\r\n\r\n";
        public string[] ProcessName => new string[]{ "CMR2" };
        public string[] WindowClass => null;
        public string[] WindowTitle => null;

        #endregion

        #region Public Methods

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
        
        public PlatformCommon.TelemetryInfo Info => this.telemetry.Info;

        public PlatformCommon.TelemetryInfo NewInfo => this.telemetry.NewInfo;

        public bool IsInitialized => this.telemetry.IsInitialized;

        public object GetObject(string strObject)
        {
            // Each "OPTIONS" request builds a new Options and hands it to the telemetry, which
            // then writes its status text into that object; any other name returns null.
            if (strObject == "OPTIONS")
            {
                this.telemetry.Options = new Options();
                return this.telemetry.Options;
            }

            return null;
        }

        #endregion
    }
}
