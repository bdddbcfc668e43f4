/*
 * Adapts one Telemetry instance to the IModule interface by forwarding the Init, Poll and Close
 * calls and the status properties to it, while naming the game process and leaving the window
 * class and title null.
 */
namespace NFSPorsche {
    using System;
    using PlatformCommon;
    using PlatformCommon.Interface;
    internal class Module : IModule {
        /// <summary>
        /// Created once in the constructor, so Info, NewInfo and IsInitialized read this object
        /// even before Init runs.
        /// </summary>
        private Telemetry telemetry;

        public string Key { get { return "NFSPU"; } }

        public string Name { get { return "Need For Speed Porsche"; } }

        public string Description {
            get {
                return "==Supported Games==\r\n\r\nNeed For Speed: Porsche Unleashed\r\n\r\n==Instructions==\r\n\r\nNo special instructions.\r\n\r\n";
            }
        }
        public string[] ProcessName { get { return new string[] { "Porsche" }; } }
        public string[] WindowClass { get { return null; } }
        public string[] WindowTitle { get { return null; } }

        public TelemetryInfo Info { get { return this.telemetry.Info; } }

        public TelemetryInfo NewInfo { get { return this.telemetry.NewInfo; } }

        public bool IsInitialized { get { return this.telemetry.IsInitialized; } }

        public Module() {
            // Passes the module itself and its constant Key to Telemetry.
            this.telemetry = new Telemetry(this, this.Key);
        }

        /// <summary>
        /// The window handle is ignored; startup depends only on the telemetry object.
        /// </summary>
        public void Init(IntPtr m_hWnd) {
            this.telemetry.StartUp();
        }


        public void Close() {
            this.telemetry.ShutDown();
        }

        public void Poll() {
            this.telemetry.Poll();
        }

        /// <summary>
        /// Only the exact string "OPTIONS" is handled; each such call replaces telemetry.Options
        /// with a new Options instance, and any other name returns null.
        /// </summary>
        public object GetObject(string strObject) {
            if (strObject == "OPTIONS") {
                telemetry.Options = new Options();
                return telemetry.Options;
            }
            return null;
        }
    }
}
