/*
 * Converts a rotation quaternion held as four single-precision components into Euler-style angles
 * in radians, using Math.Atan2 and Math.Asin. Three methods each return a single angle about a
 * Y-up frame. The other three return all three angles in a WPF Vector3D, each with its own formula
 * and axis mapping. toEuclidean divides by the squared norm and special-cases the poles, while
 * toEuclidean3 copies the components into a WPF Quaternion and special-cases sine values at or
 * beyond ±1. The methods only read the fields, so they can be called in any order.
 */
using System;

namespace NoLimits
{
	/// <summary>
	/// The methods read the components by name, so the w, z, y, x field order does not affect their
	/// results.
	/// </summary>
	public struct nlQuaternion
	{
		public float w;
		public float z;
		public float y;
		public float x;

		/// <summary>
		/// The second Atan2 argument is a square root and never negative, so the result stays in
		/// [-π/2, π/2].
		/// </summary>
		public double toPitchFromYUp ()
		{
			double siny = 2f * (this.x * this.y + this.w * this.y);
			double sinp = 2f * (this.w * this.x - this.y * this.z);
			double cosy = 1.0 - 2f * (this.x * this.x + this.y * this.y);
			return Math.Atan2 (sinp, Math.Sqrt (siny * siny + cosy * cosy));
		}
		/// <summary>
		/// Uses the same two terms as siny and cosy above, so it returns a full-circle angle; for w
		/// = 1 and the rest 0 it gives Atan2(0, 1) = 0.
		/// </summary>
		public double toYawFromYUp ()
		{
			return Math.Atan2 (2f * (this.x * this.y + this.w * this.y), 1.0 - 2f * (this.x * this.x + this.y * this.y));
		}
		/// <summary>
		/// Mirrors toPitchFromYUp with siny and sinp swapped, so the result also stays in [-π/2,
		/// π/2].
		/// </summary>
		public double toRollFromYUp ()
		{
			double siny = 2f * (this.x * this.y + this.w * this.y);
			double sinp = 2f * (this.w * this.x - this.y * this.z);
			double cosy = 1.0 - 2f * (this.x * this.x + this.y * this.y);
			return Math.Atan2 (siny, Math.Sqrt (sinp * sinp + cosy * cosy));
		}

		/// <summary>
		/// X comes from Asin with no normalization or pole handling, so X is NaN whenever 2(xz +
		/// wy) leaves [-1, 1].
		/// </summary>
		public System.Windows.Media.Media3D.Vector3D toEuclidean2 ()
		{
			System.Windows.Media.Media3D.Vector3D result = default(System.Windows.Media.Media3D.Vector3D);
			double sqw = this.w * this.w;
			double sqy = this.y * this.y;
			double sqz = this.z * this.z;
			result.X = Math.Asin (2f * (this.x * this.z + this.w * this.y));
			result.Y = Math.Atan2 (2f * (this.x * this.w + this.y * this.z), 1.0 - 2.0 * (sqz + sqw));
			result.Z = Math.Atan2 (2f * (this.x * this.y + this.z * this.w), 1.0 - 2.0 * (sqy + sqz));
			return result;
		}

		/// <summary>
		/// Dividing by the squared norm means the input need not be unit length; an all-zero
		/// quaternion passes both pole tests and yields NaN for Y.
		/// </summary>
		public System.Windows.Media.Media3D.Vector3D toEuclidean ()
		{
			System.Windows.Media.Media3D.Vector3D result = default(System.Windows.Media.Media3D.Vector3D);
			double sqw = this.w * this.w;
			double sqx = this.x * this.x;
			double sqy = this.y * this.y;
			double sqz = this.z * this.z;
			double sqNorm = sqx + sqy + sqz + sqw;
			// poleTest is half of sqNorm times the sine of Y, so the 0.499 threshold catches Y
			// within about 3.6 degrees of ±90°, where X and Z merge.
			double poleTest = this.x * this.y + this.z * this.w;

			// Example: x = y = z = w = 0.5 gives sqNorm 1 and poleTest 0.5 > 0.499, so Z =
			// 2·Atan2(0.5, 0.5) = π/2, Y = π/2, X = 0.
			if (poleTest > 0.499 * sqNorm) {
				result.Z = 2.0 * Math.Atan2 (this.x, this.w);
				result.Y = 1.5707963267948966;
				result.X = 0.0;
				return result;
			}
			// At the opposite pole Z takes the opposite sign, and X is again folded into Z.
			if (poleTest < -0.499 * sqNorm) {
				result.Z = -2.0 * Math.Atan2 (this.x, this.w);
				result.Y = -1.5707963267948966;
				result.X = 0.0;
				return result;
			}
			result.Z = Math.Atan2 (2f * this.y * this.w - 2f * this.x * this.z, sqx - sqy - sqz + sqw);
			// 2*poleTest/sqNorm stays in [-1, 1] here because the pole branches already returned.
			result.Y = Math.Asin (2.0 * poleTest / sqNorm);
			result.X = Math.Atan2 (2f * this.x * this.w - 2f * this.y * this.z, -sqx + sqy - sqz + sqw);
			return result;
		}

		public System.Windows.Media.Media3D.Vector3D toEuclidean3 ()
		{
			System.Windows.Media.Media3D.Vector3D result = default(System.Windows.Media.Media3D.Vector3D);
			System.Windows.Media.Media3D.Quaternion quaternion = new System.Windows.Media.Media3D.Quaternion (this.x, this.y, this.z, this.w);
			// sinY is the sine of the Y angle; values at or beyond ±1 go to the branches that pin
			// Y at ±π/2.
			double sinY = 2.0 * (quaternion.W * quaternion.Y - quaternion.X * quaternion.Z);

			if (sinY < 1.0) {
				// Here sinY lies strictly inside (-1, 1), so Asin is defined and X and Z come from
				// separate Atan2 terms.
				if (-1.0 < sinY) {
					result.X = Math.Atan2 (2.0 * (quaternion.Y * quaternion.Z + quaternion.W * quaternion.X), 1.0 - 2.0 * (quaternion.X * quaternion.X + quaternion.Y * quaternion.Y));
					result.Y = Math.Asin (sinY);
					result.Z = Math.Atan2 (2.0 * (quaternion.X * quaternion.Y + quaternion.W * quaternion.Z), 1.0 - 2.0 * (quaternion.Y * quaternion.Y + quaternion.Z * quaternion.Z));
				} else {
					// When sinY ≤ -1, Y is pinned at -π/2, Z at 0, and X carries the combined
					// rotation with its sign flipped.
					result.X = -Math.Atan2 (2.0 * (quaternion.X * quaternion.Y - quaternion.W * quaternion.Z), 1.0 - 2.0 * (quaternion.X * quaternion.X + quaternion.Z * quaternion.Z));
					result.Y = -1.5707963267949;
					result.Z = 0.0;
				}
			} else {
				// When sinY ≥ 1, X keeps its sign; a NaN sinY fails sinY < 1.0 and also lands
				// here.
				result.X = Math.Atan2 (2.0 * (quaternion.X * quaternion.Y - quaternion.W * quaternion.Z), 1.0 - 2.0 * (quaternion.X * quaternion.X + quaternion.Z * quaternion.Z));
				result.Y = 1.5707963267949;
				result.Z = 0.0;
			}

			return result;
		}
	}
}
