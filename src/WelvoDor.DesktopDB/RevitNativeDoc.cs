/*
 * Adapts an open Revit document to the plugin's ANativeDoc interface. It lists the sheets and
 * views that can be plotted and keeps per-document selections in a ".bvl" XML file beside the
 * project, or in a program-data folder when the project is unsaved. Each selected view is printed
 * to a temporary PostScript file through Revit's PrintManager and appended as a page to a PubDoc.
 * Initialize must run first: it binds the Revit document and page setup and reloads saved custom
 * selections. Printing resolves each sheet name only against m_ViewsToPlot, so that list must be
 * filled by FilterSheets, the sheet-listing helpers or the ViewsToPlot setter before plotting.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using Mirilix.SDK;
using Mirilix.Core.Utilities.GUI;
using Mirilix.Utilities;
using Mirilix.Core.Utilities;

using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using View = Autodesk.Revit.DB.View;

namespace Mirilix.WelvoDor
{
    public class RevitNativeDoc : ANativeDoc
    {
        public const string CURRENT_VIEW_OR_SHEET = "Current View/Sheet";
        public const string ALL_SHEETS = "All Sheets";
        public const string ALL_SHEETS_WITH_VIEWS = "All Sheets with Views";
        public const string SELECTED_VIEW_TYPES = "SelectedViewTypes";
        public const string SELECTED_VIEW_NAMES = "SelectedViewNames";

        private const string CLASS_NAME = "WelvoDor.RevitNativeDoc.";
        private RevitPlugin m_oRevitPlugin;

        // Determines if we have raised the OnClosed event
        private bool m_bOnClosed = false;
        /// <summary>
        /// Holds the printer DPI read just before a 3D-content reduction so
        /// Reduce3DContentDPI(view, false) can put it back. If no reduction has run yet, a restore
        /// uses this starting value.
        /// </summary>
        private int m_oldDPI = 600;

        // The dialog callback
        IProgressCallback m_oCallback = null;

        /// <summary>
        /// Has the same signature as the public PlotLayoutToPubDoc so that method can be wrapped in
        /// an event and passed to Control.Invoke by PlotLayoutToPubDocStub.
        /// </summary>
        internal delegate AddToPubDocResultEnu PlotLayoutToPubDocDelegate(
            PubDoc pubDoc,
            string[] pSheetNames,
            JobOpts pJobOptions,
            bool Silent,
            bool PlotByView,
            XmlTextWriter pXw,
            string pOutputFile);
        /// <summary>
        /// Gets PlotLayoutToPubDoc as its handler in the constructor. It is only raised through the
        /// callback form's Invoke in PlotLayoutToPubDocStub.
        /// </summary>
        internal event PlotLayoutToPubDocDelegate PlotLayoutToPubDocEvent;

        #region revit document points

        /// <summary>
        /// Snapshot of Revit's current print setting, taken at the start of each multi-sheet plot
        /// after the print driver is switched. Every per-sheet cleanup and the final restore put
        /// this setting back.
        /// </summary>
        private Autodesk.Revit.DB.IPrintSetting m_oNativePrintSettings;

        protected int m_iU3DProcessingType;
        protected string m_sU3DFileName;

        private Autodesk.Revit.DB.Document m_oRevitDoc = null;
        /// <summary>
        /// Views that the per-sheet printer can resolve by name; GetViewByName searches only this
        /// list.
        /// </summary>
        private List<View> m_ViewsToPlot = null;
        private string[] m_ViewNamesToPlot = null;
        /// <summary>
        /// Views rebuilt from the saved SELECTED_VIEW_NAMES entries by LoadSavedViewsToPlotData. It
        /// stays null when nothing saved matches a printable view.
        /// </summary>
        private List<View> m_ViewsToPlotCustom = null;
        private string[] m_ViewNamesToPlotCustom = null;

        private string[] m_SelectedViewTypes = null;

        public Autodesk.Revit.DB.Document RevitDoc
        {
            get { return m_oRevitDoc; }
        }

        /// <summary>
        /// After this, plots run without progress text, message pumping or abort checks, because
        /// every use of m_oCallback is null-guarded.
        /// </summary>
        public void ResetCallback()
        {
            m_oCallback = null;
        }

        #endregion

        public List<View> ViewsToPlot
        {
            get { return m_ViewsToPlot; }
            set { m_ViewsToPlot = value; }
        }

        public string[] ViewNamesToPlot
        {
            get { return m_ViewNamesToPlot; }
            set { m_ViewNamesToPlot = value; }
        }

        public List<View> ViewsToPlotCustom
        {
            get { return m_ViewsToPlotCustom; }
            set { m_ViewsToPlotCustom = value; }
        }

        public string[] ViewNamesToPlotCustom
        {
            get { return m_ViewNamesToPlotCustom; }
            set { m_ViewNamesToPlotCustom = value; }
        }

        public string[] SelectedViewTypes
        {
            get { return m_SelectedViewTypes; }
            set { m_SelectedViewTypes = value; }
        }

        /// <summary>
        /// The plugin must be a RevitPlugin; otherwise the cast below throws InvalidCastException.
        /// Subscribing the private-target event here is what lets PlotLayoutToPubDocStub reach
        /// PlotLayoutToPubDoc.
        /// </summary>
        public RevitNativeDoc(APlugin pPlugin)
            : base(pPlugin)
        {
            PushbuttonPub.log.Debug(CLASS_NAME + "RevitNativeDoc()");
            m_oRevitPlugin = (RevitPlugin) pPlugin;
            m_SelectedPageSetupType = pbPageSetupTypeEnu.PSLabel;
            m_oRevitDoc = null;
            m_bOnClosed = false;
            m_oCallback = null;
            PlotLayoutToPubDocEvent += new PlotLayoutToPubDocDelegate(PlotLayoutToPubDoc);
        }

        /// <summary>
        /// Does nothing while m_bPrinting is set, which happens only around SubmitPrint, so the
        /// plot lists are left intact during a print.
        /// </summary>
        public void ResetViewsToPlot()
        {
            if (m_bPrinting) return;

            m_ViewsToPlot = null;
            m_ViewNamesToPlot = null;
        }
        
        // The revit documentation throws an exception when the title is NULL, so give them an empty string
        // instead.
        public static string GetTheDocName (Autodesk.Revit.DB.Document revitDocument)
        {
            string retVal = string.Empty;
            if (revitDocument != null)
            {
                try
                {
                    // PathName is empty for a project that has never been saved, so the title is
                    // used instead. Any exception from either property yields an empty string.
                    retVal = revitDocument.PathName;
                    if (retVal.Length == 0)
                        retVal = revitDocument.Title;
                }
                catch (Exception)
                {
                    retVal = string.Empty;
                }
            }

            return retVal;
        }

        public override bool Initialize(object pCadDoc)
        {
            bool bRet = true;

            try
            {
                PushbuttonPub.log.Begin(CLASS_NAME + "Initialize()");

                // This is a reference comparison. Passing the same document again keeps
                // m_bOnClosed, so OnDocClose still notifies the plugin at most once for that
                // document.
                if (m_oRevitDoc != pCadDoc)
                {
                    m_bOnClosed = false; // We reset the close flag only for a new document
                    m_oRevitDoc = (Autodesk.Revit.DB.Document) pCadDoc;
                }

                // The page setup object is created once and then re-initialized against this
                // document on every call.
                if (m_oPageSetup == null)
                {
                    m_oPageSetup = new RevitPageSetup();
                }

                m_oPageSetup.Initialize(this);

                // Any exception here, or earlier in the try, is logged and turns the result into
                // false rather than propagating.
                LoadSavedViewsToPlotData();
            }
            catch (Exception ex)
            {
                PushbuttonPub.log.Err(ex);
                bRet = false;
            }
            finally
            {
                PushbuttonPub.log.End(bRet.ToString());
            }

            return bRet;
        }

        /// <summary>
        /// Rebuilds the custom selection from the stored SELECTED_VIEW_NAMES list. Printable sheets
        /// are matched first, then printable non-sheet views, each compared by its GetNameFromView
        /// text. The result follows collector order, not saved order, and stored names that no
        /// longer match any view are dropped. For example, saved ["FloorPlan: Level 1", "FloorPlan:
        /// Gone"] leaves only "FloorPlan: Level 1" when only that view exists.
        /// </summary>
        protected void LoadSavedViewsToPlotData()
        {
            m_ViewsToPlotCustom = null;
            m_ViewNamesToPlotCustom = null;
            
            m_SelectedViewTypes = GetNativeData (SELECTED_VIEW_TYPES);

            m_ViewNamesToPlotCustom = GetNativeData (SELECTED_VIEW_NAMES);
            // With no saved names, both custom lists remain null. Selected view types are still
            // loaded above.
            if (m_ViewNamesToPlotCustom == null) return;

            ArrayList viewNames = new ArrayList();
            FilteredElementCollector collector = new FilteredElementCollector (m_oRevitDoc);
            collector.OfClass (typeof (Autodesk.Revit.DB.ViewSheet));
            IList <Element> elements = collector.ToElements();
            foreach (Element element in elements)
            {
                if (element is Autodesk.Revit.DB.ViewSheet)
                {
                    View viewSheet = (View) element;
                    if (viewSheet.CanBePrinted)
                    {
                        string sheetInfo = GetNameFromView (viewSheet);
                        foreach (string viewName in m_ViewNamesToPlotCustom)
                        {
                            // Each view stops at its first matching name. Two views that produce
                            // the same text are both added, and their name is recorded twice.
                            if (viewName == sheetInfo)
                            {
                                if (m_ViewsToPlotCustom == null)
                                    m_ViewsToPlotCustom = new List<View>();
                                m_ViewsToPlotCustom.Add (viewSheet);
                                viewNames.Add (viewName);
                                break;
                            }
                        }
                    }
                }
            }

            collector = new FilteredElementCollector (m_oRevitDoc);
            collector.OfClass (typeof(View));
            elements = collector.ToElements();
            foreach (Element element in elements)
            {
                if(element is View && !(element is Autodesk.Revit.DB.ViewSheet))
                {
                    View view = (View) element;
                    if (view.CanBePrinted)
                    {
                        string sheetInfo = GetNameFromView (view);
                        foreach (string viewName in m_ViewNamesToPlotCustom)
                        {
                            if (viewName == sheetInfo)
                            {
                                if (m_ViewsToPlotCustom == null)
                                    m_ViewsToPlotCustom = new List<View>();
                                m_ViewsToPlotCustom.Add(view);
                                viewNames.Add(viewName);
                                break;
                            }
                        }
                    }
                }
            }
            // Replaces the stored names with only those that matched. If none matched, this
            // becomes an empty array while m_ViewsToPlotCustom stays null.
            m_ViewNamesToPlotCustom = (string[])viewNames.ToArray(typeof (string));
        }

        /// <summary>
        /// Replaces m_ViewsToPlot with every printable sheet as a side effect. The returned list
        /// runs parallel to it: entry i is the SheetNumber of view i.
        /// </summary>
        protected List<string> GetAllSheetNames()
        {
            List<string> sheetList = new List<string>();
            m_ViewsToPlot = new List<View>();

            FilteredElementCollector collector = new FilteredElementCollector (m_oRevitDoc);
            collector.OfClass (typeof(Autodesk.Revit.DB.ViewSheet));
            IList <Element> elements = collector.ToElements();
            foreach (Element element in elements)
            {
                if (element is Autodesk.Revit.DB.ViewSheet)
                {
                    Autodesk.Revit.DB.ViewSheet viewSheet =
                        (Autodesk.Revit.DB.ViewSheet)element;
                    if (viewSheet.CanBePrinted)
                    {
                        sheetList.Add (viewSheet.SheetNumber);
                        m_ViewsToPlot.Add (viewSheet);
                    }
                }
            }

            return sheetList;
        }

        /// <summary>
        /// Like GetAllSheetNames, but each printable sheet is followed by the views placed on it. A
        /// sheet A101 holding "Level 1" and "Section 1" yields ["A101", "Level 1", "Section 1"],
        /// and m_ViewsToPlot gets the sheet and both views in the same order.
        /// </summary>
        protected List<string> GetAllSheetWithViewsNames()
        {
            List<string> sheetList = new List<string>();
            m_ViewsToPlot = new List<View>();

            FilteredElementCollector collector = new FilteredElementCollector (m_oRevitDoc);
            collector.OfClass (typeof(Autodesk.Revit.DB.ViewSheet));
            IList <Element> elements = collector.ToElements();
            foreach (Element element in elements)
            {
                if (element is Autodesk.Revit.DB.ViewSheet)
                {
                    Autodesk.Revit.DB.ViewSheet viewSheet =
                        (Autodesk.Revit.DB.ViewSheet) element;
                    if (viewSheet.CanBePrinted)
                    {
                        sheetList.Add (viewSheet.SheetNumber);
                        m_ViewsToPlot.Add (viewSheet);
                        if (viewSheet.Views != null)
                        {
                            foreach (View view in viewSheet.Views)
                            {
                                sheetList.Add (view.Name);
                                m_ViewsToPlot.Add (view);
                            }
                        }
                    }
                }
            }

            return sheetList;
        }

        /// <summary>
        /// The two "all" filters return straight from the switch. CURRENT_VIEW_OR_SHEET, and any
        /// unrecognized filter string, falls through to the active-view handling below.
        /// </summary>
        public override List <string> FilterSheets(string pSheetFilter)
        {
            var sheetList = new List<string>();
            switch (pSheetFilter)
            {
                case CURRENT_VIEW_OR_SHEET:
                    {
                        break;
                    }
                case ALL_SHEETS:
                    {
                        sheetList = GetAllSheetNames();
                        return sheetList;
                    }
                case ALL_SHEETS_WITH_VIEWS:
                    {
                        sheetList = GetAllSheetWithViewsNames();
                        return sheetList;
                    }
            }

            // Means the info is available in the active document
            if (m_oRevitDoc.ActiveView == null)
                return sheetList;

            // Reached only when there is an active view. The plot list is replaced by that single
            // view; with no active view the previous list is left as it was.
            m_ViewsToPlot = new List<View>();
            m_ViewsToPlot.Add (m_oRevitDoc.ActiveView);

            // Sheets are reported by sheet number and other views by view name.
            string sValue = m_oRevitDoc.ActiveView.Name;
            if (m_oRevitDoc.ActiveView is Autodesk.Revit.DB.ViewSheet)
                sValue = ((Autodesk.Revit.DB.ViewSheet) m_oRevitDoc.ActiveView).SheetNumber;
            sheetList.Add (sValue);
            return sheetList;
        }

        /// <summary>
        /// Converts document units to PDF points at 72 per inch. For metric documents the factor
        /// 0.0393700787 turns millimetres into inches, so 10 mm gives about 28.35 pt; otherwise the
        /// input is treated as inches, so 2 gives 144 pt. The method always returns true.
        /// </summary>
        public override bool TranslateCoordinates(double pXpos, double pYpos, out double pX, out double pY)
        {
            if (Unit() == "mm")
            {
                pX = pXpos * 0.0393700787 * 72.0;
                pY = pYpos * 0.0393700787 * 72.0;
            }
            else
            {
                pX = pXpos * 72.0;
                pY = pYpos * 72.0;
            }
            return true;
        }

        #region Storage code

        /// <summary>
        /// Read-modify-write of one key in the document's .bvl parameter file. The whole
        /// BBParameters set is loaded, one entry is added, replaced or removed, and the whole set
        /// is rewritten. A null pData means delete the key. Any failure is logged and returns
        /// false.
        /// </summary>
        bool SetNativeData2XML(string pKey, string[] pData)
        {
            string fileName = m_oRevitDoc.PathName;

            try
            {
                //fall back on temp file if doc hasn't been saved
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = GetTempXMLFileName (m_oRevitDoc.Title);
                    if (string.IsNullOrEmpty(fileName))
                    {
                        return false;
                    }
                }

                // The suffix is added after the fallback, so saved and unsaved projects both use
                // "<path or temp name>.bvl".
                fileName += ".bvl";

                XmlSerializer mySerializer = new XmlSerializer(typeof(BBParameters));
                var allPars = new BBParameters();

                // A missing file simply means starting from an empty parameter set. The file is
                // opened read-only and closed before the rewrite below.
                if (File.Exists(fileName))
                {
                    using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                        allPars = (BBParameters)mySerializer.Deserialize(fs);
                }

                //find existing (or create) BB Param, based on the key passed in
                var par = allPars.GetParameter(pKey);
                // There are three cases: a new key with data is appended, a missing key with null
                // data is a no-op success, and an existing key is updated or removed below.
                if (par == null && pData != null)
                {
                    par = new BBParameter(pKey);
                    allPars.Items.Add(par);
                }
                else if (par == null)
                {
                    //deleting param that doesnt exist
                    return true; 
                }

                if (pData == null)
                {
                    allPars.Items.Remove(par);
                }
                else
                {
                    List <string> dataList = null;
                    if (pData != null)
                    {
                        dataList = new List<string>();
                        foreach (var data in pData)
                        {
                            dataList.Add(data);
                        }
                    }
                    // The stored list is a fresh copy of pData. An empty array is kept as an empty
                    // list, unlike null, which removes the key.
                    par.Data = dataList;
                }

                // StreamWriter overwrites the whole file. It does not create missing folders, so
                // for an unsaved project the Page Setup folder must already exist or the exception
                // is logged and false is returned.
                using (TextWriter tw = new StreamWriter(fileName))
                    mySerializer.Serialize(tw, allPars);
            }
            catch (Exception ex)
            {
                PushbuttonPub.log.Err(CLASS_NAME + "SetNativeData2XML()", "Failure On Key: " + pKey, ex);
                return false;
            }
            return true;
        }

        public override bool SetNativeData(string pKey, string[] pData)
        {
            return SetNativeData2XML(pKey, pData);
        }

        /// <summary>
        /// Builds the storage path for unsaved projects from the product's program-data folder plus
        /// a fixed Page Setup subfolder, with the project title as the file stem. No extension is
        /// added here; callers append ".bvl".
        /// </summary>
        public string GetTempXMLFileName(string projectName)
        {
            string folderPath = Win32Util.ProgramDataProductFolder + "\\Pushbutton PDF\\Page Setup";
            return folderPath + "\\" + projectName;
        }

        /// <summary>
        /// Read counterpart of SetNativeData2XML, using the same path rules. It returns null when
        /// the file or key is absent, or when reading fails (the error is logged).
        /// </summary>
        private string[] GetNativeDataFromXML(string pKey)
        {
            string[] retVal = null;

            try
            {
                string fileName = m_oRevitDoc.PathName;

                //fall back on temp file if doc hasn't been saved
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = GetTempXMLFileName(m_oRevitDoc.Title);
                    if (string.IsNullOrEmpty(fileName))
                    {
                        return null;
                    }
                }

                fileName += ".bvl";

                XmlSerializer mySerializer = new System.Xml.Serialization.XmlSerializer(typeof(BBParameters));
                var allPars = new BBParameters();

                if (File.Exists(fileName))
                {
                    using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                        allPars = (BBParameters)mySerializer.Deserialize(fs);
                }

                BBParameter par = allPars.GetParameter(pKey);
                if (par != null)
                    retVal = par.Data.ToArray();
            }
            catch (Exception ex)
            {
                PushbuttonPub.log.Err(CLASS_NAME + "GetNativeDataFromXML()", "Failure On Key: " + pKey, ex);
            }
            return retVal;
        }


        public override string[] GetNativeData(string pKey)
        {
            return GetNativeDataFromXML(pKey);
        }

        #endregion

        /// <summary>
        /// Interactive picking is not done for Revit documents: both outputs are zero and the call
        /// reports success.
        /// </summary>
        public override bool GetPoint(out double pXpos, out double pYpos, string pLayout)
        {
            pXpos = pYpos = 0;
            return true;
        }

        public override bool GetRectangle(out double pX1, out double pY1, out double pX2, out double pY2, string pLayout)
        {
            pX1 = pX2 = pY1 = pY2 = 0;
            return true;
        }

        public override bool Refresh()
        {
            return true;
        }

        /// <summary>
        /// Opening a document by file name is not supported here and always reports failure.
        /// </summary>
        public override bool OpenDoc(ref object pNativeApp, string pFileName)
        {
            return false;
        }

        private void SetSheetProperties (PubDoc pPubDoc)
        {
        }

        /// <summary>
        /// Always stamps the Creator entry with the application name and version. File and project
        /// properties are copied only when the TransferFileProperties setting is on. For an unsaved
        /// project docName comes out empty because PathName is empty.
        /// </summary>
        private void SetDocProperties(PubDoc pPubDoc)
        {
            
            pPubDoc.AddCustomInfo("Creator", PushbuttonPub.APP_NAME + " " +
                PushbuttonPub.GetVersionNumber(m_oPlugin.ProductCodes[0]));
            var xs = m_oRevitPlugin.GlobalConversionSettings;

            if (xs.GetBool("TransferFileProperties"))
            {
                string docName = System.IO.Path.GetFileName(m_oRevitDoc.PathName);
                string userName = System.Environment.UserName;

                pPubDoc.SetDocInfo(docName, userName, DateTime.Now, DateTime.Now);
                ProjectInfo projectInfo = m_oRevitDoc.ProjectInformation;
                // Without project information, the document info set just above is kept and the
                // custom project fields are skipped.
                if (projectInfo == null)
                    return;

                pPubDoc.AddCustomInfo("Client",projectInfo .ClientName);
                pPubDoc.AddCustomInfo("Project", projectInfo.Name);
                pPubDoc.AddCustomInfo("Project Issue Date", projectInfo.IssueDate);
                pPubDoc.AddCustomInfo("Project Status", projectInfo.Status);
                pPubDoc.AddCustomInfo("Project Address", projectInfo.Address);
                pPubDoc.AddCustomInfo("Project Number", projectInfo.Number);
            }
        }

        /// <summary>
        /// Plots each named sheet in order through the private overload, driving the progress
        /// dialog when a callback is set. The first non-success result or an abort stops the loop
        /// and is returned. A null or empty sheet list prints nothing and returns Success.
        /// </summary>
        public override AddToPubDocResultEnu PlotLayoutToPubDoc(
            PubDoc pubDoc,
            string[] pSheetNames,
            JobOpts pJobOptions,
            bool pSilent,
            bool pPlotByView,
            XmlTextWriter pXw,
            string pOutFile)
        {
            AddToPubDocResultEnu nRet = AddToPubDocResultEnu.Success;

            SetDocProperties(pubDoc);
            m_oRevitDoc = RevitDoc;

            PrintManager printManager = m_oRevitDoc.PrintManager;

            // Get the printer name.
            string sPrinterName = PushbuttonPub.GetPrinterName();

            // And select it
            printManager.SelectNewPrintDriver(sPrinterName);

            m_oNativePrintSettings = printManager.PrintSetup.CurrentPrintSetting;

            nRet = AddToPubDocResultEnu.Success;

            if (pSheetNames != null && pSheetNames.Length > 0)
            {
                // Deal with docs [1,n]

                int _iSheetCnt = 1;
                int _iMaxSheets = pSheetNames.Length;
                // Splits the progress bar into n+1 parts, leaving headroom at the end. With 3
                // sheets each step is 25, so the bar steps to 0, 25 and 50 before each sheet.
                double _fPercentPerSheet = 100.0 / (_iMaxSheets + 1);
                double _fPercentToStepTo = 0.0;

                foreach (string sheetName in pSheetNames)
                {
                    if (m_oCallback != null)
                        m_oCallback.StepTo (_fPercentToStepTo);
                    // Display text is localized and cut to 25 characters plus "..." for the
                    // progress label only; the untouched sheetName is what gets printed.
                    string sheetValue = LocalizeSheetName(sheetName);
                    if (sheetValue.Length > 25)
                        sheetValue = sheetValue.Substring (0, 25) + "...";

                    if (m_oCallback != null)
                        m_oCallback.SetText (String.Format(Properties.Resources.StrProcessingXofY, sheetValue,
                            _iSheetCnt, _iMaxSheets));

                    // Pumps pending window messages so the progress dialog repaints between
                    // sheets, but only when a dialog is attached.
                    if (m_oCallback != null)
                        System.Windows.Forms.Application.DoEvents();

                    nRet = PlotLayoutToPubDoc (pubDoc, sheetName,
                            pJobOptions, pSilent, pPlotByView, pXw);

                    if (nRet != AddToPubDocResultEnu.Success)
                        return nRet;

                    if (m_oCallback != null)
                        System.Windows.Forms.Application.DoEvents();

                    if (m_oCallback != null)
                    {
                        // Abort is checked only after a sheet has finished, so the sheet in
                        // progress always completes first.
                        if (m_oCallback.IsAborting)
                            return (AddToPubDocResultEnu)VersantRipResult.APP_KILLED;
                        _fPercentToStepTo += _fPercentPerSheet;
                        System.Windows.Forms.Application.DoEvents();
                    }
                    _iSheetCnt++;
                }
            }

            printManager = m_oRevitDoc.PrintManager;
            try
            {
                // Puts back the setting captured at the start. Failures here are deliberately
                // swallowed so they do not override the plot result.
                printManager.PrintSetup.CurrentPrintSetting = m_oNativePrintSettings;
            }
            catch (Exception)
            {
            }

            return nRet;
        }

        /// <summary>
        /// A null document counts as success. An exception from Close is logged and reported as
        /// false.
        /// </summary>
        public override bool CloseDoc(bool pSave)
        {
            bool bState = true;

            try
            {
                PushbuttonPub.log.Begin(CLASS_NAME + "CloseDoc()");

                if (m_oRevitDoc != null)
                {
                    m_oRevitDoc.Close(pSave);
                }
            }
            catch (Exception ex)
            {
                PushbuttonPub.log.Err(ex);
                return bState = false;
            }
            finally
            {
                PushbuttonPub.log.End(bState.ToString());
            }

            return true;
        }

        /// <summary>
        /// Derived from the WhatToPlot setting. Current always counts as one sheet; All, Custom and
        /// the value 3 use the length of the plugin's sheet list, or 0 if that list is null or
        /// empty. Any other value gives 0.
        /// </summary>
        public override int SheetCount
        {
            get
            {
                AConversionSettings xs = m_oRevitPlugin.GlobalConversionSettings;
                int whatToPlot = xs.GetInt("WhatToPlot");

                if (whatToPlot == (int)ConversionSettingsWhatToPlot.Current)
                    return 1;
                if (whatToPlot == (int)ConversionSettingsWhatToPlot.All ||
                    whatToPlot == (int)ConversionSettingsWhatToPlot.Custom ||
                    whatToPlot == 3)
                {
                    string[] viewsSelected = m_oRevitPlugin.GetSheetsToPlot();
                    if (viewsSelected == null || viewsSelected.Length == 0)
                        return 0;

                    return viewsSelected.Length;
                }
                return 0;
            }
        }

        /// <summary>
        /// pSheetNum is a zero-based index into the plugin's sheet list. An out-of-range index or
        /// an empty list gives an empty string, and the returned name is localized for display.
        /// </summary>
        public override string GetSheetName(int pSheetNum)
        {
            string[] viewsSelected = m_oRevitPlugin.GetSheetsToPlot();
            if (viewsSelected == null || viewsSelected.Length == 0)
                return string.Empty;

            int sheetsCount = viewsSelected.Length;
            if (pSheetNum < 0 || pSheetNum >= sheetsCount)
                return string.Empty;
            
            string sheetName = viewsSelected[pSheetNum];
            sheetName = LocalizeSheetName(sheetName);
            return sheetName;
        }

        /// <summary>
        /// Replaces a leading "&lt;ViewType enum name&gt;:" prefix with the localized type name.
        /// For example, "FloorPlan: Level 1" becomes the vtFloorPlan resource text followed by ":
        /// Level 1". Only a prefix at position 0 triggers the replacement, and names without one
        /// are returned unchanged.
        /// </summary>
        public string LocalizeSheetName(string sheetName)
        {
            string newSheetName = sheetName;
            string[] viewTypes = Enum.GetNames(typeof(ViewType));
            if(viewTypes == null)
                return newSheetName;
            foreach (string viewType in viewTypes)
            {
                string viewTypeStart = viewType + ":";
                int nIndex = newSheetName.IndexOf(viewTypeStart);
                if (nIndex == 0)
                {
                    string sLocal = GetViewTypeNameLocalized(viewType);
                    newSheetName = newSheetName.Replace(viewTypeStart, sLocal + ":");
                }
            }
            return newSheetName;
        }

        /// <summary>
        /// Returns the number of the first sheet, in collector order, whose "&lt;number&gt; -
        /// &lt;name&gt;" text appears anywhere inside sheetID, or an empty string if none does.
        /// This is a substring match, so sheetID may carry a type prefix such as "DrawingSheet: ".
        /// </summary>
        public string GetSheetNumber (string sheetID)
        {
            FilteredElementCollector collector = new FilteredElementCollector (m_oRevitDoc);
            collector.OfClass (typeof(Autodesk.Revit.DB.ViewSheet));
            IList <Element> elements = collector.ToElements();
            foreach (Element element in elements)
            {
                if (element is Autodesk.Revit.DB.ViewSheet)
                {
                    Autodesk.Revit.DB.ViewSheet viewSheet = (Autodesk.Revit.DB.ViewSheet) element;
                    if (sheetID.IndexOf(viewSheet.SheetNumber + " - " + viewSheet.ViewName) != -1)
                    {
                        return viewSheet.SheetNumber;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Produces the unlocalized key used to identify views: "DrawingSheet: A101 - Cover" for a
        /// sheet and "&lt;ViewType&gt;: &lt;name&gt;" for other views. These strings are what
        /// SELECTED_VIEW_NAMES stores and what GetViewByName matches, so changing the format breaks
        /// saved selections.
        /// </summary>
        public string GetNameFromView(View view)
        {
            string viewName = GetViewTypeName (view.ViewType);
            if (view is Autodesk.Revit.DB.ViewSheet)
            {
                viewName = viewName + ": " + ((Autodesk.Revit.DB.ViewSheet) view).SheetNumber + " - " +
                           view.ViewName;
            }
            else
            {
                viewName = viewName + ": " + view.ViewName;
            }

            return viewName;
        }
        
        /// <summary>
        /// Same layout as GetNameFromView but with the localized type name. It is used for display
        /// and page labels, never for matching.
        /// </summary>
        public string GetNameFromViewLocalized(View view)
        {
            string viewName = GetViewTypeNameLocalized(view.ViewType);
            if (view is Autodesk.Revit.DB.ViewSheet)
            {
                viewName = viewName + ": " + ((Autodesk.Revit.DB.ViewSheet)view).SheetNumber + " - " +
                            view.ViewName;
            }
            else
            {
                viewName = viewName + ": " + view.ViewName;
            }

            return viewName;
        }

        public override string CurrentSheetName
        {
            get
            {
                try
                {
                    // Any failure, for example when there is no active view, is logged and yields
                    // an empty name. The setter below ignores assignments.
                    return GetNameFromViewLocalized(m_oRevitDoc.ActiveView);
                }
                catch (Exception ex)
                {
                    PushbuttonPub.log.Err(CLASS_NAME + "CurrentSheetName", "GET", ex);
                    return "";
                }
            }
            set
            {
                //// Do nothing
            }
        }

        /// <summary>
        /// True only while SubmitPrint runs. It is cleared on success, on both catch paths and
        /// again after cleanup.
        /// </summary>
        private bool m_bPrinting;
        public override string FullName
        {
            get { return GetTheDocName (m_oRevitDoc); }
        }

        public override string Name
        {
            get { return m_oRevitDoc.Title; }
        }

        public override bool IsActive
        {
            get
            {
                if (m_oRevitDoc != null) return true;
                return false;
            }
        }

        /// <summary>
        /// Notifies the plugin at most once per bound document. Initialize clears the flag only
        /// when a different document is bound.
        /// </summary>
        internal void OnDocClose()
        {
            if (m_bOnClosed == false)
            {
                m_bOnClosed = true;
                m_oPlugin.OnDocCloseStub(FullName);
            }

        }

        #region custom

        private Autodesk.Revit.DB.PrintSetting GetPrintSettings(string printSettingsName)
        {
            return GetPrintSettings (printSettingsName, null);
        }

        /// <summary>
        /// Linear search of the document's print settings for an exact name match. A null document
        /// falls back to RevitDoc, and the result is null when no setting has that name.
        /// </summary>
        private Autodesk.Revit.DB.PrintSetting GetPrintSettings(string printSettingsName, Autodesk.Revit.DB.Document revitDoc)
        {
            if (revitDoc == null) revitDoc = RevitDoc;
            Autodesk.Revit.DB.PrintSetting printSettingsResult = null;
            foreach (Autodesk.Revit.DB.Element element in revitDoc.PrintSettings)
            {
                Autodesk.Revit.DB.PrintSetting printSettings = element as Autodesk.Revit.DB.PrintSetting;
                if (printSettings.Name == printSettingsName)
                {
                    printSettingsResult = printSettings;
                    break;
                }
            }
            return printSettingsResult;
        }

        /// <summary>
        /// Looks the name up in m_ViewsToPlot by the unlocalized GetNameFromView text. It returns
        /// null if the list has not been filled or nothing matches.
        /// </summary>
        private View GetViewByName(string viewName)
        {
            View viewResult = null;
            if (m_ViewsToPlot == null) return null;

            foreach (View view in m_ViewsToPlot)
            {
                string viewInfo = GetNameFromView (view);
                if (viewInfo == viewName)
                {
                    viewResult = view;
                    break;
                }
            }
            return viewResult;
        }

        public string GetViewTypeName(ViewType viewType)
        {
            string viewTypeName = string.Empty;
            // Enum.GetName returns null for a value that is not a defined ViewType member.
            viewTypeName = Enum.GetName (typeof (ViewType), viewType);
            return viewTypeName;
        }

        public string GetViewTypeNameLocalized(ViewType viewType)
        {
            string viewTypeNameLocalized = string.Empty;
            viewTypeNameLocalized = Enum.GetName (typeof (ViewType), viewType);
            return GetViewTypeNameLocalized (viewTypeNameLocalized);
        }

        /// <summary>
        /// Maps a ViewType enum name to its localized resource text. Any name without a case is
        /// returned unchanged.
        /// </summary>
        public string GetViewTypeNameLocalized(string viewType)
        {
            string viewTypeNameLocalized = string.Empty;
            switch (viewType)
            {
                case "DrawingSheet": 
                    viewTypeNameLocalized = Properties.Resources.vtDrawingSheet;
                    break;
                case "ThreeD": 
                    viewTypeNameLocalized = Properties.Resources.vtThreeD;
                    break;
                case "FloorPlan": 
                    viewTypeNameLocalized = Properties.Resources.vtFloorPlan;
                    break;
                case "CeilingPlan": 
                    viewTypeNameLocalized = Properties.Resources.vtCeilingPlan;
                    break;
                case "Elevation": 
                    viewTypeNameLocalized = Properties.Resources.vtElevation;
                    break;
                case "Schedule": 
                    viewTypeNameLocalized = Properties.Resources.vtSchedule;
                    break;
                case "Report": 
                    viewTypeNameLocalized = Properties.Resources.vtReport;
                    break;
                case "DraftingView": 
                    viewTypeNameLocalized = Properties.Resources.vtDraftingView;
                    break;
                case "Legend": 
                    viewTypeNameLocalized = Properties.Resources.vtLegend;
                    break;
                case "EngineeringPlan": 
                    viewTypeNameLocalized = Properties.Resources.vtEngineeringPlan;
                    break;
                case "AreaPlan": 
                    viewTypeNameLocalized = Properties.Resources.vtAreaPlan;
                    break;
                case "Section": 
                    viewTypeNameLocalized = Properties.Resources.vtSection;
                    break;
                case "Detail": 
                    viewTypeNameLocalized = Properties.Resources.vtDetail;
                    break;
                case "CostReport": 
                    viewTypeNameLocalized = Properties.Resources.vtCostReport;
                    break;
                case "LoadsReport": 
                    viewTypeNameLocalized = Properties.Resources.vtLoadsReport;
                    break;
                case "PresureLossReport": 
                    viewTypeNameLocalized = Properties.Resources.vtPresureLossReport;
                    break;
                case "ColumnSchedule": 
                    viewTypeNameLocalized = Properties.Resources.vtColumnSchedule;
                    break;
                case "PanelSchedule": 
                    viewTypeNameLocalized = Properties.Resources.vtPanelSchedule;
                    break;
                case "Walkthrough": 
                    viewTypeNameLocalized = Properties.Resources.vtWalkthrough;
                    break;
                case "Rendering": 
                    viewTypeNameLocalized = Properties.Resources.vtRendering;
                    break;
                default:
                    viewTypeNameLocalized = viewType;
                    break;
            }

            return viewTypeNameLocalized;
        }

        /// <summary>
        /// Stores the form as the progress callback, so the form must implement IProgressCallback
        /// or the cast throws. It then runs the plot synchronously on the form's UI thread through
        /// Control.Invoke and unboxes its result. The callback remains set afterwards until
        /// ResetCallback is called.
        /// </summary>
        public AddToPubDocResultEnu PlotLayoutToPubDocStub(PubDoc pubDoc,
            string[] pSheetNames,
            JobOpts pJobOptions,
            bool Silent,
            bool PlotByView,
            XmlTextWriter pXw,
            string pOutputFile,
            System.Windows.Forms.Form pCallback)
        {
            m_oCallback = (IProgressCallback)pCallback;

            AddToPubDocResultEnu retVal = (AddToPubDocResultEnu)
                pCallback.Invoke(PlotLayoutToPubDocEvent,
                    new object[] { pubDoc, pSheetNames, pJobOptions, Silent,
                        PlotByView, pXw, pOutputFile });

            return retVal;
        }

        /// <summary>
        /// Returns "mm" only for a bound document whose display units are metric. Everything else,
        /// including a null document, gets the inch mark, which TranslateCoordinates treats as
        /// inches.
        /// </summary>
        public string Unit()
        {
            if(m_oRevitDoc!= null && m_oRevitDoc.DisplayUnitSystem ==DisplayUnit.METRIC )
            {
                return "mm";
            }
            return "''";
        }

        /// <summary>
        /// Used only for sheets printed in native page-setup mode. The sheet size comes from its
        /// title block, and the paper size is changed only when both dimensions were found and
        /// MediaFromPaperSize returns a non-empty media name for them.
        /// </summary>
        private void SetSheetNativeSize(PrintManager printManager, Autodesk.Revit.DB.ViewSheet sheetToPrint, JobOpts pJobOptions)
        {
            // Get the sheet width and height so we can specify a matching size in the output
            // so layered PDF and P&R work nicely. This is a 'press' thing, may need to do it for
            // the layout size type for general purpose.

            if (sheetToPrint == null) return;

            double width = -1;
            double height = -1;

            GetSheetSize (sheetToPrint, ref width, ref height);

            RevitPageSetup revitPageSetup = (RevitPageSetup)m_oPageSetup;

            if (width != -1 && height != -1)
            {
                string sizeName = revitPageSetup.MediaFromPaperSize((int) width, (int) height);
                if (!string.IsNullOrEmpty(sizeName))
                {
                    revitPageSetup.SetPaperSize(printManager, sizeName, (int) width, (int) height, pJobOptions);
                }
            }
        }

        /// <summary>
        /// Creates the system-printer COM object from its ProgID. If that ProgID is not registered,
        /// GetTypeFromProgID returns null and CreateInstance throws.
        /// </summary>
        private static COM.Interfaces.ISystemPrinter GetISystemPrinter()
        {
            #region Obtain ISystemPrinter COM Object

            Type type = Type.GetTypeFromProgID("Mirilix.Brewery.SystemPrinter");
            Object systemPrinterObj = Activator.CreateInstance(type);
            return (COM.Interfaces.ISystemPrinter)systemPrinterObj;

            #endregion
        }

        /// <summary>
        /// With reduce false, restores the DPI saved in m_oldDPI and returns true. With reduce
        /// true, it acts only if the view contains 3D data: it saves the current DPI and applies
        /// the Reduce3DContentDPI setting. A false result means nothing was changed, and the caller
        /// uses that to decide whether to restore.
        /// </summary>
        private bool Reduce3DContentDPI(Autodesk.Revit.DB.View viewToPrint, bool reduce)
        {
            #region Set Dpi resolution

            var systemPrinterObj = GetISystemPrinter();
            if (!reduce)
            {
                systemPrinterObj.SetDriverName("MirilixPSDriver");
                systemPrinterObj.SetDPI(m_oldDPI);
                return true;
            }

            bool contains3DData = Contains3DData (viewToPrint);
            if (!contains3DData) return false;

            systemPrinterObj.SetDriverName("MirilixPSDriver");
            m_oldDPI = systemPrinterObj.GetDPI();
            
            AConversionSettings xs = m_oRevitPlugin.GlobalConversionSettings;
            int r3DContDPI = xs.GetInt("Reduce3DContentDPI");

            systemPrinterObj.SetDPI(r3DContDPI);

            return true;
            #endregion
        }

        /// <summary>
        /// A view counts as 3D when it is a View3D or a Rendering view. For a sheet, only the views
        /// placed directly on it are checked.
        /// </summary>
        private bool Contains3DData(Autodesk.Revit.DB.View view)
        {
            if (view is Autodesk.Revit.DB.View3D)
                return true;

            if (view is Autodesk.Revit.DB.ViewSheet)
            {
                Autodesk.Revit.DB.ViewSheet viewSheet = (Autodesk.Revit.DB.ViewSheet) view;
                if (viewSheet.Views == null)
                    return false;

                foreach (View aView in viewSheet.Views)
                {
                    if (aView is Autodesk.Revit.DB.View3D || aView.ViewType == ViewType.Rendering)
                        return true;
                }
            }
            else
            {
                if (view.ViewType == ViewType.Rendering)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Prints one named view to a temporary PostScript file and adds it to pubDoc. The steps
        /// are: resolve the view, apply the page setup to a freshly saved temporary print setting,
        /// submit the print, restore the native setting and print range, then add the page. A blank
        /// or unknown name is skipped with Success, so the caller's loop continues.
        /// </summary>
        private AddToPubDocResultEnu PlotLayoutToPubDoc(
            PubDoc pubDoc,
            string pSheetName,
            JobOpts pJobOptionsX,
            bool Silent,
            bool PlotByView,
            XmlTextWriter pXw)
        {
            // Page-setup changes for this sheet are made on the result of Copy() rather than on
            // the caller's options object.
            var pJobOptions = pJobOptionsX.Copy();
            AddToPubDocResultEnu nRet = AddToPubDocResultEnu.Success;
            Autodesk.Revit.DB.Document revitDoc = RevitDoc;
            View viewToPrint = null;

            if (String.IsNullOrEmpty(pSheetName))
                return nRet;

            viewToPrint = GetViewByName (pSheetName);
            if (viewToPrint == null)
            {
                string localizedSheetName= LocalizeSheetName(pSheetName);
                // Unresolved names are reported to the plugin in localized form and logged, but
                // they do not fail the job.
                m_oRevitPlugin.AddNotFoundView(localizedSheetName);
                PushbuttonPub.log.Err(null, "Sheet not found: " + pSheetName);
                return nRet;
            }

            AConversionSettings xs = m_oRevitPlugin.GlobalConversionSettings;
            if (xs.GetBool("TransferSheetProperties"))
            {
                SetSheetProperties(pubDoc);
            }
            
            PrintManager printManager = revitDoc.PrintManager;
            RevitPageSetup revitPageSetup = (RevitPageSetup)m_oPageSetup;

            // Every sheet starts from the native setting captured by the caller, whatever the
            // previous sheet left selected.
            if (printManager.PrintSetup.CurrentPrintSetting != m_oNativePrintSettings)
            {
                printManager.PrintSetup.CurrentPrintSetting = m_oNativePrintSettings;
            }

            // This temporary setting is rebuilt for every sheet. A leftover one from an earlier
            // run is selected and deleted first, so the SaveAs below does not meet an existing
            // setting with the same name.
            string printSettingsName = "BBCustomSettings";
            PrintSetting printSettings = GetPrintSettings(printSettingsName);
            if (printSettings != null)
            {
                printManager.PrintSetup.CurrentPrintSetting = printSettings;
                printManager.PrintSetup.Delete();
                printManager = revitDoc.PrintManager;
                printManager.PrintSetup.CurrentPrintSetting = m_oNativePrintSettings;
            }

            // Sets the PrintManager's non-public m_bPrintToFile field to true through reflection,
            // turning on print-to-file before PrintToFileName is assigned below.
            FieldInfo field = typeof(PrintManager).GetField("m_bPrintToFile", BindingFlags.Instance | BindingFlags.NonPublic);
            field.SetValue(printManager, true);
            
            revitPageSetup.SetPageSetup (printManager, pJobOptions, m_oRevitDoc);

            if (viewToPrint is Autodesk.Revit.DB.ViewSheet &&
                revitPageSetup.PageSetupType == pbPageSetupTypeEnu.PSNative)
            {
                SetSheetNativeSize(printManager, (Autodesk.Revit.DB.ViewSheet)viewToPrint, pJobOptions);
            }
            
            // Saves the adjusted setup under the temporary name, then selects that saved setting
            // by name so it is the one used by SubmitPrint.
            printManager.PrintSetup.SaveAs (printSettingsName);
            printSettings = GetPrintSettings(printSettingsName);

            printManager.PrintSetup.CurrentPrintSetting = printSettings;
            // The caller's print range is kept and restored after printing. Current makes
            // SubmitPrint print only the view passed to it.
            PrintRange printRange = printManager.PrintRange;
            printManager.PrintRange = PrintRange.Current;

            System.Windows.Forms.Application.DoEvents();

            string sTempFile = pubDoc.GetTempPsFileName();
            sTempFile = sTempFile + ".ps";

            printManager.PrintToFileName = sTempFile;

            bool bReduce3DContent = false;
            // The flag is true only when Reduce3DContentDPI really lowered the DPI, so a restore
            // is attempted only in that case.
            if (xs.GetBool("Reduce3DContent"))
                bReduce3DContent = Reduce3DContentDPI(viewToPrint, true);

            m_bPrinting = true;
            try
            {
                printManager.SubmitPrint (viewToPrint);
                m_bPrinting = false;
            }
            catch (AccessViolationException ex)
            {
                printManager.PrintSetup.Delete();
                try 
                { 
                    if (m_oNativePrintSettings != null)
                    {
                        printManager = revitDoc.PrintManager;
                        printManager.PrintSetup.CurrentPrintSetting = m_oNativePrintSettings;
                    }
                }
                catch (Exception ex2)
                {
                    PushbuttonPub.log.Err(null, "Exception: " + ex2.Message + "\n\n while processing " + pSheetName);
                }
                
                if (bReduce3DContent)
                    Reduce3DContentDPI(viewToPrint, false);

                m_bPrinting = false;

                PushbuttonPub.log.Err(null, "SubmitPrint failed with AccessViolationException: " + 
                            ex.Message + "\n\n while processing " + pSheetName);

                string sMsg = "System exception while processing " + pSheetName + 
                    ".\n\n" + "Possible cause: the media size too large for 3D plotting.\n" + 
                    "The Revit Application must be restarted!";

                MessageBox.Show (sMsg, "Access violation exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return (AddToPubDocResultEnu)VersantRipResult.RIP_EXCEPTION;
            }
            catch (Exception ex)
            {
                m_bPrinting = false;
                PushbuttonPub.log.Err(null, "SubmitPrint failed: " + ex.Message);
                nRet = (AddToPubDocResultEnu)VersantRipResult.RIP_EXCEPTION;
            }

            if (bReduce3DContent)
                Reduce3DContentDPI (viewToPrint, false);

            // clean up
            printManager.PrintSetup.Delete();
            try
            {
                if (m_oNativePrintSettings != null)
                {
                    printManager = revitDoc.PrintManager;
                    printManager.PrintSetup.CurrentPrintSetting = m_oNativePrintSettings;
                }
            }
            catch (Exception ex)
            {
                PushbuttonPub.log.Err(null, "Exception: " + ex.Message + "\n\n while processing " + pSheetName);
            }
            printManager.PrintRange = printRange;
            m_bPrinting = false;

            System.Windows.Forms.Application.DoEvents();
            if (nRet != AddToPubDocResultEnu.Success)
                return nRet;

            int nAddResult;
            string sTag;
            // With LayoutAsPageLabel on, the page gets the localized view name as its label.
            if (xs.GetBool("LayoutAsPageLabel"))
            {
                sTag = GetNameFromViewLocalized(viewToPrint);
                nAddResult = pubDoc.AddPage(sTempFile, 1, pJobOptions, 0, sTag);
            }
            else
            {
              nAddResult = pubDoc.AddPage(sTempFile, 1, pJobOptions, 0);
            }
            // Any non-zero code from AddPage is logged and reported as PAGE_FILE_XREF_MISSING.
            if (nAddResult != 0)
            {
                PushbuttonPub.log.Err(null, "Add postscript to pubdoc failed with code: " + nAddResult);
                return (AddToPubDocResultEnu)VersantRipResult.PAGE_FILE_XREF_MISSING;
            }

            string sLayoutName = GetNameFromViewLocalized(viewToPrint);
            m_oPlugin.OnAddPageStub(pubDoc, sLayoutName, Silent);
            
            System.Windows.Forms.Application.DoEvents();

            return nRet;
        }

        /// <summary>
        /// Scans every title-block instance and takes the size of the one whose SHEET_NUMBER
        /// matches the sheet. There is no break, so the last match wins, and both values stay -1 if
        /// none matches.
        /// </summary>
        private void GetSheetSize(
            Autodesk.Revit.DB.ViewSheet sheet, 
            ref double width, 
            ref double height)
        {
            width = height = -1;
            FilteredElementCollector collector = 
                new FilteredElementCollector (m_oRevitDoc);
            collector.OfCategory (BuiltInCategory.OST_TitleBlocks);
            collector.OfClass (typeof (FamilyInstance));

            foreach (FamilyInstance instance in collector)
            {
                Autodesk.Revit.DB.Parameter param = 
                    instance.get_Parameter (BuiltInParameter.SHEET_NUMBER);

                string sheetNumber = param.AsString();
                if (sheetNumber != sheet.SheetNumber)
                    continue;

                param = instance.get_Parameter (BuiltInParameter.SHEET_WIDTH);
                string widthString = param.AsValueString();
                width = param.AsDouble();    
                // Convert to inches
                width = width * 12;
                // Revit returns the width in feet. After ×12 it is inches; ×25.4 gives
                // millimetres, rounded by +0.5 and truncation, then ×10. For example, 3 ft gives
                // 36 in, then 914.4 mm, then 914, then 9140.
                width = (int)(width * 25.4 + 0.5) * 10;

                param = instance.get_Parameter (BuiltInParameter.SHEET_HEIGHT);
                string heightString = param.AsValueString();
                height = param.AsDouble();
                // Convert to inches
                height = height * 12;
                // Height uses the same conversion as width: feet to inches, to millimetres
                // rounded, then ×10.
                height = (int)(height * 25.4 + 0.5) * 10;
            }
        }
#endregion
    }
}
