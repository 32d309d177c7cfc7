/*
 * Gives the default value of each Revit conversion setting as a string and passes that table,
 * under the name "Revit", to the AConversionSettings base when an instance is built.
 */
using System.Collections.Generic;

using Mirilix.SDK;

namespace Mirilix.WelvoDor
{
    /// <summary>
    /// The Revit plug-in's conversion settings and their defaults; what the user sets is kept by the framework.
    /// </summary>
    public class RevitConversionSettings : AConversionSettings
    {
        /// <summary>
        /// All values are strings, so numbers such as PrintDPI 600 are held as decimal text,
        /// DefaultFileType keeps its leading dot, and the two folder entries start as empty
        /// strings.
        /// </summary>
        private static readonly Dictionary<string, string> Defaults = new Dictionary<string, string>
        {
            { "WhatToPlot", "0" },
            { "PromptForFileName", "1" },
            { "OnePDFPerPage", "0" },
            { "DefaultFileType", ".pdf" },
            { "UseLastPDFFolder", "0" },
            { "LastPDFFolder", "" },
            { "ProjectsFolder", "" },
            { "AddViewsForSheets", "0" },
            { "AddChildViews", "0" },
            { "LineQuality", "0" },
            { "PrintDPI", "600" },
            { "DraftDPI", "300" },
            { "Reduce3DContent", "0" },
            { "Reduce3DContentDPI", "150" },
            { "TransferSheetProperties", "0" },
            { "TransferFileProperties", "1" },
            { "LayoutAsPageLabel", "1" },
            { "OpenInViewer", "1" },
            { "PDFPerPageUseFilename", "1" },
            { "PDFPerPageSheetNumberOnly", "0" },
            { "PDFPerPageRemoveSheetPrefix", "0" },
            { "PDFPerPagePageSuffix", "0" },
        };

        /// <summary>
        /// Every instance passes the same static table to the base class rather than a copy of it.
        /// </summary>
        public RevitConversionSettings()
            : base("Revit", Defaults)
        {
        }
    }
}
