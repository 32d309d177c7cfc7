// Stand-in for the Pushbutton PDF framework's SDK (the maker's framework, which can't be had here): the
// base classes a plug-in derives from, its conversion settings, page setups and the enums it checks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Win32;
using Mirilix.Core.Utilities;

namespace Mirilix.SDK
{
    public enum pbPageSetupTypeEnu { kePageSetupNone = 0, PSNative = 0, kePageSetupCustom = 1, kePageSetupGlobal = 2, PSLabel = 3 }

    public enum pbPageOrientationEnu { kePortrait = 0, keLandscape = 1 }

    public enum AddToPubDocResultEnu { Success = 0, addToPubDocSuccess = 0 }

    public enum VersantRipResult { RIP_SUCCESS = 0, APP_KILLED = 1, RIP_EXCEPTION = -1, PAGE_FILE_XREF_MISSING = -2 }

    public enum pbSaveAsResultEnu
    {
        SaveAsResultSuccess = 0, pbSaveAsSuccess = 0,
        SaveAsResultUserCancel = 1, pbSaveAsUserCancel = 1,
        SaveAsResultReaderNotInstalled = 2, pbSaveAsCannotOpenOutputFile = 2,
        SaveAsResultNoPsFiles = -1, pbSaveAsPSNotFound = -1,
        SaveAsResultConverterError = -2
    }

    public enum ConversionSettingsWhatToPlot { Unknown = -1, Current = 0, All = 1, Custom = 4 }

    public class JobOpts
    {
        public int Orient;
        public JobOpts Copy() { return (JobOpts)MemberwiseClone(); }
    }

    /// <summary>A paper form; width and height in inches, portrait.</summary>
    public class Media
    {
        public Media(string name, double width, double height) { MediaName = name; Width = width; Height = height; }
        public string MediaName { get; }
        public double Width { get; }
        public double Height { get; }
    }

    /// <summary>Formats the number in a text box with a fixed number of decimals.</summary>
    public class Units
    {
        private readonly int m_decimals;
        public Units(int decimals) { m_decimals = decimals; }
        public void FormatTextBox(ref TextBox textBox)
        {
            textBox.Text = double.Parse(textBox.Text).ToString("F" + m_decimals);
        }
    }

    /// <summary>A plug-in's conversion settings: defaults, overridden by what is stored in the registry.</summary>
    public abstract class AConversionSettings
    {
        public const string REG_KEY = @"Software\Mirilix Software\Pushbutton PDF\";
        private readonly Dictionary<string, string> m_values;
        private readonly JobOpts m_jobOpts = new JobOpts();

        protected AConversionSettings(string appName, IDictionary<string, string> defaults)
        {
            AppName = appName;
            m_values = new Dictionary<string, string>(defaults);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(REG_KEY + appName))
            {
                foreach (string name in defaults.Keys)
                    m_values[name] = (string)key.GetValue(name, defaults[name]);
            }
        }

        public string AppName { get; }

        public string GetString(string key)
        {
            string value;
            return m_values.TryGetValue(key, out value) ? value : string.Empty;
        }

        public int GetInt(string key)
        {
            int value;
            return int.TryParse(GetString(key), out value) ? value : 0;
        }

        public bool GetBool(string key)
        {
            string value = GetString(key);
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public void Set(string key, string value) { m_values[key] = value; }

        public void SetString(string key, string value) { m_values[key] = value; }

        /// <summary>Stores the settings.</summary>
        public void Update()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(REG_KEY + AppName))
            {
                foreach (KeyValuePair<string, string> pair in m_values)
                    key.SetValue(pair.Key, pair.Value ?? string.Empty);
            }
        }

        public JobOpts GetJobOptsCopy() { return m_jobOpts.Copy(); }
    }

    public abstract class APlugin
    {
        protected object m_oNativeApp;
        protected AConversionSettings m_oGlobalConversionSettings;
        protected List<ANativeDoc> m_oNativeDocs = new List<ANativeDoc>();

        protected APlugin(int[] pProductCodes) { ProductCodes = pProductCodes; }

        public int[] ProductCodes { get; }
        public IntPtr Hwnd { get; set; }
        public AConversionSettings GlobalConversionSettings { get { return m_oGlobalConversionSettings; } }

        public ANativeDoc GetDocByName(string pName, bool pCaseSensitive)
        {
            StringComparison comparison = pCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            return m_oNativeDocs.FirstOrDefault(d => string.Equals(d.FullName, pName, comparison));
        }

        // Hooks through which the framework tells its integrations (batch, markup) what happens.
        public virtual void OnSaveAsBeginStub(string pOutputFile) { PushbuttonPub.log.Debug("SaveAs begin: " + pOutputFile); }
        public virtual void OnSaveAsNotifyStub(PubDoc pPubDoc) { PushbuttonPub.log.Debug("SaveAs pages: " + pPubDoc.GetPageCount()); }
        public virtual void OnSaveAsEndStub(string pOutputFile) { PushbuttonPub.log.Debug("SaveAs end: " + pOutputFile); }
        public virtual void OnAddPageStub(PubDoc pPubDoc, string pPageName, bool pSilent) { PushbuttonPub.log.Debug("Page added: " + pPageName); }
        public virtual void OnDocCloseStub(string pDocName) { PushbuttonPub.log.Debug("Document closed: " + pDocName); }

        public abstract bool InitializeNoApp();
        public abstract bool Initialize(object pNativeApp);
        public abstract string[] GetPlotLayoutList(ANativeDoc pNativeDoc);
        public abstract bool VisibleGetPoint { get; }
        public abstract bool ConvertToPDF(IntPtr pHwnd);
        public abstract bool ConvertToPDF(IntPtr pHwnd, XmlTextWriter pXw, string pOutputPath, string pOutputFilename, bool pPromtFileName);
        public abstract string Version();
        protected abstract ANativeDoc CreateNativeDoc();
        public abstract void OnTextFormat(object sender);
        public abstract ANativeDoc GetActiveDoc();
        public abstract string GetHelpFile();
        public abstract bool SetBatchEnabled();
        public abstract string GetProductName();
        public abstract List<string> SupportedFileTypes { get; }
        public abstract List<string> SupportedFileExtensions { get; }
        public abstract List<string> BatchSupportedWhatToPlot { get; }
        public abstract string PageDescriptor { get; }
        public abstract void ShowSelectViewsDialog();
        public abstract void ClearSelectedViews();
        public abstract string ActiveUnit();
    }

    public abstract class ANativeDoc
    {
        protected APlugin m_oPlugin;
        protected APageSetup m_oPageSetup;
        protected pbPageSetupTypeEnu m_SelectedPageSetupType;

        protected ANativeDoc(APlugin pPlugin) { m_oPlugin = pPlugin; }

        public APlugin Plugin { get { return m_oPlugin; } }
        public APageSetup PageSetup { get { return m_oPageSetup; } }

        public abstract bool Initialize(object pCadDoc);
        public abstract List<string> FilterSheets(string pSheetFilter);
        public abstract bool TranslateCoordinates(double pXpos, double pYpos, out double pX, out double pY);
        public abstract bool SetNativeData(string pKey, string[] pData);
        public abstract string[] GetNativeData(string pKey);
        public abstract bool GetPoint(out double pXpos, out double pYpos, string pLayout);
        public abstract bool GetRectangle(out double pX1, out double pY1, out double pX2, out double pY2, string pLayout);
        public abstract bool Refresh();
        public abstract bool OpenDoc(ref object pNativeApp, string pFileName);
        public abstract AddToPubDocResultEnu PlotLayoutToPubDoc(PubDoc pubDoc, string[] pSheetNames, JobOpts pJobOptions,
            bool pSilent, bool pPlotByView, XmlTextWriter pXw, string pOutFile);
        public abstract bool CloseDoc(bool pSave);
        public abstract int SheetCount { get; }
        public abstract string GetSheetName(int pSheetNum);
        public abstract string CurrentSheetName { get; set; }
        public abstract string FullName { get; }
        public abstract string Name { get; }
        public abstract bool IsActive { get; }
    }

    /// <summary>
    /// A page setup: named values, of which PersistantList is stored. Global page setups are kept by name
    /// in GlobalXMLFileName in the product's folder.
    /// </summary>
    public abstract class APageSetup
    {
        protected bool m_bIsInitialed;
        protected pbPageSetupTypeEnu m_epbPageSetupType = pbPageSetupTypeEnu.kePageSetupNone;
        protected string m_sCurrentPageSetup = string.Empty;

        private Dictionary<string, object> m_values = new Dictionary<string, object>();
        private Dictionary<string, object> m_savedValues = new Dictionary<string, object>();
        private readonly Dictionary<string, Dictionary<string, string>> m_globalPageSetups = new Dictionary<string, Dictionary<string, string>>();

        public pbPageSetupTypeEnu PageSetupType { get { return m_epbPageSetupType; } }

        public void Set(string pKey, object pValue) { m_values[pKey] = pValue; }

        public string GetString(string pKey)
        {
            object value;
            return m_values.TryGetValue(pKey, out value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
        }

        public int GetInt(string pKey)
        {
            int value;
            return int.TryParse(GetString(pKey), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        public double GetDouble(string pKey)
        {
            double value;
            return double.TryParse(GetString(pKey), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        /// <summary>Called by the Page Setup dialog to store the values it has set; a global setup under the name it shows.</summary>
        public bool Save(ANativeDoc pNativeDoc)
        {
            if (GetString("UsePageSetup") == "2")
                m_sCurrentPageSetup = GetString("GlobalPageSetupSelected") ?? "Global";
            return Update(pNativeDoc);
        }

        /// <summary>Remembers the values, for RestoreSettings.</summary>
        protected void UpdateSettings() { m_savedValues = new Dictionary<string, object>(m_values); }

        protected void RestoreSettings() { m_values = new Dictionary<string, object>(m_savedValues); }

        /// <summary>A document without a saved choice uses the default global page setup.</summary>
        protected void InitWithDefault()
        {
            m_epbPageSetupType = pbPageSetupTypeEnu.kePageSetupGlobal;
            LoadDefaultGlobalPageSetup();
        }

        private string GlobalXMLPath { get { return Path.Combine(Win32Util.ProgramDataProductFolder, GlobalXMLFileName); } }

        protected void LoadGlobalPageSetups(ANativeDoc pNativeDoc)
        {
            m_globalPageSetups.Clear();
            if (!File.Exists(GlobalXMLPath))
                return;
            foreach (XElement setup in XDocument.Load(GlobalXMLPath).Root.Elements("PageSetup"))
                m_globalPageSetups[(string)setup.Attribute("Name")] =
                    setup.Elements("Setting").ToDictionary(s => (string)s.Attribute("Key"), s => (string)s.Attribute("Value"));
        }

        protected bool SaveGlobalPageSetups(ANativeDoc pNativeDoc)
        {
            new XDocument(new XElement("PageSetups", m_globalPageSetups.Select(setup =>
                new XElement("PageSetup", new XAttribute("Name", setup.Key), setup.Value.Select(s =>
                    new XElement("Setting", new XAttribute("Key", s.Key), new XAttribute("Value", s.Value ?? string.Empty)))))))
                .Save(GlobalXMLPath);
            return true;
        }

        protected bool ContainsGlobalPageSetup(string pName) { return m_globalPageSetups.ContainsKey(pName); }

        /// <summary>Stores the current values as the named global page setup.</summary>
        protected void SetGlobalPageSetup(string pName)
        {
            m_globalPageSetups[pName] = PersistantList.ToDictionary(k => k, k => GetString(k));
        }

        public virtual bool GetGlobalPageSetup(string pName)
        {
            Dictionary<string, string> setup;
            if (pName == null || !m_globalPageSetups.TryGetValue(pName, out setup))
                return false;
            foreach (KeyValuePair<string, string> value in setup)
                Set(value.Key, value.Value);
            m_sCurrentPageSetup = pName;
            return true;
        }

        public abstract bool Initialize(ANativeDoc pNativeDoc);
        public abstract bool Initialize(ANativeDoc pNativeDoc, pbPageSetupTypeEnu pPageSetupType);
        public abstract bool InitalizeGlobal(ANativeDoc pNativeDoc, string pName);
        protected abstract bool Update(ANativeDoc pNativeDoc);
        protected abstract List<string> PersistantList { get; }
        public abstract bool LoadDefaultGlobalPageSetup();
        public abstract string CurrentPageType { get; }
        public abstract string NativePageSetupName { get; }
        public abstract string GlobalXMLFileName { get; }
        public abstract void Restore();
        public abstract void SetMedia(Media pMedia);
    }
}
