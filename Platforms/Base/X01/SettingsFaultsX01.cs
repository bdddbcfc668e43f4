/*
 * Declares the X01 platform's named settings and fault kinds as two enums, keeping each member's
 * metadata in an attribute rather than in code. Each settings member pairs a name with a default
 * value, and the defaults' types differ from member to member. Each fault member carries a display
 * name, an abbreviation, a description and, on some members, Safety or AutoClear flags. Member
 * order fixes each enum's underlying integer values, so inserting or reordering members shifts
 * every value that follows.
 */
#region Using Directives


using PlatformCommon;

#endregion // Using Directives

namespace Platforms.Base.X01 {
    /// <summary>
    /// Defaults are constants of mixed types: bool, int, double and string. Code reading a default
    /// must convert from the type that member actually holds and not assume one type for every
    /// member of a kind.
    /// </summary>
    public enum SettingsX01 {
        [SettingsAttributes(DefaultValue = false)]
        Virtual,
        [SettingsAttributes(DefaultValue = "")]
        ControllerAddress,
        [SettingsAttributes(DefaultValue = "7ms")]
        NetworkRateKey2,
        [SettingsAttributes(DefaultValue = 1000)]
        SampleMonitor,
        [SettingsAttributes(DefaultValue = true)]
        AutoConnect,
        [SettingsAttributes(DefaultValue = true)]
        AutoReconnect,
        [SettingsAttributes(DefaultValue = true)]
        AutoThrottle,
        [SettingsAttributes(DefaultValue = true)]
        AutoRotationCalibration,
        [SettingsAttributes(DefaultValue = true)]
        AutoResync,
        [SettingsAttributes(DefaultValue = 4)]
        AutoResyncMissedCount,
        [SettingsAttributes(DefaultValue = false)]
        ForceTorqueCalibration,
        [SettingsAttributes(DefaultValue = false)]
        ForceCalibration,
        [SettingsAttributes(DefaultValue = 15)]
        ForceCalibrationInches,
        [SettingsAttributes(DefaultValue = 0)]
        TimeoutParkMotion,
        [SettingsAttributes(DefaultValue = 0)]
        TimeoutMotionOffTrack,
        [SettingsAttributes(DefaultValue = 1)]
        TimeoutPark,
        [SettingsAttributes(DefaultValue = 2.5)]
        TimeoutDisable,
        [SettingsAttributes(DefaultValue = 5)]
        TimeoutDoorAjar,
        [SettingsAttributes(DefaultValue = 5)]
        TimeoutAccelRamp,
        [SettingsAttributes(DefaultValue = false)]
        PlayDoorAjar,
        [SettingsAttributes(DefaultValue = true)]
        PlayNotifications,
        [SettingsAttributes(DefaultValue = true)]
        PlayEndSessionNotification,
        [SettingsAttributes(DefaultValue = "Session Ended. Deactivating.")]
        NotificationEndSessionText,
        [SettingsAttributes(DefaultValue = "Default")]
        NotificationVoice,
        [SettingsAttributes(DefaultValue = 100)]
        ParkCenterSpeed,
        [SettingsAttributes(DefaultValue = true)]
        ThermalProtection,
        [SettingsAttributes(DefaultValue = false)]
        InvertEStop,
        [SettingsAttributes(DefaultValue = true)]
        EncoderCheck,
        [SettingsAttributes(DefaultValue = false)]
        RotateToStart,
        [SettingsAttributes(DefaultValue = true)]
        GeometryOutputEnabled,
        [SettingsAttributes(DefaultValue = 1)]
        GeometryOutputMode,
        [SettingsAttributes(DefaultValue = 0)]
        GeometryOutputType,
        [SettingsAttributes(DefaultValue = "127.0.0.1")]
        GeometryOutputAddress,
        [SettingsAttributes(DefaultValue = 30000)]
        GeometryOutputPort,
        [SettingsAttributes(DefaultValue = "Normal")]
        LinearServoTuningKey,
        [SettingsAttributes(DefaultValue = "Normal")]
        RotationServoTuningKey,
        [SettingsAttributes(DefaultValue = false)]
        WaveServerEnabled,
        [SettingsAttributes(DefaultValue = 0)]
        YawRateConstant,
        [SettingsAttributes(DefaultValue = "")]
        CustomImage,
        [SettingsAttributes(DefaultValue = false)]
        BypassDoorSwitch
    };

    /// <summary>
    /// Safety = true is set on exactly three members: SoftwareEStop, EStop and DoorBelt. AutoClear
    /// = false is set on the four servo members, Jam through Fault. Any member that leaves out a
    /// flag gets whatever default the attribute gives that property.
    /// </summary>
    public enum FaultsX01 {
        [FaultAttributes(DisplayName = "Data Record", Abbreviation = "REC",
         Description = "Data packets from controller have stopped unexpectedly")]
        DataRecord,
        [FaultAttributes(DisplayName = "Soft E-Stop", Abbreviation = "SWESTP",
         Description = "Soft E-Stop switch", Safety = true)]
        SoftwareEStop,
        [FaultAttributes(DisplayName = "E-Stop", Abbreviation = "ESTP",
         Description = "E-Stop switch", Safety = true)]
        EStop,
        /// <summary>
        /// The display name holds two ampersand characters. Any display that treats a single
        /// ampersand as a marker shows this as one.
        /// </summary>
        [FaultAttributes(DisplayName = "Door && Belt", Abbreviation = "DRBLT",
         Description = "Door and belt switches", Safety = true)]
        DoorBelt,
        /// <summary>
        /// AutoClear is set to false on this member and on the three after it, unlike the earlier
        /// members, which leave it unset.
        /// </summary>
        [FaultAttributes(DisplayName = "Servo Jam", Abbreviation = "JAM",
         Description = "Servo encountered abnormally high torque", AutoClear = false)]
        Jam,
        [FaultAttributes(DisplayName = "Servo Error", Abbreviation = "ERROR",
         Description = "Servo following error exceeded threshhold", AutoClear = false)]
        Error,
        [FaultAttributes(DisplayName = "Servo Sync", Abbreviation = "SYNC",
         Description = "Servo position commands out of sync", AutoClear = false)]
        Sync,
        [FaultAttributes(DisplayName = "Servo Fault", Abbreviation = "FAULT",
         Description = "Servo drive encountered a fault", AutoClear = false)]
        Fault
    };
}
