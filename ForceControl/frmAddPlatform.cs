/*
 * Dialog in which the user picks a platform variant from PlatformManager.Variants, names it and
 * can mark it virtual. Each list row carries its variant instance in Tag. When the dialog closes
 * with OK, the choice becomes a PlatformItem in Item, which frmMain passes to PlatformManager.Add.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PlatformCommon.Interface;

namespace ForceControl
{
    /// <summary>
    /// Lists the platform variants (image, key, description); the user picks one and names it.
    /// </summary>
    public class frmAddPlatform : Form
    {
        private ListView listVariants;
        private TextBox textName;
        private CheckBox checkVirtual;

        public PlatformItem Item { get; private set; }

        public frmAddPlatform()
        {
            var images = new ImageList { ImageSize = new Size(48, 48), ColorDepth = ColorDepth.Depth32Bit };
            listVariants = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, SmallImageList = images, HideSelection = false };
            listVariants.Columns.Add("Key", 140);
            listVariants.Columns.Add("Variant", 180);
            listVariants.Columns.Add("Description", 400);
            foreach (IPlatform variant in PlatformManager.Variants)
            {
                // Images are keyed by variant key and each row names that key; a variant with no
                // Image gets a blank 48×48 bitmap, so every key still has an entry.
                images.Images.Add(variant.Key, (Image)variant.Image ?? new Bitmap(48, 48));
                // Tag holds the variant itself so the closing handler can read its Key back; a
                // null Description leaves both text columns empty.
                listVariants.Items.Add(new ListViewItem(new[] { variant.Key, variant.Description?.Variant, variant.Description?.Description }, variant.Key) { Tag = variant });
            }
            listVariants.SelectedIndexChanged += (s, e) =>
            {
                // Fills in the variant key as a default name only while the box is empty, so a
                // name the user has typed is never replaced.
                if (listVariants.SelectedItems.Count > 0 && textName.Text == "")
                    textName.Text = ((IPlatform)listVariants.SelectedItems[0].Tag).Key;
            };

            var panelBottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36 };
            textName = new TextBox { Width = 200 };
            checkVirtual = new CheckBox { Text = "Virtual", AutoSize = true };
            var buttonOk = new Button { Text = "Add", DialogResult = DialogResult.OK };
            var buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            panelBottom.Controls.AddRange(new Control[] { new Label { Text = "Name", AutoSize = true, Padding = new Padding(0, 6, 0, 0) }, textName, checkVirtual, buttonOk, buttonCancel });

            Controls.Add(listVariants);
            Controls.Add(panelBottom);
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            ClientSize = new Size(760, 400);
            StartPosition = FormStartPosition.CenterParent;
            Text = "Add Platform";
            FormClosing += frmAddPlatform_FormClosing;
        }

        private void frmAddPlatform_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Item stays null unless the dialog closed with OK, a row selected and a non-blank
            // name; the name is trimmed, so "  A " is stored as "A".
            if (DialogResult == DialogResult.OK && listVariants.SelectedItems.Count > 0 && textName.Text.Trim() != "")
                Item = new PlatformItem { Key = ((IPlatform)listVariants.SelectedItems[0].Tag).Key, Name = textName.Text.Trim(), Virtual = checkVirtual.Checked };
        }
    }
}
