/*
 * Checks the process-memory helpers: byte patterns with ? wildcards, and the ProcessMath
 * conversions from quaternions and matrices to Euler angles. Rotation builds each test quaternion
 * by its own composition of axis rotations, so every RotSeq is checked against an independent
 * construction.
 */
using System;

using PlatformCommon.ProcessMemory;
using Xunit;
using static PlatformCommon.ProcessMemory.ProcessMath;

namespace ForceControl.Tests
{
    public class ProcessMemoryTests
    {
        [Fact]
        public void PatternsParseWithWildcardsAndMatchInABuffer()
        {
            // Nine tokens, four of them wildcards, so HexLen counts 9.
            string pattern = "48 8B 05 ? ? ? ? 31 FF";
            Assert.Equal(9, ProcessMemory.HexLen(pattern));
            byte[] bytes = ProcessMemory.ParsePattern(pattern, out bool[] mask);
            byte[] buffer = { 0x48, 0x8B, 0x05, 0x90, 0x48, 0x8B, 0x05, 1, 2, 3, 4, 0x31, 0xFF, 0x48 };
            // Bytes 0 to 2 match, but 0x90 at index 3 breaks the first try. The match at 4 fills
            // the wildcards with 1 to 4 and ends with 0xFF at index 12. With a length of 12, index
            // 12 lies outside the search, so there is no match. With 8 as the extra argument, the
            // match at 4 is expected to be excluded.
            Assert.Equal(4, ProcessMemory.Match(buffer, buffer.Length, bytes, mask));
            Assert.Equal(-1, ProcessMemory.Match(buffer, 12, bytes, mask));
            Assert.Equal(-1, ProcessMemory.Match(buffer, buffer.Length, bytes, mask, 8));
        }

        private static Quaternionf Rotation(RotSeq seq, double[] angles)
        {
            double w = 1, x = 0, y = 0, z = 0;
            for (int i = 0; i < 3; i++)
            {
                // Each letter of the sequence's name picks an axis, 'x' as 0, 'y' as 1 and 'z' as
                // 2, so every RotSeq name must be made of three of those letters.
                int axis = seq.ToString()[i] - 'x';
                double s = Math.Sin(angles[i] / 2), c = Math.Cos(angles[i] / 2);
                // Right-multiplies the running quaternion by a half-angle rotation about the
                // chosen axis (Hamilton product). Each later angle therefore turns about axes
                // already rotated by the earlier ones.
                double bx = axis == 0 ? s : 0, by = axis == 1 ? s : 0, bz = axis == 2 ? s : 0;
                (w, x, y, z) = (w * c - x * bx - y * by - z * bz, w * bx + x * c + y * bz - z * by,
                                w * by - x * bz + y * c + z * bx, w * bz + x * by - y * bx + z * c);
            }
            // Narrowed to float for Quaternionf, hence the 1e-5 tolerance in the test.
            return new Quaternionf { X = (float)x, Y = (float)y, Z = (float)z, W = (float)w };
        }

        [Fact]
        public void EveryEulerSequenceGivesBackTheAnglesItWasBuiltFrom()
        {
            // Three different angles, with the middle one well inside (0, PI/2), so no sequence
            // reaches a singular middle angle and the expected answer is unique.
            double[] angles = { 0.3, 0.4, 0.5 };
            foreach (RotSeq seq in Enum.GetValues(typeof(RotSeq)))
            {
                var euler = new Vector3f();
                quaternion2Euler(Rotation(seq, angles), ref euler, seq);
                Assert.Equal(angles, new double[] { euler.X, euler.Y, euler.Z }, (a, b) => Math.Abs(a - b) < 1e-5);
            }
        }

        [Fact]
        public void MatrixRowsAreTheBodyAxes()
        {
            // yaw 90 degrees about z, then pitch 30 degrees about the new x: rows are the body's x, y, z axes
            float c = (float)Math.Cos(Math.PI / 6), s = (float)Math.Sin(Math.PI / 6);
            var m = new Matrix4x4f { m12 = 1, m21 = -c, m23 = s, m31 = s, m33 = c, m44 = 1 };
            var euler = new Vector3f();
            // The rows are (0,1,0), (-c,0,s) and (s,0,c). For zxy, the first angle, 90 degrees
            // about z, is expected in euler.X, and the 30 degrees about x in euler.Y.
            matrix2Euler(m, ref euler, RotSeq.zxy);
            Assert.Equal(Math.PI / 2, euler.X, 5);
            Assert.Equal(Math.PI / 6, euler.Y, 5);
            Assert.Equal(0, euler.Z, 5);

            // Each row is dotted with (0,2,0): row one gives 2 and rows two and three give 0, so
            // the world y vector comes out as 2 along the body's x axis.
            var body = matrixTransform(new Matrix3x3f { m12 = 1, m21 = -c, m23 = s, m31 = s, m33 = c }, new Vector3f { Y = 2 });
            Assert.Equal(new[] { 2.0, 0, 0 }, new double[] { body.X, body.Y, body.Z }, (a, b) => Math.Abs(a - b) < 1e-5);
        }
    }
}
