/*
 * Gives each test its own temporary folder holding a copy of sample.rvt and a ProgramData folder.
 * It opens that copy through the Revit API and starts RevitPlugin on it, so tests work on the
 * plug-in's RevitNativeDoc. Open must run before Reopen, Plot or Setting, which use Doc and
 * Plugin. The reflection helpers read and write private fields. Plot sets the plug-in's conversion
 * fields before running the plotting under a progress form. Test parallelization is off because
 * ProgramDataProductFolder is static and every host repoints it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Mirilix.Core.Utilities;
using Mirilix.Core.Utilities.GUI;
using Mirilix.SDK;
using Mirilix.Utilities.GUI;
using Mirilix.WelvoDor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelvoDor.Tests
{
    /// <summary>Does the host's part: a copy of the sample model in a folder of its own, opened in Revit, with the plug-in loaded.</summary>
    public sealed class TestHost : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form keeps folders from different hosts apart.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "welvodor-" + Guid.NewGuid().ToString("N"));
        public readonly Autodesk.Revit.ApplicationServices.Application Revit = new Autodesk.Revit.ApplicationServices.Application();
        public readonly string ModelPath;
        public RevitPlugin Plugin;
        public Document Doc;

        public TestHost()
        {
            Directory.CreateDirectory(Folder);
            // This static setting sends the plug-in's program data into this host's folder, so
            // nothing is shared between tests.
            Win32Util.ProgramDataProductFolder = Path.Combine(Folder, "ProgramData");
            ModelPath = Path.Combine(Folder, "model.rvt");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.rvt"), ModelPath);
        }

        public RevitNativeDoc Open(bool asNew = false)
        {
            Doc = asNew ? Revit.NewProjectDocument(ModelPath) : Revit.OpenDocumentFile(ModelPath);
            // A new plug-in on each open means that after Reopen, state can only come from what
            // was written to disk.
            Plugin = new RevitPlugin(new[] { 1 });
            Plugin.Initialize(new UIApplication(Revit));
            return (RevitNativeDoc)Plugin.GetActiveDoc();
        }

        public RevitNativeDoc Reopen()
        {
            // Closing without saving keeps only what the plug-in itself wrote.
            Doc.Close(false);
            return Open();
        }

        // What RevitPlugin.ConvertToPDF does behind the licence check, from the PubDoc to SaveAs.
        public pbSaveAsResultEnu Plot(RevitNativeDoc rnd, string output, out int result)
        {
            var pubDoc = new PubDoc(false);
            // A fresh list and PubDoc on each call keep pages and missing views from an earlier
            // plot out of this one.
            TestHost.SetField(Plugin, "m_ViewsNotFound", new List<string>());
            TestHost.SetField(Plugin, "m_oPubDoc", pubDoc);
            TestHost.SetField(Plugin, "m_oJobOpts", Plugin.GlobalConversionSettings.GetJobOptsCopy());
            TestHost.SetField(Plugin, "m_sOutputFile", output);
            // The progress form runs DoProcessPlotSheets. Its Result becomes the out value.
            FormProgress progress = FormProgress.ProgressShow(new WinWrapper(IntPtr.Zero), Plugin.DoProcessPlotSheets, "Creating PDF");
            result = progress.Result;
            // With no pages, SaveAs is never called.
            if (pubDoc.GetPageCount() == 0)
                return pbSaveAsResultEnu.SaveAsResultNoPsFiles;
            return pubDoc.SaveAs(IntPtr.Zero, Plugin.ProductCodes, output, Plugin.GlobalConversionSettings.AppName);
        }

        /// <summary>A host with the model open and these conversion settings ("KEY=VALUE") saved.</summary>
        public static TestHost Opened(params string[] settings)
        {
            var host = new TestHost();
            host.Open();
            foreach (string setting in settings)
                host.Setting(setting.Split('=')[0], setting.Split('=')[1]);
            return host;
        }

        public void Setting(string key, string value)
        {
            Plugin.GlobalConversionSettings.Set(key, value);
            Plugin.GlobalConversionSettings.Update();
        }

        public static T Field<T>(object owner, string name)
        {
            // Only private or other non-public instance fields declared on the object's runtime
            // type are found. A wrong name makes GetField return null and the call throw.
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        public static void SetField(object owner, string name, object value)
        {
            owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(owner, value);
        }

        public static string[] Texts(ListView list, bool checkedOnly = false)
        {
            // With checkedOnly false, every item's text comes back in list order.
            return list.Items.Cast<ListViewItem>().Where(i => !checkedOnly || i.Checked).Select(i => i.Text).ToArray();
        }

        /// <summary>What a command prints (pdfinfo, pdftotext) for a check of a PDF.</summary>
        public static string Run(string command, string arguments)
        {
            var start = new System.Diagnostics.ProcessStartInfo(command, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = System.Diagnostics.Process.Start(start))
            {
                // Standard output is read to the end before waiting, so a full pipe cannot stall
                // the child process. Only standard output is redirected.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        public void Dispose()
        {
            // The recursive delete removes the model copy, its ".bvl" file and the ProgramData
            // folder.
            Directory.Delete(Folder, true);
        }
    }
}
