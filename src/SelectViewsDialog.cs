/*
 * Shows a modal dialog for choosing which printable Revit views and sheets to output, filtered by
 * view type, and for keeping those choices as named view sets. The sets are stored through
 * RevitNativeDoc's string-array native data. The constructor fills the view-type checklist and the
 * set combo box from stored data. GenerateTree then collects printable sheets and views into five
 * parallel fields: views, names, localized names, displayed flags and checked flags. These are
 * grouped by view type, and backup copies are kept for later resets. Type checks, set changes,
 * Up/Down moves and the sort menu all rewrite these fields and rebuild the visible list from them,
 * while OK, Save, Save As, Rename and Delete write selections back under keys suffixed with the
 * set name. GenerateTree must run before any handler that indexes m_ViewList or the flag arrays.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit;

using Mirilix.WelvoDor.WelvoDorUtils;

using Mirilix.Utilities.GUI.Support;

namespace Mirilix.WelvoDor
{
    public class SelectViewsDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Set to true at the end of GenerateTree, once the parallel view lists and flag arrays
        /// exist.
        /// </summary>
        protected bool m_bTreeGenerated;
        /// <summary>
        /// Working list of printable views in display order. Entry i lines up with m_ViewNames[i],
        /// m_ViewNamesLocalized[i], m_bViewDisplayed[i] and m_bViewChecked[i], so every reorder
        /// must move all five together or checks and names drift onto the wrong views.
        /// </summary>
        protected List<Autodesk.Revit.DB.View> m_ViewList;
        protected List<string> m_ViewNames;
        protected List<string> m_ViewNamesLocalized;
        /// <summary>
        /// Copies of the three lists exactly as GenerateTree built them, grouped by view type.
        /// GetViewSetData restores the working lists from these before applying a set's stored
        /// order, and SyncronizeViewList reads entries out of them.
        /// </summary>
        protected List<Autodesk.Revit.DB.View> m_bkViewList;
        protected List<string> m_bkViewNames;
        protected List<string> m_bkViewNamesLocalized;
        /// <summary>
        /// Per-view flags parallel to m_ViewList. Displayed means the view's type is checked, so it
        /// appears in the visible list. Checked means the user ticked it. Checks survive hiding a
        /// type because they live here, not only in the ListView.
        /// </summary>
        protected bool[] m_bViewDisplayed;
        protected bool[] m_bViewChecked;
        /// <summary>
        /// When true, listViewTypes_ItemCheck returns before rebuilding, so the check-all and
        /// check-none type buttons can flip every type and then rebuild once through
        /// GenerateTreeAll.
        /// </summary>
        protected bool m_bSkipBuildTree;
        /// <summary>
        /// True while comboBoxSets_SelectedIndexChanged loads a set. GenerateTreeFromSelection then
        /// only updates displayed flags, and the column refit is skipped, because GetViewSetData
        /// rebuilds the visible list itself afterwards.
        /// </summary>
        protected bool m_changingSet;
        /// <summary>
        /// True only while the constructor runs, so a SelectedIndexChanged raised then returns
        /// before GetViewSetData touches view lists that GenerateTree has not built yet.
        /// </summary>
        protected bool m_initializing;
        /// <summary>
        /// Set by Up/Down moves, by each sort, and by loading a set that has a stored order. While
        /// it is true, saving also writes the whole m_ViewNames order, hidden views included, under
        /// "orderedviewnames_" plus the set name.
        /// </summary>
        protected bool m_bOrdered;
        /// <summary>
        /// False until the Shown event fires. Before then listViewTypes_ItemCheck ignores every
        /// change, so GetViewSetData computes the displayed flags itself instead of relying on that
        /// handler.
        /// </summary>
        protected bool m_bWindowShown;
        protected RevitNativeDoc m_revitNativeDoc;
        /// <summary>
        /// Assigned only by the RevitNativeDoc property setter; the constructor stores
        /// m_revitNativeDoc but leaves this field unset. The element collectors in GenerateTree
        /// query this document, so the property must be set before GenerateTree runs.
        /// </summary>
        private Autodesk.Revit.DB.Document revitDoc;
        /// <summary>
        /// ViewType enum names of the checked types, as passed in or as last saved. A null value
        /// makes ViewTypeChecked treat every type as checked.
        /// </summary>
        protected string[] m_SelectedViewTypes;
        /// <summary>
        /// Non-localized names of the views picked for output. GenerateTree marks matching views as
        /// checked from it, and GetSelectedViews maps it back to View objects.
        /// </summary>
        protected string[] m_SelectedViewNames;
        /// <summary>
        /// Combo box text captured in the constructor right after the set names are added. Save
        /// writes the global selection only while the current set matches it, and DeleteSet
        /// repoints it when that set is removed or renamed.
        /// </summary>
        protected string m_originalSelection = string.Empty;
        /// <summary>
        /// First entry of the stored "ActiveViewSet" data. GenerateTree assigns it to the combo box
        /// once the view lists exist.
        /// </summary>
        private string m_selectedViewSet = string.Empty;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListView listViewSelectedViewsSheets;
        private System.Windows.Forms.GroupBox groupBoxShow;
        private System.Windows.Forms.Button buttonCheckAll;
        private System.Windows.Forms.Button buttonCheckNone;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.ColumnHeader columnHeaderSet;
        private System.Windows.Forms.ListView listViewTypes;
        private System.Windows.Forms.Button buttonCheckNoneViewType;
        private System.Windows.Forms.Button buttonCheckAllViewType;
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.ComboBox comboBoxSets;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Button buttonSaveAs;
        private System.Windows.Forms.Button buttonDelete;
        private System.Windows.Forms.Button buttonRename;
        private System.Windows.Forms.Button buttonSort;
        private System.Windows.Forms.Button buttonUp;
        private System.Windows.Forms.Button buttonDown;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripSort;
        private System.Windows.Forms.ToolStripMenuItem sortOnViewTypeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem setCheckedItemsToTheTopToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem sortAlphabeticallyToolStripMenuItem;

        /// <summary>
        /// Setting this also caches the Revit document that GenerateTree's FilteredElementCollector
        /// calls query.
        /// </summary>
        public RevitNativeDoc RevitNativeDoc 
        {
            set 
            {
                m_revitNativeDoc = value;
                revitDoc = m_revitNativeDoc.RevitDoc;
            }
        }
        public Autodesk.Revit.DB.Document RevitDoc
        {
            get
            {
                return revitDoc;
            }
        }
        public string[] SelectedViewTypes
        {
            get
            {
                return m_SelectedViewTypes;
            }

            set
            {
                m_SelectedViewTypes = value;
            }
        }
        public string[] SelectedViewNames
        {
            get
            {
                return m_SelectedViewNames;
            }

            set
            {
                m_SelectedViewNames = value;
            }
        }

        // returns a list of the views that correspond to view names in SelectedViewNames
        public List<Autodesk.Revit.DB.View> GetSelectedViews(ref ArrayList viewNames)
        {
            // Walks the selected names in their stored order and, for each one, scans every view,
            // adding all matches. The result therefore follows m_SelectedViewNames order, not
            // display order. Example: selected ["B","A"] over views [A,B,C] gives [B,A]. If either
            // list is null, both outputs are empty.
            List<Autodesk.Revit.DB.View> doclist = new List<Autodesk.Revit.DB.View>();
            ArrayList namelist = new ArrayList();
            if (m_SelectedViewNames != null && m_ViewList != null)
            {
                // The count comes from m_ViewList but is used to index m_ViewNames, which relies
                // on the parallel lists always having equal length.
                int count = m_ViewList.Count();
                foreach (string selected in m_SelectedViewNames)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (m_ViewNames[i] == selected)
                        {
                            doclist.Add(m_ViewList[i]);
                            namelist.Add(m_ViewNames[i]);
                        }
                    }
                }
            }
            // Whatever the caller passed in viewNames is replaced by a new list holding the
            // matched names, in the same order as the returned views.
            viewNames = namelist;
            return doclist;
        }

        /// <summary>
        /// A null list means all types are checked, but an empty array matches nothing and returns
        /// false. A stored empty selection therefore unchecks every type, while missing data checks
        /// them all.
        /// </summary>
        protected bool ViewTypeChecked(string viewType, string[] viewTypeList)
        {
            // if no view types are provided (like in XP), print all views
            if (viewTypeList == null)
            {
                return true;
            }
            foreach (string s in viewTypeList)
            {
                if (viewType == s)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fills the set combo box and the view-type checklist, but not the view lists, which
        /// GenerateTree builds later. m_initializing stays true throughout, so combo events fired
        /// now do not load set data.
        /// </summary>
        public SelectViewsDialog(string[] storedViewTypes, RevitNativeDoc revitNativeDoc)
		{
            m_initializing = true;
            m_revitNativeDoc = revitNativeDoc;
            
            InitializeComponent(); // required

            // A width of -1 sizes the single column to its longest item; the header is hidden
            // because the list has only one column.
            listViewSelectedViewsSheets.Columns[0].Width = -1;
            listViewSelectedViewsSheets.HeaderStyle = ColumnHeaderStyle.None;

            listViewTypes.Items.Clear();
            // When either lookup yields null, a one-entry array holding the default set name is
            // used instead, so the combo box and m_selectedViewSet always have a value.
            string[] viewSetList = revitNativeDoc.GetNativeData("ViewSetList");
            string[] activeViewSets = revitNativeDoc.GetNativeData("ActiveViewSet");
            if (viewSetList == null)
            {
                viewSetList = new string[] { Mirilix.WelvoDor.Properties.Resources.StrDefault };
            }
            if (activeViewSets == null)
            {
                activeViewSets = new string[] { Mirilix.WelvoDor.Properties.Resources.StrDefault };
            }

            comboBoxSets.Items.Clear();
            foreach (string s in viewSetList)
            {
                comboBoxSets.Items.Add(s);
            }
            // Rename and Delete stay disabled while the default set is shown, so the default set
            // cannot be renamed or removed through these buttons;
            // comboBoxSets_SelectedIndexChanged applies the same rule later.
            if (comboBoxSets.Text == Mirilix.WelvoDor.Properties.Resources.StrDefault)
            {
                buttonRename.Enabled = false;
                buttonDelete.Enabled = false;
            }
            m_originalSelection = comboBoxSets.Text;

            // Enum.GetNames returns names in the order of their underlying values. Sorting them
            // puts the remaining types in alphabetical order by enum name after DrawingSheet,
            // which is added first.
            string[] revitViewTypeNames = Enum.GetNames(typeof(ViewType));
            // sort the view type names alphabetically
            Array.Sort(revitViewTypeNames);

            ListViewItem item;
            // DrawingSheet goes first, so sheets lead the type list. GenerateTree regroups views
            // in type-list order, so sheets also lead the view list.
            string name = ViewType.DrawingSheet.ToString();
            item = listViewTypes.Items.Add(GetViewTypeToText(name));
            item.Name = name;
            item.Checked = ViewTypeChecked(name, storedViewTypes);
            // Kept as passed, so it may be null; in that case every type item above was checked.
            m_SelectedViewTypes = storedViewTypes;

            string localizedName = string.Empty;
            // List all the view types that can contain PrintOrderID, except drawing sheet, which is already in list
            foreach (string viewTypeName in revitViewTypeNames)
            {
                // Undefined and the literal "Internal" are left out of the type list, and
                // DrawingSheet is skipped because it is already first. Views of any unlisted type
                // are later dropped by GenerateTree's regrouping.
                if (viewTypeName == ViewType.Undefined.ToString() ||
                    viewTypeName == "Internal" ||
                    viewTypeName == ViewType.DrawingSheet.ToString()
                    )
                {
                    continue;
                }
                else
                {
                    localizedName = GetViewTypeToText(viewTypeName);
                    item = listViewTypes.Items.Add(localizedName);
                    item.Name = viewTypeName;
                    item.Checked = ViewTypeChecked(viewTypeName, storedViewTypes);
                }
            }
            // Only the first stored entry is used; SaveActiveViewSet always writes a one-element
            // array.
            m_selectedViewSet = activeViewSets[0];

            m_initializing = false;
        }

        /// <summary>
        /// Linear search over the type items, matching the enum name held in Name, not the
        /// localized text. GenerateTree calls this once per printable view.
        /// </summary>
        private bool IsTypeSelected(string typeName)
        {
            string activeTypeName = string.Empty;
            foreach (ListViewItem item in listViewTypes.Items)
            {
                if (item.Checked)
                {
                    activeTypeName = item.Name;
                    if (activeTypeName == typeName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike ViewTypeChecked, a null list matches nothing, so missing stored names leave every
        /// view unchecked.
        /// </summary>
        private bool IsNameInList(string name, string[] nameList)
        {
            if (nameList == null)
            {
                return false;
            }
            foreach (string s in nameList)
            {
                if (s == name)
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Sheets are collected in a first pass and all other printable views in a second. Each
        /// view gets a visible item only if its type is checked, and a checked flag if its name is
        /// in m_SelectedViewNames. Everything is then regrouped in type-list order into the working
        /// and backup lists. Assigning the combo box text at the end can raise
        /// SelectedIndexChanged, which rebuilds the visible list from the set's data.
        /// </summary>
        public void GenerateTree()
		{
            List<Autodesk.Revit.DB.View> viewList = new List<Autodesk.Revit.DB.View>();
            List<string> viewNames = new List<string>();
            List<string> viewNamesLocalized = new List<string>();

            ArrayList displayedArray = new ArrayList();
            ArrayList checkedArray = new ArrayList();

            Autodesk.Revit.DB.View v = null;

            listViewSelectedViewsSheets.Items.Clear();

            // First pass: sheets only, so they precede other views within the collection order.
            FilteredElementCollector viewSheetCollector = new FilteredElementCollector(revitDoc);
            viewSheetCollector.OfClass(typeof(Autodesk.Revit.DB.ViewSheet));

            IList<Element> viewSheetElements = viewSheetCollector.ToElements();
            
            string name;            
            string localizedName;
            foreach (Element e in viewSheetElements)
            {
                if (e is Autodesk.Revit.DB.ViewSheet)
                {
                    v = (Autodesk.Revit.DB.View)e;
                    // Views that cannot be printed are skipped entirely, so they get no entry in
                    // any parallel list.
                    if (v.CanBePrinted)
                    {
                        name = m_revitNativeDoc.GetNameFromView(v);
                        localizedName = m_revitNativeDoc.GetNameFromViewLocalized(v);
                        // select the views that went last printing
                        if (IsTypeSelected(v.ViewType.ToString()))
                        {
                            ListViewItem item = listViewSelectedViewsSheets.Items.Add(localizedName);
                            item.Name = name;
                            displayedArray.Add(true);
                        }
                        else
                        {
                            displayedArray.Add(false);
                        }
                        if (IsNameInList(name, m_SelectedViewNames))
                        {
                            checkedArray.Add(true);
                        }
                        else
                        {
                            checkedArray.Add(false);
                        }
                        viewNames.Add(name);
                        viewNamesLocalized.Add(localizedName);
                        viewList.Add((Autodesk.Revit.DB.View)e);
                    }
                }
            }

            // OfClass(View) also returns sheets, so the check below skips ViewSheet instances to
            // avoid listing each sheet twice.
            FilteredElementCollector viewCollector = new FilteredElementCollector(revitDoc);
	            viewCollector.OfClass(typeof(Autodesk.Revit.DB.View));

            IList<Element> viewElements = viewCollector.ToElements();

            foreach (Element e in viewElements)
            {
                if (e is Autodesk.Revit.DB.View)
                {
                    if (!(e is Autodesk.Revit.DB.ViewSheet))
                    {
                        v = (Autodesk.Revit.DB.View)e;
                        if (v.CanBePrinted)
                        {
                            name = m_revitNativeDoc.GetNameFromView(v);
                            localizedName = m_revitNativeDoc.GetNameFromViewLocalized(v);
                            // select the views that went last printing
                            if (IsTypeSelected(v.ViewType.ToString()))
                            {
                                ListViewItem item = listViewSelectedViewsSheets.Items.Add(localizedName);
                                item.Name = name;
                                displayedArray.Add(true);
                            }
                            else
                            {
                                displayedArray.Add(false);
                            }
                            if (IsNameInList(name, m_SelectedViewNames))
                            {
                                checkedArray.Add(true);
                            }
                            else
                            {
                                checkedArray.Add(false);
                            }
                            viewNames.Add(name);
                            viewNamesLocalized.Add(localizedName);
                            viewList.Add((Autodesk.Revit.DB.View)e);
                        }
                    }
                }
            }
            // For each type, in type-list order, matching views are appended in collection order.
            // Example: collected [S1 (sheet), FP1 (FloorPlan), AP1 (AreaPlan)] with types
            // [DrawingSheet, AreaPlan, ..., FloorPlan] becomes [S1, AP1, FP1]. All five arrays
            // move together here.
            List<Autodesk.Revit.DB.View> newViewList = new List<Autodesk.Revit.DB.View>();
            List<string> newViewNames = new List<string>();
            List<string> newViewNamesLocalized = new List<string>();
            ArrayList newDisplayedArray = new ArrayList();
            ArrayList newCheckedArray = new ArrayList();
            int tvCount = listViewTypes.Items.Count;
            int count = viewList.Count;
            for (int i = 0; i < tvCount; i++)
            {
                string viewTypeName = listViewTypes.Items[i].Name;
                // The item names came from Enum.GetNames, so this parse succeeds; ignoreCase plays
                // no part for them.
                ViewType vt = (ViewType)Enum.Parse(typeof(ViewType), viewTypeName, true);
                for (int j = 0; j < count; j++)
                {
                    if (viewList[j].ViewType == vt)
                    {
                        newViewList.Add(viewList[j]);
                        newViewNames.Add(viewNames[j]);
                        newViewNamesLocalized.Add(viewNamesLocalized[j]);
                        newDisplayedArray.Add(displayedArray[j]);
                        newCheckedArray.Add(checkedArray[j]);
                    }
                }
            }

            // Each backup is a separate list holding the same View references and strings, so
            // later swaps and sorts on the working lists leave the backups in type-grouped order.
            m_ViewList = newViewList;

            // keep a copy for resorting later, if needed
            m_bkViewList = new List<Autodesk.Revit.DB.View>();
            foreach (Autodesk.Revit.DB.View view in newViewList)
            {
                m_bkViewList.Add(view);
            }

            m_ViewNames = newViewNames;
            // keep a copy for resorting later, if needed
            m_bkViewNames = new List<string>();
            foreach (string viewName in newViewNames)
            {
                m_bkViewNames.Add(viewName);
            }

            m_ViewNamesLocalized = newViewNamesLocalized;
            // keep a copy for resorting later, if needed
            m_bkViewNamesLocalized = new List<string>();
            foreach (string viewName in newViewNamesLocalized)
            {
                m_bkViewNamesLocalized.Add(viewName);
            }

            // ArrayList.ToArray(typeof(bool)) unboxes the stored values into a bool[] of the same
            // length as the lists.
            m_bViewDisplayed = (bool[])newDisplayedArray.ToArray(typeof(bool));
            m_bViewChecked = (bool[])newCheckedArray.ToArray(typeof(bool));

            m_bTreeGenerated = true;

            // Setting Text on a drop-down-list combo selects the matching item. If that changes
            // the index, the handler loads this set via GetViewSetData, which reorders, re-flags
            // and rebuilds the visible list.
            comboBoxSets.Text = m_selectedViewSet;

            // Stored selected names are compared with the non-localized names just collected. Any
            // that match no printable view are listed, one per line and in localized form, in a
            // single warning. They stay in m_SelectedViewNames until SaveSelection rewrites it
            // from the checked items.
            string unfoundSheetNames = string.Empty;
            if (m_SelectedViewNames != null && m_SelectedViewNames.Length > 0)
            {
                bool found = false;
                foreach (string selectedName in m_SelectedViewNames)
                {
                    found = false;
                    foreach (string viewName in m_ViewNames)
                    {
                        if (selectedName == viewName)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        unfoundSheetNames += m_revitNativeDoc.LocalizeSheetName(selectedName) + "\n";
                    }
                }
            }
            if (!string.IsNullOrEmpty(unfoundSheetNames))
            {
                MessageBox.Show("The following Views/Sheets are missing and will be ignored:\n\n" + unfoundSheetNames,
                    "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// ItemCheck fires before the state changes, so the new state comes from e.NewValue rather
        /// than the item. Checks made before the window is shown, or during the bulk type buttons,
        /// return without touching the view lists.
        /// </summary>
        private void listViewTypes_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (!m_bWindowShown)
            {
                return;
            }
            ListView list = (ListView)sender;

            bool bChecked = false;
            if (e.NewValue == CheckState.Checked)
            {
                bChecked = true;
            }

            string viewTypeName = list.Items[e.Index].Name;
            if (m_bSkipBuildTree)
            {
                return;
            }
            GenerateTreeFromSelection(viewTypeName, bChecked);
            if (!m_changingSet)
            {
                // During a set change the width refit is left to
                // comboBoxSets_SelectedIndexChanged, which refits once after all types are
                // applied.
                listViewSelectedViewsSheets.Columns[0].Width = -1;
            }
        }

        /// <summary>
        /// Sets the displayed flag of every view whose type is in the type list to bChecked, then
        /// rebuilds the visible list with checks from m_bViewChecked. Type names are matched
        /// exactly and case-sensitively against Enum.GetNames, and the method returns before
        /// rebuilding if one does not match.
        /// </summary>
        private void GenerateTreeAll(bool bChecked)
        {
            Autodesk.Revit.DB.ViewType vt;

            foreach (ListViewItem item in listViewTypes.Items)
            {
                string viewTypeName = item.Name;
                bool found = Enum.GetNames(typeof(ViewType)).Any(f => f.Equals(viewTypeName));
                if (!found)
                {
                    return;
                }

                vt = (ViewType)Enum.Parse(typeof(ViewType), viewTypeName, true);

                int j = -1;
                
                // The index j is kept by hand so the flag array stays aligned with m_ViewList
                // while foreach walks the views.
                foreach (Autodesk.Revit.DB.View view in m_ViewList)
                {
                    j++;
                    if (view.ViewType == vt)
                    {
                        m_bViewDisplayed[j] = bChecked;
                    }
                }
            }
            // The visible list is rebuilt from scratch in m_ViewList order. Assigning Checked
            // raises ItemCheck, which writes the same value back into m_bViewChecked.
            listViewSelectedViewsSheets.Items.Clear();
            // add all the views that can have printOrderId
            int count = m_ViewList.Count;
            for (int i = 0; i < count; i++)
            {
                // only add those on the list
                if (m_bViewDisplayed[i])
                {
                    ListViewItem item = listViewSelectedViewsSheets.Items.Add(m_ViewNamesLocalized[i]);
                    item.Name = m_ViewNames[i];
                    item.Checked = m_bViewChecked[i];
                }
            }
        }

        /// <summary>
        /// Single-type form of GenerateTreeAll: only views of the named type change their displayed
        /// flag. The name must match a ViewType name exactly, or nothing happens.
        /// </summary>
        private void GenerateTreeFromSelection(string text, bool bChecked)
        {
            bool found = Enum.GetNames(typeof(ViewType)).Any(f => f.Equals(text));
            if (!found)
            {
                return;
            }

            Autodesk.Revit.DB.ViewType vt
                = (ViewType)Enum.Parse(typeof(ViewType), text, true);

            int j = -1;

            foreach (Autodesk.Revit.DB.View view in m_ViewList)
            {
                j++;
                if (view.ViewType == vt)
                {
                    m_bViewDisplayed[j] = bChecked;
                }
            }
            // When a set is being loaded, only the flags are updated here; GetViewSetData rebuilds
            // the visible list after all types are set.
            if (m_changingSet)
            {
                return;
            }
            listViewSelectedViewsSheets.Items.Clear();
            // add all the views that can have printOrderId
            int count = m_ViewList.Count;
            for (j = 0; j < count; j++)
            {
                // only add those on the list
                if (m_bViewDisplayed[j])
                {
                    ListViewItem item = listViewSelectedViewsSheets.Items.Add(m_ViewNamesLocalized[j]);
                    item.Name = m_ViewNames[j];
                    item.Checked = m_bViewChecked[j];
                }
            }
        }

        /// <summary>
        /// Mirrors a check change into m_bViewChecked for the first view with the item's Name.
        /// Because lookup is by Name at the moment the event fires, any code that assigns Checked
        /// updates whichever view the item is currently named for. Programmatic assignments raise
        /// this event too.
        /// </summary>
        private void listViewSelectedViewsSheets_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            ListView list = (ListView)sender;

            bool bChecked = false;
            if (e.NewValue == CheckState.Checked)
            {
                bChecked = true;
            }

            string viewName = list.Items[e.Index].Name;

            int i = 0;
            // set the m_bViewChecked values
            for (i = 0; i < m_ViewList.Count; i++)
            {
                if (m_ViewNames[i] == viewName)
                {
                    m_bViewChecked[i] = bChecked;
                    break;
                }
            }
        }

        /// <summary>
        /// Only visible items are changed. Each assignment raises ItemCheck, which updates
        /// m_bViewChecked, so views of hidden types keep their earlier checks.
        /// </summary>
        private void buttonCheckAll_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listViewSelectedViewsSheets.Items)
            {
                item.Checked = true;
            }
        }

        private void buttonCheckNone_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listViewSelectedViewsSheets.Items)
            {
                item.Checked = false;
            }
        }

        private void buttonCheckNoneViewType_Click(object sender, EventArgs e)
        {
            // Suppresses the per-type rebuild in listViewTypes_ItemCheck so the loop does not
            // rebuild the visible list once per type; GenerateTreeAll below rebuilds it once.
            m_bSkipBuildTree = true;

            int viewTypeCount = listViewTypes.Items.Count;
            for (int i = 0; i < viewTypeCount; i++)
            {
                listViewTypes.Items[i].Checked = false;
            }
            m_bSkipBuildTree = false;

            GenerateTreeAll(false);
            listViewSelectedViewsSheets.Columns[0].Width = -1;
        }

        private void buttonCheckAllViewType_Click(object sender, EventArgs e)
        {
            m_bSkipBuildTree = true;

            int viewTypeCount = listViewTypes.Items.Count;
            for (int i = 0; i < viewTypeCount; i++)
            {
                listViewTypes.Items[i].Checked = true;
            }

            m_bSkipBuildTree = false;
            GenerateTreeAll(true);
            listViewSelectedViewsSheets.Columns[0].Width = -1;
        }

        private string GetViewTypeToText(string viewType)
        {
            return m_revitNativeDoc.GetViewTypeNameLocalized(viewType);
        }

        /// <summary>
        /// The designer sets this button's DialogResult to OK, so the form closes after this
        /// handler. SaveSelection runs first, so the set named as active already has its data
        /// written.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            SaveSelection();
            SaveActiveViewSet();
        }
        // Save the data that is currently displayed in the the dialog "as is", in one set w 
        private void SaveSelection()
        {
            string[] nativeData = null;
            string selectedView = string.Empty;

            ArrayList viewTypes = new ArrayList();
            int count = listViewTypes.Items.Count;
            for (int i = 0; i < count; i++)
            {
                if (listViewTypes.Items[i].Checked)
                {
                    selectedView = listViewTypes.Items[i].Name;
                    viewTypes.Add(selectedView);
                }
            }
            // An empty array is stored when no type is checked, which ViewTypeChecked later reads
            // as no types; null would mean all types.
            nativeData = (string[])viewTypes.ToArray(typeof(string));

            // store the currently selected view types for when the add-on is next run
            m_revitNativeDoc.SetNativeData("SelectedViewTypes", nativeData);

            // store the selected view types in the current viewset
            string curViewSet = comboBoxSets.Text;
            // The per-set key is the prefix plus the raw set name, so set names must stay unique
            // for their data to stay separate.
            m_revitNativeDoc.SetNativeData("selectedviewtypes_" + curViewSet, nativeData);
            m_SelectedViewTypes = nativeData;

            viewTypes.Clear();
            count = listViewSelectedViewsSheets.Items.Count;
            for (int i = 0; i < count; i++)
            {
                if (listViewSelectedViewsSheets.Items[i].Checked)
                {
                    viewTypes.Add(listViewSelectedViewsSheets.Items[i].Name);
                }
            }
            nativeData = (string[])viewTypes.ToArray(typeof(string));

            // store the selected view names for when the add-on is next run
            m_revitNativeDoc.SetNativeData("SelectedViewNames", nativeData);
            // store the selected names
            m_revitNativeDoc.SetNativeData("selectedviewnames_" + curViewSet, nativeData);
            m_SelectedViewNames = nativeData;

            // store the order's been changed by moving the selected displayed views from the UI
            if (m_bOrdered)
            {
                // The full working order is saved, hidden views included, so SyncronizeViewList
                // can later restore positions for every view.
                nativeData = m_ViewNames.ToArray();
                m_revitNativeDoc.SetNativeData("orderedviewnames_" + curViewSet, nativeData);
            }

            // update document's list of views to print
            ArrayList tempNames = null;
            // tempNames starts null and GetSelectedViews replaces it. Views follow the order of
            // the visible checked items because m_SelectedViewNames was just rebuilt from that
            // list.
            List<Autodesk.Revit.DB.View> tempViews = GetSelectedViews(ref tempNames);
            m_revitNativeDoc.ViewsToPlotCustom = tempViews;
            m_revitNativeDoc.ViewNamesToPlotCustom = (string[])tempNames.ToArray(typeof(string));
            // Clearing ViewNamesToPlot leaves the custom lists set just above as the only output
            // selection written here.
            m_revitNativeDoc.ViewNamesToPlot = null;
        }
        private void buttonSaveAs_Click(object sender, System.EventArgs e)
        {
            // Prompts again until a name is given that is neither empty, nor only whitespace, nor
            // already a set, or until the user cancels. The dialog is disposed on every pass. Only
            // the emptiness check trims; the stored name keeps any surrounding spaces.
            bool retry = false;
            do
            {
                retry = false;
                TextInput textInput = new TextInput();
                textInput.Text = Mirilix.WelvoDor.Properties.Resources.strNew;
                textInput.SetInputText(Mirilix.WelvoDor.Properties.Resources.strNewSet);
                DialogResult result = textInput.ShowDialog();
                if (result == DialogResult.OK)
                {
                    string name = textInput.GetInputText();
                    if (string.IsNullOrEmpty(name.Trim()))
                    {
                        MessageBox.Show(Mirilix.WelvoDor.Properties.Resources.strNameNonEmpty, Mirilix.WelvoDor.Properties.Resources.strWarning,
                            MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        retry = true;
                    }
                    else
                    {
                        int count = comboBoxSets.Items.Count;
                        for (int i = 0; i < count; i++)
                        {
                            // Exact, case-sensitive comparison, so "Plans" and "plans" count as
                            // different sets.
                            if ((string)comboBoxSets.Items[i] == name)
                            {
                                string message = string.Format(Mirilix.WelvoDor.Properties.Resources.strNameAlreadyExists, name);
                            MessageBox.Show(message, Mirilix.WelvoDor.Properties.Resources.strWarning,
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            retry = true;
                                break;
                            }
                        }
                        if (!retry)
                        {
                            AddNewSet(name);
                        }
                    }
                }
                textInput.Dispose();
            } while (retry);
        }

        private void buttonRename_Click(object sender, EventArgs e)
        {
            // Same validation loop as Save As, with the prompt prefilled with the current set
            // name. Keeping the name unchanged matches an existing entry and re-prompts.
            bool retry = false;
            do
            {
                retry = false;
                TextInput textInput = new TextInput();
                textInput.Text = Mirilix.WelvoDor.Properties.Resources.strRename;
                textInput.SetInputText(comboBoxSets.Text);
                DialogResult result = textInput.ShowDialog();
                if (result == DialogResult.OK)
                {
                    string name = textInput.GetInputText();
                    if (string.IsNullOrEmpty(name.Trim()))
                    {
                        MessageBox.Show(Mirilix.WelvoDor.Properties.Resources.strNameNonEmpty, Mirilix.WelvoDor.Properties.Resources.strWarning,
                            MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        retry = true;
                    }
                    else
                    {
                        int count = comboBoxSets.Items.Count;
                        for (int i = 0; i < count; i++)
                        {
                            if ((string)comboBoxSets.Items[i] == name)
                            {
                                string message = string.Format(Mirilix.WelvoDor.Properties.Resources.strNameAlreadyExists, name);
                                MessageBox.Show(message, Mirilix.WelvoDor.Properties.Resources.strWarning,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                retry = true;
                                break;
                            }
                        }
                        if (!retry)
                        {
                            RenameActiveSet(name);
                        }
                    }
                }
                textInput.Dispose();
            } while (retry);
        }

        private void RenameActiveSet(string newName)
        {
            // First writes the current UI state under the new name, then swaps the combo entries
            // and selects the new one. It then removes the old name's keys and saves the set list.
            // The renamed set moves to the end of the list rather than keeping its old position.
            string curSetName = comboBoxSets.Text;
            // store the current data w the new name
            SaveCurrentViewSetData(newName);
            int index = comboBoxSets.FindStringExact(curSetName);
            comboBoxSets.Items.RemoveAt(index);
            comboBoxSets.Items.Add(newName);
            comboBoxSets.Text = newName;
            DeleteSet(curSetName, newName);
            SaveViewSetList();

            if (curSetName == m_originalSelection)
            {
                m_originalSelection = newName;
                SaveActiveViewSet();
            }
        }

        private void AddNewSet(string newName)
        {
            // The current UI state is written under the new name before the name is selected.
            // Selecting it raises SelectedIndexChanged, which reloads the data just written, so
            // the view carries over unchanged.
            SaveCurrentViewSetData(newName);
            comboBoxSets.Items.Add(newName);
            SaveViewSetList();
            comboBoxSets.Text = newName;
        }

        private void comboBoxSets_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Updates the Rename and Delete buttons first, so they are correct even during
            // construction; loading set data is skipped until the constructor finishes.
            int index = ((ComboBox)sender).SelectedIndex;
            if (index < 0) return; // removing the selected set leaves no selection (Mono reports it)
            string name = (string)comboBoxSets.Items[index];
            if (name == Mirilix.WelvoDor.Properties.Resources.StrDefault)
            {
                buttonRename.Enabled = false;
                buttonDelete.Enabled = false;
            }
            else
            {
                buttonRename.Enabled = true;
                buttonDelete.Enabled = true;
            }
            if (m_initializing)
            {
                return;
            }
            // m_changingSet makes the type checks that GetViewSetData sets only update flags
            // instead of rebuilding the visible list once per type.
            m_changingSet = true;
            GetViewSetData(name);
            listViewSelectedViewsSheets.Columns[0].Width = -1;
            m_changingSet = false;
        }

        /// <summary>
        /// Reorders the three working lists: stored names that match a current view come first, in
        /// stored order, followed by any backup views the stored order omits, in backup order.
        /// Example: backup [A,B,C] and stored [C,X,A] give [C,A,B], with X ignored. The flag arrays
        /// are left alone because GetViewSetData resets them right after.
        /// </summary>
        private void SyncronizeViewList(string[] orderedViewNames)
        {
            if (orderedViewNames == null)
            {
                return;
            }
            List<Autodesk.Revit.DB.View> newViewList = new List<Autodesk.Revit.DB.View>();
            List<string> newViewNames = new List<string>();
            List<string> newViewNamesLocalized = new List<string>();
            int count = orderedViewNames.Length;
            for (int i = 0; i < count; i++)
            {
                // At this point m_ViewNames is still the fresh backup copy, so the index found
                // there is also the right index into the backup lists.
                int viewNameIndex = GetViewNameIndex(orderedViewNames[i]);
                if (viewNameIndex >= 0)
                {
                    newViewList.Add(m_bkViewList[viewNameIndex]);
                    newViewNames.Add(m_bkViewNames[viewNameIndex]);
                    newViewNamesLocalized.Add(m_bkViewNamesLocalized[viewNameIndex]);
                }
            }
            // now add the one's that don't exist yet
            string name;
            foreach (Autodesk.Revit.DB.View view in m_bkViewList)
            {
                // Names are recomputed from the view rather than read from m_bkViewNames, and must
                // equal the stored names exactly to count as already placed.
                name = m_revitNativeDoc.GetNameFromView(view);
                int j = 0;
                for (; j < count; j++)
                {
                    if (name == orderedViewNames[j])
                    {
                        break;
                    }
                }
                if (j >= count)
                {
                    // add missing name
                    newViewList.Add(view);
                    newViewNames.Add(name);
                    string localizedName = m_revitNativeDoc.GetNameFromViewLocalized(view);
                    newViewNamesLocalized.Add(localizedName);
                }
            }
            m_ViewList = newViewList;
            m_ViewNames = newViewNames;
            m_ViewNamesLocalized = newViewNamesLocalized;
        }

        /// <summary>
        /// Resets the working lists to the backup order and applies the set's stored order, if
        /// there is one. It then clears every flag, re-applies the set's type checks and rebuilds
        /// the visible list. Finally it checks visible items from the set's stored names. A set
        /// without stored types shows all types; a set without stored names has nothing checked.
        /// </summary>
        private void GetViewSetData(string viewSetName)
        {
            // restore the original list of views before applying new ordering or selecting new views
            m_ViewList = new List<Autodesk.Revit.DB.View>();
            // keep a copy for resorting later, if needed
            if (m_bkViewList != null)
            {
                foreach (Autodesk.Revit.DB.View view in m_bkViewList)
                {
                    m_ViewList.Add(view);
                }
            }
            m_ViewNames = new List<string>();
            // keep a copy for resorting later, if needed
            if (m_bkViewNames != null)
            {
                foreach (string viewName in m_bkViewNames)
                {
                    m_ViewNames.Add(viewName);
                }
            }
            m_ViewNamesLocalized = new List<string>();
            // keep a copy for resorting later, if needed
            if (m_bkViewNamesLocalized != null)
            {
                foreach (string viewName in m_bkViewNamesLocalized)
                {
                    m_ViewNamesLocalized.Add(viewName);
                }
            }

            // get the ordering
            string[] nativeData = m_revitNativeDoc.GetNativeData("orderedviewnames_" + viewSetName);
            // Sets with no stored order fall back to the backup's type-grouped order, and
            // m_bOrdered is cleared so saving them stores no order.
            if (nativeData != null)
            {
                SyncronizeViewList(nativeData);
                m_bOrdered = true;
            }
            else
            {
                m_bOrdered = false;
            }
            // get the view types we select
            nativeData = m_revitNativeDoc.GetNativeData("selectedviewtypes_" + viewSetName);

            // The flag arrays keep their length from GenerateTree (or from the last sort), so they
            // are reset in place rather than reallocated.
            int count = m_bViewChecked.Length;
            
            for (int i = 0; i < count; i++)
            {
                m_bViewChecked[i] = false;
                m_bViewDisplayed[i] = false;
            }

            int viewTypeCount = listViewTypes.Items.Count;
            for (int i = 0; i < viewTypeCount; i++)
            {
                // first turn off all the checks
                listViewTypes.Items[i].Checked = false;

                string name = listViewTypes.Items[i].Name;
                // turn the check back on after turning off all the checks and set the proper displayed items
                listViewTypes.Items[i].Checked = ViewTypeChecked(name, nativeData);

                // Before the window is shown, the ItemCheck handler ignores changes, so the
                // displayed flags for this type are set directly here. The j >= count guard stops
                // writes past the flag array.
                if (!m_bWindowShown)
				{
					ViewType vt = (ViewType)Enum.Parse(typeof(ViewType), name, true);

		            int j = -1;

			        foreach (Autodesk.Revit.DB.View view in m_ViewList)
				    {
					    j++;
						if (j >= count)
						{
							break;
						}
					    if (view.ViewType == vt)
						{
						    m_bViewDisplayed[j] = listViewTypes.Items[i].Checked;
						}
				    }
				}
            }
            // Items get no Checked value here; the stored names applied below set them, and each
            // assignment reaches m_bViewChecked through ItemCheck.
            listViewSelectedViewsSheets.Items.Clear();
            // add all the views that can have printOrderId
            int viewCount = m_ViewList.Count;
            for (int i = 0; i < viewCount; i++)
            {
                // only add those on the list
                if (m_bViewDisplayed[i])
                {
                    ListViewItem item = listViewSelectedViewsSheets.Items.Add(m_ViewNamesLocalized[i]);
                    item.Name = m_ViewNames[i];
                }
            }
            nativeData = m_revitNativeDoc.GetNativeData("selectedviewnames_" + viewSetName);
            count = listViewSelectedViewsSheets.Items.Count;
            for (int i = 0; i < count; i++)
            {
                string name = listViewSelectedViewsSheets.Items[i].Name;
                // Only visible items can be checked from the stored names, so views of unchecked
                // types stay false in m_bViewChecked after the reset above.
                listViewSelectedViewsSheets.Items[i].Checked = IsNameInList(name, nativeData);
            }
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            // Relies on the selected index being valid; Delete is disabled while the default set
            // is shown.
            int index = comboBoxSets.SelectedIndex;
            string name = (string)comboBoxSets.Items[index];
            comboBoxSets.Items.RemoveAt(index);
            // Selecting the default set raises SelectedIndexChanged, which loads its data into the
            // UI. SaveSelection then writes that loaded state under the global and default-set
            // keys before the set list, the active set and the removal of the deleted set's keys
            // are stored.
            comboBoxSets.Text = Mirilix.WelvoDor.Properties.Resources.StrDefault;
            SaveSelection();
            SaveViewSetList();
            SaveActiveViewSet();
            DeleteSet(name, comboBoxSets.Text);
        }

        private void DeleteSet(string setName, string newActiveSet)
        {
            // If the removed set was the one active on open, the surviving name becomes the
            // reference that Save compares against.
            if (setName == m_originalSelection)
            {
                m_originalSelection = newActiveSet;
            }
            // Writing null for each of the three per-set keys clears the data stored for that set.
            m_revitNativeDoc.SetNativeData("selectedviewtypes_" + setName, null);
            m_revitNativeDoc.SetNativeData("selectedviewnames_" + setName, null);
            m_revitNativeDoc.SetNativeData("orderedviewnames_" + setName, null);
        }

        // store the active set in the native doc
        private void SaveActiveViewSet()
        {
            string viewSetName = comboBoxSets.Text;
            string[] activeViewSet = new string[] { viewSetName };
            // A one-element array, read back through its first entry in the constructor.
            m_revitNativeDoc.SetNativeData("ActiveViewSet", activeViewSet);
        }

        // store the list of all the viewsets in the native doc
        private void SaveViewSetList()
        {
            // Set names are stored in combo box order, which is the order the constructor adds
            // them back in.
            List<string> viewSetList = new List<string>();
            int count = comboBoxSets.Items.Count;
            for (int i = 0; i < count; i++)
            {
                viewSetList.Add((string)comboBoxSets.Items[i]);
            }
            string[] nativeData = viewSetList.ToArray();
            m_revitNativeDoc.SetNativeData("ViewSetList", nativeData);
        }

        private void buttonSave_Click(object sender, System.EventArgs e)
        {
            // Always stores the current set's own keys. The global selection and the output lists
            // change only while the set being saved is the one active when the dialog opened.
            SaveCurrentViewSetData();
            if (comboBoxSets.Text == m_originalSelection)
            {
                SaveSelection();
            }
        }

        // store the data in the current view set
        private void SaveCurrentViewSetData()
        {
            // An empty name makes the overload below fall back to the current combo box text.
            SaveCurrentViewSetData(string.Empty);
        }
		// store the data in the current view set using the provided name
        private void SaveCurrentViewSetData(string name)
        {

            ArrayList viewTypes = new ArrayList();
            int count = listViewTypes.Items.Count;
            for (int i = 0; i < count; i++)
            {
                if (listViewTypes.Items[i].Checked)
                {
                    viewTypes.Add(listViewTypes.Items[i].Name);
                }
            }
            // An empty array is stored when no type is checked, meaning no types when the set is
            // loaded, not all of them.
            string[] nativeData = (string[])viewTypes.ToArray(typeof(string));
            string viewSetName = name; 
			if (string.IsNullOrEmpty(viewSetName))
			{
				viewSetName = comboBoxSets.Text;
			}
            m_revitNativeDoc.SetNativeData("selectedviewtypes_" + viewSetName, nativeData);

            viewTypes.Clear();
            count = listViewSelectedViewsSheets.Items.Count;
            for (int i = 0; i < count; i++)
            {
                if (listViewSelectedViewsSheets.Items[i].Checked)
                {
                    viewTypes.Add(listViewSelectedViewsSheets.Items[i].Name);
                }
            }
            nativeData = (string[])viewTypes.ToArray(typeof(string));
            m_revitNativeDoc.SetNativeData("selectedviewnames_" + viewSetName, nativeData);

            // store the order's been changed by moving the selected displayed views from the UI
            if (m_bOrdered)
            {
                nativeData = m_ViewNames.ToArray();
                m_revitNativeDoc.SetNativeData("orderedviewnames_" + viewSetName, nativeData);
            }
        }

        private void SelectViewsDialog_Load(object sender, EventArgs e)
        {
            // set button locations to match Revit's SelectViewsDialog
            FormsUtil.LayoutVerticalButtons(listViewSelectedViewsSheets, buttonSort, buttonUp, buttonDown);
        }

        /// <summary>
        /// Each selected item, from the top down, swaps text, Name and Checked with the item above,
        /// and the selection moves with it. MoveData then swaps the same two views in the parallel
        /// lists, found by name, so the positions stay in step even when hidden views lie between
        /// them. Example: m_ViewList [A,H,B] with H hidden; moving B up swaps indexes 2 and 0,
        /// giving [B,H,A].
        /// </summary>
        private void buttonUp_Click(object sender, EventArgs e)
        {
            ListView.SelectedIndexCollection selectedIndices = listViewSelectedViewsSheets.SelectedIndices;

            if (selectedIndices.Count <= 0)
            {
                return;
            }

            int indexY = selectedIndices[0];
            // When the topmost selected item is already first, nothing moves, keeping the group of
            // selected items intact.
            if (indexY == 0)
            {
                listViewSelectedViewsSheets.Refresh();
                listViewSelectedViewsSheets.Focus();
                return;
            }
            // if we swap any two items, ordering has changed
            m_bOrdered = true;
            // Indices ascend, and each step selects the slot above and deselects the old one. For
            // selected [1,2], the live collection becomes {0,2} after the first swap, so entry 1
            // still names the next unmoved item.
            for (int i = 0; i < selectedIndices.Count; i++)
            {
                // swap the selected item going up
                indexY = selectedIndices[i];
                // get the view sheet names
                string viewSheetNameY = listViewSelectedViewsSheets.Items[indexY].Name;
                string viewSheetNameZ = listViewSelectedViewsSheets.Items[indexY - 1].Name;
                // get the index in m_ViewList for the corresponding view sheets
                int viewIndexY = GetViewNameIndex(viewSheetNameY);
                int viewIndexZ = GetViewNameIndex(viewSheetNameZ);
                // save the list item in the generic list view item
                // swap the localized name with the name above it
                string viewSheetNameLocalized = listViewSelectedViewsSheets.Items[indexY - 1].SubItems[0].Text;
                // swap the sheet name with the name above it
                string viewSheetName = listViewSelectedViewsSheets.Items[indexY - 1].Name;
                // swap the checked-ness with the name above it
                bool viewCheck = listViewSelectedViewsSheets.Items[indexY - 1].Checked;

                // set the generic list name
                listViewSelectedViewsSheets.Items[indexY - 1].SubItems[0].Text =
                    listViewSelectedViewsSheets.Items[indexY].SubItems[0].Text;
                // Name is swapped before Checked, so the ItemCheck raised by the Checked
                // assignment updates the flag of the view now named by that item.
                listViewSelectedViewsSheets.Items[indexY - 1].Name =
                    listViewSelectedViewsSheets.Items[indexY].Name;
                listViewSelectedViewsSheets.Items[indexY - 1].Checked =
                    listViewSelectedViewsSheets.Items[indexY].Checked;
                listViewSelectedViewsSheets.Items[indexY].SubItems[0].Text =
                    viewSheetNameLocalized;
                listViewSelectedViewsSheets.Items[indexY].Name =
                    viewSheetName;
                listViewSelectedViewsSheets.Items[indexY].Checked =
                    viewCheck;

                listViewSelectedViewsSheets.Items[indexY - 1].Selected = true;
                listViewSelectedViewsSheets.Items[indexY].Selected = false;

                listViewSelectedViewsSheets.Refresh();
                listViewSelectedViewsSheets.Focus();
                MoveData(viewIndexY, viewIndexZ);
            }
        }

        /// <summary>
        /// Mirror of buttonUp: items are processed from the last selected upward, so each swaps
        /// with the item below before that item is handled. Nothing moves when the last selected
        /// item is already at the bottom.
        /// </summary>
        private void buttonDown_Click(object sender, EventArgs e)
        {
            ListView.SelectedIndexCollection selectedIndices = listViewSelectedViewsSheets.SelectedIndices;
            if (selectedIndices.Count <= 0)
            {
                return;
            }
            int indexY = selectedIndices[selectedIndices.Count - 1];
            if (indexY == (listViewSelectedViewsSheets.Items.Count - 1))
            {
                listViewSelectedViewsSheets.Refresh();
                listViewSelectedViewsSheets.Focus();
                return;
            }
            // if we swap any two items, ordering has changed
            m_bOrdered = true;
            for (int i = selectedIndices.Count - 1; i >= 0; i--)
            {
                // swap the selected item going down
                indexY = selectedIndices[i];
                // get the view sheet names
                string viewSheetNameY = listViewSelectedViewsSheets.Items[indexY].Name;
                string viewSheetNameZ = listViewSelectedViewsSheets.Items[indexY + 1].Name;
                // get the index in m_ViewList for the corresponding view sheets
                int viewIndexY = GetViewNameIndex(viewSheetNameY);
                int viewIndexZ = GetViewNameIndex(viewSheetNameZ);
                // save the list item in the generic list view item
                // swap the localized name with the name below it
                string viewSheetNameLocalized = listViewSelectedViewsSheets.Items[indexY + 1].SubItems[0].Text;
                // swap the checked-ness with the name below it
                bool viewCheck = listViewSelectedViewsSheets.Items[indexY + 1].Checked;
                // set the generic list name
                listViewSelectedViewsSheets.Items[indexY + 1].SubItems[0].Text =
                        listViewSelectedViewsSheets.Items[indexY].SubItems[0].Text;
                listViewSelectedViewsSheets.Items[indexY + 1].Checked =
                    listViewSelectedViewsSheets.Items[indexY].Checked;
                listViewSelectedViewsSheets.Items[indexY].SubItems[0].Text =
                    viewSheetNameLocalized;
                listViewSelectedViewsSheets.Items[indexY].Checked = viewCheck;
                // swap the sheet name with the name below it
                listViewSelectedViewsSheets.Items[indexY].Name = viewSheetNameZ;
                listViewSelectedViewsSheets.Items[indexY + 1].Name = viewSheetNameY;
                listViewSelectedViewsSheets.Items[indexY + 1].Selected = true;
                listViewSelectedViewsSheets.Items[indexY].Selected = false;

                listViewSelectedViewsSheets.Refresh();
                listViewSelectedViewsSheets.Focus();
                MoveData(viewIndexY, viewIndexZ);
            }
        }

        // swap member variables in m_ViewList, m_ViewNames, m_ViewNamesLocalized, m_bViewDisplayed, m_bViewChecked
        // at the provided indices
        private void MoveData(int indexFrom, int indexTo)
        {
            // Indices come from GetViewNameIndex, which returns -1 for an unknown name; any
            // out-of-range index leaves all five lists unchanged.
            int n = m_ViewList.Count;
            if (indexFrom < 0 || indexTo < 0 || indexFrom >= n || indexTo >= n)
            {
                return;
            }
            Autodesk.Revit.DB.View swapViewDoc = m_ViewList[indexFrom];
            m_ViewList[indexFrom] = m_ViewList[indexTo];
            m_ViewList[indexTo] = swapViewDoc;
            string swapViewName = m_ViewNames[indexFrom];
            m_ViewNames[indexFrom] = m_ViewNames[indexTo];
            m_ViewNames[indexTo] = swapViewName;

            swapViewName = m_ViewNamesLocalized[indexFrom];
            m_ViewNamesLocalized[indexFrom] = m_ViewNamesLocalized[indexTo];
            m_ViewNamesLocalized[indexTo] = swapViewName;

            bool swapDisp = m_bViewDisplayed[indexFrom];
            m_bViewDisplayed[indexFrom] = m_bViewDisplayed[indexTo];
            m_bViewDisplayed[indexTo] = swapDisp;
            swapDisp = m_bViewChecked[indexFrom];
            m_bViewChecked[indexFrom] = m_bViewChecked[indexTo];
            m_bViewChecked[indexTo] = swapDisp;
        }

        /// <summary>
        /// Returns the first index whose non-localized name equals viewName exactly, or -1 when the
        /// list is null or has no match.
        /// </summary>
        private int GetViewNameIndex(string viewName)
        {
            if (m_ViewNames == null)
            {
                return -1;
            }
            int count = m_ViewNames.Count;
            for (int i = 0; i < count; i++)
            {
                if (m_ViewNames[i] == viewName)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// A single direction flag shared by both sort menu items and flipped after each use.
        /// Example: sorting alphabetically ascending and then by view type gives descending type
        /// order.
        /// </summary>
        protected bool m_bAscending = true;
        
        /// <summary>
        /// From this point on, listViewTypes_ItemCheck reacts to type checks, and GetViewSetData
        /// leaves the displayed flags to it.
        /// </summary>
        private void SelectViewsDialog_Shown(object sender, EventArgs e)
        {
            m_bWindowShown = true;
        }

        private void buttonSort_Click(object sender, EventArgs e)
        {
            // The menu is shown at a screen point computed from the sort button's location and
            // size.
            contextMenuStripSort.Show(buttonSort.PointToScreen(new Point(buttonSort.Location.X + buttonSort.Size.Width,
                buttonSort.Location.Y - 2 * buttonSort.Size.Height)));
        }
        
        private void setCheckedItemsToTheTopToolStripMenuItem_Click(object sender, EventArgs e)
        {
            List<Autodesk.Revit.DB.View> sortedList = new List<Autodesk.Revit.DB.View>();
            List<string> sortedNames = new List<string>();
            List<string> sortedNamesLocalized = new List<string>();
            ArrayList viewsDisplayed = new ArrayList();
            ArrayList viewsChecked = new ArrayList();

            // Stable two-pass split: first every checked view in its current order, then every
            // unchecked one, hidden views included. Example: [A checked, B, C checked] becomes [A,
            // C, B].
            int count = m_bViewChecked.Count();
            int pass = 0;
            bool bCheck = true;
            while (pass < 2)
            {
                for (int i = 0; i < count; i++)
                {
                    if (m_bViewChecked[i] == bCheck)
                    {
                        sortedList.Add(m_ViewList[i]);
                        sortedNames.Add(m_ViewNames[i]);
                        sortedNamesLocalized.Add(m_ViewNamesLocalized[i]);
                        viewsDisplayed.Add(m_bViewDisplayed[i]);
                        viewsChecked.Add(m_bViewChecked[i]);
                    }
                }
                pass++;
                bCheck = false;
            }
            // save to the lists to be displayed
            m_ViewList = sortedList;
            m_ViewNames = sortedNames;
            m_ViewNamesLocalized = sortedNamesLocalized;
            m_bViewDisplayed = (bool[])(viewsDisplayed.ToArray(typeof(bool)));
            m_bViewChecked = (bool[])(viewsChecked.ToArray(typeof(bool)));
            m_bOrdered = true;

            // redisplay the sorted list
            RebuildViewList();
        }
        // sort view type names alphabetically in a new (temporary) list
        private List<string> SortViewTypeNames(Sorting sortType)
        {
            // Insertion sort of the type enum names, not their localized text. A name is inserted
            // before the first entry it strictly precedes, so equal names keep their input order.
            // string.Compare is culture-sensitive.
            List<string> sortedNames = new List<string>();
            int count = listViewTypes.Items.Count;
            for (int i = 0; i < count; i++)
            {
                int sortedCount = sortedNames.Count;
                int j = 0;
                while (j < sortedCount)
                {
                    if ((sortType == Sorting.Ascending && string.Compare(listViewTypes.Items[i].Name, sortedNames[j]) < 0) ||
                        (sortType == Sorting.Descending && string.Compare(listViewTypes.Items[i].Name, sortedNames[j]) > 0))
                    {
                        break;
                    }
                    j++;
                }
                // add the name in the on the appropriate place already inserted to the list
                sortedNames.Insert(j, listViewTypes.Items[i].Name);
            }
            return sortedNames;
        }

        private void sortOnViewTypeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // sort in ascending order
            if (m_bAscending)
            {
                SortOnViewType(Sorting.Ascending);
            }
            else
            {
                SortOnViewType(Sorting.Descending);
            }
            m_bAscending = !m_bAscending;
        }

        private void SortOnViewType(Sorting sortType)
        {
            // Groups views by view type in SortViewTypeNames order. Within each group, views are
            // inserted by ascending localized name whatever the direction, so only the order of
            // the groups flips. All five arrays are rebuilt together, and the flag arrays are
            // reallocated from them.
            List<Autodesk.Revit.DB.View> sortedList = new List<Autodesk.Revit.DB.View>();
            List<string> sortedNames = new List<string>();
            List<string> sortedNamesLocalized = new List<string>();
            ArrayList viewsDisplayed = new ArrayList();
            ArrayList viewsChecked = new ArrayList();
            // actually sort the names of the view types themselves
            List<string> viewTypeNames = SortViewTypeNames(sortType);

            int countTypes = viewTypeNames.Count;
            int countViews = m_ViewList.Count;
            for (int i = 0; i < countTypes; i++)
            {
                string viewTypeName = viewTypeNames[i];
                ViewType viewType = (ViewType)Enum.Parse(typeof(Autodesk.Revit.DB.ViewType), viewTypeName, true);
                // find all the views with that viewtype and add them to the sorted list
                for (int j = 0; j < countViews; j++)
                {
                    if (m_ViewList[j].ViewType == viewType)
                    {
                        // sort by name, so find where to insert this new view2
                        int countSorted = sortedList.Count;
                        // The first loop finds where this type's block starts. Because types are
                        // handled one at a time, the block sits at the end. The second loop moves
                        // past names that are not greater than the new one. Example: block [Alpha,
                        // Delta] plus Beta stops at Delta, giving [Alpha, Beta, Delta].
                        int k = 0;
                        for (; k < countSorted; k++)
                        {
                            if (sortedList[k].ViewType == viewType)
                            {
                                break;
                            }
                        }
                        for (; k < countSorted; k++)
                        {
                            if (string.Compare(m_ViewNamesLocalized[j], sortedNamesLocalized[k]) < 0)
                            {
                                break;
                            }
                        }
                        // insert the views and viewnames at appropriate places
                        sortedList.Insert(k, m_ViewList[j]);
                        sortedNames.Insert(k, m_ViewNames[j]);
                        sortedNamesLocalized.Insert(k, m_ViewNamesLocalized[j]);
                        viewsDisplayed.Insert(k, m_bViewDisplayed[j]);
                        viewsChecked.Insert(k, m_bViewChecked[j]);
                    }
                }
            }
            // save to the lists to be displayed
            m_ViewList = sortedList;
            m_ViewNames = sortedNames;
            m_ViewNamesLocalized = sortedNamesLocalized;
            m_bViewDisplayed = (bool[])(viewsDisplayed.ToArray(typeof(bool)));
            m_bViewChecked = (bool[])(viewsChecked.ToArray(typeof(bool)));
            m_bOrdered = true;

            // redisplay the sorted list
            RebuildViewList();
        }
        
        // rebuild the list of views based on the member variables using their current places
		private void RebuildViewList()
		{
            // list all the viewsheets and checkmarks
            listViewSelectedViewsSheets.Items.Clear();
            // The count comes from the flag array, which every reorder rebuilds alongside the
            // three lists. Each Checked assignment raises ItemCheck, which writes the same value
            // back.
            int count = m_bViewChecked.Count();
            for (int i = 0; i < count; i++)
            {
                // only add those on the list
                if (m_bViewDisplayed[i])
                {
                    ListViewItem item = listViewSelectedViewsSheets.Items.Add(m_ViewNamesLocalized[i]);
                    item.Name = m_ViewNames[i];
                    item.Checked = m_bViewChecked[i];
                }
            }
		}
		
		private enum Sorting {Ascending = 1, Descending = 2};
        // sort sheet names
        private List<string> SortAlphabetically(Sorting sortType)
        {
            // Insertion sort of the localized names, the text the user sees. With Descending, a
            // name goes before the first entry it exceeds; ties keep their input order.
            List<string> sortedNames = new List<string>();
            if (m_ViewNamesLocalized == null)
            {
                return sortedNames;
            }
            int count = m_ViewNamesLocalized.Count;
            for (int i = 0; i < count; i++)
            {
                int sortedCount = sortedNames.Count;
                int j = 0;
                while (j < sortedCount)
                {
                    if ((sortType == Sorting.Ascending && string.Compare(m_ViewNamesLocalized[i], sortedNames[j]) < 0) ||
                        (sortType == Sorting.Descending && string.Compare(m_ViewNamesLocalized[i], sortedNames[j]) > 0))
                    {
                        break;
                    }
                    j++;
                }
                // add the name in the ascending place already inserted to the list
                sortedNames.Insert(j, m_ViewNamesLocalized[i]);
            }
            return sortedNames;
        }
        
        private void SortOnNames(Sorting sortType)
        {
            // Rebuilds the five arrays in sorted-name order, matching each sorted localized name
            // to the first view that has it. The reorder is marked so saving keeps it.
            List<Autodesk.Revit.DB.View> sortedList = new List<Autodesk.Revit.DB.View>();
            List<string> sortedNames = new List<string>();
            List<string> sortedNamesLocalized = new List<string>();
            ArrayList viewsDisplayed = new ArrayList();
            ArrayList viewsChecked = new ArrayList();
            // first sort the names of the view names themselves
            List<string> sortedViewNames = SortAlphabetically(sortType);

            int countNames = sortedViewNames.Count;
            for (int i = 0; i < countNames; i++)
            {
                string sortedViewName = sortedViewNames[i];
                for (int j = 0; j < countNames; j++)
                {
                    if (m_ViewNamesLocalized[j] != sortedViewName)
                    {
                        continue;
                    }
                    // copy the data w the sorted name
                    sortedList.Add(m_ViewList[j]);
                    sortedNames.Add(m_ViewNames[j]);
                    sortedNamesLocalized.Add(m_ViewNamesLocalized[j]);
                    viewsDisplayed.Add(m_bViewDisplayed[j]);
                    viewsChecked.Add(m_bViewChecked[j]);
                    break;
                }
            }
            // save to the lists to be displayed
            m_ViewList = sortedList;
            m_ViewNames = sortedNames;
            m_ViewNamesLocalized = sortedNamesLocalized;
            m_bViewDisplayed = (bool[])(viewsDisplayed.ToArray(typeof(bool)));
            m_bViewChecked = (bool[])(viewsChecked.ToArray(typeof(bool)));
            m_bOrdered = true;

            // redisplay the sorted list
            RebuildViewList();
        }

        private void sortAlphabeticallyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // sort in ascending order
            if (m_bAscending)
            {
                SortOnNames(Sorting.Ascending);
            }
            else
            {
                SortOnNames(Sorting.Descending);
            }
            m_bAscending = !m_bAscending;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container, which owns the sort context menu, before the base
            // form releases its controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectViewsDialog));
            this.listViewSelectedViewsSheets = new System.Windows.Forms.ListView();
            this.columnHeaderSet = new System.Windows.Forms.ColumnHeader();
            this.groupBoxShow = new System.Windows.Forms.GroupBox();
            this.buttonCheckNoneViewType = new System.Windows.Forms.Button();
            this.buttonCheckAllViewType = new System.Windows.Forms.Button();
            this.listViewTypes = new System.Windows.Forms.ListView();
            this.buttonCheckAll = new System.Windows.Forms.Button();
            this.buttonCheckNone = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelName = new System.Windows.Forms.Label();
            this.comboBoxSets = new System.Windows.Forms.ComboBox();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonSaveAs = new System.Windows.Forms.Button();
            this.buttonDelete = new System.Windows.Forms.Button();
            this.buttonRename = new System.Windows.Forms.Button();
            this.buttonSort = new System.Windows.Forms.Button();
            this.buttonUp = new System.Windows.Forms.Button();
            this.buttonDown = new System.Windows.Forms.Button();
            this.contextMenuStripSort = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.sortAlphabeticallyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sortOnViewTypeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.setCheckedItemsToTheTopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.groupBoxShow.SuspendLayout();
            this.contextMenuStripSort.SuspendLayout();
            this.SuspendLayout();
            // 
            // listViewSelectedViewsSheets
            // 
            this.listViewSelectedViewsSheets.CheckBoxes = true;
            this.listViewSelectedViewsSheets.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderSet});
            resources.ApplyResources(this.listViewSelectedViewsSheets, "listViewSelectedViewsSheets");
            this.listViewSelectedViewsSheets.Name = "listViewSelectedViewsSheets";
            this.listViewSelectedViewsSheets.UseCompatibleStateImageBehavior = false;
            this.listViewSelectedViewsSheets.View = System.Windows.Forms.View.Details;
            this.listViewSelectedViewsSheets.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listViewSelectedViewsSheets_ItemCheck);
            // 
            // columnHeaderSet
            // 
            resources.ApplyResources(this.columnHeaderSet, "columnHeaderSet");
            // 
            // groupBoxShow
            // 
            this.groupBoxShow.Controls.Add(this.buttonCheckNoneViewType);
            this.groupBoxShow.Controls.Add(this.buttonCheckAllViewType);
            this.groupBoxShow.Controls.Add(this.listViewTypes);
            resources.ApplyResources(this.groupBoxShow, "groupBoxShow");
            this.groupBoxShow.Name = "groupBoxShow";
            this.groupBoxShow.TabStop = false;
            // 
            // buttonCheckNoneViewType
            // 
            resources.ApplyResources(this.buttonCheckNoneViewType, "buttonCheckNoneViewType");
            this.buttonCheckNoneViewType.Name = "buttonCheckNoneViewType";
            this.buttonCheckNoneViewType.UseVisualStyleBackColor = true;
            this.buttonCheckNoneViewType.Click += new System.EventHandler(this.buttonCheckNoneViewType_Click);
            // 
            // buttonCheckAllViewType
            // 
            resources.ApplyResources(this.buttonCheckAllViewType, "buttonCheckAllViewType");
            this.buttonCheckAllViewType.Name = "buttonCheckAllViewType";
            this.buttonCheckAllViewType.UseVisualStyleBackColor = true;
            this.buttonCheckAllViewType.Click += new System.EventHandler(this.buttonCheckAllViewType_Click);
            // 
            // listViewTypes
            // 
            resources.ApplyResources(this.listViewTypes, "listViewTypes");
            this.listViewTypes.CheckBoxes = true;
            this.listViewTypes.Name = "listViewTypes";
            this.listViewTypes.UseCompatibleStateImageBehavior = false;
            this.listViewTypes.View = System.Windows.Forms.View.List;
            this.listViewTypes.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listViewTypes_ItemCheck);
            // 
            // buttonCheckAll
            // 
            resources.ApplyResources(this.buttonCheckAll, "buttonCheckAll");
            this.buttonCheckAll.Name = "buttonCheckAll";
            this.buttonCheckAll.UseVisualStyleBackColor = true;
            this.buttonCheckAll.Click += new System.EventHandler(this.buttonCheckAll_Click);
            // 
            // buttonCheckNone
            // 
            resources.ApplyResources(this.buttonCheckNone, "buttonCheckNone");
            this.buttonCheckNone.Name = "buttonCheckNone";
            this.buttonCheckNone.UseVisualStyleBackColor = true;
            this.buttonCheckNone.Click += new System.EventHandler(this.buttonCheckNone_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // labelName
            // 
            resources.ApplyResources(this.labelName, "labelName");
            this.labelName.Name = "labelName";
            // 
            // comboBoxSets
            // 
            this.comboBoxSets.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSets.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxSets, "comboBoxSets");
            this.comboBoxSets.Name = "comboBoxSets";
            this.comboBoxSets.SelectedIndexChanged += new System.EventHandler(this.comboBoxSets_SelectedIndexChanged);
            // 
            // buttonSave
            // 
            resources.ApplyResources(this.buttonSave, "buttonSave");
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // buttonSaveAs
            // 
            resources.ApplyResources(this.buttonSaveAs, "buttonSaveAs");
            this.buttonSaveAs.Name = "buttonSaveAs";
            this.buttonSaveAs.UseVisualStyleBackColor = true;
            this.buttonSaveAs.Click += new System.EventHandler(this.buttonSaveAs_Click);
            // 
            // buttonDelete
            // 
            resources.ApplyResources(this.buttonDelete, "buttonDelete");
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.UseVisualStyleBackColor = true;
            this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
            // 
            // buttonRename
            // 
            resources.ApplyResources(this.buttonRename, "buttonRename");
            this.buttonRename.Name = "buttonRename";
            this.buttonRename.UseVisualStyleBackColor = true;
            this.buttonRename.Click += new System.EventHandler(this.buttonRename_Click);
            // 
            // buttonSort
            // 
            resources.ApplyResources(this.buttonSort, "buttonSort");
            this.buttonSort.Image = Mirilix.WelvoDor.Properties.Resources.arrow_sort_black;
            this.buttonSort.Name = "buttonSort";
            this.buttonSort.UseVisualStyleBackColor = true;
            this.buttonSort.Click += new System.EventHandler(this.buttonSort_Click);
            // 
            // buttonUp
            // 
            resources.ApplyResources(this.buttonUp, "buttonUp");
            this.buttonUp.Image = Mirilix.WelvoDor.Properties.Resources.arrow_up_black;
            this.buttonUp.Name = "buttonUp";
            this.buttonUp.UseVisualStyleBackColor = true;
            this.buttonUp.Click += new System.EventHandler(this.buttonUp_Click);
            // 
            // buttonDown
            // 
            resources.ApplyResources(this.buttonDown, "buttonDown");
            this.buttonDown.Image = Mirilix.WelvoDor.Properties.Resources.arrow_down_black;
            this.buttonDown.Name = "buttonDown";
            this.buttonDown.UseVisualStyleBackColor = true;
            this.buttonDown.Click += new System.EventHandler(this.buttonDown_Click);
            // 
            // contextMenuStripSort
            // 
            this.contextMenuStripSort.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sortAlphabeticallyToolStripMenuItem,
            this.sortOnViewTypeToolStripMenuItem,
            this.toolStripMenuItem2,
            this.setCheckedItemsToTheTopToolStripMenuItem});
            this.contextMenuStripSort.Name = "contextMenuStripSort";
            this.contextMenuStripSort.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenuStripSort.ShowImageMargin = false;
            resources.ApplyResources(this.contextMenuStripSort, "contextMenuStripSort");
            // 
            // sortAlphabeticallyToolStripMenuItem
            // 
            this.sortAlphabeticallyToolStripMenuItem.Name = "sortAlphabeticallyToolStripMenuItem";
            resources.ApplyResources(this.sortAlphabeticallyToolStripMenuItem, "sortAlphabeticallyToolStripMenuItem");
            this.sortAlphabeticallyToolStripMenuItem.Click += new System.EventHandler(this.sortAlphabeticallyToolStripMenuItem_Click);
            // 
            // sortOnViewTypeToolStripMenuItem
            // 
            this.sortOnViewTypeToolStripMenuItem.Name = "sortOnViewTypeToolStripMenuItem";
            resources.ApplyResources(this.sortOnViewTypeToolStripMenuItem, "sortOnViewTypeToolStripMenuItem");
            this.sortOnViewTypeToolStripMenuItem.Click += new System.EventHandler(this.sortOnViewTypeToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
            // 
            // setCheckedItemsToTheTopToolStripMenuItem
            // 
            this.setCheckedItemsToTheTopToolStripMenuItem.Name = "setCheckedItemsToTheTopToolStripMenuItem";
            resources.ApplyResources(this.setCheckedItemsToTheTopToolStripMenuItem, "setCheckedItemsToTheTopToolStripMenuItem");
            this.setCheckedItemsToTheTopToolStripMenuItem.Click += new System.EventHandler(this.setCheckedItemsToTheTopToolStripMenuItem_Click);
            // 
            // SelectViewsDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonDown);
            this.Controls.Add(this.buttonUp);
            this.Controls.Add(this.buttonSort);
            this.Controls.Add(this.buttonRename);
            this.Controls.Add(this.buttonDelete);
            this.Controls.Add(this.buttonSaveAs);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.comboBoxSets);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.buttonCheckNone);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCheckAll);
            this.Controls.Add(this.groupBoxShow);
            this.Controls.Add(this.listViewSelectedViewsSheets);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectViewsDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.SelectViewsDialog_Load);
            this.Shown += new System.EventHandler(this.SelectViewsDialog_Shown);
            this.groupBoxShow.ResumeLayout(false);
            this.contextMenuStripSort.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
