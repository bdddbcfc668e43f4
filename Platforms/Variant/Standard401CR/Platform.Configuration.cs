/*
 * Takes the base platform configuration and additionally enables rotation.
 */
using Platforms.Base.X01;

namespace Platforms.Variant.Standard401CR
{
    public partial class Platform : PlatformX01 {

        public override void SetupConfiguration() {
            // Called first so the rotation flag set below takes precedence.
            base.SetupConfiguration();
            Configuration.HasRotation = true;
        }
    }
}
