using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Microsoft.Win32;

namespace PlatformCommon
{
    /// <summary>
    /// A hot key of the session: what it is called, the action it hands on and the keys that press it.
    /// </summary>
    public class HotKeyItem
    {
        public string Key;
        public string Name;
        public string Category;
        public string ActionKey;
        public Keys HotKey;
        public Keys ModifierKey;
        public Keys DefaultHotKey;
        public Keys DefaultModifierKey;
    }

    /// <summary>
    /// The session's hot keys: defaults from the [HotKey] attributes, custom keys from the registry.
    /// </summary>
    public static class HotKeyManager
    {
        public static string RegistryPath = @"Software\ForceControl\HotKeys";

        public static List<HotKeyItem> Items { get; } = new List<HotKeyItem>();

        /// <summary>
        /// Adds the members of a hot key enum at their defaults, then applies the custom keys read from the registry.
        /// </summary>
        public static void Register(Type hotKeyEnum)
        {
            foreach (FieldInfo field in hotKeyEnum.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                HotKeyAttribute attribute = field.GetCustomAttribute<HotKeyAttribute>();
                if (attribute == null)
                    continue;
                var item = new HotKeyItem
                {
                    Key = field.Name,
                    Name = attribute.Name,
                    Category = attribute.Category,
                    ActionKey = attribute.ActionKey,
                    HotKey = attribute.DefaultHotKey,
                    ModifierKey = attribute.DefaultModifierKey,
                    DefaultHotKey = attribute.DefaultHotKey,
                    DefaultModifierKey = attribute.DefaultModifierKey,
                };
                Items.RemoveAll(i => i.Key == item.Key);
                Items.Add(item);
                Load(item);
            }
        }

        /// <summary>
        /// Adds a hot key made elsewhere (e.g. a profile's), with its custom keys from the registry.
        /// </summary>
        public static void Add(HotKeyItem item)
        {
            Items.RemoveAll(i => i.Key == item.Key);
            Items.Add(item);
            Load(item);
        }

        private static void Load(HotKeyItem item)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryPath))
            {
                string value = key?.GetValue(item.Key) as string;
                string[] parts = value?.Split(',');
                if (parts != null && parts.Length == 2 && int.TryParse(parts[0], out int hotKey) && int.TryParse(parts[1], out int modifier))
                {
                    item.HotKey = (Keys)hotKey;
                    item.ModifierKey = (Keys)modifier;
                }
            }
        }

        /// <summary>
        /// Sets the keys of a hot key and stores them in the registry.
        /// </summary>
        public static void Save(HotKeyItem item, Keys hotKey, Keys modifierKey)
        {
            item.HotKey = hotKey;
            item.ModifierKey = modifierKey;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPath))
                key.SetValue(item.Key, (int)hotKey + "," + (int)modifierKey);
        }

        /// <summary>
        /// The hot key that a key press (key code with modifiers) matches, or null.
        /// </summary>
        public static HotKeyItem Match(Keys keyData)
        {
            Keys code = keyData & Keys.KeyCode;
            Keys modifiers = keyData & Keys.Modifiers;
            return Items.FirstOrDefault(i => i.HotKey != Keys.None && i.HotKey == code && i.ModifierKey == modifiers);
        }

        public static string ToText(HotKeyItem item)
        {
            return item.HotKey == Keys.None ? "" : new KeysConverter().ConvertToString(item.HotKey | item.ModifierKey);
        }
    }
}
