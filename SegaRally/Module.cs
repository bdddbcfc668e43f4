/*
 * Connects the SEGA Rally game to the platform through the IModule interface: it names the game,
 * gives the process names to search for, and hands every lifecycle call and data request to one
 * Telemetry object. The constructor creates that Telemetry object, so the Info, NewInfo and
 * IsInitialized properties already work before Init runs. Init, Poll and Close forward to StartUp,
 * Poll and ShutDown. The Options object is attached only when GetObject asks for it.
 */
using PlatformCommon;
using PlatformCommon.Interface;
using System;

namespace SegaRally
{
    class Module : IModule
    {
        private Telemetry telemetry;

        #region - Public Properties -

        /// <summary>
        /// Passed to the Telemetry constructor, which uses it as the key of both TelemetryInfo
        /// objects it creates.
        /// </summary>
        public string Key
        {
            get { return "SEGARALLY"; }
        }

        public string Name
        {
            get
            {
                return "SEGA Rally";
            }
        }

        public string Description
        {
            get
            {
                return "" +
                    "==Supported Games==" + "\r\n" +
                    "\r\n" +
                    "SEGA Rally Revo" + "\r\n" +
                    "\r\n" +
                    "==Instructions==" + "\r\n" +
                    "\r\n" +
                    "No special instructions." + "\r\n" +
                    "\r\n";
            }
        }

        /// <summary>
        /// Both names are handed to ProcessMemory.Find in StartUp, and again whenever PollData
        /// searches for the process after losing it.
        /// </summary>
        public string[] ProcessName
        {
            get
            {
                return new string[] { "SEGA Rally", "SEGA Rally_SSE1" };
            }
        }

        public string[] WindowClass
        {
            get { return null; }
        }

        public string[] WindowTitle
        {
            get { return null; }
        }

        /// <summary>
        /// Returns the snapshot copied in Telemetry.Poll, while NewInfo is the object PollData
        /// writes into.
        /// </summary>
        public TelemetryInfo Info
        {
            get
            {
                return telemetry.Info;
            }
        }

        public TelemetryInfo NewInfo
        {
            get
            {
                return telemetry.NewInfo;
            }
        }

        public bool IsInitialized
        {
            get { return telemetry.IsInitialized; }
        }

        #endregion

        #region - Constructor -

        public Module()
        {
            telemetry = new Telemetry(this, this.Key);
        }

        #endregion

        #region - Public Methods -

        /// <summary>
        /// StartUp clears the pointer lock and searches for the process; a failed search leaves
        /// IsInitialized false.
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

        /// <summary>
        /// Each "OPTIONS" request replaces the Options object, so PollData's status text goes only
        /// to the newest one; any other string returns null.
        /// </summary>
        public object GetObject(string strObject)
        {
            if (strObject == "OPTIONS")
            {
                telemetry.Options = new Options();
                return telemetry.Options;
            }

            return null;
        }

        #endregion
    }
}
