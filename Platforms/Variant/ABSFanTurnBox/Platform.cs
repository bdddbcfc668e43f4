/*
 * Describes a TurnBox-based input platform that runs the standard TurnBox setup and then marks its
 * configuration as having ABS and fan modules.
 */
using System;
using Platforms.Base.TurnBox;
using PlatformCommon;

namespace Platforms.Variant.ABSFanTurnBox
{
    public class Platform : PlatformTurnBox
    {
        public override PlatformDescription Description { get { return new PlatformDescription() { Type = "Input", Variant = "ABSFan TurnBox", Base = "TurnBox", Description = "USB Steering Wheel with ABS and Fan module", Caps = "Steering Wheel with Force-Feedback", HardwareRevision = "N/A" }; } }

        public override string Key { get { return "ABSFANTURNBOX"; } }

        public override void SetupConfiguration()
        {
            // Runs before the flags below, so any values the base setup gives them are overridden
            // here.
            base.SetupConfiguration();

            Configuration.HasABS = true;
            Configuration.HasFan = true;
        }
    }
}
