/*
 * Reads vehicle state that another process publishes in a named shared-memory region and maps it
 * onto a TelemetryInfo. StartUp opens the region; each Poll copies the raw bytes at offset 0 into
 * RTCarInfo, converts units and signs field by field, and derives a slip angle from velocity and
 * yaw. ShutDown releases the mapping. Info and NewInfo return the same object, so readers see each
 * poll's values in place.
 */
using System;
using System.Runtime.InteropServices;
using System.IO.MemoryMappedFiles;

using PlatformCommon;

namespace VBS3
{
  public class Telemetry
  {
    private bool                        isInitialized;
    private TelemetryInfo               mInfo;
    public Options                      Options;

    public bool IsInitialized
    {
      get { return isInitialized; }
    }
    public TelemetryInfo Info
    {
      get { return (mInfo); }
    }
    public TelemetryInfo NewInfo
    {
      get { return (mInfo); }
    }
    public Telemetry(string key)
    {
      this.isInitialized = false;
      this.mInfo = new TelemetryInfo(key);
    }
    /// <summary>
    /// If the region named VBS3ExportData does not exist yet, OpenExisting throws, isInitialized
    /// stays false and the view stays null, so Poll does nothing until StartUp succeeds.
    /// </summary>
    public void StartUp()
    {
      try
      {
        mFileMap = MemoryMappedFile.OpenExisting("VBS3ExportData");
        mFileMapView = mFileMap.CreateViewAccessor();
        isInitialized = true;
      }
      catch (Exception)
      {
        isInitialized = false;
      }
    }
    DateTime mDate = DateTime.Now;
    /// <summary>
    /// Poll fills this struct straight from raw bytes in sequential order, so field order and types
    /// must match what the exporter writes: 26 floats followed by a bool.
    /// </summary>
    public struct RTCarInfo
    {
      public float pos_x;
      public float pos_y;
      public float pos_z;
      public float rot_x;
      public float rot_y;
      public float rot_z;
      public float acc_x;
      public float acc_y;
      public float acc_z;
      public float spd_x;
      public float spd_y;
      public float spd_z;
      public float spn_x;
      public float spn_y;
      public float spn_z;
      public float wheelspeed_fl;
      public float wheelspeed_fr;
      public float wheelspeed_rl;
      public float wheelspeed_rr;
      public float speed;
      public float gear;
      public float rpm;
      public float throttle;
      public float brake;
      public float clutch;
      public float steering;
      public bool isontrack;
    }
    private RTCarInfo mCarInfo;
    MemoryMappedFile mFileMap;
    MemoryMappedViewAccessor mFileMapView;
    public void Poll()
    {
      try
      {
        if (mFileMapView != null)
        {
          // This is the marshaled size, where the bool counts as a 4-byte Win32 BOOL, so 26 floats
          // plus it give 108 bytes.
          int size = Marshal.SizeOf(mCarInfo);
          byte[] bytes = new byte[size];
          mFileMapView.ReadArray(0, bytes, 0, size);
          // PtrToStructure needs unmanaged memory, so the bytes are staged in a temporary global
          // allocation.
          IntPtr ptr = Marshal.AllocHGlobal(size);
          Marshal.Copy(bytes, 0, ptr, size);
          mCarInfo = (RTCarInfo)Marshal.PtrToStructure(ptr, typeof(RTCarInfo));
          Marshal.FreeHGlobal(ptr);

          mInfo.PositionX = mCarInfo.pos_x;
          mInfo.PositionY = mCarInfo.pos_y;
          mInfo.PositionZ = mCarInfo.pos_z;
          // Pitch comes from rot_x and roll from rot_y. Yaw, lateral acceleration and Z spin
          // change sign. Accelerations are converted from m/s² to g and spins from degrees to
          // radians.
          mInfo.Pitch     = mCarInfo.rot_x;
          mInfo.Roll      = mCarInfo.rot_y;
          mInfo.Yaw       = -mCarInfo.rot_z;
          mInfo.VelocityX = mCarInfo.spd_x;
          mInfo.VelocityY = mCarInfo.spd_y;
          mInfo.VelocityZ = mCarInfo.spd_z;
          mInfo.Longitudinal = TelemetryUtilities.MS2ToGee(mCarInfo.acc_y);
          mInfo.Lateral   = -TelemetryUtilities.MS2ToGee(mCarInfo.acc_x);
          mInfo.Vertical  = TelemetryUtilities.MS2ToGee(mCarInfo.acc_z);
          mInfo.WheelSpeedFL = mCarInfo.wheelspeed_fl;
          mInfo.WheelSpeedFR = mCarInfo.wheelspeed_fr;
          mInfo.WheelSpeedRL = mCarInfo.wheelspeed_rl;
          mInfo.WheelSpeedRR = mCarInfo.wheelspeed_rr;
          mInfo.SpinX     = TelemetryUtilities.DegToRad(mCarInfo.spn_x);
          mInfo.SpinY     = TelemetryUtilities.DegToRad(mCarInfo.spn_y);
          mInfo.SpinZ     = -TelemetryUtilities.DegToRad(mCarInfo.spn_z);
          mInfo.Speed     = mCarInfo.speed;
          mInfo.RPM       = mCarInfo.rpm;
          mInfo.Gear      = mCarInfo.gear;
          mInfo.Throttle  = mCarInfo.throttle;
          mInfo.Brake     = mCarInfo.brake;
          mInfo.Clutch    = mCarInfo.clutch;
          mInfo.Steering  = mCarInfo.steering;

          var worldVelocityFromLocal = new double[]
          {
             mInfo.VelocityX,
             mInfo.VelocityY,
             mInfo.VelocityZ,
          };

          var magSq = worldVelocityFromLocal[0] * worldVelocityFromLocal[0] + worldVelocityFromLocal[1] * worldVelocityFromLocal[1] + worldVelocityFromLocal[2] * worldVelocityFromLocal[2];
          // When the car is at rest, mag is 0 and the divisions below give NaN. That value never
          // reaches SlipAngle, because the mag > 1.0 test fails.
          var mag = Math.Sqrt(magSq);

          // Normalize velocity
          var x = worldVelocityFromLocal[0] / mag;
          var y = worldVelocityFromLocal[1] / mag;
          var z = worldVelocityFromLocal[2] / mag;

          // Fades the slip angle in at low speed. At mag 5 the factor is 0.5; from 10 upward it is
          // 1.
          var minVelocityMultiplier = Math.Min(1.0, mag * 0.1);

          // Atan2(x, y) gives the direction of travel measured from +Y toward +X. It is compared
          // with -Yaw, which is the raw rot_z.
          var slipAngle = TelemetryUtilities.SubtractRadian(-mInfo.Yaw, Math.Atan2(x, y));
          // Kept only above a speed of 1 and within 90 degrees either side; near standstill or
          // when moving backwards it reads 0. Example: mag 4 and slip 0.2 rad give 0.2 × 0.4 =
          // 0.08.
          if (mag > 1.0 && Math.Abs(slipAngle) < (Math.PI / 2))
          {
            mInfo.SlipAngle = slipAngle * minVelocityMultiplier;
          }
          else
          {
            mInfo.SlipAngle = 0;
          }

          mInfo.IsOnTrack = Convert.ToByte(mCarInfo.isontrack);
        }
      }
      catch (Exception)
      {
        // A failed read marks the car as off track but leaves every other field at its last value.
        mInfo.IsOnTrack = 0;
      }
    }
    /// <summary>
    /// The null-conditional disposals let this run before StartUp or more than once, and StartUp
    /// can open the region again afterwards.
    /// </summary>
    public void ShutDown()
    {
      this.mFileMapView?.Dispose();
      this.mFileMap?.Dispose();
      this.mFileMap = null;
      this.mFileMapView = null;
      isInitialized = false;
    }
  }
}
