using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CadModel;
using iutility;
using iutility.CADBL;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// The CAD jobs on the IntelliCAD stand-in. DLLWraper ends every call on "icad" in
/// IntelliCADApplication.UnLoadIxdeRoTELE, whose Marshal.ReleaseComObject on the host's COM
/// application no managed stand-in can satisfy: a job whose result is reached before that (a file
/// written, the open drawing changed) is tested through DLLWraper up to the unload's exception; a
/// job whose result is a returned value is tested through the IntelliCADApplication call that
/// DLLWraper makes.
/// </summary>
public class IntelliCADTests : IDisposable
{
    private const string PdfWriter = "IxdeRo PDF Writer";
    private readonly string dir = Path.Combine(Path.GetTempPath(), "icadtest_" + Guid.NewGuid().ToString("N"));
    private readonly List<string> shown = new List<string>();

    public IntelliCADTests()
    {
        Directory.CreateDirectory(dir);
        CadHost.Documents.Clear();
        CadHost.ActiveDocument = null;
        CadHost.CommandLine.Clear();
        CadHost.FilePaths.Clear();
        CadHost.Devices[PdfWriter] = new List<string> { "A3", "A4" };
        GblVal.CloseNewDrawing = true;
        GblVal.ParentModuleName = null;
        Shown(() => new TELEICADAPP().Initialize());
        shown.Clear();
    }

    public void Dispose()
    {
        CadHost.Documents.Clear();
        CadHost.ActiveDocument = null;
        CadHost.Devices.Remove(PdfWriter);
        Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\IxdeRo PDF Writer", false);
        Directory.Delete(dir, true);
    }

    private string Save(CadDrawing d, string name)
    {
        string path = Path.Combine(dir, name);
        d.Save(path);
        return path;
    }

    /// <summary>A drawing with a title block in model space (or in Layout1's paper space).</summary>
    private static CadDrawing TitleBlock(string blockname, bool paper, params string[] tagsAndTexts)
    {
        CadDrawing d = new CadDrawing();
        d.AddBlockReference(paper ? d.Block("*Paper_Space") : d.ModelSpace, blockname, new double[] { 100, 50, 0 }, tagsAndTexts);
        return d;
    }

    /// <summary>The drawing the host has open when a command runs.</summary>
    private CadDrawing OpenCurrent(CadDrawing d = null)
    {
        return CadHost.OpenDocument(Save(d ?? new CadDrawing(), "current.dwg"));
    }

    private static string Attribute(CadDrawing d, string tag)
    {
        return d.Blocks.SelectMany(b => b.Entities).SelectMany(e => e.Attributes).First(a => a.Tag == tag).Text;
    }

    /// <summary>Runs a step, closing every message box or modal form it shows and keeping the message.</summary>
    private void Shown(Action run)
    {
        Timer timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
            {
                FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                shown.Add(text == null ? f.Text : (string)text.GetValue(f));
                f.Close();
            }
        };
        timer.Start();
        try
        {
            run();
        }
        finally
        {
            timer.Stop();
        }
    }

    /// <summary>Runs a DLLWraper call that ends in the host COM release, which throws here.</summary>
    private void EndsInUnload(Action run)
    {
        ArgumentException ex = null;
        Shown(() => ex = Assert.Throws<ArgumentException>(run));
        Assert.Contains("UnLoadIxdeRoTELE", ex.StackTrace);
    }

    private IxdeRoLayout PlotConfig(string paperArea)
    {
        return new IxdeRoLayout
        {
            PaperArea = paperArea,
            PlotFile = true,
            PlotDevice = PdfWriter,
            PlotToFolder = dir,
            PaperSize = "A3",
            PlotStyle = "monochrome.ctb",
            PlotWithPlotStyles = true,
            FitToScale = true,
            PlotScale = "1:1",
        };
    }

    /// <summary>An A3 drawing: a frame block over 420 x 297 in model space, a title block on Layout1.</summary>
    private string A3Drawing(string name)
    {
        CadDrawing d = TitleBlock("te_bl31", true, "UTSKRIVEN", "", "DOKBET1", "D-7");
        d.AddBlock("ritram a3l").Entities.Add(new CadEntity { Handle = d.NewHandle(), Kind = "Line", Point = new double[] { 0, 0, 0 }, EndPoint = new double[] { 420, 297, 0 } });
        d.AddBlockReference(d.ModelSpace, "ritram a3l", new double[] { 0, 0, 0 });
        return Save(d, name);
    }

    private string PlotOutput(string name)
    {
        return File.ReadAllText(Path.Combine(dir, name));
    }

    // A1 on IntelliCAD: the read result is returned, so through the IntelliCADApplication call.
    [Fact]
    public void A1_ReadsTitleBlockAndPartsList()
    {
        OpenCurrent();
        CadDrawing d = TitleBlock("stämpel_övriga5", false, "DOKBET1", "D-100", "BLANKETTYP", "BLANKETT4 Stycklista", "RIT", "AB");
        d.AddBlockReference(d.ModelSpace, "STYCKLISTB RAD", new double[] { 0, 20, 0 }, "ATT-RUM", "R2", "ATT-ANTAL", "3");
        d.AddBlockReference(d.ModelSpace, "STYCKLISTB RAD HEL", new double[] { 0, 30, 0 }, "ATT-RUM", "R1", "ATT-ANTAL", "1");
        string path = Save(d, "a1.dwg");
        DataMap request = new DataMap();
        request.SetParam("DOKBET1", "");
        request.SetParam("STYCKLISTA", "true");
        request.SetParam("BLANKETTYPListSelectedValue", "BLANKETT4");

        DataMap read = new IntelliCADApplication().UpdateAttributes(path, request, iutility.OpenMode.ForRead);

        Assert.Equal("D-100", read.GetStrParam("DOKBET1"));
        Assert.Equal("BLANKETT4 Stycklista", read.GetStrParam("BLANKETTYP"));
        Assert.Equal("AB", read.GetStrParam("RIT"));
        DataTable parts = (DataTable)read.GetParam("SYSTEM.DATA.DATATABLE");
        Assert.Equal(new[] { "R2:3:20", "R1:1:30" }, parts.Rows.Cast<DataRow>().Select(r => r["ATT-RUM"] + ":" + r["ATT-ANTAL"] + ":" + r["YCOORD"]));
        Assert.DoesNotContain(CadHost.Documents, x => x.FileName == path);
    }

    [Fact]
    public void A1_ReadsTitleBlockFromPaperLayoutAndApparatList()
    {
        OpenCurrent();
        CadDrawing d = TitleBlock("te_bl31", true, "DOKBET1", "D-200");
        d.AddBlockReference(d.ModelSpace, "APPARATLISTA RAD", new double[] { 0, 20, 0 }, "ATT-POSNR", "7");
        string path = Save(d, "a1p.dwg");
        DataMap request = new DataMap();
        request.SetParam("DOKBET1", "");
        request.SetParam("STYCKLISTA", "true");
        request.SetParam("BLANKETTYPListSelectedValue", "Blankett14GS");

        DataMap read = new IntelliCADApplication().UpdateAttributes(path, request, iutility.OpenMode.ForRead);

        Assert.Equal("D-200", read.GetStrParam("DOKBET1"));
        Assert.Equal("7", ((DataTable)read.GetParam("SYSTEM.DATA.DATATABLE")).Rows[0]["ATT-POSNR"]);
    }

    // A drawing that cannot be opened gives the error and nothing read: not the values of the
    // drawing read before (then saved over the file), nor a null crash through DLLWraper.
    [Fact]
    public void A1_UnopenableDrawingReadsNothing()
    {
        OpenCurrent();
        string first = Save(TitleBlock("te_bl31", false, "DOKBET1", "D-101"), "a1f.dwg");
        string damaged = Path.Combine(dir, "skadad.dwg");
        File.WriteAllText(damaged, "inte en ritning");
        DataMap request = new DataMap();
        request.SetParam("DOKBET1", "");
        IntelliCADApplication icad = new IntelliCADApplication();
        icad.UpdateAttributes(first, request, iutility.OpenMode.ForRead);

        DataMap read = null;
        Shown(() => read = icad.UpdateAttributes(damaged, request, iutility.OpenMode.ForRead));

        Assert.Empty(read.GetKeys());
        Assert.Equal("inte en ritning", File.ReadAllText(damaged));
        Assert.StartsWith("Error Ln 324", shown.Single());
        EndsInUnload(() => DLLWraper.UpdateDrawing(damaged, request, iutility.OpenMode.ForRead));
    }

    // A2 on IntelliCAD: the drawing is saved before the unload, so through DLLWraper.
    [Fact]
    public void A2_WritesTitleBlockLogoAndPartsList()
    {
        CadDrawing d = TitleBlock("stämpel_övriga5", true, "DOKBET1", "gammal", "BLANKETTYP", "", "OBJEKT1", "", "ANM1", "", "FOR1", "Firma", "FOR4", "Firma");
        d.AddBlockReference(d.Block("*Paper_Space"), "ixderologo_gammal", new double[] { 10, 10, 0 });
        d.AddBlockReference(d.ModelSpace, "PROTOKOLL RAD", new double[] { 0, 10, 0 }, "ATT-RUM", "");
        d.AddBlockReference(d.ModelSpace, "PROTOKOLL RAD", new double[] { 0, 30, 0 }, "ATT-RUM", "");
        d.SetVariable("FILEDIA", (short)1);
        string path = Save(d, "a2.dwg");
        DataTable rows = new DataTable();
        rows.Columns.Add("ATT-RUM");
        rows.Columns.Add("YCOORD", typeof(double));
        rows.Rows.Add("nedre", 1.0);
        rows.Rows.Add("övre", 2.0);
        DataMap data = new DataMap();
        data.SetParam("DOKBET1", "D-300");
        data.SetParam("BLANKETTYP", "14GS Apparatlista");
        data.SetParam("OBJEKT1", "");
        data.SetParam("ANM1", "stycklista klass b");
        data.SetParam("OBJEKTDisplayMember", "Station");
        data.SetParam("OBJEKTValueMember", "S1");
        data.SetParam("OBJEKTStandard", "new");
        data.SetParam("chklogga", "true");
        data.SetParam("LogoFileName", Path.Combine(dir, "ixderologo_ny.dwg"));
        data.SetParam("STYCKLISTA", "true");
        data.SetParam("SYSTEM.DATA.DATATABLE", rows);

        EndsInUnload(() => DLLWraper.UpdateDrawing(path, data, iutility.OpenMode.ForWrite));

        CadDrawing saved = CadDrawing.Open(path);
        Assert.Equal("D-300", Attribute(saved, "DOKBET1"));
        Assert.Equal("14GS", Attribute(saved, "BLANKETTYP"));
        Assert.Equal("Station =S1", Attribute(saved, "OBJEKT1"));
        Assert.Equal("STYCKLISTA Klass B", Attribute(saved, "ANM1"));
        Assert.Equal("", Attribute(saved, "FOR1"));
        Assert.DoesNotContain(saved.Blocks.SelectMany(b => b.Entities), e => e.Name == "ixderologo_gammal");
        Assert.Equal(new[] { "övre", "nedre" }, saved.ModelSpace.Entities.Where(e => e.Name == "PROTOKOLL RAD").OrderByDescending(e => e.Point[1]).Select(e => e.Attributes[0].Text));
        Assert.Equal((short)1, saved.GetVariable("FILEDIA"));
    }

    // A parts list with fewer rows than the drawing fills the top rows and the rest is saved too.
    [Fact]
    public void A2_WritesPartsListShorterThanDrawingRows()
    {
        CadDrawing d = TitleBlock("stämpel_övriga5", true, "DOKBET1", "gammal");
        d.AddBlockReference(d.ModelSpace, "PROTOKOLL RAD", new double[] { 0, 10, 0 }, "ATT-RUM", "nedre gammal");
        d.AddBlockReference(d.ModelSpace, "PROTOKOLL RAD", new double[] { 0, 30, 0 }, "ATT-RUM", "övre gammal");
        string path = Save(d, "a2k.dwg");
        DataTable rows = new DataTable();
        rows.Columns.Add("ATT-RUM");
        rows.Columns.Add("YCOORD", typeof(double));
        rows.Rows.Add("övre", 1.0);
        DataMap data = new DataMap();
        data.SetParam("DOKBET1", "D-301");
        data.SetParam("STYCKLISTA", "true");
        data.SetParam("SYSTEM.DATA.DATATABLE", rows);

        EndsInUnload(() => DLLWraper.UpdateDrawing(path, data, iutility.OpenMode.ForWrite));

        CadDrawing saved = CadDrawing.Open(path);
        Assert.Equal("D-301", Attribute(saved, "DOKBET1"));
        Assert.Equal(new[] { "övre", "nedre gammal" }, saved.ModelSpace.Entities.Where(e => e.Name == "PROTOKOLL RAD").OrderByDescending(e => e.Point[1]).Select(e => e.Attributes[0].Text));
    }

    // A2 through Teigha: the side database is saved over the file it was read from.
    [Fact]
    public void A2_WritesTitleBlockThroughTeigha()
    {
        OpenCurrent();
        string path = Save(TitleBlock("te_bl31", true, "DOKBET1", "gammal", "RIT", "AB"), "a2t.dwg");
        DataMap data = new DataMap();
        data.SetParam("DOKBET1", "D-302");

        Shown(() => new IntelliCADApplication().UpdateAttributesByTeigha(data, path));

        CadDrawing saved = CadDrawing.Open(path);
        Assert.Equal("D-302", Attribute(saved, "DOKBET1"));
        Assert.Equal("AB", Attribute(saved, "RIT"));
    }

    // A3 on IntelliCAD: the imported values are returned, so through the IntelliCADApplication call.
    [Fact]
    public void A3_ImportsTitleBlockThroughTeigha()
    {
        string path = Save(TitleBlock("te_blankett", false, "DOKBET1", "D-400", "INNH1", "Kabel", "RIT", "AB"), "a3.dwg");
        DataMap data = new DataMap();
        data.SetParam("DOKBET1", "");

        DataMap read = null;
        Shown(() => read = new IntelliCADApplication().ImportDrawing(path, data, iutility.OpenMode.ForRead));

        Assert.Equal("D-400", read.GetStrParam("DOKBET1"));
        Assert.Equal("Kabel", read.GetStrParam("INNH1"));
        Assert.DoesNotContain("RIT", read.GetKeys());
    }

    // A3 in write mode: the values are saved into the file before the unload, so through DLLWraper.
    [Fact]
    public void A3_ImportWritesValuesIntoDrawing()
    {
        string path = Save(TitleBlock("ixdero_ram", false, "DOKBET1", "gammal", "RIT", "AB"), "a3w.dwg");
        DataMap data = new DataMap();
        data.SetParam("DOKBET1", "D-401");

        EndsInUnload(() => DLLWraper.ImportDrawing(path, data, iutility.OpenMode.ForWrite));

        CadDrawing saved = CadDrawing.Open(path);
        Assert.Equal("D-401", Attribute(saved, "DOKBET1"));
        Assert.Equal("AB", Attribute(saved, "RIT"));
    }

    // A5 on IntelliCAD: openDrawing has no unload; it uses the application GetCADApp left behind.
    [Fact]
    public void A5_OpensDrawing()
    {
        OpenCurrent();
        string path = Save(new CadDrawing(), "a5 med mellanslag.dwg");

        DLLWraper.openDrawing(path);

        Assert.Equal(path, CadHost.ActiveDocument.FileName);
    }

    // A6 on IntelliCAD: the type is returned, and DLLWraper turns the unload's exception into
    // UnKnown, so through the IntelliCADApplication call.
    [Fact]
    public void A6_TellsDrawingType()
    {
        string tele = Save(TitleBlock("IxdeRo_ram", false, "X", "1"), "tele.dwg");
        string stamp = Save(TitleBlock("annan", true, "DOK_NR", "1"), "stamp.dwg");
        CadDrawing imported = new CadDrawing();
        imported.Dictionary("IxdeRoTELE", true).XRecord("TeleRegImported", true).Data.Add(new CadXData { Code = 1, Value = "DWG_FROM_TELEREG|yes" });
        string fromTeleReg = Save(imported, "imported.dwg");
        string other = Save(TitleBlock("annan", false, "X", "1"), "other.dwg");
        string[] teleblocks = { "ixdero_ram" };

        Assert.Equal(DrawingType.Tele, new IntelliCADApplication().GetDrawingType(tele, teleblocks));
        Assert.Equal(DrawingType.TeleReg, new IntelliCADApplication().GetDrawingType(stamp, teleblocks));
        Assert.Equal(DrawingType.TeleReg, new IntelliCADApplication().GetDrawingType(fromTeleReg, teleblocks));
        Assert.Equal(DrawingType.UnKnown, new IntelliCADApplication().GetDrawingType(other, teleblocks));
        Assert.Empty(CadHost.Documents);
    }

    // A2 marks a drawing from TeleReg, which A6 then tells as TeleReg.
    [Fact]
    public void A2_MarksDrawingFromTeleRegForA6()
    {
        string path = Save(TitleBlock("annan", false, "DOKBET1", ""), "telereg.dwg");
        DataMap data = new DataMap();
        data.SetParam("DOKBET1", "D-500");
        data.SetParam("DWG_FROM_TELEREG", "yes");

        EndsInUnload(() => DLLWraper.UpdateDrawing(path, data, iutility.OpenMode.ForWrite));

        Assert.Equal("DWG_FROM_TELEREG|yes", CadDrawing.Open(path).Dictionary("IxdeRoTELE", false).XRecord("TeleRegImported", false).Data.Single().Value);
        Assert.Equal(DrawingType.TeleReg, new IntelliCADApplication().GetDrawingType(path, new string[0]));
    }

    // A7 on IntelliCAD: the plot file is written before the unload, so through DLLWraper. The
    // device's output file is the OutputFile registry value the code writes for the PDF writer.
    [Fact]
    public void A7_PlotsModelToFileOnFramePaper()
    {
        string path = A3Drawing("a7.dwg");
        IxdeRoLayout config = PlotConfig("Modell");
        config.StrukturForFilnamnIsChecked = true;
        config.StrukturForFilnamnIsEnabled = true;

        EndsInUnload(() => DLLWraper.Plot(path, config));

        string plot = PlotOutput("a7-modell.pdf");
        Assert.Contains("Layout: Model", plot);
        Assert.Contains("Device: " + PdfWriter, plot);
        Assert.Contains("Media: A3", plot);
        Assert.Contains("Rotation: 90", plot);
        Assert.Contains("Scale: ScaleToFit", plot);
        Assert.Contains("StyleSheet: monochrome.ctb", plot);
        Assert.Equal("1", Registry.CurrentUser.OpenSubKey("SOFTWARE\\IxdeRo PDF Writer").GetValue("BypassSaveAs"));
    }

    [Fact]
    public void A7_PlotsDrawingListLayoutsWithScaleAndDateStamp()
    {
        string path = A3Drawing("a7l.dwg");
        IxdeRoLayout config = PlotConfig("Layouts");
        config.FitToScale = false;
        config.PlotScale = "1:50";
        config.PlotDateTime = true;

        EndsInUnload(() => DLLWraper.InvokePlotDrawingList(new List<string> { path }, config));

        string plot = PlotOutput("a7l-Layout1.pdf");
        Assert.Contains("Layout: Layout1", plot);
        Assert.Contains("Scale: 1:50", plot);
        Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd"), Attribute(CadDrawing.Open(path), "UTSKRIVEN"));
    }

    [Fact]
    public void A7_PlotsModelAndLayoutsWithCustomScale()
    {
        string path = A3Drawing("a7b.dwg");
        IxdeRoLayout config = PlotConfig("Model & Layouts");
        config.FitToScale = false;
        config.PlotScale = "custom";
        config.Numerator = 1;
        config.Denominator = 25;

        EndsInUnload(() => DLLWraper.Plot(path, config));

        Assert.Contains("Scale: 1:25", PlotOutput("a7b.pdf"));
        Assert.Contains("Layout: Layout1", PlotOutput("a7b-Layout1.pdf"));
    }

    // A plot error is the returned text, so through the IntelliCADApplication call.
    [Fact]
    public void A7_PlotOnUnknownDeviceGivesPlotError()
    {
        string path = A3Drawing("a7e.dwg");
        IxdeRoLayout config = PlotConfig("Modell");
        config.PlotDevice = "Saknas.pc3";

        string status = null;
        Shown(() => status = new IntelliCADApplication().Plot(path, config));

        Assert.StartsWith("Plot Error: Okänd plotter: Saknas.pc3", status);
        Assert.False(File.Exists(Path.Combine(dir, "a7e.pdf")));
        Assert.Empty(CadHost.Documents);

        // A drawing that cannot be opened: the catch must not close (and save) the drawing of the
        // earlier call over it.
        string damaged = Path.Combine(dir, "trasig.dwg");
        File.WriteAllText(damaged, "AC1024\n<CadDrawing><Blocks>");
        IntelliCADApplication app = new IntelliCADApplication();
        Shown(() => app.Plot(path, PlotConfig("Modell")));
        Shown(() => status = app.Plot(damaged, PlotConfig("Modell")));

        Assert.StartsWith("Plot Error: ", status);
        Assert.Equal("AC1024\n<CadDrawing><Blocks>", File.ReadAllText(damaged));
    }

    // A8 on IntelliCAD: lists are returned, so through the IntelliCADApplication calls.
    [Fact]
    public void A8_ListsDevicesPageSetupsStylesAndPapers()
    {
        string key = File.ReadAllLines(Path.Combine(GblVal.AppPath, "IxdeRoTELE.in"))[0].Split('$').Last().ToLower() + "\\Profiles\\Test\\Config";
        Directory.CreateDirectory(Path.Combine(dir, "plotters"));
        File.WriteAllText(Path.Combine(dir, "plotters", PdfWriter + ".pc3"), "");
        DLLWraper.WriteValue(Registry.CurrentUser, key, "PLOTTERPATH", Path.Combine(dir, "plotters"));
        Directory.CreateDirectory(Path.Combine(dir, "styles"));
        File.WriteAllText(Path.Combine(dir, "styles", "färg.ctb"), "");
        File.WriteAllText(Path.Combine(dir, "styles", "namngiven.stb"), "");
        CadHost.FilePaths["PrintStylePath"] = Path.Combine(dir, "styles");
        CadDrawing d = new CadDrawing();
        d.PageSetups.Add(new CadPlotSettings { Name = "A3 PDF" });
        d.Layout("Model").Plot.ConfigName = PdfWriter;
        d.SetVariable("PSTYLEMODE", (short)1);
        OpenCurrent(d);
        IntelliCADApplication icad = new IntelliCADApplication();

        try
        {
            Assert.Contains(PdfWriter + ".pc3", (string[])icad.GetPlotDeviceNames());
        }
        finally
        {
            Registry.CurrentUser.DeleteSubKeyTree(key.Substring(0, key.Length - "\\Config".Length), false);
        }
        Assert.Equal(new[] { "A3 PDF" }, icad.GetPlotConfigurationNameList());
        Assert.Equal(new[] { "färg.ctb" }, (string[])icad.GetPlotStyleTableNames());
        CadHost.ActiveDocument.SetVariable("PSTYLEMODE", (short)0);
        Assert.Equal(new[] { "namngiven.stb" }, (string[])icad.GetPlotStyleTableNames());
        Assert.Equal(new[] { "A3", "A4" }, (string[])icad.GetPaperList());
        Assert.Empty((string[])icad.GetPaperListByPlotDevice(PdfWriter));
        Assert.False(DLLWraper.IsPlotToFile(PdfWriter));
    }

    // IsPlotFinished has no unload, so through DLLWraper.
    [Fact]
    public void A8_PlotFinishedWhenDrawingIsOpen()
    {
        OpenCurrent();
        string other = Save(new CadDrawing(), "annan.dwg");

        Assert.True(DLLWraper.IsPlotFinished(Path.Combine(dir, "current.dwg")));
        bool finished = true;
        Shown(() => finished = DLLWraper.IsPlotFinished(other));
        Assert.False(finished);
        Assert.Equal(new[] { "current.dwg annan.dwg" }, shown);
    }

    // A9 on IntelliCAD: AddTextStyle has no unload and saves, so through DLLWraper; the lists are
    // returned, so through the IntelliCADApplication calls.
    [Fact]
    public void A9_TextStylesAndLineTypes()
    {
        CadDrawing current = new CadDrawing();
        current.TextStyles.Add(new CadTextStyle { Name = "ARIAL", FileName = "arial.ttf" });
        current.LineTypes.Add("Dashed");
        OpenCurrent(current);
        string path = Save(new CadDrawing(), "a9.dwg");

        DLLWraper.AddTextStyle(path);

        Assert.Equal(new[] { "Standard:txt", "Arial:arial.ttf", "Isocp:isocp.shx", "Isocp2:isocp2.shx" }, CadDrawing.Open(path).TextStyles.Select(s => s.Name + ":" + s.FileName));
        Assert.Equal(new[] { "Standard", "ARIAL", "Isocp", "Isocp2" }, new IntelliCADApplication().GetTextStyleList());
        Assert.Equal(new[] { "ByBlock", "ByLayer", "Continuous", "Dashed" }, new IntelliCADApplication().GetLineTypeList());
    }

    // A10 on IntelliCAD: a set is made before the unload, so through DLLWraper; a get is returned,
    // so through the IntelliCADApplication call. The environment goes to icad.exe/pcad.exe exports.
    [Fact]
    public void A10_SystemVariablesAndEnvironment()
    {
        CadDrawing current = OpenCurrent(A3DrawingModel());

        EndsInUnload(() => DLLWraper.SetSystemVariable("USERI1", 5));

        Assert.Equal(5, current.GetVariable("USERI1"));
        Assert.Equal(5, new IntelliCADApplication().GetSystemVariable("USERI1"));
        Assert.Equal(420.0, ((IntelliCAD.Point)new IntelliCADApplication().GetSystemVariable("EXTMAX")).x);
        Assert.Throws<DllNotFoundException>(() => new IntelliCADApplication().SetEnvironment("IxdeRo", "1"));
    }

    private static CadDrawing A3DrawingModel()
    {
        CadDrawing d = new CadDrawing();
        d.ModelSpace.Entities.Add(new CadEntity { Handle = d.NewHandle(), Kind = "Line", Point = new double[] { 0, 0, 0 }, EndPoint = new double[] { 420, 297, 0 } });
        return d;
    }

    // A11 on IntelliCAD: WriteMessage has no unload; RunCommand sends before the unload.
    [Fact]
    public void A11_WritesMessageAndRunsCommand()
    {
        OpenCurrent();

        DLLWraper.WriteMessage("Klart");
        EndsInUnload(() => DLLWraper.RunCommand("(command) "));

        Assert.Equal(new[] { Environment.NewLine + "Klart", "(command) " }, CadHost.CommandLine);
    }

    // A12 on IntelliCAD: SaveAsDrawing has no unload.
    [Fact]
    public void A12_SavesDrawingAs()
    {
        OpenCurrent(TitleBlock("te_bl31", false, "DOKBET1", "D-12"));
        string target = Path.Combine(dir, "kopia.dwg");
        File.WriteAllText(target, "gammal");

        DLLWraper.SaveAsDrawing(target);

        Assert.Equal("AC1021", File.ReadLines(target).First());
        Assert.Equal("D-12", Attribute(CadDrawing.Open(target), "DOKBET1"));
    }

    // A13 on IntelliCAD: the paths are set before the unload, so through DLLWraper.
    [Fact]
    public void A13_AddsPluginFolderToSupportPaths()
    {
        OpenCurrent();
        CadHost.FilePaths["FontFilePath"] = "C:\\Fonts;" + GblVal.AppPath;

        EndsInUnload(() => DLLWraper.AddSupportPath());

        Assert.Equal(";" + GblVal.AppPath, CadHost.FilePaths["BlockFilePath"]);
        Assert.Equal("C:\\Fonts;" + GblVal.AppPath, CadHost.FilePaths["FontFilePath"]);
        Assert.Equal(8, CadHost.FilePaths.Count);
    }

    // A14 on IntelliCAD: the attribute is set in the open drawing before the unload, so through DLLWraper.
    [Fact]
    public void A14_CopiesValueIntoAttributeByHandle()
    {
        CadDrawing d = new CadDrawing();
        string handle = d.AddBlockReference(d.ModelSpace, "te_bl31", new double[] { 0, 0, 0 }, "DOKBET1", "gammal", "RIT", "AB").Handle;
        CadDrawing current = OpenCurrent(d);

        EndsInUnload(() => DLLWraper.CopyAttribute(handle, "dokbet1", "D-14"));

        Assert.Equal("D-14", Attribute(current, "DOKBET1"));
        Assert.Equal("AB", Attribute(current, "RIT"));
    }

    // A15 on IntelliCAD: the xdata is stored in the open drawing before the unload, so through DLLWraper.
    [Fact]
    public void A15_StoresLtcDataAsXRecord()
    {
        CadDrawing current = OpenCurrent();
        DataMap data = new DataMap();
        data.SetParam("LTC1", "K1");
        data.SetParam("LTC2", "K2");

        EndsInUnload(() => DLLWraper.SetLTCXData(data));

        Assert.Equal(new[] { "1:K1", "1:K2" }, current.Dictionary("IxdeRoTELE", false).XRecord("LTC", false).Data.Select(x => x.Code + ":" + x.Value));
    }

    // A16: the unload releases the host's COM application, which a managed stand-in is not; the
    // DLLWraper call shows the failure.
    [Fact]
    public void A16_UnloadReleasesHostComApplication()
    {
        Assert.Throws<ArgumentException>(() => new IntelliCADApplication().UnLoadIxdeRoTELE());

        Shown(() => DLLWraper.UnLoadIxdeRoTELE());

        Assert.Contains("ReleaseComObject", shown.Single());
    }

    [Fact]
    public void A17_TellsDamagedDrawing()
    {
        string good = Save(new CadDrawing(), "hel.dwg");
        string damaged = Path.Combine(dir, "skadad.dwg");
        File.WriteAllText(damaged, "inte en ritning");

        Assert.False(DLLWraper.IsDwgCorrupted(good));
        Assert.True(DLLWraper.IsDwgCorrupted(damaged));
        Assert.True(DLLWraper.IsDwgCorrupted(Path.Combine(dir, "saknas.dwg")));
    }

    [Fact]
    public void A19_StartShowsHostNameAndSetsModule()
    {
        IntelliCADApplication.ConnectToComHost(Process.GetCurrentProcess().Id).Documents.Open(Save(new CadDrawing(), "a19.dwg"), false);

        GblVal.CADApp = null;
        Shown(() => new TELEICADAPP().Initialize());

        Assert.Equal(new[] { Process.GetCurrentProcess().MainModule.FileName }, shown);
        Assert.Equal("icad", GblVal.ParentModuleName);
        Assert.IsType<IntelliCADApplication>(GblVal.CADApp);
    }

    [Fact]
    public void A20_WritesRegistryValueAndReadsInstallationKey()
    {
        DLLWraper.WriteValue(Registry.CurrentUser, "SOFTWARE\\IxdeRo PDF Writer", "OutputFile", new FileInfo(Path.Combine(dir, "ut.pdf")));

        Assert.Equal(Path.Combine(dir, "ut.pdf"), Registry.CurrentUser.OpenSubKey("SOFTWARE\\IxdeRo PDF Writer").GetValue("OutputFile"));
        Assert.Equal(File.ReadLines(Path.Combine(GblVal.AppPath, "IxdeRoTELE.in")).First().Trim().Split('$').Last(), DLLWraper.GetACRegistryKey());
    }
}
