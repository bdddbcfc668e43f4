/*
 * Adapts a Telemetry object to the platform's module interface for City Car Driving, passing
 * start-up, shutdown and polling through to it and exposing its Info and NewInfo. The game is
 * identified only by window class, as process name and title are null.
 */
using System;

using System.ComponentModel;


using System.Windows;

using System.Windows.Media.Media3D;
using PlatformCommon;
using Panel = System.Windows.Forms.Panel;

namespace CityCarDriving
{
    class Module : PlatformCommon.Interface.IModule
    {
        /// <summary>
        /// Set in the constructor, so the properties and methods below can use it without a null
        /// check.
        /// </summary>
        Telemetry telemetry;

        public string Key => "CITYCAR";
        public string Name => "City Car Driving";
        public string Description => "==Supported Games==\r\n\r\n" +
            "City Car Driving\r\n\r\n" +
            "==Instructions==\r\n\r\n" +
            "No special instructions.\r\n\r\n";

        public string[] ProcessName => null;
        public string[] WindowClass => new string[]{ "Nebula2 window class"};
        public string[] WindowTitle => null;

        public TelemetryInfo Info => telemetry.Info;
        public TelemetryInfo NewInfo => telemetry.NewInfo;

        public bool IsInitialized => telemetry.IsInitialized;

        public Module()
        {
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
            // Each OPTIONS request replaces the telemetry's Options with a new instance; any other
            // string returns null.
            if (strObject == "OPTIONS")
            {
                telemetry.Options = new Options();
                return telemetry.Options;
            }
            return null;
        }
    }
}
