/*
 * Adapts a Telemetry instance to the IModule plugin contract. The constructor creates it with the
 * module key, Init starts it, Poll forwards each poll, Close shuts it down, and Info, NewInfo and
 * IsInitialized read straight through to it. GetObject("OPTIONS") builds a fresh Options control,
 * stores it on the telemetry and returns it, while any other request returns null. Only process
 * names are supplied; window class and title both return null.
 */
using System;
using System.Linq;

using PlatformCommon;
using PlatformCommon.Interface;


namespace TheCrew
{
    class Module : IModule
    {
        #region Variables ------------------------------------

        private Telemetry telemetry;

        #endregion

        #region Public Properties ----------------------------

        public string Key { get { return "THECREW"; } }
        public string Name { get { return "The Crew"; } }

        public string Description
        {
            get
            {
                return "" +
                    "==Supported Games==\r\n\r\nThe Crew, The Crew 2\r\n\r\n"+
                    "==Instructions==\r\n\r\nRequires supplied script files from 'TheCrew_Plugin' folder\r\n\r\n"+
                    "=Automatic Method=\r\n\r\nUse Automatic Configure button below\r\n\r\n"+
                    "=Manual Method=\r\n\r\nInstall supplied script files (ExtraConfig.xml) into 'My Documents\\The Crew' or 'My Documents\\The Crew 2' folder\r\n";
            }
        }


        public string[] ProcessName { get { return new string[] { "TheCrew", "TheCrew2" }; } }
        public string[] WindowClass { get { return null; } }
        public string[] WindowTitle { get { return null; } }

        public TelemetryInfo Info { get { return telemetry.Info; } }
        public TelemetryInfo NewInfo { get { return telemetry.NewInfo; } }
        public bool IsInitialized { get { return telemetry.IsInitialized; } }

        #endregion

        #region Constructor ----------------------------------

        public Module()
        {
            // Created here rather than in Init, so the pass-through properties have a non-null
            // field to read even before startup.
            telemetry = new Telemetry(this.Key);
        }

        #endregion

        #region Public Method --------------------------------

        /// <summary>
        /// The window handle is ignored; startup relies only on the key given at construction.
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
            switch (strObject)
            {
                case "OPTIONS":
                    // Each call replaces any Options instance the telemetry held before.
                    telemetry.Options = new Options();
                    return telemetry.Options;
            }

            return null;
        }
        #endregion
    }
}
