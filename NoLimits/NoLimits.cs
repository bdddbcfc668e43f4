/*
 * Reads live ride telemetry from a local game over TCP and exposes it through the PlatformCommon
 * module interface. Module is the adapter the host talks to: Init calls Telemetry.StartUp to
 * connect to port 15151 on the loopback address, each Poll sends one request and decodes any reply
 * into a shared TelemetryInfo, and Close tears the connection down. Messages use a framed
 * big-endian format that the static encode and decode helpers build and read. Between polls,
 * Telemetry keeps the previous angles, positions and a stopwatch so it can derive spin and
 * velocity by finite differences.
 */
using System;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Linq;

using PlatformCommon;

namespace NoLimits {
    /// <summary>
    /// Its fields are declared as w,z,y,x because the telemetry payload is byte-reversed before it
    /// is marshalled, so payload order x,y,z,w comes out reversed. For the identity rotation (w=1,
    /// others 0), every conversion below gives 0, since each reduces to atan2(0,1).
    /// </summary>
    public struct Quaternion {
        public float w,z,y,x;
        /// <summary>
        /// Pitch is atan2 of the sine term over the length of the yaw sine and cosine pair, which
        /// keeps the result within -π/2..π/2.
        /// </summary>
        public double toPitchFromYUp(){
            double siny=2*(x*z+w*y);
            double sinp=2*(w*x-y*z);
            double cosy=1-2*(x*x+y*y);
            return Math.Atan2(sinp,Math.Sqrt(siny*siny+cosy*cosy));
        }
        public double toYawFromYUp(){
            return Math.Atan2(2*(x*z+w*y),1-2*(x*x+y*y));
        }
        public double toRollFromYUp(){
            return Math.Atan2(2*(x*y+w*z),1-2*(x*x+z*z));
        }
    }
    /// <summary>
    /// A frame is 'N', a 2-byte message id, a 4-byte request id and a 2-byte payload size, then the
    /// payload and a closing 'L', giving 10 plus the payload size.
    /// </summary>
    class Telemetry{
        //constants
        private const int N_MSG_GET_TELEMETRY = 5;
        private const int N_MSG_TELEMETRY = 6;
        private const int c_nExtraSizeOffset = 9;

        //data structure
        [StructLayout(LayoutKind.Sequential,Pack = 4,CharSet = CharSet.Unicode)]
        public struct CoasterInfo{
            /// <summary>
            /// The fields are in reverse of the wire order: after the whole payload is reversed,
            /// StateFlags, which arrives first, ends up last. Eleven floats and eight ints give the
            /// 76 bytes Poll requires.
            /// </summary>
            public float acc_z;
            public float acc_y;
            public float acc_x;
            public Quaternion rot;
            public float pos_z;
            public float pos_y;
            public float pos_x;
            public float speed;
            public int Seat;
            public int Car;
            public int Train;
            public int CoasterStyleId;
            public int Coaster;
            public int ViewMode;
            public int FrameNumber;
            public int StateFlags;
        }

        //variables
        private bool mIsInitialized;
        private PlatformCommon.TelemetryInfo mInfo;
        /// <summary>
        /// Measures the time since the last accepted telemetry frame. It is restarted only after a
        /// successful decode, so it also drives the one-second no-data check.
        /// </summary>
        private Stopwatch mWatch;

        public TcpClient mTCPClient;
        public Socket mSocket;
        public IPAddress mAddress;
        public IPEndPoint mEndPoint;
        public NetworkStream mStream;
        private CoasterInfo mCarInfo = new CoasterInfo();
        /// <summary>
        /// Previous-frame values used as the baseline for velocity and spin. Both sets start at
        /// zero, so the first frame's velocity is measured from the origin over the time since
        /// construction.
        /// </summary>
        private double mPositionX,mPositionY,mPositionZ;
        private double mPitch,mRoll,mYaw;

        private int reqID;
        private bool writeOnce;
        private int tsize;

        public bool IsInitialized { get { return mIsInitialized; } }
        public PlatformCommon.TelemetryInfo Info { get { return mInfo; } }
        
        public Telemetry(string key)
        {
            mIsInitialized = false;
            mInfo = new PlatformCommon.TelemetryInfo(key);
            mWatch = new Stopwatch ();
            mWatch.Start ();
        }

        /// <summary>
        /// Any earlier client and stream are closed first, so calling this again reconnects. A
        /// failed connect only clears mIsInitialized, and Poll does not reconnect by itself.
        /// </summary>
        public void StartUp() {
            try {
                if(mTCPClient != null) { mTCPClient.Close(); }
                if(mStream != null) { mStream.Close(); }

                mEndPoint = new IPEndPoint (IPAddress.Loopback,15151);
                mTCPClient = new TcpClient();
                mTCPClient.Connect(mEndPoint);
                mStream = mTCPClient.GetStream();

                mIsInitialized = true;
                writeOnce = true;
            }
            catch (System.Exception) {
                mIsInitialized = false;
            }
        }

        /// <summary>
        /// A request goes out on every call, but the reply is read only if bytes are already
        /// waiting, so the data read may answer an earlier request.
        /// </summary>
        public void Poll() {
            tsize = Marshal.SizeOf (mCarInfo);
            try{
                reqID +=1;
                byte[] getTel = createSimpleMessage(reqID - 1,N_MSG_GET_TELEMETRY);
                mStream.Write(getTel,0,getTel.Length);
                if(mStream.DataAvailable){
                    byte[] data = new Byte[2048];
                    // One Read of up to 2048 bytes is treated as exactly one frame; frames split
                    // or merged across reads fail the size check below and are dropped.
                    int bytes = mStream.Read(data,0,data.Length);
                    if(bytes < 10){
                        //Discard
                    }else{
                        int msg = decodeUShort16(data[1],data[2]);
                        int reqId = decodeInt32(data,3);
                        int xsize = decodeUShort16(data[7],data[8]);
                    
                        // The declared payload size plus the 10 framing bytes must equal the bytes
                        // read. For example, a telemetry reply with a 76-byte payload must arrive
                        // as 86 bytes.
                        if(xsize + 10 != bytes){
                            //Discard
                        }else{
                            switch(msg){
                                case N_MSG_TELEMETRY:
                                    if(xsize == 76){
                                        byte[] newData = new Byte[xsize];
                                        Array.Copy(data,9,newData,0,xsize);
                                        // Reversing the whole payload turns each big-endian field
                                        // into little-endian on a little-endian host, and it
                                        // reverses field order, which CoasterInfo's declaration
                                        // mirrors.
                                        newData = newData.Reverse().ToArray();
                                        // The bytes are staged in unmanaged memory so
                                        // PtrToStructure can lay them over CoasterInfo's
                                        // sequential layout. The buffer is freed right after.
                                        IntPtr ptr = Marshal.AllocHGlobal(xsize);
                                        Marshal.Copy(newData,0,ptr,xsize);
                                        mCarInfo = (CoasterInfo)Marshal.PtrToStructure(ptr,typeof(CoasterInfo));
                                        Marshal.FreeHGlobal(ptr);

                                        // Bit value 1 is read as running and 4 as startup mode;
                                        // the car counts as on track only when running and not in
                                        // startup.
                                        bool isRunning = (mCarInfo.StateFlags & 1) != 0;
                                        bool startupMode = (mCarInfo.StateFlags & 4) != 0;

                                        mInfo.Steering = mCarInfo.CoasterStyleId;
                                        mInfo.Throttle = mCarInfo.Coaster;
                                        if(isRunning && !startupMode){
                                            mInfo.IsOnTrack = 1;
                                        }else{
                                            mInfo.IsOnTrack = 0;
                                        }

                                        mInfo.Lateral = mCarInfo.acc_x;
                                        mInfo.Vertical = mCarInfo.acc_y;
                                        mInfo.Longitudinal = mCarInfo.acc_z;
                                        // The source's Y and Z axes are swapped here, so pos_y
                                        // becomes PositionZ and pos_z becomes PositionY.
                                        mInfo.PositionX = mCarInfo.pos_x;
                                        mInfo.PositionZ = mCarInfo.pos_y;
                                        mInfo.PositionY = mCarInfo.pos_z;
                                        mInfo.Pitch = mCarInfo.rot.toPitchFromYUp();
                                        mInfo.Roll = -mCarInfo.rot.toRollFromYUp();
                                        mInfo.Yaw = mCarInfo.rot.toYawFromYUp();
                                        mInfo.Speed = mCarInfo.speed;
                                        // SubtractRadian takes the angle difference. For example,
                                        // pitch going from 0.10 to 0.15 rad over dt 0.05 s gives a
                                        // SpinX of 1 rad/s.
                                        double dt = mWatch.Elapsed.TotalSeconds;
                                        mInfo.SpinX = PlatformCommon.TelemetryUtilities.SubtractRadian(mInfo.Pitch,mPitch) / dt;
                                        mInfo.SpinY = PlatformCommon.TelemetryUtilities.SubtractRadian(mInfo.Roll,mRoll) / dt;
                                        mInfo.SpinZ = PlatformCommon.TelemetryUtilities.SubtractRadian(mInfo.Yaw,mYaw) / dt;
                                        mPitch = mInfo.Pitch;
                                        mRoll = mInfo.Roll;
                                        mYaw = mInfo.Yaw;
                                        // Velocity is the change of position over dt; e.g. moving
                                        // from 10 to 12 in 0.5 s gives 4.
                                        mInfo.VelocityX = (mInfo.PositionX-mPositionX)/dt;
                                        mInfo.VelocityY = (mInfo.PositionY-mPositionY)/dt;
                                        mInfo.VelocityZ = (mInfo.PositionZ-mPositionZ)/dt;
                                        mPositionX = mInfo.PositionX;
                                        mPositionY = mInfo.PositionY;
                                        mPositionZ = mInfo.PositionZ;
                                        mWatch.Restart();
                                    }
                                    break;
                            }
                        }
                    }
                }else{
                    // With no reply waiting for over a second since the last good frame, the car
                    // is reported off track, but the connection stays open.
                    if(mWatch.Elapsed > TimeSpan.FromSeconds(1.0)) { mInfo.IsOnTrack = 0; }
                }
            }catch (System.Exception) {
                // Any stream or decode error marks the module uninitialized, so StartUp must run
                // again before Poll can succeed.
                mInfo.IsOnTrack = 0;
                mIsInitialized = false;
            }
        }

        /// <summary>
        /// The client and stream fields keep their references after closing; StartUp replaces them.
        /// </summary>
        public void ShutDown() {
            if(mTCPClient != null) { mTCPClient.Close(); }
            if(mStream != null) { mStream.Close(); }
        }

        /// <summary>
        /// Builds a 10-byte frame with no payload, for example a telemetry request with id 5 and a
        /// size field of 0.
        /// </summary>
        static byte[] createSimpleMessage(int requestId, int msg){
            byte[] bytes = new byte[10];
            bytes[0] = (byte)'N';
            encodeUShort16(bytes,1, msg);
            encodeInt32(bytes,3, requestId);
            encodeUShort16(bytes,7, 0);
            bytes[9] = (byte)'L';
            return bytes;
        }
        /// <summary>
        /// extraSize must lie in 0..65535 so it fits the 2-byte size field; outside that range,
        /// null is returned. The caller writes the payload into bytes 9 onward.
        /// </summary>
        static byte[] createComplexMessage(int requestId, int msg, int extraSize){

            if(extraSize < 0 || extraSize > UInt16.MaxValue) return null;

            byte[] bytes = new byte[10+extraSize];
            bytes[0] = (byte)'N';
            encodeUShort16(bytes,1, msg);
            encodeInt32(bytes,3, requestId);
            encodeUShort16(bytes,7, extraSize);
            //message specific payload must be added after this method. its up to the client to fill in the 'extraSize' amount of bytes.
            bytes[9+extraSize]= (byte)'L'; //adding the last byte after the msg specific payload... (indexing based on 0)
            return bytes;
        }
        /// <summary>
        /// Writes the value big-endian into two bytes; 6 becomes 0x00 then 0x06. Bits above 16 are
        /// dropped.
        /// </summary>
        static void encodeUShort16(byte[] bytes, int offset, int n){
            bytes[offset] = (byte)((n >> 8) & 0xff);
            bytes[offset+1] = (byte)((n >> 0) & 0xff);
        }
        static void encodeInt32(byte[] bytes, int offset, int n){
            bytes[offset] = (byte)((n >> 24) & 0xff);
            bytes[offset+1] = (byte)((n >> 16) & 0xff);
            bytes[offset+2] = (byte)((n >> 8) & 0xff);
            bytes[offset+3] = (byte)((n >> 0) & 0xff);
        }
        static void encodeBoolean(byte[] bytes, int offset, bool b){
            bytes[offset] = (byte)(b==true ? 1 : 0);
        }
        static bool decodeBoolean(byte[] bytes, int offset){
            return bytes[offset] == 0 ? false : true;
        }
        /// <summary>
        /// Reassembles a big-endian 16-bit value; bytes 0x01,0x02 give 258.
        /// </summary>
        static int decodeUShort16(byte b1, byte b2){
            return ((b1 & 0xff) << 8) | (b2 & 0xff);
        }
        /// <summary>
        /// Rebuilds a big-endian signed 32-bit value from four bytes starting at offset.
        /// </summary>
        static int decodeInt32(byte[] bytes, int offset){
            int n11 = (bytes[offset+0] & 0xff) << 24;
            int n12 = (bytes[offset+1] & 0xff) << 16;
            int n13 = (bytes[offset+2] & 0xff) << 8;
            int n14 = bytes[offset+3] & 0xff;
            return n11 | n12 | n13 | n14;
        }
        /// <summary>
        /// Reinterprets the decoded 32-bit pattern as an IEEE float using the host byte order of
        /// BitConverter.
        /// </summary>
        static float decodeFloat(byte[] bytes, int offset){
            return BitConverter.ToSingle(BitConverter.GetBytes(decodeInt32(bytes, offset)), 0);
        }
    }

    /// <summary>
    /// Adapter that PlatformCommon uses to find and drive this telemetry source. Window matching is
    /// by class pattern only, because ProcessName and WindowTitle return null.
    /// </summary>
    class Module : PlatformCommon.Interface.IModule
    {
        private Telemetry mTelemetry;

        public string Key
        {
            get { return "NoLimits2"; }
        }
        public string Name
        {
            get { return "NoLimits 2"; }
        }
        public string Description
        {
            // Help text for the user: the game must be started with the telemetry flag, or the
            // connection in StartUp is refused.
            get { return "==Supported Games==\r\n\r\nNoLimits Coaster 2\r\n\r\n==Instructions==\r\n\r\nRequires start of game executable with ' --telemetry' flag, \r\neither by specifying start flags in Steam \r\nor by creating a shortcut to the game executable with flag added.\r\n\r\nShortcut Example:\r\n\r\nnolimits2stm.exe --telemetry\r\n \r\n"; }
        }
        public string[] ProcessName
        {
            get { return null; }
        }
        public string[] WindowClass
        {
            get { return new string[] { "NL3D_MAIN_*" }; }
        }
        public string[] WindowTitle
        {
            get { return null; }
        }

        /// <summary>
        /// Returns the same object as Info, so a caller holding either one sees every update Poll
        /// makes.
        /// </summary>
        public PlatformCommon.TelemetryInfo NewInfo { get { return Info; } }
        public PlatformCommon.TelemetryInfo Info { get { return mTelemetry.Info; } }
        public bool IsInitialized { get { return mTelemetry.IsInitialized; } }

        public Module()
        {
            // The Key is passed on as the TelemetryInfo key, so it must be set before Telemetry is
            // built.
            mTelemetry = new Telemetry(this.Key);
        }

        /// <summary>
        /// The window handle is not used; Init only opens the TCP connection.
        /// </summary>
        public void Init(IntPtr hWnd)
        {
            mTelemetry.StartUp();
        }

        public void Close()
        {
            mTelemetry.ShutDown();
        }

        public void Poll()
        {
            mTelemetry.Poll();
        }

        /// <summary>
        /// Returns null for any name.
        /// </summary>
        public object GetObject(string strObject)
        {
            return null;
        }
    }
}
