/*
 * DeviceState is one device report packed field by field, holding axis values plus raw angle,
 * speed and torque readings. DeviceStateHistory keeps a fixed-length list of these reports, newest
 * first. From construction on, the list is filled with NumSamples placeholder entries, so
 * Sample(index) works for any index below NumSamples. Add inserts and trims under a lock on the
 * list, but Sample and Reset read or rebuild it without that lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Platforms.Base.TurnBox
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DeviceState
    {
        public byte ID;
        public short X;
        public short Y;
        public short Z;
        public short RZ;
        public byte Buttons;
        public byte Message;
        public short Reserved0;

        public short RPM;
        public short RawY;
        public short RawZ;
        public short RawRZ;
        public short RawAngle;
        public short ActualTorque;
        public short CommandedTorque;
        public short DirectXTorque;
        public short WaveGen;
        public short Version;
        public short Reserved5;
        public short Reserved6;
        public short Reserved7;
        public short Reserved8;
        public byte Reserved9;

        /// <summary>
        /// Widens the short torque to double for consumers that want a floating value, so -120
        /// reads as -120.0.
        /// </summary>
        public double DirectXBinding
        {
            get { return DirectXTorque; }
        }

        public double ActualBinding
        {
            get { return ActualTorque; }
        }

        public double CommandBinding
        {
            get { return CommandedTorque; }
        }


        /// <summary>
        /// Returns every reading to its rest value, but ID and Reserved0 keep whatever they held.
        /// </summary>
        public void Reset()
        {
            Message = 0;
            Buttons = 0;
            RPM = 0;
            RawAngle = 0;

            //Midpoint
            X = 0;
            Y = 32767;
            Z = 32767;
            RZ = 32767;

            RawY = 0;
            RawZ = 0;
            RawRZ = 0;
            RawAngle = 0;
            ActualTorque = 0;
            CommandedTorque = 0;
            DirectXTorque = 0;
            WaveGen = 0;
            Version = 0;
            Reserved5 = 0;
            Reserved6 = 0;
            Reserved7 = 0;
            Reserved8 = 0;
            Reserved9 = 0;
        }

        /// <summary>
        /// Copies all fields, including ID and the reserved ones, so the result equals the source.
        /// </summary>
        public DeviceState(DeviceState source)
        {
            this.ID = source.ID;
            this.X = source.X;
            this.Y = source.Y;
            this.Z = source.Z;
            this.RZ = source.RZ;
            this.Buttons = source.Buttons;
            this.Message = source.Message;
            this.Reserved0 = source.Reserved0;
            this.RPM = source.RPM;
            this.RawY = source.RawY;
            this.RawZ = source.RawZ;
            this.RawRZ = source.RawRZ;
            this.RawAngle = source.RawAngle;
            this.ActualTorque = source.ActualTorque;
            this.CommandedTorque = source.CommandedTorque;
            this.DirectXTorque = source.DirectXTorque;
            this.WaveGen = source.WaveGen;
            this.Version = source.Version;
            this.Reserved5 = source.Reserved5;
            this.Reserved6 = source.Reserved6;
            this.Reserved7 = source.Reserved7;
            this.Reserved8 = source.Reserved8;
            this.Reserved9 = source.Reserved9;
        }

    }

    public class DeviceStateHistory
    {
        int mNumSamples;
        List<DeviceState> mSamples;

        public List<DeviceState> Samples
        {
            get { return mSamples; }
        }

        public int NumSamples
        {
            get { return mNumSamples; }
        }

        /// <summary>
        /// NumSamples is both the list capacity and the fixed length that Reset and Add maintain.
        /// </summary>
        public DeviceStateHistory(int NumSamples)
        {
            mNumSamples = NumSamples;
            mSamples = new List<DeviceState>(NumSamples);
            Reset();
        }

        public void Add(DeviceState StateSample)
        {
            lock (mSamples)
            {
                // Inserting at 0 shifts older entries back, so index 0 is always the newest. With
                // NumSamples 3 and [a,b,c], Add(d) gives [d,a,b,c], and then c is removed to leave
                // [d,a,b].
                mSamples.Insert(0, StateSample);

                if (mSamples.Count > mNumSamples)  // should never exceed by more than one
                {
                    mSamples.RemoveAt(mSamples.Count - 1);  // remove oldest
                }
            }
        }

        /// <summary>
        /// An index outside 0..NumSamples-1 throws from the List indexer.
        /// </summary>
        public DeviceState Sample(int index)
        {
            return mSamples[index];
        }

        public void Reset()
        {
            mSamples.Clear();
            // A new array starts with all fields zero. The loop then sets Y, Z and RZ to 32767, so
            // each placeholder matches a DeviceState after its Reset.
            DeviceState[] toAdd = new DeviceState[NumSamples];
            for (int i = 0; i < toAdd.Count(); i++)
            {
                toAdd[i].Y = 32767;
                toAdd[i].Z = 32767;
                toAdd[i].RZ = 32767;
            }
            mSamples.AddRange(toAdd);  // add NumSample empty entries
        }// Reset

    } // DeviceStateHistory
}
