// Stand-in for the Pushbutton PDF framework's GUI and utility classes (the maker's framework, which can't
// be had here): progress form, message boxes by resource name, text boxes, layout helpers, the product's
// data folder, and the printer driver's COM interface. The Revit window handle the framework passes on is
// no .NET control here, so dialogs take no owner when the handle is not one.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Mirilix.SDK;
using Mirilix.Utilities.AdDebug;

namespace Mirilix.COM.Interfaces
{
    /// <summary>The printer driver's COM object (Mirilix.Brewery.SystemPrinter).</summary>
    public interface ISystemPrinter
    {
        void SetDriverName(string pDriverName);
        int GetDPI();
        void SetDPI(int pDPI);
    }
}

namespace Mirilix.Core.Utilities
{
    public static class Win32Util
    {
        private static string s_folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Mirilix Software");

        /// <summary>The product's folder under ProgramData; made when it is missing.</summary>
        public static string ProgramDataProductFolder
        {
            get { Directory.CreateDirectory(s_folder); return s_folder; }
            set { s_folder = value; }
        }
    }
}

namespace Mirilix.Core.Utilities.GUI
{
    public interface IProgressCallback
    {
        void Begin(int pMinimum, int pMaximum);
        void SetText(string pText);
        void StepTo(double pValue);
        void End();
        bool IsAborting { get; }
        int Result { get; set; }
    }

    /// <summary>A progress window that runs its work on a worker thread; Cancel asks the work to stop.</summary>
    public class FormProgress : Form, IProgressCallback
    {
        private readonly Label m_label = new Label { Location = new Point(12, 12), Size = new Size(360, 20) };
        private readonly ProgressBar m_bar = new ProgressBar { Location = new Point(12, 40), Size = new Size(360, 20) };
        private readonly Button m_cancel = new Button { Text = "Cancel", Location = new Point(297, 72) };
        private volatile bool m_bAborting;

        public FormProgress(string pCaption)
        {
            Text = pCaption;
            ClientSize = new Size(384, 106);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            m_cancel.Click += (s, e) => { m_bAborting = true; m_cancel.Enabled = false; };
            Controls.AddRange(new Control[] { m_label, m_bar, m_cancel });
        }

        public static FormProgress ProgressShow(IWin32Window pOwner, WaitCallback pCallback, string pCaption)
        {
            var form = new FormProgress(pCaption);
            form.Shown += (s, e) => new Thread(() => pCallback(form)) { IsBackground = true }.Start();
            form.ShowDialog(Mirilix.Utilities.GUI.WinWrapper.AsOwner(pOwner));
            return form;
        }

        public int Result { get; set; }
        public bool IsAborting { get { return m_bAborting; } }

        public void Begin(int pMinimum, int pMaximum) { OnUI(() => { m_bar.Minimum = pMinimum; m_bar.Maximum = pMaximum; }); }
        public void SetText(string pText) { OnUI(() => m_label.Text = pText); }
        public void StepTo(double pValue) { OnUI(() => m_bar.Value = Math.Max(m_bar.Minimum, Math.Min(m_bar.Maximum, (int)pValue))); }
        public void End() { OnUI(Close); }

        private void OnUI(Action action)
        {
            if (InvokeRequired)
                BeginInvoke(action);
            else
                action();
        }
    }
}

namespace Mirilix.Utilities.GUI
{
    public class WinWrapper : IWin32Window
    {
        public WinWrapper(IntPtr pHandle) { Handle = pHandle; }
        public IntPtr Handle { get; }

        /// <summary>The window as a dialog's owner, or none when its handle is no control of this process.</summary>
        public static IWin32Window AsOwner(IWin32Window pOwner)
        {
            return pOwner != null && Control.FromHandle(pOwner.Handle) != null ? pOwner : null;
        }
    }

    /// <summary>A text box holding a number (Data) and what formats it (Attachment).</summary>
    public class PushbuttonTextBox : TextBox
    {
        public object Attachment { get; set; }
        public double Data { get; set; }
    }
}

namespace Mirilix.Utilities.GUI.Support
{
    public static class FormsUtil
    {
        /// <summary>Stacks the buttons to the right of the control, centred on its height.</summary>
        public static void LayoutVerticalButtons(Control pBeside, params Button[] pButtons)
        {
            const int gap = 6;
            int height = pButtons.Sum(b => b.Height) + gap * (pButtons.Length - 1);
            int y = pBeside.Top + (pBeside.Height - height) / 2;
            foreach (Button button in pButtons)
            {
                button.Location = new Point(pBeside.Right + gap, y);
                y += button.Height + gap;
            }
        }
    }
}

namespace Mirilix.Utilities.Brand
{
    public static class BrandManager
    {
        public const string SubProductRevitPlugin = "Revit";
        public const string ErrorUnknown = "An unexpected error occurred.";
    }
}

namespace Mirilix.Utilities.AppHelp
{
    /// <summary>Message boxes whose texts are resources, named by id. A text that asks a question gets Yes and No.</summary>
    public class BBMsgBox
    {
        private readonly ResourceManager m_resources;
        private readonly string m_helpFile;
        private readonly string m_caption;
        private readonly DebugLog m_log;

        public BBMsgBox(string pBaseName, Assembly pAssembly, string pHelpFile, string pCaption, DebugLog pLog)
        {
            m_resources = new ResourceManager(pBaseName, pAssembly);
            m_helpFile = pHelpFile;
            m_caption = pCaption;
            m_log = pLog;
        }

        public string GetResourceString(string pId, params string[] pParams)
        {
            return string.Format(m_resources.GetString(pId), pParams);
        }

        public DialogResult MsgBox(IWin32Window pOwner, string pId, string pParam)
        {
            string text = GetResourceString(pId, pParam);
            m_log.Log("MsgBox", pId + ": " + text);
            bool question = text.TrimEnd().EndsWith("?");
            MessageBoxButtons buttons = question ? MessageBoxButtons.YesNo : MessageBoxButtons.OK;
            MessageBoxIcon icon = question ? MessageBoxIcon.Question : MessageBoxIcon.Warning;
            IWin32Window owner = Mirilix.Utilities.GUI.WinWrapper.AsOwner(pOwner);
            if (string.IsNullOrEmpty(m_helpFile))
                return MessageBox.Show(owner, text, m_caption, buttons, icon);
            return MessageBox.Show(owner, text, m_caption, buttons, icon, MessageBoxDefaultButton.Button1, 0, m_helpFile);
        }
    }
}
