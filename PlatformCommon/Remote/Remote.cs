/*
 * Declares the message kinds exchanged with a remote peer, grouped by their comments into set
 * requests, get requests and return replies, plus a callback type that hands its handler a single
 * untyped object. The handler must cast that object itself. The delegate does not carry the
 * message kind.
 */
namespace PlatformCommon
{
    namespace Remote
    {
        /// <summary>
        /// Remote Messages
        /// </summary>
        public enum RemoteMessage
        {
            // set
            SetPlatform,
            /// <summary>
            /// Members have no explicit values, so they count from zero in declaration order:
            /// SetPlatform is 0, SetEnable is 1, and so on. Inserting, removing or reordering any
            /// member shifts the number of every member after it.
            /// </summary>
            SetEnable,
            SetPark,
            SetActive,
            SetMotion,
            SetCalibrate,
            SetFreeRotate,
            SetPresetSel,
            SetPresetSave,
            SetPresetRemove,
            SetProfileValue,
            SetProfileEnable,
            SetProfileReset,
            SetProfileRevert,
            SetInputSel,
            SetPassword,
            SetHeartbeat,
            SetAction,
            SetVolumeUp,
            SetVolumeDown,
            SetVolumeMute,
            SetBrightnessUp,
            SetBrightnessDown,
            SetShutdown,
            SetRestart,
            // get
            GetState,
            /// <summary>
            /// The get group starts right after the 25 set members, so GetState is 25 and GetStatus
            /// is 26.
            /// </summary>
            GetStatus,
            GetConnected,
            GetPlatform,
            GetPlatformSel,
            GetInterlock,
            GetTelemetry,
            GetServo,
            GetAction,
            GetProfile,
            GetCategory,
            GetProfileCategory,
            GetPreset,
            GetInput,
            GetPresetSel,
            GetInputSel,
            GetBroadcast,
            // return
            ReturnState,
            /// <summary>
            /// ReturnState is 42, after the 17 get members. The return group is not in the same
            /// order as the get group: GetStatus precedes GetConnected, but ReturnConnected
            /// precedes ReturnStatus. So no fixed offset maps a Get value to its Return value.
            /// </summary>
            ReturnConnected,
            ReturnStatus,
            ReturnPlatform,
            ReturnInterlock,
            ReturnTelemetry,
            ReturnServo,
            ReturnAction,
            ReturnProfile,
            ReturnPreset,
            ReturnCategory,
            ReturnProfileCategory,
            ReturnProfileChanged,
            ReturnPresetChanged,
            ReturnPresetItem,
            ReturnInputItem,
            ReturnPlatformSel,
            ReturnInputSel,
            ReturnPresetSel,
            ReturnPassword,
            ReturnHeartbeat,
            ReturnBroadcast
        }
        /// <summary>
        /// Server Event Handler
        /// </summary>
        /// <param name="item"></param>
        public delegate void RemoteServerEventHandler(object item);
    }
}
