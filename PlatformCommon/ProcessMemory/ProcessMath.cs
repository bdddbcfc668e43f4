using System;
using System.Runtime.InteropServices;
using System.Windows.Media.Media3D;

namespace PlatformCommon.ProcessMemory
{
    /// <summary>
    /// The vector, quaternion and matrix layouts found in game memory (sequential, blittable) and the
    /// conversions between orientations and Euler angles (radians).
    /// </summary>
    public static class ProcessMath
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct Vector2f
        {
            public float X, Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Vector3f
        {
            public float X, Y, Z;
            public Vector3D ToVector3D() { return new Vector3D(X, Y, Z); }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Vector4f
        {
            public float X, Y, Z, W;
            public Vector3D ToVector3D() { return new Vector3D(X, Y, Z); }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Vector3d
        {
            public double X, Y, Z;
        }

        /// <summary>
        /// A fixed-point vector.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Vector3i
        {
            public int X, Y, Z;
            public Vector3D ToVector3D(float scale) { return new Vector3D(X * scale, Y * scale, Z * scale); }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Quaternionf
        {
            public float X, Y, Z, W;
            public Quaternion ToQuaternion() { return new Quaternion(X, Y, Z, W); }
        }

        /// <summary>
        /// Row-major; rows 1..3 are the body's axes in world co-ordinates (row vectors, as in DirectX and WPF).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Matrix3x3f
        {
            public float m11, m12, m13, m21, m22, m23, m31, m32, m33;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Matrix3x3i
        {
            public int m11, m12, m13, m21, m22, m23, m31, m32, m33;

            public Matrix3x3f ToMatrix3x3f(float scale)
            {
                return new Matrix3x3f
                {
                    m11 = m11 * scale, m12 = m12 * scale, m13 = m13 * scale,
                    m21 = m21 * scale, m22 = m22 * scale, m23 = m23 * scale,
                    m31 = m31 * scale, m32 = m32 * scale, m33 = m33 * scale
                };
            }
        }

        /// <summary>
        /// Row-major as Matrix3x3f, with the position in row 4.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Matrix4x4f
        {
            public float m11, m12, m13, m14, m21, m22, m23, m24, m31, m32, m33, m34, m41, m42, m43, m44;

            public Matrix3D ToMatrix3D()
            {
                return new Matrix3D(m11, m12, m13, m14, m21, m22, m23, m24, m31, m32, m33, m34, m41, m42, m43, m44);
            }
        }

        /// <summary>
        /// The axes of an Euler sequence, first rotation first: zyx turns about z, then the new y, then the new x.
        /// </summary>
        public enum RotSeq { zyx, zyz, zxy, zxz, yxz, yxy, yzx, yzy, xyz, xyx, xzy, xzx }

        /// <summary>
        /// The Euler angles of a rotation: euler.X, .Y and .Z are the first, second and third angle of the sequence.
        /// </summary>
        public static void quaternion2Euler(Quaternionf q, ref Vector3f euler, RotSeq seq = RotSeq.zyx)
        {
            double x = q.X, y = q.Y, z = q.Z, w = q.W;
            double n = x * x + y * y + z * z + w * w;
            double s = n > 0 ? 2.0 / n : 0;
            var r = new double[,]
            {
                { 1 - s * (y * y + z * z), s * (x * y - w * z), s * (x * z + w * y) },
                { s * (x * y + w * z), 1 - s * (x * x + z * z), s * (y * z - w * x) },
                { s * (x * z - w * y), s * (y * z + w * x), 1 - s * (x * x + y * y) }
            };
            euler = RotationToEuler(r, seq);
        }

        /// <summary>
        /// As quaternion2Euler, from a row-major matrix whose rows are the body's axes.
        /// </summary>
        public static void matrix2Euler(Matrix4x4f m, ref Vector3f euler, RotSeq seq)
        {
            var r = new double[,] { { m.m11, m.m21, m.m31 }, { m.m12, m.m22, m.m32 }, { m.m13, m.m23, m.m33 } };
            euler = RotationToEuler(r, seq);
        }

        /// <summary>
        /// r rotates column vectors: r = R(first) * R(second) * R(third).
        /// </summary>
        private static Vector3f RotationToEuler(double[,] r, RotSeq seq)
        {
            string axes = seq.ToString();
            int i = axes[0] - 'x', j = axes[1] - 'x', k = axes[2] - 'x';
            double a, b, c;
            if (i != k)
            {
                double p = (j - i + 3) % 3 == 1 ? 1 : -1;
                b = Math.Asin(Math.Max(-1, Math.Min(1, p * r[i, k])));
                a = Math.Atan2(-p * r[j, k], r[k, k]);
                c = Math.Atan2(-p * r[i, j], r[i, i]);
            }
            else
            {
                int m = 3 - i - j;
                double p = (j - i + 3) % 3 == 1 ? 1 : -1;
                b = Math.Acos(Math.Max(-1, Math.Min(1, r[i, i])));
                a = Math.Atan2(r[j, i], -p * r[m, i]);
                c = Math.Atan2(r[i, j], p * r[i, m]);
            }
            return new Vector3f { X = (float)a, Y = (float)b, Z = (float)c };
        }

        /// <summary>
        /// A world vector in the body's axes: each row of m times v.
        /// </summary>
        public static Vector3f matrixTransform(Matrix3x3f m, Vector3f v)
        {
            return new Vector3f
            {
                X = m.m11 * v.X + m.m12 * v.Y + m.m13 * v.Z,
                Y = m.m21 * v.X + m.m22 * v.Y + m.m23 * v.Z,
                Z = m.m31 * v.X + m.m32 * v.Y + m.m33 * v.Z
            };
        }

        /// <summary>
        /// As matrixTransform, on the rotation part of a Matrix3D.
        /// </summary>
        public static Vector3D matrixSimpleTransform(Matrix3D m, Vector3D v)
        {
            return new Vector3D(m.M11 * v.X + m.M12 * v.Y + m.M13 * v.Z,
                                m.M21 * v.X + m.M22 * v.Y + m.M23 * v.Z,
                                m.M31 * v.X + m.M32 * v.Y + m.M33 * v.Z);
        }
    }
}
