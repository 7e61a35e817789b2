/*
 * Checks DataMap as an ordered key-value store built from a two-column table or from one row, and
 * checks its typed getters on empty, missing and non-numeric values. The tests assert key order,
 * positional reads, and what each getter returns or throws; one getter failure is seen through the
 * message box it shows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using iutility;
using Xunit;

public class DataMapTests
{
    [Fact]
    public void TableAndRowMaps_AppendAndRemove_KeepOrderAndTypes()
    {
        DataTable kv = new DataTable();
        kv.Columns.Add("name", typeof(string));
        kv.Columns.Add("value", typeof(object));
        kv.Rows.Add("Skala", 100);
        kv.Rows.Add("Ritning", "A1.dwg");
        // A repeated name keeps its first position but takes the later value, so Skala reads as
        // 250 parsed from text; the DBNull value counts as empty.
        kv.Rows.Add("Skala", "250");
        kv.Rows.Add("Tom", DBNull.Value);
        DataMap dm = new DataMap(kv);
        Assert.Equal(new[] { "Skala", "Ritning", "Tom" }, dm.Keys);
        Assert.Equal(250, dm.GetIntParam("Skala"));
        Assert.Equal("A1.dwg", dm[1]);
        Assert.True(dm.IsEmpty("Tom"));

        DataTable cols = new DataTable();
        cols.Columns.Add("FitToScale", typeof(bool));
        cols.Columns.Add("Numerator", typeof(double));
        cols.Columns.Add("dwg_lkey", typeof(long));
        cols.Rows.Add(true, 2.5, 7L);
        DataMap row = new DataMap(cols.Rows[0]);
        Assert.True(row.GetBoolParam("FitToScale"));
        Assert.Equal(2.5, row.GetDoubleParam("Numerator"));
        Assert.Equal(7L, row.GetLongParam("dwg_lkey"));

        dm.Append(row);
        dm.Remove("Ritning");
        Assert.Equal(new[] { "Skala", "Tom", "FitToScale", "Numerator", "dwg_lkey" }, dm.Keys);
        Assert.Equal(5, dm.Count);
        // Append puts the row's keys after the existing ones, so once Ritning is removed, position
        // 2 is FitToScale, read back as the text True.
        Assert.Equal("True", dm[2]);
    }

    [Fact]
    public void Getters_OnEmptyMap_MissingKeysAndEmptyText()
    {
        DataMap dm = new DataMap();
        // On an empty map each missing key gives null, but once the map has an entry, a missing
        // key gives an empty string.
        Assert.Equal(new string[] { null, null }, dm.GetStrParamArray(new[] { "A", "B" }));

        dm["A"] = "";
        // Empty and null keys are not stored, so only A is counted.
        dm[""] = "x";
        dm[null] = "y";
        Assert.Equal(1, dm.Count);
        Assert.Equal(new[] { "", "" }, dm.GetStrParamArray(new[] { "A", "B" }));
        Assert.False(dm.GetBoolParam("A"));
        Assert.False(dm.GetBoolParam("B"));
        // Empty text fails to parse as an int, while a missing key throws NullReferenceException.
        Assert.Throws<FormatException>(() => dm.GetIntParam("A"));
        Assert.Throws<NullReferenceException>(() => dm.GetIntParam("B"));
    }

    [Fact]
    public void GetBoolParam_ReadsNumbers_AndReportsOtherText()
    {
        DataMap dm = new DataMap();
        dm["Noll"] = "0";
        dm["Tva"] = 2;
        dm["Ja"] = "yes";
        Assert.False(dm.GetBoolParam("Noll"));
        Assert.True(dm.GetBoolParam("Tva"));

        bool b = true;
        // Text that is not a number returns false and is reported in a single message box.
        List<string> shown = MessageBoxes.Close(() => b = dm.GetBoolParam("Ja"));
        Assert.False(b);
        Assert.StartsWith("Ln 264 ", Assert.Single(shown));
    }
}
