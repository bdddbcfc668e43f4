/*
 * Holds a quaternion as four public single-precision components x, y, z, w.
 */
namespace NoLimits {
public struct redQuaternion
{
    public float x;
    public float y;
    public float z;
    public float w;
}
}
