/*
 * Remembers, for each module key, which profile key to select when that module becomes current,
 * and applies it through the platform's "Profile" object. Set and Get edit and read an in-memory
 * list under a lock on the manager. Module_Changed looks up the entry and selects the profile only
 * if the ProfileManager still holds it. LoadFromFile replaces the whole list from the XML file
 * under the settings root, and nothing persists until SaveToFile writes a snapshot back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

using PlatformCommon.Interface;

namespace PlatformCommon
{
    public class PreferredProfileItem
    {
        [XmlAttribute]
        public string ModuleKey;
        [XmlAttribute]
        public string ProfileKey;
    }

    /// <summary>
    /// The profile a platform selects when a module (game) is picked, per module; kept in
    /// Platforms/[name]/PreferredProfiles.xml.
    /// </summary>
    public class PreferredProfileManager
    {
        private readonly IPlatform mPlatform;
        /// <summary>
        /// LoadFromFile replaces this whole list, so readers should go through Items, which copies
        /// it under the lock.
        /// </summary>
        private List<PreferredProfileItem> mItems = new List<PreferredProfileItem>();

        public PreferredProfileManager(IPlatform platform)
        {
            mPlatform = platform;
        }

        public PreferredProfileItem[] Items
        {
            // Returns a copy, so Get and callers can enumerate it while Set or LoadFromFile change
            // the list.
            get { lock (this) return mItems.ToArray(); }
        }

        public string Get(string moduleKey)
        {
            return Items.FirstOrDefault(i => i.ModuleKey == moduleKey)?.ProfileKey;
        }

        /// <summary>
        /// Sets (or, with no profile key, clears) the preferred profile of a module.
        /// </summary>
        public void Set(string moduleKey, string profileKey)
        {
            lock (this)
            {
                // After a Set, a module has at most one entry, even if the loaded file held
                // duplicates for it.
                mItems.RemoveAll(i => i.ModuleKey == moduleKey);
                if (!string.IsNullOrEmpty(profileKey))
                    mItems.Add(new PreferredProfileItem { ModuleKey = moduleKey, ProfileKey = profileKey });
            }
        }

        public void Module_Changed(string moduleKey)
        {
            string profileKey = Get(moduleKey);
            var profile = mPlatform.GetObject("Profile") as ProfileManager;
            // Skips a key whose profile no longer exists, and a platform with no "Profile" object.
            if (profileKey != null && profile?.Get(profileKey) != null)
                profile.SelectByKey(profileKey, true);
        }

        private static string FilePath(string platformName)
        {
            // A null platform name gives a file directly under Platforms.
            return Path.Combine(SettingsManager.Root, "Platforms", platformName ?? "", "PreferredProfiles.xml");
        }

        public void LoadFromFile(string platformName)
        {
            string path = FilePath(platformName);
            // With no file the current list stays as it is; an XML error throws before the lock,
            // so the list is also left unchanged.
            if (!File.Exists(path))
                return;
            using (var stream = File.OpenRead(path))
            {
                var items = (PreferredProfileItem[])new XmlSerializer(typeof(PreferredProfileItem[])).Deserialize(stream);
                lock (this)
                    mItems = items.ToList();
            }
        }

        public void SaveToFile(string platformName)
        {
            string path = FilePath(platformName);
            // Creates Platforms/[name] on the first save; File.Create then overwrites any earlier
            // file.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = File.Create(path))
                new XmlSerializer(typeof(PreferredProfileItem[])).Serialize(stream, Items);
        }
    }
}
