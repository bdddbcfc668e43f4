/*
 * Defines a platform variant on the X01 base with key "401CRNL" and a fixed description. Both
 * setup overrides call the base first, so their assignments replace inherited defaults: rotation
 * on, limits off, fixed calibration, and no linear servo end limits.
 */
using PlatformCommon;
using Platforms.Base.X01;

namespace Platforms.Variant.Standard401CRNL
{
    public class Platform : PlatformX01
    {
        public override string Key {
            get {
                return "401CRNL";
            }
        }

        public override PlatformDescription Description {
            get {
                // A new description object is built on every read, so changing one returned
                // instance does not affect later reads.
                return new PlatformDescription {
                    Type = "401",
                    Variant = "Standard 401CRNL",
                    Base = "X01",
                    Description = "4DOF with Unlimited Rotation and No Limits",
                    Caps = "Pitch, Roll, Yaw, Heave",
                    HardwareRevision = "J"
                };
            }
        }

        public override void SetupConfiguration ()
        {
            base.SetupConfiguration();
            Configuration.HasRotation = true;
            Configuration.HasLimits = false;
            Configuration.HasFixedCalibration = true;
            Configuration.SetDefaultCalibration (16.5);
        }

        public override void SetupServosBase ()
        {
            base.SetupServosBase ();
            // Distances are zeroed as well as disabled, so no base limit value is left behind.
            Configuration.ServoLinearBase.InchesForwardLimit = 0.0;
            Configuration.ServoLinearBase.InchesReverseLimit = 0.0;
            Configuration.ServoLinearBase.HasForwardLimit = false;
            Configuration.ServoLinearBase.HasReverseLimit = false;
        }
    }
}
