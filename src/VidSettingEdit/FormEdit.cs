/*
 * A modal edit dialog for one setting: the key is shown read-only and the value can be edited.
 * Captions come from Form1's static strings, and after the dialog closes the caller reads Ok,
 * ChangeFound and Val.
 */
using System;
using System.Windows.Forms;

namespace VidSettingEdit
{
    public partial class FormEdit : Form
    {
        public FormEdit(string key, string val)
        {
            InitializeComponent();
            Text = Form1.CaptionForEditValue;
            lblKey.Text = Form1.CaptionForKey;
            lblValue.Text = Form1.CaptionForValue;
            Key = key;
            Val = val;
            txtKey.Text = key;
            txtValue.Text = val;
        }

        public bool Ok { get; private set; }

        public bool ChangeFound { get; private set; }

        public string Key { get; private set; }

        public string Val { get; private set; }

        private void btnOk_Click(object sender, EventArgs e)
        {
            Ok = true;
            // This comparison runs before Val is overwritten below, so pressing OK without editing
            // leaves ChangeFound false.
            ChangeFound = txtValue.Text != Val;
            Val = txtValue.Text;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
