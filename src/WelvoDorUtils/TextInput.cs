/*
 * Shows a fixed-size dialog with one text box. Enter or OK closes it with DialogResult.OK, and Esc
 * or Cancel closes it with DialogResult.Cancel. Callers preset the text with SetInputText, show
 * the dialog, then read GetInputText.
 */
using System.Windows.Forms;

namespace Mirilix.WelvoDor.WelvoDorUtils
{
    /// <summary>
    /// Asks for one line of text, such as the name of a view set; the caption is the form's Text.
    /// </summary>
    public class TextInput : Form
    {
        private TextBox textBoxInput;
        private Button buttonOK;
        private Button buttonCancel;

        public TextInput()
        {
            InitializeComponent();
        }

        public void SetInputText(string text)
        {
            textBoxInput.Text = text;
            // Selecting all of the text means the first keystroke replaces the preset value.
            textBoxInput.SelectAll();
        }

        public string GetInputText()
        {
            return textBoxInput.Text;
        }

        private void InitializeComponent()
        {
            this.textBoxInput = new TextBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // textBoxInput
            // 
            this.textBoxInput.Location = new System.Drawing.Point(12, 12);
            this.textBoxInput.Name = "textBoxInput";
            this.textBoxInput.Size = new System.Drawing.Size(280, 20);
            this.textBoxInput.TabIndex = 0;
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(136, 44);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 25);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(217, 44);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 25);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            // 
            // TextInput
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(304, 81);
            this.Controls.Add(this.textBoxInput);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TextInput";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
