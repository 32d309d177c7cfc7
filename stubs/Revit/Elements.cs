// Stand-in for the Autodesk Revit API (a CAD host that can't be had here): the elements of a model
// (views, sheets, title blocks) and the collector that finds them, as far as the plug-in uses them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ViewType
    {
        Undefined, FloorPlan, CeilingPlan, Elevation, ThreeD, Schedule, DrawingSheet, Report, DraftingView,
        Legend, EngineeringPlan, AreaPlan, Section, Detail, CostReport, LoadsReport, PresureLossReport,
        ColumnSchedule, PanelSchedule, Walkthrough, Rendering
    }

    public enum BuiltInCategory { INVALID, OST_TitleBlocks }

    public enum BuiltInParameter { SHEET_NUMBER, SHEET_WIDTH, SHEET_HEIGHT }

    public class Element
    {
        public virtual string Name { get; set; }
        public BuiltInCategory Category { get; set; }
    }

    public class View : Element
    {
        public ViewType ViewType { get; set; }
        public bool CanBePrinted { get; set; }
        public string ViewName { get { return Name; } set { Name = value; } }
    }

    public class View3D : View
    {
        public View3D() { ViewType = ViewType.ThreeD; }
    }

    public class ViewSheet : View
    {
        public ViewSheet() { ViewType = ViewType.DrawingSheet; }
        public string SheetNumber { get; set; }
        public ViewSet Views { get; } = new ViewSet();
    }

    public class ViewSet : IEnumerable
    {
        private readonly List<View> m_views = new List<View>();
        public int Size { get { return m_views.Count; } }
        public void Insert(View view) { m_views.Add(view); }
        public IEnumerator GetEnumerator() { return m_views.GetEnumerator(); }
    }

    /// <summary>A placed family; here only title blocks, with the sheet number and size they carry.</summary>
    public class FamilyInstance : Element
    {
        private readonly Dictionary<BuiltInParameter, Parameter> m_params = new Dictionary<BuiltInParameter, Parameter>();
        public Parameter get_Parameter(BuiltInParameter id)
        {
            Parameter p;
            return m_params.TryGetValue(id, out p) ? p : null;
        }
        public void set_Parameter(BuiltInParameter id, Parameter p) { m_params[id] = p; }
    }

    /// <summary>A parameter holding a string or a length in feet (Revit's internal unit).</summary>
    public class Parameter
    {
        private readonly string m_string;
        private readonly double m_double;
        public Parameter(string value) { m_string = value; }
        public Parameter(double feet) { m_double = feet; }
        public string AsString() { return m_string; }
        public double AsDouble() { return m_double; }
        public string AsValueString()
        {
            return m_string ?? (m_double * 304.8).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " mm";
        }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> m_elements;

        public FilteredElementCollector(Document document)
        {
            m_elements = document.Elements;
        }

        /// <summary>Keeps elements of the class or of a class derived from it.</summary>
        public FilteredElementCollector OfClass(Type type)
        {
            m_elements = m_elements.Where(e => type.IsInstanceOfType(e)).ToList();
            return this;
        }

        public FilteredElementCollector OfCategory(BuiltInCategory category)
        {
            m_elements = m_elements.Where(e => e.Category == category).ToList();
            return this;
        }

        public IList<Element> ToElements() { return m_elements.ToList(); }
        public IEnumerator<Element> GetEnumerator() { return m_elements.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
