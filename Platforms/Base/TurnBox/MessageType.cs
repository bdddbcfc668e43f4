/*
 * Numbers the message values from 0 to 10 with no gaps, from Disconnected to Active.
 */
namespace Platforms.Base.TurnBox
{
    public enum MessageType
    {
        Disconnected = 0,
        FWStartSuceed = 1,
        FWStartFail = 2,
        FWEndSucceed = 3,
        FWEndFail = 4,
        InitFail = 5,
        InitSucceed = 6,
        Zero = 7,
        ZeroBadRange = 8,
        AmpFault = 9,
        Active = 10
    }
}
