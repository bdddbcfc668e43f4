namespace Platforms.Base.TurnBox
{
    /// <summary>
    /// What a TurnBox variant has besides the wheel: an ABS module and a fan, driven from the game's telemetry.
    /// </summary>
    public class ConfigurationTurnBox
    {
        public bool HasABS;
        public bool HasFan;
    }
}
