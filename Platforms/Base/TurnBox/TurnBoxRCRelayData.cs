/*
 * Holds steering and throttle as two 32-bit floats, 8 bytes in sequence.
 */
using System.Runtime.InteropServices;

namespace Platforms.Base.TurnBox
{
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct TurnBoxRCRelayData
    {
        public float Steering;
        public float Throttle;
    }
}
