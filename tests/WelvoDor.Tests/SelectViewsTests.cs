/*
 * Drives the view-selection dialog through its own controls, reached by reflection with
 * TestHost.Field, and checks what ends up on the native document and what comes back after the
 * model is closed and reopened. Show builds and displays the dialog from a document's saved view
 * types and names. Ok presses OK, copies the dialog's choices onto the document and closes it. The
 * counts assume the sample model lists 11 views when every view type is on, three of them sheets.
 */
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
            // SelectedViewNames is assigned before GenerateTree, and the reopen test relies on
            // that to see the saved names come back checked.
            var sel = new SelectViewsDialog(rnd.SelectedViewTypes, rnd);
            sel.SelectedViewNames = rnd.ViewNamesToPlotCustom;
            sel.RevitNativeDoc = rnd;
            sel.GenerateTree();
            sel.Show();
            // No modal loop runs, so pending window messages are pumped once before the test reads
            // or clicks any control.
            Application.DoEvents();
            return sel;
        }

        private static void Ok(RevitNativeDoc rnd, SelectViewsDialog sel)
        {
            // OK is clicked first so the dialog's properties hold whatever its handler leaves
            // before they are read back.
            TestHost.Field<Button>(sel, "buttonOK").PerformClick();
            // Copying the choices onto the document is the caller's step, and assertions on rnd
            // after Ok depend on it.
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
                // Items are keyed by the internal type name ("DrawingSheet: …") but show a display
                // name ("Sheet: …"). Report views are not listed at all.
                Assert.Equal(11, list.Items.Count);
                Assert.Contains("Sheet: A101 - Floor Plans", TestHost.Texts(list));
                Assert.DoesNotContain("Report: Model Report", TestHost.Texts(list));
                list.Items["DrawingSheet: A101 - Floor Plans"].Checked = true;
                list.Items["FloorPlan: Level 1"].Checked = true;
                Ok(rnd, sel);
                // Saving with OK writes a ".bvl" file beside the model, and that file is what a
                // reopen reads.
                Assert.True(File.Exists(host.ModelPath + ".bvl"));

                RevitNativeDoc reopened = host.Reopen();
                // Stored names use the item keys, not the displayed text.
                Assert.Equal(new[] { "DrawingSheet: A101 - Floor Plans", "FloorPlan: Level 1" }, reopened.ViewNamesToPlotCustom);
                sel = Show(reopened);
                // After reopening, the stored keys come back as checked items with their display
                // text.
                Assert.Equal(new[] { "Sheet: A101 - Floor Plans", "Floor Plan: Level 1" },
                    TestHost.Texts(TestHost.Field<ListView>(sel, "listViewSelectedViewsSheets"), true));
                sel.Close();
            }
        }
            [Fact]
        public void ViewTypesFilterTheListAndCheckAllOrNone()
        {
            using (var host = new TestHost())
            {
                SelectViewsDialog sel = Show(host.Open());
                var list = TestHost.Field<ListView>(sel, "listViewSelectedViewsSheets");
                var types = TestHost.Field<ListView>(sel, "listViewTypes");

                types.Items["DrawingSheet"].Checked = false;
                // Turning off the sheet type removes its three items: 11 − 3 = 8.
                Assert.Equal(8, list.Items.Count);
                Assert.DoesNotContain(TestHost.Texts(list), t => t.StartsWith("Sheet:"));

                // The type-level None and All buttons rebuild the item list, from empty back to
                // all 11.
                TestHost.Field<Button>(sel, "buttonCheckNoneViewType").PerformClick();
                Assert.Empty(list.Items);
                TestHost.Field<Button>(sel, "buttonCheckAllViewType").PerformClick();
                Assert.Equal(11, list.Items.Count);

                // These buttons change only the item checks and leave the type filter alone.
                TestHost.Field<Button>(sel, "buttonCheckAll").PerformClick();
                Assert.Equal(11, TestHost.Texts(list, true).Length);
                TestHost.Field<Button>(sel, "buttonCheckNone").PerformClick();
                Assert.Empty(TestHost.Texts(list, true));
                sel.Close();
            }
        }

        [Fact]
        public void ChoosingAViewSetShowsItsSelectionAndDeleteDropsIt()
        {
            using (var host = new TestHost())
            {
                RevitNativeDoc rnd = host.Open();
                // View sets live in native data: the set names under "ViewSetList", and each set's
                // types and names under keys suffixed with "_" plus the set name.
                rnd.SetNativeData("ViewSetList", new[] { "Default", "Phase 2" });
                rnd.SetNativeData("selectedviewtypes_Phase 2", new[] { "DrawingSheet", "Elevation" });
                rnd.SetNativeData("selectedviewnames_Phase 2", new[] { "Elevation: North" });
                SelectViewsDialog sel = Show(rnd);
                var list = TestHost.Field<ListView>(sel, "listViewSelectedViewsSheets");
                var sets = TestHost.Field<ComboBox>(sel, "comboBoxSets");

                sets.SelectedItem = "Phase 2";
                // Choosing "Phase 2" applies its two types, so the list holds the three sheets
                // plus one elevation, with that set's stored name checked.
                Assert.Equal(4, list.Items.Count);
                Assert.Equal(new[] { "Elevation: North" }, TestHost.Texts(list, true));
                Assert.True(TestHost.Field<Button>(sel, "buttonDelete").Enabled);

                // Delete takes the set out of ViewSetList, drops its names entry and makes
                // "Default" the active set.
                TestHost.Field<Button>(sel, "buttonDelete").PerformClick();
                Assert.Equal(new[] { "Default" }, rnd.GetNativeData("ViewSetList"));
                Assert.Null(rnd.GetNativeData("selectedviewnames_Phase 2"));
                Assert.Equal(new[] { "Default" }, rnd.GetNativeData("ActiveViewSet"));
                sel.Close();
            }
        }

        [Fact]
        public void MovedAndSortedOrderIsKeptInTheSelection()
        {
            using (var host = new TestHost())
            {
                RevitNativeDoc rnd = host.Open();
                SelectViewsDialog sel = Show(rnd);
                var list = TestHost.Field<ListView>(sel, "listViewSelectedViewsSheets");
                list.Items["DrawingSheet: A001 - Cover"].Checked = true;
                list.Items["DrawingSheet: A101 - Floor Plans"].Checked = true;

                // Cover starts at index 2, so one Up moves it to 1 and a second Up moves it to 0.
                list.Items["DrawingSheet: A001 - Cover"].Selected = true;
                TestHost.Field<Button>(sel, "buttonUp").PerformClick();
                Assert.Equal("Sheet: A001 - Cover", list.Items[1].Text);
                TestHost.Field<Button>(sel, "buttonUp").PerformClick();
                Assert.Equal("Sheet: A001 - Cover", list.Items[0].Text);
                Ok(rnd, sel);
                // The saved selection follows the list order, not the order of checking. The order
                // is also stored under the active set's name.
                Assert.Equal(new[] { "DrawingSheet: A001 - Cover", "DrawingSheet: A101 - Floor Plans" }, rnd.ViewNamesToPlotCustom);
                Assert.Equal("DrawingSheet: A001 - Cover", rnd.GetNativeData("orderedviewnames_Default")[0]);

                sel = Show(host.Reopen());
                list = TestHost.Field<ListView>(sel, "listViewSelectedViewsSheets");
                Assert.Equal("Sheet: A001 - Cover", list.Items[0].Text);
                // Sorting reorders the items by ordinal comparison of their displayed text.
                TestHost.Field<ToolStripMenuItem>(sel, "sortAlphabeticallyToolStripMenuItem").PerformClick();
                Assert.Equal(TestHost.Texts(list).OrderBy(t => t, System.StringComparer.Ordinal), TestHost.Texts(list));
                sel.Close();
            }
        }

        [Fact]
        public void AStoredViewThatIsGoneIsLeftOutOnOpening()
        {
            using (var host = new TestHost())
            {
                // A stored name whose view is not in the model is dropped when the document is
                // opened again.
                host.Open().SetNativeData("SelectedViewNames", new[] { "FloorPlan: Demolished", "Elevation: North" });
                Assert.Equal(new[] { "Elevation: North" }, host.Reopen().ViewNamesToPlotCustom);
            }
        }
    }
}
