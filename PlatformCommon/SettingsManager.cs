/*
 * Stores settings keyed by the member names of an enum and reads and writes them as an XML array
 * of key/value pairs. Each member's default comes from a SettingsAttributes on that member.
 * GenerateSettings runs first. Stored value types that the serializer cannot infer must be
 * registered with AddExtraType before any load or save. LoadFromFile then lays the file over the
 * defaults, and VerifySettings refills any key the file lacked. One lock guards the tables, and
 * SettingsChanged is raised outside it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace PlatformCommon
{
    /// <summary>
    /// Raised when a setting is changed with its change event asked for.
    /// </summary>
    public delegate void SettingsChangedEventHandler();

    /// <summary>
    /// Default value of a setting, put on the members of a settings enum.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SettingsAttributes : Attribute
    {
        public object DefaultValue { get; set; }
    }

    /// <summary>
    /// One stored setting: the name of its enum member and its value.
    /// </summary>
    public class SettingsItem
    {
        public string Key;
        public object Value;
    }

    /// <summary>
    /// Settings keyed by the members of an enum, kept in an XML file per folder and name under <see cref="Root"/>.
    /// </summary>
    public class SettingsManager
    {
        /// <summary>
        /// Folder that holds every settings file.
        /// </summary>
        public static string Root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ForceControl");

        private readonly object mLock = new object();
        /// <summary>
        /// Holds the attribute for each enum member name; a member without one gets an attribute
        /// whose DefaultValue is null.
        /// </summary>
        private readonly Dictionary<string, SettingsAttributes> mAttributes = new Dictionary<string, SettingsAttributes>();
        private readonly Dictionary<string, object> mValues = new Dictionary<string, object>();
        private readonly List<Type> mExtraTypes = new List<Type>();

        public event SettingsChangedEventHandler SettingsChanged;

        public void GenerateSettings(Type settingsType)
        {
            GenerateAttributes(settingsType);
            GenerateDefaultSettings();
        }

        public void GenerateAttributes(Type settingsType)
        {
            lock (mLock)
            {
                // Enum members are public static fields, so there is one entry per member; a
                // second call with another type adds to the table instead of replacing it.
                foreach (FieldInfo field in settingsType.GetFields(BindingFlags.Public | BindingFlags.Static))
                    mAttributes[field.Name] = field.GetCustomAttribute<SettingsAttributes>() ?? new SettingsAttributes();
            }
        }

        public void GenerateDefaultSettings()
        {
            lock (mLock)
            {
                // Discards any loaded values in favour of the defaults.
                mValues.Clear();
                foreach (var attribute in mAttributes)
                    mValues[attribute.Key] = attribute.Value.DefaultValue;
            }
        }

        public void AddExtraType(Type type)
        {
            lock (mLock)
            {
                if (!mExtraTypes.Contains(type))
                    mExtraTypes.Add(type);
            }
        }

        private string FilePath(string folder, string name)
        {
            // A null folder puts the file directly under Root; folder "Profiles" with name "Main"
            // gives Root\Profiles\Main.xml.
            return Path.Combine(Root, folder ?? "", name + ".xml");
        }

        private XmlSerializer Serializer()
        {
            // Built anew on every load and save, so types added by AddExtraType since the last
            // call are included.
            return new XmlSerializer(typeof(SettingsItem[]), mExtraTypes.ToArray());
        }

        public void LoadFromFile(string folder, string name)
        {
            string path = FilePath(folder, name);
            // With no file, the current values stay as they are.
            if (!File.Exists(path))
                return;
            lock (mLock)
            {
                // XmlSerializer reports malformed content as InvalidOperationException, which is
                // caught here; errors opening the file are not caught.
                try
                {
                    SettingsItem[] items;
                    using (var stream = File.OpenRead(path))
                        items = (SettingsItem[])Serializer().Deserialize(stream);
                    // File keys overwrite or add to the current values, keys missing from the file
                    // keep theirs, and keys with no enum member are kept as well.
                    foreach (var item in items)
                        mValues[item.Key] = item.Value;
                }
                catch (InvalidOperationException)
                {
                    //unreadable file: keep the defaults
                }
            }
        }

        public void SaveToFile(string folder, string name)
        {
            string path = FilePath(folder, name);
            // Creates Root and the folder if needed; File.Create then replaces any existing file.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            lock (mLock)
            {
                var items = mValues.Select(pair => new SettingsItem { Key = pair.Key, Value = pair.Value }).ToArray();
                using (var stream = File.Create(path))
                    Serializer().Serialize(stream, items);
            }
        }

        public void DeleteAllFile(string folder)
        {
            string path = Path.Combine(Root, folder ?? "");
            if (Directory.Exists(path))
            {
                // Only files directly in the folder are deleted; subfolders and the folder itself
                // remain.
                foreach (string file in Directory.GetFiles(path))
                    File.Delete(file);
            }
        }

        /// <summary>
        /// Adds the default of every setting that the file did not hold.
        /// </summary>
        public void VerifySettings()
        {
            lock (mLock)
            {
                foreach (var attribute in mAttributes)
                {
                    if (!mValues.ContainsKey(attribute.Key))
                        mValues[attribute.Key] = attribute.Value.DefaultValue;
                }
            }
        }

        public object GetValue(Enum key)
        {
            lock (mLock)
            {
                object value;
                // key.ToString() gives the member name used as the key, and an unknown key yields
                // null.
                return mValues.TryGetValue(key.ToString(), out value) ? value : null;
            }
        }

        public void SetValue(Enum key, object value, bool raiseChanged = false)
        {
            lock (mLock)
                mValues[key.ToString()] = value;
            // Raised only on request and after the lock is released; the stored value is never
            // checked against the default's type.
            if (raiseChanged)
                SettingsChanged?.Invoke();
        }

        public void SetValueDefault(Enum key, bool raiseChanged)
        {
            SettingsAttributes attribute;
            lock (mLock)
                mAttributes.TryGetValue(key.ToString(), out attribute);
            // A key with no attribute entry stores null.
            SetValue(key, attribute?.DefaultValue, raiseChanged);
        }

        /// <summary>
        /// The typed getters convert whatever is stored: a missing or null value gives false, 0 or
        /// an empty string, and a value that cannot be converted makes Convert throw.
        /// </summary>
        public bool GetBool(Enum key) { return Convert.ToBoolean(GetValue(key)); }
        public int GetInt(Enum key) { return Convert.ToInt32(GetValue(key)); }
        public double GetDouble(Enum key) { return Convert.ToDouble(GetValue(key)); }
        public decimal GetDecimal(Enum key) { return Convert.ToDecimal(GetValue(key)); }
        public string GetString(Enum key) { return Convert.ToString(GetValue(key)); }
    }
}
