/*
 * Reads player health, a firing value, position, view angles and velocity from the running game
 * process and turns them into motion telemetry. Poll runs PollData at most every 10 ms, and
 * PollData writes into mNewInfo. Poll then snapshots that into mInfo, which consumers read.
 * Accelerations come from differencing filtered velocities over the measured poll interval. Health
 * loss and changes in the firing value add short sine shakes on top. If the process is missing or
 * any read throws, IsOnTrack drops to 0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Media3D;
using static PlatformCommon.Filter;
using PlatformCommon.ProcessMemory;
using static PlatformCommon.SignalGenerator;
using static PlatformCommon.TelemetryUtilities;
using Vector3f = PlatformCommon.ProcessMemory.ProcessMath.Vector3f;
using Vector2f = PlatformCommon.ProcessMemory.ProcessMath.Vector2f;

namespace TF2
{
	public class Telemetry
	{
		PlatformCommon.Interface.IModule mModule;
		private bool isInitialized;
		public bool IsInitialized => isInitialized;
		public PlatformCommon.TelemetryInfo Info => mInfo;
		public PlatformCommon.TelemetryInfo NewInfo => mNewInfo;
		private PlatformCommon.TelemetryInfo mInfo;
		private PlatformCommon.TelemetryInfo mNewInfo;
		private Stopwatch mFindWatch = Stopwatch.StartNew();

		private Stopwatch mIntervalWatch = Stopwatch.StartNew();
		private Stopwatch mPacketWatch = Stopwatch.StartNew();
		private Stopwatch mAfter = Stopwatch.StartNew();

		private bool mResetVelocity;

		private List<PlatformCommon.TelemetryInfo> mLastInfos = new List<PlatformCommon.TelemetryInfo>();
		private long mScanPointer;
		private bool mScanSuccess = false;
		private double mPitchLast;
		private double mRollLast;
		private double mYawLast;

		private WeightedAverage mLiveFilter = new WeightedAverage(10, 0.9);

		#region pos
		private double mPositionXEst;
		private double mPositionYEst;
		private double mPositionZEst;

		private double mPositionXLast;
		private double mPositionYLast;
		private double mPositionZLast;

		private WeightedAverage mPositionXFilter = new WeightedAverage(10, 0.9);
		private WeightedAverage mPositionYFilter = new WeightedAverage(10, 0.9);
		private WeightedAverage mPositionZFilter = new WeightedAverage(10, 0.9);
		#endregion

		#region veltest

		private double mVelocityTestXLast;
		private double mVelocityTestYLast;
		private double mVelocityTestZLast;
		#endregion

		#region vel

		private double mVelocityXLast;
		private double mVelocityYLast;
		private double mVelocityZLast;

		private double mVelocityXLastAfter;
		private double mVelocityYLastAfter;
		private double mVelocityZLastAfter;

		private double mVelocityXEst;
		private double mVelocityYEst;
		private double mVelocityZEst;

		private WeightedAverage mVelocityXFilter = new WeightedAverage(10, 0.9);
		private WeightedAverage mVelocityYFilter = new WeightedAverage(10, 0.9);
		private WeightedAverage mVelocityZFilter = new WeightedAverage(10, 0.9);
		#endregion

		#region acc
		private double mLateralEst;
		private double mLongitudinalEst;
		private double mLongitudinalLast;
		private double mVerticalEst;

		private WeightedAverage mLateralFilter = new WeightedAverage(10, 0.9);
		private WeightedAverage mLongitudinalFilter = new WeightedAverage(10, 0.9);
		private WeightedAverage mVerticalFilter = new WeightedAverage(10, 0.9);
		#endregion
		#region pos
		private double mStartXPos;
		private double mStartYPos;
		#endregion

		private double mHealthShieldLast;
		private double mShootLast;

		private MaxNative mHealthDeltaMax = new MaxNative(20);
		private MaxNative mShootDeltaMax = new MaxNative(20);

		private PlatformCommon.SmoothSignalGenerator mSignalGenerator = new PlatformCommon.SmoothSignalGenerator();
		private PlatformCommon.SmoothSignalGenerator mShootSignalGenerator = new PlatformCommon.SmoothSignalGenerator();

		private double mFrame;

		private double mFrameSkip = 0;
		private const double mWeightLive = 0.9;

		private bool mLaunchTunnel = false;

		private Stopwatch mWatch;

		private RTCarInfo mCarInfo;
		private Vector3f mPosition;
		private Vector2f mOri;
		private Vector3f mSpeed;
		private Vector2f mAccel;

		private Stopwatch mShootWatch = Stopwatch.StartNew();
		/// <summary>
		/// mWatch starts here, so the first PollData call measures its interval from construction
		/// time.
		/// </summary>
		public Telemetry(PlatformCommon.Interface.IModule module, string key)
		{
			mModule = module;
			isInitialized = false;
			mInfo = new PlatformCommon.TelemetryInfo(key);
			mNewInfo = new PlatformCommon.TelemetryInfo(key);
			mWatch = new Stopwatch();
			mWatch.Start();
		}


		public void StartUp()
		{
			try
			{
				// If the process is not found, the module stays uninitialized. PollData keeps
				// retrying the search on its own.
				ProcessMemory.Find(mModule.ProcessName);

				isInitialized = true;
			}
			catch (Exception)
			{
				isInitialized = false;
			}


		}

		/// <summary>
		/// Makes the next acceleration estimate start from the current filtered velocity, so that
		/// step produces no jump.
		/// </summary>
		private void ResetVelocityFilter()
		{
			mVelocityXLast = mVelocityXEst;
			mVelocityYLast = mVelocityYEst;
			mVelocityZLast = mVelocityZEst;
		}

		public void PollData()
		{
			if (ProcessMemory.IsRunning)
			{
				try
				{
					// The module base is looked up once and reused until the process goes away or
					// ShutDown clears the flag.
					if (!mScanSuccess)
					{
						mScanPointer = ProcessMemory.GetModuleOffset32("server.dll");
						mScanSuccess = true;
					}


					// Player data is read at fixed offsets from the module base. Every later read
					// is relative to playerPointer.
					long playerBase = ProcessMemory.GetUInt(mScanPointer + 10250124);
					long playerPointer = playerBase + 656;

					// Polls per second from the time since the last poll. For example, 10 ms gives
					// 100, which scales velocity differences into rates.
					mFrameSkip = (1000.0 / mWatch.Elapsed.TotalMilliseconds);

					
					mWatch.Restart();

					int health = ProcessMemory.GetInt(playerPointer - 412);
					float shoot = ProcessMemory.GetFloat(playerPointer + 3664, false);

					double healthDelta = (health - mHealthShieldLast);
					mHealthShieldLast = health;

					double shootDelta = 0;
					// Any change in the value counts as a shot. It adds a fixed 20 and restarts
					// the shot clock, so each sine starts from time zero.
					if (shoot != mShootLast)
					{
						shootDelta += 20;
						mShootWatch.Restart();
					}

					mShootLast = shoot;

					// This checks the previous poll's state, so the first successful poll after an
					// outage zeroes both deltas. This keeps a stale mHealthShieldLast from turning
					// into a false hit.
					if (mNewInfo.IsOnTrack == 0)
					{
						healthDelta = 0;
						shootDelta = 0;
					}

					// Health gains are dropped, and losses under 5 are ignored. For example, 100
					// to 70 gives deltaUp -30 and deltaLevelled 30, while a loss of 3 gives 0.
					double deltaUp = healthDelta > 0 ? 0 : healthDelta;


					double deltaLevelled = Math.Abs(deltaUp) < 5 ? 0 : Math.Abs(deltaUp);

					// The peak from mHealthDeltaMax is scaled by 0.01 and capped at 1, then
					// multiplied by a sine and by 2. A peak of 30 gives amplitude 0.6. The shot
					// shake works the same way: 20 times 5/1000 gives 0.1.
					var damageShake = (Math.Min(mHealthDeltaMax.Add(deltaLevelled) * 0.01, 1) * mSignalGenerator.Generate(EffectType.Sine, 400.0 / 60.0, 0, Environment.TickCount) * 2);
					var shotShake = (Math.Min(mShootDeltaMax.Add(Math.Abs(shootDelta)) * 5.0 / 1000.0, 1) * mShootSignalGenerator.Generate(EffectType.Sine, 40.0 / 18.0, 0, mShootWatch.ElapsedMilliseconds) * 2);

					// Raw bytes sized to the struct are copied into unmanaged memory and unpacked
					// into it. The buffer is then freed before the next read.
					int sz = Marshal.SizeOf(mPosition);
					byte[] bytes = ProcessMemory.GetBytes(playerPointer, sz);
					IntPtr buffer = Marshal.AllocHGlobal(bytes.Length);
					Marshal.Copy(bytes, 0, buffer, bytes.Length);
					mPosition = (Vector3f)Marshal.PtrToStructure(buffer, typeof(Vector3f));
					Marshal.FreeHGlobal(buffer);


					sz = Marshal.SizeOf(mOri);
					bytes = ProcessMemory.GetBytes(playerPointer + 2780, sz);
					buffer = Marshal.AllocHGlobal(bytes.Length);
					Marshal.Copy(bytes, 0, buffer, bytes.Length);
					mOri = (Vector2f)Marshal.PtrToStructure(buffer, typeof(Vector2f));
					Marshal.FreeHGlobal(buffer);

					sz = Marshal.SizeOf(mSpeed);
					bytes = ProcessMemory.GetBytes(playerPointer + 12, sz);
					buffer = Marshal.AllocHGlobal(bytes.Length);
					Marshal.Copy(bytes, 0, buffer, bytes.Length);
					mSpeed = (Vector3f)Marshal.PtrToStructure(buffer, typeof(Vector3f));
					Marshal.FreeHGlobal(buffer);




					mNewInfo.PositionX = mPosition.X;
					mNewInfo.PositionY = mPosition.Y;
					mNewInfo.PositionZ = mPosition.Z;

					// Pitch is negated and the angles are converted to radians. Roll is never set
					// here.
					mNewInfo.Pitch = -DegToRad(mOri.X);
					mNewInfo.Yaw = DegToRad(mOri.Y);


					// Pitch and roll angles are 0, so the group only rotates the velocity about Z
					// by the yaw, in degrees. Reading the combined matrix's offset gives that
					// rotated vector.
					Transform3DGroup transformMatrix = new Transform3DGroup();
					transformMatrix.Children.Clear();

					AxisAngleRotation3D pitchRotation = new AxisAngleRotation3D(new Vector3D(1, 0, 0), 0);
					AxisAngleRotation3D rollRotation = new AxisAngleRotation3D(new Vector3D(0, 1, 0), 0);
					AxisAngleRotation3D yawRotation = new AxisAngleRotation3D(new Vector3D(0, 0, 1), mOri.Y);




					// The game's X and Y velocity components are swapped before rotation.
					Vector3D velocity = new Vector3D(mSpeed.Y, mSpeed.X, mSpeed.Z);


					transformMatrix.Children.Add(new TranslateTransform3D(velocity));
					transformMatrix.Children.Add(new RotateTransform3D(pitchRotation));
					transformMatrix.Children.Add(new RotateTransform3D(rollRotation));
					transformMatrix.Children.Add(new RotateTransform3D(yawRotation));



					mNewInfo.VelocityX = transformMatrix.Value.OffsetX * 0.01;
					mNewInfo.VelocityY = transformMatrix.Value.OffsetY * 0.01;
					mNewInfo.VelocityZ = transformMatrix.Value.OffsetZ * 0.01;


					mVelocityXEst = mVelocityXFilter.Add(mNewInfo.VelocityX);
					mVelocityYEst = mVelocityYFilter.Add(mNewInfo.VelocityY);
					mVelocityZEst = mVelocityZFilter.Add(mNewInfo.VelocityZ);


					// Change in filtered velocity times polls per second. For example, 0.05 at 100
					// polls per second gives 5, which is halved to 2.5 before filtering.
					mLateralEst = (mVelocityXEst - mVelocityXLast) * mFrameSkip;
					mLongitudinalEst = (mVelocityYEst - mVelocityYLast) * mFrameSkip;
					mVerticalEst = (mVelocityZEst - mVelocityZLast) * mFrameSkip;

					mVelocityXLast = mVelocityXEst;
					mVelocityYLast = mVelocityYEst;
					mVelocityZLast = mVelocityZEst;

					
					// Damage shake goes into lateral and longitudinal. Shot shake goes into
					// longitudinal only.
					mNewInfo.Lateral = MS2ToGee(mLateralFilter.Add(mLateralEst * 0.5)) + damageShake;
					mNewInfo.Longitudinal = MS2ToGee(mLongitudinalFilter.Add(mLongitudinalEst * 0.5)) + shotShake + damageShake;
					mNewInfo.Vertical = MS2ToGee(mVerticalFilter.Add(mVerticalEst * 0.5));

					

					mNewInfo.IsOnTrack = 1;

					mNewInfo.PacketTime = mPacketWatch.ElapsedMilliseconds;
					
					
				}
				catch (Exception)
				{
					// Any failed read marks the data invalid but keeps the last values.
					mNewInfo.IsOnTrack = 0;
				}

			}
			else
			{
				// While the game is not running, the search is retried at most once per second.
				// Clearing mScanSuccess forces a fresh module lookup once the game is found.
				if (mFindWatch.Elapsed.TotalSeconds > 1)
				{
					PlatformCommon.ProcessMemory.ProcessMemory.Find(mModule.ProcessName);
					mFindWatch.Restart();
				}

				mNewInfo.IsOnTrack = 0;

				mScanSuccess = false;

			}


		}

		public void Poll()
		{
			// Skipped calls still republish the last data, so Info refreshes on every call.
			if (mAfter.Elapsed.TotalMilliseconds >= 10)
			{
				PollData();
				mAfter.Restart();

			}

			// Info becomes a separate object built from mNewInfo, so later writes in PollData do
			// not touch it.
			mInfo = new PlatformCommon.TelemetryInfo(mNewInfo);


		}

		public void ShutDown()
		{
			// Clearing mScanSuccess makes the next successful poll look up the module base again.
			isInitialized = false;
			mScanSuccess = false;

		}


		/// <summary>
		/// Twelve sequential floats, the first three named as a position.
		/// </summary>
		public struct RTCarInfo
		{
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
		}
	}
}
