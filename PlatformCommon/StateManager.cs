using System;

namespace PlatformCommon
{
    /// <summary>
    /// Platform states. Names the platform code uses for the same state share its value.
    /// </summary>
    public enum StateType
    {
        // Disconnected
        OFFLINE,
        DISCONNECTED = OFFLINE,
        // Disabled (servos off)
        Standby,
        Idle = Standby,
        IDLE = Standby,
        Diagnostic,
        CalibrateRotation,
        FreeRotate,
        Startup,
        JOGGING,
        RUNNING_PROGRAM,
        Align,
        Manual,
        // Enabled (servos on)
        Park,
        Parked = Park,
        Parking = Park,
        Center,
        Centered = Center,
        Ready,
        Active,
        MotionActive = Active,
        PLAY = Active,
        Motion,
        Stop,
        Sync,
        Calibrate,
        Test,
        Settle,
        Torque,
        /// <summary>
        /// A request, not a state: SetState(Enabled, true) enables into Park, SetState(Enabled, false) disables into Standby.
        /// </summary>
        Enabled,
    }

    public class StateEventArgs : EventArgs
    {
        public StateType CurrentState;
        public StateType RequestedState;
        public StateType LastState;
    }

    public delegate void StateEventHandler(StateEventArgs e);

    /// <summary>
    /// Flags handed from a request to the state logic that runs it.
    /// </summary>
    public class StateParameters
    {
        public bool CalibrateForcePark;
        public bool CalibrateColdStart;
        public bool TestBypassFault;
        public bool LogAfterDisable;
        public bool LockedWhileParking;
    }

    /// <summary>
    /// The platform's state: the current and last state, the enable/disable transition (MainSequence, restarted
    /// whenever a change crosses between disabled and enabled) and the steps of the current state (StateSequence,
    /// restarted on every change). A lock (critical fault) keeps the platform out of the enabled states.
    /// </summary>
    public class StateManager
    {
        private readonly object mLock = new object();

        public StateType CurrentState { get; private set; } = StateType.OFFLINE;
        public StateType LastState { get; private set; } = StateType.OFFLINE;
        public bool Locked { get; private set; }
        public string LockReason { get; private set; } = "";
        public StateParameters Parameters { get; private set; } = new StateParameters();
        public Sequence MainSequence { get; } = new Sequence();
        public Sequence StateSequence { get; } = new Sequence();

        public event StateEventHandler StateChanged;
        public event StateEventHandler StateRequestValid;
        public event StateEventHandler StateRequestInvalid;
        public event StateEventHandler StateLocked;
        public event StateEventHandler StateUnlocked;

        public static bool IsEnabledState(StateType state)
        {
            return state >= StateType.Park && state < StateType.Enabled;
        }

        /// <summary>
        /// Servos are on in the current state.
        /// </summary>
        public bool Enabled { get { return IsEnabledState(CurrentState); } }

        public bool IsState(StateType state)
        {
            return CurrentState == state;
        }

        /// <summary>
        /// Requests a state. Without force the request is invalid while disconnected (other than to Standby) and,
        /// for enabled states, while locked.
        /// </summary>
        public bool SetState(StateType state, bool enable = false, bool force = false)
        {
            StateEventArgs args;
            bool valid;
            lock (mLock)
            {
                if (state == StateType.Enabled)
                    state = enable ? StateType.Park : StateType.Standby;
                args = new StateEventArgs { CurrentState = CurrentState, RequestedState = state, LastState = LastState };
                valid = force || ((CurrentState != StateType.OFFLINE || state == StateType.Standby) && !(Locked && IsEnabledState(state)));
                if (valid)
                    Change(state);
            }
            if (valid)
            {
                StateChanged?.Invoke(args);
                StateRequestValid?.Invoke(args);
            }
            else
            {
                StateRequestInvalid?.Invoke(args);
            }
            return valid;
        }

        private void Change(StateType state)
        {
            if (IsEnabledState(state) != Enabled)
                MainSequence.Start();
            LastState = CurrentState;
            CurrentState = state;
            StateSequence.Start();
        }

        /// <summary>
        /// Locks out the enabled states; an enabled platform drops to Standby.
        /// </summary>
        public void Lock(string reason)
        {
            StateEventArgs args;
            lock (mLock)
            {
                if (Locked)
                    return;
                Locked = true;
                LockReason = reason;
                args = new StateEventArgs { CurrentState = CurrentState, RequestedState = StateType.Standby, LastState = LastState };
                if (Enabled)
                    Change(StateType.Standby);
            }
            StateLocked?.Invoke(args);
            if (args.CurrentState != CurrentState)
                StateChanged?.Invoke(args);
        }

        public void Unlock()
        {
            StateEventArgs args;
            lock (mLock)
            {
                if (!Locked)
                    return;
                Locked = false;
                LockReason = "";
                args = new StateEventArgs { CurrentState = CurrentState, RequestedState = CurrentState, LastState = LastState };
            }
            StateUnlocked?.Invoke(args);
        }

        /// <summary>
        /// Clears the flags of requests not yet run.
        /// </summary>
        public void ResetAutoStates()
        {
            Parameters = new StateParameters();
        }
    }
}
