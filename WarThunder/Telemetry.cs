/*
 * Reads vehicle motion straight out of a running game's memory and turns it into a
 * PlatformCommon.TelemetryInfo. Poll drives everything: at most once per 10 ms it calls PollData,
 * which first scans for a byte signature to locate a base pointer. On later calls PollData follows
 * that pointer two levels down to a block it reads as RTVehInfo, plus a few loose floats and
 * doubles. PollData only writes newInfo, and Poll rebuilds the public Info from it on every call.
 * Losing the process or calling ShutDown clears the lock, so the signature is searched again; a
 * null pointer stage only marks the vehicle off track.
 */
using PlatformCommon;
using PlatformCommon.ProcessMemory;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Media.Media3D;
using static System.Convert;

namespace WarThunder
{
  public class Telemetry
  {
    private bool isInitialized;

    /// <summary>
    /// info is what callers read; newInfo is the working record that PollData fills field by field.
    /// A poll cut short by an early return or a caught exception therefore leaves older values in
    /// the fields it did not reach.
    /// </summary>
    private PlatformCommon.TelemetryInfo info;
    private PlatformCommon.TelemetryInfo newInfo;

    /// <summary>
    /// findWatch limits process lookups to one per second, and afterWatch limits PollData to one
    /// run per 10 ms.
    /// </summary>
    private Stopwatch findWatch = Stopwatch.StartNew();
    private Stopwatch intervalWatch = Stopwatch.StartNew();
    private Stopwatch packetWatch = Stopwatch.StartNew();
    private Stopwatch afterWatch = Stopwatch.StartNew();

    /// <summary>
    /// Address found by the signature scan. While pointerLocked is true, each poll reads a 64-bit
    /// value here as the first pointer stage.
    /// </summary>
    private long mainPointer = 0;

    public bool IsInitialized
    {
      get
      {
        return isInitialized;
      }
    }
    public PlatformCommon.TelemetryInfo Info
    {
      get
      {
        return info;
      }
    }

    public PlatformCommon.TelemetryInfo NewInfo
    {
      get
      {
        return newInfo;
      }
    }

    private PlatformCommon.Filter.MaxNative healthDeltaMax = new PlatformCommon.Filter.MaxNative(20.0);
    private PlatformCommon.SmoothSignalGenerator healthSignalGenerator = new PlatformCommon.SmoothSignalGenerator();
    /// <summary>
    /// Created stopped, so no hit pulse is produced until the hit timestamp first changes. PollData
    /// stops it again whenever the pointer is relocated or the vehicle pointer reads zero.
    /// </summary>
    private Stopwatch healthSignalWatch = new Stopwatch();

    private PlatformCommon.SmoothSignalGenerator gunSignalGenerator = new PlatformCommon.SmoothSignalGenerator();
    private Stopwatch gunSignalWatch = new Stopwatch();

    public Options Options;
    float sessionTimeLast = 0;
    private Stopwatch sessionWatch = Stopwatch.StartNew();

    bool pointerLocked = false;
    private RTVehInfo mVehInfo = new RTVehInfo();
    private float shotTimeLast = 0.0f;
    private float shotMachineTimeLast = 0.0f;

    /// <summary>
    /// Set whenever the vehicle may have changed. The next first-branch poll then adopts the
    /// current shot timestamps as its baseline, so a change made while nothing was being read fires
    /// no pulse.
    /// </summary>
    private bool resetShotTime = false;

    /// <summary>
    /// Raw image of the vehicle block at stage_1, taken with one Get call. With Sequential layout
    /// and Pack = 1 each field sits right after the one before it, so the trailing offsets hold
    /// only while every field keeps its order and size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct RTVehInfo
    {
      public double unk1;
      public double unk2;
      public ProcessMath.Vector3d Pos; // 0000:0010
      public ProcessMath.Quaternionf Quaternion; //0000:0028
      public ProcessMath.Vector3f Orientation; //0000:0038
      public ProcessMath.Vector3f VelocityLocal1; //0000:0044
      public ProcessMath.Vector3f VelocityLocal2; //0000:0050
      public float unk3; //0000:005C
      public float unk4; //0000:0060
      public float unk5; //0000:0064
      public float unk6; //0000:0068
      public float unk7; //0000:006C
      public ProcessMath.Vector3d Velocity; //0000:0070
      public ProcessMath.Vector3d unkVec; //0000:0088
      public ProcessMath.Vector3d Accel; //0000:00A0
      public ProcessMath.Vector3d Spin; //0000:00B8
      public ProcessMath.Vector3d Accel2; //0000:00D0
      public double unk10;// 0000:00E8
      public ProcessMath.Vector3d Velocity2; //0000:00F0


    }
    /// <summary>
    /// Velocity from the previous first-branch poll; it is differenced with the new one to get
    /// acceleration.
    /// </summary>
    Vector3D spdLast = new Vector3D(0, 0, 0);

    public Telemetry(PlatformCommon.Interface.IModule module, string key)
    {
      _module = module;
      isInitialized = false;

      info = new PlatformCommon.TelemetryInfo(key);
      newInfo = new PlatformCommon.TelemetryInfo(key);
    }

    public void StartUp()
    {
      try
      {
        isInitialized = true;

        isInitialized = true;
      }
      catch (System.Exception ex)
      {
        isInitialized = false;
      }
    }

    public void PollData()
    {
      if (PlatformCommon.ProcessMemory.ProcessMemory.IsRunning)
      {
        try
        {
          if(!this.pointerLocked)
          {
          byte[] signature = { 0x4C, 0x8B, 0x80, 0x20, 0x78, 0x00, 0x00, 0x4D, 0x85, 0xC0, 0x0F, 0x84, 0x87, 0x00, 0x00, 0x00 };
          long offset = PlatformCommon.ProcessMemory.ProcessMemory.FindKey(signature, 0x400000, 1048576, -1);
          if (offset > 0)
            {
            // block lies 23 bytes past the match (16 signature bytes plus 7), and the 32-bit value
            // in the 4 bytes just before it is added to block. A match at 0x500000 holding 0x1000
            // there gives mainPointer 0x501017.
            long block = offset + signature.Length + 7;
            mainPointer = block + PlatformCommon.ProcessMemory.ProcessMemory.GetInt(block - 4);
            this.pointerLocked = true;
            healthSignalWatch.Stop();
            resetShotTime = true;
          }

          }
          else
          {
            // Two pointer hops: first the 64-bit value at mainPointer, then the one 0x720 bytes
            // into it. A zero at either hop marks the record off track and resets the shot
            // baseline before returning.
            long stage_0 = PlatformCommon.ProcessMemory.ProcessMemory.GetLong(mainPointer);
            if(stage_0 == 0)
            {
              newInfo.IsOnTrack = 0;
              healthSignalWatch.Stop();
              resetShotTime = true;
              return;
            }
            long stage_1 = PlatformCommon.ProcessMemory.ProcessMemory.GetLong(stage_0 + 0x720L);
            if(stage_1 == 0)
            {
              newInfo.IsOnTrack = 0;
              healthSignalWatch.Stop();
              resetShotTime = true;
              return;
            }
            
            float timeNow = 0.0f;
            mVehInfo = ProcessMemory.Get<RTVehInfo>(stage_1);

            // A float above 1 at 0x2AB0 selects the first branch, which also takes its clock from
            // that float. Otherwise the clock comes from 0x2F0 and acceleration from the struct's
            // Accel field.
            bool onTrack = ProcessMemory.GetFloat(stage_1 + 0x2AB0, false) > 1;

            Transform3DGroup transformAccelGroup = new Transform3DGroup();
            Quaternion rotation = new Quaternion(mVehInfo.Quaternion.X, mVehInfo.Quaternion.Y, mVehInfo.Quaternion.Z, mVehInfo.Quaternion.W);
            // Inverted, so rotating a world-frame vector by it expresses that vector in the
            // vehicle's own axes.
            rotation.Invert();
            if (onTrack)
            {
              timeNow = ProcessMemory.GetFloat(stage_1 + 0x2AB0, false);
              float deltaTime = timeNow - sessionTimeLast;

              QuaternionRotation3D rot = new QuaternionRotation3D(rotation);

              // velocity delta calculation
              Vector3D spd = new Vector3D(ProcessMemory.GetDouble(stage_1 + 0x2AC8), ProcessMemory.GetDouble(stage_1 + 0x2AC8 + 8), ProcessMemory.GetDouble(stage_1 + 0x2AC8 + 8 + 8));
              // An unchanged non-zero velocity means no new sample yet, so the whole poll is
              // skipped rather than reporting zero acceleration. sessionTimeLast is left
              // unchanged, so the next deltaTime spans both intervals.
              if (spd == spdLast && spd != new Vector3D(0, 0, 0)) return;
              // Finite difference: a change of (0, 0, 0.5) m/s over a deltaTime of 0.05 s gives
              // (0, 0, 10) m/s². A deltaTime of zero or less gives zero.
              Vector3D accelD = deltaTime > 0 ? (spd - spdLast) / deltaTime : new Vector3D(0, 0, 0);
              spdLast = spd;

              transformAccelGroup.Children.Clear();
              // WPF composes a group's children in order: the translation by the acceleration
              // comes first, then the rotation. The composite matrix's Offset row is therefore the
              // acceleration rotated into the vehicle frame.
              transformAccelGroup.Children.Add(new TranslateTransform3D(accelD));
              transformAccelGroup.Children.Add(new RotateTransform3D(rot));

              // Game Z feeds Lateral, X feeds Longitudinal and Y feeds Vertical; the velocity
              // components are remapped the same way.
              newInfo.Lateral = TelemetryUtilities.MS2ToGee(transformAccelGroup.Value.OffsetZ);
              newInfo.Longitudinal = TelemetryUtilities.MS2ToGee(transformAccelGroup.Value.OffsetX);
              newInfo.Vertical = TelemetryUtilities.MS2ToGee(transformAccelGroup.Value.OffsetY);
              newInfo.VelocityX = mVehInfo.Velocity.Z;
              newInfo.VelocityY = mVehInfo.Velocity.X;
              newInfo.VelocityZ = mVehInfo.Velocity.Y;

              float shotTime = ProcessMemory.GetFloat(stage_1 + 0x158, false);
              float shotMachineTime = ProcessMemory.GetFloat(stage_1 + 0x174, false);
              double healthForce = 0.0;
              double gunForce = 0.0;

              if (resetShotTime) {
                shotTimeLast = shotTime;
                shotMachineTimeLast = shotMachineTime;
                resetShotTime = false;
              }

              // A change in either timestamp since the last poll counts as a new shot or hit and
              // restarts that pulse's timer.
              bool isGun = shotMachineTimeLast != shotMachineTime;
              if (isGun)
              {
                gunSignalWatch.Restart();
              }

              bool isHurt = shotTimeLast != shotTime;
              if (isHurt)
              {
                healthSignalWatch.Restart();
              }

              // Hit pulses last 100 ms and gun pulses 50 ms from their latest restart; outside
              // those windows the force stays 0.
              if(healthSignalWatch.IsRunning && healthSignalWatch.Elapsed.TotalMilliseconds < 100) {
                healthForce = healthSignalGenerator.Generate(PlatformCommon.SignalGenerator.EffectType.Linear, 10.0, 0.0, healthSignalWatch.ElapsedMilliseconds);
              }
              if(gunSignalWatch.IsRunning && gunSignalWatch.Elapsed.TotalMilliseconds < 50) {
                gunForce = gunSignalGenerator.Generate(PlatformCommon.SignalGenerator.EffectType.Linear, 20.0, 0.0, gunSignalWatch.ElapsedMilliseconds);
              }
              shotTimeLast = shotTime;
              shotMachineTimeLast = shotMachineTime;

              // Pulses are added on top of the measured g-forces on both Lateral and Longitudinal:
              // hits at full weight, gunfire at half.
              newInfo.Lateral += healthForce * 1.0;
              newInfo.Longitudinal += healthForce * 1.0;
              newInfo.Lateral += gunForce * 0.5;
              newInfo.Longitudinal += gunForce * 0.5;
            }
            else
            {
              // somehow hardcoded...
              timeNow = ProcessMemory.GetFloat(stage_1 + 0x2F0, false);

              // Unlike the first branch, this one reads velocity from Velocity2, negates the
              // vertical velocity and acceleration, and adds no shot pulses.
              newInfo.VelocityX = mVehInfo.Velocity2.Z;
              newInfo.VelocityY = mVehInfo.Velocity2.X;
              newInfo.VelocityZ = -mVehInfo.Velocity2.Y;

              QuaternionRotation3D rot = new QuaternionRotation3D(rotation);

              Vector3D accelV = new Vector3D(mVehInfo.Accel.X, mVehInfo.Accel.Y, mVehInfo.Accel.Z);

              transformAccelGroup.Children.Clear();
              transformAccelGroup.Children.Add(new TranslateTransform3D(accelV));
              transformAccelGroup.Children.Add(new RotateTransform3D(rot));

              newInfo.Lateral = TelemetryUtilities.MS2ToGee(transformAccelGroup.Value.OffsetZ);
              newInfo.Longitudinal = TelemetryUtilities.MS2ToGee(transformAccelGroup.Value.OffsetX);
              newInfo.Vertical = -TelemetryUtilities.MS2ToGee(transformAccelGroup.Value.OffsetY);
            }

            bool isOnTrack = true;

            // The vehicle counts as on track until its clock has stood still for more than one
            // second; sessionWatch restarts whenever the clock moves.
            if (timeNow == sessionTimeLast)
            {
              if (sessionWatch.Elapsed.TotalSeconds > 1.0) isOnTrack = false;
            }
            else
            {
              sessionWatch.Restart();
            }

            newInfo.IsOnTrack = Convert.ToByte(isOnTrack);
            sessionTimeLast = timeNow;

            // Seconds to milliseconds: 12.345 becomes 12345.
            newInfo.PacketTime = (long)(timeNow * 1000.0);

            newInfo.PositionX = mVehInfo.Pos.X;
            newInfo.PositionY = mVehInfo.Pos.Y;
            newInfo.PositionZ = mVehInfo.Pos.Z;

            // Orientation is in degrees and converted to radians: yaw from X, pitch from Y
            // (negated), roll from Z.
            newInfo.Pitch = -TelemetryUtilities.DegToRad(mVehInfo.Orientation.Y);
            newInfo.Roll = TelemetryUtilities.DegToRad(mVehInfo.Orientation.Z);
            newInfo.Yaw = TelemetryUtilities.DegToRad(mVehInfo.Orientation.X);

            newInfo.SpinX = -mVehInfo.Spin.Z;
            newInfo.SpinY = mVehInfo.Spin.X;
            newInfo.SpinZ = -mVehInfo.Spin.Y;
          }
        }
        catch (Exception ex)
        {
          // data will likely be wrong
        }
      }
      else
      {
        // While the process is absent, a lookup by the module's process name is retried at most
        // once per second. The lock is dropped so a restarted process is scanned afresh.
        if (findWatch.Elapsed.TotalSeconds > 1.0)
        {
          PlatformCommon.ProcessMemory.ProcessMemory.Find(_module.ProcessName);

          findWatch.Restart();
        }

        newInfo.IsOnTrack = 0;
        this.pointerLocked = false;
      }
    }

    PlatformCommon.Interface.IModule _module;

    public void Poll()
    {
      // PollData is throttled, but Info is rebuilt from newInfo on every call, even when PollData
      // was skipped.
      if (afterWatch.Elapsed.TotalMilliseconds >= 10)
        {
          PollData();

          afterWatch.Restart();
        }

      info = new PlatformCommon.TelemetryInfo(newInfo);
    }

    public void ShutDown()
    {
      // With pointerLocked cleared, the next PollData scans for the signature again.
      this.isInitialized = false;
      this.pointerLocked = false;
    }
  }
}
