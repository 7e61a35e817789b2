using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Timers;
using WEI = Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop;
using WEC = Autodesk.AutoCAD.Interop.Common;
using Autodesk.AutoCAD.Interop.Common;
using Autodesk.AutoCAD.Runtime;
using System.Windows.Forms;
using Autodesk.AutoCAD.PlottingServices;
using Autodesk.AutoCAD.ApplicationServices;
using System.Runtime.InteropServices;
using Exception = System.Exception;

namespace iutility.CADBL
{
    /// <summary>
    /// Overrides the members of ICADApplication for the AutoCAD host and adds three LISP-callable
    /// functions, teleregimport, c:teleopen and c:teledshowicondialog, which the host finds through
    /// their LispFunction attributes.
    /// </summary>
    public class AutoCADApplication : ICADApplication
    {
        /// <summary>
        /// COM application object that every interop call goes through; the constructor fills it
        /// and App fills it again whenever it has been cleared to null.
        /// </summary>
        private Autodesk.AutoCAD.Interop.AcadApplication acadapp;
        /// <summary>
        /// Static, so one value is shared by every instance; GetPlotConfigurationNameList stores
        /// the working database it read here, and no other member of the class assigns it.
        /// </summary>
        public static Autodesk.AutoCAD.DatabaseServices.Database workingdatabase;

        static EnumChildCallback _callback;
        /// <summary>
        /// Win32 call that returns, through the out parameter, the id of the process owning a
        /// window; CheckProcessId uses it to match a COM application object to a process.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        static extern uint GetWindowThreadProcessId(IntPtr hWnd, out UInt32 lpdwProcessId);



        /// <summary>
        /// Shape of the callback that EnumChildWindows calls for each child window: it gets the
        /// child handle and a by-ref value it may fill, and returns false to stop the walk.
        /// EnumChildProc has this shape.
        /// </summary>
        public delegate bool EnumChildCallback(int hwnd, ref int lParam);
        //Enumerates the child windows. Enumeration continues until the last child window is found or the callback function returns FALSE.
        [System.Runtime.InteropServices.DllImport("User32")]
        public static extern bool EnumChildWindows(int hWndParent, EnumChildCallback lpEnumFunc, ref int lParam);


        //The AccessibleObjectFromWindow function obtains the Microsoft Active Accessibility interface pointer for an object.
        [System.Runtime.InteropServices.DllImport("Oleacc.dll")]
        static extern int AccessibleObjectFromWindow(
          int hwnd, uint dwObjectID, byte[] riid, out Autodesk.AutoCAD.Interop.AcadApplication ptr);

        /// <summary>
        /// Copies the window class name of hWnd into the buffer, at most nMaxCount characters
        /// including the terminator; EnumChildProc compares the result with MDIClient.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        public static extern int GetClassName(int hWnd, StringBuilder lpClassName, int nMaxCount);

        /// <summary>
        /// Takes the COM object of the running host from the managed Application class, so an
        /// instance is bound to the session it is loaded into.
        /// </summary>
        public AutoCADApplication()
            : base()
        {
            acadapp = (AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
        }

        /// <summary>
        /// Lazy getter: the cached COM object is returned as is, and when it was set to null it is
        /// fetched again from the managed Application, so callers never see null here.
        /// </summary>
        public AcadApplication App
        {
            get
            {
                if (this.acadapp != null)
                {
                    return this.acadapp;
                }
                else
                {
                    this.acadapp = (AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
                    return this.acadapp;
                }
            }
            set
            {
                this.acadapp = value;
            }
        }

        /// <summary>
        /// The drawing that the last opening method here opened or took as active. SetXData,
        /// PlotStamp, PlotLayout, GetPaperSize and the attribute writers act on it, so one of the
        /// opening methods must run before them.
        /// </summary>
        public AcadDocument Document
        {
            get;
            set;
        }

        /// <summary>
        /// Model space of Document, set by UpdateAttributes and
        /// UpdateBlockAttributesFoundInDrawing; the STYCKLISTA and APPARATLISTA row readers and
        /// writers walk it, so they only see the drawing those methods opened.
        /// </summary>
        public AcadModelSpace ModelSpace
        {
            get;
            set;
        }

        public AcadBlocks Blocks
        {
            get;
            set;
        }

        public AcadLayers Layers
        {
            get;
            set;
        }

        /// <summary>
        /// A newline is put in front so each message starts on a new command-line row instead of
        /// running on after the current prompt text.
        /// </summary>
        public override void WriteMessage(string message)
        {
            this.App.ActiveDocument.Utility.Prompt(System.Environment.NewLine + message);
        }

        /// <summary>
        /// Goes to whichever document is active at the time of the call, not to the Document
        /// property, so the value lands in the drawing the user sees.
        /// </summary>
        public override void SetSystemVariable(string variable, object value)
        {
            this.App.ActiveDocument.SetVariable(variable, value);
        }

        /// <summary>
        /// Returns the raw COM variant; for point variables such as EXTMIN that is a double array,
        /// which Plot and PlotLayout index as X and Y.
        /// </summary>
        public override object GetSystemVariable(string variable)
        {
            return this.App.ActiveDocument.GetVariable(variable);
        }

        /// <summary>
        /// Environment values are not tied to a document here; name and value are handed to
        /// DLLWraper as they are.
        /// </summary>
        public override void SetEnvironment(string variable, string value)
        {
            DLLWraper.InvokeacedSetEnv(variable, value);
        }

        public override string GetEnvironment(string variable)
        {
            // The wrapper writes into a buffer with room for 1000 characters; the text it wrote is
            // returned, and an empty string if it wrote nothing.
            StringBuilder sb = new StringBuilder(1000);
            DLLWraper.InvokeacedGetEnv(variable, sb);
            return sb.ToString();
        }

        /// <summary>
        /// Device names are only reachable through a plot configuration, so one with a fixed name
        /// is added to the active document's PlotConfigurations and asked for them; the COM variant
        /// it gives is returned unchanged.
        /// </summary>
        public override object GetPlotDeviceNames()
        {
            // Document is pointed at the active drawing as a side effect of this query.
            this.Document = this.App.ActiveDocument;
            AcadPlotConfiguration newpconfig;
            newpconfig = this.App.ActiveDocument.PlotConfigurations.Add("setup_15072014", Type.Missing);
            return newpconfig.GetPlotDeviceNames();
        }

        /// <summary>
        /// Returns the names of the page setups in the plot settings dictionary of the host's
        /// working database, in dictionary order. On an error the message and stack go to the
        /// command line and the names read so far are returned, so an empty list can mean either no
        /// page setups or a failure.
        /// </summary>
        public override List<string> GetPlotConfigurationNameList()
        {
            List<string> configlist = new List<string>();
            Autodesk.AutoCAD.DatabaseServices.Database db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
            workingdatabase = db;
            // Nothing is changed, so the transaction is disposed at the end of the using block
            // without Commit.
            Autodesk.AutoCAD.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction();
            using (tr)
            {
                try
                {
                    Autodesk.AutoCAD.DatabaseServices.DBDictionary plotst =
                        tr.GetObject(db.PlotSettingsDictionaryId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.DBDictionary;
                    foreach (Autodesk.AutoCAD.DatabaseServices.DBDictionaryEntry item in plotst)
                    {
                        // A dictionary entry converts to a key/value pair whose key is the page
                        // setup name and whose value is its object id; only the key is kept.
                        DictionaryEntry de = (DictionaryEntry)item;
                        configlist.Add(de.Key.ToString());
                    }
                }
                catch (Exception ex)
                {
                    this.WriteMessage("Error in getting pagesetup names: " + ex.Message + " " + ex.StackTrace);
                }
            }
            return configlist;
        }

        /// <summary>
        /// Looks up a page setup by name in the host's working database and returns it, or null
        /// when no entry matches or the lookup throws. The name test is exact and case-sensitive,
        /// so "A3" does not find "a3".
        /// </summary>
        public Autodesk.AutoCAD.DatabaseServices.PlotSettings GetPlotSettings(string configname)
        {
            Autodesk.AutoCAD.DatabaseServices.Database db = null;
            db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
            Autodesk.AutoCAD.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction();
            Autodesk.AutoCAD.DatabaseServices.PlotSettings psetting = null;
            using (tr)
            {
                try
                {
                    Autodesk.AutoCAD.DatabaseServices.DBDictionary plotst =
                        tr.GetObject(db.PlotSettingsDictionaryId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.DBDictionary;
                    foreach (Autodesk.AutoCAD.DatabaseServices.DBDictionaryEntry item in plotst)
                    {
                        DictionaryEntry de = (DictionaryEntry)item;
                        if (de.Key.ToString() == configname)
                        {
                            // The entry's value is the page setup's id, opened here. The result
                            // is only used after the transaction has been disposed.
                            psetting = (Autodesk.AutoCAD.DatabaseServices.PlotSettings)tr.GetObject((Autodesk.AutoCAD.DatabaseServices.ObjectId)de.Value, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                            break;
                        }
                        else
                            MessageBox.Show(configname + " != " + de.Key.ToString());
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + " " + ex.StackTrace);
                }
            }
            return psetting;
        }

        /// <summary>
        /// Asks a plot configuration with a fixed name for the plot style table names and keeps
        /// those that fit the user's plot style policy. For example {"a.ctb", "B.STB"} becomes
        /// {"a.ctb"} under the legacy policy, as the extension is compared in lower case. Any other
        /// policy value leaves the list unfiltered. The result is a string array in the order the
        /// device gave.
        /// </summary>
        public override object GetPlotStyleTableNames()
        {
            this.Document = this.App.ActiveDocument;
            AcadPlotConfiguration newpconfig;
            newpconfig = this.App.ActiveDocument.PlotConfigurations.Add("setup_15072014", Type.Missing);
            AcadPreferences preferences = this.App.Preferences;
            List<string> plotstylelist = ((string[])newpconfig.GetPlotStyleTableNames()).ToList();
            if (preferences.Output.PlotPolicy == AcPlotPolicy.acPolicyLegacy)
            {
                plotstylelist.RemoveAll(style => style.ToLower().EndsWith(".stb"));
            }
            else if (preferences.Output.PlotPolicy == AcPlotPolicy.acPolicyNamed)
            {
                plotstylelist.RemoveAll(style => style.ToLower().EndsWith(".ctb"));
                // Under the named policy the user's default plot styles for new layers and for
                // objects are also set, a lasting change to the application preferences and not
                // only to the returned list.
                preferences.Output.DefaultPlotStyleForLayer = "Normal";
                preferences.Output.DefaultPlotStyleForObjects = "ByLayer";
            }
            return plotstylelist.ToArray();
        }

        /// <summary>
        /// Reads the file into a side database that is disposed at the end of the using block; a
        /// path that does not exist is passed over without error.
        /// </summary>
        public static void ReadDWGFile(string FileName)
        {
            // The two flags ask for a database with no default drawing content and no document
            // behind it, so nothing shows in the editor.
            using (Autodesk.AutoCAD.DatabaseServices.Database database = new Autodesk.AutoCAD.DatabaseServices.Database(false, true))
            {
                if (File.Exists(FileName))
                {
                    database.ReadDwgFile(FileName, System.IO.FileShare.Read, true, null);
                    AcadDatabase newdwg = (AcadDatabase)database.AcadDatabase;
                }
            }
        }

        /// <summary>
        /// Stores resbuf as an xrecord under key in the extension dictionary of the entity with the
        /// given id, so a later SetAt with the same key puts the new record under that key. If the
        /// id does not name an entity, nothing is written and the empty transaction is still
        /// committed.
        /// </summary>
        public void SetXrecord(Autodesk.AutoCAD.DatabaseServices.Database db, Autodesk.AutoCAD.DatabaseServices.ObjectId id, string key, Autodesk.AutoCAD.DatabaseServices.ResultBuffer resbuf)
        {
            using (var trans = db.TransactionManager.StartTransaction())
            {
                Autodesk.AutoCAD.DatabaseServices.Entity entity = trans.GetObject(id, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                if (entity != null)
                {
                    // The entity is opened for read to test its type and then upgraded, because
                    // creating the extension dictionary changes the entity.
                    entity.UpgradeOpen();
                    entity.CreateExtensionDictionary();
                    Autodesk.AutoCAD.DatabaseServices.DBDictionary exdictionary = (Autodesk.AutoCAD.DatabaseServices.DBDictionary)trans.GetObject(entity.ExtensionDictionary,
                        Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite);
                    Autodesk.AutoCAD.DatabaseServices.Xrecord xrecord = new Autodesk.AutoCAD.DatabaseServices.Xrecord();
                    xrecord.Data = resbuf;

                    exdictionary.SetAt(key, xrecord);
                    // SetAt gives the new xrecord its owner and database id before the transaction
                    // takes it in, the order the managed API expects for new objects.
                    trans.AddNewlyCreatedDBObject(xrecord, true);
                }
                trans.Commit();
            }
        }

        /// <summary>
        /// Reads a drawing file into a side database without opening it in the editor and collects
        /// title-block attribute texts; in ForWrite mode it first writes dwgdata values into those
        /// attributes. It then records the TeleRegImported xrecord and saves the file, in both
        /// modes. The result maps each collected tag to its attribute text and is empty when the
        /// file does not exist.
        /// </summary>
        public override DataMap ImportDrawing(string filename, DataMap dwgdata, OpenMode mode)
        {
            DataMap returndm = new DataMap();
            string[] dataheaderlist = new string[] { "BLANKETTYP", "INNH1", "INNH2", "DATUM", "REVD", "DOKBET1", "UTSKRIVEN", "STATUS", "SIDA", "FORTS", "INNH5", "INNH4", "INNH3", "ANM5", "ANM4", "ANM3", "ANM2", "ANM1", "FilNamn" };
            DataMap dwgmapping = new DataMap();
            // Only the keys of dwgmapping matter here; their empty values are never read, and the
            // keys become the tags copied into the result.
            dwgmapping.SetParam("BLANKETTYP", string.Empty);
            dwgmapping.SetParam("OBJEKT1", string.Empty);
            dwgmapping.SetParam("OBJEKT2", string.Empty);
            dwgmapping.SetParam("STATUS", string.Empty);
            dwgmapping.SetParam("REV", string.Empty);
            dwgmapping.SetParam("DOKBET1", string.Empty);
            dwgmapping.SetParam("SIDA", string.Empty);
            dwgmapping.SetParam("FORTS", string.Empty);
            dwgmapping.SetParam("FOR1", string.Empty);
            dwgmapping.SetParam("FOR2", string.Empty);
            dwgmapping.SetParam("FOR3", string.Empty);
            dwgmapping.SetParam("FOR4", string.Empty);
            dwgmapping.SetParam("RIT", string.Empty);
            dwgmapping.SetParam("DATUM", string.Empty);
            dwgmapping.SetParam("PROJNR", string.Empty);
            dwgmapping.SetParam("REVD", string.Empty);
            dwgmapping.SetParam("UTSKRIVEN", string.Empty);
            dwgmapping.SetParam("ANM1", string.Empty);
            dwgmapping.SetParam("ANM2", string.Empty);
            dwgmapping.SetParam("ANM3", string.Empty);
            dwgmapping.SetParam("ANM4", string.Empty);
            dwgmapping.SetParam("ANM5", string.Empty);
            dwgmapping.SetParam("INNH1", string.Empty);
            dwgmapping.SetParam("INNH2", string.Empty);
            dwgmapping.SetParam("INNH3", string.Empty);
            dwgmapping.SetParam("INNH4", string.Empty);
            dwgmapping.SetParam("INNH5", string.Empty);
            dwgmapping.SetParam("DOKBET2", string.Empty);
            dwgmapping.SetParam("FilNamn", string.Empty);
            // The tags collected into the result are the keys of dwgmapping. When dwgdata carries
            // DWG_FROM_TELEREG, every key of dwgdata is added as well with duplicates removed, so
            // a telereg import also gets back tags such as RAD1 or DOK_NR.
            dataheaderlist = dwgmapping.Keys;
            if (dwgdata.GetKeys().Contains("DWG_FROM_TELEREG"))
            {
                List<string> allattributes = new List<string>();
                allattributes.AddRange(dataheaderlist.ToArray());
                allattributes.AddRange(dwgdata.GetKeys());
                dataheaderlist = allattributes.Distinct().ToArray();
            }

            // Title-block names that mark a telereg drawing, stored in lower case so that block
            // names lowered before the lookup match whatever case the drawing uses.
            List<string> teleregblocks = new List<string>();
            teleregblocks.Add("stämpel_övriga_stående".ToLower());
            teleregblocks.Add("stämpel_övriga5".ToLower());
            teleregblocks.Add("stämpel_panelkort_liggande".ToLower());
            teleregblocks.Add("te_blankett".ToLower());
            teleregblocks.Add("te_bl31".ToLower());

            // The side database has no default content and no document; it is disposed after the
            // save below, which releases the file again.
            using (Autodesk.AutoCAD.DatabaseServices.Database db = new Autodesk.AutoCAD.DatabaseServices.Database(false, true))
            {
                if (File.Exists(filename))
                {
                    // FileShare.ReadWrite lets others keep the file open while it is read; the
                    // third argument allows code page conversion and null means no password.
                    db.ReadDwgFile(filename, System.IO.FileShare.ReadWrite, true, null);
                    Autodesk.AutoCAD.DatabaseServices.TransactionManager transactionManager = db.TransactionManager;
                    using (Autodesk.AutoCAD.DatabaseServices.Transaction transaction = transactionManager.StartTransaction())
                    {
                        // Set once a block named in teleregblocks turns up in model space; while
                        // it stays false the layouts are searched below as well.
                        bool titleblockfound = false;
                        using (Autodesk.AutoCAD.DatabaseServices.BlockTable blockTable = (Autodesk.AutoCAD.DatabaseServices.BlockTable)transactionManager.
                            GetObject(db.BlockTableId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead))
                        {
                            using (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord blockTableRecord = (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)transactionManager.
                                GetObject(blockTable[Autodesk.AutoCAD.DatabaseServices.BlockTableRecord.ModelSpace], Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead))
                            {
                                // Walks every entity id owned by model space, in the order the
                                // drawing stores them.
                                foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId objectId in blockTableRecord)
                                {
                                    // The last argument opens entities on locked layers too, so a
                                    // title block on a locked layer is still read.
                                    using (Autodesk.AutoCAD.DatabaseServices.Entity entity = (Autodesk.AutoCAD.DatabaseServices.Entity)transactionManager.
                                        GetObject(objectId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead, false, true))
                                    {
                                        // The runtime class name test passes only block
                                        // references, so the as cast below gives a block
                                        // reference.
                                        if (entity.GetRXClass().Name == "AcDbBlockReference")
                                        {
                                            Autodesk.AutoCAD.DatabaseServices.BlockReference attblock = entity as Autodesk.AutoCAD.DatabaseServices.BlockReference;
                                            {
                                                // The name match ignores case, so a block called
                                                // TE_BLANKETT counts as well.
                                                if (teleregblocks.Contains(attblock.Name.ToLower()))
                                                    titleblockfound = true;
                                                Autodesk.AutoCAD.DatabaseServices.AttributeCollection dbattribs = attblock.AttributeCollection;
                                                // Each id in the attribute collection is an
                                                // attribute reference belonging to this insert.
                                                foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId attriddb in dbattribs)
                                                {
                                                    try
                                                    {
                                                        // Opened for write only in ForWrite mode, since
                                                        // TextString can only be assigned on a write-open
                                                        // attribute; read mode never changes the text.
                                                        Autodesk.AutoCAD.DatabaseServices.AttributeReference att = (Autodesk.AutoCAD.DatabaseServices.AttributeReference)transactionManager.GetObject(attriddb, mode == OpenMode.ForWrite ? Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite : Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                                                        // An attribute is used when dwgdata has a value for
                                                        // its tag, or when its block is a telereg title
                                                        // block, in which case every attribute of that block
                                                        // is taken whatever its tag.
                                                        if (dwgdata.GetKeys().Contains(att.Tag) || teleregblocks.Contains(attblock.Name.ToLower()))
                                                        {
                                                            // In write mode the attributes are opened for write,
                                                            // so TextString can be assigned.
                                                            if (mode == OpenMode.ForWrite)
                                                            {
                                                                string attvalue = string.Empty;
                                                                // Values are written in full, except a BLANKETTYP value
                                                                // that names no form type or listed certificate, which
                                                                // is cut at the first space, so "A12 room 3" becomes
                                                                // "A12".
                                                                if (att.Tag.ToLower().Trim() != "blankettyp" || dwgdata.GetStrParam(att.Tag).ToUpper().Contains("BLANKETT") || dwgdata.GetStrParam(att.Tag).ToUpper().Contains("DRIFT")
                                                                    || dwgdata.GetStrParam(att.Tag).ToUpper().Contains("ANLÄGGNINGSINTYG DATANÄT"))
                                                                {
                                                                    attvalue = dwgdata.GetStrParam(att.Tag);
                                                                }
                                                                else
                                                                {
                                                                    string fullvalue = dwgdata.GetStrParam(att.Tag);
                                                                    attvalue = fullvalue.Split(' ').First();
                                                                }
                                                                // This test overrides the value chosen above: any
                                                                // value containing STYCKLISTA KLASS B in any case is
                                                                // written in one fixed spelling, so "stycklista
                                                                // klass b ny" becomes "STYCKLISTA Klass B".
                                                                if (dwgdata.GetStrParam(att.Tag).ToUpper().Contains("STYCKLISTA KLASS B"))
                                                                {
                                                                    att.TextString = "STYCKLISTA Klass B";
                                                                }
                                                                else
                                                                {
                                                                    att.TextString = attvalue;
                                                                }
                                                            }
                                                            // Only tags in the header list reach the result; a
                                                            // tag found in several blocks keeps the text of the
                                                            // last block visited, and in write mode that is the
                                                            // newly written text.
                                                            if (dataheaderlist.Contains(att.Tag))
                                                            {
                                                                returndm[att.Tag] = att.TextString;
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A failure on one attribute is shown in a message
                                                        // box and the loop carries on with the next
                                                        // attribute.
                                                        MessageBox.Show(ex.Message + " " + ex.StackTrace);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        //Get Attributes from block and update from contected findings in data
                        Autodesk.AutoCAD.DatabaseServices.DBDictionary layouts = (Autodesk.AutoCAD.DatabaseServices.DBDictionary)transaction.GetObject(db.LayoutDictionaryId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                        // Layouts are searched only when no telereg title block was found in model
                        // space. The layout dictionary also holds the Model layout, whose block is
                        // model space, so model space is walked a second time here.
                        if (!titleblockfound)
                        {
                            foreach (Autodesk.AutoCAD.DatabaseServices.DBDictionaryEntry item in layouts)
                            {
                                DictionaryEntry de = (DictionaryEntry)item;
                                // Tested at the top of each entry, so the layout in which the
                                // title block is found is still read to its end before the walk
                                // stops.
                                if (titleblockfound)
                                {
                                    break;
                                }
                                // Each dictionary value is the id of a Layout, and the layout's
                                // BlockTableRecordId leads to the block that owns its entities.
                                Autodesk.AutoCAD.DatabaseServices.Layout lay = (Autodesk.AutoCAD.DatabaseServices.Layout)transaction.GetObject((Autodesk.AutoCAD.DatabaseServices.ObjectId)de.Value, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                                Autodesk.AutoCAD.DatabaseServices.BlockTableRecord layoutblock = (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)transaction.GetObject(lay.BlockTableRecordId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                                if (layoutblock.IsLayout)
                                {
                                    // The enumerator yields the ids of the entities owned by the
                                    // layout's block, in drawing order.
                                    Autodesk.AutoCAD.DatabaseServices.BlockTableRecordEnumerator iterator = layoutblock.GetEnumerator();
                                    while (iterator.MoveNext())
                                    {
                                        Autodesk.AutoCAD.DatabaseServices.Entity ent = (Autodesk.AutoCAD.DatabaseServices.Entity)transaction.GetObject(iterator.Current, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                                        // Unlike the model space pass, this test goes by type, so
                                        // any subclass of BlockReference is taken too.
                                        if (ent is Autodesk.AutoCAD.DatabaseServices.BlockReference)
                                        {
                                            Autodesk.AutoCAD.DatabaseServices.BlockReference attblock = (Autodesk.AutoCAD.DatabaseServices.BlockReference)ent;
                                            {
                                                if (teleregblocks.Contains(attblock.Name.ToLower()))
                                                    titleblockfound = true;
                                                Autodesk.AutoCAD.DatabaseServices.AttributeCollection dbattribs = attblock.AttributeCollection;
                                                foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId attriddb in dbattribs)
                                                {
                                                    try
                                                    {
                                                        Autodesk.AutoCAD.DatabaseServices.AttributeReference att = (Autodesk.AutoCAD.DatabaseServices.AttributeReference)transaction.GetObject(attriddb, mode == OpenMode.ForWrite ? Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite : Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                                                        // Same rule as in the model space pass: a dwgdata
                                                        // key for the tag, or any attribute of a telereg
                                                        // title block.
                                                        if (dwgdata.GetKeys().Contains(att.Tag) || teleregblocks.Contains(attblock.Name.ToLower()))
                                                        {
                                                            if (mode == OpenMode.ForWrite)
                                                            {
                                                                string attvalue = string.Empty;
                                                                if (att.Tag.ToLower().Trim() != "blankettyp" || dwgdata.GetStrParam(att.Tag).ToUpper().Contains("BLANKETT") || dwgdata.GetStrParam(att.Tag).ToUpper().Contains("DRIFT")
                                                                    || dwgdata.GetStrParam(att.Tag).ToUpper().Contains("ANLÄGGNINGSINTYG DATANÄT"))
                                                                {
                                                                    attvalue = dwgdata.GetStrParam(att.Tag);
                                                                }
                                                                else
                                                                {
                                                                    string fullvalue = dwgdata.GetStrParam(att.Tag);
                                                                    attvalue = fullvalue.Split(' ').First();
                                                                }
                                                                if (dwgdata.GetStrParam(att.Tag).ToUpper().Contains("STYCKLISTA KLASS B"))
                                                                {
                                                                    att.TextString = "STYCKLISTA Klass B";
                                                                }
                                                                else
                                                                {
                                                                    att.TextString = attvalue;
                                                                }
                                                            }
                                                            // Later layouts overwrite earlier values for the
                                                            // same tag, as in the model space pass.
                                                            if (dataheaderlist.Contains(att.Tag))
                                                            {
                                                                returndm[att.Tag] = att.TextString;
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        MessageBox.Show(ex.Message + " " + ex.StackTrace);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The flag is copied from the input into the result so the xrecord below
                        // can be built from the result alone.
                        if (dwgdata.GetKeys().Contains("DWG_FROM_TELEREG"))
                        {
                            returndm.SetParam("DWG_FROM_TELEREG", dwgdata["DWG_FROM_TELEREG"]);
                        }
                        // Opened for write because the IxdeRoTELE dictionary may have to be added
                        // to it.
                        Autodesk.AutoCAD.DatabaseServices.DBDictionary namedobjectsdictionary = transaction.GetObject(db.NamedObjectsDictionaryId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite)
                            as Autodesk.AutoCAD.DatabaseServices.DBDictionary;
                        Autodesk.AutoCAD.DatabaseServices.DBDictionary teledictionary = null;
                        // Reuses an existing IxdeRoTELE entry; the as cast gives null when the
                        // entry is not a dictionary.
                        if (namedobjectsdictionary.Contains("IxdeRoTELE"))
                            teledictionary = transaction.GetObject(namedobjectsdictionary["IxdeRoTELE"],
                             Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.DBDictionary;
                        // Created and handed to the transaction when missing, so later runs find
                        // and reuse it.
                        if (teledictionary == null)
                        {
                            teledictionary = new Autodesk.AutoCAD.DatabaseServices.DBDictionary();
                            namedobjectsdictionary.SetAt("IxdeRoTELE", teledictionary);
                            transaction.AddNewlyCreatedDBObject(teledictionary, true);
                        }

                        Autodesk.AutoCAD.DatabaseServices.Xrecord xrecord = null;
                        // Reuses an existing TeleRegImported record; the as cast gives null when
                        // the entry is not an xrecord.
                        if (teledictionary.Contains("TeleRegImported"))
                            xrecord = transaction.GetObject(teledictionary["TeleRegImported"], Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Xrecord;
                        if (xrecord == null)
                        {
                            xrecord = new Autodesk.AutoCAD.DatabaseServices.Xrecord();
                            teledictionary.SetAt("TeleRegImported", xrecord);
                            transaction.AddNewlyCreatedDBObject(xrecord, true);
                        }

                        // The record gets one text entry with group code 1 for each result key
                        // containing DWG_FROM_TELEREG, in the form key|value. A result with
                        // DWG_FROM_TELEREG = YES gives "DWG_FROM_TELEREG|YES", the text
                        // GetDrawingType searches for. With no such key the record gets an empty
                        // buffer.
                        Autodesk.AutoCAD.DatabaseServices.TypedValue[] values = new Autodesk.AutoCAD.DatabaseServices.TypedValue[0];

                        foreach (string attrib in returndm.GetKeys())
                        {
                            if (attrib.Contains("DWG_FROM_TELEREG"))
                            {
                                // The array grows by one slot per matching key and the new entry
                                // goes into the last slot.
                                Array.Resize<Autodesk.AutoCAD.DatabaseServices.TypedValue>(ref values, values.Length + 1);
                                values.SetValue(new Autodesk.AutoCAD.DatabaseServices.TypedValue(1, attrib + "|" + returndm.GetStrParam("DWG_FROM_TELEREG")), values.Length - 1);
                            }
                        }
                        Autodesk.AutoCAD.DatabaseServices.ResultBuffer buffer = new Autodesk.AutoCAD.DatabaseServices.ResultBuffer(values);

                        xrecord.Data = buffer;

                        // The commit comes before the save so the file written below includes the
                        // attribute changes and the xrecord.
                        transaction.Commit();
                    }
                    // Saves in AC1024 format whatever format the file had, overwriting it in
                    // place once the file it was read from is closed.
                    db.CloseInput(true);
                    db.SaveAs(filename, Autodesk.AutoCAD.DatabaseServices.DwgVersion.AC1024);
                }
            }

            // Empty when the file does not exist; in read mode it holds the texts as they were in
            // the file.
            return returndm;
        }

        /// <summary>
        /// LISP entry point taking a drawing path as its first argument. The drawing's telereg
        /// title-block attributes are read through DLLWraper.UpdateDrawing in read mode, renamed to
        /// the program's own tags and passed to GblVal.updateDrawingData together with the full
        /// path. Called with no arguments it does nothing.
        /// </summary>
        [LispFunction("teleregimport")]
        public void teleregimport(Autodesk.AutoCAD.DatabaseServices.ResultBuffer rbfArgs)
        {
            if (rbfArgs != null)
            {
                Autodesk.AutoCAD.DatabaseServices.TypedValue[] param = rbfArgs.AsArray();
                // The first argument is turned into text and resolved to a full path, so a
                // relative path is taken from the process's current directory.
                var drawingfile = new FileInfo(Convert.ToString(param[0].Value));
                // Tags to request, all with empty values. DWG_FROM_TELEREG = YES marks a telereg
                // import; in ImportDrawing and UpdateAttributes that key makes every key of the
                // input map a tag to return.
                DataMap allmapping = new DataMap();
                allmapping.SetParam("RAD1", "");
                allmapping.SetParam("RAD2", "");
                allmapping.SetParam("RAD3", "");
                allmapping.SetParam("RAD4", "");
                allmapping.SetParam("DOK_TYP", "");
                allmapping.SetParam("DOK_NR", "");
                allmapping.SetParam("REVINDERING", "");
                allmapping.SetParam("ORT", "");
                allmapping.SetParam("TELE", "");
                allmapping.SetParam("RIT", "");
                allmapping.SetParam("DATUM", "");
                allmapping.SetParam("GRANSK", "");
                allmapping.SetParam("ARB.NR.", "");
                allmapping.SetParam("REV", "");
                allmapping.SetParam("DWG-FIL", "");
                allmapping.SetParam("PLOTTAD", "");
                allmapping.SetParam("RAD1", "");
                allmapping.SetParam("STÄLL", "");
                allmapping.SetParam("FÄLT", "");
                allmapping.SetParam("PLINT", "");
                allmapping.SetParam("ANL.TYP", "");
                allmapping.SetParam("DWG_FROM_TELEREG", "YES");
                allmapping.SetParam("FilNamn", "");
                string filename = drawingfile.FullName;
                if (System.IO.File.Exists(filename))
                {
                    // Set before the read so that the drawing opened for it is closed again;
                    // UpdateAttributes and UpdateBlockAttributesFoundInDrawing close their drawing
                    // only while this flag is true.
                    GblVal.CloseNewDrawing = true;
                    DataMap returndm = DLLWraper.UpdateDrawing(filename, allmapping, OpenMode.ForRead);
                    // Maps each program tag (key) to the telereg tag it is read from (value). For
                    // example a title block with DOK_NR = 1234 gives DOKBET1 = 1234 in dmtelereg,
                    // and the telereg REV attribute feeds REVD.
                    DataMap mapping = new DataMap();
                    mapping.SetParam("DOKBET2", "RAD1");
                    mapping.SetParam("INNH1", "RAD2");
                    mapping.SetParam("OBJEKT2", "RAD4");
                    mapping.SetParam("BLANKETTYP", "DOK_TYP");
                    mapping.SetParam("DOKBET1", "DOK_NR");
                    mapping.SetParam("REV", "REVINDERING");
                    mapping.SetParam("FOR2", "ORT");
                    mapping.SetParam("FOR3", "TELE");
                    mapping.SetParam("RIT", "RIT");
                    mapping.SetParam("DATUM", "DATUM");
                    mapping.SetParam("GRANSK", "GRANSK");
                    mapping.SetParam("PROJNR", "ARB.NR.");
                    mapping.SetParam("REVD", "REV");
                    mapping.SetParam("DWG-FIL", "DWG-FIL");
                    mapping.SetParam("UTSKRIVEN", "PLOTTAD");
                    mapping.SetParam("DWG_FROM_TELEREG", "DWG_FROM_TELEREG");
                    mapping.SetParam("FilNamn", "FilNamn");
                    DataMap dmtelereg = new DataMap();
                    // An empty result, for instance after a failed read, leaves the stored drawing
                    // data untouched.
                    if (returndm.Count != 0)
                    {
                        foreach (string key in mapping.GetKeys())
                        {
                            // Every program tag in the mapping is set, with GetStrParam supplying
                            // whatever DataMap returns for a telereg tag the drawing did not have.
                            dmtelereg.SetParam(key, returndm.GetStrParam(mapping.GetStrParam(key)));
                        }
                        // RevDate takes the same value as REVD, which came from the telereg REV
                        // attribute.
                        dmtelereg["RevDate"] = dmtelereg["REVD"];
                        GblVal.updateDrawingData(dmtelereg, filename);
                    }
                }
                else
                {
                    // A missing file is only reported on the command line; nothing is stored.
                    DLLWraper.WriteMessage("Error: Synkdatabasefromdwg file not found" + filename);
                }
            }
        }

        /// <summary>
        /// LISP function taking a drawing path as its first argument: opens that drawing in the
        /// editor and keeps it as Document. Without arguments it does nothing.
        /// </summary>
        [LispFunction("c:teleopen")]
        public void teleopen(Autodesk.AutoCAD.DatabaseServices.ResultBuffer rbfArgs)
        {
            if (rbfArgs != null)
            {
                Autodesk.AutoCAD.DatabaseServices.TypedValue[] param = rbfArgs.AsArray();
                var drawingfile = new FileInfo(Convert.ToString(param[0].Value));
                this.Document = this.App.Documents.Open(drawingfile.FullName, Type.Missing, Type.Missing);
            }
        }

        [LispFunction("c:teledshowicondialog")]
        public Autodesk.AutoCAD.DatabaseServices.ResultBuffer teledshowicondialog(Autodesk.AutoCAD.DatabaseServices.ResultBuffer rbfArgs)
        {
            return null;
        }

        void ActiveDocument_EndCommand(string CommandName)
        {
            System.Windows.Forms.MessageBox.Show(CommandName);
        }

        /// <summary>
        /// Opens the file in the editor, then regenerates all viewports of the active document so
        /// the drawing is redrawn in full.
        /// </summary>
        public override void OpenDrawing(string filename)
        {
            this.App.Documents.Open(filename, Type.Missing, Type.Missing);
            this.App.ActiveDocument.Regen(WEC.AcRegenType.acAllViewports);
        }

        /// <summary>
        /// Two paths run through this method. In ForWrite mode the work is handed to
        /// UpdateBlockAttributesFoundInDrawing and the input map is returned as it came. In read
        /// mode the drawing is opened in the editor, matching attributes of its block references
        /// are collected into the result, paper layouts are searched when model space gave no
        /// match, and row tables are added when dwgdata asks for STYCKLISTA. Any error is shown in
        /// a message box and the result gathered so far is returned.
        /// </summary>
        public override DataMap UpdateAttributes(string filename, DataMap dwgdata, OpenMode mode)
        {
            DataMap returndm = new DataMap();
            try
            {
                string[] dataheaderlist = new string[] { "BLANKETTYP", "INNH1", "INNH2", "DATUM", "REVD", "DOKBET1", "UTSKRIVEN", "STATUS", "SIDA", "FORTS", "INNH5", "INNH4", "INNH3", "ANM5", "ANM4", "ANM3", "ANM2", "ANM1", "FilNamn" };
                DataMap dwgmapping = new DataMap();
                dwgmapping.SetParam("BLANKETTYP", string.Empty);
                dwgmapping.SetParam("OBJEKT1", string.Empty);
                dwgmapping.SetParam("OBJEKT2", string.Empty);
                dwgmapping.SetParam("STATUS", string.Empty);
                dwgmapping.SetParam("REV", string.Empty);
                dwgmapping.SetParam("DOKBET1", string.Empty);
                dwgmapping.SetParam("SIDA", string.Empty);
                dwgmapping.SetParam("FORTS", string.Empty);
                dwgmapping.SetParam("FOR1", string.Empty);
                dwgmapping.SetParam("FOR2", string.Empty);
                dwgmapping.SetParam("FOR3", string.Empty);
                dwgmapping.SetParam("FOR4", string.Empty);
                dwgmapping.SetParam("RIT", string.Empty);
                dwgmapping.SetParam("DATUM", string.Empty);
                dwgmapping.SetParam("PROJNR", string.Empty);
                dwgmapping.SetParam("REVD", string.Empty);
                dwgmapping.SetParam("UTSKRIVEN", string.Empty);
                dwgmapping.SetParam("ANM1", string.Empty);
                dwgmapping.SetParam("ANM2", string.Empty);
                dwgmapping.SetParam("ANM3", string.Empty);
                dwgmapping.SetParam("ANM4", string.Empty);
                dwgmapping.SetParam("ANM5", string.Empty);
                dwgmapping.SetParam("INNH1", string.Empty);
                dwgmapping.SetParam("INNH2", string.Empty);
                dwgmapping.SetParam("INNH3", string.Empty);
                dwgmapping.SetParam("INNH4", string.Empty);
                dwgmapping.SetParam("INNH5", string.Empty);
                dwgmapping.SetParam("DOKBET2", string.Empty);
                dwgmapping.SetParam("FilNamn", string.Empty);

                // The tags returned are the keys of dwgmapping, plus every key of dwgdata for a
                // telereg import; duplicates are kept, which does no harm because the list is only
                // searched with Contains.
                dataheaderlist = dwgmapping.Keys;
                if (dwgdata.GetKeys().Contains("DWG_FROM_TELEREG"))
                {
                    List<string> allattributes = new List<string>();
                    allattributes.AddRange(dataheaderlist.ToArray());
                    allattributes.AddRange(dwgdata.GetKeys());
                    dataheaderlist = allattributes.ToArray();
                }

                // Write mode returns dwgdata itself, so the caller gets back its own values and
                // not texts read from the drawing.
                if (mode == OpenMode.ForWrite)
                {
                    UpdateBlockAttributesFoundInDrawing(dwgdata, filename);
                    return dwgdata;
                }

                //Add textstyle that are missing in drawing if accesable
                GetTextStyleList();
                // Title-block names that mark a telereg drawing, stored in lower case for the
                // case-insensitive name tests below.
                List<string> teleregblocks = new List<string>();
                teleregblocks.Add("stämpel_övriga_stående".ToLower());
                teleregblocks.Add("stämpel_övriga5".ToLower());
                teleregblocks.Add("stämpel_panelkort_liggande".ToLower());
                teleregblocks.Add("te_blankett".ToLower());
                teleregblocks.Add("te_bl31".ToLower());

                // The opened drawing becomes Document and its model space becomes ModelSpace;
                // SetXData and the row readers below depend on both.
                this.Document = this.App.Documents.Open(filename, Type.Missing, Type.Missing);
                this.ModelSpace = this.Document.ModelSpace;
                bool titleblockfound = false;
                // COM iteration over model space, in the drawing's entity order.
                foreach (AcadEntity ent in this.ModelSpace)
                {
                    if (ent.EntityName == "AcDbBlockReference")
                    {
                        WEC.AcadBlockReference attblock = ent as WEC.AcadBlockReference;
                        // A title block counts by name alone, even when it has no attributes.
                        if (teleregblocks.Contains(attblock.Name.ToLower()))
                            titleblockfound = true;
                        if (attblock.HasAttributes)
                        {
                            object[] attribs = attblock.GetAttributes();
                            for (int attindex = 0; attindex < attribs.Length; attindex++)
                            {
                                Autodesk.AutoCAD.Interop.Common.AcadAttributeReference att = attribs[attindex] as Autodesk.AutoCAD.Interop.Common.AcadAttributeReference;
                                // Passes over items from GetAttributes that are not attribute
                                // references.
                                if (att.ObjectName == "AcDbAttribute")
                                {
                                    // In read mode an attribute counts when its tag is a key of
                                    // dwgdata, or when it belongs to a telereg title block and
                                    // dwgdata carries DWG_FROM_TELEREG; either way the search of
                                    // paper layouts below is then skipped.
                                    if (dwgdata.GetKeys().Contains(att.TagString) || (teleregblocks.Contains(attblock.Name.ToLower()) && dwgdata.GetKeys().Contains("DWG_FROM_TELEREG")))
                                    {
                                        titleblockfound = true;
                                        if (mode == OpenMode.ForWrite)
                                        {
                                            string attvalue = string.Empty;
                                            if (att.TagString.ToLower().Trim() == "blankettyp" || dwgdata.GetStrParam(att.TagString).ToUpper().Contains("BLANKETT") || dwgdata.GetStrParam(att.TagString).ToUpper().Contains("DRIFT")
                                                || dwgdata.GetStrParam(att.TagString).ToUpper().Contains("ANLÄGGNINGSINTYG DATANÄT"))
                                            {
                                                attvalue = dwgdata.GetStrParam(att.TagString);
                                            }
                                            else
                                            {
                                                string fullvalue = dwgdata.GetStrParam(att.TagString);
                                                attvalue = fullvalue.Split(' ').First();
                                            }
                                            if (dwgdata.GetStrParam(att.TagString).ToUpper().Contains("STYCKLISTA KLASS B"))
                                            {
                                                att.TextString = "STYCKLISTA Klass B";
                                            }
                                            else
                                            {
                                                att.TextString = attvalue;
                                            }
                                        }
                                        // A tag met in several blocks keeps the text of the last
                                        // one read.
                                        if (dataheaderlist.Contains(att.TagString))
                                        {
                                            returndm[att.TagString] = att.TextString;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                Autodesk.AutoCAD.Interop.Common.AcadLayout curlayout = null;
                try
                {
                    // The active layout is read only to decide at the end whether TILEMODE is put
                    // back; if reading it fails it stays null and TILEMODE is left as the layout
                    // walk set it.
                    curlayout = this.Document.ActiveLayout;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error 658 " + ex.Message + " " + ex.StackTrace);
                }
                // Read before any layout switch, as making a paper layout active sets TILEMODE to 0.
                object originalTilemode = this.Document.GetVariable("TILEMODE");
                if (!titleblockfound)
                {
                    // Each paper layout in turn is made active with TILEMODE 0, so that the
                    // PaperSpace collection then yields that layout's entities.
                    foreach (WEC.AcadLayout layout in this.Document.Layouts)
                    {
                        //if someone had written model and not Model in the title
                        if (layout.Name.ToLower().Contains("model"))
                            continue;
                        // continue rather than break, so once a match is found the remaining
                        // layouts are passed over without being activated.
                        if (titleblockfound)
                            continue;
                        try
                        {
                            this.Document.ActiveLayout = layout;
                            this.Document.SetVariable("TILEMODE", 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Error 689 " + ex.Message + " " + ex.StackTrace);
                        }

                        // Same attribute rules as for model space, applied to the active paper
                        // layout.
                        foreach (AcadEntity ent in this.Document.PaperSpace)
                        {
                            if (ent.EntityName == "AcDbBlockReference")
                            {
                                WEC.AcadBlockReference attblock = ent as WEC.AcadBlockReference;
                                if (teleregblocks.Contains(attblock.Name.ToLower()))
                                    titleblockfound = true;
                                if (attblock.HasAttributes)
                                {
                                    object[] attribs = attblock.GetAttributes();
                                    for (int attindex = 0; attindex < attribs.Length; attindex++)
                                    {
                                        Autodesk.AutoCAD.Interop.Common.AcadAttributeReference att = attribs[attindex] as Autodesk.AutoCAD.Interop.Common.AcadAttributeReference;
                                        if (att.ObjectName == "AcDbAttribute")
                                        {
                                            if (dwgdata.GetKeys().Contains(att.TagString) || (teleregblocks.Contains(attblock.Name.ToLower()) && dwgdata.GetKeys().Contains("DWG_FROM_TELEREG")))
                                            {
                                                titleblockfound = true;
                                                if (mode == OpenMode.ForWrite)
                                                {
                                                    string attvalue = string.Empty;
                                                    if (att.TagString.ToLower().Trim() == "blankettyp" || dwgdata.GetStrParam(att.TagString).ToUpper().Contains("BLANKETT") || dwgdata.GetStrParam(att.TagString).ToUpper().Contains("DRIFT")
                                                        || dwgdata.GetStrParam(att.TagString).ToUpper().Contains("ANLÄGGNINGSINTYG DATANÄT"))
                                                    {
                                                        attvalue = dwgdata.GetStrParam(att.TagString);
                                                    }
                                                    else
                                                    {
                                                        string fullvalue = dwgdata.GetStrParam(att.TagString);
                                                        attvalue = fullvalue.Split(' ').First();
                                                    }
                                                    if (dwgdata.GetStrParam(att.TagString).ToUpper().Contains("STYCKLISTA KLASS B"))
                                                    {
                                                        att.TextString = "STYCKLISTA Klass B";
                                                    }
                                                    else
                                                    {
                                                        att.TextString = attvalue;
                                                    }
                                                }
                                                if (dataheaderlist.Contains(att.TagString))
                                                {
                                                    returndm[att.TagString] = att.TextString;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Putting back the TILEMODE value read before the walk returns the drawing to the
                // model or paper view it was opened in.
                if (curlayout != null)
                {
                    try
                    {
                        this.Document.SetVariable("TILEMODE", originalTilemode);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error 743 " + ex.Message + " " + ex.StackTrace);
                    }
                }
                // For a telereg import the flag is copied into the result and SetXData writes the
                // TeleRegImported xrecord into the opened drawing.
                if (dwgdata.GetKeys().Contains("DWG_FROM_TELEREG"))
                {
                    returndm.SetParam("DWG_FROM_TELEREG", dwgdata["DWG_FROM_TELEREG"]);
                    SetXData(returndm);
                }
                // Row data is read only when dwgdata asks for it; the form types BLANKETT14GS and
                // BLANKETT25GS, compared in upper case, are read as APPARATLISTA rows, all others
                // as STYCKLISTA rows.
                if (dwgdata.GetBoolParam("STYCKLISTA") == true)
                {
                    if (dwgdata.GetStrParam("BLANKETTYPListSelectedValue").ToUpper() == "BLANKETT14GS" ||
                        dwgdata.GetStrParam("BLANKETTYPListSelectedValue").ToUpper() == "BLANKETT25GS")
                    {
                        ReadAttributeDataAPPARATLISTA(returndm);
                    }
                    else
                    {
                        ReadAttributeDataSTYCKLISTA(returndm);
                    }
                }
                if (mode == OpenMode.ForWrite)
                    this.Document.Save();
                // The drawing stays open in the editor unless GblVal.CloseNewDrawing is set.
                if (GblVal.CloseNewDrawing)
                {
                    this.Document.Close(Type.Missing, Type.Missing);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " " + ex.StackTrace);
            }
            return returndm;
        }

        /// <summary>
        /// Write path of UpdateAttributes: opens the drawing in the editor and writes each dwgdata
        /// value into the attribute with the same tag in every block reference of every layout,
        /// model space included. A block with a FOR4 attribute gets its logo refreshed, the marker
        /// xrecord and row table are written when asked for, and the drawing is then regenerated,
        /// saved, and closed if GblVal.CloseNewDrawing is set.
        /// </summary>
        private void UpdateBlockAttributesFoundInDrawing(DataMap dwgdata, string filename)
        {
            this.Document = this.App.Documents.Open(filename, Type.Missing, Type.Missing);
            this.ModelSpace = this.Document.ModelSpace;
            // With the logo option on, the four FOR values are emptied in dwgdata before writing,
            // so those attributes are cleared; the test is on the text "true" in any case.
            if (dwgdata.GetStrParam("chklogga").ToLower() == "true")
            {
                dwgdata.SetParam("FOR1", string.Empty);
                dwgdata.SetParam("FOR2", string.Empty);
                dwgdata.SetParam("FOR3", string.Empty);
                dwgdata.SetParam("FOR4", string.Empty);
            }
            // Layouts are walked by index and each layout's Block holds its entities, so no layout
            // has to be made active and TILEMODE is never touched.
            for (int i = 0; i < this.Document.Layouts.Count; i++)
            {
                WEC.AcadLayout layout = this.Document.Layouts.Item(i);
                for (int j = 0; j < layout.Block.Count; j++)
                {
                    // The as cast gives null for entities that are not block references, which are
                    // passed over.
                    WEC.AcadBlockReference attblock = layout.Block.Item(j) as WEC.AcadBlockReference;
                    if (attblock != null)
                    {
                        if (attblock.HasAttributes)
                        {
                            object[] attribs = attblock.GetAttributes();
                            WEC.AcadAttributeReference foretagfound = null;
                            for (int attindex = 0; attindex < attribs.Length; attindex++)
                            {
                                WEC.AcadAttributeReference att = attribs[attindex] as WEC.AcadAttributeReference;
                                // Remembers the FOR4 attribute of this block, tag compared in
                                // lower case; if a block holds more than one, the last is kept.
                                if (att.TagString.ToLower() == "for4")
                                    foretagfound = att;
                                string attvalue = string.Empty;
                                GblVal.AppendLog("attribute name " + att.TagString);
                                // Tags must equal a dwgdata key exactly, case included, unlike the
                                // FOR4 test above.
                                if (dwgdata.Keys.Contains(att.TagString))
                                {
                                    GblVal.AppendLog("attribute name " + att.TagString + " : value = " + dwgdata.GetStrParam(att.TagString));
                                    // Values are written in full unless the tag is BLANKETTYP and
                                    // the value names none of the listed form types, in which case
                                    // only the first word is kept.
                                    if (att.TagString.ToLower().Trim() != "blankettyp" || dwgdata.GetStrParam(att.TagString).ToUpper().Contains("BLANKETT") || dwgdata.GetStrParam(att.TagString).ToUpper().Contains("DRIFT")
                                        || dwgdata.GetStrParam(att.TagString).ToUpper().Contains("ANLÄGGNINGSINTYG DATANÄT"))
                                    {
                                        try
                                        {
                                            // OBJEKT1 gets its own rule only when dwgdata has an
                                            // OBJEKTDisplayMember or OBJEKTValueMember key, names
                                            // compared in lower case. With OBJEKTStandard equal to
                                            // new, the text is display + " =" + value, so "A" and
                                            // "12" give "A =12"; otherwise the OBJEKT1 value is
                                            // written as given.
                                            if (att.TagString.ToLower().Trim() != "objekt1")
                                                attvalue = dwgdata.GetStrParam(att.TagString);
                                            else if (dwgdata.Keys.Where(k => k.ToLower() == "objektdisplaymember" || k.ToLower() == "objektvaluemember").ToArray().Length != 0)
                                            {
                                                GblVal.AppendLog("found objektdisplaymember " + dwgdata.GetStrParam("OBJEKTDisplayMember") + " =" + dwgdata.GetStrParam("OBJEKTValueMember"));
                                                if (dwgdata.GetStrParam("OBJEKTStandard") == "new")
                                                {
                                                    attvalue = dwgdata.GetStrParam("OBJEKTDisplayMember") + " =" + dwgdata.GetStrParam("OBJEKTValueMember");
                                                }
                                                else
                                                {
                                                    attvalue = dwgdata.GetStrParam(att.TagString);
                                                }
                                            }
                                            else
                                            {
                                                GblVal.AppendLog("not found objektdisplaymember " + dwgdata.GetStrParam("OBJEKTDisplayMember") + " =" + dwgdata.GetStrParam("OBJEKTValueMember"));
                                                attvalue = dwgdata.GetStrParam(att.TagString);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failure while choosing the value is only logged;
                                            // attvalue then stays empty and that empty text is
                                            // still written below.
                                            GblVal.AppendLog(" LN 1010 attribute name " + att.TagString + " : value = " + dwgdata.GetStrParam(att.TagString) + " " + ex.Message + " " + ex.StackTrace);
                                        }

                                    }
                                    else
                                    {
                                        // A BLANKETTYP value naming no form type keeps only the text
                                        // before the first space, for example "B-12 plan" becomes "B-12".
                                        string fullvalue = dwgdata.GetStrParam(att.TagString);
                                        attvalue = fullvalue.Split(' ').First();
                                    }
                                    // Applies after the value is chosen, for every tag: a value
                                    // containing STYCKLISTA KLASS B in any case is replaced by the
                                    // fixed spelling.
                                    if (dwgdata.GetStrParam(att.TagString).ToUpper().Contains("STYCKLISTA KLASS B"))
                                    {
                                        att.TextString = "STYCKLISTA Klass B";
                                    }
                                    else
                                    {
                                        att.TextString = attvalue;
                                    }
                                }
                            }
                            // The logo is refreshed once for each block with a FOR4 attribute, in
                            // the same layout block that holds that title block.
                            if (foretagfound != null)
                            {
                                UpdateLogoInformation(dwgdata, foretagfound, layout.Block, attblock.Name);
                            }
                        }
                    }
                }
            }
            // SetXData writes into Document, which is the drawing opened above.
            if (dwgdata.GetKeys().Contains("DWG_FROM_TELEREG"))
            {
                dwgdata.SetParam("DWG_FROM_TELEREG", dwgdata["DWG_FROM_TELEREG"]);
                SetXData(dwgdata);
            }
            if (dwgdata.GetBoolParam("STYCKLISTA") == true)
            {
                // The row table to write comes from the caller under SYSTEM.DATA.DATATABLE; a
                // table with an ATT-POSNR column is written in the APPARATLISTA form, any other in
                // the STYCKLISTA form.
                System.Data.DataTable adbdatatable = (System.Data.DataTable)dwgdata.GetParam("SYSTEM.DATA.DATATABLE");
                if (adbdatatable.Columns.Contains("ATT-POSNR"))
                {
                    WriteAttributeDataAPPARATLISTA(dwgdata);
                }
                else
                {
                    WriteAttributeDataSTYCKLISTA(dwgdata);
                }
            }
            // Regenerated so the changed attribute texts show, then saved in place.
            this.Document.Regen(AcRegenType.acAllViewports);
            this.Document.Save();
            if (GblVal.CloseNewDrawing)
            {
                this.Document.Close(Type.Missing, Type.Missing);
            }
        }

        /// <summary>
        /// Removes every block reference in the same space whose name starts with "ixderologo",
        /// in any case, then inserts the logo file again if the logo option is on. block_name is
        /// not used.
        /// </summary>
        private void UpdateLogoInformation(DataMap dwgdata, WEC.AcadAttributeReference foretagfound, WEC.AcadBlock space, string block_name)
        {
            // Deleting while walking by index shifts the later items down, so the index steps
            // back after each delete and the item right after it is checked too.
            for (int j = 0; j < space.Count; j++)
            {
                // Item(j) is read afresh on each pass because the collection shrinks on delete:
                // with logos at 0 and 1, deleting the first moves the second to 0, j returns to 0
                // and that one is deleted too.
                WEC.AcadBlockReference otherblock = space.Item(j) as WEC.AcadBlockReference;
                if (otherblock != null)
                {
                    if (otherblock.Name.ToLower().StartsWith("ixderologo"))
                    {
                        otherblock.Delete();
                        j--;
                    }
                }
            }
            // Same "true" test in any case as the one that emptied the FOR values.
            if (dwgdata.GetStrParam("chklogga").ToLower() == "true")
            {
                // FileInfo resolves LogoFileName to a full path, taking a relative name from the
                // current directory; the file is inserted as a block at scale 1 and rotation 0.
                FileInfo fileinfo = new FileInfo(dwgdata.GetStrParam("LogoFileName"));
                double[] foretaginsertpoint = foretagfound.InsertionPoint;
                // The insertion point is the FOR4 attribute's point moved by fixed offsets in X
                // and Y with Z kept, so an attribute at (10, 20, 0) puts the logo at (8.994,
                // 18.656, 0).
                double[] insertionpoint = new double[] { foretaginsertpoint[0] - 1.006, foretaginsertpoint[1] - 1.344, foretaginsertpoint[2] };
                space.InsertBlock(insertionpoint, fileinfo.FullName, 1, 1, 1, 0, Type.Missing);
            }

        }

        /// <summary>
        /// Opens the drawing and activates each layout in turn: a layout whose name contains model
        /// gets TILEMODE 1 and its model space is read, any other gets TILEMODE 0 and its paper
        /// space is read. Matching dwgdata values are written into the attributes, then TILEMODE is
        /// put back, the marker xrecord written, the drawing saved, and closed if
        /// GblVal.CloseNewDrawing is set.
        /// </summary>
        private void UpdateBlockAttributesFoundInDrawing_OLD(DataMap dwgdata, string filename)
        {
            this.Document = this.App.Documents.Open(filename, Type.Missing, Type.Missing);
            Autodesk.AutoCAD.Interop.Common.AcadLayout curlayout = null;
            GblVal.AppendLog("this.App.Documents.Open(filename); done");
            try
            {
                curlayout = this.Document.ActiveLayout;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error 969 " + ex.Message + " " + ex.StackTrace);
            }
            object originalTilemode = 1;
            originalTilemode = this.Document.GetVariable("TILEMODE");

            foreach (WEC.AcadLayout layout in this.Document.Layouts)
            {
                try
                {
                    this.Document.ActiveLayout = layout;
                    this.Document.SetVariable("TILEMODE", 0);
                    GblVal.AppendLog("TILEMODE 0");
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error 988 " + ex.Message + " " + ex.StackTrace);
                }
                GblVal.AppendLog(layout.Name.ToLower() + " " + layout.Name.ToLower().Contains("modelspace"));
                bool ismodelspace = false;
                // Names are matched by substring in lower case, so a layout called "Model 2" is
                // also handled as model space.
                if (layout.Name.ToLower().Contains("model"))
                {
                    ismodelspace = true;
                    this.Document.SetVariable("TILEMODE", 1);
                }
                else
                {
                    ismodelspace = false;
                }
                if (ismodelspace)
                {
                    foreach (AcadEntity ent in this.Document.ModelSpace)
                    {
                        if (ent.EntityName == "AcDbBlockReference")
                        {
                            WEC.AcadBlockReference attblock = ent as WEC.AcadBlockReference;
                            GblVal.AppendLog(attblock.Name);
                            if (attblock.HasAttributes)
                            {
                                object[] attribs = attblock.GetAttributes();
                                for (int attindex = 0; attindex < attribs.Length; attindex++)
                                {
                                    WEC.AcadAttributeReference att = attribs[attindex] as WEC.AcadAttributeReference;
                                    string attvalue = string.Empty;
                                    GblVal.AppendLog("attribute name " + att.TagString);
                                    if (dwgdata.Keys.Contains(att.TagString))
                                    {
                                        GblVal.AppendLog("attribute name " + att.TagString + " : value = " + dwgdata.GetStrParam(att.TagString));
                                        if (att.TagString.ToLower().Trim() == "blankettyp" || dwgdata.GetStrParam(att.TagString).ToUpper().Contains("BLANKETT") || dwgdata.GetStrParam(att.TagString).ToUpper().Contains("DRIFT")
                                            || dwgdata.GetStrParam(att.TagString).ToUpper().Contains("ANLÄGGNINGSINTYG DATANÄT"))
                                        {
                                            attvalue = dwgdata.GetStrParam(att.TagString);
                                        }
                                        else
                                        {
                                            string fullvalue = dwgdata.GetStrParam(att.TagString);
                                            attvalue = fullvalue.Split(' ').First();
                                        }
                                        if (dwgdata.GetStrParam(att.TagString).ToUpper().Contains("STYCKLISTA KLASS B"))
                                        {
                                            att.TextString = "STYCKLISTA Klass B";
                                        }
                                        else
                                        {
                                            att.TextString = attvalue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (AcadEntity ent in this.Document.PaperSpace)
                    {
                        if (ent.EntityName == "AcDbBlockReference")
                        {
                            WEC.AcadBlockReference attblock = ent as WEC.AcadBlockReference;
                            GblVal.AppendLog(attblock.Name);
                            if (attblock.HasAttributes)
                            {
                                object[] attribs = attblock.GetAttributes();
                                for (int attindex = 0; attindex < attribs.Length; attindex++)
                                {
                                    WEC.AcadAttributeReference att = attribs[attindex] as WEC.AcadAttributeReference;
                                    string attvalue = string.Empty;
                                    GblVal.AppendLog("attribute name " + att.TagString);
                                    if (dwgdata.Keys.Contains(att.TagString))
                                    {
                                        GblVal.AppendLog("attribute name " + att.TagString + " : value = " + dwgdata.GetStrParam(att.TagString));
                                        if (att.TagString.ToLower().Trim() == "blankettyp" || dwgdata.GetStrParam(att.TagString).ToUpper().Contains("BLANKETT") || dwgdata.GetStrParam(att.TagString).ToUpper().Contains("DRIFT")
                                            || dwgdata.GetStrParam(att.TagString).ToUpper().Contains("ANLÄGGNINGSINTYG DATANÄT"))
                                        {
                                            attvalue = dwgdata.GetStrParam(att.TagString);
                                        }
                                        else
                                        {
                                            string fullvalue = dwgdata.GetStrParam(att.TagString);
                                            attvalue = fullvalue.Split(' ').First();
                                        }
                                        if (dwgdata.GetStrParam(att.TagString).ToUpper().Contains("STYCKLISTA KLASS B"))
                                        {
                                            att.TextString = "STYCKLISTA Klass B";
                                        }
                                        else
                                        {
                                            att.TextString = attvalue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Put back after the walk, since every activation above changed TILEMODE.
            try
            {
                this.Document.SetVariable("TILEMODE", originalTilemode);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error 1045 " + ex.Message + " " + ex.StackTrace);
            }
            if (dwgdata.GetKeys().Contains("DWG_FROM_TELEREG"))
            {
                dwgdata.SetParam("DWG_FROM_TELEREG", dwgdata["DWG_FROM_TELEREG"]);
                SetXData(dwgdata);
            }
            this.Document.Save();
            if (GblVal.CloseNewDrawing)
            {
                this.Document.Close(Type.Missing, Type.Missing);
            }
        }

        /// <summary>
        /// Writes every value of data, in the order GetKeys returns the keys, into an xrecord named
        /// LTC in the IxdeRoTELE dictionary of the active drawing, creating either when missing.
        /// Only the values are stored, not the keys, so {A: "x", B: "y"} becomes two group code 1
        /// entries "x" and "y" that take the place of what the record held. Errors are shown in a
        /// message box.
        /// </summary>
        public override void SetLTCXData(DataMap data)
        {
            try
            {
                WEC.AcadDictionary teledictionary = null;
                // Takes the active document, which then also becomes Document.
                this.Document = this.App.ActiveDocument;
                try
                {
                    // Item throws when the name is missing; the empty catch turns that into null,
                    // and the dictionary is then added below.
                    teledictionary = (AcadDictionary)this.Document.Dictionaries.Item("IxdeRoTELE");
                }
                catch (Exception ex)
                {

                }
                if (teledictionary == null)
                {
                    teledictionary = this.Document.Dictionaries.Add("IxdeRoTELE");
                }
                if (teledictionary != null)
                {
                    WEC.AcadXRecord xrecord = null;
                    try
                    {
                        // Same pattern for the record: a missing LTC entry leaves null and a new
                        // xrecord is added.
                        xrecord = (AcadXRecord)teledictionary.Item("LTC");
                    }
                    catch (Exception ex)
                    {

                    }
                    if (xrecord == null)
                    {
                        xrecord = teledictionary.AddXRecord("LTC");
                    }
                    if (xrecord != null)
                    {
                        short groupcode = new short();
                        short[] codes = new short[] { };
                        object[] values = new object[] { };

                        // Every entry uses group code 1, a text value.
                        groupcode = 1;

                        foreach (string attrib in data.GetKeys())
                        {
                            Array.Resize<short>(ref codes, codes.Length + 1);
                            Array.Resize<object>(ref values, values.Length + 1);
                            codes.SetValue(groupcode, codes.Length - 1);
                            values.SetValue(data.GetStrParam(attrib), values.Length - 1);
                        }
                        xrecord.SetXRecordData(codes, values);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes the TeleRegImported marker into the IxdeRoTELE dictionary of Document, creating
        /// the dictionary and the record when missing. One group code 1 entry is stored for each
        /// key of data containing DWG_FROM_TELEREG, as the key, a bar and the DWG_FROM_TELEREG
        /// value, for example "DWG_FROM_TELEREG|YES". Errors are shown in a message box.
        /// </summary>
        private void SetXData(DataMap data)
        {
            try
            {
                WEC.AcadDictionary teledictionary = null;
                try
                {
                    // A missing dictionary raises an error that is swallowed here, leaving
                    // teledictionary null.
                    teledictionary = (AcadDictionary)this.Document.Dictionaries.Item("IxdeRoTELE");
                }
                catch (Exception ex)
                {

                }
                if (teledictionary == null)
                {
                    teledictionary = this.Document.Dictionaries.Add("IxdeRoTELE");
                }
                if (teledictionary != null)
                {
                    WEC.AcadXRecord xrecord = null;
                    try
                    {
                        // A missing record makes Item throw; the empty catch leaves null and a new
                        // record is added below.
                        xrecord = (AcadXRecord)teledictionary.Item("TeleRegImported");
                    }
                    catch (Exception ex)
                    {

                    }
                    if (xrecord == null)
                    {
                        xrecord = teledictionary.AddXRecord("TeleRegImported");
                    }
                    if (xrecord != null)
                    {
                        short groupcode = new short();
                        short[] codes = new short[] { };
                        object[] values = new object[] { };
                        groupcode = 1;
                        bool updateteleregfromdrawing = false;

                        foreach (string attrib in data.GetKeys())
                        {
                            if (attrib.Contains("DWG_FROM_TELEREG"))
                            {
                                Array.Resize<short>(ref codes, codes.Length + 1);
                                Array.Resize<object>(ref values, values.Length + 1);
                                codes.SetValue(groupcode, codes.Length - 1);
                                // The value is always that of the DWG_FROM_TELEREG key, whichever
                                // matching key the entry is for.
                                values.SetValue(attrib + "|" + data.GetStrParam("DWG_FROM_TELEREG"), values.Length - 1);
                                updateteleregfromdrawing = true;
                            }
                        }
                        // With no matching key the record is left as it was instead of being
                        // emptied.
                        if (updateteleregfromdrawing)
                            xrecord.SetXRecordData(codes, values);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the drawing in the editor, decides its type and closes it without saving in every
        /// case. Block references of model space and then of each paper layout are checked in order
        /// and the first hit wins: a name in blocknamelist gives Tele, a name in teleregblocks or a
        /// tag from teleregattriblist gives TeleReg. With no hit the TeleRegImported xrecord
        /// decides, and any error gives UnKnown.
        /// </summary>
        public override DrawingType GetDrawingType(string filename, string[] blocknamelist)
        {
            bool errorfound = false;
            WEI.AcadDocument thisdrawing = this.App.Documents.Open(filename, Type.Missing, Type.Missing);

            WEC.AcadEntity finditem = null;
            // Empty arrays, so when no xrecord is read the final test finds nothing and the result
            // is UnKnown.
            object teleregxdata = new object[] { };
            object teleregxcode = new object[] { };
            List<string> teleregblocks = new List<string>();
            teleregblocks.Add("stämpel_övriga_stående".ToLower());
            teleregblocks.Add("stämpel_övriga5".ToLower());
            teleregblocks.Add("stämpel_panelkort_liggande".ToLower());
            teleregblocks.Add("te_blankett".ToLower());
            teleregblocks.Add("te_bl31".ToLower());
            // Known telereg attribute tags, stored in lower case to match tags lowered before the
            // lookup.
            string[] teleregattriblist = new string[] { "rad1", "rad2","rad4","dok_typ","dok_nr","revindering","ort", "tele", "rit", "datum", "gransk", "arb.nr.", "rev", "dwg-fil","plottad" };
            DrawingType teleregOrTele;

            try
            {
                //first check all blocks
                for (int i = 0; i < thisdrawing.ModelSpace.Count; i++)
                {
                    finditem = thisdrawing.ModelSpace.Item(i);
                    if (finditem.EntityName == "AcDbBlockReference")
                    {
                        // Block names are lowered before the lookup, so blocknamelist has to hold
                        // lower-case names to match.
                        if (blocknamelist.Contains((finditem as WEC.AcadBlockReference).Name.ToLower()))
                        {
                            GblVal.AppendLog("Checking drawing type: tele drawing type");
                            teleregOrTele = DrawingType.Tele;
                            return teleregOrTele;
                        }
                        if (teleregblocks.Contains((finditem as WEC.AcadBlockReference).Name.ToLower()))
                        {
                            GblVal.AppendLog("Checking drawing type: telereg drawing type");
                            teleregOrTele = DrawingType.TeleReg;
                            return teleregOrTele;
                        }
                        // Attributes are checked only after both name tests failed for this block.
                        WEC.AcadBlockReference attblock = finditem as WEC.AcadBlockReference;
                        if (attblock.HasAttributes)
                            {
                            object[] attribs = attblock.GetAttributes();
                            for (int attindex = 0; attindex < attribs.Length; attindex++)
                                {
                                WEC.AcadAttributeReference att = attribs[attindex] as WEC.AcadAttributeReference;
                                if (att.ObjectName == "AcDbAttribute")
                                {
                                    // A single known telereg tag on any block is enough to return
                                    // TeleReg.
                                    if (teleregattriblist.Contains(att.TagString.ToLower()))
                                        {
                                        teleregOrTele = DrawingType.TeleReg;
                                        return teleregOrTele;
                                        }
                                    }
                                }
                        }
                    }
                }

                //then check layouts
                foreach (WEC.AcadLayout layout in thisdrawing.Layouts)
                {
                    //if someone had written model
                    if (layout.Name.ToLower().Contains("model"))
                        continue;
                    // Making the layout active with TILEMODE 0 points PaperSpace at its entities;
                    // these changes go away when the drawing is closed without saving.
                    thisdrawing.ActiveLayout = layout;
                    object originalTilemode = thisdrawing.GetVariable("TILEMODE");
                    thisdrawing.SetVariable("TILEMODE", 0);
                    for (int i = 0; i < thisdrawing.PaperSpace.Count; i++)
                    {
                        finditem = thisdrawing.PaperSpace.Item(i);
                        if (finditem.EntityName == "AcDbBlockReference")
                        {
                            if (blocknamelist.Contains((finditem as WEC.AcadBlockReference).Name.ToLower()))
                            {
                                GblVal.AppendLog("check drawing type DrawingType.Tele");
                                teleregOrTele = DrawingType.Tele;
                                return teleregOrTele;
                            }
                            if (teleregblocks.Contains((finditem as WEC.AcadBlockReference).Name.ToLower()))
                            {
                                GblVal.AppendLog("check drawing type DrawingType.Telereg");
                                teleregOrTele = DrawingType.TeleReg;
                                return teleregOrTele;
                            }
                            WEC.AcadBlockReference attblock = finditem as WEC.AcadBlockReference;
                            if (attblock.HasAttributes)
                            {
                                object[] attribs = attblock.GetAttributes();
                                for (int attindex = 0; attindex < attribs.Length; attindex++)
                                {
                                    WEC.AcadAttributeReference att = attribs[attindex] as WEC.AcadAttributeReference;
                                    if (att.ObjectName == "AcDbAttribute")
                                    {
                                        if (teleregattriblist.Contains(att.TagString.ToLower()))
                                        {
                                            teleregOrTele = DrawingType.TeleReg;
                                            return teleregOrTele;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //then check for xdata
                WEC.AcadDictionary teledictionary = null;
                try
                {
                    // A missing dictionary or record makes Item throw; the empty catches leave
                    // null, and the test then falls through to UnKnown.
                    teledictionary = (Autodesk.AutoCAD.Interop.Common.AcadDictionary)thisdrawing.Dictionaries.Item("IxdeRoTELE");
                }
                catch (Exception ex)
                {

                }
                if (teledictionary != null)
                {
                    WEC.AcadXRecord xrecord = null;
                    try
                    {
                        xrecord = (Autodesk.AutoCAD.Interop.Common.AcadXRecord)teledictionary.Item("TeleRegImported");
                    }
                    catch (Exception ex)
                    {

                    }
                    if (xrecord != null)
                    {
                        // Fills the out values with the group codes and the data of the record.
                        xrecord.GetXRecordData(out teleregxcode, out teleregxdata);
                    }
                }
            }
            catch (Exception ex)
            {
                errorfound = true;
            }
            finally
            {
                // Also runs on the early returns inside the try, so the drawing is closed
                // whichever way the method leaves it.
                thisdrawing.Close(false, Type.Missing);
            }
            if (errorfound)
            {
                teleregOrTele = DrawingType.UnKnown;
            }
            else
            {
                // Each stored entry is turned into text and lowered, so "DWG_FROM_TELEREG|YES"
                // from SetXData or ImportDrawing matches while "DWG_FROM_TELEREG|NO" does not.
                if (((object[])teleregxdata).Where(s => s.ToString().ToLower().Contains("dwg_from_telereg|yes")).ToArray().Length != 0)
                {
                    GblVal.AppendLog("Checking drawing type: dwg_from_telereg|yes");
                    teleregOrTele = DrawingType.TeleReg;
                }
                else
                {
                    GblVal.AppendLog("Checking drawing type: dwg_from_telereg|no or not available");
                    teleregOrTele = DrawingType.UnKnown;
                }
            }
            return teleregOrTele;
        }

        /// <summary>
        /// Looks up the running objects listed under AutoCAD, keeps those that are AutoCAD COM
        /// application objects and returns the first whose main window belongs to processId, or
        /// simply the first when processId is 0. Returns null when the list is unavailable or
        /// nothing matches.
        /// </summary>
        private static WEI.AcadApplication ConnectToComHost(int processId)
        {
            var activeObjects = IntellicadDotNetLoader.RunObjectsTable.GetActiveObjectsList("AutoCAD");

            if (activeObjects == null)
            {
                return null;
            }

            // Each list entry carries a collection of objects; these are flattened into one
            // sequence and filtered by type.
            var acadApps = activeObjects.SelectMany(pair => pair.Value).OfType<WEI.AcadApplication>().ToArray();

            return acadApps.FirstOrDefault(app => CheckProcessId(app, processId));
        }

        /// <summary>
        /// Maps the application's main window handle to the id of the process that owns it; a
        /// processId of 0 matches any application.
        /// </summary>
        private static bool CheckProcessId(WEI.AcadApplication app, int processId)
        {
            var hwnd = new IntPtr(app.HWND);
            uint hostProcessId = 0;
            GetWindowThreadProcessId(hwnd, out hostProcessId);

            return processId == 0 || hostProcessId == processId;
        }

        //EnumChildWindows delegate
        public static bool EnumChildProc(int hwndChild, ref int lParam)
        {
            //retrieve the class name for this child
            var classname = new StringBuilder(128);
            GetClassName(hwndChild, classname, 128);
            //if it is the class we are looking for then save the HWND
            //and return FALSE to stop the enumeration, otherwise return TRUE
            //to continue enumerating
            if (classname.ToString() == "MDIClient")
            {
                lParam = hwndChild;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the drawing, lets GetTextStyleList add any missing text styles, then saves and
        /// closes it; the close passes false, so it makes no second save. GetTextStyleList works on
        /// the host's working database at the time of the call.
        /// </summary>
        public override void AddTextStyle(string drawingfilename)
        {
            this.Document = this.App.Documents.Open(drawingfilename, Type.Missing, Type.Missing);
            this.GetTextStyleList();
            this.Document.Save();
            this.Document.Close(false, Type.Missing);
        }

        /// <summary>
        /// Lists the non-empty text style names of the host's working database and adds the styles
        /// Arial, Isocp and Isocp2 when no style of that name exists in any case. Each new style
        /// has height 0, so the style does not fix a height, and is given its font file. Names
        /// added are appended to the returned list, and the commit keeps them in the database.
        /// </summary>
        public override List<string> GetTextStyleList()
        {
            List<string> textstylelist = new List<string>();
            Autodesk.AutoCAD.DatabaseServices.Database db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
            using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
            {
                Autodesk.AutoCAD.DatabaseServices.SymbolTable stable =
                        (Autodesk.AutoCAD.DatabaseServices.SymbolTable)tr.GetObject(db.TextStyleTableId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);

                foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId stObj in stable)
                {
                    Autodesk.AutoCAD.DatabaseServices.TextStyleTableRecord stRec =
                        (Autodesk.AutoCAD.DatabaseServices.TextStyleTableRecord)tr.GetObject(stObj, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                    if (stRec.Name != null)
                    {
                        if (stRec.Name != string.Empty)
                            textstylelist.Add(stRec.Name);
                    }
                }
                // Compared in lower case, so an existing style called ARIAL counts and no second
                // one is made.
                if (textstylelist.Where(s => s.ToLower() == "arial").ToArray().Length == 0)
                {
                    // The table is upgraded just before the first add. The later adds upgrade
                    // it only if it is not open for write yet, as a second upgrade throws.
                    stable.UpgradeOpen();
                    Autodesk.AutoCAD.DatabaseServices.TextStyleTableRecord tsarial = new Autodesk.AutoCAD.DatabaseServices.TextStyleTableRecord();
                    tsarial.Name = "Arial";
                    // The record is added to the table first, then given its properties, and only
                    // then taken in by the transaction.
                    stable.Add(tsarial);
                    tsarial.TextSize = 0;
                    tsarial.FileName = "arial.ttf";
                    textstylelist.Add(tsarial.Name);
                    tr.AddNewlyCreatedDBObject(tsarial, true);
                }
                if (textstylelist.Where(s => s.ToLower() == "isocp").ToArray().Length == 0)
                {
                    if (!stable.IsWriteEnabled)
                        stable.UpgradeOpen();
                    Autodesk.AutoCAD.DatabaseServices.TextStyleTableRecord tsisocp = new Autodesk.AutoCAD.DatabaseServices.TextStyleTableRecord();
                    tsisocp.Name = "Isocp";
                    stable.Add(tsisocp);
                    tsisocp.TextSize = 0;
                    tsisocp.FileName = "isocp.shx";
                    textstylelist.Add(tsisocp.Name);
                    tr.AddNewlyCreatedDBObject(tsisocp, true);
                }
                if (textstylelist.Where(s => s.ToLower() == "isocp2").ToArray().Length == 0)
                {
                    if (!stable.IsWriteEnabled)
                        stable.UpgradeOpen();
                    Autodesk.AutoCAD.DatabaseServices.TextStyleTableRecord tsisocp2 = new Autodesk.AutoCAD.DatabaseServices.TextStyleTableRecord();
                    tsisocp2.Name = "Isocp2";
                    stable.Add(tsisocp2);
                    tsisocp2.TextSize = 0;
                    tsisocp2.FileName = "isocp2.shx";
                    textstylelist.Add(tsisocp2.Name);
                    tr.AddNewlyCreatedDBObject(tsisocp2, true);
                }
                tr.Commit();
            }
            return textstylelist;
        }

        /// <summary>
        /// Reads the host's support path through late-bound reflection, Preferences then Files then
        /// SupportPath, and appends GblVal.AppPath after a semicolon when the path text does not
        /// already contain it. Returns false after a message box if any step fails, and true
        /// otherwise, also when nothing had to change.
        /// </summary>
        public override bool AddSupportPath()
        {
            try
            {
                object acadApp = this.App;
                object preferences = acadApp.GetType().InvokeMember("Preferences", System.Reflection.BindingFlags.GetProperty, null, acadApp, null);
                object files = preferences.GetType().InvokeMember("Files", System.Reflection.BindingFlags.GetProperty, null, preferences, null);

                string supportpath = (string)files.GetType().InvokeMember("SupportPath", System.Reflection.BindingFlags.GetProperty, null, files, null);
                if (!supportpath.Contains(GblVal.AppPath))
                {
                    // For example "a;b" with AppPath "x" becomes "a;b;x"; the new text is written
                    // back through the same property.
                    supportpath = supportpath + ";" + GblVal.AppPath;
                    object[] objSupportPath = { supportpath };
                    files.GetType().InvokeMember("SupportPath", System.Reflection.BindingFlags.SetProperty, null, files, objSupportPath);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error AddSupportPath(object) " + ex.Message + " " + ex.StackTrace);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Queues the text on the active document's command line; the caller supplies the closing
        /// space or newline that ends the input.
        /// </summary>
        public override void RunCommand(string command)
        {
            this.App.ActiveDocument.SendCommand(command);
        }

        /// <summary>
        /// Lists the non-empty linetype names of the active document in collection order.
        /// </summary>
        public override List<string> GetLineTypeList()
        {
            List<string> linetypelist = new List<string>();
            AcadLineTypes linetypes = this.App.ActiveDocument.Linetypes;
            for (int i = 0; i < linetypes.Count; i++)
            {
                AcadLineType linetype = linetypes.Item(i);
                if (linetype.Name != null)
                {
                    if (linetype.Name != string.Empty)
                        linetypelist.Add(linetype.Name);
                }
            }
            return linetypelist;
        }


        /// <summary>
        /// Copy Values from one attribut to another
        /// </summary>
        public override void CopyAttribute(string targetHandle, string targettag, string sourcevalue)
        {
            // The handle must name a block reference in the active document; any other object
            // makes the cast throw to the caller.
            WEC.AcadBlockReference blockReference = (WEC.AcadBlockReference)this.App.ActiveDocument.HandleToObject(targetHandle);
            if (blockReference.HasAttributes)
            {
                object[] attribs = blockReference.GetAttributes();
                for (int attindex = 0; attindex < attribs.Length; attindex++)
                {
                    WEC.AcadAttributeReference att = attribs[attindex] as WEC.AcadAttributeReference;
                    if (att.ObjectName == "AcDbAttribute")
                    {
                        // Tags compare case-insensitively and every matching attribute is set, not
                        // just the first one.
                        if (att.TagString.ToLower() == targettag.ToLower())
                        {
                            att.TextString = sourcevalue;
                        }
                    }
                }
            }
            // Regenerated so the new text shows at once.
            this.App.ActiveDocument.Regen(AcRegenType.acAllViewports);
        }

        /// <summary>
        /// Gets the paper size list of the model layout
        /// </summary>
        public override object GetPaperList()
        {
            // The media names come from the device currently assigned to the Model layout of the
            // active document.
            return this.App.ActiveDocument.Layouts.Item("Model").GetCanonicalMediaNames();
        }

        /// <summary>
        /// Gets the list of all supported paper sizes for the specified plot device
        /// </summary>
        public override object GetPaperListByPlotDevice(string plotdevicename)
        {
            // A plot configuration with a fixed name is added, pointed at the device and
            // refreshed, since the media names are known only after the device info is loaded.
            AcadPlotConfiguration newpconfig;
            newpconfig = this.App.ActiveDocument.PlotConfigurations.Add("setup_24092014", Type.Missing);
            newpconfig.ConfigName = plotdevicename;
            newpconfig.RefreshPlotDeviceInfo();
            return newpconfig.GetCanonicalMediaNames();
        }

        /// <summary>
        /// Chooses one of the four paper keys that Plot and PlotLayout turn into ISO A3 or A4 media
        /// names. For a telereg project the extents width x and height y decide: 420 by 297 gives
        /// A3 landscape, 280 by 185 A4 landscape, 185 by 280 A4 portrait, and 297 by 210 matches no
        /// rule and gets the default A4 landscape key. Otherwise the first model-space block
        /// reference of Document with a known frame name decides.
        /// </summary>
        public string GetPaperSize(IxdeRoLayout config, double xvalue, double yvalue)
        {
            if (config.TeleRegProject)
            {
                // Rules are tried in order; the A3 rules only need minimum sizes, while the A4
                // rules also have upper bounds.
                if (xvalue >= 390 && yvalue >= 270)
                    return "IxdeRoTELEA3mmL";
                else if (xvalue >= 270 && yvalue >= 390)
                    return "IxdeRoTELEA3mmP";
                else if (xvalue >= 270 && yvalue >= 179 && xvalue < 300 && yvalue < 190)
                    return "IxdeRoTELEA4mmL";
                else if (xvalue >= 179 && yvalue >= 270 && xvalue < 190 && yvalue < 300)
                    return "IxdeRoTELEA4mmP";
            }
            else
            {
                for (int i = 0; i < this.Document.ModelSpace.Count; i++)
                {
                    // Entities other than block references give null and are skipped.
                    WEC.AcadBlockReference attblock = this.Document.ModelSpace.Item(i) as WEC.AcadBlockReference;
                    if (attblock != null)
                    {
                        // Names are trimmed and lowered before the lookup, and an unknown name
                        // lets the search go on to the next block.
                        switch (attblock.Name.ToLower().Trim())
                        {
                            case "ritram a3l":
                                return "IxdeRoTELEA3mmL";
                            case "ritram a4l":
                                return "IxdeRoTELEA4mmL";
                            case "ritram a4s":
                                return "IxdeRoTELEA4mmP";
                            case "ritram a4s2":
                                return "IxdeRoTELEA4mmP";
                            case "m_s1gs":
                                return "IxdeRoTELEA4mmP";
                            case "a4l":
                                return "IxdeRoTELEA4mmL";
                        }
                    }
                }
            }
            // Any case that matched nothing above ends here with A4 landscape.
            return "IxdeRoTELEA4mmL";
        }

        /// <summary>
        /// The same frame-name lookup as the non-telereg branch of GetPaperSize, without the m_s1gs
        /// name, with A4 landscape when no frame is found.
        /// </summary>
        public string GetPaperSize_OLD()
        {
            for (int i = 0; i < this.Document.ModelSpace.Count; i++)
            {
                WEC.AcadBlockReference attblock = this.Document.ModelSpace.Item(i) as WEC.AcadBlockReference;
                if (attblock != null)
                {
                    switch (attblock.Name.ToLower().Trim())
                    {
                        case "ritram a3l":
                            return "IxdeRoTELEA3mmL";
                        case "ritram a4l":
                            return "IxdeRoTELEA4mmL";
                        case "ritram a4s":
                            return "IxdeRoTELEA4mmP";
                        case "ritram a4s2":
                            return "IxdeRoTELEA4mmP";
                        case "a4l":
                            return "IxdeRoTELEA4mmL";
                    }
                }
            }
            return "IxdeRoTELEA4mmL";
        }

        /// <summary>
        /// Escapes text for a double-quoted LISP string: backslashes are doubled first and quotes
        /// escaped after, so the backslashes added for quotes are not doubled again. For example
        /// a"b\c becomes a\"b\\c. A null comes back as null, which string concatenation turns into
        /// empty text.
        /// </summary>
        private static string EscapeLispString(string value)
        {
            if (value == null)
                return value;
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// Prints current drawing
        /// </summary> 
        public override string Plot(string filename, IxdeRoLayout layoutconfig)
        {
            try
            {
                string plotdevice = string.Empty;
                try
                {
                    if (layoutconfig.PlotConfig.ToLower() != "none")
                    {
                        plotdevice = layoutconfig.PlotDevice;
                    }
                    else
                    {
                        plotdevice = layoutconfig.PlotDevice;
                    }

                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + " " + ex.StackTrace);
                }
                // Cleared first, so the catch below closes only a drawing this call opened.
                this.Document = null;
                this.Document = this.App.Documents.Open(filename, Type.Missing, Type.Missing);
                // The stamp is written and saved into the file before plotting, so it stays
                // although the drawing is closed unsaved afterwards.
                if (layoutconfig.PlotDateTime)
                    PlotStamp();
                WEC.AcadLayout currentLayout = null;
                // The model layout is the default target, kept for PaperArea values that match
                // none of the branches below.
                currentLayout = this.Document.ModelSpace.Layout;
                if (layoutconfig.PaperArea.ToLower().StartsWith("model") && layoutconfig.PaperArea.ToLower() != "model & layouts")
                {
                    currentLayout = this.Document.ModelSpace.Layout;
                    currentLayout.PlotType = Autodesk.AutoCAD.Interop.Common.AcPlotType.acExtents;
                }
                else if (layoutconfig.PaperArea.ToLower() == "layouts")
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    for (int layoutindex = 0; layoutindex < this.Document.Layouts.Count; layoutindex++)
                    {
                        // Layouts whose name contains model, in any case, are passed over here.
                        if (this.Document.Layouts.Item(layoutindex).Name.ToLower().Contains("model"))
                            continue;
                        sb.AppendLine(this.PlotLayout(filename, layoutconfig, layoutindex));

                    }
                    // The batch branches return early, so the drawing is closed here rather than
                    // by the close at the end.
                    this.Document.Close(false, Type.Missing);
                    return sb.ToString();
                }
                else if (layoutconfig.PaperArea.ToLower() == "model & layouts")
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    for (int layoutindex = 0; layoutindex < this.Document.Layouts.Count; layoutindex++)
                    {
                        sb.AppendLine(this.PlotLayout(filename, layoutconfig, layoutindex));
                    }
                    this.Document.Close(false, Type.Missing);
                    return sb.ToString();
                }

                // EXTMIN and EXTMAX come back as 3D points and only X and Y are used. Wider than
                // tall gives Landscape, so 420 by 297 is Landscape, and a square counts as
                // Portrait.
                double[] extmin = this.Document.GetVariable("EXTMIN");
                double[] extmax = this.Document.GetVariable("EXTMAX");
                string plotorientation = string.Empty;
                double extentsdifference_x=extmax[0] - extmin[0];
                double extentsdifference_y=extmax[1] - extmin[1];
                if (extmax[0] - extmin[0] > extmax[1] - extmin[1])
                {
                    plotorientation = "Landscape";
                }
                else
                {
                    plotorientation = "Portrait";
                }
                string plotwithplotstyles = string.Empty;
                try
                {
                    // The Yes or No text is kept for the command-line answer, and the layout
                    // property is set for the file path.
                    plotwithplotstyles = (layoutconfig.PlotWithPlotStyles) ? "Yes" : "No";
                    currentLayout.PlotWithPlotStyles = layoutconfig.PlotWithPlotStyles;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + " " + ex.StackTrace);
                }

                string plotscale = string.Empty;
                // A named scale must equal one of the listed strings exactly; other text turns on
                // UseStandardScale but leaves StandardScale as it was. Custom, or a null
                // PlotScale, uses Numerator and Denominator, so 1 and 25 set a custom scale with
                // the text "1:25".
                if (layoutconfig.PlotScale != null && layoutconfig.PlotScale.ToLower() != "custom")
                {
                    currentLayout.UseStandardScale = true;
                    switch (layoutconfig.PlotScale)
                    {
                        case "1:1":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac1_1;
                            break;
                        case "1:2":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac1_2;
                            break;
                        case "1:4":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac1_4;
                            break;
                        case "1:5":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac1_5;
                            break;
                        case "1:8":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac1_8;
                            break;
                        case "1:10":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac1_10;
                            break;
                        case "1:16":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac1_16;
                            break;
                        case "1:20":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac1_20;
                            break;
                        case "1:30":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac1_30;
                            break;
                        case "1:40":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac1_40;
                            break;
                        case "1:50":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac1_50;
                            break;
                        case "1:100":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac1_100;
                            break;
                        case "2:1":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac2_1;
                            break;
                        case "4:1":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac4_1;
                            break;
                        case "8:1":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac8_1;
                            break;
                        case "10:1":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac10_1;
                            break;
                        case "100:1":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac100_1;
                            break;
                    }
                    plotscale = layoutconfig.PlotScale;
                }
                else
                {
                    currentLayout.SetCustomScale(layoutconfig.Numerator, layoutconfig.Denominator);
                    plotscale = layoutconfig.Numerator.ToString() + ":" + layoutconfig.Denominator.ToString();
                }
                // Fit to paper takes the place of whichever scale was set above, for the layout
                // and for the command-line answer.
                if (layoutconfig.FitToScale)
                {
                    plotscale = "Fit";
                    currentLayout.UseStandardScale = true;
                    currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.acScaleToFit;
                }
                try
                {
                    // Millimeters are asked for; a device that refuses them keeps its units, as
                    // the error is ignored.
                    currentLayout.PaperUnits = Autodesk.AutoCAD.Interop.Common.AcPlotPaperUnits.acMillimeters;
                }
                catch (Exception ex)
                {
                }
                string plotcenter = string.Empty;
                try
                {
                    // For the command line the offset answer is Center or 0,0; when not centering,
                    // the layout origin is also set to 0,0.
                    plotcenter = (layoutconfig.CenterPlot) ? "Center" : "0,0";
                    if (!layoutconfig.CenterPlot)
                        currentLayout.PlotOrigin = new double[] { 0, 0 };
                    currentLayout.CenterPlot = layoutconfig.CenterPlot;
                }
                catch (Exception ex)
                {

                }
                string stylesheet = string.Empty;
                try
                {
                    // None or a null PlotStyle gives the answer "." on the command line and leaves
                    // the layout's style sheet as it was.
                    if (layoutconfig.PlotStyle != null && layoutconfig.PlotStyle.ToLower() != "none")
                    {
                        stylesheet = layoutconfig.PlotStyle;
                        currentLayout.StyleSheet = layoutconfig.PlotStyle;
                    }
                    else
                    {
                        stylesheet = ".";
                    }

                }
                catch (Exception ex)
                {
                    stylesheet = ".";
                    MessageBox.Show(ex.Message + " " + ex.StackTrace);
                }

                // One copy of just this layout is set up on the document's plot object.
                Autodesk.AutoCAD.Interop.AcadPlot plot = this.Document.Plot;
                plot.NumberOfCopies = 1;
                currentLayout.ConfigName = layoutconfig.PlotDevice;
                plot.SetLayoutsToPlot(new string[] { currentLayout.Name });

                try
                {
                    // Device info is refreshed after ConfigName changes, so the media names set
                    // below belong to the new device.
                    currentLayout.RefreshPlotDeviceInfo();
                    object medianames = currentLayout.GetCanonicalMediaNames();
                    currentLayout.PlotRotation = Autodesk.AutoCAD.Interop.Common.AcPlotRotation.ac0degrees;
                    // GetPaperSize receives the extents width and height; its key picks one of
                    // four ISO media names, and an unknown key leaves the media as it was.
                    string mediasize = GetPaperSize(layoutconfig, extentsdifference_x, extentsdifference_y);
                    switch (mediasize.ToLower())
                    {
                        case "ixderotelea3mml":
                            currentLayout.CanonicalMediaName = "ISO_A3_(420.00_x_297.00_MM)";
                            break;
                        case "ixderotelea3mmp":
                            currentLayout.CanonicalMediaName = "ISO_A3_(297.00_x_420.00_MM)";
                            break;
                        case "ixderotelea4mml":
                            currentLayout.CanonicalMediaName = "ISO_A4_(297.00_x_210.00_MM)";
                            break;
                        case "ixderotelea4mmp":
                            currentLayout.CanonicalMediaName = "ISO_A4_(210.00_x_297.00_MM)";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Ln 2495 " + ex.Message + " " + ex.StackTrace);
                }

                // File output: the name is the folder, a backslash, the document name without its
                // last four characters, an optional suffix and an extension taken from the device
                // name, pdf tested first. Document.Name "P1.dwg", folder "F" and a pdf device give
                // "F\P1.pdf" for the model layout, "F\P1-modell.pdf" when both StrukturForFilnamn
                // flags are on, and "F\P1-Layout1.pdf" for a layout called Layout1. A device name
                // with none of the four words gives no extension.
                if (layoutconfig.PlotFile)
                {
                    string loadedfilename = this.Document.Name;
                    FileInfo fileinfo = new FileInfo(filename);

                    string extension = string.Empty;

                    if (layoutconfig.PlotDevice.ToLower().Contains("pdf"))
                    {
                        extension = ".pdf";
                    }
                    else if (layoutconfig.PlotDevice.ToLower().Contains("jpg"))
                    {
                        extension = ".jpg";
                    }
                    else if (layoutconfig.PlotDevice.ToLower().Contains("png"))
                    {
                        extension = ".png";
                    }
                    else if (layoutconfig.PlotDevice.ToLower().Contains("xps"))
                    {
                        extension = ".xps";
                    }
                    if(currentLayout.Name.ToLower().StartsWith("model"))
                    {
                        if(layoutconfig.StrukturForFilnamnIsChecked && layoutconfig.StrukturForFilnamnIsEnabled)
                        {
                            plot.PlotToFile(layoutconfig.PlotToFolder + "\\" + loadedfilename.Substring(0, loadedfilename.Length - 4)+"-modell" + extension, Type.Missing);

                        }
                        else
                        {
                            plot.PlotToFile(layoutconfig.PlotToFolder + "\\" + loadedfilename.Substring(0, loadedfilename.Length - 4) + extension, Type.Missing);

                        }
                    }
                    else
                    {
                        plot.PlotToFile(layoutconfig.PlotToFolder + "\\" + loadedfilename.Substring(0, loadedfilename.Length - 4) + "-" +currentLayout.Name+ extension, Type.Missing);
                    }
                }
                else
                {
                    // Otherwise the -plot command is sent with its answers in prompt order:
                    // detailed setup, layout, device, paper size, units, orientation, upside down,
                    // plot area, scale, offset, plot styles, style table, lineweights and shade
                    // mode, then No to plotting to a file, No to saving the page setup changes and
                    // Yes to proceed. Quoted values taken from settings go through
                    // EscapeLispString.
                    this.Document.SendCommand("(command \"-plot\" \"Yes\" \"" + EscapeLispString(currentLayout.Name) + "\" \"" + EscapeLispString(layoutconfig.PlotDevice) + "\" \"" + EscapeLispString(layoutconfig.PaperSize) + "\" \"Millimeters\" \"" + plotorientation + "\" \"No\" \"Extents\" \"" + EscapeLispString(plotscale) + "\" \"" + plotcenter + "\" \"" + plotwithplotstyles + "\" \"" + EscapeLispString(stylesheet) + "\" \"No\" \"A\" \"No\" \"No\" \"Yes\") ");
                }
                // Closed without saving, so the layout settings made above are dropped; only the
                // plot stamp, saved earlier, stays in the file.
                this.Document.Close(false, Type.Missing);
                return "true";
            }
            catch (Exception ex)
            {
                if (this.Document != null)
                    this.Document.Close(false, Type.Missing);
                return "Plot Error: " + ex.Message + " " + ex.StackTrace;
            }
        }

        /// <summary>
        /// Plots the layout at layoutindex in Document's Layouts collection with the same setting
        /// steps as Plot. The caller opens and closes the drawing. Returns "true", or "Plot Error:
        /// " with the exception text, and Plot collects these one per line.
        /// </summary>
        public string PlotLayout(string filename, IxdeRoLayout layoutconfig, int layoutindex)
        {
            try
            {
                WEC.AcadLayout currentLayout = null;
                currentLayout = this.Document.ModelSpace.Layout;
                currentLayout = this.Document.Layouts.Item(layoutindex);
                if (currentLayout.Name.ToLower() == "model")
                {
                    currentLayout.PlotType = Autodesk.AutoCAD.Interop.Common.AcPlotType.acExtents;
                }
                else
                {
                    currentLayout.PlotType = Autodesk.AutoCAD.Interop.Common.AcPlotType.acExtents;
                }
                // Orientation and paper size come from the drawing's EXTMIN and EXTMAX, so every
                // layout of one drawing gets the same values.
                double[] extmin = this.Document.GetVariable("EXTMIN");
                double[] extmax = this.Document.GetVariable("EXTMAX");
                string plotorientation = string.Empty;
                if (extmax[0] - extmin[0] > extmax[1] - extmin[1])
                {
                    plotorientation = "Landscape";
                }
                else
                {
                    plotorientation = "Portrait";
                }
                string plotwithplotstyles = string.Empty;
                try
                {
                    plotwithplotstyles = (layoutconfig.PlotWithPlotStyles) ? "Yes" : "No";
                    currentLayout.PlotWithPlotStyles = layoutconfig.PlotWithPlotStyles;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + " " + ex.StackTrace);
                }

                string plotscale = string.Empty;
                // Same scale rules as in Plot: an exact named scale, otherwise custom from
                // Numerator and Denominator, with Fit taking the place of either.
                if (layoutconfig.PlotScale != null && layoutconfig.PlotScale.ToLower() != "custom")
                {
                    currentLayout.UseStandardScale = true;
                    switch (layoutconfig.PlotScale)
                    {
                        case "1:1":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac1_1;
                            break;
                        case "1:2":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac1_2;
                            break;
                        case "1:4":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac1_4;
                            break;
                        case "1:5":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac1_5;
                            break;
                        case "1:8":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac1_8;
                            break;
                        case "1:10":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac1_10;
                            break;
                        case "1:16":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac1_16;
                            break;
                        case "1:20":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac1_20;
                            break;
                        case "1:30":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac1_30;
                            break;
                        case "1:40":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac1_40;
                            break;
                        case "1:50":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac1_50;
                            break;
                        case "1:100":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac1_100;
                            break;
                        case "2:1":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac2_1;
                            break;
                        case "4:1":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac4_1;
                            break;
                        case "8:1":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac8_1;
                            break;
                        case "10:1":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac10_1;
                            break;
                        case "100:1":
                            currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.ac100_1;
                            break;
                    }
                    plotscale = layoutconfig.PlotScale;
                }
                else
                {
                    currentLayout.SetCustomScale(layoutconfig.Numerator, layoutconfig.Denominator);
                    plotscale = layoutconfig.Numerator.ToString() + ":" + layoutconfig.Denominator.ToString();
                }
                if (layoutconfig.FitToScale)
                {
                    plotscale = "Fit";
                    currentLayout.UseStandardScale = true;
                    currentLayout.StandardScale = Autodesk.AutoCAD.Interop.Common.AcPlotScale.acScaleToFit;
                }
                try
                {
                    currentLayout.PaperUnits = Autodesk.AutoCAD.Interop.Common.AcPlotPaperUnits.acMillimeters;
                }
                catch (Exception ex)
                {
                }
                string plotcenter = string.Empty;
                try
                {
                    plotcenter = (layoutconfig.CenterPlot) ? "Center" : "0,0";
                    if (!layoutconfig.CenterPlot)
                        currentLayout.PlotOrigin = new double[] { 0, 0 };
                    currentLayout.CenterPlot = layoutconfig.CenterPlot;
                }
                catch (Exception ex)
                {

                }
                string stylesheet = string.Empty;
                try
                {
                    if (layoutconfig.PlotStyle != null && layoutconfig.PlotStyle.ToLower() != "none")
                    {
                        stylesheet = layoutconfig.PlotStyle;
                        currentLayout.StyleSheet = layoutconfig.PlotStyle;
                    }
                    else
                    {
                        stylesheet = ".";
                    }

                }
                catch (Exception ex)
                {
                    stylesheet = ".";
                    MessageBox.Show(ex.Message + " " + ex.StackTrace);
                }

                Autodesk.AutoCAD.Interop.AcadPlot plot = this.Document.Plot;
                plot.NumberOfCopies = 1;
                currentLayout.ConfigName = layoutconfig.PlotDevice;
                // Only this one layout is set to plot, so each call of PlotLayout produces a
                // separate plot.
                plot.SetLayoutsToPlot(new string[] { currentLayout.Name });

                try
                {
                    currentLayout.RefreshPlotDeviceInfo();
                    object medianames = currentLayout.GetCanonicalMediaNames();
                    currentLayout.PlotRotation = Autodesk.AutoCAD.Interop.Common.AcPlotRotation.ac0degrees;
                    string mediasize = GetPaperSize(layoutconfig, extmax[0] - extmin[0], extmax[1] - extmin[1]);
                    switch (mediasize.ToLower())
                    {
                        case "ixderotelea3mml":
                            currentLayout.CanonicalMediaName = "ISO_A3_(420.00_x_297.00_MM)";
                            break;
                        case "ixderotelea3mmp":
                            currentLayout.CanonicalMediaName = "ISO_A3_(297.00_x_420.00_MM)";
                            break;
                        case "ixderotelea4mml":
                            currentLayout.CanonicalMediaName = "ISO_A4_(297.00_x_210.00_MM)";
                            break;
                        case "ixderotelea4mmp":
                            currentLayout.CanonicalMediaName = "ISO_A4_(210.00_x_297.00_MM)";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Ln 2849 " + ex.Message + " " + ex.StackTrace);
                }

                // Same file-name rule as in Plot: the folder, the document name without its last
                // four characters, a "-" and the layout name for paper layouts, and the
                // device-based extension.
                if (layoutconfig.PlotFile)
                {
                    string loadedfilename = this.Document.Name;
                    FileInfo fileinfo = new FileInfo(filename);

                    string extension = string.Empty;

                    if (layoutconfig.PlotDevice.ToLower().Contains("pdf"))
                    {
                        extension = ".pdf";
                    }
                    else if (layoutconfig.PlotDevice.ToLower().Contains("jpg"))
                    {
                        extension = ".jpg";
                    }
                    else if (layoutconfig.PlotDevice.ToLower().Contains("png"))
                    {
                        extension = ".png";
                    }
                    else if (layoutconfig.PlotDevice.ToLower().Contains("xps"))
                    {
                        extension = ".xps";
                    }
                    // Unlike Plot, no -modell suffix is used here; the model layout always gets
                    // the plain document name.
                    if (currentLayout.Name.ToLower().StartsWith("model"))
                    {
                        plot.PlotToFile(layoutconfig.PlotToFolder + "\\" + loadedfilename.Substring(0, loadedfilename.Length - 4) + extension, Type.Missing);
                    }
                    else
                    {
                        plot.PlotToFile(layoutconfig.PlotToFolder + "\\" + loadedfilename.Substring(0, loadedfilename.Length - 4) + "-" + currentLayout.Name + extension, Type.Missing);
                    }
                }
                else
                {
                    // Only a layout called model, in any case, gets the model answer list; paper
                    // layouts get a longer list with offset 0,0 and a different answer sequence.
                    if (currentLayout.Name.ToLower() == "model")
                    {
                        this.Document.SendCommand("(command \"-plot\" \"Yes\" \"" + EscapeLispString(currentLayout.Name) + "\" \"" + EscapeLispString(layoutconfig.PlotDevice) + "\" \"" + EscapeLispString(layoutconfig.PaperSize) + "\" \"Millimeters\" \"" + plotorientation + "\" \"No\" \"Extents\" \"" + EscapeLispString(plotscale) + "\" \"" + plotcenter + "\" \"" + plotwithplotstyles + "\" \"" + EscapeLispString(stylesheet) + "\" \"No\" \"A\" \"No\" \"No\" \"Yes\") ");
                    }
                    else
                        this.Document.SendCommand("(command \"-plot\" \"Yes\" \"" + EscapeLispString(currentLayout.Name) + "\" \"" + EscapeLispString(layoutconfig.PlotDevice) + "\" \"" + EscapeLispString(layoutconfig.PaperSize) + "\" \"Millimeters\" \"" + plotorientation + "\" \"No\" \"Extents\" \"" + EscapeLispString(plotscale) + "\" \"0,0\" \"" + plotwithplotstyles + "\" \"" + EscapeLispString(stylesheet) + "\" \"No\" \"No\" \"No\" \"Yes\" \"No\" \"No\" \"Yes\") ");
                }

                return "true";
            }
            catch (Exception ex)
            {
                return "Plot Error: " + ex.Message + " " + ex.StackTrace;
            }
        }

        /// <summary>
        /// Makes the named device the current plot configuration and reloads the device list, then
        /// reports whether the device can only plot to a file. The current configuration stays
        /// changed after the call.
        /// </summary>
        public override bool IsPlotToFile(string plotdevicename)
        {
            PlotConfigManager.SetCurrentConfig(plotdevicename);
            PlotConfigManager.RefreshList(RefreshCode.All);
            PlotConfig config = PlotConfigManager.CurrentConfig;
            if (config.PlotToFileCapability == PlotToFileCapability.MustPlotToFile)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Writes the current local time, formatted as four-digit year, month and day, two
        /// underscores, then 24-hour hour and minute, into the UTSKRIVEN attribute of every block
        /// reference in every layout, stopping at the first such attribute in each block. The tag
        /// is compared in upper case. Document is then regenerated and saved.
        /// </summary>
        private void PlotStamp()
        {
            for (int i = 0; i < this.Document.Layouts.Count; i++)
            {
                WEC.AcadLayout layout = this.Document.Layouts.Item(i);
                for (int j = 0; j < layout.Block.Count; j++)
                {
                    WEC.AcadBlockReference attblock = layout.Block.Item(j) as WEC.AcadBlockReference;
                    if (attblock != null)
                    {
                        if (attblock.HasAttributes)
                        {
                            object[] attribs = attblock.GetAttributes();
                            for (int attindex = 0; attindex < attribs.Length; attindex++)
                            {
                                WEC.AcadAttributeReference att = attribs[attindex] as WEC.AcadAttributeReference;
                                if (att.TagString.ToUpper() == "UTSKRIVEN")
                                {
                                    att.TextString = System.DateTime.Now.ToString("yyyy-MM-dd__HH:mm");
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            this.Document.Regen(AcRegenType.acAllViewports);
            this.Document.Save();
        }

        /// <summary>
        /// Opens filename and plots its current layout through the plot engine with the page setup
        /// plotconfigname as override, writing a file named after the page setup in a fixed
        /// temporary folder. A page setup the drawing lacks is first copied in by CopyPlotSetting.
        /// Returns "true", "Model type varies error" when the page setup and the layout differ in
        /// model type, or "false" after an error; the drawing is closed without saving in each
        /// case.
        /// </summary>
        public string PlotPredefinedPlotConfig(string filename, string plotconfigname)
        {
            try
            {
                Autodesk.AutoCAD.DatabaseServices.Database mydb = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
                // Cleared first, so the catch below closes only a drawing this call opened.
                this.Document = null;
                this.Document = this.App.Documents.Open(filename, Type.Missing, Type.Missing);
                // Read after the open, so it is taken as the database of the drawing just opened;
                // the layout manager below likewise gives that drawing's current layout.
                Autodesk.AutoCAD.DatabaseServices.Database db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;

                using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
                {
                    Autodesk.AutoCAD.DatabaseServices.LayoutManager lm = Autodesk.AutoCAD.DatabaseServices.LayoutManager.Current;
                    Autodesk.AutoCAD.DatabaseServices.ObjectId loId = lm.GetLayoutId(lm.CurrentLayout);
                    Autodesk.AutoCAD.DatabaseServices.Layout lo =
                        (Autodesk.AutoCAD.DatabaseServices.Layout)tr.GetObject(loId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);

                    Autodesk.AutoCAD.DatabaseServices.DBDictionary psdic =
                        (Autodesk.AutoCAD.DatabaseServices.DBDictionary)tr.GetObject(db.PlotSettingsDictionaryId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                    // A missing page setup is copied in from the template drawing first; if it is
                    // still missing, GetAt throws and the outer catch returns "false".
                    if (!psdic.Contains(plotconfigname))
                    {
                        CopyPlotSetting(plotconfigname);
                    }

                    Autodesk.AutoCAD.DatabaseServices.ObjectId psid = psdic.GetAt(plotconfigname);
                    bool modeltype = lo.ModelType;
                    Autodesk.AutoCAD.DatabaseServices.PlotSettings ps = tr.GetObject(psid, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.PlotSettings;
                    // A page setup made for model space cannot drive a paper layout, or the other
                    // way round, so the mismatch is turned away before plotting.
                    if (ps.ModelType != modeltype)
                    {
                        // The transaction on its database ends before the drawing is closed.
                        tr.Dispose();
                        this.Document.Close(false, Type.Missing);
                        return "Model type varies error";
                    }
                    object backgroundSetting = this.Document.GetVariable("BACKGROUNDPLOT");
                    // Background plotting is off while the engine runs, and the value read before
                    // is put back after the commit.
                    this.Document.SetVariable("BACKGROUNDPLOT", 0);
                    try
                    {

                        Autodesk.AutoCAD.PlottingServices.PlotInfo pinfo = null;
                        try
                        {
                            pinfo = new Autodesk.AutoCAD.PlottingServices.PlotInfo();
                            pinfo.Layout = lo.ObjectId;
                            // The page setup overrides the layout's own plot settings for this
                            // plot only; nothing is written to the layout.
                            pinfo.OverrideSettings = ps;
                        }
                        catch (System.Exception ex)
                        {
                            MessageBox.Show("Getting PageSetupInfo Error " + ex.Message + " " + ex.StackTrace);
                        }
                        Autodesk.AutoCAD.PlottingServices.PlotInfoValidator piv = null;
                        try
                        {
                            piv = new Autodesk.AutoCAD.PlottingServices.PlotInfoValidator();
                            // Validate checks and completes the combination of layout, device and
                            // settings; a failure is shown and the plot is still tried.
                            piv.Validate(pinfo);
                        }
                        catch (System.Exception ex)
                        {
                            MessageBox.Show("PlotInfoValidator Error " + ex.Message + " " + ex.StackTrace);
                        }
                        // Plot to file
                        string pdffilename = @"c:\temp\" + ps.PlotSettingsName;
                        try
                        {
                            // The engine calls must nest in this order: plot, document, page,
                            // graphics, then the matching ends. BeginDocument gets one copy, plot
                            // to file on, and the output name.
                            using (Autodesk.AutoCAD.PlottingServices.PlotEngine pe = Autodesk.AutoCAD.PlottingServices.PlotFactory.CreatePublishEngine())
                            {
                                pe.BeginPlot(null, null);
                                // The document name is passed so the engine can label the job with
                                // it.
                                pe.BeginDocument(pinfo, this.Document.Name, null, 1, true, pdffilename);

                                Autodesk.AutoCAD.PlottingServices.PlotPageInfo ppi = new Autodesk.AutoCAD.PlottingServices.PlotPageInfo();
                                pe.BeginPage(ppi, pinfo, true, null);
                                pe.BeginGenerateGraphics(null);
                                pe.EndGenerateGraphics(null);
                                pe.EndPage(null);

                                pe.EndDocument(null);
                                pe.EndPlot(null);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            MessageBox.Show("CreatePublishEngine Error " + ex.Message + " " + ex.StackTrace);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        MessageBox.Show("Line 2008 " + ex.Message);
                    }
                    tr.Commit();
                    this.Document.SetVariable("BACKGROUNDPLOT", backgroundSetting);
                }
                // Closed without saving. A page setup copied in stays in the file all the same,
                // as CopyPlotSetting saved the drawing.
                this.Document.Close(false, Type.Missing);
                return "true";
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error PlotPredefinedPlotConfig " + ex.Message + " " + ex.StackTrace);
                if (this.Document != null)
                    this.Document.Close(false, Type.Missing);
                return "false";
            }
        }

        public override void UnLoadIxdeRoTELE()
        {
        }

        /// <summary>
        /// Builds a table with one row for each model-space block reference named STYCKLISTB RAD or
        /// STYCKLISTB RAD HEL, in upper case, that has attributes. Each column is filled from the
        /// attribute with the same tag and YCOORD from the insertion point's Y, and rows keep model
        /// space order. The table goes into returndm under SYSTEM.DATA.DATATABLE; errors are only
        /// logged, and then no table is set.
        /// </summary>
        private void ReadAttributeDataSTYCKLISTA(DataMap returndm)
        {
            try
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                dt.Columns.Add("ATT-REFERENSBETECKNING", typeof(string));
                dt.Columns.Add("ATT-HUSPLAN", typeof(string));
                dt.Columns.Add("ATT-RUM", typeof(string));
                dt.Columns.Add("ATT-ANTAL", typeof(string));
                dt.Columns.Add("ATT-ARTBET", typeof(string));
                dt.Columns.Add("YCOORD", typeof(double));
                dt.Columns.Add("BLOCKNAME", typeof(string));
                string blockname1 = "STYCKLISTB RAD";
                string blockname2 = "STYCKLISTB RAD HEL";
                foreach (WEC.AcadEntity ent in this.ModelSpace)
                {
                    if (ent.EntityName == "AcDbBlockReference")
                    {
                        WEC.AcadBlockReference attblock = ent as WEC.AcadBlockReference;
                        if (attblock.Name.ToUpper() != blockname1)
                            if (attblock.Name.ToUpper() != blockname2)
                                continue;
                        System.Data.DataRow dr = dt.NewRow();

                        double[] insertionpoint = attblock.InsertionPoint;
                        dr["YCOORD"] = insertionpoint[1];
                        dr["BLOCKNAME"] = blockname1;
                        if (attblock.HasAttributes)
                        {
                            object[] attribs = attblock.GetAttributes();
                            for (int attindex = 0; attindex < attribs.Length; attindex++)
                            {
                                WEC.AcadAttributeReference att = attribs[attindex] as WEC.AcadAttributeReference;
                                if (att.ObjectName == "AcDbAttribute")
                                {
                                    // A tag must equal a column name exactly; attributes with
                                    // other tags are left out.
                                    if (dt.Columns.Contains(att.TagString))
                                    {
                                        dr[att.TagString] = att.TextString;
                                    }
                                }
                            }
                            // A row is added only for blocks that have attributes.
                            dt.Rows.Add(dr);
                        }
                    }
                }
                returndm.SetParam("SYSTEM.DATA.DATATABLE", dt);

            }
            catch (System.Exception ex)
            {
                GblVal.AppendLog("Ln 2462 " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same as ReadAttributeDataSTYCKLISTA for blocks named APPARATLISTA RAD, with the
        /// APPARATLISTA columns; errors are shown in a message box instead of logged.
        /// </summary>
        private void ReadAttributeDataAPPARATLISTA(DataMap returndm)
        {
            try
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                dt.Columns.Add("ATT-POSNR", typeof(string));
                dt.Columns.Add("ATT-PLAN", typeof(string));
                dt.Columns.Add("ATT-RUM", typeof(string));
                dt.Columns.Add("ATT-ANTAL", typeof(string));
                dt.Columns.Add("ATT-ENHET", typeof(string));
                dt.Columns.Add("YCOORD", typeof(double));
                dt.Columns.Add("BLOCKNAME", typeof(string));
                string blockname = "APPARATLISTA RAD";
                foreach (WEC.AcadEntity ent in this.ModelSpace)
                {
                    if (ent.EntityName == "AcDbBlockReference")
                    {
                        WEC.AcadBlockReference attblock = ent as WEC.AcadBlockReference;
                        if (attblock.Name.ToUpper() != blockname)
                            continue;
                        System.Data.DataRow dr = dt.NewRow();

                        double[] insertionpoint = attblock.InsertionPoint;
                        dr["YCOORD"] = insertionpoint[1];
                        dr["BLOCKNAME"] = blockname;
                        if (attblock.HasAttributes)
                        {
                            object[] attribs = attblock.GetAttributes();
                            for (int attindex = 0; attindex < attribs.Length; attindex++)
                            {
                                WEC.AcadAttributeReference att = attribs[attindex] as WEC.AcadAttributeReference;
                                if (att.ObjectName == "AcDbAttribute")
                                {
                                    // A tag must equal a column name exactly; attributes with
                                    // other tags are left out.
                                    if (dt.Columns.Contains(att.TagString))
                                    {
                                        dr[att.TagString] = att.TextString;
                                    }
                                }
                            }
                            dt.Rows.Add(dr);
                        }
                    }
                }
                returndm.SetParam("SYSTEM.DATA.DATATABLE", dt);

            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes the caller's row table into the PROTOKOLL RAD block references of model space.
        /// Each drawing row holds the attribute objects themselves in its cells; both tables are
        /// sorted by YCOORD from the top down and paired by position, so the highest block gets the
        /// highest new row. Drawing rows at Y 100 and 90 with new rows at Y 50 and 40 pair 100 with
        /// 50 and 90 with 40, and each attribute cell receives the text of the same column in its
        /// new row.
        /// </summary>
        private void WriteAttributeDataSTYCKLISTA(DataMap dwgdata)
        {
            try
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                dt.Columns.Add("ATT-REFERENSBETECKNING", typeof(WEC.AcadAttributeReference));
                dt.Columns.Add("ATT-HUSPLAN", typeof(WEC.AcadAttributeReference));
                dt.Columns.Add("ATT-RUM", typeof(WEC.AcadAttributeReference));
                dt.Columns.Add("ATT-ANTAL", typeof(WEC.AcadAttributeReference));
                dt.Columns.Add("ATT-ARTBET", typeof(WEC.AcadAttributeReference));
                dt.Columns.Add("YCOORD", typeof(double));
                dt.Columns.Add("BLOCKNAME", typeof(string));
                string blockname = "PROTOKOLL RAD";
                try
                {
                    foreach (WEC.AcadEntity ent in this.ModelSpace)
                    {
                        if (ent.EntityName == "AcDbBlockReference")
                        {
                            WEC.AcadBlockReference attblock = ent as WEC.AcadBlockReference;
                            if (attblock.Name.ToUpper() != blockname)
                                continue;
                            System.Data.DataRow dr = dt.NewRow();

                            double[] insertionpoint = attblock.InsertionPoint;
                            dr["YCOORD"] = insertionpoint[1];
                            dr["BLOCKNAME"] = blockname;
                            if (attblock.HasAttributes)
                            {
                                object[] attribs = attblock.GetAttributes();
                                for (int attindex = 0; attindex < attribs.Length; attindex++)
                                {
                                    WEC.AcadAttributeReference att = attribs[attindex] as WEC.AcadAttributeReference;
                                    if (att.ObjectName == "AcDbAttribute")
                                    {
                                        if (dt.Columns.Contains(att.TagString))
                                        {
                                            // The cell holds the attribute object itself, so the
                                            // text can be set later through the table.
                                            dr[att.TagString] = att;
                                        }
                                    }
                                }
                                dt.Rows.Add(dr);
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    GblVal.AppendLog("Ln 2589 " + ex.Message + " " + ex.StackTrace);
                }

                // The new table comes from the caller under SYSTEM.DATA.DATATABLE and must have a
                // YCOORD column to be sorted.
                System.Data.DataTable newdt = (System.Data.DataTable)dwgdata.GetParam("SYSTEM.DATA.DATATABLE");
                try
                {
                    System.Data.DataRow[] newrows = newdt.Select("", "YCOORD DESC");
                    System.Data.DataRow[] oldrows = dt.Select("", "YCOORD DESC");
                    // Pairing runs over the drawing rows: extra new rows are ignored, and with
                    // fewer new rows than drawing rows the pass stops at the first missing one
                    // with a logged error, the earlier rows already written.
                    for (int rowindex = 0; rowindex < oldrows.Length; rowindex++)
                    {
                        System.Data.DataRow newdr = newrows[rowindex];
                        System.Data.DataRow olddr = oldrows[rowindex];
                        for (int colindex = 0; colindex < dt.Columns.Count; colindex++)
                        {
                            // YCOORD and BLOCKNAME cells, and empty cells, are not attribute
                            // objects, so the as cast gives null and they are passed over.
                            WEC.AcadAttributeReference att = olddr[dt.Columns[colindex].ColumnName] as WEC.AcadAttributeReference;
                            if (att != null)
                            {
                                att.TextString = newdr[dt.Columns[colindex].ColumnName].ToString();
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    GblVal.AppendLog("Ln 2616 " + ex.Message + " " + ex.StackTrace);
                }
            }
            catch (System.Exception ex)
            {
                GblVal.AppendLog("Ln 2621 " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same pairing as WriteAttributeDataSTYCKLISTA, on the same PROTOKOLL RAD blocks, but the
        /// new table's columns have other names, so map turns each drawing column into the new
        /// column that supplies its text, for example ATT-REFERENSBETECKNING from ATT-POSNR. Errors
        /// are logged.
        /// </summary>
        private void WriteAttributeDataAPPARATLISTA(DataMap dwgdata)
        {
            GblVal.AppendLog("WriteAttributeDataAPPARATLISTA");
            try
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                dt.Columns.Add("ATT-REFERENSBETECKNING", typeof(WEC.AcadAttributeReference));
                dt.Columns.Add("ATT-HUSPLAN", typeof(WEC.AcadAttributeReference));
                dt.Columns.Add("ATT-RUM", typeof(WEC.AcadAttributeReference));
                dt.Columns.Add("ATT-ANTAL", typeof(WEC.AcadAttributeReference));
                dt.Columns.Add("ATT-ARTBET", typeof(WEC.AcadAttributeReference));
                dt.Columns.Add("YCOORD", typeof(double));
                dt.Columns.Add("BLOCKNAME", typeof(string));
                string blockname = "PROTOKOLL RAD";
                foreach (WEC.AcadEntity ent in this.ModelSpace)
                {
                    if (ent.EntityName == "AcDbBlockReference")
                    {
                        WEC.AcadBlockReference attblock = ent as WEC.AcadBlockReference;
                        if (attblock.Name.ToUpper() != blockname)
                            continue;
                        System.Data.DataRow dr = dt.NewRow();

                        double[] insertionpoint = attblock.InsertionPoint;
                        dr["YCOORD"] = insertionpoint[1];
                        dr["BLOCKNAME"] = blockname;
                        if (attblock.HasAttributes)
                        {
                            object[] attribs = attblock.GetAttributes();
                            for (int attindex = 0; attindex < attribs.Length; attindex++)
                            {
                                WEC.AcadAttributeReference att = attribs[attindex] as WEC.AcadAttributeReference;
                                if (att.ObjectName == "AcDbAttribute")
                                {
                                    if (dt.Columns.Contains(att.TagString))
                                    {
                                        dr[att.TagString] = att;
                                    }
                                }
                            }
                            dt.Rows.Add(dr);
                        }
                    }
                }

                System.Data.DataTable newdt = (System.Data.DataTable)dwgdata.GetParam("SYSTEM.DATA.DATATABLE");

                System.Data.DataRow[] newrows = newdt.Select("", "YCOORD DESC");
                System.Data.DataRow[] oldrows = dt.Select("", "YCOORD DESC");

                //MAP COLUMS FOR SAVE TO DRAWING
                DataMap map = new DataMap();
                map.SetParam("ATT-REFERENSBETECKNING", "ATT-POSNR");
                map.SetParam("ATT-HUSPLAN", "ATT-PLAN");
                map.SetParam("ATT-RUM", "ATT-RUM");
                map.SetParam("ATT-ANTAL", "ATT-ANTAL");
                map.SetParam("ATT-ARTBET", "ATT-ENHET");
                // As in WriteAttributeDataSTYCKLISTA, the loop follows the drawing rows and needs
                // at least as many new rows, otherwise the pass stops with a logged error.
                for (int rowindex = 0; rowindex < oldrows.Length; rowindex++)
                {
                    System.Data.DataRow newdr = newrows[rowindex];
                    System.Data.DataRow olddr = oldrows[rowindex];
                    for (int colindex = 0; colindex < dt.Columns.Count; colindex++)
                    {
                        // Only attribute cells reach the map lookup; YCOORD and BLOCKNAME give
                        // null here and are passed over.
                        WEC.AcadAttributeReference att = olddr[dt.Columns[colindex].ColumnName] as WEC.AcadAttributeReference;
                        if (att != null)
                        {
                            att.TextString = newdr[map.GetStrParam(dt.Columns[colindex].ColumnName)].ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GblVal.AppendLog(ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Saves the active document under filename, deleting any existing file of that name first,
        /// with a message box saying which case applies. If the delete or the save throws, a
        /// message box is shown and the document is saved in place under its current name instead.
        /// </summary>
        public override void SaveAsDrawing(string filename)
        {
            try
            {
                System.IO.FileInfo fileinfo = new System.IO.FileInfo(filename);
                if (fileinfo.Exists)
                {
                    MessageBox.Show(fileinfo.FullName + " file exists");
                    fileinfo.Delete();
                    this.App.ActiveDocument.SaveAs(fileinfo.FullName, Type.Missing, Type.Missing);
                }
                else
                {
                    MessageBox.Show(fileinfo.FullName + " file not exists saveas");
                    this.App.ActiveDocument.SaveAs(fileinfo.FullName, Type.Missing, Type.Missing);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(" file exists open");
                this.App.ActiveDocument.Save();
            }
        }

        /// <summary>
        /// Copies the page setup named configname from the template ActiveDocument.dwg in
        /// GblVal.AppPath into the active drawing when it has none of that name, then saves the
        /// active drawing over its own file in the current format. Before that, a -PSETUPIN command
        /// for that file with * is sent to the command line.
        /// </summary>
        public void CopyPlotSetting(string configname)
        {
            System.IO.FileInfo fileinfo = new System.IO.FileInfo(GblVal.AppPath + "\\ActiveDocument.dwg");
            this.App.ActiveDocument.SendCommand("(command \"._-PSETUPIN\" \"ActiveDocument.dwg\" \"*\") ");

            Autodesk.AutoCAD.ApplicationServices.Document currentDoc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database currentDB = currentDoc.Database;
            // A side database with no default content reads the template without opening it in the
            // editor; the using block disposes it at the end.
            Autodesk.AutoCAD.DatabaseServices.Database csfdb = new Autodesk.AutoCAD.DatabaseServices.Database(false, true);
            // Read the DWG into a side database
            csfdb.ReadDwgFile(fileinfo.FullName, System.IO.FileShare.Read, true, "");
            using (csfdb)
            using (Autodesk.AutoCAD.DatabaseServices.Transaction currentTransaction = currentDB.TransactionManager.StartTransaction())
            {
                using (Autodesk.AutoCAD.DatabaseServices.Transaction csfTransaction = csfdb.TransactionManager.StartTransaction())
                {
                    Autodesk.AutoCAD.DatabaseServices.DBDictionary tbl = (Autodesk.AutoCAD.DatabaseServices.DBDictionary)csfTransaction.GetObject(csfdb.PlotSettingsDictionaryId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                    // The active drawing's page setups are opened for write, as the copy is added
                    // to them.
                    Autodesk.AutoCAD.DatabaseServices.DBDictionary curdoctbl = (Autodesk.AutoCAD.DatabaseServices.DBDictionary)currentTransaction.GetObject(currentDB.PlotSettingsDictionaryId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite);
                    if (!curdoctbl.Contains(configname))
                    {
                        foreach (Autodesk.AutoCAD.DatabaseServices.DBDictionaryEntry item in tbl)
                        {
                            // Check to see if the plot setting exists
                            DictionaryEntry de = (DictionaryEntry)item;

                            // Names compare exactly, case included.
                            if (de.Key.ToString() == configname)
                            {
                                Autodesk.AutoCAD.DatabaseServices.PlotSettings csfPS = (Autodesk.AutoCAD.DatabaseServices.PlotSettings)csfTransaction.GetObject((Autodesk.AutoCAD.DatabaseServices.ObjectId)de.Value, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                                // The new page setup is created, named, put in the dictionary and
                                // handed to the transaction, and only then filled from the
                                // template's setup with CopyFrom.
                                Autodesk.AutoCAD.DatabaseServices.PlotSettings currentPS = new Autodesk.AutoCAD.DatabaseServices.PlotSettings(false);
                                currentPS.PlotSettingsName = csfPS.PlotSettingsName;
                                currentPS.AddToPlotSettingsDictionary(currentDB);
                                currentTransaction.AddNewlyCreatedDBObject(currentPS, true);

                                currentPS.UpgradeOpen();
                                currentPS.CopyFrom(csfPS);
                            }
                        }
                    }
                    // The template transaction only reads and the active one adds the copy; both
                    // commit before the save.
                    csfTransaction.Commit();
                }
                currentTransaction.Commit();
                // The drawing is saved in place even when nothing was copied.
                currentDoc.Database.SaveAs(currentDoc.Name, true, Autodesk.AutoCAD.DatabaseServices.DwgVersion.Current, currentDoc.Database.SecurityParameters);
            }
        }

        public override bool IsPlotFinished(string filename)
        {
            return true;
        }
    }
}
