/*
 * Reads driving telemetry for Need For Speed Heat from the game's process memory. Poll runs
 * PollData at most once every 10 ms. PollData finds the process, locates a base pointer by
 * signature scan once, and re-walks a pointer chain from it every 5 seconds. It then reads
 * orientation, velocity, wheel, suspension and input values into newInfo, which Poll publishes as
 * a new Info, and pushes status text to Options when one is attached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Media.Media3D;

using PlatformCommon;
using PlatformCommon.Interface;
using PlatformCommon.ProcessMemory;
using static PlatformCommon.ProcessMemory.ProcessMath;

namespace NFSHeat
{
	public class Telemetry
	{
		private IModule _module;
		private bool isInitialized;

		/// <summary>
		/// Set once the signature scan succeeds and cleared whenever the process is lost, so the
		/// scan reruns.
		/// </summary>
		private bool pointerLocked;

		private long physPointer, timePointer;
		/// <summary>
		/// physResult is the address reached by the pointer chain; zero means there is no car data
		/// to read yet.
		/// </summary>
		private long timeResult, physResult;

		private TelemetryInfo info, newInfo;
		public bool IsInitialized { get => isInitialized; }
		public TelemetryInfo Info { get => info; }
		public TelemetryInfo NewInfo { get => newInfo; }
		public Options Options;

		/// <summary>
		/// structs
		/// </summary>
		public struct RTCarInfo
		{
			public Matrix4x4f Matrix;
			public Vector4f Unk1;
			public Vector4f Unk2;
			public Vector4f Unk3;
			public Vector4f Velocity;
		}

		private Stopwatch findWatch = Stopwatch.StartNew();
		private Stopwatch intervalWatch = Stopwatch.StartNew();
		private Stopwatch packetWatch = Stopwatch.StartNew();
		private Stopwatch resultWatch = Stopwatch.StartNew();
		private Stopwatch sessionWatch = Stopwatch.StartNew();
		private Stopwatch afterWatch = Stopwatch.StartNew();
		private Stopwatch watch;

		private List<TelemetryInfo> lastInfos = new List<TelemetryInfo>();

		private RTCarInfo carInfo;
		private Vector3D lastSpd;

		private string ptrSearch = string.Empty;

		/// <summary>
		/// Last session time read, compared with the next one to detect pauses and to compute the
		/// time step.
		/// </summary>
		private double sessionTimeLast;
		private double watchTimeLast;

		public Telemetry(IModule module, string key)
		{
			_module = module;
			info = new TelemetryInfo(key);
			newInfo = new TelemetryInfo(key);

			watch = new Stopwatch();
			watch.Start();
		}

		/// <summary>
		/// If the process lookup throws, the module stays uninitialised.
		/// </summary>
		public void StartUp()
		{
			try
			{
				pointerLocked = false;
				ProcessMemory.Find(_module.ProcessName);
				isInitialized = true;
			}
			catch (Exception ex)
			{
				isInitialized = false;
			}
		}

		public void ShutDown()
		{
			try
			{
				isInitialized = false;
			}
			catch (Exception ex)
			{
			}
		}

		public void PollData()
		{
			string debugString = string.Empty;

			if (ProcessMemory.IsRunning)
			{
				debugString += "Process: Found" + Environment.NewLine;

				try
				{
					double elapsedTime = watch.Elapsed.TotalSeconds - watchTimeLast;
					watchTimeLast = watch.Elapsed.TotalSeconds;

					debugString += "Pointer Locked: " + pointerLocked.ToString() + Environment.NewLine;
					if (pointerLocked == false)
					{
						// Attempt to pointer lock. Usually only needs to get done once as pointer maps dont move after game's fully loaded.
						string sigPtrLocRTCarInfo = "48 89 3D ? ? ? ? 8B 48 3C 8B D1";
						string sigPtrLocRTTimeRel = "48 83 EC 30 89 D6 48 89 CB 48 8B 0D ? ? ? ?";

						long addrPtrLocRTTimeRel = ProcessMemory.FindKey(sigPtrLocRTTimeRel);
						if (addrPtrLocRTTimeRel > 0)
						{
							// The absolute pointer is the address just past the matched bytes plus
							// the signed 32-bit value in the last four bytes of the match.
							long basePtr = addrPtrLocRTTimeRel + ((ProcessMemory.HexLen(sigPtrLocRTTimeRel)));
							physPointer = basePtr + ProcessMemory.GetInt(basePtr - 0x4);
							pointerLocked = true;
						}
					}
					else
					{
						// The chain is re-walked only every 5 seconds and the cached physResult is
						// used in between, so chain changes take up to 5 seconds to be picked up.
						if (resultWatch.Elapsed.TotalSeconds > 5.0)
						{
							var Base = ProcessMemory.GetLong(physPointer);
							var Offset1 = ProcessMemory.GetLong(Base + 0x28);
							var Offset2 = ProcessMemory.GetLong(Offset1 + 24) + 0x30;
							physResult = ProcessMemory.GetLong(Offset2);
							ptrSearch = string.Empty;
							ptrSearch += "Main Pointer: " + physPointer.ToString("X") + Environment.NewLine;
							resultWatch.Restart();
						}

						// The debug text is flushed here because this early return skips the
						// update at the end of the method.
						if (physResult == 0)
						{
							if (Options != null) Options.UpdateData(debugString);
							newInfo.IsOnTrack = 0;
							return;
						}

						debugString += ptrSearch;

						var sessionTime = ProcessMemory.GetFloat(physResult + 0xD30, false);
						bool isRunning = true;
						// The car counts as running unless the session time has stayed identical
						// for more than one second; sessionWatch restarts on every change.
						if (sessionTime == this.sessionTimeLast)
						{
							if (this.sessionWatch.Elapsed.TotalSeconds > 1)
							{
								isRunning = false;
							}
						}
						else
						{
							this.sessionWatch.Restart();
						}
						bool boolOnTrack2 = true;
						newInfo.IsOnTrack = Convert.ToByte(isRunning && boolOnTrack2);

						var deltaTime = sessionTime - this.sessionTimeLast;
						this.sessionTimeLast = sessionTime;

						// Session time is scaled by 1000, e.g. 12.5 becomes 12500.
						newInfo.PacketTime = (long)(sessionTime * 1000);

						// An unchanged time would divide by zero below, so newInfo keeps its
						// previous values and the debug update is skipped.
						if (deltaTime == 0) return;

						// Get data values and multiply or modify (eg. invert) it to get data we can use
						// Or we can leave it as is

						// datatable [physics_keys]
						var YPR = ProcessMemory.Get<Matrix4x4f>(physResult + 0xB00); //matrix4x4
						Vector3f Rotations = new Vector3f();
						matrix2Euler(YPR, ref Rotations, RotSeq.zxy); //rotation: yaw (z), pitch (x), roll (y)
						newInfo.Yaw = Rotations.X;
						newInfo.Pitch = Rotations.Z;
						newInfo.Roll = Rotations.Y;

						var velocity = ProcessMemory.Get<Vector3f>(physResult + 0xB0);
						// Game Y and Z are swapped when stored, here and for spin.
						newInfo.VelocityX = velocity.X;
						newInfo.VelocityY = velocity.Z;
						newInfo.VelocityZ = velocity.Y;
						var angVelocity = ProcessMemory.Get<Vector3f>(physResult + 0xC0);
						newInfo.SpinX = angVelocity.X;
						newInfo.SpinY = angVelocity.Z;
						newInfo.SpinZ = angVelocity.Y;

						// Acceleration is the velocity change over the session-time step, e.g. X
						// going from 10 to 12 over 0.5 gives 4; lastSpd starts at zero, so the
						// first sample equals velocity over dt.
						Vector3D addedVelocity = (velocity.ToVector3D() - lastSpd) / deltaTime;
						lastSpd = velocity.ToVector3D();

						// The acceleration is transformed with the car matrix, and its X, Z and Y
						// components feed lateral, longitudinal and vertical g.
						Vector3D localAcceleration = matrixSimpleTransform(YPR.ToMatrix3D(), addedVelocity);

						newInfo.Lateral = TelemetryUtilities.MS2ToGee(localAcceleration.X);
						newInfo.Longitudinal = TelemetryUtilities.MS2ToGee(localAcceleration.Z);
						newInfo.Vertical = TelemetryUtilities.MS2ToGee(localAcceleration.Y);

						// datatable [car_vars]
						newInfo.WheelSpeedFL = ProcessMemory.GetFloat(physResult + 0xA00, false);
						newInfo.WheelSpeedFR = ProcessMemory.GetFloat(physResult + 0xA04, false);
						newInfo.WheelSpeedRL = ProcessMemory.GetFloat(physResult + 0xA08, false);
						newInfo.WheelSpeedRR = ProcessMemory.GetFloat(physResult + 0xA0C, false);
						var SuspensionFunctionOffset = 0.0428f;
						// A fixed 0.0428 is taken off each raw suspension reading, e.g. 0.05
						// becomes 0.0072.
						newInfo.SuspensionFL = ProcessMemory.GetFloat(physResult + 0x968, false) - SuspensionFunctionOffset;
						newInfo.SuspensionFR = ProcessMemory.GetFloat(physResult + 0x96C, false) - SuspensionFunctionOffset;
						newInfo.SuspensionRL = ProcessMemory.GetFloat(physResult + 0x970, false) - SuspensionFunctionOffset;
						newInfo.SuspensionRR = ProcessMemory.GetFloat(physResult + 0x974, false) - SuspensionFunctionOffset;
						newInfo.RPM = ProcessMemory.GetFloat(physResult + 0xA68, false);
						newInfo.Gear = ProcessMemory.GetInt(physResult + 0xAB0);
						newInfo.Steering = ProcessMemory.GetInt(physResult + 0xAD8);
						newInfo.Speed = ProcessMemory.GetFloat(physResult + 0xA6C, false) * 0.01; //to KPH
						newInfo.Throttle = ProcessMemory.GetFloat(physResult + 0x498, false);
						newInfo.Brake = ProcessMemory.GetFloat(physResult + 0x4A0, false);
					}
				}
				catch (Exception ex)
				{
					// Any failed read clears all values and marks the car off track instead of
					// propagating.
					newInfo.Reset();
					newInfo.IsOnTrack = 0;
				}
			}
			else
			{
				debugString += "Process: Not Found" + Environment.NewLine;

				// find the game process
				if (findWatch.Elapsed.TotalSeconds > 1)
				{
					// While the game is absent, the process lookup is retried at most once per
					// second.
					ProcessMemory.Find(_module.ProcessName);
					findWatch.Restart();
				}
				// Dropping the lock makes the signature scan rerun once the process reappears.
				pointerLocked = false;

				newInfo.Reset();
				newInfo.IsOnTrack = 0;
			}

			if (Options != null) Options.UpdateData(debugString);
		}

		public void Poll()
		{
			// PollData runs at most once per 10 ms, but Info is rebuilt from newInfo on every
			// call.
			if (afterWatch.Elapsed.TotalMilliseconds >= 10)
			{
				PollData();
				this.afterWatch.Restart();
			}

			info = new TelemetryInfo(newInfo);
		}
	}
}
