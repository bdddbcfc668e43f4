/*
 * Holds a three-component single-precision vector in public X, Y, Z fields.
 */
namespace NoLimits
{
	public struct redVector3
	{
		public float X;
		public float Y;
		public float Z;
	}
}
