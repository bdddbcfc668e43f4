/*
 * Reads live car telemetry from a game's shared memory into a TelemetryInfo. StartUp opens one
 * named memory-mapped file and sets the mode that tells Poll which struct layout to expect. Poll
 * reads that struct from offset 0, converts units and axes, and fills Info, including a derived
 * slip angle. ShutDown releases the map and view. The two SimBin modes give no velocity, so Poll
 * derives it from the position change since the previous Poll, timed by a stopwatch; this makes
 * the interval between calls part of the result.
 */
namespace SimBin_rFactor
{
  using System;
  using System.Diagnostics;
  using System.IO.MemoryMappedFiles;
  using System.Runtime.InteropServices;

  using PlatformCommon;

  public class Telemetry
  {
    /// <summary>
    /// Chooses which struct Poll unmarshals. Unknown is mMode's default until StartUp opens a map.
    /// </summary>
    public enum Mode : int
    {
      Unknown = 0,
      rFactor = 1,
      SimBin = 2,
      SimBinLegacy = 3
    };

    private byte mID;
    private bool mIsInitialized;
    private TelemetryInfo mInfo;
    public Options Options;

    private MemoryMappedFile mFileMap;
    private MemoryMappedViewAccessor mFileMapView;
    private string mGameMap;
    /// <summary>
    /// Started at construction and restarted after each SimBin or legacy poll, so its elapsed time
    /// is the interval between those polls.
    /// </summary>
    private Stopwatch mWatch;
    /// <summary>
    /// Position from the previous SimBin or legacy poll, starting at 0, used to difference into
    /// velocity. The first poll therefore measures from the origin over the time since
    /// construction.
    /// </summary>
    private double mPositionX;
    private double mPositionY;
    private double mPositionZ;

    public bool IsInitialized
    {
      get { return this.mIsInitialized; }
    }

    public TelemetryInfo Info
    {
      get { return this.mInfo; }
    }

    /// <summary>
    /// The key is handed to the TelemetryInfo that Poll fills. The stopwatch starts here, so the
    /// first velocity uses the time since construction.
    /// </summary>
    public Telemetry(string key)
    {
      this.mIsInitialized = false;
      this.mPositionX = 0;
      this.mPositionY = 0;
      this.mPositionZ = 0;

      mInfo = new TelemetryInfo(key);

      this.mWatch = new Stopwatch();
      this.mWatch.Start();
    }

    /// <summary>
    /// Tries each known map name in turn, ignoring failures. When more than one opens, each later
    /// success overwrites mFileMap and mMode, so the last match in this order wins. If none opens,
    /// mFileMap stays null, CreateViewAccessor throws, and the catch leaves IsInitialized false.
    /// </summary>
    public void StartUp()
    {
      try
      {
        this.mFileMap = MemoryMappedFile.OpenExisting("RFactorExportData");
        this.mMode = Mode.rFactor;
      }
      catch (Exception)
      {
      }

      try
      {
        this.mFileMap = MemoryMappedFile.OpenExisting("race07");
        this.mMode = Mode.SimBin;
      }
      catch (Exception)
      {
      }

      try
      {
        this.mFileMap = MemoryMappedFile.OpenExisting("$Race$");
        this.mMode = Mode.SimBin;
      }
      catch (Exception)
      {
      }

      try
      {
        this.mFileMap = MemoryMappedFile.OpenExisting("$gtr$");
        this.mMode = Mode.SimBinLegacy;
      }
      catch (Exception)
      {
      }

      try
      {
        this.mFileMap = MemoryMappedFile.OpenExisting("$simbin$");
        this.mMode = Mode.SimBin;
      }
      catch (Exception)
      {
      }

      try
      {
        this.mFileMap = MemoryMappedFile.OpenExisting("$gtlegends$");
        this.mMode = Mode.SimBinLegacy;
      }
      catch (Exception)
      {
      }

      try
      {
        this.mFileMap = MemoryMappedFile.OpenExisting("$gtr2$");
        this.mMode = Mode.SimBinLegacy;
      }
      catch (Exception)
      {
      }

      try
      {
        // A view over the whole map with no offset or size, so reads at offset 0 start at the
        // beginning of the shared data.
        this.mFileMapView = this.mFileMap.CreateViewAccessor();

        this.mIsInitialized = true;
      }
      catch (Exception)
      {
        this.mIsInitialized = false;
      }
    }

    /// <summary>
    /// Call repeatedly after StartUp. Without a view, it only sets IsOnTrack to 0.
    /// </summary>
    public void Poll()
    {
      try
      {
        if (this.mFileMapView != null)
        {
          if (this.mMode == Mode.rFactor)
          {
            // Marshal.SizeOf gives the packed unmanaged size of the struct, and that many bytes
            // are read from the start of the view.
            int size = Marshal.SizeOf(this.mRFCarInfo);
            byte[] dataBuffer = new byte[size];

            this.mFileMapView.ReadArray(0, dataBuffer, 0, size);
            {
              // The bytes are copied into unmanaged memory so PtrToStructure can build the struct,
              // including inline arrays and the marshaled bool. The buffer is freed right after.
              IntPtr buffer = Marshal.AllocHGlobal(size);
              Marshal.Copy(dataBuffer, 0, buffer, size);

              this.mRFCarInfo = (RFCarInfo)Marshal.PtrToStructure(buffer, typeof(RFCarInfo));

              Marshal.FreeHGlobal(buffer);
            }

            this.mInfo.Gear = this.mRFCarInfo.gear;
            this.mInfo.RPM = this.mRFCarInfo.EngineRPM;
            this.mInfo.Speed = this.mRFCarInfo.KMH;
            // The game's Y and Z axes are swapped, so Info's Y holds the game's Z and Info's Z
            // holds the game's Y. Velocity and spin below follow the same swap.
            this.mInfo.PositionX = this.mRFCarInfo.posx;
            this.mInfo.PositionY = this.mRFCarInfo.posz;
            this.mInfo.PositionZ = this.mRFCarInfo.posy;
            this.mInfo.VelocityX = this.mRFCarInfo.vx;
            this.mInfo.VelocityY = this.mRFCarInfo.vz;
            this.mInfo.VelocityZ = this.mRFCarInfo.vy;
            // 0.10197162 is about 1/9.80665, converting m/s² to g; 9.81 m/s² becomes about 1.0.
            // Longitudinal is negated to flip its sign.
            this.mInfo.Lateral = this.mRFCarInfo.ax * 0.10197162f;
            this.mInfo.Longitudinal = -this.mRFCarInfo.az * 0.10197162f;
            this.mInfo.Vertical = this.mRFCarInfo.ay * 0.10197162f;
            this.mInfo.Pitch = this.mRFCarInfo.pitch;
            this.mInfo.Roll = this.mRFCarInfo.roll;
            // Yaw is negated, and the slip angle below compares the velocity heading against this
            // negated value.
            this.mInfo.Yaw = -this.mRFCarInfo.yaw;
            this.mInfo.WheelSpeedFL = this.mRFCarInfo.wlf;
            this.mInfo.WheelSpeedFR = this.mRFCarInfo.wrf;
            this.mInfo.WheelSpeedRL = this.mRFCarInfo.wlr;
            this.mInfo.WheelSpeedRR = this.mRFCarInfo.wrr;
            this.mInfo.Throttle = this.mRFCarInfo.throttle;
            this.mInfo.Brake = this.mRFCarInfo.brake;
            this.mInfo.Clutch = this.mRFCarInfo.clutch;
            this.mInfo.Steering = this.mRFCarInfo.steering;
            this.mInfo.SpinX = this.mRFCarInfo.spinx;
            this.mInfo.SpinY = this.mRFCarInfo.spinz;
            this.mInfo.SpinZ = -this.mRFCarInfo.spiny;
            // Convert.ToByte turns the struct's bool into 1 or 0.
            this.mInfo.IsOnTrack = System.Convert.ToByte(this.mRFCarInfo.isontrack);

            {
              // Slip angle is the heading of the velocity vector minus yaw, scaled down at low
              // speed. scale = min(1, speed × 0.1), so it reaches 1 at speed 10. For example, at
              // speed 5 with a 0.2 rad difference, SlipAngle is 0.2 × 0.5 = 0.1.
              double speed = Math.Sqrt((this.mInfo.VelocityX * this.mInfo.VelocityX) +
                                       (this.mInfo.VelocityY * this.mInfo.VelocityY) +
                                       (this.mInfo.VelocityZ * this.mInfo.VelocityZ));
              double normVelocityX = this.mInfo.VelocityX / speed;
              double normVelocityY = this.mInfo.VelocityY / speed;
              double normVelocityZ = this.mInfo.VelocityZ / speed;

              double scale = Math.Min(1.0, speed * 0.10);

              double deltaRadian = TelemetryUtilities.SubtractRadian(Math.Atan2(normVelocityX, normVelocityY),
                                                                  this.mInfo.Yaw);

              // At zero speed the normalised components are NaN; the speed > 1 test keeps that
              // out. Differences of a quarter turn or more also give 0.
              if (speed > 1.0 && Math.Abs(deltaRadian) < Math.PI / 2)
              {
                this.mInfo.SlipAngle = deltaRadian * scale;
              }
              else
              {
                this.mInfo.SlipAngle = 0.0;
              }
            }
          }
          else if (this.mMode == Mode.SimBin)
          {
            int size = Marshal.SizeOf(this.mSBCarInfo);
            byte[] dataBuffer = new byte[size];

            this.mFileMapView.ReadArray(0, dataBuffer, 0, size);
            {
              IntPtr buffer = Marshal.AllocHGlobal(size);
              Marshal.Copy(dataBuffer, 0, buffer, size);

              this.mSBCarInfo = (SBCarInfo)Marshal.PtrToStructure(buffer, typeof(SBCarInfo));

              Marshal.FreeHGlobal(buffer);
            }

            // 0.1019367991845056 is 1/9.81, turning m/s² into g; for example 19.62 becomes 2.0.
            this.mInfo.Lateral = this.mSBCarInfo.lateral * 0.1019367991845056;
            this.mInfo.Longitudinal = -this.mSBCarInfo.longitudinal * 0.1019367991845056;
            this.mInfo.Vertical = this.mSBCarInfo.vertical * 0.1019367991845056;
            this.mInfo.Yaw = this.mSBCarInfo.yaw;
            this.mInfo.Pitch = -this.mSBCarInfo.pitch;
            this.mInfo.Roll = -this.mSBCarInfo.roll;
            // The raw rpm is multiplied by 10 (500 becomes 5000), and the gear is raised by 1
            // below (raw 0 is stored as 1).
            this.mInfo.RPM = this.mSBCarInfo.rpm * 10.0;
            this.mInfo.Speed = this.mSBCarInfo.carSpeed;
            this.mInfo.Gear = this.mSBCarInfo.gear + 1;
            // userInput indexes used: 4 throttle, 5 brake, 2 clutch, 3 steering. Elements 0 and 1
            // are not read.
            this.mInfo.Throttle = this.mSBCarInfo.userInput[4];
            this.mInfo.Brake = this.mSBCarInfo.userInput[5];
            this.mInfo.Clutch = this.mSBCarInfo.userInput[2];
            this.mInfo.Steering = this.mSBCarInfo.userInput[3];
            // Elements 2 and 1 of carCGLoc go into Info's Y and Z, the same axis swap as the
            // rFactor branch.
            this.mInfo.PositionX = this.mSBCarInfo.carCGLoc[0];
            this.mInfo.PositionY = this.mSBCarInfo.carCGLoc[2];
            this.mInfo.PositionZ = this.mSBCarInfo.carCGLoc[1];
            // Velocity is the change of position divided by seconds since the last poll. Example:
            // 10 to 12 in 50 ms gives (12 - 10) / 0.05 = 40.
            this.mInfo.VelocityX = (this.mInfo.PositionX - this.mPositionX) / this.mWatch.Elapsed.TotalSeconds;
            this.mInfo.VelocityY = (this.mInfo.PositionY - this.mPositionY) / this.mWatch.Elapsed.TotalSeconds;
            this.mInfo.VelocityZ = (this.mInfo.PositionZ - this.mPositionZ) / this.mWatch.Elapsed.TotalSeconds;

            // The new position and the restarted stopwatch become the baseline for the next poll,
            // so they must be set after velocity is computed.
            this.mPositionX = this.mInfo.PositionX;
            this.mPositionY = this.mInfo.PositionY;
            this.mPositionZ = this.mInfo.PositionZ;

            this.mWatch.Restart();

            {
              // Same slip-angle calculation as the rFactor branch, here fed by the differenced
              // velocity.
              double speed = Math.Sqrt((this.mInfo.VelocityX * this.mInfo.VelocityX) +
                                       (this.mInfo.VelocityY * this.mInfo.VelocityY) +
                                       (this.mInfo.VelocityZ * this.mInfo.VelocityZ));
              double normVelocityX = this.mInfo.VelocityX / speed;
              double normVelocityY = this.mInfo.VelocityY / speed;
              double normVelocityZ = this.mInfo.VelocityZ / speed;

              double scale = Math.Min(1.0, speed * 0.10);

              double deltaRadian = TelemetryUtilities.SubtractRadian(Math.Atan2(normVelocityX, normVelocityY),
                                                                  this.mInfo.Yaw);

              if (speed > 1.0 && Math.Abs(deltaRadian) < Math.PI / 2)
              {
                this.mInfo.SlipAngle = deltaRadian * scale;
              }
              else
              {
                this.mInfo.SlipAngle = 0.0;
              }
            }

            // Below 30 RPM after the ×10 (a raw rpm under 3) counts as off track.
            if (this.mInfo.RPM < 30)
              this.mInfo.IsOnTrack = 0;
            else
              this.mInfo.IsOnTrack = 1;

            // A Gear of 254 after the +1 shift (raw 253) also forces off track, overriding the RPM
            // test.
            if (this.mInfo.Gear == 254)
              this.mInfo.IsOnTrack = 0;
          }
          else if (this.mMode == Mode.SimBinLegacy)
          {
            // Same steps as the SimBin branch on an identical layout, except that orientation is
            // not used.
            int size = Marshal.SizeOf(this.mSBCarInfoLegacy);
            byte[] dataBuffer = new byte[size];

            this.mFileMapView.ReadArray(0, dataBuffer, 0, size);
            {
              IntPtr buffer = Marshal.AllocHGlobal(size);
              Marshal.Copy(dataBuffer, 0, buffer, size);

              this.mSBCarInfoLegacy = (SBCarInfoLegacy)Marshal.PtrToStructure(buffer, typeof(SBCarInfoLegacy));

              Marshal.FreeHGlobal(buffer);
            }

            this.mInfo.Lateral = this.mSBCarInfoLegacy.lateral * 0.1019367991845056;
            this.mInfo.Longitudinal = -this.mSBCarInfoLegacy.longitudinal * 0.1019367991845056;
            this.mInfo.Vertical = this.mSBCarInfoLegacy.vertical * 0.1019367991845056;
            // Yaw, pitch and roll are set to 0, so the slip angle below measures the velocity
            // heading against 0 rather than the car's yaw.
            this.mInfo.Yaw = 0;
            this.mInfo.Pitch = 0;
            this.mInfo.Roll = 0;
            this.mInfo.RPM = this.mSBCarInfoLegacy.rpm * 10.0;
            this.mInfo.Speed = this.mSBCarInfoLegacy.carSpeed;
            this.mInfo.Gear = this.mSBCarInfoLegacy.gear + 1;
            this.mInfo.Throttle = this.mSBCarInfoLegacy.userInput[4];
            this.mInfo.Brake = this.mSBCarInfoLegacy.userInput[5];
            this.mInfo.Clutch = this.mSBCarInfoLegacy.userInput[2];
            this.mInfo.Steering = this.mSBCarInfoLegacy.userInput[3];
            this.mInfo.PositionX = this.mSBCarInfoLegacy.carCGLoc[0];
            this.mInfo.PositionY = this.mSBCarInfoLegacy.carCGLoc[2];
            this.mInfo.PositionZ = this.mSBCarInfoLegacy.carCGLoc[1];
            // Velocity is differenced from the previous poll exactly as in the SimBin branch,
            // sharing the same stored position and stopwatch.
            this.mInfo.VelocityX = (this.mInfo.PositionX - this.mPositionX) / this.mWatch.Elapsed.TotalSeconds;
            this.mInfo.VelocityY = (this.mInfo.PositionY - this.mPositionY) / this.mWatch.Elapsed.TotalSeconds;
            this.mInfo.VelocityZ = (this.mInfo.PositionZ - this.mPositionZ) / this.mWatch.Elapsed.TotalSeconds;

            this.mPositionX = this.mInfo.PositionX;
            this.mPositionY = this.mInfo.PositionY;
            this.mPositionZ = this.mInfo.PositionZ;
            this.mWatch.Restart();

            {
              double speed = Math.Sqrt((this.mInfo.VelocityX * this.mInfo.VelocityX) +
                                       (this.mInfo.VelocityY * this.mInfo.VelocityY) +
                                       (this.mInfo.VelocityZ * this.mInfo.VelocityZ));
              double normVelocityX = this.mInfo.VelocityX / speed;
              double normVelocityY = this.mInfo.VelocityY / speed;
              double normVelocityZ = this.mInfo.VelocityZ / speed;

              double scale = Math.Min(1.0, speed * 0.10);

              double deltaRadian = TelemetryUtilities.SubtractRadian(Math.Atan2(normVelocityX, normVelocityY),
                                                                  this.mInfo.Yaw);

              if (speed > 1.0 && Math.Abs(deltaRadian) < Math.PI / 2)
              {
                this.mInfo.SlipAngle = deltaRadian * scale;
              }
              else
              {
                this.mInfo.SlipAngle = 0.0;
              }
            }

            if (this.mInfo.RPM < 30)
              this.mInfo.IsOnTrack = 0;
            else
              this.mInfo.IsOnTrack = 1;

            if (this.mInfo.Gear == 254)
              this.mInfo.IsOnTrack = 0;
          }
        }
        else
        {
          // No view means StartUp found no map or ShutDown has run, so the car is reported off
          // track.
          this.mInfo.IsOnTrack = 0;
        }
      }
      catch (Exception)
      {
        // Info fields assigned before the failure keep their new values; only IsOnTrack is
        // cleared.
        this.mInfo.IsOnTrack = 0;
      }
    }

    /// <summary>
    /// Releases the map and view and clears IsInitialized. Poll then reports off track until
    /// StartUp opens a map again. Errors while disposing are ignored.
    /// </summary>
    public void ShutDown()
    {
      try
      {
        if (this.mFileMap != null)
        {
          this.mFileMap.Dispose();
          this.mFileMap = null;
        }

        if (this.mFileMapView != null)
        {
          this.mFileMapView.Dispose();
          this.mFileMapView = null;
        }

        this.mIsInitialized = false;
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Last snapshot read in rFactor mode; Poll also passes it to Marshal.SizeOf to get the read
    /// size.
    /// </summary>
    public RFCarInfo mRFCarInfo = new RFCarInfo();

    /// <summary>
    /// Sequential layout with Pack = 1 fixes each field's byte offset. Adding, removing or
    /// reordering a field shifts every later value Poll reads. The trailing bool marshals as a
    /// 4-byte value by default.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct RFCarInfo
    {
      public float gear;
      public float EngineRPM;
      public float EngineMaxRPM;
      public float OilTemp;
      public float WaterTemp;
      public float KMH;
      public float fuel;
      public float Overheating;
      public float posx;
      public float posy;
      public float posz;
      public float vx;
      public float vy;
      public float vz;
      public float ax;
      public float ay;
      public float az;
      public float pitch;
      public float roll;
      public float yaw;
      public float wlf;
      public float wrf;
      public float wlr;
      public float wrr;
      public float throttle;
      public float brake;
      public float clutch;
      public float steering;
      public float spinx;
      public float spiny;
      public float spinz;
      public bool isontrack;
    }

    /// <summary>
    /// Last snapshot read in SimBin mode, also used for its size.
    /// </summary>
    public SBCarInfo mSBCarInfo = new SBCarInfo();

    /// <summary>
    /// ByValArray places fixed-size arrays inline, so each SizeConst is part of the layout: 6
    /// inputs, 3 values per tyre and 3 position coordinates.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct SBCarInfo
    {
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
      public float[] userInput;
      public float rpm;
      public float maxEngineRPS;
      public float fuelPressure;
      public float fuel;
      public float fuelCapacityLiters;
      public float engineWaterTemp;
      public float engineOilTemp;
      public float engineOilPressure;
      public float carSpeed;
      public int numberOfLaps;
      public int completedLaps;
      public float lapTimeBest;
      public float lapTimePrevious;
      public float lapTimeCurrent;
      public int position;
      public int numCars;
      public int gear;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public float[] tirefrontleft;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public float[] tirefrontright;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public float[] tirerearleft;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public float[] tirerearright;
      public int numPenalties;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public float[] carCGLoc;
      public float pitch;
      public float yaw;
      public float roll;
      public float lateral;
      public float vertical;
      public float longitudinal;
    }

    /// <summary>
    /// Last snapshot read for the legacy map names, also used for its size.
    /// </summary>
    public SBCarInfoLegacy mSBCarInfoLegacy = new SBCarInfoLegacy();

    /// <summary>
    /// Field for field the same as SBCarInfo, so both modes read the same byte layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct SBCarInfoLegacy
    {
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
      public float[] userInput;
      public float rpm;
      public float maxEngineRPS;
      public float fuelPressure;
      public float fuel;
      public float fuelCapacityLiters;
      public float engineWaterTemp;
      public float engineOilTemp;
      public float engineOilPressure;
      public float carSpeed;
      public int numberOfLaps;
      public int completedLaps;
      public float lapTimeBest;
      public float lapTimePrevious;
      public float lapTimeCurrent;
      public int position;
      public int numCars;
      public int gear;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public float[] tirefrontleft;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public float[] tirefrontright;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public float[] tirerearleft;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public float[] tirerearright;
      public int numPenalties;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public float[] carCGLoc;
      public float pitch;
      public float yaw;
      public float roll;
      public float lateral;
      public float vertical;
      public float longitudinal;
    }

    /// <summary>
    /// Set by StartUp and read by Poll to pick a branch. It stays at its last value after ShutDown.
    /// </summary>
    public Mode mMode;

    private byte[] mDataBak;
  }
}
