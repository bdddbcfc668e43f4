/*
 * Runs the machine's service procedures as step sequences driven by State.StateSequence: free
 * rotation, rotation calibration, axis test, torque offsets, strut settling and strut calibration.
 * Each call names its sequence with Increment, runs the case for the current Step, and sets the
 * next step's delay with NextMS until Complete is called. Motion goes through Command and
 * per-servo settings through Servo, and Command.UpdateParameters pushes parameter changes before
 * any move that depends on them. Settling and calibration share the controller's ship flag:
 * LogicSETTLE sets and burns it, and LogicCALIBRATE reads it with GetShip to release the blocks,
 * then clears it. An exception in any sequence is logged, completes the sequence and returns the
 * state to Standby.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PlatformCommon;
using PlatformCommon.Galil;
using PlatformCommon.Remote;

using Server = PlatformCommon.Remote.RemoteServerManager;
using Microsoft.Win32;

namespace Platforms.Base.X01
{
    public abstract partial class PlatformX01 : PlatformCommon.Interface.IPlatform
    {
        /// <summary>
        /// Single-step sequence: on step 1 it logs, calls Command.FreeRotate and completes in the
        /// same call, so it has no later step.
        /// </summary>
        public void LogicFREEROTATE()
        {
            // The name is both the sequence key given to Increment and the prefix of each log
            // line, giving for example "FREEROTATE: Rotation Brake OFF"; the other sequences below
            // use the same pattern.
            string me = "FREEROTATE";
            State.StateSequence.Increment(me);

            try
            {
                if (State.StateSequence.Step == 1)
                {
                    Log.Add(me + ": Rotation Brake OFF", LogType.Info);

                    Command.FreeRotate();

                    State.StateSequence.Complete();
                }
            }
            catch (Exception ex)
            {
                Log.Add(me + ": " + ex.Message, LogType.Error);

                // Completes the sequence before the state change, with the same false flag that
                // this method's normal path does not need to pass.
                State.StateSequence.Complete();
                State.SetState(StateType.Standby, false);
            }
        }

        // Kept from step 3 to step 4 of the rotation calibration.
        bool rotationCenterStateBeforeEnable;

        /// <summary>
        /// Calibrates the rotation axis in seven timed steps. The sequence then stays completed
        /// while the block after the switch runs on each call. That block follows the ROTATION
        /// servo's jog value until Parameter.RotationCalibrated turns true, and then zeroes the
        /// axis and returns to Standby.
        /// </summary>
        public void LogicCALIBRATEROTATION()
        {
            ServoItem servo;
            string me = "CALIBRATEROTATION";
            State.StateSequence.Increment(me);

            try
            {
                switch (State.StateSequence.Step)
                {
                    case 1:
                        Log.Add(me + ": Servo Startup", LogType.Info);

                        // The normal torque limit is set before Startup; 200 ms then pass before
                        // step 2 aborts any motion.
                        Command.SetTorqueLimitNormal();
                        Command.Startup();

                        State.StateSequence.NextMS(200);
                        break;

                    case 2:
                        Log.Add(me + ": Abort Motion", LogType.Info);

                        Command.AbortMotion();

                        State.StateSequence.NextMS(200);
                        break;

                    case 3:
                        Log.Add(me + ": Determining Rotation Center Input Type...", LogType.Info);

                        // The center input is sampled while the servos are still off. Step 4 reads
                        // it again 1000 ms after they are enabled, and a changed reading is taken
                        // to mean the input is wired through extended IO.
                        rotationCenterStateBeforeEnable = Parameter.RotationCenterState;

                        Log.Add(me + ": Servos ON", LogType.Info);

                        Command.SetEnabled(true);
                        Servo.SetAllInputEnable(true);
                        State.StateSequence.NextMS(1000);
                        break;

                    case 4:
                        // Example: false before enabling and true after gives HasExtendedIOCenter
                        // = true; two equal readings, both true or both false, give false.
                        if (rotationCenterStateBeforeEnable != Parameter.RotationCenterState)
                        {
                            Log.Add(me + ": Rotation Center Input configured as Extended IO", LogType.Info);
                            Configuration.HasExtendedIOCenter = true;
                        }
                        else
                        {
                            Log.Add(me + ": Rotation Center Input configured as Standard IO", LogType.Info);
                            Configuration.HasExtendedIOCenter = false;
                        }

                        Log.Add(me + ": Servos OFF", LogType.Info);

                        // Servos are switched off again before step 5 changes their parameters.
                        Command.SetEnabled(false);
                        Servo.SetAllInputEnable(false);
                        State.StateSequence.NextMS(10);
                        break;

                    case 5:
                        Log.Add(me + ": Update Servo Parameters", LogType.Info);

                        // Every servo is disabled and parameter-safe is cleared, then only
                        // ROTATION is re-enabled, with its jog set to zero.
                        Servo.SetAllInputMode(ServoMode.Disabled);
                        Servo.SetAllParamSafe(false);

                        servo = Servo.Get("ROTATION");
                        servo.SetInputMode(ServoMode.Enabled);
                        servo.SetRotationJogDegrees(0.0);

                        // Parameters are sent before DefineZero in step 6, so the zero is taken
                        // with the rotation-only setup in force.
                        Command.UpdateParameters();

                        State.StateSequence.NextMS(10);
                        break;

                    case 6:
                        Log.Add(me + ": Rotation Define Zero", LogType.Info);

                        Command.DefineZero(ServoType.Rotation);

                        State.StateSequence.NextMS(10);
                        break;

                    case 7:
                        Log.Add(me + ": Rotation Brake OFF", LogType.Info);

                        // Brake release and StartRotationCalibration happen in the same call that
                        // completes the sequence; from here on only the block after the switch
                        // does work.
                        Command.SetBrake(false, ServoType.Rotation);

                        StartRotationCalibration();

                        State.StateSequence.Complete();
                        break;
                }

                // Runs on each call once the sequence is complete, including the call that just
                // finished step 7.
                if (State.StateSequence.IsComplete)
                {
                    servo = Servo.Get("ROTATION");
                    // Any nonzero jog, negative or positive (for example -2.5 or 2.5), switches
                    // the servo on: enable, input enable, UpdateMotion, then BeginMotion. The
                    // IsEnabled check keeps this from repeating on later calls while the jog stays
                    // nonzero.
                    if (Math.Abs(servo.GetJog()) > 0)
                    {
                        if (!servo.IsEnabled())
                        {
                            Command.SetEnabled(servo.Index, true);
                            servo.SetInputEnable(true);
                            Command.UpdateMotion(servo.Index);
                            Command.BeginMotion(servo.Index);
                        }
                    }
                    else
                    {
                        // A zero jog aborts motion and disables the servo, but only if it is
                        // enabled, so an idle axis is not aborted on every call.
                        if (servo.IsEnabled())
                        {
                            Command.AbortMotion();
                            Command.SetEnabled(servo.Index, false);
                            servo.SetInputEnable(false);
                        }
                    }

                    if (Parameter.RotationCalibrated)
                    {
                        // When the calibrated flag appears, the calibration is stopped, motion is
                        // aborted and the current position becomes zero before the state changes
                        // to Standby.
                        StopRotationCalibration();

                        Command.AbortMotion();
                        Command.DefineZero(ServoType.Rotation);

                        State.SetState(StateType.Standby);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in any step, or in the jog-following block, ends the sequence and goes
                // to Standby.
                Log.Add(me + ": " + ex.Message, LogType.Error);

                State.StateSequence.Complete();
                State.SetState(StateType.Standby);
            }
        }

        /// <summary>
        /// Moves every servo index in turn forward to 10000 and back to 0. When a servo already
        /// reads as limited before its move, the limit polarity sent with SetLimits is flipped.
        /// Step 6 restores the configured polarity and hands back to Standby.
        /// </summary>
        public void LogicTEST()
        {
            string me = "TEST";
            State.StateSequence.Increment(me);

            try
            {
                switch (State.StateSequence.Step)
                {
                    case 1:
                        // Jam and Error faults are bypassed only when TestBypassFault is set; step
                        // 6 removes the bypass when the test finishes.
                        if (State.Parameters.TestBypassFault)
                        {
                            Fault.SetBypass(FaultsX01.Jam, true);
                            Fault.SetBypass(FaultsX01.Error, true);
                        }

                        // invertLimits starts from the configured polarity and servoTestIndex from
                        // the first servo; both are fields, so they persist across calls.
                        invertLimits = Configuration.HasInvertedLimits;
                        servoTestIndex = 0;
                        servoTestCount = 0;

                        Log.Add(me + ": Abort Motion", LogType.Info);

                        Command.AbortMotion();
                        Command.SetLimits(invertLimits);

                        State.StateSequence.NextMS(10);
                        break;

                    case 2:
                        Log.Add(me + ": Update Servo Parameters", LogType.Info);

                        Servo.SetAllInputMode(ServoMode.Disabled);
                        Servo.SetAllParamSafe(false);

                        Command.UpdateParameters();
                        // Zero is defined here, so the 10000 and 0 targets below are measured from
                        // where the servos stood at this step.
                        Command.DefineZero();
                        Command.SetColdStart(true);

                        State.StateSequence.NextMS(10);
                        break;

                    case 3:
                        // A null from GetByIndex skips the move for this index with a 10 ms step
                        // instead of 2500 ms.
                        var servoTestForward = Servo.GetByIndex(servoTestIndex);
                        if (servoTestForward != null)
                        {
                            // A servo that reads as limited before its forward move gets the
                            // opposite polarity, sent before the move starts.
                            if (servoTestForward.IsLimited())
                            {
                                invertLimits = !invertLimits;
                                Command.SetLimits(invertLimits);
                                Log.Add(me + ": Inverting Limits", LogType.Info);
                            }

                            Log.Add(me + ": Testing " + servoTestForward.Name + " Forward...", LogType.Info);

                            // Forward target 10000; 2500 ms are allowed before the reverse step
                            // runs.
                            servoTestForward.SetAbsolute(10000, 0.0);
                            Command.BeginMotion(servoTestForward.Index);
                            Command.UpdateMotion(servoTestForward.Index);

                            State.StateSequence.NextMS(2500);
                        }
                        else
                        {
                            State.StateSequence.NextMS(10);
                        }
                        break;

                    case 4:
                        var servoTestReverse = Servo.GetByIndex(servoTestIndex);
                        if (servoTestReverse != null)
                        {
                            // The reverse check uses IsLimited(true) and applies the same flip.
                            if (servoTestReverse.IsLimited(true))
                            {
                                invertLimits = !invertLimits;
                                Command.SetLimits(invertLimits);
                                Log.Add(me + ": Inverting Limits", LogType.Info);
                            }

                            Log.Add(me + ": Testing " + servoTestReverse.Name + " Reverse...", LogType.Info);

                            // Reverse target 0 returns the servo to the zero defined in step 2.
                            servoTestReverse.SetAbsolute(0, 0.0);
                            Command.BeginMotion(servoTestReverse.Index);
                            Command.UpdateMotion(servoTestReverse.Index);

                            State.StateSequence.NextMS(2500);
                        }
                        else
                        {
                            State.StateSequence.NextMS(10);
                        }
                        break;

                    case 5:
                        Log.Add(me + ": Abort Motion", LogType.Info);

                        Command.AbortMotion();

                        // Example with Servo.Count = 3: indices 0, 1 and 2 each pass through steps
                        // 3 to 5. After the third abort the index is 3, which leaves the loop and
                        // moves on to step 6.
                        servoTestIndex++;
                        if (servoTestIndex >= Servo.Count)
                        {
                            State.StateSequence.NextMS(10);
                        }
                        else
                        {
                            // Otherwise Retry(3) sends the sequence back to the forward step for
                            // the next index, after 2500 ms.
                            State.StateSequence.NextMS(2500);
                            State.StateSequence.Retry(3);
                        }
                        break;

                    case 6:
                        // The configured polarity is restored whatever flips were made during the
                        // test.
                        Command.SetLimits(Configuration.HasInvertedLimits);

                        if (State.Parameters.TestBypassFault)
                        {
                            Fault.SetBypass(FaultsX01.Jam, false);
                            Fault.SetBypass(FaultsX01.Error, false);
                        }

                        Log.Add(me + ": Test Complete", LogType.Info);

                        State.SetState(StateType.Standby, false);
                        State.StateSequence.Complete();
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Add(me + ": " + ex.Message, LogType.Error);

                State.StateSequence.Complete();
                // This error path also calls ResetAutoStates, which FREEROTATE and
                // CALIBRATEROTATION do not.
                State.ResetAutoStates();
                State.SetState(StateType.Standby);
            }
        }

        /// <summary>
        /// Calibrates torque offsets in four identical rounds. Each round waits 2500 ms, calls
        /// SetAllLinearTorqueOffsetCurrent and then UpdateTorqueCalibration. Counting the two 10 ms
        /// setup steps and each round's 10 ms step, a run takes about 2×10 + 4×(2500+10) = 10060 ms
        /// before step 11 finishes.
        /// </summary>
        public void LogicTORQUE()
        {
            string me = "TORQUE";
            State.StateSequence.Increment(me);

            try
            {
                switch (State.StateSequence.Step)
                {
                    case 1:
                        Log.Add(me + ": Abort Motion", LogType.Info);

                        Command.AbortMotion();

                        State.StateSequence.NextMS(10);
                        break;

                    case 2:
                        Log.Add(me + ": Update Servo Parameters", LogType.Info);

                        // Every servo is set to the disabled input mode with parameter-safe
                        // cleared, and this is sent before the first wait.
                        Servo.SetAllInputMode(ServoMode.Disabled);
                        Servo.SetAllParamSafe(false);
                        Command.UpdateParameters();

                        State.StateSequence.NextMS(10);
                        break;

                    case 3:
                        Log.Add(me + ": Stabilizing Torque Loads (1/4)...", LogType.Info);

                        State.StateSequence.NextMS(2500);
                        break;

                    case 4:
                        // Offsets are read only after the preceding 2500 ms wait; rounds 2 to 4
                        // repeat this with fresh readings.
                        Servo.SetAllLinearTorqueOffsetCurrent();

                        Log.Add(me + ": Updating Torque Offsets (1/4)...", LogType.Info);
                        UpdateTorqueCalibration();

                        State.StateSequence.NextMS(10);
                        break;

                    case 5:
                        Log.Add(me + ": Stabilizing Torque Loads (2/4)...", LogType.Info);

                        State.StateSequence.NextMS(2500);
                        break;

                    case 6:
                        Servo.SetAllLinearTorqueOffsetCurrent();

                        Log.Add(me + ": Updating Torque Offsets (2/4)...", LogType.Info);
                        UpdateTorqueCalibration();

                        State.StateSequence.NextMS(10);
                        break;

                    case 7:
                        Log.Add(me + ": Stabilizing Torque Loads (3/4)...", LogType.Info);

                        State.StateSequence.NextMS(2500);
                        break;

                    case 8:
                        Servo.SetAllLinearTorqueOffsetCurrent();

                        Log.Add(me + ": Updating Torque Offsets (3/4)...", LogType.Info);
                        UpdateTorqueCalibration();

                        State.StateSequence.NextMS(10);
                        break;

                    case 9:
                        Log.Add(me + ": Stabilizing Torque Loads (4/4)...", LogType.Info);

                        State.StateSequence.NextMS(2500);
                        break;

                    case 10:
                        Servo.SetAllLinearTorqueOffsetCurrent();

                        Log.Add(me + ": Updating Torque Offsets (4/4)...", LogType.Info);
                        UpdateTorqueCalibration();

                        State.StateSequence.NextMS(10);
                        break;

                    // Step 11 runs after the fourth offset update and returns to Standby.
                    case 11:
                        Log.Add(me + ": Torque Calibration Complete", LogType.Info);

                        State.SetState(StateType.Standby, false);
                        State.StateSequence.Complete();
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Add(me + ": " + ex.Message, LogType.Error);

                State.StateSequence.Complete();
                State.ResetAutoStates();
                State.SetState(StateType.Standby);
            }
        }

        /// <summary>
        /// Settles the struts, in two runs on a machine without limit switches. The first run
        /// drives to the shipping position, asks for the shipping blocks and sets moveBlocks. The
        /// second run, with moveBlocks set, dismisses that message and steps the settle ratios
        /// down. With limits, both block steps only pass on, and a single run does the whole
        /// settle.
        /// </summary>
        public void LogicSETTLE()
        {
            string me = "SETTLE";
            State.StateSequence.Increment(me);

            try
            {
                switch (State.StateSequence.Step)
                {
                    case 1:
                        Log.Add(me + ": Abort Motion", LogType.Info);

                        Command.AbortMotion();

                        State.StateSequence.NextMS(10);
                        break;

                    case 2:
                        Log.Add(me + ": Update Servo Parameters", LogType.Info);

                        Servo.SetAllInputMode(ServoMode.Disabled);
                        Servo.SetAllParamSafe(false);
                        Command.UpdateParameters();

                        State.StateSequence.NextMS(10);
                        break;

                    case 3:
                        // Without limits, moveBlocks tells the two runs apart: false means move to
                        // the shipping position, and true means the blocks are already in.
                        if (!Configuration.HasLimits)
                        {
                            if (!moveBlocks)
                            {
                                Log.Add(me + ": Begin Motion For Block Insertion...", LogType.Log);

                                Servo.SetAllLinearAbsoluteInchesShip(false);
                                // Every linear servo first gets its shipping target, and then -1
                                // is passed to BeginMotion and UpdateMotion in place of a single
                                // servo index.
                                Command.BeginMotion(-1);
                                Command.UpdateMotion(-1);
                            }
                            else
                            {
                                Server.DismissMessage();
                            }
                        }

                        // 2500 ms is allowed in every branch, including the limit-switch case
                        // where this step does nothing.
                        State.StateSequence.NextMS(2500);
                        break;

                    case 4:
                        if (!moveBlocks && !Configuration.HasLimits)
                        {
                            // While any servo still moves, Retry(-1) with a 10 ms delay keeps
                            // polling this step. Once all have stopped, the prompt is shown and
                            // the run ends in Standby with moveBlocks set.
                            if (Servo.IsAnyMoving())
                            {
                                State.StateSequence.Retry(-1);
                                State.StateSequence.NextMS(10);
                            }
                            else
                            {
                                Log.Add(me + ": " + "Insert Shipping Blocks Then Restart Settle Procedure", LogType.Log);
                                Server.ShowMessage("Insert Shipping Blocks Then Restart Settle Procedure");

                                State.SetState(StateType.Standby, false);
                                moveBlocks = true;
                                State.StateSequence.Complete();
                            }
                        }
                        else
                        {
                            // With limits, or on the second run, this step only passes on to step
                            // 5.
                            State.StateSequence.NextMS(10);
                        }
                        break;

                    case 5:
                        Log.Add(me + ": Stabilizing Torque Loads...", LogType.Info);

                        State.StateSequence.NextMS(2500);
                        break;

                    case 6:
                        // All settle ratios are reset before the left and right struts start, so
                        // the rear strut keeps its initial ratio through steps 6 to 10.
                        Servo.SetAllSettleRatioInitial();

                        Log.Add(me + ": Settle Left/Right Strut... (1/5) ", LogType.Info);

                        // A missing LEFT or RIGHT servo is skipped, and the other one still gets
                        // the ratio.
                        var servoLeft = Servo.Get("LEFT");
                        if (servoLeft != null)
                        {
                            servoLeft.SetSettleRatio(0.75);
                        }

                        var servoRight = Servo.Get("RIGHT");
                        if (servoRight != null)
                        {
                            servoRight.SetSettleRatio(0.75);
                        }

                        // SetTorqueLimitSettle is sent again after every ratio change in steps 6
                        // to 15.
                        Command.SetTorqueLimitSettle();

                        // Left and right ratios fall 0.75, 0.725, 0.7, 0.65, 0.5 over steps 6 to
                        // 10. The first four are 5000 ms apart and the last gets 2500 ms, so this
                        // phase takes 22500 ms.
                        State.StateSequence.NextMS(5000);
                        break;

                    case 7:
                        Log.Add(me + ": Settle Left/Right Strut... (2/5) ", LogType.Info);

                        servoLeft = Servo.Get("LEFT");
                        if (servoLeft != null)
                        {
                            servoLeft.SetSettleRatio(0.725);
                        }

                        servoRight = Servo.Get("RIGHT");
                        if (servoRight != null)
                        {
                            servoRight.SetSettleRatio(0.725);
                        }

                        Command.SetTorqueLimitSettle();

                        State.StateSequence.NextMS(5000);
                        break;

                    case 8:
                        Log.Add(me + ": Settle Left/Right Strut... (3/5) ", LogType.Info);

                        servoLeft = Servo.Get("LEFT");
                        if (servoLeft != null)
                        {
                            servoLeft.SetSettleRatio(0.7);
                        }

                        servoRight = Servo.Get("RIGHT");
                        if (servoRight != null)
                        {
                            servoRight.SetSettleRatio(0.7);
                        }

                        Command.SetTorqueLimitSettle();

                        State.StateSequence.NextMS(5000);
                        break;

                    case 9:
                        Log.Add(me + ": Settle Left/Right Strut... (4/5) ", LogType.Info);

                        servoLeft = Servo.Get("LEFT");
                        if (servoLeft != null)
                        {
                            servoLeft.SetSettleRatio(0.65);
                        }

                        servoRight = Servo.Get("RIGHT");
                        if (servoRight != null)
                        {
                            servoRight.SetSettleRatio(0.65);
                        }

                        Command.SetTorqueLimitSettle();

                        State.StateSequence.NextMS(5000);
                        break;

                    case 10:
                        Log.Add(me + ": Settle Left/Right Strut... (5/5) ", LogType.Info);

                        servoLeft = Servo.Get("LEFT");
                        if (servoLeft != null)
                        {
                            servoLeft.SetSettleRatio(0.5);
                        }

                        servoRight = Servo.Get("RIGHT");
                        if (servoRight != null)
                        {
                            servoRight.SetSettleRatio(0.5);
                        }

                        Command.SetTorqueLimitSettle();

                        State.StateSequence.NextMS(2500);
                        break;

                    case 11:
                        Log.Add(me + ": Settle Rear Strut... (1/5)", LogType.Info);

                        var servoRear = Servo.Get("REAR");
                        if (servoRear != null)
                        {
                            // Unlike left and right, the rear servo is reset to its initial ratio
                            // before each of its first four ratios; step 15 sets 0.5 without that
                            // reset.
                            servoRear.SetSettleRatioInitial();
                            servoRear.SetSettleRatio(0.75);
                        }

                        Command.SetTorqueLimitSettle();

                        // The rear steps are 7000 ms apart, and the last one gets 2500 ms, so this
                        // phase takes 4×7000 + 2500 = 30500 ms.
                        State.StateSequence.NextMS(7000);
                        break;

                    case 12:
                        Log.Add(me + ": Settle Rear Strut... (2/5)", LogType.Info);

                        servoRear = Servo.Get("REAR");
                        if (servoRear != null)
                        {
                            servoRear.SetSettleRatioInitial();
                            servoRear.SetSettleRatio(0.725);
                        }

                        Command.SetTorqueLimitSettle();

                        State.StateSequence.NextMS(7000);
                        break;

                    case 13:
                        Log.Add(me + ": Settle Rear Strut... (3/5)", LogType.Info);

                        servoRear = Servo.Get("REAR");
                        if (servoRear != null)
                        {
                            servoRear.SetSettleRatioInitial();
                            servoRear.SetSettleRatio(0.7);
                        }

                        Command.SetTorqueLimitSettle();

                        State.StateSequence.NextMS(7000);
                        break;

                    case 14:
                        Log.Add(me + ": Settle Rear Strut... (4/5)", LogType.Info);

                        servoRear = Servo.Get("REAR");
                        if (servoRear != null)
                        {
                            servoRear.SetSettleRatioInitial();
                            servoRear.SetSettleRatio(0.65);
                        }

                        Command.SetTorqueLimitSettle();

                        State.StateSequence.NextMS(7000);
                        break;

                    case 15:
                        Log.Add(me + ": Settle Rear Strut... (5/5)", LogType.Info);

                        servoRear = Servo.Get("REAR");
                        if (servoRear != null)
                        {
                            servoRear.SetSettleRatio(0.5);
                        }

                        Command.SetTorqueLimitSettle();

                        State.StateSequence.NextMS(2500);
                        break;

                    case 16:
                        Log.Add(me + ": Settle Complete", LogType.Info);

                        // Cold-start and ship flags are set and burned to the controller, and
                        // LogicCALIBRATE later reads the ship flag to release the blocks. Clearing
                        // moveBlocks makes the next settle start with the move phase again.
                        Command.SetColdStart(true);
                        Command.SetShip(true);
                        Command.BurnVariables();
                        moveBlocks = false;

                        State.SetState(StateType.Standby, false);
                        State.StateSequence.Complete();
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Add(me + ": " + ex.Message, LogType.Error);

                State.StateSequence.Complete();
                State.ResetAutoStates();
                State.SetState(StateType.Standby);

                // moveBlocks is cleared here too, so a failed run also starts again from the
                // move-to-shipping phase.
                moveBlocks = false;
            }
        }

        /// <summary>
        /// Calibrates the linear struts. An up phase runs the servos until each reaches a limit or
        /// hard stop, then a down phase does the same, after which zero is redefined and the
        /// measured travel is checked and stored. The code after the switch runs on every call and
        /// ends each servo's wait when its condition shows, bumping it. Force park skips the up
        /// phase, and so does cold start without limits. A set ship flag turns the run into a block
        /// release instead.
        /// </summary>
        public virtual void LogicCALIBRATE()
        {
            // 2500 * 1000 = 2,500,000, written to Input.Decel of the three struts in step 2 (up
            // phase, normal run only) and in step 6 (down phase).
            const long DECEL_INCREASE = 2500 * 1000;
            string me = "CALIBRATE";
            State.StateSequence.Increment(me);

            try
            {
                switch (State.StateSequence.Step)
                {
                    case 1:
                        // The Force Calibration and Fixed Calibration settings block a normal
                        // calibration, but cold start and force park runs get past them. The
                        // thrown message reaches the log through the catch, which returns to
                        // Standby.
                        if (!State.Parameters.CalibrateColdStart && !State.Parameters.CalibrateForcePark)
                        {
                            if (Configuration.StrutCalibrationForced)
                            {
                                throw new Exception("Operation Invalid, Force Calibration is Enabled");
                            }

                            if (Configuration.HasFixedCalibration)
                            {
                                throw new Exception("Operation Invalid, Fixed Calibration is Enabled");
                            }
                        }

                        Log.Add(me + ": Abort Motion", LogType.Info);

                        Command.AbortMotion();
                        // Waiting flags on every linear servo and calibrateWaiting start the run
                        // cleared, so nothing left from an earlier run is mistaken for a wait in
                        // progress.
                        Servo.SetAllLinearWaitingLimitReset();
                        calibrateWaiting = false;

                        State.StateSequence.NextMS(10);
                        break;

                    case 2:
                        // Three cases. A set ship flag without limits only loads safe parameters
                        // for the release move. The skip case (force park, or cold start without
                        // limits) changes nothing. Otherwise LEFT and RIGHT get a 1.50 parameter
                        // ratio, and all three struts get the larger deceleration.
                        if (Command.GetShip() && !Configuration.HasLimits)
                        {
                            Log.Add(me + ": Update Servo Parameters", LogType.Info);

                            Servo.SetAllInputMode(ServoMode.Disabled);
                            Servo.SetAllParamSafe(false);
                            Command.UpdateParameters();

                            State.StateSequence.NextMS(10);
                        }
                        else if (State.Parameters.CalibrateForcePark || (State.Parameters.CalibrateColdStart && !Configuration.HasLimits))
                        {
                            State.StateSequence.NextMS(10);
                        }
                        else
                        {
                            Log.Add(me + ": Update Servo Parameters", LogType.Info);

                            Servo.SetAllInputMode(ServoMode.Disabled);
                            Servo.SetAllParamSafe(false);

                            var servoCalibrate = Servo.Get("LEFT");
                            if (servoCalibrate != null)
                            {
                                servoCalibrate.SetParamRatio(1.50, false);
                                servoCalibrate.Input.Decel = DECEL_INCREASE;
                            }

                            servoCalibrate = Servo.Get("RIGHT");
                            if (servoCalibrate != null)
                            {
                                servoCalibrate.SetParamRatio(1.50, false);
                                servoCalibrate.Input.Decel = DECEL_INCREASE;
                            }

                            servoCalibrate = Servo.Get("REAR");
                            if (servoCalibrate != null)
                            {
                                servoCalibrate.Input.Decel = DECEL_INCREASE;
                            }

                            Command.UpdateParameters();

                            State.StateSequence.NextMS(10);
                        }
                        break;

                    case 3:
                        if (!Configuration.HasLimits)
                        {
                            if (Command.GetShip())
                            {
                                // Ship flag set: zero is defined, the move to the shipping
                                // position starts, and the early break skips the up motion. Step 4
                                // then waits for the servos to stop.
                                Log.Add(me + ": Settle Flag Set, Begin Motion To Release Blocks...", LogType.Info);

                                Servo.SetAllLinearAbsoluteInchesShip(false);

                                Command.DefineZero();
                                Command.BeginMotion(-1);
                                Command.UpdateMotion(-1);

                                State.StateSequence.NextMS(2500);
                                break;
                            }
                            else
                            {
                                // Without the ship flag, any message still shown is dismissed
                                // before calibration goes on.
                                Server.DismissMessage();
                            }
                        }

                        if (State.Parameters.CalibrateForcePark || (State.Parameters.CalibrateColdStart && !Configuration.HasLimits))
                        {
                            State.StateSequence.NextMS(10);
                        }
                        else
                        {
                            Log.Add(me + ": Begin Calibrate Up Motion", LogType.Info);

                            Servo.SetAllLinearAbsoluteInchesCalibrate(false);

                            // Zero is defined just before the up move, so the calibration targets
                            // count from the current position.
                            Command.DefineZero();
                            Command.BeginMotion(-1);
                            Command.UpdateMotion(-1, true);

                            State.StateSequence.NextMS(10);
                        }
                        break;

                    case 4:
                        // Ship handling. Without limits, this step polls until motion stops, then
                        // asks for the blocks to be removed, clears and burns the ship flag and
                        // ends the run in Standby. With limits, the flag is cleared and burned and
                        // calibration carries on in the same run.
                        if (Command.GetShip())
                        {
                            if (!Configuration.HasLimits)
                            {
                                if (Servo.IsAnyMoving())
                                {
                                    State.StateSequence.Retry(-1);
                                    State.StateSequence.NextMS(10);
                                    break;
                                }
                                else
                                {
                                    Log.Add(me + ": Remove Shipping Blocks Then Restart Enable Procedure", LogType.Log);
                                    Server.ShowMessage("Remove Shipping Blocks Then Restart Enable Procedure");

                                    Command.SetShip(false);
                                    Command.BurnVariables();
                                    State.SetState(StateType.Standby, false);
                                    State.StateSequence.Complete();
                                    break;
                                }
                            }
                            else
                            {
                                Command.SetShip(false);
                                Command.BurnVariables();
                            }
                        }

                        if (State.Parameters.CalibrateForcePark || (State.Parameters.CalibrateColdStart && !Configuration.HasLimits))
                        {
                            State.StateSequence.NextMS(10);
                        }
                        else
                        {
                            if (State.Parameters.CalibrateColdStart)
                            {
                                Log.Add(me + ": Waiting for Limits to Open...", LogType.Info);
                            }
                            else
                            {
                                Log.Add(me + ": Waiting for Limit or HardStop...", LogType.Info);
                            }

                            // (false, true) starts the up wait on every linear servo, and the code
                            // after the switch clears each servo's wait as its condition appears.
                            // Cold start allows 2500 ms and a normal run allows 25000 ms.
                            Servo.SetAllLinearWaitingLimit(false, true);
                            calibrateWaiting = true;
                            if (State.Parameters.CalibrateColdStart)
                            {
                                State.StateSequence.NextMS(2500);
                            }
                            else
                            {
                                State.StateSequence.NextMS(25000);
                            }
                        }
                        break;

                    case 5:
                        if (State.Parameters.CalibrateForcePark || (State.Parameters.CalibrateColdStart && !Configuration.HasLimits))
                        {
                            State.StateSequence.NextMS(10);
                        }
                        else
                        {
                            // If calibrateWaiting is still true when step 5 starts, the delay ran
                            // out before every servo finished, which is treated as a limit fault.
                            // When all servos finish early, the code after the switch clears the
                            // flag and moves on after 1000 ms instead.
                            if (calibrateWaiting)
                            {
                                throw new Exception("Operation Timed Out, Limit Fault");
                            }

                            Servo.SetAllLinearWaitingLimit(false, false);
                            calibrateWaiting = false;

                            Log.Add(me + ": Abort Motion", LogType.Info);

                            Command.AbortMotion();

                            State.StateSequence.NextMS(10);
                        }
                        break;

                    case 6:
                        Log.Add(me + ": Update Servo Parameters", LogType.Info);

                        Servo.SetAllInputMode(ServoMode.Disabled);
                        Servo.SetAllParamSafe(false);

                        // The down phase swaps roles: LEFT and RIGHT keep only the larger
                        // deceleration, and REAR gets the 1.50 ratio.
                        var servo = Servo.Get("LEFT");
                        if (servo != null)
                        {
                            servo.Input.Decel = DECEL_INCREASE;
                        }

                        servo = Servo.Get("RIGHT");
                        if (servo != null)
                        {
                            servo.Input.Decel = DECEL_INCREASE;
                        }

                        servo = Servo.Get("REAR");
                        if (servo != null)
                        {
                            servo.SetParamRatio(1.50, false);
                            servo.Input.Decel = DECEL_INCREASE;
                        }

                        Command.UpdateParameters();

                        State.StateSequence.NextMS(10);
                        break;

                    case 7:
                        Log.Add(me + ": Begin Calibrate Down Motion", LogType.Info);

                        Servo.SetAllLinearAbsoluteInchesCalibrate(true);

                        Command.DefineZero();
                        Command.BeginMotion(-1);
                        Command.UpdateMotion(-1, true, true);

                        State.StateSequence.NextMS(10);
                        break;

                    case 8:
                        Log.Add(me + ": Waiting for Limit or HardStop...", LogType.Info);

                        // (true, true) starts the down wait, with 25000 ms allowed in every mode,
                        // cold start included.
                        Servo.SetAllLinearWaitingLimit(true, true);
                        calibrateWaiting = true;
                        State.StateSequence.NextMS(25000);
                        break;

                    case 9:
                        // The same timeout test as step 5, now for the down wait.
                        if (calibrateWaiting)
                        {
                            throw new Exception("Operation Timed Out, Limit Fault");
                        }

                        Servo.SetAllLinearWaitingLimit(true, false);
                        calibrateWaiting = false;

                        Log.Add(me + ": Abort Motion", LogType.Info);

                        Command.AbortMotion();

                        Log.Add(me + ": Define New Zero Position", LogType.Info);

                        // Zero is redefined at the position where the down phase ended.
                        Command.DefineZero();

                        if (State.Parameters.CalibrateColdStart || State.Parameters.CalibrateForcePark)
                        {
                            Log.Add(me + ": Calibration Complete", LogType.Info);
                        }
                        else
                        {
                            // The measured travel comes from the results stored as each down wait
                            // ended, and it is kept only if IsCalibrationValid accepts it. An
                            // invalid value is logged as an error, but the run still goes on to
                            // step 10.
                            var calibratedInch = Servo.GetAllLinearCalibrationResult();
                            if (Configuration.IsCalibrationValid(calibratedInch))
                            {
                                Log.Add(me + ": Calibration Complete, Successful Result (" + calibratedInch.ToString() + " Inches)", LogType.Info);
                                UpdateCalibration(calibratedInch);
                            }
                            else
                            {
                                Log.Add(me + ": Calibration Complete, Invalid Result (" + calibratedInch.ToString() + " Inches)", LogType.Error);
                            }
                        }

                        State.StateSequence.NextMS(1000);
                        break;

                    case 10:
                        State.Parameters.CalibrateColdStart = false;
                        State.Parameters.CalibrateForcePark = false;

                        // Align and Manual are resumed, with a third true argument; any other
                        // previous state leads to Standby.
                        if ((State.LastState == StateType.Align) || (State.LastState == StateType.Manual))
                        {
                            State.SetState(State.LastState, false, true);
                        }
                        else
                        {
                            State.SetState(StateType.Standby, false);
                        }

                        // The controller's cold-start flag is cleared after both request flags are
                        // reset.
                        Command.SetColdStart(false);
                        State.StateSequence.Complete();
                        break;
                }

                // Runs on each call, whatever the step, and acts only while some servo is waiting.
                if (Servo.IsAnyWaiting())
                {
                    foreach (ServoItem servoCalibrateComplete in Servo.Items)
                    {
                        // A servo in the down wait that reaches its limit or hard stop stores its
                        // calibration result, is bumped with false and stops waiting.
                        if (servoCalibrateComplete.IsWaitingReverse() && servoCalibrateComplete.IsLimitedOrHardStop(true))
                        {
                            servoCalibrateComplete.SetLinearCalibrationResult();

                            Log.Add(me + ": Bump " + servoCalibrateComplete.Name, LogType.Debug);
                            Command.Bump(servoCalibrateComplete.Index, false);
                            servoCalibrateComplete.SetLinearWaitingLimit(true, false);
                        }

                        if (servoCalibrateComplete.IsWaitingForward())
                        {
                            // Cold start waits for the limit to open. Once IsLimited(true) is
                            // false, the servo stops waiting, and it is bumped only if IsLimited()
                            // is also false. A servo still limited that also shows a hard stop
                            // aborts the run with "Unexpected High Torque".
                            if (State.Parameters.CalibrateColdStart)
                            {
                                if (!servoCalibrateComplete.IsLimited(true))
                                {
                                    Log.Add(me + ": Bump " + servoCalibrateComplete.Name, LogType.Debug);
                                    if (!servoCalibrateComplete.IsLimited())
                                    {
                                        Command.Bump(servoCalibrateComplete.Index, false);
                                    }
                                    servoCalibrateComplete.SetLinearWaitingLimit(false, false);
                                }
                                else
                                {
                                    if (servoCalibrateComplete.IsHardStop())
                                    {
                                        Log.Add(me + ": Error " + servoCalibrateComplete.Name, LogType.Debug);
                                        throw new Exception("Unexpected High Torque");
                                    }
                                }
                            }
                            else
                            {
                                // In a normal up wait, the servo stops waiting at its limit or
                                // hard stop and is bumped with true.
                                if (servoCalibrateComplete.IsLimitedOrHardStop())
                                {
                                    Log.Add(me + ": Bump " + servoCalibrateComplete.Name, LogType.Debug);
                                    Command.Bump(servoCalibrateComplete.Index, true);
                                    servoCalibrateComplete.SetLinearWaitingLimit(false, false);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // If no servo is waiting while calibrateWaiting is set, every wait has ended.
                    // Once nothing moves, the step advances after 1000 ms and the flag is cleared,
                    // so step 5 or 9 then runs without throwing.
                    if (calibrateWaiting)
                    {
                        if (!Servo.IsAnyMoving())
                        {
                            Log.Add(me + ": No Servo Is Waiting, Continuing...", LogType.Debug);
                            State.StateSequence.NextMS(1000);
                            calibrateWaiting = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Add(me + ": " + ex.Message, LogType.Error);

                State.StateSequence.Complete();
                // Waits are reset so that no servo stays in waiting mode after a failure.
                Servo.SetAllLinearWaitingLimitReset();
                calibrateWaiting = false;
                State.ResetAutoStates();
                State.SetState(StateType.Standby);
            }
        }

        /// <summary>
        /// Casts ProductName to a string and tests its prefix: "Windows 10 Pro" gives true, while
        /// "Windows Server 2019 Standard" gives false.
        /// </summary>
        private Boolean IsWindows10()
        {
            // Where the key is missing (not Windows), the answer is no and the connect goes on.
            return ((string)Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion")?.GetValue("ProductName"))?.StartsWith("Windows 10") == true;
        }
    }
}
