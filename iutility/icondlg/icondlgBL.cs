/*
 * Shows a modal symbol picker built from a slides XML file and reports the choice only through the
 * static fields of GblVal. The combo box lists the menu names, and picking a menu refills the list
 * with that menu's slide names in document order. List positions therefore line up with the menu's
 * slide elements, which is how the chosen index maps back to its command. On OK with a row
 * selected, it stores the command, the menu name and the repeat checkbox state; any other exit
 * leaves the command empty.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace icondlg
{
    /// <summary>
    /// The symbol dialog: lists the symbols of a slides file, menu by menu.
    /// A slides file reads: &lt;slides&gt;&lt;menu name=".."&gt;&lt;slide name=".." command=".."/&gt;...&lt;/menu&gt;&lt;/slides&gt;
    /// </summary>
    public class icondlgBL
    {
        public static void Showicondlg(string slideXmlPath, string menuName)
        {
            // The command is cleared first, so a cancel, or OK with no row selected, returns an
            // empty command rather than the last pick.
            GblVal.icondlgcommand = String.Empty;
            XElement[] menus = XDocument.Load(slideXmlPath).Root.Elements("menu").ToArray();

            using (Form form = new Form())
            {
                ComboBox cmbMenu = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
                ListBox lstSymbols = new ListBox { Dock = DockStyle.Fill };
                CheckBox chkRepeat = new CheckBox { Dock = DockStyle.Bottom, Text = "Upprepa", Checked = GblVal.chkrepeatshowicondialog };
                Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                Button btnCancel = new Button { Text = "Avbryt", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
                form.Text = "Symboler";
                form.ClientSize = new Size(300, 400);
                // lstSymbols is added first so that it is docked last and fills the space the top
                // and bottom controls leave.
                form.Controls.AddRange(new Control[] { lstSymbols, cmbMenu, chkRepeat, btnOK, btnCancel });
                form.AcceptButton = btnOK;
                form.CancelButton = btnCancel;

                cmbMenu.Items.AddRange(menus.Select(m => (string)m.Attribute("name")).ToArray());
                cmbMenu.SelectedIndexChanged += (s, e) =>
                {
                    lstSymbols.Items.Clear();
                    lstSymbols.Items.AddRange(menus[cmbMenu.SelectedIndex].Elements("slide").Select(x => (string)x.Attribute("name")).ToArray());
                };
                lstSymbols.DoubleClick += (s, e) => form.DialogResult = DialogResult.OK;
                // Setting the index raises SelectedIndexChanged, which fills the list. A menu name
                // that is not found gives IndexOf -1, and Math.Max turns that into the first menu.
                cmbMenu.SelectedIndex = Math.Max(0, cmbMenu.Items.IndexOf(menuName));

                if (form.ShowDialog() == DialogResult.OK && lstSymbols.SelectedIndex >= 0)
                {
                    XElement menu = menus[cmbMenu.SelectedIndex];
                    GblVal.icondlgcommand = (string)menu.Elements("slide").ElementAt(lstSymbols.SelectedIndex).Attribute("command");
                    GblVal.ActiveMenuName = (string)menu.Attribute("name");
                    GblVal.chkrepeatshowicondialog = chkRepeat.Checked;
                }
            }
        }
    }
}
