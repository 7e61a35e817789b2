/*
 * Drives an IntelliCAD instance running in the current process through its COM object model, and
 * uses a Teigha side database to read and rewrite drawings straight from their files. A connection
 * is found in the running object table by process id and cached in _app, and the App property
 * reconnects whenever that cache is null. Title-block attributes are read into, or written from, a
 * DataMap keyed by tag; extra values go into XRecords of a named dictionary; and plot settings are
 * applied to a layout before the plot manager prints it. The opening methods assign the shared
 * Document and ModelSpace properties, and helpers such as SetXData, PlotStamp, PlotLayout,
 * PlotModel, GetPaperSize and the list read and write methods act on those, so they must run after
 * Document has been set.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.IO;
using System.Drawing.Imaging;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using IntelliCAD;
using iutility.CADBL;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Drawing.Printing;
using System.Runtime;
using IxdeRo_TELE_Setup;
using Microsoft.Win32;

//teigha
using Teigha.DatabaseServices;
using IcAp = IntelliCAD.ApplicationServices.Core.Application;
using Entity = IntelliCAD.Entity;
using Layout = IntelliCAD.Layout;
using DataTable = System.Data.DataTable;

namespace iutility.CADBL
{
    /// <summary>
    /// Implements ICADApplication. Members that take no file act on App.ActiveDocument. The
    /// file-based members open the drawing and keep it in Document, then, depending on the method
    /// and on GblVal.CloseNewDrawing, save and close it before returning.
    /// </summary>
    public class IntelliCADApplication : ICADApplication
    {
        /// <summary>
        /// Cached COM application. It stays null when no registered IntelliCAD application reports
        /// this process id. Members that go through App then search again, while those that read
        /// _app directly see null.
        /// </summary>
        IntelliCAD.Application _app;
        /// <summary>
        /// FILEDIA value that Plot captures before it sets the variable to 0. Plot writes it back
        /// before each close of the drawing it plotted.
        /// </summary>
        private object filediatorestore;

        /// <summary>
        /// Looks up the host by this process's own id, so a connection is made only to an
        /// application object whose ProcessID equals this process's id. Otherwise _app remains null
        /// until App retries.
        /// </summary>
        public IntelliCADApplication()
        {
            _app = ConnectToComHost(Process.GetCurrentProcess().Id);
        }

        /// <summary>
        /// Each read repeats the running-object-table lookup while the cache is null, so a host
        /// that registers later is picked up. Assigning null, as UnLoadIxdeRoTELE does, forces a
        /// fresh lookup on the next read.
        /// </summary>
        public IntelliCAD.Application App
        {
            get
            {
                if (_app == null)
                {
                    _app = ConnectToComHost(Process.GetCurrentProcess().Id);
                }
                return _app;
            }
            set
            {
                _app = value;
            }
        }
        /// <summary>
        /// Model space of Document, assigned whenever a method opens a drawing.
        /// ReadAttributeDataSTYCKLISTA, ReadAttributeDataAPPARATLISTA and both Write methods
        /// iterate this property rather than App.ActiveDocument.
        /// </summary>
        public ModelSpace ModelSpace { get; set; }
        /// <summary>
        /// Drawing most recently opened, or taken as active, by a method of this class. Later calls
        /// that take no file name work on whatever this property holds.
        /// </summary>
        public Document Document { get; set; }
        public Blocks Blocks { get; set; }
        public Layers Layers { get; set; }

        /// <summary>
        /// Prints on the active document's command line; the leading newline starts the message on
        /// a line of its own.
        /// </summary>
        public override void WriteMessage(string message)
        {
            App.ActiveDocument.Utility.Prompt(Environment.NewLine + message);
        }
        /// <summary>
        /// Opens the drawing by sending _OPEN with the quoted path to the active document's command
        /// line. It then regenerates every viewport of the document that is active once SendCommand
        /// returns. Failures are shown in a message box and are not passed to the caller.
        /// </summary>
        public override void OpenDrawing(string filename)
        {
            try
            {
                App.ActiveDocument.SendCommand("_OPEN \"" + filename + "\"");
                App.ActiveDocument.Regen(WhichViewport.vicAllViewports);
            }
            catch (Exception ex)
            { 
                MessageBox.Show("Error Ln 317 " + ex.Message + " " + ex.StackTrace + " filename " + filename);
            }
        }
        /// <summary>
        /// Writes to App.ActiveDocument, which need not be the drawing held in the Document
        /// property.
        /// </summary>
        public override void SetSystemVariable(string variable, object value)
        {
            App.ActiveDocument.SetVariable(variable, value);
        }
        /// <summary>
        /// Reads from App.ActiveDocument and returns the raw variant without conversion.
        /// </summary>
        public override object GetSystemVariable(string variable)
        {
            return App.ActiveDocument.GetVariable(variable);
        }
        /// <summary>
        /// Environment values go through the DLLWraper native call rather than the COM object, so
        /// they are not tied to a document.
        /// </summary>
        public override void SetEnvironment(string variable, string value)
        {
            DLLWraper.Invokesds_setenv(variable, value);
        }
        /// <summary>
        /// The native call fills a builder created with a capacity of 1000 characters. Whatever it
        /// writes there is returned, and an empty string results when nothing is written.
        /// </summary>
        public override string GetEnvironment(string variable)
        {
            StringBuilder sb = new StringBuilder(1000);

            DLLWraper.Invokesds_getenv(variable, sb);

            return sb.ToString();
        }

        /// <summary>
        /// Combines the names of installed Windows printers with the names of .pc3 files found in
        /// the plotter folders of every profile stored under the current user's registry key. The
        /// result contains no duplicates.
        /// </summary>
        public override object GetPlotDeviceNames()
        {
            List<string> names = new List<string>();
            
            // PrinterSettings.InstalledPrinters lists printer names from the local print system;
            // these come first in the result.
            foreach (string name in PrinterSettings.InstalledPrinters)
            {
                names.Add(name);
            }


            /// get IxdeRo PDF Profiles

            FileInfo teleini = new FileInfo(GblVal.AppPath + "\\IxdeRoTELE.in");
            // The registry key comes from the first line of the .in file in GblVal.AppPath: the
            // text after its last '$', lower-cased, with wow6432node removed. For example, a first
            // line p$Software\Wow6432Node\Key gives software\\key, keeping the two backslashes
            // that surrounded the removed part. A missing or empty file throws here, and this
            // method has no catch.
            String localmachine = File.ReadAllLines(teleini.FullName)[0].Split('$').Last().ToLower().Replace("wow6432node", String.Empty);
            // Profiles live in a Profiles subkey under that key in HKEY_CURRENT_USER.
            string profilekeyname = localmachine + "\\Profiles";

            // ReadSubKeys receives HKEY_CURRENT_USER and the derived Profiles path. Each name it
            // returns is treated as one profile in the loop below.
            string[] profilenames = RFunct.ReadSubKeys(Registry.CurrentUser, profilekeyname);

            GblVal.AppendLog("GetPlotDevicenames: profilekeyname = " + profilekeyname);

            // Each profile's Config subkey holds the PLOTTERPATH value that is read and split
            // below.
            for (int j = 0; j < profilenames.Length; j++)
            {
                string keyname = profilekeyname + "\\" + profilenames[j] + "\\Config";
                GblVal.AppendLog("GetPlotDevicenames: keyname = " + keyname);

                string plotterpath = RFunct.ReadValue(Registry.CurrentUser, keyname, "PLOTTERPATH");
                GblVal.AppendLog("GetPlotDevicenames: PLOTTERPATH = " + plotterpath);

                // PLOTTERPATH may list several folders separated by ';'; each one that exists is
                // searched separately.
                string[] plotterpaths = plotterpath.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                GblVal.AppendLog("GetPlotDevicenames: plotterpaths.Count = " + plotterpaths.Length.ToString());

                foreach (string path in plotterpaths)
                {
                    DirectoryInfo di = new DirectoryInfo(path);
                    // Folders listed in PLOTTERPATH that don't exist are skipped instead of
                    // letting GetFiles raise an error.
                    if (!di.Exists)
                        continue;
                    var files = di.GetFiles("*.pc3");

                    // Only file names are added, not folders, so two folders holding the same .pc3
                    // name yield one entry after the final Distinct. Distinct compares
                    // case-sensitively, so names that differ only in case both remain.
                    names.AddRange(files.Select(f => f.Name).ToArray());
                }
            }

            // end get IxdeRo PDF Profiles
            return names.Distinct().ToArray();
        }

        /// <summary>
        /// Sets Document to the active document as a side effect, so later calls that use Document
        /// act on that drawing. It returns the names of the plot configurations stored in that
        /// drawing, in collection order.
        /// </summary>
        public override List<string> GetPlotConfigurationNameList()
        {
            Document = App.ActiveDocument;
            List<string> names = new List<string>();
            foreach (PlotConfiguration pc in App.ActiveDocument.PlotConfigurations)
            {
                names.Add(pc.Name);
            }


            return names;
        }

        /// <summary>
        /// Searches every folder of the PrintStylePath preference and returns plot style file
        /// names. It returns .ctb files when the active document's PSTYLEMODE is 1, and .stb files
        /// for any other value.
        /// </summary>
        public override object GetPlotStyleTableNames()
        {

            // The preference holds a semicolon-separated folder list. Empty entries, such as the
            // one after a trailing semicolon, are dropped by RemoveEmptyEntries.
            string[] paths = App.Preferences.Files.PrintStylePath.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            List<string> filenames = new List<string>();

            foreach (string path in paths)
            {
                DirectoryInfo di = new DirectoryInfo(path);
                if (!di.Exists)
                    continue;
                FileInfo[] stbfiles = di.GetFiles("*.stb");

                FileInfo[] ctbfiles = di.GetFiles("*.ctb");

                // PSTYLEMODE is re-read for each folder, but it is the same document variable, so
                // all folders use the same extension. For example, with PSTYLEMODE 1 and folders
                // holding a.ctb and b.stb, the result is just a.ctb.
                if (Convert.ToInt16(App.ActiveDocument.GetVariable("PSTYLEMODE")) == 1)
                    filenames.AddRange(ctbfiles.Select(f => f.Name).ToArray());
                else
                    filenames.AddRange(stbfiles.Select(f => f.Name).ToArray());
            }

            return filenames.ToArray();
        }
        /// <summary>
        /// Reads block attributes straight from the DWG file through a Teigha Database, and in
        /// ForWrite mode rewrites them, without opening the drawing in the editor. In model space,
        /// an attribute is handled when its tag is a dwgdata key or its block is one of the stamp
        /// blocks. Handled attributes whose tag is in tags are returned keyed by tag, and in
        /// ForWrite mode the database is saved back over filename.
        /// </summary>
        public override DataMap ImportDrawing(string filename, DataMap dwgdata, OpenMode mode)
        {
            DataMap returndm = new DataMap();

            // Default tag set returned to the caller. tags.Contains compares case-sensitively with
            // attribute tags.
            string[] tags = new string[] { "BLANKETTYP", "INNH1", "INNH2", "DATUM", "REVD", "DOKBET1", "UTSKRIVEN", 
                "STATUS", "SIDA", "FORTS", "INNH5", "INNH4", 
                "INNH3", "ANM5", "ANM4", "ANM3", "ANM2", 
                "ANM1", "FilNamn" };
            
            // When dwgdata holds DWG_FROM_TELEREG, every dwgdata key is added to the returned tag
            // set, and Distinct drops the ones already in the default list.
            if (dwgdata.GetKeys().Contains("DWG_FROM_TELEREG"))
            {
                List<string> keys = new List<string>() {
                "BLANKETTYP", "INNH1", "INNH2", "DATUM", "REVD", "DOKBET1", "UTSKRIVEN", 
            "STATUS", "SIDA", "FORTS", "INNH5", "INNH4", 
            "INNH3", "ANM5", "ANM4", "ANM3", "ANM2", 
            "ANM1", "FilNamn"};
                keys.AddRange(dwgdata.GetKeys());
                tags = keys.Distinct().ToArray();
            }

            List<string> stampers = new List<string>();

            // Names of the stamp blocks, lower-cased once here. Block names are lower-cased before
            // each lookup, so matching ignores case. On a stamp block every attribute is handled,
            // whether or not dwgdata has its tag.
            stampers.Add(@"stämpel_övriga_stående".ToLower());
            stampers.Add(@"stämpel_övriga5".ToLower());
            stampers.Add(@"stämpel_panelkort_liggande".ToLower());
            stampers.Add(@"te_blankett".ToLower());
            stampers.Add(@"te_bl31".ToLower());

            try
            {
                // The Teigha Services object spans the whole database lifetime; the Database is
                // disposed at the end of its inner using, before Services is.
                using (Teigha.Runtime.Services services = new Teigha.Runtime.Services())
                {
                    
                        using (Database ExtractDB = new Database(false, false)) // buildDefaultDrawing:=false
                        {
                            MessageBox.Show("in using (Database TempDB = new Database(false, true))");
                            // If the file doesn't exist, nothing is read or saved and the empty
                            // returndm is returned.
                            if (File.Exists(filename))
                            {
                                MessageBox.Show("in if(System.IO.File.Exists(filename))");
                                // Reads the file with FileShare.ReadWrite, code page conversion
                                // allowed and no password. In ForWrite mode the same path is
                                // overwritten later, after CloseInput releases it.
                                ExtractDB.ReadDwgFile(filename, FileShare.ReadWrite, true, null);

                                TransactionManager tm = ExtractDB.TransactionManager;

                                {
                                    using (Transaction myT = tm.StartTransaction())
                                    {
                                       
                                        using (BlockTable otherBlockTable = (BlockTable)tm.GetObject(ExtractDB.BlockTableId, Teigha.DatabaseServices.OpenMode.ForRead))
                                        {
                                            using (BlockTableRecord otherMsBlockTableRecord = (BlockTableRecord)tm.GetObject(otherBlockTable[BlockTableRecord.ModelSpace], Teigha.DatabaseServices.OpenMode.ForRead))
                                            {
                                                foreach (ObjectId id in otherMsBlockTableRecord)
                                                {
                                                    // Opened with openErased false and
                                                    // forceOpenOnLockedLayer true, so entities on locked
                                                    // layers are still processed and erased ones are not
                                                    // returned.
                                                    using (Teigha.DatabaseServices.Entity entity = (Teigha.DatabaseServices.Entity)tm.GetObject(id, Teigha.DatabaseServices.OpenMode.ForRead, false, true))
                                                    {
                                                        // Only block references carry attribute collections,
                                                        // so other entity classes are skipped by comparing
                                                        // the runtime class name.
                                                        if (entity.GetRXClass().Name == "AcDbBlockReference")
                                                        {
                                                            BlockReference block = entity as BlockReference;
                                                            AttributeCollection attsOrdinary = block.AttributeCollection;

                                                            foreach (ObjectId AttrId in attsOrdinary)
                                                            {
                                                                try
                                                                {
                                                                    // Each attribute is opened for write even in read
                                                                    // mode, because the same object is used to set
                                                                    // TextString when mode is ForWrite.
                                                                    AttributeReference att = (AttributeReference)tm.GetObject(AttrId, Teigha.DatabaseServices.OpenMode.ForWrite);

                                                                    if (dwgdata.GetKeys().Contains(att.Tag) || stampers.Contains(block.Name.ToLower()))
                                                                    {
                                                                        if (mode == OpenMode.ForWrite)
                                                                        {
                                                                            string textvalue = string.Empty;

                                                                            // Value rule: for tags other than BLANKETTYP,
                                                                            // compared trimmed and lower-cased, the full dwgdata
                                                                            // value is written. For BLANKETTYP, the full value
                                                                            // is kept only when its upper-cased form contains
                                                                            // BLANKETT, DRIFT or ANLÄGGNINGSINTYG DATANÄT;
                                                                            // otherwise only the text before the first space is
                                                                            // used. For example, a BLANKETTYP of PROTOKOLL A
                                                                            // writes PROTOKOLL, while BLANKETT4 A is written
                                                                            // whole.
                                                                            if ((att.Tag.ToLower().Trim() != "blankettyp" || dwgdata.GetStrParam(att.Tag).ToUpper().Contains("BLANKETT") ||
                                                 dwgdata.GetStrParam(att.Tag).ToUpper().Contains("DRIFT")) || dwgdata.GetStrParam(att.Tag).ToUpper().Contains("ANLÄGGNINGSINTYG DATANÄT"))
                                                                            {
                                                                                textvalue = dwgdata.GetStrParam(att.Tag);
                                                                            }
                                                                            else
                                                                            {
                                                                                string tagvalue = dwgdata.GetStrParam(att.Tag);
                                                                                string[] firstword = tagvalue.Split(new char[] { ' ' });
                                                                                textvalue = firstword.First();
                                                                            }

                                                                            // A value containing STYCKLISTA KLASS B in any
                                                                            // letter case overrides the rule above with the
                                                                            // fixed text STYCKLISTA Klass B. For example, a
                                                                            // BLANKETTYP of stycklista klass B, which the
                                                                            // first-word rule would cut to stycklista, is
                                                                            // written as STYCKLISTA Klass B.
                                                                            if(dwgdata.GetStrParam(att.Tag).ToUpper().Contains("STYCKLISTA KLASS B"))
                                                                            {
                                                                                att.TextString = "STYCKLISTA Klass B";
                                                                            }
                                                                            else
                                                                            {
                                                                                att.TextString = textvalue;
                                                                            }

                                                                            
                                                                        }
                                                                        // The recorded value is read back after any write,
                                                                        // so ForWrite returns the written text. When several
                                                                        // attributes share a tag, the last one visited wins.
                                                                        if (tags.Contains(att.Tag))
                                                                        {
                                                                            returndm[att.Tag] = att.TextString;
                                                                        }
                                                                    }
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    // A failure on one attribute is shown, and the loop
                                                                    // moves on to the next attribute.
                                                                    MessageBox.Show(ex.Message + " " + ex.StackTrace);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // Commit keeps the TextString changes in the database;
                                        // without it they would be rolled back before SaveAs.
                                        myT.Commit();
                                        myT.Dispose();
                                    }

                                    if (dwgdata.GetKeys().Contains("DWG_FROM_TELEREG"))
                                    {
                                        // The marker is copied into the result so callers can
                                        // still see that the map came with DWG_FROM_TELEREG.
                                        returndm.SetParam("DWG_FROM_TELEREG", dwgdata["DWG_FROM_TELEREG"]);
                                    }

                                    // In write mode the side database is saved back over its file,
                                    // once the file it was read from is closed.
                                    if (mode == OpenMode.ForWrite)
                                    {
                                        // CloseInput(true) loads the remaining objects into memory
                                        // before the file handle is released, so the database can
                                        // be saved over the file it came from.
                                        ExtractDB.CloseInput(true);
                                        // The file is written in the AC1027 format, whatever
                                        // format it was read in.
                                        ExtractDB.SaveAs(filename, DwgVersion.AC1027);
                                    }
                                }
                            }
                        }
                    
                }
            }
            catch (Exception ex)
            {
                // Any failure while opening or reading is shown and swallowed. The caller receives
                // whatever returndm had collected up to that point.
                MessageBox.Show(ex.Message + " " + ex.StackTrace);
            }
            return returndm;
        }

        /// <summary>
        /// In ForWrite mode, hands the work to UpdateBlockAttributesFoundInDrawing and returns
        /// dwgdata itself. Otherwise it opens the drawing through COM and collects title-block
        /// attribute values from model space, or from the paper space of each non-model layout if
        /// model space has no title block. It then adds list data and the DWG_FROM_TELEREG XRecord
        /// when asked, and returns the collected values.
        /// </summary>
        public override DataMap UpdateAttributes(string filename, DataMap dwgdata, OpenMode mode)
        { 
            DataMap returndm = new DataMap();

            string[] tags = new string[] { "BLANKETTYP", "INNH1", "INNH2", "DATUM", "REVD", "DOKBET1", "UTSKRIVEN",
                "STATUS", "SIDA", "FORTS", "INNH5", "INNH4",
                "INNH3", "ANM5", "ANM4", "ANM3", "ANM2",
                "ANM1", "FilNamn" };

            // dm only supplies a key set. Its 29 keys, all with empty values, replace the tag list
            // above as the tags whose values are returned.
            DataMap dm = new DataMap();
            dm.SetParam("BLANKETTYP", String.Empty);
            dm.SetParam("OBJEKT1", String.Empty);
            dm.SetParam("OBJEKT2", String.Empty);
            dm.SetParam("STATUS", String.Empty);
            dm.SetParam("REV", String.Empty);
            dm.SetParam("DOKBET1", String.Empty);
            dm.SetParam("SIDA", String.Empty);
            dm.SetParam("FORTS", String.Empty);
            dm.SetParam("FOR1", String.Empty);
            dm.SetParam("FOR2", String.Empty);
            dm.SetParam("FOR3", String.Empty);
            dm.SetParam("FOR4", String.Empty);
            dm.SetParam("RIT", String.Empty);
            dm.SetParam("DATUM", String.Empty);
            dm.SetParam("PROJNR", String.Empty);
            dm.SetParam("REVD", String.Empty);
            dm.SetParam("UTSKRIVEN", String.Empty);
            dm.SetParam("ANM1", String.Empty);
            dm.SetParam("ANM2", String.Empty);
            dm.SetParam("ANM3", String.Empty);
            dm.SetParam("ANM4", String.Empty);
            dm.SetParam("ANM5", String.Empty);
            dm.SetParam("INNH1", String.Empty);
            dm.SetParam("INNH2", String.Empty);
            dm.SetParam("INNH3", String.Empty);
            dm.SetParam("INNH4", String.Empty);
            dm.SetParam("INNH5", String.Empty);
            dm.SetParam("DOKBET2", String.Empty);
            dm.SetParam("FilNamn", String.Empty);
            
            tags = dm.Keys;

            // With DWG_FROM_TELEREG present, every dwgdata key is added to the returned tags as
            // well, with duplicates removed.
            if (dwgdata.GetKeys().Contains("DWG_FROM_TELEREG"))
            {
                List<string> bothsets = new List<string>();
                bothsets.AddRange(tags.ToArray());
                bothsets.AddRange(dwgdata.GetKeys());
                tags = bothsets.Distinct().ToArray();
            }

            // The returned object is the caller's own dwgdata, which
            // UpdateBlockAttributesFoundInDrawing may have changed, for example by clearing FOR1
            // to FOR4 when chklogga is true.
            if (mode == OpenMode.ForWrite)
            {
                UpdateBlockAttributesFoundInDrawing(dwgdata, filename);
                return dwgdata;
            }

            // Called for its side effect of adding the Arial, Isocp and Isocp2 text styles when
            // missing. It acts on App.ActiveDocument, which is the document that was active before
            // the Open below.
            GetTextStyleList();

            List<string> stampers = new List<string>();

            stampers.Add(@"stämpel_övriga_stående".ToLower());
            stampers.Add(@"stämpel_övriga5".ToLower());
            stampers.Add(@"stämpel_panelkort_liggande".ToLower());
            stampers.Add(@"te_blankett".ToLower());
            stampers.Add(@"te_bl31".ToLower());

            try
            {
                // If the open fails, the error is shown and an empty map is returned, so Document
                // and ModelSpace keep their previous values.
                Document = (Document)App.Documents.Open(filename, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Ln 324 " +  ex.Message + " " + ex.StackTrace + " filename " + filename);
                return returndm;
            }
            ModelSpace = Document.ModelSpace;


            bool titleblockfound = false;
            // Model-space pass: titleblockfound becomes true when a stamp block is seen or any
            // attribute is handled. That flag decides whether the paper-space pass below runs at
            // all.
            foreach (Entity entity in ModelSpace)
            {
                if (entity.EntityName == "BlockInsert")
                {
                    BlockInsert block = entity as BlockInsert;

                    // A stamp block counts as a title block even when it has no attributes.
                    if (stampers.Contains(block.Name.ToLower()))
                    {
                        titleblockfound = true;
                    }

                    if (block.HasAttributes)
                    {
                        IntelliCAD.Attributes attrs = block.GetAttributes();

                        for (int i = 0; i < attrs.Count; i++)
                        {
                            IntelliCAD.Attribute attr = attrs.Item(i);
                            // An attribute is handled when dwgdata has its exact tag or its block
                            // is a stamp block. Handled attributes whose tag is in tags go into
                            // returndm, and for a repeated tag the last one visited wins.
                            if (dwgdata.GetKeys().Contains(attr.TagString) || stampers.Contains(block.Name.ToLower()))
                            {
                                titleblockfound = true;
                                if (mode == OpenMode.ForWrite)
                                {
                                    string textvalue = string.Empty;
                                    if (attr.TagString.ToLower().Trim() != "blankettyp" || dwgdata.GetStrParam(attr.TagString).ToUpper().Contains("BLANKETT") ||
                                        dwgdata.GetStrParam(attr.TagString).ToUpper().Contains("DRIFT") || dwgdata.GetStrParam(attr.TagString).ToUpper().Contains("ANLÄGGNINGSINTYG DATANÄT"))
                                    {
                                        textvalue = dwgdata.GetStrParam(attr.TagString);
                                    }
                                    else
                                    {
                                        string tagvalue = dwgdata.GetStrParam(attr.TagString);
                                        string[] firstword = tagvalue.Split(new char[] { ' ' });
                                        textvalue = firstword.First();
                                    }

                                    if (dwgdata.GetStrParam(attr.TagString).ToUpper().Contains("STYCKLISTA KLASS B"))
                                        attr.TextString = "STYCKLISTA Klass B";
                                    else
                                    {
                                        attr.TextString = textvalue;
                                    }
                                }
                                if (tags.Contains(attr.TagString))
                                {
                                    returndm[attr.TagString] = attr.TextString;
                                    
                                }
                            }
                        }
                    }
                }
            }

            // If the active layout can't be read, the error is shown, current_layout stays null,
            // and the search below still runs.
            Layout current_layout = null;
            try
            {
                current_layout = Document.ActiveLayout;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error 398 " + ex.Message + " " + ex.StackTrace);
            }
            object tilemodev = Document.GetVariable("TILEMODE");

            if (!titleblockfound)
            {
                // Paper-space pass over layouts whose name doesn't contain model in any case. Once
                // a title block is found, later layouts are no longer activated, but the layout
                // being scanned is finished.
                foreach (Layout lay in Document.Layouts)
                {
                    if (lay.Name.ToLower().Contains("model"))
                    { }
                    else
                    {

                        if (!titleblockfound)
                        {
                            try
                            {
                                Document.ActiveLayout = lay;

                                // TILEMODE 0 makes PaperSpace refer to the layout just activated;
                                // the value saved before the search is restored afterwards.
                                Document.SetVariable("TILEMODE", 0);

                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("Error 428 " + ex.Message + " " + ex.StackTrace);
                            }


                            // If activating the layout failed, the message is shown and this loop
                            // still scans whatever PaperSpace currently refers to, using the same
                            // handling as the model-space pass.
                            for (int j = 0; j < Document.PaperSpace.Count; j++)
                            {
                               
                                Entity paperspace_entity = (Entity)Document.PaperSpace.Item(j);

                                if (paperspace_entity.EntityName == "BlockInsert")
                                {
                                    BlockInsert block2 = paperspace_entity as BlockInsert;

                                    if (stampers.Contains(block2.Name.ToLower()))
                                    {
                                        titleblockfound = true;
                                    }
                                    
                                    if (block2.HasAttributes)
                                    {
                                        IntelliCAD.Attributes attrs = block2.GetAttributes();

                                        for (int i = 0; i < attrs.Count; i++)
                                        {
                                            IntelliCAD.Attribute attr = attrs.Item(i);

                                            if (dwgdata.GetKeys().Contains(attr.TagString) || stampers.Contains(block2.Name.ToLower()))
                                            {
                                                titleblockfound = true;
                                                if (mode == OpenMode.ForWrite)
                                                {
                                                    string textvalue = string.Empty;
                                                    if (attr.TagString.ToLower().Trim() != "blankettyp" || dwgdata.GetStrParam(attr.TagString).ToUpper().Contains("BLANKETT") || 
                                        dwgdata.GetStrParam(attr.TagString).ToUpper().Contains("DRIFT") || dwgdata.GetStrParam(attr.TagString).ToUpper().Contains("ANLÄGGNINGSINTYG DATANÄT"))
                                                    {

                                                        textvalue = dwgdata.GetStrParam(attr.TagString);
                                                    }
                                                    else
                                                    {
                                                        string tagvalue = dwgdata.GetStrParam(attr.TagString);
                                                        string[] firstword = tagvalue.Split(new char[] { ' ' });
                                                        textvalue = firstword.First();
                                                    }


                                                    if (dwgdata.GetStrParam(attr.TagString).ToUpper().Contains("STYCKLISTA KLASS B"))
                                                    {
                                                        attr.TextString = "STYCKLISTA Klass B";
                                                    }
                                                    else
                                                    {
                                                        attr.TextString = textvalue; 
                                                    }

                                                    
                                                }
                                                if (tags.Contains(attr.TagString))
                                                {
                                                    returndm[attr.TagString] = attr.TextString;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // TILEMODE is restored only when the active layout could be read at the start. It
            // holds the value read before any layout was switched.
            if (current_layout != null)
            {
                try
                {
                    Document.SetVariable("TILEMODE", tilemodev);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error 480 " + ex.Message + " " + ex.StackTrace);
                }
	
            }


            // SetXData writes the marker into the TeleRegImported XRecord of the drawing held in
            // Document, which is the one opened above.
            if (dwgdata.GetKeys().Contains("DWG_FROM_TELEREG"))
            {
                returndm.SetParam("DWG_FROM_TELEREG", dwgdata["DWG_FROM_TELEREG"]);
                SetXData(returndm);
            }

            // When STYCKLISTA is true, rows are read from ModelSpace into a DataTable stored under
            // SYSTEM.DATA.DATATABLE. A selected form of BLANKETT14GS or BLANKETT25GS, compared
            // upper-cased, picks the APPARATLISTA reader; any other value picks the STYCKLISTA
            // reader.
            if (dwgdata.GetBoolParam("STYCKLISTA"))
            {
                if (dwgdata.GetStrParam("BLANKETTYPListSelectedValue").ToUpper() == "BLANKETT14GS" ||
                    dwgdata.GetStrParam("BLANKETTYPListSelectedValue").ToUpper() == "BLANKETT25GS")
                    ReadAttributeDataAPPARATLISTA(returndm);
                else ReadAttributeDataSTYCKLISTA(returndm);
            }

            // FILEDIA is set to 0 so that the save and close that follow run without file dialogs.
            Document.SetVariable("FILEDIA", 0);
            
            if(mode == OpenMode.ForWrite)  Document.Save();

            // With GblVal.CloseNewDrawing set, the drawing is closed with changes saved under
            // filename; otherwise it stays open as Document.
            if (GblVal.CloseNewDrawing)
            {
                Document.Close(true, filename);
            }

            return returndm;
        }
        /// <summary>
        /// Writes dwgdata values into every attributed block insert in every layout's block, model
        /// space included. It then updates the logo next to blocks that carry a FOR4 attribute,
        /// stores the DWG_FROM_TELEREG XRecord, writes list rows when asked, and saves. Tag
        /// matching here uses dwgdata.Keys only; stamp block names play no part.
        /// </summary>
        private void UpdateBlockAttributesFoundInDrawing(DataMap dwgdata, string filename)
        {
            Document = (IntelliCAD.Document)App.Documents.Open(filename, false);

            ModelSpace = Document.ModelSpace;

            // When chklogga is "true", compared lower-cased, FOR1 to FOR4 are blanked in the
            // caller's map, so attributes tagged exactly FOR1 to FOR4 are written empty below. The
            // change is visible to the caller, because UpdateAttributes returns this same map.
            if (dwgdata.GetStrParam("chklogga").ToLower() == "true")
            {
                dwgdata.SetParam("FOR1", String.Empty);
                dwgdata.SetParam("FOR2", String.Empty);
                dwgdata.SetParam("FOR3", String.Empty);
                dwgdata.SetParam("FOR4", String.Empty);
            }

            // Layouts are walked by index, and each layout's Block holds that layout's entities,
            // so model space and every paper space are covered in one loop.
            for (int i = 0; i < Document.Layouts.Count; i++)
            {
                Layout lay = Document.Layouts.Item(i);

                for (int j = 0; j < lay.Block.Count; j++)
                {
                    BlockInsert blockentity = lay.Block.Item(j) as BlockInsert;

                    if (blockentity != null)
                    {
                        if (blockentity.HasAttributes)
                        {

                            IntelliCAD.Attributes attrs = blockentity.GetAttributes();
                            IntelliCAD.Attribute foretagfound = null;

                            for (int k = 0; k < attrs.Count; k++)
                            {
                                IntelliCAD.Attribute attr = attrs.Item(k);

                                // The FOR4 attribute, matched ignoring case, marks a block whose
                                // space gets the logo update. If a block has several such
                                // attributes, the last one is used.
                                if (attr.TagString.ToLower() == "for4")
                                    foretagfound = attr; 

                                string textvalue = string.Empty;

                                if (dwgdata.Keys.Contains(attr.TagString))
                                {
                                    if (attr.TagString.ToLower().Trim() != "blankettyp"  || dwgdata.GetStrParam(attr.TagString).ToUpper().Contains("BLANKETT") ||
                                        dwgdata.GetStrParam(attr.TagString).ToUpper().Contains("DRIFT") || dwgdata.GetStrParam(attr.TagString).ToUpper().Contains("ANLÄGGNINGSINTYG DATANÄT"))
                                    {


                                        try
                                        {
                                            
                                            // OBJEKT1, trimmed and compared ignoring case, has its
                                            // own rule. When dwgdata has an OBJEKTDisplayMember or
                                            // OBJEKTValueMember key in any case and OBJEKTStandard
                                            // is exactly new, the text is the display member, a
                                            // space, an equals sign and the value member; for
                                            // example Station and 12 give Station =12. In every
                                            // other case the plain OBJEKT1 value is written.
                                            if (attr.TagString.ToLower().Trim() != "objekt1")
                                                textvalue = dwgdata.GetStrParam(attr.TagString);
                                            else
                                            {

                                                if (dwgdata.Keys.Where(key => key.ToLower() == "objektdisplaymember" || key.ToLower() == "objektvaluemember").ToArray().Length != 0)
                                                {
                                                    GblVal.AppendLog("found objektdisplaymember " + dwgdata.GetStrParam("OBJEKTDisplayMember") + " =" + dwgdata.GetStrParam("OBJEKTValueMember"));

                                                    if (dwgdata.GetStrParam("OBJEKTStandard") == "new")
                                                        textvalue = dwgdata.GetStrParam("OBJEKTDisplayMember") + " =" + dwgdata.GetStrParam("OBJEKTValueMember");
                                                    else textvalue = dwgdata.GetStrParam(attr.TagString);
                                                }
                                                else
                                                {
                                                    GblVal.AppendLog("not found objektdisplaymember " + dwgdata.GetStrParam("OBJEKTDisplayMember") + " =" + dwgdata.GetStrParam("OBJEKTValueMember"));

                                                    textvalue = dwgdata.GetStrParam(attr.TagString);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // On failure the error is logged and textvalue stays
                                            // empty. The attribute is then written with an empty
                                            // string below, unless the STYCKLISTA KLASS B override
                                            // applies.
                                            GblVal.AppendLog(" LN 692 attribute name " + attr.TagString + " : value = " + dwgdata.GetStrParam(attr.TagString) + " " + ex.Message + " " + ex.StackTrace);
                                        }
                                    }
                                    else
                                    {
                                        // First-word rule for BLANKETTYP values that name none of
                                        // BLANKETT, DRIFT or ANLÄGGNINGSINTYG DATANÄT. The value
                                        // is split on a single space and the first piece kept, so
                                        // a value with a leading space yields an empty string.
                                        string tagvalue = dwgdata.GetStrParam(attr.TagString);
                                        string[] firstword = tagvalue.Split(new char[]{' '});
                                        textvalue = firstword.First();
                                    }

                                    if (dwgdata.GetStrParam(attr.TagString).ToUpper().Contains("STYCKLISTA KLASS B"))
                                    {
                                        attr.TextString = "STYCKLISTA Klass B";
                                    }
                                    else
                                    {
                                        attr.TextString = textvalue; 
                                    }

                                }
                            }

                            // Runs once per block, after all its attributes are written. It passes
                            // the block's own layout space, so logos are searched for and inserted
                            // there.
                            if (foretagfound != null)
                            {
                                UpdateLogoInformation(dwgdata, foretagfound, lay.Block, blockentity.Name);
                            }
                        }
                    }
                }
            }

            if (dwgdata.GetKeys().Contains("DWG_FROM_TELEREG"))
            {
                dwgdata.SetParam("DWG_FROM_TELEREG", dwgdata["DWG_FROM_TELEREG"]);
                // Stores the marker in the drawing's XRecord, where GetDrawingType later looks for
                // it to classify the drawing as TeleReg.
                SetXData(dwgdata);
            }


            // Rows are written only when STYCKLISTA is true and SYSTEM.DATA.DATATABLE is present.
            // A stored value of another type makes the cast fail, dt stays null and nothing is
            // written.
            if (dwgdata.GetBoolParam("STYCKLISTA") == true &&
                    dwgdata.GetKeys().Contains("SYSTEM.DATA.DATATABLE"))
            {
                DataTable dt = null;
                try
                {
                    dt = (DataTable)dwgdata.GetParam("SYSTEM.DATA.DATATABLE");
                }
                catch (Exception ex)
                { }
                if (dt != null)
                {
                    // An incoming table with an ATT-POSNR column goes to
                    // WriteAttributeDataAPPARATLISTA and its column map; any other table goes to
                    // WriteAttributeDataSTYCKLISTA.
                    if (dt.Columns.Contains("ATT-POSNR"))
                        WriteAttributeDataAPPARATLISTA(dwgdata);
                    else WriteAttributeDataSTYCKLISTA(dwgdata);
                }
            }

            
            // Regenerates, then saves with FILEDIA forced to 0 around Save and put back to the
            // value read just before.
            Document.Regen(WhichViewport.vicAllViewports);
            object filediatorestore = Document.GetVariable("FILEDIA");
            Document.SetVariable("FILEDIA", 0);
            Document.Save();
            Document.SetVariable("FILEDIA", filediatorestore);

            // Closing saves under filename. When CloseNewDrawing is false, the drawing stays open
            // and remains in Document.
            if (GblVal.CloseNewDrawing)
            {
                Document.Close(true, filename);
            }
        }
        /// <summary>
        /// Removes every block whose name starts with ixderologo from the given space, then, when
        /// chklogga is "true", replaces whatever sits at the logo position with the block file
        /// named by LogoFileName.
        /// </summary>
        private void UpdateLogoInformation(DataMap dwgdata, IntelliCAD.Attribute foretagfound, Block space, string block_name)
        {
            try
            {
                int k = 0;
                // k is not advanced after a Delete, because the following entity then occupies
                // index k. Count is re-read each round, so the loop ends once k reaches the
                // reduced count.
                while (k < space.Count)
                {
                    BlockInsert blockentity2 = space.Item(k) as BlockInsert;
                    
                    if(blockentity2 != null)
                        if (blockentity2.Name.ToLower().StartsWith("ixderologo"))
                        {
                            blockentity2.Delete();
                            continue;
                        }
                    k++;
                }

                // PurgeAll clears unreferenced definitions in the whole drawing, not only in this
                // space. Errors in this first pass are shown, and the second pass still runs.
                Document.PurgeAll();
            }
            catch (Exception ex)
            { 
            MessageBox.Show("Error 1: " + ex.Message + " " + ex.StackTrace);
            }

            try
            {
                if (dwgdata.GetStrParam("chklogga").ToLower() == "true")
                {
                    System.IO.FileInfo fileinfo = null;
                    try
                    {
                        // If the path can't form a FileInfo, fileinfo stays null and the
                        // InsertBlock call below fails into its own catch.
                        fileinfo = new System.IO.FileInfo(dwgdata.GetStrParam("LogoFileName"));
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error 2: " + ex.Message + " " + ex.StackTrace);
                    }

                    IntelliCAD.Point origpoint = null;
                    try
                    {
                        // If the FOR4 attribute's position can't be read, origpoint stays null.
                        // The offset below then throws into the outer catch, so nothing is deleted
                        // or inserted.
                        origpoint = foretagfound.InsertionPoint;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error 3: " + ex.Message + " " + ex.StackTrace);
                    }

                    // A new point object is created from its COM class id and offset from the FOR4
                    // attribute's insertion point by -1.006 in x and -1.344 in y, with z
                    // unchanged. For an attribute at (100, 20), the logo goes to (98.994, 18.656).
                    IntelliCAD.Point insertpoint = (IntelliCAD.Point)Activator.CreateInstance(System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("8011C117-7E36-11D1-BC5A-0060089608A4")));
                    insertpoint.x = origpoint.x - 1.006;
                    insertpoint.y = origpoint.y - 1.344;
                    insertpoint.z = origpoint.z;

                    int l = 0;

                    // Second pass: deletes any block insert already at the logo position, whatever
                    // its name, using the same no-advance rule after Delete as the first pass.
                    while (l < space.Count)
                    {
                        BlockInsert blockentity2 = space.Item(l) as BlockInsert;
                        // Positions match when x and y both format to the same two-decimal string
                        // in the current culture. With a target x of 98.994, which formats as
                        // 98.99, a block at 98.9949 matches but one at 98.996, which formats as
                        // 99.00, does not.
                        if (blockentity2 != null)
                            if (blockentity2.InsertionPoint.x.ToString("0.00") == insertpoint.x.ToString("0.00") && blockentity2.InsertionPoint.y.ToString("0.00") == insertpoint.y.ToString("0.00"))
                            {
                                blockentity2.Delete();
                                continue;
                            }
                        l++;
                    }

                    Document.PurgeAll();

                    try
                    {
                        // Inserts the block file at the computed point with scale 1 on all three
                        // axes and rotation 0.
                        space.InsertBlock(insertpoint, fileinfo.FullName, 1, 1, 1, 0);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error 4: " + ex.Message + " " + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error 5: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Gets or creates the TeleRegImported XRecord in the named dictionary of Document and
        /// stores one text entry per key containing DWG_FROM_TELEREG. Each entry reads key|value,
        /// where value is the DWG_FROM_TELEREG value, for example DWG_FROM_TELEREG|YES.
        /// GetDrawingType looks for dwg_from_telereg|yes, ignoring case, so only a yes value marks
        /// the drawing.
        /// </summary>
        private void SetXData(DataMap data)
        {
            try
            {
                Dictionary dictionary = null;

                try
                {
                    // Item throws when the dictionary doesn't exist. The exception is swallowed,
                    // and the null result leads to Add below.
                    dictionary = Document.Dictionaries.Item("IxdeRoTELE");
                }
                catch (Exception ex)
                {

                }

                if (dictionary == null)
                {
                    // Add creates the dictionary when the lookup failed, so a drawing without one
                    // gets it here.
                    dictionary = Document.Dictionaries.Add("IxdeRoTELE");
                }

                if (dictionary != null)
                {
                    XRecord xrecord = null;
                    try
                    {
                        // The record is looked up by name and created on first use; a failed
                        // lookup is swallowed in the same way as the dictionary lookup.
                        xrecord = dictionary.Item("TeleRegImported") as XRecord;
                    }
                    catch (Exception ex)
                    {

                    }
                    if (xrecord == null)
                    {
                        xrecord = dictionary.AddXRecord("TeleRegImported");
                    }
                    if (xrecord != null)
                    {
                        // Type code 1 is the DXF group code for a text string, and it is used for
                        // every entry.
                        short rbType = 1;
                        short[] rbTypes = new short[0];
                        object[] rbValues = new object[0];


                        bool found = false;

                        foreach (string s in data.GetKeys())
                        {
                            if (s.Contains("DWG_FROM_TELEREG"))
                            {
                                // Both arrays grow by one slot per matching key, so types and
                                // values stay parallel, index for index.
                                Array.Resize(ref rbTypes, rbTypes.Length + 1);
                                Array.Resize(ref rbValues, rbValues.Length + 1);

                                rbTypes.SetValue(rbType, rbTypes.Length - 1);
                                rbValues.SetValue(s + "|" + data.GetStrParam("DWG_FROM_TELEREG"), rbValues.Length - 1);

                                found = true;
                            }
                        }

                        // When no key matches, SetXRecordData isn't called and the record keeps
                        // whatever data it had.
                        if(found)
                            xrecord.SetXRecordData(rbTypes, rbValues);

                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Stores the values of data in the LTC XRecord of the active document. Every key
        /// contributes one text entry holding only its value, in GetKeys order, so a reader must
        /// know that order to tell the values apart. With no keys, the record data is set from two
        /// empty arrays.
        /// </summary>
        public override void SetLTCXData(DataMap data)
        {
            try
            {
                Dictionary dictionary = null;

                // Document is switched to the active document here, which affects later calls that
                // use Document.
                Document = App.ActiveDocument;

                try
                {
                    dictionary = Document.Dictionaries.Item("IxdeRoTELE");
                }
                catch (Exception ex)
                {

                }

                if (dictionary == null)
                {
                    dictionary = Document.Dictionaries.Add("IxdeRoTELE");
                }

                if (dictionary != null)
                {
                    XRecord xrecord = null;
                    try
                    {
                        xrecord = dictionary.Item("LTC") as XRecord;
                    }
                    catch (Exception ex)
                    {

                    }
                    if (xrecord == null)
                    {
                        xrecord = dictionary.AddXRecord("LTC");
                    }
                    if (xrecord != null)
                    {
                        short rbType = 1;
                        short[] rbTypes = new short[0];
                        object[] rbValues = new object[0];

                        foreach (string s in data.GetKeys())
                        {
                         
                                Array.Resize(ref rbTypes, rbTypes.Length + 1);
                                Array.Resize(ref rbValues, rbValues.Length + 1);

                                rbTypes.SetValue(rbType, rbTypes.Length - 1);
                                // Only the value is stored, without its key; GetStrParam supplies
                                // the text form.
                                rbValues.SetValue(data.GetStrParam(s), rbValues.Length - 1);

                        }

                            xrecord.SetXRecordData(rbTypes, rbValues);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Performs the same lookup as ConnectToComHost, but shows message boxes first: the number
        /// of registered applications with each one's process id, then the number of matches. It
        /// then returns the first match or null.
        /// </summary>
        public static IntelliCAD.Application ConnectToComHost_Not_In_Use(int processId)
        {
            Dictionary<string, List<object>> activeObjectsList = IntellicadDotNetLoader.RunObjectsTable.GetActiveObjectsList("intellicad");

            if (activeObjectsList == null)
            {
                MessageBox.Show(" activeObjectsList = null ");
                return null;
            }

            IntelliCAD.Application[] apps = activeObjectsList.SelectMany(pair => pair.Value).OfType<IntelliCAD.Application>().ToArray();

            foreach (IntelliCAD.Application application in apps)
            {
                MessageBox.Show(apps.Length.ToString() + " " + application.ProcessID.ToString() + " " + processId.ToString());
            }

            IntelliCAD.Application[] matchingApps = activeObjectsList.SelectMany(pair => pair.Value).OfType<IntelliCAD.Application>()
                .Where(app => CheckProcessId(app, processId)).ToArray();

            MessageBox.Show(matchingApps.Length.ToString() + " " + processId.ToString());
            return matchingApps.FirstOrDefault();
        }

        /// <summary>
        /// Flattens the object lists returned for the intellicad filter, keeps the
        /// IntelliCAD.Application objects, and returns the first one whose process id matches. It
        /// returns null when the table gives no list or nothing matches, and a processId of 0
        /// accepts any application.
        /// </summary>
        public static IntelliCAD.Application ConnectToComHost(int processId)
        {

            Dictionary<string, List<object>> activeObjectsList = IntellicadDotNetLoader.RunObjectsTable.GetActiveObjectsList("intellicad");

            if (activeObjectsList == null)
            {
                return null;
            }
            else
                return activeObjectsList.SelectMany(pair => pair.Value).OfType<IntelliCAD.Application>()
                    .Where(app => CheckProcessId(app, processId)).FirstOrDefault();
        }
        

        /// <summary>
        /// Collects child window handles of parent through EnumChildWindows. The result list is
        /// handed to the native callback as an IntPtr through a GCHandle, which is freed in finally
        /// even if enumeration throws.
        /// </summary>
        public static List<IntPtr> GetChildWindows(IntPtr parent)
        {
            List<IntPtr> result = new List<IntPtr>();
            GCHandle listHandle = GCHandle.Alloc(result);
            try
            {
                // The delegate is held in a local for the whole synchronous EnumChildWindows call,
                // which keeps it from being collected while native code calls it.
                WindowsInterop.Win32Callback childProc = new WindowsInterop.Win32Callback(EnumWindow);
                WindowsInterop.User32.EnumChildWindows(parent, childProc, GCHandle.ToIntPtr(listHandle));
            }
            finally
            {
                if (listHandle.IsAllocated)
                    listHandle.Free();
            }
            return result;
        }
        /// <summary>
        /// Callback for each window: recovers the list from the GCHandle, adds the handle, and
        /// returns true to keep the enumeration going.
        /// </summary>
        private static bool EnumWindow(IntPtr handle, IntPtr pointer)
        {
            GCHandle gch = GCHandle.FromIntPtr(pointer);
            List<IntPtr> list = gch.Target as List<IntPtr>;
            if (list == null)
            {
                throw new InvalidCastException("GCHandle Target could not be cast as List<IntPtr>");
            }
            list.Add(handle);
            return true;
        }

        /// <summary>
        /// Passes IntPtr.Zero as parent to enumerate root windows, then keeps those whose owning
        /// process id, taken from GetWindowThreadProcessId, equals pid.
        /// </summary>
        private static List<IntPtr> GetRootWindowsOfProcess(int pid)
        {
            List<IntPtr> rootWindows = GetChildWindows(IntPtr.Zero);
            List<IntPtr> procRootWindows = new List<IntPtr>();
            foreach (IntPtr hWnd in rootWindows)
            {
                uint lpdwProcessId;
                WindowsInterop.User32.GetWindowThreadProcessId(hWnd, out lpdwProcessId);
                if (lpdwProcessId == pid)
                    procRootWindows.Add(hWnd);
            }

            return procRootWindows;
        }
        /// <summary>
        /// processId 0 acts as a wildcard that matches any application; any other value must equal
        /// the application's ProcessID.
        /// </summary>
        private static bool CheckProcessId(IntelliCAD.Application app, int processId)
        {
            return processId == 0 || app.ProcessID == processId;
        }

        /// <summary>
        /// Opens the drawing, ensures the three text styles exist through GetTextStyleList, then
        /// saves and closes it with FILEDIA set to 0. GetTextStyleList works on App.ActiveDocument,
        /// so the styles land in whichever document is active after the Open.
        /// </summary>
        public override void AddTextStyle(string drawingfilename)
        {
            Document = (Document)App.Documents.Open(drawingfilename, false);
            GetTextStyleList();
            Document.SetVariable("FILEDIA", 0);
            Document.Save();
            Document.Close(true, drawingfilename);
        }
        /// <summary>
        /// Returns the non-empty text style names of the active document. Before returning, it adds
        /// Arial (arial.ttf), Isocp (isocp.shx) and Isocp2 (isocp2.shx) with height 0 when a style
        /// of that name is missing, and appends the added names to the list. It uses _app directly,
        /// so it returns an empty list rather than reconnecting when no host is cached.
        /// </summary>
        public override List<string> GetTextStyleList()
        {
            List<string> list = new List<string>();
            if (_app == null)
            {
                return list;
            }
            // Styles are read from the active document, which may differ from Document.
            TextStyles textStyles = _app.ActiveDocument.TextStyles;

        
            for (int i = 0; i < textStyles.Count; i++)
            {
                TextStyle textStyle = textStyles.Item(i);
                if (textStyle.Name != null && textStyle.Name != string.Empty)
                {
                    list.Add(textStyle.Name);
                }
            }

            // The existence check ignores case, so a drawing that already has ARIAL gets no second
            // Arial style.
            if (list.Where(s => s.ToLower() == "arial").ToArray().Length == 0)
            {
                // The new style gets the named font file and height 0; the name appended is the
                // one the style object reports.
                TextStyle ts = (TextStyle)textStyles.Add("Arial");
                ts.FontFile = "arial.ttf";
                ts.Height = 0D;
                list.Add(ts.Name);
            }

            if (list.Where(s => s.ToLower() == "isocp").ToArray().Length == 0)
            {
                TextStyle ts = (TextStyle)textStyles.Add("Isocp");
                ts.FontFile = "isocp.shx";
                ts.Height = 0D;
                list.Add(ts.Name);
            }

            if (list.Where(s => s.ToLower() == "isocp2").ToArray().Length == 0)
            {
                TextStyle ts = (TextStyle)textStyles.Add("Isocp2");
                ts.FontFile = "isocp2.shx";
                ts.Height = 0D;
                list.Add(ts.Name);
            }

            return list;
        }
        /// <summary>
        /// With no host connection, returns true when the running object table lists more than one
        /// entry for the intellicad filter and false otherwise, and changes nothing. With a host,
        /// it ensures the text styles and appends GblVal.AppPath, after a semicolon, to each of
        /// eight search path preferences that don't already contain it.
        /// </summary>
        public override bool AddSupportPath()
        {
            try
            {
                if (App == null)
                {
                    Dictionary<string, List<object>> activeObjectsList = IntellicadDotNetLoader.RunObjectsTable.GetActiveObjectsList("intellicad");

                    if (activeObjectsList != null && activeObjectsList.Count > 1)
                    {
                        return true;
                    }
                    else
                        return false;
                }

                IntelliCAD.Application application = App;

                GetTextStyleList();

                // Contains is a case-sensitive substring test, so a longer folder name that starts
                // with AppPath counts as present. For example, with AppPath C:\App and a
                // BlockFilePath of C:\AppData, nothing is appended.
                if (!application.Preferences.Files.BlockFilePath.Contains(GblVal.AppPath))
                {
                    application.Preferences.Files.BlockFilePath = application.Preferences.Files.BlockFilePath + ";" + GblVal.AppPath;
                }
                if (!application.Preferences.Files.ColorBookPath.Contains(GblVal.AppPath))
                {
                    application.Preferences.Files.ColorBookPath = application.Preferences.Files.ColorBookPath + ";" + GblVal.AppPath;
                }
                if (!application.Preferences.Files.DrawingFilePath.Contains(GblVal.AppPath))
                {
                    application.Preferences.Files.DrawingFilePath = application.Preferences.Files.DrawingFilePath + ";" + GblVal.AppPath;
                }
                if (!application.Preferences.Files.FontFilePath.Contains(GblVal.AppPath))
                {
                    application.Preferences.Files.FontFilePath = application.Preferences.Files.FontFilePath + ";" + GblVal.AppPath;
                }
                if (!application.Preferences.Files.HelpFilePath.Contains(GblVal.AppPath))
                {
                    application.Preferences.Files.HelpFilePath = application.Preferences.Files.HelpFilePath + ";" + GblVal.AppPath;
                }
                if (!application.Preferences.Files.LogFilePath.Contains(GblVal.AppPath))
                {
                    application.Preferences.Files.LogFilePath = application.Preferences.Files.LogFilePath + ";" + GblVal.AppPath;
                }
                if (!application.Preferences.Files.PrintOutputPath.Contains(GblVal.AppPath))
                {
                    application.Preferences.Files.PrintOutputPath = application.Preferences.Files.PrintOutputPath + ";" + GblVal.AppPath;
                }
                if (!application.Preferences.Files.PrintStylePath.Contains(GblVal.AppPath))
                {
                    application.Preferences.Files.PrintStylePath = application.Preferences.Files.PrintStylePath + ";" + GblVal.AppPath;
                }
            }
            catch (Exception ex)
            {
                // Any COM failure is shown and reported as false; path changes made before the
                // failure stay in place.
                System.Windows.Forms.MessageBox.Show("Error AddSupportPath(object) "  +ex.Message + " " + ex.StackTrace);
                return false;
            }
            return true;

        }

        /// <summary>
        /// The command is sent to App.ActiveDocument's command line as given, without quoting or a
        /// trailing newline added.
        /// </summary>
        public override void RunCommand(string command)
        {
            App.ActiveDocument.SendCommand(command);
        }

        /// <summary>
        /// Opens the drawing and classifies it by its blocks. A block insert whose lower-cased name
        /// is in blocknamelist gives Tele; a stamp block, or an attribute tag from
        /// telestampattributenames, gives TeleReg. Model space is checked first, then each
        /// non-model layout. Failing that, a TeleRegImported XRecord entry containing
        /// dwg_from_telereg|yes gives TeleReg, and anything else or any error gives UnKnown.
        /// </summary>
        public override DrawingType GetDrawingType(string filename, string[] blocknamelist)
        {
            bool error = false;
            // The opened drawing is kept in the local d, not in Document, so this method leaves
            // Document unchanged.
            Document d = (Document)App.Documents.Open(filename, false);

            object DataTypes = new object[0];
            object Data = new object[0];

            List<string> stampers = new List<string>();
            stampers.Add(@"stämpel_övriga_stående".ToLower());
            stampers.Add(@"stämpel_övriga5".ToLower());
            stampers.Add(@"stämpel_panelkort_liggande".ToLower());
            stampers.Add(@"te_blankett".ToLower());
            stampers.Add(@"te_bl31".ToLower());

            // Attribute tags are lower-cased before lookup, so these lower-case names match tags
            // in any letter case.
            string[] telestampattributenames = new string[] { "rad1", "rad2", "rad4", "dok_typ", "dok_nr", "revindering", "ort", "tele", "rit", "datum", "gransk", "arb.nr.", "rev", "dwg-fil", "plottad" };
            
            DrawingType type;
            try
            {
                for (int i = 0; i < d.ModelSpace.Count; i++)
                {

                    IntelliCAD.Entity entity = (IntelliCAD.Entity)d.ModelSpace.Item(i);

                    if (entity.EntityName == "BlockInsert")
                    {
                        // Block names are lower-cased before the lookup, so blocknamelist must
                        // hold lower-case names to match. For one block, the Tele check runs
                        // before the stamp and attribute checks, and the first qualifying block in
                        // iteration order decides the result.
                        if (blocknamelist.Contains(((BlockInsert)entity).Name.ToLower()))
                        {
                            GblVal.AppendLog("check drawing type DrawingType.Tele");
                            
                            // Returning from inside try still runs the finally block, so the
                            // drawing is closed without saving on these early returns too.
                            return DrawingType.Tele;
                        }

                        if (stampers.Contains(((BlockInsert)entity).Name.ToLower()))
                        {
                            GblVal.AppendLog("check drawing type DrawingType.Telereg");
                            
                            return DrawingType.TeleReg;
                        }

                        BlockInsert blockentity = entity as BlockInsert;

                        if (blockentity.HasAttributes)
                        {
                            IntelliCAD.Attributes attrs = blockentity.GetAttributes();

                            for (int k = 0; k < attrs.Count; k++)
                            {
                                IntelliCAD.Attribute attr = attrs.Item(k);

                                if (telestampattributenames.Contains(attr.TagString.ToLower()))
                                {
                                    return DrawingType.TeleReg;
                                }
                            }
                        }
                    }
                }

                // Layouts whose name contains model, in any case, are skipped. Each other layout
                // is activated and TILEMODE set to 0 before its paper space is scanned, and these
                // changes are discarded by the close without saving.
                foreach (Layout lay in d.Layouts)
                {
                    if (lay.Name.ToLower().Contains("model"))
                    { }
                    else
                    {
                        d.ActiveLayout = lay;
                        object tilemodev = d.GetVariable("TILEMODE");

                        d.SetVariable("TILEMODE", 0);

                        for (int j = 0; j < d.PaperSpace.Count; j++)
                        {
                            IntelliCAD.Entity paperspace_entity = (IntelliCAD.Entity)d.PaperSpace.Item(j);

                            if (paperspace_entity.EntityName == "BlockInsert")
                            {
                                if (blocknamelist.Contains(((BlockInsert)paperspace_entity).Name.ToLower()))
                                {
                                    GblVal.AppendLog("check drawing type DrawingType.Tele");
                                    
                                    return DrawingType.Tele;

                                }

                                if (stampers.Contains(((BlockInsert)paperspace_entity).Name.ToLower()))
                                {
                                    GblVal.AppendLog("check drawing type DrawingType.Telereg");
                                    
                                    return DrawingType.TeleReg;

                                }

                                BlockInsert blockentity = paperspace_entity as BlockInsert;

                                if (blockentity.HasAttributes)
                                {
                                    IntelliCAD.Attributes attrs = blockentity.GetAttributes();

                                    for (int k = 0; k < attrs.Count; k++)
                                    {
                                        IntelliCAD.Attribute attr = attrs.Item(k);

                                        if (telestampattributenames.Contains(attr.TagString.ToLower()))
                                        {
                                            return DrawingType.TeleReg;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }



                /// check if XDATA exist
                IntelliCAD.Dictionary dictionary = null;
                // Item throws for a missing dictionary or record. Those exceptions are swallowed
                // and Data stays the empty array set above, which classifies as UnKnown.
                try
                {
                    dictionary = d.Dictionaries.Item("IxdeRoTELE");
                }
                catch (Exception ex)
                {

                }
                if (dictionary != null)
                {
                    IntelliCAD.XRecord xrecord = null;
                    try
                    {
                        xrecord = dictionary.Item("TeleRegImported") as IntelliCAD.XRecord;
                    }
                    catch (Exception ex)
                    {

                    }
                    if (xrecord != null)
                    {
                        // The XRecord values land in Data, which is tested after the document has
                        // been closed.
                        xrecord.GetXRecordData(out DataTypes, out Data);
                    }

                }

            }
            catch (Exception ex)
            {
                error = true;
            }
           
            finally
            {
                // Runs on success, on error and on early return alike: FILEDIA is set to 0 and the
                // document is closed without saving.
                d.SetVariable("FILEDIA", 0);
                ((IntelliCAD.IIcadDocument)d).Close(false, "");
            }


            // An exception anywhere in the scan gives UnKnown, even if the XRecord check would
            // have matched. Otherwise the values are lower-cased and searched for
            // dwg_from_telereg|yes, the entry SetXData writes when DWG_FROM_TELEREG is yes.
            if (error)
            {
                type = DrawingType.UnKnown;
            }
            else if (((Object[])Data).Where(s => s.ToString().ToLower().Contains("dwg_from_telereg|yes")).ToArray().Length != 0)
            {
                type = DrawingType.TeleReg;
            }
            else
            { type = DrawingType.UnKnown; }

            return type;
        }
        private void callback(IAsyncResult ar)
        { }
        /// <summary>
        /// Delegate with the same signature as UpdateAttributesByTeigha.
        /// </summary>
        private delegate void AsyncUpdateAttributesByTeigha(DataMap dwgdata, string filename);
        

        /// <summary>
        /// Rewrites attributes directly in the DWG file through a Teigha Database. It works first
        /// in model space, then in the block of each layout in the layout dictionary, using the
        /// same BLANKETTYP and STYCKLISTA KLASS B value rules as the COM path. Only tags present in
        /// dwgdata are changed, the file is then saved over itself, and nothing happens when the
        /// file doesn't exist.
        /// </summary>
        public void UpdateAttributesByTeigha(DataMap dwgdata, string filename)
        {
            MessageBox.Show(IcAp.DocumentManager.MdiActiveDocument.Name);
            using (Teigha.Runtime.Services services = new Teigha.Runtime.Services())
            {


                using (Database TempDB = new Database(false, false)) // buildDefaultDrawing:=false
                {
                    if (File.Exists(filename))
                    {
                        TempDB.ReadDwgFile(filename, FileShare.ReadWrite, true, null);

                        TransactionManager tm = TempDB.TransactionManager;

                        using (Transaction myT = tm.StartTransaction())
                        {
                            using (BlockTable otherBlockTable = (BlockTable)tm.GetObject(TempDB.BlockTableId, Teigha.DatabaseServices.OpenMode.ForRead))
                            {
                                using (BlockTableRecord otherMsBlockTableRecord = (BlockTableRecord)tm.GetObject(otherBlockTable[BlockTableRecord.ModelSpace], Teigha.DatabaseServices.OpenMode.ForRead))
                                {
                                    foreach (ObjectId id in otherMsBlockTableRecord)
                                    {
                                        // Entities are opened for write, with erased ones excluded
                                        // and those on locked layers forced open.
                                        using (Teigha.DatabaseServices.Entity entity = (Teigha.DatabaseServices.Entity)tm.GetObject(id, Teigha.DatabaseServices.OpenMode.ForWrite, false, true))
                                        {
                                            if (entity.GetRXClass().Name == "AcDbBlockReference")
                                            {
                                                BlockReference block = entity as BlockReference;
                                                AttributeCollection attsOrdinary = block.AttributeCollection;

                                                foreach (ObjectId AttrId in attsOrdinary)
                                                {
                                                    try
                                                    {
                                                        AttributeReference att = (AttributeReference)tm.GetObject(AttrId, Teigha.DatabaseServices.OpenMode.ForWrite);

                                                        // Only the tag decides here; stamp block names are
                                                        // not consulted, unlike in ImportDrawing.
                                                        if (dwgdata.GetKeys().Contains(att.Tag))
                                                        {
                                                            string textvalue = string.Empty;

                                                            if (att.Tag.ToLower().Trim() != "blankettyp" || dwgdata.GetStrParam(att.Tag).ToUpper().Contains("BLANKETT") ||
                                                 dwgdata.GetStrParam(att.Tag).ToUpper().Contains("DRIFT") || dwgdata.GetStrParam(att.Tag).ToUpper().Contains("ANLÄGGNINGSINTYG DATANÄT"))
                                                            {
                                                                textvalue = dwgdata.GetStrParam(att.Tag);
                                                            }
                                                            else
                                                            {
                                                                string tagvalue = dwgdata.GetStrParam(att.Tag);
                                                                string[] firstword = tagvalue.Split(new char[] { ' ' });
                                                                textvalue = firstword.First();
                                                            }

                                                            if(dwgdata.GetStrParam(att.Tag).ToUpper().Contains("STYCKLISTA KLASS B"))
                                                            {
                                                                att.TextString = "STYCKLISTA Klass B";
                                                            }
                                                            else{
                                                                att.TextString = textvalue;
                                                            }

                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        System.Windows.Forms.MessageBox.Show(ex.Message + " " + ex.StackTrace);
                                                    }
                                                }

                                            }

                                        }
                                    }
                                }
                            }

                            // Second pass: each layout's block table record is reached through the
                            // layout dictionary. Block references in records flagged IsLayout get
                            // the same treatment, which extends the update to attributes in paper
                            // space.
                            DBDictionary layoutDict = (DBDictionary)myT.GetObject(TempDB.LayoutDictionaryId, Teigha.DatabaseServices.OpenMode.ForRead);
                            foreach (DBDictionaryEntry item in layoutDict)
                            {
                                System.Collections.DictionaryEntry dictEntry = (System.Collections.DictionaryEntry)item;
                                Teigha.DatabaseServices.Layout layout = (Teigha.DatabaseServices.Layout)myT.GetObject((ObjectId)dictEntry.Value, Teigha.DatabaseServices.OpenMode.ForRead);

                                BlockTableRecord br = (BlockTableRecord)myT.GetObject(layout.BlockTableRecordId, Teigha.DatabaseServices.OpenMode.ForRead);

                                if (br.IsLayout)
                                {
                                    BlockTableRecordEnumerator btrEnumerator = br.GetEnumerator();
                                    while (btrEnumerator.MoveNext())
                                    {
                                        using (Teigha.DatabaseServices.Entity entity2 = (Teigha.DatabaseServices.Entity)myT.GetObject(btrEnumerator.Current, Teigha.DatabaseServices.OpenMode.ForWrite))
                                        {
                                            // Uses an is type test rather than the runtime class
                                            // name used in the model-space pass.
                                            if (entity2 is BlockReference)
                                            {
                                                BlockReference block = (BlockReference)entity2;
                                                AttributeCollection attsOrdinary = block.AttributeCollection;

                                                foreach (ObjectId AttrId in attsOrdinary)
                                                {
                                                    try
                                                    {
                                                        AttributeReference att = (AttributeReference)tm.GetObject(AttrId, Teigha.DatabaseServices.OpenMode.ForWrite);

                                                        if (dwgdata.GetKeys().Contains(att.Tag))
                                                        {

                                                            string textvalue = string.Empty;

                                                            if (att.Tag.ToLower().Trim() != "blankettyp" || dwgdata.GetStrParam(att.Tag).ToUpper().Contains("BLANKETT") ||
                                        dwgdata.GetStrParam(att.Tag).ToUpper().Contains("DRIFT") || dwgdata.GetStrParam(att.Tag).ToUpper().Contains("ANLÄGGNINGSINTYG DATANÄT"))
                                                            {
                                                                textvalue = dwgdata.GetStrParam(att.Tag);
                                                            }
                                                            else
                                                            {
                                                                string tagvalue = dwgdata.GetStrParam(att.Tag);
                                                                string[] firstword = tagvalue.Split(new char[] { ' ' });
                                                                textvalue = firstword.First();
                                                            }
                                                            if (dwgdata.GetStrParam(att.Tag).ToUpper().Contains("STYCKLISTA KLASS B"))
                                                            {
                                                                att.TextString = "STYCKLISTA Klass B";
                                                            }
                                                            else
                                                            {
                                                                att.TextString = textvalue; 
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        System.Windows.Forms.MessageBox.Show(ex.Message + " " + ex.StackTrace);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // A single Commit after both passes keeps every attribute change made
                            // in the transaction.
                            myT.Commit();
                        }


                        // CloseInput(true) pulls the rest of the file into memory and releases it,
                        // so SaveAs can write the AC1027 file over the same path.
                        TempDB.CloseInput(true);
                        TempDB.SaveAs(filename, DwgVersion.AC1027);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the non-empty linetype names of the active document in collection order; nothing
        /// is added.
        /// </summary>
        public override List<string> GetLineTypeList()
        {
            List<string> list = new List<string>();

            Linetypes linetypes = App.ActiveDocument.Linetypes;

            for (int i = 0; i < linetypes.Count; i++)
            {
                Linetype linetype = linetypes.Item(i);
                if (linetype.Name != null && linetype.Name != string.Empty)
                {
                    list.Add(linetype.Name);
                }
            }

            return list;
        }
        /// <summary>
        /// Finds the entity by handle in the active document, writes sourcevalue into each of its
        /// attributes whose tag matches targettag ignoring case, and then regenerates. The cast
        /// throws InvalidCastException when the handle names an entity that isn't a block insert.
        /// </summary>
        public override void CopyAttribute(string targetHandle, string targettag, string sourcevalue)
        {
            BlockInsert b = (BlockInsert)App.ActiveDocument.HandleToObject(targetHandle);
            if (b != null)
            {
                if (b.HasAttributes)
                {
                    Attributes a = b.GetAttributes();
                    for (int k = 0; k < a.Count; k++)
                    {
                        IntelliCAD.Attribute att = a.Item(k);

                        if (att.TagString.ToLower() == targettag.ToLower())
                        {
                            att.TextString = sourcevalue;
                        }
                    }
                }
            }

            App.ActiveDocument.Regen(WhichViewport.vicAllViewports);
        }

        /// <summary>
        /// Returns the canonical media names that the Model layout of the active document offers
        /// for its current plot device; the Item lookup uses the exact name Model.
        /// </summary>
        public override object GetPaperList()
        {
            return App.ActiveDocument.Layouts.Item("Model").GetCanonicalMediaNames();
        }

        /// <summary>
        /// Sends a LISP expression that loads the .irx module and runs CNETLOAD and
        /// GetPaperSizeList when the module is missing from the (arx) list. When the module is
        /// already loaded, the expression runs nothing. The method returns an empty array in either
        /// case.
        /// </summary>
        public override object GetPaperListByPlotDevice(string plotdevicename)
        {
            App.ActiveDocument.SendCommand("(if (= (member \"netloadcommand_3.05_9.irx\" (arx)) nil) (progn (arxload \"netloadcommand_3.05_9.irx\") " + 
                "(command \"CNETLOAD\") (command \"GetPaperSizeList\"))) ");

            
            return new string[] { };
        }

        /// <summary>
        /// Writes the current time, formatted as year-month-day, two underscores, then hour:minute,
        /// into the first UTSKRIVEN attribute, ignoring case, of each attributed block insert in
        /// every layout of Document. It then regenerates and closes the drawing, saving it under
        /// filename, which is why Plot opens the drawing again afterwards.
        /// </summary>
        private void PlotStamp(string filename)
        {

            for (int i = 0; i < Document.Layouts.Count; i++)
            {
                Layout lay = Document.Layouts.Item(i);

                for (int j = 0; j < lay.Block.Count; j++)
                {
                    BlockInsert blockentity = lay.Block.Item(j) as BlockInsert;

                    if (blockentity != null)
                    {
                        if (blockentity.HasAttributes)
                        {

                            IntelliCAD.Attributes attrs = blockentity.GetAttributes();

                            for (int k = 0; k < attrs.Count; k++)
                            {
                                IntelliCAD.Attribute attr = attrs.Item(k);

                                if (attr.TagString.ToUpper() == "UTSKRIVEN")
                                {
                                    attr.TextString = DateTime.Now.ToString("yyyy-MM-dd__HH:mm");
                                    // break stops after the first UTSKRIVEN attribute of a block,
                                    // so a second one in the same block keeps its text.
                                    break;

                                }
                            }

                        }
                    }
                }

                
            }

            Document.Regen(WhichViewport.vicAllViewports);
            Document.SetVariable("FILEDIA", 0);
            

            Document.Close(true, filename);
        }

        /// <summary>
        /// Stamps the time like PlotStamp, but activates the document whose name equals the file's
        /// name before each layout and before the regen and FILEDIA steps. It saves without
        /// closing.
        /// </summary>
        private void PlotStamp_OLD(string filename)
        {
            App.Documents.Item(new FileInfo(filename).Name).Activate();
            for (int i = 0; i < Document.Layouts.Count; i++)
            {

                App.Documents.Item(new FileInfo(filename).Name).Activate();

                Layout lay = Document.Layouts.Item(i);

                for (int j = 0; j < lay.Block.Count; j++)
                {
                    BlockInsert blockentity = lay.Block.Item(j) as BlockInsert;

                    if (blockentity != null)
                    {
                        if (blockentity.HasAttributes)
                        {

                            IntelliCAD.Attributes attrs = blockentity.GetAttributes();

                            for (int k = 0; k < attrs.Count; k++)
                            {
                                IntelliCAD.Attribute attr = attrs.Item(k);



                                if (attr.TagString.ToUpper() == "UTSKRIVEN")
                                {
                                    attr.TextString = DateTime.Now.ToString("yyyy-MM-dd__HH:mm");
                                    break;
                                }



                            }

                        }
                    }
                }
            }

            App.Documents.Item(new FileInfo(filename).Name).Activate();

            Document.Regen(WhichViewport.vicAllViewports);

            App.Documents.Item(new FileInfo(filename).Name).Activate();

            Document.SetVariable("FILEDIA", 0);
            Document.Save();
        }

        /// <summary>
        /// Picks one of four paper keys. For a TeleReg project it tests the extents width and
        /// height in this order: at least 390 by 270 gives A3 landscape; at least 270 by 390 gives
        /// A3 portrait; 270 to under 300 by 179 to under 190 gives A4 landscape; 179 to under 190
        /// by 270 to under 300 gives A4 portrait. For example, 420 by 297 gives IxdeRoTELEA3mmL and
        /// 185 by 280 gives IxdeRoTELEA4mmP. A size such as 100 by 100 matches none and falls
        /// through to the IxdeRoTELEA4mmL default.
        /// </summary>
        public string GetPaperSize(IxdeRoLayout config, double xvalue, double yvalue)
        {
            if (config.TeleRegProject)
            {
                if (xvalue >= 390 && yvalue >= 270)
                {
                    return "IxdeRoTELEA3mmL";
                }
                if (xvalue >= 270 && yvalue >= 390)
                {
                    return "IxdeRoTELEA3mmP";
                }
                if (xvalue >= 270 && yvalue >= 179 && xvalue < 300 && yvalue < 190)
                {
                    return "IxdeRoTELEA4mmL";
                }
                if (xvalue >= 179 && yvalue >= 270 && xvalue < 190 && yvalue < 300)
                {
                    return "IxdeRoTELEA4mmP";
                }
            }
            else
            {
                // find current_layout
                Layout currentLayout = Document.ActiveLayout;
                // find model layout
                Layout modelLayout = null;

                // Otherwise the model layout is made active and model-space block names are
                // matched. The first known frame name returns at once, leaving the model layout
                // active; only when none matches is the previous layout restored before the
                // default is returned.
                for (int i = 0; i < Document.Layouts.Count; i++)
                {
                    if (Document.Layouts.Item(i).Name.ToLower().StartsWith("model"))
                    {
                        modelLayout = Document.Layouts.Item(i);
                        break;
                    }
                }
                // Set ActiveLayout to model

                Document.ActiveLayout = modelLayout;

                foreach (IntelliCAD.Entity model_entity in Document.ModelSpace)
                {
                    BlockInsert entity = model_entity as BlockInsert;
                    if (entity != null)
                    {
                        // Names are trimmed and lower-cased before matching, so a block named "
                        // RITRAM A4S" matches ritram a4s and gives IxdeRoTELEA4mmP.
                        switch (entity.Name.ToLower().Trim())
                        {
                            case "ritram a3l": return "IxdeRoTELEA3mmL";
                            case "ritram a4l": return "IxdeRoTELEA4mmL";
                            case "ritram a4s": return "IxdeRoTELEA4mmP";
                            case "ritram a4s2": return "IxdeRoTELEA4mmP";
                            case "m_s1gs": return "IxdeRoTELEA4mmP";
                            case "a4l": return "IxdeRoTELEA4mmL";
                        }
                    }
                }

                Document.ActiveLayout = currentLayout;
            }

            return "IxdeRoTELEA4mmL";
        }

        /// <summary>
        /// Model-space-only form of the frame-name lookup, with no layout switching and no m_s1gs
        /// case. The first known name decides, and IxdeRoTELEA4mmL is returned otherwise.
        /// </summary>
        public string GetPaperSize_OLD()
        {
            for (int i = 0; i < Document.ModelSpace.Count; i++)
            {
                BlockInsert block = Document.ModelSpace.Item(i) as BlockInsert;
                if (block != null)
                {
                    switch (block.Name.ToLower().Trim())
                    {
                        case "ritram a3l": return "IxdeRoTELEA3mmL";
                        case "ritram a4l": return "IxdeRoTELEA4mmL";
                        case "ritram a4s": return "IxdeRoTELEA4mmP";
                        case "ritram a4s2": return "IxdeRoTELEA4mmP";
                        case "a4l": return "IxdeRoTELEA4mmL";
                    }
                }
            }

            return "IxdeRoTELEA4mmL";
        }

        /// <summary>
        /// Opens the drawing, optionally stamps the print time, sets FILEDIA to 0, and then
        /// branches on PaperArea. For model alone, the model layout is set up and printed here. For
        /// layouts, each non-model layout is handed to PlotLayout. For model &amp; layouts, the
        /// model is plotted through PlotModel before the layouts. Returns the string true, the
        /// joined per-layout results, or a Plot Error string.
        /// </summary>
        public override string Plot(string filename, IxdeRoLayout layoutconfig)
        {
            try
            {
                // Cleared first, so the catch below closes only a drawing this call opened.
                Document = null;
                Document = (Document)App.Documents.Open(filename, false);

                // PlotStamp saves and closes the drawing, so the drawing is opened again before
                // plotting.
                if (layoutconfig.PlotDateTime)
                {
                    // ändra in in ritningsstämpel
                    PlotStamp(filename);

                    Document = (Document)App.Documents.Open(filename, false);
                }

                // The value is saved into the field so that every later close in this method can
                // restore it.
                filediatorestore = Document.GetVariable("FILEDIA");

                Document.SetVariable("FILEDIA", 0);

                Layout layout = null;


                Point extmin;
                Point extmax;

                // PaperArea is compared lower-cased: anything starting with model, other than
                // model & layouts, plots model space by its extents. A value that matches none of
                // the three branches leaves layout null, so the first property set on it below
                // throws and the catch returns a Plot Error string.
                if (layoutconfig.PaperArea.ToLower().StartsWith("model") && layoutconfig.PaperArea.ToLower() != "model & layouts")
                {

                    foreach (Layout lay in Document.Layouts)
                    {
                        if (lay.Name.ToLower().StartsWith("model"))
                        {
                            layout = lay;
                            break;
                        }
                    }
                    Document.ActiveLayout = layout;

                    // The layout to configure is taken from ModelSpace.Layout after the model
                    // layout has been made active.
                    layout = Document.ModelSpace.Layout;
                    layout.PlotType = IntelliCAD.IcPlotType.vicExtents;
                }
                else
                {
                    // Each non-model layout is plotted in turn by PlotLayout on this same open
                    // Document. Each result string, true or an error, becomes one line of the
                    // return value.
                    if (layoutconfig.PaperArea.ToLower() == "layouts")
                    {
                        StringBuilder returnvalue = new StringBuilder();
                        for (int i = 0; i < Document.Layouts.Count; i++)
                        {
                            if (Document.Layouts.Item(i).Name.ToLower().Contains("model"))
                            { }
                            else returnvalue.AppendLine(PlotLayout(filename, layoutconfig, i));
                               
                        }

                        // Once all layouts are plotted, FILEDIA is restored and the drawing is
                        // closed with changes saved.
                        Document.SetVariable("FILEDIA", filediatorestore);

                        Document.Close(true, filename);

                        return returnvalue.ToString();
                    }
                    else if (layoutconfig.PaperArea.ToLower() == "model & layouts")
                    {
                        StringBuilder returnvalue = new StringBuilder();
                        
                        // With PlotFile set, model space goes to a file first through PlotModel.
                        // If that throws, the exception text is added as a line instead of
                        // stopping the run.
                        if (layoutconfig.PlotFile)
                        {
                            try
                            {

                                PlotModel(filename, layoutconfig);

                                
                                returnvalue.AppendLine("true");
                            }
                            catch (Exception ex)
                            {
                                returnvalue.AppendLine(ex.Message + " " + ex.StackTrace);
                            }
                        }

                        // The drawing is closed with changes saved and opened again, with FILEDIA
                        // set to 0, before the layouts are plotted.
                        Document.Close(true, filename);

                        Document = (Document)App.Documents.Open(filename, false);
                        Document.SetVariable("FILEDIA", 0);

                        for (int i = 0; i < Document.Layouts.Count; i++)
                        {
                            // When PlotFile is set, model layouts are skipped because PlotModel
                            // has already plotted model space. Without PlotFile, every layout,
                            // model included, goes through PlotLayout.
                            if (layoutconfig.PlotFile && Document.Layouts.Item(i).Name.ToLower().Contains("model"))
                            { }
                            else returnvalue.AppendLine(PlotLayout(filename, layoutconfig, i));
                        }

                        Document.SetVariable("FILEDIA", filediatorestore);
                        Document.Close(true, filename);

                        return returnvalue.ToString();
                    }
                }


                // Extents give the drawing's size: width is EXTMAX.x minus EXTMIN.x, and height is
                // EXTMAX.y minus EXTMIN.y. A drawing wider than it is tall is rotated 90 degrees;
                // for example, extents from (0,0) to (420,297) give width 420 and height 297, so
                // landscape. The paper switch below may set the rotation again.
                extmin = Document.GetVariable("EXTMIN");
                extmax = Document.GetVariable("EXTMAX");

                string plotorientation = string.Empty;
                double width = extmax.x - extmin.x;
                double height = extmax.y - extmin.y;
                if (extmax.x - extmin.x > extmax.y - extmin.y)
                {
                    plotorientation = "Landscape";
                    layout.PlotRotation = IntelliCAD.IcPlotRotation.vic90degrees;
                }
                else
                {
                    plotorientation = "Portrait";
                    layout.PlotRotation = IntelliCAD.IcPlotRotation.vic0degrees;
                }

                /// PLOT SettingsParameters
                string plotwithstyles = String.Empty;
                plotwithstyles = layoutconfig.PlotWithPlotStyles ? "Yes" : "No";

                layout.PlotWithPlotStyles = layoutconfig.PlotWithPlotStyles;

                string scale = string.Empty;

                // A non-null scale other than custom selects a standard scale. 1:1 is set first,
                // so a string missing from the switch, such as 1:25, leaves 1:1. A null or custom
                // scale uses Numerator:Denominator instead.
                if (layoutconfig.PlotScale != null && layoutconfig.PlotScale.ToLower() != "custom")
                {
                    layout.UseStandardScale = true;

                    layout.StandardScale = IntelliCAD.IcPlotScale.vic1_1;

                    switch (layoutconfig.PlotScale)
                    {
                        case "1:1":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_1;
                            break;
                        case "1:2":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_2;
                            break;
                        case "1:4":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_4;
                            break;
                        case "1:8":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_8;
                            break;
                        case "1:10":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_10;
                            break;
                        case "1:16":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_16;
                            break;
                        case "1:20":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_20;
                            break;
                        case "1:30":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_30;
                            break;
                        case "1:40":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_40;
                            break;
                        case "1:50":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_50;
                            break;
                        case "1:100":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_100;
                            break;
                        case "2:1":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic2_1;
                            break;
                        case "4:1":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic4_1;
                            break;
                        case "8:1":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic8_1;
                            break;
                        case "10:1":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic10_1;
                            break;
                        case "100:1":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic100_1;
                            break;
                    }

                    scale = layoutconfig.PlotScale;

                }
                else
                {
                    layout.SetCustomScale(layoutconfig.Numerator, layoutconfig.Denominator);

                    scale = layoutconfig.Numerator.ToString() + ":" + layoutconfig.Denominator.ToString();
                }

                // FitToScale overrides whichever scale was chosen above.
                if (layoutconfig.FitToScale)
                {
                    scale = "Fit";
                    layout.UseStandardScale = true;
                    layout.StandardScale = IntelliCAD.IcPlotScale.vicToFit;
                }

                // Failures while setting millimetre paper units are ignored.
                try
                {
                    layout.PaperUnits = IntelliCAD.IcPlotPaperUnits.vicMillimeters;
                }
                catch (Exception ex)
                { }

                string plotoffset = string.Empty;
                try
                {
                    plotoffset = layoutconfig.CenterPlot ? "Center" : "0,0";


                    IntelliCAD.Point originpoint = (IntelliCAD.Point)Activator.CreateInstance(System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("8011C117-7E36-11D1-BC5A-0060089608A4")));
                    originpoint.x = 0;
                    originpoint.y = 0;
                    // Without centring, the plot origin is set to (0,0). With centring, the origin
                    // is left as it was and CenterPlot does the positioning.
                    if (!layoutconfig.CenterPlot)
                        layout.PlotOrigin = originpoint;

                    layout.CenterPlot = layoutconfig.CenterPlot;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(" Ln 2416 " + ex.Message + " " + ex.StackTrace);
                }

                string plotstyle = string.Empty;
                try
                {
                    // A PlotStyle that is null or none, ignoring case, leaves the layout's
                    // StyleSheet unchanged.
                    if (layoutconfig.PlotStyle != null && layoutconfig.PlotStyle.ToLower() != "none")
                    {
                        plotstyle = layoutconfig.PlotStyle;
                        layout.StyleSheet = layoutconfig.PlotStyle;
                    }
                    else
                    {
                        plotstyle = ".";
                    }
                }
                catch (Exception ex)
                {
                    plotstyle = ".";
                    MessageBox.Show(ex.Message + " " + ex.StackTrace);
                }

                PlotManager plot = App.PlotManager;

                // The plot manager is told to plot this one layout by name, in one copy.
                plot.SetLayoutsToPlot(new string[] { layout.Name });

                plot.NumberOfCopies = 1;

                // The device named by PlotDevice is assigned here; RefreshPlotDeviceInfo below
                // follows this change before media names are read and a media is set.
                layout.ConfigName = layoutconfig.PlotDevice;

                #region Papperstyp
                Hashtable papersizelist = new Hashtable();

                papersizelist.Add("BLANKETT1", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT2", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT3", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT4", "IxdeRoTELEA3mmL");
                papersizelist.Add("BLANKETT5", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT6", "IxdeRoTELEA4mmP");
                papersizelist.Add("BLANKETT619", "IxdeRoTELEA4mmP");
                papersizelist.Add("BLANKETT7", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT25", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT9", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT10", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT11", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT12", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT13", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT1348K", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT1350T", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT1324F", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT1348F", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT1312ABF", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT1324ABF", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT14", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT15", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT15B", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT16", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT17", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT18", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT20", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT21", "IxdeRoTELEA4mmP");
                papersizelist.Add("BLANKETT22", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETTA4S", "IxdeRoTELEA4mmP");
                papersizelist.Add("BLANKETT30", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT31", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT32", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT34", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT2GS", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT5GS", "IxdeRoTELEA4mmP");
                papersizelist.Add("BLANKETT6GS", "IxdeRoTELEA4mmP");
                papersizelist.Add("BLANKETT7GS", "IxdeRoTELEA4mmP");
                papersizelist.Add("BLANKETT14GS", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT25GS", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT19GS", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETTA4L", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETTA3L", "IxdeRoTELEA3mmL");
                #endregion

                // GetPaperSize's key, lower-cased, picks A3 or A4 and sets the rotation again: L
                // keys get 90 degrees and P keys get 0. For a TeleReg project with extents 420 by
                // 297, the key is IxdeRoTELEA3mmL, giving A3 at 90 degrees. A key outside the four
                // cases leaves media and rotation as set earlier, and errors are shown without
                // stopping the plot.
                try
                {
                    layout.RefreshPlotDeviceInfo();
                    object medianames = layout.GetCanonicalMediaNames();

                    switch(GetPaperSize(layoutconfig, width, height).ToLower())
                    {
                        case "ixderotelea3mml":
                            layout.CanonicalMediaName = "A3";
                            layout.PlotRotation = IntelliCAD.IcPlotRotation.vic90degrees;
                            break;
                        case "ixderotelea3mmp":
                            layout.CanonicalMediaName = "A3";
                            layout.PlotRotation = IntelliCAD.IcPlotRotation.vic0degrees;
                            break;
                        case "ixderotelea4mml":
                            layout.CanonicalMediaName = "A4";
                            layout.PlotRotation = IntelliCAD.IcPlotRotation.vic90degrees;
                            break;
                        case "ixderotelea4mmp":
                            layout.CanonicalMediaName = "A4";
                            layout.PlotRotation = IntelliCAD.IcPlotRotation.vic0degrees;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Ln 2410 " + ex.Message + " " + ex.StackTrace);
                }

                /// IxdeRo PDF Writer new value - inställning in IxdeRo PDF Writer use last file name
                /// Set OutPutDirectory and Filename Before PlotToDevice
                DLLWraper.WriteValue(Microsoft.Win32.Registry.CurrentUser, @"SOFTWARE\IxdeRo PDF Writer", "BypassSaveAs", "1");

                // Before printing, BypassSaveAs is set to 1 under the PDF writer's registry key.
                // For file output, the target path is also written there as OutputFile. Both
                // branches call PrintToDevice, so the file path is passed through that registry
                // value, not as an argument.
                if (layoutconfig.PlotFile)
                {
                    string oldfile = new FileInfo(filename).Name;
                    FileInfo originalfile = new FileInfo(filename);
                    string fileext = string.Empty;
                    // The extension comes from the first of pdf, jpg, png and xps found in the
                    // lower-cased device name, tested in that order; a device name containing none
                    // of them gets no extension.
                    if (layoutconfig.PlotDevice.ToLower().Contains("pdf"))
                    { fileext = ".pdf"; }
                    else if (layoutconfig.PlotDevice.ToLower().Contains("jpg"))
                    { fileext = ".jpg"; }
                    else if (layoutconfig.PlotDevice.ToLower().Contains("png"))
                    { fileext = ".png"; }
                    else if (layoutconfig.PlotDevice.ToLower().Contains("xps"))
                    { fileext = ".xps"; }

                    FileInfo f = null;

                    // The file name is PlotToFolder, then the drawing file name minus its last
                    // four characters, then a suffix and the extension. For A12.dwg and a pdf
                    // device, model space gives A12.pdf, or A12-modell.pdf when StrukturForFilnamn
                    // is both checked and enabled. A layout named Sheet1 gives A12-Sheet1.pdf.
                    if (layout.Name.ToLower().StartsWith("model"))
                    {
                        if (layoutconfig.StrukturForFilnamnIsChecked && layoutconfig.StrukturForFilnamnIsEnabled)
                        {
                            f = new FileInfo(layoutconfig.PlotToFolder + "\\" + oldfile.Substring(0, oldfile.Length - 4) + "-modell" + fileext);
                        }
                        else
                        {
                            f = new FileInfo(layoutconfig.PlotToFolder + "\\" + oldfile.Substring(0, oldfile.Length - 4) + fileext);
                        }
                    }
                    else
                        f = new FileInfo(layoutconfig.PlotToFolder + "\\" + oldfile.Substring(0, oldfile.Length - 4) + "-" + layout.Name + fileext);

                    DLLWraper.WriteValue(Microsoft.Win32.Registry.CurrentUser, @"SOFTWARE\IxdeRo PDF Writer", "OutputFile", f);

                    plot.PrintToDevice();
                }
                else
                {
                    plot.PrintToDevice();
                }

                // FILEDIA is restored, then the drawing is closed with changes saved under
                // filename, so the layout settings made here are kept in the file.
                Document.SetVariable("FILEDIA", filediatorestore);
                Document.Close(true, filename);

                return "true";
            }
            catch (Exception ex)
            {
                if (Document != null)
                    Document.Close(true, filename);

                GblVal.AppendLog("Ln 2374 " + ex.Message + " " + ex.StackTrace);
                return ("Plot Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns false for any device name.
        /// </summary>
        public override bool IsPlotToFile(string plotdevicename)
        {
            return false;
        }
        /// <summary>
        /// Sets up and prints the layout at layoutindex of the already open Document with the same
        /// rules as Plot, but leaves opening, FILEDIA and closing to the caller. Errors are logged
        /// and returned as a Plot Error string rather than thrown, so Plot can gather one result
        /// per layout.
        /// </summary>
        public string PlotLayout(string filename, IxdeRoLayout layoutconfig, int layoutindex)
        {
            try
            {
                Layout layout = null;

                Document.ActiveLayout = Document.Layouts.Item(layoutindex);

                // The layout object is taken from PaperSpace after activation, so it is the layout
                // just made active.
                layout = Document.PaperSpace.Layout;
                layout.PlotType = IntelliCAD.IcPlotType.vicExtents;

                // EXTMIN and EXTMAX are read after the layout is activated, so they are taken in
                // that layout's space.
                Point extmin = Document.GetVariable("EXTMIN");
                Point extmax = Document.GetVariable("EXTMAX");

                string plotorientation = string.Empty;
                double width = extmax.x - extmin.x;
                double height = extmax.y - extmin.y;
                if (extmax.x - extmin.x > extmax.y - extmin.y)
                {
                    plotorientation = "Landscape";
                    layout.PlotRotation = IntelliCAD.IcPlotRotation.vic90degrees;
                }
                else
                {
                    plotorientation = "Portrait";
                    layout.PlotRotation = IntelliCAD.IcPlotRotation.vic0degrees;
                }

                /// PLOT SettingsParameters
                string plotwithstyles = String.Empty;
                plotwithstyles = layoutconfig.PlotWithPlotStyles ? "Yes" : "No";

                layout.PlotWithPlotStyles = layoutconfig.PlotWithPlotStyles;

                string scale = string.Empty;

                // Unlike Plot, no 1:1 default is set first, so a scale string missing from the
                // switch keeps whatever standard scale the layout already had.
                if (layoutconfig.PlotScale != null && layoutconfig.PlotScale.ToLower() != "custom")
                {
                    layout.UseStandardScale = true;

                    switch (layoutconfig.PlotScale)
                    {
                        case "1:1":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_1;
                            break;
                        case "1:2":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_2;
                            break;
                        case "1:4":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_4;
                            break;
                        case "1:8":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_8;
                            break;
                        case "1:10":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_10;
                            break;
                        case "1:16":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_16;
                            break;
                        case "1:20":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_20;
                            break;
                        case "1:30":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_30;
                            break;
                        case "1:40":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_40;
                            break;
                        case "1:50":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_50;
                            break;
                        case "1:100":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_100;
                            break;
                        case "2:1":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic2_1;
                            break;
                        case "4:1":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic4_1;
                            break;
                        case "8:1":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic8_1;
                            break;
                        case "10:1":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic10_1;
                            break;
                        case "100:1":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic100_1;
                            break;
                    }

                    scale = layoutconfig.PlotScale;

                }
                else
                {
                    layout.SetCustomScale(layoutconfig.Numerator, layoutconfig.Denominator);

                    scale = layoutconfig.Numerator.ToString() + ":" + layoutconfig.Denominator.ToString();
                }

                if (layoutconfig.FitToScale)
                {
                    scale = "Fit";
                    layout.UseStandardScale = true;
                    layout.StandardScale = IntelliCAD.IcPlotScale.vicToFit;
                }

                try
                {
                    layout.PaperUnits = IntelliCAD.IcPlotPaperUnits.vicMillimeters;
                }
                catch (Exception ex)
                { }

                string plotoffset = string.Empty;
                try
                {
                    plotoffset = layoutconfig.CenterPlot ? "Center" : "0,0";

                    IntelliCAD.Point originpoint = (IntelliCAD.Point)Activator.CreateInstance(System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("8011C117-7E36-11D1-BC5A-0060089608A4")));
                    originpoint.x = 0;
                    originpoint.y = 0;

                    if (!layoutconfig.CenterPlot)
                        layout.PlotOrigin = originpoint;

                    layout.CenterPlot = layoutconfig.CenterPlot;
                }
                catch (Exception ex)
                { }

                string plotstyle = string.Empty;
                try
                {
                    if (layoutconfig.PlotStyle != null && layoutconfig.PlotStyle.ToLower() != "none")
                    {
                        plotstyle = layoutconfig.PlotStyle;
                        layout.StyleSheet = layoutconfig.PlotStyle;
                    }
                    else
                    {
                        plotstyle = ".";
                    }
                }
                catch (Exception ex)
                {
                    plotstyle = ".";
                    MessageBox.Show(ex.Message + " " + ex.StackTrace);
                }

                PlotManager plot = App.PlotManager;

                plot.SetLayoutsToPlot(new string[] { layout.Name });

                plot.NumberOfCopies = 1;

                // A device name that can't be set is ignored, and the layout keeps its previous
                // device.
                try
                {
                    layout.ConfigName = layoutconfig.PlotDevice;
                }
                catch (Exception ex)
                {}

                #region Papperstyp
                Hashtable papersizelist = new Hashtable();

                papersizelist.Add("BLANKETT1", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT2", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT3", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT4", "IxdeRoTELEA3mmL");
                papersizelist.Add("BLANKETT5", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT6", "IxdeRoTELEA4mmP");
                papersizelist.Add("BLANKETT619", "IxdeRoTELEA4mmP");
                papersizelist.Add("BLANKETT7", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT25", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT9", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT10", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT11", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT12", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT13", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT1348K", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT1350T", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT1324F", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT1348F", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT1312ABF", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT1324ABF", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT14", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT15", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT15B", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT16", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT17", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT18", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT20", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT21", "IxdeRoTELEA4mmP");
                papersizelist.Add("BLANKETT22", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETTA4S", "IxdeRoTELEA4mmP");
                papersizelist.Add("BLANKETT30", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT31", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT32", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT34", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT2GS", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT5GS", "IxdeRoTELEA4mmP");
                papersizelist.Add("BLANKETT6GS", "IxdeRoTELEA4mmP");
                papersizelist.Add("BLANKETT7GS", "IxdeRoTELEA4mmP");
                papersizelist.Add("BLANKETT14GS", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT25GS", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETT19GS", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETTA4L", "IxdeRoTELEA4mmL");
                papersizelist.Add("BLANKETTA3L", "IxdeRoTELEA3mmL");
                #endregion

                try
                {
                    layout.RefreshPlotDeviceInfo();
                    object medianames = layout.GetCanonicalMediaNames();

                    switch (GetPaperSize(layoutconfig, width, height).ToLower())
                    {
                        case "ixderotelea3mml":
                            layout.CanonicalMediaName = "A3";
                            layout.PlotRotation = IntelliCAD.IcPlotRotation.vic90degrees;
                            break;
                        case "ixderotelea3mmp":
                            layout.CanonicalMediaName = "A3";
                            layout.PlotRotation = IntelliCAD.IcPlotRotation.vic0degrees;
                            break;
                        case "ixderotelea4mml":
                            layout.CanonicalMediaName = "A4";
                            layout.PlotRotation = IntelliCAD.IcPlotRotation.vic90degrees;
                            break;
                        case "ixderotelea4mmp":
                            layout.CanonicalMediaName = "A4";
                            layout.PlotRotation = IntelliCAD.IcPlotRotation.vic0degrees;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Ln 3058 " + ex.Message + " " + ex.StackTrace);
                }

                /// IxdeRo PDF Writer new value - inställning in IxdeRo PDF Writer use last file name
                /// Set OutPutDirectory and Filename Before PlotToDevice
                DLLWraper.WriteValue(Microsoft.Win32.Registry.CurrentUser, @"SOFTWARE\IxdeRo PDF Writer", "BypassSaveAs", "1");

                if (layoutconfig.PlotFile)
                {
                    // The output name is built from Document.Name, not from filename: the name
                    // minus its last four characters, plus a hyphen and the layout name. For
                    // A12.dwg, layout Sheet1 and a pdf device, that gives A12-Sheet1.pdf in
                    // PlotToFolder.
                    string oldfile = Document.Name;
                    FileInfo originalfile = new FileInfo(filename);
                    string fileext = string.Empty;
                    if (layoutconfig.PlotDevice.ToLower().Contains("pdf"))
                    { fileext = ".pdf"; }
                    else if (layoutconfig.PlotDevice.ToLower().Contains("jpg"))
                    { fileext = ".jpg"; }
                    else if (layoutconfig.PlotDevice.ToLower().Contains("png"))
                    { fileext = ".png"; }
                    else if (layoutconfig.PlotDevice.ToLower().Contains("xps"))
                    { fileext = ".xps"; }

                    FileInfo f = null;

                    f = new FileInfo(layoutconfig.PlotToFolder + "\\" + oldfile.Substring(0, oldfile.Length - 4) + "-" + layout.Name + fileext);

                    DLLWraper.WriteValue(Microsoft.Win32.Registry.CurrentUser, @"SOFTWARE\IxdeRo PDF Writer", "OutputFile", f);

                    plot.PrintToDevice();
                }
                else
                {
                    plot.PrintToDevice();
                }

                return "true";
            }
            catch (Exception ex)
            {

                GblVal.AppendLog("Ln 2825 " + ex.Message + " " + ex.StackTrace);
                return ("Plot Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Plots model space of the open Document by its extents, taking the media straight from
        /// layoutconfig.PaperSize instead of from GetPaperSize. It plots to a file through
        /// PlotToFile when PlotFile is set, and to the device otherwise. Errors are logged and
        /// rethrown wrapped in a new Exception, which Plot catches and adds to its result.
        /// </summary>
        public void PlotModel(string filename, IxdeRoLayout layoutconfig)
        {
            try
            {
                Layout layout = null;
                foreach (Layout lay in Document.Layouts)
                {
                    if (lay.Name.ToLower().StartsWith("model"))
                    {
                        layout = lay;
                        break;
                    }
                }
                Document.ActiveLayout = layout;

                layout = Document.ModelSpace.Layout;
                layout.PlotType = IntelliCAD.IcPlotType.vicExtents;

                Point extmin = Document.GetVariable("EXTMIN");
                Point extmax = Document.GetVariable("EXTMAX");

                string plotorientation = string.Empty;
                if (extmax.x - extmin.x > extmax.y - extmin.y)
                {
                    plotorientation = "Landscape";
                    layout.PlotRotation = IntelliCAD.IcPlotRotation.vic90degrees;
                }
                else
                {
                    plotorientation = "Portrait";
                    layout.PlotRotation = IntelliCAD.IcPlotRotation.vic0degrees;
                }

                /// PLOT SettingsParameters
                string plotwithstyles = String.Empty;
                plotwithstyles = layoutconfig.PlotWithPlotStyles ? "Yes" : "No";

                layout.PlotWithPlotStyles = layoutconfig.PlotWithPlotStyles;

                string scale = string.Empty;

                if (layoutconfig.PlotScale != null && layoutconfig.PlotScale.ToLower() != "custom")
                {
                    layout.UseStandardScale = true;

                    layout.StandardScale = IntelliCAD.IcPlotScale.vic1_1;

                    switch (layoutconfig.PlotScale)
                    {
                        case "1:1":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_1;
                            break;
                        case "1:2":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_2;
                            break;
                        case "1:4":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_4;
                            break;
                        case "1:8":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_8;
                            break;
                        case "1:10":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_10;
                            break;
                        case "1:16":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_16;
                            break;
                        case "1:20":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_20;
                            break;
                        case "1:30":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_30;
                            break;
                        case "1:40":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_40;
                            break;
                        case "1:50":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_50;
                            break;
                        case "1:100":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic1_100;
                            break;
                        case "2:1":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic2_1;
                            break;
                        case "4:1":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic4_1;
                            break;
                        case "8:1":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic8_1;
                            break;
                        case "10:1":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic10_1;
                            break;
                        case "100:1":
                            layout.StandardScale = IntelliCAD.IcPlotScale.vic100_1;
                            break;
                    }

                    scale = layoutconfig.PlotScale;

                }
                else
                {
                    layout.SetCustomScale(layoutconfig.Numerator, layoutconfig.Denominator);

                    scale = layoutconfig.Numerator.ToString() + ":" + layoutconfig.Denominator.ToString();
                }

                if (layoutconfig.FitToScale)
                {
                    scale = "Fit";
                    layout.UseStandardScale = true;
                    layout.StandardScale = IntelliCAD.IcPlotScale.vicToFit;
                }

                try
                {
                    layout.PaperUnits = IntelliCAD.IcPlotPaperUnits.vicMillimeters;
                }
                catch (Exception ex)
                { }

                string plotoffset = string.Empty;
                try
                {
                    plotoffset = layoutconfig.CenterPlot ? "Center" : "0,0";

                    // No plot origin is set here, whether or not CenterPlot is on.
                    layout.CenterPlot = layoutconfig.CenterPlot;
                }
                catch (Exception ex)
                { }

                string plotstyle = string.Empty;
                try
                {
                    if (layoutconfig.PlotStyle != null && layoutconfig.PlotStyle.ToLower() != "none")
                    {
                        plotstyle = layoutconfig.PlotStyle;
                        layout.StyleSheet = layoutconfig.PlotStyle;
                    }
                    else
                    {
                        plotstyle = ".";
                    }
                }
                catch (Exception ex)
                {
                    plotstyle = ".";
                    MessageBox.Show(ex.Message + " " + ex.StackTrace);
                }



                PlotManager plot = App.PlotManager;

                plot.SetLayoutsToPlot(new string[] { layout.Name });

                plot.NumberOfCopies = 1;

                layout.ConfigName = layoutconfig.PlotDevice;

                layout.CanonicalMediaName = layoutconfig.PaperSize;


                if (layoutconfig.PlotFile)
                {
                    string oldfile = Document.Name; 
                    FileInfo originalfile = new FileInfo(filename);
                    string fileext = string.Empty;
                    if (layoutconfig.PlotDevice.ToLower().Contains("pdf"))
                    { fileext = ".pdf"; }
                    else if (layoutconfig.PlotDevice.ToLower().Contains("jpg"))
                    { fileext = ".jpg"; }
                    else if (layoutconfig.PlotDevice.ToLower().Contains("png"))
                    { fileext = ".png"; }
                    else if (layoutconfig.PlotDevice.ToLower().Contains("xps"))
                    { fileext = ".xps"; }

                    FileInfo f = null;

                    if (layout.Name.ToLower().StartsWith("model"))
                    {
                        f = new FileInfo(layoutconfig.PlotToFolder + "\\" + oldfile.Substring(0, oldfile.Length - 4) + fileext);
                    }
                    else
                        f = new FileInfo(layoutconfig.PlotToFolder + "\\" + oldfile.Substring(0, oldfile.Length - 4) + "-" + layout.Name + fileext);

                    // The file path is passed straight to PlotToFile; this method writes no
                    // registry values.
                    plot.PlotToFile(f.FullName);
                }
                else
                {
                    plot.PrintToDevice();
                }
                
            }
            catch (Exception ex)
            {

                GblVal.AppendLog("Ln 2374 " + ex.Message + " " + ex.StackTrace);
                throw new Exception("Plot Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the drawing, makes GblVal's host services current, then checks the named plot
        /// settings against the current layout of the database held in GblVal.ICADWorkingDatabase.
        /// It returns an error text when the name is missing from the plot settings dictionary or
        /// when its model or paper type differs from the current layout's. Otherwise it commits and
        /// returns an empty string.
        /// </summary>
        public string PlotPredefinedPlotConfig(string filename, string plotconfigname)
        {
            Document = (Document)App.Documents.Open(filename, false);

            Teigha.DatabaseServices.Database db = (Teigha.DatabaseServices.Database)GblVal.ICADWorkingDatabase;
            Teigha.DatabaseServices.HostApplicationServices.Current = (Teigha.DatabaseServices.HostApplicationServices)GblVal.ICADHostApplicationService;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                LayoutManager layoutMan = LayoutManager.Current;

                ObjectId layoutId = layoutMan.GetLayoutId(layoutMan.CurrentLayout);
                Teigha.DatabaseServices.Layout layout = (Teigha.DatabaseServices.Layout)tr.GetObject(layoutId, Teigha.DatabaseServices.OpenMode.ForRead);
                // Get the PlotSetting dictionary
                DBDictionary psd = (DBDictionary)tr.GetObject(db.PlotSettingsDictionaryId, Teigha.DatabaseServices.OpenMode.ForRead);

                // An early return disposes the transaction without committing, which rolls it
                // back.
                if (!psd.Contains(plotconfigname)) return plotconfigname + " not found error ";

                ObjectId plotSettingsId = psd.GetAt(plotconfigname);
                bool modelPaperflag = layout.ModelType;

                PlotSettings plotObj = tr.GetObject(plotSettingsId, Teigha.DatabaseServices.OpenMode.ForRead) as PlotSettings;

                if (!(plotObj.ModelType == modelPaperflag))
                {
                    return ("Model type varies error");
                }
                
                // BACKGROUNDPLOT is read, set to 0 around Commit, and then written back.
                object backgroundplot = Document.GetVariable("BACKGROUNDPLOT");
                Document.SetVariable("BACKGROUNDPLOT", 0);
                tr.Commit();
                Document.SetVariable("BACKGROUNDPLOT", backgroundplot);
            }

            return string.Empty;
        }

        /// <summary>
        /// Releases the COM application and sets App to null, so the next read of App reconnects
        /// through the running object table. FinalReleaseComObject drops the wrapper's reference
        /// count to zero whatever ReleaseComObject left. The forced collection and finalizer wait
        /// let wrappers that are no longer referenced be finalized.
        /// </summary>
        public override void UnLoadIxdeRoTELE()
        {
            if (App != null)
            {
                Marshal.ReleaseComObject(App);
                Marshal.FinalReleaseComObject(App);
                App = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Builds a table with one row per model-space STYCKLISTB RAD or STYCKLISTB RAD HEL insert
        /// that has attributes. Each row takes the attribute texts whose tags are column names, the
        /// insertion y in YCOORD, and BLOCKNAME STYCKLISTB RAD for both block names. The table is
        /// stored in returndm under SYSTEM.DATA.DATATABLE. The method reads the ModelSpace
        /// property, so the drawing must already be open there.
        /// </summary>
        private void ReadAttributeDataSTYCKLISTA(DataMap returndm)
        {

            DataTable table = new DataTable();

            table.Columns.Add("ATT-REFERENSBETECKNING", typeof(string));
            table.Columns.Add("ATT-HUSPLAN", typeof(string));
            table.Columns.Add("ATT-RUM", typeof(string));
            table.Columns.Add("ATT-ANTAL", typeof(string));
            table.Columns.Add("ATT-ARTBET", typeof(string));

            // YCOORD and BLOCKNAME are filled by this code, not from attributes; YCOORD is the
            // column the write methods sort by.
            table.Columns.Add("YCOORD", typeof(double)); // internal column
            table.Columns.Add("BLOCKNAME", typeof(string)); // internal column

            const string STYCKLISTB_RAD_TEXT = "STYCKLISTB RAD";
            const string STYCKLISTB_RAD_HELRAD_TEXT = "STYCKLISTB RAD HEL";

            foreach (IntelliCAD.Entity entity in ModelSpace)
            {
                BlockInsert blockentity = entity as BlockInsert;

                if (blockentity != null)
                {
                    // Block names are upper-cased before comparison, so matching ignores case, and
                    // inserts with other names are skipped.
                    if (blockentity.Name.ToUpper() != STYCKLISTB_RAD_TEXT)
                        if (blockentity.Name.ToUpper() != STYCKLISTB_RAD_HELRAD_TEXT)
                            continue;

                    DataRow row = table.NewRow();

                    IntelliCAD.Point origin = blockentity.InsertionPoint;

                    row["YCOORD"] = origin.y;
                    row["BLOCKNAME"] = STYCKLISTB_RAD_TEXT;



                    if (blockentity.HasAttributes)
                    {
                        IntelliCAD.Attributes attrs = blockentity.GetAttributes();
                        for (int k = 0; k < attrs.Count; k++)
                        {
                            IntelliCAD.Attribute attr = attrs.Item(k);

                            if (table.Columns.Contains(attr.TagString))
                            {
                                row[attr.TagString] = attr.TextString;
                            }
                        }

                        // A matching insert without attributes adds no row.
                        table.Rows.Add(row);
                    }
                }
            }

            returndm.SetParam("SYSTEM.DATA.DATATABLE", table);
        }

        /// <summary>
        /// Same as ReadAttributeDataSTYCKLISTA, but for APPARATLISTA RAD inserts and the ATT-POSNR,
        /// ATT-PLAN, ATT-RUM, ATT-ANTAL and ATT-ENHET columns. A table with ATT-POSNR that comes
        /// back later is routed to WriteAttributeDataAPPARATLISTA.
        /// </summary>
        private void ReadAttributeDataAPPARATLISTA(DataMap returndm)
        {

            DataTable table = new DataTable();

            table.Columns.Add("ATT-POSNR", typeof(string));
            table.Columns.Add("ATT-PLAN", typeof(string));
            table.Columns.Add("ATT-RUM", typeof(string));
            table.Columns.Add("ATT-ANTAL", typeof(string));
            table.Columns.Add("ATT-ENHET", typeof(string));

            table.Columns.Add("YCOORD", typeof(double)); // internal column
            table.Columns.Add("BLOCKNAME", typeof(string)); // internal column

            const string APPARATLISTA_RAD_TEXT = "APPARATLISTA RAD"; 

            foreach (IntelliCAD.Entity entity in ModelSpace)
            {
                BlockInsert blockentity = entity as BlockInsert;

                if (blockentity != null)
                {
                    if (blockentity.Name.ToUpper() != APPARATLISTA_RAD_TEXT)
                        continue;

                    DataRow row = table.NewRow();

                    IntelliCAD.Point origin = blockentity.InsertionPoint;

                    row["YCOORD"] = origin.y;
                    row["BLOCKNAME"] = APPARATLISTA_RAD_TEXT;



                    if (blockentity.HasAttributes)
                    {
                        IntelliCAD.Attributes attrs = blockentity.GetAttributes();
                        for (int k = 0; k < attrs.Count; k++)
                        {
                            IntelliCAD.Attribute attr = attrs.Item(k);

                            if (table.Columns.Contains(attr.TagString))
                            {
                                row[attr.TagString] = attr.TextString;
                            }
                        }

                        table.Rows.Add(row);
                    }
                }
            }

            returndm.SetParam("SYSTEM.DATA.DATATABLE", table);
        }

        /// <summary>
        /// Pairs the PROTOKOLL RAD inserts in ModelSpace with the rows of the incoming
        /// SYSTEM.DATA.DATATABLE by vertical order, and writes each row's texts into the matching
        /// block's attributes. The local table holds the IntelliCAD.Attribute objects themselves,
        /// so setting TextString through a cell changes the drawing.
        /// </summary>
        private void WriteAttributeDataSTYCKLISTA(DataMap dwgdata)
        {
            DataTable table = new DataTable();

            table.Columns.Add("ATT-REFERENSBETECKNING", typeof(IntelliCAD.Attribute));
            table.Columns.Add("ATT-HUSPLAN", typeof(IntelliCAD.Attribute));
            table.Columns.Add("ATT-RUM", typeof(IntelliCAD.Attribute));
            table.Columns.Add("ATT-ANTAL", typeof(IntelliCAD.Attribute));
            table.Columns.Add("ATT-ARTBET", typeof(IntelliCAD.Attribute));

            table.Columns.Add("YCOORD", typeof(double)); // internal column
            table.Columns.Add("BLOCKNAME", typeof(string)); // internal column

            const string PROTOKOLLRAD_TEXT = "PROTOKOLL RAD";

            foreach (IntelliCAD.Entity entity in ModelSpace)
            {
                BlockInsert blockentity = entity as BlockInsert;

                if (blockentity != null)
                {
                    if (blockentity.Name.ToUpper() != PROTOKOLLRAD_TEXT)
                        continue;

                    DataRow row = table.NewRow();

                    IntelliCAD.Point origin = blockentity.InsertionPoint;

                    row["YCOORD"] = origin.y;
                    row["BLOCKNAME"] = PROTOKOLLRAD_TEXT;



                    if (blockentity.HasAttributes)
                    {
                        IntelliCAD.Attributes attrs = blockentity.GetAttributes();
                        for (int k = 0; k < attrs.Count; k++)
                        {
                            IntelliCAD.Attribute attr = attrs.Item(k);

                            if (table.Columns.Contains(attr.TagString))
                            {
                                // The cell stores the attribute object, not its text; the column
                                // for a tag the block lacks stays DBNull.
                                row[attr.TagString] = attr;
                            }
                        }

                        table.Rows.Add(row);
                    }
                }
            }

            
            // UpdateBlockAttributesFoundInDrawing calls this only after confirming that a
            // DataTable is stored under this key.
            DataTable incomingTable = (DataTable)dwgdata.GetParam("SYSTEM.DATA.DATATABLE");

            // Both sets are sorted by YCOORD descending, so the n-th highest block gets the n-th
            // highest incoming row. For example, blocks at y 50 and 40 and incoming rows with
            // YCOORD 100 and 90 pair 50 with 100 and 40 with 90; only the order matters. The
            // incoming table needs a YCOORD column for Select to work.
            DataRow[] sortedIncomingRows = incomingTable.Select("", "YCOORD DESC");
            DataRow[] sortedRowsToBeUpdated = table.Select("", "YCOORD DESC");

            // The loop stops at the shorter of the two tables, so surplus rows on either side are
            // left unchanged.
            for (int i = 0; i < sortedRowsToBeUpdated.Length && i < sortedIncomingRows.Length; i++)
            {
                DataRow sortedIncomingRow = sortedIncomingRows[i];
                DataRow sortedRowToBeUpdated = sortedRowsToBeUpdated[i];
                for (int col = 0; col < table.Columns.Count; col++)
                {
                    // YCOORD and BLOCKNAME cells hold a double and a string, and missing tags hold
                    // DBNull, so the as cast yields null and those columns are skipped. The
                    // incoming table must have a column with the same name, and a DBNull incoming
                    // value becomes an empty string through ToString.
                    IntelliCAD.Attribute attribute = sortedRowToBeUpdated[table.Columns[col].ColumnName] as IntelliCAD.Attribute;

                    if (attribute != null)
                    {
                        attribute.TextString = sortedIncomingRow[table.Columns[col].ColumnName].ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Writes incoming apparatus-list values into the PROTOKOLL RAD blocks, translating each
        /// column name through columnmap first.
        /// </summary>
        private void WriteAttributeDataAPPARATLISTA(DataMap dwgdata)
        {
            DataTable table = new DataTable();

            table.Columns.Add("ATT-REFERENSBETECKNING", typeof(IntelliCAD.Attribute));
            table.Columns.Add("ATT-HUSPLAN", typeof(IntelliCAD.Attribute));
            table.Columns.Add("ATT-RUM", typeof(IntelliCAD.Attribute));
            table.Columns.Add("ATT-ANTAL", typeof(IntelliCAD.Attribute));
            table.Columns.Add("ATT-ARTBET", typeof(IntelliCAD.Attribute));

            table.Columns.Add("YCOORD", typeof(double)); // internal column
            table.Columns.Add("BLOCKNAME", typeof(string)); // internal column

            const string PROTOKOLLRAD_TEXT = "PROTOKOLL RAD";

            foreach (IntelliCAD.Entity entity in ModelSpace)
            {
                BlockInsert blockentity = entity as BlockInsert;

                if (blockentity != null)
                {
                    if (blockentity.Name.ToUpper() != PROTOKOLLRAD_TEXT)
                        continue;

                    DataRow row = table.NewRow();

                    IntelliCAD.Point origin = blockentity.InsertionPoint;

                    row["YCOORD"] = origin.y;
                    row["BLOCKNAME"] = PROTOKOLLRAD_TEXT;



                    if (blockentity.HasAttributes)
                    {
                        IntelliCAD.Attributes attrs = blockentity.GetAttributes();
                        for (int k = 0; k < attrs.Count; k++)
                        {
                            IntelliCAD.Attribute attr = attrs.Item(k);

                            if (table.Columns.Contains(attr.TagString))
                            {
                                row[attr.TagString] = attr;
                            }
                        }

                        table.Rows.Add(row);
                    }
                }
            }


            DataTable incomingTable = (DataTable)dwgdata.GetParam("SYSTEM.DATA.DATATABLE");

            DataRow[] sortedIncomingRows = incomingTable.Select("", "YCOORD DESC");
            DataRow[] sortedRowsToBeUpdated = table.Select("", "YCOORD DESC");

            // Keys are this table's column names and values are the incoming table's column names;
            // ATT-RUM and ATT-ANTAL map to themselves.
            DataMap columnmap = new DataMap();
            columnmap.SetParam("ATT-REFERENSBETECKNING", "ATT-POSNR");
            columnmap.SetParam("ATT-HUSPLAN", "ATT-PLAN");
            columnmap.SetParam("ATT-RUM", "ATT-RUM");
            columnmap.SetParam("ATT-ANTAL", "ATT-ANTAL");
            columnmap.SetParam("ATT-ARTBET", "ATT-ENHET");

            // Iterates over the blocks found. An index past the incoming rows throws inside try,
            // is logged, and leaves sortedIncomingRow null, so that block is skipped; surplus
            // incoming rows are ignored.
            for (int i = 0; i < sortedRowsToBeUpdated.Length; i++)
            {
                DataRow sortedIncomingRow = null;
                try
                {
                    sortedIncomingRow = sortedIncomingRows[i];

                }
                catch (Exception ex)
                { 
                    GblVal.AppendLog("SortedRows.Length " + sortedIncomingRows.Length.ToString() + " i = " + i.ToString());
                }

                DataRow sortedRowToBeUpdated = null; 
                    
                    try
                    {
                        sortedRowToBeUpdated = sortedRowsToBeUpdated[i];
                    }
                    catch (Exception ex)
                    { 
                    GblVal.AppendLog("SortedRowsToBeUpdated.Length " + sortedRowsToBeUpdated.Length.ToString() + " i = " + i.ToString());
                }

                // A row pair with either side missing is skipped.
                if (sortedIncomingRow == null || sortedRowToBeUpdated == null)
                { 
                }
                else
                {
                    for (int col = 0; col < table.Columns.Count; col++)
                    {
                        IntelliCAD.Attribute attribute = sortedRowToBeUpdated[table.Columns[col].ColumnName] as IntelliCAD.Attribute;

                        if (attribute != null)
                        {
                            // The column map translates this table's attribute column to the
                            // incoming column name. For example, a block's ATT-REFERENSBETECKNING
                            // attribute gets the incoming ATT-POSNR value, and ATT-ARTBET gets
                            // ATT-ENHET.
                            attribute.TextString = sortedIncomingRow[columnmap.GetStrParam(table.Columns[col].ColumnName)].ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes an existing file at the path first, then saves the active document there in the
        /// R2007 file version. If SaveAs fails, the earlier file is already gone.
        /// </summary>
        public override void SaveAsDrawing(string filename)
        {
            FileInfo f = new FileInfo(filename);

            if (f.Exists)
            {
                f.Delete();
            }

            App.ActiveDocument.SaveAs(filename, FileVersions.vicVersionR2007);
        }

        private void App_EndCommand(string CommandName)
        {
            if (CommandName.ToLower() == "plot")
            {
            }

        }

        /// <summary>
        /// Returns true as soon as an open document's name equals the file name part of filename,
        /// ignoring the folder. It returns false when none match or no document is open. Each
        /// document name checked before a match is shown in a message box.
        /// </summary>
        public override bool IsPlotFinished(string filename)
        {
            for (int i = 0; i < App.Documents.Count; i++)
            {
                if (App.Documents.Item(i).Name == new FileInfo(filename).Name)
                {
                    return true;
                }
                else
                    MessageBox.Show(App.Documents.Item(i).Name + " " + new FileInfo(filename).Name);
            }

            return false;
        }

    }
}
