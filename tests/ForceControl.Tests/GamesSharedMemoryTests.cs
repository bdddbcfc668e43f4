/*
 * Checks that each game module reading a named shared memory map turns a hand-written record into
 * the expected telemetry. Read creates the map before the module starts. For each frame it
 * overwrites the map from offset 0 and polls once, then returns the module's Info after the last
 * poll, so each test sees what the module made of its final frame. Frames are built with
 * BinaryWriter, which writes little-endian values whose width follows the overload: int and float
 * take 4 bytes, long and double take 8. Tests that pass the same frame twice check a second,
 * back-to-back poll on unchanged data.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Reflection;

using PlatformCommon;
using PlatformCommon.Interface;
using PlatformCommon.ProcessMemory;
using Xunit;

using static ForceControl.Tests.GamesNetworkTests;

namespace ForceControl.Tests
{
    /// <summary>
    /// Game modules that read a named memory map: the map is written here as the game's plug-in writes it.
    /// </summary>
    public class GamesSharedMemoryTests
    {
        /// <summary>
        /// Creates the map, starts the module, then writes each frame and polls at once after it, as quickly as the program polls.
        /// </summary>
        private static TelemetryInfo Read(string moduleType, string map, params Action<BinaryWriter>[] frames)
        {
            // The map exists before the module starts and outlives it: Close runs in the finally
            // block inside the using blocks, while the map is still open. Every frame must fit in
            // the 4096 bytes created here.
            using (var file = MemoryMappedFile.CreateNew(map, 4096))
            using (var view = file.CreateViewStream())
            {
                IModule module = Start(moduleType);
                try
                {
                    foreach (var frame in frames)
                    {
                        // Each frame is written from offset 0, so a frame shorter than an earlier
                        // one would leave that frame's tail in place.
                        byte[] data = Bytes(frame);
                        view.Position = 0;
                        view.Write(data, 0, data.Length);
                        // One poll per frame, straight after its write, with no wait between
                        // frames; Info is read only after the last poll.
                        module.Poll();
                    }
                    return module.Info;
                }
                finally { module.Close(); }
            }
        }

        /// <summary>
        /// Writes each value as an 8-byte double in the order given, for the modules whose records
        /// are made of doubles.
        /// </summary>
        private static void Doubles(BinaryWriter w, params double[] values)
        {
            foreach (double value in values)
                w.Write(value);
        }

        [Fact]
        public void AssettoCorsaReadsThePhysicsPageAndGivesNoEndlessSpinOnAQuickPoll()
        {
            // This frame is passed twice, so the second poll sees identical data right after the
            // first; SpinX is then expected to be 0.
            Action<BinaryWriter> physics = w =>
            {
                // w.Write(1), w.Write(3) and w.Write(4000) use the int overload, 4 bytes each;
                // 4000 is expected back as RPM.
                w.Write(1); Floats(w, 0.5f, 0.25f, 10f); w.Write(3); w.Write(4000); Floats(w, 0.1f, 100f);
                Floats(w, 1f, 2f, 3f, 0.1f, 0.2f, 0.3f);
                // Nine groups of four floats, all zero except the fourth group, which holds 10 to
                // 13; its last value, 13, is expected as WheelSpeedRR.
                for (int i = 0; i < 9; i++)
                    Floats(w, i == 3 ? new[] { 10f, 11f, 12f, 13f } : new float[4]);
                w.Write(0); Floats(w, 0f, 0.5f, 0.1f, 0.2f, 0f, 0f, 0f, 0f, 0f, 0f); w.Write(0); w.Write(0); w.Write(0.3f);
            };
            TelemetryInfo info = Read("AssettoCorsa.Module", "Local\\acpmf_physics", physics, physics);

            Assert.Equal(1, info.IsOnTrack);
            Assert.Equal(0.1, info.Lateral, 5);
            Assert.Equal(0.3, info.Longitudinal, 5);
            Assert.Equal(-0.2, info.Roll, 5);
            Assert.Equal(-0.5, info.Yaw, 5);
            Assert.Equal(3, info.VelocityY);
            Assert.Equal(13, info.WheelSpeedRR);
            Assert.Equal(4000, info.RPM);
            Assert.Equal(3, info.Gear);
            Assert.Equal(0, info.SpinX);
        }

        [Fact]
        public void AModulePickedBeforeItsMapExistsGetsItsValuesOnceTheMapIsWritten()
        {
            // ModuleManager is static: it is started here with no window handle and the program's
            // assembly, and is stopped in the finally block so later tests do not inherit it.
            ModuleManager.Start(IntPtr.Zero, typeof(ForceControl).Assembly);
            try
            {
                // The module is picked while no map of that name exists, so it is expected not to
                // be initialized yet.
                ModuleManager.Select("ASSETTOCORSA");
                Assert.False(ModuleManager.Telemetry.IsInitialized);
                using (var file = MemoryMappedFile.CreateNew("Local\\acpmf_physics", 4096))
                using (var view = file.CreateViewStream())
                {
                    // Only the first fields of the record are written; the rest of the new map
                    // stays zero.
                    byte[] data = Bytes(w => { w.Write(1); Floats(w, 0.5f, 0.25f, 10f); w.Write(3); w.Write(4000); });
                    view.Write(data, 0, data.Length);
                    // Nothing polls by hand here, so the wait relies on the manager polling by
                    // itself and finding the map once it exists, with 5000 as the wait's limit.
                    // The map must stay open until then, which is why the assertion sits inside
                    // the using blocks.
                    Assert.True(X01JobTests.WaitFor(() => ModuleManager.Telemetry.Info.RPM == 4000, 5000));
                }
            }
            finally
            {
                ModuleManager.Stop();
            }
        }

        [Fact]
        public void MsfsReadsTheSimConnectRecord()
        {
            // Fifteen doubles. The single 0.5 written is expected in Yaw as PI - 0.5, and +9.80665
            // and -9.80665, one standard gravity each, are expected as Lateral 1 and Longitudinal
            // -1 to 5 digits.
            TelemetryInfo info = Read("MSFS.Module", "SimConnect", w => Doubles(w, 0.1, 0.2, 0.5, 45, 7, 1000, 9.80665, 0, -9.80665, 1, 2, 3, 0.1, 0.2, 0.3));

            Assert.Equal(1, info.IsOnTrack);
            Assert.Equal(-0.1, info.Pitch);
            Assert.Equal(Math.PI - 0.5, info.Yaw);
            Assert.Equal(1000, info.PositionZ);
            Assert.Equal(1, info.Lateral, 5);
            Assert.Equal(-1, info.Longitudinal, 5);
            Assert.Equal(2, info.VelocityZ);
            Assert.Equal(-0.2, info.SpinZ);
        }

        [Fact]
        public void AeroflyReadsTheExportRecordAndIsOnTrackWhileItsTimeMoves()
        {
            // Twenty-three doubles in one frame. The last, 12.5, is expected as PacketTime 12500,
            // that is times 1000, and the single 1.5 as Yaw 1.5 - PI.
            TelemetryInfo info = Read("Aerofly.Module", "AeroflyExportData",
                w => Doubles(w, 0, 0, 1, 1, 0.1, 0.2, 1.5, 10, 20, 30, 9.8, 4.9, 0, 1, 2, 3, 0.1, 0.2, 0.3, 50, 0.7, 0.1, 12.5));

            Assert.Equal(1, info.IsOnTrack);
            Assert.Equal(12500, info.PacketTime);
            Assert.Equal(1.5 - Math.PI, info.Yaw);
            Assert.Equal(0.2, info.Roll);
            Assert.Equal(20, info.PositionX);
            Assert.Equal(1, info.Longitudinal, 5);
            Assert.Equal(0.5, info.Lateral, 5);
            Assert.Equal(-0.2, info.SpinX);
            Assert.Equal(0.7, info.Throttle);
        }

        [Fact]
        public void Vbs3ReadsTheExportRecord()
        {
            TelemetryInfo info = Read("VBS3.Module", "VBS3ExportData", w =>
            {
                // Twenty-six floats, then one 4-byte int. 90 is expected as SpinX PI/2, a
                // degrees-to-radians conversion, and 9.80665 as Lateral -1.
                Floats(w, 1, 2, 3, 0.1f, 0.2f, 0.3f, 9.80665f, 0, 0, 0, 0, 0, 90, 0, 0, 5, 6, 7, 8, 60, 3, 2500, 0.5f, 0, 0.2f, 0.1f);
                w.Write(1);
            });

            Assert.Equal(1, info.IsOnTrack);
            Assert.Equal(3, info.PositionZ);
            Assert.Equal(-0.3, info.Yaw, 5);
            Assert.Equal(-1, info.Lateral, 5);
            Assert.Equal(Math.PI / 2, info.SpinX, 5);
            Assert.Equal(8, info.WheelSpeedRR);
            Assert.Equal(2500, info.RPM);
            Assert.Equal(0.2, info.Clutch, 5);
        }

        [Fact]
        public void PibosoReadsTheExportBlockAndGivesNoEndlessSpinOnAQuickPoll()
        {
            // Twenty-one floats, passed twice like the Assetto Corsa frame so SpinX is checked
            // after a back-to-back poll. The single 90 and 180 are expected as Pitch -PI/2 and Yaw
            // PI.
            Action<BinaryWriter> block = w => Floats(w, 3, 5000, 30, 1, 2, 3, 0.5f, 0.25f, 1, 90, 0, 180, 4, 5, 6, 7, 0.8f, 0.1f, 0, 0.2f, 1);
            TelemetryInfo info = Read("Piboso.Module", "KRProExportData", block, block);

            Assert.Equal(1, info.IsOnTrack);
            Assert.Equal(5000, info.RPM);
            Assert.Equal(-0.5, info.Lateral);
            Assert.Equal(-Math.PI / 2, info.Pitch, 5);
            Assert.Equal(Math.PI, info.Yaw, 5);
            Assert.Equal(7, info.WheelSpeedRR);
            Assert.Equal(0.8, info.Throttle, 5);
            Assert.Equal(0, info.SpinX);
        }

        [Fact]
        public void RbrReadsTheExportRecord()
        {
            TelemetryInfo info = Read("RBR.Module", "RBRExportData", w =>
            {
                Floats(w, 1, 2, 3, 0.1f, 0.2f, 0, 10, 0, 98, 1, 2, 3, 0.1f, 0.2f, 0.3f, 4, 5, 6, 7, 80, 4, 6000, 1, 0, 0, -0.5f);
                w.Write(1);
            });

            Assert.Equal(1, info.IsOnTrack);
            Assert.Equal(-0.1, info.Pitch, 5);
            Assert.Equal(-2, info.VelocityY);
            // 0.010204081 is 1/98 to the digits shown, and 98 is written in the frame, so the
            // expected Lateral is 10 × 9.81 / 98, about 1.001; a precision of 4 digits absorbs the
            // rounding of the constant.
            Assert.Equal(0.010204081 * 9.81 * 10, info.Lateral, 4);
            Assert.Equal(9.81, info.Vertical, 3);
            Assert.Equal(0.3, info.SpinZ, 5);
            Assert.Equal(6000, info.RPM);
            Assert.Equal(-0.5, info.Steering);
        }

        [Fact]
        public void ScsReadsTheTruckRecordAndIsOnTrackWithTheEngineRunning()
        {
            TelemetryInfo info = Read("SCS.Module", "ETS2ExportData", w =>
            {
                // The L suffix selects the long overload, so these are four 8-byte values,
                // followed by a 4-byte int.
                w.Write(1L); w.Write(2L); w.Write(3L); w.Write(4L); w.Write(1);
                Floats(w, 180, 10, -5, 0, 0, 20, 0.5f, 0, 0, -9.81f, 0, 0, 0, 0, 0, 0);
                // Write(byte[]) writes the bytes raw with no length prefix, so this adds exactly
                // 16 zero bytes between the two runs of floats.
                w.Write(new byte[16]);
                Floats(w, 72, 1500, 0.1f, 0.6f, 0, 0);
                w.Write(4);
            });

            Assert.Equal(1, info.IsOnTrack);
            Assert.Equal(0, info.Yaw);
            // 10 degrees is expected in radians: 10 × PI / 180 ≈ 0.17453.
            Assert.Equal(10 * Math.PI / 180, info.Pitch, 5);
            Assert.Equal(20, info.VelocityY, 5);
            Assert.Equal(Math.PI, info.SpinZ, 5);
            Assert.Equal(1, info.Lateral, 5);
            Assert.Equal(1500, info.RPM);
            Assert.Equal(4, info.Gear);
        }

        [Fact]
        public void RFactorReadsItsExportRecord()
        {
            TelemetryInfo info = Read("SimBin_rFactor.Module", "RFactorExportData", w =>
            {
                // Thirty-one floats and a closing int; the 9.80665 is expected back as Lateral 1.
                Floats(w, 3, 6000, 8000, 90, 80, 120, 50, 0, 1, 2, 3, 4, 5, 6, 9.80665f, 0, 0, 0.1f, 0.2f, 0.3f, 1, 2, 3, 4, 0.9f, 0, 0, 0.1f, 0.1f, 0.2f, 0.3f);
                w.Write(1);
            });

            Assert.Equal(1, info.IsOnTrack);
            Assert.Equal(6000, info.RPM);
            Assert.Equal(3, info.PositionY);
            Assert.Equal(6, info.VelocityY);
            Assert.Equal(1, info.Lateral, 5);
            Assert.Equal(0.9, info.Throttle, 5);
        }

        [Fact]
        public void SimBinReadsItsRecordAndTakesVelocityFromTheMoveOfThePosition()
        {
            // The two frames differ only in the first float of the last run, so the position moves
            // from 10 to 12 between the two polls.
            Action<BinaryWriter> Frame(float x) => w =>
            {
                Floats(w, 0, 0, 0.2f, 0.1f, 0.8f, 0.3f, 500, 0, 0, 0, 0, 0, 0, 0, 40);
                w.Write(1); w.Write(0); Floats(w, 0, 0, 0); w.Write(1); w.Write(10); w.Write(2);
                // 48 raw zero bytes, then a 4-byte int 0.
                w.Write(new byte[4 * 12]); w.Write(0);
                Floats(w, x, 0, 0, 0.1f, 0.2f, 0.3f, 9.81f, 0, 0);
            };
            // Same module type as the rFactor test, this time reading a map named race07.
            TelemetryInfo info = Read("SimBin_rFactor.Module", "race07", Frame(10), Frame(12));

            Assert.Equal(1, info.IsOnTrack);
            Assert.Equal(5000, info.RPM);
            Assert.Equal(3, info.Gear);
            Assert.Equal(0.8, info.Throttle, 5);
            Assert.Equal(-0.1, info.Pitch, 5);
            Assert.Equal(1, info.Lateral, 5);
            Assert.Equal(12, info.PositionX);
            // Only the sign is checked: the position rises by 2 between polls, and the test does
            // not control the time between them.
            Assert.True(info.VelocityX > 0);
        }

        [Fact]
        public void SpeedboatsReadsTheBoatRecordWhileTheGameRuns()
        {
            // The game's process is found on Windows only: this process stands for it.
            PropertyInfo game = typeof(ProcessMemory).GetProperty("Process");
            // SetValue with a null target sets the static property, here to the current process,
            // so the module finds a running game.
            game.SetValue(null, Process.GetCurrentProcess());
            try
            {
                TelemetryInfo info = Read("Speedboats.Module", "DIDIMapView", w =>
                {
                    w.Write(0); Floats(w, 0, 90, 0, 0, 0, 0);
                    Floats(w, 1, 0, 0, 0, 1, 0, 0, 0, 1, 9.8f, 0, 0, 0.1f, 0.2f, 0.3f);
                    w.Write(1); Floats(w, 12, 3000);
                });

                Assert.Equal(1, info.IsOnTrack);
                Assert.Equal(-1, info.Lateral, 5);
                Assert.Equal(Math.PI / 2, info.Pitch, 5);
                Assert.Equal(-Math.PI / 2, info.Yaw, 5);
                Assert.Equal(12, info.VelocityY);
                Assert.Equal(-0.2, info.SpinZ, 5);
                Assert.Equal(3000, info.RPM);
            }
            finally { game.SetValue(null, null); }
        }
    }
}
