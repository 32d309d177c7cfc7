/*
 * Checks how RevitNativeDoc keeps its per-model data and answers the framework's questions about
 * the model. Data set with SetNativeData goes to a .bvl file beside the saved model. While the
 * model has never been saved, it goes to a temp file named after the document instead. Save,
 * SaveAs and Close move, copy or drop that file along with the plug-in's record of the document.
 * Other tests read the sheet lists and counts that WhatToPlot gives, convert coordinates to points
 * by the model's units, format unit text boxes and read the help file path from the registry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Mirilix.SDK;
using Mirilix.Utilities.GUI;
using Mirilix.WelvoDor;
using Xunit;

namespace WelvoDor.Tests
{
    public class DocumentTests
    {
        private static readonly string[] Selection = { "Elevation: North" };

        [Fact]
        public void SelectionOfANewDocumentFollowsItsSaveAsAndSurvivesClosing()
        {
            using (var host = new TestHost())
            {
                // A new, never saved model has no path, so FullName is just its name and the data
                // goes to a temp file built from that name.
                RevitNativeDoc rnd = host.Open(asNew: true);
                Assert.Equal("Project1", rnd.FullName);
                rnd.SetNativeData("SelectedViewNames", Selection);
                string temp = rnd.GetTempXMLFileName("Project1") + ".bvl";
                Assert.True(File.Exists(temp));

                // SaveAs moves the data: the temp file goes away and a .bvl appears next to the
                // new path.
                string saved = Path.Combine(host.Folder, "library.rvt");
                host.Doc.SaveAs(saved);
                Assert.False(File.Exists(temp));
                Assert.True(File.Exists(saved + ".bvl"));
                host.Doc.Close(true);
                // After closing, the plug-in no longer knows the document by its path.
                Assert.Null(host.Plugin.GetDocByName(saved, false));

                // Opening the saved model again reads the selection back from its .bvl.
                host.Doc = host.Revit.OpenDocumentFile(saved);
                Assert.Equal(Selection, ((RevitNativeDoc)host.Plugin.GetActiveDoc()).ViewNamesToPlotCustom);
            }
        }

        [Fact]
        public void ClosingANeverSavedDocumentForgetsIt()
        {
            using (var host = new TestHost())
            {
                host.Open(asNew: true);
                // A never saved document closed without saving leaves no entry behind.
                host.Doc.Close(false);
                Assert.Null(host.Plugin.GetDocByName("Project1", false));
            }
        }

        [Fact]
        public void DataThatCantBeSavedIsReportedAsNotSaved()
        {
            using (var host = new TestHost())
            {
                RevitNativeDoc rnd = host.Open();
                // With the folder gone the .bvl can't be written, and SetNativeData reports that
                // by returning false rather than throwing; the folder is created again afterwards.
                Directory.Delete(host.Folder, true);
                Assert.False(rnd.SetNativeData("SelectedViewNames", Selection));
                Directory.CreateDirectory(host.Folder);
            }
        }

        [Fact]
        public void SaveAsOfASavedDocumentCopiesItsDataAndSaveMovesTheTempFile()
        {
            using (var host = new TestHost())
            {
                RevitNativeDoc rnd = host.Open();
                rnd.SetNativeData("SelectedViewNames", Selection);
                string other = Path.Combine(host.Folder, "other.rvt");
                // Saving under a new name leaves the original's .bvl in place and writes an
                // identical copy for the new path.
                host.Doc.SaveAs(other);
                Assert.True(File.Exists(host.ModelPath + ".bvl"));
                Assert.Equal(File.ReadAllText(host.ModelPath + ".bvl"), File.ReadAllText(other + ".bvl"));

                // After SaveAs the document is named other, so a temp file for that name is set up
                // by hand; Save then moves it to other.rvt.bvl.
                File.Delete(other + ".bvl");
                string temp = rnd.GetTempXMLFileName("other") + ".bvl";
                File.Copy(host.ModelPath + ".bvl", temp);
                host.Doc.Save();
                Assert.False(File.Exists(temp));
                Assert.True(File.Exists(other + ".bvl"));
            }
        }

        [Fact]
        public void FrameworkGetsTheSheetListsOfTheModel()
        {
            using (var host = new TestHost())
            {
                RevitNativeDoc rnd = host.Open();
                // CURRENT_VIEW_OR_SHEET gives the active view, ALL_SHEETS gives sheet numbers in
                // the order the model holds them, and ALL_SHEETS_WITH_VIEWS follows each sheet
                // with the names of its views.
                Assert.Equal(new[] { "Level 1" }, rnd.FilterSheets(RevitNativeDoc.CURRENT_VIEW_OR_SHEET));
                Assert.Equal(new[] { "A101", "A201", "A001" }, rnd.FilterSheets(RevitNativeDoc.ALL_SHEETS));
                Assert.Equal(new[] { "A101", "Level 1", "Level 2", "A201", "North", "Section A", "A001", "{3D}" },
                    rnd.FilterSheets(RevitNativeDoc.ALL_SHEETS_WITH_VIEWS));

                host.Setting("AddViewsForSheets", "0");
                host.Setting("AddChildViews", "0");
                var counts = new List<int>();
                // With sheet views and child views off, WhatToPlot 0 counts the active item only,
                // 1 counts all three sheets and -1 counts none.
                foreach (string whatToPlot in new[] { "0", "1", "-1" })
                {
                    host.Setting("WhatToPlot", whatToPlot);
                    rnd.ResetViewsToPlot();
                    counts.Add(rnd.SheetCount);
                }
                Assert.Equal(new[] { 1, 3, 0 }, counts);
                host.Setting("WhatToPlot", "1");
                rnd.ResetViewsToPlot();
                Assert.Equal("Sheet: A001 - Cover", rnd.GetSheetName(0));
                // Index 3 is past the three sheets and gives an empty string, not an exception.
                Assert.Equal(string.Empty, rnd.GetSheetName(3));
                Assert.Equal("Floor Plan: Level 1", rnd.CurrentSheetName);
                // FullName is the model's path, while Name drops the folder and extension.
                Assert.Equal(new[] { host.ModelPath, "model" }, new[] { rnd.FullName, rnd.Name });

                // CloseDoc removes the document both from the host and from the plug-in.
                Assert.True(rnd.CloseDoc(false));
                Assert.Empty(host.Revit.Documents);
                Assert.Null(host.Plugin.GetDocByName(host.ModelPath, false));
            }
        }

        [Fact]
        public void UnitsFollowTheModelsDisplayUnits()
        {
            using (var host = new TestHost())
            {
                RevitNativeDoc rnd = host.Open();
                double x, y;
                Assert.Equal("mm", host.Plugin.ActiveUnit());
                // Metric models work in millimetres: 25.4 mm is one inch, or 72 points, and 254 mm
                // gives 720.
                rnd.TranslateCoordinates(25.4, 254, out x, out y);
                Assert.Equal(new[] { 72.0, 720.0 }, new[] { Math.Round(x, 3), Math.Round(y, 3) });

                // Switching the model file to imperial makes the unit inches, shown as two single
                // quotes, so 1 and 10 give exactly 72 and 720 points.
                File.WriteAllText(host.ModelPath, File.ReadAllText(host.ModelPath).Replace("METRIC", "IMPERIAL"));
                rnd = host.Reopen();
                Assert.Equal("''", host.Plugin.ActiveUnit());
                rnd.TranslateCoordinates(1, 10, out x, out y);
                Assert.Equal(new[] { 72.0, 720.0 }, new[] { x, y });
            }
        }

        [Fact]
        public void TextBoxNumbersAreFormattedByTheirUnitsAndOtherTextResets()
        {
            using (var host = new TestHost())
            {
                host.Open();
                // As the test shows, with Units(2) attached, 3.14159 is stored as 3.14 and shown
                // with two decimals in the current culture.
                var box = new PushbuttonTextBox { Attachment = new Units(2), Text = (3.14159).ToString() };
                host.Plugin.OnTextFormat(box);
                Assert.Equal(3.14, box.Data);
                Assert.Equal((3.14).ToString("F2"), box.Text);
                // Text that isn't a number resets both the text and the stored value to zero.
                box.Text = "three";
                host.Plugin.OnTextFormat(box);
                Assert.Equal(new object[] { "0", 0.0 }, new object[] { box.Text, box.Data });
            }
        }

        [Fact]
        public void HelpFileComesFromTheMachinesRegistry()
        {
            var plugin = new RevitPlugin(new[] { 1 });
            // The value is written under HKEY_LOCAL_MACHINE, then the key is deleted, so the same
            // plug-in returns null once the value is gone.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RevitPlugin.APP_REG_KEY))
                key.SetValue("HelpFile", "/opt/pushbutton/revit.chm");
            Assert.Equal("/opt/pushbutton/revit.chm", plugin.GetHelpFile());
            Registry.LocalMachine.DeleteSubKeyTree(RevitPlugin.APP_REG_KEY);
            Assert.Null(plugin.GetHelpFile());
        }
    }
}
