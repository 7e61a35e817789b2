/*
 * Connects the program's CAD-application interface to a running BricsCAD session through its COM
 * automation objects, and registers a few LISP-callable functions. It reads and writes title-block
 * attribute values, decides what kind of drawing a file is, and keeps flag values in an xrecord
 * under a named dictionary. It also ensures three text styles exist, extends the support path,
 * queries plot devices and media, and plots drawings either straight to a file device or by
 * sending a command-line -plot. Most work runs through the shared Document and ModelSpace
 * properties: a method opens a drawing into Document, and helpers such as SetXData, PlotStamp,
 * GetPaperSize, PlotLayout and the list readers and writers then act on it, so they must be called
 * only after such an Open. GblVal.CloseNewDrawing decides whether an opened drawing is closed
 * again. Plot completion is recorded in GblVal.PlotStatus by the EndPlot handler and read back by
 * IsPlotFinished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using BricscadApp;
using BricscadDb;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using System.Runtime.InteropServices;

namespace iutility.CADBL
{
    /// <summary>
    /// Each override performs one operation of the ICADApplication contract against the host's COM
    /// object model. The public Document property is overwritten by most operations, so two
    /// operations interleaved on different drawings would act on whichever drawing was opened last.
    /// </summary>
    public class BCADApplication : ICADApplication
    {

        #region VARIABLES
        /// <summary>
        /// Cached COM application object; the App getter fetches it again whenever this is null, so
        /// setting App to null forces a fresh lookup on next use.
        /// </summary>
        private AcadApplication acadapp;
        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// The host's managed Application object hands out the COM application here, so an instance
        /// must be created inside the running CAD process.
        /// </summary>
        public BCADApplication()
        {
            acadapp = (AcadApplication)Bricscad.ApplicationServices.Application.AcadApplication;
        }
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Every COM call in this class goes through this getter rather than the field, which is
        /// what makes the lazy refetch effective.
        /// </summary>
        public AcadApplication App
        {
            get
            {
                if (acadapp != null)
                {
                    return acadapp;
                }
                else
                {
                    acadapp = (AcadApplication)Bricscad.ApplicationServices.Application.AcadApplication;
                    return acadapp;
                }
            }
            set
            {
                acadapp = value;
            }
        }
        /// <summary>
        /// The drawing most operations work on; assigned by teleopen, UpdateAttributes,
        /// UpdateBlockAttributesFoundInDrawing, SetLTCXData, AddTextStyle and Plot, and read by
        /// SetXData, PlotStamp, GetPaperSize and PlotLayout. After a Close it still holds the
        /// closed document object.
        /// </summary>
        public AcadDocument Document { get; set; }
        /// <summary>
        /// Set only alongside Document in UpdateAttributes and UpdateBlockAttributesFoundInDrawing;
        /// the STYCKLISTA and APPARATLISTA readers and writers iterate it, so they depend on one of
        /// those having run first for the same drawing.
        /// </summary>
        public AcadModelSpace ModelSpace { get; set; }
        public AcadBlocks Blocks { get; set; }
        public AcadLayers Layers { get; set; }
        #endregion

        #region METHODS

        /// <summary>
        /// The leading newline puts each message on its own line in the command-line history
        /// instead of appending it to the current prompt text.
        /// </summary>
        public override void WriteMessage(string message)
        {
            App.ActiveDocument.Utility.Prompt(Environment.NewLine + message);
        }

        /// <summary>
        /// Acts on App.ActiveDocument, not on the Document property, so the change lands in
        /// whatever drawing is active at call time.
        /// </summary>
        public override void SetSystemVariable(string variable, object value)
        {
            App.ActiveDocument.SetVariable(variable, value);
        }

        /// <summary>
        /// Returns the raw COM value, for example a boxed number or a double array for point
        /// variables; callers cast it themselves.
        /// </summary>
        public override object GetSystemVariable(string variable)
        {
            return App.ActiveDocument.GetVariable(variable);
        }

        /// <summary>
        /// Environment settings go through DLLWraper's native sds_setenv wrapper rather than the
        /// document, so they are not tied to any open drawing.
        /// </summary>
        public override void SetEnvironment(string variable, string value)
        {
            DLLWraper.Invokesds_setenv(variable, value);
        }

        public override string GetEnvironment(string variable)
        {
            // The native call writes into this buffer; 1000 characters is the capacity handed to
            // it, and ToString returns whatever it filled in.
            StringBuilder returnvalue = new StringBuilder(1000);
            DLLWraper.Invokesds_getenv(variable, returnvalue);
            return returnvalue.ToString();
        }

        public override object GetPlotDeviceNames()
        {
            // A plot configuration object is needed to ask for device names, so a fixed-name
            // configuration is added to the active drawing's PlotConfigurations collection and
            // then queried; the returned object is the COM array of device names.
            AcadPlotConfiguration plotConfig = ((IAcadPlotConfigurations)App.ActiveDocument.PlotConfigurations).Add("setup_15072014");
            return plotConfig.GetPlotDeviceNames();
        }

        /// <summary>
        /// Lists the Name of every plot configuration stored in the active drawing, in collection
        /// order; an empty collection gives an empty list.
        /// </summary>
        public override List<string> GetPlotConfigurationNameList()
        {
            List<string> plotconfignamelist = new List<string>();
            foreach (AcadPlotConfiguration plotconfig in App.ActiveDocument.PlotConfigurations)
            {
                plotconfignamelist.Add(plotconfig.Name);
            }
            return plotconfignamelist;
        }

        public override object GetPlotStyleTableNames()
        {
            // Same fixed-name configuration trick as GetPlotDeviceNames, here used to obtain the
            // available plot style table names.
            AcadPlotConfiguration plotConfig = ((IAcadPlotConfigurations)App.ActiveDocument.PlotConfigurations).Add("setup_15072014");
            return plotConfig.GetPlotStyleTableNames();
        }

        /// <summary>
        /// Every call returns null whatever the arguments, so callers must treat the result as
        /// possibly null.
        /// </summary>
        public override DataMap ImportDrawing(string filename, DataMap dwgdata, OpenMode mode)
        {
            return null;
        }

        /// <summary>
        /// LISP function: the first argument is a drawing path. It reads that drawing through
        /// DLLWraper.UpdateDrawing in read mode with a request map whose keys are all empty,
        /// renames the returned keys through a mapping table and passes the result to
        /// GblVal.updateDrawingData together with the path. A null argument list does nothing.
        /// </summary>
        [Teigha.Runtime.LispFunction("teleregimport")]
        public void teleregimport(ResultBuffer rbfArgs)
        {
            if (rbfArgs != null)
            {
                Teigha.DatabaseServices.TypedValue[] values = rbfArgs.AsArray();
                // Only the first LISP argument is used; FileInfo turns it into an absolute path so
                // a relative name resolves against the current directory.
                FileInfo drawingfile = new FileInfo(Convert.ToString(values[0].Value));

                // The request map names the tags to fetch, all with empty values. In
                // UpdateAttributes a DWG_FROM_TELEREG key makes the read path add every key of the
                // request to the tags it returns and accept every attribute of a recognised title
                // block, so this list decides which values come back.
                DataMap newdata = new DataMap();
                newdata.SetParam("RAD1", "");
                newdata.SetParam("RAD2", "");
                newdata.SetParam("RAD3", "");
                newdata.SetParam("RAD4", "");
                newdata.SetParam("DOK_TYP", "");
                newdata.SetParam("DOK_NR", "");
                newdata.SetParam("REVINDERING", "");
                newdata.SetParam("ORT", "");
                newdata.SetParam("TELE", "");
                newdata.SetParam("RIT", "");
                newdata.SetParam("DATUM", "");
                newdata.SetParam("GRANSK", "");
                newdata.SetParam("ARB.NR.", "");
                newdata.SetParam("REV", "");
                newdata.SetParam("DWG-FIL", "");
                newdata.SetParam("PLOTTAD", "");
                newdata.SetParam("RAD1", "");
                newdata.SetParam("STÄLL", "");
                newdata.SetParam("FÄLT", "");
                newdata.SetParam("PLINT", "");
                newdata.SetParam("ANL.TYP", "");
                // The value YES travels on: SetXData stores it as the entry
                // "DWG_FROM_TELEREG|YES", which GetDrawingType later recognises case-insensitively
                // as a registered drawing.
                newdata.SetParam("DWG_FROM_TELEREG", "YES");

                string filename = drawingfile.FullName;
                // A missing file only produces a message line; nothing is read or forwarded.
                if (File.Exists(filename))
                {
                    // Global flag read by UpdateAttributes and the write path: when true the
                    // drawing they open is closed again. It is left true after this call.
                    GblVal.CloseNewDrawing = true;
                    DataMap returndata = DLLWraper.UpdateDrawing(filename, newdata, OpenMode.ForRead);
                    // In this table the key is the name stored in currentdata and the value is the
                    // key to read from returndata; for example currentdata["DOKBET1"] receives
                    // returndata["DOK_NR"], and PROJNR receives ARB.NR.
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
                    DataMap currentdata = new DataMap();
                    // An empty result means nothing was read, and then updateDrawingData is not
                    // called at all.
                    if (returndata.Count != 0)
                    {
                        foreach (string keyname in mapping.GetKeys())
                        {
                            // Every mapping key is written, so currentdata always has the same
                            // seventeen keys in mapping order, filled from whatever returndata
                            // holds under the mapped names.
                            currentdata.SetParam(keyname, returndata.GetStrParam(mapping.GetStrParam(keyname)));
                        }
                        GblVal.updateDrawingData(currentdata, filename);
                    }
                }
                else
                {
                    DLLWraper.WriteMessage("Error: Synkdatabasefromdwg file not found" + filename);
                }
            }
        }

        /// <summary>
        /// LISP function whose registered name carries the c: prefix. It opens the path given as
        /// first argument and makes it the Document used by later operations; a null argument list
        /// does nothing.
        /// </summary>
        [Teigha.Runtime.LispFunction("c:teleopen")]
        public void teleopen(ResultBuffer rbfArgs)
        {
            if (rbfArgs != null)
            {
                Teigha.DatabaseServices.TypedValue[] values = rbfArgs.AsArray();
                FileInfo drawingfile = new FileInfo(Convert.ToString(values[0].Value));
                Document = App.Documents.Open(drawingfile.FullName);
            }
        }

        /// <summary>
        /// Static LISP function that shows the icon dialog. Argument 0 is appended to the slides
        /// path, argument 1 is passed to the dialog, and the optional argument 2 sets the repeat
        /// flag. It returns a four-string list when the dialog produced a command and nil
        /// otherwise.
        /// </summary>
        [Teigha.Runtime.LispFunction("c:teledshowicondialog")]
        public static ResultBuffer teledshowicondialog(ResultBuffer rbfArgs)
        {
            if (rbfArgs != null)
            {
                Teigha.DatabaseServices.TypedValue[] values = rbfArgs.AsArray();

                // Defaults to true; when argument 2 is missing or cannot be converted, the
                // exception is swallowed and the default stands.
                icondlg.GblVal.chkrepeatshowicondialog = true;
                try
                {
                    icondlg.GblVal.chkrepeatshowicondialog = Convert.ToBoolean(values[2].Value);
                }
                catch { }
                // The file name is AppPath + "\slides" + argument 0 + ".xml" with no separator
                // after "slides"; for argument "abc" the file is <AppPath>\slidesabc.xml.
                icondlg.icondlgBL.Showicondlg(GblVal.AppPath + "\\slides" + Convert.ToString(values[0].Value) + ".xml", Convert.ToString(values[1].Value));
                // The dialog reports its outcome through icondlg.GblVal.icondlgcommand; an empty
                // string means no command was chosen.
                if (icondlg.GblVal.icondlgcommand != String.Empty)
                {
                    // The list holds, in order: the repeat flag as lower-case "true" or "false",
                    // the trimmed command, the symbol name taken from the command, and the active
                    // menu name.
                    ResultBuffer rb_ret = new ResultBuffer();
                    rb_ret.Add(new Teigha.DatabaseServices.TypedValue((int)Teigha.Runtime.LispDataType.ListBegin, "(")); // add an opening paren
                    rb_ret.Add(new Teigha.DatabaseServices.TypedValue((int)Teigha.Runtime.LispDataType.Text, icondlg.GblVal.chkrepeatshowicondialog.ToString().ToLower()));
                    rb_ret.Add(new Teigha.DatabaseServices.TypedValue((int)Teigha.Runtime.LispDataType.Text, icondlg.GblVal.icondlgcommand.Trim()));
                    // The symbol name is cut out of the command text: for (TELE_INSERT_SYMBOL
                    // "abc") removing the prefix leaves "abc"), removing quotes leaves abc), and
                    // removing ")" leaves abc.
                    rb_ret.Add(new Teigha.DatabaseServices.TypedValue((int)Teigha.Runtime.LispDataType.Text, icondlg.GblVal.icondlgcommand.Trim().Replace("(TELE_INSERT_SYMBOL ", String.Empty).Replace("\"", String.Empty).Replace(")", String.Empty)));
                    rb_ret.Add(new Teigha.DatabaseServices.TypedValue((int)Teigha.Runtime.LispDataType.Text, icondlg.GblVal.ActiveMenuName));
                    rb_ret.Add(new Teigha.DatabaseServices.TypedValue((int)Teigha.Runtime.LispDataType.ListEnd, ")")); // add a closing paren
                    return rb_ret;
                }
                else
                {
                    // Nil tells the LISP caller that the dialog was closed without a choice.
                    return new ResultBuffer(new Teigha.DatabaseServices.TypedValue((int)Teigha.Runtime.LispDataType.Nil));
                }
            }
            else
            {
                // Nil is also the answer when the function is called with no arguments.
                return new ResultBuffer(new Teigha.DatabaseServices.TypedValue((int)Teigha.Runtime.LispDataType.Nil));
            }
        }

        /// <summary>
        /// Unlike teleopen this does not assign Document; the regeneration acts on ActiveDocument,
        /// which is the newly opened drawing only if Open made it active.
        /// </summary>
        public override void OpenDrawing(string filename)
        {
            App.Documents.Open(filename);
            App.ActiveDocument.Regen(AcRegenType.acAllViewports);
        }

        /// <summary>
        /// Read or write title-block attributes of a drawing file. With ForWrite the work is handed
        /// to UpdateBlockAttributesFoundInDrawing and dwgdata itself is returned. Otherwise the
        /// file is opened into Document and ModelSpace, attribute values are collected from model
        /// space and, if nothing matched there, from the paper layouts; then the xrecord and list
        /// tables are optionally handled, and the drawing is closed without saving when
        /// GblVal.CloseNewDrawing is set. Any exception is logged and the values gathered so far
        /// are returned.
        /// </summary>
        public override DataMap UpdateAttributes(string filename, DataMap dwgdata, OpenMode mode)
        {
            DataMap returnvalues = new DataMap();
            try
            {
                // This initial array is replaced a few lines down by returndict.Keys, so the tags
                // that can be returned are the keys added to returndict, not this list.
                string[] returnkeys = new string[] { "BLANKETTYP", "INNH1", "INNH2", "DATUM", "REVD", "DOKBET1", "UTSKRIVEN", "STATUS", "SIDA", "FORTS", "INNH5", "INNH4", "INNH3", "ANM5", "ANM4", "ANM3", "ANM2", "ANM1", "FilNamn" };
                // Only the keys of this map matter; its empty values are never read.
                DataMap returndict = new DataMap();
                returndict.SetParam("BLANKETTYP", String.Empty);
                returndict.SetParam("OBJEKT1", String.Empty);
                returndict.SetParam("OBJEKT2", String.Empty);
                returndict.SetParam("STATUS", String.Empty);
                returndict.SetParam("REV", String.Empty);
                returndict.SetParam("DOKBET1", String.Empty);
                returndict.SetParam("SIDA", String.Empty);
                returndict.SetParam("FORTS", String.Empty);
                returndict.SetParam("FOR1", String.Empty);
                returndict.SetParam("FOR2", String.Empty);
                returndict.SetParam("FOR3", String.Empty);
                returndict.SetParam("FOR4", String.Empty);
                returndict.SetParam("RIT", String.Empty);
                returndict.SetParam("DATUM", String.Empty);
                returndict.SetParam("PROJNR", String.Empty);
                returndict.SetParam("REVD", String.Empty);
                returndict.SetParam("UTSKRIVEN", String.Empty);
                returndict.SetParam("ANM1", String.Empty);
                returndict.SetParam("ANM2", String.Empty);
                returndict.SetParam("ANM3", String.Empty);
                returndict.SetParam("ANM4", String.Empty);
                returndict.SetParam("ANM5", String.Empty);
                returndict.SetParam("INNH1", String.Empty);
                returndict.SetParam("INNH2", String.Empty);
                returndict.SetParam("INNH3", String.Empty);
                returndict.SetParam("INNH4", String.Empty);
                returndict.SetParam("INNH5", String.Empty);
                returndict.SetParam("DOKBET2", String.Empty);
                returndict.SetParam("FilNamn", String.Empty);
                returnkeys = returndict.Keys;

                // For a DWG_FROM_TELEREG request the caller's own keys are appended, so any tag
                // the caller asks for can come back; duplicates are harmless since returnkeys is
                // only tested with Contains.
                if (dwgdata.GetKeys().Contains("DWG_FROM_TELEREG"))
                {
                    List<string> newreturnkeys = new List<string>();
                    newreturnkeys.AddRange(returnkeys.ToArray());
                    newreturnkeys.AddRange(dwgdata.GetKeys());
                    returnkeys = newreturnkeys.ToArray();
                }

                //Update STATUS + Block attributeinformation (stämpel)  ------------------------------------------------------------------------
                if (mode == OpenMode.ForWrite)
                {
                    // The write path opens, changes, saves and possibly closes the drawing itself;
                    // the returned map is the caller's own, which it may have changed (FOR1 to
                    // FOR4 are blanked when chklogga is "true").
                    UpdateBlockAttributesFoundInDrawing(dwgdata, filename);
                    return dwgdata;
                }

                // GetTextStyleList acts on the MDI-active drawing as it is at this moment, before
                // filename is opened below; it adds any missing Arial, Isocp and Isocp2 styles
                // there, and its returned list is discarded.
                GetTextStyleList();
                //Read STATUS + Block attributeinformation (stämpel) ------------------------------------------------------------
                List<string> expectedblocknamestele = new List<string>();
                // Title-block names stored lower-case; every comparison lower-cases the block name
                // too, so matching ignores case. GetDrawingType holds the same five names.
                expectedblocknamestele.Add("stämpel_övriga_stående".ToLower());
                expectedblocknamestele.Add("stämpel_övriga5".ToLower());
                expectedblocknamestele.Add("stämpel_panelkort_liggande".ToLower());
                expectedblocknamestele.Add("te_blankett".ToLower());
                expectedblocknamestele.Add("te_bl31".ToLower());

                // From here on Document and ModelSpace point at this drawing, which SetXData and
                // the list readers below depend on.
                Document = App.Documents.Open(filename);
                ModelSpace = Document.ModelSpace;
                // Becomes true when any model-space block has a title-block name or any of its
                // attributes qualifies; staying false is what triggers the paper-layout search
                // below.
                bool found = false;
                foreach (AcadEntity _ent in ModelSpace)
                {
                    // The entity type name is checked before the cast so non-block entities are
                    // skipped without a failed cast.
                    if (_ent.EntityName == "AcDbBlockReference")
                    {
                        AcadBlockReference blockref = (_ent as AcadBlockReference);
                        if (expectedblocknamestele.Contains(blockref.Name.ToLower()))
                        {
                            found = true;
                        }
                        if (blockref.HasAttributes)
                        {
                            dynamic attributes = blockref.GetAttributes();
                            for (int i = 0; i < attributes.Length; i++)
                            {
                                AcadAttributeReference attribute = attributes[i] as AcadAttributeReference;
                                if (attribute.ObjectName == "AcDbAttribute")
                                {
                                    // An attribute qualifies when its tag is one of the caller's
                                    // keys (exact case), or when it sits in a recognised title
                                    // block and the request carries DWG_FROM_TELEREG. Only
                                    // qualifying tags that are also in returnkeys are stored, and
                                    // a later block with the same tag overwrites an earlier one:
                                    // two blocks both holding DATUM leave the value of the one
                                    // iterated last.
                                    if (dwgdata.GetKeys().Contains(attribute.TagString) || (expectedblocknamestele.Contains(blockref.Name.ToLower()) && dwgdata.GetKeys().Contains("DWG_FROM_TELEREG")))
                                    {
                                        found = true;
                                        if (returnkeys.Contains(attribute.TagString))
                                        {
                                            returnvalues[attribute.TagString] = attribute.TextString;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Stays null if the active layout cannot be read; that failure is logged and it
                // also suppresses the TILEMODE restore further down.
                AcadLayout currentLayout = null;
                try
                {
                    currentLayout = Document.ActiveLayout;
                }
                catch (Exception ex)
                {
                    GblVal.AppendLog("Error 658 " + ex.Message + " " + ex.StackTrace);
                }

                // Read before any layout switch, as making a paper layout active sets TILEMODE to 0.
                object tilemode = Document.GetVariable("TILEMODE");
                // Logs whether model space produced a match, followed by the marker " 1".
                GblVal.AppendLog(found.ToString() + " 1");
                if (found == false)
                {
                    //is found in layout
                    foreach (AcadLayout layout in Document.Layouts)
                    {
                        // Layouts whose lower-cased name contains "model", such as "Model", are
                        // skipped because model space was already searched above.
                        if (layout.Name.ToLower().Contains("model"))
                        {
                            continue;
                        }
                        // The check sits at the top of the loop so the layout that produced the
                        // match stays active; the search stops at the first paper layout with a
                        // match.
                        if (found)
                        {
                            break;
                        }

                        try
                        {
                            // Switching layout and setting TILEMODE to 0 makes PaperSpace refer to
                            // that layout's paper space. The TILEMODE read before the loop is
                            // restored afterwards.
                            Document.ActiveLayout = layout;
                            Document.SetVariable("TILEMODE", 0);
                        }
                        catch (Exception ex)
                        {
                            // A failed switch shows a message box and the loop goes on, reading
                            // whatever PaperSpace refers to at that point.
                            MessageBox.Show("Error 689 " + ex.Message + " " + ex.StackTrace);
                        }

                        // Same matching and storing rules as the model-space pass above.
                        foreach (AcadEntity _ent in Document.PaperSpace)
                        {
                            if (_ent.EntityName == "AcDbBlockReference")
                            {
                                AcadBlockReference blockref = (_ent as AcadBlockReference);
                                if (expectedblocknamestele.Contains(blockref.Name.ToLower()))
                                {
                                    found = true;
                                }
                                if (blockref.HasAttributes)
                                {
                                    dynamic attributes = blockref.GetAttributes();
                                    for (int i = 0; i < attributes.Length; i++)
                                    {
                                        AcadAttributeReference attribute = attributes[i] as AcadAttributeReference;
                                        if (attribute.ObjectName == "AcDbAttribute")
                                        {
                                            if (dwgdata.GetKeys().Contains(attribute.TagString) || (expectedblocknamestele.Contains(blockref.Name.ToLower()) && dwgdata.GetKeys().Contains("DWG_FROM_TELEREG")))
                                            {
                                                found = true;
                                                if (returnkeys.Contains(attribute.TagString))
                                                {
                                                    returnvalues[attribute.TagString] = attribute.TextString;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // TILEMODE is restored only if the active layout could be read.
                if (currentLayout != null)
                {
                    try
                    {
                        Document.SetVariable("TILEMODE", tilemode);
                    }
                    catch (Exception ex)
                    {
                        GblVal.AppendLog("Error 743 " + ex.Message + " " + ex.StackTrace);
                    }
                }

                // For a DWG_FROM_TELEREG request the flag is copied into the result and written to
                // the opened drawing's xrecord through SetXData; with YES the stored entry reads
                // "DWG_FROM_TELEREG|YES".
                if (dwgdata.GetKeys().Contains("DWG_FROM_TELEREG"))
                {
                    returnvalues.SetParam("DWG_FROM_TELEREG", dwgdata["DWG_FROM_TELEREG"]);
                    SetXData(returnvalues);
                }

                // When STYCKLISTA is true, rows of list blocks are read into a DataTable stored
                // under SYSTEM.DATA.DATATABLE in the result. The selected form type BLANKETT14GS
                // or BLANKETT25GS, compared upper-cased, chooses the APPARATLISTA reader; any
                // other value chooses the STYCKLISTA reader.
                if (dwgdata.GetBoolParam("STYCKLISTA"))
                {
                    if (dwgdata.GetStrParam("BLANKETTYPListSelectedValue").ToString().ToUpper() == "BLANKETT14GS" || dwgdata.GetStrParam("BLANKETTYPListSelectedValue").ToString().ToUpper() == "BLANKETT25GS")
                    {
                        ReadAttributeDataAPPARATLISTA(returnvalues);
                    }
                    else
                    {
                        ReadAttributeDataSTYCKLISTA(returnvalues);
                    }
                }
                // The drawing is closed without saving, which also discards the layout and
                // TILEMODE changes made while searching.
                if (GblVal.CloseNewDrawing)
                {
                    ((IAcadDocument)Document).Close(false, filename);
                }
            }
            catch (System.Exception ex)
            {
                // After an exception the drawing may still be open, and the caller gets whatever
                // attribute values were collected before the failure.
                GblVal.AppendLog(ex.Message + " " + ex.StackTrace);
            }
            return returnvalues;
        }

        /// <summary>
        /// Write path for UpdateAttributes. It opens filename, walks the block of every layout
        /// (model and paper) and writes dwgdata values into attributes whose tag exactly equals a
        /// key, refreshes the logo where a FOR4 attribute is found, and writes the xrecord and list
        /// rows. It then regenerates, saves in place and closes with saving when
        /// GblVal.CloseNewDrawing is set.
        /// </summary>
        private void UpdateBlockAttributesFoundInDrawing(DataMap dwgdata, string filename)
        {
            Document = App.Documents.Open(filename);
            ModelSpace = Document.ModelSpace;
            // With chklogga "true" (any case) FOR1 to FOR4 are blanked in the caller's map, so
            // those attributes are written as empty strings below.
            if (dwgdata.GetStrParam("chklogga").ToLower() == "true")
            {
                dwgdata.SetParam("FOR1", String.Empty);
                dwgdata.SetParam("FOR2", String.Empty);
                dwgdata.SetParam("FOR3", String.Empty);
                dwgdata.SetParam("FOR4", String.Empty);
            }

            // Each layout's Block is the block table record holding that layout's entities; for
            // the model layout this is model space, so both spaces are covered in one loop.
            for (int i = 0; i < Document.Layouts.Count; i++)
            {
                AcadLayout layout = Document.Layouts.Item(i);
                for (int j = 0; j < layout.Block.Count; j++)
                {
                    // Entities that are not block references give null from the as-cast and are
                    // skipped.
                    AcadBlockReference blockref = (layout.Block.Item(j) as AcadBlockReference);

                    if (blockref != null)
                    {
                        if (blockref.HasAttributes)
                        {
                            dynamic attributes = blockref.GetAttributes();
                            // Holds the attribute tagged FOR4 (any case) in this block; if several
                            // exist the last one wins. Its position anchors the logo inserted
                            // below.
                            AcadAttributeReference foretagfoundattribute = null;
                            for (int i1 = 0; i1 < attributes.Length; i1++)
                            {
                                AcadAttributeReference attribute = attributes[i1] as AcadAttributeReference;
                                if (attribute.TagString.ToLower() == "for4") foretagfoundattribute = attribute;
                                string tmpval = String.Empty;
                                GblVal.AppendLog("attribute name " + attribute.TagString);
                                // Keys.Contains is case-sensitive, so a key "datum" would not
                                // update an attribute tagged DATUM.
                                if (dwgdata.Keys.Contains(attribute.TagString))
                                {
                                    GblVal.AppendLog("attribute name " + attribute.TagString + " : value = " + dwgdata.GetStrParam(attribute.TagString));
                                    // Every tag except BLANKETTYP takes the full value. BLANKETTYP
                                    // keeps its full value only if it contains BLANKETT, DRIFT or
                                    // ANLÄGGNINGSINTYG DATANÄT (compared upper-cased); otherwise
                                    // only the first space-separated word is written, so "FOO BAR"
                                    // becomes "FOO".
                                    if (attribute.TagString.ToLower().Trim() != "blankettyp" || dwgdata.GetStrParam(attribute.TagString).ToUpper().Contains("BLANKETT") || dwgdata.GetStrParam(attribute.TagString).ToUpper().Contains("DRIFT") || dwgdata.GetStrParam(attribute.TagString).ToUpper().Contains("ANLÄGGNINGSINTYG DATANÄT"))
                                    {
                                        try
                                        {
                                            // OBJEKT1 is special: when dwgdata has an
                                            // OBJEKTDisplayMember or OBJEKTValueMember key (any
                                            // case) and OBJEKTStandard is exactly "new", the value
                                            // is "display =value", for example "A" and "B" give "A
                                            // =B". In every other case the plain OBJEKT1 value is
                                            // used.
                                            if (attribute.TagString.ToLower().Trim() != "objekt1")
                                            {
                                                tmpval = dwgdata.GetStrParam(attribute.TagString);
                                            }
                                            else if (dwgdata.Keys.Where(k => k.ToLower() == "objektdisplaymember" || k.ToLower() == "objektvaluemember").ToArray().Length > 0)
                                            {
                                                GblVal.AppendLog("found objektdisplaymember " + dwgdata.GetStrParam("OBJEKTDisplayMember") + " =" + dwgdata.GetStrParam("OBJEKTValueMember"));
                                                if (dwgdata.GetStrParam("OBJEKTStandard") == "new")
                                                {
                                                    tmpval = dwgdata.GetStrParam("OBJEKTDisplayMember") + " =" + dwgdata.GetStrParam("OBJEKTValueMember");
                                                }
                                                else
                                                {
                                                    tmpval = dwgdata.GetStrParam(attribute.TagString);
                                                }
                                            }
                                            else
                                            {
                                                GblVal.AppendLog("not found objektdisplaymember " + dwgdata.GetStrParam("OBJEKTDisplayMember") + " =" + dwgdata.GetStrParam("OBJEKTValueMember"));
                                                tmpval = dwgdata.GetStrParam(attribute.TagString);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            GblVal.AppendLog(" LN 1053 attribute name " + attribute.TagString + " : value = " + dwgdata.GetStrParam(attribute.TagString) + " " + ex.Message + " " + ex.StackTrace);
                                        }
                                    }
                                    else
                                    {
                                        tmpval = dwgdata.GetStrParam(attribute.TagString).Split(' ').First();
                                    }

                                    // Any value containing STYCKLISTA KLASS B in any case is
                                    // written with the fixed spelling "STYCKLISTA Klass B", taking
                                    // precedence over the BLANKETTYP first-word rule.
                                    if (dwgdata.GetStrParam(attribute.TagString).ToUpper().Contains("STYCKLISTA KLASS B"))
                                    {
                                        attribute.TextString = "STYCKLISTA Klass B";
                                    }
                                    else
                                    {
                                        attribute.TextString = tmpval;
                                    }
                                }
                            }

                            //logga infoga
                            if (foretagfoundattribute != null)
                            {
                                UpdateLogoInformation(dwgdata, foretagfoundattribute, layout.Block, blockref.Name);
                            }
                        }
                    }
                }
            }

            // Writes the DWG_FROM_TELEREG entry into the TeleRegImported xrecord of the drawing
            // opened above, as the read path does.
            if (dwgdata.GetKeys().Contains("DWG_FROM_TELEREG"))
            {
                dwgdata.SetParam("DWG_FROM_TELEREG", dwgdata["DWG_FROM_TELEREG"]);
                SetXData(dwgdata);
            }

            try
            {
                // List rows are written only when STYCKLISTA is true and a SYSTEM.DATA.DATATABLE
                // entry exists. A table with an ATT-POSNR column goes to the APPARATLISTA writer,
                // any other to the STYCKLISTA writer; a value that is not a DataTable is logged as
                // null and skipped.
                if (dwgdata.GetBoolParam("STYCKLISTA") == true && dwgdata.Keys.Contains("SYSTEM.DATA.DATATABLE"))
                {
                    System.Data.DataTable dtstyck = null;
                    try
                    {
                        dtstyck = (System.Data.DataTable)dwgdata.GetParam("SYSTEM.DATA.DATATABLE");
                    }
                    catch (Exception) { }
                    if (dtstyck == null)
                    {
                        GblVal.AppendLog("SYSTEM.DATA.DATATABLE is null");
                    }
                    if (dtstyck != null)
                    {
                        if (dtstyck.Columns.Contains("ATT-POSNR"))
                        {
                            WriteAttributeDataAPPARATLISTA(dwgdata);
                        }
                        else
                        {
                            WriteAttributeDataSTYCKLISTA(dwgdata);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GblVal.AppendLog("LN 1255 " + ex.Message + " " + ex.StackTrace);
            }
            // Regeneration shows the changed attribute texts; the drawing is then saved under its
            // own name before the optional close.
            Document.Regen(AcRegenType.acAllViewports);
            Document.Save();
            if (GblVal.CloseNewDrawing)
            {
                ((IAcadDocument)Document).Close(true, filename);
            }
        }

        /// <summary>
        /// Refreshes the logo block in one layout's block. It deletes every block reference whose
        /// name starts with the logo prefix and, when chklogga is "true", deletes any block sitting
        /// at the computed logo position and inserts the file named by LogoFileName there.
        /// </summary>
        private void UpdateLogoInformation(DataMap dwgdata, AcadAttributeReference foretagfound, IAcadBlock space, string block_name)
        {
            #region DELETE EXISITING LOGO_BLOCK IF EXISTING

            // The index only moves on when nothing is deleted: after a Delete the next item shifts
            // into position i, so advancing would skip it.
            int i = 0;
            while (i < space.Count)
            {
                AcadBlockReference ent = (space.Item(i) as AcadBlockReference);
                if (ent != null)
                {
                    // The prefix test is case-insensitive because the name is lower-cased first.
                    if (ent.Name.ToLower().StartsWith("ixderologo"))
                    {
                        ent.Delete();
                    }
                    else
                    {
                        i++;
                    }
                }
                else
                {
                    i++;
                }
            }

            #endregion

            #region INSERT LOGO_BLOCK

            if (dwgdata.GetStrParam("chklogga").ToLower() == "true")
            {
                FileInfo logofile = new FileInfo(dwgdata.GetStrParam("LogoFileName"));
                double[] logoinspoint = foretagfound.InsertionPoint;
                // The logo goes at a fixed offset from the FOR4 insertion point: FOR4 at (100, 50,
                // 0) gives (98.994, 48.656, 0). The unit is the drawing's.
                double[] logolocation = new double[3] { logoinspoint[0] - 1.006, logoinspoint[1] - 1.344, logoinspoint[2] };

                // if logo block found on the same location as above location found, then delete it. 
                i = 0;
                // Any block reference whose X and Y, rounded to two decimals as text, equal the
                // logo position is deleted, whatever its name; 98.994 and 98.986 both format as
                // 98.99 and therefore match.
                while (i < space.Count)
                {
                    AcadBlockReference selectedblock = (space.Item(i) as AcadBlockReference);
                    if (selectedblock != null)
                    {
                        if (selectedblock.InsertionPoint[0].ToString("0.00") == logolocation[0].ToString("0.00")
                            && selectedblock.InsertionPoint[1].ToString("0.00") == logolocation[1].ToString("0.00"))
                        {
                            selectedblock.Delete();
                        }
                        else
                        {
                            i++;
                        }
                    }
                    else
                    {
                        i++;
                    }
                }

                try
                {
                    // Inserts the logo file as a block at scale 1 on all axes and rotation 0; a
                    // failure shows the message and file path but does not stop the attribute
                    // update.
                    space.InsertBlock(logolocation, logofile.FullName, 1, 1, 1, 0.0);
                }
                catch (Exception ex)
                {

                    MessageBox.Show(ex.Message + " " + ex.StackTrace + " " + logofile.FullName);
                }
            }
            #endregion
        }

        /// <summary>
        /// Earlier form of the write path. It activates each layout in turn, writes ModelSpace
        /// attributes for layouts whose name contains "model" and PaperSpace attributes for the
        /// others, applying the same BLANKETTYP and STYCKLISTA KLASS B rules. It then restores
        /// TILEMODE, writes the xrecord, saves and optionally closes; it has no OBJEKT1, logo or
        /// list-row handling.
        /// </summary>
        private void UpdateBlockAttributesFoundInDrawing_OLD(DataMap dwgdata, string filename)
        {
            Document = App.Documents.Open(filename);
            AcadLayout currentLayout = null;
            // The initial 1 is replaced by the drawing's real TILEMODE a few lines down, before
            // anything changes it.
            object tilemode = 1;

            try
            {
                currentLayout = Document.ActiveLayout;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error 1011 " + ex.Message + " " + ex.StackTrace);
            }
            tilemode = Document.GetVariable("TILEMODE");

            bool found = false;
            foreach (AcadLayout layout in Document.Layouts)
            {
                try
                {
                    Document.ActiveLayout = layout;
                    Document.SetVariable("TILEMODE", 0);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error 1030 " + ex.Message + " " + ex.StackTrace);
                }
                // The found flag is recomputed for every layout: model layouts set TILEMODE back
                // to 1 so ModelSpace is the space being edited; paper layouts leave it at 0 so
                // PaperSpace refers to the layout just activated.
                if (layout.Name.ToLower().Contains("model"))
                {
                    found = true;
                    Document.SetVariable("TILEMODE", 1);
                }
                else
                {
                    found = false;
                }
                if (found)
                {
                    foreach (AcadEntity _ent in Document.ModelSpace)
                    {
                        if (_ent.EntityName == "AcDbBlockReference")
                        {
                            AcadBlockReference blockref = (_ent as AcadBlockReference);
                            GblVal.AppendLog(blockref.Name);
                            if (blockref.HasAttributes)
                            {
                                dynamic attributes = blockref.GetAttributes();
                                for (int i = 0; i < attributes.Length; i++)
                                {
                                    AcadAttributeReference attribute = attributes[i] as AcadAttributeReference;
                                    string tmpval = String.Empty;
                                    GblVal.AppendLog("attribute name " + attribute.TagString );
                                    if (dwgdata.Keys.Contains(attribute.TagString))
                                    {
                                        GblVal.AppendLog("attribute name " + attribute.TagString + " : value = " + dwgdata.GetStrParam(attribute.TagString));
                                        // Same rule as in the current write path: only BLANKETTYP
                                        // can be cut down to its first word, unless its value
                                        // contains one of the three listed phrases.
                                        if (attribute.TagString.ToLower().Trim() != "blankettyp" || dwgdata.GetStrParam(attribute.TagString).ToUpper().Contains("BLANKETT") || dwgdata.GetStrParam(attribute.TagString).ToUpper().Contains("DRIFT") || dwgdata.GetStrParam(attribute.TagString).ToUpper().Contains("ANLÄGGNINGSINTYG DATANÄT"))
                                        {
                                            tmpval = dwgdata.GetStrParam(attribute.TagString);
                                        }
                                        else
                                        {
                                            tmpval = dwgdata.GetStrParam(attribute.TagString).Split(' ').First();
                                        }
                                        if (dwgdata.GetStrParam(attribute.TagString).ToUpper().Contains("STYCKLISTA KLASS B"))
                                        {
                                            attribute.TextString = "STYCKLISTA Klass B";
                                        }
                                        else
                                        {
                                            attribute.TextString = tmpval;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (AcadEntity _ent in Document.PaperSpace)
                    {
                        if (_ent.EntityName == "AcDbBlockReference")
                        {
                            AcadBlockReference blockref = (_ent as AcadBlockReference);
                            GblVal.AppendLog(blockref.Name);
                            if (blockref.HasAttributes)
                            {
                                dynamic attributes = blockref.GetAttributes();
                                for (int i = 0; i < attributes.Length; i++)
                                {
                                    AcadAttributeReference attribute = attributes[i] as AcadAttributeReference;
                                    GblVal.AppendLog("attribute name " + attribute.TagString);
                                    string tmpval = String.Empty;
                                    if (dwgdata.Keys.Contains(attribute.TagString))
                                    {
                                        GblVal.AppendLog("attribute name " + attribute.TagString + " : value = " + dwgdata.GetStrParam(attribute.TagString));
                                        if (attribute.TagString.ToLower().Trim() != "blankettyp" || dwgdata.GetStrParam(attribute.TagString).ToUpper().Contains("BLANKETT") || dwgdata.GetStrParam(attribute.TagString).ToUpper().Contains("DRIFT") || dwgdata.GetStrParam(attribute.TagString).ToUpper().Contains("ANLÄGGNINGSINTYG DATANÄT"))
                                        {
                                            tmpval = dwgdata.GetStrParam(attribute.TagString);
                                        }
                                        else
                                        {
                                            tmpval = dwgdata.GetStrParam(attribute.TagString).Split(' ').First();
                                        }
                                        if (dwgdata.GetStrParam(attribute.TagString).ToUpper().Contains("STYCKLISTA KLASS B"))
                                        {
                                            attribute.TextString = "STYCKLISTA Klass B";
                                        }
                                        else
                                        {
                                            attribute.TextString = tmpval;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            try
            {
                // Puts back the TILEMODE read at the start; a failure shows a message box but the
                // save still follows.
                Document.SetVariable("TILEMODE", tilemode);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error 1087 " + ex.Message + " " + ex.StackTrace);
            }
            // Writes the DWG_FROM_TELEREG entry into the xrecord of the drawing opened above.
            if (dwgdata.GetKeys().Contains("DWG_FROM_TELEREG"))
            {
                dwgdata.SetParam("DWG_FROM_TELEREG", dwgdata["DWG_FROM_TELEREG"]);
                SetXData(dwgdata);
            }
            Document.Save();
            if (GblVal.CloseNewDrawing)
            {
                ((IAcadDocument)Document).Close(true, filename);
            }
        }

        /// <summary>
        /// Stores every value of data, without its key, in the LTC xrecord of the active drawing's
        /// named dictionary; dictionary and xrecord are created when missing. Document is reset to
        /// the active drawing first. Failures are shown in a message box.
        /// </summary>
        public override void SetLTCXData(DataMap data)
        {
            try
            {
                AcadDictionary _dict = null;
                Document = App.ActiveDocument;

                try
                {
                    // Item throws when the entry is missing; the exception is swallowed so null
                    // leads to creating the dictionary below.
                    _dict = (Document.Dictionaries.Item("IxdeRoTELE") as AcadDictionary);
                }
                catch (Exception) { }

                if (_dict == null)
                {
                    _dict = Document.Dictionaries.Add("IxdeRoTELE");
                }

                if (_dict != null)
                {
                    AcadXRecord _xrecord = null;
                    try
                    {
                        // Same pattern for the xrecord: a failed lookup leaves null and the record
                        // is added.
                        _xrecord = (_dict.Item("LTC") as AcadXRecord);
                    }
                    catch (Exception) { }

                    if (_xrecord == null)
                    {
                        _xrecord = _dict.AddXRecord("LTC");
                    }

                    if (_xrecord != null)
                    {
                        // DXF group code 1 marks a text value, so every entry is stored as a
                        // string.
                        short _type = 1;
                        short[] _types = new short[0];
                        object[] _values = new object[0];
                        foreach (string keyname in data.GetKeys())
                        {
                            // The arrays grow by one per key, so n keys give n type and value
                            // pairs in GetKeys order; an empty map writes an empty record.
                            Array.Resize(ref _types, _types.Length + 1);
                            Array.Resize(ref _values, _values.Length + 1);
                            _types.SetValue(_type, _types.Length - 1);
                            _values.SetValue(data.GetStrParam(keyname), _values.Length - 1);
                        }

                        _xrecord.SetXRecordData(_types, _values);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes the TeleRegImported xrecord in the named dictionary of Document (not the active
        /// drawing), creating either when missing. Only keys containing DWG_FROM_TELEREG contribute
        /// an entry, each "key|" followed by the value under the exact key DWG_FROM_TELEREG.
        /// Failures are shown in a message box.
        /// </summary>
        private void SetXData(DataMap data)
        {
            try
            {
                AcadDictionary _dict = null;
                try
                {
                    // A missing dictionary throws here; the swallowed exception leaves null and
                    // the dictionary is created.
                    _dict = (Document.Dictionaries.Item("IxdeRoTELE") as AcadDictionary);
                }
                catch (Exception) { }

                if (_dict == null)
                {
                    _dict = Document.Dictionaries.Add("IxdeRoTELE");
                }

                if (_dict != null)
                {
                    AcadXRecord _xrecord = null;
                    try
                    {
                        _xrecord = (_dict.Item("TeleRegImported") as AcadXRecord);
                    }
                    catch (Exception) { }

                    if (_xrecord == null)
                    {
                        _xrecord = _dict.AddXRecord("TeleRegImported");
                    }

                    if (_xrecord != null)
                    {
                        short _type = 1;
                        short[] _types = new short[0];
                        object[] _values = new object[0];
                        // When no key matched, the record is left as it was (a just-created record
                        // stays empty).
                        bool found = false;
                        foreach (string keyname in data.GetKeys())
                        {
                            if (keyname.Contains("DWG_FROM_TELEREG"))
                            {
                                Array.Resize(ref _types, _types.Length + 1);
                                Array.Resize(ref _values, _values.Length + 1);
                                _types.SetValue(_type, _types.Length - 1);
                                // For data holding DWG_FROM_TELEREG = YES the single entry is
                                // "DWG_FROM_TELEREG|YES", the text GetDrawingType searches for.
                                _values.SetValue(keyname + "|" + data.GetStrParam("DWG_FROM_TELEREG"), _values.Length - 1);
                                found = true;
                            }
                        }
                        if (found) _xrecord.SetXRecordData(_types, _values);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Classifies a drawing file. It opens the file as a local document, checks model space and
        /// then every paper layout, and returns on the first block reference that decides the type.
        /// If none does, it reads the TeleRegImported xrecord. Every exit passes the finally block,
        /// which closes the file without saving; any exception yields UnKnown.
        /// </summary>
        public override DrawingType GetDrawingType(string filename, string[] blocknamelist)
        {
            bool error = false;
            AcadDocument _doc = App.Documents.Open(filename);

            object _types = new object[0];
            object _values = new object[0];

            #region CONST
            List<string> expectedblocknamestele = new List<string>();

            expectedblocknamestele.Add("stämpel_övriga_stående".ToLower());
            expectedblocknamestele.Add("stämpel_övriga5".ToLower());
            expectedblocknamestele.Add("stämpel_panelkort_liggande".ToLower());
            expectedblocknamestele.Add("te_blankett".ToLower());
            expectedblocknamestele.Add("te_bl31".ToLower());

            // Lower-case attribute tags; a block carrying any of them marks the drawing as TeleReg
            // even when its block name is not a recognised title block.
            string[] attributelist = { "rad1", "rad2", "rad4", "dok_typ", "dok_nr", "revindering", "ort", "tele", "rit", "datum", "gransk", "arb.nr.", "rev", "dwg-fil", "plottad" };
            #endregion
            // Assigned per layout below but never written back; the unsaved close discards the
            // TILEMODE change anyway.
            object tilemode;
            try
            {
                #region CHECK INFORMATION DRAWING
                for (int i = 0; i < _doc.ModelSpace.Count; i++)
                {
                    AcadEntity _ent = _doc.ModelSpace.Item(i);
                    if (_ent.EntityName == "AcDbBlockReference")
                    {
                        // Block names are lower-cased before the lookup, so blocknamelist must
                        // hold lower-case names to ever match. A name found there yields Tele
                        // before the title-block test.
                        if (blocknamelist.Contains(((AcadBlockReference)_ent).Name.ToLower()))
                        {
                            GblVal.AppendLog("Checking drawing type: tele drawing type");
                            return DrawingType.Tele;
                        }
                        if (expectedblocknamestele.Contains(((AcadBlockReference)_ent).Name.ToLower()))
                        {
                            GblVal.AppendLog("Checking drawing type: telereg drawing type");
                            return DrawingType.TeleReg;
                        }
                        else 
                        {
                            #region ATTRIBUTES
                            AcadBlockReference blockref = (_ent as AcadBlockReference);
                            if (blockref.HasAttributes)
                            {
                                dynamic attributes = blockref.GetAttributes();
                                // Attributes are walked through dynamic, so TagString is resolved
                                // at run time and cast to string before lower-casing.
                                foreach (dynamic attribute in attributes)
                                {
                                    if (attribute.ObjectName == "AcDbAttribute")
                                    {
                                        if (attributelist.Contains(((string)attribute.TagString.ToLower())))
                                        {
                                            return DrawingType.TeleReg;
                                        }
                                    }
                                }
                            }
                            #endregion
                        }
                    }
                }
                // Each paper layout is activated and TILEMODE set to 0 so PaperSpace refers to it;
                // none of these changes are saved because the document is closed without saving.
                foreach (AcadLayout layout in _doc.Layouts)
                {
                    if (layout.Name.ToLower().Contains("model"))
                    {
                        continue;
                    }
                    _doc.ActiveLayout = layout;
                    tilemode = _doc.GetVariable("TILEMODE");
                    _doc.SetVariable("TILEMODE", 0);


                    for (int i = 0; i < _doc.PaperSpace.Count; i++)
                    {
                        AcadEntity _ent = _doc.PaperSpace.Item(i);
                        if (_ent.EntityName == "AcDbBlockReference")
                        {
                            if (blocknamelist.Contains(((AcadBlockReference)_ent).Name.ToLower()))
                            {
                                GblVal.AppendLog("check drawing type DrawingType.Tele");
                                return DrawingType.Tele;
                            }
                            if (expectedblocknamestele.Contains(((AcadBlockReference)_ent).Name.ToLower()))
                            {
                                GblVal.AppendLog("check drawing type DrawingType.Telereg");
                                return DrawingType.TeleReg;
                            }
                            else
                            {
                                #region ATTRIBUTES
                                AcadBlockReference blockref = (_ent as AcadBlockReference);
                                if (blockref.HasAttributes)
                                {
                                    dynamic attributes = blockref.GetAttributes();
                                    foreach (dynamic attribute in attributes)
                                    {
                                        if (attribute.ObjectName == "AcDbAttribute")
                                        {
                                            if (attributelist.Contains(((string)attribute.TagString.ToLower())))
                                            {
                                                return DrawingType.TeleReg;
                                            }
                                        }
                                    }
                                }
                                #endregion
                            }
                        }
                    }
                }
                #endregion

                #region CHECK INFORMATION DICT

                // Reached only when no block decided the type; the xrecord written by SetXData is
                // the last source of evidence.
                AcadDictionary _dict = null;
                try
                {
                    _dict = (_doc.Dictionaries.Item("IxdeRoTELE") as AcadDictionary);
                }
                catch (Exception) { }

                if (_dict != null)
                {
                    AcadXRecord _xrecord = null;
                    try
                    {
                        _xrecord = (_dict.Item("TeleRegImported") as AcadXRecord);
                    }
                    catch (Exception) { }

                    if (_xrecord != null)
                    {
                        // When the dictionary or xrecord is missing, _values stays an empty object
                        // array and the result is UnKnown.
                        _xrecord.GetXRecordData(out _types, out _values);
                    }
                }
                #endregion
            }
            catch (Exception)
            {
                error = true;
            }
            finally
            {
                // Runs on the early returns inside the try as well, so every opened file is
                // closed.
                _doc.Close(false);
            }

            #region SET RESULT

            if (error)
            {
                return DrawingType.UnKnown;
            }
            // Matches any stored value that contains the text case-insensitively:
            // "DWG_FROM_TELEREG|YES" gives TeleReg, "DWG_FROM_TELEREG|NO" gives UnKnown.
            if (((object[])_values).Where(s => s.ToString().ToLower().Contains("dwg_from_telereg|yes")).ToArray().Length > 0)
            {
                GblVal.AppendLog("Checking drawing type: dwg_from_telereg|yes");
                return DrawingType.TeleReg;
            }
            else
            {
                GblVal.AppendLog("Checking drawing type: dwg_from_telereg|no or not available");
                return DrawingType.UnKnown;
            }
            #endregion
        }

        /// <summary>
        /// Callback shape for EnumChildWindows: it receives a child window handle and a by-ref
        /// value it may fill in; returning false stops the enumeration.
        /// </summary>
        public delegate bool EnumChildCallback(int hwnd, ref int lParam);
        [DllImport("User32.dll")]
        private static extern UInt32 GetWindowThreadProcessId(IntPtr hWnd, out UInt32 lpdwProcessId);
        [DllImport("User32")]
        public static extern bool EnumChildWindows(int hWndParent, EnumChildCallback lpEnumFunc, ref int lParam);
        /// <summary>
        /// Declaration that asks the accessibility layer for a window's object and marshals it
        /// straight into the application interface.
        /// </summary>
        [DllImport("Oleacc.dll")]
        private static extern int AccessibleObjectFromWindow(int hwnd, uint dwObjectID, byte[] riid, out AcadApplication ptr);
        [DllImport("User32.dll")]
        public static extern int GetClassName(int hWnd, StringBuilder lpClassName, int nMaxCount);
        private static EnumChildCallback _callback;
        /// <summary>
        /// EnumChildWindows callback: it reads each child's window class, and on the first child of
        /// class MDIClient stores that handle in lParam and returns false to stop; class names are
        /// read into a 128-character buffer.
        /// </summary>
        public static bool EnumChildProc(int hwndChild, ref int lParam)
        {
            StringBuilder buf = new StringBuilder(128);
            GetClassName(hwndChild, buf, 128);
            if (buf.ToString() == "MDIClient")
            {
                lParam = hwndChild;
                return false;
            }
            return true;
        }


        /// <summary>
        /// Opens the drawing, then adds any missing text styles. GetTextStyleList works on the
        /// MDI-active drawing, so the styles land in this file only when Open made it active; the
        /// file is then saved and closed with saving.
        /// </summary>
        public override void AddTextStyle(string drawingfilename)
        {
            Document = App.Documents.Open(drawingfilename);
            GetTextStyleList();
            Document.Save();
            ((IAcadDocument)Document).Close(true, drawingfilename);
        }

        /// <summary>
        /// In one transaction on the MDI-active drawing's database it collects every text style
        /// name and adds Arial (arial.ttf), Isocp (isocp.shx) and Isocp2 (isocp2.shx) when no style
        /// of that name exists in any letter case. Added names are appended to the list. On an
        /// exception a message box appears and the names gathered so far are returned; the
        /// transaction is disposed without commit, so nothing is added.
        /// </summary>
        public List<string> GetTextStyleListDotNET()
        {
            List<string> returnlist = new List<string>();
            try
            {
                Bricscad.ApplicationServices.Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                Database acCurDb = acDoc.Database;

                // Start a transaction
                using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                {
                    // The table is opened for write because new records are added to it below;
                    // every record is also opened for write, though only its name is read.
                    TextStyleTable txstyletable = acTrans.GetObject(acCurDb.TextStyleTableId, Teigha.DatabaseServices.OpenMode.ForWrite) as TextStyleTable;

                    bool arialfound = false;
                    bool isocpfound = false;
                    bool isocp2found = false;
                    foreach (ObjectId styleId in txstyletable)
                    {
                        TextStyleTableRecord textstyletablerecord = (TextStyleTableRecord)acTrans.GetObject(styleId, Teigha.DatabaseServices.OpenMode.ForWrite);

                        // Styles with empty names are left out of the returned list but still take
                        // part in the found checks.
                        if (!String.IsNullOrEmpty(textstyletablerecord.Name))
                            returnlist.Add(textstyletablerecord.Name);

                        if (textstyletablerecord.Name.ToLower() == "arial")
                        {
                            arialfound = true;
                        }
                        else if (textstyletablerecord.Name.ToLower() == "isocp")
                        {
                            isocpfound = true;
                        }
                        else if (textstyletablerecord.Name.ToLower() == "isocp2")
                        {
                            isocp2found = true;
                        }
                    }

                    if (!arialfound)
                    {
                        TextStyleTableRecord temparialstyle = new TextStyleTableRecord();
                        temparialstyle.Name = "Arial";

                        // The record gets its name before Add, so the table can file it under that
                        // name; the transaction registration afterwards lets Commit keep it.
                        txstyletable.Add(temparialstyle);
                        returnlist.Add(temparialstyle.Name);
                        // TextSize 0 leaves the style without a fixed height, so the height is
                        // asked for or taken from the text object.
                        temparialstyle.TextSize = 0;
                        temparialstyle.FileName = "arial.ttf";
                        acTrans.AddNewlyCreatedDBObject(temparialstyle, true);
                    }

                    if (!isocpfound)
                    {
                        TextStyleTableRecord tempisocpstyle = new TextStyleTableRecord();
                        tempisocpstyle.Name = "Isocp";

                        txstyletable.Add(tempisocpstyle);
                        returnlist.Add(tempisocpstyle.Name);
                        tempisocpstyle.TextSize = 0;
                        tempisocpstyle.FileName = "isocp.shx";
                        acTrans.AddNewlyCreatedDBObject(tempisocpstyle, true);
                    }

                    if (!isocp2found)
                    {
                        TextStyleTableRecord tempisocp2style = new TextStyleTableRecord();
                        tempisocp2style.Name = "Isocp2";

                        txstyletable.Add(tempisocp2style);
                        returnlist.Add(tempisocp2style.Name);
                        tempisocp2style.TextSize = 0;
                        tempisocp2style.FileName = "isocp2.shx";
                        acTrans.AddNewlyCreatedDBObject(tempisocp2style, true);
                    }

                    // Regenerates before Commit; Commit is what makes the added styles permanent.
                    acDoc.Editor.Regen();
                    acTrans.Commit();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " " + ex.StackTrace);
            }
            return returnlist;
        }
        /// <summary>
        /// Callers get the style names of the MDI-active drawing, with the three standard styles
        /// added if they were missing.
        /// </summary>
        public override List<string> GetTextStyleList()
        {
            return GetTextStyleListDotNET();
        }

        /// <summary>
        /// Reads Preferences.Files.SupportPath through late-bound reflection on the COM application
        /// object and appends ";" plus GblVal.AppPath when that text is not already in it. For
        /// "C:\a;C:\b" and AppPath "C:\app" the result is "C:\a;C:\b;C:\app". Returns false, after
        /// a message box, on any exception.
        /// </summary>
        public override bool AddSupportPath()
        {
            try
            {
                object app = App;
                object preferences = app.GetType().InvokeMember("Preferences", System.Reflection.BindingFlags.GetProperty, null, app, null);
                object files = preferences.GetType().InvokeMember("Files", System.Reflection.BindingFlags.GetProperty, null, preferences, null);
                string supportpath = (string)files.GetType().InvokeMember("SupportPath", System.Reflection.BindingFlags.GetProperty, null, files, null);
                // A plain substring test, so an existing entry that merely contains AppPath as
                // part of a longer path counts as present.
                if (supportpath.Contains(GblVal.AppPath) == false)
                {
                    supportpath = supportpath + ";" + GblVal.AppPath;
                    object[] args = { supportpath };
                    files.GetType().InvokeMember("SupportPath", System.Reflection.BindingFlags.SetProperty, null, files, args);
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
        /// Lists linetype names of the active drawing in collection order, skipping null or empty
        /// names.
        /// </summary>
        public override List<string> GetLineTypeList()
        {
            List<string> returnlist = new List<string>();
            BricscadDb.AcadLineTypes linetypes = App.ActiveDocument.Linetypes;

            for (int i = 0; i < linetypes.Count; i++)
            {
                AcadLineType linetype = linetypes.Item(i);
                if (linetype.Name != null && linetype.Name != String.Empty)
                {
                    returnlist.Add(linetype.Name);
                }
            }
            return returnlist;
        }
        /// <summary>
        /// Looks up the entity by handle in the active drawing and writes sourcevalue into every
        /// attribute whose tag equals targettag ignoring case. The cast throws when the handle is
        /// not a block reference; a block without attributes is left as is, and the drawing is
        /// regenerated in both cases.
        /// </summary>
        public override void CopyAttribute(string targetHandle, string targettag, string sourcevalue)
        {
            dynamic _ent = App.ActiveDocument.HandleToObject(targetHandle);
            AcadBlockReference _blockent = (AcadBlockReference)_ent;

            if (_blockent.HasAttributes)
            {
                dynamic attributes = _blockent.GetAttributes();
                foreach (dynamic attribute in attributes)
                {
                    if (attribute.ObjectName == "AcDbAttribute")
                    {
                        if (attribute.TagString.ToLower() == targettag.ToLower())
                        {
                            attribute.TextString = sourcevalue;
                        }
                    }
                }
            }
            App.ActiveDocument.Regen(AcRegenType.acAllViewports);
        }
        public override object GetPaperList()
        {
            // Device info is refreshed first so the media list reflects the model layout's
            // currently configured device.
            App.ActiveDocument.Layouts.Item("Model").RefreshPlotDeviceInfo();
            return App.ActiveDocument.Layouts.Item("Model").GetCanonicalMediaNames();
        }


        public override object GetPaperListByPlotDevice(string plotdevicename)
        {
            // A fixed-name configuration is added to the active drawing, pointed at plotdevicename
            // and refreshed, so the returned media names belong to that device rather than to any
            // layout.
            AcadPlotConfiguration plotConfig = ((IAcadPlotConfigurations)App.ActiveDocument.PlotConfigurations).Add("setup_24092014");
            plotConfig.ConfigName = plotdevicename;
            plotConfig.RefreshPlotDeviceInfo();
            return plotConfig.GetCanonicalMediaNames();
        }
        /// <summary>
        /// Writes the current local time, formatted as four-digit year-month-day, two underscores,
        /// then 24-hour hour:minute, into the first UTSKRIVEN attribute (tag compared upper-cased)
        /// of every block reference in every layout of Document, then regenerates and saves
        /// Document in place.
        /// </summary>
        private void PlotStamp()
        {
            foreach (AcadLayout layout in Document.Layouts)
            {
                for (int j = 0; j < layout.Block.Count; j++)
                {
                    AcadBlockReference blockref = (layout.Block.Item(j) as AcadBlockReference);

                    if (blockref != null)
                    {
                        if (blockref.HasAttributes)
                        {
                            dynamic attributes = blockref.GetAttributes();
                            for (int i = 0; i < attributes.Length; i++)
                            {
                                AcadAttributeReference attribute = attributes[i] as AcadAttributeReference;
                                if (attribute.TagString.ToUpper() == "UTSKRIVEN")
                                {
                                    attribute.TextString = DateTime.Now.ToString("yyyy-MM-dd__HH:mm");
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            Document.Regen(AcRegenType.acAllViewports);
            Document.Save();
        }
        /// <summary>
        /// Chooses one of the four media keys ending A3mmL, A3mmP, A4mmL and A4mmP. For project
        /// drawings the drawing extents decide: 420 by 297 gives A3 landscape, 297 by 420 gives A3
        /// portrait, 290 by 185 gives A4 landscape, 185 by 290 gives A4 portrait. The A4 tests only
        /// accept a narrow band (one side 270 to under 300, the other 179 to under 190), so 297 by
        /// 210 matches none and falls to the A4 landscape default.
        /// </summary>
        public string GetPaperSize(IxdeRoLayout config, double xvalue, double yvalue)
        {
            if (config.TeleRegProject)
            {
                if (xvalue >= 390 && yvalue >= 270)
                {
                    return "IxdeRoTELEA3mmL";
                }
                else if (xvalue >= 270 && yvalue >= 390)
                {
                    return "IxdeRoTELEA3mmP";
                }
                else if (xvalue >= 270 && yvalue >= 179 && xvalue < 300 && yvalue < 190)
                {
                    return "IxdeRoTELEA4mmL";
                }
                else if (xvalue >= 179 && yvalue >= 270 && xvalue < 190 && yvalue < 300)
                {
                    return "IxdeRoTELEA4mmP";
                }
            }
            else
            {
                // Other drawings are classified by the first model-space block of Document whose
                // trimmed, lower-cased name is a known frame name; with no such block the A4
                // landscape default is returned.
                for (int i = 0; i < Document.ModelSpace.Count; i++)
                {
                    AcadBlockReference _ent = Document.ModelSpace.Item(i) as AcadBlockReference;
                    if (_ent != null)
                    {
                        switch (_ent.Name.ToLower().Trim())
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
            return "IxdeRoTELEA4mmL";
        }
        public string GetPaperSize_OLD()
        {
            for (int i = 0; i < Document.ModelSpace.Count; i++)
            {
                AcadBlockReference _ent = Document.ModelSpace.Item(i) as AcadBlockReference;
                if (_ent != null)
                {
                    switch (_ent.Name.ToLower().Trim())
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
        /// Opens filename into Document and plots it with the settings in layoutconfig. Area
        /// "layouts" or "model &amp; layouts" plots each layout through PlotLayout and returns
        /// their joined results; otherwise model space is plotted by extents, either straight to a
        /// file device or through a command-line -plot. The drawing is closed with saving at the
        /// end, and "true" or "false" is returned.
        /// </summary>
        public override string Plot(string filename, IxdeRoLayout layoutconfig)
        {
            try
            {
                try
                {
                    if (layoutconfig.PlotConfig.ToLower() != "none")
                    {
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + " " + ex.StackTrace);
                }

                #region INIT

                // Plotting starts only after this form is closed, because ShowDialog blocks until
                // then.
                Form1 form = new Form1();
                form.ShowDialog();
                // Cleared first, so the catch below closes only a drawing this call opened.
                Document = null;
                Document = App.Documents.Open(filename);
                // Completion is reported through EndPlot; the handler marks the drawing name in
                // GblVal.PlotStatus, which IsPlotFinished reads.
                Document.EndPlot += Document_EndPlot;

                // The UTSKRIVEN stamp is written and saved before plotting so the output carries
                // it.
                if (layoutconfig.PlotDateTime) PlotStamp();

                AcadLayout modelLayout = Document.ModelSpace.Layout;

                // A configuration named "PDF" is added to the drawing; every setting below is
                // applied to both it and the model layout, and its ConfigName is the device
                // PlotToDevice uses.
                AcadPlotConfiguration plotconfigdevicedefault = ((IAcadPlotConfigurations)Document.PlotConfigurations).Add("PDF");
                plotconfigdevicedefault.ConfigName = layoutconfig.PlotDevice;

                // Any area beginning with "model" except exactly "model & layouts" plots the model
                // by extents: "Model" lands here, "Model & Layouts" goes to the else branch. Any
                // other value that is not "layouts" also falls through to the model plot, with
                // PlotType left unchanged.
                if (layoutconfig.PaperArea.ToLower().StartsWith("model") && layoutconfig.PaperArea.ToLower() != "model & layouts")
                {
                    modelLayout = Document.ModelSpace.Layout;
                    modelLayout.PlotType = AcPlotType.acExtents;
                    plotconfigdevicedefault.PlotType = AcPlotType.acExtents;
                }
                else
                {
                    if (layoutconfig.PaperArea.ToLower() == "layouts")
                    {
                        StringBuilder returnstring = new StringBuilder();
                        // Each non-model layout is plotted by index and its result string becomes
                        // one line of the return value; the drawing is saved and closed before
                        // returning.
                        for (int i = 0; i < Document.Layouts.Count; i++)
                        {
                            if (Document.Layouts.Item(i).Name.ToLower().Contains("model"))
                            {
                                continue;
                            }
                            returnstring.AppendLine(PlotLayout(filename, layoutconfig, i));
                        }
                        ((IAcadDocument)Document).Close(true, filename);
                        return returnstring.ToString();
                    }
                    else if (layoutconfig.PaperArea.ToLower() == "model & layouts")
                    {
                        StringBuilder returnstring = new StringBuilder();
                        // Here the model layout is included too, so every layout, model first or
                        // wherever it sits in the collection, is plotted.
                        for (int i = 0; i < Document.Layouts.Count; i++)
                        {
                            returnstring.AppendLine(PlotLayout(filename, layoutconfig, i));
                        }
                        ((IAcadDocument)Document).Close(true, filename);
                        return returnstring.ToString();

                    }
                }

                // The drawing extents give the width and height that decide orientation and paper
                // size: EXTMIN (0,0) and EXTMAX (420,297) give 420 by 297 and "Landscape"; equal
                // sides give "Portrait".
                double[] lowerleft = (double[])Document.GetVariable("EXTMIN");
                double[] upperright = (double[])Document.GetVariable("EXTMAX");
                string orientation = String.Empty;
                double width = upperright[0] - lowerleft[0];
                double height = upperright[1] - lowerleft[1];

                if (upperright[0] - lowerleft[0] > upperright[1] - lowerleft[1])
                {
                    orientation = "Landscape";
                }
                else
                {
                    orientation = "Portrait";
                }

                // Rotation starts at 0 degrees; the landscape media cases below turn it to 90.
                modelLayout.PlotRotation = AcPlotRotation.ac0degrees;
                plotconfigdevicedefault.PlotRotation = AcPlotRotation.ac0degrees;

                string plotwithplotstyles = String.Empty;
                try
                {
                    // The "Yes" or "No" text is an answer in the -plot command string; the boolean
                    // goes to the layout and configuration.
                    plotwithplotstyles = layoutconfig.PlotWithPlotStyles ? "Yes" : "No";
                    modelLayout.PlotWithPlotStyles = layoutconfig.PlotWithPlotStyles;
                    plotconfigdevicedefault.PlotWithPlotStyles = layoutconfig.PlotWithPlotStyles;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + " " + ex.StackTrace);
                }

                #endregion

                #region SCALE

                string plotscale = String.Empty;
                // Recognised scale strings map to standard scales. An unlisted string such as
                // "1:25" matches no case, so StandardScale keeps its previous value while
                // UseStandardScale is still true and "1:25" is passed to the command. A null scale
                // or "custom" uses Numerator and Denominator instead, giving for example "1:50".
                if (layoutconfig.PlotScale != null && layoutconfig.PlotScale.ToLower() != "custom")
                {
                    modelLayout.UseStandardScale = true;
                    plotconfigdevicedefault.UseStandardScale = true;
                    switch (layoutconfig.PlotScale)
                    {
                        case "1:1":
                            modelLayout.StandardScale = AcPlotScale.ac1_1;
                            break;
                        case "1:2":
                            modelLayout.StandardScale = AcPlotScale.ac1_2;
                            break;
                        case "1:4":
                            modelLayout.StandardScale = AcPlotScale.ac1_4;
                            break;
                        case "1:5":
                            modelLayout.StandardScale = AcPlotScale.ac1_5;
                            break;
                        case "1:8":
                            modelLayout.StandardScale = AcPlotScale.ac1_8;
                            break;
                        case "1:10":
                            modelLayout.StandardScale = AcPlotScale.ac1_10;
                            break;
                        case "1:16":
                            modelLayout.StandardScale = AcPlotScale.ac1_16;
                            break;
                        case "1:20":
                            modelLayout.StandardScale = AcPlotScale.ac1_20;
                            break;
                        case "1:30":
                            modelLayout.StandardScale = AcPlotScale.ac1_30;
                            break;
                        case "1:40":
                            modelLayout.StandardScale = AcPlotScale.ac1_40;
                            break;
                        case "1:50":
                            modelLayout.StandardScale = AcPlotScale.ac1_50;
                            break;
                        case "1:100":
                            modelLayout.StandardScale = AcPlotScale.ac1_100;
                            break;
                        case "2:1":
                            modelLayout.StandardScale = AcPlotScale.ac2_1;
                            break;
                        case "4:1":
                            modelLayout.StandardScale = AcPlotScale.ac4_1;
                            break;
                        case "8:1":
                            modelLayout.StandardScale = AcPlotScale.ac8_1;
                            break;
                        case "10:1":
                            modelLayout.StandardScale = AcPlotScale.ac10_1;
                            break;
                        case "100:1":
                            modelLayout.StandardScale = AcPlotScale.ac100_1;
                            break;
                    }

                    plotconfigdevicedefault.StandardScale = modelLayout.StandardScale;

                    plotscale = layoutconfig.PlotScale;
                }
                else
                {
                    modelLayout.SetCustomScale(layoutconfig.Numerator, layoutconfig.Denominator);
                    plotconfigdevicedefault.SetCustomScale(layoutconfig.Numerator, layoutconfig.Denominator);
                    plotscale = layoutconfig.Numerator.ToString() + ":" + layoutconfig.Denominator.ToString();
                }
                // Fit-to-paper overrides whichever scale was chosen above, and the command gets
                // "Fit".
                if (layoutconfig.FitToScale)
                {
                    plotscale = "Fit";
                    modelLayout.UseStandardScale = true;
                    modelLayout.StandardScale = AcPlotScale.acScaleToFit;
                    plotconfigdevicedefault.UseStandardScale = true;
                    plotconfigdevicedefault.StandardScale = AcPlotScale.acScaleToFit;
                }
                #endregion

                try
                {
                    // Paper units are forced to millimetres, matching the "Millimeters" answer in
                    // the command; failures are ignored.
                    modelLayout.PaperUnits = AcPlotPaperUnits.acMillimeters;
                    plotconfigdevicedefault.PaperUnits = AcPlotPaperUnits.acMillimeters;
                }
                catch (Exception) { }

                string offset = String.Empty;
                try
                {
                    // Centered plots answer "Center"; otherwise the origin is set to (0,0), since
                    // a new double array starts zeroed, and the command answers "0,0".
                    offset = layoutconfig.CenterPlot ? "Center" : "0,0";
                    if (!layoutconfig.CenterPlot)
                    {
                        modelLayout.PlotOrigin = new double[2];
                        plotconfigdevicedefault.PlotOrigin = new double[2];
                    }

                    modelLayout.CenterPlot = layoutconfig.CenterPlot;
                    plotconfigdevicedefault.CenterPlot = layoutconfig.CenterPlot;
                }
                catch (Exception) { }
                string plotpenassignment = String.Empty;
                try
                {
                    // A null or "none" style leaves the style sheet untouched and answers "." for
                    // the pen assignment.
                    if (layoutconfig.PlotStyle != null && layoutconfig.PlotStyle.ToLower() != "none")
                    {
                        plotpenassignment = layoutconfig.PlotStyle;
                        modelLayout.StyleSheet = layoutconfig.PlotStyle;
                        plotconfigdevicedefault.StyleSheet = layoutconfig.PlotStyle;
                    }
                    else
                    {
                        plotpenassignment = ".";
                    }
                }
                catch (Exception ex)
                {
                    plotpenassignment = ".";
                    MessageBox.Show(ex.Message + " " + ex.StackTrace);
                }
                AcadPlot plot = Document.Plot;
                plot.NumberOfCopies = 1;

                modelLayout.ConfigName = layoutconfig.PlotDevice;
                plotconfigdevicedefault.ConfigName = layoutconfig.PlotDevice;
                // Only the model layout is sent to the plot engine by PlotToDevice.
                plot.SetLayoutsToPlot(new string[] { modelLayout.Name });

                Hashtable canonicalmedianameavailable = new Hashtable();

                canonicalmedianameavailable["BLANKETT1"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT2"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT3"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT4"] = "IxdeRoTELEA3mmL";
                canonicalmedianameavailable["BLANKETT5"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT6"] = "IxdeRoTELEA4mmP";
                canonicalmedianameavailable["BLANKETT619"] = "IxdeRoTELEA4mmP";
                canonicalmedianameavailable["BLANKETT7"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT25"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT9"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT10"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT11"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT12"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT13"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT1348K"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT1350T"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT1324F"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT1348F"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT1312ABF"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT1324ABF"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT14"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT15"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT15B"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT16"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT17"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT18"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT20"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT21"] = "IxdeRoTELEA4mmP";
                canonicalmedianameavailable["BLANKETT22"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETTA4S"] = "IxdeRoTELEA4mmP";
                canonicalmedianameavailable["BLANKETT30"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT31"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT32"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT34"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT2GS"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT5GS"] = "IxdeRoTELEA4mmP";
                canonicalmedianameavailable["BLANKETT6GS"] = "IxdeRoTELEA4mmP";
                canonicalmedianameavailable["BLANKETT7GS"] = "IxdeRoTELEA4mmP";
                canonicalmedianameavailable["BLANKETT14GS"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT25GS"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT19GS"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETTA4L"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETTA3L"] = "IxdeRoTELEA3mmL";

                try
                {
                    // Device info must be refreshed after ConfigName changes so the media names
                    // set below are valid for that device.
                    modelLayout.RefreshPlotDeviceInfo();
                    plotconfigdevicedefault.RefreshPlotDeviceInfo();
                    modelLayout.PlotRotation = AcPlotRotation.ac0degrees;
                    plotconfigdevicedefault.PlotRotation = AcPlotRotation.ac0degrees;
                    string papersize = GetPaperSize(layoutconfig, width, height); // passing (double width,double height) here and using in method is NOT paperwidth but drawing model width on model only
                    // The chosen media key is written back into layoutconfig, so the caller can
                    // see which size was used.
                    layoutconfig.CanonicalMediaName = papersize;
                    // Landscape keys set A3 or A4 media with 90-degree rotation; portrait keys
                    // keep 0 degrees. GetPaperSize always returns one of these four keys.
                    switch (papersize.ToLower())
                    {
                        case "ixderotelea3mml":
                            try
                            {
                                modelLayout.CanonicalMediaName = "A3";
                                plotconfigdevicedefault.CanonicalMediaName = "A3";
                                plotconfigdevicedefault.PlotRotation = AcPlotRotation.ac90degrees;
                                modelLayout.PlotRotation = AcPlotRotation.ac90degrees;
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("A3 Landscape " + ex.Message + " " + ex.StackTrace);
                            }
                            break;
                        case "ixderotelea3mmp":
                            try
                            {
                                modelLayout.CanonicalMediaName = "A3";
                                plotconfigdevicedefault.CanonicalMediaName = "A3";
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("A3 Portrait " + ex.Message + " " + ex.StackTrace);
                            }
                            break;
                        case "ixderotelea4mml":
                            try
                            {
                                modelLayout.CanonicalMediaName = "A4";
                                plotconfigdevicedefault.CanonicalMediaName = "A4";
                                plotconfigdevicedefault.PlotRotation = AcPlotRotation.ac90degrees;
                                modelLayout.PlotRotation = AcPlotRotation.ac90degrees;
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("A4 Landscape " + ex.Message + " " + ex.StackTrace);
                            }
                            break;
                        case "ixderotelea4mmp":
                            try
                            {
                                modelLayout.CanonicalMediaName = "A4";
                                plotconfigdevicedefault.CanonicalMediaName = "A4";
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("A4 Portrait " + ex.Message + " " + ex.StackTrace);
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Ln 3121 " + ex.Message + " " + ex.StackTrace);
                }

                // The external PDF writer reads its settings from its registry key under
                // HKEY_CURRENT_USER; BypassSaveAs is set to 1 before any plot, and OutputFile is
                // written just before each PlotToDevice call.
                DLLWraper.WriteValue(Registry.CurrentUser, "SOFTWARE\\IxdeRo PDF Writer", "BypassSaveAs", "1");
                if (layoutconfig.PlotFile)
                {
                    // Document.Name is the file name with extension; cutting four characters
                    // assumes an extension like ".dwg". With PlotToFolder "C:\out", name
                    // "A100.dwg" and a PDF device the output is C:\out\A100.pdf, or
                    // C:\out\A100-modell.pdf when the file-name structure option is both checked
                    // and enabled.
                    string drawingname = Document.Name;
                    FileInfo tcfile = new FileInfo(filename);
                    string exttype = String.Empty;
                    // The extension comes from the first of pdf, jpg, png or xps found in the
                    // device name; a device name with none of these gives a file without an
                    // extension.
                    if (layoutconfig.PlotDevice.ToLower().Contains("pdf"))
                    {
                        exttype = ".pdf";
                    }
                    else if (layoutconfig.PlotDevice.ToLower().Contains("jpg"))
                    {
                        exttype = ".jpg";
                    }
                    else if (layoutconfig.PlotDevice.ToLower().Contains("png"))
                    {
                        exttype = ".png";
                    }
                    else if (layoutconfig.PlotDevice.ToLower().Contains("xps"))
                    {
                        exttype = ".xps";
                    }

                    // Foreground plotting makes PlotToDevice finish before the drawing is closed
                    // below.
                    Document.SetVariable("BACKGROUNDPLOT", 0);

                    plotconfigdevicedefault.ConfigName = layoutconfig.PlotDevice;
                    modelLayout.ConfigName = plotconfigdevicedefault.ConfigName;
                    
                    if (modelLayout.Name.ToLower().StartsWith("model"))
                    {
                        if (layoutconfig.StrukturForFilnamnIsChecked && layoutconfig.StrukturForFilnamnIsEnabled)
                        {
                            string outputfile = layoutconfig.PlotToFolder + @"\" + drawingname.Substring(0, drawingname.Length - 4) + "-modell" + exttype;
                            DLLWraper.WriteValue(Registry.CurrentUser, "SOFTWARE\\IxdeRo PDF Writer", "OutputFile", outputfile);
                            plot.PlotToDevice(plotconfigdevicedefault.ConfigName);
                        }
                        else
                        {
                            string outputfile = layoutconfig.PlotToFolder + @"\" + drawingname.Substring(0, drawingname.Length - 4) + exttype;
                            DLLWraper.WriteValue(Registry.CurrentUser, "SOFTWARE\\IxdeRo PDF Writer", "OutputFile", outputfile);
                            plot.PlotToDevice(plotconfigdevicedefault.ConfigName);
                        }
                    }
                    else
                    {
                        // For a model layout with another name the layout name is appended, for
                        // example A100-Sheet1.pdf.
                        string outputfile = layoutconfig.PlotToFolder + @"\" + drawingname.Substring(0, drawingname.Length - 4) + "-" + modelLayout.Name + exttype;
                        DLLWraper.WriteValue(Registry.CurrentUser, "SOFTWARE\\IxdeRo PDF Writer", "OutputFile", outputfile);
                        plot.PlotToDevice(plotconfigdevicedefault.ConfigName);
                    }
                }
                else
                {
                    // Each quoted string answers one prompt of the command-line plot in turn: the
                    // variables supply layout name, device (backslashes doubled so they survive
                    // inside the LISP string), paper size from layoutconfig.PaperSize,
                    // orientation, scale, offset, plot-style flag and pen assignment; the others
                    // are fixed answers.
                    string plotcommand = "(command \"-plot\" \"Yes\" \"" + modelLayout.Name + "\" \"" + layoutconfig.PlotDevice.Replace("\\", "\\\\") + "\" \"" + layoutconfig.PaperSize + "\" \"Millimeters\" \"" + orientation + "\" \"No\" \"Extents\" \"" + plotscale + "\" \"" + offset + "\" \"" + plotwithplotstyles + "\" \"" + plotpenassignment + "\" \"No\" \"A\" \"No\" \"No\" \"Yes\") ";
                    GblVal.AppendLog(plotcommand);
                    Document.SendCommand(plotcommand);
                }
                #region END
                ((IAcadDocument)Document).Close(true, filename);
                // Reached only after the drawing was closed with saving.
                return "true";
            }
            catch (System.Exception)
            {
                if (Document != null)
                    ((IAcadDocument)Document).Close(true, filename);
                // Any exception closes the drawing this call opened with saving and returns this
                // string instead of "true".
                return "false";
            }
            #endregion

        }
        /// <summary>
        /// Converts fileName + ".ps" to fileName + ".pdf" by starting the Ghostscript console
        /// program at a fixed install path with the pdfwrite device; for "C:\t\a" it reads
        /// C:\t\a.ps and writes C:\t\a.pdf. Standard output is redirected and read to its end,
        /// which waits for the program to close it, and that text is returned.
        /// </summary>
        private static string CreatePdf(string fileName)
        {
            string args = "-q -dNOPAUSE -sDEVICE=pdfwrite -sOutputFile=\"" + fileName + ".pdf\"  -f\"" + fileName + ".ps\"";
            // start Ghostscript
            Process p = new Process();

            ProcessStartInfo startInfo = new ProcessStartInfo("C:\\Program Files (x86)\\GPLGS\\gswin32c", args);

            startInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            startInfo.CreateNoWindow = true;
            
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            p.StartInfo = startInfo;
            p.Start();
            StreamReader sr = p.StandardOutput;

            return sr.ReadToEnd();
        }
        /// <summary>
        /// Marks the name the event delivered as finished; IsPlotFinished finds it only when the
        /// caller passes exactly the same string.
        /// </summary>
        private void Document_EndPlot(string DrawingName)
        {
            GblVal.PlotStatus[DrawingName] = true;
        }

        /// <summary>
        /// Plots one layout, chosen by index, of the Document that Plot opened, using the same
        /// scale, origin, style, media and rotation rules as Plot. It does not close the drawing.
        /// It returns "true", or an error text instead of throwing.
        /// </summary>
        public string PlotLayout(string filename, IxdeRoLayout layoutconfig, int layoutindex)
        {
            try
            {
                #region INIT
                AcadLayout layout = Document.ModelSpace.Layout;
                layout = Document.Layouts.Item(layoutindex);

                AcadPlotConfiguration plotconfigdevicedefault = ((IAcadPlotConfigurations)Document.PlotConfigurations).Add("PDF");
                plotconfigdevicedefault.ConfigName = layoutconfig.PlotDevice;

                // Every layout, model or paper, is plotted by its extents.
                if (layout.Name.ToLower() == "model")
                {
                    layout.PlotType = AcPlotType.acExtents;
                    plotconfigdevicedefault.PlotType = AcPlotType.acExtents;
                }
                else
                {
                    layout.PlotType = AcPlotType.acExtents;
                    plotconfigdevicedefault.PlotType = AcPlotType.acExtents;
                }

                // Width and height come from the drawing's EXTMIN and EXTMAX, as in Plot, and feed
                // orientation and GetPaperSize.
                double[] lowerleft = (double[])Document.GetVariable("EXTMIN");
                double[] upperright = (double[])Document.GetVariable("EXTMAX");
                string orientation = String.Empty;
                double width = upperright[0] - lowerleft[0];
                double height = upperright[1] - lowerleft[1];

                if (upperright[0] - lowerleft[0] > upperright[1] - lowerleft[1])
                {
                    orientation = "Landscape";
                }
                else
                {
                    orientation = "Portrait";
                }

                layout.PlotRotation = AcPlotRotation.ac0degrees;
                plotconfigdevicedefault.PlotRotation = AcPlotRotation.ac0degrees;

                string plotwithplotstyles = String.Empty;
                try
                {
                    plotwithplotstyles = layoutconfig.PlotWithPlotStyles ? "Yes" : "No";
                    layout.PlotWithPlotStyles = layoutconfig.PlotWithPlotStyles;
                    plotconfigdevicedefault.PlotWithPlotStyles = layout.PlotWithPlotStyles;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + " " + ex.StackTrace);
                }

                #endregion

                #region SCALE

                string plotscale = String.Empty;
                // Same scale mapping as in Plot: unlisted strings leave StandardScale as it was,
                // and a null or "custom" scale uses Numerator and Denominator.
                if (layoutconfig.PlotScale != null && layoutconfig.PlotScale.ToLower() != "custom")
                {
                    layout.UseStandardScale = true;
                    plotconfigdevicedefault.UseStandardScale = true;
                    switch (layoutconfig.PlotScale)
                    {
                        case "1:1":
                            layout.StandardScale = AcPlotScale.ac1_1;
                            break;
                        case "1:2":
                            layout.StandardScale = AcPlotScale.ac1_2;
                            break;
                        case "1:4":
                            layout.StandardScale = AcPlotScale.ac1_4;
                            break;
                        case "1:5":
                            layout.StandardScale = AcPlotScale.ac1_5;
                            break;
                        case "1:8":
                            layout.StandardScale = AcPlotScale.ac1_8;
                            break;
                        case "1:10":
                            layout.StandardScale = AcPlotScale.ac1_10;
                            break;
                        case "1:16":
                            layout.StandardScale = AcPlotScale.ac1_16;
                            break;
                        case "1:20":
                            layout.StandardScale = AcPlotScale.ac1_20;
                            break;
                        case "1:30":
                            layout.StandardScale = AcPlotScale.ac1_30;
                            break;
                        case "1:40":
                            layout.StandardScale = AcPlotScale.ac1_40;
                            break;
                        case "1:50":
                            layout.StandardScale = AcPlotScale.ac1_50;
                            break;
                        case "1:100":
                            layout.StandardScale = AcPlotScale.ac1_100;
                            break;
                        case "2:1":
                            layout.StandardScale = AcPlotScale.ac2_1;
                            break;
                        case "4:1":
                            layout.StandardScale = AcPlotScale.ac4_1;
                            break;
                        case "8:1":
                            layout.StandardScale = AcPlotScale.ac8_1;
                            break;
                        case "10:1":
                            layout.StandardScale = AcPlotScale.ac10_1;
                            break;
                        case "100:1":
                            layout.StandardScale = AcPlotScale.ac100_1;
                            break;
                    }
                    plotscale = layoutconfig.PlotScale;
                    plotconfigdevicedefault.StandardScale = layout.StandardScale;
                }
                else
                {
                    layout.SetCustomScale(layoutconfig.Numerator, layoutconfig.Denominator);
                    plotconfigdevicedefault.SetCustomScale(layoutconfig.Numerator, layoutconfig.Denominator);
                    plotscale = layoutconfig.Numerator.ToString() + ":" + layoutconfig.Denominator.ToString();
                }
                if (layoutconfig.FitToScale)
                {
                    plotscale = "Fit";
                    layout.UseStandardScale = true;
                    plotconfigdevicedefault.UseStandardScale = true;
                    layout.StandardScale = AcPlotScale.acScaleToFit;
                    plotconfigdevicedefault.StandardScale = AcPlotScale.acScaleToFit;
                }

                #endregion

                try
                {
                    layout.PaperUnits = AcPlotPaperUnits.acMillimeters;
                    plotconfigdevicedefault.PaperUnits = AcPlotPaperUnits.acMillimeters;
                }
                catch (Exception) { }

                // Same offset rule as Plot, but the paper-layout command below always answers
                // "0,0" regardless of this value.
                string offset = String.Empty;
                try
                {
                    offset = layoutconfig.CenterPlot ? "Center" : "0,0";
                    if (!layoutconfig.CenterPlot)
                    {
                        layout.PlotOrigin = new double[2];
                        plotconfigdevicedefault.PlotOrigin = new double[2];
                    }

                    layout.CenterPlot = layoutconfig.CenterPlot;
                    plotconfigdevicedefault.CenterPlot = layout.CenterPlot;
                }
                catch (Exception) { }
                string plotpenassignment = String.Empty;
                try
                {
                    if (layoutconfig.PlotStyle != null && layoutconfig.PlotStyle.ToLower() != "none")
                    {
                        plotpenassignment = layoutconfig.PlotStyle;
                        layout.StyleSheet = layoutconfig.PlotStyle;
                        plotconfigdevicedefault.StyleSheet = layout.StyleSheet;
                    }
                    else
                    {
                        plotpenassignment = ".";
                    }
                }
                catch (Exception ex)
                {
                    plotpenassignment = ".";
                    MessageBox.Show(ex.Message + " " + ex.StackTrace);
                }
                AcadPlot plot = Document.Plot;
                plot.NumberOfCopies = 1;

                layout.ConfigName = layoutconfig.PlotDevice;
                plotconfigdevicedefault.ConfigName = layout.ConfigName;

                // Limits the plot engine to this one layout, so consecutive calls plot the layouts
                // one by one.
                plot.SetLayoutsToPlot(new string[] { layout.Name });

                Hashtable canonicalmedianameavailable = new Hashtable();
                canonicalmedianameavailable["BLANKETT1"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT2"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT3"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT4"] = "IxdeRoTELEA3mmL";
                canonicalmedianameavailable["BLANKETT5"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT6"] = "IxdeRoTELEA4mmP";
                canonicalmedianameavailable["BLANKETT619"] = "IxdeRoTELEA4mmP";
                canonicalmedianameavailable["BLANKETT7"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT25"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT9"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT10"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT11"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT12"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT13"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT1348K"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT1350T"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT1324F"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT1348F"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT1312ABF"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT1324ABF"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT14"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT15"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT15B"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT16"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT17"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT18"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT20"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT21"] = "IxdeRoTELEA4mmP";
                canonicalmedianameavailable["BLANKETT22"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETTA4S"] = "IxdeRoTELEA4mmP";
                canonicalmedianameavailable["BLANKETT30"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT31"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT32"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT34"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT2GS"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT5GS"] = "IxdeRoTELEA4mmP";
                canonicalmedianameavailable["BLANKETT6GS"] = "IxdeRoTELEA4mmP";
                canonicalmedianameavailable["BLANKETT7GS"] = "IxdeRoTELEA4mmP";
                canonicalmedianameavailable["BLANKETT14GS"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT25GS"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETT19GS"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETTA4L"] = "IxdeRoTELEA4mmL";
                canonicalmedianameavailable["BLANKETTA3L"] = "IxdeRoTELEA3mmL";

                try
                {
                    layout.RefreshPlotDeviceInfo();

                    layout.GetCanonicalMediaNames();


                    layout.PlotRotation = AcPlotRotation.ac0degrees;
                    plotconfigdevicedefault.PlotRotation = AcPlotRotation.ac0degrees;
                    // Media size and rotation follow the same four cases as in Plot; here a
                    // failure in any of them shows one message box for the whole block.
                    string papersize = GetPaperSize(layoutconfig, width, height);
                    layoutconfig.CanonicalMediaName = papersize;
                    switch (papersize.ToLower())
                    {
                        case "ixderotelea3mml":
                            layout.CanonicalMediaName = "A3";
                            plotconfigdevicedefault.CanonicalMediaName = "A3";
                            plotconfigdevicedefault.PlotRotation = AcPlotRotation.ac90degrees;
                            layout.PlotRotation = AcPlotRotation.ac90degrees;
                            break;
                        case "ixderotelea3mmp":
                            layout.CanonicalMediaName = "A3";
                            plotconfigdevicedefault.CanonicalMediaName = "A3";
                            break;
                        case "ixderotelea4mml":
                            layout.CanonicalMediaName = "A4";
                            plotconfigdevicedefault.CanonicalMediaName = "A4";
                            plotconfigdevicedefault.PlotRotation = AcPlotRotation.ac90degrees;
                            layout.PlotRotation = AcPlotRotation.ac90degrees;
                            break;
                        case "ixderotelea4mmp":
                            layout.CanonicalMediaName = "A4";
                            plotconfigdevicedefault.CanonicalMediaName = "A4";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Ln 3207 " + ex.Message + " " + ex.StackTrace);
                }

                DLLWraper.WriteValue(Registry.CurrentUser, "SOFTWARE\\IxdeRo PDF Writer", "BypassSaveAs", "1");
                if (layoutconfig.PlotFile)
                {
                    string drawingname = Document.Name;
                    FileInfo tcfile = new FileInfo(filename);
                    string exttype = String.Empty;
                    if (layoutconfig.PlotDevice.ToLower().Contains("pdf"))
                    {
                        exttype = ".pdf";
                    }
                    else if (layoutconfig.PlotDevice.ToLower().Contains("jpg"))
                    {
                        exttype = ".jpg";
                    }
                    else if (layoutconfig.PlotDevice.ToLower().Contains("png"))
                    {
                        exttype = ".png";
                    }
                    else if (layoutconfig.PlotDevice.ToLower().Contains("xps"))
                    {
                        exttype = ".xps";
                    }
                    // Background plotting is turned off so each plot has taken its OutputFile
                    // before the next layout writes its own and the document is closed. The
                    // earlier value is restored afterwards.
                    object backgroundplot = Document.GetVariable("BACKGROUNDPLOT");
                    Document.SetVariable("BACKGROUNDPLOT", 0);
                    // Model layouts write plain name.ext; paper layouts append "-" and the layout
                    // name, so each layout of one drawing gets its own file.
                    if (layout.Name.ToLower().StartsWith("model"))
                    {
                        string outputfile = layoutconfig.PlotToFolder + @"\" + drawingname.Substring(0, drawingname.Length - 4) + exttype;
                        DLLWraper.WriteValue(Registry.CurrentUser, "SOFTWARE\\IxdeRo PDF Writer", "OutputFile", outputfile);
                        plot.PlotToDevice(plotconfigdevicedefault.ConfigName);
                    }
                    else
                    {
                        string outputfile = layoutconfig.PlotToFolder + @"\" + drawingname.Substring(0, drawingname.Length - 4) + "-" + layout.Name + exttype;
                        DLLWraper.WriteValue(Registry.CurrentUser, "SOFTWARE\\IxdeRo PDF Writer", "OutputFile", outputfile);
                        plot.PlotToDevice(plotconfigdevicedefault.ConfigName);
                    }
                    Document.SetVariable("BACKGROUNDPLOT", backgroundplot);
                }
                else
                {
                    // Model and paper layouts get different fixed answer sequences; paper layouts
                    // always answer offset "0,0".
                    if (layout.Name.ToLower() == "model")
                    {
                        Document.SendCommand("(command \"-plot\" \"Yes\" \"" + layout.Name + "\" \"" + layoutconfig.PlotDevice.Replace("\\", "\\\\") + "\" \"" + layoutconfig.PaperSize + "\" \"Millimeters\" \"" + orientation + "\" \"No\" \"Extents\" \"" + plotscale + "\" \"" + offset + "\" \"" + plotwithplotstyles + "\" \"" + plotpenassignment + "\" \"No\" \"A\" \"No\" \"No\" \"Yes\") ");
                    }
                    else
                    {
                        Document.SendCommand("(command \"-plot\" \"Yes\" \"" + layout.Name + "\" \"" + layoutconfig.PlotDevice.Replace("\\", "\\\\") + "\" \"" + layoutconfig.PaperSize + "\" \"Millimeters\" \"" + orientation + "\" \"No\" \"Extents\" \"" + plotscale + "\" \"0,0\" \"" + plotwithplotstyles + "\" \"" + plotpenassignment + "\" \"No\" \"No\" \"No\" \"Yes\" \"No\" \"No\" \"Yes\") ");
                    }
                }

                return "true";
            }
            catch (System.Exception ex)
            {
                // Errors are returned as text; Plot appends this text to its result, so a
                // multi-layout plot reports each layout separately.
                return "Plot Error: " + ex.Message + " " + ex.StackTrace;
            }
        }
        /// <summary>
        /// Makes plotdevicename the current plot configuration, a change that outlasts this call,
        /// and returns true only for devices that must plot to a file; devices that may plot either
        /// way give false.
        /// </summary>
        public override bool IsPlotToFile(string plotdevicename)
        {
            Bricscad.PlottingServices.PlotConfigManager.SetCurrentConfig(plotdevicename);
            Bricscad.PlottingServices.PlotConfig config = Bricscad.PlottingServices.PlotConfigManager.CurrentConfig;
            switch (config.PlotToFileCapability)
            {
                case Bricscad.PlottingServices.PlotToFileCapability.MustPlotToFile:
                    return true;
                default:
                    return false;
            }

        }
        public override void UnLoadIxdeRoTELE()
        {
        }
        /// <summary>
        /// Sends the command text to the active drawing as if typed, so it needs whatever trailing
        /// space or newline the command requires to run.
        /// </summary>
        public override void RunCommand(string command)
        {
            App.ActiveDocument.SendCommand(command);
        }
        /// <summary>
        /// Saves the active drawing under filename and closes it, so afterwards a different
        /// drawing, if any, is active.
        /// </summary>
        public override void SaveAsDrawing(string filename)
        {
            ((IAcadDocument)App.ActiveDocument).Close(true, filename);
        }
        /// <summary>
        /// Returns false for names never reported by EndPlot as well as for names whose status is
        /// false.
        /// </summary>
        public override bool IsPlotFinished(string filename)
        {
            return GblVal.PlotStatus.ContainsKey(filename) && GblVal.PlotStatus[filename];
        }
        /// <summary>
        /// Reads rows of STYCKLISTB RAD and STYCKLISTB RAD HEL blocks (names compared upper-cased)
        /// from ModelSpace into a DataTable stored under SYSTEM.DATA.DATATABLE in returndm. Each
        /// block with attributes gives one row holding its insertion Y, the short block name and
        /// the values of attributes whose tag exactly matches a column; blocks without attributes
        /// give no row. Errors are logged.
        /// </summary>
        private void ReadAttributeDataSTYCKLISTA(DataMap returndm)
        {
            try
            {
                System.Data.DataTable returnvalues = new System.Data.DataTable();
                returnvalues.Columns.Add("ATT-REFERENSBETECKNING", typeof(System.String));
                returnvalues.Columns.Add("ATT-HUSPLAN", typeof(System.String));
                returnvalues.Columns.Add("ATT-RUM", typeof(System.String));
                returnvalues.Columns.Add("ATT-ANTAL", typeof(System.String));
                returnvalues.Columns.Add("ATT-ARTBET", typeof(System.String));
                returnvalues.Columns.Add("YCOORD", typeof(System.Double));
                returnvalues.Columns.Add("BLOCKNAME", typeof(System.String));
                string blocknamereference = "STYCKLISTB RAD";
                string blocknamereferencefull = "STYCKLISTB RAD HEL";

                foreach (AcadEntity _ent in ModelSpace)
                {
                    if (_ent.EntityName == "AcDbBlockReference")
                    {
                        AcadBlockReference blockref = (_ent as AcadBlockReference);

                        if ((blockref.Name.ToUpper() != blocknamereference) && (blockref.Name.ToUpper() != blocknamereferencefull))
                        {
                            continue;
                        }

                        System.Data.DataRow r = returnvalues.NewRow();
                        double[] insertionpoint = blockref.InsertionPoint;
                        // The insertion Y is kept so the writers can pair source and target rows
                        // by descending Y.
                        r["YCOORD"] = insertionpoint[1];
                        r["BLOCKNAME"] = blocknamereference;
                        if (blockref.HasAttributes)
                        {
                            dynamic attributes = blockref.GetAttributes();
                            for (int i = 0; i < attributes.Length; i++)
                            {
                                AcadAttributeReference attribute = attributes[i] as AcadAttributeReference;
                                if (attribute.ObjectName == "AcDbAttribute")
                                {
                                    if (returnvalues.Columns.Contains(attribute.TagString))
                                    {
                                        r[attribute.TagString] = attribute.TextString;
                                    }
                                }
                            }
                            returnvalues.Rows.Add(r);
                        }
                    }
                }
                returndm.SetParam("SYSTEM.DATA.DATATABLE", returnvalues);
            }
            catch (Exception ex)
            {
                GblVal.AppendLog("Ln 2462 " + ex.Message + " " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Same as the STYCKLISTA reader but for APPARATLISTA RAD blocks and their own column set;
        /// errors are shown in a message box instead of being logged.
        /// </summary>
        private void ReadAttributeDataAPPARATLISTA(DataMap returndm)
        {
            try
            {
                System.Data.DataTable returnvalues = new System.Data.DataTable();
                returnvalues.Columns.Add("ATT-POSNR", typeof(System.String));
                returnvalues.Columns.Add("ATT-PLAN", typeof(System.String));
                returnvalues.Columns.Add("ATT-RUM", typeof(System.String));
                returnvalues.Columns.Add("ATT-ANTAL", typeof(System.String));
                returnvalues.Columns.Add("ATT-ENHET", typeof(System.String));
                returnvalues.Columns.Add("YCOORD", typeof(System.Double));
                returnvalues.Columns.Add("BLOCKNAME", typeof(System.String));
                string blocknamereference = "APPARATLISTA RAD";
                foreach (AcadEntity _ent in ModelSpace)
                {
                    if (_ent.EntityName == "AcDbBlockReference")
                    {
                        AcadBlockReference blockref = (_ent as AcadBlockReference);
                        if (blockref.Name.ToUpper() != blocknamereference)
                        {
                            continue;
                        }
                        System.Data.DataRow r = returnvalues.NewRow();
                        double[] insertionpoint = blockref.InsertionPoint;
                        r["YCOORD"] = insertionpoint[1];
                        r["BLOCKNAME"] = blocknamereference;
                        if (blockref.HasAttributes)
                        {
                            dynamic attributes = blockref.GetAttributes();
                            for (int i = 0; i < attributes.Length; i++)
                            {
                                AcadAttributeReference attribute = attributes[i] as AcadAttributeReference;
                                if (attribute.ObjectName == "AcDbAttribute")
                                {
                                    if (returnvalues.Columns.Contains(attribute.TagString))
                                    {
                                        r[attribute.TagString] = attribute.TextString;
                                    }
                                }
                            }
                            returnvalues.Rows.Add(r);
                        }
                    }
                }
                returndm.SetParam("SYSTEM.DATA.DATATABLE", returnvalues);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Writes a list table back into PROTOKOLL RAD blocks of ModelSpace. It first records each
        /// block's attribute objects by column, then pairs target rows and source rows by
        /// descending Y, so the highest block gets the highest source row: targets at Y 200, 180,
        /// 160 and sources at Y 50, 40, 30 pair as 200 with 50, 180 with 40 and 160 with 30.
        /// </summary>
        private void WriteAttributeDataSTYCKLISTA(DataMap dwgdata)
        {
            try
            {
                System.Data.DataTable targettable = new System.Data.DataTable();
                targettable.Columns.Add("ATT-REFERENSBETECKNING", typeof(AcadAttributeReference));
                targettable.Columns.Add("ATT-HUSPLAN", typeof(AcadAttributeReference));
                targettable.Columns.Add("ATT-RUM", typeof(AcadAttributeReference));
                targettable.Columns.Add("ATT-ANTAL", typeof(AcadAttributeReference));
                targettable.Columns.Add("ATT-ARTBET", typeof(AcadAttributeReference));
                targettable.Columns.Add("YCOORD", typeof(System.Double));
                targettable.Columns.Add("BLOCKNAME", typeof(System.String));
                string blocknamereference = "PROTOKOLL RAD";

                try
                {
                    foreach (AcadEntity _ent in ModelSpace)
                    {
                        if (_ent.EntityName == "AcDbBlockReference")
                        {
                            AcadBlockReference blockref = (_ent as AcadBlockReference);
                            if (blockref.Name.ToUpper() != blocknamereference)
                            {
                                continue;
                            }
                            System.Data.DataRow r = targettable.NewRow();
                            double[] insertionpoint = blockref.InsertionPoint;
                            r["YCOORD"] = insertionpoint[1];
                            r["BLOCKNAME"] = blocknamereference;
                            if (blockref.HasAttributes)
                            {
                                dynamic attributes = blockref.GetAttributes();
                                for (int i = 0; i < attributes.Length; i++)
                                {
                                    AcadAttributeReference attribute = attributes[i] as AcadAttributeReference;
                                    if (attribute.ObjectName == "AcDbAttribute")
                                    {
                                        if (targettable.Columns.Contains(attribute.TagString))
                                        {
                                            // The attribute object itself is stored, so the row
                                            // later gives direct access to write its text.
                                            r[attribute.TagString] = attribute;
                                        }
                                    }
                                }
                                targettable.Rows.Add(r);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    GblVal.AppendLog("Ln 2589 " + ex.Message + " " + ex.StackTrace);
                }

                // The source table comes from the caller's map under SYSTEM.DATA.DATATABLE, as
                // produced by the readers.
                System.Data.DataTable sourcetable = (System.Data.DataTable)dwgdata.GetParam("SYSTEM.DATA.DATATABLE");
                try
                {
                    // An empty filter selects all rows; the sort string orders them by YCOORD from
                    // largest to smallest.
                    System.Data.DataRow[] sourcedata = sourcetable.Select("", "YCOORD DESC");
                    System.Data.DataRow[] targetdata = targettable.Select("", "YCOORD DESC");
                    // Pairing runs over the target rows; if the source has fewer rows the index
                    // access throws, the error is logged, and the rows already written stay
                    // changed.
                    for (int i = 0; i < targetdata.Length; i++)
                    {
                        System.Data.DataRow source = sourcedata[i];
                        System.Data.DataRow target = targetdata[i];
                        for (int j = 0; j < targettable.Columns.Count; j++)
                        {
                            // YCOORD and BLOCKNAME hold no attribute, so the as-cast gives null
                            // and those columns are skipped.
                            AcadAttributeReference attribute = target[targettable.Columns[j].ColumnName] as AcadAttributeReference;
                            if (attribute != null)
                            {
                                attribute.TextString = source[targettable.Columns[j].ColumnName].ToString();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    GblVal.AppendLog("Ln 2616 " + ex.Message + " " + ex.StackTrace);
                }
            }
            catch (Exception ex)
            {
                GblVal.AppendLog("Ln 2621 " + ex.Message + " " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Writes an APPARATLISTA source table into PROTOKOLL RAD blocks of ModelSpace. Target
        /// columns are renamed to source columns through attmap, for example the
        /// ATT-REFERENSBETECKNING attribute receives ATT-POSNR, and rows are paired by descending Y
        /// as in the STYCKLISTA writer. Any error, including fewer source rows than targets, is
        /// logged.
        /// </summary>
        private void WriteAttributeDataAPPARATLISTA(DataMap dwgdata)
        {
            GblVal.AppendLog("WriteAttributeDataAPPARATLISTA");
            try
            {
                System.Data.DataTable targettable = new System.Data.DataTable();
                targettable.Columns.Add("ATT-REFERENSBETECKNING", typeof(AcadAttributeReference));
                targettable.Columns.Add("ATT-HUSPLAN", typeof(AcadAttributeReference));
                targettable.Columns.Add("ATT-RUM", typeof(AcadAttributeReference));
                targettable.Columns.Add("ATT-ANTAL", typeof(AcadAttributeReference));
                targettable.Columns.Add("ATT-ARTBET", typeof(AcadAttributeReference));
                targettable.Columns.Add("YCOORD", typeof(System.Double));
                targettable.Columns.Add("BLOCKNAME", typeof(System.String));
                string blocknamereference = "PROTOKOLL RAD";

                foreach (AcadEntity _ent in ModelSpace)
                {
                    if (_ent.EntityName == "AcDbBlockReference")
                    {
                        AcadBlockReference blockref = (_ent as AcadBlockReference);
                        if (blockref.Name.ToUpper() != blocknamereference)
                        {
                            continue;
                        }
                        System.Data.DataRow r = targettable.NewRow();
                        double[] insertionpoint = blockref.InsertionPoint;
                        r["YCOORD"] = insertionpoint[1];
                        r["BLOCKNAME"] = blocknamereference;
                        if (blockref.HasAttributes)
                        {
                            dynamic attributes = blockref.GetAttributes();
                            for (int i = 0; i < attributes.Length; i++)
                            {
                                AcadAttributeReference attribute = attributes[i] as AcadAttributeReference;
                                if (attribute.ObjectName == "AcDbAttribute")
                                {
                                    if (targettable.Columns.Contains(attribute.TagString))
                                    {
                                        r[attribute.TagString] = attribute;
                                    }
                                }
                            }
                            targettable.Rows.Add(r);
                        }
                    }
                }
                System.Data.DataTable sourcetable = (System.Data.DataTable)dwgdata.GetParam("SYSTEM.DATA.DATATABLE");

                // OrderByDescending compares the boxed YCOORD values, so both tables must hold
                // comparable values of the same type in that column.
                System.Data.DataRow[] sourcedataarray = sourcetable.Rows.Cast<System.Data.DataRow>().OrderByDescending(_row => _row["YCOORD"]).ToArray<System.Data.DataRow>();
                System.Data.DataRow[] targetdataarray = targettable.Rows.Cast<System.Data.DataRow>().OrderByDescending(_row => _row["YCOORD"]).ToArray<System.Data.DataRow>();
                // Key is the target attribute column and value the source column; ATT-RUM and
                // ATT-ANTAL keep their names.
                DataMap attmap = new DataMap();
                attmap.SetParam("ATT-REFERENSBETECKNING", "ATT-POSNR");
                attmap.SetParam("ATT-HUSPLAN", "ATT-PLAN");
                attmap.SetParam("ATT-RUM", "ATT-RUM");
                attmap.SetParam("ATT-ANTAL", "ATT-ANTAL");
                attmap.SetParam("ATT-ARTBET", "ATT-ENHET");

                for (int i = 0; i < targetdataarray.Length; i++)
                {
                    System.Data.DataRow source = sourcedataarray[i];
                    System.Data.DataRow target = targetdataarray[i];
                    for (int j = 0; j < targettable.Columns.Count; j++)
                    {
                        AcadAttributeReference attribute = target[targettable.Columns[j].ColumnName] as AcadAttributeReference;
                        if (attribute != null)
                        {
                            attribute.TextString = source[attmap.GetStrParam(targettable.Columns[j].ColumnName)].ToString();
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
        /// Records the now-active drawing in GblVal.LastDrawing when a new drawing event reaches
        /// it.
        /// </summary>
        private void App_NewDrawing()
        {
            GblVal.LastDrawing = App.ActiveDocument;
        }

        #endregion
    }
}
