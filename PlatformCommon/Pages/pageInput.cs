/*
 * Lists every HotKeyManager item with its current key text and lets the user rebind one. Change
 * Key arms a capture for the selected item and focuses the list, and the next non-modifier key
 * pressed in the list is saved through HotKeyManager.Save. Default saves the item's own default
 * key and modifiers instead. After each save, and each time the page becomes visible, the list is
 * rebuilt from HotKeyManager.Items, so the keys shown are those held by the manager and not those
 * typed into the list.
 */
using System;
using System.Windows.Forms;

namespace PlatformCommon.Pages
{
    /// <summary>
    /// Lists the hot keys (name, category, key) and lets the user press a new key for one, stored in the registry.
    /// </summary>
    public class pageInput : UserControl
    {
        private readonly Form _parent;
        private readonly ListView listKeys;
        private readonly Button buttonChange;
        private readonly Button buttonDefault;
        private readonly Label labelHint;
        /// <summary>
        /// The item waiting for its new key, or null when no capture is armed; Change Key sets it
        /// and the key handler clears it after saving.
        /// </summary>
        private HotKeyItem mCapturing;

        public pageInput(Form parent)
        {
            _parent = parent;

            listKeys = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
            listKeys.Columns.Add("Name", 260);
            listKeys.Columns.Add("Category", 120);
            listKeys.Columns.Add("Key", 200);
            listKeys.KeyDown += listKeys_KeyDown;

            var panelButtons = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            buttonChange = new Button { Text = "Change Key", AutoSize = true };
            buttonChange.Click += buttonChange_Click;
            buttonDefault = new Button { Text = "Default", AutoSize = true };
            buttonDefault.Click += buttonDefault_Click;
            labelHint = new Label { AutoSize = true, Padding = new Padding(0, 8, 0, 0) };
            panelButtons.Controls.AddRange(new Control[] { buttonChange, buttonDefault, labelHint });

            Controls.Add(listKeys);
            Controls.Add(panelButtons);
            LoadKeys();
            //the window is hidden, not closed: each showing lists the hot keys as they are then (platforms and profiles come and go)
            VisibleChanged += (s, e) => { if (Visible) LoadKeys(); };
        }

        private void LoadKeys()
        {
            listKeys.Items.Clear();
            // Each row keeps its HotKeyItem in Tag for Selected to read back; clearing and
            // refilling the list also drops the selection.
            foreach (HotKeyItem item in HotKeyManager.Items)
                listKeys.Items.Add(new ListViewItem(new[] { item.Name, item.Category, HotKeyManager.ToText(item) }) { Tag = item });
        }

        private HotKeyItem Selected
        {
            // Null when nothing is selected; MultiSelect is off, so at most one item can be
            // selected.
            get { return listKeys.SelectedItems.Count > 0 ? (HotKeyItem)listKeys.SelectedItems[0].Tag : null; }
        }

        private void buttonChange_Click(object sender, EventArgs e)
        {
            // Pressing Change Key with nothing selected cancels any capture armed earlier, because
            // mCapturing becomes null.
            mCapturing = Selected;
            labelHint.Text = mCapturing == null ? "Select a hot key first" : "Press the new key for " + mCapturing.Name;
            // The list gets the focus because only its KeyDown handler performs the capture.
            listKeys.Focus();
        }

        private void buttonDefault_Click(object sender, EventArgs e)
        {
            HotKeyItem item = Selected;
            if (item != null)
            {
                HotKeyManager.Save(item, item.DefaultHotKey, item.DefaultModifierKey);
                LoadKeys();
            }
        }

        private void listKeys_KeyDown(object sender, KeyEventArgs e)
        {
            // Bare Ctrl, Shift and Alt presses are skipped so the capture waits for the main key,
            // and Modifiers then carries them; pressing Ctrl+F5 skips the Ctrl press and saves F5
            // with Control.
            if (mCapturing == null || e.KeyCode == Keys.ControlKey || e.KeyCode == Keys.ShiftKey || e.KeyCode == Keys.Menu)
                return;
            HotKeyManager.Save(mCapturing, e.KeyCode, e.Modifiers);
            mCapturing = null;
            labelHint.Text = "";
            // Marking the key as handled keeps the list from also acting on it, for example moving
            // the selection on an arrow key.
            e.Handled = true;
            LoadKeys();
        }
    }
}
