/*
 * Builds the Revit print settings for a document, stores them, and applies them to Revit's print
 * parameters. Initialize reads which source the document uses, stored as "UsePageSetup" ("0"
 * native, "1" custom, "2" global). It then loads the settings from that source into the base
 * settings store: Revit's current print setting, a string array kept in the document, or a named
 * global setup. Update first writes that selector back, then saves the chosen source. SetPageSetup
 * and SetPaperSize copy stored values into a PrintManager's current parameters. Registry defaults
 * under the current user fill in anything not yet set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Mirilix.Core.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Win32;
using System.Reflection;

using Mirilix.SDK;

namespace Mirilix.WelvoDor
{
    /// <summary>
    /// Page setup for Revit documents. All settings live as string keys in the base store through
    /// Set, GetString, GetInt and GetDouble. The setup type field chooses which source Initialize
    /// reads and which target Update writes.
    /// </summary>
    public class RevitPageSetup : APageSetup
    {
        private const string CLASS_NAME = "WelvoDor.RevitPageSetup";

        #region "Setting Names"
        /// <summary>
        /// Key names in the settings store. LoadSetting and SaveSetting also use the same names as
        /// registry value names.
        /// </summary>
        public const string CONFIG_NAME = "ConfigName";             //Revit Page Setup
        public const string CANONICAL_MEDIA_NAME = "CanonicalMediaName";
        public const string PAPER_WIDTH = "PaperWidth";
        public const string PAPER_HEIGHT = "PaperHeight";
        public const string PAGE_ORIENTATION = "PageOrientation";   //Orientation
        public const string HIDDEN_LINE_VIEWS = "HiddenLineViews";
        public const string PAPER_PLACEMENT = "PaperPlacement";     //Paper Placement
        public const string MARGIN_TYPE = "MarginType";             //Margins
        public const string USER_DEFINED_MARGIN_X = "UserDefinedMarginX";
        public const string USER_DEFINED_MARGIN_Y = "UserDefinedMarginY";
        public const string ZOOM_TYPE = "ZoomType";
        public const string ZOOM = "Zoom";
        public const string VIEW_LINKS_IN_BLUE = "ViewLinksInBlue";
        public const string HIDE_REF_OR_WORK_PLANES = "HideRefOrWorkPlanes";
        public const string HIDE_UNREFERENCED_VIEW_TAGS = "HideUnreferencedViewTags";
        public const string HIDE_SCOPE_BOXES = "HideScopeBoxes";
        public const string HIDE_CROP_BOUNDARIES = "HideCropBoundaries";
        public const string REPLACE_HALFTONE_WITH_THIN_LINES = "ReplaceHalftoneWithThinLines";
        public const string RASTER_QUALITY = "RasterQuality";
        public const string COLOR_DEPTH = "ColorDepth";
        public const string MEDIAS = "Medias";
        public const string PLOT_SIZE_TYPE = "PlotSizeType";
        public const string MEDIA_NAME = "MediaName";
        #endregion

        #region "Setting Defaults"

        /// <summary>
        /// Defaults use the same codes that GetNativePageSetup writes. For example, orientation "1"
        /// is landscape, raster quality "2" is 300 DPI, and color depth "2" is grayscale.
        /// </summary>
        private const string DEFAULT_CANONICAL_MEDIA_NAME = "ANSI_A_(11.00_x_8.50_Inches)";
        private const string DEFAULT_PAGE_ORIENTATION = "1";
        private const string DEFAULT_HIDDEN_LINE_VIEWS = "0";
        private const string DEFAULT_PAPER_PLACEMENT = "0";
        private const string DEFAULT_MARGIN_TYPE = "0";
        private const string DEFAULT_USER_DEFINED_MARGIN_X = "0";
        private const string DEFAULT_USER_DEFINED_MARGIN_Y = "0";
        private const string DEFAULT_ZOOM_TYPE = "0";
        private const string DEFAULT_ZOOM = "100";
        private const string DEFAULT_VIEW_LINKS_IN_BLUE = "0";
        private const string DEFAULT_HIDE_REF_OR_WORK_PLANES = "1";
        private const string DEFAULT_HIDE_UNREFERENCED_VIEW_TAGS = "0";
        private const string DEFAULT_HIDE_SCOPE_BOXES = "1";
        private const string DEFAULT_HIDE_CROP_BOUNDARIES = "1";
        private const string DEFAULT_REPLACE_HALFTONE_WITH_THIN_LINES = "0";
        private const string DEFAULT_RASTER_QUALITY = "2";
        private const string DEFAULT_COLOR_DEPTH = "2";
        #endregion

        //Saving data to Revit requires strings.  Use this buffer size 
        //  to allow us to save the data as strings.
        //
        private const int MAX_PAGE_SETUP_SETTINGS = 28;
        /// <summary>
        /// Names of the two string arrays stored in the Revit document: the full custom setup and
        /// the setup-type selector.
        /// </summary>
        private const string REVIT_PAGE_SETUP = "PageSetup";
        private const string REVIT_USE_PAGE_SETUP = "SelectedPageSetup";

        /// <summary>
        /// Default plot size type and media name, used only when the global defaults are loaded
        /// from the registry.
        /// </summary>
        private const string DEFAULT_PLOT_SIZE_TYPE = "0";
        private const string DEFAULT_MEDIA_NAME = "Default";

        /// <summary>
        /// Subkey under HKEY_CURRENT_USER that holds the per-user default values.
        /// </summary>
        private const string PBPDF_REVIT_SETTINGS_KEY = @"Software\Mirilix Software\Pushbutton PDF\Revit";
        /// <summary>
        /// Printer forms loaded in Initialize. MatchMedia and MediaFromPaperSize index into this
        /// list, so Initialize must run before either is used.
        /// </summary>
        private List<Media> m_oMediaList = null;
        /// <summary>
        /// Only open during LoadDefaultCanonicalMedia and LoadDefaultGlobalPageSetup, which close
        /// it when done. LoadSetting and SaveSetting need it open.
        /// </summary>
        private RegistryKey m_oRegKey = null;
        /// <summary>
        /// When true, Initialize ignores the selector stored in the document and uses the type
        /// already set. Only the constructor resets it, so once the two-argument Initialize runs,
        /// later plain Initialize calls also skip the stored selector.
        /// </summary>
        private bool m_bForceSettings;

        /// <summary>
        /// Starts unforced and loads only the default canonical media name from the registry.
        /// GetNativePageSetup uses that name when no printer form matches.
        /// </summary>
        public RevitPageSetup() : base()
        {
            m_bForceSettings = false;
            LoadDefaultCanonicalMedia();
        }

        /// <summary>
        /// Loads the settings in a fixed order. First the global setups, then the document's
        /// selector unless forced, then the printer forms. The forms must come before the switch,
        /// because the native path matches paper against them. Any exception is logged and the call
        /// returns false.
        /// </summary>
        public override bool Initialize(ANativeDoc pNativeDoc)
        {
            try
            {
                m_bIsInitialed = false;

                LoadGlobalPageSetups(pNativeDoc);

                if (!m_bForceSettings)
                {
                    LoadUsePageSetup((RevitNativeDoc)pNativeDoc);
                }
                // The media list is also stored under MEDIAS, so callers of the base store can
                // read the available forms.
                m_oMediaList = PushbuttonPub.GetPrinterForms();
                Set(MEDIAS, m_oMediaList);

                switch (m_epbPageSetupType)
                {
                    case pbPageSetupTypeEnu.kePageSetupCustom:
                        m_bIsInitialed = GetCustomPageSetup((RevitNativeDoc)pNativeDoc);
                        Set("UsePageSetup", "1");
                        break;

                    case pbPageSetupTypeEnu.kePageSetupGlobal:
                        // A missing, empty or unknown global name falls back to "Global". If even
                        // that cannot be loaded, the native Revit settings are used and the
                        // selector becomes "0".
                        string globalPageSetupName = GetString("GlobalPageSetupSelected");

                        if (globalPageSetupName == null || globalPageSetupName == "" || !ContainsGlobalPageSetup(globalPageSetupName))
                        {
                            globalPageSetupName = "Global";
                        }

                        m_bIsInitialed = GetGlobalPageSetup(globalPageSetupName);
                        if (m_bIsInitialed)
                        {
                            Set("GlobalPageSetupSelected", globalPageSetupName);
                            Set("UsePageSetup", "2");
                        }
                        else
                        {
                            m_bIsInitialed = GetNativePageSetup((RevitNativeDoc)pNativeDoc);
                            Set("UsePageSetup", "0");
                        }
                        break;

                    case pbPageSetupTypeEnu.kePageSetupNone:
                        m_bIsInitialed = GetNativePageSetup((RevitNativeDoc)pNativeDoc);
                        Set("UsePageSetup", "0");
                        break;

                    default:
                        break;
                }

                // Runs on every path, including the default case where nothing was loaded and the
                // result stays false.
                UpdateSettings();
                return m_bIsInitialed;
            }
            catch (Exception e)
            {
                PushbuttonPub.log.Err("WelvoDor.RevitPageSetupInitialize()", null, e);
                return false;
            }
        }

        /// <summary>
        /// Sets the force flag and the type before delegating, so the delegate skips
        /// LoadUsePageSetup and branches on the requested type. The call succeeds only if
        /// initialization works and the type is still the requested one afterwards.
        /// </summary>
        public override bool Initialize(ANativeDoc pNativeDoc, pbPageSetupTypeEnu pPageSetupType)
        {
            m_bForceSettings = true;
            m_epbPageSetupType = pPageSetupType;
            m_bIsInitialed = (Initialize(pNativeDoc) && ((m_epbPageSetupType == pPageSetupType)));
            return m_bIsInitialed;
        }

        /// <summary>
        /// Switches this object to the named global setup without touching the document. On failure
        /// the type, the selector and the settings are left unchanged and false is returned.
        /// </summary>
        public override bool InitalizeGlobal(ANativeDoc pNativeDoc, string pName)
        {
            LoadGlobalPageSetups(pNativeDoc);

            if (GetGlobalPageSetup(pName))
            {
                m_epbPageSetupType = pbPageSetupTypeEnu.kePageSetupGlobal;
                Set("UsePageSetup", "2");
                Set("GlobalPageSetupSelected", pName);
                UpdateSettings();
                return true;
            }

            return false;
        }

        /// <summary>
        /// SaveUsePageSetup must run first. It writes the selector to the document and resets the
        /// setup type from the "UsePageSetup" value, so the switch saves to the source the user
        /// chose. With type None nothing more is written, and the result is true.
        /// </summary>
        protected override bool Update(ANativeDoc pNativeDoc)
        {
            bool bRet = false;

            SaveUsePageSetup((RevitNativeDoc)pNativeDoc);

            switch (m_epbPageSetupType)
            {
                case pbPageSetupTypeEnu.kePageSetupCustom:
                    bRet = SaveCustomPageSetup((RevitNativeDoc)pNativeDoc);
                    break;

                case pbPageSetupTypeEnu.kePageSetupGlobal:
                    // The current values are copied into the named global entry before all global
                    // setups are saved together.
                    SetGlobalPageSetup(m_sCurrentPageSetup);
                    bRet = SaveGlobalPageSetups(pNativeDoc);
                    break;

                case pbPageSetupTypeEnu.kePageSetupNone:
                    bRet = true;
                    break;

                default:
                    break;
            }

            UpdateSettings();

            return bRet;
        }

        /// <summary>
        /// The 19 keys that are saved and restored. They match slots 1 to 19 of the custom data
        /// array in order. PAPER_WIDTH, PAPER_HEIGHT, MEDIAS and CONFIG_NAME are not included, so
        /// they never persist.
        /// </summary>
        protected override List<string> PersistantList
        {
            get
            {
                return new List<string> { CANONICAL_MEDIA_NAME,
					                      PAGE_ORIENTATION,
					                      HIDDEN_LINE_VIEWS,
					                      PAPER_PLACEMENT,
					                      MARGIN_TYPE,
					                      USER_DEFINED_MARGIN_X,
					                      USER_DEFINED_MARGIN_Y,
					                      ZOOM_TYPE,
					                      ZOOM,
					                      VIEW_LINKS_IN_BLUE,
					                      HIDE_REF_OR_WORK_PLANES,
					                      HIDE_UNREFERENCED_VIEW_TAGS,
					                      HIDE_SCOPE_BOXES,
					                      HIDE_CROP_BOUNDARIES,
                                          REPLACE_HALFTONE_WITH_THIN_LINES,
					                      RASTER_QUALITY,
					                      COLOR_DEPTH,
					                      PLOT_SIZE_TYPE,
					                      MEDIA_NAME
				};
            }
        }

        /// <summary>
        /// Returns the printer form name for a paper size, or an empty string when no form is
        /// within tolerance.
        /// </summary>
        public string MediaFromPaperSize(int paperWidth, int paperHeight)
        {
            string mediaName = string.Empty;
            int index = MatchMedia(paperWidth, paperHeight);
            if (index != -1)
            {
                mediaName = m_oMediaList[index].MediaName;
            }
            return mediaName;
        }

        /// <summary>
        /// Returns the index of the form closest to the given size, or -1. Each form's inches are
        /// scaled by 25.4, rounded to a whole number, then multiplied by 10. For example, a width
        /// of 8.5 gives 215.9, then 216, then 2160, which is compared with paperWidth. A form is
        /// taken only when both differences are no larger than the best so far, which starts at 10.
        /// Because the test is &gt;=, a later equal match replaces an earlier one.
        /// </summary>
        private int MatchMedia(int paperWidth, int paperHeight)
        {
            int index = -1;
            int best_diff1 = 10;
            int best_diff2 = 10;

            int i = 0;

            foreach (Media media in m_oMediaList)
            {
                double height = media.Height * 25.4;
                double width = media.Width * 25.4;

                int iHeight = ((int)(height + 0.5) * 10);
                int iWidth = ((int)(width + 0.5) * 10);

                int diff1 = Math.Abs(iWidth - paperWidth);
                int diff2 = Math.Abs(iHeight - paperHeight);

                if (best_diff1 >= diff1 && best_diff2 >= diff2)
                {
                    best_diff1 = diff1;
                    best_diff2 = diff2;

                    index = i;
                }
                else
                {
                    // Tries the form rotated, pairing its width with the paper height, only when
                    // the upright comparison fails. A landscape paper can therefore match a
                    // portrait form.
                    diff1 = Math.Abs(iWidth - paperHeight);
                    diff2 = Math.Abs(iHeight - paperWidth);

                    if (best_diff1 >= diff1 && best_diff2 >= diff2)
                    {
                        best_diff1 = diff1;
                        best_diff2 = diff2;

                        index = i;
                    }
                }
                i++;
            }

            return index;
        }

        /// <summary>
        /// An exact name match wins over any size match. The size search runs only when no form has
        /// the name.
        /// </summary>
        private int MatchMedia(string mediaName, int paperWidth, int paperHeight)
        {
            int i = 0;

            foreach (Media media in m_oMediaList)
            {
                if (media.MediaName == mediaName)
                {
                    return i;
                }
                i++;
            }

            return MatchMedia(paperWidth, paperHeight);
        }

        /// <summary>
        /// Copies Revit's current print parameters into the settings store as the codes the other
        /// methods use. Every setting is written, so nothing from an earlier source remains. Always
        /// returns true; failures surface as exceptions to the caller.
        /// </summary>
        private bool GetNativePageSetup(RevitNativeDoc pRevitNativeDoc)
        {
            PrintManager printManager = pRevitNativeDoc.RevitDoc.PrintManager;
            PrintParameters printParams = printManager.PrintSetup.CurrentPrintSetting.PrintParameters;
            PaperSize paperSize = printParams.PaperSize;

            string paperName = paperSize.Name;
            // PaperSize exposes only its name here, so the size is read from its non-public
            // m_width and m_height fields by reflection. The values are stored as integers under
            // PAPER_WIDTH and PAPER_HEIGHT.
            FieldInfo widthField = typeof(PaperSize).GetField("m_width", System.Reflection.BindingFlags.Instance | BindingFlags.NonPublic);
            object width = widthField.GetValue(paperSize);
            Set(PAPER_WIDTH, (int)width);
            FieldInfo heightField = typeof(PaperSize).GetField("m_height", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            object height = heightField.GetValue(paperSize);
            Set(PAPER_HEIGHT, (int)height);

            string value = string.Empty;

            // When no form matches by name or size, the registry default canonical media name is
            // stored as the media name.
            int mediaIndex = MatchMedia(paperName, (int)width, (int)height);
            if (mediaIndex >= 0)
            {
                paperName = m_oMediaList[mediaIndex].MediaName;
            }
            else
            {
                paperName = GetString(CANONICAL_MEDIA_NAME);
            }

            Set(MEDIA_NAME, paperName);

            value = "0";
            PageOrientationType pageOrientation = printParams.PageOrientation;

            if (pageOrientation == PageOrientationType.Landscape)
            {
                value = "1";
            }

            Set(PAGE_ORIENTATION, value);

            value = printParams.ViewLinksinBlue ? "1" : "0";
            Set(VIEW_LINKS_IN_BLUE, value);

            value = printParams.HideReforWorkPlanes ? "1" : "0";
            Set(HIDE_REF_OR_WORK_PLANES, value);

            value = printParams.HideUnreferencedViewTages ? "1" : "0";
            Set(HIDE_UNREFERENCED_VIEW_TAGS, value);

            value = printParams.HideScopeBoxes ? "1" : "0";
            Set(HIDE_SCOPE_BOXES, value);

            value = printParams.HideCropBoundaries ? "1" : "0";
            Set(HIDE_CROP_BOUNDARIES, value);

            value = printParams.ReplaceHalftoneWithThinLines ? "1" : "0";
            Set(REPLACE_HALFTONE_WITH_THIN_LINES, value);

            value = "0";
            HiddenLineViewsType hiddenLineView = printParams.HiddenLineViews;
            if (hiddenLineView == HiddenLineViewsType.RasterProcessing)
            {
                value = "1";
            }
            Set(HIDDEN_LINE_VIEWS, value);

            value = "0";
            // Margins are stored scaled by 25.4 unless the document unit is "mm". For example, a
            // margin of 0.5 in a non-mm document is stored as "12.700".
            double marginScale = pRevitNativeDoc.Unit() == "mm" ? 1.0 : 25.4;   // Inches * 25.4 = Millimeters

            // Margins default to "0.000" unless the margin type is user defined.
            string width_offset = "0.000";
            string height_offset = "0.000";

            PaperPlacementType paperPlacement = printParams.PaperPlacement;
            if (paperPlacement == PaperPlacementType.Margins)
            {
                value = "1";
            }
            Set(PAPER_PLACEMENT, value);

            value = "0";
            MarginType marginType = printParams.MarginType;
            if (marginType == MarginType.StandardMargins)
            {
                value = "1";
            }
            else if (marginType == MarginType.UserDefinedMargins)
            {
                value = "2";
                // The invariant culture keeps the decimal point as '.', so GetDouble can read the
                // value back on any locale.
                width_offset = (printParams.UserDefinedMarginX * marginScale).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);
                height_offset = (printParams.UserDefinedMarginY * marginScale).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);
            }
            Set(MARGIN_TYPE, value);
            Set(USER_DEFINED_MARGIN_X, width_offset);
            Set(USER_DEFINED_MARGIN_Y, height_offset);

            value = "0";
            // The zoom percentage is taken from Revit only in Zoom mode. In fit-to-page mode, 100
            // is stored.
            int zoom = 100;
            ZoomType zoomType = printParams.ZoomType;
            if (zoomType == ZoomType.Zoom)
            {
                value = "1";
                zoom = printParams.Zoom;
            }
            Set(ZOOM_TYPE, value);
            Set(ZOOM, zoom);

            value = "0";
            // Raster codes: 72 DPI, or any other value, gives 0. 150 gives 1, 300 gives 2 and 600
            // gives 3. SetPageSetup maps them back the same way.
            RasterQualityType rasterType = printParams.RasterQuality;
            if (rasterType == RasterQualityType.DPI_150)
            {
                value = "1";
            }
            else if (rasterType == RasterQualityType.DPI_300)
            {
                value = "2";
            }
            else if (rasterType == RasterQualityType.DPI_600)
            {
                value = "3";
            }

            Set(RASTER_QUALITY, value);

            value = "0";
            // Color codes: BlackLine, or any other value, gives 0. Color gives 1 and GrayScale
            // gives 2.
            ColorDepthType colorDepth = printParams.ColorDepth;
            if (colorDepth == ColorDepthType.Color)
            {
                value = "1";
            }
            else if (colorDepth == ColorDepthType.GrayScale)
            {
                value = "2";
            }

            Set(COLOR_DEPTH, value);
            // Native settings always record plot size type "0".
            Set(PLOT_SIZE_TYPE, "0");

            return true;
        }

        /// <summary>
        /// Loads the custom setup saved in the document. Slot 0 is ignored and slots 1 to 19 map to
        /// the persistent keys. When the array is missing or shorter than 28 entries, the native
        /// Revit settings are loaded instead.
        /// </summary>
        private bool GetCustomPageSetup(RevitNativeDoc pRevitNativeDoc)
        {
            try
            {
                string[] data = pRevitNativeDoc.GetNativeData(REVIT_PAGE_SETUP);
                if (data != null && data.Length >= MAX_PAGE_SETUP_SETTINGS)
                {
                    Set(CANONICAL_MEDIA_NAME, data[1]);
                    Set(PAGE_ORIENTATION, data[2]);
                    Set(HIDDEN_LINE_VIEWS, data[3]);
                    Set(PAPER_PLACEMENT, data[4]);
                    Set(MARGIN_TYPE, data[5]);
                    Set(USER_DEFINED_MARGIN_X, data[6]);
                    Set(USER_DEFINED_MARGIN_Y, data[7]);
                    Set(ZOOM_TYPE, data[8]);
                    Set(ZOOM, data[9]);
                    Set(VIEW_LINKS_IN_BLUE, data[10]);
                    Set(HIDE_REF_OR_WORK_PLANES, data[11]);
                    Set(HIDE_UNREFERENCED_VIEW_TAGS, data[12]);
                    Set(HIDE_SCOPE_BOXES, data[13]);
                    Set(HIDE_CROP_BOUNDARIES, data[14]);
                    Set(REPLACE_HALFTONE_WITH_THIN_LINES, data[15]);
                    Set(RASTER_QUALITY, data[16]);
                    Set(COLOR_DEPTH, data[17]);
                    Set(PLOT_SIZE_TYPE, data[18]);
                    Set(MEDIA_NAME, data[19]);
                }
                else
                {
                    return GetNativePageSetup(pRevitNativeDoc);
                }
                return true;
            }
            catch (Exception e)
            {
                PushbuttonPub.log.Err("WelvoDor.RevitPageSetupGetCustomPageSetup()", null, e);
                return false;
            }
        }

        /// <summary>
        /// Writes the 19 persistent values into a 28-slot array stored in the document. Slot 0 is
        /// empty and slots 20 to 27 are left null, so the length check in GetCustomPageSetup still
        /// passes on reload. The setup type is also marked Custom.
        /// </summary>
        private bool SaveCustomPageSetup(RevitNativeDoc pRevitNativeDoc)
        {
            try
            {
                m_epbPageSetupType = pbPageSetupTypeEnu.kePageSetupCustom;

                string[] data = new string[MAX_PAGE_SETUP_SETTINGS];

                data[0] = "";
                data[1] = GetString(CANONICAL_MEDIA_NAME);
                data[2] = GetString(PAGE_ORIENTATION);
                data[3] = GetString(HIDDEN_LINE_VIEWS);
                data[4] = GetString(PAPER_PLACEMENT);
                data[5] = GetString(MARGIN_TYPE);
                data[6] = GetString(USER_DEFINED_MARGIN_X);
                data[7] = GetString(USER_DEFINED_MARGIN_Y);
                data[8] = GetString(ZOOM_TYPE);
                data[9] = GetString(ZOOM);
                data[10] = GetString(VIEW_LINKS_IN_BLUE);
                data[11] = GetString(HIDE_REF_OR_WORK_PLANES);
                data[12] = GetString(HIDE_UNREFERENCED_VIEW_TAGS);
                data[13] = GetString(HIDE_SCOPE_BOXES);
                data[14] = GetString(HIDE_CROP_BOUNDARIES);
                data[15] = GetString(REPLACE_HALFTONE_WITH_THIN_LINES);
                data[16] = GetString(RASTER_QUALITY);
                data[17] = GetString(COLOR_DEPTH);
                data[18] = GetString(PLOT_SIZE_TYPE);
                data[19] = GetString(MEDIA_NAME);

                pRevitNativeDoc.SetNativeData(REVIT_PAGE_SETUP, data);
            }
            catch (Exception e)
            {
                PushbuttonPub.log.Err("WelvoDor.RevitPageSetupSaveCustomPageSetup()", null, e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Called from the constructor. CreateSubKey opens the key, creating it if absent, and only
        /// the canonical media name is read. Registry errors are logged and swallowed, so
        /// construction never fails here.
        /// </summary>
        private void LoadDefaultCanonicalMedia()
        {
            try
            {
                m_oRegKey = Registry.CurrentUser.CreateSubKey(PBPDF_REVIT_SETTINGS_KEY);
                if (m_oRegKey != null)
                {
                    LoadSetting(CANONICAL_MEDIA_NAME, DEFAULT_CANONICAL_MEDIA_NAME);
                    m_oRegKey.Close();
                }
            }
            catch (Exception e)
            {
                PushbuttonPub.log.Err("WelvoDor.RevitPageSetupLoadDefaultCanonicalMedia()", null, e);
            }
        }

        /// <summary>
        /// Loads every persistent setting from the registry, using the built-in default for any
        /// value not present. Returns true even when the key could not be opened, because the
        /// settings are then simply left unset.
        /// </summary>
        public override bool LoadDefaultGlobalPageSetup()
        {
            try
            {
                m_oRegKey = Registry.CurrentUser.CreateSubKey(PBPDF_REVIT_SETTINGS_KEY);
                if (m_oRegKey != null)
                {
                    LoadSetting(CANONICAL_MEDIA_NAME, DEFAULT_CANONICAL_MEDIA_NAME);
                    LoadSetting(PAGE_ORIENTATION, DEFAULT_PAGE_ORIENTATION);
                    LoadSetting(HIDDEN_LINE_VIEWS, DEFAULT_HIDDEN_LINE_VIEWS);
                    LoadSetting(PAPER_PLACEMENT, DEFAULT_PAPER_PLACEMENT);
                    LoadSetting(MARGIN_TYPE, DEFAULT_MARGIN_TYPE);
                    LoadSetting(USER_DEFINED_MARGIN_X, DEFAULT_USER_DEFINED_MARGIN_X);
                    LoadSetting(USER_DEFINED_MARGIN_Y, DEFAULT_USER_DEFINED_MARGIN_Y);
                    LoadSetting(ZOOM_TYPE, DEFAULT_ZOOM_TYPE);
                    LoadSetting(ZOOM, DEFAULT_ZOOM);
                    LoadSetting(VIEW_LINKS_IN_BLUE, DEFAULT_VIEW_LINKS_IN_BLUE);
                    LoadSetting(HIDE_REF_OR_WORK_PLANES, DEFAULT_HIDE_REF_OR_WORK_PLANES);
                    LoadSetting(HIDE_UNREFERENCED_VIEW_TAGS, DEFAULT_HIDE_UNREFERENCED_VIEW_TAGS);
                    LoadSetting(HIDE_SCOPE_BOXES, DEFAULT_HIDE_SCOPE_BOXES);
                    LoadSetting(HIDE_CROP_BOUNDARIES, DEFAULT_HIDE_CROP_BOUNDARIES);
                    LoadSetting(REPLACE_HALFTONE_WITH_THIN_LINES, DEFAULT_REPLACE_HALFTONE_WITH_THIN_LINES);
                    LoadSetting(RASTER_QUALITY, DEFAULT_RASTER_QUALITY);
                    LoadSetting(COLOR_DEPTH, DEFAULT_COLOR_DEPTH);
                    LoadSetting(PLOT_SIZE_TYPE, DEFAULT_PLOT_SIZE_TYPE);
                    LoadSetting(MEDIA_NAME, DEFAULT_MEDIA_NAME);
                    m_oRegKey.Close();
                }
            }
            catch (Exception e)
            {
                PushbuttonPub.log.Err("WelvoDor.RevitPageSetupLoadDefaultGlobalPageSetup()", null, e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the selector saved in the document and sets the setup type from slot 0. "0" means
        /// None, "2" means Global, and any other value means Custom. With no saved selector, the
        /// base InitWithDefault decides. With no document, Global is used.
        /// </summary>
        private void LoadUsePageSetup(RevitNativeDoc pRevitNativeDoc)
        {
            if (pRevitNativeDoc != null)
            {
                string[] data = pRevitNativeDoc.GetNativeData(REVIT_USE_PAGE_SETUP);
                if (data != null)
                {
                    //index 0 is for Use PageSetup Setting enable ("True"/"False"), no longer used in place for
                    //'None' for PageSetup Type
                    //
                    string sUsePageSetup = data[0];

                    Set("UsePageSetup", sUsePageSetup);
                    if (sUsePageSetup == "0")
                    {
                        m_epbPageSetupType = pbPageSetupTypeEnu.kePageSetupNone;
                    }
                    else if (sUsePageSetup == "2")
                    {
                        m_epbPageSetupType = pbPageSetupTypeEnu.kePageSetupGlobal;

                        //index 1 is for Global Page Setup Type, must be there since past versions did not support 
                        //other Page Setup Types
                        //
                        string rawName = "Global";
                        // Older arrays may hold only slot 0, so the global name defaults to
                        // "Global".
                        if (data.Length > 1)
                        {
                            rawName = data[1];
                        }

                        Set("GlobalPageSetupSelected", rawName);
                    }
                    else
                    {
                        m_epbPageSetupType = pbPageSetupTypeEnu.kePageSetupCustom;
                    }
                }
                else
                {
                    InitWithDefault();
                    return; // No need to continute, InitWithDefault() takes care of it all                                
                }
            }
            else // With no document we default to Global
            {
                m_epbPageSetupType = pbPageSetupTypeEnu.kePageSetupGlobal;
            }
        }

        /// <summary>
        /// Saves the selector and the global name as a two-slot array, and realigns the setup type
        /// with the selector. Without a document nothing is stored and the type is left as is.
        /// </summary>
        private void SaveUsePageSetup(RevitNativeDoc pRevitNativeDoc)
        {
            if (pRevitNativeDoc != null)
            {
                string[] data = new string[2];

                string usePageSetup = GetString("UsePageSetup");
                string globalPageSetupName = GetString("GlobalPageSetupSelected");

                if (usePageSetup == "0")
                {
                    m_epbPageSetupType = pbPageSetupTypeEnu.kePageSetupNone;
                }
                else if (usePageSetup == "2")
                {
                    m_epbPageSetupType = pbPageSetupTypeEnu.kePageSetupGlobal;
                }
                else
                {
                    m_epbPageSetupType = pbPageSetupTypeEnu.kePageSetupCustom;
                }

                data[0] = usePageSetup;
                data[1] = globalPageSetupName;

                pRevitNativeDoc.SetNativeData(REVIT_USE_PAGE_SETUP, data);
            }
        }

        /// <summary>
        /// The Revit setup has no page type name, so this is always empty.
        /// </summary>
        public override string CurrentPageType
        {
            get { return String.Empty; }
        }

        public override string NativePageSetupName
        {
            get { return "Native (Revit)"; }
        }

        public override string GlobalXMLFileName
        {
            get { return "Revit.plugin.xml"; }
        }

        public override bool GetGlobalPageSetup(string globalPageSetupName)
        {
            return base.GetGlobalPageSetup(globalPageSetupName);
        }

        /// <summary>
        /// Reads a registry value, using pDefaultValue when it is missing. A non-string value makes
        /// the cast throw, and the default is then used instead. A null result leaves the key
        /// unset.
        /// </summary>
        private void LoadSetting(string pKey, Object pDefaultValue)
        {
            string value = null;

            try
            {
                value = (string)m_oRegKey.GetValue(pKey, pDefaultValue);
            }
            catch (Exception)
            {
                value = (string)pDefaultValue;
            }

            if (value != null)
            {
                Set(pKey, value);
            }
        }

        /// <summary>
        /// Writes a setting to the open registry key. Null values are skipped, and write failures
        /// are ignored.
        /// </summary>
        private void SaveSetting(string pKey)
        {
            string value = GetString(pKey);
            if (value != null)
            {
                try
                {
                    m_oRegKey.SetValue(pKey, value);
                }
                catch (Exception)
                {
                }
            }
        }

        public override void Restore()
        {
            RestoreSettings();
        }

        public override void SetMedia(Media pMedia)
        {
        }

        /// <summary>
        /// Picks a Revit paper size for the given dimensions and sets the orientation in both Revit
        /// and the job options. An exact name match is tried first. If none exists, any size within
        /// 10 units in either orientation is used. If nothing matches, the print parameters are
        /// left unchanged.
        /// </summary>
        public void SetPaperSize(
            PrintManager printManager,
            string mediaName,
            int width,
            int height,
            JobOpts pJobOptions
        )
        {
            PrintParameters printParams = printManager.PrintSetup.CurrentPrintSetting.PrintParameters;
            bool bSize = false;

            foreach (PaperSize paperSize in printManager.PaperSizes)
            {
                if (paperSize.Name == mediaName)
                {
                    printParams.PaperSize = paperSize;
                    bSize = true;

                    FieldInfo widthField = typeof(PaperSize).GetField("m_width", System.Reflection.BindingFlags.Instance | BindingFlags.NonPublic);
                    int paperWidth = (int)widthField.GetValue(paperSize);
                    FieldInfo heightField = typeof(PaperSize).GetField("m_height", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                    int paperHeight = (int)heightField.GetValue(paperSize);

                    printParams.PageOrientation = PageOrientationType.Portrait;
                    pJobOptions.Orient = (int)pbPageOrientationEnu.kePortrait;
                    // Portrait is chosen when the requested width is nearer the paper's width than
                    // its height. For example, a width of 2794 on a 2159 by 2794 paper gives
                    // differences of 635 and 0, so landscape is used.
                    if (Math.Abs(width - paperWidth) < Math.Abs(width - paperHeight))
                    {
                        printParams.PageOrientation = PageOrientationType.Portrait;
                        pJobOptions.Orient = (int)pbPageOrientationEnu.kePortrait;
                    }
                    else
                    {
                        printParams.PageOrientation = PageOrientationType.Landscape;
                        pJobOptions.Orient = (int)pbPageOrientationEnu.keLandscape;
                    }

                    break;
                }
            }

            if (!bSize)
            {
                try
                {
                    // Size fallback: the first paper whose width and height, taken either way
                    // round, both lie within 10 of the request is used. Exceptions in this search
                    // are swallowed.
                    foreach (PaperSize paperSize in printManager.PaperSizes)
                    {
                        FieldInfo widthField = typeof(PaperSize).GetField("m_width", System.Reflection.BindingFlags.Instance | BindingFlags.NonPublic);
                        int paperWidth = (int)widthField.GetValue(paperSize);
                        FieldInfo heightField = typeof(PaperSize).GetField("m_height", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                        int paperHeight = (int)heightField.GetValue(paperSize);

                        if ((Math.Abs(width - paperWidth) < 10 && Math.Abs(height - paperHeight) < 10) ||
                            (Math.Abs(width - paperHeight) < 10 && Math.Abs(height - paperWidth) < 10))
                        {
                            printParams.PaperSize = paperSize;
                            printParams.PageOrientation = PageOrientationType.Portrait;
                            pJobOptions.Orient = (int)pbPageOrientationEnu.kePortrait;
                            if (Math.Abs(width - paperWidth) < Math.Abs(width - paperHeight))
                            {
                                printParams.PageOrientation = PageOrientationType.Portrait;
                                pJobOptions.Orient = (int)pbPageOrientationEnu.kePortrait;
                            }
                            else
                            {
                                printParams.PageOrientation = PageOrientationType.Landscape;
                                pJobOptions.Orient = (int)pbPageOrientationEnu.keLandscape;
                            }
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Applies the stored settings to the current print parameters. This is the reverse of
        /// GetNativePageSetup. A media name that matches no Revit paper size leaves the paper size
        /// unchanged.
        /// </summary>
        public void SetPageSetup(
            PrintManager printManager,
            JobOpts jobOption, Document activeDoc
            )
        {
            PrintParameters printParams = printManager.PrintSetup.CurrentPrintSetting.PrintParameters;

            string mediaName = GetString(MEDIA_NAME);

            foreach (PaperSize paperSize in printManager.PaperSizes)
            {
                if (paperSize.Name == mediaName)
                {
                    printParams.PaperSize = paperSize;
                    break;
                }
            }

            // Revit passes Page Orientation as portrait or landscape 
            // when doing the printing
            //
            int pageOrientation = GetInt(PAGE_ORIENTATION);
            if (pageOrientation == 0)
            {
                printParams.PageOrientation = PageOrientationType.Portrait;
                jobOption.Orient = (int)pbPageOrientationEnu.kePortrait;
            }
            else
            {
                printParams.PageOrientation = PageOrientationType.Landscape;
                jobOption.Orient = (int)pbPageOrientationEnu.keLandscape;
            }

            // Margin type and margin values are applied only when placement is not centered (code
            // 0).
            int paperPlacement = GetInt(PAPER_PLACEMENT);
            if (paperPlacement == 0)
            {
                printParams.PaperPlacement = PaperPlacementType.Center;
            }
            else
            {
                printParams.PaperPlacement = PaperPlacementType.Margins;

                int marginType = GetInt(MARGIN_TYPE);
                if (marginType == 0)
                {
                    printParams.MarginType = MarginType.ExternalMargins;
                }
                else if (marginType == 1)
                {
                    printParams.MarginType = MarginType.StandardMargins;
                }
                else if (marginType == 2)
                {
                    printParams.MarginType = MarginType.UserDefinedMargins;

                    double width_offset = GetDouble(USER_DEFINED_MARGIN_X);
                    double height_offset = GetDouble(USER_DEFINED_MARGIN_Y);

                    // Stored margins are in millimeters, so imperial documents divide by 25.4. For
                    // example, "12.700" becomes 0.5.
                    if (activeDoc.DisplayUnitSystem == DisplayUnit.IMPERIAL)
                    {
                        // Inches * 25.4 = Millimeters
                        width_offset = width_offset / 25.4;
                        height_offset = height_offset / 25.4;
                    }

                    printParams.UserDefinedMarginX = width_offset;
                    printParams.UserDefinedMarginY = height_offset;
                }
            }

            int zoomType = GetInt(ZOOM_TYPE);
            if (zoomType == 0)
            {
                printParams.ZoomType = ZoomType.FitToPage;
            }
            else
            {
                printParams.ZoomType = ZoomType.Zoom;
                // ZOOM must hold an integer string here. Convert.ToInt32 throws on anything else.
                int zoom = Convert.ToInt32(GetString(ZOOM));
                printParams.Zoom = zoom;
            }

            int hidden = GetInt(HIDDEN_LINE_VIEWS);
            if (hidden == 0)
            {
                printParams.HiddenLineViews = HiddenLineViewsType.VectorProcessing;
            }
            else
            {
                printParams.HiddenLineViews = HiddenLineViewsType.RasterProcessing;
            }

            bool value = false;

            value = GetInt(VIEW_LINKS_IN_BLUE) == 1;
            printParams.ViewLinksinBlue = value;

            value = GetInt(HIDE_REF_OR_WORK_PLANES) == 1;
            printParams.HideReforWorkPlanes = value;

            value = GetInt(HIDE_UNREFERENCED_VIEW_TAGS) == 1;
            printParams.HideUnreferencedViewTages = value;

            value = GetInt(HIDE_SCOPE_BOXES) == 1;
            printParams.HideScopeBoxes = value;

            value = GetInt(HIDE_CROP_BOUNDARIES) == 1;
            printParams.HideCropBoundaries = value;

            value = GetInt(REPLACE_HALFTONE_WITH_THIN_LINES) == 1;
            printParams.ReplaceHalftoneWithThinLines = value;

            // Raster and color codes outside 0 to 3 and 0 to 2 leave the existing Revit values
            // unchanged.
            int raster = GetInt(RASTER_QUALITY);
            switch (raster)
            {
                case 0:
                    printParams.RasterQuality = RasterQualityType.DPI_72;
                    break;
                case 1:
                    printParams.RasterQuality = RasterQualityType.DPI_150;
                    break;
                case 2:
                    printParams.RasterQuality = RasterQualityType.DPI_300;
                    break;
                case 3:
                    printParams.RasterQuality = RasterQualityType.DPI_600;
                    break;
            }

            int colorType = GetInt(COLOR_DEPTH);
            switch (colorType)
            {
                case 0:
                    printParams.ColorDepth = ColorDepthType.BlackLine;
                    break;
                case 1:
                    printParams.ColorDepth = ColorDepthType.Color;
                    break;
                case 2:
                    printParams.ColorDepth = ColorDepthType.GrayScale;
                    break;
            }

            return;
        }
    }
}
