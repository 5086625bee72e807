/*
 * Tests the settings editor form by driving it through reflection and simulated clicks. Each test
 * works in a fresh temp folder that holds a copy of the English language ini and a small
 * configV+.xml. That folder is made the current directory in the constructor, and Dispose restores
 * the old directory and deletes the folder. Answer runs an action while a timer records and
 * answers every message box or FormEdit dialog, so modal dialogs cannot block the test. Click
 * calls the grid's protected OnCellClick, and Saved reads the written XML back through
 * ReadWriteXML. The last three tests call ReadWriteXML, IniFile.ReadIni and
 * ValidateData.IsAllDigits directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace VidSettingEdit.Tests
{
    // One class: the tests change the process-wide current directory, so they must not run in parallel.
    public class Form1Tests : IDisposable
    {
        /// <summary>
        /// Used both to read the form's private control fields and to invoke DataGridView's
        /// protected OnCellClick.
        /// </summary>
        const BindingFlags Priv = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// Expected grid order of the known parameters; every one of them must have a description,
        /// and the grid test appends the unknown "Custom" after them.
        /// </summary>
        static readonly string[] Params = { "AccessControlUsername", "AccessControlPassword", "TCPAddress", "CompanyName", "Language",
            "DefaultEventView", "CamerasStatusPollingFrequency", "PlaybackMargin", "DisableVideoRewindBuffer", "LiveIndicator", "DatabaseType",
            "DatabaseProvider", "ConnectionString", "PortraitsDirPath", "Domain", "Authentication", "AccessControlDirPath" };
        /// <summary>
        /// xUnit builds a new instance for each test, so this captures the directory in force
        /// before that test changed it.
        /// </summary>
        readonly string oldDir = Environment.CurrentDirectory;
        /// <summary>
        /// A random name gives each test its own empty folder.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// One entry per answered dialog: "caption|text" for a message box, "caption|key
        /// label|value label" for FormEdit.
        /// </summary>
        readonly List<string> shown = new List<string>();
        /// <summary>
        /// Stays null for tests that never call Open, which is why Dispose uses f?.
        /// </summary>
        Form1 f;

        public Form1Tests()
        {
            Directory.CreateDirectory(dir);
            // The source path is relative, so the copy must happen before the current directory
            // moves to dir on the next line.
            File.Copy("VidSettingEditEN.ini", Path.Combine(dir, "VidSettingEditEN.ini"));
            Environment.CurrentDirectory = dir;
            // Default configuration: one known parameter and one unknown one; tests that need
            // others overwrite it before Open.
            Config("<Param Name=\"TCPAddress\" Value=\"10.0.0.1\"/><Param Name=\"Custom\" Value=\"x\"/>");
        }

        public void Dispose()
        {
            // Closing may raise dialogs (a save prompt or a notice); wrapping it in Answer
            // dismisses them with No instead of blocking Dispose.
            Answer(DialogResult.No, () => f?.Close());
            Environment.CurrentDirectory = oldDir;
            // Recursive, so it also removes the config, language files and subfolders the tests
            // wrote.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Relative path, so it writes into the current temp folder; pars is a raw XML fragment
        /// placed between the Settings tags.
        /// </summary>
        static void Config(string pars) => File.WriteAllText("configV+.xml", "<Settings>" + pars + "</Settings>");

        /// <summary>
        /// Reads Param elements keyed by their Name attribute with Value as the value, the same
        /// layout Config writes.
        /// </summary>
        static Dictionary<string, string> Saved() => new ReadWriteXML().Read("configV+.xml", "Param", "Name", "Value");

        /// <summary>
        /// GetField returns null for an unknown name, so a wrong field name fails here with
        /// NullReferenceException.
        /// </summary>
        static T Get<T>(object o, string name) => (T)o.GetType().GetField(name, Priv).GetValue(o);

        DataGridView Grid => Get<DataGridView>(f, "dgvSettings");

        string Descr => Get<RichTextBox>(f, "rtxtDes").Text;

        /// <summary>
        /// DoEvents runs the messages queued by showing the form before the test inspects it.
        /// </summary>
        void Open()
        {
            f = new Form1();
            f.Show();
            Application.DoEvents();
        }

        /// <summary>
        /// Column 0 opens the edit dialog for the row, and column 1 shows the row's description.
        /// </summary>
        void Click(int col, int row) =>
            typeof(DataGridView).GetMethod("OnCellClick", Priv).Invoke(Grid, new object[] { new DataGridViewCellEventArgs(col, row) });

        // Runs act while a timer answers every MessageBox and FormEdit (newVal null: Cancel) that it opens.
        void Answer(DialogResult answer, Action act, string newVal = null)
        {
            // A Windows Forms timer ticks on the UI thread, so it only fires while act pumps
            // messages, as a modal dialog's loop does.
            var t = new Timer { Interval = 50 };
            t.Tick += (s, e) =>
            {
                // Snapshot with ToList, because closing a dialog changes Application.OpenForms
                // during the loop.
                foreach (Form d in Application.OpenForms.Cast<Form>().ToList())
                {
                    // The runtime's message box form is matched by type name and its text read
                    // from a private field, because neither is public.
                    if (d.GetType().FullName == "System.Windows.Forms.MessageBox+MessageBoxForm")
                    {
                        shown.Add(d.Text + "|" + Get<string>(d, "msgbox_text"));
                        // The DialogResult set before Close becomes MessageBox.Show's return
                        // value, which is how answer picks Yes or No.
                        d.DialogResult = answer;
                        d.Close();
                    }
                    else if (d is FormEdit)
                    {
                        shown.Add(d.Text + "|" + Get<Label>(d, "lblKey").Text + "|" + Get<Label>(d, "lblValue").Text);
                        Get<TextBox>(d, "txtValue").Text = newVal;
                        // A null newVal presses Cancel so the grid keeps its value; otherwise the
                        // typed value is accepted with OK.
                        Get<Button>(d, newVal == null ? "btnCancel" : "btnOk").PerformClick();
                    }
                }
            };
            t.Start();
            // Disposing in finally stops the timer so it cannot answer dialogs in later steps.
            try { act(); } finally { t.Dispose(); }
        }

        [Fact]
        public void GridListsEveryParameterAndShowsItsDescription()
        {
            // Every known parameter plus Custom, in Params order; AccessControlDirPath gets the
            // existing temp folder and the others get name+"1", e.g. "TCPAddress1".
            Config(string.Concat(Params.Concat(new[] { "Custom" }).Select(p => $"<Param Name=\"{p}\" Value=\"{(p == "AccessControlDirPath" ? dir : p + "1")}\"/>")));
            Open();
            var rows = Grid.Rows.Cast<DataGridViewRow>().ToList();
            // Cells[1] holds the parameter name, so the grid must keep the configuration's order.
            Assert.Equal(Params.Concat(new[] { "Custom" }), rows.Select(r => r.Cells[1].Value));
            Assert.Equal("Custom1", rows.Last().Cells[2].Value);
            // Selecting the unknown parameter's value cell must show the fallback text.
            Grid.CurrentCell = rows.Last().Cells[2];
            Assert.Equal("No description available.", Descr);
            for (int i = 0; i < Params.Length; i++)
            {
                // Clicking the name column of each known parameter's row must replace the fallback
                // text.
                Click(1, i);
                Assert.NotEqual("No description available.", Descr);
            }
        }

        [Fact]
        public void EditThenSaveWritesOnlyAcceptedChanges()
        {
            Open();
            // Row 1 is Custom; the dialog gets "y" and OK.
            Answer(DialogResult.OK, () => Click(0, 1), "y");
            Assert.Equal(new[] { "Edit Value|Key|Value" }, shown);
            Assert.Equal("y", Grid.Rows[1].Cells[2].Value);
            // Saving shows a confirmation box with an empty caption, answered here.
            Answer(DialogResult.OK, () => Get<Button>(f, "btnSave").PerformClick());
            Assert.Equal("|Saved !", shown.Last());
            Assert.Equal(new Dictionary<string, string> { { "TCPAddress", "10.0.0.1" }, { "Custom", "y" } }, Saved());
            // The file is deleted so the next save can be seen to write nothing.
            File.Delete("configV+.xml");
            // Setting the same value "y" and then cancelling an edit both leave no change.
            Answer(DialogResult.OK, () => Click(0, 1), "y");
            Answer(DialogResult.OK, () => Click(0, 1));
            Answer(DialogResult.OK, () => Get<Button>(f, "btnSave").PerformClick());
            // A save with nothing changed writes no file, and it also shows no dialog, as the
            // count below confirms.
            Assert.False(File.Exists("configV+.xml"));
            Answer(DialogResult.OK, f.Close);
            Assert.Equal("|Please restart VideoPlus to apply the new settings.", shown.Last());
            // Five dialogs: the first edit, the save confirmation, the same-value edit, the
            // cancelled edit and the close notice; so the empty save and the close raised nothing
            // else.
            Assert.Equal(5, shown.Count);
        }

        [Theory]
        [InlineData(1, DialogResult.Yes, "1 change detected.")]
        [InlineData(2, DialogResult.No, "2 changes detected.")]
        public void ClosingWithChangesAsksAndSavesOnYes(int edits, DialogResult answer, string msg)
        {
            Open();
            for (int i = 0; i < edits; i++)
            {
                // Each edit changes row 0 (TCPAddress), to "v0" and then "v1"; the prompt counts
                // both edits, giving "2 changes detected."
                Answer(DialogResult.OK, () => Click(0, 0), "v" + i);
            }

            // Only the dialogs raised by closing are compared.
            shown.Clear();
            Answer(answer, f.Close);
            bool yes = answer == DialogResult.Yes;
            // The Yes case made one edit, so "v0" is saved; No leaves the file as the constructor
            // wrote it.
            Assert.Equal(yes ? "v0" : "10.0.0.1", Saved()["TCPAddress"]);
            // Yes adds only the restart notice; saving on close shows no save confirmation.
            Assert.Equal(new[] { "Save Changes|" + msg + "\nDo you want to save?" }
                .Concat(yes ? new[] { "|Please restart VideoPlus to apply the new settings." } : new string[0]), shown);
        }

        [Theory]
        [InlineData("missing", null, "Folder not found: {0}missing")]
        [InlineData("am5", null, "File not found: {0}am5/site.ini")]
        [InlineData("am5", "Language=XX", null, "Adresse")]
        [InlineData("am5", "Language=YY", null, "Address of the video server.")]    // no such file: the English one
        public void AccessControlDirPathPicksLanguageFileOrReports(string folder, string ini, string error, string descr = null)
        {
            // am5 always exists with its .nam file; "missing" points at a folder that was never
            // created, and the null-ini case leaves am5 without site.ini.
            Directory.CreateDirectory("am5");
            File.WriteAllText("am5/site.nam", "");
            if (ini != null)
            {
                // The Language value selects VidSettingEdit<Language>.ini: XX exists (written
                // below), and YY does not.
                File.WriteAllText("am5/site.ini", "[General]\n" + ini);
            }

            // The XX file gives the save caption, grid font size and a TCPAddress description, but
            // no edit-dialog captions.
            File.WriteAllLines("VidSettingEditXX.ini", new[] { "captionsave=Speichern", "fontsize=12", "TCPAddress=Adresse" });
            Config($"<Param Name=\"TCPAddress\" Value=\"1\"/><Param Name=\"AccessControlDirPath\" Value=\"{dir}/{folder}\"/>");
            foreach (string caption in new[] { "CaptionForKey", "CaptionForValue", "CaptionForEditValue" })
                typeof(Form1).GetProperty(caption, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);    // as in a new process
            // Open runs under Answer because the error cases show a message box while the form
            // opens.
            Answer(DialogResult.OK, Open);
            var save = Get<Button>(f, "btnSave");
            if (error != null)
            {
                // {0} becomes dir plus "/", e.g. "|Folder not found: <dir>/missing".
                Assert.Equal(new[] { "|" + string.Format(error, dir + "/") }, shown);
                // After an error the grid gets no columns and the save button keeps its default
                // caption.
                Assert.Empty(Grid.Columns);
                Assert.Equal("Save", save.Text);
                return;
            }

            Assert.Empty(shown);
            Click(1, 0);
            Assert.Equal(descr, Descr);
            // Only the XX case goes on; the YY case only checks that the English description is
            // used.
            if (descr != "Adresse")
                return;
            Assert.Equal("Speichern", save.Text);
            // fontsize=12 from the language file sets the grid's default font size.
            Assert.Equal(12f, Grid.DefaultCellStyle.Font.Size);
            Answer(DialogResult.OK, () => Click(0, 0));
            Assert.Equal(new[] { "Edit Value|Key|Value" }, shown);    // the file has no captions: Form1's defaults
        }

        [Fact]
        public void ReadWriteXmlRoundTripKeepsOrderAndValues()
        {
            // The keys are out of alphabetical order and the values hold XML special characters
            // and an empty string, to check both ordering and escaping.
            var d = new Dictionary<string, string> { { "Z", "1" }, { "A", "a&<\"b" }, { "M", "" } };
            new ReadWriteXML().Write("configV+.xml", "Settings", "Param", "Name", "Value", d);
            // Comparing lists of pairs makes order count, which dictionary equality alone would
            // not.
            Assert.Equal(d.ToList(), Saved().ToList());
            Assert.Equal("Settings", XDocument.Load("configV+.xml").Root.Name.LocalName);
        }

        [Fact]
        public void ReadIniTakesKeyValueLines()
        {
            // Expected: the section header, blank line and ';' line are skipped, and "Conn=a=b"
            // splits at its first '=' only.
            File.WriteAllLines("t.ini", new[] { "[General]", "Language=HE", "Conn=a=b", "", "; note" });
            Assert.Equal(new Dictionary<string, string> { { "Language", "HE" }, { "Conn", "a=b" } }, IniFile.ReadIni("t.ini"));
            // A missing file gives an empty dictionary rather than an exception.
            Assert.Empty(IniFile.ReadIni("none.ini"));
        }

        [Theory]
        [InlineData("12", true)]
        [InlineData("12.5", false)]
        [InlineData("-1", false)]
        [InlineData("", false)]
        public void IsAllDigitsAcceptsPlainDigitsOnly(string text, bool expected)
        {
            // A decimal point, a minus sign or an empty string each make the result false.
            Assert.Equal(expected, ValidateData.IsAllDigits(text));
        }
    }
}
