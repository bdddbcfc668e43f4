/*
 * Adapts the shared-memory telemetry reader to the host's module interface. The constructor builds
 * one Telemetry keyed by "MSFS", and Init, Poll and Close forward to its StartUp, Poll and
 * ShutDown in that order of use. Info and IsInitialized read straight through to that object, and
 * NewInfo returns the same instance as Info. The game window is matched by window class alone, and
 * GetObject creates the options control on request.
 */
using System.Windows.Forms;
using PlatformCommon.Interface;

namespace MSFS
{
    internal class Module : IModule
    {
        public string Key { get { return "MSFS"; } }
        public string Name { get { return "Microsoft Flight Simulator"; } }
        public string Description
        {
            get
            {
                return
@"==Supported Games==

Microsoft Flight Simulator 9-X, Prepar3D

==Instructions==

Requires supplied support plugin files from 'MSFS_Plugin' folder.

==Automatic Method==

Use Install SimConnect SDK and Install FSX/P3D Plugin buttons below.

==Manual Method==

Step 1:
Install SimConnect Redistributable.

Step 2:
Install supplied plugin file (MSFS-PlatformOutput.dll) into '[gamepath]\Modules' folder.

Step 3:
Install xml file (dll.xml) in the following locations:

MSFS:
C:\Users\[user]\AppData\Roaming\Microsoft\FSX

Pepar3D:
C:\Users\[user]\AppData\Roaming\Lockheed Martin\Prepar3D v2

Step 4:
Start Game Normally, a dialog box should appear, press Yes.

";
            }
        }

        public string[] ProcessName { get { return null; } }
        /// <summary>
        /// The window class is the only match criterion given, because ProcessName and WindowTitle
        /// both return null.
        /// </summary>
        public string[] WindowClass { get { return new string[] { "FS98MAIN" }; } }
        public string[] WindowTitle { get { return null; } }
        public PlatformCommon.TelemetryInfo NewInfo { get { return Info; } }
        /// <summary>
        /// The same TelemetryInfo instance comes back every time, and Telemetry.Poll updates its
        /// fields in place.
        /// </summary>
        public PlatformCommon.TelemetryInfo Info { get { return mTelemetry.Info; } }
        public bool IsInitialized { get { return mTelemetry.IsInitialized; } }


        private Telemetry mTelemetry = null;


        public Module()
        {
            mTelemetry = new Telemetry(Key);
        }


        /// <summary>
        /// hWnd is not used. If the shared mapping cannot be opened, IsInitialized stays false
        /// instead of an exception reaching the caller.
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

        public object GetObject(string strObject)
        {
            // Have DataProvider ask to load Options UI
            if (strObject == "OPTIONS")
            {
                // Each "OPTIONS" request builds a new control and stores it on the telemetry
                // object, replacing any earlier one. Any other key, including a different letter
                // case, returns null.
                mTelemetry.Options = new Options();
                return mTelemetry.Options;

            }
            else
            {
                return null;
            }
        }
    }
}
