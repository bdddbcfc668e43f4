namespace PlatformCommon
{
    /// <summary>
    /// What a platform variant is: shown where the user picks a platform.
    /// </summary>
    public class PlatformDescription
    {
        public string Type { get; set; }
        public string Variant { get; set; }
        public string Base { get; set; }
        public string Description { get; set; }
        public string Caps { get; set; }
        public string HardwareRevision { get; set; }
    }
}
