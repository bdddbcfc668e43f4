/*
 * Relays steering and throttle values between two processes over UDP, sending TurnBoxRCRelayData
 * as its raw marshalled bytes. A Client sends the caller's values to address:port on each Poll. A
 * Host listens on that port on every interface and, on each Poll, reads one waiting datagram into
 * the caller's struct. Start must run before Poll, or Poll returns false. Start calls Close first,
 * so calling it again replaces the socket.
 */
using PlatformCommon;
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Platforms.Base.TurnBox
{
    public class TurnBoxRCRelayManager
    {
        private UdpClient mUDPClient;
        private IPEndPoint mEndPoint;
        private TurnBoxRCRelayData mRCData;

        public TurnBoxRCRelayMode Mode;

        /// <summary>
        /// address is parsed only in Client mode, where IPAddress.Parse throws on bad text. Host
        /// ignores it.
        /// </summary>
        public TurnBoxRCRelayManager(TurnBoxRCRelayMode mode, string address = "127.0.0.1", int port = 30000)
        {
            Mode = mode;
            switch (mode)
            {
                case TurnBoxRCRelayMode.Client:
                    mEndPoint = new IPEndPoint(IPAddress.Parse(address), port);
                    break;
                case TurnBoxRCRelayMode.Host:
                    mEndPoint = new IPEndPoint(IPAddress.Any, port);
                    break;
            }
            mRCData = new TurnBoxRCRelayData();
        }

        public void Start()
        {
            Close();
            switch(Mode)
            {
                case TurnBoxRCRelayMode.Host:
                    mUDPClient = new UdpClient(mEndPoint);
                    // A non-blocking socket would throw from Receive when nothing is waiting,
                    // which is why Poll checks Available before reading.
                    mUDPClient.Client.Blocking = false;
                    mUDPClient.Client.ReceiveBufferSize = 1;
                    break;
                case TurnBoxRCRelayMode.Client:
                    mUDPClient = new UdpClient();
                    break;
            }
        }

        public bool Poll(ref TurnBoxRCRelayData rcInfo)
        {
            bool dataReceived = false;
            if (mUDPClient == null)
            {
                return dataReceived;
            }
            switch (Mode)
            {
                case TurnBoxRCRelayMode.Client:

                    // Only Steering and Throttle are taken from the caller. Any other fields keep
                    // the values of the last datagram the host received or the defaults.
                    mRCData.Steering = rcInfo.Steering;
                    mRCData.Throttle = rcInfo.Throttle;

                    // The bytes follow the struct's marshalling layout, and the host rebuilds them
                    // with PtrToStructure, so both ends must use the same struct definition.
                    int size = Marshal.SizeOf(mRCData);
                    byte[] buffer = new byte[size];

                    IntPtr ptr = Marshal.AllocHGlobal(size);
                    Marshal.StructureToPtr(mRCData, ptr, true);
                    Marshal.Copy(ptr, buffer, 0, size);
                    Marshal.FreeHGlobal(ptr);

                    mUDPClient.Send(buffer, buffer.Length, mEndPoint);
                    // In Client mode true means a datagram was sent, not that anything was
                    // received.
                    dataReceived = true;

                    break;
                case TurnBoxRCRelayMode.Host:
                    // Each Poll reads at most one datagram, so a backlog drains one datagram per
                    // call.
                    if (mUDPClient.Available > 0)
                    {

                        int structSize = Marshal.SizeOf(mRCData);
                        byte[] data = new byte[structSize];
                        // The sender's endpoint is taken apart from mEndPoint, so a later Start binds
                        // to the same port again.
                        IPEndPoint sender = null;
                        data = mUDPClient.Receive(ref sender);
                        // A datagram shorter than the struct is dropped and Poll returns false.
                        // For a longer one, only the first structSize bytes are read.
                        if (data == null || data.Length < structSize)
                        {
                            break;
                        }

                        IntPtr structPtr = Marshal.AllocHGlobal(structSize);
                        Marshal.Copy(data, 0, structPtr, structSize);
                        mRCData = (TurnBoxRCRelayData)Marshal.PtrToStructure(structPtr, typeof(TurnBoxRCRelayData));
                        Marshal.FreeHGlobal(structPtr);

                        rcInfo.Steering = mRCData.Steering;
                        rcInfo.Throttle = mRCData.Throttle;
                        dataReceived = true;
                    }
                    break;
            }
            return dataReceived;
        }

        /// <summary>
        /// Close can be called any number of times. Once mUDPClient is null, Poll returns false
        /// until Start runs again.
        /// </summary>
        public void Close()
        {
            if (mUDPClient != null)
            {
                mUDPClient.Close();
                mUDPClient = null;
            }
        }
    }
}
