using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZEROSystem
{
    /// <summary>
    /// Dialog of the add and edit items: the entry's name and the file it starts, with a browse
    /// button for the file.
    /// </summary>
    public class SubForm : Form
    {
        /// <summary>
        /// Public so the caller can prefill and read the entry's name and file around ShowDialog.
        /// </summary>
        public Label NameLabel = new Label { Text = @"Name of the startup entry", Location = new Point(12, 12), AutoSize = true };
        public TextBox NameEdit = new TextBox { Location = new Point(12, 32), Width = 360 };
        public TextBox FileButtonEdit = new TextBox { Location = new Point(12, 80), Width = 330 };
        private readonly Label _fileLabel = new Label { Text = @"File to start", Location = new Point(12, 60), AutoSize = true };
        private readonly Button _browseButton = new Button { Text = @"...", Location = new Point(347, 79), Width = 25 };
        /// <summary>
        /// A button's DialogResult closes the modal dialog with that result, so OK and Cancel need
        /// no Click handlers.
        /// </summary>
        private readonly Button _okButton = new Button { Text = @"OK", DialogResult = DialogResult.OK, Location = new Point(216, 116) };
        private readonly Button _cancelButton = new Button { Text = @"Cancel", DialogResult = DialogResult.Cancel, Location = new Point(297, 116) };

        public SubForm()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            // The fixed positions fit this size: the browse button spans 347 to 372, leaving 12 px
            // to the right edge at 384.
            ClientSize = new Size(384, 151);
            AcceptButton = _okButton;
            CancelButton = _cancelButton;
            _browseButton.Click += BrowseButton_Click;
            Controls.AddRange(new Control[] { NameLabel, NameEdit, _fileLabel, FileButtonEdit, _browseButton, _okButton, _cancelButton });
        }

        private void BrowseButton_Click(object sender, EventArgs e)
        {
            // The dialog starts from the typed path, and a cancelled browse leaves the text as it
            // was.
            using (var dialogue = new OpenFileDialog { FileName = FileButtonEdit.Text })
            {
                if (dialogue.ShowDialog(this) == DialogResult.OK)
                {
                    FileButtonEdit.Text = dialogue.FileName;
                }
            }
        }
    }
}
