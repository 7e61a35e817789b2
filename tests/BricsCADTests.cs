/*
 * Runs the same CAD jobs on BricsCAD through DLLWraper and BCADApplication's LISP functions,
 * naming each test after its job code. As with AutoCAD, each instance works in its own temp
 * folder. The constructor resets the shared CadHost and GblVal state, here also clearing CADApp
 * before TELEBCADAPP.Initialize and emptying GblVal.PlotStatus. Modal forms are met through
 * WithForms, whose timer records each form's title in shown and closes it. Several results differ
 * from AutoCAD: ImportDrawing returns null, plot media carry short names and a rotation line, and
 * .stb style tables are listed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CadModel;
using iutility;
using iutility.CADBL;
using Microsoft.Win32;
using Teigha.DatabaseServices;
using Xunit;

/// <summary>The CAD jobs on the BricsCAD stand-in, through DLLWraper and the LISP functions.</summary>
public class BricsCADTests : IDisposable
{
    private readonly string dir = Path.Combine(Path.GetTempPath(), "bcadtest_" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Titles of the modal forms WithForms met during the test, in the order they appeared.
    /// </summary>
    private readonly List<string> shown = new List<string>();

    public BricsCADTests()
    {
        Directory.CreateDirectory(dir);
        // CADApp is cleared first so Initialize sets it afresh; A4 checks that it is a
        // BCADApplication.
        GblVal.CADApp = null;
        new TELEBCADAPP().Initialize();
        CadHost.Documents.Clear();
        CadHost.ActiveDocument = null;
        CadHost.CommandLine.Clear();
        GblVal.CloseNewDrawing = true;
        // PlotStatus is shared, so it is emptied to keep plot results of earlier tests from
        // carrying over.
        GblVal.PlotStatus.Clear();
    }

    public void Dispose()
    {
        CadHost.Documents.Clear();
        CadHost.ActiveDocument = null;
        Directory.Delete(dir, true);
    }

    private string Save(CadDrawing d, string name)
    {
        string path = Path.Combine(dir, name);
        d.Save(path);
        return path;
    }

    /// <summary>A drawing with a title block in model space (or in Layout1's paper space).</summary>
    private CadDrawing TitleBlock(string blockname, bool paper, params string[] tagsAndTexts)
    {
        CadDrawing d = new CadDrawing();
        d.AddBlockReference(paper ? d.Block("*Paper_Space") : d.ModelSpace, blockname, new double[] { 100, 50, 0 }, tagsAndTexts);
        return d;
    }

    /// <summary>The drawing the host has open when a command runs.</summary>
    private CadDrawing OpenCurrent()
    {
        return CadHost.OpenDocument(Save(new CadDrawing(), "current.dwg"));
    }

    private static string Attribute(CadDrawing d, string tag)
    {
        return d.Blocks.SelectMany(b => b.Entities).SelectMany(e => e.Attributes).First(a => a.Tag == tag).Text;
    }

    /// <summary>Calls a LISP function as the host's command line does.</summary>
    private static ResultBuffer Lisp(string name, params string[] args)
    {
        MethodInfo function = typeof(BCADApplication).GetMethods().First(m => m.GetCustomAttributes<Teigha.Runtime.LispFunctionAttribute>().Any(a => a.GlobalName == name));
        // Static LISP methods are invoked with a null target; others run on a new BCADApplication.
        object target = function.IsStatic ? null : new BCADApplication();
        return (ResultBuffer)function.Invoke(target, new object[] { new ResultBuffer(args.Select(a => new TypedValue((int)Teigha.Runtime.LispDataType.Text, a)).ToArray()) });
    }

    /// <summary>Runs a modal step, doing something with each form it shows and closing it.</summary>
    private void WithForms(Action<Form> onForm, Action run)
    {
        // A Windows Forms timer ticks through the message loop, which a modal dialog keeps
        // pumping, so ticks fire while run is blocked in ShowDialog.
        Timer timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            // ToList copies the open forms, because closing one changes Application.OpenForms
            // during the loop.
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
            {
                shown.Add(f.Text);
                onForm(f);
                // A DialogResult set by onForm already closes the modal form; the rest are closed
                // here.
                if (f.DialogResult == DialogResult.None) f.Close();
            }
        };
        timer.Start();
        try
        {
            run();
        }
        finally
        {
            // Stopped in finally so no tick touches forms after the step.
            timer.Stop();
        }
    }

    [Fact]
    public void A1_ReadsTitleBlockAndPartsList()
    {
        OpenCurrent();
        // Lower-case title block name. SetParam gives the tags to read, and STYCKLISTA is passed
        // as the string "true".
        CadDrawing d = TitleBlock("stämpel_övriga5", false, "DOKBET1", "D-100", "BLANKETTYP", "BLANKETT4 Stycklista");
        // Rows come back in insertion order, R2 then R1, for both block name variants.
        d.AddBlockReference(d.ModelSpace, "STYCKLISTB RAD", new double[] { 0, 20, 0 }, "ATT-RUM", "R2", "ATT-ANTAL", "3");
        d.AddBlockReference(d.ModelSpace, "STYCKLISTB RAD HEL", new double[] { 0, 30, 0 }, "ATT-RUM", "R1", "ATT-ANTAL", "1");
        string path = Save(d, "a1.dwg");
        DataMap request = new DataMap();
        request.SetParam("DOKBET1", "");
        request.SetParam("BLANKETTYP", "");
        request.SetParam("STYCKLISTA", "true");
        request.SetParam("BLANKETTYPListSelectedValue", "BLANKETT4");

        DataMap read = DLLWraper.UpdateDrawing(path, request, iutility.OpenMode.ForRead);

        Assert.Equal("D-100", read.GetStrParam("DOKBET1"));
        Assert.Equal("BLANKETT4 Stycklista", read.GetStrParam("BLANKETTYP"));
        DataTable parts = (DataTable)read.GetParam("SYSTEM.DATA.DATATABLE");
        Assert.Equal(new[] { "R2:3", "R1:1" }, parts.Rows.Cast<DataRow>().Select(r => r["ATT-RUM"] + ":" + r["ATT-ANTAL"]));
        Assert.DoesNotContain(CadHost.Documents, x => x.FileName == path);
    }

    [Fact]
    public void A1_ReadsTitleBlockFromPaperLayoutAndApparatList()
    {
        OpenCurrent();
        // The te_bl31 title block is in paper space. The mixed-case form type Blankett14GS selects
        // APPARATLISTA RAD rows.
        CadDrawing d = TitleBlock("te_bl31", true, "DOKBET1", "D-200");
        d.AddBlockReference(d.ModelSpace, "APPARATLISTA RAD", new double[] { 0, 20, 0 }, "ATT-POSNR", "7");
        string path = Save(d, "a1p.dwg");
        DataMap request = new DataMap();
        request.SetParam("DOKBET1", "");
        request.SetParam("STYCKLISTA", "true");
        request.SetParam("BLANKETTYPListSelectedValue", "Blankett14GS");

        DataMap read = DLLWraper.UpdateDrawing(path, request, iutility.OpenMode.ForRead);

        Assert.Equal("D-200", read.GetStrParam("DOKBET1"));
        Assert.Equal("7", ((DataTable)read.GetParam("SYSTEM.DATA.DATATABLE")).Rows[0]["ATT-POSNR"]);
    }

    [Fact]
    public void A2_WritesTitleBlockLogoAndPartsList()
    {
        CadDrawing logo = new CadDrawing();
        logo.ModelSpace.Entities.Add(new CadEntity { Handle = logo.NewHandle(), Kind = "Line", Point = new double[] { 0, 0, 0 }, EndPoint = new double[] { 5, 5, 0 } });
        string logofile = Save(logo, "ixderologo_firma.dwg");
        CadDrawing d = TitleBlock("stämpel_övriga5", true, "DOKBET1", "gammal", "BLANKETTYP", "", "OBJEKT1", "", "FOR4", "Firma");
        // The old logo sits in paper space with the title block, and the new one replaces it
        // there.
        d.AddBlockReference(d.Block("*Paper_Space"), "ixderologo_gammal", new double[] { 10, 10, 0 });
        d.AddBlockReference(d.ModelSpace, "PROTOKOLL RAD", new double[] { 0, 10, 0 }, "ATT-RUM", "");
        d.AddBlockReference(d.ModelSpace, "PROTOKOLL RAD", new double[] { 0, 30, 0 }, "ATT-RUM", "");
        string path = Save(d, "a2.dwg");
        DataTable rows = new DataTable();
        rows.Columns.Add("ATT-RUM");
        rows.Columns.Add("YCOORD", typeof(double));
        // The higher YCOORD goes to the higher row block: "övre" lands on the one at Y 30 and
        // "nedre" on the first one at Y 10.
        rows.Rows.Add("övre", 2.0);
        rows.Rows.Add("nedre", 1.0);
        DataMap data = new DataMap();
        data.SetParam("DOKBET1", "D-300");
        // "PROTOKOLL 12" is written as just "PROTOKOLL".
        data.SetParam("BLANKETTYP", "PROTOKOLL 12");
        // OBJEKT1 is empty and OBJEKTStandard is "new", so it becomes "Kontor =12".
        data.SetParam("OBJEKT1", "");
        data.SetParam("OBJEKTDisplayMember", "Kontor");
        data.SetParam("OBJEKTValueMember", "12");
        data.SetParam("OBJEKTStandard", "new");
        data.SetParam("chklogga", "true");
        data.SetParam("LogoFileName", logofile);
        data.SetParam("STYCKLISTA", "true");
        data.SetParam("SYSTEM.DATA.DATATABLE", rows);

        DLLWraper.UpdateDrawing(path, data, iutility.OpenMode.ForWrite);

        CadDrawing saved = CadDrawing.Open(path);
        Assert.Equal("D-300", Attribute(saved, "DOKBET1"));
        Assert.Equal("PROTOKOLL", Attribute(saved, "BLANKETTYP"));
        Assert.Equal("Kontor =12", Attribute(saved, "OBJEKT1"));
        Assert.Equal("", Attribute(saved, "FOR4"));
        CadEntity inserted = saved.Block("*Paper_Space").Entities.Single(e => e.Name.StartsWith("ixderologo"));
        Assert.Equal("ixderologo_firma", inserted.Name);
        // The logo lands at the same rounded point as on AutoCAD, (98.994, 48.656).
        Assert.Equal(new[] { 98.994, 48.656 }, inserted.Point.Take(2).Select(x => Math.Round(x, 3)));
        // The inserted block is named after the logo file and holds its one line.
        Assert.Single(saved.Block("ixderologo_firma").Entities);
        Assert.Equal(new[] { "nedre", "övre" }, saved.ModelSpace.Entities.Where(e => e.Name == "PROTOKOLL RAD").Select(e => e.Attributes[0].Text));
    }

    [Fact]
    public void A3_ImportDrawingGivesNothingOnBricsCAD()
    {
        string path = Save(TitleBlock("te_blankett", false, "DOKBET1", "D-1"), "a3.dwg");

        // On BricsCAD, ImportDrawing returns null instead of a DataMap.
        Assert.Null(DLLWraper.ImportDrawing(path, new DataMap(), iutility.OpenMode.ForRead));
    }

    [Fact]
    public void A4_TeleregimportHandsMappedRegisterValuesOver()
    {
        OpenCurrent();
        // The te_blankett tags RAD1, DOK_NR, REVINDERING and PLOTTAD map onto DOKBET2, DOKBET1,
        // REV and UTSKRIVEN.
        string path = Save(TitleBlock("te_blankett", false, "RAD1", "Kabelplan", "DOK_NR", "D-400", "REVINDERING", "C", "PLOTTAD", "2014-01-02"), "a4.dwg");
        // The shared hook is replaced by a recorder and restored in finally.
        Action<DataMap, string> store = GblVal.updateDrawingData;
        DataMap handed = null;
        string handedfile = null;
        GblVal.updateDrawingData = (m, f) => { handed = m; handedfile = f; };
        try
        {
            Lisp("teleregimport", path);
        }
        finally
        {
            GblVal.updateDrawingData = store;
        }

        Assert.Equal(path, handedfile);
        Assert.Equal("Kabelplan", handed.GetStrParam("DOKBET2"));
        Assert.Equal("D-400", handed.GetStrParam("DOKBET1"));
        Assert.Equal("C", handed.GetStrParam("REV"));
        Assert.Equal("2014-01-02", handed.GetStrParam("UTSKRIVEN"));
        Assert.Equal("YES", handed.GetStrParam("DWG_FROM_TELEREG"));
    }

    [Fact]
    public void A4_TeleregimportOfMissingFileWritesMessage()
    {
        OpenCurrent();
        Assert.IsType<BCADApplication>(GblVal.CADApp);

        // A missing file does not throw; the command line gets "Error: Synkdatabasefromdwg file
        // not found".
        Lisp("teleregimport", Path.Combine(dir, "saknas.dwg"));

        Assert.Contains(CadHost.CommandLine, l => l.Contains("Error: Synkdatabasefromdwg file not found"));
    }

    [Fact]
    public void A5_OpensDrawingThroughDLLWraperAndTeleopen()
    {
        string first = Save(new CadDrawing(), "a5a.dwg");
        string second = Save(new CadDrawing(), "a5b.dwg");

        // Each call makes its drawing the active one.
        DLLWraper.openDrawing(first);
        Assert.Equal(first, CadHost.ActiveDocument.FileName);
        Lisp("c:teleopen", second);
        Assert.Equal(second, CadHost.ActiveDocument.FileName);
    }

    [Fact]
    public void A6_TellsDrawingType()
    {
        string[] teleblocks = { "ritram a3l" };
        string tele = Save(TitleBlock("RITRAM A3L", false), "tele.dwg");
        // A register title block name alone marks TeleReg.
        string register = Save(TitleBlock("stämpel_panelkort_liggande", false), "reg.dwg");
        // The DOK_NR tag in paper space marks TeleReg under an unknown block name.
        string bytag = Save(TitleBlock("egen", true, "DOK_NR", "1"), "tag.dwg");
        CadDrawing marked = new CadDrawing();
        marked.Dictionary("IxdeRoTELE", true).XRecord("TeleRegImported", true).Data.Add(new CadXData { Code = 1, Value = "DWG_FROM_TELEREG|YES" });
        string bymarker = Save(marked, "marker.dwg");
        // An unknown block with an unrelated tag gives UnKnown.
        string other = Save(TitleBlock("egen", false, "ANNAT", "1"), "other.dwg");

        Assert.Equal(DrawingType.Tele, DLLWraper.GetDrawingType(tele, teleblocks));
        Assert.Equal(DrawingType.TeleReg, DLLWraper.GetDrawingType(register, teleblocks));
        Assert.Equal(DrawingType.TeleReg, DLLWraper.GetDrawingType(bytag, teleblocks));
        Assert.Equal(DrawingType.TeleReg, DLLWraper.GetDrawingType(bymarker, teleblocks));
        Assert.Equal(DrawingType.UnKnown, DLLWraper.GetDrawingType(other, teleblocks));
        Assert.Empty(CadHost.Documents);
    }

    private IxdeRoLayout PdfLayout(string area)
    {
        // Device config "None", scale 1:50 and date stamp on, with the PDF written into dir.
        return new IxdeRoLayout { PlotConfig = "None", PlotDevice = "DWG To PDF.pc3", PaperArea = area, PlotScale = "1:50", PlotStyle = "monochrome.ctb", PlotFile = true, PlotToFolder = dir, PlotDateTime = true };
    }

    [Fact]
    public void A7_PlotsModelToFileWithStampAndFrameSize()
    {
        CadDrawing d = TitleBlock("Ritram A3L", false, "UTSKRIVEN", "");
        // There is no frame block, only a model-space line to (420, 297), and it still gives media
        // A3 with rotation 90.
        d.ModelSpace.Entities.Add(new CadEntity { Handle = d.NewHandle(), Kind = "Line", Point = new double[] { 0, 0, 0 }, EndPoint = new double[] { 420, 297, 0 } });
        string path = Save(d, "a7.dwg");
        string status = null;

        // The plot shows one modal form, titled "IxdeRo TELE", which the timer closes.
        WithForms(f => { }, () => status = DLLWraper.Plot(path, PdfLayout("model")));

        Assert.Equal("true", status);
        Assert.Equal(new[] { "IxdeRo TELE" }, shown);
        string[] plotted = File.ReadAllLines(Path.Combine(dir, "a7.pdf"));
        Assert.Contains("Drawing: " + path, plotted);
        Assert.Contains("Layout: Model", plotted);
        Assert.Contains("Device: DWG To PDF.pc3", plotted);
        Assert.Contains("Media: A3", plotted);
        Assert.Contains("Rotation: 90", plotted);
        Assert.Contains("Scale: 1:50", plotted);
        Assert.Contains("StyleSheet: monochrome.ctb", plotted);
        // The first ten characters of the stamp are today's date.
        Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), Attribute(CadDrawing.Open(path), "UTSKRIVEN").Substring(0, 10));
        // After the plot, IsPlotFinished is true for that path.
        Assert.True(DLLWraper.IsPlotFinished(path));
    }

    [Fact]
    public void A7_PlotsLayoutsAndDrawingListWithFitAndCustomScale()
    {
        CadDrawing d = TitleBlock("ritram a4s", false);
        // Layout2 refers to *Paper_Space0 before that block is added; both are in place by the
        // time the file is saved.
        d.Layouts.Add(new CadLayout { Name = "Layout2", BlockName = "*Paper_Space0", TabOrder = 2 });
        d.AddBlock("*Paper_Space0");
        string path = Save(d, "a7l.dwg");
        string second = Save(TitleBlock("ritram a4s", false), "a7m.dwg");
        IxdeRoLayout layouts = PdfLayout("layouts");
        layouts.FitToScale = true;
        IxdeRoLayout custom = PdfLayout("model");
        custom.PlotScale = "custom";
        custom.Numerator = 1;
        custom.Denominator = 25;
        string result = null;

        WithForms(f => { }, () => result = DLLWraper.InvokePlotDrawingList(new List<string> { path }, layouts) + DLLWraper.InvokePlotDrawingList(new List<string> { second }, custom));

        string nl = Environment.NewLine;
        // The two-layout drawing's entry spans an extra "true" line and a blank line, while the
        // model-only drawing gives a single line.
        Assert.Equal(path + " : true" + nl + "true" + nl + nl + second + " : true" + nl, result);
        Assert.Contains("Scale: ScaleToFit", File.ReadAllLines(Path.Combine(dir, "a7l-Layout1.pdf")));
        Assert.Contains("Layout: Layout2", File.ReadAllLines(Path.Combine(dir, "a7l-Layout2.pdf")));
        string[] model = File.ReadAllLines(Path.Combine(dir, "a7m.pdf"));
        Assert.Contains("Scale: 1:25", model);
        Assert.Contains("Media: A4", model);
        Assert.Contains("Rotation: 0", model);
    }

    [Fact]
    public void A7_FailedPlotReportsFalse()
    {
        string path = Save(TitleBlock("ritram a4l", false), "a7f.dwg");
        IxdeRoLayout layout = PdfLayout("model");
        // A missing output folder makes Plot return "false" instead of throwing.
        layout.PlotToFolder = Path.Combine(dir, "saknas");
        string status = null;

        WithForms(f => { }, () => status = DLLWraper.Plot(path, layout));

        Assert.Equal("false", status);

        string damaged = Path.Combine(dir, "trasig.dwg");
        // The header is followed by unfinished XML. Its list entry reports false, and the file
        // stays unchanged.
        File.WriteAllText(damaged, "AC1024\n<CadDrawing><Blocks>");
        WithForms(f => { }, () => status = DLLWraper.InvokePlotDrawingList(new List<string> { path, damaged }, PdfLayout("model")));

        Assert.EndsWith(damaged + " : false" + Environment.NewLine, status);
        Assert.Equal("AC1024\n<CadDrawing><Blocks>", File.ReadAllText(damaged));
    }

    [Fact]
    public void A8_ListsDevicesStylesPapersAndChecksPlotToFile()
    {
        CadDrawing current = OpenCurrent();
        current.Layout("Model").Plot.ConfigName = "DWG To PDF.pc3";

        Assert.Equal(CadHost.Devices.Keys.ToArray(), (string[])DLLWraper.GetPlotDeviceNames());
        // Unlike AutoCAD, all style tables are listed, .stb included.
        Assert.Equal(CadHost.PlotStyleTables, (string[])DLLWraper.GetPlotStyleTableNames());
        // Only setup_15072014 is listed, since the drawing has no page setups.
        Assert.Equal(new[] { "setup_15072014" }, DLLWraper.GetPlotConfigurationNameList());
        Assert.Equal(CadHost.Devices["DWG To PDF.pc3"], (string[])DLLWraper.GetPaperList());
        Assert.Equal(CadHost.Devices["DWG To PDF.pc3"], (string[])DLLWraper.GetPaperListByPlotDevice("DWG To PDF.pc3"));
        Assert.Empty((string[])DLLWraper.GetPaperListByPlotDevice("None"));
        Assert.True(DLLWraper.IsPlotToFile("DWG To PDF.pc3"));
        Assert.False(DLLWraper.IsPlotToFile("None"));
        // A drawing that was never plotted is not finished.
        Assert.False(DLLWraper.IsPlotFinished(current.FileName));
    }

    [Fact]
    public void A9_ListsAndAddsTextStylesAndListsLineTypes()
    {
        OpenCurrent();
        string path = Save(new CadDrawing(), "a9.dwg");

        Assert.Equal(new[] { "Standard", "Arial", "Isocp", "Isocp2" }, DLLWraper.GetTextStyleList());
        // A second call gives the same four names, so no duplicates build up.
        Assert.Equal(new[] { "Standard", "Arial", "Isocp", "Isocp2" }, DLLWraper.GetTextStyleList());
        DLLWraper.AddTextStyle(path);
        // The styles written to the file use the font files txt, arial.ttf, isocp.shx and
        // isocp2.shx.
        Assert.Equal(new[] { "txt", "arial.ttf", "isocp.shx", "isocp2.shx" }, CadDrawing.Open(path).TextStyles.Select(s => s.FileName));
        Assert.Equal(new[] { "ByBlock", "ByLayer", "Continuous" }, DLLWraper.GetLineTypeList());
    }

    [Fact]
    public void A9_TextStylesWithoutDrawingShowError()
    {
        List<string> styles = null;

        // With no open document, the list is empty and one modal form is shown.
        WithForms(f => { }, () => styles = DLLWraper.GetTextStyleList());

        Assert.Empty(styles);
        Assert.Single(shown);
    }

    [Fact]
    public void A10_SetsAndGetsVariablesEnvironmentIsNative()
    {
        OpenCurrent();

        // An int goes in and comes back as an int, unlike the short on AutoCAD.
        DLLWraper.SetSystemVariable("USERI1", 5);
        Assert.Equal(5, DLLWraper.GetSystemVariable("USERI1"));
        Assert.Throws<DllNotFoundException>(() => DLLWraper.GetEnvironment("IxdeRoTELE"));
    }

    [Fact]
    public void A11_WritesMessageAndRunsCommand()
    {
        OpenCurrent();

        DLLWraper.WriteMessage("Klart");
        DLLWraper.RunCommand("(command) ");

        // Entries follow call order. The message gets a leading Environment.NewLine, and the
        // command is passed through as is.
        Assert.Equal(new[] { Environment.NewLine + "Klart", "(command) " }, CadHost.CommandLine);
    }

    [Fact]
    public void A12_SavesDrawingAsAnotherFile()
    {
        CadHost.OpenDocument(Save(TitleBlock("te_blankett", false, "DOKBET1", "D-12"), "a12.dwg"));
        string copy = Path.Combine(dir, "a12kopia.dwg");

        DLLWraper.SaveAsDrawing(copy);

        Assert.Equal("D-12", Attribute(CadDrawing.Open(copy), "DOKBET1"));
    }

    [Fact]
    public void A13_AddsPluginFolderToSupportPathOnce()
    {
        CadHost.SupportPath = "C:\\Support";

        // No document is open, yet both calls return true and the path is added once.
        Assert.True(DLLWraper.AddSupportPath());
        Assert.True(DLLWraper.AddSupportPath());

        Assert.Equal("C:\\Support;" + GblVal.AppPath, CadHost.SupportPath);
    }

    [Fact]
    public void A14_CopiesValueIntoAttributeFoundByHandle()
    {
        CadDrawing d = OpenCurrent();
        CadEntity block = d.AddBlockReference(d.ModelSpace, "te_blankett", new double[] { 0, 0, 0 }, "DOKBET1", "gammal", "RIT", "AB");

        // The tag "dokbet1" matches DOKBET1 without regard to case, and RIT keeps "AB".
        DLLWraper.CopyAttribute(block.Handle, "dokbet1", "D-14");

        Assert.Equal(new[] { "D-14", "AB" }, block.Attributes.Select(a => a.Text));
    }

    [Fact]
    public void A15_StoresLtcDataAsXRecord()
    {
        CadDrawing d = OpenCurrent();
        DataMap data = new DataMap();
        data.SetParam("LTC1", "A");
        data.SetParam("LTC2", "B");

        DLLWraper.SetLTCXData(data);
        // The second identical call replaces the record, so A and B appear once each.
        DLLWraper.SetLTCXData(data);

        Assert.Equal(new[] { "A", "B" }, d.Dictionary("IxdeRoTELE", false).XRecord("LTC", false).Data.Select(x => x.Value));
    }

    [Fact]
    public void A16_UnloadsWithoutError()
    {
        // Unloading shows no form and leaves CADApp in place.
        WithForms(f => { }, () => DLLWraper.UnLoadIxdeRoTELE());

        Assert.IsType<BCADApplication>(GblVal.CADApp);
        Assert.Empty(shown);
    }

    [Fact]
    public void A17_TellsDamagedDrawing()
    {
        string good = Save(new CadDrawing(), "a17.dwg");
        string damaged = Path.Combine(dir, "trasig.dwg");
        // A file with a header but broken content counts as corrupted, as does a missing file.
        File.WriteAllText(damaged, "AC1024\n<CadDrawing><Blocks>");

        Assert.False(DLLWraper.IsDwgCorrupted(good));
        Assert.True(DLLWraper.IsDwgCorrupted(damaged));
        Assert.True(DLLWraper.IsDwgCorrupted(Path.Combine(dir, "saknas.dwg")));
    }

    [Fact]
    public void A18_SymbolDialogPickReturnsListAndCancelNil()
    {
        ResultBuffer picked = null;
        ResultBuffer cancelled = null;

        WithForms(f =>
        {
            // The dialog's single ListBox; index 1 is picked and the form is closed with OK.
            ListBox symbols = f.Controls.OfType<ListBox>().Single();
            symbols.SelectedIndex = 1;
            f.DialogResult = DialogResult.OK;
        }, () => picked = Lisp("c:teledshowicondialog", "TELE", "Apparater"));
        // Cancel returns a buffer holding only Nil, code 5019.
        WithForms(f => f.DialogResult = DialogResult.Cancel, () => cancelled = Lisp("c:teledshowicondialog", "TELE", "Belysning", "false"));

        // A pick returns a list: an opening "(", "true", the insert call, the symbol name, the
        // category and a closing ")".
        Assert.Equal(new object[] { "(", "true", "(TELE_INSERT_SYMBOL \"STROMSTALLARE\")", "STROMSTALLARE", "Apparater", ")" }, picked.AsArray().Select(v => v.Value));
        // 5016 is LispDataType.ListBegin.
        Assert.Equal(5016, picked.AsArray()[0].TypeCode);
        Assert.Equal(new short[] { 5019 }, cancelled.AsArray().Select(v => v.TypeCode));
    }

    [Fact]
    public void A20_WritesRegistryValueAndReadsInstallationKey()
    {
        DLLWraper.WriteValue(Registry.CurrentUser, "SOFTWARE\\IxdeRo TELE test", "Varde", "1");

        Assert.Equal("1", Registry.CurrentUser.OpenSubKey("SOFTWARE\\IxdeRo TELE test").GetValue("Varde"));
        // The key equals the last "$"-separated part of the trimmed first line of IxdeRoTELE.in in
        // AppPath.
        Assert.Equal(File.ReadAllLines(Path.Combine(GblVal.AppPath, "IxdeRoTELE.in"))[0].Trim().Split('$').Last(), DLLWraper.GetACRegistryKey());
        // The subkey is deleted at the end, outside any finally block.
        Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\IxdeRo TELE test");
    }
}
