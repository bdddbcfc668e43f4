/*
 * Defines fixed-layout telemetry value types and a parameterless playback callback. Sequential
 * layout keeps fields in declaration order when marshaled.
 */
using System;
using System.Runtime.InteropServices;

namespace PlatformCommon
{
    namespace Telemetry
    {
        /// <summary>
        /// Legacy Telemetry info
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi), Serializable]
        public struct LegacyTelemetryInfo
        {
            /// <summary>
            /// All fields are 4 bytes, so there is no padding. Time sits at offset 0, PosX at 4 and
            /// Game at 64, giving 68 bytes in all.
            /// </summary>
            public int Time;
            public float PosX, PosY, PosZ;
            public float RotX, RotY, RotZ;
            public float AccX, AccY, AccZ;
            public float SpdX, SpdY, SpdZ;
            public float SpnX, SpnY, SpnZ;
            public int Game;
        }
        /// <summary>
        /// Telemetry Header
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi), Serializable]
        public struct TelemetryInfoHeader
        {
            /// <summary>
            /// The header is four 4-byte fields, 16 bytes in all.
            /// </summary>
            public int Identifier;
            public int Version;
            public int Frames;
            public float SampleRate;
        }
        /// <summary>
        /// Playback Event Handler
        /// </summary>
        public delegate void TelemetryPlaybackEventHandler();
    }
}
