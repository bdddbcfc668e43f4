/*
 * Reads car motion telemetry from the wmn5r process's memory and fills mNewInfo, with mInfo as the
 * snapshot callers read. Poll runs PollData at most once per 10 ms, then rebuilds mInfo from
 * mNewInfo on every call. PollData follows pointers at fixed offsets from the main module, scales
 * the raw values, and sends a status text to Options when one is set. StartUp makes the first
 * process search, and PollData searches again about once a second while the process is missing.
 */
using System;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Collections.Generic;
using System.IO.Pipes;
using PlatformCommon.ProcessMemory;
using PlatformCommon;

namespace WMMT5
{
	public class Telemetry
	{
		// Constructor
		public Telemetry( PlatformCommon.Interface.IModule module, string key )
		{
			mModule = module;
			isInitialized = false;
			mInfo = new TelemetryInfo( key );
			mNewInfo = new TelemetryInfo( key );
			mWatch = new Stopwatch();
			mWatch.Start();
		}

		public bool IsInitialized
		{
			get { return isInitialized; }
		}
		public TelemetryInfo Info
		{
			get { return mInfo; }
		}

		public TelemetryInfo NewInfo
		{
			get { return mNewInfo; }
		}

		private PlatformCommon.Interface.IModule mModule = null;
		private bool isInitialized;
		private TelemetryInfo mInfo;			// Last info
		private TelemetryInfo mNewInfo;			// Info being filled in
		public Options Options = null;

		/// <summary>
		/// Limits repeated process searches in PollData to one per second.
		/// </summary>
		Stopwatch mFindWatch = Stopwatch.StartNew();
		Stopwatch mIntervalWatch = Stopwatch.StartNew();
		Stopwatch mPacketWatch = Stopwatch.StartNew();
		/// <summary>
		/// Gates PollData in Poll to at most one run every 10 ms.
		/// </summary>
		Stopwatch mAfter = Stopwatch.StartNew();
		Stopwatch mWatch;
		/// <summary>
		/// Measures how long the session time read from the car has stayed unchanged.
		/// </summary>
		Stopwatch mSessionWatch = Stopwatch.StartNew();

		List<TelemetryInfo> mLastInfos = new List<TelemetryInfo>();

		MemoryMappedFile mFileMap = null;
		MemoryMappedViewAccessor mFileMapView = null;

		public struct RTCarInfo
		{
			public ProcessMath.Quaternionf quat;
			public float velX;
			public float velY;
			public float velZ;
			public float posX;
			public float posY;
			public float posZ;
		};

		private struct RTCarSpin
		{
			public ProcessMath.Vector3f vec;
			public ProcessMath.Quaternionf quat;
		};

		RTCarInfo mCarInfo = new RTCarInfo();
		RTCarSpin mCarSpin = new RTCarSpin();
		/// <summary>
		/// Session time from the previous PollData run, compared to spot a stalled clock.
		/// </summary>
		double sessionTimeLast = 0;
		/// <summary>
		/// If Find throws, isInitialized stays false; PollData still retries the search later.
		/// </summary>
		public void StartUp()
		{
			try
			{
				PlatformCommon.ProcessMemory.ProcessMemory.Find(mModule.ProcessName);
				isInitialized = true;
			}
			catch (Exception)
			{
				isInitialized = false;
			}
		}
		public void PollData()
		{
			string str = string.Empty;
			if( ProcessMemory.IsRunning )
			{
				str += "Process: Found" + Environment.NewLine;

				// A failed read ends the update early. Fields set before it keep their new values,
				// the rest keep earlier ones, and the status text still reaches Options.
				try
				{
					// Calculate fps
					double fps = 1000.0f / mWatch.Elapsed.TotalMilliseconds;
					mWatch.Restart();

					// Addresses come from the main module base plus fixed offsets. The chassis
					// pointer is followed three more times: ptrChassisA3 = *(*(*(*(base +
					// 0x191DEA0) + 8) + 8)).
					long ptrCar				= ProcessMemory.GetLong( ProcessMemory.GetMainModuleOffset() + 0x199A450 );
					long ptrTime			= ProcessMemory.GetLong( ProcessMemory.GetMainModuleOffset() + 0x199A468 );
					long ptrChassisA1Main	= ProcessMemory.GetLong( ProcessMemory.GetMainModuleOffset() + 0x191DEA0 );
					long ptrBase			= ProcessMemory.GetLong( ptrChassisA1Main + 0x08 );
					long ptrMainA1			= ProcessMemory.GetLong( ptrBase + 0x08 );
					long ptrChassisA3		= ProcessMemory.GetLong( ptrMainA1 ); // CarInfo

					str += "Car Pointer: " + ptrCar.ToString( "X" ) + Environment.NewLine;
					str += "Time Pointer: " + ptrTime.ToString( "X" ) + Environment.NewLine;
					str += "Chassis Main Pointer: " + ptrChassisA1Main.ToString( "X" ) + Environment.NewLine;
					str += "Chassis 1 Pointer: " + ptrBase.ToString( "X" ) + Environment.NewLine;
					str += "Chassis 2 Pointer: " + ptrMainA1.ToString( "X" ) + Environment.NewLine;
					str += "Chassis 3 Pointer: " + ptrChassisA3.ToString( "X" ) + Environment.NewLine;

					// Car reset
					if( ptrCar == 0 )
					{
						if( Options != null )
							Options.UpdateData( str );

						mNewInfo.IsOnTrack = 0;
						return;
					}

					// Check if session time is moving
					double time = ProcessMemory.GetFloat( ptrCar + 0x2E4, false );
					bool timeRunning = true;
					// The clock counts as stopped only when it is unchanged for over a second. For
					// example, time held at 12.5 for 1.2 s sets IsOnTrack to 0, while any change
					// restarts the watch.
					if( time == sessionTimeLast )
					{
						if( mSessionWatch.Elapsed.TotalSeconds > 1.0 )
							timeRunning = false;
					}
					else
					{
						mSessionWatch.Restart();
					}

					mNewInfo.IsOnTrack = Convert.ToByte( timeRunning );
					sessionTimeLast = time;
					
					// Seconds become milliseconds, so 12.5 gives 12500.
					mNewInfo.PacketTime = (long)( time * 1000.0 );
					ProcessMath.Vector3f vecRad = new ProcessMath.Vector3f();
					vecRad = ProcessMemory.Get<ProcessMath.Vector3f>( ptrChassisA3 + 0x1A0 );
					ProcessMath.Vector3f vecEuler = new ProcessMath.Vector3f();
					vecEuler = ProcessMemory.Get<ProcessMath.Vector3f>( ptrChassisA3 + 0x180 );
					// Calculate euler angle on my own
					mNewInfo.Pitch = Math.Atan2( vecRad.Y, Math.Sqrt( vecRad.X * vecRad.X + vecRad.Z * vecRad.Z ) );
					mNewInfo.Roll = Math.Atan2( vecEuler.Y, Math.Sqrt( vecEuler.X * vecEuler.X + vecEuler.Z * vecEuler.Z ) );
					mNewInfo.Yaw = Math.Atan2( vecEuler.X, vecEuler.Z );

					ProcessMath.Vector3f lacc = new ProcessMath.Vector3f();
					lacc = ProcessMemory.Get<ProcessMath.Vector3f>( ptrCar + 0x87C );
					// Raw values are negated and scaled by 0.0001, so lacc.Z = 5000 gives Lateral
					// -0.5.
					mNewInfo.Lateral = ( -lacc.Z * 0.0001 );
					mNewInfo.Longitudinal = ( -lacc.Y * 0.0001 );
					mNewInfo.Vertical = ( -ProcessMemory.GetFloat( ptrCar + 0x854, false ) * 0.0001 );

					ProcessMath.Vector3f trackdat = new ProcessMath.Vector3f();
					trackdat = ProcessMemory.Get<ProcessMath.Vector3f>( ptrCar + 0xBB8 );
					// Y and Z swap places here, and each is scaled by 0.0014, so 1000 becomes 1.4.
					mNewInfo.VelocityX = trackdat.X * 0.0014;
					mNewInfo.VelocityY = trackdat.Z * 0.0014;
					mNewInfo.VelocityZ = trackdat.Y * 0.0014;

					// Spin
					mNewInfo.SpinX = -ProcessMemory.GetFloat( ptrCar + 0x804, false );
					mNewInfo.SpinY = -ProcessMemory.GetFloat( ptrCar + 0x7CC, false );
					mNewInfo.SpinZ = ProcessMemory.GetFloat( ptrCar + 0x898, false );

					// Shifting
					mNewInfo.Gear = ProcessMemory.GetInt( ptrCar + 0x398 ) + 1;
					mNewInfo.RPM = ProcessMemory.GetFloat( ptrCar + 0xD8C, false );
				}
				catch( Exception )
				{
				}
			}
			else
			{
				str += "Process: Not Found" + Environment.NewLine;

				// The process is sought again at most once per second while it is missing.
				if( mFindWatch.Elapsed.TotalSeconds > 1.0 )
				{
					PlatformCommon.ProcessMemory.ProcessMemory.Find(mModule.ProcessName);
					mFindWatch.Restart();
				}

				mNewInfo.IsOnTrack = 0;
			}

			if( Options != null )
				Options.UpdateData( str );
			return;
		}
		/// <summary>
		/// mInfo is rebuilt from mNewInfo on every call, even when the 10 ms gate skips PollData.
		/// </summary>
		public void Poll()
		{
			// 100hz
			if( mAfter.Elapsed.TotalMilliseconds >= 10.0 )
			{
				PollData();
				mAfter.Restart();
			}

			// Store everything for next time
			mInfo = new TelemetryInfo( mNewInfo );
		}

		/// <summary>
		/// Disposes any mapped view and file, then marks the reader uninitialized.
		/// </summary>
		public void ShutDown()
		{
			// Release MM handle
			mFileMapView?.Dispose();
			mFileMap?.Dispose();
			mFileMap = null;
			mFileMapView = null;
			isInitialized = false;
		}

        
    }
}
