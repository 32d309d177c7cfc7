/*
 * Connects a Revit UIApplication to the APlugin framework and turns Revit sheets and views into a
 * PubDoc, which is then saved as an output file. Initialize stores the application and subscribes
 * to document close and save events. Those handlers move or copy a per-document ".bvl" side file
 * so it follows the project file, and they drop the wrapper of a closing document. ConvertToPDF
 * sets the printer DPI, checks registration and resolves which views to plot, either from a custom
 * selection or from GetSheetsToPlot. It then builds the output name, runs DoProcessPlotSheets and
 * PlotSheets under a progress form, and saves the PubDoc. Job options, XML writer, output path and
 * active view are kept in fields between ConvertToPDF and PlotSheets, so plotting depends on
 * ConvertToPDF having set them first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;

using Mirilix.Core.Utilities.GUI;
using Mirilix.SDK;
using Mirilix.Utilities;
using Mirilix.Utilities.AdDebug;
using Mirilix.Utilities.AppHelp;
using Mirilix.Utilities.Brand;
using Mirilix.Utilities.GUI;
using Mirilix.WelvoDor.Properties;
using Microsoft.Win32;
using System.Reflection;

using View = Autodesk.Revit.DB.View;
using TextBox = System.Windows.Forms.TextBox;
using Form = System.Windows.Forms.Form;
using Units = Mirilix.SDK.Units;

namespace Mirilix.WelvoDor
{
    /// <summary>
    /// Fills and reads the base-class fields m_oNativeApp, m_oNativeDocs and
    /// m_oGlobalConversionSettings, and holds one UIApplication at a time in m_oRevitApp.
    /// </summary>
    public class RevitPlugin : APlugin
    {
        #region Constants and Variables

        private const string CLASS_NAME = "WelvoDor.RevitPlugin.";

        /// <summary>
        /// Key under HKEY_LOCAL_MACHINE from which GetHelpFile reads the HelpFile value.
        /// </summary>
        public const string APP_REG_KEY = "Software\\Mirilix Software\\Pushbutton PDF\\Revit";

        /// <summary>
        /// Set only by Initialize and null until then, so GetActiveDoc, ConvertToPDF and
        /// CloseActiveDoc need Initialize to have run with a non-null application.
        /// </summary>
        private UIApplication m_oRevitApp = null;

        /// <summary>
        /// Static, so every instance shares the helper built by the most recently run constructor;
        /// MsgBox and MsgBoxErrString both look up resource strings through it.
        /// </summary>
        static BBMsgBox bbMsgBox = null;

        /// <summary>
        /// Created fresh for each conversion in ConvertToPDF; PlotSheets adds pages to it, and
        /// ConvertToPDF then saves it.
        /// </summary>
        private PubDoc m_oPubDoc = null;

        /// <summary>
        /// Writer passed into ConvertToPDF and kept so PlotSheets, running from the progress
        /// callback, can hand it to the plot call; it may be null, as the one-argument ConvertToPDF
        /// passes.
        /// </summary>
        private XmlTextWriter m_oXmlWriter = null;

        /// <summary>
        /// Copy of the global job options taken once per conversion; PlotSheets passes a further
        /// Copy() of it to the plot call.
        /// </summary>
        private JobOpts m_oJobOpts = null;

        /// <summary>
        /// Final output path chosen in ConvertToPDF, after any Save As dialog, and read later by
        /// PlotSheets.
        /// </summary>
        private string m_sOutputFile = null;

        /// <summary>
        /// Active view captured when a conversion starts; GetSheetsToPlot falls back to it when the
        /// document reports no active view.
        /// </summary>
        private View m_ActiveView;

        /// <summary>
        /// Names collected through AddNotFoundView during plotting; ConvertToPDF replaces the list
        /// at each run and shows its contents as a warning after a successful save.
        /// </summary>
        private List<string> m_ViewsNotFound;

        public UIApplication RevitApp
        {
            get
            {
                return m_oRevitApp;
            }
        }

        /// <summary>
        /// Returns the resource text for pErrorId with pParams filled in, without showing any
        /// dialog.
        /// </summary>
        public string MsgBoxErrString(string pErrorId, params string[] pParams)
        {
            return RevitPlugin.bbMsgBox.GetResourceString(pErrorId, pParams);
        }

        /// <summary>
        /// Shows the message for pErrorId parented to this.Hwnd, which ConvertToPDF sets to the
        /// caller's window handle before it raises any message.
        /// </summary>
        public DialogResult MsgBox(string pErrorId)
        {
            return RevitPlugin.bbMsgBox.MsgBox(new WinWrapper(this.Hwnd), pErrorId, string.Empty);
        }

        public DialogResult MsgBox(string pErrorId, string pParam)
        {
            return RevitPlugin.bbMsgBox.MsgBox(new WinWrapper(this.Hwnd), pErrorId, pParam);
        }

        /// <summary>
        /// Printer DPI saved by SetPrintQuality(true) and written back by SetPrintQuality(false);
        /// if a restore runs before any save, this initial value is what gets written.
        /// </summary>
        private int m_origDPI = 600;

        #endregion

        #region Initiatizing

        /// <summary>
        /// Opens the shared log and builds the static message helper before anything else, because
        /// later methods log and show messages through both; the helper's help file comes from the
        /// registry via GetHelpFile.
        /// </summary>
        public RevitPlugin(int[] pProductCodes)
            : base(pProductCodes)
        {
            PushbuttonPub.log.Open("WelvoDorPlugin.log", "Revit v" + PushbuttonPub.GetVersion() + " dll:" + Version(), PushbuttonPub.GetSerialNumber(this.ProductCodes));
            RevitPlugin.bbMsgBox = new BBMsgBox("Mirilix.WelvoDor.Properties.Resources",
                Assembly.GetExecutingAssembly(),
                this.GetHelpFile(),
                PushbuttonPub.APP_NAME,
                PushbuttonPub.log);

            // Conversion state starts empty; ConvertToPDF fills these fields for each run.
            m_oPubDoc = null;
            m_oXmlWriter = null;
            m_oJobOpts = null;
            m_sOutputFile = null;
            m_ActiveView = null;
        }

        /// <summary>
        /// Only logs entry and exit, and it returns true in every case.
        /// </summary>
        public override bool InitializeNoApp()
        {
            bool bResult = true;

            try
            {
                PushbuttonPub.log.Begin("WelvoDor.RevitPlugin.InitializeNoApp()");
            }
            finally
            {
                PushbuttonPub.log.End(bResult.ToString());
            }

            return true;
        }

        /// <summary>
        /// Returns null; for Revit, the list of views to plot comes from GetSheetsToPlot instead.
        /// </summary>
        public override string[] GetPlotLayoutList(ANativeDoc pNativeDoc)
        {
            return null;
        }
        /// <summary>
        /// Creates the list on first use, so a call made before any conversion still works;
        /// duplicates are kept, so a name reported twice appears twice in the final warning.
        /// </summary>
        public void AddNotFoundView(string viewName)
        {
            if (m_ViewsNotFound == null)
            {
                m_ViewsNotFound = new List<string>();
            }
            m_ViewsNotFound.Add(viewName);
        }

        private void DocumentClosed(object obj, DocumentClosedEventArgs ev)
        {

        }

        /// <summary>
        /// Removes the cached RevitNativeDoc found under the name that RevitNativeDoc.GetTheDocName
        /// gives the closing document; when no wrapper was ever created for it, nothing happens.
        /// </summary>
        private void DocumentClosing(object obj, DocumentClosingEventArgs ev)
        {
            ANativeDoc nativeDoc = this.GetDocByName(RevitNativeDoc.GetTheDocName(ev.Document), false);
            if (nativeDoc != null)
            {
                m_oNativeDocs.Remove(nativeDoc);
            }
        }

        /// <summary>
        /// Moves the side file kept under a temporary name (temporary XML name plus ".bvl") next to
        /// the saved project as "&lt;project path&gt;.bvl". When a side file already sits beside
        /// the project, it is left as is and the temporary one is not moved. Example: saving
        /// C:\p\a.rvt first checks for C:\p\a.rvt.bvl.
        /// </summary>
        private void DocumentSaved(object obj, DocumentSavedEventArgs ev)
        {
            string pathName = ev.Document.PathName;
            pathName += ".bvl";

            if (File.Exists(pathName))
                return;

            // Uses the active document's wrapper to derive the temporary name from the saved
            // document's Title, so the saved document is taken to be the active one.
            RevitNativeDoc rnd = (RevitNativeDoc)this.GetActiveDoc();

            // Get the temporary pathfile used
            string fileName = rnd.GetTempXMLFileName(ev.Document.Title);

            fileName += ".bvl";

            if (!File.Exists(fileName))
                return;

            if (File.Exists(pathName))
                File.Delete(pathName);

            File.Move(fileName, pathName);
        }

        /// <summary>
        /// When a project already on disk is saved under a new path, copies its ".bvl" side file to
        /// the new path and overwrites any file there; the old side file stays in place.
        /// </summary>
        private void DocumentSavedAs(object obj, DocumentSavedAsEventArgs ev)
        {


            // Saving to the same path needs no copy.
            if (ev.OriginalPath == ev.Document.PathName)
                return;


            // New Document saved as Already Saved File.
            if (ev.OriginalPath == string.Empty)
                return;

            // Example: saving C:\p\a.rvt as D:\q\b.rvt copies C:\p\a.rvt.bvl to D:\q\b.rvt.bvl.
            string oldPath = ev.OriginalPath + ".bvl";

            string newPath = ev.Document.PathName + ".bvl";


            // If the user had created a bvl file, save the data to the new location

            if (File.Exists(oldPath))
                File.Copy(oldPath, newPath, true);
        }

        /// <summary>
        /// Acts only while PathName is empty, which means the document has never been saved: the
        /// side file kept under the temporary name is moved next to the Save As target before the
        /// write. Documents that already have a path are handled by DocumentSavedAs.
        /// </summary>
        private void DocumentSavingAs(object obj, DocumentSavingAsEventArgs ev)
        {
            if (ev.Document.PathName == string.Empty)
            {
                RevitNativeDoc rnd = (RevitNativeDoc)this.GetActiveDoc();

                // Get the temporary pathfile used
                string fileName = rnd.GetTempXMLFileName(ev.Document.Title);

                fileName += ".bvl";

                if (!File.Exists(fileName))
                    return;

                // ev.PathName is the Save As target, so the side file becomes, for example,
                // D:\new.rvt.bvl.
                string newPath = ev.PathName + ".bvl";

                if (File.Exists(newPath))
                    File.Delete(newPath);

                if (File.Exists(fileName))
                    File.Move(fileName, newPath);
            }
        }

        /// <summary>
        /// Stores the application in both the base field and m_oRevitApp, creates the Revit
        /// conversion settings and subscribes the document event handlers. A null argument only
        /// gets logged, and the method returns true either way.
        /// </summary>
        public override bool Initialize(object pNativeApp)
        {
            bool bResult = true;

            try
            {
                PushbuttonPub.log.Begin("WelvoDor.RevitPlugin.Initialize()");
                if (pNativeApp != null)
                {
                    m_oNativeApp = pNativeApp;
                    m_oRevitApp = (UIApplication)pNativeApp;

                    m_oGlobalConversionSettings = new RevitConversionSettings();

                    // Hook into some useful events

                    m_oRevitApp.Application.DocumentClosed += new EventHandler<DocumentClosedEventArgs>(DocumentClosed);
                    m_oRevitApp.Application.DocumentClosing += new EventHandler<DocumentClosingEventArgs>(DocumentClosing);
                    m_oRevitApp.Application.DocumentSaved += new EventHandler<DocumentSavedEventArgs>(DocumentSaved);
                    m_oRevitApp.Application.DocumentSavingAs += new EventHandler<DocumentSavingAsEventArgs>(DocumentSavingAs);
                    m_oRevitApp.Application.DocumentSavedAs += new EventHandler<DocumentSavedAsEventArgs>(DocumentSavedAs);
                }

            }
            finally
            {
                PushbuttonPub.log.End(bResult.ToString());
            }

            return true;
        }

        protected void _OnDocumentOpening(Document doc)
        {
        }

        protected void _OnDocumentOpened(Document doc)
        {
        }

        #endregion

        #region Convert to PDF

        public override bool VisibleGetPoint
        {
            get { return false; }
        }

        /// <summary>
        /// Reads PromptForFileName from the global settings to decide whether the Save As dialog
        /// opens, and passes no XML writer, output path or file name.
        /// </summary>
        public override bool ConvertToPDF(IntPtr pHwnd)
        {
            bool bPromptForFileName = this.m_oGlobalConversionSettings.GetBool("PromptForFileName");
            return this.ConvertToPDF(pHwnd, null, null, null, bPromptForFileName);
        }

        /// <summary>
        /// Convert to Pdf either directly or through SaveAs using predefined listed option from top menu.
        /// </summary>
        /// <param name="pHwnd">Pushbutton Windows hwnd.</param>
        /// <param name="pXw">XMLTextWriter for exporting marks.</param>
        /// <returns>True if Successful.</returns>
        public override bool ConvertToPDF(IntPtr pHwnd, XmlTextWriter pXw, string pOutputPath, string pOutputFilename, bool pPromtFileName)
        {
            // bResult turns false only when the save step reports a failure; each early exit
            // returns false directly, and the finally block restores the printer DPI and releases
            // the license on every path out.
            bool bResult = true;

            try
            {
                // Saves the current printer DPI and applies the conversion DPI before the main
                // work, so the finally block's SetPrintQuality(false) can put the saved value
                // back.
                SetPrintQuality(true);

                PushbuttonPub.log.Log(string.Empty, string.Empty);
                PushbuttonPub.log.Begin("WelvoDor.RevitPlugin.ConvertToPDF");

                // Everything below runs only when ShowRegister returns true; otherwise nothing is
                // converted and bResult stays true.
                if (PushbuttonPub.ShowRegister(pHwnd, this.ProductCodes, false, BrandManager.SubProductRevitPlugin + "-" + m_oRevitApp.Application.VersionName))
                {
                    PushbuttonPub.log.Log(null, "------------------------------");
                    PushbuttonPub.log.Log(null, "-- Begin PDF Creation       --");
                    
                    PushbuttonPub.log.Log(null, "------------------------------");

                    // Stored so that MsgBox dialogs raised later in this run are parented to the
                    // caller's window.
                    this.Hwnd = pHwnd;


                    RevitNativeDoc rND = (RevitNativeDoc)this.GetActiveDoc();
                    Document doc = rND.RevitDoc;

                    string sInputFile = rND.FullName;

                    if (String.Empty == sInputFile)
                    {
                        PushbuttonPub.log.Err(null, "Invalid file name!", null);
                        return false;
                    }

                    string[] rgsPlotLayoutList = null;
                    // Custom uses the user's own view selection; every other setting goes through
                    // GetSheetsToPlot.
                    int nWhatToPlot = this.m_oGlobalConversionSettings.GetInt("WhatToPlot");
                    if (nWhatToPlot == (int)ConversionSettingsWhatToPlot.Custom)
                    {         
                        // A saved custom name list is reused together with its views, without
                        // asking; otherwise the selection dialog opens now.
                        if (rND.ViewNamesToPlotCustom != null && rND.ViewNamesToPlotCustom.Length > 0)
                        {
                            rND.ViewsToPlot = rND.ViewsToPlotCustom;
                            rND.ViewNamesToPlot = rND.ViewNamesToPlotCustom;
                        }
                        else
                        {
                            SelectViewsDialog sel = new SelectViewsDialog(rND.SelectedViewTypes, rND);
                            sel.RevitNativeDoc = rND;
                            sel.SelectedViewNames = rND.ViewNamesToPlotCustom;
                            sel.GenerateTree();
                            DialogResult viewSelectionResult = sel.ShowDialog();
                            sel.Dispose();
                            if (viewSelectionResult == DialogResult.Cancel)
                            {
                                PushbuttonPub.log.Err(null, "Operation canceled by user!", null);
                                return false;
                            }
                            // The choice is written back to the document wrapper so that the next
                            // Custom run finds it and skips the dialog.
                            rND.SelectedViewTypes = sel.SelectedViewTypes;
                            rND.ViewNamesToPlotCustom = sel.SelectedViewNames;
                            ArrayList viewNames = null;
                            // viewNames is filled through the ref argument and turned into the
                            // string array that PlotSheets later gets back from GetSheetsToPlot,
                            // which returns a stored ViewNamesToPlot unchanged.
                            List<View> selViews = sel.GetSelectedViews(ref viewNames);
                            rND.ViewsToPlot = selViews;
                            rND.ViewNamesToPlot = (string[])viewNames.ToArray(typeof(string));
                        }

                        // An empty selection is logged, shown through the resource message, and
                        // stops the run.
                        if (rND.ViewsToPlot == null || rND.ViewsToPlot.Count == 0)
                        {
                            string sMsg = Properties.Resources.MSG_ERR_NO_VIEWS_SHEETS_SELECTED;
                            PushbuttonPub.log.Err(null, sMsg, null);
                            this.MsgBox("MSG_ERR_NO_VIEWS_SHEETS_SELECTED");
                            return false;
                        }
                    }
                    else
                    {                        

                        // Resets the wrapper's stored lists before calling GetSheetsToPlot, which
                        // returns any non-null ViewNamesToPlot unchanged for settings other than
                        // Current and Unknown.
                        rND.ResetViewsToPlot();

                        rgsPlotLayoutList = this.GetSheetsToPlot();

                        if (rgsPlotLayoutList == null || rgsPlotLayoutList.Length == 0)
                        {
                            string sMsg = Properties.Resources.MSG_ERR_NO_SHEETS_AVAILABLE;
                            PushbuttonPub.log.Err(null, sMsg, null);
                            this.MsgBox("MSG_ERR_NO_SHEETS_AVAILABLE");
                            return false;
                        }
                    }


                    // Per-run state: a fresh not-found list, a new PubDoc, then the job options
                    // copy, the writer and the active view, all of which PlotSheets reads during
                    // the progress callback.
                    this.m_ViewsNotFound = new List<string>();
                    this.m_oPubDoc = new PubDoc(false);

                    JobOpts oJobOptsToUse = m_oGlobalConversionSettings.GetJobOptsCopy();

                    this.m_oJobOpts = oJobOptsToUse;
                    this.m_oXmlWriter = pXw;
                    this.m_ActiveView = doc.ActiveView;

                    //- Create OutputFilename from InputFilename
                    String sOutputFile = this.GeneratePDFFileName(pOutputPath, sInputFile);

                    if (String.Empty == sOutputFile)
                    {
                        PushbuttonPub.log.Err(null, "Invalid file name!", null);
                        return false;
                    }

                    // The Save As dialog also opens when the generated name has no folder part; a
                    // null or empty result, including a cancel, stops the run.
                    if (pPromtFileName || Path.GetDirectoryName(sOutputFile).Length == 0)
                    {
                        sOutputFile = this.m_oPubDoc.ShowSaveAs(pHwnd, sOutputFile, this.m_oGlobalConversionSettings.AppName, oJobOptsToUse);
                        if (String.IsNullOrEmpty(sOutputFile))
                        {
                            PushbuttonPub.log.Err(null, "File name is empty or user canceled the operation!", null);
                            return false;
                        }
                    }
                    this.m_sOutputFile = sOutputFile;

                    // One-file-per-page mode hands the whole job, with the list from
                    // GetSheetsToPlot, to OnePDFPerPageDialog and returns here, skipping the
                    // progress form and the save below; only Cancel counts as failure.
                    bool bOnePDFPerPage = m_oGlobalConversionSettings.GetBool("OnePDFPerPage");
                    if (bOnePDFPerPage)
                    {
                        rgsPlotLayoutList = this.GetSheetsToPlot();
                        OnePDFPerPageDialog onePdfPageDlg = new OnePDFPerPageDialog(this.m_sOutputFile, rgsPlotLayoutList, this, pHwnd);
                        DialogResult ret = onePdfPageDlg.ShowDialog();
                        onePdfPageDlg.Dispose();
                        if (ret == DialogResult.Cancel)
                            return false;
                        return true;
                    }
                    
                    // Calls the base-class hook as output starts; the notify hook follows after
                    // plotting and the end hook after a successful save.
                    this.OnSaveAsBeginStub(sOutputFile);

                    PushbuttonPub.log.Log(null, "PLUGIN STARTING PDF FILE: " + sOutputFile);

                    // DoProcessPlotSheets receives the callback object as its state, and
                    // PlotSheets casts that same object to Form, so it must be both; the call
                    // returns once plotting ends, with the plot code in Result.
                    FormProgress progress = FormProgress.ProgressShow(new WinWrapper(pHwnd),
                        new WaitCallback(this.DoProcessPlotSheets),
                        Properties.Resources.ProgressPlotProgress);

                    // Negative results are plot failures and 1 is treated as a user cancel; 0 and
                    // other positive values go on to saving.
                    if (progress.Result < 0)
                    {
                        PushbuttonPub.log.Err(null, "PlotLayoutToPubDoc Failure Code: " + progress.Result.ToString(), null);
                        return false;
                    }
                    else if (progress.Result == 1)
                    {
                        PushbuttonPub.log.Log("", "User Cancelled");
                        return false;
                    }

                    this.OnSaveAsNotifyStub(m_oPubDoc);

                    pbSaveAsResultEnu enSaveResult;
                    // An empty PubDoc is not saved; it is mapped to the no-PS-files result so that
                    // the user sees that message.
                    if (m_oPubDoc.GetPageCount() > 0)
                        enSaveResult = m_oPubDoc.SaveAs(pHwnd, this.ProductCodes, sOutputFile, this.m_oGlobalConversionSettings.AppName);
                    else
                        enSaveResult = pbSaveAsResultEnu.SaveAsResultNoPsFiles;

                    // Each known failure result gets its own log entry and message; any other
                    // negative value is an unknown error, and answering Yes to that message opens
                    // the log.
                    if (enSaveResult == pbSaveAsResultEnu.SaveAsResultUserCancel)
                    {
                        bResult = false;
                        PushbuttonPub.log.Log(String.Empty, "User Cancelled");
                    }
                    else if (enSaveResult == pbSaveAsResultEnu.SaveAsResultReaderNotInstalled)
                    {
                        bResult = false;
                        PushbuttonPub.log.Err(null, "ERROR: READER NOT INSTALLED", null);
                        this.MsgBox("MSG_ERR_READER_NOT_INSTALLED", Path.GetExtension(sOutputFile));
                    }
                    else if (enSaveResult == pbSaveAsResultEnu.SaveAsResultNoPsFiles)
                    {
                        bResult = false;
                        PushbuttonPub.log.Err(null, "ERROR: NO PS FILES", null);
                        this.MsgBox("MSG_ERR_NO_PS_FILES");
                    }
                    else if (enSaveResult < 0)
                    {
                        bResult = false;
                        PushbuttonPub.log.Err(null, "ERROR SAVING PDF FILE: " + ((int)enSaveResult).ToString() + " : " +
                            enSaveResult.ToString() + ", " + m_oPubDoc.ConverterErrorDescription, null);
                        if (this.MsgBox("MSG_ERR_UNKNOWN_ERROR", BrandManager.ErrorUnknown) == DialogResult.Yes)
                        {
                            PushbuttonPub.log.Show(String.Empty);
                        }
                    }
                    else
                    {
                        // Success path: the end hook runs, and the output folder is stored as
                        // LastPDFFolder, which GeneratePDFFileName uses on later runs when
                        // UseLastPDFFolder is "1".
                        this.OnSaveAsEndStub(sOutputFile);

                        PushbuttonPub.log.Log(null, "PDF FILE SAVED");

                        //	If SaveAs was Successful, then Save Last PDF Used to Registry

                        m_oGlobalConversionSettings.SetString("LastPDFFolder", Path.GetDirectoryName(sOutputFile));
                        m_oGlobalConversionSettings.Update();

                        // Views reported through AddNotFoundView during plotting are listed one
                        // per line under the missing-views text; the saved file is kept either
                        // way.
                        if (this.m_ViewsNotFound != null && this.m_ViewsNotFound.Count > 0)
                        {
                            string sNotFoundViews = string.Empty;
                            foreach (string viewName in m_ViewsNotFound)
                            {
                                sNotFoundViews += viewName + "\n";
                            }
                            sNotFoundViews = Mirilix.WelvoDor.Properties.Resources.MSG_ERR_MISSING_VIEWS + "\n\n" + sNotFoundViews;
                            MessageBox.Show(sNotFoundViews, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception is logged with its details, the user can open the log by answering
                // Yes, and false is returned after the finally block has run.
                PushbuttonPub.log.Err(null, null, ex);
                if (this.MsgBox("MSG_ERR_UNKNOWN_ERROR", BrandManager.ErrorUnknown) == DialogResult.Yes)
                {
                    PushbuttonPub.log.Show("");
                }
                return false;
            }
            finally
            {
                // Restores the DPI saved at the start and releases the license whether the run
                // succeeded, failed or returned early.
                SetPrintQuality(false);
                //      Ensure Licensed Product is Released.
                PushbuttonPub.ReleaseLicense();

                PushbuttonPub.log.Log(null, "------------------------------");
                PushbuttonPub.log.Log(null, "-- End PDF Creation         --");
                PushbuttonPub.log.Log(null, "------------------------------");

                PushbuttonPub.log.End(null);
                PushbuttonPub.log.Log(string.Empty, string.Empty);
            }

            return bResult;
        }

        /// <summary>
        /// Creates a new COM object for this ProgID on each call; if the ProgID is not registered,
        /// GetTypeFromProgID returns null and CreateInstance throws ArgumentNullException.
        /// </summary>
        private static COM.Interfaces.ISystemPrinter GetISystemPrinter()
        {
            Type systemPrinterType = Type.GetTypeFromProgID("Mirilix.Brewery.SystemPrinter");
            object systemPrinterObj = Activator.CreateInstance(systemPrinterType);
            return (Mirilix.COM.Interfaces.ISystemPrinter)systemPrinterObj;
        }

        /// <summary>
        /// With true, it remembers the driver's current DPI in m_origDPI and applies PrintDPI, or
        /// DraftDPI when LineQuality is 1; with false, it writes m_origDPI back. The driver name is
        /// set before every get or set. Calls need to pair true then false. Example: PrintDPI 400,
        /// DraftDPI 200 and LineQuality 1 give 200.
        /// </summary>
        private void SetPrintQuality(bool bSet)
        {
            COM.Interfaces.ISystemPrinter systemPrinter = GetISystemPrinter();

            if (!bSet)
            {
                systemPrinter.SetDriverName("MirilixPSDriver");
                systemPrinter.SetDPI(this.m_origDPI);
            }
            else
            {
                systemPrinter.SetDriverName("MirilixPSDriver");
                this.m_origDPI = systemPrinter.GetDPI();
                int lineQuality = m_oGlobalConversionSettings.GetInt("LineQuality");
                int dpi = m_oGlobalConversionSettings.GetInt("PrintDPI");
                if (lineQuality == 1)
                {
                    dpi = m_oGlobalConversionSettings.GetInt("DraftDPI");
                }
                systemPrinter.SetDPI(dpi);
            }
        }

        #endregion

        #region Plugin Information

        /// <summary>
        /// Returns Version
        /// </summary>
        public override string Version()
        {
            // Also written into the log header that the constructor opens.
            return "1.0";
        }


        #endregion

        #region Custom Plugin Hooks

        /// <summary>
        /// Factory that GetActiveDoc calls for each new Revit document wrapper.
        /// </summary>
        protected override ANativeDoc CreateNativeDoc()
        {
            return new RevitNativeDoc(this);
        }

        /// <summary>
        /// Parses the entered text as a double, reformats it through the Units object held in
        /// Attachment, then stores the reformatted text, parsed again, in Data. Any parse or cast
        /// failure resets both Text and Data to zero. Example: "12.50" is rewritten as 12.5 before
        /// the units formatting runs.
        /// </summary>
        public override void OnTextFormat(object sender)
        {
            PushbuttonTextBox txtBox = (PushbuttonTextBox)sender;

            try
            {
                double val = double.Parse(txtBox.Text);

                txtBox.Text = val.ToString();

                Units trans = (Units)txtBox.Attachment;


                TextBox txt = txtBox as TextBox;


                //  if action was to this control, update the data text
                trans.FormatTextBox(ref txt);
                txtBox.Data = double.Parse(txtBox.Text);   // sets this to the base

            }
            catch (Exception)
            {
                // Something wrong with the text entered, lets reset to Zero
                txtBox.Text = "0";
                txtBox.Data = 0.0;
            }
        }

        /// <summary>
        /// Keys the cache by PathName, or by Title for a document never saved, and returns the
        /// cached wrapper or builds one with CreateNativeDoc and Initialize. New wrappers go to the
        /// front of m_oNativeDocs. With no active UI document, the property access throws; the
        /// error is logged and null is returned.
        /// </summary>
        public override ANativeDoc GetActiveDoc()
        {
            ANativeDoc oNativeDoc = null;

            try
            {
                Document doc = m_oRevitApp.ActiveUIDocument.Document;

                if (doc != null)
                {
                    string strKey = doc.PathName;
                    if(string.IsNullOrEmpty(strKey))
                        strKey = doc.Title;
                    oNativeDoc = GetDocByName(strKey, false);
                    if (null == oNativeDoc)
                    {
                        oNativeDoc = CreateNativeDoc();
                        oNativeDoc.Initialize(doc);

                        // We want the current document to be at front
                        // In case the active document in more than one plugin view
                        m_oNativeDocs.Insert(0, oNativeDoc);

                    }
                }

            }
            catch (System.Exception Ex)
            {
                PushbuttonPub.log.Err(null, null, Ex);
            }

            return oNativeDoc;


        }

        /// <summary>
        /// Reads the HelpFile value under APP_REG_KEY in HKEY_LOCAL_MACHINE; returns null when the
        /// key or the value is missing.
        /// </summary>
        public override string GetHelpFile()
        {
            string helpFile = null;

            string registryKey = APP_REG_KEY;
            RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKey);

            if (key != null)
            {
                helpFile = (string)key.GetValue("HelpFile");

                key.Close();
            }

            return helpFile;
        }


        public override bool SetBatchEnabled()
        {
            return true;
        }

        public override string GetProductName()
        {
            return "Revit";
        }

        /// <summary>
        /// Allows Plug-In specific file types besides the ones provided by the framework.
        /// </summary>
        public override List<string> SupportedFileTypes
        {
            get
            {
                // Filter string in the "description|pattern" form that file dialogs use.
                return new List<string>() { "Revit Drawing (*.rvt)|*.rvt" };
            }
        }

	    /// <summary>
        /// Allows Plug-In specific file types besides the ones provided by the framework.
        /// </summary>
        public override List<string> SupportedFileExtensions
        {
	        get 
	        { 
		        return new   List<string>() { ".rvt" };
	        }
        }


        /// <summary>
        /// Only these two choices are offered for batch runs.
        /// </summary>
        public override List<string> BatchSupportedWhatToPlot
        {
            get { return new List<string>() { "All Sheets", "All Sheets with Views" }; }
        }

	    public override string PageDescriptor
    	{
	    	get { return "View"; }
    	}
        /// <summary>
        /// Insertion sort on the name GetNameFromView gives each sheet, using culture-aware
        /// String.Compare. A new item goes after every equal name, so sheets with the same name
        /// keep their input order. Example: names B, A, B2 give A, B, B2. Null input returns null.
        /// </summary>
        private List<ViewSheet> SortSheetsAlphabetically(List<ViewSheet> inputCollection)
        {
            if (inputCollection == null)
            {
                return null;
            }
            List<ViewSheet> uiSheets = new List<ViewSheet>();

            List<string> sortValues = new List<string>();

	    RevitNativeDoc rND = (RevitNativeDoc)this.GetActiveDoc();

            int nCount = inputCollection.Count;

            for (int i = 0; i < nCount; i++)
            {
                string sSortIndex = rND.GetNameFromView(inputCollection[i]);

                int j = 0;
                int nSortValuesCount = sortValues.Count;
                for (; j < nSortValuesCount; j++)
                {
                    if (String.Compare(sSortIndex, sortValues[j]) < 0)
                    {
                        break;
                    }
                }

                // Both lists are inserted at the same index, so each sheet stays paired with its
                // sort key.
                sortValues.Insert(j, sSortIndex);
                uiSheets.Insert(j, inputCollection[i]);
            }

            return uiSheets;
        }

        /// <summary>
        /// Returns the names of the views to plot and stores both the View list and the names on
        /// the active wrapper. For settings other than Current and Unknown, a stored
        /// ViewNamesToPlot is returned unchanged, with the saved custom names as the fallback for
        /// Custom; lists are rebuilt only when neither applies.
        /// </summary>
        public string[] GetSheetsToPlot()
        {
            RevitNativeDoc rND = (RevitNativeDoc)this.GetActiveDoc();
            Document doc = rND.RevitDoc;
            int nWhatToPlot = this.m_oGlobalConversionSettings.GetInt("WhatToPlot");
            switch (nWhatToPlot)
            {
                case (int)ConversionSettingsWhatToPlot.Unknown:
                case (int)ConversionSettingsWhatToPlot.Current:
                    break;
                default:
                    {
                        if (rND.ViewNamesToPlot != null)
                            return rND.ViewNamesToPlot;
                        else if (rND.ViewNamesToPlotCustom != null && nWhatToPlot == (int)ConversionSettingsWhatToPlot.Custom)
                            return rND.ViewNamesToPlotCustom;
                    }
                    break;
            }

            string[] rgsPlotLayoutList = null;
            List<View> viewsToPlot = null;

            // All: every printable sheet in name order, each followed by its placed views when
            // AddViewsForSheets is set. Sheets that cannot be printed are skipped together with
            // their views. Example: sheets A and B, where A holds two views, give A, view, view,
            // B.
            if (nWhatToPlot == (int)ConversionSettingsWhatToPlot.All)
            {
                viewsToPlot = new List<View>();
                ArrayList viewNames = new ArrayList();
                FilteredElementCollector collector = new FilteredElementCollector(doc);
                collector.OfClass(typeof(ViewSheet));
                IList<Element> collection = collector.ToElements();

                List<ViewSheet> uiSheets = new List<ViewSheet>();
                foreach (Element e in collection)
                {
                    if (e is ViewSheet)
                    {
                        ViewSheet curView = (ViewSheet)e;
                        uiSheets.Add(curView);
                    }

                }
                uiSheets = this.SortSheetsAlphabetically(uiSheets);
                int nLenth = uiSheets.Count;
                for (int i = 0; i < nLenth; i++)
                {
                    ViewSheet curView = uiSheets[i];
                    if (curView.CanBePrinted)
                    {
                        viewsToPlot.Add(uiSheets[i]);
                        string name = rND.GetNameFromView(curView);
                        viewNames.Add(name);
                        bool bAddViewsForSheets = this.m_oGlobalConversionSettings.GetBool("AddViewsForSheets");
                        if (bAddViewsForSheets && curView.Views != null)
                        {
                            foreach (View view in curView.Views)
                            {
                                viewsToPlot.Add(view);
                                name = rND.GetNameFromView(view);
                                viewNames.Add(name);
                            }
                        }
                    }
                }
                rgsPlotLayoutList = (string[])viewNames.ToArray(typeof(string));
            }
            else if (nWhatToPlot == (int)ConversionSettingsWhatToPlot.Current || nWhatToPlot == (int)ConversionSettingsWhatToPlot.Unknown)
            {
                View view = doc.ActiveView;

                if (view == null)
                {
                    //if the active view is not found we use the one that we cached.
                    view = m_ActiveView;

                }

                // With no view at all, both lists end up null, and ConvertToPDF then reports that
                // no sheets are available.
                if (view != null)
                {
                    viewsToPlot = new List<View>();
                    ArrayList viewNames = new ArrayList();
                    viewsToPlot.Add(view);
                    string name = rND.GetNameFromView(view);
                    viewNames.Add(name);
                    bool bAddChildViews = this.m_oGlobalConversionSettings.GetBool("AddChildViews");
                    if (bAddChildViews && view is ViewSheet)
                    {
                        ViewSet viewSet = ((ViewSheet)view).Views;
                        if (viewSet != null && viewSet.Size > 0)
                        {
                            foreach (View v in viewSet)
                            {
                                viewsToPlot.Add(v);
                                name = rND.GetNameFromView(v);
                                viewNames.Add(name);
                            }
                        }
                    }
                    rgsPlotLayoutList = (string[])viewNames.ToArray(typeof(string));
                }

            }

            // Any setting not handled above, including Custom with nothing stored, stores null in
            // both lists and returns null.
            rND.ViewsToPlot = viewsToPlot;
            rND.ViewNamesToPlot = rgsPlotLayoutList;
            return rgsPlotLayoutList;
        }

        /// <summary>
        /// Builds "&lt;input folder&gt;\&lt;input name&gt;&lt;ext&gt;", with ext from
        /// DefaultFileType or ".pdf". A given pOutputPath replaces the folder; otherwise
        /// UseLastPDFFolder "1" uses LastPDFFolder and "2" uses ProjectsFolder, each only when it
        /// is non-empty. Example: C:\p\a.rvt with output path D:\out gives D:\out\a.pdf.
        /// </summary>
        private string GeneratePDFFileName(string pOutputPath, string sRevitFileName)
        {
            string outputFile = string.Empty;

            // Extension comes from Set Preferences
            string ext = m_oGlobalConversionSettings.GetString("DefaultFileType");

            if (ext == null || ext.Length == 0)
                ext = ".pdf";

            // The extension is attached here, so the branches below strip it with
            // GetFileNameWithoutExtension and add it again.
            outputFile = Path.GetDirectoryName(sRevitFileName) + "\\" + Path.GetFileNameWithoutExtension(sRevitFileName) + ext;

            if (!String.IsNullOrEmpty(pOutputPath))
            {
                outputFile = Path.Combine(pOutputPath, Path.GetFileNameWithoutExtension(outputFile) + ext);
            }
            else
            {
                // This code looks for a flag indicating use the last folder used path.
                // The choices are; use first time last folder used or always use last folder used  
                string useLastPDFFolder = this.m_oGlobalConversionSettings.GetString("UseLastPDFFolder");
                switch (useLastPDFFolder)
                {
                    case "1":
                        {
                            string sLastPDFFolder = this.m_oGlobalConversionSettings.GetString("LastPDFFolder");

                            if (sLastPDFFolder.Length > 0)
                            {
                                outputFile = sLastPDFFolder + "\\" + Path.GetFileNameWithoutExtension(outputFile) + ext;
                            }
                        }
                        break;
                    case "2":
                        string basePath = this.m_oGlobalConversionSettings.GetString("ProjectsFolder");

                        if (basePath.Length > 0)
                        {
                            outputFile = basePath + "\\" + Path.GetFileNameWithoutExtension(outputFile) + ext;
                        }
                        break;
                    default:
                        break;
                }
            }

            return outputFile;
        }
        /// <summary>
        /// Closes the active document with Close(true), which asks Revit to save changes first.
        /// </summary>
        public   void CloseActiveDoc()
        {
            m_oRevitApp.ActiveUIDocument.Document.Close(true);
        }

        /// <summary>
        /// Worker for the progress form: runs PlotSheets, puts its code in callback.Result for
        /// ConvertToPDF to read, and maps any exception to RIP_EXCEPTION. End is called in the
        /// finally block so the progress form finishes on both success and exception.
        /// </summary>
        internal void DoProcessPlotSheets(object status)
        {
            IProgressCallback callback = status as IProgressCallback;

            try
            {
                // Sets the progress range to 0 through 100 before plotting starts.
                if (callback != null)
                    callback.Begin(0, 100);

                int nResult = this.PlotSheets(callback);

                callback.Result = nResult;

                System.Threading.Thread.Sleep(100);
            }
            catch (System.Exception ex)
            {
                callback.Result = (int)VersantRipResult.RIP_EXCEPTION;
                PushbuttonPub.log.Err("WelvoDor.RevitPlugin.DoProcessPlotSheets", null, ex);
            }
            finally
            {
                if (callback != null)
                    callback.End();
            }
        }
        /// <summary>
        /// Gets the view names again through GetSheetsToPlot and plots them into m_oPubDoc with a
        /// copy of the job options, the stored writer and the output path, passing the callback as
        /// the owner form; needs ConvertToPDF to have set these fields first.
        /// </summary>
        internal int PlotSheets(IProgressCallback callback)
        {
            RevitNativeDoc rND = (RevitNativeDoc)this.GetActiveDoc();
            string[] sSheetsToPlot = this.GetSheetsToPlot();
            int nPlotLayoutResult = (int)rND.PlotLayoutToPubDocStub(this.m_oPubDoc, sSheetsToPlot,
                    this.m_oJobOpts.Copy(), false, false, this.m_oXmlWriter, this.m_sOutputFile,
                    (Form)callback);
                                
            if (callback != null)
            {
                // Updates the progress text once plotting returns, whatever its result.
                callback.SetText(Properties.Resources.ProgressDonePlotting);
            }

            return nPlotLayoutResult;
        }
        /// <summary>
        /// Shows the select views dialog.
        /// </summary>
        public override void  ShowSelectViewsDialog()
        {
            // Unlike the Custom branch of ConvertToPDF, this stores only the chosen types and
            // names, and only on OK; no View list is built here, and Cancel keeps the earlier
            // choice.
            RevitNativeDoc rND = (RevitNativeDoc)this.GetActiveDoc();
            SelectViewsDialog sel = new SelectViewsDialog(rND.SelectedViewTypes, rND);
            sel.SelectedViewNames = rND.ViewNamesToPlotCustom;
            sel.RevitNativeDoc = rND;
            sel.GenerateTree();
            DialogResult result = sel.ShowDialog();
            sel.Dispose();
            if (result == DialogResult.OK)
            {
                rND.SelectedViewTypes = sel.SelectedViewTypes;
                rND.ViewNamesToPlotCustom = sel.SelectedViewNames;
            }
        }
        /// <summary>
        /// Clears the selected views.
        /// </summary>
        public override void ClearSelectedViews()
        {
            // Does nothing when there is no active wrapper, for example when GetActiveDoc failed
            // and returned null.
            RevitNativeDoc rND = (RevitNativeDoc)this.GetActiveDoc();
            if (rND != null)
            {
                rND.ResetViewsToPlot();
            }
        }
        // Added to Support English Metric Locales.
        public override string ActiveUnit()
        {
            // Returns the unit reported by the active document's wrapper, or an empty string when
            // there is no active wrapper.
            RevitNativeDoc rND = (RevitNativeDoc)this.GetActiveDoc();
            if (rND != null)
            {
                return rND.Unit();
            }
            return string.Empty;
        }
        #endregion
    }
}
