/*
 * Connects the Speedboats game to the platform's module interface by passing each lifecycle call
 * to one Telemetry instance. The constructor creates that Telemetry with the module's key. Init
 * opens the shared memory view, Poll refreshes the data, and Close releases the view. RTBoatInfo
 * gives the byte layout read from that view, so its field order and types must match what the game
 * writes.
 */
using System;
using PlatformCommon;
using PlatformCommon.Interface;
using PlatformCommon.ProcessMemory;
using Speedboats;

namespace Speedboats
{
    /// <summary>
    /// PollData fills this struct with Marshal.PtrToStructure from offset 0 of the mapped view, in
    /// declaration order. Reordering, inserting or resizing a field shifts every later value. Form1
    /// also lists the fields in this order.
    /// </summary>
    public struct RTBoatInfo
    {
        public int unk1;
        public float unk2;
        public float Pitch;
        public float unk4;
        public float Roll;
        public float Lateral;
        public float Longitudinal;
        public PlatformCommon.ProcessMemory.ProcessMath.Matrix3x3f Matrix;
        public PlatformCommon.ProcessMemory.ProcessMath.Vector3f Acceleration;
        public PlatformCommon.ProcessMemory.ProcessMath.Vector3f AngularVelocity;
        public int IsPlaying;
        public float Speed;
        public float RPM;
    }

    class Module : IModule
    {
        public Module()
        {
            // Telemetry keeps this module so it can read ProcessName when it searches for the game
            // process, and it tags both of its TelemetryInfo objects with Key.
            telemetry = new Telemetry(this, Key);
        }

        private Telemetry telemetry;

        public string Key { get { return "SPEEDBOAT"; } }
        public string Name { get { return "Speedboats"; } }
        public string Description
        {
            get
            {
                return
"==Supported Games==\r\n\r\nDesign It, Drive It : Speedboats\r\n\r\n==Instructions==\r\n\r\nEnable Motion Platform in settings.\r\n\r\n";
            }
        }
        public string[] ProcessName { get { return new string[] { "DIDIBoats" }; } }
        public string[] WindowClass { get { return new string[] {  }; } }
        public string[] WindowTitle { get { return null; } }
        public TelemetryInfo Info { get { return this.telemetry.Info; } }
        public TelemetryInfo NewInfo { get { return this.telemetry.NewInfo; } }
        public Boolean IsInitialized { get { return telemetry.IsInitialized; } }

        /// <summary>
        /// The window handle is not used. If the shared map cannot be opened, StartUp leaves
        /// IsInitialized false and does not throw.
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
        /// Each "OPTIONS" request replaces telemetry.Options with a fresh instance. Any other name
        /// returns null.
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
    }
}
