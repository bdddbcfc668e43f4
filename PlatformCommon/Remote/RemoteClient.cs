using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PlatformCommon.Remote
{
    /// <summary>
    /// A TCP connection to a remote server: sends text and hands on each chunk of text received.
    /// </summary>
    public class RemoteClient
    {
        public event RemoteClientManagerEventHandler DataReceived;
        public event RemoteClientManagerEventHandler Error;

        private readonly string mAddress;
        private readonly int mPort;
        private readonly object mLock = new object();
        private TcpClient mClient;
        private volatile bool mStopped;
        private readonly ManualResetEvent mConnectDone = new ManualResetEvent(false);

        public RemoteClient(string address, int port)
        {
            mAddress = address;
            mPort = port;
        }

        /// <summary>
        /// Connects and receives in a thread of its own; a failure is reported through Error.
        /// </summary>
        public void Start()
        {
            new Thread(Receive) { IsBackground = true, Name = "Remote Client" }.Start();
        }

        public void Stop()
        {
            mStopped = true;
            mClient?.Close();
        }

        public void Send(string text)
        {
            try
            {
                //what is sent right after Start waits for the connection
                mConnectDone.WaitOne(5000);
                byte[] data = Encoding.UTF8.GetBytes(text);
                NetworkStream stream = mClient.GetStream();
                lock (mLock)
                    stream.Write(data, 0, data.Length);
            }
            catch (Exception ex)
            {
                Error?.Invoke("Send failed: " + ex.Message);
            }
        }

        private void Receive()
        {
            try
            {
                var client = new TcpClient();
                mClient = client;
                try
                {
                    client.Connect(mAddress, mPort);
                }
                finally
                {
                    mConnectDone.Set();
                }
                Decoder decoder = Encoding.UTF8.GetDecoder();
                var buffer = new byte[4096];
                var chars = new char[4096];
                int count;
                while ((count = client.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                {
                    int length = decoder.GetChars(buffer, 0, count, chars, 0);
                    try
                    {
                        if (length > 0)
                            DataReceived?.Invoke(new string(chars, 0, length));
                    }
                    catch (Exception ex)
                    {
                        //a line the handler could not read; the following ones still come
                        Error?.Invoke(ex.Message);
                    }
                }
                if (!mStopped)
                    Error?.Invoke("Connection closed by " + mAddress + ":" + mPort);
            }
            catch (Exception ex)
            {
                if (!mStopped)
                    Error?.Invoke(ex.Message);
            }
        }
    }
}
