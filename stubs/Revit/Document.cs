// Stand-in for the Autodesk Revit API (a CAD host that can't be had here): the application, its
// documents and their events. A model is read from a plain XML file of this stand-in's own:
//   <RevitModel units="METRIC|IMPERIAL">
//     <ProjectInformation ClientName="" Name="" IssueDate="" Status="" Address="" Number="" />
//     <View type="FloorPlan" name="Level 1" printable="true" active="true" />
//     <Sheet number="A101" name="Plans" width="841" height="594"><Place view="Level 1" /></Sheet>
//   </RevitModel>
// Title-block width and height are in millimetres. A saved document's title is its file name, as in Revit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.DB
{
    public enum DisplayUnit { IMPERIAL, METRIC }

    public class ProjectInfo : Element
    {
        public string ClientName { get; set; }
        public string IssueDate { get; set; }
        public string Status { get; set; }
        public string Address { get; set; }
        public string Number { get; set; }
    }

    public class Document
    {
        private readonly ApplicationServices.Application m_app;
        private readonly XDocument m_model;

        internal readonly List<Element> Elements = new List<Element>();

        public string PathName { get; private set; }
        public string Title { get; private set; }
        public View ActiveView { get; private set; }
        public DisplayUnit DisplayUnitSystem { get; private set; }
        public ProjectInfo ProjectInformation { get; private set; }
        public PrintManager PrintManager { get; private set; }
        public IList<PrintSetting> PrintSettings { get; } = new List<PrintSetting>();

        internal Document(ApplicationServices.Application app, string modelFile, string pathName, string title)
        {
            m_app = app;
            m_model = XDocument.Load(modelFile);
            PathName = pathName;
            XElement root = m_model.Root;
            Title = title ?? Path.GetFileNameWithoutExtension(pathName);
            DisplayUnitSystem = (string)root.Attribute("units") == "METRIC" ? DisplayUnit.METRIC : DisplayUnit.IMPERIAL;

            // Without a ProjectInformation element, ProjectInformation stays null in this stub,
            // whereas a Revit project document always has its project information element.
            XElement info = root.Element("ProjectInformation");
            if (info != null)
            {
                ProjectInformation = new ProjectInfo
                {
                    ClientName = (string)info.Attribute("ClientName"), Name = (string)info.Attribute("Name"),
                    IssueDate = (string)info.Attribute("IssueDate"), Status = (string)info.Attribute("Status"),
                    Address = (string)info.Attribute("Address"), Number = (string)info.Attribute("Number")
                };
                Elements.Add(ProjectInformation);
            }

            var views = new Dictionary<string, View>();
            foreach (XElement e in root.Elements("View"))
            {
                var type = (ViewType)Enum.Parse(typeof(ViewType), (string)e.Attribute("type"));
                View view = type == ViewType.ThreeD ? new View3D() : new View { ViewType = type };
                views[(string)e.Attribute("name")] = AddView(view, e);
            }
            foreach (XElement e in root.Elements("Sheet"))
            {
                var sheet = (ViewSheet)AddView(new ViewSheet { SheetNumber = (string)e.Attribute("number") }, e);
                foreach (XElement place in e.Elements("Place"))
                    sheet.Views.Insert(views[(string)place.Attribute("view")]);

                var titleBlock = new FamilyInstance { Name = "Title Block", Category = BuiltInCategory.OST_TitleBlocks };
                titleBlock.set_Parameter(BuiltInParameter.SHEET_NUMBER, new Parameter(sheet.SheetNumber));
                titleBlock.set_Parameter(BuiltInParameter.SHEET_WIDTH, new Parameter((double)e.Attribute("width") / 304.8));
                titleBlock.set_Parameter(BuiltInParameter.SHEET_HEIGHT, new Parameter((double)e.Attribute("height") / 304.8));
                Elements.Add(titleBlock);
            }
            PrintManager = new PrintManager(this);
        }

        private View AddView(View view, XElement e)
        {
            view.ViewName = (string)e.Attribute("name");
            view.CanBePrinted = (bool?)e.Attribute("printable") ?? true;
            if ((bool?)e.Attribute("active") == true)
                ActiveView = view;
            Elements.Add(view);
            return view;
        }

        public bool Save()
        {
            if (string.IsNullOrEmpty(PathName))
                throw new InvalidOperationException("The document has never been saved: use SaveAs.");
            m_model.Save(PathName);
            m_app.RaiseSaved(this);
            return true;
        }

        public void SaveAs(string filepath)
        {
            m_app.RaiseSavingAs(this, filepath);
            string original = PathName;
            m_model.Save(filepath);
            PathName = filepath;
            Title = Path.GetFileNameWithoutExtension(filepath);
            m_app.RaiseSavedAs(this, original);
        }

        /// <summary>
        /// This stub closes any document, the active one (the last in Documents) included, while
        /// Revit's API refuses to close the active document.
        /// </summary>
        public bool Close(bool saveModified)
        {
            if (saveModified && !string.IsNullOrEmpty(PathName))
                Save();
            m_app.RaiseClosing(this);
            m_app.Documents.Remove(this);
            m_app.RaiseClosed(this);
            return true;
        }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentClosingEventArgs : EventArgs
    {
        public DocumentClosingEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentClosedEventArgs : DocumentClosingEventArgs
    {
        public DocumentClosedEventArgs(Document document) : base(document) { }
    }

    public class DocumentSavedEventArgs : DocumentClosingEventArgs
    {
        public DocumentSavedEventArgs(Document document) : base(document) { }
    }

    public class DocumentSavingAsEventArgs : DocumentClosingEventArgs
    {
        public DocumentSavingAsEventArgs(Document document, string pathName) : base(document) { PathName = pathName; }
        public string PathName { get; }
    }

    public class DocumentSavedAsEventArgs : DocumentClosingEventArgs
    {
        public DocumentSavedAsEventArgs(Document document, string originalPath) : base(document) { OriginalPath = originalPath; }
        public string OriginalPath { get; }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        private int m_newProjects;

        /// <summary>
        /// A fixed string here, where Revit gives the running product's version name.
        /// </summary>
        public string VersionName { get { return "Revit stand-in"; } }

        /// <summary>Open documents, the active one last.</summary>
        public List<Document> Documents { get; } = new List<Document>();

        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;
        public event EventHandler<DocumentSavedEventArgs> DocumentSaved;
        public event EventHandler<DocumentSavingAsEventArgs> DocumentSavingAs;
        public event EventHandler<DocumentSavedAsEventArgs> DocumentSavedAs;

        internal void RaiseSaved(Document doc) { DocumentSaved?.Invoke(this, new DocumentSavedEventArgs(doc)); }
        internal void RaiseSavingAs(Document doc, string path) { DocumentSavingAs?.Invoke(this, new DocumentSavingAsEventArgs(doc, path)); }
        internal void RaiseSavedAs(Document doc, string original) { DocumentSavedAs?.Invoke(this, new DocumentSavedAsEventArgs(doc, original)); }
        internal void RaiseClosing(Document doc) { DocumentClosing?.Invoke(this, new DocumentClosingEventArgs(doc)); }
        internal void RaiseClosed(Document doc) { DocumentClosed?.Invoke(this, new DocumentClosedEventArgs(doc)); }

        public Document OpenDocumentFile(string fileName)
        {
            var doc = new Document(this, fileName, Path.GetFullPath(fileName), null);
            Documents.Add(doc);
            return doc;
        }

        /// <summary>A new, unsaved document made from a template model.</summary>
        public Document NewProjectDocument(string templateFileName)
        {
            var doc = new Document(this, templateFileName, string.Empty, "Project" + (++m_newProjects));
            Documents.Add(doc);
            return doc;
        }
    }
}

namespace Autodesk.Revit.UI
{
    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class UIApplication
    {
        public UIApplication(ApplicationServices.Application application) { Application = application; }

        public ApplicationServices.Application Application { get; }

        public UIDocument ActiveUIDocument
        {
            get { return Application.Documents.Count == 0 ? null : new UIDocument(Application.Documents.Last()); }
        }
    }
}
