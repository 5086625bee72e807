/*
 * Drives the tile panels of a VideoCanvas, hosted on a shown form, through xUnit tests that run
 * against either the Stub provider or the one chosen when the milestone flag is set. Each test
 * calls Open first, which configures the provider, logs in and fetches cameras. Tests then act on
 * tiles through context menus, DisplayEvent, protected control events raised by reflection and
 * canvas commands for the selected tile. Small accessors read back what each tile shows or was
 * told: from the SDK player list on Stub, or from the simulated site and image viewer otherwise.
 * Until pumps the message loop so asynchronous frames and status changes can arrive, and a timer
 * closes any message box and records its text; Dispose requires that record to be empty.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PreviewDemo;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.SDK.Proxy.Central;
using VideoPlusInterface;
using Xunit;
using EventType = DocumentTask.EventType;
using Mode = WindowsFormsApplication1.TilePanel.TileModeType;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WindowsFormsApplication1.Tests
{
    /// <summary>
    /// Tiles of a shown VideoCanvas on a provider from Program.CreateProviderInstance, logged in
    /// to the DVR (Stub) or NVR (Milestone) stand-in; asserts on what the stand-in was told or shows.
    /// </summary>
    public class TilePanelTests : IDisposable
    {
        /// <summary>
        /// GUIDs of two cameras on the simulated site; the milestone cases pass them as camera IDs,
        /// and the status test parses one back into a Guid.
        /// </summary>
        const string Entrance = "c0000000-0000-0000-0000-000000000001", Yard = "c0000000-0000-0000-0000-000000000006";
        readonly Form form = new Form { Width = 660, Height = 540 };
        /// <summary>
        /// Ticks every 50 ms, including while a modal message box runs its own message loop, so any
        /// box raised during a test is closed instead of waiting for input.
        /// </summary>
        readonly System.Windows.Forms.Timer boxCloser = new System.Windows.Forms.Timer { Interval = 50 };
        /// <summary>
        /// Text of every message box closed by boxCloser; Dispose fails the test if any appeared.
        /// </summary>
        readonly List<string> messages = new List<string>();
        /// <summary>
        /// Cardholder IDs raised through DisplayCardholer, in order of arrival.
        /// </summary>
        readonly List<int> cardholders = new List<int>();
        /// <summary>
        /// Camera IDs from the provider's CameraEvent, kept in a ConcurrentQueue so enqueueing from
        /// another thread is allowed while the test thread reads it.
        /// </summary>
        readonly ConcurrentQueue<string> changed = new ConcurrentQueue<string>();
        VideoCanvas canvas;
        INVRProvider provider;
        /// <summary>
        /// Set by Open; decides which backend every accessor below reads from.
        /// </summary>
        bool milestone;
        /// <summary>
        /// Null until the canvas raises FullScreen, then holds the last on/off value.
        /// </summary>
        bool? fullScreen;
        /// <summary>
        /// Copied into globalParams as playbackmargin by Open, so a test must change it before
        /// calling Open.
        /// </summary>
        string margin = "15";

        public TilePanelTests()
        {
            boxCloser.Tick += delegate
            {
                // Matches the message box form by its full type name and reads its text from a
                // non-public field. ToList copies OpenForms first because closing a form changes
                // that collection while it is being enumerated.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f.GetType().FullName == "System.Windows.Forms.MessageBox+MessageBoxForm")
                    {
                        messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                        f.Close();
                    }
            };
            boxCloser.Start();
        }

        public void Dispose()
        {
            // Videos are removed before Logout, and the form and timer are disposed after both.
            canvas?.RemoveAllVideos(null);
            provider?.Logout();
            form.Dispose();
            boxCloser.Dispose();
            // Asserted last, after all cleanup, so a message box fails the test without leaving
            // the form or session open.
            Assert.Empty(messages);
        }

        /// <summary>
        /// Must run before any other helper, since they all use canvas, provider and milestone.
        /// Steps run in this order: Initialize, SetConfiguration, RegisterServer, Login, then
        /// FetchCamerasFromServer.
        /// </summary>
        void Open(string company)
        {
            milestone = company == "Milestone";
            MainForm.globalParams = new Dictionary<string, string> { { "playbackmargin", margin } };
            provider = Program.CreateProviderInstance(company);
            provider.Initialize();
            provider.SetConfiguration(MainForm.globalParams);
            provider.RegisterServer(milestone ? "127.0.0.1:8080" : "127.0.0.1:8000", "admin", "12345", "", milestone ? "basic" : "");
            Assert.True(provider.Login());
            provider.FetchCamerasFromServer();
            // Subscribed after the camera fetch; only the camera ID of each status event is kept.
            provider.CameraEvent += (s, time, camera, status) => changed.Enqueue(camera);
            canvas = new VideoCanvas(null) { Dock = DockStyle.Fill, myProvider = provider };
            canvas.TileSwitched += delegate { };
            canvas.CanvasCurrentModeChanged += delegate { };
            canvas.DisplayCardholer += id => cardholders.Add(id);
            canvas.FullScreen += (s, on) => fullScreen = on;
            form.Controls.Add(canvas);
            form.Show();
            // Tests index tiles 0 through 3 in the layout this call produces.
            canvas.SwitchView(2);
        }

        /// <summary>
        /// Tile t is the canvas's t-th child control; each tile must hold exactly one UserControl
        /// video host, which Single enforces.
        /// </summary>
        TilePanel Tile(int t) => (TilePanel)canvas.Controls[t];
        UserControl Video(int t) => Tile(t).Controls.OfType<UserControl>().Single();
        ImageViewerControl Viewer(int t) => Video(t).Controls.OfType<ImageViewerControl>().SingleOrDefault();
        /// <summary>
        /// On Stub the player is found by matching its channel to the tile's current camera ID, so
        /// it is null for a tile with no camera.
        /// </summary>
        CHCNetSDK.Player Player(int t) => CHCNetSDK.Players.SingleOrDefault(p => p.Channel.ToString() == Tile(t).CurrentCameraID);
        ItemState Controller(int t) => SimulatedSite.State(Viewer(t).PlaybackControllerFQID);
        ItemState Camera(int t) => SimulatedSite.State(Viewer(t).CameraFQID);
        /// <summary>
        /// Null while nothing is shown yet, which is what Until polls on.
        /// </summary>
        Bitmap Shown(int t) => milestone ? Viewer(t).GetCurrentDisplayedImageAsBitmap() : Player(t)?.Frame;
        /// <summary>
        /// Stub reports direction as a Reverse flag with a positive speed, so Reverse with Speed 2
        /// reads as -2, matching the controller's signed speed.
        /// </summary>
        double Speed(int t) => milestone ? Controller(t).Speed : (Player(t).Reverse ? -1 : 1) * Player(t).Speed;
        bool Muted(int t) => milestone ? Video(t).Controls.OfType<AudioPlayerControl>().Single().Mute : !Player(t).Sound;
        /// <summary>
        /// Samples a pixel near the bottom-left corner of the shown frame, where the status overlay
        /// colour is checked; Color.Empty when no frame exists, so colour checks keep failing until
        /// one arrives.
        /// </summary>
        Color Link(int t) { Bitmap s = Shown(t); return s == null ? Color.Empty : s.GetPixel(9, s.Height - 10); }
        /// <summary>
        /// A moment with recordings on the chosen backend, given as local time; the milestone value
        /// is built in UTC and converted.
        /// </summary>
        DateTime Recorded => milestone ? new DateTime(2024, 3, 1, 8, 0, 30, DateTimeKind.Utc).ToLocalTime() : new DateTime(2024, 5, 1, 10, 0, 0);

        /// <summary>Shows an event on a tile the way MainForm does.</summary>
        void Show(int t, string camera, EventType type, DateTime date = default(DateTime), string photo = "")
        {
            // CardholderID 7 is what the photo click test expects back. Alarms carry their time in
            // AlarmDate, every other type in EventDate.
            var f = new EventFields { EventType = type, PhotoFilename = photo, CardholderID = 7 };
            if (type == EventType.Alarm) f.AlarmDate = date; else f.EventDate = date;
            f.CameraUniqueID.Add(camera);
            // DisplayEvent takes a list of tile and event pairs; here the list holds a single
            // pair.
            canvas.DisplayEvent(new List<KeyValuePair<TilePanel, EventFields>> { new KeyValuePair<TilePanel, EventFields>(Tile(t), f) });
        }

        /// <summary>
        /// Invokes a protected On method of Control whose parameter type is exactly the runtime
        /// type of e, in place of real user input.
        /// </summary>
        internal static void Raise(Control c, string method, EventArgs e) =>
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });

        /// <summary>
        /// Clicks the image viewer when the tile has one, otherwise the video host.
        /// </summary>
        void Select(int t) => Raise((Control)Viewer(t) ?? Video(t), "OnClick", EventArgs.Empty);

        ToolStripMenuItem Menu(int t, params string[] path)
        {
            // Asks the tile to prepare its context menu before reading it. Each path element must
            // then match exactly one item at its level, and the last matched item is returned.
            Tile(t).PrepareContextMenu(null);
            ToolStripItemCollection items = Tile(t).ContextMenuStrip.Items;
            ToolStripMenuItem item = null;
            foreach (string text in path)
            {
                item = items.OfType<ToolStripMenuItem>().Single(i => i.Text == text);
                items = item.DropDownItems;
            }
            return item;
        }

        internal static bool Until(Func<bool> condition, int ms = 5000)
        {
            // Pumps the message loop every 20 ms until the condition holds or ms elapse, then
            // checks once more so a late success still counts. DoEvents lets timer ticks and
            // posted UI work run on the test thread.
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condition();
        }

        [Theory]
        [InlineData("Stub", "Camera1", "5", "5")]
        [InlineData("Milestone", "Entrance", "Door", "Door")]
        public void MenuCameraGoesLiveWithPresetsRecordingAndClose(string company, string camera, string preset, string told)
        {
            Open(company);
            Menu(1, "Cameras", camera).PerformClick();
            Assert.Equal(Mode.Live, Tile(1).TileMode);
            Assert.True(Until(() => Shown(1) != null));
            Menu(1, "Presets", preset).PerformClick();
            // told is the preset value the backend should have received for the clicked menu item.
            Assert.Equal(told, milestone ? Camera(1).Preset : Player(1).Preset.ToString());
            // Recording state as text; on Stub RecordState is joined into one string so the whole
            // collection is compared.
            Func<string> recording = () => milestone ? Camera(1).Recording.ToString() : string.Concat(CHCNetSDK.RecordState);
            // Stopping first gives a known baseline, whatever state the camera started in.
            Menu(1, "Stop recording").PerformClick();
            string stopped = recording();
            Menu(1, "Start recording").PerformClick();
            Assert.NotEqual(stopped, recording());
            Menu(1, "Stop recording").PerformClick();
            Assert.Equal(stopped, recording());
            Menu(1, "Close").PerformClick();
            Assert.Equal(Mode.Empty, Tile(1).TileMode);
            Assert.Equal("", Tile(1).CurrentCameraID);
            // After Close nothing is displayed: the viewer yields no image, and on Stub no player
            // is left at all.
            Assert.Null(milestone ? (object)Viewer(1).GetCurrentDisplayedImageAsBitmap() : CHCNetSDK.Players.FirstOrDefault());
        }

        [Fact]
        public void EventPlaysFromItsTimeOrNextClosestShowsStillOrGoesLivePerEventMode()
        {
            Open("Stub");
            DateTime at = Recorded;
            Show(0, "2", EventType.Access, at);
            Assert.Equal(Mode.Playback, Tile(0).TileMode);
            // Playback ends 15 minutes after the event, matching the playbackmargin of 15 set by
            // Open.
            Assert.Equal(at.AddMinutes(15), Player(0).Stop);
            // The start may trail the requested time by a few seconds, so only a window of 0 to 5
            // seconds is checked.
            Assert.InRange((Player(0).Time - at).TotalSeconds, 0, 5);
            Show(0, "2", EventType.Alarm, at.AddHours(2.5));    // not recorded: plays on to now
            Assert.InRange((Player(0).Time - at.AddHours(2.5)).TotalSeconds, 0, 5);
            Assert.InRange((DateTime.Now - Player(0).Stop).TotalSeconds, 0, 5);

            canvas.DisplayEventMode = VideoCanvas.DisplayEventModeType.Snapshot;
            Show(1, "33", EventType.Access, at);
            // In snapshot mode the player pauses at the event time, which happens asynchronously.
            Assert.True(Until(() => Player(1).Paused));
            Assert.InRange((Player(1).Time - at).TotalSeconds, 0, 2);
            Assert.Equal(Mode.Snapshot, Tile(1).TileMode);

            canvas.DisplayEventMode = VideoCanvas.DisplayEventModeType.Live;
            Show(2, "3", EventType.Access, at);
            Assert.True(Player(2).Live);
            Assert.Equal(Mode.Live, Tile(2).TileMode);
            Assert.True(Until(() => Link(2).G > 150 && Link(2).R < 100));    // status overlay: the analog camera is connected
        }

        [Theory]
        [InlineData("Stub", "1")]
        [InlineData("Milestone", Entrance)]
        public void PhotoShowsPerPhotoModeAndClickSelectsCardholder(string company, string camera)
        {
            Open(company);
            // A solid magenta photo is easy to find in the shown frame: overlaid checks the pixel
            // 3 px in from the top-right corner.
            string photo = Path.Combine(Path.GetTempPath(), "tile-photo.png");
            using (var b = new Bitmap(60, 80))
            {
                using (Graphics g = Graphics.FromImage(b)) g.Clear(Color.Magenta);
                b.Save(photo, ImageFormat.Png);
            }
            canvas.DisplayEventMode = VideoCanvas.DisplayEventModeType.Live;
            Show(0, camera, EventType.Access, DateTime.Now, photo);
            PictureBox box = Tile(0).Controls.OfType<PictureBox>().Single();
            Func<bool> overlaid = () => { Bitmap s = Shown(0); return s != null && s.GetPixel(s.Width - 3, 3).ToArgb() == Color.Magenta.ToArgb(); };
            Assert.True(Until(overlaid));
            // In the default photo mode the photo is drawn into the video frame, so the separate
            // PictureBox stays hidden.
            Assert.False(box.Visible);

            canvas.DisplayPhotoMode = VideoCanvas.DisplayPhotoModeType.SideBySide;
            // Side by side moves the photo into the PictureBox to the right of the video, wider
            // than a quarter of the tile, and takes it out of the frame.
            Assert.True(box.Visible && Video(0).Visible && box.Left >= Video(0).Right && box.Width > Tile(0).Width / 4 && box.Image != null);
            Assert.True(Until(() => !overlaid()));

            canvas.DisplayPhotoMode = VideoCanvas.DisplayPhotoModeType.PhotoOnly;
            Assert.True(box.Visible && !Video(0).Visible && box.Width > Tile(0).Width * 0.9);
            // Clicking the photo raises DisplayCardholer with the event's CardholderID 7.
            Raise(box, "OnClick", EventArgs.Empty);
            Assert.Equal(new[] { 7 }, cardholders);

            canvas.DisplayPhotoMode = VideoCanvas.DisplayPhotoModeType.None;
            Assert.True(!box.Visible && Video(0).Visible && !overlaid());
        }

        [Fact]
        public void SelectedTileAnswersPlayPauseLivePtzVolumeAndSnapshot()
        {
            Open("Stub");
            Show(0, "1", EventType.Access, Recorded);
            // Canvas commands act on the selected tile, so tile 0 is clicked first.
            Select(0);
            canvas.PauseSelected();
            Assert.True(Player(0).Paused);
            canvas.PlaybackSelected();
            Assert.False(Player(0).Paused);
            canvas.LiveSelected();
            Assert.True(Player(0).Live);
            Assert.Equal(Mode.Live, Tile(0).TileMode);
            canvas.PTZ_UpLeft();
            Assert.Equal(CHCNetSDK.UP_LEFT, Player(0).Ptz);
            canvas.PTZ_ZoomOut();
            Assert.Equal(CHCNetSDK.ZOOM_OUT, Player(0).Ptz);
            canvas.SetVolume(50);
            Assert.Equal(32767, Player(0).Volume);

            // Snapshot writes into Snapshots under the current directory; comparing against the
            // files present before isolates exactly one new file.
            string dir = Path.GetFullPath("Snapshots");
            string[] before = Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0];
            canvas.Snapshot();
            string file = Directory.GetFiles(dir).Except(before).Single();
            // The image is disposed before deleting, because Image.FromFile keeps the file locked
            // while the image is open.
            using (Image image = Image.FromFile(file)) Assert.True(image.Width > 0);
            File.Delete(file);
        }

        [Fact]
        public void SelectedTileStepsSequencesAndMovesPtzOnMilestone()
        {
            Open("Milestone");
            Menu(0, "Cameras", "Yard").PerformClick();
            Show(0, Entrance, EventType.Access, Recorded);    // Yard is closed first, so its 09:00 sequence is not stepped to
            Select(0);
            Assert.Equal(Mode.Playback, Tile(0).TileMode);
            canvas.PreviousSequence();
            // PreviousSequence jumps to the start of the sequence holding the event. The second
            // NextSequence leaves the time unchanged, because no later sequence is stepped to.
            Assert.InRange((Controller(0).Time - new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Utc)).TotalSeconds, 0, 5);
            canvas.NextSequence();
            Assert.InRange((Controller(0).Time - new DateTime(2024, 3, 1, 8, 10, 0, DateTimeKind.Utc)).TotalSeconds, 0, 5);
            canvas.NextSequence();
            Assert.InRange((Controller(0).Time - new DateTime(2024, 3, 1, 8, 10, 0, DateTimeKind.Utc)).TotalSeconds, 0, 5);
            canvas.PTZ_Right();
            Assert.Equal(1, Camera(0).Pan);
        }

        [Theory]
        [InlineData("Stub", "1", 32)]
        [InlineData("Milestone", Entrance, 16)]
        public void FastForwardDoublesUpToPanelMaximumAndDirectionChangeStartsAtDefault(string company, string camera, double max)
        {
            Open(company);
            Show(0, camera, EventType.Access, Recorded);
            Select(0);
            var speeds = new List<double>();
            // Each press doubles the speed from 1, giving 2, 4, 8, 16, 32, 64 clipped to max; with
            // max 16 the last three read 16.
            for (int i = 0; i < 6; i++)
            {
                canvas.FastForward();
                speeds.Add(Speed(0));
            }
            Assert.Equal(new double[] { 2, 4, 8, 16, 32, 64 }.Select(s => Math.Min(s, max)), speeds);
            // A change of direction restarts at speed 1 instead of negating the current speed:
            // Rewind gives -1, a second Rewind -2, and FastForward then gives 1.
            canvas.Rewind();
            Assert.Equal(-1, Speed(0));
            canvas.Rewind();
            Assert.Equal(-2, Speed(0));
            canvas.FastForward();
            Assert.Equal(1, Speed(0));
        }

        [Theory]
        [InlineData("Stub", "1", "3")]
        [InlineData("Milestone", Entrance, Yard)]
        public void SelectingAnotherTileMutesTheOldOneAndReselectingRestoresTheUsersChoice(string company, string first, string second)
        {
            Open(company);
            Show(0, first, EventType.Live);
            Show(1, second, EventType.Live);
            // Only the selected tile plays sound. Selecting tile 1 mutes tile 0, and reselecting
            // tile 0 restores the unmuted choice made for it earlier.
            Select(0);
            canvas.Mute(false);
            Assert.False(Muted(0));
            Select(1);
            Assert.True(Muted(0));
            canvas.Mute(false);
            Select(0);
            Assert.False(Muted(0));
            Assert.True(Muted(1));
            // A mute chosen while a tile is selected also survives a round trip through another
            // tile.
            canvas.Mute(true);
            Select(1);
            Select(0);
            Assert.True(Muted(0));
        }

        [Theory]
        [InlineData("Stub", "33")]
        [InlineData("Milestone", Entrance)]
        public void CameraStatusChangeShowsAsOverlayOnLiveTile(string company, string camera)
        {
            Open(company);
            Show(0, camera, EventType.Live);
            // Waits for the connected colour first, so the later colour change can only come from
            // the status change below.
            Assert.True(Until(() => Link(0).G > 150 && Link(0).R < 100));
            // Each backend has its own way to report the camera as failing.
            if (milestone)
                SimulatedSite.SetDeviceStatus(new Guid(camera), DeviceStatus.CameraNotResponding);
            else
                CHCNetSDK.SignalState[32] = 1;
            Assert.True(Until(() => changed.Contains(camera)));
            // The collected camera IDs are handed to RefreshIO, after which the overlay turns red.
            canvas.RefreshIO(changed.ToList());
            Assert.True(Until(() => Link(0).R > 200 && Link(0).G < 50));
        }

        [Fact]
        public void DoubleClickFillsCanvasLayoutRestoresFullScreenFromMenuAndEndOfRecordingSetsMode()
        {
            // With a one-minute playbackmargin, the playback of an event from five minutes ago is
            // short enough that fast-forwarding reaches its end within the wait.
            margin = "1";
            Open("Stub");
            // A double-click fills the canvas with tile 3; its video host is 4 px narrower than
            // the tile's client area, and the other tiles are hidden.
            Raise(Video(3), "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0));
            Assert.Equal(canvas.Size, Tile(3).Size);
            Assert.Equal(Tile(3).ClientSize.Width - 4, Video(3).Width);
            Assert.False(Tile(0).Visible);
            // Switching view again restores the grid, with every tile visible and narrower than
            // half the canvas.
            canvas.SwitchView(2);
            Assert.True(canvas.Controls.Cast<Control>().All(t => t.Visible && t.Width < canvas.Width / 2));

            // After Full screen the same menu offers Exit full screen; each click raises
            // FullScreen with the matching flag.
            Menu(0, "Full screen").PerformClick();
            Assert.True(fullScreen);
            Menu(0, "Exit full screen").PerformClick();
            Assert.False(fullScreen);

            Show(0, "1", EventType.Access, DateTime.Now.AddMinutes(-5));
            Select(0);
            for (int i = 0; i < 5; i++)
                canvas.FastForward();
            // Reaching the end of the recording turns the tile to Snapshot mode.
            Assert.True(Until(() => Tile(0).TileMode == Mode.Snapshot, 10000));
        }

        [Fact]
        public void DroppedEventSelectsTileThenIsRaised()
        {
            Open("Stub");
            EventFields got = null;
            TilePanel selected = null;
            // Reads the selected tile inside the handler, which shows the drop selects the tile
            // before the event is raised.
            canvas.DisplayEventEvent = f => { got = f; selected = canvas.GetSelectedTile(); };
            var fields = new EventFields();
            // The drag payload is a DataObject wrapping a DragObject that carries the EventFields,
            // which must reach the handler as the same instance.
            var drop = new DataObject(new DocumentTask.DragObject { myEventField = fields });
            Raise(Video(2), "OnDragDrop", new DragEventArgs(drop, 0, 10, 10, DragDropEffects.Copy, DragDropEffects.Copy));
            Assert.Same(fields, got);
            Assert.Same(Tile(2), selected);
        }
    }
}
