// Host example: does the part of Revit and of the Pushbutton PDF framework in loading the plug-in, then
// runs the actions named on the command line in order.
//   RevitHost.exe open|new MODEL [pdf] [views] [clear] [set KEY=VALUE] [save] [saveas PATH] [close] ...
using System;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Mirilix.WelvoDor;

namespace RevitHost
{
    /// <summary>
    /// Drives the plug-in from the command line: the first two arguments choose how the document is
    /// obtained, and each later argument is one action run in order against that same document and
    /// plug-in.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Windows Forms dialogs, such as the views dialog and the file dialogs, need the main
        /// thread to be a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // With fewer than two arguments or a first argument other than open or new, nothing is
            // loaded and the exit code is 2.
            if (args.Length < 2 || (args[0] != "open" && args[0] != "new"))
            {
                Console.Error.WriteLine("usage: RevitHost open|new MODEL [pdf|views|clear|set KEY=VALUE|save|saveas PATH|close]...");
                return 2;
            }
            Application.EnableVisualStyles();

            var revit = new Autodesk.Revit.ApplicationServices.Application();
            Document doc = args[0] == "open" ? revit.OpenDocumentFile(args[1]) : revit.NewProjectDocument(args[1]);
            // A document whose PathName is empty, such as one made by new and not yet saved, is
            // reported as not saved.
            Console.WriteLine(args[0] + ": " + doc.Title + (doc.PathName == "" ? " (not saved)" : " at " + doc.PathName));

            // The array becomes the plug-in's ProductCodes.
            var plugin = new RevitPlugin(new[] { 1 });
            // The result is only printed; the actions run even when Initialize returns false.
            Console.WriteLine("Initialize: " + plugin.Initialize(new UIApplication(revit)));

            // Start after the mode and model. The set and saveas actions take the following
            // argument by advancing i, so "set A=B" is one action.
            for (int i = 2; i < args.Length; i++)
            {
                string action = args[i];
                // Each action has its own try, so a failing one is reported and the later ones
                // still run.
                try
                {
                    switch (action)
                    {
                        case "pdf":
                            Console.WriteLine("pdf: " + plugin.ConvertToPDF(IntPtr.Zero));
                            break;
                        case "views":
                            plugin.ShowSelectViewsDialog();
                            var rnd = (RevitNativeDoc)plugin.GetActiveDoc();
                            Console.WriteLine("views: " + string.Join("; ", rnd.ViewNamesToPlotCustom ?? new string[0]));
                            break;
                        case "clear":
                            plugin.ClearSelectedViews();
                            Console.WriteLine("clear: done");
                            break;
                        case "set":
                            // With a limit of 2, further '=' signs stay in the value: "a=b=c"
                            // gives key "a" and value "b=c". Text without '=' yields one element,
                            // so pair[1] throws and the catch reports it.
                            string[] pair = args[++i].Split(new[] { '=' }, 2);
                            plugin.GlobalConversionSettings.Set(pair[0], pair[1]);
                            // Update writes every setting held in memory to the registry, not only
                            // the one just set.
                            plugin.GlobalConversionSettings.Update();
                            Console.WriteLine("set: " + pair[0] + " = " + plugin.GlobalConversionSettings.GetString(pair[0]));
                            break;
                        case "save":
                            Console.WriteLine("save: " + doc.Save());
                            break;
                        case "saveas":
                            // GetFullPath resolves a relative path against the current directory
                            // before saving.
                            doc.SaveAs(System.IO.Path.GetFullPath(args[++i]));
                            Console.WriteLine("saveas: " + doc.PathName);
                            break;
                        case "close":
                            Console.WriteLine("close: " + doc.Close(true));
                            break;
                        default:
                            Console.WriteLine(action + ": unknown action");
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(action + ": " + ex.GetType().Name + ": " + ex.Message);
                }
            }
            // Zero is returned even when actions failed, because failures are only printed.
            return 0;
        }
    }
}
