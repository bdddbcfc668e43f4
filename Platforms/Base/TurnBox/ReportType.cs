/*
 * Numbers the report types 0 to 14 in sequence, then jumps to 90 and 99 for the last two.
 */
namespace Platforms.Base.TurnBox
{
    public enum ReportType
    {
        REPORT_DUMMY = 0,
        REPORT_SETEFFECT = 1,
        REPORT_SETENVELOPE = 2,
        REPORT_SETCONDITION = 3,
        REPORT_SETPERIODIC = 4,
        REPORT_SETCONSTANT = 5,
        REPORT_SETRAMP = 6,
        REPORT_SETCUSTOMDATA = 7,
        REPORT_DOWNLOAD = 8,
        REPORT_NINE = 9,
        REPORT_OPERATION = 10,
        REPORT_STATE = 11,
        REPORT_DISABLEACTUATOR = 12,
        REPORT_POOL = 13,
        REPORT_SETCUSTOM = 14,
        /// <summary>
        /// No member is named for the values 15 to 89.
        /// </summary>
        REPORT_SETCONFIG = 90,
        REPORT_SETPROFILE = 99
    }
}
