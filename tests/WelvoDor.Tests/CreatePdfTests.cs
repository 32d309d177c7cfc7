/*
 * Runs the plug-in's PDF conversion end to end against a test host that opens a model, and checks
 * the files it writes with the pdfinfo and pdftotext tools. Each test builds a host with
 * conversion settings. It then lets the active RevitNativeDoc fill its list of views to plot
 * through ResetViewsToPlot, or sets that list by hand, and calls Plot, checking both the returned
 * pbSaveAsResultEnu and the out result code. The settings under test decide which sheets are
 * plotted, their order, and whether page labels and document properties are written. Further cases
 * cover a view that can't be found, a closed document and a cancel from the progress window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Mirilix.Core.Utilities.GUI;
using Mirilix.SDK;
using Mirilix.Utilities.GUI;
using Mirilix.WelvoDor;
using Xunit;

namespace WelvoDor.Tests
{
    public class CreatePdfTests
    {
        /// <summary>
        /// Opens the test model with the given WhatToPlot and the other settings fixed: no viewer,
        /// no views added for sheets, sheet names as page labels and file properties carried over;
        /// single tests switch settings after this.
        /// </summary>
        private static TestHost Host(string whatToPlot)
        {
            return TestHost.Opened("WhatToPlot=" + whatToPlot, "OpenInViewer=0", "AddViewsForSheets=0", "LayoutAsPageLabel=1", "TransferFileProperties=1");
        }

        [Fact]
        public void AllSheetsMakeOnePdfInSheetNameOrder()
        {
            using (TestHost host = Host("1"))
            {
                var rnd = (RevitNativeDoc)host.Plugin.GetActiveDoc();
                // ResetViewsToPlot rebuilds the view lists from the current settings; with
                // WhatToPlot=1 that gives the model's three sheets.
                rnd.ResetViewsToPlot();
                Assert.Equal(3, host.Plugin.GetSheetsToPlot().Length);
                string pdf = Path.Combine(host.Folder, "model.pdf");
                int result;
                // Success is the returned enum; result is a separate code, 0 here because nothing
                // failed.
                Assert.Equal(pbSaveAsResultEnu.SaveAsResultSuccess, host.Plot(rnd, pdf, out result));
                Assert.Equal(0, result);

                // Three pages means one per sheet, and the Client custom property shows that
                // TransferFileProperties copied the model's properties into the PDF.
                Assert.Matches(@"Pages:\s+3\n", TestHost.Run("pdfinfo", "\"" + pdf + "\""));
                Assert.Matches(@"Client:\s+City of Riverside\n", TestHost.Run("pdfinfo", "-custom \"" + pdf + "\""));
                // The page label is read straight from the raw PDF text: with LayoutAsPageLabel=1
                // the first page carries the sheet's display name.
                Assert.Contains("/P(Sheet: A001 - Cover)", File.ReadAllText(pdf));
                string text = TestHost.Run("pdftotext", "\"" + pdf + "\" -");
                // pdftotext keeps page order, so the titles' positions prove the pages run A001,
                // A101, A201 by sheet number, not in the order the model holds the sheets (A101,
                // A201, A001).
                Assert.True(text.IndexOf("Cover") < text.IndexOf("Floor Plans") && text.IndexOf("Floor Plans") < text.IndexOf("Elevations"));
            }
        }

        [Fact]
        public void CustomSelectionPrintsJustTheChosenViewsWithoutLabelsOrPropertiesWhenOff()
        {
            using (TestHost host = Host("4"))
            {
                // Both options are turned off before reopening so that the absence of page labels
                // and properties can be checked.
                host.Setting("LayoutAsPageLabel", "0");
                host.Setting("TransferFileProperties", "0");
                ((RevitNativeDoc)host.Plugin.GetActiveDoc()).SetNativeData("SelectedViewNames", new[] { "Elevation: North", "FloorPlan: Level 2" });
                // Reopening reads the stored SelectedViewNames back into ViewNamesToPlotCustom;
                // the next lines copy the custom lists into the lists that plotting uses.
                RevitNativeDoc rnd = host.Reopen();
                // ConvertToPDF's Custom branch
                rnd.ViewsToPlot = rnd.ViewsToPlotCustom;
                rnd.ViewNamesToPlot = rnd.ViewNamesToPlotCustom;
                string pdf = Path.Combine(host.Folder, "custom.pdf");
                int result;
                Assert.Equal(pbSaveAsResultEnu.SaveAsResultSuccess, host.Plot(rnd, pdf, out result));

                Assert.Matches(@"Pages:\s+2\n", TestHost.Run("pdfinfo", "\"" + pdf + "\""));
                Assert.DoesNotContain("Client", TestHost.Run("pdfinfo", "-custom \"" + pdf + "\""));
                Assert.DoesNotContain("/PageLabels", File.ReadAllText(pdf));
                string text = TestHost.Run("pdftotext", "\"" + pdf + "\" -");
                // Level 2 comes out before North even though the selection was stored the other
                // way round.
                Assert.True(text.IndexOf("Level 2") < text.IndexOf("North"));
                // Level 1 sits on the same sheet as Level 2 but wasn't chosen, so it must not be
                // printed.
                Assert.DoesNotContain("Level 1", text);
            }
        }

        [Fact]
        public void SheetsToPlotFollowWhatToPlot()
        {
            using (var host = new TestHost())
            {
                // Moves the active flag onto the element with width="841" before the model is
                // opened, which makes the A101 sheet the active item; WhatToPlot=0 then plots only
                // that sheet.
                File.WriteAllText(host.ModelPath, File.ReadAllText(host.ModelPath)
                    .Replace(" active=\"true\"", "").Replace("width=\"841\"", "active=\"true\" width=\"841\""));
                RevitNativeDoc rnd = host.Open();
                host.Setting("WhatToPlot", "0");
                host.Setting("AddChildViews", "1");
                // AddChildViews=1 follows the active sheet with the views placed on it; 0 leaves
                // the sheet alone.
                Assert.Equal(new[] { "DrawingSheet: A101 - Floor Plans", "FloorPlan: Level 1", "FloorPlan: Level 2" }, host.Plugin.GetSheetsToPlot());
                host.Setting("AddChildViews", "0");
                Assert.Equal(new[] { "DrawingSheet: A101 - Floor Plans" }, host.Plugin.GetSheetsToPlot());

                host.Setting("WhatToPlot", "1");
                host.Setting("AddViewsForSheets", "1");
                rnd.ResetViewsToPlot();
                // With AddViewsForSheets=1 each sheet, in sheet number order, is followed by its
                // own views, A001's being the 3D view.
                Assert.Equal(new[] { "DrawingSheet: A001 - Cover", "ThreeD: {3D}", "DrawingSheet: A101 - Floor Plans", "FloorPlan: Level 1",
                    "FloorPlan: Level 2", "DrawingSheet: A201 - Elevations and Sections", "Elevation: North", "Section: Section A" },
                    host.Plugin.GetSheetsToPlot());

                host.Setting("WhatToPlot", "4");
                rnd.ResetViewsToPlot();
                // With WhatToPlot=4 the list is the custom selection as it stands, here set after
                // the reset.
                rnd.ViewNamesToPlotCustom = new[] { "Section: Section A" };
                Assert.Equal(new[] { "Section: Section A" }, host.Plugin.GetSheetsToPlot());
                host.Setting("AddViewsForSheets", "0");
            }
        }

        [Fact]
        public void AViewNotFoundIsReportedAndSkippedAndNoPagesMakeNoPdf()
        {
            using (TestHost host = Host("4"))
            {
                var rnd = (RevitNativeDoc)host.Plugin.GetActiveDoc();
                // An empty view list with one name that matches no view in the model.
                rnd.ViewsToPlot = new List<Autodesk.Revit.DB.View>();
                rnd.ViewNamesToPlot = new[] { "FloorPlan: Demolished" };
                string pdf = Path.Combine(host.Folder, "none.pdf");
                int result;
                // Nothing could be printed, so the result is NoPsFiles, the code stays 0 and no
                // PDF file is created.
                Assert.Equal(pbSaveAsResultEnu.SaveAsResultNoPsFiles, host.Plot(rnd, pdf, out result));
                Assert.Equal(0, result);
                // The missing name is recorded in the plug-in's private list in its display form,
                // with "Floor Plan" written as two words.
                Assert.Equal(new[] { "Floor Plan: Demolished" }, TestHost.Field<List<string>>(host.Plugin, "m_ViewsNotFound"));
                Assert.False(File.Exists(pdf));
            }
        }

        [Fact]
        public void AFailureWhilePlottingIsAFailureCodeNotACancel()
        {
            using (TestHost host = Host("1"))
            {
                // With the document closed and no RevitNativeDoc passed, plotting fails inside;
                // the code must be RIP_EXCEPTION rather than the APP_KILLED that a cancel gives.
                host.Doc.Close(false);
                int result;
                host.Plot(null, Path.Combine(host.Folder, "closed.pdf"), out result);
                Assert.Equal((int)VersantRipResult.RIP_EXCEPTION, result);
            }
        }

        /// <summary>
        /// A progress window that asks to abort from the start; Steps counts SetText calls and
        /// Result receives the code that plotting ends with.
        /// </summary>
        private class AbortingProgress : Form, IProgressCallback
        {
            public int Steps;
            public void Begin(int pMinimum, int pMaximum) { }
            public void SetText(string pText) { Steps++; }
            public void StepTo(double pValue) { }
            void IProgressCallback.End() { }
            public bool IsAborting { get { return true; } }
            public int Result { get; set; }
        }

        [Fact]
        public void CancelStopsAfterThePageInHandAsUserCancelled()
        {
            using (TestHost host = Host("1"))
            using (var progress = new AbortingProgress())
            {
                var rnd = (RevitNativeDoc)host.Plugin.GetActiveDoc();
                rnd.ResetViewsToPlot();
                // DoProcessPlotSheets is called directly, so the output document and job options
                // it uses are put into the plug-in's private fields first.
                var pubDoc = new PubDoc(false);
                TestHost.SetField(host.Plugin, "m_oPubDoc", pubDoc);
                TestHost.SetField(host.Plugin, "m_oJobOpts", new JobOpts());
                // Reading Handle makes the form create its window before plotting begins.
                Assert.NotEqual(IntPtr.Zero, progress.Handle);
                host.Plugin.DoProcessPlotSheets(progress);
                Assert.Equal((int)VersantRipResult.APP_KILLED, progress.Result);
                // Although abort is asked for at once, the page already begun is finished: one
                // page ends up in the output document.
                Assert.Equal(1, pubDoc.GetPageCount());
            }
        }
    }
}
