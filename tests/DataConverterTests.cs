/*
 * Converts WinForms control values to a DataMap or DataTable and back, and checks which controls
 * each conversion keeps, how the keys are formed, and what restoring does to controls changed in
 * between. Each test fills controls, converts them, alters the controls, converts back and asserts
 * the result. MessageBoxes.Close runs a conversion while a timer closes any message boxes it
 * raises, so a failure on one control can be checked without blocking the test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using iutility;
using Xunit;

public class DataConverterTests
{
    [Fact]
    public void ControlsToDataMapAndBack_WithSystemSettingsGroupBox()
    {
        // Starts with no registered controls, so the lookup after the group-box conversion sees
        // only what that conversion added.
        GblVal.ControlsCollection = null;
        GblVal.pklass = GblVal.cklass = "Klass Tele";
        TextBox nr = new TextBox { Name = "t_rit_nr", Text = "A-101" };
        Label lay = new Label { Name = "BLAYSTANDARD", Text = "Standard" };
        Label rubrik = new Label { Name = "lblRubrik", Text = "Rubrik" };
        AcColorComboBox color = new AcColorComboBox { Name = "TCOLOR" };
        // LoadValues fills the colour list before an index is chosen; the third test's colour
        // combo is never loaded, and restoring it raises a message box.
        color.LoadValues();
        color.ColorIndex = 3;
        ComboBox scale = new ComboBox { Name = "TSCALEFACTOR", Text = "100" };
        CheckBox koppla = new CheckBox { Name = "TKOPPLA", Checked = true };
        RadioButton profil = new RadioButton { Name = "EPROFILE", Checked = true };
        Panel page = new Panel();
        page.Controls.AddRange(new Control[] { nr, lay, rubrik, color, scale, koppla, profil });

        TextBox hojd = new TextBox { Name = "TTEXTHOJD", Text = "1.8" };
        GroupBox gb = new GroupBox { Name = "gbText" };
        gb.Controls.Add(hojd);
        // The group box sits in a panel named SystemSettingsText inside a tab page, and the
        // expected key for its text box is the control name, then Tele, then the tab's text:
        // TTEXTHOJD + Tele + Bro 12.
        Panel sys = new Panel { Name = "SystemSettingsText" };
        sys.Controls.Add(gb);
        TabPage owner = new TabPage { Text = "Bro 12" };
        owner.Controls.Add(sys);

        DataMap dm = DataConverter.CtlsToDataMap(page.Controls);
        // The expected keys keep control order and drop the lbl-prefixed label but keep the other
        // label. Underscores in a name become hyphens, the colour is stored as its name and the
        // check box as a bool.
        Assert.Equal(new[] { "t-rit-nr", "BLAYSTANDARD", "TCOLOR", "TSCALEFACTOR", "TKOPPLA", "EPROFILE" }, dm.Keys);
        Assert.Equal("A-101", dm["t-rit-nr"]);
        Assert.Equal("Grön", dm["TCOLOR"]);
        Assert.Equal(true, dm["TKOPPLA"]);
        DataMap dmSys = DataConverter.CtlsToDataMap(gb.Controls);
        Assert.Equal("1.8", dmSys["TTEXTHOJDTeleBro 12"]);
        // The conversion is expected to create the collection and register the control object
        // itself under that same key.
        Assert.Same(hojd, GblVal.ControlsCollection["TTEXTHOJDTeleBro 12"]);

        // Every value is blanked or changed so that each assertion below passes only if the
        // restore writes it back; the lbl label has no key, so its new text must survive.
        nr.Text = lay.Text = scale.Text = hojd.Text = "";
        rubrik.Text = "Rubrik 2";
        color.ColorIndex = 1;
        koppla.Checked = profil.Checked = false;
        DataConverter.DataMapToCtls(dm, page.Controls);
        DataConverter.DataMapToCtls(dmSys, gb.Controls);
        Assert.Equal("A-101", nr.Text);
        Assert.Equal("Standard", lay.Text);
        Assert.Equal("Rubrik 2", rubrik.Text);
        Assert.Equal(3, color.ColorIndex);
        Assert.Equal("100", scale.Text);
        // Here the restored combo text is also found among the items, whereas in the third test a
        // combo with no items gets the text but no item.
        Assert.Contains("100", scale.Items.Cast<object>());
        Assert.True(koppla.Checked);
        Assert.True(profil.Checked);
        Assert.Equal("1.8", hojd.Text);
    }

    [Fact]
    public void ControlsToDataTableAndBack()
    {
        TextBox folder = new TextBox { Name = "PlotToFolder", Text = @"C:\Ut" };
        Label caption = new Label { Name = "lblMapp", Text = "Mapp" };
        Label status = new Label { Name = "Status", Text = "Klar" };
        ComboBox units = new ComboBox { Name = "SelectedUnits", Text = "mm" };
        CheckBox pdf = new CheckBox { Name = "OpenPDF", Checked = true };
        RadioButton fit = new RadioButton { Name = "FitToScale", Checked = true };
        GroupBox gb = new GroupBox { Name = "gbSkala" };
        gb.Controls.AddRange(new Control[] { fit, new TextBox { Name = "Numerator", Text = "1" } });
        Panel inner = new Panel { Name = "pnlSkala" };
        inner.Controls.Add(new TextBox { Name = "Denominator", Text = "50" });
        Panel page = new Panel();
        page.Controls.AddRange(new Control[] { folder, caption, status, units, pdf, gb, inner });

        DataTable dt = DataConverter.CtlsToDataTable(page.Controls);
        // Each row holds a name, a value and the control's type name. The expected rows leave out
        // the lbl label and the group box's Numerator text box, but include the group box's radio
        // button and the nested panel's text box.
        Assert.Equal(new[] { @"PlotToFolder=C:\Ut TextBox", "Status=Klar Label", "SelectedUnits=mm ComboBox",
            "OpenPDF=True CheckBox", "FitToScale=True RadioButton", "Denominator=50 TextBox" },
            dt.Rows.Cast<DataRow>().Select(r => r[0] + "=" + r[1] + " " + r[2]));

        folder.Text = status.Text = units.Text = "";
        caption.Text = "Mapp 2";
        pdf.Checked = fit.Checked = false;
        DataConverter.DataTableToCtls(dt, page.Controls);
        Assert.Equal(@"C:\Ut", folder.Text);
        Assert.Equal("Mapp 2", caption.Text);
        Assert.Equal("Klar", status.Text);
        Assert.Equal("mm", units.Text);
        Assert.True(pdf.Checked);
        Assert.True(fit.Checked);
    }

    [Fact]
    public void UnlistedValuesAndFailingControls()
    {
        // The colour combo has no entry in the map and no loaded list, yet one message box naming
        // it is expected, and the check box after it is still set from the value 1.
        DataMap dm = new DataMap();
        dm["TSCALEFACTOR"] = "1:50";
        dm["TTEXTSTYLE"] = "ROMANS";
        dm["TKOPPLA"] = "1";
        ComboBox scale = new ComboBox { Name = "TSCALEFACTOR" };
        ComboBox style = new ComboBox { Name = "TTEXTSTYLE" };
        style.Items.Add("GJSVAG05");
        style.Text = "GJSVAG05";
        AcColorComboBox color = new AcColorComboBox { Name = "TCOLOR" };
        CheckBox koppla = new CheckBox { Name = "TKOPPLA" };
        Panel page = new Panel();
        page.Controls.AddRange(new Control[] { scale, style, color, koppla });

        List<string> shown = MessageBoxes.Close(() => DataConverter.DataMapToCtls(dm, page.Controls));
        Assert.Equal("1:50", scale.Text);
        Assert.Empty(scale.Items);
        // The style combo keeps its own item instead of ROMANS, which is not in its list.
        Assert.Equal("GJSVAG05", style.Text);
        Assert.True(koppla.Checked);
        Assert.EndsWith(" TCOLOR", Assert.Single(shown));

        TextBox folder = new TextBox { Name = "PlotToFolder", Text = @"C:\Ut" };
        page.Controls.Clear();
        page.Controls.Add(folder);
        DataTable dt = DataConverter.CtlsToDataTable(page.Controls);
        folder.Text = "";
        // A check box that has no row is put first, so the restore must match rows by name and not
        // by position: the check box stays unchecked and the folder still gets its text.
        page.Controls.Add(koppla);
        page.Controls.SetChildIndex(koppla, 0);
        DataConverter.DataTableToCtls(dt, page.Controls);
        Assert.False(koppla.Checked);
        Assert.Equal(@"C:\Ut", folder.Text);
    }
}

/// <summary>
/// Closes the message boxes an action shows (a timer on the test's thread, run by the modal loop)
/// and returns their texts.
/// </summary>
static class MessageBoxes
{
    public static List<string> Close(Action action)
    {
        List<string> shown = new List<string>();
        HashSet<Form> closed = new HashSet<Form>();
        // A WinForms Timer ticks on the thread that created it, so its ticks run inside the modal
        // loop a message box starts while the action is still running.
        Timer timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                // Forms without a non-public msgbox_text field are left open, and the closed set
                // stops a form still listed on a later tick from being recorded twice.
                if (text == null || !closed.Add(f)) continue;
                shown.Add((string)text.GetValue(f));
                f.Close();
            }
        };
        timer.Start();
        // Disposing in finally stops the ticks even if the action throws; the texts come back in
        // the order the ticks found them.
        try { action(); }
        finally { timer.Dispose(); }
        return shown;
    }
}
