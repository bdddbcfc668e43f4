/*
 * Runs a line-based TCP command server. Start opens a listener, and a background thread accepts
 * clients. Each client gets its own thread that reads lines, hands each one to HandleMessage and
 * keeps the platform that call returns as that client's selection. Replies go only to the asking
 * client through Send. Profile and preset changes are pushed to every connected client through
 * Broadcast, using the shared writer list that Serve fills and empties. Stop closes the listener
 * and every client stream, which ends the accept loop and the reading threads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

using PlatformCommon.Interface;

namespace PlatformCommon.Remote
{
    /// <summary>
    /// The program's remote server: answers the lines a RemoteClientManager sends (one message a line, its name and
    /// fields joined by RemoteConstants.Separator) and acts on the program's platforms. Also holds the operator
    /// prompt (e.g. "Insert Shipping Blocks"), shown until dismissed on the platform's panel and in the status.
    /// </summary>
    public static class RemoteServerManager
    {
        /// <summary>
        /// The operator prompt, where empty means no prompt. GetStatus adds it to a reply only when
        /// it is not empty, and ShowMessage turns null into empty so that test holds.
        /// </summary>
        public static string Message { get; private set; } = "";

        /// <summary>
        /// Raised with the text of a request that failed.
        /// </summary>
        public static event RemoteServerEventHandler Error;

        /// <summary>
        /// Set by Start. Stop closes it, which makes the blocked AcceptTcpClient in Listen throw
        /// and so ends the accept loop.
        /// </summary>
        private static TcpListener mListener;
        /// <summary>
        /// Replaced by Start. HandleMessage works on a ToArray copy of it when matching or listing
        /// platforms.
        /// </summary>
        private static IList<IPlatform> mPlatforms = new List<IPlatform>();
        /// <summary>
        /// One writer per connected client, added and removed by Serve under the list's lock.
        /// Writes to a single writer lock that writer, so a reply line and a broadcast line are not
        /// mixed together.
        /// </summary>
        private static readonly List<StreamWriter> mWriters = new List<StreamWriter>();

        public static void ShowMessage(string message)
        {
            Message = message ?? "";
        }

        public static void DismissMessage()
        {
            ShowMessage("");
        }

        /// <summary>
        /// Listens on the port for clients; the first platform is selected for each new client.
        /// </summary>
        public static void Start(int port, IList<IPlatform> platforms)
        {
            // The list is stored before the listener is opened, so it is in place even when
            // opening the port fails.
            mPlatforms = platforms;
            try
            {
                mListener = new TcpListener(IPAddress.Any, port);
                mListener.Start();
                new Thread(Listen) { IsBackground = true, Name = "Remote Server" }.Start();
            }
            catch (Exception ex)
            {
                // If creating or starting the listener throws, no accept thread runs and the
                // reason is raised through Error.
                OnError("Remote server on port " + port + ": " + ex.Message);
            }
        }

        public static void Stop()
        {
            // Null-conditional because Stop can run when Start never created a listener.
            mListener?.Stop();
            lock (mWriters)
            {
                // Closing the underlying stream makes the pending ReadLine in each Serve thread
                // throw, so those threads end and close their clients.
                mWriters.ForEach(w => w.BaseStream.Close());
                mWriters.Clear();
            }
        }

        private static void OnError(object item)
        {
            Error?.Invoke(item);
        }

        private static void Listen()
        {
            try
            {
                while (true)
                {
                    // Blocks until a client connects. Each client is served on its own background
                    // thread, so one client does not hold up accepting the next.
                    TcpClient client = mListener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true, Name = "Remote Server Client" }.Start();
                }
            }
            catch (Exception)
            {
                //the listener was stopped
            }
        }

        private static void Serve(TcpClient client)
        {
            // AutoFlush sends each written line at once instead of leaving it in the buffer.
            var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
            lock (mWriters)
                mWriters.Add(writer);
            // A new client starts on the first platform, or on null when there are none, until it
            // sends SetPlatform.
            IPlatform platform = mPlatforms.FirstOrDefault();
            try
            {
                using (var reader = new StreamReader(client.GetStream()))
                {
                    string line;
                    // ReadLine returns null when the client closes its side, which ends the loop
                    // without an error.
                    while ((line = reader.ReadLine()) != null)
                    {
                        try
                        {
                            // The returned platform is kept, so SetPlatform changes the selection
                            // only for this client's later lines.
                            platform = HandleMessage(line, platform, writer);
                        }
                        catch (Exception ex)
                        {
                            //a malformed or failed request; the following ones are still answered
                            OnError(line + ": " + ex.Message);
                        }
                    }
                }
            }
            catch (Exception)
            {
                //the client is gone
            }
            finally
            {
                // Runs whether the client left or Stop closed the stream, so Broadcast stops
                // writing to this writer.
                lock (mWriters)
                    mWriters.Remove(writer);
                client.Close();
            }
        }

        private static void Send(StreamWriter writer, RemoteMessage message, params object[] fields)
        {
            // Example: ReturnConnected with the field true becomes the enum name, the separator
            // and "True". Fields are converted in invariant culture, so numbers use a dot, and a
            // null field becomes an empty string. With no fields the line still ends in a
            // separator.
            string line = message + RemoteConstants.Separator + string.Join(RemoteConstants.Separator, fields.Select(f => Convert.ToString(f, CultureInfo.InvariantCulture)));
            lock (writer)
                writer.Write(line + Environment.NewLine);
        }

        /// <summary>
        /// Tells every client that profiles or presets changed, so they ask again.
        /// </summary>
        private static void Broadcast(RemoteMessage message)
        {
            StreamWriter[] writers;
            // The list is copied under its lock and written outside it, so a slow client does not
            // block Serve threads adding or removing writers.
            lock (mWriters)
                writers = mWriters.ToArray();
            foreach (StreamWriter writer in writers)
            {
                try
                {
                    lock (writer)
                        writer.Write(message + Environment.NewLine);
                }
                catch (Exception)
                {
                    //that client is gone
                }
            }
        }

        /// <summary>
        /// Acts on one request line and answers it; returns the platform selected for this client.
        /// </summary>
        private static IPlatform HandleMessage(string line, IPlatform platform, StreamWriter writer)
        {
            // Every character of Separator splits the line, and tokens[1] and tokens[2] are the
            // request's fields. A request missing a field it needs throws, and Serve reports it.
            var tokens = line.Split(RemoteConstants.Separator.ToCharArray());
            // An unknown message name makes Enum.Parse throw, so the line is reported through
            // Error and no reply is sent.
            var remoteMessage = (RemoteMessage)Enum.Parse(typeof(RemoteMessage), tokens[0]);
            // The managers are fetched from the selected platform on each request. With no
            // platform, or a platform lacking one, they are null and a request using them throws
            // into Serve's handler.
            var action = platform?.GetObject("Action") as ActionManager;
            var profile = platform?.GetObject("Profile") as ProfileManager;
            var state = platform?.GetObject("State") as StateManager;

            switch (remoteMessage)
            {
                case RemoteMessage.SetPlatform:
                    // SetPlatform sends no reply, and an unknown name keeps the current platform.
                    return mPlatforms.ToArray().FirstOrDefault(p => p.Name == tokens[1]) ?? platform;
                case RemoteMessage.SetEnable:
                    state.SetState(StateType.Enabled, bool.Parse(tokens[1]));
                    break;
                case RemoteMessage.SetPark:
                    action.Run(bool.Parse(tokens[1]) ? "park" : "center");
                    break;
                case RemoteMessage.SetActive:
                    action.Run(bool.Parse(tokens[1]) ? "active" : "center");
                    break;
                case RemoteMessage.SetMotion:
                    action.Run("motiontoggle");
                    break;
                case RemoteMessage.SetCalibrate:
                    action.Run("calibrate");
                    break;
                case RemoteMessage.SetFreeRotate:
                    action.Run("freerotate");
                    break;
                case RemoteMessage.SetAction:
                    action.Run(tokens[1]);
                    break;
                case RemoteMessage.SetPresetSel:
                    action.Run("selectprofile:" + tokens[1]);
                    // Every client is told the selected profile changed so it asks again.
                    Broadcast(RemoteMessage.ReturnProfileChanged);
                    break;
                case RemoteMessage.SetPresetSave:
                case RemoteMessage.SetPresetRemove:
                    // The file is written and clients are told only when Save or Remove returns
                    // true. The file is named after the platform.
                    if (remoteMessage == RemoteMessage.SetPresetSave ? profile.Save(tokens[1]) : profile.Remove(tokens[1]))
                    {
                        profile.SaveToFile(platform.Name);
                        Broadcast(RemoteMessage.ReturnPresetChanged);
                    }
                    break;
                case RemoteMessage.SetProfileValue:
                case RemoteMessage.SetProfileEnable:
                case RemoteMessage.SetProfileReset:
                case RemoteMessage.SetProfileRevert:
                    // The value is chosen by message. SetProfileValue parses tokens[2] in
                    // invariant culture, so "0.5" is 0.5. SetProfileEnable maps "true" to 1 and
                    // "false" to 0. SetProfileReset takes the attribute's default, and
                    // SetProfileRevert takes the value stored in the selected saved profile. In
                    // every case tokens[1] names the attribute.
                    double value = remoteMessage == RemoteMessage.SetProfileValue ? double.Parse(tokens[2], CultureInfo.InvariantCulture)
                        : remoteMessage == RemoteMessage.SetProfileEnable ? (bool.Parse(tokens[2]) ? 1 : 0)
                        : remoteMessage == RemoteMessage.SetProfileReset ? profile.GetAttributes(tokens[1]).DefaultValue
                        : profile.Get(profile.SelectedProfileKey).GetValue(tokens[1]);
                    profile.SetValue(tokens[1], value, true);
                    Broadcast(RemoteMessage.ReturnProfileChanged);
                    break;
                case RemoteMessage.SetVolumeUp:
                    Utilities.SystemVolume(Keys.VolumeUp);
                    break;
                case RemoteMessage.SetVolumeDown:
                    Utilities.SystemVolume(Keys.VolumeDown);
                    break;
                case RemoteMessage.SetVolumeMute:
                    Utilities.SystemVolume(Keys.VolumeMute);
                    break;
                case RemoteMessage.SetShutdown:
                    Utilities.SystemShutdown(false);
                    break;
                case RemoteMessage.SetRestart:
                    Utilities.SystemShutdown(true);
                    break;
                case RemoteMessage.GetPlatform:
                    // One reply line per platform, carrying its name and key.
                    foreach (IPlatform item in mPlatforms.ToArray())
                        Send(writer, RemoteMessage.ReturnPlatform, item.Name, item.Key);
                    break;
                case RemoteMessage.GetPlatformSel:
                    Send(writer, RemoteMessage.ReturnPlatformSel, platform.Name, platform.Key);
                    break;
                case RemoteMessage.GetState:
                    Send(writer, RemoteMessage.ReturnState, platform.GetObject("StateString"));
                    break;
                case RemoteMessage.GetConnected:
                    Send(writer, RemoteMessage.ReturnConnected, platform.IsConnected);
                    break;
                case RemoteMessage.GetInterlock:
                    Send(writer, RemoteMessage.ReturnInterlock, state.Locked);
                    break;
                case RemoteMessage.GetStatus:
                    //the operator prompt, then the last lines of the platform's log
                    var status = new List<object>();
                    if (Message != "")
                        status.Add(Message);
                    // A platform without a log gives an empty array, so the reply then carries
                    // only the prompt, if any.
                    LogItem[] lines = (platform.GetObject("Log") as LogManager)?.Items ?? new LogItem[0];
                    // Takes the last ten entries. With 25 entries, Skip(15) leaves 10; with 4
                    // entries, Skip(-6) skips nothing and all 4 are sent.
                    status.AddRange(lines.Skip(lines.Length - 10));
                    // The prompt and the log lines all go on one reply line as separate fields.
                    Send(writer, RemoteMessage.ReturnStatus, status.ToArray());
                    break;
                case RemoteMessage.GetAction:
                    foreach (ActionItem item in action.Items)
                        Send(writer, RemoteMessage.ReturnAction, item.Key, item.Title, item.Group);
                    break;
                case RemoteMessage.GetPreset:
                    foreach (ProfileItem item in profile.Items)
                        Send(writer, RemoteMessage.ReturnPreset, item.Key);
                    break;
                case RemoteMessage.GetPresetSel:
                    Send(writer, RemoteMessage.ReturnPresetSel, profile.SelectedProfileKey);
                    break;
                case RemoteMessage.GetCategory:
                    // Each group name is sent once, in the order of its first counted attribute.
                    // IgnoreVisible makes hidden attributes count too.
                    foreach (string group in profile.Attributes.Where(a => a.Visible || profile.IgnoreVisible).Select(a => a.Group).Distinct())
                        Send(writer, RemoteMessage.ReturnCategory, group);
                    break;
                case RemoteMessage.GetProfileCategory:
                    // The saved copy of the selected profile supplies the stored value and
                    // ReadOnly. When it is null, those two fields are sent empty.
                    ProfileItem saved = profile.Get(profile.SelectedProfileKey);
                    // Each attribute gives one reply line of fourteen fields. Its live value is
                    // read by parsing the attribute key as a Profile_01 member.
                    foreach (ProfileAttribute a in profile.Attributes.Where(a => a.Group == tokens[1] && (a.Visible || profile.IgnoreVisible)))
                        Send(writer, RemoteMessage.ReturnProfileCategory, a.Key, a.Name, a.Group, a.Units,
                            profile.GetValue((Enum)Enum.Parse(typeof(Profile.ProfileCommon.Profile_01), a.Key), false), a.DefaultValue, saved?.GetValue(a.Key),
                            a.Min, a.Max, a.OptimalStart, a.OptimalEnd, a.Simple, a.Visible, saved?.ReadOnly);
                    break;
                default:
                    break;
            }
            // Every case other than SetPlatform returns the platform it was given.
            return platform;
        }
    }
}
