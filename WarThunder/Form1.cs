/*
 * Shows every public field of Telemetry.RTVehInfo as a list row with the field name and its
 * current value. Init builds one row per field with an empty value cell, and Update then fills the
 * value cells. Both marshal their work onto the UI thread through Invoke, so they can be called
 * from a polling thread.
 */
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using PlatformCommon;

namespace WarThunder
{
  public partial class Form1 : Form
  {
    Stopwatch mLimit = Stopwatch.StartNew();

    public Form1()
    {
      InitializeComponent();

      Utilities.EnableDoubleBuffer(this.listView1);
    }

    public void Init()
    {
      this.Invoke((MethodInvoker)(() => {
        this.listView1.BeginUpdate();
        ListViewItem lvi;
        var fields = new Telemetry.RTVehInfo().GetType().GetFields().OrderBy(field => field.MetadataToken).ToArray();
        this.listView1.Items.Clear();
        foreach (var field in fields) {
          // The field name serves as the item key and text; Update finds rows by this key.
          lvi = this.listView1.Items.Add(field.Name, field.Name, 0);
          lvi.SubItems.Add(string.Empty); // field value
        }
        this.listView1.EndUpdate();
      }));
    }

    public void Update(Telemetry.RTVehInfo info)
    {
      this.Invoke((MethodInvoker)(() => {
      this.listView1.BeginUpdate();
        ListViewItem lvi;
        var fields = info.GetType().GetFields().OrderBy(field => field.MetadataToken).ToArray();
        foreach (var field in fields) {
          object value = field.GetValue(info);

          // Update needs Init to have run first, because Find searches the item keys created
          // there.
          lvi = this.listView1.Items.Find(field.Name, true).FirstOrDefault();
          lvi.SubItems[1].Text = value.ToString();
        }
        this.listView1.EndUpdate();
      }));
    }
  }
}
