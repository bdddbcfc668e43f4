/*
 * Connects the Assetto Corsa telemetry reader to the IModule contract. The game is matched by the
 * window class "acsW", with no process name or window title. Init, Poll and Close are forwarded to
 * one Telemetry instance that the constructor creates with the module's key.
 */
using PlatformCommon.Interface;
using PlatformCommon;

namespace AssettoCorsa
{
    class Module : IModule
    {
        public string Key { get { return "ASSETTOCORSA"; } }
        public string Name { get { return "Assetto Corsa"; } }
        public string Description { get { return
            "==Supported Games==\r\n"+
            "\r\nAssetto Corsa" +
            "\r\n\r\n==Instructions==\r\n" +
            "\r\nNo special instructions." +
            "\r\n " +
            "\r\n"; } }

        /// <summary>
        /// Null here and in WindowTitle leave the window class as the only identifier this module
        /// supplies.
        /// </summary>
        public string[] ProcessName { get { return null; } }
        public string[] WindowClass { get { return new[] { "acsW" }; } }
        public string[] WindowTitle { get { return null; } }

        private Telemetry mTelemetry;

        /// <summary>
        /// Both info properties read through to the Telemetry object, so they show whatever the
        /// latest Poll wrote.
        /// </summary>
        public TelemetryInfo NewInfo { get { return Info; } }
        public TelemetryInfo Info { get { return mTelemetry.Info; } }
        public bool IsInitialized { get { return mTelemetry.IsInitialized; } }

        public Module()
        {
            mTelemetry = new Telemetry(Key);
        }
        
        /// <summary>
        /// The window handle is not used; a StartUp failure shows up as IsInitialized staying
        /// false.
        /// </summary>
        public void Init(System.IntPtr hWnd)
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
        /// No named objects are exposed; every request returns null.
        /// </summary>
        public object GetObject(string strObject)
        {
            return null;
        }
    }
}
