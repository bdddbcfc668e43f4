/*
 * Exposes a wave generator as a telemetry module by forwarding every property and lifecycle call
 * to one Telemetry instance built with the module key, so Init, Poll and Close drive its startup,
 * polling and shutdown.
 */
using PlatformCommon;
using PlatformCommon.Interface;
using System;

namespace WAVEGEN
{
    class Module : IModule
    {
        private Telemetry telemetry;

        public string Key { get { return "WAVEGEN"; } }
        public string Name { get { return "Wave Generator"; } }

        public string Description { get { return "==Supported Games==\r\n" +

"\r\n" +

"N/A\r\n" +

"\r\n" +

"==Instructions==\r\n" +

"\r\n" +

"Use options window\r\n" +

"\r\n" +

" \r\n"; } }

        /// <summary>
        /// All three lookup lists are null, not empty arrays, so callers must handle null.
        /// </summary>
        public string[] ProcessName { get { return null; } }

        public string[] WindowClass { get { return null; } }

        public string[] WindowTitle { get { return null; } }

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
            get
            { 
                    return telemetry.IsInitialized;
               
            }
        }


        public Module()
        {
            // Telemetry is created before Init, so Info, NewInfo and IsInitialized can be read
            // right after construction.
            telemetry = new Telemetry(Key);
        }

        /// <summary>
        /// The window handle is ignored; only StartUp runs.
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
            // Only the exact, case-sensitive key "OPTIONS" returns the telemetry options; any
            // other string, including null, gets null.
            if (strObject == "OPTIONS")
            {
                
                    return telemetry.Options;
                
            }
            return null;
        }
    }
}
