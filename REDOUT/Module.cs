/*
 * Adapts a Telemetry instance to the platform's IModule contract for Redout. The constructor
 * creates the Telemetry, keyed by this module's Key. Init, Poll and Close forward to its StartUp,
 * Poll and ShutDown, and Info and IsInitialized read straight from it. The game window is
 * described by its window class alone, because ProcessName and WindowTitle both return null.
 */
using System;

namespace REDOUT
{
    class Module : PlatformCommon.Interface.IModule
    {
        /// <summary>
        /// Assigned only in the constructor, so it is already non-null when Info or IsInitialized
        /// is read before Init.
        /// </summary>
        private Telemetry mTelemetry;

        public String Key
        {
            get
            {
                return "REDOUT"; // DON'T EDIT THIS
            }
        }

        public String Name
        {
            get
            {
                return "Redout";
            }
        }

        public string Description
        {
            get
            {
                return "==Supported Games==\r\n\r\nRedout Steam\r\n\r\n==Instructions==\r\n\r\nNo special instructions.\r\n\r\n";
            }
        }

        public String[] ProcessName
        {
            get
            {
                return null;
            }
        }

        public String[] WindowClass
        {
            get
            {
                return new string[] { 
                  "UnrealWindow"
                };
            }
        }

        public String[] WindowTitle
        {
            get
            {
                return null;
            }
        }

        public PlatformCommon.Telemetry.TelemetryInfo Info
        {
            get
            {
                return mTelemetry.Info;
            }
        }

        public Boolean IsInitialized
        {
            get
            {
                return mTelemetry.IsInitialized;
            }
        }

        public Module()
        {
            // Key is a constant getter, so the Telemetry instance always receives "REDOUT".
            mTelemetry = new Telemetry(Key);
        }

        public void Init()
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

        /// <summary>
        /// Returns null for every name because strObject is never read.
        /// </summary>
        public object GetObject(string strObject)
        {
            return null;
        }
    }
}
