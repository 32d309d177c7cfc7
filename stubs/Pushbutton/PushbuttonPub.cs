// Stand-in for the Pushbutton PDF framework (the maker's framework, which can't be had here): its log,
// its printer and the licence check. The licence check always refuses: nothing here can pass it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Mirilix.Utilities.AdDebug;

namespace Mirilix.SDK
{
    public static class PushbuttonPub
    {
        public const string APP_NAME = "Pushbutton PDF";

        public static readonly DebugLog log = new DebugLog();

        public static string GetVersion() { return typeof(PushbuttonPub).Assembly.GetName().Version.ToString(); }

        public static string GetVersionNumber(int pProductCode) { return GetVersion(); }

        /// <summary>The serial number the product is registered with; none here.</summary>
        public static string GetSerialNumber(int[] pProductCodes) { return string.Empty; }

        public static string GetPrinterName() { return APP_NAME; }

        /// <summary>The forms of the Pushbutton PDF printer, portrait, in inches.</summary>
        public static List<Media> GetPrinterForms()
        {
            return new List<Media>
            {
                new Media("Letter", 8.5, 11), new Media("Legal", 8.5, 14), new Media("Tabloid", 11, 17),
                new Media("ANSI C", 17, 22), new Media("ANSI D", 22, 34), new Media("ANSI E", 34, 44),
                new Media("A4", 210 / 25.4, 297 / 25.4), new Media("A3", 297 / 25.4, 420 / 25.4),
                new Media("A2", 420 / 25.4, 594 / 25.4), new Media("A1", 594 / 25.4, 841 / 25.4),
                new Media("A0", 841 / 25.4, 1189 / 25.4)
            };
        }

        /// <summary>The licence check. This stand-in has no licence to give and always refuses.</summary>
        public static bool ShowRegister(IntPtr pHwnd, int[] pProductCodes, bool pSilent, string pProductName)
        {
            log.Log("Licence", "No licence for " + pProductName + ": refused.");
            return false;
        }

        public static void ReleaseLicense() { }
    }
}

namespace Mirilix.Utilities.AdDebug
{
    /// <summary>The framework's log file, in the temp folder.</summary>
    public class DebugLog
    {
        private readonly object m_lock = new object();
        private string m_path = Path.Combine(Path.GetTempPath(), "Pushbutton.log");
        private int m_depth;

        public void Open(string pFileName, string pHeader, string pSerial)
        {
            m_path = Path.Combine(Path.GetTempPath(), pFileName);
            Write(pHeader + " serial:" + pSerial);
        }

        public void Begin(string pName) { Write("Begin " + pName); m_depth++; }

        public void End(string pResult) { m_depth = Math.Max(0, m_depth - 1); Write("End " + pResult); }

        public void Log(string pWhere, string pMessage) { Write(Join(pWhere, pMessage)); }

        public void Debug(string pMessage) { Write("DEBUG " + pMessage); }

        public void Err(string pWhere, string pMessage, Exception pEx = null) { Write("ERROR " + Join(pWhere, pMessage) + (pEx == null ? "" : " " + pEx)); }

        public void Err(Exception pEx) { Err(null, null, pEx); }

        /// <summary>Opens the log in the system's viewer.</summary>
        public void Show(string pTitle) { Process.Start(m_path); }

        private static string Join(string pWhere, string pMessage)
        {
            return string.IsNullOrEmpty(pWhere) ? pMessage : pWhere + ": " + pMessage;
        }

        private void Write(string pLine)
        {
            lock (m_lock)
                File.AppendAllText(m_path, DateTime.Now.ToString("s") + " " + new string(' ', 2 * m_depth) + pLine + Environment.NewLine);
        }
    }
}
