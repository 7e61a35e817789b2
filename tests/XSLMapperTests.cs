/*
 * Each test gets a fresh temp directory and a drawing with one RAM block whose three attributes
 * start empty, then opens XSLMapper over generated source and target XML. The form is driven by
 * finding controls by name, raising protected drag events through reflection and clicking buttons.
 * Results are checked in three places: tree node image indexes, the SOAP-serialized .mapg and .lsp
 * files written into the directory, and the block's attribute texts. The constructor and Dispose
 * both clear CadHost's static document list and active document, so no drawing carries over
 * between tests.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using System.Text;
using System.Windows.Forms;
using CadModel;
using iutility.CADBL;
using XSLBuilder;
using Xunit;

// The mapping dialog (D1-D3), shown non-modally under Xvfb and driven through its own controls and handlers;
// OK copies the values through DLLWraper.CopyAttribute into a drawing open on the AutoCAD stand-in.
public class XSLMapperTests : IDisposable
{
    /// <summary>
    /// The GUID name keeps the mapping, lisp and XML files of one test instance apart from those of
    /// every other instance.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "xslmapper-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The target XML carries this block's handle, so OK copies values into its attributes; Texts
    /// reads them back.
    /// </summary>
    private readonly CadEntity block;

    public XSLMapperTests()
    {
        Directory.CreateDirectory(dir);
        new TELEACADAPP().Initialize();
        CadHost.Documents.Clear();
        CadHost.ActiveDocument = null;
        string path = Path.Combine(dir, "ritning.dwg");
        new CadDrawing().Save(path);
        CadDrawing drawing = CadHost.OpenDocument(path);
        // The block gets tags RITNR, BEN1 and DATUM, all empty and in this order, so Texts gives
        // {"", "", ""} until OK copies values.
        block = drawing.AddBlockReference(drawing.ModelSpace, "RAM", new double[] { 0, 0, 0 }, "RITNR", "", "BEN1", "", "DATUM", "");
    }

    /// <summary>
    /// Directory.Delete with recursive true also removes the .mapg, .lsp and XML files the tests
    /// write.
    /// </summary>
    public void Dispose()
    {
        CadHost.Documents.Clear();
        CadHost.ActiveDocument = null;
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// tagsAndValues alternates tag and text, so its count must be even: ("A","1","B","2") gives
    /// two Attribute elements.
    /// </summary>
    private string Xml(string name, string handle, string element, params string[] tagsAndValues)
    {
        // The handle becomes the tree's root text, and element plus name give the second-level
        // text, e.g. "Source:RAM".
        StringBuilder sb = new StringBuilder("<Block handle=\"" + handle + "\" name=\"RAM\"><" + element + " drawing=\"A-101.dwg\" name=\"RAM\">");
        for (int i = 0; i < tagsAndValues.Length; i += 2)
        {
            sb.Append("<Attribute tagstring=\"" + tagsAndValues[i] + "\" textstring=\"" + tagsAndValues[i + 1] + "\" />");
        }
        sb.Append("</" + element + "></Block>");
        string path = Path.Combine(dir, name);
        // Encoding.UTF8 writes a byte-order mark.
        File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
        return path;
    }

    private XSLMapper Open(string source = null, string target = null)
    {
        // The default target XML uses block.Handle so that OK can find the block; the mapping file
        // is placed in dir, so the .lsp is written there as well.
        XSLMapper form = new XSLMapper
        {
            SourceXML = source ?? Xml("source.xml", "2A1", "Source", "RITNINGSNR", "A-101", "BENÄMNING", "Elcentral plan 2", "DATUM", "2026-12-13"),
            TargetXML = target ?? Xml("target.xml", block.Handle, "Target", "RITNR", "", "BEN1", "", "DATUM", ""),
            MappingFileName = Path.Combine(dir, "A-101.mapg")
        };
        // Showing the form non-modally and pumping messages lets its load handlers fill both trees
        // before the test reads them.
        form.Show();
        Application.DoEvents();
        return form;
    }

    private static TreeView Tree(Form form, string name)
    {
        // Find searches nested controls too; [0] throws if no control has that name.
        return (TreeView)form.Controls.Find(name, true)[0];
    }

    private static TreeNode Leaf(TreeView tv, string text)
    {
        // Looks only at the third level under the first root (handle, then element:name, then
        // tag); Single throws on a missing or repeated tag.
        return tv.Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == text);
    }

    // A node of the tree by its text, at any depth.
    private static TreeNode Node(TreeNodeCollection nodes, string text)
    {
        // Searches depth-first, checking each node before its children, and returns null when
        // nothing matches; source nodes such as "Source:RAM" sit above leaf level, so Drag uses
        // this search for them.
        return nodes.Cast<TreeNode>().Select(n => n.Text == text ? n : Node(n.Nodes, text)).FirstOrDefault(n => n != null);
    }

    private static void Raise(Control control, string onEvent, EventArgs e)
    {
        // OnDragEnter, OnDragOver and OnDragDrop are protected on Control; invoking them through
        // reflection runs the form's handlers without a real mouse.
        typeof(Control).GetMethod(onEvent, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
    }

    // What a drag of a source node onto a target node delivers to the two trees.
    private static void Drag(Form form, string sourceTag, string targetTag)
    {
        Application.DoEvents();
        TreeView source = Tree(form, "tvSourceXML"), target = Tree(form, "tvTargetXML");
        TreeNode node = Node(source.Nodes, sourceTag), onto = Leaf(target, targetTag);
        DataObject data = new DataObject(node);
        // A point 2 px inside the target leaf's left edge, at half its height, in screen
        // coordinates as a real drag would report it.
        Point at = target.PointToScreen(new Point(onto.Bounds.X + 2, onto.Bounds.Y + onto.Bounds.Height / 2));
        // Key state 1 means the left button is held during enter and over; the drop passes 0, the
        // button released, with the effect now Copy.
        Raise(source, "OnDragEnter", new DragEventArgs(data, 1, at.X, at.Y, DragDropEffects.Copy, DragDropEffects.None));
        Raise(target, "OnDragOver", new DragEventArgs(data, 1, at.X, at.Y, DragDropEffects.Copy, DragDropEffects.None));
        Raise(target, "OnDragDrop", new DragEventArgs(data, 0, at.X, at.Y, DragDropEffects.Copy, DragDropEffects.Copy));
    }

    private static void Click(Form form, string button)
    {
        ((Button)form.Controls.Find(button, true)[0]).PerformClick();
        // Pumping messages after the click lets the form close and dispose before IsDisposed is
        // checked.
        Application.DoEvents();
    }

    private string[] Texts()
    {
        return block.Attributes.Select(a => a.Text).ToArray();
    }

    private string[] LispMappings()
    {
        // Only "(setq" lines count as mappings; the defun header and the closing parenthesis are
        // left out.
        return File.ReadAllLines(Path.Combine(dir, "A-101.lsp")).Where(l => l.StartsWith("(setq")).ToArray();
    }

    [Fact]
    public void OpenShowsSourceAndTargetTreesAndCancelCloses()
    {
        XSLMapper form = Open();
        TreeView source = Tree(form, "tvSourceXML"), target = Tree(form, "tvTargetXML");

        // Leaves appear in the order of the Attribute elements in the file.
        Assert.Equal("2A1", source.Nodes[0].Text);
        Assert.Equal("Source:RAM", source.Nodes[0].Nodes[0].Text);
        Assert.Equal(new[] { "RITNINGSNR", "BENÄMNING", "DATUM" }, source.Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
        Assert.Equal(block.Handle, target.Nodes[0].Text);
        Assert.Equal("Target:RAM", target.Nodes[0].Nodes[0].Text);
        Assert.Equal(new[] { "RITNR", "BEN1", "DATUM" }, target.Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));

        // Cancel disposes the form without writing the .mapg file or copying any value.
        Click(form, "btnCancel");
        Assert.True(form.IsDisposed);
        Assert.False(File.Exists(Path.Combine(dir, "A-101.mapg")));
        Assert.Equal(new[] { "", "", "" }, Texts());
    }

    [Fact]
    public void OpenReadsUtf8FilesAsUtf8AndAnsiFilesAsAnsi()
    {
        // Encoding.Default is the ANSI code page, on a Swedish Windows Windows-1252 (Mono takes it from the locale).
        FieldInfo ansi = typeof(Encoding).GetField("defaultEncoding", BindingFlags.NonPublic | BindingFlags.Static);
        Encoding was = Encoding.Default;
        // Forces code page 1252 as the ANSI default, so the way ANSI files are read does not
        // depend on the machine; the finally block restores it.
        ansi.SetValue(null, Encoding.GetEncoding(1252));
        try
        {
            string source = Xml("source.xml", "2A1", "Source", "BENÄMNING", "Elcentral plan 2");
            string target = Xml("target.xml", block.Handle, "Target", "BENÄMNING", "");
            // The source is rewritten as UTF-8 without a mark and the target in 1252, so Ä is
            // stored as two bytes in one file and one byte in the other.
            File.WriteAllText(source, File.ReadAllText(source), new UTF8Encoding(false));
            File.WriteAllText(target, File.ReadAllText(target), Encoding.GetEncoding(1252));
            XSLMapper form = Open(source, target);

            Assert.Equal("BENÄMNING", Tree(form, "tvSourceXML").Nodes[0].Nodes[0].Nodes[0].Text);
            Assert.Equal("BENÄMNING", Tree(form, "tvTargetXML").Nodes[0].Nodes[0].Nodes[0].Text);
            // The strict decoder throws on invalid bytes, so the second assert passes only if the
            // 1252 target is stored as UTF-8 after opening.
            Assert.Contains("tagstring=\"BENÄMNING\"", File.ReadAllText(source, new UTF8Encoding(false, true)));
            Assert.Contains("tagstring=\"BENÄMNING\"", File.ReadAllText(target, new UTF8Encoding(false, true)));
            Click(form, "btnCancel");
        }
        finally
        {
            ansi.SetValue(null, was);
        }
    }

    [Fact]
    public void DragMapsRemoveUnmapsOneAndRemoveAllClearsEvery()
    {
        XSLMapper form = Open();
        TreeView source = Tree(form, "tvSourceXML"), target = Tree(form, "tvTargetXML");

        Drag(form, "RITNINGSNR", "RITNR");
        Drag(form, "BENÄMNING", "BEN1");
        // ImageIndex 1 marks a mapped node and 0 an unmapped one; a mapping marks both of its
        // ends.
        Assert.Equal(1, Leaf(source, "RITNINGSNR").ImageIndex);
        Assert.Equal(1, Leaf(target, "RITNR").ImageIndex);
        Assert.Equal(0, Leaf(target, "DATUM").ImageIndex);

        target.SelectedNode = Leaf(target, "RITNR");
        // Item 0 removes the mapping of the selected node only; item 1 below removes every
        // mapping.
        target.ContextMenu.MenuItems[0].PerformClick();
        Assert.Equal(0, Leaf(source, "RITNINGSNR").ImageIndex);
        Assert.Equal(0, Leaf(target, "RITNR").ImageIndex);
        Assert.Equal(1, Leaf(target, "BEN1").ImageIndex);

        target.ContextMenu.MenuItems[1].PerformClick();
        Assert.Equal(0, Leaf(source, "BENÄMNING").ImageIndex);
        Assert.Equal(0, Leaf(target, "BEN1").ImageIndex);

        // What is left after both removals is only what is mapped afterwards.
        Drag(form, "DATUM", "DATUM");
        // Only DATUM is mapped, so there is one setq line and only the third attribute gets a
        // value.
        Click(form, "btnOK");
        Assert.Equal(1, LispMappings().Length);
        Assert.Contains("(list \"DATUM\" \"DATUM\")", LispMappings()[0]);
        Assert.Equal(new[] { "", "", "2026-12-13" }, Texts());
    }

    [Fact]
    public void OkSavesMappingAndLispFilesAndCopiesSourceValuesIntoTargetBlock()
    {
        XSLMapper form = Open();
        Drag(form, "RITNINGSNR", "RITNR");
        Drag(form, "BENÄMNING", "BEN1");
        Click(form, "btnOK");

        Assert.True(form.IsDisposed);
        NameValueCollection mapg;
        using (FileStream fs = File.OpenRead(Path.Combine(dir, "A-101.mapg")))
        {
            // The mapping file is a SOAP-serialized NameValueCollection. Each key is a target node
            // path joined with backslashes, and its value is the source path; two extra keys name
            // the XML files.
            mapg = (NameValueCollection)new SoapFormatter().Deserialize(fs);
        }
        Assert.Equal("2A1\\Source:RAM\\RITNINGSNR", mapg[block.Handle + "\\Target:RAM\\RITNR"]);
        Assert.Equal("2A1\\Source:RAM\\BENÄMNING", mapg[block.Handle + "\\Target:RAM\\BEN1"]);
        Assert.Equal(Path.Combine(dir, "source.xml"), mapg["SourceXMLFile"]);
        Assert.Equal(Path.Combine(dir, "target.xml"), mapg["TargetXMLFile"]);

        // The lisp file has a defun line, then one line per mapping in drag order, then ")".
        string[] lsp = File.ReadAllLines(Path.Combine(dir, "A-101.lsp"));
        Assert.StartsWith("(defun mapping", lsp[0]);
        Assert.Contains("(list \"RITNINGSNR\" \"RITNR\")", lsp[1]);
        Assert.Contains("(list \"BENÄMNING\" \"BEN1\")", lsp[2]);
        Assert.Equal(")", lsp[3]);
        // DATUM was not mapped, so its attribute stays "".
        Assert.Equal(new[] { "A-101", "Elcentral plan 2", "" }, Texts());
    }

    [Fact]
    public void OkCopiesMappedAttributesAndSkipsAMappedNodeThatIsNoAttribute()
    {
        // The Source element also holds a child without tagstring, and the Source node itself is mapped.
        string source = Xml("source.xml", "2A1", "Source", "RITNINGSNR", "A-101", "BENÄMNING", "Elcentral plan 2");
        // Inserts a Revision element without tagstring before the first Attribute.
        File.WriteAllText(source, File.ReadAllText(source).Replace("name=\"RAM\"><Attribute", "name=\"RAM\"><Revision nr=\"B\" /><Attribute"), Encoding.UTF8);
        XSLMapper form = Open(source);
        Drag(form, "Source:RAM", "BEN1");
        Drag(form, "RITNINGSNR", "RITNR");
        Click(form, "btnOK");

        Assert.True(form.IsDisposed);
        // Both mappings reach the lisp file, but the Source node has no textstring, so BEN1 stays
        // empty.
        Assert.Equal(2, LispMappings().Length);
        Assert.Equal(new[] { "A-101", "", "" }, Texts());
    }

    // A type that a mapping file does not hold; it counts how often it is deserialized.
    [Serializable]
    public class NoMapping
    {
        public static int Deserialized;

        [OnDeserialized]
        private void Count(StreamingContext context)
        {
            // Counts each deserialized instance, so the test can tell whether LoadMappings built
            // the foreign object.
            Deserialized++;
        }
    }

    // What the (unwired) menu handler that loads a mapping file does: nodeMappings = LoadMappings(file).
    private static void LoadMappings(XSLMapper form, string file)
    {
        // Calls the private LoadMappings and stores its result in the private nodeMappings field.
        object mappings = typeof(XSLMapper).GetMethod("LoadMappings", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { file });
        typeof(XSLMapper).GetField("nodeMappings", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, mappings);
    }

    [Fact]
    public void LoadMappingsReadsASavedFileAndKeepsTheMappingsOnAFileOfAnotherType()
    {
        XSLMapper form = Open();
        Drag(form, "RITNINGSNR", "RITNR");
        Click(form, "btnOK");
        string saved = Path.Combine(dir, "A-101.mapg"), other = Path.Combine(dir, "other.mapg");
        using (FileStream fs = File.Create(other))
        {
            // other.mapg holds a NoMapping, not a NameValueCollection.
            new SoapFormatter().Serialize(fs, new NoMapping());
        }
        // Clears the value the first OK copied, so the second OK must copy it again for the assert
        // to pass.
        block.Attributes[0].Text = "";

        form = Open();
        LoadMappings(form, saved);
        LoadMappings(form, other);
        Click(form, "btnOK");

        // A count of 0 shows the NoMapping was never built, and "A-101" shows the mappings from
        // the saved file stayed in place.
        Assert.Equal(0, NoMapping.Deserialized);
        Assert.Equal(new[] { "A-101", "", "" }, Texts());
    }

    [Fact]
    public void OkOverwritesALongerMappingFileOfAnEarlierRun()
    {
        XSLMapper form = Open();
        Drag(form, "RITNINGSNR", "RITNR");
        Drag(form, "BENÄMNING", "BEN1");
        Click(form, "btnOK");
        // The second run maps only DATUM, so its file is shorter than the first.
        form = Open();
        Drag(form, "DATUM", "DATUM");
        Click(form, "btnOK");

        NameValueCollection mapg;
        using (FileStream fs = File.OpenRead(Path.Combine(dir, "A-101.mapg")))
        {
            mapg = (NameValueCollection)new SoapFormatter().Deserialize(fs);
        }
        // Only three keys remain, so nothing from the first run's longer file survives the
        // overwrite.
        Assert.Equal(new[] { block.Handle + "\\Target:RAM\\DATUM", "SourceXMLFile", "TargetXMLFile" }, mapg.AllKeys);
    }
}
