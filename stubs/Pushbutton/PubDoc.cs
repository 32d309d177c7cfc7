// Stand-in for the Pushbutton PDF framework's publication document (the maker's framework, which can't be
// had here): it collects PostScript pages, their labels and the document information, and hands the
// conversion to PDF on to Ghostscript.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Mirilix.SDK
{
    public class PubDoc
    {
        private readonly bool m_bVisible;
        private readonly List<KeyValuePair<string, string>> m_pages = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string, string>> m_info = new List<KeyValuePair<string, string>>();

        public PubDoc(bool pVisible) { m_bVisible = pVisible; }

        public string ConverterErrorDescription { get; private set; }

        public string GetTempPsFileName()
        {
            return Path.Combine(Path.GetTempPath(), "pbpdf-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>Adds the pages of a PostScript file; 0 when added.</summary>
        public int AddPage(string pPsFile, int pCopies, JobOpts pJobOpts, int pFlags, string pLabel = null)
        {
            if (!File.Exists(pPsFile))
                return -1;
            for (int i = 0; i < pCopies; i++)
                m_pages.Add(new KeyValuePair<string, string>(pPsFile, pLabel));
            return 0;
        }

        public int GetPageCount() { return m_pages.Count; }

        public void AddCustomInfo(string pKey, string pValue)
        {
            m_info.RemoveAll(i => i.Key == pKey);
            m_info.Add(new KeyValuePair<string, string>(pKey, pValue ?? string.Empty));
        }

        public void SetDocInfo(string pTitle, string pAuthor, DateTime pCreated, DateTime pModified)
        {
            AddCustomInfo("Title", pTitle);
            AddCustomInfo("Author", pAuthor);
            AddCustomInfo("CreationDate", pCreated.ToString("'D:'yyyyMMddHHmmss"));
            AddCustomInfo("ModDate", pModified.ToString("'D:'yyyyMMddHHmmss"));
        }

        /// <summary>Asks for the PDF's name; empty when cancelled.</summary>
        public string ShowSaveAs(IntPtr pHwnd, string pFileName, string pAppName, JobOpts pJobOpts)
        {
            using (var dialog = new SaveFileDialog())
            {
                dialog.Title = pAppName;
                dialog.FileName = Path.GetFileName(pFileName);
                dialog.InitialDirectory = Path.GetDirectoryName(pFileName);
                dialog.Filter = "PDF (*.pdf)|*.pdf";
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : string.Empty;
            }
        }

        /// <summary>Writes the pages into one PDF, then opens it when the application's OpenInViewer is on.</summary>
        public pbSaveAsResultEnu SaveAs(IntPtr pHwnd, int[] pProductCodes, string pFileName, string pAppName)
        {
            if (m_pages.Count == 0)
                return pbSaveAsResultEnu.SaveAsResultNoPsFiles;

            string marks = Path.Combine(Path.GetTempPath(), "pbpdf-" + Guid.NewGuid().ToString("N") + "-marks");
            var args = new StringBuilder("-q -dSAFER -dBATCH -dNOPAUSE -sDEVICE=pdfwrite -sOutputFile=" + Quote(pFileName));
            var files = new List<string>();
            for (int i = 0; i < m_pages.Count; i++)
            {
                if (m_pages[i].Value != null)
                {
                    files.Add(marks + i + ".ps");
                    File.WriteAllText(files.Last(), "[/Label " + PdfString(m_pages[i].Value) + " /PAGELABEL pdfmark\n");
                    args.Append(' ').Append(Quote(files.Last()));
                }
                args.Append(' ').Append(Quote(m_pages[i].Key));
            }
            files.Add(marks + ".ps");
            File.WriteAllText(files.Last(), "[" + string.Concat(m_info.Select(i => " (" + i.Key + ") cvn " +
                (i.Key == "CreationDate" || i.Key == "ModDate" ? "(" + i.Value + ")" : PdfString(i.Value)))) + " /DOCINFO pdfmark\n");
            args.Append(' ').Append(Quote(files.Last()));

            var start = new ProcessStartInfo("gs", args.ToString())
            {
                UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true, CreateNoWindow = true
            };
            using (Process gs = Process.Start(start))
            {
                string output = gs.StandardOutput.ReadToEnd() + gs.StandardError.ReadToEnd();
                gs.WaitForExit();
                files.ForEach(File.Delete);
                if (gs.ExitCode != 0)
                {
                    ConverterErrorDescription = "Ghostscript exit code " + gs.ExitCode + ": " + output.Trim();
                    return pbSaveAsResultEnu.SaveAsResultConverterError;
                }
            }
            foreach (string page in m_pages.Select(p => p.Key).Distinct())
                File.Delete(page);

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AConversionSettings.REG_KEY + pAppName))
            {
                if (key != null && (string)key.GetValue("OpenInViewer", "0") == "1")
                {
                    try
                    {
                        Process.Start(pFileName);
                    }
                    catch (Exception)
                    {
                        return pbSaveAsResultEnu.SaveAsResultReaderNotInstalled;
                    }
                }
            }
            return pbSaveAsResultEnu.SaveAsResultSuccess;
        }

        private static string Quote(string arg) { return "\"" + arg.Replace("\"", "\\\"") + "\""; }

        /// <summary>A PostScript string: plain for ASCII text, else hex UTF-16 with a byte order mark, as PDF text strings allow.</summary>
        private static string PdfString(string text)
        {
            if (text.All(c => c >= ' ' && c < 127))
                return "(" + text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ")";
            return "<FEFF" + string.Concat(Encoding.BigEndianUnicode.GetBytes(text).Select(b => b.ToString("X2"))) + ">";
        }
    }
}
