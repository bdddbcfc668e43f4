/*
 * Reads vehicle motion from a running game process into one TelemetryInfo for the platform. Poll
 * is called repeatedly. While the process is missing, it retries the lookup about once a second
 * and clears all state. Once the process is found, it scans for five byte signatures to get a base
 * address and four offsets, and after all five match it follows a pointer chain on each poll to
 * read orientation, position, velocity and spin. Acceleration comes from the velocity change
 * between polls, so the previous velocity and session time are kept between calls, and each poll's
 * status text goes to Options when one is attached.
 */
using System;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using PlatformCommon;
using PlatformCommon.ProcessMemory;
using System.Windows.Media.Media3D;
namespace GTAV
{	
	public class Telemetry
	{
		// generic telemetry info
		public Options Options;
		bool isInitialized;
		PlatformCommon.TelemetryInfo info;
		/// <summary>
		/// Set only after all five signatures match; while it is false, Poll rescans instead of
		/// reading data. It is cleared when the process is lost and on ShutDown.
		/// </summary>
		bool pointerLocked;

		private struct GTAVMAP
		{
			// inputs
			public float posx;				// +0x00
			public float posy;				// +0x04
			public float posz;				// +0x08
			public float pitch;				// +0x0c
			public float roll;				// +0x10
			public float yaw;				// +0x14
			public float vx;				// +0x18
			public float vy;				// +0x1c
			public float vz;				// +0x20
			public float ax;				// +0x24
			public float ay;				// +0x28
			public float az;				// +0x2c
			public float spinx;				// +0x30
			public float spiny;				// +0x34
			public float spinz;				// +0x38
			public float gear;				// +0x3c
			public float speed;				// +0x40
			public float throttle;			// +0x44
			public float brake;				// +0x48
			public float clutch;			// +0x4c
			public float steering;			// +0x50
			public bool isontrack;			// +0x54
			public float time;				// +0x58
		};

		/// <summary>
		/// Addresses from the last pointer walk; if either one is zero, no vehicle data is read on
		/// that poll.
		/// </summary>
		long resultPed = 0;
		long result = 0;
		/// <summary>
		/// offset_main is an absolute address, while the other four are raw 32-bit values taken
		/// from inside the matched code.
		/// </summary>
		long offset_main = 0;
		long offset_phys1 = 0;
		long offset_phys2 = 0;
		long offset_time = 0;
		long offset_control = 0;

		public bool IsInitialized { get { return isInitialized; } }
		public PlatformCommon.TelemetryInfo Info { get { return info; } }
		public PlatformCommon.TelemetryInfo NewInfo { get { return info; } }

		private Stopwatch watch;
		/// <summary>
		/// findWatch paces the process lookup, and sessionWatch measures how long the game timer
		/// has stood still.
		/// </summary>
		private Stopwatch findWatch = Stopwatch.StartNew();
		private Stopwatch resultWatch = Stopwatch.StartNew();
		private Stopwatch sessionWatch = Stopwatch.StartNew();
		private string ptrSearch = string.Empty;

		private RTCarPos carPos;
		private RTCarPhys carPhys;
		private GTAVMAP mapInfo;

		private MemoryMappedFile fileMap;
		private MemoryMappedViewAccessor fileMapView;

		public Telemetry(string key)
		{
			isInitialized = false;
			info = new PlatformCommon.TelemetryInfo(key);

			watch = new Stopwatch();
			watch.Start();
		}

		public void StartUp()
		{
			try
			{
				// if that all worked:
				isInitialized = true;
			}
			catch (Exception)
			{
				// this is where you want to notify that something failed
				isInitialized = false;
			}
		}
		Vector3D lastSpd = new Vector3D();
		double sessionTimeLast = 0;

		/// <summary>
		/// Each call does one step: a process lookup, a signature scan, or one data read.
		/// </summary>
		public void Poll()
		{

			string output = string.Empty;
			if (ProcessMemory.IsRunning)
			{
				output = output + "Process: Found" + Environment.NewLine;
				output = output + "Pointer Locked: " + pointerLocked.ToString() + Environment.NewLine;
				try
				{
					if (!pointerLocked)
					{
						// Main readouts
						string mainPointer = "48 8B 05 ? ? ? ? 45 ? ? ? ? 48 8B 48 08 48 85 C9 74 07";

						// Vehicle physics data
						string speedboardPhys1 = "40 84 F6 75 ? 48 81 C1 ? ? ? ?";
						string speedboardPhys2 = "75 C4 48 8B 8B ? ? ? ? 48 8B 01 FF 90 ? ? ? ? 8B 08 F3 0F 10 48 08 F3 0F 10 40 04 89 8B ? ? ? ? 48 8B 8B";

						// control, fps, time
						string speedboardTime = "81 C1 ? ? ? ? 03 8B ? ? ? ? 39 0D";
						string speedboardControl = "74 17 8B 90 ? ? ? ? C1 EA 1E";

						// Each later search runs only if the one before found something (a result
						// above zero). A partial match leaves pointerLocked false, and all five
						// searches repeat on the next poll.
						long MainIndex = ProcessMemory.FindKey(mainPointer);
						if (MainIndex > 0)
						{
							long MainIndexTemp = MainIndex + 7;
							// Resolves a relative displacement: the 32-bit value at MainIndex+3 is
							// added to MainIndex+7. Example: a match at 0x1000 holding 0x200 gives
							// offset_main 0x1207.
							offset_main = MainIndexTemp + ProcessMemory.GetInt(MainIndexTemp - 4);

							long phys1Index = ProcessMemory.FindKey(speedboardPhys1);
							if (phys1Index > 0)
							{
								// Takes the last four bytes of the matched pattern, using HexLen
								// for its length; phys2 below does the same, but ending three
								// bytes short of the end.
								long phys1IndexTemp = phys1Index + ProcessMemory.HexLen(speedboardPhys1);
								offset_phys1 = ProcessMemory.GetInt(phys1IndexTemp - 4);

								long phys2Index = ProcessMemory.FindKey(speedboardPhys2);
								if (phys2Index > 0)
								{
									long phys2IndexTemp = phys2Index + ProcessMemory.HexLen(speedboardPhys2) - 3;
									offset_phys2 = ProcessMemory.GetInt(phys2IndexTemp - 4);

									long timeIndex = ProcessMemory.FindKey(speedboardTime);
									if (timeIndex > 0)
									{
										// The time offset is read at timeIndex+8, and the control
										// offset below at controlIndex+4.
										long timeIndexTemp = timeIndex + 12;
										offset_time = ProcessMemory.GetInt(timeIndexTemp - 4);

										long controlIndex = ProcessMemory.FindKey(speedboardControl);
										if (controlIndex > 0)
										{
											long controlIndexTemp = controlIndex + 8;
											offset_control = ProcessMemory.GetInt(controlIndexTemp - 4);


											pointerLocked = true;
										}
									}
								}
							}
						}
					}
					else
					{
						// Walks three levels: the address stored at offset_main, the value 8 bytes
						// past it, then the value 0xD28 past that. The second level serves the
						// control flag and the third serves all vehicle data.
						long pAddr = ProcessMemory.GetLong(offset_main);
						long rAddr = ProcessMemory.GetLong(pAddr + 8);
						long dataAddr = ProcessMemory.GetLong(rAddr + 0xD28);
						resultPed = rAddr;
						result = dataAddr;

						ptrSearch = string.Empty;
						ptrSearch = ptrSearch + "Main Pointer: " + pAddr.ToString("X") + Environment.NewLine;
						ptrSearch = ptrSearch + "Level 1: " + rAddr.ToString("X") + Environment.NewLine;
						ptrSearch = ptrSearch + "Level 2: " + dataAddr.ToString("X") + Environment.NewLine;

						ptrSearch = ptrSearch + "OffsetMain: " + offset_main.ToString("X") + Environment.NewLine;
						ptrSearch = ptrSearch + "OffsetPhys1: " + offset_phys1.ToString("X") + Environment.NewLine;
						ptrSearch = ptrSearch + "OffsetPhys2: " + offset_phys2.ToString("X") + Environment.NewLine;
						ptrSearch = ptrSearch + "OffsetTime: " + offset_time.ToString("X") + Environment.NewLine;
						ptrSearch = ptrSearch + "OffsetControl: " + offset_control.ToString("X") + Environment.NewLine;

						resultWatch.Restart();


						output += ptrSearch;
						output = output + "Result: " + result.ToString("X") + Environment.NewLine;

						if (Options != null)
						{
							Options.UpdateData(output);
						}
						// Without both addresses nothing is read, and the vehicle is reported as
						// off track.
						if (result == 0 || resultPed == 0)
						{
							if (Options != null)
							{
								Options.UpdateData(output);
							}

							info.IsOnTrack = 0;
							return;
						}
						// The raw value is divided by 1000, and PacketTime below multiplies it
						// back.
						double sessionTime = ProcessMemory.GetLong(result + offset_time) / 1000.0;

						// Is the transition timer moving?
						bool timeCheck = true;
						// A timer value that stays the same for over a second clears timeCheck;
						// any change restarts sessionWatch.
						if (sessionTime == sessionTimeLast)
						{
							if (sessionWatch.Elapsed.TotalSeconds > 1.0)
							{
								timeCheck = false;
							}
						}
						else
						{
							sessionWatch.Restart();
						}

						// Bit 30 of the value at resultPed plus offset_control. The vehicle counts
						// as on track only when this bit is set and the timer is moving.
						bool ctrlCheck = Convert.ToBoolean((ProcessMemory.GetLong(resultPed + offset_control) >> 30) & 0x01);

						info.IsOnTrack = Convert.ToByte(timeCheck & ctrlCheck);

						double timeDelta = sessionTime - sessionTimeLast;
						sessionTimeLast = sessionTime;
						info.PacketTime = (long)(sessionTime * 1000.0);

						// Equal readings would divide by zero in the acceleration step, so every
						// other field keeps its previous value. On the first locked poll
						// sessionTimeLast is 0, so the delta is the whole session time.
						if (timeDelta == 0.0)
						{
							// No delta to work with, return here.
							return;
						}

						// get the data from the process we're hooked up to
						carPos = ProcessMemory.Get<RTCarPos>(result + 0x60);    // 96
						// The angles come from the RTCarPos block read 0x60 past the data address.
						// Yaw uses m11 and m13, while roll and pitch each weigh one component
						// against the length of the other two.
						info.Yaw = -Math.Atan2(carPos.m11, carPos.m13);
						info.Roll = -Math.Atan2(carPos.m12, Math.Sqrt((carPos.m11 * carPos.m11) + (carPos.m13 * carPos.m13)));
						info.Pitch = Math.Atan2(carPos.m32, Math.Sqrt((carPos.m31 * carPos.m31) + (carPos.m33 * carPos.m33)));

						// The axes are reassigned as written: mPosX goes to PositionY, mPosY to
						// PositionZ and mPosZ to PositionX.
						info.PositionY = carPos.mPosX;
						info.PositionZ = carPos.mPosY;
						info.PositionX = carPos.mPosZ;

						// Velocity and spin are read at the data address plus the sum of both
						// physics offsets.
						carPhys = ProcessMemory.Get<RTCarPhys>(result + offset_phys1 + offset_phys2);

						info.VelocityX = carPhys.Velocity.X;
						info.VelocityY = carPhys.Velocity.Y;
						info.VelocityZ = carPhys.Velocity.Z;

						info.SpinX = carPhys.Spin.X;
						info.SpinY = carPhys.Spin.Y;
						info.SpinZ = carPhys.Spin.Z;

						// Acceleration is the velocity change divided by timeDelta; for example, a
						// 2 m/s gain in X over 0.1 s gives 20. lastSpd is updated right after, for
						// the next poll.
						Vector3D difference = (carPhys.Velocity.ToVector3D() - lastSpd) / timeDelta;
						lastSpd = carPhys.Velocity.ToVector3D();
						// Each component is the dot product of one orientation row with the
						// acceleration, with the row's fields taken in their stored order (m?1,
						// m?3, m?2).
						Vector3D gForce = new Vector3D(
							(carPos.m11 * difference.X) + (carPos.m13 * difference.Y) + (carPos.m12 * difference.Z),
							(carPos.m21 * difference.X) + (carPos.m23 * difference.Y) + (carPos.m22 * difference.Z),
							(carPos.m31 * difference.X) + (carPos.m33 * difference.Y) + (carPos.m32 * difference.Z)
							);

						// Every g value is halved, so an acceleration that MS2ToGee turns into 1.0
						// is reported as 0.5. Lateral also has its sign flipped.
						const double blendPercent = 0.5;
						info.Lateral = -(TelemetryUtilities.MS2ToGee(gForce.X) * blendPercent);
						info.Longitudinal = TelemetryUtilities.MS2ToGee(gForce.Z) * blendPercent;
						info.Vertical = TelemetryUtilities.MS2ToGee(gForce.Y) * blendPercent;


						// Speed is the length of the whole velocity vector, so vertical motion
						// adds to it.
						info.Speed = carPhys.Velocity.ToVector3D().Length;
					}
				}
				catch (Exception)
				{
				}
			}
			else
			{
				// The lookup by window class runs at most about once a second, timed from
				// construction or the last attempt.
				if (findWatch.Elapsed.TotalSeconds > 1.0)
				{
					ProcessMemory.Find("grcWindow", null);
					findWatch.Restart();
				}

				output = output + "Process: Not Found" + Environment.NewLine;
				// Clearing these forces a fresh signature scan and a zero velocity baseline when
				// the process returns.
				result = 0;
				resultPed = 0;
				sessionTimeLast = 0;
				lastSpd = new Vector3D();
				info.Reset();
				info.IsOnTrack = 0;
				pointerLocked = false;

			}

			// Reached after a scan or a full data read; the early returns above skip it.
			if (Options != null)
			{
				Options.UpdateData(output);
			}
		}

		public void ShutDown()
		{
			// this is where you might want to close any sockets
			// or shutdown anything that is being used by this class
			isInitialized = false;
			// Clearing the lock makes the next Poll rescan the signatures.
			pointerLocked = false;
		}

		#region PROCESS MEMORY STRUCT

		/// <summary>
		/// Pack = 1 keeps the 16 floats back to back in 64 bytes. In memory the second and third
		/// entries of each row are stored swapped, as are the second and third rows, which is why
		/// the math above pairs them this way.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct RTCarPos
		{
			public float m11; //0x0000 (0)
			public float m13; //0x0004 (4)
			public float m12; //0x0008 (8)
			public float m14; //0x000C (12)

			public float m31; //0x0010 (16)
			public float m33; //0x0014 (20)
			public float m32; //0x0018 (24)
			public float m34; //0x001C (28)

			public float m21; //0x0020 (32)
			public float m23; //0x0024 (36)
			public float m22; //0x0028 (40)
			public float m24; //0x002C (44)

			public float mPosX; //0x0030 (48)
			public float mPosY; //0x0034 (52)
			public float mPosZ; //0x0038 (56)
			public float mPosW; //0x003C (60)
		};

		/// <summary>
		/// Read in one call at result plus both physics offsets, with Velocity first and then Spin.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct RTCarPhys
		{
			public ProcessMath.Vector4f Velocity;
			public ProcessMath.Vector4f Spin;
		};



		#endregion
	}
}
