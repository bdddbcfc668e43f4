/*
 * Reads the running game's memory and turns the ship's state into motion telemetry. Poll runs
 * PollData at most once per 10 ms and then copies newInfo into info, so readers always get a
 * snapshot. Until a byte-pattern scan succeeds, PollData only scans. After that it follows a
 * pointer chain to the ship state and rotates velocity and spin into the ship's frame with the
 * inverse orientation. It derives accelerations from filtered velocity differences and adds a
 * shake when shield values change. The last values, filters and launch state are kept in fields
 * between calls. When the process is gone, the search is retried once per second and the output is
 * reset.
 */
using System;
using System.Diagnostics;
using System.Windows.Media.Media3D;
using PlatformCommon;
using PlatformCommon.Interface;
using PlatformCommon.ProcessMemory;
using System.IO.MemoryMappedFiles;
using static PlatformCommon.Filter;

namespace EVE {
  public class Telemetry {
    private IModule _module;
    private bool isInitialized;
    /// <summary>
    /// info is the published copy that Poll rebuilds; newInfo is the working record that PollData
    /// writes into over many polls.
    /// </summary>
    private TelemetryInfo info = null;
    private TelemetryInfo newInfo = null;
    /// <summary>
    /// scanPointer is the base address found by the pattern scan. scanSuccess decides whether
    /// PollData scans or reads.
    /// </summary>
    private long scanPointer = 0;
    private bool scanSuccess = false;
    /// <summary>
    /// The ship position from the previous read, used to compute this poll's position change. It
    /// starts at zero, so the first read is caught by the jump check.
    /// </summary>
    private double positionXLast = 0;
    private double positionYLast = 0;
    private double positionZLast = 0;
    /// <summary>
    /// Only velocityTestYLast is read. It holds the previous raw VelocityY for the jump test.
    /// </summary>
    private double velocityTestXLast = 0;
    private double velocityTestYLast = 0;
    private double velocityTestZLast = 0;
    /// <summary>
    /// The Last values are the filtered velocities of the previous poll and the Est values those of
    /// this poll. Their difference times the poll rate gives acceleration.
    /// </summary>
    private double velocityXLast = 0;
    private double velocityYLast = 0;
    private double velocityZLast = 0;
    private double velocityXEst = 0;
    private double velocityYEst = 0;
    private double velocityZEst = 0;
    private double lateralEst = 0;
    private double longitudinalEst = 0;
    private double longitudinalLast = 0;
    private double verticalEst = 0;
    /// <summary>
    /// The integrated PositionX/PositionY at the moment the launch tunnel state began.
    /// </summary>
    private double startXPos;
    private double startYPos;
    /// <summary>
    /// The sum of the two shield values at the previous read.
    /// </summary>
    private double healthShieldLast;
    private double frame = 0;
    private double frameSkip = 0;
    private Stopwatch findWatch = Stopwatch.StartNew();
    private Stopwatch intervalWatch = Stopwatch.StartNew();
    private Stopwatch packetWatch = Stopwatch.StartNew();
    private Stopwatch afterWatch = Stopwatch.StartNew();
    private System.Collections.Generic.List<TelemetryInfo> lastInfo = new System.Collections.Generic.List<TelemetryInfo>();
    /// <summary>
    /// Each channel has its own filter, so their histories never mix. liveFilter is not a channel;
    /// its output serves as the longitudinal filter's weight.
    /// </summary>
    private WeightedAverage liveFilter = new WeightedAverage(10, 0.9);
    private WeightedAverage positionXFilter = new WeightedAverage(10, 0.9);
    private WeightedAverage positionYFilter = new WeightedAverage(10, 0.9);
    private WeightedAverage positionZFilter = new WeightedAverage(10, 0.9);
    private WeightedAverage velocityXFilter = new WeightedAverage(10, 0.9);
    private WeightedAverage velocityYFilter = new WeightedAverage(10, 0.9);
    private WeightedAverage velocityZFilter = new WeightedAverage(10, 0.9);
    private WeightedAverage lateralFilter = new WeightedAverage(10, 0.9);
    private WeightedAverage longitudinalFilter = new WeightedAverage(10, 0.9);
    private WeightedAverage verticalFilter = new WeightedAverage(10, 0.9);
    /// <summary>
    /// Its Add result, times 0.05 and capped at 1, sets the shake amplitude.
    /// </summary>
    private MaxNative healthDeltaMax = new MaxNative(20);
    private SmoothSignalGenerator signalGenerator = new SmoothSignalGenerator();
    private const double weightLive = 0.9;
    private bool launchTunnel = false;
    public bool IsInitialized {
      get { return isInitialized; }
    }

    public TelemetryInfo Info {
      get { return info; }
    }

    public TelemetryInfo NewInfo {
      get { return newInfo; }
    }
    /// <summary>
    /// Times the gap between reads. It is restarted only when a read happens.
    /// </summary>
    private Stopwatch watch;

    public Telemetry(IModule module, string key) {
      _module = module;

      isInitialized = false;
      info = new TelemetryInfo(key);
      newInfo = new TelemetryInfo(key);

      watch = new Stopwatch();
      watch.Start();
    }

    /// <summary>
    /// IsInitialized only records whether Find threw; the exception itself is dropped.
    /// </summary>
    public void StartUp() {
      try {
        ProcessMemory.Find(_module.ProcessName);

        isInitialized = true;
      } catch (Exception) {
        isInitialized = false;
      }
    }

    /// <summary>
    /// Copying the estimates into the Last values makes the next computed acceleration zero.
    /// </summary>
    private void ResetVelocityFilter() {
      velocityXLast = velocityXEst;
      velocityYLast = velocityYEst;
      velocityZLast = velocityZEst;
    }
    /// <summary>
    /// Read in one Get from carInfoPointer, so field order and sizes must match the memory layout.
    /// The unk fields only fill the gaps between quat, position, velocity and spin.
    /// </summary>
    public struct RTCarInfo {
      public ProcessMath.Quaternionf quat;
      public float posX;
      public float posY;
      public float posZ;
      public float unk1;
      public float unk2;
      public float unk3;
      public float unk4;
      public float unk5;
      public float unk6;
      public float unk7;
      public float unk8;
      public float unk9;
      public float velX;
      public float velY;
      public float velZ;
      public float unk10;
      public float spnX;
      public float spnY;
      public float spnZ;
    }
    private RTCarInfo carInfo;
    private MemoryMappedFile fileMap;
    private MemoryMappedViewAccessor fileMapView;
    public void PollData() {
      if (ProcessMemory.IsRunning) {
        // Any exception while scanning or reading is swallowed, leaving newInfo as it was.
        try {
          if (scanSuccess == false) {
            byte[] key = new byte[] { 0x48, 0x63, 0x81, 0x40, 0x01, 0x00, 0x00, 0x85, 0xC0, 0x7E, 0x36, 0x48, 0x8B, 0x89, 0x38, 0x01, 0x00, 0x00 };
            long address = ProcessMemory.FindKey(key, -1, -1, -1);

            // A result of zero or less means no match; scanSuccess stays false and the scan
            // repeats on the next poll. On a match, a 32-bit relative offset stored just before
            // the adjusted address is added to that address. Example: a match at 0x1000 with this
            // 18-byte key gives 0xFF2; an offset of 0x500 read from 0xFEE gives 0x14F2.
            if (address > 0) {
              address = address + key.Length - 32;
              scanPointer = ProcessMemory.GetInt(address - 4);
              scanPointer = address + scanPointer;
              scanSuccess = true;
            }
          } else {

            #region Update Interval
            // The result is reads per second. Example: 20 ms since the last read gives 50.
            double updateInterval = 1000.0 / watch.Elapsed.TotalMilliseconds;
            watch.Restart();
            #endregion

            // Each GetLong reads a 64-bit pointer, and each one is the base for the next offset.
            long driver = ProcessMemory.GetLong(scanPointer - 40);

            long playerInfo = ProcessMemory.GetLong(driver + 0x48);
            long vehicleInfo = ProcessMemory.GetLong(playerInfo + 0x0490);
            long bodyInfo = ProcessMemory.GetLong(vehicleInfo + 0x01F8);
            long stateInfo = ProcessMemory.GetLong(bodyInfo + 0x0488);

            long carInfoPointer = stateInfo + 0x90;
            long axisPointer = vehicleInfo + 1884 + 0x70;

            long boostAddr = ProcessMemory.GetLong(ProcessMemory.GetLong(vehicleInfo + 880));
            long boostPointer = boostAddr + 352 + 0x58;

            double fps = ProcessMemory.GetFloat(carInfoPointer + 0x84, false);

            // A null state block, or a value at offset 0x84 outside 40 to 60, marks the ship off
            // track and leaves all other outputs unchanged.
            if (stateInfo == 0 || fps > 60 || fps < 40) {
              newInfo.IsOnTrack = 0;
              return;
            }

            float shieldHe = ProcessMemory.GetFloat(boostPointer, false);
            float shieldRi = ProcessMemory.GetFloat(boostPointer + 0x4, false);

            double deltaShield = shieldHe + shieldRi - healthShieldLast;
            // After an off-track poll the stored sum is stale, so the first poll back adds no
            // shake.
            if (newInfo.IsOnTrack == 0)
              deltaShield = 0d;
            healthShieldLast = shieldHe + shieldRi;

            // Example: an Add result of 10 gives 0.5, times the generator output, times 2. The
            // result is added in m/s² to lateral, vertical and longitudinal.
            double shieldShake = Math.Min(healthDeltaMax.Add(Math.Abs(deltaShield)) * 0.05, 1.0) * signalGenerator.Generate(SignalGenerator.EffectType.SineWaveReal, 4, 0, Environment.TickCount)*2.0;

            ProcessMath.Vector3f velocity = new ProcessMath.Vector3f();
            {
              velocity = ProcessMemory.Get<ProcessMath.Vector3f>(axisPointer);
            }

            carInfo = ProcessMemory.Get<RTCarInfo>(carInfoPointer);


            Transform3DGroup tGroup = new Transform3DGroup();

            Quaternion q = new Quaternion(carInfo.quat.X, carInfo.quat.Y, carInfo.quat.Z, carInfo.quat.W);
            // Inverting the orientation maps world-space vectors into the ship's frame.
            q.Invert();
            QuaternionRotation3D rot = new QuaternionRotation3D(q);

            // This is the previous position minus the current one, so the sign is the reverse of
            // the motion.
            Vector3D posChange = Vector3D.Subtract(new Vector3D(positionXLast, positionYLast, positionZLast), new Vector3D(carInfo.posX, carInfo.posY, carInfo.posZ));

            // A jump larger than 200000 units is treated as a teleport or respawn. The previous
            // position is reset to the current one, so the jump adds nothing.
            if (posChange.Length > 200000d) {
              positionXLast = carInfo.posX;
              positionYLast = carInfo.posY;
              positionZLast = carInfo.posZ;
              posChange = Vector3D.Subtract(new Vector3D(positionXLast, positionYLast, positionZLast), new Vector3D(carInfo.posX, carInfo.posY, carInfo.posZ));
            }
            // The change is scaled by reads per second and accumulated. Example: 10 units at 50
            // reads per second gives 500, so the position grows by 0.25. PositionX/Y/Z are running
            // sums, not the game's coordinates.
            Vector3D posChangeTotal = Vector3D.Multiply(posChange, updateInterval);
            newInfo.PositionX += posChangeTotal.X * 0.0005;
            newInfo.PositionY += posChangeTotal.Y * 0.0005;
            newInfo.PositionZ += posChangeTotal.Z * 0.0005;

            Vector3D vel = new Vector3D(velocity.X, velocity.Y, velocity.Z);
            tGroup.Children.Clear();
            // Translating and then rotating leaves the rotated vector in the matrix offset. The
            // axes are then reordered, X and Y swapped and Z negated, and scaled by 0.001.
            tGroup.Children.Add(new TranslateTransform3D(vel));
            tGroup.Children.Add(new RotateTransform3D(rot));
            newInfo.VelocityX = tGroup.Value.OffsetY * 0.001;
            newInfo.VelocityY = tGroup.Value.OffsetX * 0.001;
            newInfo.VelocityZ = -tGroup.Value.OffsetZ * 0.001;

            velocityXEst = velocityXFilter.Add(newInfo.VelocityX);
            velocityYEst = velocityYFilter.Add(newInfo.VelocityY);
            velocityZEst = velocityZFilter.Add(newInfo.VelocityZ);

            double velocityTestY = Math.Abs((newInfo.VelocityY - velocityTestYLast));
            velocityTestYLast = newInfo.VelocityY;

            // A jump of more than 2 in raw VelocityY restarts all three filters and sets Last to
            // the new estimate. This poll's acceleration is therefore zero instead of a spike.
            if (velocityTestY > 2) {
              velocityXFilter.SetInitial();
              velocityYFilter.SetInitial();
              velocityZFilter.SetInitial();

              velocityXEst = velocityXFilter.Add(newInfo.VelocityX);
              velocityYEst = velocityYFilter.Add(newInfo.VelocityY);
              velocityZEst = velocityZFilter.Add(newInfo.VelocityZ);

              velocityXLast = velocityXEst;
              velocityYLast = velocityYEst;
              velocityZLast = velocityZEst;
            }
            #region Racing Line Mod
            double speedThreshold = 1000;
            double speedMax = 0;
            if ((Math.Abs(carInfo.velX) > speedMax))
              speedMax = Math.Abs(carInfo.velX);
            if (Math.Abs(carInfo.velY) > speedMax)
              speedMax = Math.Abs(carInfo.velY);
            if (Math.Abs(carInfo.velZ) > speedMax)
              speedMax = Math.Abs(carInfo.velZ);
            // IsOnTrack here still holds the previous poll's value, because it is set to 1 below.
            // Leaving an off-track poll below 1000 speed enters the launch state and records where
            // it began. Exceeding 1000 while on track leaves it.
            if ((newInfo.IsOnTrack == 0) && (speedMax < speedThreshold) && (!launchTunnel)) {
              launchTunnel = true;
              startXPos = newInfo.PositionX;
              startYPos = newInfo.PositionY;
            }
            else  if ((newInfo.IsOnTrack == 1) && (speedMax > speedThreshold) && (launchTunnel)) {
              launchTunnel = false;
            } 

            newInfo.IsOnTrack = 1;
            ProcessMath.Vector3f euler = new ProcessMath.Vector3f();
            ProcessMath.quaternion2Euler(carInfo.quat, ref euler, ProcessMath.RotSeq.zyx);
            // Orientation reaches the output only through the rotated vectors; roll, pitch and yaw
            // are sent as zero.
            newInfo.Roll = 0;
            newInfo.Pitch = 0;
            newInfo.Yaw = 0;
            // Example: a filtered change of 0.02 at 50 reads per second gives 1.0.
            lateralEst = (velocityXEst - velocityXLast) * updateInterval;
            longitudinalEst = (velocityYEst - velocityYLast) * updateInterval;
            verticalEst = (velocityZEst - velocityZLast) * updateInterval;
            velocityXLast = velocityXEst;
            velocityYLast = velocityYEst;
            velocityZLast = velocityZEst;
            // Stored after this poll's position change has been used.
            positionXLast = carInfo.posX;
            positionYLast = carInfo.posY;
            positionZLast = carInfo.posZ;

            newInfo.VelocityX = velocityXEst;
            newInfo.VelocityY = velocityYEst;
            newInfo.VelocityZ = velocityZEst;

            newInfo.Lateral = TelemetryUtilities.MS2ToGee((lateralFilter.Add(lateralEst) + shieldShake));
            newInfo.Vertical = TelemetryUtilities.MS2ToGee((verticalFilter.Add(verticalEst) + shieldShake));

            if (launchTunnel) {
              double deltaMag = Math.Abs(Vector3D.Subtract(new Vector3D(startXPos, startYPos, 0), new Vector3D(newInfo.PositionX, newInfo.PositionY, 0)).Length);
              // Grows slowly with the distance from the start point. Example: 187.5 units gives
              // 1.5·(1/32)^0.2 = 0.75 g; 6000 gives 1.5 g.
              double launchMag = 1.5 * Math.Pow(deltaMag / 6000, 0.2);

              // Restarting the longitudinal filter on every poll makes it return the ramp without
              // lag. liveFilter is restarted at 0.1 so that its output is low when the launch
              // state ends.
              longitudinalFilter.SetInitial();
              liveFilter.SetInitial();
              liveFilter.Add(0.1);
              newInfo.Longitudinal = TelemetryUtilities.MS2ToGee(longitudinalFilter.Add(TelemetryUtilities.GeeToMS2(launchMag)));
            }
            else {
              // Outside the launch state, liveFilter is fed 0.7 on each poll, and its output
              // becomes the longitudinal filter's weight.
              longitudinalFilter.SetWeight(liveFilter.Add(0.7));
              newInfo.Longitudinal = TelemetryUtilities.MS2ToGee((longitudinalFilter.Add(longitudinalEst) + shieldShake));
            }
            {
              Vector3D spin = new Vector3D(carInfo.spnX, carInfo.spnY, carInfo.spnZ);
              tGroup.Children.Clear();
              // Spin is rotated the same way as velocity, with X and Y swapped and all three axes
              // negated.
              tGroup.Children.Add(new TranslateTransform3D(spin));
              tGroup.Children.Add(new RotateTransform3D(rot));
              newInfo.SpinX = -tGroup.Value.OffsetY;
              newInfo.SpinY = -tGroup.Value.OffsetX;
              newInfo.SpinZ = -tGroup.Value.OffsetZ;
            }
            #endregion

            // The time since construction; packetWatch is never restarted.
            newInfo.PacketTime = packetWatch.ElapsedMilliseconds;

          }

        } catch (Exception) {

        }

        } else {
          // The search is retried at most once per second. Clearing scanSuccess forces a fresh
          // scan once the process is found again.
          if (findWatch.Elapsed.TotalSeconds > 1) {
            ProcessMemory.Find(_module.ProcessName);
            findWatch.Restart();
          }
          newInfo.Reset();
          newInfo.IsOnTrack = 0;
          scanSuccess = false;
        }
      }

    /// <summary>
    /// The snapshot is rebuilt on every call, even when PollData was skipped.
    /// </summary>
    public void Poll() {
      if (afterWatch.Elapsed.TotalMilliseconds >= 10) {
        PollData();
        afterWatch.Restart();
      }
      info = new TelemetryInfo(newInfo);
    }

    /// <summary>
    /// Clearing scanSuccess makes the next PollData scan again.
    /// </summary>
    public void ShutDown() {

      fileMapView?.Dispose();
      fileMap?.Dispose();
      fileMap = null;
      fileMapView = null;
      isInitialized = false;
      scanSuccess = false;
    }
  }
  }
