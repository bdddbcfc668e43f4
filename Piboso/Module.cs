/*
 * Adapts the PiBoSo telemetry source to the IModule interface. Apart from fixed identifying
 * strings, every member forwards to one Telemetry object built in the constructor. Init opens the
 * shared-memory reader, Poll refreshes Info from it, and Close releases it. IsInitialized reports
 * whether startup found the mapping. GetObject hands back a new Options control and also stores it
 * on that Telemetry.
 */
using System;
using PlatformCommon.Interface;
using PlatformCommon;
using System.Windows.Forms;

namespace Piboso
{
    class Module : IModule
    {
        /// <summary>
        /// The single reader used by every lifecycle call; Info and IsInitialized read straight
        /// through to it, so both are valid right after construction, before Init.
        /// </summary>
        Telemetry mTelemetry;
        public string Key
        {
            get { return "PIBOSO"; }
        }

        public string Name
        {
            get
            {
                return "PiBoSo";
            }
        }

        public string Description
        {
            get
            {
                return "==Supported Games==" + Environment.NewLine + Environment.NewLine +
                "Kart Racing Pro, World Racing Series" + Environment.NewLine + Environment.NewLine +
                 "==Instructions==" + Environment.NewLine + Environment.NewLine +
                 "Requires supplied plugin files from 'PiBoSo_Plugins' folder." + Environment.NewLine + Environment.NewLine +
                 "Install supplied plugin into " + Environment.NewLine + Environment.NewLine + 
                 "World Racing Series:" + Environment.NewLine + Environment.NewLine + "'[gamepath]\\wrs\\plugins'" + Environment.NewLine + Environment.NewLine +
                 "Kart Racing Pro:"+ Environment.NewLine + Environment.NewLine + "'[gamepath]\\plugins'" + Environment.NewLine + 
                " " + Environment.NewLine;
            }
        }

        public string[] ProcessName
        {
            // With null process names and window titles, WindowClass is the only identifying value
            // this module supplies.
            get { return null; }
        }


        public string[] WindowClass
        {
            get
            {
                return new string[] { "Core Window Class" };
            }
        }

        public string[] WindowTitle
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// NewInfo and Info return the same object, which Telemetry.Poll updates in place rather
        /// than replacing.
        /// </summary>
        public TelemetryInfo NewInfo { get { return Info; } }
        public TelemetryInfo Info
        {
            get
            {
                return mTelemetry.Info;
            }
        }

        public bool IsInitialized
        {
            get
            {
                return mTelemetry.IsInitialized;
            }
        }

        public Module()
        {
            mTelemetry = new Telemetry(this.Key);
        }


        /// <summary>
        /// hWnd is not used; startup depends only on the shared memory being present, and if it is
        /// missing IsInitialized stays false until Init runs again.
        /// </summary>
        public void Init(IntPtr hWnd)
        {
            this.mTelemetry.StartUp();
        }

        public void Close()
        {

            this.mTelemetry.ShutDown();
        }

        public void Poll()
        {
            this.mTelemetry.Poll();
        }

        /// <summary>
        /// Only the key "OPTIONS" yields an object; each call builds a new Options control and
        /// replaces the one held by Telemetry, and any other key gives null.
        /// </summary>
        public object GetObject(string strObject)
        {
            if (strObject == "OPTIONS")
            {
                mTelemetry.Options = new Options();
                return mTelemetry.Options;
            }

            return null;
        }

    }
}
