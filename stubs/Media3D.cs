// Stands in for WPF's System.Windows.Media.Media3D (PresentationCore) under Mono, which has none of it.
// Only the members the program calls, with WPF's conventions: row vectors (v' = v * M), angles in
// degrees, default(Matrix3D) is the identity, a group's Value is child0 * child1 * ...
// Also an empty System.Windows.Controls (PresentationFramework) for GeometryInfo.cs's unused using.
using System;
using System.Collections.Generic;

namespace System.Windows.Controls
{
    internal static class NamespaceStandIn { }
}

namespace System.Windows.Media.Media3D
{
    public struct Vector3D
    {
        public Vector3D(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public static Vector3D operator -(Vector3D a, Vector3D b) => new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3D operator *(Vector3D v, double s) => new Vector3D(v.X * s, v.Y * s, v.Z * s);
        public static Vector3D operator /(Vector3D v, double s) => v * (1.0 / s);
        public static bool operator ==(Vector3D a, Vector3D b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3D a, Vector3D b) => !(a == b);
        public override bool Equals(object o) => o is Vector3D v && this == v;
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();

        public static Vector3D Subtract(Vector3D a, Vector3D b) => a - b;
        public static Vector3D Multiply(Vector3D v, double s) => v * s;
        public static Vector3D Multiply(Vector3D v, Matrix3D m) => m.Transform(v);

        // Degrees; the half-chord form keeps precision near 0 and 180 as WPF does.
        public static double AngleBetween(Vector3D a, Vector3D b)
        {
            a /= a.Length;
            b /= b.Length;
            double theta = a.X * b.X + a.Y * b.Y + a.Z * b.Z < 0
                ? Math.PI - 2.0 * Math.Asin(new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z).Length / 2.0)
                : 2.0 * Math.Asin((a - b).Length / 2.0);
            return theta * 180.0 / Math.PI;
        }
    }

    public struct Size3D
    {
        /// <summary>
        /// This stub has no check here, while WPF's Size3D constructor throws ArgumentException
        /// when any dimension is negative.
        /// </summary>
        public Size3D(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    /// <summary>
    /// default(Quaternion) in this stub has all four parts zero, W included, while WPF's default
    /// Quaternion is the identity with W = 1.
    /// </summary>
    public struct Quaternion
    {
        public Quaternion(double x, double y, double z, double w) { X = x; Y = y; Z = z; W = w; }

        // Rotation of angleInDegrees about axis (right-handed).
        public Quaternion(Vector3D axis, double angleInDegrees)
        {
            double length = axis.Length;
            if (length == 0) throw new InvalidOperationException("Zero-length rotation axis.");
            double half = (angleInDegrees % 360.0) * Math.PI / 360.0;
            double s = Math.Sin(half) / length;
            X = axis.X * s; Y = axis.Y * s; Z = axis.Z * s; W = Math.Cos(half);
        }

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
        public double W { get; private set; }

        public void Invert()
        {
            double norm2 = X * X + Y * Y + Z * Z + W * W;
            X = -X / norm2; Y = -Y / norm2; Z = -Z / norm2; W /= norm2;
        }
    }

    public struct Matrix3D
    {
        double m11, m12, m13, m14, m21, m22, m23, m24, m31, m32, m33, m34, ox, oy, oz, m44;
        bool notIdentity; // false: default(Matrix3D), the identity

        public Matrix3D(double m11, double m12, double m13, double m14,
                        double m21, double m22, double m23, double m24,
                        double m31, double m32, double m33, double m34,
                        double offsetX, double offsetY, double offsetZ, double m44)
        {
            this.m11 = m11; this.m12 = m12; this.m13 = m13; this.m14 = m14;
            this.m21 = m21; this.m22 = m22; this.m23 = m23; this.m24 = m24;
            this.m31 = m31; this.m32 = m32; this.m33 = m33; this.m34 = m34;
            ox = offsetX; oy = offsetY; oz = offsetZ; this.m44 = m44;
            notIdentity = true;
        }

        public double M11 => notIdentity ? m11 : 1;
        public double M12 => m12;
        public double M13 => m13;
        public double M14 => m14;
        public double M21 => m21;
        public double M22 => notIdentity ? m22 : 1;
        public double M23 => m23;
        public double M24 => m24;
        public double M31 => m31;
        public double M32 => m32;
        public double M33 => notIdentity ? m33 : 1;
        public double M34 => m34;
        public double OffsetX => ox;
        public double OffsetY => oy;
        public double OffsetZ => oz;
        public double M44 => notIdentity ? m44 : 1;

        public static Matrix3D Multiply(Matrix3D a, Matrix3D b) => new Matrix3D(
            a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.OffsetX,
            a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.OffsetY,
            a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.OffsetZ,
            a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44,
            a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.OffsetX,
            a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.OffsetY,
            a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.OffsetZ,
            a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44,
            a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.OffsetX,
            a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.OffsetY,
            a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.OffsetZ,
            a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44,
            a.OffsetX * b.M11 + a.OffsetY * b.M21 + a.OffsetZ * b.M31 + a.M44 * b.OffsetX,
            a.OffsetX * b.M12 + a.OffsetY * b.M22 + a.OffsetZ * b.M32 + a.M44 * b.OffsetY,
            a.OffsetX * b.M13 + a.OffsetY * b.M23 + a.OffsetZ * b.M33 + a.M44 * b.OffsetZ,
            a.OffsetX * b.M14 + a.OffsetY * b.M24 + a.OffsetZ * b.M34 + a.M44 * b.M44);

        // Appends the rotation: this = this * R(q).
        public void Rotate(Quaternion q) => this = Multiply(this, RotationOf(q));

        // Rotates and scales the vector; the offset does not apply to vectors.
        public Vector3D Transform(Vector3D v) => new Vector3D(
            v.X * M11 + v.Y * M21 + v.Z * M31,
            v.X * M12 + v.Y * M22 + v.Z * M32,
            v.X * M13 + v.Y * M23 + v.Z * M33);

        internal static Matrix3D RotationOf(Quaternion q)
        {
            double x2 = q.X + q.X, y2 = q.Y + q.Y, z2 = q.Z + q.Z;
            double xx = q.X * x2, xy = q.X * y2, xz = q.X * z2, yy = q.Y * y2, yz = q.Y * z2, zz = q.Z * z2;
            double wx = q.W * x2, wy = q.W * y2, wz = q.W * z2;
            return new Matrix3D(1 - (yy + zz), xy + wz, xz - wy, 0,
                                xy - wz, 1 - (xx + zz), yz + wx, 0,
                                xz + wy, yz - wx, 1 - (xx + yy), 0,
                                0, 0, 0, 1);
        }

        internal static Matrix3D Translation(Vector3D v) => new Matrix3D(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, v.X, v.Y, v.Z, 1);
    }

    public abstract class Transform3D
    {
        public abstract Matrix3D Value { get; }
    }

    public class TranslateTransform3D : Transform3D
    {
        readonly Vector3D offset;

        public TranslateTransform3D(Vector3D offset) { this.offset = offset; }

        public override Matrix3D Value => Matrix3D.Translation(offset);
    }

    public class RotateTransform3D : Transform3D
    {
        readonly Rotation3D rotation;

        public RotateTransform3D(Rotation3D rotation) { this.rotation = rotation; }

        public override Matrix3D Value => Matrix3D.RotationOf(rotation.Quaternion);
    }

    public class Transform3DGroup : Transform3D
    {
        public List<Transform3D> Children { get; } = new List<Transform3D>();

        public override Matrix3D Value
        {
            get
            {
                Matrix3D m = new Matrix3D();
                foreach (Transform3D child in Children)
                    m = Matrix3D.Multiply(m, child.Value);
                return m;
            }
        }
    }

    public abstract class Rotation3D
    {
        internal abstract Quaternion Quaternion { get; }
    }

    public class AxisAngleRotation3D : Rotation3D
    {
        public AxisAngleRotation3D() { }

        public AxisAngleRotation3D(Vector3D axis, double angle) { Axis = axis; Angle = angle; }

        public Vector3D Axis { get; set; } = new Vector3D(0, 1, 0);
        public double Angle { get; set; }

        // A zero axis means no rotation, as in WPF.
        internal override Quaternion Quaternion => Axis.Length == 0 ? new Quaternion(0, 0, 0, 1) : new Quaternion(Axis, Angle);
    }

    public class QuaternionRotation3D : Rotation3D
    {
        readonly Quaternion quaternion;

        public QuaternionRotation3D(Quaternion quaternion) { this.quaternion = quaternion; }

        internal override Quaternion Quaternion => quaternion;
    }
}
