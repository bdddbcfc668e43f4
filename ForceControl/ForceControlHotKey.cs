/*
 * Declares the actions the session can bind to keys, each member tagged with a HotKey attribute
 * that gives its display name, category, action key string, default key and, for most, a default
 * modifier. Each ActionKey string in this enum is distinct. Members fall into a Control group that
 * drives motion and faults and a System group for volume and Oculus compensation. Several members
 * share a base key and differ only in their modifiers, so any change to a default key or modifier
 * must be checked against its neighbours to avoid duplicate combinations.
 */
using System.Windows.Forms;

using PlatformCommon;

namespace ForceControl
{
    #region ForceControl Specific Definitions

    /// <summary>
    /// These are hot key definitions used by the current session and do not necessarily reflect
    /// custom hot keys read from the registry.  At launch time initial session hot keys
    /// will be set to default and then updated after reading from the registry.
    /// </summary>
    public enum ForceControlHotKey
    {
        /// <summary>
        /// F5 is shared by all four motion members, and only the modifier tells them apart: Control
        /// here, Control|Shift for on, Alt for attract and Control|Alt for off. The modifier sets
        /// are combined as bitwise OR of Keys flags.
        /// </summary>
        [HotKey(
            Name = "Motion Toggle",
            Category="Control",
            ActionKey = "motiontoggle",
            DefaultHotKey = Keys.F5,
            DefaultModifierKey = Keys.Control)]
        GROUPMOTIONTOGGLE,
        [HotKey(
            Name = "Motion On",
            Category="Control",
            ActionKey = "motionon",
            DefaultHotKey = Keys.F5,
            DefaultModifierKey = Keys.Control | Keys.Shift)]
        GROUPMOTIONON,
        [HotKey(
            Name = "Motion On with Attract",
            Category="Control",
            ActionKey = "motionattract",
            DefaultHotKey = Keys.F5,
            DefaultModifierKey = Keys.Alt)]
        GROUPMOTIONATTRACT,
        [HotKey(
            Name = "Motion Off",
            Category="Control",
            ActionKey = "motionoff",
            DefaultHotKey = Keys.F5,
            DefaultModifierKey = Keys.Control | Keys.Alt)]
        GROUPMOTIONOFF,
        /// <summary>
        /// Uses the same Control|Shift modifier as Motion On, but on F2, so the two combinations do
        /// not clash.
        /// </summary>
        [HotKey(
            Name = "Disable",
            Category="Control",
            ActionKey = "disable",
            DefaultHotKey = Keys.F2,
            DefaultModifierKey = Keys.Control | Keys.Shift)]
        GROUPDISABLE,
        [HotKey(
            Name = "Park",
            Category="Control",
            ActionKey = "park",
            DefaultHotKey = Keys.F3,
            DefaultModifierKey = Keys.Control)]
        GROUPPARK,
        [HotKey(
            Name = "Center",
            Category="Control",
            ActionKey = "center",
            DefaultHotKey = Keys.F4,
            DefaultModifierKey = Keys.Control)]
        GROUPCENTER,
        /// <summary>
        /// The stop and fault-clearing actions sit on F12 and F11 with Control, away from the F2 to
        /// F5 motion keys.
        /// </summary>
        [HotKey(
            Name = "Software E-Stop",
            Category="Control",
            ActionKey = "estop",
            DefaultHotKey = Keys.F12,
            DefaultModifierKey = Keys.Control)]
        GROUPSOFTESTOP,
        [HotKey(
            Name = "Clear Faults",
            Category="Control",
            ActionKey = "clearfault",
            DefaultHotKey = Keys.F11,
            DefaultModifierKey = Keys.Control)]
        GROUPCLEARFAULT,
        /// <summary>
        /// The System volume members use F7, F8 and F9, each with Control.
        /// </summary>
        [HotKey(
            Name = "Volume Up",
            Category="System",
            ActionKey = "volumeup",
            DefaultHotKey = Keys.F8,
            DefaultModifierKey = Keys.Control)]
        SYSTEMVOLUMEUP,
        [HotKey(
            Name = "Volume Down",
            Category="System",
            ActionKey = "volumedown",
            DefaultHotKey = Keys.F7,
            DefaultModifierKey = Keys.Control)]
        SYSTEMVOLUMEDOWN,
        [HotKey(
            Name = "Volume Mute",
            Category="System",
            ActionKey = "volumemute",
            DefaultHotKey = Keys.F9,
            DefaultModifierKey = Keys.Control)]
        SYSTEMVOLUMEMUTE,
        /// <summary>
        /// No DefaultModifierKey is set here, so the default is whatever the attribute holds when
        /// it is unset. That separates this binding from Volume Up, which uses F8 with Control.
        /// </summary>
        [HotKey(
            Name = "Toggle Oculus Compensation",
            Category="System",
            ActionKey = "oculustoggle",
            DefaultHotKey = Keys.F8)]
        OCULUSTOGGLE,
        /// <summary>
        /// Shares F9 with Volume Mute and, like the toggle above it, sets no modifier, so only
        /// Control on the mute binding keeps the two apart.
        /// </summary>
        [HotKey(
            Name = "Calibrate Oculus Compensation",
            Category="System",
            ActionKey = "oculuscalibrate",
            DefaultHotKey = Keys.F9)]
        OCULUSCALIBRATE,
    }

    #endregion ForceControl Specific Definitions
}
