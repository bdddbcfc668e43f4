/*
 * Adapts one Telemetry instance to the IModule contract for a single game. The identity properties
 * name the game and the process to look for, while Init, Poll, Close and the info properties all
 * forward to that shared Telemetry, which the constructor creates. GetObject hands out an options
 * object on request.
 */
using PlatformCommon;
using PlatformCommon.Interface;
using PlatformCommon.ProcessMemory;
using System;
using System.Windows.Media.Media3D;

namespace NFSPayback
{
    class Module : IModule
    {
        public string Key { get { return "NFSPAYBACK"; } }

        public string Name { get { return "Need For Speed Payback"; } }

        public string Description
        {
            get
            {
                return "==Supported Games==\r\n" +
                "\r\n" +
                "Need For Speed: Payback\r\n" +
                "\r\n" +
                "==Instructions==\r\n" +
                "\r\n" +
                "No special instructions.\r\n" +
                "\r\n";
            }
        }

        public string[] ProcessName { get { return new string[] { "NeedForSpeedPayback" }; } }

        public string[] WindowClass { get { return null; } }

        public string[] WindowTitle { get { return null; } }

        public TelemetryInfo Info { get { return telemetry.Info; } }

        public TelemetryInfo NewInfo { get { return telemetry.NewInfo; } }

        public bool IsInitialized { get { return telemetry.IsInitialized; } }

        private Telemetry telemetry;

        public Module()
        {
            // Created here rather than in Init, so Info, NewInfo and IsInitialized have a target
            // even before Init runs.
            telemetry = new Telemetry(this, Key);
        }

        /// <summary>
        /// The window handle is ignored; startup only calls StartUp on the shared telemetry.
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
            // Each "OPTIONS" request builds a new Options, stores it on telemetry in place of any
            // earlier one, and returns it; any other string returns null.
            if (strObject == "OPTIONS")
            {
                telemetry.Options = new Options();

                return telemetry.Options;
            }
            else
            {
                return null;
            }
        }
    }
}
