/*
 * A WinForms dialog that exports each selected Revit sheet to its own PDF. The constructor
 * restores the naming options from the plugin's global conversion settings, turns OpenInViewer off
 * for the batch, and builds the target file names through RefreshList, which picks either the
 * sheet-name builder or the page-number builder. Start seeds m_Index and starts a UI timer. Each
 * tick stops the timer, converts one sheet through Process, colours its row, advances the index
 * and restarts the timer. m_whatToPlotList, m_FileNames and the list view rows share index
 * positions and must stay in step. Option handlers rebuild the list and write the choice back to
 * settings, and Cancel and closing restore OpenInViewer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Xml;
using Mirilix.SDK;


namespace Mirilix.WelvoDor
{
    public class OnePDFPerPageDialog : Form
    {
        /// <summary>
        /// Path supplied by the caller. Its folder, base name and extension seed every generated
        /// name, and its folder is stored as LastPDFFolder after each successful save.
        /// </summary>
        protected string m_sOutputFileName = string.Empty;
        /// <summary>
        /// UI-thread timer that drives the export one file per tick. It is stopped at the start of
        /// each tick and restarted only while files remain.
        /// </summary>
        protected System.Windows.Forms.Timer m_oTimer;
        /// <summary>
        /// Sheet identifiers to export, one per output file; entry i pairs with m_FileNames[i] and
        /// list row i.
        /// </summary>
        protected string[] m_whatToPlotList;
        protected RevitPlugin m_revitPlugin;

        /// <summary>
        /// Full output paths, recreated on every RefreshList; Process reads the entry at m_Index.
        /// </summary>
        protected List<string> m_FileNames;

        /// <summary>
        /// Window handle handed to PubDoc.SaveAs.
        /// </summary>
        protected IntPtr m_pHwnd = IntPtr.Zero;

        /// <summary>
        /// Index of the file being exported. Stop sets it to m_FileNames.Count so that the boundary
        /// check in the tick ends the run.
        /// </summary>
        protected int m_Index;
        /// <summary>
        /// OpenInViewer value captured before the constructor forces it to "0", so that Cancel or
        /// closing can switch it back on.
        /// </summary>
        protected bool m_openInViewer;

        /// <summary>
        /// Set last in the constructor. The option click handlers return early until then, so they
        /// neither rebuild the list nor write settings during setup.
        /// </summary>
        protected bool m_bInitialized;
        /// <summary>
        /// Set when any file in the current run fails; it picks the end-of-run message.
        /// </summary>
        protected bool m_bErrors;
        
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonStart;
        private System.Windows.Forms.ListView listFileList;
        private System.Windows.Forms.ColumnHeader columnHeaderSet;
        private System.Windows.Forms.Button buttonStop;
        private System.Windows.Forms.Label labelMessage;
        private System.Windows.Forms.Label labelOverwrite;
        private System.Windows.Forms.Button buttonOpenFile;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.CheckBox checkBoxFileName;
        private System.Windows.Forms.TextBox textBoxSuffix;
        private System.Windows.Forms.Label labelSuffix;
        private System.Windows.Forms.TextBox textBoxPrefix;
        private System.Windows.Forms.Label labelPrefix;
        private System.Windows.Forms.RadioButton radioButtonPageNumber;
        private System.Windows.Forms.RadioButton radioButtonLayoutName;
        private System.Windows.Forms.CheckBox checkBoxSheetNumberOnly;
        private System.Windows.Forms.CheckBox checkBoxRemoveSheetPrefix;
        
        /// <summary>
        /// Takes the output path, the sheet list, the plugin and a window handle, restores the
        /// saved naming options into the controls, then builds the initial file list.
        /// </summary>
        public OnePDFPerPageDialog(string outputFileName, string[] sheets, RevitPlugin revitPlugin, IntPtr pHwnd)
        {
            m_pHwnd = pHwnd;
            m_revitPlugin = revitPlugin;

            m_sOutputFileName = outputFileName;

            m_whatToPlotList = sheets;  //list of sheets to include [could be actual PDF sheets or "open in view" that we use to make pdfs]
            
            // the .NET way to initialize the form components I guess
            InitializeComponent();

            // the list view gets confused with the column since we are using an OwnerDraw listview... I don't know why the header isn't set correctly, but this works
            listFileList.Columns[0].Width = -1;
            listFileList.HeaderStyle = ColumnHeaderStyle.None;
            listFileList.Items.Clear();
            
            // Remember OpenInViewer before writing "0" for the batch. buttonCancel_Click and
            // FormClosing write "1" back only if it was on here.
            m_openInViewer = m_revitPlugin.GlobalConversionSettings.GetBool("OpenInViewer");
            m_revitPlugin.GlobalConversionSettings.Set("OpenInViewer", "0");
            m_revitPlugin.GlobalConversionSettings.Update();

            bool useFilename = m_revitPlugin.GlobalConversionSettings.GetBool("PDFPerPageUseFilename");
            checkBoxFileName.Checked = useFilename;
            
            bool sheetNumberOnly = m_revitPlugin.GlobalConversionSettings.GetBool("PDFPerPageSheetNumberOnly");
            checkBoxSheetNumberOnly.Checked = sheetNumberOnly;

            bool removeSheetPrefix = m_revitPlugin.GlobalConversionSettings.GetBool("PDFPerPageRemoveSheetPrefix");
            checkBoxRemoveSheetPrefix.Checked = removeSheetPrefix;

            // sheet number and prefix are incompatible, disable one if the other is checked
            // (we could also add a "layout/sheet name" with a "sheet number" drop-down instead of two different checkboxes...)
            checkBoxSheetNumberOnly.Enabled = !checkBoxRemoveSheetPrefix.Checked;
            // If remove-prefix is checked, sheet-number-only is disabled. Otherwise remove-prefix
            // is enabled only while sheet-number-only is unchecked. If both saved values are on,
            // sheet-number-only is disabled but still checked, and PopulateFileListLayout still
            // gives it priority.
            if (checkBoxSheetNumberOnly.Enabled)
                checkBoxRemoveSheetPrefix.Enabled = !checkBoxSheetNumberOnly.Checked;
            
            int pageSuffix = m_revitPlugin.GlobalConversionSettings.GetInt("PDFPerPagePageSuffix");
            // A saved value of 0 selects sheet-name naming; any other value selects page numbers.
            if(pageSuffix == 0)
            {
                radioButtonLayoutName.Checked = true;
            }
            else
            {
                radioButtonPageNumber.Checked = true;
            }

            // manage the process through a timer
            m_oTimer = new System.Windows.Forms.Timer();
            // set the interval fast for now, we want the GUI to be up ASAP, and I don't think there is anything that needs waiting on
            m_oTimer.Interval = 10; // milliseconds
            // Created here but not started; buttonStart_Click starts it after the user confirms
            // the names.
            m_oTimer.Tick += new EventHandler(m_oTimer_Tick);

            m_bInitialized = true;
            // Runs after m_bInitialized is set, so the list reflects the restored options.
            RefreshList();
        }

        /// <summary>
        /// Construct the file list with sheet names as file names
        /// </summary>
        private void PopulateFileListLayout()
        {
            // Builds sheet-name file names with both the sheet-number and prefix-removal options
            // off.
            PopulateFileListLayout(false, false);
        }

        /// <summary>
        /// Builds one destination per sheet as the output folder, then the prefix, then an optional
        /// "base name - ", then a name taken from the sheet, then the suffix and the extension.
        /// Rows whose file already exists are shown in red.
        /// </summary>
        private void PopulateFileListLayout(bool sheetNumberOnly, bool removeSheetPrefix)
        {
            bool anyFileExists = false;
            labelOverwrite.Text = string.Empty;
            listFileList.Items.Clear();
            // The active document supplies sheet numbers and localized sheet names.
            RevitNativeDoc revitDoc = (RevitNativeDoc)m_revitPlugin.GetActiveDoc();
            string prefix = textBoxPrefix.Text;
            string suffix = textBoxSuffix.Text;
            string path = Path.GetFullPath(m_sOutputFileName);
            string filenameNoExt = Path.GetFileNameWithoutExtension(m_sOutputFileName);

            // Folder with a trailing backslash. A prefix such as "sub\" therefore places files in
            // a subfolder, which Process creates.
            string filePath = Path.GetDirectoryName(m_sOutputFileName) + "\\";
            string fileExtension = Path.GetExtension(m_sOutputFileName);

            // we will create a separate PDF for each sheet we need to "plot"
            int sheetCount = m_whatToPlotList.Length;

            bool filenameAsPrefix = checkBoxFileName.Checked;

            // Only the part taken from the sheet is filtered here; prefix and suffix characters
            // are blocked as they are typed instead.
            string invalidChars = new string(System.IO.Path.GetInvalidFileNameChars());

            m_FileNames = new List<string>();
            for (int fileIndex = 0; fileIndex < sheetCount; fileIndex++)
            {
                string filename = string.Empty;
                // Only entries that start with "DrawingSheet" go through the sheet-number lookup.
                // Other entries use the name branch even when the option is on.
                if (sheetNumberOnly && m_whatToPlotList[fileIndex].IndexOf("DrawingSheet") == 0)
                {
                    filename = revitDoc.GetSheetNumber(m_whatToPlotList[fileIndex]);
                }
                else
                {
                    string sheetToTest = string.Copy(m_whatToPlotList[fileIndex]);
                    if (removeSheetPrefix && sheetToTest.IndexOf("DrawingSheet") == 0)
                    {
                        // Strips every "DrawingSheet:" occurrence and trims, so "DrawingSheet:
                        // A101 - Plan" becomes "A101 - Plan" before localization.
                        sheetToTest = sheetToTest.Replace("DrawingSheet:", "").Trim();
                    }

                    filename = revitDoc.LocalizeSheetName(sheetToTest);
                    // Colons become dashes before invalid characters are removed, so "X:Y" yields
                    // "X-Y" rather than "XY".
                    filename = filename.Replace(":", "-");
                }

                //Removing invalid filename characters from filename
                foreach (char ch in invalidChars)
                {
                    // Removes each invalid file-name character, so a name "A/B" becomes "AB".
                    filename = filename.Replace(ch.ToString(), "");
                }

                string destname = filePath + prefix;
                if (filenameAsPrefix)
                {
                    destname += filenameNoExt + " - ";
                }

                // Example: with output C:\out\Job.pdf, prefix "P_", the file-name box checked,
                // sheet name "A101" and suffix "_v2", the result is C:\out\P_Job - A101_v2.pdf.
                destname += filename + suffix + fileExtension;

                // The row text is the full path; the double-click, selection and Open File
                // handlers read it back.
                ListViewItem item = listFileList.Items.Add(destname);

                // see if the file already exists and color red if it does
                if (System.IO.File.Exists(destname))
                {
                    anyFileExists = true;
                    item.ForeColor = Color.Red;
                }

                // White background clears the gray that marks the row in progress.
                item.BackColor = Color.White;

                // Rows and m_FileNames are appended together so their indexes match.
                m_FileNames.Add(destname);
            }

            // The label was cleared at the top, so it shows the warning only when at least one
            // target exists.
            if (anyFileExists)
            {
                labelOverwrite.ForeColor = Color.Red;
                labelOverwrite.Text = Properties.Resources.strExistingFiles;
            }
        }

        /// <summary>
        /// Page-number naming uses the same pattern as sheet naming, with "page N" in place of the
        /// sheet name. N is 1-based, so the third sheet with the file-name box checked gives
        /// C:\out\Job - page 3.pdf. The fixed text needs no invalid-character filtering.
        /// </summary>
        private void PopulateFileListPageNumber()
        {
            bool anyFileExists = false;
            labelOverwrite.Text = string.Empty;
            listFileList.Items.Clear();
            RevitNativeDoc revitDoc = (RevitNativeDoc)m_revitPlugin.GetActiveDoc();
            string prefix = textBoxPrefix.Text;
            string suffix = textBoxSuffix.Text;

            string path = Path.GetFullPath(m_sOutputFileName);
            string filenameNoExt = Path.GetFileNameWithoutExtension(m_sOutputFileName);

            string filePath = Path.GetDirectoryName(m_sOutputFileName) + "\\";
            string fileExtension = Path.GetExtension(m_sOutputFileName);

            bool filenameAsPrefix = checkBoxFileName.Checked;

            // we will create a separate PDF for each sheet we need to "plot"
            int sheetCount = m_whatToPlotList.Length;

            m_FileNames = new List<string>();
            for (int fileIndex = 0; fileIndex < sheetCount; fileIndex++)
            {
                string destname = filePath + prefix;
                if (filenameAsPrefix)
                {
                    destname += filenameNoExt + " - ";
                }

                destname += "page " + (fileIndex + 1) + suffix + fileExtension;

                ListViewItem item = listFileList.Items.Add(destname);

                // see if the file already exists and color red if it does
                if (System.IO.File.Exists(destname))
                {
                    anyFileExists = true;
                    item.ForeColor = Color.Red;
                }

                item.BackColor = Color.White;

                m_FileNames.Add(destname);
            }

            if (anyFileExists)
            {
                labelOverwrite.ForeColor = Color.Red;
                labelOverwrite.Text = Properties.Resources.strExistingFiles;
            }
        }

        /// <summary>
        /// Construct a list of page names to use as a file keywords
        /// </summary>
        private void radioButtonPageNumber_Click(object sender, EventArgs e)
        {
            // Ignored until construction finishes. The list is rebuilt first, then "1" is stored
            // to mean page-number naming.
            if (!m_bInitialized)
                return;

            RefreshList();
            m_revitPlugin.GlobalConversionSettings.Set("PDFPerPagePageSuffix", "1");
            m_revitPlugin.GlobalConversionSettings.Update();
        }
        /// <summary>
        /// Construct a file list based on sheet names and a destination folder
        /// </summary>
        private void radioButtonLayoutName_Click(object sender, EventArgs e)
        {
            // Ignored until construction finishes; "0" is stored to mean sheet-name naming.
            if (!m_bInitialized)
                return;
            
            RefreshList();
            m_revitPlugin.GlobalConversionSettings.Set("PDFPerPagePageSuffix", "0");
            m_revitPlugin.GlobalConversionSettings.Update();
        }

        /// <summary>
        /// Rebuilds on every keystroke, so the existing-file colouring follows the prefix as it is
        /// typed.
        /// </summary>
        private void textBoxPrefix_TextChanged(object sender, EventArgs e)
        {
            RefreshList();
        }

        private void textBoxSuffix_TextChanged(object sender, EventArgs e)
        {
            RefreshList();
        }
        /// <summary>
        /// Start the process – disable controls and fire timer
        /// </summary>
        private void buttonStart_Click(object sender, EventArgs e)
        {

            // Clears any previous result text and error state before a new run.
            labelOverwrite.Text = string.Empty;
            m_bErrors = false;

            // With no rows, it returns before disabling any controls.
            if (listFileList.Items.Count <= 0)
                return;
            // Gray marks the row in progress; the tick replaces it with the result colour.
            listFileList.Items[0].BackColor = Color.Gray;
            
            labelMessage.Text = string.Format(Properties.Resources.StrProcessing, m_FileNames[0]);

            // Locks the options and Start and enables Stop for the length of the run.
            EnableControls(false);

            // The first file is converted on the first tick, about 10 ms later.
            m_Index = 0;
            m_oTimer.Start();
        }
        /// <summary>
        /// Stop the process (i.e. end timing).  Works at end of each file
        /// </summary>
        private void buttonStop_Click(object sender, EventArgs e)
        {
            // Stop runs on the UI thread, so it is handled between ticks, after the current file
            // finishes. Moving m_Index to the count makes any later tick return at its boundary
            // check.
            m_oTimer.Stop();
            m_Index = m_FileNames.Count;
            EnableControls(true);
                        
            // sheet number and prefix are incompatible, disable one if the other is checked
            // (we could also add a "layout/sheet name" with a "sheet number" drop-down instead of two different checkboxes...)
            checkBoxSheetNumberOnly.Enabled = !checkBoxRemoveSheetPrefix.Checked;
            if (checkBoxSheetNumberOnly.Enabled)
                checkBoxRemoveSheetPrefix.Enabled = !checkBoxSheetNumberOnly.Checked;

            // Rebuilding the rows clears the green and red result colours and recomputes the
            // existing-file marks.
            RefreshList();
        }
        
        /// <summary>
        /// Update the status for each file and fire off the file generation process for the next file
        /// </summary>
        private void m_oTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first so that no tick fires while Process runs; it is restarted
            // only when another file remains.
            m_oTimer.Stop();
            bool processResult = false;

            // boundary check, m_Index will be == m_FileNames.Count when the export is complete.
            try
            {
                if (m_Index < m_FileNames.Count)
                    processResult = Process();
            }
            catch (Exception ex)
            {
                // An exception is logged and processResult stays false, so the file is counted as
                // a failure.
                PushbuttonPub.log.Err(null, null, ex);
            }

            // Reached after Stop, or with nothing left to do; the rows are left untouched.
            if (m_Index >= m_FileNames.Count)
                return;


            // Processing ended for the current file
            labelMessage.Text = string.Empty;

            // Color the item in list as success
            if (processResult)
            {
                listFileList.Items[m_Index].BackColor = Color.White;
                listFileList.Items[m_Index].ForeColor = Color.Green;
            }
            else
            {
                // One failure marks the whole run as having errors.
                m_bErrors = true;
                listFileList.Items[m_Index].BackColor = Color.DimGray;
                listFileList.Items[m_Index].ForeColor = Color.Red;
            }

            m_Index++;
            if (m_Index < m_FileNames.Count)
            {
                // Mark the next row and restart the timer, which returns control to the message
                // loop before the next conversion.
                listFileList.Items[m_Index].BackColor = Color.Gray;
                
                labelMessage.Text = string.Format(Properties.Resources.StrProcessing, m_FileNames[m_Index]);

                //  Start the batch process for next pdf
                m_oTimer.Start();
                return;
            }

            // All files have been handled, so a summary is shown and the controls are unlocked.
            if (m_bErrors)
            {
                MessageBox.Show(Properties.Resources.strErrorMessage, "Mirilix Revit Plugin", System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Warning);
                labelOverwrite.Text = Properties.Resources.strErrors;
                labelOverwrite.ForeColor = Color.Red;
            }
            else
            {
                labelOverwrite.ForeColor = Color.Green;
                labelOverwrite.Text = Properties.Resources.strSuccess;
            }
            
            // The index resets, while row colours remain until the next RefreshList.
            m_Index = 0;
            EnableControls(true);

            // sheet number and prefix are incompatible, disable one if the other is checked
            // (we could also add a "layout/sheet name" with a "sheet number" drop-down instead of two different checkboxes...)
            checkBoxSheetNumberOnly.Enabled = !checkBoxRemoveSheetPrefix.Checked;
            if (checkBoxSheetNumberOnly.Enabled)
                checkBoxRemoveSheetPrefix.Enabled = !checkBoxSheetNumberOnly.Checked;
        }

        /// <summary>
        /// Rebuild the list of output file names from the current options
        /// </summary>
        private void RefreshList()
        {
            // Disabled because the rows are rebuilt; listFileList_SelectedIndexChanged enables it
            // again for a row whose file exists.
            buttonOpenFile.Enabled = false;
            // Start the process, preparing the file lists
            if (radioButtonLayoutName.Checked)
            {
                PopulateFileListLayout(checkBoxSheetNumberOnly.Checked, checkBoxRemoveSheetPrefix.Checked);
            }
            else
            {
                PopulateFileListPageNumber();
            }

            // the list view gets confused with the column since we are using an OwnerDraw listview... I don't know why the header isn't set correctly, but this works
            listFileList.Columns[0].Width = -1;

        }

        /// <summary>
        /// Does the actual PDF conversion and saves the file to disk
        /// </summary>
        /// <returns>true on success</returns>
        private bool Process()
        {
            var revitDoc = (RevitNativeDoc)m_revitPlugin.GetActiveDoc();
            if (revitDoc != null)
            {
                revitDoc.ResetCallback();
            }
            var dstDoc = new PubDoc(false);

            // get our current settings
            JobOpts originalJobOpts = m_revitPlugin.GlobalConversionSettings.GetJobOptsCopy();

            XmlTextWriter xtw = null;

            // create the destination path if needed
            string filepath = Path.GetDirectoryName(m_FileNames[m_Index]);
            // Creates the folder, including any subfolder typed into the prefix, and does nothing
            // if it already exists.
            Directory.CreateDirectory(filepath);

            revitDoc.Plugin.OnSaveAsBeginStub(m_FileNames[m_Index]);

            // One sheet per call, which gives one PDF per sheet.
            string[] lstSheets = { m_whatToPlotList[m_Index] };

            bool bSilent = true;

            // Call the conversion method
            var result = revitDoc.PlotLayoutToPubDoc(
                                dstDoc,
                                lstSheets,
                                originalJobOpts,
                                bSilent,
                                true,
                                xtw,
                                m_FileNames[m_Index]);

            // A failed conversion returns before the notify and end stubs run.
            if (result != AddToPubDocResultEnu.addToPubDocSuccess)
            {
                return false;
            }

            revitDoc.Plugin.OnSaveAsNotifyStub(dstDoc);

            // Save the output PDF
            pbSaveAsResultEnu saveResult;
            // An empty document is reported as pbSaveAsPSNotFound, so it is logged as "NO PS
            // FILES".
            if (dstDoc.GetPageCount() > 0)
                saveResult = dstDoc.SaveAs(m_pHwnd, m_revitPlugin.ProductCodes, m_FileNames[m_Index], m_revitPlugin.GlobalConversionSettings.AppName);
            else
                saveResult = pbSaveAsResultEnu.pbSaveAsPSNotFound; // error value equal to -1

            // User cancelled
            if (saveResult == pbSaveAsResultEnu.pbSaveAsUserCancel)
            {
                PushbuttonPub.log.Log("", "User Cancelled");
                return false;
            }

            // Cannot Open Output File
            if (saveResult == pbSaveAsResultEnu.pbSaveAsCannotOpenOutputFile)
            {
                PushbuttonPub.log.Err(null, "ERROR: READER NOT INSTALLED", null);
                return false;
            }

            // No PS files
            if (saveResult == pbSaveAsResultEnu.pbSaveAsPSNotFound)
            {
                PushbuttonPub.log.Err(null, "ERROR: NO PS FILES", null);
                return false;
            }

            // Other SaveAs error
            if (saveResult < 0)
            {
                // Any other negative result is logged with its number, its enum name and the
                // converter's error description.
                PushbuttonPub.log.Err(null, "ERROR SAVING PDF FILE: " + ((int)saveResult).ToString() + " : " + saveResult.ToString() + ", " + dstDoc.ConverterErrorDescription, null);
                return false;
            }

            // The end stub runs only after a successful save.
            revitDoc.Plugin.OnSaveAsEndStub(m_FileNames[m_Index]);

            PushbuttonPub.log.Log(null, "PDF FILE SAVED");

            // save our folder path
            m_revitPlugin.GlobalConversionSettings.SetString("LastPDFFolder", Path.GetDirectoryName(m_sOutputFileName));
            m_revitPlugin.GlobalConversionSettings.Update();

            return true;
        }

        /// <summary>
        /// The button's DialogResult is Cancel, so the form closes and FormClosing repeats the same
        /// write.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            if (m_openInViewer)
            {
                m_revitPlugin.GlobalConversionSettings.Set("OpenInViewer", "1");
                m_revitPlugin.GlobalConversionSettings.Update();
            }
        }

        /// <summary>
        /// Runs for every way of closing, including Cancel.
        /// </summary>
        private void OnePDFPerPageDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_openInViewer)
            {
                m_revitPlugin.GlobalConversionSettings.Set("OpenInViewer", "1");
                m_revitPlugin.GlobalConversionSettings.Update();
            }
        }

        /// <summary>
        /// Opens the file in the double-clicked row only when it exists on disk.
        /// </summary>
        private void listFileList_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            var formView = (System.Windows.Forms.ListView)sender;
            var item = formView.FocusedItem;
            string outputFileName = item.Text;

            if (File.Exists(outputFileName))
            {
                System.Diagnostics.Process.Start(outputFileName);
            }  
        }

        /// <summary>
        /// Toggles the options, Start and Cancel together, with Stop always set to the opposite.
        /// Both sheet checkboxes come back enabled, so callers then reapply their mutual exclusion.
        /// </summary>
        private void EnableControls(bool enable)
        {
            textBoxPrefix.Enabled = enable;
            textBoxSuffix.Enabled = enable;

            checkBoxFileName.Enabled = enable;
            checkBoxSheetNumberOnly.Enabled = enable;
            checkBoxRemoveSheetPrefix.Enabled = enable;
            
            radioButtonLayoutName.Enabled = enable;
            radioButtonPageNumber.Enabled = enable;
            buttonCancel.Enabled = enable;
            buttonStart.Enabled = enable;

            labelPrefix.Enabled = enable;
            labelSuffix.Enabled = enable;

            buttonStop.Enabled = !enable;
        }

        /// <summary>
        /// The list is rebuilt first, then "1" or "0" is saved from the new check state.
        /// </summary>
        private void checkBoxFileName_Click(object sender, EventArgs e)
        {
            if (!m_bInitialized)
                return;

            RefreshList();
            string settingValue = "0";
            if(checkBoxFileName.Checked)
            {
                settingValue = "1";
            }

            m_revitPlugin.GlobalConversionSettings.Set("PDFPerPageUseFilename", settingValue);
            m_revitPlugin.GlobalConversionSettings.Update();
        }

        /// <summary>
        /// Open File becomes available only when the focused row's file exists on disk.
        /// </summary>
        private void listFileList_SelectedIndexChanged(object sender, EventArgs e)
        {
            var formView = (System.Windows.Forms.ListView)sender;
            var item = formView.FocusedItem;

            if (item != null)
            {
                string outputFileName = item.Text;

                buttonOpenFile.Enabled = File.Exists(outputFileName);
            }
        }

        private void buttonOpenFile_Click(object sender, EventArgs e)
        {
            var item = listFileList.FocusedItem;

            if (item != null)
            {
                string outputFileName = item.Text;

                // The process is started on a background thread so the dialog does not wait on it.
                // IsBackground means the thread does not keep the application alive.
                var pdfThread = new Thread(() => OpenPDFFile(outputFileName));
                pdfThread.Name = "OpenPDF thread thread";
                pdfThread.IsBackground = true;
                pdfThread.Start();

            }

        }

        /// <summary>
        /// Starts a process with the PDF path as its file name; it runs on the thread created by
        /// buttonOpenFile_Click.
        /// </summary>
        protected void OpenPDFFile(string outputFileName)
        {
            System.Diagnostics.Process proc = new System.Diagnostics.Process();
            proc.StartInfo.FileName = outputFileName;
            proc.Start();
        }

        /// <summary>
        /// A backslash is allowed in the prefix so subfolders can be typed. It is blocked as the
        /// first character, after another backslash and after a space, so "sub\" is accepted but
        /// "sub\\" is not. Setting Handled drops the key.
        /// </summary>
        private void textBoxPrefix_KeyPress(object sender, KeyPressEventArgs e)
        {
            TextBox txtBox = (TextBox)sender;
            
            // first check for backslashes - backslashes are illegal characters, but we should allow single backslash at the end so they can type sub-folders
            if (e.KeyChar == '\\')
            {
                // single backslash, the first backslash is not allowed, and two adjacent backslashes is not allowed
                if (txtBox.Text == string.Empty || txtBox.Text[txtBox.Text.Length - 1] == '\\' || txtBox.Text[txtBox.Text.Length - 1] == ' ')
                    e.Handled = true;
            }
            else
            {
                // check for illegal file name characters
                switch (e.KeyChar)
                {
                    case '"':
                    case '*':
                    case '/':
                    case ':':
                    case '<':
                    case '>':
                    case '?':
                    case '|':
                        e.Handled = true;
                        break;
                }
            }

        }
        /// <summary>
        /// The suffix blocks backslash too, so only the prefix can introduce folders.
        /// </summary>
        private void textBoxSuffix_KeyPress(object sender, KeyPressEventArgs e)
        {
            // check for illegal file name characters
            switch (e.KeyChar)
            {
                case '"':
                case '*':
                case '/':
                case ':':
                case '<':
                case '>':
                case '?':
                case '\\':
                case '|':
                    e.Handled = true;
                    break;
            }
        }

        private void OnePDFPerPageDialog_Load(object sender, EventArgs e)
        {

        }

        private void OnePDFPerPageDialog_Resize(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The list is rebuilt and the choice saved; remove-prefix stays disabled while this option
        /// is checked.
        /// </summary>
        private void checkBoxSheetNumberOnly_Click(object sender, EventArgs e)
        {
            if (!m_bInitialized)
                return;

            RefreshList();
            string settingValue = "0";
            if (checkBoxSheetNumberOnly.Checked)
            {
                settingValue = "1";
            }

            checkBoxRemoveSheetPrefix.Enabled = !checkBoxSheetNumberOnly.Checked;

            m_revitPlugin.GlobalConversionSettings.Set("PDFPerPageSheetNumberOnly", settingValue);
            m_revitPlugin.GlobalConversionSettings.Update();
        }

        /// <summary>
        /// Mirrors the sheet-number handler: the list is rebuilt, the choice saved, and
        /// sheet-number-only disabled while this is checked.
        /// </summary>
        private void checkBoxRemoveSheetPrefix_Click(object sender, EventArgs e)
        {
            if (!m_bInitialized)
                return;

            RefreshList();
            string settingValue = "0";
            if (checkBoxRemoveSheetPrefix.Checked)
            {
                settingValue = "1";
            }

            checkBoxSheetNumberOnly.Enabled = !checkBoxRemoveSheetPrefix.Checked;

            m_revitPlugin.GlobalConversionSettings.Set("PDFPerPageRemoveSheetPrefix", settingValue);
            m_revitPlugin.GlobalConversionSettings.Update();
        }


        /// <summary>
        /// Disposes the designer component container before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout, with text and positions taken from resources. The Click and TextChanged
        /// handlers are wired here. The checked default on the file-name box is overwritten from
        /// settings in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OnePDFPerPageDialog));
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonStart = new System.Windows.Forms.Button();
            this.listFileList = new System.Windows.Forms.ListView();
            this.columnHeaderSet = new System.Windows.Forms.ColumnHeader();
            this.buttonStop = new System.Windows.Forms.Button();
            this.labelMessage = new System.Windows.Forms.Label();
            this.labelOverwrite = new System.Windows.Forms.Label();
            this.buttonOpenFile = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.checkBoxRemoveSheetPrefix = new System.Windows.Forms.CheckBox();
            this.checkBoxSheetNumberOnly = new System.Windows.Forms.CheckBox();
            this.checkBoxFileName = new System.Windows.Forms.CheckBox();
            this.textBoxSuffix = new System.Windows.Forms.TextBox();
            this.labelSuffix = new System.Windows.Forms.Label();
            this.textBoxPrefix = new System.Windows.Forms.TextBox();
            this.labelPrefix = new System.Windows.Forms.Label();
            this.radioButtonPageNumber = new System.Windows.Forms.RadioButton();
            this.radioButtonLayoutName = new System.Windows.Forms.RadioButton();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonStart
            // 
            resources.ApplyResources(this.buttonStart, "buttonStart");
            this.buttonStart.Name = "buttonStart";
            this.buttonStart.UseVisualStyleBackColor = true;
            this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
            // 
            // listFileList
            // 
            resources.ApplyResources(this.listFileList, "listFileList");
            this.listFileList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderSet});
            this.listFileList.Name = "listFileList";
            this.listFileList.UseCompatibleStateImageBehavior = false;
            this.listFileList.View = System.Windows.Forms.View.Details;
            this.listFileList.SelectedIndexChanged += new System.EventHandler(this.listFileList_SelectedIndexChanged);
            this.listFileList.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listFileList_MouseDoubleClick);
            // 
            // columnHeaderSet
            // 
            resources.ApplyResources(this.columnHeaderSet, "columnHeaderSet");
            // 
            // buttonStop
            // 
            resources.ApplyResources(this.buttonStop, "buttonStop");
            this.buttonStop.Name = "buttonStop";
            this.buttonStop.UseVisualStyleBackColor = true;
            this.buttonStop.Click += new System.EventHandler(this.buttonStop_Click);
            // 
            // labelMessage
            // 
            resources.ApplyResources(this.labelMessage, "labelMessage");
            this.labelMessage.Name = "labelMessage";
            // 
            // labelOverwrite
            // 
            resources.ApplyResources(this.labelOverwrite, "labelOverwrite");
            this.labelOverwrite.ForeColor = System.Drawing.Color.Red;
            this.labelOverwrite.Name = "labelOverwrite";
            // 
            // buttonOpenFile
            // 
            resources.ApplyResources(this.buttonOpenFile, "buttonOpenFile");
            this.buttonOpenFile.Name = "buttonOpenFile";
            this.buttonOpenFile.UseVisualStyleBackColor = true;
            this.buttonOpenFile.Click += new System.EventHandler(this.buttonOpenFile_Click);
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.checkBoxRemoveSheetPrefix);
            this.panel1.Controls.Add(this.checkBoxSheetNumberOnly);
            this.panel1.Controls.Add(this.checkBoxFileName);
            this.panel1.Controls.Add(this.textBoxSuffix);
            this.panel1.Controls.Add(this.labelSuffix);
            this.panel1.Controls.Add(this.textBoxPrefix);
            this.panel1.Controls.Add(this.labelPrefix);
            this.panel1.Controls.Add(this.radioButtonPageNumber);
            this.panel1.Controls.Add(this.radioButtonLayoutName);
            this.panel1.Name = "panel1";
            // 
            // checkBoxRemoveSheetPrefix
            // 
            resources.ApplyResources(this.checkBoxRemoveSheetPrefix, "checkBoxRemoveSheetPrefix");
            this.checkBoxRemoveSheetPrefix.Name = "checkBoxRemoveSheetPrefix";
            this.checkBoxRemoveSheetPrefix.UseVisualStyleBackColor = true;
            this.checkBoxRemoveSheetPrefix.Click += new System.EventHandler(this.checkBoxRemoveSheetPrefix_Click);
            // 
            // checkBoxSheetNumberOnly
            // 
            resources.ApplyResources(this.checkBoxSheetNumberOnly, "checkBoxSheetNumberOnly");
            this.checkBoxSheetNumberOnly.Name = "checkBoxSheetNumberOnly";
            this.checkBoxSheetNumberOnly.UseVisualStyleBackColor = true;
            this.checkBoxSheetNumberOnly.Click += new System.EventHandler(this.checkBoxSheetNumberOnly_Click);
            // 
            // checkBoxFileName
            // 
            this.checkBoxFileName.Checked = true;
            this.checkBoxFileName.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.checkBoxFileName, "checkBoxFileName");
            this.checkBoxFileName.Name = "checkBoxFileName";
            this.checkBoxFileName.UseVisualStyleBackColor = true;
            this.checkBoxFileName.Click += new System.EventHandler(this.checkBoxFileName_Click);
            // 
            // textBoxSuffix
            // 
            resources.ApplyResources(this.textBoxSuffix, "textBoxSuffix");
            this.textBoxSuffix.Name = "textBoxSuffix";
            this.textBoxSuffix.TextChanged += new System.EventHandler(this.textBoxSuffix_TextChanged);
            this.textBoxSuffix.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxSuffix_KeyPress);
            // 
            // labelSuffix
            // 
            resources.ApplyResources(this.labelSuffix, "labelSuffix");
            this.labelSuffix.Name = "labelSuffix";
            // 
            // textBoxPrefix
            // 
            resources.ApplyResources(this.textBoxPrefix, "textBoxPrefix");
            this.textBoxPrefix.Name = "textBoxPrefix";
            this.textBoxPrefix.TextChanged += new System.EventHandler(this.textBoxPrefix_TextChanged);
            this.textBoxPrefix.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxPrefix_KeyPress);
            // 
            // labelPrefix
            // 
            resources.ApplyResources(this.labelPrefix, "labelPrefix");
            this.labelPrefix.Name = "labelPrefix";
            // 
            // radioButtonPageNumber
            // 
            resources.ApplyResources(this.radioButtonPageNumber, "radioButtonPageNumber");
            this.radioButtonPageNumber.Name = "radioButtonPageNumber";
            this.radioButtonPageNumber.Click += new System.EventHandler(this.radioButtonPageNumber_Click);
            // 
            // radioButtonLayoutName
            // 
            resources.ApplyResources(this.radioButtonLayoutName, "radioButtonLayoutName");
            this.radioButtonLayoutName.Name = "radioButtonLayoutName";
            this.radioButtonLayoutName.Click += new System.EventHandler(this.radioButtonLayoutName_Click);
            // 
            // OnePDFPerPageDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.buttonOpenFile);
            this.Controls.Add(this.labelOverwrite);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.buttonStop);
            this.Controls.Add(this.listFileList);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonStart);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OnePDFPerPageDialog";
            this.ShowIcon = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnePDFPerPageDialog_FormClosing);
            this.Load += new System.EventHandler(this.OnePDFPerPageDialog_Load);
            this.Resize += new System.EventHandler(this.OnePDFPerPageDialog_Resize);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
