namespace Platforms.Base.TurnBox
{
    /// <summary>
    /// The firmware-update answers that the device gives in DeviceState.Message (MessageType values).
    /// </summary>
    public static class CommandResponse
    {
        public const byte START = (byte)MessageType.FWStartSuceed;
        public const byte DONE = (byte)MessageType.FWEndSucceed;
        public const byte FAILED = (byte)MessageType.FWEndFail;
    }
}
