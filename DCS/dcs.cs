/*
 * Receives comma-separated ASCII text datagrams over UDP on port 8080 and parses twenty numeric
 * fields into an RTCarInfo struct. It then copies them into a PlatformCommon.TelemetryInfo,
 * reordering the axes, flipping some signs and adding a gravity term to the accelerations. Callers
 * construct Telemetry, call StartUp to bind the socket, call Poll repeatedly, and call ShutDown to
 * close the client. A Stopwatch started in the constructor and restarted on every received
 * datagram lets Poll clear IsOnTrack after more than one second without data. Any exception in
 * Poll clears both IsOnTrack and IsInitialized.
 */
using System;
using System.Linq;
using System.Text;
using System.IO.MemoryMappedFiles;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Globalization;

namespace DCS
{
    /// <summary>
    /// Pairs a UdpClient with an endpoint so both can be passed around as one object.
    /// </summary>
    public class UdpState
    {
        public UdpClient u;
        public IPEndPoint e;
    }

    class Telemetry
    {
        /// <summary>
        /// Set true only after StartUp binds the socket, and set false again if StartUp throws or
        /// if any exception escapes Poll.
        /// </summary>
        bool mIsInitialized;

        public bool IsInitialized
        {
            get { return mIsInitialized; }
        }

        /// <summary>
        /// Created in the constructor from the key and overwritten field by field on each Poll that
        /// receives a valid packet.
        /// </summary>
        PlatformCommon.TelemetryInfo mInfo;

        public PlatformCommon.TelemetryInfo Info
        {
            get { return mInfo; }
        }

        // Watch for resetting the data when the game isn't running
        Stopwatch mWatch;

        public Options Options;

        public UdpClient mUDPClient;
        public Socket mSocket;
        public IPAddress mAddress;
        /// <summary>
        /// Starts as the local bind address (any interface, port 8080), but each Receive in Poll
        /// overwrites it with the sender's endpoint.
        /// </summary>
        public IPEndPoint mEndPoint;        

        /// <summary>
        /// Holds the twenty fields in packet order. A field that fails to parse keeps its value
        /// from an earlier packet.
        /// </summary>
        public struct RTCarInfo
        {
            public double time;
            public double altRad;
            public double altBar;
            public double pos_x;
            public double pos_y;
            public double pos_z;
            public double pitch;
            public double bank;
            public double yaw;
            public double acc_x;
            public double acc_y;
            public double acc_z;
            public double vel_x;
            public double vel_y;
            public double vel_z;
            public double spin_x;
            public double spin_y;
            public double spin_z;
            public double altVel;
            public double trueairspeed;
        }

        /// <summary>
        /// Persists across Poll calls, so fields that fail to parse later keep their last good
        /// values.
        /// </summary>
        RTCarInfo mCarInfo = new RTCarInfo();

        /// <summary>
        /// Constructor
        /// </summary>
        public Telemetry(string key)
        {
            mIsInitialized = false;

            mInfo = new PlatformCommon.TelemetryInfo(key);

            // Setup a watch so we can detect when the game has crashed/exited
            mWatch = new Stopwatch();
            // Because timing starts here, Poll reports IsOnTrack as 0 once a second passes without
            // any packet, even if no packet has ever arrived.
            mWatch.Start();
        }

        /// <summary>
        /// Initializes the data streams
        /// </summary>
        public void StartUp()
        {
            // Any failure while binding or configuring leaves the object uninitialised rather than
            // throwing to the caller.
            try
            {              
                // Setup connection.
                mEndPoint = new IPEndPoint(IPAddress.Any, 8080);
                // Throws if port 8080 is already bound, which the catch below handles.
                mUDPClient = new UdpClient(mEndPoint);
                // Non-blocking, so Receive never stalls the caller. Poll checks Available before
                // reading.
                mUDPClient.Client.Blocking = false;
                mUDPClient.Client.ReceiveBufferSize = 1;
                mIsInitialized = true;
            }
            catch (Exception)
            {
                // Closes a client that was created before a later configuration step threw.
                if (mUDPClient != null)
                    mUDPClient.Close();

                mIsInitialized = false;
            }          
        }

        /// <summary>
        /// Meant to be called repeatedly. Each call reads at most one datagram, so a backlog takes
        /// several calls to drain.
        /// </summary>
        public void Poll()
        {
            try
            {
                // See if we need more data
                if (mUDPClient.Available > 0 )
                {
                    {
                        // Passing mEndPoint by ref replaces it with the address of whoever sent
                        // this datagram.
                        byte[] data = mUDPClient.Receive(ref mEndPoint);
                        string msg = Encoding.ASCII.GetString(data);

                        char[] charSeparators = new char[] { ',' };

                        // Empty entries are dropped, so a packet such as "1,,2" yields two fields,
                        // not three. A packet with any empty field therefore falls short of 20
                        // fields and is ignored.
                        String[] strArr = msg.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries);
                        double value;

                        // Only packets with exactly 20 fields are used. Others are ignored, but
                        // they still reach the IsOnTrack and watch reset after this block. Parsing
                        // uses the invariant number format, with a dot as the decimal mark.
                        if (strArr != null && strArr.Count() == 20)
                        {
                            // Each field is parsed independently, so one malformed number does not
                            // stop the other fields from updating.
                            if (Double.TryParse(strArr[0], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                mCarInfo.time = value;

                            if (Double.TryParse(strArr[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                mCarInfo.altRad = value;

                            if (Double.TryParse(strArr[2], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                mCarInfo.altBar = value;

                            if (Double.TryParse(strArr[3], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                mCarInfo.pos_x = value;

                            if (Double.TryParse(strArr[4], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                mCarInfo.pos_y = value;

                            if (Double.TryParse(strArr[5], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                mCarInfo.pos_z = value;

                            if (Double.TryParse(strArr[6], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                mCarInfo.pitch = value;

                            if (Double.TryParse(strArr[7], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                mCarInfo.bank = value;

                            // The received yaw is shifted by pi before it is stored. A raw value
                            // of pi becomes 0, and a raw 0 becomes -pi, which the negation below
                            // turns into Yaw = pi.
                            if (Double.TryParse(strArr[8], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                mCarInfo.yaw = value - Math.PI;

                            if (Double.TryParse(strArr[9], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                mCarInfo.acc_x = value;

                            if (Double.TryParse(strArr[10], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                mCarInfo.acc_y = value;

                            if (Double.TryParse(strArr[11], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                mCarInfo.acc_z = value;

                            if (Double.TryParse(strArr[12], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                mCarInfo.vel_x = value;

                            if (Double.TryParse(strArr[13], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                mCarInfo.vel_y = value;

                            if (Double.TryParse(strArr[14], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                mCarInfo.vel_z = value;

                            if (Double.TryParse(strArr[15], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                mCarInfo.spin_x = value;

                            if (Double.TryParse(strArr[16], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                mCarInfo.spin_y = value;

                            if (Double.TryParse(strArr[17], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                mCarInfo.spin_z = value;

                            if (Double.TryParse(strArr[18], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                mCarInfo.altVel = value;

                            if (Double.TryParse(strArr[19], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                mCarInfo.trueairspeed = value;

                            // Rotation
                            mInfo.Pitch = mCarInfo.pitch; // left to right axis should be Pitch
                            mInfo.Roll = mCarInfo.bank; // front to back axis is Roll
                            mInfo.Yaw = -mCarInfo.yaw; // vertical axis is flipped direction

                            // Acceleration
                            System.Windows.Media.Media3D.Transform3DGroup m_ridingDevice = new System.Windows.Media.Media3D.Transform3DGroup();
                            // The group holds a unit translation pointing down, followed by
                            // rotations for bank about X, yaw about Y and pitch about Z, converted
                            // to degrees. The translation part of the combined matrix is that down
                            // vector turned by the rotations, which gives a gravity direction for
                            // the current attitude.
                            System.Windows.Media.Media3D.AxisAngleRotation3D axisanglerotation3dBank = new System.Windows.Media.Media3D.AxisAngleRotation3D(new System.Windows.Media.Media3D.Vector3D(1, 0, 0), PlatformCommon.TelemetryUtilities.RadToDeg(mCarInfo.bank));
                            System.Windows.Media.Media3D.AxisAngleRotation3D axisanglerotation3dYaw = new System.Windows.Media.Media3D.AxisAngleRotation3D(new System.Windows.Media.Media3D.Vector3D(0, 1, 0), PlatformCommon.TelemetryUtilities.RadToDeg(mCarInfo.yaw));
                            System.Windows.Media.Media3D.AxisAngleRotation3D axisanglerotation3dPitch = new System.Windows.Media.Media3D.AxisAngleRotation3D(new System.Windows.Media.Media3D.Vector3D(0, 0, 1), PlatformCommon.TelemetryUtilities.RadToDeg(mCarInfo.pitch));
                            System.Windows.Media.Media3D.Vector3D gravityVector = new System.Windows.Media.Media3D.Vector3D(0, -1, 0);
                            m_ridingDevice.Children.Clear();
                            // The translation is added first, so the rotations that follow act on
                            // it. Reordering the children changes the resulting offset.
                            m_ridingDevice.Children.Add(new System.Windows.Media.Media3D.TranslateTransform3D(gravityVector));
                            m_ridingDevice.Children.Add(new System.Windows.Media.Media3D.RotateTransform3D(axisanglerotation3dBank));
                            m_ridingDevice.Children.Add(new System.Windows.Media.Media3D.RotateTransform3D(axisanglerotation3dYaw));
                            m_ridingDevice.Children.Add(new System.Windows.Media.Media3D.RotateTransform3D(axisanglerotation3dPitch));

                            // Position
                            mInfo.PositionX = mCarInfo.pos_z;
                            // The game's z, x and y positions become X, Y and Z here. Spin and
                            // velocity below use the same remapping.
                            mInfo.PositionY = mCarInfo.pos_x;
                            mInfo.PositionZ = mCarInfo.pos_y;

                            // Rotation
                            mInfo.SpinX = mCarInfo.spin_z;
                            // Spin uses the same z, x, y to X, Y, Z remapping as position.
                            mInfo.SpinY = mCarInfo.spin_x;
                            mInfo.SpinZ = mCarInfo.spin_y;

                            // Acceleration
                            mInfo.Lateral = -mCarInfo.acc_z + m_ridingDevice.Value.OffsetZ;
                            // With all three angles at zero, the offset is (0, -1, 0). That gives
                            // Lateral = -acc_z, Longitudinal = acc_x and Vertical = acc_y - 1.
                            mInfo.Longitudinal = mCarInfo.acc_x + m_ridingDevice.Value.OffsetX;
                            mInfo.Vertical = mCarInfo.acc_y + m_ridingDevice.Value.OffsetY;

                            // Velocity
                            mInfo.VelocityX = mCarInfo.vel_z;
                            // Velocity follows the same axis order as position and spin.
                            mInfo.VelocityY = mCarInfo.vel_x;
                            mInfo.VelocityZ = mCarInfo.vel_y;

                            // Speed
                            mInfo.Speed = mCarInfo.trueairspeed;
                        }
                    }

                    // These run for every received datagram, including ones ignored for having the
                    // wrong field count.
                    mInfo.SlipAngle = 0;

                    mInfo.IsOnTrack = 1;

                    // Reset the detection watch we use to figure out if the process is closed
                    mWatch.Restart();
                
                }
                else // Haven't seen new data in a bit, reset data as game has probably exited
                {
                    // Elapsed counts from the last received datagram, or from construction if none
                    // has arrived.
                    if (mWatch.Elapsed > TimeSpan.FromSeconds(1))
                    {
                        mInfo.IsOnTrack = 0;
                    }
                }

            }
            catch (Exception)
            {
                // Mark the telemetry stream as not running
                mInfo.IsOnTrack = 0;
                // Poll does not check this flag itself. A Poll made before StartUp, or after a
                // failed StartUp, throws on the null client and lands here, which clears both
                // flags.
                mIsInitialized = false;
            }
        }

        /// <summary>
        /// Shuts down the data streams
        /// </summary>
        public void ShutDown()
        {
            // Close Stream
            if (mUDPClient != null)
                mUDPClient.Close();
       
        }
    }


}
