/*
 * Maps AutoCAD colour indexes to combo-box text and back: indexes 1 to 7 show as names, higher
 * ones as their number.
 */
using System;
using System.Windows.Forms;

namespace iutility
{
    /// <summary>
    /// Combo box listing the AutoCAD colour indexes 1-255; the first seven have names.
    /// </summary>
    public class AcColorComboBox : ComboBox
    {
        private static readonly string[] names = { "Röd", "Gul", "Grön", "Cyan", "Blå", "Magenta", "Vit" };

        public short ColorIndex
        {
            // Index 1 sits at item position 0, so the index is the position plus one; with nothing
            // selected (-1) this gives 0.
            get { return (short)(SelectedIndex + 1); }
            set { SelectedIndex = value - 1; }
        }

        public static string ColorNameOf(short index)
        {
            return index >= 1 && index <= names.Length ? names[index - 1] : index.ToString();
        }

        public static short IndexOf(string colorName)
        {
            int i = Array.IndexOf(names, colorName);
            // Text that is neither a name nor a number makes short.Parse throw; "8" gives 8 and
            // "Gul" gives 2.
            return i >= 0 ? (short)(i + 1) : short.Parse(colorName);
        }

        public void LoadValues()
        {
            Items.Clear();
            for (short i = 1; i <= 255; i++)
            {
                Items.Add(ColorNameOf(i));
            }
        }
    }
}
