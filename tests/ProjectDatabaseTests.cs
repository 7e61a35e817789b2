/*
 * Runs the SQLite project database from end to end. Each test gets a fresh temporary folder and
 * points the static ProjectDatabase.PlotSettingsFile into it, so the constructor must run before
 * any database call. Drawing data goes in through GblVal.updateDrawingData or the teleregimport
 * command and comes back as drawing lists, blankett types and the TeleReg flag. Plot settings and
 * drawing selections are saved, listed, opened and deleted by name, mostly through delegates
 * shaped like the wizard's. Dispose removes the folder and every database in it.
 */
using System;
using System.Data;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using CadModel;
using iutility;
using iutility.CADBL;
using Xunit;

// The project database as iutility.GblVal.updateDrawingData and the wizard's TelveNo.GblVal.Pointer*
// fields call it (through delegates of the fields' types: TelveNo.GblVal does not load under Mono,
// which has no WPF for its StackPanel and Label fields).
public class ProjectDatabaseTests : IDisposable
{
    /// <summary>
    /// The per-test folder; teleregimport also names its new project database after this folder's
    /// name.
    /// </summary>
    private readonly DirectoryInfo folder;

    public ProjectDatabaseTests()
    {
        // The GUID suffix keeps repeated or parallel runs out of each other's folders, and so out
        // of each other's database files.
        folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Projekt" + Guid.NewGuid().ToString("N")));
        // The "user" subfolder does not exist yet, so the first named save in C3 has to create it
        // before File.Exists can pass.
        ProjectDatabase.PlotSettingsFile = Path.Combine(folder.FullName, "user", "plotsettings.sqlite");
    }

    public void Dispose()
    {
        // A recursive delete, because the folder holds sqlite files and the user subfolder; it
        // throws if a file is still held open.
        folder.Delete(true);
    }

    // The map teleregimport hands to updateDrawingData for a drawing read from TeleReg.
    private static DataMap TeleRegData(string blankettyp, string fromtelereg)
    {
        // Every key is set to empty first, so the map has the full set of fields that
        // teleregimport passes; only three of them get real values below.
        DataMap data = new DataMap();
        foreach (string key in new[] { "DOKBET2", "INNH1", "OBJEKT2", "BLANKETTYP", "DOKBET1", "REV", "FOR2", "FOR3", "RIT", "DATUM", "GRANSK", "PROJNR", "REVD", "DWG-FIL", "UTSKRIVEN", "DWG_FROM_TELEREG", "FilNamn" })
        {
            data.SetParam(key, "");
        }
        data["BLANKETTYP"] = blankettyp;
        data["DWG_FROM_TELEREG"] = fromtelereg;
        data["REVD"] = "2026-12-01";
        // The second test expects this date back under RevDate from GetBlankettypeSelectedValue.
        data["RevDate"] = data["REVD"];
        return data;
    }

    private string Drawing(string name)
    {
        string file = Path.Combine(folder.FullName, name);
        // The content only needs to make the file exist, because C1's wizard check is a
        // File.Exists on SearchPath joined with FileName.
        File.WriteAllText(file, "AC1024");
        return file;
    }

    // C1 and A4: (teleregimport "Reg.dwg") on the AutoCAD stand-in stores a register drawing in a new
    // project database named after its folder, and the wizard lists it with its blankett type.
    [Fact]
    public void C1_RegisterImportOnAutoCADGivesDrawingListBlankettTypeAndTeleRegFlag()
    {
        // Initialize runs before CadHost is touched, and current.dwg is opened so that the import
        // runs with an active document.
        new TELEACADAPP().Initialize();
        CadHost.Documents.Clear();
        new CadDrawing().Save(Path.Combine(folder.FullName, "current.dwg"));
        CadHost.OpenDocument(Path.Combine(folder.FullName, "current.dwg"));
        CadDrawing register = new CadDrawing();
        // The block's DOK_TYP attribute holds BLANKETT14GS, which the test later expects as the
        // drawing's blankett type.
        register.AddBlockReference(register.ModelSpace, "Stämpel_övriga5", new double[] { 100, 50, 0 }, "DOK_TYP", "BLANKETT14GS", "DOK_NR", "123");
        register.Save(Path.Combine(folder.FullName, "Reg.dwg"));
        try
        {
            // The Lisp argument is a single text value holding the full path of Reg.dwg, and the
            // import must leave MessageBoxes.Close with nothing to report.
            Assert.Empty(MessageBoxes.Close(() => new AutoCADApplication().teleregimport(new ResultBuffer(new TypedValue((int)LispDataType.Text, Path.Combine(folder.FullName, "Reg.dwg"))))));
        }
        finally
        {
            // This runs in finally, so a failing import still leaves no open documents in the
            // shared CadHost for later tests.
            CadHost.Documents.Clear();
            CadHost.ActiveDocument = null;
        }

        // The project file is expected beside the imported drawing and named after the folder, for
        // example "Projekt<guid>.sqlite".
        FileInfo project = new FileInfo(Path.Combine(folder.FullName, folder.Name + ".sqlite"));
        // These delegates have the same types as the wizard's Pointer fields, so a change to a
        // ProjectDatabase signature stops this file from compiling.
        Func<string, DataTable> PointerGetDrawingList = ProjectDatabase.GetDrawingList;
        Func<string, int, DataMap> PointerGetBlankettypeSelectedValue = ProjectDatabase.GetBlankettypeSelectedValue;
        Func<string, bool> PointerIsTeleRegProject = ProjectDatabase.IsTeleRegProject;
        DataTable dt = PointerGetDrawingList(project.FullName);
        Assert.Equal(1, dt.Rows.Count);
        Assert.Equal("Reg.dwg", Convert.ToString(dt.Rows[0]["FileName"]));
        // The wizard keeps a row whose file exists and whose SearchPath is the project's folder.
        Assert.Equal(project.Directory.FullName, new DirectoryInfo(Convert.ToString(dt.Rows[0]["SearchPath"])).FullName);
        // The path is joined with a literal backslash, the same way the wizard builds it.
        Assert.True(File.Exists(Convert.ToString(dt.Rows[0]["SearchPath"]) + "\\" + Convert.ToString(dt.Rows[0]["FileName"])));
        // The dwg_lkey column of the list row is the key for the per-drawing lookup.
        Assert.Equal("BLANKETT14GS", PointerGetBlankettypeSelectedValue(project.FullName, Convert.ToInt32(dt.Rows[0]["dwg_lkey"])).GetStrParam("BLANKETTYPListSelectedValue"));
        Assert.True(PointerIsTeleRegProject(project.FullName));
    }

    [Fact]
    public void UpdateDrawingData_UsesTheFoldersDatabaseAndKeepsOneRowPerDrawing()
    {
        // Reading the list first leaves Befintlig.sqlite in the folder. The file check below then
        // shows that updateDrawingData writes into that file instead of creating one named after
        // the folder.
        string project = Path.Combine(folder.FullName, "Befintlig.sqlite");
        Assert.Equal(0, ProjectDatabase.GetDrawingList(project).Rows.Count);
        string a1 = Drawing("A1.dwg");

        GblVal.updateDrawingData(TeleRegData("BLANKETT14GS", ""), a1);
        // A1 is written again with a different blankett type. This replaces the first row instead
        // of adding a second, so A1 ends up as BLANKETT25GS.
        GblVal.updateDrawingData(TeleRegData("BLANKETT25GS", ""), a1);
        GblVal.updateDrawingData(TeleRegData("BLANKETT14GS", ""), Drawing("A2.dwg"));

        // Exactly one database exists after all three updates.
        Assert.Equal(new[] { "Befintlig.sqlite" }, Array.ConvertAll(folder.GetFiles("*.sqlite"), f => f.Name));
        DataTable dt = ProjectDatabase.GetDrawingList(project);
        // The rows come back in insertion order, A1 first and then A2.
        Assert.Equal(new[] { "A1.dwg", "A2.dwg" }, new[] { Convert.ToString(dt.Rows[0]["FileName"]), Convert.ToString(dt.Rows[1]["FileName"]) });
        DataMap a1data = ProjectDatabase.GetBlankettypeSelectedValue(project, Convert.ToInt32(dt.Rows[0]["dwg_lkey"]));
        Assert.Equal("BLANKETT25GS", a1data.GetStrParam("BLANKETTYPListSelectedValue"));
        Assert.Equal("2026-12-01", a1data.GetStrParam("RevDate"));
        // No drawing came from TeleReg, and a drawing without values gives an empty map, not null.
        Assert.False(ProjectDatabase.IsTeleRegProject(project));
        // No drawing has the key 99.
        Assert.Equal(0, ProjectDatabase.GetBlankettypeSelectedValue(project, 99).Count);
    }

    [Fact]
    public void C2_LastUsedPlotSettingsAreReplacedAtEachRunAndNullBeforeTheFirst()
    {
        FileInfo project = new FileInfo(Path.Combine(folder.FullName, "P.sqlite"));
        Func<FileInfo, DataMap> PointerGetPlotSettings = ProjectDatabase.GetPlotSettings;
        Action<FileInfo, DataMap> PointerBulkInsertPlotSettings = ProjectDatabase.BulkInsertPlotSettings;
        // Before the first insert the result is null, not an empty map.
        Assert.Null(PointerGetPlotSettings(project));

        DataMap run1 = new DataMap();
        run1.SetParam("FitToScale", false.ToString());
        run1.SetParam("SelectedPlotScale", "1:100");
        run1.SetParam("PlotToFolder", folder.FullName);
        // This key is stored in run1 only; run2 does not set it.
        run1.SetParam("PlotDateTime", true);
        PointerBulkInsertPlotSettings(project, run1);
        DataMap run2 = new DataMap();
        run2.SetParam("FitToScale", true.ToString());
        run2.SetParam("PlotToFolder", folder.FullName);
        run2.SetParam("OpenPDF", false);
        // run2 replaces the whole stored set. Keys found only in run1, SelectedPlotScale and
        // PlotDateTime, are empty afterwards instead of being carried over.
        PointerBulkInsertPlotSettings(project, run2);

        DataMap pdm = PointerGetPlotSettings(project);
        Assert.True(Convert.ToBoolean(pdm["FitToScale"]));
        Assert.False(Convert.ToBoolean(pdm.GetStrParam("OpenPDF")));
        Assert.Equal(folder.FullName, pdm.GetStrParam("PlotToFolder"));
        Assert.True(pdm.IsEmpty("SelectedPlotScale") && pdm.IsEmpty("PlotDateTime"));
    }

    [Fact]
    public void C3_NamedPlotSettingsAreSavedListedOpenedAndDeletedWithoutAProject()
    {
        Func<string, string[]> PointerReadColumnSaveNames = ProjectDatabase.ReadColumnSaveNames;
        Action<DataMap, string> PointerSavePlotSettings = ProjectDatabase.SavePlotSettings;
        Func<string, DataMap> PointerOpenPlotSettings = ProjectDatabase.OpenPlotSettings;
        Action<string, string> PointerDeletePlotSettings = ProjectDatabase.DeletePlotSettings;
        // There is no project argument because named plot settings live in PlotSettingsFile. That
        // file does not exist yet, and listing still returns an empty array.
        Assert.Empty(PointerReadColumnSaveNames("tplotsettings"));
        DataMap a3 = new DataMap();
        a3.SetParam("SelectedPaperArea", "Modell");
        a3.SetParam("FitToScale", "True");

        PointerSavePlotSettings(a3, "A3 liggande");

        Assert.True(File.Exists(ProjectDatabase.PlotSettingsFile));
        Assert.Equal(new[] { "A3 liggande" }, PointerReadColumnSaveNames("tplotsettings"));
        Assert.Equal("Modell", PointerOpenPlotSettings("A3 liggande").GetStrParam("SelectedPaperArea"));
        PointerDeletePlotSettings("tplotsettings", "A3 liggande");
        Assert.Empty(PointerReadColumnSaveNames("tplotsettings"));
        // A deleted name opens as null here, while a missing selection in C4 opens as an empty
        // map.
        Assert.Null(PointerOpenPlotSettings("A3 liggande"));
    }

    [Fact]
    public void C4_NamedDrawingSelectionsOfAProjectAreSavedListedOpenedAndDeleted()
    {
        string project = Path.Combine(folder.FullName, "P.sqlite");
        Func<string, string, string[]> PointerPlotSelectionReadColumnSaveNames = ProjectDatabase.PlotSelectionReadColumnSaveNames;
        Action<DataMap, string, string> PointerSavePlotSelectionSettings = ProjectDatabase.SavePlotSelectionSettings;
        Func<string, string, DataMap> PointerOpenPlotSelectionSettings = ProjectDatabase.OpenPlotSelectionSettings;
        Action<string, string, string> PointerDeletePlotSelectionSettings = ProjectDatabase.DeletePlotSelectionSettings;
        DataMap selecteditem = new DataMap();
        // The values 1 and 0 come back as integers through GetIntParam.
        selecteditem.SetParam("1", 1);
        selecteditem.SetParam("2", 0);

        PointerSavePlotSelectionSettings(selecteditem, "Urval", project);

        Assert.Equal(new[] { "Urval" }, PointerPlotSelectionReadColumnSaveNames("tplotselectionsettings", project));
        DataMap pdm = PointerOpenPlotSelectionSettings("Urval", project);
        Assert.Equal(1, pdm.GetIntParam("1"));
        Assert.Equal(0, pdm.GetIntParam("2"));
        PointerDeletePlotSelectionSettings("tplotselectionsettings", "Urval", project);
        Assert.Empty(PointerPlotSelectionReadColumnSaveNames("tplotselectionsettings", project));
        // A selection that is not there opens as an empty map, which ticks every drawing.
        Assert.Equal(0, PointerOpenPlotSelectionSettings("Urval", project).Count);
    }

    [Fact]
    public void SaveOverwritesTheNamedSetAndDeleteRemovesOnlyIt()
    {
        string project = Path.Combine(folder.FullName, "P.sqlite");
        DataMap first = new DataMap();
        first.SetParam("1", 1);
        first.SetParam("2", 1);
        DataMap second = new DataMap();
        second.SetParam("1", 0);

        ProjectDatabase.SavePlotSelectionSettings(first, "Alla", project);
        ProjectDatabase.SavePlotSelectionSettings(first, "Urval", project);
        // Saving under an existing name replaces the stored set without merging, so Urval keeps
        // only key "1", with the value 0.
        ProjectDatabase.SavePlotSelectionSettings(second, "Urval", project);
        ProjectDatabase.SavePlotSettings(first, "Alla");
        ProjectDatabase.SavePlotSettings(first, "Urval");
        ProjectDatabase.SavePlotSettings(second, "Urval");
        // Deleting Alla from each table leaves the other name, Urval, in place.
        ProjectDatabase.DeletePlotSelectionSettings("tplotselectionsettings", "Alla", project);
        ProjectDatabase.DeletePlotSettings("tplotsettings", "Alla");

        Assert.Equal(new[] { "Urval" }, ProjectDatabase.PlotSelectionReadColumnSaveNames("tplotselectionsettings", project));
        Assert.Equal(new[] { "Urval" }, ProjectDatabase.ReadColumnSaveNames("tplotsettings"));
        Assert.Equal(new[] { "1" }, ProjectDatabase.OpenPlotSelectionSettings("Urval", project).Keys);
        Assert.Equal(new[] { "1" }, ProjectDatabase.OpenPlotSettings("Urval").Keys);
        // The value is 0 from the second map, which shows the overwrite applied to plot settings
        // as well as to selections.
        Assert.Equal(0, ProjectDatabase.OpenPlotSettings("Urval").GetIntParam("1"));
    }

    [Fact]
    public void ATableNameOtherThanTheTwoKnownIsRefused()
    {
        string project = Path.Combine(folder.FullName, "P.sqlite");
        DataMap selecteditem = new DataMap();
        selecteditem.SetParam("1", 1);
        ProjectDatabase.SavePlotSelectionSettings(selecteditem, "Urval", project);

        // Only the two settings tables are accepted as table names. Any other name, including one
        // with further SQL appended, throws ArgumentException, and the check below confirms that
        // Urval was not removed.
        Assert.Throws<ArgumentException>(() => ProjectDatabase.DeletePlotSelectionSettings("tplotselectionsettings; DELETE FROM tplotselectionsettings", "x", project));
        Assert.Throws<ArgumentException>(() => ProjectDatabase.ReadColumnSaveNames("tdrawing"));
        Assert.Equal(new[] { "Urval" }, ProjectDatabase.PlotSelectionReadColumnSaveNames("tplotselectionsettings", project));
    }
}
