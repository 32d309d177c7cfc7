using System.IO;
using System.Linq;
using System.Windows.Forms;
using Mirilix.WelvoDor;
using Xunit;

namespace WelvoDor.Tests
{
    public class SelectViewsTests
    {
        // As RevitPlugin.ShowSelectViewsDialog builds the dialog; shown without waiting on it.
        private static SelectViewsDialog Show(RevitNativeDoc rnd)
        {
            var sel = new SelectViewsDialog(rnd.SelectedViewTypes, rnd);
            sel.SelectedViewNames = rnd.ViewNamesToPlotCustom;
            sel.RevitNativeDoc = rnd;
            sel.GenerateTree();
            sel.Show();
            Application.DoEvents();
            return sel;
        }

        private static void Ok(RevitNativeDoc rnd, SelectViewsDialog sel)
        {
            TestHost.Field<Button>(sel, "buttonOK").PerformClick();
            rnd.SelectedViewTypes = sel.SelectedViewTypes;
            rnd.ViewNamesToPlotCustom = sel.SelectedViewNames;
            sel.Close();
        }

        [Fact]
        public void SelectionSavedWithOkComesBackCheckedOnReopen()
        {
            using (var host = new TestHost())
            {
                RevitNativeDoc rnd = host.Open();
                SelectViewsDialog sel = Show(rnd);
                var list = TestHost.Field<ListView>(sel, "listViewSelectedViewsSheets");
                Assert.Equal(11, list.Items.Count);
                Assert.Contains("Sheet: A101 - Floor Plans", TestHost.Texts(list));
                Assert.DoesNotContain("Report: Model Report", TestHost.Texts(list));
                list.Items["DrawingSheet: A101 - Floor Plans"].Checked = true;
                list.Items["FloorPlan: Level 1"].Checked = true;
                Ok(rnd, sel);
                Assert.True(File.Exists(host.ModelPath + ".bvl"));

                RevitNativeDoc reopened = host.Reopen();
                Assert.Equal(new[] { "DrawingSheet: A101 - Floor Plans", "FloorPlan: Level 1" }, reopened.ViewNamesToPlotCustom);
                sel = Show(reopened);
                Assert.Equal(new[] { "Sheet: A101 - Floor Plans", "Floor Plan: Level 1" },
                    TestHost.Texts(TestHost.Field<ListView>(sel, "listViewSelectedViewsSheets"), true));
                sel.Close();
            }
        }
    }
}
