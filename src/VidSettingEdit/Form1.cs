/*
 * Shows the settings from configV+.xml in a read-only grid, lets one value at a time be changed
 * through a modal FormEdit dialog, and writes the whole dictionary back on Save or on a confirmed
 * close. The constructor reads the settings and picks a descriptions ini from the Language entry
 * of an ini found beside the first .nam file in AccessControlDirPath. It then applies captions and
 * the font size from that ini, binds the grid, and adds the Edit button column. _dictSet is the
 * shared state: edits update it, LoadEntries rebuilds the grid from it, and both save paths write
 * it. changesDone counts accepted edits and decides whether a save or a close prompt happens.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace VidSettingEdit
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Setting name to value, as read from configV+.xml; edits change it in place and both save
        /// paths write all of it.
        /// </summary>
        private Dictionary<string, string> _dictSet = new Dictionary<string, string>();
        private ReadWriteXML xSettings;
        private Dictionary<string, string> _dictDescr = new Dictionary<string, string>();
        /// <summary>
        /// Same descriptions with keys trimmed and lowercased, so lookups from grid keys ignore
        /// case and surrounding spaces.
        /// </summary>
        private Dictionary<string, string> _dictDescrLow = new Dictionary<string, string>();
        private string am5Dir;
        private string descriptionsIniFile;
        /// <summary>
        /// Guards the Edit button column so it is added only once.
        /// </summary>
        private bool btnsEntriesAdded;
        /// <summary>
        /// False until the first CellEnter, so that first enter only sets it and shows no
        /// description.
        /// </summary>
        private bool cellUsedAtLeastOnce;
        /// <summary>
        /// Set by either save path; when true, closing shows the restart message.
        /// </summary>
        private bool needRestart;
        /// <summary>
        /// Counts accepted edits since the last save, not distinct keys: editing the same setting
        /// twice gives 2.
        /// </summary>
        private int changesDone;
        /// <summary>
        /// Each caption default is used when the descriptions ini lacks the matching lowercased
        /// key.
        /// </summary>
        private string captionDescription = "Description";
        private string captionSave = "Save";
        private string captionSavedMsg = "Saved !";
        private string captionChanges = "changes";
        private string captionChange = "change";
        private string captionDetected = "detected";
        private string captionDoYouWantToSave = "Do you want to save?";
        private string captionNeedRestart = "Please restart VideoPlus to apply the new settings.";
        private string captionKey = "Key";
        private string captionValue = "Value";
        private string captionEdit = "Edit";
        private string captionSaveChanges = "Save Changes";
        private string captionEditValue = "Edit Value";
        /// <summary>
        /// Font size in points for the grid, label and description box, overridable by a fontsize
        /// entry.
        /// </summary>
        private int myFontSize = 10;

        public Form1()
        {
            InitializeComponent();
            xSettings = new ReadWriteXML();
            _dictSet =  xSettings.Read("configV+.xml", "Param", "Name", "Value");
            // Default descriptions file, kept when no language-specific file applies.
            descriptionsIniFile = @"VidSettingEditEN.ini";
            if (_dictSet.ContainsKey("AccessControlDirPath"))
            {
                am5Dir = _dictSet["AccessControlDirPath"];
                if (!Directory.Exists(am5Dir))
                {
                    MessageBox.Show("Folder not found: " + am5Dir);
                    // Returning here skips descriptions, captions, font, grid loading and the Edit
                    // column, so the form opens with an empty grid.
                    return;
                }

                string[] nams = Directory.GetFiles(am5Dir, "*.nam");
                if (nams.Length > 0)
                {
                    // Replace acts on the whole path string; for example C:\am\site.nam gives
                    // C:\am\site.ini, which must exist.
                    string iniName = nams[0].Replace(".nam", ".ini");
                    if (!File.Exists(iniName))
                    {
                        MessageBox.Show("File not found: " + iniName);
                        return;
                    }

                    Dictionary<string, string> iniMap = IniFile.ReadIni(iniName);
                    // The indexer needs a Language entry in that ini; a missing key throws
                    // KeyNotFoundException.
                    string langCode = iniMap["Language"];
                    // The language-specific file is chosen only when it is present; otherwise the
                    // English file is read.
                    if (File.Exists(string.Format(@"VidSettingEdit{0}.ini", langCode)))
                    {
                        descriptionsIniFile = string.Format(@"VidSettingEdit{0}.ini", langCode);
                    }
                }
            }

            _dictDescr = IniFile.ReadIni(descriptionsIniFile);
            _dictDescrLow.Clear();
            foreach (KeyValuePair<string, string> val in _dictDescr)
            {
                // Add throws ArgumentException if two ini keys differ only by case or surrounding
                // spaces, since they collapse to the same lowered key.
                _dictDescrLow.Add(val.Key.Trim().ToLower(), val.Value.Trim());
            }

            if (_dictDescrLow.ContainsKey("captiondescription"))
            {
                captionDescription = _dictDescrLow["captiondescription"];
            }

            if (_dictDescrLow.ContainsKey("captionsave"))
            {
                captionSave = _dictDescrLow["captionsave"];
            }

            if (_dictDescrLow.ContainsKey("captionsavedmsg"))
            {
                captionSavedMsg = _dictDescrLow["captionsavedmsg"];
            }

            if (_dictDescrLow.ContainsKey("captionchanges"))
            {
                captionChanges = _dictDescrLow["captionchanges"];
            }

            if (_dictDescrLow.ContainsKey("captionchange"))
            {
                captionChange = _dictDescrLow["captionchange"];
            }
          
            if (_dictDescrLow.ContainsKey("captiondetected"))
            {
                captionDetected = _dictDescrLow["captiondetected"];
            }

            if (_dictDescrLow.ContainsKey("captiondoyouwanttosave"))
            {
                captionDoYouWantToSave = _dictDescrLow["captiondoyouwanttosave"];
            }

            if (_dictDescrLow.ContainsKey("captionneedrestart"))
            {
                captionNeedRestart = _dictDescrLow["captionneedrestart"];
            }

            if (_dictDescrLow.ContainsKey("captionkey"))
            {
                captionKey = _dictDescrLow["captionkey"];
            }

            if (_dictDescrLow.ContainsKey("captionvalue"))
            {
                captionValue = _dictDescrLow["captionvalue"];
            }

            if (_dictDescrLow.ContainsKey("captionedit"))
            {
                captionEdit = _dictDescrLow["captionedit"];
            }

            if (_dictDescrLow.ContainsKey("captionsavechanges"))
            {
                captionSaveChanges = _dictDescrLow["captionsavechanges"];
            }

            if (_dictDescrLow.ContainsKey("captioneditvalue"))
            {
                captionEditValue = _dictDescrLow["captioneditvalue"];
            }

            // Static copies, shared by all instances and readable without a Form1 reference; only
            // this constructor sets them.
            CaptionForKey = captionKey;
            CaptionForValue = captionValue;
            CaptionForEditValue = captionEditValue;
            lblDescr.Text = captionDescription;
            btnSave.Text = captionSave;
            if (_dictDescrLow.ContainsKey("fontsize"))
            {
                // Only an all-digit value is converted; otherwise the default of 10 stays.
                if (ValidateData.IsAllDigits(_dictDescrLow["fontsize"]))
                {
                    myFontSize = Convert.ToInt32(_dictDescrLow["fontsize"]);
                }
            }

            dgvSettings.DefaultCellStyle.Font = new Font(dgvSettings.DefaultCellStyle.Font.FontFamily, myFontSize);
            lblDescr.Font = new Font(lblDescr.Font.FontFamily, myFontSize);
            rtxtDes.Font = new Font(rtxtDes.Font.FontFamily, myFontSize);
            LoadEntries();
            if (!btnsEntriesAdded)
            {
                // The cell handlers treat column 0 as this button column and read the key and
                // value from cells 1 and 2.
                DataGridViewButtonColumn col = new DataGridViewButtonColumn();
                dgvSettings.Columns.Add(col);
                col.HeaderText = "---";
                col.Text = captionEdit;
                col.Name = "btnEdit";
                col.Width = 53;
                col.UseColumnTextForButtonValue = true;
                btnsEntriesAdded = true;
            }
        }

        internal static string CaptionForKey { get; private set; }

        internal static string CaptionForValue { get; private set; }

        internal static string CaptionForEditValue { get; private set; }

        /// <summary>
        /// Builds a fresh two-column table from _dictSet and rebinds the grid; it runs at start and
        /// after each accepted edit, so the grid mirrors the dictionary. Column names are the
        /// localized captions.
        /// </summary>
        private void LoadEntries()
        {
            DataTable tab = new DataTable();
            tab.Columns.Add(captionKey);
            tab.Columns.Add(captionValue);
            foreach (KeyValuePair<string, string> ent in _dictSet)
            {
                DataRow row = tab.NewRow();
                row[captionKey] = ent.Key;
                row[captionValue] = ent.Value;
                tab.Rows.Add(row);
            }

            dgvSettings.DataSource = tab;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // With no pending edits Save does nothing, not even the message.
            if (changesDone > 0)
            {
                needRestart = true;
                xSettings.Write("configV+.xml", "Settings", "Param", "Name", "Value", _dictSet);
                // Reset so FormClosing does not prompt for already saved edits; needRestart stays
                // set so the restart notice still appears on close.
                changesDone = 0;
                MessageBox.Show(captionSavedMsg);
            }
        }

        private void dgvSettings_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            HandleCellUsage(e);
        }

        private void dgvSettings_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            // The first enter, before any user action, only sets cellUsedAtLeastOnce; later
            // entries show the description of the entered row's key, or a fallback text.
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0 && cellUsedAtLeastOnce && dgvSettings.Rows[e.RowIndex].Cells[2].Value != null)
            {
                string key = dgvSettings.Rows[e.RowIndex].Cells[1].Value.ToString();
                string val = dgvSettings.Rows[e.RowIndex].Cells[2].Value.ToString();
                rtxtDes.Text = key + "\n" + val;
                if (_dictDescrLow.ContainsKey(key.Trim().ToLower()))
                {
                    rtxtDes.Text = _dictDescrLow[key.Trim().ToLower()];
                } 
                else
                {
                    rtxtDes.Text = "No description available.";
                }
            }

            cellUsedAtLeastOnce = true;
        }

        private void HandleCellUsage(DataGridViewCellEventArgs e)
        {
            // Header clicks give index -1 and are skipped; clicking any cell shows the
            // description, and only column 0 opens the editor.
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0 && dgvSettings.Rows[e.RowIndex].Cells[2].Value != null)
            {
                string key = dgvSettings.Rows[e.RowIndex].Cells[1].Value.ToString();
                string val = dgvSettings.Rows[e.RowIndex].Cells[2].Value.ToString();
                rtxtDes.Text = key + "\n" + val;
                if (_dictDescrLow.ContainsKey(key.Trim().ToLower()))
                {
                    rtxtDes.Text = _dictDescrLow[key.Trim().ToLower()];
                }
                else
                {
                    rtxtDes.Text = "No description available.";
                }

                if (e.ColumnIndex == 0)
                {
                    // ShowDialog blocks until the dialog closes; the result is used only when the
                    // dialog reports both Ok and a change.
                    FormEdit fEdit = new FormEdit(key, val);
                    fEdit.ShowDialog();
                    if (fEdit.Ok && fEdit.ChangeFound)
                    {
                        changesDone++;
                        // Uses the key returned by the dialog; a key not yet present is added as a
                        // new entry by the indexer assignment.
                        _dictSet[fEdit.Key] = fEdit.Val;
                        LoadEntries();
                    }
                }
            }
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (changesDone > 0)
            {
                string changesOrChange = captionChanges;
                if (changesDone == 1)
                {
                    changesOrChange = captionChange;
                }

                // Example: 1 edit gives "1 change detected." and 3 give "3 changes detected.",
                // each followed by the question on a new line.
                string msgT = string.Format("{0} {1} {2}.\n{3}", changesDone, changesOrChange, captionDetected, captionDoYouWantToSave);
                // Button2 makes No the default, so pressing Enter discards the edits; the close is
                // never cancelled.
                DialogResult answ = MessageBox.Show(msgT, captionSaveChanges,
                                   MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                                   MessageBoxDefaultButton.Button2);
                if (answ == DialogResult.Yes)
                {
                    needRestart = true;
                    xSettings.Write("configV+.xml", "Settings", "Param", "Name", "Value", _dictSet);
                }
            }

            // True if Save was used earlier in the session or the user just chose Yes.
            if (needRestart)
            {
                MessageBox.Show(captionNeedRestart);
            }
        }
    }
}
