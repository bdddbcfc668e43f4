/*
 * Describes a four-axis motion platform built on the X01 base, overriding its description, key,
 * geometry and configuration. Geometry setup runs the base setup, changes two nose points, then
 * builds a new geometry manager from them.
 */
using PlatformCommon;
using System.Windows.Media.Media3D;
using PlatformCommon.Geometry;

namespace Platforms.Variant.Convertible401CR
{
   public class Platform : Platforms.Base.X01.PlatformX01 {
      #region PlatformBase

      public override PlatformDescription Description {
         get {
            return new PlatformDescription() {
               Type = "401",
               Variant = "Convertible 401CR",
               Base = "X01",
               Description = "4DOF with Unlimited Rotation and Flight/Driving Convertibilty",
               Caps = "Pitch, Roll, Yaw, Heave",
               HardwareRevision = "N/A"
            };
         }
      }

      public override string Key {
         get {
            return "C401CR";
         }
      }

      #endregion

      #region Geometry

      public override void SetupGeometry() {
         base.SetupGeometry();
         // Both nose points are set before the manager is built from GeometryBase, so the new
         // manager is created with these values.
         Configuration.GeometryBase.BaseNosePoint = new Vector3D(0, 1.5, -36);
         Configuration.GeometryBase.PlatformNosePoint = new Vector3D(0, -33.5, -52);

         Geometry = new GeometryManager(new GeometryConfiguration(Configuration.GeometryBase), true);
      }

      #endregion

      #region Configuration

      public override void SetupConfiguration() {
         base.SetupConfiguration();

         // Assigned after the base setup, so rotation is left enabled by this override.
         Configuration.HasRotation = true;
      }

      #endregion
   }
}
