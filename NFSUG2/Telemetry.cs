/*
 * Reads car telemetry from a running game's memory into a TelemetryInfo that a host polls through
 * Poll. Two byte patterns are searched to lock a main pointer and a second pointer. Every five
 * seconds those pointers are followed to refresh the car object address and a second info block.
 * Each PollData reads a float session clock from the info block, and when it has advanced, reads
 * RTCarInfo for orientation, velocity, spin and acceleration and the info block for RPM and gear.
 * Poll throttles PollData to once per 10 ms and copies newInfo into Info on every call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Diagnostics.Contracts;
using PlatformCommon;
using PlatformCommon.ProcessMemory;
using static PlatformCommon.ProcessMemory.ProcessMath;
using PlatformCommon.Interface;

namespace NFSUG2
{
  public class Telemetry
  {
    /// <summary>
    /// Raw memory layout read in one block starting 0x1C past the car object; field order sets each
    /// offset, so adding, removing or resizing a field moves every field after it.
    /// </summary>
    public struct RTCarInfo
    {
      public Vector4f Pos;

      public Matrix4x4f Matrix;

      public Vector4f Velocity;

      public Vector4f Spin;

      public Vector4f Unk1;

      public Vector4f Velocity2;

      public Vector4f Accel;

      public Vector4f Spin2;
    }

    private IModule _module;

    private bool isInitialized;

    /// <summary>
    /// Becomes true only when both patterns have been found in the same poll.
    /// </summary>
    private bool pointerLocked;

    private long pointerMain;

    private long pointerRPM;

    /// <summary>
    /// result is the car object, resultInfo2 holds the clock, RPM and gear, and resultInfo1 feeds
    /// only the debug text.
    /// </summary>
    private long result;

    private long resultInfo1;

    private long resultInfo2;

    private TelemetryInfo info;

    private TelemetryInfo newInfo;

    public Options Options;

    private Stopwatch watch;

    public bool IsInitialized { get { return isInitialized; } }

    public TelemetryInfo Info { get { return info; } }

    public TelemetryInfo NewInfo { get { return newInfo; } }

    public Telemetry(IModule module, string key)
    {
      this._module = module;
      this.info = new TelemetryInfo(key);
      this.newInfo = new TelemetryInfo(key);

      watch = new Stopwatch();
      watch.Start();
    }

    /// <summary>
    /// IsInitialized becomes true unless Find throws; it does not tell whether the process was
    /// found.
    /// </summary>
    public void StartUp()
    {
      try
      {
        pointerLocked = false;

        ProcessMemory.Find(_module.ProcessName);

        this.isInitialized = true;
      }
      catch (Exception ex)
      {
        this.isInitialized = false;
      }
    }

    /// <summary>
    /// Only the flag is cleared; the pointers and addresses are kept.
    /// </summary>
    public void ShutDown()
    {
      try
      {
        // Shut down function
        this.isInitialized = false;
      }
      catch(Exception ex)
      {

      }
    }

    private Stopwatch findWatch = Stopwatch.StartNew();

    private RTCarInfo carInfo;

    private Stopwatch intervalWatch = Stopwatch.StartNew();

    private Stopwatch packetWatch = Stopwatch.StartNew();

    /// <summary>
    /// Starts at 0, so the first clock read that is not zero counts as a change.
    /// </summary>
    private double sessionTimeLast;

    private Stopwatch resultWatch = Stopwatch.StartNew();

    private Stopwatch sessionWatch = Stopwatch.StartNew();

    private double watchTimeLast;

    private Stopwatch afterWatch = Stopwatch.StartNew();

    private List<TelemetryInfo> lastInfos = new List<TelemetryInfo>();

    private string ptrSearch = string.Empty;

    public void PollData()
    {
      string log = string.Empty;

      if (ProcessMemory.IsRunning)
      {
        log += $"Process: Found" + Environment.NewLine;
        try
        {
          var timeDelta = watch.Elapsed.TotalSeconds - watchTimeLast;
          watchTimeLast = watch.Elapsed.TotalSeconds;

          log += $"Pointer Locked: {pointerLocked.ToString()}" + Environment.NewLine;

          // Both patterns are searched on every unlocked poll; if the main one matches but the
          // second does not, pointerMain is stored but the lock stays off, so both are searched
          // again next time.
          if (!pointerLocked)
          {
            // RPM/Main Pointer
            string patFind = "89 5F 14 0F BE 80 D8 00 00 00 8B 4E 48 89 41 74 8B 0D";
            // InfoPointer
            string rpmFind = "75 25 8D 85 C4 00 00 00 50 68";

            var ptrMain = ProcessMemory.FindKey(patFind, -1L, -1, -1);
            var ptrRPM = ProcessMemory.FindKey(rpmFind, -1L, -1, -1);

            if (ptrMain > 0)
            {
              // The 32-bit value read just past the matched bytes, offset by HexLen of the
              // pattern, is taken as the pointer address.
              long addrHex = ptrMain + ProcessMemory.HexLen(patFind);

              this.pointerMain = ProcessMemory.GetInt(addrHex);

              if (ptrRPM > 0)
              {
                long addrHex2 = ptrRPM + ProcessMemory.HexLen(rpmFind);
                this.pointerRPM = ProcessMemory.GetInt(addrHex2);

                pointerLocked = true;
              }
            }
          }
          else
          {
            // resultWatch starts at construction, so result stays zero and polls return early
            // until more than five seconds have passed; then the chain pointerMain, +52, and one
            // more read gives result, and pointerRPM read twice gives resultInfo2.
            if (resultWatch.Elapsed.TotalSeconds > 5.0)
            {
              var info1 = ProcessMemory.GetUInt(pointerMain);
              var resultPointer = ProcessMemory.GetUInt(info1 + 52);

              this.result = ProcessMemory.GetUInt(resultPointer);
              this.resultInfo1 = info1;

              var info2Pointer = ProcessMemory.GetUInt(pointerRPM);

              this.resultInfo2 = ProcessMemory.GetUInt(info2Pointer);

              ptrSearch = string.Empty;

              ptrSearch += $"Main Pointer: {this.result.ToString("X")}" + Environment.NewLine;
              ptrSearch += $"Info1 Pointer: {this.resultInfo1.ToString("X")}" + Environment.NewLine;
              ptrSearch += $"Info2 Pointer: {this.resultInfo2.ToString("X")}" + Environment.NewLine;

              resultWatch.Restart();
            }

            // if the pointer is 0, skip this update
            if (result == 0)
            {// ***** UPDATE DATA IN GUI *****
              if (Options != null)
              {
                this.Options.UpdateData(log);
              }

              this.newInfo.IsOnTrack = 0;

              return;
            }

            log += ptrSearch;

            // The clock is a float 0x630 into the info block and is compared exactly with the
            // previous value.
            var sessionAddr = resultInfo2 + 0x630;
            var sessionTime = ProcessMemory.GetFloat(sessionAddr, false);

            // check if session time is static
            bool isTimeValid = true;

            // IsOnTrack drops only after the clock has stayed the same for over one second, so one
            // repeated sample keeps it at 1.
            if (sessionTime == sessionTimeLast)
            {
              if (sessionWatch.Elapsed.TotalSeconds > 1.0)
              {
                isTimeValid = false;
              }
            }
            else
            {
              sessionWatch.Restart();
            }

            var isPlaySession = true;

            newInfo.IsOnTrack = Convert.ToByte(isTimeValid && isPlaySession);


            var timeDeltaS = (sessionTime - sessionTimeLast);
            sessionTimeLast = sessionTime;
            // Seconds to milliseconds, so 12.345 becomes 12345.
            newInfo.PacketTime = (long)(sessionTime * 1000.0);

            //Probably is paused
            if (timeDeltaS == 0.0)
            {
              // On a paused clock the car data below is not read, so newInfo keeps the previous
              // values for orientation, velocity and the rest.
              if (Options != null)
              {
                this.Options.UpdateData(log);
              }

              return;
            }

            // A fresh copy of the whole struct is taken on each poll that gets this far.
            var vehicleInfoAddr = result + 0x1C;
            this.carInfo = ProcessMemory.Get<RTCarInfo>(vehicleInfoAddr);

            // Yaw and roll come from the second matrix row and pitch from the first; only yaw is
            // negated.
            newInfo.Yaw = -Math.Atan2(carInfo.Matrix.m21, carInfo.Matrix.m22);
            newInfo.Roll = Math.Atan2(carInfo.Matrix.m23, Math.Sqrt(carInfo.Matrix.m21 * carInfo.Matrix.m21 + carInfo.Matrix.m22 * carInfo.Matrix.m22));
            newInfo.Pitch = Math.Atan2(carInfo.Matrix.m13, Math.Sqrt(carInfo.Matrix.m11 * carInfo.Matrix.m11 + carInfo.Matrix.m12 * carInfo.Matrix.m12));

            newInfo.VelocityX = carInfo.Velocity.X;
            newInfo.VelocityY = carInfo.Velocity.Y;
            newInfo.VelocityZ = carInfo.Velocity.Z;

            // Spin is taken from Spin2, not Spin, and copied without rotation or scaling.
            newInfo.SpinX = carInfo.Spin2.X;
            newInfo.SpinY = carInfo.Spin2.Y;
            newInfo.SpinZ = carInfo.Spin2.Z;

            // Each axis is one matrix row dotted with the world acceleration, giving it in the
            // car's axes; unlike the Porsche reader, no MS2ToGee conversion is applied.
            newInfo.Longitudinal = carInfo.Matrix.m11 * carInfo.Accel.X + carInfo.Matrix.m12 * carInfo.Accel.Y + carInfo.Matrix.m13 * carInfo.Accel.Z;
            newInfo.Lateral = carInfo.Matrix.m21 * carInfo.Accel.X + carInfo.Matrix.m22 * carInfo.Accel.Y + carInfo.Matrix.m23 * carInfo.Accel.Z;
            newInfo.Vertical = carInfo.Matrix.m31 * carInfo.Accel.X + carInfo.Matrix.m32 * carInfo.Accel.Y + carInfo.Matrix.m33 * carInfo.Accel.Z;

            newInfo.RPM = ProcessMemory.GetFloat(resultInfo2 + 0x654, false);
            newInfo.Gear = ProcessMemory.GetByte(resultInfo2 + 0x64C);
            // Speed is the length of the velocity vector, so (3, 4, 0) gives 5.
            newInfo.Speed = carInfo.Velocity.ToVector3D().Length;
          }
        }
        catch (Exception ex)
        {
          // Any failed read in this poll clears the driving flag; the locked pointers stay, so the
          // next poll reads again.
          newInfo.IsOnTrack = 0;
        }
      }
      else
      {
        log += $"Process: Not Found" + Environment.NewLine;
        // if game isnt running check if the process has started
        if (findWatch.Elapsed.TotalSeconds > 1.0)
        {
          ProcessMemory.Find(_module.ProcessName);
          findWatch.Restart();
        }

        // Clearing result as well as the lock means nothing is read from old addresses; after a
        // new lock, result stays zero until the next five-second refresh.
        pointerLocked = false;
        this.result = 0;

        newInfo.IsOnTrack = 0;
      }

      // ***** UPDATE DATA IN GUI *****
      if (Options != null)
      {
        this.Options.UpdateData(log);
      }
    }

    /// <summary>
    /// PollData runs at most once per 10 ms, but info is replaced with a new copy of newInfo on
    /// every call, even when nothing was read.
    /// </summary>
    public void Poll()
    {
      if (afterWatch.Elapsed.TotalMilliseconds >= 10.0)
      {
        PollData();
        afterWatch.Restart();
      }

      info = new TelemetryInfo(newInfo);
    }
  }
}
