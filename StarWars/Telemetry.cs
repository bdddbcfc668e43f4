/*
 * Reads a craft's pose and motion from another process's memory and turns them into telemetry
 * frames with orientation, position, velocity, acceleration in g and slip angle. PollData first
 * finds three anchor addresses by byte-pattern search. Every five seconds it walks pointer chains
 * from them to reach a physics block, a time value and a vehicle id. On each call it reads the
 * physics block and derives the outputs. A frame is produced only when the read time value
 * changes, and the step between successive times is used for all derivatives. Poll runs PollData
 * and then publishes a copy of newInfo as Info, while Options receives status text on most paths.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

using PlatformCommon;
using PlatformCommon.ProcessMemory;
using static PlatformCommon.ProcessMemory.ProcessMath;

using System.Windows.Media.Media3D;

namespace StarWars
{
  public class Telemetry
  {
    private Boolean mGameRan = false;

    private Boolean isInitialized;

    public Boolean IsInitialized { get { return isInitialized; } }

    /// <summary>
    /// Set only once all three pattern searches succeed. Cleared when the process is gone or when
    /// the resolved chain yields zero.
    /// </summary>
    private Boolean mPointerLocked = false;
    private int mModeLast = 0;

    private long mPointer;
    private long mPointerTime;

    private long mPointerID;

    /// <summary>
    /// Anchor addresses found by pattern search; the pointer chains in PollData start from these.
    /// </summary>
    private long mPointerTable;
    private long mPointerATST;

    /// <summary>
    /// Addresses resolved from the anchors, refreshed at most every five seconds in PollData and
    /// reused on the polls in between.
    /// </summary>
    private long resultATST = 0;
    private long resultPHYS = 0;
    private long resultPHYSI = 0;
    private long resultID = 0;
    private long resultTABLE = 0;
    private long resultTime = 0;
    /// <summary>
    /// Starts running at construction, so the first chain walk happens only once five seconds have
    /// passed since then.
    /// </summary>
    private Stopwatch resultWatch = Stopwatch.StartNew();
    private Stopwatch findWatch = Stopwatch.StartNew();
    /// <summary>
    /// Restarted only when game time advances, so its elapsed time is the length of the current
    /// stall.
    /// </summary>
    private Stopwatch sessionWatch = Stopwatch.StartNew();
    private TelemetryInfo info;
    private TelemetryInfo newInfo;

    public TelemetryInfo Info { get { return info; } }
    public TelemetryInfo NewInfo { get { return newInfo; } }

    public Options Options;

    private double mPitchLast = 0.0;
    private double mRollLast = 0.0;
    private double mYawLast = 0.0;

    private float posLast = 0f;

    private double mPositionXLast = 0;
    private double mPositionYLast = 0;
    private double mPositionZLast = 0;

    private double mVelocityXLast = 0;
    private double mVelocityYLast = 0;
    private double mVelocityZLast = 0;
    /// <summary>
    /// Last weighted velocity, differenced against the next read. It starts as the zero vector, so
    /// the first frame's acceleration is measured from rest.
    /// </summary>
    private Vector3D mVelocityLast;

    private double mVelocityXEst = 0;
    private double mVelocityYEst = 0;
    private double mVelocityZEst = 0;

    private double mLateralEst = 0;
    private double mLongitudinalEst = 0;
    private double mVerticalEst = 0;

    private Filter.TrapezoidalTrajectory mVelocityXFilter = new Filter.TrapezoidalTrajectory();
    private Filter.TrapezoidalTrajectory mVelocityYFilter = new Filter.TrapezoidalTrajectory();
    private Filter.TrapezoidalTrajectory mVelocityZFilter = new Filter.TrapezoidalTrajectory();
    private Filter.TrapezoidalTrajectory mLateralFilter = new Filter.TrapezoidalTrajectory();
    private Filter.TrapezoidalTrajectory mLongitudinalFilter = new Filter.TrapezoidalTrajectory();
    private Filter.TrapezoidalTrajectory mVerticalFilter = new Filter.TrapezoidalTrajectory();

    private double mFrame = 0;
    private double mFrameSkip = 0;
    /// <summary>
    /// Scale applied to every velocity before it is reported or differenced; for example, a raw 8
    /// becomes 2.
    /// </summary>
    private const double mWeight = 0.25;

    private Stopwatch mWatch;
    /// <summary>
    /// Game time of the last frame; subtracting it from the next time gives deltaTime.
    /// </summary>
    private double sessionTimeLast = 0;

    private RTCarInfo mCarInfo;
    private RTCarInfo2 mCarInfo2;
    private RTCarInfo3 mCarInfo3;
    private RTCarInfo4 mCarInfo4;

    public Telemetry(String key)
    {
      Options = new Options();

      info = new TelemetryInfo(key);
      newInfo = new TelemetryInfo(key);

      mWatch = new Stopwatch();

      mWatch.Start();

      mLateralFilter.SetSampleRate(1.0);
      mLongitudinalFilter.SetSampleRate(1.0);
      mVerticalFilter.SetSampleRate(1.0);

      mVelocityXFilter.SetSampleRate(1.0);
      mVelocityYFilter.SetSampleRate(1.0);
      mVelocityZFilter.SetSampleRate(1.0);

      mLateralFilter.Configure(100.0, 10000.0, 10000.0, true, true, true);
      mLongitudinalFilter.Configure(100.0, 10000.0, 10000.0, true, true, true);
      mVerticalFilter.Configure(100.0, 10000.0, 10000.0, true, true, true);

      mVelocityXFilter.Configure(100.0, 10000.0, 10000.0, true, true, true);
      mVelocityYFilter.Configure(100.0, 10000.0, 10000.0, true, true, true);
      mVelocityZFilter.Configure(100.0, 10000.0, 10000.0, true, true, true);
    }

    /// <summary>
    /// No process lookup happens here; PollData finds the process itself while it is not running.
    /// </summary>
    public void StartUp()
    {
      try
      {

        isInitialized = true;
      }
      catch (Exception)
      {
        isInitialized = false;
      }
    }

    /// <summary>
    /// Only the initialized flag is cleared; the pointer lock and the resolved addresses stay as
    /// they are.
    /// </summary>
    public void ShutDown()
    {
      try
      {
        isInitialized = false;
      }
      catch (Exception)
      {

      }
    }

    /// <summary>
    /// Status text cached from the last chain walk and appended on each locked poll, so the
    /// addresses still show between refreshes.
    /// </summary>
    string ptrSearch = String.Empty;

    /// <summary>
    /// strInfo collects status lines for Options. Any exception inside the body is caught and
    /// reported as off track, so a bad read in a pointer chain ends only the current poll.
    /// </summary>
    public void PollData()
    {
      int iTemp = 0;
      String strInfo = String.Empty;
      try
      {

        if (ProcessMemory.IsRunning)
        {

          strInfo += "Pointer Locked: " + mPointerLocked.ToString() + Environment.NewLine;

          if (!mPointerLocked)
          {
            // All three patterns must match before the lock is set: first pattern64b, then
            // pattern, then pattern64a, with each later search given the previous match.
            String pattern = "48 C7 04 C1 00 00 00 00 48 8B 1F 48 39 FB 74 22";
            String pattern64a = "89 45 A4 8B 44 24 28 89 45 B4 48 8B 05 ? ? ? ?";
            String pattern64b = "48 8B 0C C8 E8 ? ? ? ? 48 89 43 70 48 89 6B 78";

            long key = ProcessMemory.FindKey(pattern64b);
            if (key > 0)
            {
              // The four bytes just before the match are read as an int displacement and added to
              // the match. For example, a match at 0x1000 with displacement 0x200 gives a table
              // anchor of 0x1200.
              mPointerTable = (key + ProcessMemory.GetInt(key - 4));

              long key2 = ProcessMemory.FindKey(pattern, key);
              if (key2 > 0)
              {
                mPointerTime = key2 + ProcessMemory.GetInt(key2 - 4);

                long key3 = ProcessMemory.FindKey(pattern64a, key2);

                if (key3 > 0)
                {
                  // Here the displacement is read from the four bytes that end at offset3, which
                  // is key3 advanced by HexLen of the pattern, and it is added to offset3.
                  long offset3 = key3 + ProcessMemory.HexLen(pattern64a);
                  mPointerID = offset3 + ProcessMemory.GetInt(offset3 - 4);
                  mPointerLocked = true;
                }
              }

            }
          }
          else
          {
            // The pointer chains are re-walked at most every five seconds. Until the first walk,
            // resultID and resultTABLE are still zero, so the check below drops the lock and the
            // searches run again on the next poll.
            if (resultWatch.Elapsed.TotalSeconds > 5.0)
            {
              // Four dereferences from the time anchor give the base whose float at +48 is read as
              // game time below.
              long timePtr = ProcessMemory.GetLong(mPointerTime + 8L);
              long timePtr2 = ProcessMemory.GetLong(timePtr + 8L);
              long timeResult = ProcessMemory.GetLong(timePtr2 + 40L);
              long timeResult2 = ProcessMemory.GetLong(timeResult);

              resultTime = timeResult2;

              long tableResult = ProcessMemory.GetLong(mPointerTable);
              long gameResult = ProcessMemory.GetLong(tableResult + 0x240);
              long settingsResult = ProcessMemory.GetLong(gameResult + 0x50);

              resultTABLE = settingsResult;

              // resultID is both the start of the id walk below and one of the values in the zero
              // check that drops the lock.
              long id1 = ProcessMemory.GetLong(mPointerID);
              long id2 = ProcessMemory.GetLong(id1 + 0x58);
              resultID = id2;

              long id3 = ProcessMemory.GetLong(resultID + 8L);
              long id4 = ProcessMemory.GetLong(id3);
              long id5 = ProcessMemory.GetLong(id4 + 280L);
              // This 16-bit index selects an 8-byte slot in the array at id8; for example, index 3
              // reads id8 + 24.
              int idPtr = ProcessMemory.GetInt16(id5 + 0x60);
              long id6 = ProcessMemory.GetLong(resultID);
              long id7 = ProcessMemory.GetLong(id6 + 0x10);
              long id8 = ProcessMemory.GetLong(id7 + 0x130);
              long id9 = ProcessMemory.GetLong(id8 + (idPtr * 8));
              int id10 = ProcessMemory.GetInt(id9 + 0x58);
              vehicleID = ProcessMemory.GetInt(id9 + 192L);
              long physics = ProcessMemory.GetLong(id9 + 200L);
              // resultATST is read only when vehicleID equals 25.
              resultATST = physics + 1664;

              // Shift binds more loosely than addition, so this is (id10 * 9) << 4, which is id10
              // * 144; id10 = 2 gives 288.
              int atstPosition = id10 + (id10 * 8) << 4;

              long atst1 = ProcessMemory.GetLong(resultTABLE + 0x20);
              int atst2 = ProcessMemory.GetInt(atst1 + atstPosition + 104);

              // The looked-up value times 128 is added to the base at resultTABLE + 0xe0 to give
              // resultPHYS; for example, 3 gives an offset of 384.
              vehicleOffset = atst2 << 7;
              long iSharedExchange = ProcessMemory.GetLong(resultTABLE + 0xe0);
              resultPHYS = iSharedExchange + vehicleOffset;

              ptrSearch = String.Empty;
              ptrSearch = ptrSearch + "ATST Pointer: " + resultATST.ToString("X") + Environment.NewLine;
              ptrSearch = ptrSearch + "Phys Pointer: " + resultPHYS.ToString("X") + Environment.NewLine;
              ptrSearch = ptrSearch + "Time Pointer: " + resultTime.ToString("X") + Environment.NewLine;
              resultWatch.Restart();
            }

            strInfo += ptrSearch;

            strInfo = strInfo + "Veh Offset: " + vehicleOffset.ToString("X") + Environment.NewLine;
            strInfo = strInfo + "Veh ID: " + vehicleID.ToString("X") + Environment.NewLine;

            // A zero id or table means the chain is not resolved, so the lock is dropped and the
            // patterns are searched again.
            if (resultID == 0 || resultTABLE == 0)
            {
              mPointerLocked = false;
              newInfo.IsOnTrack = 0;
              if (this.Options != null)
                this.Options.UpdateData(strInfo);
              return;
            }

            // A vehicle id of zero reports off track but keeps the lock and the resolved
            // addresses.
            if (vehicleID == 0)
            {
              newInfo.IsOnTrack = 0;
              if (this.Options != null)
                this.Options.UpdateData(strInfo);
              return;
            }

            double auxTime = ProcessMemory.GetFloat(resultTime + 48);
            Boolean onTrack = true;

            // Unchanged time produces no new frame. IsOnTrack drops to zero only after a stall
            // longer than one second, so shorter stalls keep the previous value, and the rest of
            // newInfo stays as last written.
            if (auxTime == sessionTimeLast)
            {
              if (sessionWatch.Elapsed.TotalSeconds > 1.0)
              {
                newInfo.IsOnTrack = 0;
              }

              if (this.Options != null)
                this.Options.UpdateData(strInfo);

              return;

            }
            else
            {
              sessionWatch.Restart(); //only restart when time ticks
            }

            Boolean auxRunning = true;

            newInfo.IsOnTrack = Convert.ToByte(onTrack & auxRunning);

            // The early return above means deltaTime is never zero here. For example, times 10.00
            // and 10.02 give 0.02.
            double deltaTime = auxTime - sessionTimeLast;
            sessionTimeLast = auxTime;

            // Game time in whole milliseconds, truncated; 12.3456 s gives 12345.
            newInfo.PacketTime = (long)(auxTime * 1000);


            {

              // Get fills RTCarInfo4 in field order, starting at resultPHYS.
              mCarInfo4 = ProcessMemory.Get<RTCarInfo4>(resultPHYS);


              // Yaw, pitch and roll in radians, from closed-form quaternion formulas.
              newInfo.Yaw = Math.Atan2(2 * (mCarInfo4.Quat.X * mCarInfo4.Quat.Z + mCarInfo4.Quat.W * mCarInfo4.Quat.Y), mCarInfo4.Quat.W * mCarInfo4.Quat.W - mCarInfo4.Quat.Y * mCarInfo4.Quat.Y - mCarInfo4.Quat.X * mCarInfo4.Quat.X + mCarInfo4.Quat.Z * mCarInfo4.Quat.Z);
              newInfo.Pitch = -Math.Asin(-2 * (mCarInfo4.Quat.Y * mCarInfo4.Quat.Z - mCarInfo4.Quat.W * mCarInfo4.Quat.X));
              newInfo.Roll = Math.Atan2(2 * (mCarInfo4.Quat.Y * mCarInfo4.Quat.X + mCarInfo4.Quat.W * mCarInfo4.Quat.Z), mCarInfo4.Quat.W * mCarInfo4.Quat.W + mCarInfo4.Quat.Y * mCarInfo4.Quat.Y - mCarInfo4.Quat.X * mCarInfo4.Quat.X - mCarInfo4.Quat.Z * mCarInfo4.Quat.Z);

              newInfo.PositionX = mCarInfo4.Pos.X;
              newInfo.PositionY = mCarInfo4.Pos.Y;
              newInfo.PositionZ = mCarInfo4.Pos.Z;

              // Game Z goes to VelocityY and game Y goes to VelocityZ, each multiplied by mWeight.
              // For example, Vel (4, 8, 12) gives 1, 3, 2.
              newInfo.VelocityX = mCarInfo4.Vel.X * mWeight;
              newInfo.VelocityY = mCarInfo4.Vel.Z * mWeight;
              newInfo.VelocityZ = mCarInfo4.Vel.Y * mWeight;

              var matrix2 = new Transform3DGroup();

              // AxisAngleRotation3D takes degrees. Roll and yaw are negated; pitch is not.
              var xRot = new AxisAngleRotation3D(new Vector3D(1, 0, 0), TelemetryUtilities.RadToDeg(-newInfo.Roll));
              var yRot = new AxisAngleRotation3D(new Vector3D(0, 1, 0), TelemetryUtilities.RadToDeg(-newInfo.Yaw));
              var zRot = new AxisAngleRotation3D(new Vector3D(0, 0, 1), TelemetryUtilities.RadToDeg(newInfo.Pitch));

              // Acceleration is the change in weighted velocity divided by deltaTime; a change of
              // 0.5 over 0.02 s gives 25. mVelocityLast must be updated after this line, or the
              // difference would always be zero.
              var trans = (mCarInfo4.Vel.ToVector3D() * mWeight - mVelocityLast) / deltaTime;
              mVelocityLast = mCarInfo4.Vel.ToVector3D() * mWeight;

              //Apply Rotation
              matrix2.Children.Clear();
              // The translation is added first, so the combined matrix's offset is the
              // acceleration vector rotated by pitch about Z, then by yaw about Y, then by roll
              // about X. Only that offset is read.
              matrix2.Children.Add(new TranslateTransform3D(trans));
              matrix2.Children.Add(new RotateTransform3D(zRot));
              matrix2.Children.Add(new RotateTransform3D(yRot));
              matrix2.Children.Add(new RotateTransform3D(xRot));

              // The X offset becomes lateral, the Z offset becomes longitudinal and the Y offset
              // becomes vertical.
              newInfo.Lateral = TelemetryUtilities.MS2ToGee(matrix2.Value.OffsetX);
              newInfo.Longitudinal = TelemetryUtilities.MS2ToGee(matrix2.Value.OffsetZ);
              newInfo.Vertical = TelemetryUtilities.MS2ToGee(matrix2.Value.OffsetY);

              {
                // At zero magnitude the unit components are NaN. The magnitude test below then
                // picks zero, so NaN does not reach SlipAngle.
                double tempMagnitude = Math.Sqrt(newInfo.VelocityX * newInfo.VelocityX + newInfo.VelocityY * newInfo.VelocityY + newInfo.VelocityZ * newInfo.VelocityZ);
                double tempVelocityX = newInfo.VelocityX / tempMagnitude;
                double tempVelocityY = newInfo.VelocityY / tempMagnitude;
                double tempVelocityZ = newInfo.VelocityZ / tempMagnitude;

                // Slip is faded in with speed: magnitude 5 gives a scale of 0.5, and magnitude 10
                // or more gives 1.
                double tempScale = Math.Min(1.0, tempMagnitude * 0.1);
                // Slip is the negated difference between yaw and the heading of the velocity taken
                // from X over Z. It is kept only above magnitude 1 and within a quarter turn
                // either way.
                double tempSlip = -TelemetryUtilities.SubtractRadian(newInfo.Yaw, Math.Atan2(tempVelocityX, tempVelocityZ));

                if (tempMagnitude > 1.0 && Math.Abs(tempSlip) < 1.5707963267948966)
                  newInfo.SlipAngle = tempSlip * tempScale;
                else
                  newInfo.SlipAngle = 0;
              }

              // For vehicle id 25, the pose and motion computed above are overwritten with values
              // derived from the matrix at resultATST.
              if (vehicleID == 25)
              {

                Matrix4x4f Ma;
                Ma = new Matrix4x4f();

                Ma = ProcessMemory.Get<Matrix4x4f>(resultATST);

                // Angles in radians come from matrix elements via atan2, and the fourth row gives
                // position.
                newInfo.Yaw = Math.Atan2(Ma.m11, Ma.m13);
                newInfo.Roll = Math.Atan2(Ma.m12, Math.Sqrt(Ma.m11 * Ma.m11 + Ma.m13 * Ma.m13));
                newInfo.Pitch = Math.Atan2(Ma.m32, Math.Sqrt(Ma.m31 * Ma.m31 + Ma.m33 * Ma.m33));

                newInfo.PositionX = Ma.m41;
                newInfo.PositionY = Ma.m42;
                newInfo.PositionZ = Ma.m43;

                // Velocity is the position change over deltaTime times mWeight, with position Y
                // feeding VelocityZ and position Z feeding VelocityY. The first frame differences
                // against the zero starting values.
                newInfo.VelocityX = (newInfo.PositionX - mPositionXLast) / deltaTime * mWeight;
                newInfo.VelocityZ = (newInfo.PositionY - mPositionYLast) / deltaTime * mWeight;
                newInfo.VelocityY = (newInfo.PositionZ - mPositionZLast) / deltaTime * mWeight;

                mPositionXLast = newInfo.PositionX;
                mPositionYLast = newInfo.PositionY;
                mPositionZLast = newInfo.PositionZ;

                // mVerticalEst uses VelocityY and mLongitudinalEst uses VelocityZ. trans below is
                // therefore built as lateral, vertical, longitudinal to line up with the X, Y and
                // Z offsets.
                mLateralEst = (newInfo.VelocityX - mVelocityXLast) / deltaTime;
                mVerticalEst = (newInfo.VelocityY - mVelocityYLast) / deltaTime;
                mLongitudinalEst = (newInfo.VelocityZ - mVelocityZLast) / deltaTime;

                // These are stored after the differences above; storing them first would make
                // every acceleration zero.
                mVelocityXLast = newInfo.VelocityX;
                mVelocityYLast = newInfo.VelocityY;
                mVelocityZLast = newInfo.VelocityZ;

                matrix2 = new Transform3DGroup();

                xRot = new AxisAngleRotation3D(new Vector3D(1, 0, 0), TelemetryUtilities.RadToDeg(-newInfo.Roll));
                yRot = new AxisAngleRotation3D(new Vector3D(0, 1, 0), TelemetryUtilities.RadToDeg(-newInfo.Yaw));
                zRot = new AxisAngleRotation3D(new Vector3D(0, 0, 1), TelemetryUtilities.RadToDeg(newInfo.Pitch));

                trans = new Vector3D(mLateralEst, mVerticalEst, mLongitudinalEst);
                mVelocityLast = mCarInfo4.Vel.ToVector3D();

                matrix2.Children.Clear();
                matrix2.Children.Add(new TranslateTransform3D(trans));
                matrix2.Children.Add(new RotateTransform3D(zRot));
                matrix2.Children.Add(new RotateTransform3D(yRot));
                matrix2.Children.Add(new RotateTransform3D(xRot));

                newInfo.Lateral = TelemetryUtilities.MS2ToGee(matrix2.Value.OffsetX);
                newInfo.Longitudinal = TelemetryUtilities.MS2ToGee(matrix2.Value.OffsetZ);
                newInfo.Vertical = TelemetryUtilities.MS2ToGee(matrix2.Value.OffsetY);
              }
            }

          }


        }
        else
        {
          // With the process absent, the lookup runs at most once per second and tries the second
          // name only if the first is not found. In this branch the lock is always dropped.
          strInfo += "Process: Not Found" + Environment.NewLine;

          //redetect process
          if (findWatch.Elapsed.TotalSeconds > 1)
          {
            ProcessMemory.Find("STAR WARS Battlefront");
            if (!ProcessMemory.IsRunning)
              ProcessMemory.Find("STAR WARS Squadrons");
            findWatch.Restart();
          }

          mPointerLocked = false;
          newInfo.IsOnTrack = 0;
        }

        // Reached on the search path, on the process-absent path and after a locked frame that did
        // not return early; the exception path skips it.
        if (this.Options != null)
          this.Options.UpdateData(strInfo);

      }
      catch (Exception)
      {
        // The frame is marked off track, and the rest of newInfo keeps its last values.
        newInfo.IsOnTrack = 0;
      }
    }

    /// <summary>
    /// Reads on every call with no rate limit, then publishes a copy, so an Info already handed to
    /// a consumer does not change under later polls.
    /// </summary>
    public void Poll()
    {
      PollData();
      info = new TelemetryInfo(newInfo);
    }

    private int vehicleID;

    private int vehicleOffset;

    /// <summary>
    /// Transforms one basis vector (0 for X, 1 for Y, 2 for Z) by the matrix and returns the angle
    /// between it and the result, in degrees as Vector3D.AngleBetween gives. Any other axis leaves
    /// the zero vector.
    /// </summary>
    public double GetAngle(int axis, Matrix3D matrix)
    {
      Vector3D vector;
      vector = new Vector3D();

      switch (axis)
      {
        case 0:
          vector = new Vector3D(1, 0, 0);
          break;
        case 1:
          vector = new Vector3D(0, 1, 0);
          break;
        case 2:
          vector = new Vector3D(0, 0, 2);
          break;
      }

      var vector2 = Vector3D.Multiply(vector, matrix);
      var angle = Vector3D.AngleBetween(vector, vector2);
      return angle;
    }

    /// <summary>
    /// Sequential layout with Pack = 1 places the fields back to back with no padding, so each
    /// struct maps onto consecutive floats read from memory.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
    public struct RTCarInfo
    {
      public float m11;
      public float m12;
      public float m13;
      public float m14;
      public float m21;
      public float m22;
      public float m23;
      public float m24;
      public float m31;
      public float m32;
      public float m33;
      public float m34;
      public float m41;
      public float m42;
      public float m43;
      public float m44;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
    public struct RTCarInfo2
    {

      public float mPosX;
      public float mPosY;
      public float mPosZ;
      public float mPosW;

      public float mQuatY;
      public float mQuatX;
      public float mQuatZ;
      public float mQuatW;

      public float mUnk1;
      public float mUnk2;
      public float mUnk3;
      public float mUnk4;
      public float mUnk5;
      public float mUnk6;
      public float mUnk7;
      public float mUnk8;

      public float mSpdX;
      public float mSpdY;
      public float mSpdZ;

      public float mSpnX;
      public float mSpnY;
      public float mSpnZ;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
    public struct RTCarInfo3
    {
      public float mQuatY;
      public float mQuatX;
      public float mQuatZ;
      public float mQuatW;

      public float mPosX;
      public float mPosY;
      public float mPosZ;
      public float mPosW;

      public float mSpdX;
      public float mSpdY;
      public float mSpdZ;
      public float mSpdW;

      public float mSpnX;
      public float mSpnY;
      public float mSpnZ;
      public float mSpnW;
    }

    /// <summary>
    /// Read at resultPHYS by Get in this field order: Pos, Quat, two unnamed vectors, Vel, Spin.
    /// Reordering the fields changes which bytes each field receives.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]

    public struct RTCarInfo4
    {
      public Vector4f Pos;
      public Quaternionf Quat;
      public Vector4f Unk1;
      public Vector4f Unk2;
      public Vector4f Vel;
      public Vector4f Spin;

    }
  }
}
