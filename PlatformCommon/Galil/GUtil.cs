namespace PlatformCommon.Galil
{
    public enum GalilType
    {
        Servo,
    }

    /// <summary>
    /// How a command is sent: PrependSpace puts a space before it (typed terminal text); the others name the reply
    /// the caller waits for.
    /// </summary>
    [System.Flags]
    public enum SendFlags
    {
        None = 0,
        PrependSpace = 1,
        WaitForColonReply = 2,
        Response = 4,
        Unsolicited = 8,
    }

    /// <summary>
    /// An axis's status word from the data record: motor off (bit 0), move in progress (bit 15).
    /// </summary>
    public struct AxisStatus
    {
        public bool MotorOff;
        public bool Moving;
    }

    /// <summary>
    /// An axis's limit switch bits from the data record, as the controller reports them (true while not active).
    /// </summary>
    public struct AxisSwitches
    {
        public bool ForwardLimit;
        public bool ReverseLimit;
    }

    public static class GUtil
    {
        public static bool GetBit(this byte value, int bit)
        {
            return ((value >> bit) & 1) != 0;
        }

        /// <summary>
        /// Controller axis letter of an axis index: 0 is A.
        /// </summary>
        public static string GetAxisLetter(int index)
        {
            return ((char)('A' + index)).ToString();
        }
    }
}
