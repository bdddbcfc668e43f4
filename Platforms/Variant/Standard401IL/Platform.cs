using PlatformCommon;
using Platforms.Base.X01;

namespace Platforms.Variant.Standard401IL
{
	/// <summary>
	/// Standard 401IL Platform Class
	/// </summary>
	public class Platform : PlatformX01
	{
		public override string Key
		{
			get
			{
				return "401IL";
			}
		}

        public override PlatformDescription Description
        {
            get
            {
				// A new description object is built on every read, so callers each get their own
				// instance.
				return new PlatformDescription
				{
					Type = "401",
					Variant = "Standard 401IL",
					Base = "X01",
					Description = "4DOF with Limited Rotation and Inverted Limits",
					Caps = "Pitch, Roll, Yaw, Heave",
					HardwareRevision = "N/A",
				};
			}
        }

        /// <summary>
        /// Platform method that will define the configuration for SETCONFIG command.
        /// </summary>
        public override void SetupConfiguration()
		{
			// First call the base class.
			base.SetupConfiguration();

			// Finally setup specific configuration
			Configuration.HasTether            = true;
			// These flags are set after base.SetupConfiguration() so they override whatever the
			// base X01 setup assigned; moving them above the base call would let the base values
			// win.
			Configuration.HasExtendedIOCenter  = true;
			Configuration.HasRotation          = true;
			Configuration.HasInvertedLimits    = true;
        }

        public override void SetupProfile()
        {
            // Adds nothing to the base profile.
            base.SetupProfile();
        }
    }
}
