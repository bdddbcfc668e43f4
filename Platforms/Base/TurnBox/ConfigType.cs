/*
 * Numbers the configuration commands from 0 to 23 with no gaps, and each name maps to exactly one
 * value.
 */
namespace Platforms.Base.TurnBox
{
    public enum ConfigType
    {
        CONFIG_DUMMY = 0,
        CONFIG_OPENFIRMWARE = 1,
        CONFIG_WRITEFIRMWARE = 2,
        CONFIG_CLOSEFIRMWARE = 3,
        CONFIG_SETCRC = 4,
        CONFIG_POLL = 5,
        CONFIG_RESTART = 6,
        CONFIG_SETCENTER = 7,
        CONFIG_RESETCENTER = 8,
        CONFIG_TORQUEBIAS = 9,
        CONFIG_CALIBRATE = 10,
        CONFIG_CALIBRATEY = 11,
        CONFIG_CALIBRATEZ = 12,
        CONFIG_CALIBRATERZ = 13,
        /// <summary>
        /// The L-suffixed calibration values repeat the Y, Z, RZ order of the three before them, at
        /// 14 to 16.
        /// </summary>
        CONFIG_CALIBRATEYL = 14,
        CONFIG_CALIBRATEZL = 15,
        CONFIG_CALIBRATERZL = 16,
        CONFIG_CALIBRATECANCEL = 17,
        CONFIG_TUNEPID = 18,
        CONFIG_SIMULATESTEER = 19,
        CONFIG_SIMULATESTEERCANCEL = 20,
        CONFIG_RMS = 21,
        CONFIG_PEDAL = 22,
        CONFIG_TORQUESMOOTH = 23
    }
}
