using System.Diagnostics.CodeAnalysis;

namespace ForceControl
{
    /// <summary>
    /// Types of PageWindow.
    /// </summary>
    public enum PageWindowType
    {
        /// <summary>
        /// Telemetry page.
        /// </summary>
        Telemetry,
        /// <summary>
        /// Input manager page.
        /// </summary>
        Input,
    }
}
