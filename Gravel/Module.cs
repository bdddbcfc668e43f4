/*
 * Wraps a Telemetry instance, created in the constructor with this module's Key, behind the
 * platform's IModule interface; Init, Poll and Close forward to its StartUp, Poll and ShutDown.
 */
using System;
using PlatformCommon;

namespace Gravel
{
    class Module : PlatformCommon.Interface.IModule
    {
        public String Key => "Gravel";
        public String Name => "Gravel";
        public String Description => "==Supported Games==\r\n\r\nGravel\r\n\r\n==Instructions==\r\n\r\nNo special instructions.\r\n\r\n\r\n\r\n";

        /// <summary>
        /// Only a process name is supplied; window class and title are null.
        /// </summary>
        public String[] ProcessName => new String[] { "gravel-Win64-Shipping" };
        public String[] WindowClass => null;
        public String[] WindowTitle => null;

        public PlatformCommon.TelemetryInfo Info => mTelemetry.Info;
        public PlatformCommon.TelemetryInfo NewInfo => mTelemetry.NewInfo;

        public bool IsInitialized => mTelemetry.IsInitialized;

        private Telemetry mTelemetry;
        public Module()
        {
            mTelemetry = new Telemetry(this, this.Key);
        }

        /// <summary>
        /// The window handle is ignored.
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
            // Each OPTIONS request replaces the telemetry's Options with a new instance and
            // returns it; any other string returns null.
            if (strObject == "OPTIONS")
            {
                mTelemetry.Options = new Options();
                return mTelemetry.Options;
            }
            return null;
        }
    }
}
