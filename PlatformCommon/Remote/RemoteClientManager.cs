/*
 * Keeps one RemoteClient connection, turns the text it receives into typed items raised through
 * static events, and sends commands to it as text lines. Received chunks go through HandleMessage,
 * which joins each chunk to any partial line kept from the one before, splits it into lines, and
 * parses each line's first token as a RemoteMessage. It then builds an item from the remaining
 * tokens and passes it to the matching On... raiser. The fields mClient and mFragment are static
 * and shared by every caller. Send and the get/set commands do nothing until Start has created a
 * client.
 */
using System;
using System.Linq;

namespace PlatformCommon.Remote
{
    /// <summary>
    /// RemoteClientManager handles managing the remote client connection and provides remote commands.
    /// </summary>
    public static class RemoteClientManager
    {
        #region Events

        /// <summary>
        /// Each event is raised only by the On... method of the same name, and handlers receive the
        /// payload typed as object.
        /// </summary>
        public static event RemoteClientManagerEventHandler Error;
        public static event RemoteClientManagerEventHandler PlatformReturned;
        public static event RemoteClientManagerEventHandler PlatformSelReturned;
        /// <summary>
        /// Raised for ReturnCategory lines with a RemoteProfileCategoryItem; the names of the
        /// message and the event do not match.
        /// </summary>
        public static event RemoteClientManagerEventHandler ProfileCategoryReturned;
        public static event RemoteClientManagerEventHandler PresetReturned;
        public static event RemoteClientManagerEventHandler PresetSelReturned;
        /// <summary>
        /// Raised for ReturnProfileCategory lines with a RemoteProfileItem built from fourteen
        /// fields.
        /// </summary>
        public static event RemoteClientManagerEventHandler ProfileReturned;
        public static event RemoteClientManagerEventHandler ActionReturned;
        public static event RemoteClientManagerEventHandler StateReturned;
        public static event RemoteClientManagerEventHandler ConnectedReturned;
        /// <summary>
        /// Unlike the other events, the payload here is a plain string, not an item object.
        /// </summary>
        public static event RemoteClientManagerEventHandler StatusReturned;
        public static event RemoteClientManagerEventHandler InterlockReturned;

        /// <summary>
        /// ProfileChanged and PresetChanged always pass null, because their messages carry no
        /// fields that are read.
        /// </summary>
        public static event RemoteClientManagerEventHandler ProfileChanged;
        public static event RemoteClientManagerEventHandler PresetChanged;

        #endregion

        #region Local Variables

        /// <summary>
        /// Null until the first Start. Stop keeps the reference, and the next Start replaces it.
        /// </summary>
        static RemoteClient mClient = null;
        /// <summary>
        /// Holds the tail of the last chunk when that chunk did not end in "\n", so a line split
        /// across two reads is parsed whole. For example, chunks "L1\nL2a" and then "L2b\n"
        /// dispatch "L1" and then "L2aL2b".
        /// </summary>
        static string mFragment = string.Empty;

        #endregion

        #region Emit
        public static void Start(string remoteAddress, int remotePort)
        {
            // A running client is stopped first, and the unfinished line it left is dropped.
            Stop();
            mFragment = string.Empty;
            // Handlers are attached before mClient.Start, so anything the client reports once
            // started reaches HandleMessage and HandleError.
            mClient = new RemoteClient(remoteAddress, remotePort);
            mClient.DataReceived += HandleMessage;
            mClient.Error += HandleError;
            mClient.Start();
        }

        /// <summary>
        /// Does nothing when Start has never run; the fragment is left as is and is only cleared by
        /// Start.
        /// </summary>
        public static void Stop()
        {
            if (mClient != null) { mClient.Stop(); }
        }

        #endregion

        #region Rx

        /// <summary>
        /// Wired to the client's Error event and forwards the value unchanged to Error subscribers.
        /// </summary>
        public static void HandleError(object item)
        {
            OnError(item);
        }

        /// <summary>
        /// The null check makes raising with no subscribers a no-op; every On... raiser below
        /// follows the same pattern.
        /// </summary>
        public static void OnError(object item)
        {
            if (Error != null) { Error(item); }
        }

        public static void OnPlatformReturned(object item)
        {
            if (PlatformReturned != null) { PlatformReturned(item); }
        }

        public static void OnPlatformSelReturned(object item)
        {
            if (PlatformSelReturned != null) { PlatformSelReturned(item); }
        }

        public static void OnProfileCategoryReturned(object item)
        {
            if (ProfileCategoryReturned != null) { ProfileCategoryReturned(item); }
        }
        
        public static void OnPresetReturned(object item)
        {
            if (PresetReturned != null) { PresetReturned(item); }
        }
        
        public static void OnPresetSelReturned(object item)
        {
            if (PresetSelReturned != null) { PresetSelReturned(item); }
        }
  
        public static void OnProfileReturned(object item)
        {
            if (ProfileReturned != null) { ProfileReturned(item); }
        }
        
        public static void OnActionReturned(object item)
        {
            if (ActionReturned != null) { ActionReturned(item); }
        }

        public static void OnStateReturned(object item)
        {
            if (StateReturned != null) { StateReturned(item); }
        }

        public static void OnConnectedReturned(object item)
        {
            if (ConnectedReturned != null) { ConnectedReturned(item); }
        }

        public static void OnStatusReturned(object item)
        {
            if (StatusReturned != null) { StatusReturned(item); }
        }

        public static void OnInterlockReturned(object item)
        {
            if (InterlockReturned != null) { InterlockReturned(item); }
        }

        public static void OnProfileChanged(object item)
        {
            if (ProfileChanged != null) { ProfileChanged(item); }
        }

        public static void OnPresetChanged(object item)
        {
            if (PresetChanged != null) { PresetChanged(item); }
        }

        /// <summary>
        /// The item is cast to string, so the client must deliver text chunks, not bytes.
        /// </summary>
        public static void HandleMessage(object item)
        {
            // The kept partial line goes first, so the new chunk continues it.
            string data = mFragment + (string)item;
            mFragment = string.Empty;

            // Both "\r\n" and "\n" end a line, and RemoveEmptyEntries drops blank lines. For
            // example, "A\r\n\nB\n" gives ["A","B"].
            var lines = data.Split(new String[] { "\r\n", "\n"},StringSplitOptions.RemoveEmptyEntries);

            // If the chunk does not end in "\n", the last piece is an unfinished line. For
            // example, "A\nB" dispatches "A" and keeps "B" for the next call.
            if (!(data.Substring(data.Length - 1).Equals("\n")))
            {
                mFragment = lines.Last();
                lines = lines.Take(lines.Count() - 1).ToArray();
            }

            foreach (string line in lines)
            {
                // Every character of RemoteConstants.Separator splits on its own, so a separator
                // of several characters does not act as one delimiter.
                var tokens = line.Split(RemoteConstants.Separator.ToCharArray());

                // This starting value only satisfies definite assignment. It is overwritten on a
                // successful parse, and the loop continues on failure.
                RemoteMessage remoteMessage = RemoteMessage.ReturnPlatform;

                // Trap bad enum types
                try
                {
                    // Enum.Parse is case-sensitive and also accepts numeric strings. An unknown
                    // name throws and the line is skipped, while a number that is no member
                    // reaches the default case.
                    remoteMessage = (RemoteMessage)Enum.Parse(typeof(RemoteMessage), tokens[0]);
                }
                catch (Exception)
                {
                    // Unknown type continue;
                    continue;
                }

                // Token counts are not checked. A line with fewer fields than its case reads
                // throws IndexOutOfRangeException out of HandleMessage, and later lines in the
                // same chunk are not dispatched.
                switch (remoteMessage)
                {
                    case RemoteMessage.ReturnPlatform:
                        
                        // Needs at least three tokens: the type and two fields. Extra tokens are
                        // ignored.
                        var platformItem = new RemotePlatformItem(tokens[1],
                                                                  tokens[2]);

                        OnPlatformReturned(platformItem);
                        break;

                    case RemoteMessage.ReturnPlatformSel:

                        // Same layout as ReturnPlatform; only the event raised differs.
                        var platformSelItem = new RemotePlatformItem(tokens[1],
                                                                  tokens[2]);

                        OnPlatformSelReturned(platformSelItem);
                        break;

                        

                    case RemoteMessage.ReturnPreset:

                        // Reads a single field, tokens[1].
                        var presetItem = new RemotePresetItem(tokens[1]);
                        OnPresetReturned(presetItem);
                        break;

                    case RemoteMessage.ReturnPresetSel:

                        var presetSelItem = new RemotePresetItem(tokens[1]);
                        OnPresetSelReturned(presetSelItem);
                        break;

                    case RemoteMessage.ReturnProfileCategory:

                        // Reads tokens[1] through tokens[14], so the line needs fifteen tokens
                        // including the type.
                        var profileItem = new RemoteProfileItem(tokens[1],
                                                             tokens[2],
                                                             tokens[3],
                                                             tokens[4],
                                                             tokens[5],
                                                             tokens[6],
                                                             tokens[7],
                                                             tokens[8],
                                                             tokens[9],
                                                             tokens[10],
                                                             tokens[11],
                                                             tokens[12],
                                                             tokens[13],
                                                             tokens[14]);
                        OnProfileReturned(profileItem);
                        break;

                    case RemoteMessage.ReturnCategory:

                        // Reads one field, tokens[1].
                        var profileCategoryItem = new RemoteProfileCategoryItem(tokens[1]);
                        OnProfileCategoryReturned(profileCategoryItem);
                        break;

                    case RemoteMessage.ReturnAction:

                        // Needs the type plus three fields.
                        var actionItem = new RemoteActionItem(tokens[1],
                                                              tokens[2],
                                                              tokens[3]);

                        OnActionReturned(actionItem);
                        break;

                    case RemoteMessage.ReturnState:
  
                        var stateItem = new RemoteStateItem(tokens[1]);
                        OnStateReturned(stateItem);
                        break;

                    case RemoteMessage.ReturnConnected:

                        var connectedItem = new RemoteConnectedItem(tokens[1]);
                        OnConnectedReturned(connectedItem);
                        break;

                    case RemoteMessage.ReturnStatus:

                        var statusItem = "";
                        // Joins every token after the type, each followed by "\n". For example,
                        // ["ReturnStatus","a","b"] gives "a\nb\n", and a line holding only the
                        // type gives "".
                        for (int i = 1; i < tokens.Length; i++) { statusItem = statusItem + tokens[i] + "\n"; }
                        OnStatusReturned(statusItem);
                        break;

                    case RemoteMessage.ReturnInterlock:

                        var interlockItem = new RemoteInterlockItem(tokens[1]);
                        OnInterlockReturned(interlockItem);
                        break;

                    case RemoteMessage.ReturnProfileChanged:

                        // Any tokens after the type are ignored.
                        OnProfileChanged(null);
                        break;

                    case RemoteMessage.ReturnPresetChanged:

                        OnPresetChanged(null);  
                        break;

                    // Message types that parse but have no case here, such as the Set and Get
                    // commands this class sends, are dropped.
                    default:
                        break;
                }
            }
        }
        #endregion

        #region Tx

        #region Common

        /// <summary>
        /// Appends Environment.NewLine to end the line. Calls before the first Start are dropped
        /// without error.
        /// </summary>
        public static void Send(string message)
        { if (mClient != null) { mClient.Send(message + Environment.NewLine); } }

        /// <summary>
        /// Concatenating an enum with a string uses the member's name, so this sends "SetPlatform",
        /// then the separator, then the platform name.
        /// </summary>
        public static void setPlatform(string platformName)
        { Send(RemoteMessage.SetPlatform + RemoteConstants.Separator + platformName); }

        /// <summary>
        /// The key and value are sent as separate fields. A separator character inside either one
        /// would split them further on the receiving side.
        /// </summary>
        public static void setProfileValue(string key, string value)
        { Send(RemoteMessage.SetProfileValue + RemoteConstants.Separator + key + RemoteConstants.Separator + value); }

        public static void setProfileEnable(string key, string value)
        { Send(RemoteMessage.SetProfileEnable + RemoteConstants.Separator + key + RemoteConstants.Separator + value); }

        public static void setProfileReset(string key)
        { Send(RemoteMessage.SetProfileReset + RemoteConstants.Separator + key); }

        public static void setProfileRevert(string key)
        { Send(RemoteMessage.SetProfileRevert + RemoteConstants.Separator + key); }

        public static void setPresetSave(string presetName)
        { Send(RemoteMessage.SetPresetSave + RemoteConstants.Separator + presetName); }

        public static void setPresetRemove(string presetName)
        { Send(RemoteMessage.SetPresetRemove + RemoteConstants.Separator + presetName); }

        public static void setPresetSel(string presetName)
        { Send(RemoteMessage.SetPresetSel + RemoteConstants.Separator + presetName); }

        public static void setAction(string actionKey)
        { Send(RemoteMessage.SetAction + RemoteConstants.Separator + actionKey); }

        /// <summary>
        /// Commands without arguments still end with the separator, so the line is the message name
        /// followed by one separator.
        /// </summary>
        public static void getAction()
        { Send(RemoteMessage.GetAction + RemoteConstants.Separator); }

        public static void getProfileCategory(string category)
        { Send(RemoteMessage.GetProfileCategory + RemoteConstants.Separator + category); }

        public static void getPlatform()
        { Send(RemoteMessage.GetPlatform + RemoteConstants.Separator); }

        public static void getPlatformSel()
        { Send(RemoteMessage.GetPlatformSel + RemoteConstants.Separator); }

        public static void getCategory()
        { Send(RemoteMessage.GetCategory + RemoteConstants.Separator); }

        public static void getTelemetry()
        { Send(RemoteMessage.GetTelemetry + RemoteConstants.Separator); }

        public static void getServo()
        { Send(RemoteMessage.GetServo + RemoteConstants.Separator); }

        public static void getPreset()
        { Send(RemoteMessage.GetPreset + RemoteConstants.Separator); }

        public static void getPresetSel()
        { Send(RemoteMessage.GetPresetSel + RemoteConstants.Separator); }

        public static void getState()
        { Send(RemoteMessage.GetState + RemoteConstants.Separator); }

        public static void getStatus()
        { Send(RemoteMessage.GetStatus + RemoteConstants.Separator); }

        public static void getConnected()
        { Send(RemoteMessage.GetConnected + RemoteConstants.Separator); }

        public static void getInterlock()
        { Send(RemoteMessage.GetInterlock + RemoteConstants.Separator); }

        public static void setMotion()
        { Send(RemoteMessage.SetMotion + RemoteConstants.Separator); }

        public static void setCalibrate()
        { Send(RemoteMessage.SetCalibrate + RemoteConstants.Separator); }

        public static void setFreeRotate()
        { Send(RemoteMessage.SetFreeRotate + RemoteConstants.Separator); }

        public static void setHeartbeat()
        { Send(RemoteMessage.SetHeartbeat + RemoteConstants.Separator); }

        /// <summary>
        /// A bool concatenates as "True" or "False".
        /// </summary>
        public static void setEnable(bool value)
        { Send(RemoteMessage.SetEnable + RemoteConstants.Separator + value); }

        public static void setPark(bool value)
        { Send(RemoteMessage.SetPark + RemoteConstants.Separator + value); }

        public static void setActive(bool value)
        { Send(RemoteMessage.SetActive + RemoteConstants.Separator + value); }

        /// <summary>
        /// Software Volume Control.
        /// This allows non-connected hosts to change audio volume.
        /// </summary>
        public static void setVolumeUp()
        { Send(RemoteMessage.SetVolumeUp + RemoteConstants.Separator); }
        /// <summary>
        /// Like setVolumeUp, this sends only the message name and the separator.
        /// </summary>
        public static void setVolumeDown()
        { Send(RemoteMessage.SetVolumeDown + RemoteConstants.Separator); }
        public static void setVolumeMute()
        { Send(RemoteMessage.SetVolumeMute + RemoteConstants.Separator); }

        /// <summary>
        /// Remotely restart the PC.
        /// </summary>
        public static void setRestart()
        { Send(RemoteMessage.SetRestart + RemoteConstants.Separator); }

        /// <summary>
        /// Remotely shutdown the PC.
        /// </summary>
        public static void setShutdown()
        { Send(RemoteMessage.SetShutdown + RemoteConstants.Separator); }

        #endregion

        #endregion
    }
}
