/*
 * Tracks a platform's init and close handshake. Init and Close clear their completion flag and
 * then raise a request event. The handler reports back through OnInitComplete or OnCloseComplete,
 * which set the flag and put State back to None. Result only means something once IsInitComplete
 * is true.
 */
namespace PlatformCommon
{
    public enum InitCloseState
    {
        None,
        Init,
        Close,
    }

    public enum InitCloseResult
    {
        Success,
        Failed,
    }

    public delegate void InitCloseEventHandler();

    /// <summary>
    /// Runs a platform's init and close: Init and Close raise the requests that start the platform's step
    /// sequence; the platform reports back with OnInitComplete and OnCloseComplete.
    /// </summary>
    public class InitCloseManager
    {
        public InitCloseState State { get; set; } = InitCloseState.None;
        public Sequence Sequence { get; } = new Sequence();
        public bool IsInitRequested { get; private set; }
        public bool IsInitComplete { get; private set; }
        public bool IsCloseComplete { get; private set; }
        public InitCloseResult Result { get; private set; }

        public event InitCloseEventHandler InitRequest;
        public event InitCloseEventHandler CloseRequest;

        public void Init()
        {
            IsInitRequested = true;
            // The flag is cleared before the event is raised, so a handler that calls
            // OnInitComplete during InitRequest still leaves it true.
            IsInitComplete = false;
            InitRequest?.Invoke();
        }

        public void Close()
        {
            IsCloseComplete = false;
            CloseRequest?.Invoke();
        }

        public void OnInitComplete(InitCloseResult result)
        {
            // Completion puts State back to None whether the result is Success or Failed.
            State = InitCloseState.None;
            Result = result;
            IsInitComplete = true;
        }

        public void OnCloseComplete()
        {
            State = InitCloseState.None;
            IsCloseComplete = true;
        }
    }
}
