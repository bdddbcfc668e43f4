/*
 * Describes a platform variant on the X01 base with its own description and key, and moves the
 * nose points before building its geometry manager.
 */
#nullable enable

using Platforms.Base.X01;
using PlatformCommon;
using PlatformCommon.Geometry;

namespace Platforms.Variant.Convertible401CR
{
    public class Platform : PlatformX01
    {
        public override PlatformDescription Description => new()
        {
            Type = "401",
            Variant = "Convertible 401CR",
            Base = "X01",
            Description = "4DOF with Unlimited Rotation",
            Caps = "Pitch, Roll, Yaw, Heave",
            Version = 1
        };

        public override string Key => "C401CR";

        public override void SetupGeometry()
        {
            // Runs first, so the nose-point assignments below go on top of the base setup.
            base.SetupGeometry();

            Configuration.GeometryBase.BaseNosePoint = new System.Windows.Media.Media3D.Vector3D(0, 1.5, -36);
            Configuration.GeometryBase.PlatformNosePoint = new System.Windows.Media.Media3D.Vector3D(0, -33.5, -52);

            // Built after the nose points change, so the configuration reads the updated geometry
            // base.
            Geometry = new GeometryManager(new GeometryConfiguration(Configuration.GeometryBase));
        }
    }
}
