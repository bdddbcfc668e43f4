/*
 * Lists four relay modes, with None as the zero default.
 */
namespace Platforms.Base.TurnBox
{
    public enum TurnBoxRCRelayMode
    {
        None = 0,
        Direct = 1,
        Host = 2,
        Client = 3
    }
}
