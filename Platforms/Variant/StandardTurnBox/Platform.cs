using Platforms.Base.TurnBox;

namespace Platforms.Variant.StandardTurnBox
{
    /// <summary>
    /// Every behaviour comes from PlatformTurnBox, so changing the base changes this variant.
    /// </summary>
    public class Platform : PlatformTurnBox
    {
        // This is really everything we could need. We use the Base as a
        // passthru, so this is more or less an empty class.
    }
}
