/*
 * Checks the page setup a RevitNativeDoc uses when plotting, in the three kinds named by
 * pbPageSetupTypeEnu. The native kind is read from the model's print settings, the custom kind is
 * saved with the document's data, and the global kind is saved by name in a shared XML file. Each
 * test sets values through the model's PrintParameters or through APageSetup's Set, Save and
 * Initialize. It then reads them back as strings, or prints all sheets and reads the page sizes
 * with pdfinfo. Paper sizes in the setup are held in tenths of a millimetre, and margins are held
 * in millimetres even for an imperial model.
 */
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Mirilix.SDK;
using Mirilix.WelvoDor;
using Xunit;

namespace WelvoDor.Tests
{
    public class PageSetupTests
    {
        private static TestHost Host()
        {
            return TestHost.Opened("WhatToPlot=1", "AddViewsForSheets=0", "OpenInViewer=0");
        }

        /// <summary>
        /// Plots every sheet and returns pdfinfo's report on pages 1 to 3, whose lines give each
        /// page's size in points.
        /// </summary>
        private static string PageSizes(TestHost host, RevitNativeDoc rnd)
        {
            rnd.ResetViewsToPlot();
            string pdf = Path.Combine(host.Folder, "sizes.pdf");
            int result;
            Assert.Equal(pbSaveAsResultEnu.SaveAsResultSuccess, host.Plot(rnd, pdf, out result));
            return TestHost.Run("pdfinfo", "-f 1 -l 3 \"" + pdf + "\"");
        }

        [Fact]
        public void NativeSetupPrintsEachSheetOnTheFormItsTitleBlockFits()
        {
            using (TestHost host = Host())
            {
                var rnd = (RevitNativeDoc)host.Plugin.GetActiveDoc();
                // Initialize with kePageSetupNone takes the model's own setup, under which each
                // sheet is printed on the paper its title block fits.
                Assert.True(rnd.PageSetup.Initialize(rnd, pbPageSetupTypeEnu.kePageSetupNone));
                string sizes = PageSizes(host, rnd);
                Assert.Matches(@"Page +1 size: +1190.55 x 841.89 pts", sizes);   // A001: A3 title block, landscape
                Assert.Matches(@"Page +2 size: +2383.94 x 1683.78 pts", sizes);  // A101: A1 landscape
                Assert.Matches(@"Page +3 size: +1683.78 x 1190.55 pts", sizes);  // A201: A2 landscape
            }
        }

        [Fact]
        public void NativeSetupIsReadFromRevitsPrintSetting()
        {
            using (TestHost host = Host())
            {
                var rnd = (RevitNativeDoc)host.Plugin.GetActiveDoc();
                PrintManager printManager = host.Doc.PrintManager;
                PrintParameters native = printManager.PrintSetup.CurrentPrintSetting.PrintParameters;
                // The native setting is changed through the model's print manager; the plug-in's
                // setup must read these values, not its own defaults.
                native.PaperSize = printManager.PaperSizes.First(p => p.Name == "A3");
                native.PageOrientation = PageOrientationType.Landscape;
                native.ZoomType = ZoomType.Zoom;
                native.Zoom = 50;
                native.ColorDepth = ColorDepthType.GrayScale;
                native.HideScopeBoxes = true;

                APageSetup setup = rnd.PageSetup;
                Assert.True(setup.Initialize(rnd, pbPageSetupTypeEnu.kePageSetupNone));
                // Values come back as strings: A3 as 2970 by 4200, which is 297 x 420 mm in
                // tenths; landscape as 1, zoom type as 1, grey scale as 2 and hidden scope boxes
                // as 1. UsePageSetup 0 marks the native kind.
                Assert.Equal(new[] { "A3", "2970", "4200", "1", "1", "50", "2", "1" },
                    new[] { "MediaName", "PaperWidth", "PaperHeight", "PageOrientation", "ZoomType", "Zoom", "ColorDepth", "HideScopeBoxes" }
                    .Select(setup.GetString));
                Assert.Equal("0", setup.GetString("UsePageSetup"));
            }
        }

        [Fact]
        public void NativeUserDefinedMarginsAreKeptInMillimetresAndPrintedUnchanged()
        {
            using (TestHost host = Host())
            {
                // The model is made imperial, so the native margins below are in inches.
                File.WriteAllText(host.ModelPath, File.ReadAllText(host.ModelPath).Replace("METRIC", "IMPERIAL"));
                var rnd = host.Reopen();
                PrintParameters native = host.Doc.PrintManager.PrintSetup.CurrentPrintSetting.PrintParameters;
                native.PaperPlacement = PaperPlacementType.Margins;
                native.MarginType = MarginType.UserDefinedMargins;
                native.UserDefinedMarginX = 0.5;
                native.UserDefinedMarginY = 0.25;

                Assert.True(rnd.PageSetup.Initialize(rnd, pbPageSetupTypeEnu.kePageSetupNone));
                // 0.5 and 0.25 inches are kept as 12.700 and 6.350 mm, times 25.4, with three
                // decimals.
                Assert.Equal(new[] { "2", "12.700", "6.350" },
                    new[] { "MarginType", "UserDefinedMarginX", "UserDefinedMarginY" }.Select(rnd.PageSetup.GetString));
                PageSizes(host, rnd);
                // Printing must leave the model's own margins at their inch values.
                Assert.Equal(new[] { 0.5, 0.25 }, new[] { native.UserDefinedMarginX, native.UserDefinedMarginY });
            }
        }

        [Fact]
        public void CustomSetupIsKeptInTheBvlAndAppliedWhenPrinting()
        {
            using (TestHost host = Host())
            {
                var rnd = (RevitNativeDoc)host.Plugin.GetActiveDoc();
                APageSetup setup = rnd.PageSetup;
                // UsePageSetup 1 picks the custom kind. Save writes it into the document's data as
                // SelectedPageSetup and PageSetup entries, with the media name at index 19 of the
                // latter.
                setup.Set("UsePageSetup", "1");
                setup.Set("MediaName", "A4");
                setup.Set("PageOrientation", "0");
                Assert.True(setup.Save(rnd));
                Assert.Equal("1", rnd.GetNativeData("SelectedPageSetup")[0]);
                Assert.Equal("A4", rnd.GetNativeData("PageSetup")[19]);

                // After reopening, the custom setup is read back; Restore throws away the unsaved
                // change to A0 and returns to the saved A4.
                rnd = host.Reopen();
                Assert.Equal(pbPageSetupTypeEnu.kePageSetupCustom, rnd.PageSetup.PageSetupType);
                Assert.Equal("A4", rnd.PageSetup.GetString("MediaName"));
                rnd.PageSetup.Set("MediaName", "A0");
                rnd.PageSetup.Restore();
                Assert.Equal("A4", rnd.PageSetup.GetString("MediaName"));
                // A4 with PageOrientation 0 prints all three pages portrait at 595.28 x 841.89
                // points, in place of each sheet's title block size.
                Assert.Equal(3, Regex(PageSizes(host, rnd), @"size: +595.28 x 841.89 pts"));
            }
        }

        private static int Regex(string text, string pattern)
        {
            return System.Text.RegularExpressions.Regex.Matches(text, pattern).Count;
        }

        [Fact]
        public void GlobalSetupIsKeptInTheXmlFileAndMissingFallsBackToNative()
        {
            using (TestHost host = Host())
            {
                var rnd = (RevitNativeDoc)host.Plugin.GetActiveDoc();
                APageSetup setup = rnd.PageSetup;
                // UsePageSetup 2 picks a global setup under the name given; Save writes it to
                // Revit.plugin.xml in the product's program data folder.
                setup.Set("UsePageSetup", "2");
                setup.Set("GlobalPageSetupSelected", "Office A3");
                setup.Set("MediaName", "A3");
                Assert.True(setup.Save(rnd));
                Assert.Contains("Office A3", File.ReadAllText(Path.Combine(Mirilix.Core.Utilities.Win32Util.ProgramDataProductFolder, "Revit.plugin.xml")));

                rnd = host.Reopen();
                Assert.Equal(pbPageSetupTypeEnu.kePageSetupGlobal, rnd.PageSetup.PageSetupType);
                Assert.Equal(new[] { "2", "Office A3", "A3" },
                    new[] { "UsePageSetup", "GlobalPageSetupSelected", "MediaName" }.Select(rnd.PageSetup.GetString));
                // InitalizeGlobal fails for a name the XML file doesn't hold and succeeds for the
                // saved one.
                Assert.False(rnd.PageSetup.InitalizeGlobal(rnd, "Drawing Office"));
                Assert.True(rnd.PageSetup.InitalizeGlobal(rnd, "Office A3"));

                // The document now points at a global setup that doesn't exist and the XML file is
                // deleted; on reopening, the setup falls back to native (0) with Letter as its
                // paper.
                rnd.SetNativeData("SelectedPageSetup", new[] { "2", "Drawing Office" });
                File.Delete(Path.Combine(Mirilix.Core.Utilities.Win32Util.ProgramDataProductFolder, "Revit.plugin.xml"));
                rnd = host.Reopen();
                Assert.Equal(new[] { "0", "Letter" }, new[] { "UsePageSetup", "MediaName" }.Select(rnd.PageSetup.GetString));
            }
        }

        [Fact]
        public void DefaultsComeFromTheCodeAndTitleBlocksMatchTheNearestForm()
        {
            using (TestHost host = Host())
            {
                var rnd = (RevitNativeDoc)host.Plugin.GetActiveDoc();
                // With no SelectedPageSetup stored, a document starts with the global kind.
                Assert.Null(rnd.GetNativeData("SelectedPageSetup"));
                Assert.Equal(pbPageSetupTypeEnu.kePageSetupGlobal, rnd.PageSetup.PageSetupType);
                // LoadDefaultGlobalPageSetup fills in values built into the code, such as zoom 100
                // and media name Default.
                Assert.True(rnd.PageSetup.LoadDefaultGlobalPageSetup());
                Assert.Equal(new[] { "1", "100", "2", "Default" },
                    new[] { "PageOrientation", "Zoom", "RasterQuality", "MediaName" }.Select(rnd.PageSetup.GetString));

                var setup = (RevitPageSetup)rnd.PageSetup;
                // MediaFromPaperSize takes width and height in tenths of a millimetre in either
                // order. Both 8410 x 5940 and 5940 x 8410 are A1, and 4320 x 2790 is nearest to
                // Tabloid. A square 5000 x 5000 matches no form and gives an empty string.
                Assert.Equal("A1", setup.MediaFromPaperSize(8410, 5940));
                Assert.Equal("A1", setup.MediaFromPaperSize(5940, 8410));
                Assert.Equal("Tabloid", setup.MediaFromPaperSize(4320, 2790));
                Assert.Equal("", setup.MediaFromPaperSize(5000, 5000));
            }
        }
    }
}
