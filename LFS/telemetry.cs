using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using PlatformCommon;

namespace LFS
{
	// from InSimTypes.h of LFS
	internal class Telemetry
	{
		[Flags]
		public enum Dash : uint
		{
			DL_SHIFT = 0x00000001, // bit 0: shift
			DL_FULLBEAM = 0x00000002, // bit 1: full beam
			DL_HANDBRAKE = 0x00000004, // bit 2: handbrake
			DL_PITSPEED = 0x00000008, // bit 3: pit speed
			DL_TC = 0x00000010, // bit 4: TC
			DL_SIGNAL_L = 0x00000020, // bit 5: left signal
			DL_SIGNAL_R = 0x00000040, // bit 6: right signal
			DL_SIGNAL_ANY = 0x00000080, // bit 7: shared signal
			DL_OILWARN = 0x00000100, // bit 8: oil pressure warning
			DL_BATTERY = 0x00000200, // bit 9: battery warning
			DL_ABS = 0x00000400, // bit 10: ABS
			DL_SPARE = 0x00000800, // bit 11: not used
			DL_NUM = 0x00001000 // bit 12: unknown signal
		};

		// NOTE: assumes LFS libraries are 4 bytes
		// see http://msdn.microsoft.com/en-us/library/sxs8d02a(v=vs.100).aspx
		// http://stackoverflow.com/questions/11847304/copy-a-csharp-structure-into-an-unmanaged-byte-array-and-back
		// http://stackoverflow.com/questions/2031265/how-do-i-work-with-the-underlying-memory-of-a-struct
		[StructLayout(LayoutKind.Sequential)]
		public struct RTCarInfo
		{
			public int time; // time in ms

			public float spn_x; // rough spin, up     positive
			public float spn_y; // rough spin, left   positive
			public float spn_z; // rough spin, clockwise positive

			public float rot_x; // rough yaw         clockwise positive
			public float rot_y; // rough pitch      nose up  positive
			public float rot_z; // rough roll, left wheels up positive

			public float acc_x; // acceleration x, right positive
			public float acc_y; // acceleration y,    up positive
			public float acc_z; // acceleration z, front positive

			public float spd_x; // velocity x, right positive
			public float spd_y; // velocity y,    up positive
			public float spd_z; // velocity z, front positive

			public int pos_x; // coordinates
			public int pos_y; // coordinates
			public int pos_z; // coordinates

			public int Game; // game: 0 = Live For Speed, 31337 = BeamNG
		}

		// NOTE: assumes LFS libraries are 4 bytes
		// see http://msdn.microsoft.com/en-us/library/sxs8d02a(v=vs.100).aspx
		// http://stackoverflow.com/questions/11847304/copy-a-csharp-structure-into-an-unmanaged-byte-array-and-back
		// http://stackoverflow.com/questions/2031265/how-do-i-work-with-the-underlying-memory-of-a-struct
		[StructLayout(LayoutKind.Sequential)]
		public struct RTGaugeInfo
		{
			/// <summary>
			/// Field order and types must match the packet byte for byte, since the struct is
			/// filled by sequential marshaling.
			/// </summary>
			private int Time; // time in ms (INT)
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public byte[] Car; // car short name
			public short Flags; // info

			public byte Gear; // reverse:0, neutral:1, first:2...
			public byte PLID; // Player ID

			public float Speed; // m/s
			public float RPM; // RPM
			public float Turbo; // BAR
			public float EngTemp; // C, may indicate normal/high temps in LFS
			public float Fuel; // 0 to 1
			public float OilPressure; // BAR undervisible
			public float OilTemp; // C
			public Dash DashLights; // dash lights available
			public Dash ShowLights; // dash lights currently switched on

			public float Throttle; // 0 to 1
			public float Brake; // 0 to 1
			public float Clutch; // 0 to 1

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public byte[] Display1;	// usually Fuel
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public byte[] Display2; // usually Settings
			public int ID; // optional - only if OutGauge ID is specified
		};

		private bool mIsInitialized;
		private TelemetryInfo mInfo;

		public Options Options;

		public bool IsInitialized { get { return mIsInitialized; } }
		public TelemetryInfo Info { get { return mInfo; } }

		private RTGaugeInfo mGaugeInfo = new RTGaugeInfo();
		private RTCarInfo mCarInfo = new RTCarInfo();
		private Stopwatch mWatch;

		public UdpClient mUDPClient = null;
		public UdpClient mUDPClientOG = null;
		public Socket mSocket = null;
		public IPAddress mAddress = null;
		public IPEndPoint mEndPoint = null;
		public IPEndPoint mEndPointOG = null;

		public Telemetry(string key)
		{
			mIsInitialized = false;
			mInfo = new TelemetryInfo(key);
			mWatch = new Stopwatch();
			mWatch.Start();
		}

		public void StartUp()
		{
			try
			{
				// Create IP client.
				mEndPoint = new IPEndPoint(IPAddress.Any, 32002);
				mUDPClient = new UdpClient(mEndPoint);
				mUDPClient.Client.Blocking = false;
				// A one-byte receive buffer keeps the socket from queuing a backlog, so Poll tends
				// to see only the latest packets.
				mUDPClient.Client.ReceiveBufferSize = 1;

				// Create IP client.
				mEndPointOG = new IPEndPoint(IPAddress.Any, 32003);
				mUDPClientOG = new UdpClient(mEndPointOG);
				mUDPClientOG.Client.Blocking = false;
				mUDPClientOG.Client.ReceiveBufferSize = 1;


				mIsInitialized = true;
			}
			catch (System.Exception)
			{
				if (mUDPClient != null)
				{
					mUDPClient.Close();
				}
				if (mUDPClientOG != null)
				{
					mUDPClientOG.Close();
				}
				mIsInitialized = false;
			}
		}

		public void Poll()
		{
			int n = 0;
			IntPtr svBufferPtr;

			// OutSim native data
			try
			{
				if (mUDPClient.Available > 0)
				{
					// we have a packet
					n = Marshal.SizeOf(mCarInfo);
					Byte[] svResult = mUDPClient.Receive(ref mEndPoint);
					if (svResult.Length < n)
						Array.Resize(ref svResult, n);
					// The unmanaged copy is freed right after marshaling. If PtrToStructure
					// throws, the catch below runs and this block is never freed.
					svBufferPtr = Marshal.AllocHGlobal(svResult.Length);
					Marshal.Copy(svResult, 0, svBufferPtr, svResult.Length);
					mCarInfo = (RTCarInfo)Marshal.PtrToStructure(svBufferPtr, typeof(RTCarInfo));
					Marshal.FreeHGlobal(svBufferPtr);



					mInfo.Pitch = mCarInfo.rot_y;
					mInfo.Roll = mCarInfo.rot_z;
					mInfo.Yaw = mCarInfo.rot_x;

					// convert m/s^2 to G-force
					const double mAccelMult = 1.0 / TelemetryUtilities.Gravity;

					// Game 31337 marks a packet from the BeamNG scripts. Its axes are taken as
					// already car-relative, so only the signs change.
					if (mCarInfo.Game == 31337)
					{
						// BeamNG
						mInfo.Lateral = mCarInfo.acc_x * mAccelMult;
						mInfo.Longitudinal = -mCarInfo.acc_y * mAccelMult;
						mInfo.Vertical = -mCarInfo.acc_z * mAccelMult;
					}
					else
					{
						// LFS
						mInfo.Lateral = -(Math.Cos(mInfo.Yaw) * mCarInfo.acc_x + Math.Sin(mInfo.Yaw) * mCarInfo.acc_y) * mAccelMult;
						mInfo.Longitudinal = (Math.Sin(mInfo.Yaw) * -mCarInfo.acc_x + Math.Cos(mInfo.Yaw) * mCarInfo.acc_y) * mAccelMult;
						mInfo.Vertical = -mCarInfo.acc_z * mAccelMult;
					}

					// rads/s
					mInfo.SpinX = mCarInfo.spn_x;
					mInfo.SpinY = mCarInfo.spn_y;
					mInfo.SpinZ = mCarInfo.spn_z;

					// m/s
					mInfo.VelocityX = mCarInfo.spd_x;
					mInfo.VelocityY = mCarInfo.spd_y;
					mInfo.VelocityZ = mCarInfo.spd_z;

					// Position integers are fixed point with 65536 units per metre, so 131072
					// becomes 2.0.
					double mPosMult = 1.0 / 65536.0;
					// coordinates
					mInfo.PositionX = mCarInfo.pos_x * mPosMult;
					mInfo.PositionY = mCarInfo.pos_y * mPosMult;
					mInfo.PositionZ = mCarInfo.pos_z * mPosMult;

					// Compute the slip angle
					double velMagnitude = Math.Sqrt(mInfo.VelocityX * mInfo.VelocityX + mInfo.VelocityY * mInfo.VelocityY + mInfo.VelocityZ * mInfo.VelocityZ);
					// A zero velocity gives NaN here. The speed check below keeps that NaN out of
					// SlipAngle.
					double normX = mInfo.VelocityX / velMagnitude;
					double normY = mInfo.VelocityY / velMagnitude;

					// Try to fade out the slip angle at slow speeds, where noise can make it spike
					double velFade = Math.Min(1.0, velMagnitude * 0.1);

					// Compute the angle between the heading and the velocity vector.
					double slipAngle = TelemetryUtilities.SubtractRadian(Math.Atan2(normX, normY), -mInfo.Yaw);
					// Below 1 m/s, or when the slip is 90 degrees or more (such as reversing), the
					// slip angle is forced to 0.
					if ((velMagnitude > 1.0) && (Math.Abs(slipAngle) < (Math.PI / 2.0)))
						mInfo.SlipAngle = slipAngle * velFade;
					else
						mInfo.SlipAngle = 0;


					// Every packet restarts the watch. After one second with no packet the car
					// counts as off track.
					mWatch.Restart();
					mInfo.IsOnTrack = 1;
				}
				else if (mWatch.Elapsed > TimeSpan.FromSeconds(1.0))
				{
					mInfo.IsOnTrack = 0;
				}
			}
			catch (System.Exception)
			{
				mInfo.IsOnTrack = 0;
				mIsInitialized = false;
			}


			// gauge data (dash, conrols, etc)
			try
			{
				if (mUDPClientOG.Available > 0)
				{
					// we have a packet
					n = Marshal.SizeOf(mGaugeInfo);
					Byte[] ogBuffer = mUDPClientOG.Receive(ref mEndPointOG);
					if (ogBuffer.Length < n)
						Array.Resize(ref ogBuffer, n);
					svBufferPtr = Marshal.AllocHGlobal(ogBuffer.Length);
					Marshal.Copy(ogBuffer, 0, svBufferPtr, ogBuffer.Length);
					mGaugeInfo = (RTGaugeInfo)Marshal.PtrToStructure(svBufferPtr, typeof(RTGaugeInfo));
					Marshal.FreeHGlobal(svBufferPtr);

					mInfo.Speed = mGaugeInfo.Speed;
					mInfo.Throttle = mGaugeInfo.Throttle;
					mInfo.Brake = mGaugeInfo.Brake;
					mInfo.Clutch = mGaugeInfo.Clutch;
					mInfo.Gear = mGaugeInfo.Gear;
					mInfo.RPM = mGaugeInfo.RPM;
					// ABS is reported only when its light is on (ShowLights), not merely available
					// (DashLights).
					if ((mGaugeInfo.ShowLights & Dash.DL_ABS) == Dash.DL_ABS)
						mInfo.ABS = 1.0;
					else
						mInfo.ABS = 0;
				}
			}
			catch (System.Exception)
			{
				mIsInitialized = false;
			}
		}

		public void ShutDown()
		{
			if (mUDPClient != null)
			{
				mUDPClient.Close();
			}

			if (mUDPClientOG != null)
			{
				mUDPClientOG.Close();
			}
		}
	}
}
