using System;
using System.Windows.Forms;

namespace PlatformCommon
{
    /// <summary>
    /// Describes a hot key: its name, category, the action it hands on and its default keys.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class HotKeyAttribute : Attribute
    {
        public string Name { get; set; }
        public string Category { get; set; }
        public string ActionKey { get; set; }
        public Keys DefaultHotKey { get; set; } = Keys.None;
        public Keys DefaultModifierKey { get; set; } = Keys.None;
    }
}
