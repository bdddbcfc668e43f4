/*
 * Holds a platform's profile keys and presets. GenerateAttributes reads limits and defaults from
 * the attributes on a profile enum's members, GenerateDefaultProfile builds a read-only preset
 * from them, and LoadFromFile merges the user's presets from Profiles.xml on top. SelectByKey
 * copies a preset into a working copy, SetValue edits that copy within each key's limits, and Save
 * writes the copy back under a key and registers its hot key. Attributes must be generated before
 * the default profile, verification or any SetValue, since a key without an attribute is dropped
 * or ignored. One lock guards the preset list and the working copy, and events are raised outside
 * it.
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
    /// Platform geometries; a profile attribute tied to geometries is hidden on a platform that lacks them.
    /// </summary>
    [Flags]
    public enum ProfileGeometry
    {
        /// <summary>
        /// Each value is a single bit, so geometries can be combined, e.g. Hexapod | Tripod = 5.
        /// </summary>
        None = 0,
        Hexapod = 1,
        Quadpod = 2,
        Tripod = 4,
        Warp = 8,
    }

    /// <summary>
    /// Name, group, default, limits and units of a profile key, put on the members of a profile enum.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ProfileAttributes : System.Attribute
    {
        public string Name;
        public string Group;
        public double DefaultValue;
        public double Min;
        public double Max;
        public string Units;
        public bool Simple { get; set; }
        /// <summary>
        /// Stays None unless set as a named property in the attribute usage.
        /// </summary>
        public ProfileGeometry Geometry { get; set; }

        /// <summary>
        /// Simple and Geometry are not constructor arguments, so they are given as named properties
        /// where the attribute is applied, e.g. Geometry = ProfileGeometry.Hexapod.
        /// </summary>
        public ProfileAttributes(string name, string group, double defaultValue, double min, double max, string units)
        {
            Name = name;
            Group = group;
            DefaultValue = defaultValue;
            Min = min;
            Max = max;
            Units = units;
        }
    }

    /// <summary>
    /// A profile key as the platform uses it: limits a value is kept within, and how it is shown.
    /// </summary>
    public class ProfileAttribute
    {
        public string Key;
        public string Name;
        public string Group;
        public string Units;
        public double DefaultValue;
        public double Min;
        public double Max;
        /// <summary>
        /// GenerateAttributes starts the optimal range at the full Min..Max span.
        /// </summary>
        public double OptimalStart;
        public double OptimalEnd;
        public bool Simple;
        /// <summary>
        /// Starts true for every attribute that GenerateAttributes builds.
        /// </summary>
        public bool Visible = true;
        public ProfileGeometry Geometry;

        /// <summary>
        /// Works even when Min is above Max by taking the smaller as the lower bound. With Min 10
        /// and Max 0, a value of 15 gives Math.Min(10,15)=10, then Math.Max(0,10)=10, and -3 gives
        /// Math.Max(0,-3)=0.
        /// </summary>
        public double Clamp(double value)
        {
            return Math.Max(Math.Min(Min, Max), Math.Min(Math.Max(Min, Max), value));
        }
    }

    /// <summary>
    /// Serialized as XML attributes of its element rather than as child elements.
    /// </summary>
    public class ProfileValue
    {
        [XmlAttribute]
        public string Key;
        [XmlAttribute]
        public double Value;
    }

    /// <summary>
    /// A profile (preset): a value per key, and the hot key that selects it.
    /// </summary>
    public class ProfileItem
    {
        public string Key;
        public bool ReadOnly;
        /// <summary>
        /// Typed as object. The manager treats it as a hot key only when it is a HotKeyItem, and
        /// XmlSerializer can write a concrete type here only when that type was registered through
        /// AddExtraType.
        /// </summary>
        public object HotKey;
        public List<ProfileValue> Values = new List<ProfileValue>();

        /// <summary>
        /// A key that is not present yields 0, not the attribute default. After
        /// VerifyProfilesWithAttributes every known key is present.
        /// </summary>
        public double GetValue(string key)
        {
            return Values.FirstOrDefault(v => v.Key == key)?.Value ?? 0;
        }

        /// <summary>
        /// Updates the first entry with this key or appends a new one, so a key appears at most
        /// once as long as only this method adds values.
        /// </summary>
        public void SetValue(string key, double value)
        {
            ProfileValue item = Values.FirstOrDefault(v => v.Key == key);
            if (item == null)
                Values.Add(new ProfileValue { Key = key, Value = value });
            else
                item.Value = value;
        }

        /// <summary>
        /// Values are copied into new ProfileValue objects, so editing the clone leaves the source
        /// preset untouched. HotKey is not carried over and stays null.
        /// </summary>
        public ProfileItem Clone(string key)
        {
            return new ProfileItem { Key = key, ReadOnly = ReadOnly, Values = Values.Select(v => new ProfileValue { Key = v.Key, Value = v.Value }).ToList() };
        }

        public override string ToString()
        {
            return Key;
        }
    }

    /// <summary>
    /// Root object of Profiles.xml, written by SaveToFile and read by LoadFromFile.
    /// </summary>
    public class ProfileFile
    {
        public string SelectedProfileKey;
        public bool SimpleMode;
        public ProfileItem[] Profiles;
    }

    public delegate void ProfileEventHandler(string key);

    /// <summary>
    /// A platform's profiles: the read-only defaults and the user's own, the selected one's values (edited within
    /// their attributes' limits), kept in Platforms/[name]/Profiles.xml, and a hot key for each.
    /// </summary>
    public class ProfileManager
    {
        /// <summary>
        /// Key of the read-only preset made by GenerateDefaultProfile, and the fallback used by
        /// SelectByKey and Remove.
        /// </summary>
        public const string DefaultKey = "Default";

        /// <summary>
        /// Guards mProfiles, the replacement of mCurrent, and edits to mCurrent through SetValue.
        /// </summary>
        private readonly object mLock = new object();
        private readonly List<ProfileAttribute> mAttributes = new List<ProfileAttribute>();
        private readonly List<ProfileItem> mProfiles = new List<ProfileItem>();
        /// <summary>
        /// Passed to every XmlSerializer that Serializer builds, so concrete HotKey objects can be
        /// written and read.
        /// </summary>
        private readonly List<Type> mExtraTypes = new List<Type>();
        /// <summary>
        /// Working copy edited by SetValue. It is always a clone, never a stored preset, so edits
        /// stay unsaved until Save.
        /// </summary>
        private ProfileItem mCurrent = new ProfileItem { Key = DefaultKey };
        /// <summary>
        /// The stored preset itself, not a clone. Source reads it instead of mCurrent when
        /// UseAltProfile is set, and SetValue never writes to it.
        /// </summary>
        private ProfileItem mAlt;
        private string mPlatformName;

        public bool Units { get; private set; }
        public bool IgnoreReadOnly { get; private set; }
        public bool IgnoreVisible { get; private set; }
        public bool IgnoreOnState { get; private set; }
        public bool SimpleMode { get; set; }
        public bool UseAltProfile { get; set; }
        public string SelectedProfileKey { get; private set; } = DefaultKey;
        public ProfileItem DefaultProfile { get; private set; }

        public event ProfileEventHandler ProfileItemChanged;
        public event ProfileEventHandler ProfileSelected;
        public event ProfileEventHandler ProfileUpdated;
        public event ProfileEventHandler ProfileRemoved;
        public event ProfileEventHandler ProfileAdded;

        public ProfileManager(bool _units, bool _bIgnoreReadOnly, bool _bIgnoreVisible, bool _bIgnoreOnState)
        {
            Units = _units;
            IgnoreReadOnly = _bIgnoreReadOnly;
            IgnoreVisible = _bIgnoreVisible;
            IgnoreOnState = _bIgnoreOnState;
        }

        /// <summary>
        /// Must be called before LoadFromFile or SaveToFile, since each builds its serializer from
        /// the types known at that moment.
        /// </summary>
        public void AddExtraType(Type type)
        {
            if (!mExtraTypes.Contains(type))
                mExtraTypes.Add(type);
        }

        /// <summary>
        /// Enum fields without a ProfileAttributes attribute get a fallback with the field name as
        /// display name and limits 0..100. A later call replaces entries by key, so keys from
        /// several enums can be combined.
        /// </summary>
        public void GenerateAttributes(Type profileEnum)
        {
            foreach (FieldInfo field in profileEnum.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var a = field.GetCustomAttribute<ProfileAttributes>() ?? new ProfileAttributes(field.Name, "", 0, 0, 100, "");
                mAttributes.RemoveAll(i => i.Key == field.Name);
                mAttributes.Add(new ProfileAttribute { Key = field.Name, Name = a.Name, Group = a.Group, Units = a.Units, DefaultValue = a.DefaultValue, Min = a.Min, Max = a.Max, OptimalStart = a.Min, OptimalEnd = a.Max, Simple = a.Simple, Geometry = a.Geometry });
            }
        }

        public IEnumerable<ProfileAttribute> Attributes { get { return mAttributes; } }

        /// <summary>
        /// Looks up by the member's name, so two enums with a member of the same name share one
        /// attribute.
        /// </summary>
        public ProfileAttribute GetAttributes(Enum key)
        {
            return GetAttributes(key.ToString());
        }

        public ProfileAttribute GetAttributes(string key)
        {
            return mAttributes.FirstOrDefault(a => a.Key == key);
        }

        /// <summary>
        /// Needs GenerateAttributes first; with no attributes the default preset has no values.
        /// Each default is clamped, so a default of 150 with Max 100 is stored as 100, and Add
        /// replaces any earlier preset under this key.
        /// </summary>
        public void GenerateDefaultProfile()
        {
            var profile = new ProfileItem { Key = DefaultKey, ReadOnly = true };
            foreach (ProfileAttribute attribute in mAttributes)
                profile.SetValue(attribute.Key, attribute.Clamp(attribute.DefaultValue));
            DefaultProfile = profile;
            Add(profile);
        }

        public void Add(IEnumerable<ProfileItem> profiles)
        {
            foreach (ProfileItem profile in profiles)
                Add(profile);
        }

        /// <summary>
        /// Replaces any preset with the same key, so keys stay unique. The new preset goes to the
        /// end of the list, which changes the order Items returns.
        /// </summary>
        public void Add(ProfileItem profile)
        {
            lock (mLock)
            {
                mProfiles.RemoveAll(p => p.Key == profile.Key);
                mProfiles.Add(profile);
            }
        }

        public ProfileItem[] Items
        {
            // Returns a snapshot array, so callers can iterate while presets are added or removed.
            // The ProfileItem objects themselves are shared.
            get { lock (mLock) return mProfiles.ToArray(); }
        }

        public ProfileItem Get(string key)
        {
            lock (mLock)
                return mProfiles.FirstOrDefault(p => p.Key == key);
        }

        /// <summary>
        /// Adds the missing keys at their defaults, keeps every value within its limits and drops unknown keys.
        /// </summary>
        public void VerifyProfilesWithAttributes()
        {
            // Includes mCurrent, so the working copy is corrected too. With limits 0..100, a
            // stored 120 becomes 100, a missing key gets its clamped default, and a value whose
            // key has no attribute is removed.
            foreach (ProfileItem profile in Items.Concat(new[] { mCurrent }))
            {
                profile.Values.RemoveAll(v => GetAttributes(v.Key) == null);
                foreach (ProfileAttribute attribute in mAttributes)
                {
                    ProfileValue value = profile.Values.FirstOrDefault(v => v.Key == attribute.Key);
                    profile.SetValue(attribute.Key, attribute.Clamp(value == null ? attribute.DefaultValue : value.Value));
                }
            }
        }

        private static string FilePath(string platformName, string file)
        {
            // Path.Combine skips the empty string, so a null platform name puts the file directly
            // under Platforms.
            return Path.Combine(SettingsManager.Root, "Platforms", platformName ?? "", file);
        }

        private XmlSerializer Serializer()
        {
            // A new serializer is built on each call, so it picks up types added since the last
            // one.
            return new XmlSerializer(typeof(ProfileFile), mExtraTypes.ToArray());
        }

        /// <summary>
        /// A missing file changes nothing except the remembered platform name. For a stored
        /// read-only preset such as the default, only the hot key is taken from the file, so its
        /// values keep coming from the attributes; run GenerateDefaultProfile first to get this.
        /// SelectedProfileKey is set, but values are loaded only by a later SelectByKey.
        /// </summary>
        public void LoadFromFile(string platformName)
        {
            mPlatformName = platformName;
            string path = FilePath(platformName, "Profiles.xml");
            if (!File.Exists(path))
                return;
            ProfileFile file;
            using (var stream = File.OpenRead(path))
                file = (ProfileFile)Serializer().Deserialize(stream);
            // Profiles is null when the file has no Profiles element.
            foreach (ProfileItem profile in file.Profiles ?? new ProfileItem[0])
            {
                ProfileItem existing = Get(profile.Key);
                if (existing != null && existing.ReadOnly)
                    existing.HotKey = profile.HotKey ?? existing.HotKey;
                else
                    Add(profile);
            }
            SimpleMode = file.SimpleMode;
            if (file.SelectedProfileKey != null)
                SelectedProfileKey = file.SelectedProfileKey;
        }

        /// <summary>
        /// Read-only presets are written with key, flag and hot key but no values, so their values
        /// are rebuilt from the attributes on load. The folder is created if needed, and
        /// File.Create overwrites an existing file.
        /// </summary>
        public void SaveToFile(string platformName)
        {
            string path = FilePath(platformName, "Profiles.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var file = new ProfileFile
            {
                SelectedProfileKey = SelectedProfileKey,
                SimpleMode = SimpleMode,
                Profiles = Items.Select(p => p.ReadOnly ? new ProfileItem { Key = p.Key, ReadOnly = true, HotKey = p.HotKey, Values = new List<ProfileValue>() } : p).ToArray(),
            };
            using (var stream = File.Create(path))
                Serializer().Serialize(stream, file);
        }

        /// <summary>
        /// Gives every profile a hot key (none pressed yet) that selects it.
        /// </summary>
        public void AddDefaultProfilesForHotKey()
        {
            foreach (ProfileItem profile in Items)
            {
                // Keeps a HotKeyItem already present, e.g. one loaded from file, and replaces
                // anything else, including null.
                if (!(profile.HotKey is HotKeyItem))
                    profile.HotKey = new HotKeyItem();
            }
        }

        /// <summary>
        /// Hands the profiles' hot keys to the session's hot keys, as "selectprofile" actions for this platform.
        /// </summary>
        public void RegisterHotKeys(string platformName)
        {
            // Remembers the platform name that RegisterHotKey needs to build keys. Until this or
            // LoadFromFile has run, RegisterHotKey returns without registering.
            mPlatformName = platformName;
            foreach (ProfileItem profile in Items)
                RegisterHotKey(profile);
        }

        private void RegisterHotKey(ProfileItem profile)
        {
            if (!(profile.HotKey is HotKeyItem item) || mPlatformName == null)
                return;
            // For platform P and profile Fast, the key is Profile.P.Fast and the action is
            // selectprofile:P,Fast.
            item.Key = "Profile." + mPlatformName + "." + profile.Key;
            item.Name = "Select Profile " + profile.Key;
            item.Category = mPlatformName;
            item.ActionKey = "selectprofile:" + mPlatformName + "," + profile.Key;
            HotKeyManager.Add(item);
        }

        /// <summary>
        /// Selects a profile (the default when there is none under this key): its values become the current ones.
        /// </summary>
        public void SelectByKey(string key, bool raiseSelected, bool force = false)
        {
            // An unknown key falls back to the default. If neither exists, nothing changes and no
            // event is raised.
            ProfileItem profile = Get(key) ?? Get(DefaultKey);
            if (profile == null)
                return;
            lock (mLock)
            {
                mCurrent = profile.Clone(profile.Key);
                SelectedProfileKey = profile.Key;
            }
            if (raiseSelected)
                OnProfileSelected(profile.Key);
        }

        public void SelectAltByKey(string key, bool selectDefault)
        {
            // With selectDefault false, an unknown key clears mAlt, so Source reverts to mCurrent
            // even while UseAltProfile is set.
            mAlt = Get(key) ?? (selectDefault ? Get(DefaultKey) : null);
        }

        public void OnProfileSelected(string key)
        {
            ProfileSelected?.Invoke(key);
        }

        private ProfileItem Source { get { return UseAltProfile && mAlt != null ? mAlt : mCurrent; } }

        /// <summary>
        /// A current value; as percent, its place between the attribute's Min (0) and Max (100).
        /// </summary>
        public double GetValue(Enum key, bool percent)
        {
            // Reads from Source, so while the alternate profile is active this can return a value
            // that SetValue does not change. With Min 20, Max 60 and value 30, the percent is
            // (30-20)*100/40 = 25. With no attribute, or Min equal to Max, the raw value is
            // returned even in percent mode.
            double value = Source.GetValue(key.ToString());
            ProfileAttribute attribute = GetAttributes(key);
            if (!percent || attribute == null || attribute.Max == attribute.Min)
                return value;
            return (value - attribute.Min) * 100.0 / (attribute.Max - attribute.Min);
        }

        /// <summary>
        /// Sets a current value, kept within its attribute's limits.
        /// </summary>
        public void SetValue(Enum key, double value, bool raiseChanged)
        {
            SetValue(key.ToString(), value, raiseChanged);
        }

        /// <summary>
        /// Unknown keys are ignored silently and raise no event. The clamped value goes to
        /// mCurrent, never to mAlt.
        /// </summary>
        public void SetValue(string key, double value, bool raiseChanged)
        {
            ProfileAttribute attribute = GetAttributes(key);
            if (attribute == null)
                return;
            lock (mLock)
                mCurrent.SetValue(key, attribute.Clamp(value));
            if (raiseChanged)
                ProfileItemChanged?.Invoke(key);
        }

        /// <summary>
        /// Inverse of GetValue's percent form: with Min 20 and Max 60, 25 percent gives 20 +
        /// 25*40/100 = 30. Percents outside 0..100 are clamped by SetValue, so 150 gives 80, which
        /// becomes 60.
        /// </summary>
        public void SetValuePercent(Enum key, double percent, bool raiseChanged)
        {
            ProfileAttribute attribute = GetAttributes(key);
            if (attribute != null)
                SetValue(key, attribute.Min + percent * (attribute.Max - attribute.Min) / 100.0, raiseChanged);
        }

        /// <summary>
        /// The current values differ from the selected profile's.
        /// </summary>
        public bool IsModified
        {
            get
            {
                ProfileItem saved = Get(SelectedProfileKey);
                // Compares only the keys in the working copy, each read through GetValue, so a key
                // missing from the saved preset counts as 0. A selected key with no stored preset
                // counts as modified.
                return saved == null || mCurrent.Values.Any(v => saved.GetValue(v.Key) != v.Value);
            }
        }

        /// <summary>
        /// Stores the current values in the selected profile, or under a new key; read-only defaults are not overwritten.
        /// </summary>
        public bool Save(string key)
        {
            ProfileItem existing = Get(key);
            // Blank keys are refused. An existing read-only preset is refused unless
            // IgnoreReadOnly is set, in which case it is overwritten as a writable preset.
            if (string.IsNullOrWhiteSpace(key) || (existing != null && existing.ReadOnly && !IgnoreReadOnly))
                return false;
            ProfileItem profile = mCurrent.Clone(key);
            profile.ReadOnly = false;
            // Keeps the replaced preset's hot key, so its binding survives; a new preset gets an
            // empty HotKeyItem.
            profile.HotKey = existing?.HotKey ?? new HotKeyItem();
            Add(profile);
            RegisterHotKey(profile);
            // Reselecting makes the working copy a fresh clone of the saved preset, so IsModified
            // reads false. No ProfileSelected event is raised here.
            SelectByKey(key, false, true);
            if (existing == null)
                ProfileAdded?.Invoke(key);
            else
                ProfileUpdated?.Invoke(key);
            return true;
        }

        /// <summary>
        /// Removes a user profile; when it was selected, the default is selected.
        /// </summary>
        public bool Remove(string key)
        {
            ProfileItem profile = Get(key);
            if (profile == null || (profile.ReadOnly && !IgnoreReadOnly))
                return false;
            lock (mLock)
                mProfiles.Remove(profile);
            // Takes the preset's HotKeyItem out of HotKeyManager.Items, so it is no longer listed
            // there.
            if (profile.HotKey is HotKeyItem item)
                HotKeyManager.Items.Remove(item);
            ProfileRemoved?.Invoke(key);
            // Falls back to the default preset and raises ProfileSelected after ProfileRemoved.
            if (SelectedProfileKey == key)
                SelectByKey(DefaultKey, true, true);
            return true;
        }
    }
}
