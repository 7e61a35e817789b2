/*
 * Exercises the plug-in's CAD jobs on AutoCAD. Each test builds CadDrawing files in its own temp
 * folder and calls DLLWraper or an AutoCADApplication LISP function. It then checks the result by
 * reopening the saved file or by looking at CadHost. The constructor runs TELEACADAPP.Initialize
 * and then empties CadHost's documents, command line and environment, so every test starts with no
 * open drawing; Dispose closes the documents again and deletes the folder. CadHost and GblVal are
 * reached through their type names and shared by all tests, so a test that swaps
 * GblVal.updateDrawingData puts it back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using CadModel;
using iutility;
using iutility.CADBL;
using Microsoft.Win32;
using Xunit;
using ResultBuffer = Autodesk.AutoCAD.DatabaseServices.ResultBuffer;
using TypedValue = Autodesk.AutoCAD.DatabaseServices.TypedValue;

/// <summary>The CAD jobs on the AutoCAD stand-in, through DLLWraper and the LISP functions.</summary>
public class AutoCADTests : IDisposable
{
    /// <summary>
    /// The Guid in "N" format is 32 hex digits with no dashes. xUnit builds a new instance for
    /// every test, so each test gets a fresh folder for its drawings and plot output.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "acadtest_" + Guid.NewGuid().ToString("N"));

    public AutoCADTests()
    {
        Directory.CreateDirectory(dir);
        // Initialize runs before the clears, so the host is empty afterwards whatever Initialize
        // set up. CloseNewDrawing lives in shared GblVal state and is reset to true before every
        // test.
        new TELEACADAPP().Initialize();
        CadHost.Documents.Clear();
        CadHost.ActiveDocument = null;
        CadHost.CommandLine.Clear();
        CadHost.Environment.Clear();
        GblVal.CloseNewDrawing = true;
    }

    public void Dispose()
    {
        CadHost.Documents.Clear();
        CadHost.ActiveDocument = null;
        // The recursive delete removes every drawing, PDF and copy the test wrote into dir.
        Directory.Delete(dir, true);
    }

    private string Save(CadDrawing d, string name)
    {
        // Returns the full path of the saved file, which the DLLWraper and LISP calls take as
        // their input.
        string path = Path.Combine(dir, name);
        d.Save(path);
        return path;
    }

    /// <summary>The drawing the host has open when a command runs.</summary>
    private CadDrawing OpenCurrent()
    {
        // Saves an empty drawing as current.dwg and opens it in CadHost, so host-side calls such
        // as GetTextStyleList, SaveAsDrawing and CopyAttribute have a document to work on.
        return CadHost.OpenDocument(Save(new CadDrawing(), "current.dwg"));
    }

    /// <summary>A drawing with a title block in model space (or in Layout1's paper space).</summary>
    private static CadDrawing TitleBlock(string blockname, bool paper, params string[] tagsAndTexts)
    {
        CadDrawing d = new CadDrawing();
        // tagsAndTexts alternates tag and text, so ("INNH1", "x") gives one attribute. The
        // reference always goes in at (100, 50, 0), the point the logo placement in the write
        // tests is measured near.
        d.AddBlockReference(paper ? d.Block("*Paper_Space") : d.ModelSpace, blockname, new double[] { 100, 50, 0 }, tagsAndTexts);
        return d;
    }

    /// <summary>A frame block reference whose block holds a line from the origin to (width, height).</summary>
    private static void Frame(CadDrawing d, string blockname, double width, double height)
    {
        // The reference sits at the origin and its block holds one Line ending at (width, height).
        // The frame therefore spans width by height, which the plot tests read back as paper, e.g.
        // 420 by 297 gives ISO_A3.
        d.AddBlockReference(d.ModelSpace, blockname, new double[] { 0, 0, 0 });
        d.Block(blockname).Entities.Add(new CadEntity { Handle = d.NewHandle(), Kind = "Line", EndPoint = new[] { width, height, 0 } });
    }

    private static string Attribute(CadDrawing d, string tag)
    {
        // Looks through the attributes of every entity in every block, model and paper space
        // alike, and returns the first whose tag matches exactly. First throws when no block has
        // that tag.
        return d.Blocks.SelectMany(b => b.Entities).SelectMany(e => e.Attributes).First(a => a.Tag == tag).Text;
    }

    /// <summary>Calls a LISP function as the host's command line does.</summary>
    private static object Lisp(string name, params string[] args)
    {
        // Reflection finds the method by its LispFunction global name, so the call reaches the
        // same entry point the host registers; First throws if no method carries that name.
        MethodInfo function = typeof(AutoCADApplication).GetMethods().First(m => m.GetCustomAttributes<Autodesk.AutoCAD.Runtime.LispFunctionAttribute>().Any(a => a.GlobalName == name));
        // Each string argument becomes one Text-typed TypedValue in a single ResultBuffer, and the
        // method runs on a new AutoCADApplication.
        return function.Invoke(new AutoCADApplication(), new object[] { new ResultBuffer(args.Select(a => new TypedValue((int)Autodesk.AutoCAD.Runtime.LispDataType.Text, a)).ToArray()) });
    }

    /// <summary>Runs a step that must show no message box (one shown is closed, and fails the test).</summary>
    private static T Quiet<T>(Func<T> step)
    {
        T result = default(T);
        // MessageBoxes.Close takes the step as an action and returns the texts of the boxes it
        // closed, so the result is captured inside the lambda; an empty list means no box
        // appeared.
        Assert.Empty(MessageBoxes.Close(() => result = step()));
        return result;
    }

    private static void Quiet(Action step)
    {
        Assert.Empty(MessageBoxes.Close(step));
    }

    private IxdeRoLayout PdfLayout(string paperarea)
    {
        // A plot-to-file setup: PDF device, 1:1, monochrome.ctb, output into dir. Tests change
        // PaperArea, scale or flags on the returned object to reach the branch they check.
        return new IxdeRoLayout { PlotConfig = "IxdeRo", PlotDevice = GblVal.dwg2pdfpc3, PaperArea = paperarea, PlotFile = true, PlotToFolder = dir, PlotScale = "1:1", PlotStyle = "monochrome.ctb", PlotWithPlotStyles = true };
    }

    private string PlotFile(string name)
    {
        // The plot output is plain text, and the assertions search it for "Key: value" lines.
        return File.ReadAllText(Path.Combine(dir, name));
    }

    // A1
    [Fact]
    public void UpdateDrawing_ForRead_ReadsTitleBlockAndPartsList()
    {
        CadDrawing current = OpenCurrent();
        // ANM9 is present in the block with text x but must be missing from the result, while
        // INNH1 and DATUM come back.
        CadDrawing d = TitleBlock("RITRAM A3L", false, "INNH1", "Kabelplan plan 2", "DATUM", "2024-05-01", "ANM9", "x");
        // Two part rows whose block names differ in case. Both are read, in insertion order K2
        // then K1, each with its own Y coordinate.
        d.AddBlockReference(d.ModelSpace, "STYCKLISTB RAD", new double[] { 10, 90, 0 }, "ATT-REFERENSBETECKNING", "K2", "ATT-ANTAL", "1");
        d.AddBlockReference(d.ModelSpace, "Stycklistb rad hel", new double[] { 10, 100, 0 }, "ATT-REFERENSBETECKNING", "K1", "ATT-ANTAL", "3");
        string file = Save(d, "Plan.dwg");
        DataMap dm = new DataMap();
        // Keys set to "" name the title-block tags to read. STYCKLISTA true asks for the parts
        // list, and the selected form type decides which row block is collected.
        dm["INNH1"] = "";
        dm["DATUM"] = "";
        dm["ANM9"] = "";
        dm["STYCKLISTA"] = true;
        dm["BLANKETTYPListSelectedValue"] = "BLANKETT31";

        DataMap result = Quiet(() => DLLWraper.UpdateDrawing(file, dm, OpenMode.ForRead));

        Assert.Equal("Kabelplan plan 2", result["INNH1"]);
        Assert.Equal("2024-05-01", result["DATUM"]);
        Assert.False(result.GetKeys().Contains("ANM9"));
        // The parts list comes back as a DataTable stored under the key SYSTEM.DATA.DATATABLE.
        DataTable rows = (DataTable)result["SYSTEM.DATA.DATATABLE"];
        Assert.Equal(new[] { "K2", "K1" }, rows.Rows.Cast<DataRow>().Select(r => r["ATT-REFERENSBETECKNING"]));
        Assert.Equal(new[] { 90.0, 100.0 }, rows.Rows.Cast<DataRow>().Select(r => (double)r["YCOORD"]));
        // The read must not leave the file among the host's open documents.
        Assert.DoesNotContain(CadHost.Documents, x => x.FileName == Path.GetFullPath(file));
        // Reading also puts an Arial text style into the active drawing.
        Assert.Contains(current.TextStyles, s => s.Name == "Arial");
    }

    [Fact]
    public void UpdateDrawing_ForRead_EquipmentListAndTitleBlockInLayout()
    {
        OpenCurrent();
        // The title block is in paper space this time, and the form type is given in lower case.
        CadDrawing d = TitleBlock("RITRAM A4S", true, "INNH2", "Apparater");
        d.AddBlockReference(d.ModelSpace, "APPARATLISTA RAD", new double[] { 10, 90, 0 }, "ATT-POSNR", "1", "ATT-ENHET", "st");
        // A STYCKLISTB RAD row is present too, but with this form type only the APPARATLISTA RAD
        // row comes back.
        d.AddBlockReference(d.ModelSpace, "STYCKLISTB RAD", new double[] { 10, 80, 0 }, "ATT-REFERENSBETECKNING", "K2");
        string file = Save(d, "Plan.dwg");
        DataMap dm = new DataMap();
        dm["INNH2"] = "";
        dm["STYCKLISTA"] = true;
        dm["BLANKETTYPListSelectedValue"] = "blankett14gs";

        DataMap result = Quiet(() => DLLWraper.UpdateDrawing(file, dm, OpenMode.ForRead));

        Assert.Equal("Apparater", result["INNH2"]);
        DataRow row = Assert.Single(((DataTable)result["SYSTEM.DATA.DATATABLE"]).Rows.Cast<DataRow>());
        Assert.Equal("1", row["ATT-POSNR"]);
        Assert.Equal("st", row["ATT-ENHET"]);
    }

    // A2
    [Fact]
    public void UpdateDrawing_ForWrite_WritesTitleBlockLogoAndPartsList()
    {
        CadDrawing logo = new CadDrawing();
        // The logo drawing holds a single line, and its file name ixderologo.dwg becomes the name
        // of the inserted block.
        logo.ModelSpace.Entities.Add(new CadEntity { Handle = logo.NewHandle(), Kind = "Line", EndPoint = new double[] { 10, 5, 0 } });
        string logofile = Save(logo, "ixderologo.dwg");
        CadDrawing d = TitleBlock("RITRAM A3L", false, "INNH1", "", "BLANKETTYP", "", "FOR4", "Firma AB");
        d.ModelSpace.Entities[0].Attributes[2].Point = new double[] { 100, 50, 0 };
        // An older logo reference whose name also starts with ixderologo. After the write only one
        // such entity is left, named ixderologo.
        d.AddBlockReference(d.ModelSpace, "IXDEROLOGO_GAMMAL", new double[] { 99, 48, 0 });
        // Two empty PROTOKOLL RAD rows at Y 80 and Y 90 that the table rows are written into.
        d.AddBlockReference(d.ModelSpace, "PROTOKOLL RAD", new double[] { 10, 80, 0 }, "ATT-REFERENSBETECKNING", "", "ATT-RUM", "");
        d.AddBlockReference(d.ModelSpace, "PROTOKOLL RAD", new double[] { 10, 90, 0 }, "ATT-REFERENSBETECKNING", "", "ATT-RUM", "");
        string file = Save(d, "Plan.dwg");
        DataTable rows = new DataTable();
        rows.Columns.Add("ATT-REFERENSBETECKNING");
        rows.Columns.Add("ATT-HUSPLAN");
        rows.Columns.Add("ATT-RUM");
        rows.Columns.Add("ATT-ANTAL");
        rows.Columns.Add("ATT-ARTBET");
        rows.Columns.Add("YCOORD", typeof(double));
        // YCOORD orders the rows. K1 (100) lands on the upper row block at Y 90 and K2 (50) on the
        // lower one at Y 80, which is also the first PROTOKOLL RAD in model space and so gets Rum
        // 2.
        rows.Rows.Add("K1", "", "Rum 1", "", "", 100.0);
        rows.Rows.Add("K2", "", "Rum 2", "", "", 50.0);
        DataMap dm = new DataMap();
        dm["INNH1"] = "Kabelplan plan 2";
        // "A12 rum 3" is written back as just "A12".
        dm["BLANKETTYP"] = "A12 rum 3";
        // chklogga is the string "true"; together with LogoFileName it makes the write replace the
        // logo.
        dm["chklogga"] = "true";
        dm["LogoFileName"] = logofile;
        dm["STYCKLISTA"] = true;
        dm["SYSTEM.DATA.DATATABLE"] = rows;

        Quiet(() => DLLWraper.UpdateDrawing(file, dm, OpenMode.ForWrite));

        CadDrawing saved = CadDrawing.Open(file);
        Assert.Equal("Kabelplan plan 2", Attribute(saved, "INNH1"));
        Assert.Equal("A12", Attribute(saved, "BLANKETTYP"));
        // FOR4 had text but was not in dm, and the write clears it to "".
        Assert.Equal("", Attribute(saved, "FOR4"));
        CadEntity newlogo = Assert.Single(saved.ModelSpace.Entities, e => e.Name.ToLower().StartsWith("ixderologo"));
        Assert.Equal("ixderologo", newlogo.Name);
        // Rounded to three decimals because the logo position is computed and not a whole number.
        Assert.Equal(new[] { 98.994, 48.656, 0 }, newlogo.Point.Select(x => Math.Round(x, 3)));
        Assert.Equal(new[] { "K1", "K2" }, saved.ModelSpace.Entities.Where(e => e.Name == "PROTOKOLL RAD").OrderByDescending(e => e.Point[1]).Select(e => e.Attributes[0].Text));
        Assert.Equal("Rum 2", saved.ModelSpace.Entities.First(e => e.Name == "PROTOKOLL RAD").Attributes[1].Text);
        // The written file is closed again, leaving no open documents.
        Assert.Empty(CadHost.Documents);
    }

    [Fact]
    public void UpdateDrawing_ForWrite_KeepsFormNamesAndWritesEquipmentList()
    {
        CadDrawing d = TitleBlock("RITRAM A3L", true, "BLANKETTYP", "", "INNH3", "", "OBJEKT1", "");
        d.AddBlockReference(d.ModelSpace, "PROTOKOLL RAD", new double[] { 10, 90, 0 }, "ATT-REFERENSBETECKNING", "", "ATT-ARTBET", "");
        string file = Save(d, "Plan.dwg");
        DataTable rows = new DataTable();
        rows.Columns.Add("ATT-POSNR");
        rows.Columns.Add("ATT-PLAN");
        rows.Columns.Add("ATT-RUM");
        rows.Columns.Add("ATT-ANTAL");
        rows.Columns.Add("ATT-ENHET");
        rows.Columns.Add("YCOORD", typeof(double));
        // Equipment-list columns are mapped onto PROTOKOLL RAD: ATT-POSNR 7 ends in
        // ATT-REFERENSBETECKNING and ATT-ENHET st in ATT-ARTBET.
        rows.Rows.Add("7", "", "", "", "st", 90.0);
        DataMap dm = new DataMap();
        // This form name is kept whole, unlike "A12 rum 3" above.
        dm["BLANKETTYP"] = "BLANKETT14GS Apparatlista";
        // Written back as "STYCKLISTA Klass B".
        dm["INNH3"] = "stycklista klass b";
        dm["OBJEKT1"] = "Skola";
        // With OBJEKTStandard "new", the display and value members are joined as "Skolan =S1" and
        // written to OBJEKT1 instead of the given "Skola".
        dm["OBJEKTDisplayMember"] = "Skolan";
        dm["OBJEKTValueMember"] = "S1";
        dm["OBJEKTStandard"] = "new";
        dm["STYCKLISTA"] = true;
        dm["SYSTEM.DATA.DATATABLE"] = rows;

        Quiet(() => DLLWraper.UpdateDrawing(file, dm, OpenMode.ForWrite));

        CadDrawing saved = CadDrawing.Open(file);
        Assert.Equal("BLANKETT14GS Apparatlista", Attribute(saved, "BLANKETTYP"));
        Assert.Equal("STYCKLISTA Klass B", Attribute(saved, "INNH3"));
        Assert.Equal("Skolan =S1", Attribute(saved, "OBJEKT1"));
        Assert.Equal("7", Attribute(saved, "ATT-REFERENSBETECKNING"));
        Assert.Equal("st", Attribute(saved, "ATT-ARTBET"));
    }

    // A3
    [Fact]
    public void ImportDrawing_ReadsTagsAndStoresRegisterFlagInFile()
    {
        CadDrawing d = TitleBlock("te_blankett", true, "RAD1", "Rad ett", "DOK_NR", "17");
        // After a ForRead import the file is saved back with Version AC1024, so reading still
        // rewrites the file.
        d.Version = "AC1027";
        d.AddBlockReference(d.ModelSpace, "RITRAM A3L", new double[] { 0, 0, 0 }, "INNH1", "Kabelplan", "ANM1", "x");
        string file = Save(d, "Plan.dwg");
        DataMap dm = new DataMap();
        dm["INNH1"] = "";
        dm["RAD1"] = "";
        // The flag comes back in the result and is stored in the file as one XRecord entry
        // "DWG_FROM_TELEREG|YES" in dictionary IxdeRoTELE, record TeleRegImported.
        dm["DWG_FROM_TELEREG"] = "YES";

        DataMap result = Quiet(() => DLLWraper.ImportDrawing(file, dm, OpenMode.ForRead));

        Assert.Equal("Kabelplan", result["INNH1"]);
        Assert.Equal("Rad ett", result["RAD1"]);
        // DOK_NR was not requested, so it is absent.
        Assert.False(result.GetKeys().Contains("DOK_NR"));
        Assert.Equal("YES", result["DWG_FROM_TELEREG"]);
        CadDrawing saved = CadDrawing.Open(file);
        Assert.Equal("AC1024", saved.Version);
        Assert.Equal("DWG_FROM_TELEREG|YES", Assert.Single(saved.Dictionary("IxdeRoTELE", false).XRecord("TeleRegImported", false).Data).Value);

        // ForWrite changes only the keys in values: INNH1 gets the new text and ANM1 keeps "kvar".
        string plain = Save(TitleBlock("RITRAM A3L", false, "INNH1", "", "ANM1", "kvar"), "Skriv.dwg");
        DataMap values = new DataMap();
        values["INNH1"] = "Kabelplan plan 2";
        DataMap written = Quiet(() => DLLWraper.ImportDrawing(plain, values, OpenMode.ForWrite));

        Assert.Equal("Kabelplan plan 2", written["INNH1"]);
        Assert.Equal("Kabelplan plan 2", Attribute(CadDrawing.Open(plain), "INNH1"));
        Assert.Equal("kvar", Attribute(CadDrawing.Open(plain), "ANM1"));
    }

    // A4
    [Fact]
    public void Teleregimport_HandsRegisterValuesToProjectDatabase()
    {
        OpenCurrent();
        // The register tags map onto different project keys: RAD1 to DOKBET2, RAD2 to INNH1,
        // DOK_TYP to BLANKETTYP, DOK_NR to DOKBET1, REVINDERING to REV, REV to both REVD and
        // RevDate, and PLOTTAD to UTSKRIVEN.
        string file = Save(TitleBlock("Stämpel_övriga5", false, "RAD1", "Rad ett", "RAD2", "Rad två", "DOK_TYP", "BLANKETT14", "DOK_NR", "123", "REVINDERING", "B", "REV", "2024-05-01", "PLOTTAD", "2024-06-01"), "Reg.dwg");
        // teleregimport hands its DataMap and full path to the shared updateDrawingData hook. The
        // hook is swapped for a recorder and restored in finally so later tests see the original.
        Action<DataMap, string> saved = GblVal.updateDrawingData;
        List<KeyValuePair<DataMap, string>> calls = new List<KeyValuePair<DataMap, string>>();
        GblVal.updateDrawingData = (dm, f) => calls.Add(new KeyValuePair<DataMap, string>(dm, f));
        try
        {
            Quiet(() => Lisp("teleregimport", file));
        }
        finally
        {
            GblVal.updateDrawingData = saved;
        }

        // The hook runs exactly once per import.
        KeyValuePair<DataMap, string> call = Assert.Single(calls);
        Assert.Equal(Path.GetFullPath(file), call.Value);
        Assert.Equal("Rad ett", call.Key["DOKBET2"]);
        Assert.Equal("Rad två", call.Key["INNH1"]);
        Assert.Equal("BLANKETT14", call.Key["BLANKETTYP"]);
        Assert.Equal("123", call.Key["DOKBET1"]);
        Assert.Equal("B", call.Key["REV"]);
        Assert.Equal("2024-05-01", call.Key["REVD"]);
        Assert.Equal("2024-05-01", call.Key["RevDate"]);
        Assert.Equal("2024-06-01", call.Key["UTSKRIVEN"]);
        Assert.Equal("YES", call.Key["DWG_FROM_TELEREG"]);
        Assert.DoesNotContain(CadHost.Documents, x => x.FileName == Path.GetFullPath(file));
    }

    // A5
    [Fact]
    public void Teleopen_AndOpenDrawing_MakeTheDrawingActive()
    {
        string first = Save(new CadDrawing(), "Ett.dwg");
        string second = Save(new CadDrawing(), "Två.dwg");

        // teleopen opens and activates the first drawing. openDrawing then activates the second
        // while the first stays open, giving two documents.
        Quiet(() => Lisp("c:teleopen", first));
        Assert.Equal(Path.GetFullPath(first), CadHost.ActiveDocument.FileName);

        DLLWraper.openDrawing(second);
        Assert.Equal(Path.GetFullPath(second), CadHost.ActiveDocument.FileName);
        Assert.Equal(2, CadHost.Documents.Count);
    }

    // A6
    [Fact]
    public void GetDrawingType_TellsTeleTeleRegAndUnknown()
    {
        // The tele names are lower case, yet RITRAM A3L matches, so block names are compared
        // without regard to case.
        string[] tele = { "ritram a3l", "ritram a4s" };
        string teledwg = Save(TitleBlock("RITRAM A3L", false), "Tele.dwg");
        // TE_BL31 in paper space counts as TeleReg although it is not in the tele list.
        string regdwg = Save(TitleBlock("TE_BL31", true), "Reg.dwg");
        string other = Save(TitleBlock("NORRPIL", false, "TEXT", "x"), "Annan.dwg");

        Assert.Equal(DrawingType.Tele, Quiet(() => DLLWraper.GetDrawingType(teledwg, tele)));
        Assert.Equal(DrawingType.TeleReg, DLLWraper.GetDrawingType(regdwg, tele));
        Assert.Equal(DrawingType.UnKnown, DLLWraper.GetDrawingType(other, tele));
        // Asking for the type opens no lasting document.
        Assert.Empty(CadHost.Documents);
    }

    [Fact]
    public void GetDrawingType_TeleRegFromRegisterTagOrStoredFlag()
    {
        string[] tele = { "ritram a3l" };
        // The register tag Dok_Nr in mixed case marks the drawing as TeleReg.
        string tagged = Save(TitleBlock("RAMEN", true, "Dok_Nr", "5"), "Tag.dwg");
        CadDrawing flagged = new CadDrawing();
        // The stored flag is read without regard to case, so "dwg_from_telereg|Yes" counts; the
        // value NO below gives UnKnown.
        flagged.Dictionary("IxdeRoTELE", true).XRecord("TeleRegImported", true).Data.Add(new CadXData { Code = 1, Value = "dwg_from_telereg|Yes" });
        CadDrawing notflagged = new CadDrawing();
        notflagged.Dictionary("IxdeRoTELE", true).XRecord("TeleRegImported", true).Data.Add(new CadXData { Code = 1, Value = "DWG_FROM_TELEREG|NO" });

        Assert.Equal(DrawingType.TeleReg, DLLWraper.GetDrawingType(tagged, tele));
        Assert.Equal(DrawingType.TeleReg, DLLWraper.GetDrawingType(Save(flagged, "Flagga.dwg"), tele));
        Assert.Equal(DrawingType.UnKnown, DLLWraper.GetDrawingType(Save(notflagged, "Nej.dwg"), tele));
    }

    // A7
    [Fact]
    public void Plot_Model_WritesPdfWithPaperFromFrameBlock()
    {
        CadDrawing d = new CadDrawing();
        Frame(d, "RITRAM A3L", 420, 297);
        string file = Save(d, "Plan.dwg");
        IxdeRoLayout config = PdfLayout("Modell");
        // With area Modell and FitToScale, the plot uses Extents and ScaleToFit, and the media
        // ISO_A3 comes from the frame's 420 by 297 extents.
        config.FitToScale = true;

        string status = Quiet(() => DLLWraper.Plot(file, config));

        Assert.Equal("true", status);
        string plot = PlotFile("Plan.pdf");
        Assert.Contains("Drawing: " + Path.GetFullPath(file), plot);
        Assert.Contains("Layout: Model", plot);
        Assert.Contains("Device: DWG To PDF.pc3", plot);
        Assert.Contains("Media: ISO_A3_(420.00_x_297.00_MM)", plot);
        Assert.Contains("PlotType: Extents", plot);
        Assert.Contains("Scale: ScaleToFit", plot);
        Assert.Contains("StyleSheet: monochrome.ctb", plot);
        Assert.Empty(CadHost.Documents);
    }

    [Fact]
    public void Plot_LayoutsAndBoth_OneFilePerLayoutAtStandardScale()
    {
        CadDrawing d = new CadDrawing();
        Frame(d, "RITRAM A4S", 210, 297);
        // A second layout with its own paper space block and tab order 2. With PaperArea Layouts,
        // each layout gives one status line and one file named drawing-layout.pdf.
        d.Layouts.Add(new CadLayout { Name = "Plan 2", BlockName = d.AddBlock("*Paper_Space0").Name, TabOrder = 2 });
        string file = Save(d, "Plan.dwg");
        IxdeRoLayout config = PdfLayout("Layouts");
        config.PlotScale = "1:50";

        string status = Quiet(() => DLLWraper.Plot(file, config));

        Assert.Equal(new[] { "true", "true" }, status.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        Assert.Equal(new[] { "Plan-Layout1.pdf", "Plan-Plan 2.pdf" }, Directory.GetFiles(dir, "*.pdf").Select(Path.GetFileName).OrderBy(x => x));
        Assert.Contains("Layout: Plan 2", PlotFile("Plan-Plan 2.pdf"));
        Assert.Contains("Scale: 1:50", PlotFile("Plan-Plan 2.pdf"));
        // Layout1's media still comes from the model-space frame, 210 by 297, i.e. ISO_A4.
        Assert.Contains("Media: ISO_A4_(210.00_x_297.00_MM)", PlotFile("Plan-Layout1.pdf"));

        // "Model & Layouts" adds the model plot: three status lines, and Plan.pdf without a layout
        // suffix.
        config.PaperArea = "Model & Layouts";
        status = Quiet(() => DLLWraper.Plot(file, config));

        Assert.Equal(3, status.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Length);
        Assert.Contains("Layout: Model", PlotFile("Plan.pdf"));
    }

    [Fact]
    public void Plot_DateStampCustomScaleAndFileNaming()
    {
        // Two UTSKRIVEN attributes: only the first, empty one gets the date stamp, and the second
        // keeps "kvar".
        CadDrawing d = TitleBlock("RITRAM A4L", false, "UTSKRIVEN", "", "UTSKRIVEN", "kvar");
        Frame(d, "RAM", 297, 210);
        string file = Save(d, "Plan.dwg");
        IxdeRoLayout config = PdfLayout("Modell");
        // Custom scale with numerator 1 and denominator 25 is written as 1:25.
        config.PlotScale = "Custom";
        config.Numerator = 1;
        config.Denominator = 25;
        config.PlotDateTime = true;
        // With the name structure checked and enabled, the file is named Plan-modell.pdf instead
        // of Plan.pdf.
        config.StrukturForFilnamnIsChecked = true;
        config.StrukturForFilnamnIsEnabled = true;

        // The stamp format is yyyy-MM-dd__HH:mm. The minute is taken before and after the plot, so
        // the test still passes if the minute rolls over during the plot.
        string before = DateTime.Now.ToString("yyyy-MM-dd__HH:mm");
        Assert.Equal("true", Quiet(() => DLLWraper.Plot(file, config)));

        CadDrawing saved = CadDrawing.Open(file);
        string[] stamps = saved.ModelSpace.Entities[0].Attributes.Select(a => a.Text).ToArray();
        Assert.Contains(stamps[0], new[] { before, DateTime.Now.ToString("yyyy-MM-dd__HH:mm") });
        Assert.Equal("kvar", stamps[1]);
        string plot = PlotFile("Plan-modell.pdf");
        Assert.Contains("Scale: 1:25", plot);
        Assert.Contains("Media: ISO_A4_(297.00_x_210.00_MM)", plot);
    }

    [Fact]
    public void Plot_TeleRegPaperFromExtentsAndPlotByCommand()
    {
        CadDrawing d = new CadDrawing();
        Frame(d, "STÄMPEL", 185, 280);
        string file = Save(d, "Reg.dwg");
        IxdeRoLayout config = PdfLayout("Modell");
        // For a TeleReg project, the 185 by 280 frame still gives ISO_A4 210 by 297, the nearest
        // sheet that holds it.
        config.TeleRegProject = true;

        Assert.Equal("true", Quiet(() => DLLWraper.Plot(file, config)));
        Assert.Contains("Media: ISO_A4_(210.00_x_297.00_MM)", PlotFile("Reg.pdf"));

        // Without PlotFile and with PaperSize A4, the plot becomes one -plot command on the
        // command line, answering Model, A4, Portrait, Extents, 1:1 and monochrome.ctb in that
        // order.
        config.PlotFile = false;
        config.PaperSize = "A4";
        Assert.Equal("true", Quiet(() => DLLWraper.Plot(file, config)));
        Assert.Equal("(command \"-plot\" \"Yes\" \"Model\" \"DWG To PDF.pc3\" \"A4\" \"Millimeters\" \"Portrait\" \"No\" \"Extents\" \"1:1\" \"0,0\" \"Yes\" \"monochrome.ctb\" \"No\" \"A\" \"No\" \"No\" \"Yes\") ", Assert.Single(CadHost.CommandLine));
    }

    [Fact]
    public void Plot_UnreadableDrawingGivesPlotError()
    {
        string bad = Path.Combine(dir, "Trasig.dwg");
        // Three NUL characters are not a readable drawing, so Plot returns a status starting with
        // "Plot Error: " instead of throwing.
        File.WriteAllText(bad, "\0\0\0");

        Assert.StartsWith("Plot Error: ", Quiet(() => DLLWraper.Plot(bad, PdfLayout("Modell"))));
    }

    [Fact]
    public void InvokePlotDrawingList_PlotsEachDrawing()
    {
        string first = Save(new CadDrawing(), "Ett.dwg");
        string second = Save(new CadDrawing(), "Två.dwg");

        string result = Quiet(() => DLLWraper.InvokePlotDrawingList(new List<string> { first, second }, PdfLayout("Modell")));

        // Each drawing gives one "path : status" line in list order.
        Assert.Equal(new[] { first + " : true", second + " : true" }, result.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        Assert.True(File.Exists(Path.Combine(dir, "Ett.pdf")));
        Assert.True(File.Exists(Path.Combine(dir, "Två.pdf")));
    }

    // A8
    [Fact]
    public void HostLists_DevicesPageSetupsStylesAndPapers()
    {
        CadDrawing current = OpenCurrent();
        // The model layout's device is the PDF device, so GetPaperList returns that device's
        // papers.
        current.Layout("Model").Plot.ConfigName = GblVal.dwg2pdfpc3;
        current.PageSetups.Add(new CadPlotSettings { Name = "A3 pdf" });
        // Under the default style policy only the .ctb tables are listed and acad.stb is dropped.
        CadHost.PlotStyleTables = new List<string> { "acad.ctb", "monochrome.ctb", "acad.stb" };

        string[] devices = (string[])DLLWraper.GetPlotDeviceNames();
        List<string> setups = DLLWraper.GetPlotConfigurationNameList();
        string[] styles = (string[])DLLWraper.GetPlotStyleTableNames();
        string[] papers = (string[])DLLWraper.GetPaperList();
        string[] bydevice = (string[])DLLWraper.GetPaperListByPlotDevice(GblVal.dwg2pdfpc3);

        Assert.Equal(CadHost.Devices.Keys, devices);
        // The list ends with setup_15072014, which this test does not add.
        Assert.Equal(new[] { "A3 pdf", "setup_15072014" }, setups);
        Assert.Equal("A3 pdf", Quiet(() => ((AutoCADApplication)DLLWraper.GetCADApp()).GetPlotSettings("A3 pdf")).PlotSettingsName);
        Assert.Equal(new[] { "acad.ctb", "monochrome.ctb" }, styles);
        Assert.Equal(CadHost.Devices[GblVal.dwg2pdfpc3], papers);
        Assert.Equal(papers, bydevice);
        // The device "None" gives an empty paper list and is not plot-to-file.
        Assert.Empty((string[])DLLWraper.GetPaperListByPlotDevice("None"));
        Assert.True(DLLWraper.IsPlotToFile(GblVal.dwg2pdfpc3));
        Assert.False(DLLWraper.IsPlotToFile("None"));
        // On AutoCAD, IsPlotFinished returns true even for an empty name.
        Assert.True(DLLWraper.IsPlotFinished(""));
    }

    [Fact]
    public void GetPlotStyleTableNames_NamedPolicyKeepsStbAndSetsDefaults()
    {
        OpenCurrent();
        // PSTYLEPOLICY "0" keeps only .stb tables and sets DEFLPLSTYLE to Normal and DEFPLSTYLE to
        // ByLayer.
        CadHost.Environment["PSTYLEPOLICY"] = "0";
        CadHost.PlotStyleTables = new List<string> { "acad.ctb", "acad.stb" };

        Assert.Equal(new[] { "acad.stb" }, (string[])DLLWraper.GetPlotStyleTableNames());
        Assert.Equal("Normal", CadHost.Environment["DEFLPLSTYLE"]);
        Assert.Equal("ByLayer", CadHost.Environment["DEFPLSTYLE"]);
        // An unknown device throws ArgumentException, unlike "None", which gives false.
        Assert.Throws<ArgumentException>(() => DLLWraper.IsPlotToFile("Saknas.pc3"));
    }

    // A9
    [Fact]
    public void TextStyles_ListAddToDrawingAndLineTypes()
    {
        CadDrawing current = OpenCurrent();
        // ARIAL is added in upper case. The list keeps it as is and appends Isocp and Isocp2, and
        // the last style added to the drawing points at isocp2.shx.
        current.TextStyles.Add(new CadTextStyle { Name = "ARIAL", FileName = "arial.ttf" });
        current.LineTypes.Add("DASHED");
        string file = Save(new CadDrawing(), "Plan.dwg");

        Assert.Equal(new[] { "Standard", "ARIAL", "Isocp", "Isocp2" }, DLLWraper.GetTextStyleList());
        Assert.Equal("isocp2.shx", current.TextStyles.Last().FileName);
        // ByBlock, ByLayer and Continuous come first, then the drawing's own line types.
        Assert.Equal(new[] { "ByBlock", "ByLayer", "Continuous", "DASHED" }, DLLWraper.GetLineTypeList());

        // Writing to another file gives the fixed names with Arial capitalised, and current.dwg
        // stays active.
        Quiet(() => DLLWraper.AddTextStyle(file));
        Assert.Equal(new[] { "Standard", "Arial", "Isocp", "Isocp2" }, CadDrawing.Open(file).TextStyles.Select(s => s.Name));
        Assert.Equal(Path.GetFullPath(Path.Combine(dir, "current.dwg")), CadHost.ActiveDocument.FileName);
    }

    // A10
    [Fact]
    public void SystemVariables_SetGet_EnvironmentStopsAtNativeExport()
    {
        CadDrawing current = OpenCurrent();

        // USERI1 is given as a short and read back as a short. TILEMODE 0 is given as an int, read
        // back as short 0, and switches the active layout to Layout1.
        DLLWraper.SetSystemVariable("USERI1", (short)5);
        DLLWraper.SetSystemVariable("TILEMODE", 0);

        Assert.Equal((short)5, DLLWraper.GetSystemVariable("USERI1"));
        Assert.Equal((short)0, DLLWraper.GetSystemVariable("TILEMODE"));
        Assert.Equal("Layout1", current.ActiveLayoutName);
        // DWGNAME holds the bare file name with no folder.
        Assert.Equal("current.dwg", DLLWraper.GetSystemVariable("DWGNAME"));
        // Both environment calls throw DllNotFoundException, the exception .NET raises when a
        // native library behind a P/Invoke cannot be loaded.
        Assert.Throws<DllNotFoundException>(() => DLLWraper.SetEnvironment("IxdeRoTELE", "1"));
        Assert.Throws<DllNotFoundException>(() => DLLWraper.GetEnvironment("IxdeRoTELE"));
    }

    // A11
    [Fact]
    public void RunCommandAndWriteMessage_GoToCommandLine()
    {
        OpenCurrent();

        DLLWraper.RunCommand("_.REGEN ");
        DLLWraper.WriteMessage("Klart");

        // RunCommand passes its text through unchanged, while WriteMessage prefixes
        // Environment.NewLine.
        Assert.Equal(new[] { "_.REGEN ", Environment.NewLine + "Klart" }, CadHost.CommandLine);
    }

    // A12
    [Fact]
    public void SaveAsDrawing_SavesActiveDocumentUnderNewName()
    {
        CadDrawing current = OpenCurrent();
        current.Layers.Add("TELE");
        string target = Path.Combine(dir, "Kopia.dwg");

        // Close is used instead of Quiet because SaveAsDrawing always shows a box: "file not
        // exists saveas" for a new target and "file exists" once it is there.
        List<string> shown = MessageBoxes.Close(() => DLLWraper.SaveAsDrawing(target));

        Assert.Equal(new[] { target + " file not exists saveas" }, shown);
        Assert.Contains("TELE", CadDrawing.Open(target).Layers);
        // The active document takes on the new name.
        Assert.Equal(target, CadHost.ActiveDocument.FileName);

        // The second save overwrites the copy, which now also holds the EL layer.
        current.Layers.Add("EL");
        shown = MessageBoxes.Close(() => DLLWraper.SaveAsDrawing(target));

        Assert.Equal(new[] { target + " file exists" }, shown);
        Assert.Contains("EL", CadDrawing.Open(target).Layers);
    }

    // A13
    [Fact]
    public void AddSupportPath_AddsAppPathOnce()
    {
        OpenCurrent();
        CadHost.SupportPath = @"C:\Support";

        // Both calls return true, but GblVal.AppPath is appended only once, after a semicolon.
        Assert.True(Quiet(() => DLLWraper.AddSupportPath()));
        Assert.True(Quiet(() => DLLWraper.AddSupportPath()));

        Assert.Equal(@"C:\Support;" + GblVal.AppPath, CadHost.SupportPath);
    }

    // A14
    [Fact]
    public void CopyAttribute_SetsTagOfBlockFoundByHandle()
    {
        CadDrawing current = OpenCurrent();
        current.AddBlockReference(current.ModelSpace, "RITRAM A3L", new double[] { 0, 0, 0 }, "INNH1", "gammal");
        // Two references of the same block. The handle picks the second one, and the tag "innh1"
        // matches INNH1 without regard to case.
        CadEntity target = current.AddBlockReference(current.ModelSpace, "RITRAM A3L", new double[] { 0, 0, 0 }, "INNH1", "gammal", "INNH2", "kvar");

        DLLWraper.CopyAttribute(target.Handle, "innh1", "Ny text");

        Assert.Equal(new[] { "Ny text", "kvar" }, target.Attributes.Select(a => a.Text));
        // The first reference and the other attribute keep their text.
        Assert.Equal("gammal", current.ModelSpace.Entities[0].Attributes[0].Text);
    }

    // A15
    [Fact]
    public void SetLTCXData_StoresValuesInKeyOrder()
    {
        CadDrawing current = OpenCurrent();
        DataMap data = new DataMap();
        data["LTC1"] = "Kabel";
        // LTC2 is given as an int. The second call, after removing it, replaces the record instead
        // of appending, leaving one entry with code 1.
        data["LTC2"] = 12;

        Quiet(() => DLLWraper.SetLTCXData(data));
        data.Remove("LTC2");
        Quiet(() => DLLWraper.SetLTCXData(data));

        CadXData value = Assert.Single(current.Dictionary("IxdeRoTELE", false).XRecord("LTC", false).Data);
        Assert.Equal(1, value.Code);
        Assert.Equal("Kabel", value.Value);
    }

    // A16, A19
    [Fact]
    public void Start_SetsModuleNameAndUnloadRuns()
    {
        // Both globals are cleared so that Initialize has to set them again; unloading keeps
        // CADApp.
        GblVal.ParentModuleName = null;
        GblVal.CADApp = null;
        new TELEACADAPP().Initialize();

        Assert.Equal("acad", GblVal.ParentModuleName);
        Assert.IsType<AutoCADApplication>(GblVal.CADApp);
        Quiet(() => DLLWraper.UnLoadIxdeRoTELE());
        Assert.IsType<AutoCADApplication>(GblVal.CADApp);
    }

    // A17
    [Fact]
    public void IsDwgCorrupted_TellsDamagedDrawing()
    {
        string good = Save(new CadDrawing(), "Hel.dwg");
        string bad = Path.Combine(dir, "Trasig.dwg");
        File.WriteAllText(bad, "\0\0\0");

        Assert.False(DLLWraper.IsDwgCorrupted(good));
        Assert.True(DLLWraper.IsDwgCorrupted(bad));
        // Both a file of NUL characters and a missing file count as corrupted.
        Assert.True(DLLWraper.IsDwgCorrupted(Path.Combine(dir, "Saknas.dwg")));
    }

    // A20
    [Fact]
    public void WriteValueAndInstallationKey()
    {
        // A random subkey under HKEY_CURRENT_USER, deleted with its tree in finally.
        string key = @"Software\IxdeRoTELETest\" + Guid.NewGuid().ToString("N");
        try
        {
            DLLWraper.WriteValue(Registry.CurrentUser, key, "Sokvag", GblVal.AppPath);
            Assert.Equal(GblVal.AppPath, Registry.CurrentUser.OpenSubKey(key).GetValue("Sokvag"));
        }
        finally
        {
            Registry.CurrentUser.DeleteSubKeyTree(key);
        }
        // The installation key starts with SOFTWARE\Autodesk\AutoCAD\.
        Assert.StartsWith(@"SOFTWARE\Autodesk\AutoCAD\", DLLWraper.GetACRegistryKey());
    }
}
