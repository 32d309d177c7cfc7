/*
 * Drives the one-PDF-per-sheet dialog as a user would, without going through ConvertToPDF. Show
 * builds the dialog from the sheet list that the current settings give, then pumps window messages
 * so it fills its file list. Click and reflection on the private key handlers take the place of
 * user input, and private controls are read through TestHost.Field. The tests check the file names
 * built from the naming options, the writing of one single-page PDF per sheet, and how existing
 * files are flagged. They also check which characters the prefix and suffix refuse, and that the
 * options and OpenInViewer are saved or put back when the dialog closes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Mirilix.WelvoDor;
using Mirilix.WelvoDor.Properties;
using Xunit;

namespace WelvoDor.Tests
{
    public class OnePdfPerSheetTests
    {
        // As ConvertToPDF opens it behind the licence check, with the output file and GetSheetsToPlot's list.
        private static OnePDFPerPageDialog Show(TestHost host, string output)
        {
            var rnd = (RevitNativeDoc)host.Plugin.GetActiveDoc();
            rnd.ResetViewsToPlot();
            var dialog = new OnePDFPerPageDialog(output, host.Plugin.GetSheetsToPlot(), host.Plugin, IntPtr.Zero);
            dialog.Show();
            // DoEvents lets the shown dialog handle its pending messages before the test reads its
            // controls.
            Application.DoEvents();
            return dialog;
        }

        // A user's click on a check box: it toggles, then raises Click.
        private static void Click(CheckBox box)
        {
            // OnClick is protected, so reflection calls it on the instance.
            typeof(CheckBox).GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(box, new object[] { EventArgs.Empty });
        }

        private static TestHost Host()
        {
            // All naming options start off except the file name, and OpenInViewer starts on so the
            // dialog's change to it can be seen.
            return TestHost.Opened("WhatToPlot=1", "AddViewsForSheets=0", "OpenInViewer=1", "PDFPerPageUseFilename=1",
                "PDFPerPageSheetNumberOnly=0", "PDFPerPageRemoveSheetPrefix=0", "PDFPerPagePageSuffix=0");
        }

        [Fact]
        public void StartWritesOnePdfPerSheetThenTheyShowAsExisting()
        {
            using (TestHost host = Host())
            {
                string folder = Path.Combine(host.Folder, "out");
                OnePDFPerPageDialog dialog = Show(host, Path.Combine(folder, "model.pdf"));
                // While the dialog is open, opening in the viewer is switched off; closing it puts
                // back the earlier value.
                Assert.Equal("0", host.Plugin.GlobalConversionSettings.GetString("OpenInViewer"));
                var list = TestHost.Field<ListView>(dialog, "listFileList");
                // Each name joins the output file's name and the sheet's display name, with the
                // colon turned into a hyphen, inside the output folder.
                string[] expected = { folder + "\\model - Sheet- A001 - Cover.pdf", folder + "\\model - Sheet- A101 - Floor Plans.pdf",
                    folder + "\\model - Sheet- A201 - Elevations and Sections.pdf" };
                Assert.Equal(expected, TestHost.Texts(list));

                var status = TestHost.Field<Label>(dialog, "labelOverwrite");
                // Start writes the files while the dialog keeps running, so the test pumps
                // messages until the status reads success, giving up after 60 seconds.
                TestHost.Field<Button>(dialog, "buttonStart").PerformClick();
                var clock = Stopwatch.StartNew();
                while (status.Text != Resources.strSuccess && clock.Elapsed.TotalSeconds < 60)
                    Application.DoEvents();
                Assert.Equal(Resources.strSuccess, status.Text);
                foreach (string pdf in expected)
                    Assert.Matches(@"Pages:\s+1\n", TestHost.Run("pdfinfo", "\"" + pdf + "\""));
                dialog.Close();
                Assert.Equal("1", host.Plugin.GlobalConversionSettings.GetString("OpenInViewer"));

                // Shown again for the same output, every file already exists, so all items turn
                // red and the label warns about existing files.
                dialog = Show(host, Path.Combine(folder, "model.pdf"));
                list = TestHost.Field<ListView>(dialog, "listFileList");
                Assert.All(list.Items.Cast<ListViewItem>(), i => Assert.Equal(System.Drawing.Color.Red, i.ForeColor));
                Assert.Equal(Resources.strExistingFiles, TestHost.Field<Label>(dialog, "labelOverwrite").Text);
                dialog.Close();
            }
        }

        [Fact]
        public void FileNamesFollowTheChosenRulesAndAreRemembered()
        {
            using (TestHost host = Host())
            {
                OnePDFPerPageDialog dialog = Show(host, "/pdf/model.pdf");
                var list = TestHost.Field<ListView>(dialog, "listFileList");

                // Sheet number only shortens the name to "model - A101" and disables removing the
                // sheet prefix; a second click turns the option off again.
                Click(TestHost.Field<CheckBox>(dialog, "checkBoxSheetNumberOnly"));
                // A backslash is added before the file name even when the folder was given with
                // slashes.
                Assert.Equal("/pdf\\model - A101.pdf", TestHost.Texts(list)[1]);
                Assert.False(TestHost.Field<CheckBox>(dialog, "checkBoxRemoveSheetPrefix").Enabled);
                Click(TestHost.Field<CheckBox>(dialog, "checkBoxSheetNumberOnly"));

                // Removing the prefix drops "Sheet: " and clearing the file name option drops
                // "model - ". The prefix and suffix then go before and after the name, and a
                // prefix ending in a backslash becomes a subfolder.
                Click(TestHost.Field<CheckBox>(dialog, "checkBoxRemoveSheetPrefix"));
                Click(TestHost.Field<CheckBox>(dialog, "checkBoxFileName"));
                TestHost.Field<TextBox>(dialog, "textBoxPrefix").Text = "Issue\\";
                TestHost.Field<TextBox>(dialog, "textBoxSuffix").Text = " rev B";
                Assert.Equal("/pdf\\Issue\\A101 - Floor Plans rev B.pdf", TestHost.Texts(list)[1]);

                // Page numbering replaces the sheet name with the page's position, so the second
                // sheet becomes "page 2".
                TestHost.Field<RadioButton>(dialog, "radioButtonPageNumber").PerformClick();
                Assert.Equal("/pdf\\Issue\\page 2 rev B.pdf", TestHost.Texts(list)[1]);
                dialog.Close();

                // The choices are saved to the global settings when the dialog closes: file name
                // off, sheet number only off, prefix removal on and page suffix on.
                var settings = host.Plugin.GlobalConversionSettings;
                Assert.Equal(new[] { "0", "0", "1", "1" }, new[] { "PDFPerPageUseFilename", "PDFPerPageSheetNumberOnly",
                    "PDFPerPageRemoveSheetPrefix", "PDFPerPagePageSuffix" }.Select(settings.GetString));
            }
        }

        [Fact]
        public void PrefixAndSuffixRefuseWhatAFileNameCantHold()
        {
            using (TestHost host = Host())
            {
                OnePDFPerPageDialog dialog = Show(host, "/pdf/model.pdf");
                var prefix = TestHost.Field<TextBox>(dialog, "textBoxPrefix");
                // Calls a private key handler with one character and reports whether it set
                // Handled, which is how a key is refused.
                Func<string, TextBox, char, bool> refused = (handler, box, key) =>
                {
                    var args = new KeyPressEventArgs(key);
                    typeof(OnePDFPerPageDialog).GetMethod(handler, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                        .Invoke(dialog, new object[] { box, args });
                    return args.Handled;
                };
                Assert.All("\"*/:<>?|", c => Assert.True(refused("textBoxPrefix_KeyPress", prefix, c)));
                // A backslash is refused in an empty prefix and right after another backslash, but
                // allowed after text, so a prefix can't start with one or hold two in a row.
                Assert.True(refused("textBoxPrefix_KeyPress", prefix, '\\'));
                prefix.Text = "Issue";
                Assert.False(refused("textBoxPrefix_KeyPress", prefix, '\\'));
                prefix.Text = "Issue\\";
                Assert.True(refused("textBoxPrefix_KeyPress", prefix, '\\'));
                Assert.False(refused("textBoxPrefix_KeyPress", prefix, 'a'));

                var suffix = TestHost.Field<TextBox>(dialog, "textBoxSuffix");
                // The suffix refuses the same characters and the backslash as well, while ordinary
                // characters such as '-' pass.
                Assert.All("\"*/:<>?|\\", c => Assert.True(refused("textBoxSuffix_KeyPress", suffix, c)));
                Assert.False(refused("textBoxSuffix_KeyPress", suffix, '-'));
                dialog.Close();
            }
        }
    }
}
