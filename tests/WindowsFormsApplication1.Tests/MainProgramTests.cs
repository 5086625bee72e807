/*
 * Runs the main form, and Program.Main, end to end against a SQLite file built from schema.sql in
 * a per-test temp folder, with a blank 80x90 photo. Helpers insert access passes and alarms.
 * Params loads configV+.xml and redirects the connection string and photo folder to that temp
 * folder. Open builds a MainForm directly, while Start runs Program.Main on a temporary
 * configuration file. A timer started in the constructor runs for the whole test: it records and
 * closes message boxes, and when Program.Main shows its own window it records that window's
 * documents and login state before closing it. Document 0 lists access events and document 1
 * alarms.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Xml.Linq;
using Database;
using PreviewDemo;
using Telerik.WinControls.Localization;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Localization;
using VideoPlusInterface;
using Xunit;
using Doc = DocumentTask.DocumentTask;
using EventType = DocumentTask.EventType;
using Mode = WindowsFormsApplication1.TilePanel.TileModeType;
using ViewMode = WindowsFormsApplication1.VideoCanvas.DisplayEventModeType;

namespace WindowsFormsApplication1.Tests
{
    /// <summary>
    /// The main program as Program and MainForm join it: the shipped configV+.xml pointed at a SQLite
    /// file made from bin/schema.sql and a photo folder (both in a temp folder), on the DVR stand-in.
    /// </summary>
    public class MainProgramTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "vp" + Guid.NewGuid().ToString("N"))).FullName;
        readonly Timer closer = new Timer { Interval = 50 };
        /// <summary>
        /// Text of every closed message box; Dispose asserts it is empty, so tests that expect
        /// messages must clear it.
        /// </summary>
        readonly List<string> messages = new List<string>();
        MainForm main;
        INVRProvider provider;
        /// <summary>
        /// Stays null unless Program.Main showed a window, which is how failed starts are detected.
        /// </summary>
        List<string> opened;
        /// <summary>
        /// -1 until the timer reads the user id from a window shown by Program.Main.
        /// </summary>
        int user = -1;
        bool loggedIn;

        string Conn => "Data Source=" + dir + "/v.db";
        /// <summary>
        /// Every row in the tests falls on 2024-05-01, so only the time of day varies.
        /// </summary>
        static DateTime At(string time) => DateTime.Parse("2024-05-01 " + time);

        public MainProgramTests()
        {
            Sql(File.ReadAllText("schema.sql"));
            // An 80x90 image, which the access grid shows as a 40x45 thumbnail.
            using (var b = new Bitmap(80, 90)) b.Save(dir + "/john.png", ImageFormat.Png);
            // Closes message boxes (keeping their text) and a main window that Program.Main opened.
            closer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f.GetType().FullName == "System.Windows.Forms.MessageBox+MessageBoxForm")
                    {
                        messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                        f.Close();
                    }
                    else if (f is MainForm m && m != main && m.Visible)
                    {
                        // Captions of that window's visible MDI child documents.
                        opened = m.Documents.Where(d => d.Visible && d.MdiParent == m).Select(d => d.Text).ToList();
                        // The user id comes from the window's private provider field.
                        user = ((VideoPlusStubImp.CompanyProvider)typeof(MainForm).GetField("myProvider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m)).m_lUserID;
                        // Checked before Close, because closing logs out, as the good-start test
                        // asserts.
                        loggedIn = LoggedIn(user);
                        m.Close();
                    }
            };
            closer.Start();
        }

        public void Dispose()
        {
            // Only tests that called Open have a main form and provider to clean up.
            if (main != null)
            {
                foreach (Doc d in main.Documents)
                {
                    // Videos are removed before each document closes, so their streams are
                    // stopped.
                    d.myVideoCanvas.RemoveAllVideos(null);
                    d.Close();
                }
                main.Dispose();
                provider.Logout();
            }
            closer.Dispose();
            Directory.Delete(dir, true);
            // Fails the test if any unexpected message box appeared.
            Assert.Empty(messages);
        }

        void Sql(string sql)
        {
            using (DbConnection c = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection())
            {
                c.ConnectionString = Conn;
                c.Open();
                DbCommand cmd = c.CreateCommand();
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Columns in table order; the fourth from last is id % 3, so id 4 stores 1, which the
        /// database test reads back as Trn_type.
        /// </summary>
        void Pass(int id, string time, int camera, int reader, string photo = "") =>
            Sql($"INSERT INTO rptdoorpass4V VALUES ({id},'Granted','Door {reader}','Last{id}','First{id}','{At(time):yyyy-MM-dd HH:mm:ss}','{photo}',{camera},{id % 3},{10 + id},{reader})");

        /// <summary>
        /// The fifth value is the acknowledged flag: 0 shows as Active and 1 as Acknowledged.
        /// </summary>
        void Alarm(int id, string time, int ack, int input, int camera) =>
            Sql($"INSERT INTO rptActiveAlarm VALUES ({id},'{At(time):yyyy-MM-dd HH:mm:ss}','Alarm{id}','Panel',{ack},'Input{input}',{camera},0,{input})");

        /// <summary>The shipped configuration, pointed at the temp database and photos.</summary>
        Dictionary<string, string> Params()
        {
            // Names are lower-cased, the form the main form receives them in.
            var p = XDocument.Load("configV+.xml").Descendants("Param").ToDictionary(e => e.Attribute("Name").Value.ToLower(), e => e.Attribute("Value").Value);
            p["connectionstring"] = Conn;
            p["portraitsdirpath"] = dir + "/";
            return p;
        }

        void Open(string key = null, string value = null)
        {
            var p = Params();
            if (key != null) p[key] = value;
            // companyname selects which provider implementation is created.
            provider = Program.CreateProviderInstance(p["companyname"]);
            provider.Initialize();
            main = new MainForm(provider, p, new Dictionary<string, string>(), new CommandLineParser(new string[0]));
            Assert.False(main.FailedConstructor);
            main.Show();
        }

        /// <summary>Runs Program.Main on the given configuration (null: no file), then restores the shipped one.</summary>
        void Start(Dictionary<string, string> p)
        {
            // The shipped bytes are kept so finally can put them back whether or not Main throws.
            byte[] shipped = File.ReadAllBytes("configV+.xml");
            try
            {
                File.Delete("configV+.xml");
                if (p != null)
                    new XElement("Settings", p.Select(kv => new XElement("Param", new XAttribute("Name", kv.Key), new XAttribute("Value", kv.Value)))).Save("configV+.xml");
                // Main is non-public, so it is invoked through reflection; the timer closes its
                // message boxes and window so the call returns.
                typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                Application.DoEvents();    // drains the quit that Application.Exit posts
                File.WriteAllBytes("configV+.xml", shipped);
            }
        }

        static bool LoggedIn(int user)
        {
            var state = new CHCNetSDK.NET_DVR_WORKSTATE_V30();
            // The device state query succeeds only for a logged-in user id.
            return CHCNetSDK.NET_DVR_GetDVRWorkState_V30(user, ref state);
        }

        Doc D(int d) => main.Documents[d];
        RadGridView Grid(int d) => D(d).myRadGridView;
        /// <summary>
        /// Reads the rows the inner DataGridView actually displays, each tagged with its
        /// GridViewRowInfo, so rows hidden by a filter are not counted.
        /// </summary>
        List<GridViewRowInfo> Shown(int d) => ((DataGridView)Grid(d).Controls[0]).Rows.Cast<DataGridViewRow>().Select(r => (GridViewRowInfo)r.Tag).ToList();
        TilePanel Tile(int d, int t) => (TilePanel)D(d).myVideoCanvas.Controls[t];
        IEnumerable<TilePanel> Tiles(int d) => D(d).myVideoCanvas.Controls.Cast<TilePanel>();
        /// <summary>
        /// Depth first, with each control listed before its descendants.
        /// </summary>
        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => All(x).Prepend(x));
        /// <summary>
        /// Finds a button or check box by its text in the current language, falling back to the key
        /// when lang has no entry.
        /// </summary>
        Control Find(int d, string key) => All(D(d)).OfType<ButtonBase>().First(c => c.Text == (MainForm.lang.GetString(key) ?? key));
        /// <summary>
        /// A stream counts when it is on the camera's channel within 5 seconds of the time.
        /// </summary>
        static bool Playing(string camera, DateTime at) => CHCNetSDK.Players.Any(p => p.Channel.ToString() == camera && Math.Abs((p.Time - at).TotalSeconds) < 5);
        static CHCNetSDK.Player Player(string camera) => CHCNetSDK.Players.Single(p => p.Channel.ToString() == camera);

        void Click(int d, string text)
        {
            Control c = Find(d, text);
            // A check box is toggled; anything else must be a Button.
            if (c is CheckBox b) b.Checked ^= true; else ((Button)c).PerformClick();
        }

        /// <summary>
        /// Exactly one combo box on the document may offer the value.
        /// </summary>
        void Pick(int d, object value) => All(D(d)).OfType<ComboBox>().Single(c => c.Items.Contains(value)).SelectedItem = value;

        EventFields Row(int d, int row)
        {
            var f = new EventFields();
            // Fills the fields the way the logical grid does for a dragged row.
            D(d).myLogicalGrid.PopulateEvent(f, Grid(d).Rows[row]);
            return f;
        }

        void Drop(int d, int t, EventFields f) =>
            TilePanelTests.Raise(Tile(d, t).Controls.OfType<UserControl>().Single(), "OnDragDrop",
                new DragEventArgs(new DataObject(new DocumentTask.DragObject { myEventField = f }), 0, 10, 10, DragDropEffects.Copy, DragDropEffects.Copy));

        [Fact]
        public void DatabaseLayerReadsEveryColumnTypeThroughTheConfiguredProvider()
        {
            Pass(4, "10:00", 33, 2, "john.png");
            // SQLite also accepts the SQL Server style [from] quoting used below.
            DB db = new DBManager(DatabaseType.SQLServer, "Mono.Data.Sqlite", Conn).DBGetNewConnection();
            db.Init("test");
            db.Connect();
            try
            {
                DBReader r = db.CreateCommand("select LogId, [from], Trn_type, EventDate from rptdoorpass4V where CameraID>0").ExecuteReader();
                Assert.True(r.HasRows());
                Assert.True(r.Read());
                Assert.Equal(4, r.GetInt32(0));
                Assert.Equal("Door 2", r.GetString(1));
                // Row 4 stores 4 % 3 = 1 as its type.
                Assert.Equal((byte)1, r.GetByte(2));
                Assert.Equal(At("10:00"), r.GetDateTime(3));
                Assert.False(r.Read());
                r.Close();
                // An empty table reports no rows.
                Assert.False(db.CreateCommand("select ID from rptActiveAlarm").ExecuteReader().HasRows());
                // A failing query yields a null reader instead of an exception.
                Assert.Null(db.CreateCommand("select nothing from nowhere").ExecuteReader());
            }
            finally
            {
                db.Close();
                db.Dispose();
            }
        }

        [Fact]
        public void StartWithGoodConfigOpensBothDocumentsAndLogsOutOnExit()
        {
            Start(Params());
            Assert.Equal(new[] { "Access events", "Alarms" }, opened);
            Assert.True(loggedIn);
            Assert.False(LoggedIn(user));
        }

        [Theory]
        [InlineData(null, "Failed to load configV+.xml")]
        [InlineData("-tcpaddress -language", "'TCPAddress'|'Language'|Application will now close")]
        [InlineData("companyname=acme", "CreateProviderInstance|Cann't find implimentation:VPlusAcmeImp")]
        [InlineData("accesscontrolpassword=bad", "Login failed: 127.0.0.1:8000")]
        public void BadStartEndsWithItsMessagesAndNoWindow(string change, string expected)
        {
            // Tokens are space-separated: "-key" removes a parameter and "key=value" sets one; a
            // null change writes no file at all.
            var p = change == null ? null : Params();
            foreach (string c in (change ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                if (c[0] == '-') p.Remove(c.Substring(1)); else p[c.Split('=')[0]] = c.Split('=')[1];
            Start(p);
            Assert.Null(opened);
            string[] e = expected.Split('|');
            // The count and order must match; Contains allows text around each expected part.
            Assert.Equal(e.Length, messages.Count);
            for (int i = 0; i < e.Length; i++)
                Assert.Contains(e[i], messages[i]);
            // Cleared so Dispose's empty check passes.
            messages.Clear();
        }

        [Fact]
        public void AccessEventsShowNewestLastSelectedAndOnlyNewRowsWithCameraPopUp()
        {
            Pass(2, "10:00", 2, 1, "john.png");    // read first (newest), highest id
            Pass(1, "09:00", 0, 2);
            // As in the drag test, row 2 links camera 2 under reader 1.
            Sql("INSERT INTO LogicalView VALUES (1,0,1,'1'),(2,1,3,'2')");
            Open();
            List<GridViewRowInfo> rows = Shown(0);
            // The oldest row comes first and the newest last.
            Assert.Equal(new object[] { "First1", "First2" }, rows.Select(r => r.Cells["FirstName"].Value));
            GridViewRowInfo newest = rows[1];
            // Showing the window moves the stand-in grid's current row to the first row; the refresh selects the newest again.
            Assert.True(TilePanelTests.Until(() => newest.IsSelected && newest == Grid(0).CurrentRow));
            Assert.Equal(new object[] { "Last2", "Door 1", At("10:00"), dir + "/john.png" },
                new[] { "LastName", "Reader", "Date", "ImageFilename" }.Select(c => newest.Cells[c].Value));
            // The 80x90 photo is shown at half size.
            Assert.Equal(new Size(40, 45), ((Image)newest.Cells["Image"].Value).Size);
            Assert.NotNull(newest.Cells["VideoImage"].Value);
            // Row 0 has no photo and camera 0, so it gets neither the photo nor the video icon.
            Assert.Null(rows[0].Cells["Image"].Value ?? rows[0].Cells["VideoImage"].Value);

            Pass(3, "11:00", 2, 1);
            Pass(4, "11:30", 2, 1);
            // Only rows newer than the last one are added, giving 4 rows, and the newest becomes
            // current.
            D(0).myLogicalGrid.PopulateGridFromLast();
            Assert.Equal(4, Grid(0).Rows.Count);
            Assert.Equal("First4", Grid(0).CurrentRow.Cells["FirstName"].Value);
            // Each new row with a camera pops up on the oldest free tile: passes 3 and 4 fill
            // tiles 0 and 1, and tile 2 stays empty.
            Assert.Equal(new[] { "2", "2", "" }, Tiles(0).Take(3).Select(t => t.CurrentCameraID));    // oldest tile first
            Assert.True(Playing("2", At("11:00")) && Playing("2", At("11:30")));
            D(0).myLogicalGrid.PopulateGrid(false);    // a full reload pops nothing
            Assert.Equal(Mode.Empty, Tile(0, 2).TileMode);

            // While the document is minimised, new rows are added but no video pops up.
            D(0).WindowState = FormWindowState.Minimized;
            Pass(5, "12:00", 2, 1);
            D(0).myLogicalGrid.PopulateGridFromLast();
            Assert.Equal(5, Grid(0).Rows.Count);
            Assert.Equal(Mode.Empty, Tile(0, 2).TileMode);
            D(0).WindowState = FormWindowState.Normal;
        }

        [Fact]
        public void AlarmsShowStateSelectedAlarmInStatusLineAndRememberedInputStaysCurrent()
        {
            Alarm(1, "08:00", 0, 5, 0);
            Alarm(2, "09:00", 1, 6, 33);
            Open();
            List<GridViewRowInfo> rows = Shown(1);
            Assert.Equal(new object[] { "Active", "Acknowledged" }, rows.Select(r => r.Cells["State"].Value));
            // Every alarm row gets an image, but only the camera-33 row gets a video icon.
            Assert.All(rows, r => Assert.NotNull(r.Cells["Image"].Value));
            Assert.Null(rows[0].Cells["VideoImage"].Value);
            Assert.NotNull(rows[1].Cells["VideoImage"].Value);
            rows[1].IsCurrent = true;
            // The status line shows "alarm - input: state" for the current row.
            Assert.Equal("Alarm2 - Input6: Acknowledged", D(1).statusLabel.Text);
            rows[0].IsCurrent = true;
            Assert.Equal("Alarm1 - Input5: Active", D(1).statusLabel.Text);
            rows[1].IsCurrent = true;
            Alarm(3, "07:00", 0, 7, 0);
            // The new alarm is older than the others; after the reload the Input6 row is still
            // current.
            D(1).myLogicalGrid.PopulateGrid(false);
            Assert.Equal(3, Grid(1).Rows.Count);
            Assert.Equal("Input6", Grid(1).CurrentRow.Cells["Input"].Value);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void FilterWithVideoReloadsOnlyRowsWithCameraAndClearEventsEmptiesTheGrid(int d)
        {
            Pass(1, "09:00", 0, 1);
            Pass(2, "10:00", 33, 1);
            Alarm(1, "09:00", 0, 1, 0);
            Alarm(2, "10:00", 0, 2, 33);
            Open();
            Click(d, "Filter with video");
            // The toggle shows only the row with a camera, and the second click restores both
            // rows.
            Assert.Equal(new[] { 33 }, Shown(d).Select(r => Convert.ToInt32(r.Cells["CameraID"].Value)));
            Click(d, "Filter with video");
            Assert.Equal(2, Shown(d).Count);
            Click(d, "Clear events");
            // Both the grid's rows and the displayed rows are emptied.
            Assert.Empty(Grid(d).Rows);
            Assert.Empty(Shown(d));
        }

        [Theory]
        [InlineData(0, EventType.Access, "First1Door 5", "2 33")]
        [InlineData(1, EventType.Alarm, "Alarm1Input5", "1")]
        public void DraggedRowShowsOnTheDropTileAndItsOtherCamerasOnTheOldestTiles(int d, EventType type, string names, string cameras)
        {
            Pass(1, "10:00", 1, 5, "john.png");
            Alarm(1, "10:00", 0, 5, 1);
            // reader 5 has cameras 2 and 33, input 5 has camera 1
            Sql("INSERT INTO LogicalView VALUES (1,0,1,'5'),(2,1,3,'2'),(3,1,3,'33'),(4,0,2,'5'),(5,4,3,'1'),(6,0,3,'9')");
            Open();
            EventFields f = Row(d, 0);
            Assert.Equal(type, f.EventType);
            Assert.Equal(names, type == EventType.Access ? f.Cardholder_FirstName + f.Reader_Name : f.AlarmName + f.InputName);
            Assert.Equal(At("10:00"), type == EventType.Access ? f.EventDate : f.AlarmDate);
            Assert.Equal(cameras.Split(' '), f.CameraUniqueID);
            Drop(d, 0, f);
            // The drop selects the tile it landed on, and the event's cameras fill the tiles in
            // order from it.
            Assert.Same(Tile(d, 0), D(d).myVideoCanvas.GetSelectedTile());
            Assert.Equal(cameras.Split(' '), Tiles(d).Take(f.CameraUniqueID.Count).Select(t => t.CurrentCameraID));
            Assert.All(f.CameraUniqueID, c => Assert.True(Playing(c, At("10:00"))));

            MainForm.myDBManager.databaseType = DatabaseType.Access;    // cint() fails on SQLite: no cameras
            f = Row(d, 0);
            // The lookup fails, but the event type is still read.
            Assert.Equal(type, f.EventType);
            Assert.Empty(f.CameraUniqueID);
        }

        [Fact]
        public void DashboardActionsReachTheSelectedTileAndFullScreenLeavesOnlyTheVideo()
        {
            Pass(1, "10:00", 1, 1);
            Sql("INSERT INTO LogicalView VALUES (1,0,1,'1'),(2,1,3,'1')");
            Open();
            VideoCanvas canvas = D(0).myVideoCanvas;
            EventFields f = Row(0, 0);
            // Dropping on tile 1 makes it the selected tile for the dashboard buttons below.
            Drop(0, 1, f);
            Click(0, "3x3");
            // 3x3 gives 9 tiles; 2x2 below gives view 2 and keeps tile 1 selected.
            Assert.Equal(9, canvas.Controls.Count);
            Click(0, "2x2");
            Assert.Equal(2, canvas.CurrentView);
            Assert.True(Tile(0, 1).SelectedTile && canvas.GetSelectedTile() == Tile(0, 1));
            CHCNetSDK.Player p = Player("1");
            Click(0, "Pause");
            Assert.True(p.Paused);
            Click(0, "Play");
            Assert.False(p.Paused);
            Click(0, "Live");
            // Live opens a new stream, so the player is looked up again.
            p = Player("1");
            Assert.True(p.Live);
            Assert.True(TilePanelTests.Until(() => p.Frame?.GetPixel(9, p.Frame.Height - 10).G > 150));    // status overlay: connected
            Click(0, "PTZ Up");
            Assert.Equal(CHCNetSDK.TILT_UP, p.Ptz);
            // Index 4 selects preset 5.
            D(0).presetsCombo.SelectedIndex = 4;
            Assert.Equal(5u, p.Preset);
            Click(0, "Mute");
            Assert.True(p.Sound);
            var mute = (CheckBox)Find(0, "Mute");
            // Selecting the tile without video checks Mute, and selecting tile 1 again unchecks it
            // without muting its stream.
            TilePanelTests.Raise(Tile(0, 0), "OnClick", EventArgs.Empty);
            Assert.True(mute.Checked);
            TilePanelTests.Raise(Tile(0, 1), "OnClick", EventArgs.Empty);
            Assert.False(mute.Checked);
            Assert.True(p.Sound);
            // The new snapshot is found by comparing folder contents before and after, then
            // deleted.
            string[] before = Directory.Exists("Snapshots") ? Directory.GetFiles("Snapshots") : new string[0];
            Click(0, "Snapshot");
            File.Delete(Directory.GetFiles("Snapshots").Except(before).Single());
            Pick(0, ViewMode.Live);
            Pick(0, VideoCanvas.DisplayPhotoModeType.SideBySide);
            // Both combo choices apply to every tile.
            Assert.All(Tiles(0), t => Assert.True(t.DisplayEventMode == Mode.Live && t.DisplayPhotoMode == VideoCanvas.DisplayPhotoModeType.SideBySide));

            Click(0, "Auto resize");
            f.CameraUniqueID = new List<string> { "1", "2", "3", "4" };
            Drop(0, 0, f);
            // Sorted because only the set of tiles used is asserted, not their order.
            Assert.Equal(new[] { "1", "2", "3", "4" }, Tiles(0).Take(4).Select(t => t.CurrentCameraID).OrderBy(c => c));
            // With all four tiles of the 2x2 view in use, a fifth camera moves to the next layout
            // and lands on tile 4.
            D(0).ShowEvent(f.ForCamera("33"), null);    // all four in use: the next layout
            Assert.Equal(3, canvas.CurrentView);
            Assert.Equal("33", Tile(0, 4).CurrentCameraID);
            Click(0, "Clear layout");
            Assert.All(Tiles(0), t => Assert.Equal(Mode.Empty, t.TileMode));
            Assert.Same(Tile(0, 0), canvas.GetSelectedTile());
            // Clearing also closes every stream and selects tile 0.
            Assert.Empty(CHCNetSDK.Players);

            // PrepareContextMenu rebuilds the tile's menu each time, so the item texts follow the
            // current full-screen state.
            Func<string, ToolStripItem> menu = text => { Tile(0, 0).PrepareContextMenu(null); return Tile(0, 0).ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == text); };
            menu("Full screen").PerformClick();
            // Full screen hides the grid and the dashboard buttons and makes the main form
            // borderless.
            Assert.True(canvas.Visible && !Grid(0).Visible && !Find(0, "Live").Visible && main.FormBorderStyle == FormBorderStyle.None);
            menu("Exit full screen").PerformClick();
            Assert.True(Grid(0).Visible && Find(0, "Live").Visible && main.FormBorderStyle == FormBorderStyle.Sizable);
        }

        [Theory]
        [InlineData("LIVE", ViewMode.Live)]
        [InlineData("Bogus", ViewMode.Video)]
        public void DefaultEventViewPicksTheEventMode(string value, ViewMode mode)
        {
            // "LIVE" is matched regardless of case; an unknown value gives Video mode.
            Open("defaulteventview", value);
            Assert.All(main.Documents, d => Assert.Equal(mode, d.myVideoCanvas.DisplayEventMode));
        }

        class Marked : ResourceManager
        {
            /// <summary>
            /// Every lookup returns its name in angle brackets, which marks the texts that come
            /// from lang.
            /// </summary>
            public override string GetString(string name, CultureInfo culture) => "<" + name + ">";
        }

        [Fact]
        public void HeaderStateAndGridTextsComeFromLang()
        {
            Alarm(1, "09:00", 1, 5, 0);
            ResourceManager shipped = MainForm.lang;
            MainForm.lang = new Marked();
            try
            {
                Open();
                Assert.Equal("<NoDataText>", LocalizationProvider<RadGridLocalizationProvider>.CurrentProvider.GetLocalizedString("NoDataText"));
            }
            finally
            {
                // Restored in finally so later tests see the real strings.
                MainForm.lang = shipped;
            }
            Func<int, IEnumerable<string>> headers = d => ((DataGridView)Grid(d).Controls[0]).Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).Select(c => c.HeaderText);
            // The empty entries are visible columns whose header does not come from lang.
            Assert.Equal(new[] { "<Event>", "<Reader>", "<First Name>", "<Last Name>", "<Date>", "", "" }, headers(0));
            Assert.Equal(new[] { "<AlarmType>", "<Alarm Date>", "<InputName>", "", "<State>", "" }, headers(1));
            // The acknowledged state text comes from lang too.
            Assert.Equal("<Acknowledge>", Grid(1).Rows[0].Cells["State"].Value);
            Assert.Equal(new[] { "<Monitoring>", "<AlarmMonitoring>" }, main.Documents.Select(d => d.Text));
        }
    }
}
