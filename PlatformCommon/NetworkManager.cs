using System.Threading;

namespace PlatformCommon
{
    public enum NetworkState
    {
        IDLE,
        CONNECT,
        DISCONNECT,
    }

    public enum ConnectResult
    {
        CONNECT_OK,
        CONNECT_FAILURE,
        CONNECT_INSTANCE,
    }

    public delegate void NetworkEventHandler();
    public delegate void ConnectCompleteEventHandler(ConnectResult result);
    public delegate void BrowseCompleteEventHandler(string address);

    /// <summary>
    /// The controller link's requests and results: pages and actions ask for a connect, disconnect, close or browse
    /// (the platform runs them as step sequences) and hear when they complete; the terminal hands a command line to
    /// the platform's poll and waits for its answer.
    /// </summary>
    public class NetworkManager
    {
        public NetworkState State { get; set; } = NetworkState.IDLE;
        public Sequence NetworkSequence { get; } = new Sequence();
        public Sequence WatchSequence { get; } = new Sequence();
        public string ConnectionInfo { get; set; }
        public int RetryCount { get; set; }
        public int MaxRetryCount { get; set; } = 3;

        public volatile string TerminalCommand;
        public string TerminalResponse { get; set; }
        public EventWaitHandle TerminalResponseEvent { get; } = new AutoResetEvent(false);

        public event NetworkEventHandler BrowseRequest;
        public event NetworkEventHandler ConnectRequest;
        public event NetworkEventHandler DisconnectRequest;
        public event NetworkEventHandler CloseRequest;
        public event ConnectCompleteEventHandler ConnectComplete;
        public event NetworkEventHandler DisconnectComplete;
        public event BrowseCompleteEventHandler BrowseComplete;

        public NetworkManager()
        {
            // The watchdog runs whenever the link is up, so its sequence is kept going from the start.
            WatchSequence.Start();
        }

        public bool IsConnecting
        {
            get { return State == NetworkState.CONNECT && !NetworkSequence.IsComplete; }
        }

        public bool IsDisconnecting
        {
            get { return State == NetworkState.DISCONNECT && !NetworkSequence.IsComplete; }
        }

        public void Browse()
        {
            BrowseRequest?.Invoke();
        }

        public void Connect()
        {
            ConnectRequest?.Invoke();
        }

        public void Disconnect()
        {
            DisconnectRequest?.Invoke();
        }

        public void Close()
        {
            CloseRequest?.Invoke();
        }

        public void ClearConnectComplete()
        {
            ConnectComplete = null;
        }

        public void ClearDisconnectComplete()
        {
            DisconnectComplete = null;
        }

        public void OnConnectComplete(ConnectResult result)
        {
            ConnectComplete?.Invoke(result);
        }

        public void OnDisconnectComplete()
        {
            DisconnectComplete?.Invoke();
        }

        public void OnBrowseComplete(string address)
        {
            BrowseComplete?.Invoke(address);
        }
    }
}
