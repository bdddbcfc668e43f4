/*
 * Loads a recorded telemetry file into an array of fixed-size frames and turns a playback clock
 * into the matching frame. The clock is a start offset plus a stopwatch: Play, Pause and Stop run,
 * hold or zero it, and setting CurrentTime moves it. PollGoPro is polled from outside; it reads
 * the clock, finds the last frame at or before that time and publishes a new TelemetryInfo as
 * Info. One lock guards this shared state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

using PlatformCommon.Telemetry;

namespace PlatformCommon
{
    /// <summary>
    /// Plays a telemetry recording (.fcr: a TelemetryInfoHeader, then Frames LegacyTelemetryInfo records,
    /// Time in ms) into Info, driven by Play/Pause/Stop and by a time set from outside (a video player).
    /// </summary>
    public static class TelemetryPlaybackManager
    {
        private static readonly object mLock = new object();
        /// <summary>
        /// PollGoPro's search needs these frames in ascending Time order.
        /// </summary>
        private static LegacyTelemetryInfo[] mFrames = new LegacyTelemetryInfo[0];
        private static readonly Stopwatch mWatch = new Stopwatch();
        private static TimeSpan mStartTime = TimeSpan.Zero;

        public static TelemetryInfo Info { get; private set; } = new TelemetryInfo("PLAYBACK");
        public static LegacyTelemetryInfo[] Frames { get { return mFrames; } }
        public static bool IsLoaded { get; private set; }
        public static bool IsPlaying { get; private set; }
        public static bool IsPaused { get; private set; }
        public static int TotalFrames { get { return mFrames.Length; } }
        public static int CurrentFrame { get; private set; }
        /// <summary>
        /// The total time is the Time of the last frame, not a frame count, and an empty recording
        /// gives zero.
        /// </summary>
        public static TimeSpan TotalTime { get { return mFrames.Length == 0 ? TimeSpan.Zero : TimeSpan.FromMilliseconds(mFrames[mFrames.Length - 1].Time); } }

        /// <summary>
        /// The playback position; setting it moves playback there.
        /// </summary>
        public static TimeSpan CurrentTime
        {
            get { lock (mLock) return mStartTime + mWatch.Elapsed; }
            // Moving resets the stopwatch and restarts it only while playing, so a paused or
            // stopped player stays at the new time until Play.
            set { lock (mLock) { mStartTime = value; mWatch.Reset(); if (IsPlaying) mWatch.Start(); } }
        }

        public static bool Load(string path)
        {
            try
            {
                byte[] data = File.ReadAllBytes(path);
                int headerSize = Marshal.SizeOf(typeof(TelemetryInfoHeader)), frameSize = Marshal.SizeOf(typeof(LegacyTelemetryInfo));
                TelemetryInfoHeader header = Read<TelemetryInfoHeader>(data, 0);
                // Only whole frames in the data count: a header claiming 100 frames on data that
                // holds 40 loads 40, and a negative count loads none.
                int count = Math.Min(header.Frames, (data.Length - headerSize) / frameSize);
                var frames = new LegacyTelemetryInfo[Math.Max(0, count)];
                for (int i = 0; i < frames.Length; i++)
                    frames[i] = Read<LegacyTelemetryInfo>(data, headerSize + i * frameSize);
                // The frames replace the old ones only after all are parsed, so a failed load
                // keeps the previous recording.
                lock (mLock)
                {
                    Stop();
                    mFrames = frames;
                    IsLoaded = true;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Pins the array so its address stays fixed while the structure is marshalled from the
        /// given byte offset.
        /// </summary>
        private static T Read<T>(byte[] data, int offset)
        {
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try { return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject() + offset, typeof(T)); }
            finally { handle.Free(); }
        }

        public static void Play()
        {
            lock (mLock) { IsPlaying = true; IsPaused = false; mWatch.Start(); }
        }

        public static void Pause()
        {
            lock (mLock) { IsPlaying = false; IsPaused = true; mWatch.Stop(); }
        }

        public static void Stop()
        {
            // IsPaused is cleared as well, so the next PollGoPro publishes an empty Info.
            lock (mLock) { IsPlaying = IsPaused = false; mWatch.Reset(); mStartTime = TimeSpan.Zero; CurrentFrame = 0; }
        }

        /// <summary>
        /// Stops playback and clears Info; the recording stays loaded.
        /// </summary>
        public static void Reset()
        {
            Stop();
            Info = new TelemetryInfo("PLAYBACK");
        }

        /// <summary>
        /// Moves to the frame of the current time and fills Info from it; stopped, Info is cleared.
        /// </summary>
        public static void PollGoPro()
        {
            lock (mLock)
            {
                var info = new TelemetryInfo("PLAYBACK");
                if ((IsPlaying || IsPaused) && mFrames.Length > 0)
                {
                    double ms = CurrentTime.TotalMilliseconds;
                    int lo = 0, hi = mFrames.Length - 1;
                    // Finds the last frame whose Time is at or before ms, or frame 0 if every
                    // frame is later. With Times 0, 40 and 80 and ms 65, mid 1 (40 ≤ 65) sets lo
                    // to 1, then mid 2 (80 > 65) sets hi to 1, giving frame 1.
                    while (lo < hi)
                    {
                        // Rounding mid up makes lo = mid always shrink the range, so the loop
                        // ends.
                        int mid = (lo + hi + 1) / 2;
                        if (mFrames[mid].Time <= ms) lo = mid; else hi = mid - 1;
                    }
                    CurrentFrame = lo;
                    LegacyTelemetryInfo f = mFrames[lo];
                    info.IsOnTrack = 1;
                    info.PacketTime = f.Time;
                    info.PositionX = f.PosX; info.PositionY = f.PosY; info.PositionZ = f.PosZ;
                    // The recorded axes map to these names: X rotation is pitch, Y is yaw and Z is
                    // roll; for acceleration, Y is vertical and Z is longitudinal.
                    info.Pitch = f.RotX; info.Yaw = f.RotY; info.Roll = f.RotZ;
                    info.Lateral = f.AccX; info.Vertical = f.AccY; info.Longitudinal = f.AccZ;
                    info.VelocityX = f.SpdX; info.VelocityY = f.SpdY; info.VelocityZ = f.SpdZ;
                    info.SpinX = f.SpnX; info.SpinY = f.SpnY; info.SpinZ = f.SpnZ;
                }
                // Info is replaced by a fully filled object instead of being edited in place.
                Info = info;
            }
        }
    }
}
