/*
 * Edits the profiles held by the platform's "Profile" object. The combo lists its items, and the
 * grid lists its attributes, filtered by visibility and Simple Mode, with only the Value column
 * editable. An edited value is parsed and passed to SetValue, and the cell is then rewritten from
 * the value the profile holds. The buttons and the Simple Mode box act on that object, and each
 * action that changes it writes the profiles through SaveToFile with the platform's name. Each
 * tick refills the page when the selected key no longer matches the shown one, and refreshes the
 * status line, including the picked module's preferred profile.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using PlatformCommon.Interface;

namespace PlatformCommon.Pages
{
    /// <summary>
    /// The platform's profiles: select one, edit its values within their limits, save it (or under a new name),
    /// remove it, and make it the preferred profile of the picked module.
    /// </summary>
    public class pageProfile : PlatformPage
    {
        private readonly ComboBox comboProfiles = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
        private readonly TextBox textName = new TextBox { Width = 160 };
        private readonly CheckBox checkSimple = new CheckBox { Text = "Simple Mode", AutoSize = true };
        private readonly Label labelStatus = new Label { AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
        private readonly DataGridView gridValues = new DataGridView
        {
            Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false,
            SelectionMode = DataGridViewSelectionMode.CellSelect, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
        };
        /// <summary>
        /// Set while FillProfiles sets the controls, so that setting checkSimple.Checked there does
        /// not run the toggle handler.
        /// </summary>
        private bool mIgnore;
        /// <summary>
        /// The selected key as of the last FillProfiles; UpdatePage compares it with the current
        /// key to notice a selection made elsewhere.
        /// </summary>
        private string mShownKey;

        public pageProfile(IPlatform platform) : base(platform)
        {
            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 64 };
            bar.Controls.Add(comboProfiles);
            bar.Controls.Add(Button("Select", (s, e) => SelectProfile()));
            // Save writes to the currently selected profile key, not to the item shown in the
            // combo.
            bar.Controls.Add(Button("Save", (s, e) => Save(Profile.SelectedProfileKey)));
            bar.Controls.Add(textName);
            // The name is trimmed, so a blank name reaches Save as an empty string, and Save
            // reports it when Profile.Save fails.
            bar.Controls.Add(Button("Save As", (s, e) => Save(textName.Text.Trim())));
            bar.Controls.Add(Button("Remove", (s, e) => Remove()));
            bar.Controls.Add(Button("Preferred for Game", (s, e) => SetPreferred()));
            bar.Controls.Add(checkSimple);
            bar.Controls.Add(labelStatus);
            checkSimple.CheckedChanged += (s, e) =>
            {
                // The toggle action runs only when the box disagrees with the profile's
                // SimpleMode, so a change that already matches the profile does nothing.
                if (!mIgnore && Profile != null && Profile.SimpleMode != checkSimple.Checked)
                {
                    Get<ActionManager>("Action")?.Run("togglesimple");
                    SaveProfiles();
                    FillValues();
                }
            };

            foreach (string column in new[] { "Group", "Name", "Value", "Min", "Max", "Units" })
                gridValues.Columns.Add(column, column);
            foreach (DataGridViewColumn column in gridValues.Columns)
                column.ReadOnly = column.Name != "Value";
            gridValues.Columns["Value"].DefaultCellStyle.BackColor = Color.LightYellow;
            gridValues.CellEndEdit += gridValues_CellEndEdit;

            Controls.Add(gridValues);
            Controls.Add(bar);
            FillProfiles();
        }

        /// <summary>
        /// The object is looked up again on each use rather than kept.
        /// </summary>
        private ProfileManager Profile { get { return Get<ProfileManager>("Profile"); } }

        private static Button Button(string text, EventHandler click)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            return button;
        }

        private void FillProfiles()
        {
            if (Profile == null)
                return;
            mIgnore = true;
            comboProfiles.Items.Clear();
            comboProfiles.Items.AddRange(Profile.Items);
            mShownKey = Profile.SelectedProfileKey;
            // SelectedItem is matched against the combo's items, so nothing is selected unless Get
            // returns an object equal to one in Profile.Items.
            comboProfiles.SelectedItem = Profile.Get(mShownKey);
            checkSimple.Checked = Profile.SimpleMode;
            mIgnore = false;
            FillValues();
        }

        private void FillValues()
        {
            gridValues.Rows.Clear();
            // An attribute is listed when it is visible or IgnoreVisible is set, and in Simple
            // Mode only when it is also marked Simple.
            foreach (ProfileAttribute attribute in Profile.Attributes.Where(a => (a.Visible || Profile.IgnoreVisible) && (!Profile.SimpleMode || a.Simple)))
            {
                // The value is read with the attribute's key parsed as a Profile_01 member, and
                // the row keeps the attribute in Tag for the edit handler.
                int row = gridValues.Rows.Add(attribute.Group, attribute.Name, Text(Profile.GetValue(Key(attribute), false)), Text(attribute.Min), Text(attribute.Max), attribute.Units);
                gridValues.Rows[row].Tag = attribute;
            }
        }

        private static string Text(double value)
        {
            // Shows up to three decimals without trailing zeros, in the user's culture: 2.5 shows
            // as "2.5", 0.12345 as "0.123" and 10 as "10".
            return value.ToString("0.###", CultureInfo.CurrentCulture);
        }

        private static Enum Key(ProfileAttribute attribute)
        {
            // Enum.Parse throws when the key is not the name of a Profile_01 member.
            return (Enum)Enum.Parse(typeof(Profile.ProfileCommon.Profile_01), attribute.Key);
        }

        private void gridValues_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewRow row = gridValues.Rows[e.RowIndex];
            var attribute = (ProfileAttribute)row.Tag;
            double value;
            // Text that does not parse leaves the profile unchanged; parsing uses the current
            // culture, the same culture that Text uses for display.
            if (double.TryParse(Convert.ToString(row.Cells["Value"].Value), NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                Profile.SetValue(attribute.Key, value, true);
            // The cell is always rewritten from the value the profile now holds, so a rejected
            // entry reverts and an accepted one shows as stored.
            row.Cells["Value"].Value = Text(Profile.GetValue(Key(attribute), false));
        }

        private void SelectProfile()
        {
            if (comboProfiles.SelectedItem is ProfileItem profile)
            {
                // Only the grid is refilled here; the combo and the check box follow on the next
                // tick, when UpdatePage sees that the key has changed.
                Profile.SelectByKey(profile.Key, true);
                FillValues();
            }
        }

        private void Save(string key)
        {
            // A false result leads to one of two messages, chosen by whether the key is blank.
            if (Profile.Save(key))
            {
                SaveProfiles();
                FillProfiles();
            }
            else
            {
                MessageBox.Show(this, string.IsNullOrWhiteSpace(key) ? "Give the profile a name." : key + " is a default profile: save it under another name.", "Profile");
            }
        }

        private void Remove()
        {
            // The profiles are written and the page refilled only when the profile manager reports
            // that it removed the profile.
            if (comboProfiles.SelectedItem is ProfileItem profile && Profile.Remove(profile.Key))
            {
                SaveProfiles();
                FillProfiles();
            }
        }

        private void SetPreferred()
        {
            var preferred = Get<PreferredProfileManager>("PreferredProfile");
            string module = ModuleManager.Telemetry?.Key;
            // Nothing is set when no module is picked or the platform has no PreferredProfile
            // object.
            if (preferred != null && module != null)
            {
                preferred.Set(module, Profile.SelectedProfileKey);
                preferred.SaveToFile(mPlatform.Name);
            }
        }

        private void SaveProfiles()
        {
            Profile.SaveToFile(mPlatform.Name);
        }

        protected override void UpdatePage()
        {
            if (Profile == null)
                return;
            // The page is refilled when the combo is empty, as after a construction that found no
            // Profile, or when the selected key differs from the one shown.
            if (comboProfiles.Items.Count == 0 || mShownKey != Profile.SelectedProfileKey)
                FillProfiles();
            string module = ModuleManager.Telemetry?.Key;
            string preferred = module == null ? null : Get<PreferredProfileManager>("PreferredProfile")?.Get(module);
            // The status line reads, for example, "Selected: A (changed)   Preferred for M: B",
            // and the preferred part is left out when there is none.
            labelStatus.Text = "Selected: " + Profile.SelectedProfileKey + (Profile.IsModified ? " (changed)" : "") + (preferred == null ? "" : "   Preferred for " + module + ": " + preferred);
        }
    }
}
