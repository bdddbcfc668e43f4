/*
 * Defines the "401" variant on the X01 base, reporting its description and enabling tether,
 * extended IO center and rotation after the base configuration runs.
 */
using PlatformCommon;
using Platforms.Base.X01;

namespace Platforms.Variant.Standard401
{
    public class Platform : PlatformX01
    {
        public override string Key => "401";

        /// <summary>
        /// Each read builds a new description object.
        /// </summary>
        public override PlatformDescription Description => new PlatformDescription()
        {
            Type = "401",
            Variant = "Standard 401",
            Base = "X01",
            Description = "4DOF with Limited Rotation",
            Caps = "Pitch, Roll, Yaw, Heave",
            HardwareRevision = "N/A"
        };

        public override void SetupConfiguration()
        {
            // The base runs first so these three flags override whatever it sets.
            base.SetupConfiguration();
            Configuration.HasTether = true;
            Configuration.HasExtendedIOCenter = true;
            Configuration.HasRotation = true;
        }

        public override void SetupProfile()
        {
            // The profile is left exactly as the base sets it.
            base.SetupProfile();
        }
    }
}
