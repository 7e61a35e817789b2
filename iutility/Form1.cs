using System.Windows.Forms;

namespace iutility
{
    /// <summary>
    /// The form BricsCAD's plot shows before it opens the drawing.
    /// </summary>
    public class Form1 : Form
    {
        public Form1()
        {
            Text = "IxdeRo TELE";
        }
    }
}
