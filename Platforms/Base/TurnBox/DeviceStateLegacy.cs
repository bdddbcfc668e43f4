/*
 * Lays out a device state record byte for byte with no padding: ID, a 16-bit X, five single-byte
 * values, then fourteen 16-bit reserved fields, 36 bytes in all.
 */
using System.Runtime.InteropServices;

namespace Platforms.Base.TurnBox
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DeviceStateLegacy
    {
        public byte ID;
        /// <summary>
        /// With Pack = 1, X starts at offset 1, right after ID, rather than being aligned to offset
        /// 2.
        /// </summary>
        public short X;
        public byte Y;
        public byte Z;
        public byte RZ;
        public byte Buttons;
        public byte Message;
        public short Reserved0;
        public short Reserved1;
        public short Reserved2;
        public short Reserved3;
        public short Reserved4;
        public short Reserved5;
        public short Reserved6;
        public short Reserved7;
        public short Reserved8;
        public short Reserved9;
        public short Reserved10;
        public short Reserved11;
        public short Reserved12;
        public short Reserved13;
    }
}
