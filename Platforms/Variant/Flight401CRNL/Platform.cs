/*
 * Defines a platform variant on top of the X01 base that overrides its description, key and three
 * setup hooks. Each setup override runs the base version first and then overwrites selected values
 * on the shared Configuration, so the base defaults stay in force except where replaced here.
 * SetupGeometry then rebuilds Geometry from the adjusted geometry settings.
 */
namespace Platforms.Variant.Flight401CRNL
{
    using System;
    using System.Windows.Media.Media3D;
    using global::PlatformCommon;
    using global::PlatformCommon.Geometry;
    using global::Platforms.Base.X01;

    public class Platform : PlatformX01
    {
        #region Constructors and Destructors

        #endregion

        #region Public Properties

        /// <summary>
        /// Expression-bodied, so every read returns a new PlatformDescription instance.
        /// </summary>
        public override PlatformDescription Description => new PlatformDescription
                                                               {
                                                                   Type = "401",
                                                                   Variant = "Flight 401CRNL",
                                                                   Base = "X01",
                                                                   Description =
                                                                       "4DOF with Unlimited Rotation for Flight with No Limits",
                                                                   Caps = "Pitch, Roll, Yaw, Heave",
                                                                   HardwareRevision = "N/A",
                                                               };

        public override string Key => "F401CRNL";

        #endregion

        #region Public Methods and Operators

        public override void SetupGeometry()
        {
            base.SetupGeometry();
            // Both nose points are set after base setup so they replace the base values, and
            // before the GeometryManager is built so it picks them up.
            this.Configuration.GeometryBase.BaseNosePoint = new Vector3D(0, 1.5, -36);
            this.Configuration.GeometryBase.PlatformNosePoint = new Vector3D(0, -33.5, -52);
            this.Geometry = new GeometryManager(new GeometryConfiguration(this.Configuration.GeometryBase), true);
        }

        public override void SetupConfiguration()
        {
            base.SetupConfiguration();
            // Rotation is enabled and limits turned off, overriding the base configuration.
            this.Configuration.HasRotation = true;
            this.Configuration.HasLimits = false;
            this.Configuration.HasFixedCalibration = true;
            // The calibration is fixed, so the default passed here is the value used.
            this.Configuration.SetDefaultCalibration(16.5);
        }

        public override void SetupServosBase()
        {
            base.SetupServosBase();
            // The servo travel limits are zeroed and their flags cleared after base setup,
            // overriding whatever limits the base servo setup configured.
            this.Configuration.ServoLinearBase.InchesForwardLimit = 0;
            this.Configuration.ServoLinearBase.InchesReverseLimit = 0;
            this.Configuration.ServoLinearBase.HasForwardLimit = false;
            this.Configuration.ServoLinearBase.HasReverseLimit = false;
        }

        #endregion
    }
}
