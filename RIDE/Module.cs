/*
 * Connects the RIDE game to the host through IModule: it supplies the game's key, name,
 * description and process name, and passes the host's lifecycle calls and telemetry reads on to
 * one Telemetry object created in the constructor. GetObject("OPTIONS") builds an Options object
 * and gives it to that Telemetry, which sends its status text to it while polling.
 */
using PlatformCommon;
using PlatformCommon.Interface;
using System;

namespace RIDE
{
    class Module : IModule
    {
        public string Key
        {
            get { return "RIDE"; }
        }

        public string Name
        {
            get { return "RIDE"; }
        }

        public string Description
        {
            get { return "==Supported Games==\r\n\r\nRIDE 4\r\n\r\n==Instructions==\r\n\r\nNo special instructions.\r\n\r\n\r\n\r\n"; }
        }

        public string[] ProcessName
        {
            // A new array is built on every read, so a caller that changes it does not affect
            // later reads.
            get { return new string[] { "ride4-Win64-Shipping" }; }
        }

        /// <summary>
        /// Returning null for the window class and title leaves ProcessName as the only identifier
        /// this module supplies.
        /// </summary>
        public string[] WindowClass { get { return null; } }

        public string[] WindowTitle { get { return null; } }

        public PlatformCommon.TelemetryInfo Info
        {
            get { return mTelemetry.Info; }
        }

        public PlatformCommon.TelemetryInfo NewInfo
        {
            get { return mTelemetry.NewInfo; }
        }

        public bool IsInitialized
        {
            get { return mTelemetry.IsInitialized; }
        }

        Telemetry mTelemetry;

        public Module()
        {
            mTelemetry = new Telemetry(this, Key);
        }

        /// <summary>
        /// The window handle is ignored; StartUp clears the pointer lock and passes ProcessName to
        /// ProcessMemory.Find.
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
            // Each call replaces the Options held by Telemetry, so only the object returned last
            // receives status updates; any other name returns null.
            if (strObject == "OPTIONS")
            {
                mTelemetry.Options = new Options();
                return mTelemetry.Options;
            }
            else
                return null;
        }
    }
}
