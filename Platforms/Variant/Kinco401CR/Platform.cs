/*
 * Adapts the X01 base platform to a four-axis variant with unlimited rotation. It supplies its own
 * key and description, turns on rotation and sets a startup delay, rescales the linear and
 * rotation servo count settings to this hardware, and installs its own servo tuning presets. Each
 * setup override calls its base version first and then changes what that base left in
 * Configuration or Servo. The scaling steps multiply those existing values, so they rely on the
 * base having filled them in first.
 */
using Platforms.Base.X01;
using PlatformCommon;
using System;

namespace Platforms.Variant.Kinco401CR
{
    public class Platform : PlatformX01
    {
        public override string Key
        {
            get
            {
                return "K401CR";
            }
        }

        public override PlatformDescription Description
        {
            get
            {
                // A new description object is built on every read, so callers get a fresh copy
                // each time; Caps names the same four axes the description summarizes.
                return new PlatformDescription()
                {
                    Type = "401",
                    Variant = "Kinco 401CR",
                    Base = "X01",
                    Description = "4DOF with Unlimited Rotation",
                    Caps = "Pitch, Roll, Yaw, Heave",
                    HardwareRevision = "N/A",
                };
            }
        }

        public override void SetupConfiguration()
        {
            // Base runs first so the two assignments below replace whatever values it set.
            base.SetupConfiguration();

            Configuration.HasRotation = true;
            Configuration.ServoStartupDelay = 4000;
        }

        public override void SetupServosBase()
        {
            base.SetupServosBase();

            // Every linear count, acceleration and speed value left by the base is multiplied by
            // this factor; 33300 counts per inch is exactly 10000 times 3.33.
            double encoderscalefactor = 3.33;
            // Set outright rather than scaled, so it does not depend on the base value, unlike
            // every line after it.
            Configuration.ServoLinearBase.CountsPerInch = 33300;
            // The cast truncates toward zero, dropping any fraction: a base value of 7 becomes 23
            // (7 × 3.33 = 23.31), and 100 becomes 333.
            Configuration.ServoLinearBase.CountsThreshCommandEnc = (long)(Configuration.ServoLinearBase.CountsThreshCommandEnc * encoderscalefactor);
            Configuration.ServoLinearBase.CountsThreshCommandRef = (long)(Configuration.ServoLinearBase.CountsThreshCommandRef * encoderscalefactor);
            Configuration.ServoLinearBase.CountsThreshError = (long)(Configuration.ServoLinearBase.CountsThreshError * encoderscalefactor);
            Configuration.ServoLinearBase.CountsThreshErrorSafe = (long)(Configuration.ServoLinearBase.CountsThreshErrorSafe * encoderscalefactor);
            Configuration.ServoLinearBase.CountsThreshUnsync = (long)(Configuration.ServoLinearBase.CountsThreshUnsync * encoderscalefactor);
            Configuration.ServoLinearBase.CountsThreshUnsyncPS = (long)(Configuration.ServoLinearBase.CountsThreshUnsyncPS * encoderscalefactor);
            Configuration.ServoLinearBase.CountsThreshTolerance = (long)(Configuration.ServoLinearBase.CountsThreshTolerance * encoderscalefactor);
            Configuration.ServoLinearBase.CountsThreshTest = (long)(Configuration.ServoLinearBase.CountsThreshTest * encoderscalefactor);
            Configuration.ServoLinearBase.CountsTest = (long)(Configuration.ServoLinearBase.CountsTest * encoderscalefactor);
            Configuration.ServoLinearBase.CountsTestSmall = (long)(Configuration.ServoLinearBase.CountsTestSmall * encoderscalefactor);
            Configuration.ServoLinearBase.AccelActive = (long)(Configuration.ServoLinearBase.AccelActive * encoderscalefactor);
            Configuration.ServoLinearBase.DecelActive = (long)(Configuration.ServoLinearBase.DecelActive * encoderscalefactor);
            Configuration.ServoLinearBase.SpeedActive = (long)(Configuration.ServoLinearBase.SpeedActive * encoderscalefactor);
            Configuration.ServoLinearBase.AccelSafe = (long)(Configuration.ServoLinearBase.AccelSafe * encoderscalefactor);
            Configuration.ServoLinearBase.DecelSafe = (long)(Configuration.ServoLinearBase.DecelSafe * encoderscalefactor);
            Configuration.ServoLinearBase.SpeedSafe = (long)(Configuration.ServoLinearBase.SpeedSafe * encoderscalefactor);

            // Plays the same role for the rotation servos; the factor equals 5830 divided by 1630,
            // so a base value of 100 becomes 357 after truncation.
            double rotationencoderscalefactor = 3.576687116564417;
            // Fixed outright here, while the remaining rotation values are scaled from the base
            // values.
            Configuration.ServoRotationBase.CountsPerDegree = 5830;
            Configuration.ServoRotationBase.CountsThreshCommandEnc = (long)(Configuration.ServoRotationBase.CountsThreshCommandEnc * rotationencoderscalefactor);
            Configuration.ServoRotationBase.CountsThreshCommandRef = (long)(Configuration.ServoRotationBase.CountsThreshCommandRef * rotationencoderscalefactor);
            Configuration.ServoRotationBase.CountsThreshError = (long)(Configuration.ServoRotationBase.CountsThreshError * rotationencoderscalefactor);
            Configuration.ServoRotationBase.CountsThreshErrorSafe = (long)(Configuration.ServoRotationBase.CountsThreshErrorSafe * rotationencoderscalefactor);
            Configuration.ServoRotationBase.CountsThreshUnsync = (long)(Configuration.ServoRotationBase.CountsThreshUnsync * rotationencoderscalefactor);
            Configuration.ServoRotationBase.CountsThreshUnsyncPS = (long)(Configuration.ServoRotationBase.CountsThreshUnsyncPS * rotationencoderscalefactor);
            Configuration.ServoRotationBase.CountsThreshTolerance = (long)(Configuration.ServoRotationBase.CountsThreshTolerance * rotationencoderscalefactor);
            Configuration.ServoRotationBase.CountsThreshTest = (long)(Configuration.ServoRotationBase.CountsThreshTest * rotationencoderscalefactor);
            Configuration.ServoRotationBase.CountsTest = (long)(Configuration.ServoRotationBase.CountsTest * rotationencoderscalefactor);
            Configuration.ServoRotationBase.CountsTestSmall = (long)(Configuration.ServoRotationBase.CountsTestSmall * rotationencoderscalefactor);
            Configuration.ServoRotationBase.AccelActive = (long)(Configuration.ServoRotationBase.AccelActive * rotationencoderscalefactor);
            Configuration.ServoRotationBase.DecelActive = (long)(Configuration.ServoRotationBase.DecelActive * rotationencoderscalefactor);
            Configuration.ServoRotationBase.SpeedActive = (long)(Configuration.ServoRotationBase.SpeedActive * rotationencoderscalefactor);
            Configuration.ServoRotationBase.AccelSafe = (long)(Configuration.ServoRotationBase.AccelSafe * rotationencoderscalefactor);
            Configuration.ServoRotationBase.DecelSafe = (long)(Configuration.ServoRotationBase.DecelSafe * rotationencoderscalefactor);
            Configuration.ServoRotationBase.SpeedSafe = (long)(Configuration.ServoRotationBase.SpeedSafe * rotationencoderscalefactor);
        }

        public override void SetupServos()
        {
            base.SetupServos();

            // Drops every tuning registered earlier, including any added by base.SetupServos, so
            // the list holds only the six presets below.
            Servo.ClearTuning();
            // The first two arguments are a key and a display text. Across the six presets only
            // the third and sixth arguments change: the third is 0.5 up to Normal and 1.0 from
            // Tight on, and the sixth rises 5, 10, 15, 15, 20, 30.
            Servo.AddTuning(new ServoTuning("Very Loose", "Very Loose", 1.0d, 0.5d, 0.0d, 5.0d, 5L, 0L));
            Servo.AddTuning(new ServoTuning("Loose", "Loose", 1.0d, 0.5d, 0.0d, 10.0d, 5L, 0L));
            Servo.AddTuning(new ServoTuning("Normal", "Normal (Default)", 1.0d, 0.5d, 0.0d, 15.0d, 5L, 0L));
            Servo.AddTuning(new ServoTuning("Tight", "Tight", 1.0d, 1.0d, 0.0d, 15.0d, 5L, 0L));
            Servo.AddTuning(new ServoTuning("Less Tight", "More Tight", 1.0d, 1.0d, 0.0d, 20.0d, 5L, 0L));
            Servo.AddTuning(new ServoTuning("Very Tight", "Very Tight", 1.0d, 1.0d, 0.0d, 30.0d, 5L, 0L));
            // The key must match one added above; both the linear and the rotation servos start on
            // the same Normal preset.
            Servo.SetLinearTuningByKey("Normal");
            Servo.SetRotationTuningByKey("Normal");
        }
    }
}
