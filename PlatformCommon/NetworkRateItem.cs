using System;

namespace PlatformCommon
{
    /// <summary>
    /// A rate for the controller link: a segment of 2^DT samples of Clock microseconds each.
    /// </summary>
    public class NetworkRateItem
    {
        public string Key { get; private set; }
        public string Description { get; private set; }
        public int DT { get; private set; }
        public int Clock { get; private set; }

        public NetworkRateItem(string key, string description, int dt, int clk)
        {
            Key = key;
            Description = description;
            DT = dt;
            Clock = clk;
        }

        public double Period_ms
        {
            get { return Math.Pow(2, DT) * Clock / 1000.0; }
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
