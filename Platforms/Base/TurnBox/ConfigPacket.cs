/*
 * Lays out a set of force settings with no padding between fields, so the struct is 8 bytes: a
 * 16-bit Degrees, then six single-byte values.
 */
using System.Runtime.InteropServices;

namespace Platforms.Base.TurnBox
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ConfigPacket
    {
        public short Degrees;
        public byte Force;
        public byte Damping;
        public byte Spring;
        public byte ForceLimit;
        public byte Velocity;
        public byte Linearity;
    }
}
