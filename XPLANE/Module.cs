/*
 * Adapts the X-Plane UDP telemetry reader to the IModule interface. It supplies identity strings,
 * setup instructions and window-class matching values, and forwards Init, Poll and Close to a
 * single Telemetry instance that the constructor creates, so that instance's state backs Info and
 * IsInitialized.
 */
using PlatformCommon.Interface;
using PlatformCommon;

namespace XPLANE
{
    class Module : IModule
    {
        public string Key { get { return "XPLANE"; } }
        public string Name { get { return "X-Plane"; } }
        /// <summary>
        /// Setup text for the user; the port 49001 it names must match the port that
        /// Telemetry.StartUp binds.
        /// </summary>
        public string Description { get { return "==Supported Games==\r\n" +
                                                    "\r\n" +
                                                    "X-Plane\r\n"+
                                                    "\r\n" +
                                                    "==Instructions==\r\n" +
                                                    "\r\n" +
                                                    "Enable 'IP of data receiver' on Net Connections settings with IP 127.0.0.1 and port 49001\r\n" +
                                                    "\r\n" +
                                                    "On Data Input & Output Settings, On DataSet tab, check the left-most box for  \r\n" +
                                                    "\r\n" +
                                                    "4 Mach VVI G-Load\r\n" +
                                                    "16 angual velocities\r\n" +
                                                    "17 pitch roll headings\r\n" +
                                                    "20 lat long alt\r\n" +
                                                    "21 loc vel distance travelled\r\n" +
                                                    "\r\n" +
                                                    "\r\n"; } }
        /// <summary>
        /// No process names are given, so matching relies on the "X-System" window class, with an
        /// empty title list.
        /// </summary>
        public string[] ProcessName { get { return null; } }
        public string[] WindowClass { get { return new string[] { "X-System" }; } }
        public string[] WindowTitle { get { return new string[] { }; } }

        private Telemetry mTelemetry;
        /// <summary>
        /// NewInfo and Info return the same object held by the telemetry reader.
        /// </summary>
        public TelemetryInfo NewInfo { get { return Info; } }
        public TelemetryInfo Info { get { return mTelemetry.Info; } }
        public bool IsInitialized { get { return mTelemetry.IsInitialized; } }

        public Module()
        {
            // The telemetry is keyed with the module Key, so its info carries "XPLANE".
            mTelemetry = new Telemetry(Key);
        }

        public void Init(System.IntPtr hWnd)
        {
            // The window handle is ignored; start-up only opens the UDP listener.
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
            // No named objects are exposed; every name yields null.
            return null;
        }
    }
}
