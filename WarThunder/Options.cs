/*
 * A user control in which the user types a block pointer in hex; Pointer holds the last value that
 * parsed.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using PlatformCommon.Interface;

namespace WarThunder
{
  [DesignTimeVisible(false)]
  public partial class Options : UserControl
  {
    private int mPointer = 0;

    public int Pointer
    {
      get
      {
        return mPointer;
      }
    }

    public Options()
    {
      InitializeComponent();
    }

    private void textBox1_TextChanged(object sender, EventArgs e)
    {
      try
      {
        // Base-16 parsing: "1A" gives 26, and "FFFFFFFF" gives -1 because the bits are read as a
        // signed int.
        mPointer = Convert.ToInt32(textBox1.Text, 16);
      }
      catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException)
      {
        // keep the last valid pointer while the text is not a hex number
      }
    }
  }
}
