/*
 * Copies values between the controls of one Control.ControlCollection and two stores: a DataMap
 * keyed by control name, and a DataTable whose rows hold a control's name, value and type.
 * CtlsToDataMap and DataMapToCtls build each key the same way, and both record every control that
 * got a key in the shared GblVal.ControlsCollection. CtlsToDataTable writes the columns that
 * GetValue searches when DataTableToCtls fills the controls back in.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace iutility
{
    /// <summary>
    /// Summary description for DataConverter.
    /// </summary>
    public class DataConverter
    {
        private DataConverter()
        {

        }

        /// <summary>
        /// Sets field values from controls in the passed controls collection.
        /// The names of the controls in the control collection should have the same 
        /// name as the keys in the datamap
        /// </summary>
        /// <param name="cc">Control Collection</param>
        /// <returns>DataMap</returns>
        public static DataMap CtlsToDataMap(Control.ControlCollection cc)
        {
            DataMap dm = new DataMap();
            // Only the direct children of cc are visited; controls inside a container are reached
            // only if that container's own Controls collection is passed in.
            foreach (Control c in cc)
            {
                string sName = c.Name;
                if (sName == null) continue;

                if(c.Parent is GroupBox)
                {
                    // For a control in a GroupBox whose grandparent's name starts with
                    // "systemsettings" in any case, the key gets the last space-separated word of
                    // GblVal.pklass plus the Text of the control three levels up. For example,
                    // name "W", pklass "a b K" and that Text "2" give "WK2". Three parent levels
                    // must exist, otherwise this line throws out of the method.
                    if(c.Parent.Parent.Name.ToLower().StartsWith("systemsettings"))
                    {
                        sName += GblVal.pklass.Split(' ').Last() + c.Parent.Parent.Parent.Text;
                    }
                }

                //handle text box separately, by replacing _ by - in names starting with t_
                if (c is TextBox)
                {
                    // Only text boxes get this rewrite: "t_line_w" becomes "t-line-w", while a
                    // combo box with the same name keeps its underscores.
                    if (sName.ToLower().StartsWith("t_"))
                    {
                        sName = sName.Replace("_", "-");
                    }

                    if (sName != "OBJEKT1")
                    {
                        dm[sName] = ((TextBox)c).Text;
                    }
                    else
                    {
                        dm[sName] = ((TextBox)c).Text;
                    }
                }
                else if (c is Label)
                {
                    // Only a label named exactly "BLAYSTANDARD" is stored; every other label adds
                    // no key.
                    if (sName.Equals("BLAYSTANDARD"))
                        dm[sName] = ((Label)c).Text;
                }
                else if (c is AcColorComboBox)
                {
                    // Stores the name from ColorNameOf, not the displayed text. This test stays
                    // ahead of the ComboBox test because an else-if chain takes the first matching
                    // type.
                    dm[sName] = AcColorComboBox.ColorNameOf(((AcColorComboBox)c).ColorIndex);
                }
                else if (c is ComboBox)
                {
                    dm[sName] = ((ComboBox)c).Text;
                }
                else if (c is CheckBox)
                {
                    // Check boxes and radio buttons store a bool object, not text, so the map
                    // holds mixed value types; DataMapToCtls reads them back with GetBoolParam.
                    dm[sName] = ((CheckBox)c).Checked;
                }
                else if (c is RadioButton)
                {
                    dm[sName] = ((RadioButton)c).Checked;
                }

                // Keys copies the whole key list on every call. Only a name that is now a key
                // registers its control in the lazily created shared dictionary, and a later
                // control with the same key replaces the earlier one.
                if (dm.Keys.Contains(sName))
                {
                    if (GblVal.ControlsCollection == null)
                    {
                        GblVal.ControlsCollection = new Dictionary<string, Control>();
                    }
                    GblVal.ControlsCollection[sName] = c;
                }
            }

            return dm;
        }

        /// <summary>
        /// Sets the values from the datamap to the controls in the passed Control Collection
        /// </summary>
        /// <param name="dm">Data Map</param>
        /// <param name="cc">Control Collection</param>
        public static void DataMapToCtls(DataMap dm, Control.ControlCollection cc)
        {
            foreach (Control c in cc)
            {
                string sName = c.Name;
                if (sName == null) continue;
                if (c.Parent is GroupBox)
                {
                    if (c.Parent.Parent.Name.ToLower().StartsWith("systemsettings"))
                    {
                        // Same key as in CtlsToDataMap, but the suffix comes from GblVal.cklass,
                        // so group-box keys match a map from CtlsToDataMap only when cklass and
                        // pklass end in the same word.
                        sName += GblVal.cklass.Split(' ').Last() + c.Parent.Parent.Parent.Text;
                    }
                }

                try
                {
                    // The message box does not stop the loop; the next use of dm throws, and the
                    // catch below reports that once per control.
                    if(dm == null) MessageBox.Show("dm is null");

                    //handle text box separately, by replacing _ by - in names starting with t_
                    if (c is TextBox)
                    {
                        // After this rewrite, GetStrParam returns "" for an absent key, so a text
                        // box with no entry in the map is cleared rather than left as it was.
                        if (sName.ToLower().StartsWith("t_"))
                        {
                           
                            sName = sName.Replace("_", "-");
                        }
                        
                        ((TextBox)c).Text = dm.GetStrParam(sName);
                    }
                    else if (c is Label)
                    {
                        if (sName.Equals("BLAYSTANDARD"))
                            ((Label)c).Text = dm.GetStrParam(sName);
                    }
                    else if (c is AcColorComboBox)
                    {
                        // The index is looked up before LoadValues fills the combo, and ColorIndex
                        // is assigned only after loading.
                        short sVal = AcColorComboBox.IndexOf(dm.GetStrParam(sName));
                        ((AcColorComboBox)c).LoadValues();
                        ((AcColorComboBox)c).ColorIndex = sVal;
                    }
                    else if (c is ComboBox)
                    {
                        string sVal = dm.GetStrParam(sName);
                        
                        // Outside "TTEXTSTYLE", a value missing from Items is added only if
                        // IsValidNumber accepts it ("2.5" yes, "abc" no), and Text is set either
                        // way. For "TTEXTSTYLE" the text changes only to a value already listed.
                        if (sName != "TTEXTSTYLE")
                        {
                            //censoring mechanism for only numerical entries
                            if (!((ComboBox)c).Items.Contains(sVal))
                            {
                                if(IsValidNumber(sVal))
                                ((ComboBox)c).Items.Add(sVal);
                            }

                            ((ComboBox)c).Text = sVal;
                        }
                        else
                        {
                            //censoring
                            if (((ComboBox)c).Items.Contains(sVal))
                            {
                                ((ComboBox)c).Text = sVal;
                            }
                        }
                    }
                    else if (c is CheckBox)
                    {
                        ((CheckBox)c).Checked = dm.GetBoolParam(sName);
                    }
                    else if (c is RadioButton)
                    {
                        ((RadioButton)c).Checked = dm.GetBoolParam(sName);
                    }

                    if (dm.Keys.Contains(sName))
                    {
                        if (GblVal.ControlsCollection == null)
                        {
                            GblVal.ControlsCollection = new Dictionary<string, Control>();
                        }
                        GblVal.ControlsCollection[sName] = c;
                    }
                    
                }
                catch (Exception e)
                {
                    // Errors are caught per control and shown with the key, so one failing control
                    // does not stop the rest from loading.
                    MessageBox.Show(e.Message + " " + e.StackTrace + " " + sName);
                }

                    
            }
        }

        private static bool IsValidNumber(string value)
        {
            // Accepts unsigned decimals with an optional fraction: "12", "0.5" and "007" match,
            // while "-1", ".5", "1." and "" do not. IgnoreCase has no effect because the pattern
            // has no letters, and \d also matches non-ASCII Unicode digits.
            string patternData = @"^[0-9]\d*(\.\d+)?$";
            if (!Regex.IsMatch(value, patternData, RegexOptions.IgnoreCase))
            {
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// DataTable To Ctrls
        /// </summary>
        public static void DataTableToCtls(DataTable dt, Control.ControlCollection cc)
        {
            // Fills direct children plus radio buttons directly inside a group box; each value is
            // looked up by the control's unmodified Name.
            foreach (Control c in cc)
            {
                if (c.Name == null) continue;

                if (c is TextBox)
                {
                    ((TextBox)c).Text = GetValue(dt, c.Name);
                }
                else if (c is Label)
                {
                    // Labels whose names start with "lbl" are left untouched, matching
                    // CtlsToDataTable, which writes no row for them.
                    if (!c.Name.StartsWith("lbl"))
                    {
                        ((Label)c).Text = GetValue(dt, c.Name);
                    }
                }
                else if (c is ComboBox)
                {
                    ((ComboBox)c).Text = GetValue(dt, c.Name);
                }
                else if (c is CheckBox)
                {
                    ((CheckBox)c).Checked = bool.TryParse(GetValue(dt, c.Name), out bool bChecked) && bChecked;
                }
                else if (c is RadioButton)
                {
                    ((RadioButton)c).Checked = bool.TryParse(GetValue(dt, c.Name), out bool bChecked) && bChecked;
                }
                else if (c is GroupBox)
                {
                    foreach(Control g in c.Controls)
                    {
                        if (g.Name == null) continue;

                        if(g is RadioButton)
                        {
                            ((RadioButton)g).Checked = bool.TryParse(GetValue(dt, g.Name), out bool bChecked) && bChecked;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// GetValue
        /// </summary>
        public static string GetValue(DataTable dt, string sId)
        {
            // Single quotes are doubled so the name fits inside the quoted filter literal: "it's"
            // becomes 'it''s'.
            string sFilterId = sId == null ? null : sId.Replace("'", "''");
            // Missing control names yield an empty string, which check boxes and radio buttons
            // read as unchecked.
            if (dt.Select("Fs_ControlName='" + sFilterId + "'").Length != 0)
            {
                // If several rows share the name, the first row's value is used, and a DBNull
                // value comes back as "".
                return dt.Select("Fs_ControlName='" + sFilterId + "'")[0]["Fs_ControlValue"].ToString();
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// CtlsToDataTable
        /// </summary>
        public static DataTable CtlsToDataTable(Control.ControlCollection cc)
        {
            // Columns added without a type default to string, so check states are stored as text
            // such as "True".
            DataTable dt = new DataTable();

            dt.Columns.Add("Fs_ControlName");
            dt.Columns.Add("Fs_ControlValue");
            dt.Columns.Add("Fs_ControlType");

            foreach (Control c in cc)
            {
                if (c.Name == null) continue;

                // A row is created for every control but is added only after SetValue has filled
                // its first column; rows that stay unfilled are dropped.
                DataRow dr = dt.NewRow();

                if (c is TextBox)
                {
                    SetValue(dr, c.Name, ((TextBox)c).Text, "TextBox");
                }
                else if (c is Label)
                {
                    if (!c.Name.StartsWith("lbl"))
                    {
                        SetValue(dr, c.Name, ((Label)c).Text, "Label");
                    }
                }
                else if (c is ComboBox)
                {
                    SetValue(dr, c.Name, ((ComboBox)c).Text.ToString(), "ComboBox");
                }
                else if (c is CheckBox)
                {
                    SetValue(dr, c.Name, ((CheckBox)c).Checked.ToString(), "CheckBox");
                }
                else if (c is RadioButton)
                {
                    SetValue(dr, c.Name, ((RadioButton)c).Checked.ToString(), "RadioButton");
                }
                else if (c is GroupBox)
                {
                    // The group box gets no row of its own; only its direct RadioButton children
                    // are written.
                    foreach(Control cgb in c.Controls)
                    {
                        if (cgb.Name == null) continue;

                        DataRow drgb = dt.NewRow();

                        if(cgb is RadioButton)
                        {
                            SetValue(drgb, cgb.Name, ((RadioButton)cgb).Checked.ToString(), "RadioButton");
                        }

                        if (drgb[0] != DBNull.Value)
                            dt.Rows.Add(drgb);
                    }
                }
                else if (c is Panel)
                {
                    // Panel also matches its subclasses, such as TabPage and FlowLayoutPanel, so
                    // their direct children are written here.
                    foreach (Control ccontainer in c.Controls)
                    {
                        if (ccontainer.Name == null) continue;


                        DataRow drcontainer = dt.NewRow();

                        if (ccontainer is TextBox)
                        {
                            SetValue(drcontainer, ccontainer.Name, ((TextBox)ccontainer).Text, "TextBox");
                        }
                        else if (ccontainer is Label)
                        {
                            if (!ccontainer.Name.StartsWith("lbl"))
                            {
                                SetValue(drcontainer, ccontainer.Name, ((Label)ccontainer).Text, "Label");
                            }
                        }
                        else if (ccontainer is ComboBox)
                        {
                            SetValue(drcontainer, ccontainer.Name, ((ComboBox)ccontainer).Text.ToString(), "ComboBox");
                        }
                        else if (ccontainer is CheckBox)
                        {
                            SetValue(drcontainer, ccontainer.Name, ((CheckBox)ccontainer).Checked.ToString(), "CheckBox");
                        }
                        else if (ccontainer is RadioButton)
                        {
                            SetValue(drcontainer, ccontainer.Name, ((RadioButton)ccontainer).Checked.ToString(), "RadioButton");
                        }

                        if (drcontainer[0] != DBNull.Value)
                            dt.Rows.Add(drcontainer);
                    }
                    
                }

                if (dr[0] != DBNull.Value)
                dt.Rows.Add(dr);
            }

            

            return dt;
        }

        /// <summary>
        /// SetValue
        /// </summary>
        public static void SetValue(DataRow dr, string sId, string sValue, string sType)
        {
            // These are the column names GetValue filters and reads; DataTableToCtls chooses each
            // conversion from the control itself, not from Fs_ControlType.
            dr["Fs_ControlName"] = sId;
            dr["Fs_ControlValue"] = sValue;
            dr["Fs_ControlType"] = sType;
        }

    }
}
