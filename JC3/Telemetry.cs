/*
 * Reads a game process's memory into a TelemetryInfo snapshot. Poll runs PollData at most every 10
 * ms and rebuilds Info from NewInfo. PollData scans for a text pattern to derive a base address.
 * Every five seconds it follows a pointer chain of five reads to a block holding a tick time, an
 * orientation matrix and a physics record. Angles, position, velocity, spin and car-frame
 * acceleration come from those reads, and nothing past the tick time is updated while the time
 * stands still. A missing process triggers a once-a-second Find retry and a fresh pattern scan.
 */
using System;
using PlatformCommon;
using PlatformCommon.ProcessMemory;
using static PlatformCommon.ProcessMemory.ProcessMath;
using System.Windows.Media.Media3D;

namespace JC3
{
  //
  // Telemetry
  //
  public class Telemetry
  {
    //
    // Constructor
    //
    public Telemetry(PlatformCommon.Interface.IModule module, string key)
    {
      // Both snapshots share the key, and watch is started so the elapsed-time reads in PollData
      // have a running timer.
      _module = module;
      info = new TelemetryInfo(key);
      newInfo = new TelemetryInfo(key);
      watch = new System.Diagnostics.Stopwatch();
      watch.Start();
    }

    // Interface
    private PlatformCommon.Interface.IModule _module;

    //
    // Startup and Shutdown methods
    //
    public void StartUp()
    {
      try
      {
        // The lock is cleared so the pattern is scanned again; if Find throws, isInitialized ends
        // false.
        pointerLocked = false;
        ProcessMemory.Find(_module.ProcessName);
        isInitialized = true;
      }
      catch (Exception)
      {
        isInitialized = false;
      }
    }

    public void ShutDown()
    {
      try
      {
        // Only the flag changes; the locked pointer and process state are left as they are.
        isInitialized = false;
      }
      catch (Exception)
      { }
    }

    //
    // is it initialized?
    //
    private bool isInitialized = false;
    public bool IsInitialized
    {
      get { return isInitialized; }
    }

    //
    // we've found them and we're moving on...
    //
    private bool pointerLocked = false;

    //
    // poll timers
    //
    private System.Diagnostics.Stopwatch findWatch = System.Diagnostics.Stopwatch.StartNew();
    private System.Diagnostics.Stopwatch intervalWatch = System.Diagnostics.Stopwatch.StartNew();
    private System.Diagnostics.Stopwatch packetWatch = System.Diagnostics.Stopwatch.StartNew();
    /// <summary>
    /// Paces the five-second re-read of the pointer chain.
    /// </summary>
    private System.Diagnostics.Stopwatch resultWatch = System.Diagnostics.Stopwatch.StartNew();
    private System.Diagnostics.Stopwatch sessionWatch = System.Diagnostics.Stopwatch.StartNew();

    //
    // result
    //
    private long pointer;
    /// <summary>
    /// End of the pointer chain; zero stops PollData before any field is read.
    /// </summary>
    private long result;

    //
    // elapsed time
    //
    private System.Diagnostics.Stopwatch watch;

    //
    // telemetry info
    //
    private TelemetryInfo info;
    private TelemetryInfo newInfo;
    public TelemetryInfo Info { get { return info; } }
    public TelemetryInfo NewInfo { get { return newInfo; } }

    //
    // last positions
    //
    private System.Collections.Generic.List<TelemetryInfo> lastInfos = new System.Collections.Generic.List<TelemetryInfo>();

    //
    // Process all the data here and poll
    //
    public void PollData()
    {
      int iRead = 0;
      IntPtr hResult;
      Byte[] aResult;

      string strDebug = string.Empty;
      if (ProcessMemory.IsRunning)
      {
        strDebug += ("Process: Found") + Environment.NewLine;

        try
        {
          Double dTimeInterval = watch.Elapsed.TotalSeconds - watchTimeLast;
          watchTimeLast = watch.Elapsed.TotalSeconds;

          strDebug += ("Game Version: " + mGameVersion.ToString()) + Environment.NewLine;
          strDebug += ("Pointer Locked: " + pointerLocked.ToString()) + Environment.NewLine;

          if (!pointerLocked)
          {
            var needle = "48 8B 05 ? ? ? ? 31 FF 48 85 C0";
            var address = ProcessMemory.FindKey(needle, -1, -1, -1);
            if (address > 0)
            {
              // The four bytes ending seven bytes past the match hold a relative offset counted
              // from that point. A match at 0x2000 gives ptr 0x2007 and the offset is read at
              // 0x2003; an offset of 0x100 then makes pointer 0x2107.
              long ptr = (address + 7);
              pointer = ptr + ProcessMemory.GetInt(ptr - 0x4);
              pointerLocked = true;
            }
          }
          else
          {
            // the result address can move, so the pointer chain
            // is resolved again from time to time.
            if (resultWatch.Elapsed.TotalSeconds > 5)
            {
              // Each step reads a long at the previous address plus 0x38, 0x128, 0x1378 and then
              // 0x4DE0.
              long lPointer = ProcessMemory.GetLong(pointer);
              long lPointer1 = ProcessMemory.GetLong(lPointer + 0x38);
              long lPointer2 = ProcessMemory.GetLong(lPointer1 + 0x128);
              long lPointer3 = ProcessMemory.GetLong(lPointer2 + 0x1378);
              long lPointer4 = ProcessMemory.GetLong(lPointer3 + 0x4DE0);
              result = lPointer4;

              // Only the base address is shown in the debug text.
              ptrSearch = string.Empty;
              ptrSearch += ("Main Pointer: " + pointer.ToString("X")) + Environment.NewLine;

              resultWatch.Restart();
            }

            //
            // problem with the results
            //
            if (result == 0)
            {
              // The status is sent here because this return skips the update at the end of
              // PollData. The other newInfo fields keep their last values.
              if (Options != null) Options.UpdateData(strDebug);

              newInfo.IsOnTrack = 0;

              return;
            }
            else
            {
              strDebug += ptrSearch;
            }

            // The tick time sits 8608 bytes into the result block.
            long sessionPtr = result + 8608; // tick time
            double sessionTime = ProcessMemory.GetFloat(sessionPtr, false);

            Boolean isOnTrack = true;
            // The car counts as off track once the tick time has been unchanged for over a second;
            // any change restarts sessionWatch.
            if (sessionTime == sessionTimeLast)
            {
              if (sessionWatch.Elapsed.TotalSeconds > 1)
                isOnTrack = false;
            }
            else
            {
              sessionWatch.Restart();
            }

            Boolean superFlag = true;
            newInfo.IsOnTrack = Convert.ToByte(isOnTrack & superFlag);

            // Computed before sessionTimeLast is overwritten. A zero difference returns below, so
            // pose and physics keep their last values while IsOnTrack and PacketTime are already
            // updated.
            double dInterval = sessionTime - sessionTimeLast;
            sessionTimeLast = sessionTime;

            // Seconds become truncated milliseconds: 30.25 gives 30250.
            newInfo.PacketTime = (long)(sessionTime * 1000);

            if (dInterval == 0) return;

            //
            // car info
            //
            long carInfoPtr = result + 808; // Car Matrix    
            // The matrix sits 808 bytes into the result block; RTCarInfo's layout decides how many
            // bytes are read.
            mCarInfo = ProcessMemory.Get<RTCarInfo>(carInfoPtr);


            // Yaw is atan2(m11, m13), so m11 = 1 and m13 = 0 give π/2, about 1.571. Roll and pitch
            // are the negated angles of m12 and m32 against the length of the other two entries of
            // rows one and three.
            newInfo.Yaw = Math.Atan2(mCarInfo.Matrix.m11, mCarInfo.Matrix.m13);
            newInfo.Roll = -Math.Atan2(mCarInfo.Matrix.m12, Math.Sqrt(mCarInfo.Matrix.m11 * mCarInfo.Matrix.m11 + mCarInfo.Matrix.m13 * mCarInfo.Matrix.m13));
            newInfo.Pitch = -Math.Atan2(mCarInfo.Matrix.m32, Math.Sqrt(mCarInfo.Matrix.m31 * mCarInfo.Matrix.m31 + mCarInfo.Matrix.m33 * mCarInfo.Matrix.m33));

            // Position is taken from the fourth row with Y and Z swapped.
            newInfo.PositionX = mCarInfo.Matrix.m41;
            newInfo.PositionY = mCarInfo.Matrix.m43;
            newInfo.PositionZ = mCarInfo.Matrix.m42;

            long physInfoPtr = result + 1260; // Physics
            Vector3f vAccel = new Vector3f();

            // The physics record sits 1260 bytes into the result block; RTPhysInfo's field order
            // decides where Accel is read from.
            mPhysInfo = ProcessMemory.Get<RTPhysInfo>(physInfoPtr);

            // Velocity and spin swap Y and Z like position and are used without scaling.
            newInfo.VelocityX = mPhysInfo.Velocity.X;
            newInfo.VelocityY = mPhysInfo.Velocity.Z;
            newInfo.VelocityZ = mPhysInfo.Velocity.Y;

            newInfo.SpinX = mPhysInfo.Spin.X;
            newInfo.SpinY = mPhysInfo.Spin.Z;
            newInfo.SpinZ = mPhysInfo.Spin.Y;



            // Each component is the dot product of one row of the matrix's upper 3x3 part with
            // Accel. With an identity matrix, Accel passes through unchanged.
            Vector3D carAccel = new Vector3D(
                mCarInfo.Matrix.m11 * mPhysInfo.Accel.X + mCarInfo.Matrix.m12 * mPhysInfo.Accel.Y + mCarInfo.Matrix.m13 * mPhysInfo.Accel.Z,
                mCarInfo.Matrix.m21 * mPhysInfo.Accel.X + mCarInfo.Matrix.m22 * mPhysInfo.Accel.Y + mCarInfo.Matrix.m23 * mPhysInfo.Accel.Z,
                mCarInfo.Matrix.m31 * mPhysInfo.Accel.X + mCarInfo.Matrix.m32 * mPhysInfo.Accel.Y + mCarInfo.Matrix.m33 * mPhysInfo.Accel.Z
                );

            // Converted to g, with lateral from negated X, longitudinal from negated Z and
            // vertical from Y.
            newInfo.Lateral = -TelemetryUtilities.MS2ToGee(carAccel.X);
            newInfo.Longitudinal = -TelemetryUtilities.MS2ToGee(carAccel.Z);
            newInfo.Vertical = TelemetryUtilities.MS2ToGee(carAccel.Y);
          }
        }
        catch (Exception)
        {
          // On failure only IsOnTrack is cleared; the other fields keep their last values and the
          // lock is kept.
          newInfo.IsOnTrack = 0;
        }
      }
      else
      {
        strDebug += ("Process: Not Found") + Environment.NewLine;

        // Find is retried at most once a second while the process is missing.
        if (findWatch.Elapsed.TotalSeconds > 1)
        {
          ProcessMemory.Find(_module.ProcessName);
          findWatch.Restart();
        }

        // Dropping the lock makes the pattern scan run again once the process is found.
        pointerLocked = false;
        newInfo.Reset();
        newInfo.IsOnTrack = 0;
      }

      if (Options != null) Options.UpdateData(strDebug);
    }

    //
    // Poll the data with a timer
    //
    public void Poll()
    {
      // PollData runs at most about 100 times a second, measured from the end of the previous run.
      if (afterWatch.Elapsed.TotalMilliseconds >= 10)
      {
        PollData();
        afterWatch.Restart();
      }

      // Info is rebuilt on every call, even when PollData was skipped.
      info = new TelemetryInfo(newInfo);
    }

    private Telemetry.GameVersion mGameVersion;
    private Telemetry.RTCarInfo mCarInfo = new RTCarInfo();
    private Telemetry.RTPhysInfo mPhysInfo = new RTPhysInfo();
    private Vector3D lastSpd;
    private string ptrSearch = string.Empty;

    private System.Diagnostics.Stopwatch afterWatch = System.Diagnostics.Stopwatch.StartNew();

    public enum GameVersion
    {
      None,
      Forza6,
      Forza7
    }

    public struct RTCarInfo
    {
      public Matrix4x4f Matrix;
    }

    /// <summary>
    /// Fields follow memory order, so adding, removing or reordering any of them moves where Accel
    /// and the other later fields are read from.
    /// </summary>
    public struct RTPhysInfo
    {
      public Vector3f Velocity;
      public Vector3f Velocity2;

      public Vector3f Spin;
      public Vector3f Spin2;

      public Vector3f Speed;
      public Vector3f Pos;

      public float unk;
      public Vector3f Accel3;
      public Vector3f Accel2;
      public Vector3f Accel;
    }

    public Options Options = null;

    /// <summary>
    /// Starts at zero, so the first nonzero tick time counts as a change.
    /// </summary>
    private double sessionTimeLast = 0.0f;

    private double watchTimeLast = 0.0f;
  }
}
