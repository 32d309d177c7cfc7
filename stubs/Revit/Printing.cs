// Stand-in for the Autodesk Revit API (a CAD host that can't be had here): printing. SubmitPrint does
// the printer driver's part: one PostScript page for the view, sized and turned as the current print
// setting says, with the view's name on it. The paper sizes are the printer's forms.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Mirilix.SDK;

namespace Autodesk.Revit.DB
{
    public enum PageOrientationType { Portrait, Landscape }
    public enum PaperPlacementType { Center, Margins }
    public enum MarginType { ExternalMargins, StandardMargins, UserDefinedMargins }
    public enum ZoomType { FitToPage, Zoom }
    public enum HiddenLineViewsType { VectorProcessing, RasterProcessing }
    public enum RasterQualityType { DPI_72, DPI_150, DPI_300, DPI_600 }
    public enum ColorDepthType { BlackLine, GrayScale, Color }
    public enum PrintRange { Current, Visible, Select }

    public class PaperSize
    {
        private string m_name;
        private int m_width;    // tenths of a millimetre
        private int m_height;

        internal PaperSize(Media form)
        {
            m_name = form.MediaName;
            m_width = (int)Math.Round(form.Width * 254);
            m_height = (int)Math.Round(form.Height * 254);
        }

        public string Name { get { return m_name; } }
        internal int Width { get { return m_width; } }
        internal int Height { get { return m_height; } }
    }

    public class PrintParameters
    {
        public PaperSize PaperSize { get; set; }
        public PageOrientationType PageOrientation { get; set; }
        public PaperPlacementType PaperPlacement { get; set; }
        public MarginType MarginType { get; set; }
        public double UserDefinedMarginX { get; set; }
        public double UserDefinedMarginY { get; set; }
        public ZoomType ZoomType { get; set; }
        public int Zoom { get; set; } = 100;
        public HiddenLineViewsType HiddenLineViews { get; set; }
        public bool ViewLinksinBlue { get; set; }
        public bool HideReforWorkPlanes { get; set; }
        public bool HideUnreferencedViewTages { get; set; }
        public bool HideScopeBoxes { get; set; }
        public bool HideCropBoundaries { get; set; }
        public bool ReplaceHalftoneWithThinLines { get; set; }
        public RasterQualityType RasterQuality { get; set; } = RasterQualityType.DPI_300;
        public ColorDepthType ColorDepth { get; set; } = ColorDepthType.Color;

        internal PrintParameters Copy() { return (PrintParameters)MemberwiseClone(); }
    }

    public interface IPrintSetting
    {
        string Name { get; }
        PrintParameters PrintParameters { get; }
    }

    /// <summary>A named print setting stored in the document.</summary>
    public class PrintSetting : Element, IPrintSetting
    {
        public PrintParameters PrintParameters { get; internal set; }
    }

    /// <summary>The unnamed setting the print dialog edits for this session.</summary>
    public class InSessionPrintSetting : IPrintSetting
    {
        public string Name { get { return "<In-Session>"; } }
        public PrintParameters PrintParameters { get; internal set; }
    }

    public class PrintSetup
    {
        private readonly Document m_doc;
        private readonly InSessionPrintSetting m_inSession;

        internal PrintSetup(Document doc, PaperSize defaultPaper)
        {
            m_doc = doc;
            m_inSession = new InSessionPrintSetting { PrintParameters = new PrintParameters { PaperSize = defaultPaper } };
            CurrentPrintSetting = m_inSession;
        }

        public IPrintSetting CurrentPrintSetting { get; set; }

        /// <summary>Stores the current parameters as a new named setting, which becomes the current one.</summary>
        public bool SaveAs(string newName)
        {
            if (m_doc.PrintSettings.Any(s => s.Name == newName))
                return false;
            var setting = new PrintSetting { Name = newName, PrintParameters = CurrentPrintSetting.PrintParameters.Copy() };
            m_doc.PrintSettings.Add(setting);
            CurrentPrintSetting = setting;
            return true;
        }

        /// <summary>Deletes the current named setting; the in-session one becomes current.</summary>
        public bool Delete()
        {
            var setting = CurrentPrintSetting as PrintSetting;
            if (setting == null)
                return false;
            m_doc.PrintSettings.Remove(setting);
            CurrentPrintSetting = m_inSession;
            return true;
        }
    }

    public class PrintManager
    {
#pragma warning disable 0649
        /// <summary>
        /// Revit exposes print-to-file as the public PrintToFile property; this stub has no such
        /// property and nothing in this class assigns the field.
        /// </summary>
        private bool m_bPrintToFile;    // set by the plug-in through reflection
#pragma warning restore 0649

        internal PrintManager(Document doc)
        {
            PaperSizes = PushbuttonPub.GetPrinterForms().Select(f => new PaperSize(f)).ToList();
            PrintSetup = new PrintSetup(doc, PaperSizes[0]);
        }

        public PrintSetup PrintSetup { get; private set; }
        public PrintRange PrintRange { get; set; }
        public string PrintToFileName { get; set; }

        /// <summary>The forms of the selected printer.</summary>
        public IList<PaperSize> PaperSizes { get; private set; }

        public void SelectNewPrintDriver(string printerName)
        {
            // Only the one printer named by PushbuttonPub.GetPrinterName is accepted, and nothing
            // is switched, whereas Revit selects any installed printer by name.
            if (printerName != PushbuttonPub.GetPrinterName())
                throw new ArgumentException("No such printer: " + printerName);
        }

        /// <summary>Prints the view with the current print setting into PrintToFileName as PostScript.</summary>
        public bool SubmitPrint(View view)
        {
            // Here, printing without print-to-file throws, where Revit would send the job to the
            // selected printer.
            if (!m_bPrintToFile)
                throw new InvalidOperationException("Only printing to a file is possible here.");

            // Only the paper size and orientation shape the page here. The margins, zoom,
            // hidden-line, raster and colour settings that Revit applies to a print are ignored.
            PrintParameters p = PrintSetup.CurrentPrintSetting.PrintParameters;
            double a = p.PaperSize.Width / 254.0 * 72, b = p.PaperSize.Height / 254.0 * 72;
            bool landscape = p.PageOrientation == PageOrientationType.Landscape;
            double w = landscape ? Math.Max(a, b) : Math.Min(a, b);
            double h = landscape ? Math.Min(a, b) : Math.Max(a, b);

            var ps = new StringBuilder();
            ps.AppendLine("%!PS-Adobe-3.0");
            ps.AppendLine(Fmt("%%BoundingBox: 0 0 {0:0} {1:0}", w, h));
            ps.AppendLine(Fmt("<< /PageSize [{0:0.##} {1:0.##}] >> setpagedevice", w, h));
            ps.AppendLine(Fmt("0.5 setlinewidth 18 18 {0:0.##} {1:0.##} rectstroke", w - 36, h - 36));
            ps.AppendLine(Fmt("/Helvetica findfont {0:0.#} scalefont setfont", Math.Min(w, h) / 24));
            ps.AppendLine(Fmt("{0:0.##} {1:0.##} moveto ", w / 2, h / 2) + PsString(view.ViewName) +
                " dup stringwidth pop 2 div neg 0 rmoveto show");
            var sheet = view as ViewSheet;
            if (sheet != null)
            {
                ps.AppendLine(Fmt("/Helvetica findfont {0:0.#} scalefont setfont", Math.Min(w, h) / 48));
                ps.AppendLine(Fmt("{0:0.##} {1:0.##} moveto ", w / 2, h / 2 - Math.Min(w, h) / 16) + PsString(sheet.SheetNumber) +
                    " dup stringwidth pop 2 div neg 0 rmoveto show");
            }
            ps.AppendLine("showpage");
            File.WriteAllText(PrintToFileName, ps.ToString(), Encoding.GetEncoding("ISO-8859-1"));
            return true;
        }

        private static string Fmt(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        private static string PsString(string text)
        {
            var sb = new StringBuilder("(");
            foreach (char c in text ?? string.Empty)
            {
                if (c == '(' || c == ')' || c == '\\') sb.Append('\\').Append(c);
                else if (c < 32 || c > 255) sb.Append('?');
                else if (c > 126) sb.Append('\\').Append(Convert.ToString(c, 8));
                else sb.Append(c);
            }
            return sb.Append(')').ToString();
        }
    }
}
