/*
 * Shows one camera inside a tile of a VideoCanvas, with a 2-pixel border and, optionally, a
 * cardholder photo beside the video, over it, or instead of it. AssignCamera creates the
 * provider's IVideoPanel the first time a camera is shown, connects its selection, double-click
 * and end-of-recording events back to the tile, and keeps reusing that panel. Every playback, PTZ,
 * sound and overlay call then goes through Run, which does nothing while CurrentCameraID is empty.
 * The tile keeps its own mode, playback direction and speed so that FastForward and Rewind can
 * step the speed. It raises events so the canvas can react to selection, mode changes, full
 * screen, dropped events and photo clicks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using VideoPlusInterface;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// One video tile of a VideoCanvas. Its inner video area is handed to the provider's
    /// IVideoPanel, and every action goes to that panel for the tile's camera.
    /// </summary>
    public class TilePanel : UserControl
    {
        #region Fields

        /// <summary>
        /// Used both for the tile's current mode and for DisplayEventMode, which picks how
        /// DisplayEvent shows an event; Empty marks a tile with no camera.
        /// </summary>
        public enum TileModeType { Empty, Live, Playback, Snapshot, Door };
        public delegate void DisplayEventDelegate(EventFields e);
        public delegate void DisplayCardholerEvent(int CardholderID);

        // Overlay ids are numeric, because 004 converts them with Convert.ToInt16.
        private const string PhotoOverlayID = "1";
        private const string StatusOverlayID = "2";
        private const int BorderWidth = 2;

        /// <summary>
        /// The logger is named after TilePanel; Snapshot writes its result here.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger
                       (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The canvas passes this number in at construction; nothing in this class reads it.
        /// </summary>
        public int id;
        /// <summary>
        /// Stamped each time AssignCamera gives the tile a camera.
        /// </summary>
        public DateTime LastViewDate;
        /// <summary>
        /// Must be set before the first camera is assigned, before AddIOOverlay runs and before the
        /// context menu opens, because each of these dereferences it.
        /// </summary>
        public INVRProvider myProvider;
        /// <summary>
        /// An empty string means no camera; Run, Live, Played, Snapshot and the context menu all
        /// test against "".
        /// </summary>
        public string CurrentCameraID = "";
        /// <summary>
        /// Playback and Snapshot select those branches in DisplayEvent; any other value shows live
        /// video.
        /// </summary>
        public TileModeType DisplayEventMode = TileModeType.Playback;

        private VideoCanvas canvas;
        private IVideoPanel panel;
        private UserControl videoArea;
        private PictureBox photoBox;
        /// <summary>
        /// Null means no photo in any display mode; ShowPhoto and LayoutTile both consult it.
        /// </summary>
        private Image photo;
        /// <summary>
        /// Passed along with DisplayCardholder when the photo box is clicked.
        /// </summary>
        private int cardholderID;
        private TileModeType tileMode = TileModeType.Empty;
        private VideoCanvas.DisplayPhotoModeType photoMode = VideoCanvas.DisplayPhotoModeType.Overlay;
        private bool selected;
        /// <summary>
        /// Starts true, so a tile selected for the first time is muted until the user unmutes it
        /// through SetMute.
        /// </summary>
        public bool userMute = true;
        private double speed;
        /// <summary>
        /// Together with speed, records the last playback step so that FastForward and Rewind know
        /// whether to raise the speed or restart from the default.
        /// </summary>
        private int direction;   // 1 forward, -1 rewind, 0 neither

        #endregion Fields

        #region Events

        public event EventHandler TileModeChanged;
        public event EventHandler TileSelected;
        public event EventHandler FullScreen;
        public event DisplayEventDelegate DisplayEventEvent;
        public event DisplayCardholerEvent DisplayCardholder;

        #endregion Events

        #region Properties

        public TileModeType TileMode
        {
            get { return tileMode; }
            // TileModeChanged fires on every assignment, even when the value does not change.
            set
            {
                tileMode = value;
                TileModeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public VideoCanvas.DisplayPhotoModeType DisplayPhotoMode
        {
            get { return photoMode; }
            set
            {
                photoMode = value;
                // Re-applying the photo also re-lays out the tile, so switching between Overlay,
                // SideBySide and PhotoOnly takes effect at once.
                ShowPhoto();
            }
        }

        /// <summary>
        /// A selected tile shows a highlighted border and gets back the user's mute choice.
        /// </summary>
        public bool SelectedTile
        {
            get { return selected; }
            set
            {
                selected = value;
                // Only the border strip shows this colour, because LayoutTile insets both child
                // controls by BorderWidth.
                BackColor = value ? Color.Orange : Color.Black;
                // Deselecting does not mute here; only selecting restores the stored user choice.
                if (value)
                    Run(p => p.Mute(userMute));
            }
        }

        #endregion Properties

        #region Constructors

        public TilePanel(VideoCanvas canvas, int id)
        {
            this.canvas = canvas;
            this.id = id;
            BackColor = Color.Black;
            AllowDrop = true;
            videoArea = new UserControl { BackColor = Color.Black, AllowDrop = true };
            photoBox = new PictureBox { BackColor = Color.Black, SizeMode = PictureBoxSizeMode.Zoom, Visible = false };
            // The child controls forward clicks, double-clicks and drag events to the tile's own
            // handlers, so a click anywhere in the tile behaves as a click on the tile.
            videoArea.Click += (s, e) => SelectTile();
            videoArea.MouseDoubleClick += (s, e) => OnMouseDoubleClick(e);
            videoArea.DragEnter += (s, e) => OnDragEnter(e);
            videoArea.DragDrop += (s, e) => OnDragDrop(e);
            photoBox.Click += (s, e) =>
            {
                SelectTile();
                DisplayCardholder?.Invoke(cardholderID);
            };
            Controls.Add(videoArea);
            Controls.Add(photoBox);
            ContextMenuStrip = new ContextMenuStrip();
            // The menu is rebuilt from the provider's camera list each time it opens, so it
            // reflects the current camera and full-screen state.
            ContextMenuStrip.Opening += (s, e) => PrepareContextMenu(null);
            // Both children share the one strip, so a right-click anywhere in the tile shows the
            // same menu.
            videoArea.ContextMenuStrip = photoBox.ContextMenuStrip = ContextMenuStrip;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Runs an action on the panel only while the tile shows a camera.
        /// </summary>
        private void Run(Action<IVideoPanel> action)
        {
            if (CurrentCameraID != "" && panel != null)
                action(panel);
        }

        private static string L(string key)
        {
            // If no translation exists, the key text itself is displayed.
            return MainForm.lang.GetString(key) ?? key;
        }

        /// <summary>
        /// Generates the panel on first use, closes the camera it shows and assigns it the new one.
        /// </summary>
        private void AssignCamera(string cameraID)
        {
            // The panel is created once per tile and reused for every later camera, so its event
            // handlers are attached only once.
            if (panel == null)
            {
                panel = myProvider.GenerateVideoPanel();
                panel.SetConfiguration(MainForm.globalParams);
                panel.AssignUserControlContainer(videoArea);
                panel.PanelSelected += (s, e) => SelectTile();
                // A double-click from the panel becomes a synthetic left-button double-click at
                // position 0,0.
                panel.PanelDoubleClick += (s, e) => OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
                // The DVR plug-in raises it from a timer thread.
                panel.EndOfRecording += (s, e) => BeginInvoke((MethodInvoker)(() => TileMode = TileModeType.Snapshot));
            }
            // The old camera is closed before CurrentCameraID is overwritten; Run still sees the
            // previous id here and closes only if a camera was shown.
            panel.RemoveOverlays();
            Run(p => p.Close());
            CurrentCameraID = cameraID;
            panel.AssignCamera(cameraID);
            LastViewDate = DateTime.Now;
            // Layout also calls ResizeVideoScreen, so the new camera fills the video area.
            LayoutTile();
        }

        private void SelectTile()
        {
            // TileSelected fires before the tile marks itself selected; setting SelectedTile then
            // restores userMute on the panel.
            TileSelected?.Invoke(this, EventArgs.Empty);
            SelectedTile = true;
        }

        public void DisplayLiveCamera(EventFields e)
        {
            // Only the first camera id of the event is used.
            AssignCamera(e.CameraUniqueID[0]);
            // Clears any photo left over from an earlier event.
            SetPhoto(null, 0);
            Live();
            AddIOOverlay();
        }

        /// <summary>
        /// Shows an access or alarm event from its time, per DisplayEventMode, with the
        /// cardholder photo per DisplayPhotoMode.
        /// </summary>
        public void DisplayEvent(EventFields e)
        {
            AssignCamera(e.CameraUniqueID[0]);
            // Alarms are positioned by AlarmDate; every other event type uses EventDate.
            DateTime date = e.EventType == DocumentTask.EventType.Alarm ? e.AlarmDate : e.EventDate;
            direction = 0;
            switch (DisplayEventMode)
            {
                case TileModeType.Playback:
                    // If no recording covers that moment, the panel starts at the next recording
                    // after it instead.
                    if (panel.HasSequence(date))
                        panel.Playback(date, 1.0);
                    else
                        panel.PlayNextClosest(date);
                    // Recording forward at speed 1 means a following FastForward raises the speed
                    // from normal instead of restarting at the default.
                    direction = 1;
                    speed = 1.0;
                    break;
                case TileModeType.Snapshot:
                    panel.Snapshot(date);
                    break;
                default:
                    panel.Live();
                    AddIOOverlay();
                    break;
            }
            // The tile mode takes the DisplayEventMode value as it is, including in the default
            // branch.
            TileMode = DisplayEventMode;
            Image img = null;
            // The file image is copied into a new Bitmap and disposed, so Image.FromFile does not
            // keep the photo file locked. A missing file gives no photo.
            if (File.Exists(e.PhotoFilename))
                using (Image file = Image.FromFile(e.PhotoFilename))
                    img = new Bitmap(file);
            SetPhoto(img, e.CardholderID);
        }

        private void SetPhoto(Image img, int cardholder)
        {
            photo = img;
            cardholderID = cardholder;
            ShowPhoto();
        }

        private void ShowPhoto()
        {
            // The picture box always receives the image; LayoutTile decides whether it is visible.
            photoBox.Image = photo;
            // The old photo overlay is removed first, so repeated calls do not stack overlays.
            Run(p => p.RemoveOverlay(PhotoOverlayID));
            if (photo != null && photoMode == VideoCanvas.DisplayPhotoModeType.Overlay)
            {
                // The overlay is a third of the video height, with the width scaled to keep the
                // aspect ratio. For example, a 480-pixel-high area gives h = 160, and a 300×400
                // photo becomes 120×160. Max(1, …) keeps both sizes at least 1 on very small
                // tiles.
                int h = Math.Max(1, videoArea.Height / 3);
                Run(p => p.OverlayBitmap(new Bitmap(photo, Math.Max(1, photo.Width * h / photo.Height), h),
                    DockStyle.Top, DockStyle.Right, PhotoOverlayID));
            }
            LayoutTile();
        }

        public void DisplayIOStatus(List<string> cams)
        {
            // The status is redrawn only when the list names this tile's camera.
            if (cams.Contains(CurrentCameraID))
                AddIOOverlay();
        }

        /// <summary>
        /// Draws the camera's record and link state as an overlay.
        /// </summary>
        public void AddIOOverlay()
        {
            bool recording = false, linked = false;
            // The provider fills both flags by reference; they stay false if it does not set them.
            myProvider.GetCameraStatus(CurrentCameraID, ref recording, ref linked);
            // The 140×36 bitmap has two rows, each a coloured dot followed by a label.
            Bitmap bmp = new Bitmap(140, 36);
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font font = new Font(FontFamily.GenericSansSerif, 8f))
            {
                // An alpha value of 160 makes the black background semi-transparent over the
                // video.
                g.Clear(Color.FromArgb(160, Color.Black));
                g.FillEllipse(recording ? Brushes.Red : Brushes.Gray, 3, 3, 12, 12);
                g.FillEllipse(linked ? Brushes.LimeGreen : Brushes.Red, 3, 20, 12, 12);
                g.DrawString(L(recording ? "Recording" : "Not recording"), font, Brushes.White, 18, 2);
                g.DrawString(L(linked ? "Connected" : "Disconnected"), font, Brushes.White, 18, 19);
            }
            // The status is docked at the bottom left, while the photo overlay is docked at the
            // top right.
            Run(p => p.OverlayBitmap(bmp, DockStyle.Bottom, DockStyle.Left, StatusOverlayID));
        }

        /// <summary>
        /// Shows the tile laid out for its current size.
        /// </summary>
        public void RedrawImage()
        {
            Visible = true;
            LayoutTile();
        }

        private void LayoutTile()
        {
            // Worked example: a 302×202 tile gives r = (2, 2, 298, 198). In SideBySide the photo
            // width is 298/3 = 99, so the photo box sits at x = 300 − 99 = 201 and the video is
            // 199 wide. PhotoOnly gives the photo all 298 pixels and hides the video. With Overlay
            // mode or no photo, the width is 0 and the video gets everything.
            Rectangle r = ClientRectangle;
            r.Inflate(-BorderWidth, -BorderWidth);
            bool side = photo != null && photoMode == VideoCanvas.DisplayPhotoModeType.SideBySide;
            bool only = photo != null && photoMode == VideoCanvas.DisplayPhotoModeType.PhotoOnly;
            int photoWidth = only ? r.Width : side ? r.Width / 3 : 0;
            photoBox.Visible = side || only;
            photoBox.Bounds = new Rectangle(r.Right - photoWidth, r.Top, photoWidth, r.Height);
            videoArea.Visible = !only;
            videoArea.Bounds = new Rectangle(r.Left, r.Top, r.Width - (side ? photoWidth : 0), r.Height);
            // The panel is null until the first camera is assigned.
            if (panel != null)
                panel.ResizeVideoScreen();
        }

        /// <summary>
        /// Builds the tile menu: cameras, presets, recording, full screen and close.
        /// </summary>
        /// <param name="cameras">Camera id to name; null takes the provider's cameras.</param>
        public void PrepareContextMenu(Dictionary<string, string> cameras)
        {
            ToolStripItemCollection items = ContextMenuStrip.Items;
            // The menu is rebuilt from scratch on every call.
            items.Clear();
            ToolStripMenuItem cameraMenu = new ToolStripMenuItem(L("Cameras"));
            foreach (KeyValuePair<string, string> cam in cameras ?? myProvider.CameraNames)
            {
                // Each click handler captures its own camera id.
                string cameraID = cam.Key;
                cameraMenu.DropDownItems.Add(cam.Value, null, (s, e) =>
                {
                    EventFields fields = new EventFields { EventType = DocumentTask.EventType.Live };
                    fields.CameraUniqueID.Add(cameraID);
                    // Picking a camera goes through the canvas as a Live event paired with this
                    // tile, instead of assigning the camera directly.
                    canvas.DisplayEvent(new List<KeyValuePair<TilePanel, EventFields>> { new KeyValuePair<TilePanel, EventFields>(this, fields) });
                });
            }
            items.Add(cameraMenu);
            // Presets and recording commands appear only while a camera is shown.
            if (CurrentCameraID != "")
            {
                if (myProvider.HasPresets(CurrentCameraID))
                {
                    ToolStripMenuItem presetMenu = new ToolStripMenuItem(L("Presets"));
                    foreach (KeyValuePair<string, string> preset in myProvider.GetCameraPresets(CurrentCameraID))
                    {
                        string presetID = preset.Key;
                        presetMenu.DropDownItems.Add(preset.Value, null, (s, e) => GotoPreset(presetID));
                    }
                    items.Add(presetMenu);
                }
                // The id is captured now, so the recording items act on the camera shown when the
                // menu was built.
                string cameraID = CurrentCameraID;
                items.Add(L("Start recording"), null, (s, e) => myProvider.StartRecording(cameraID));
                items.Add(L("Stop recording"), null, (s, e) => myProvider.StopRecording(cameraID));
            }
            items.Add(new ToolStripSeparator());
            // The label follows the canvas state at build time; the item itself only raises
            // FullScreen.
            items.Add(L(canvas.isFullScreen ? "Exit full screen" : "Full screen"), null, (s, e) => FullScreen?.Invoke(this, EventArgs.Empty));
            if (CurrentCameraID != "")
                items.Add(L("Close"), null, (s, e) => Close());
        }

        public void Close()
        {
            // The panel is kept for reuse; only its overlays and camera are released.
            Run(p =>
            {
                p.RemoveOverlays();
                p.Close();
            });
            CurrentCameraID = "";
            direction = 0;
            SetPhoto(null, 0);
            // Repaints the video area so no stale picture remains.
            videoArea.Invalidate();
            // Setting Empty raises TileModeChanged, so the canvas sees the tile as free.
            TileMode = TileModeType.Empty;
        }

        #region Playback

        public void Playback(DateTime startTime, double speed)
        {
            Run(p => p.Playback(startTime, speed));
            // Playback state is recorded as forward at the given speed; Played ignores the call
            // when there is no camera.
            Played(1, speed);
        }

        public void Playback(double speed)
        {
            Run(p => p.Playback(speed));
            Played(1, speed);
        }

        /// <summary>
        /// Doubles the speed in one direction up to the panel's maximum; a change of direction
        /// starts again from the default speed.
        /// </summary>
        public void FastForward()
        {
            // Both values stay 1 when no camera is shown. If the tile is already going forward at
            // speed 2 and the panel's next step is 4 with a maximum of 8, the next speed is 4.
            // Coming from rewind, pause or live, the next speed is the panel's default.
            double def = 1, max = 1;
            Run(p => p.GetForwardValues(ref def, ref max));
            double next = direction == 1 ? Math.Min(panel.IncreaseForwardSpeed(speed), max) : def;
            Run(p => p.Playback(next));
            Played(1, next);
        }

        public void Rewind()
        {
            double def = 1, max = 1;
            Run(p => p.GetRewindValues(ref def, ref max));
            // Works the same way as FastForward, except that it continues only when the previous
            // step was a rewind (direction −1).
            double next = direction == -1 ? Math.Min(panel.IncreaseRewindSpeed(speed), max) : def;
            Run(p => p.Rewind(next));
            Played(-1, next);
        }

        private void Played(int newDirection, double newSpeed)
        {
            // Without a camera, neither direction, speed nor mode changes.
            if (CurrentCameraID == "")
                return;
            direction = newDirection;
            speed = newSpeed;
            TileMode = TileModeType.Playback;
        }

        public void Pause()
        {
            Run(p => p.Pause());
            // With direction 0, the next FastForward or Rewind starts again from the default
            // speed; the tile mode is left as it was.
            direction = 0;
        }

        public void Live()
        {
            if (CurrentCameraID == "")
                return;
            // The camera check above makes sure the panel exists before it is called directly
            // here.
            panel.Live();
            direction = 0;
            TileMode = TileModeType.Live;
        }

        public void NextSequence() { Run(p => p.NextSequence()); }
        public void PreviousSequence() { Run(p => p.PreviousSequence()); }

        #endregion Playback

        #region PTZ

        public void PTZ_Up() { Run(p => p.PTZ_Up()); }
        public void PTZ_Down() { Run(p => p.PTZ_Down()); }
        public void PTZ_Left() { Run(p => p.PTZ_Left()); }
        public void PTZ_Right() { Run(p => p.PTZ_Right()); }
        public void PTZ_UpLeft() { Run(p => p.PTZ_UpLeft()); }
        public void PTZ_UpRight() { Run(p => p.PTZ_UpRight()); }
        public void PTZ_DownLeft() { Run(p => p.PTZ_DownLeft()); }
        public void PTZ_DownRight() { Run(p => p.PTZ_DownRight()); }
        public void PTZ_ZoomIn() { Run(p => p.PTZ_ZoomIn()); }
        public void PTZ_ZoomOut() { Run(p => p.PTZ_ZoomOut()); }
        public void GotoPreset(string presetID) { Run(p => p.GotoPreset(CurrentCameraID, presetID)); }

        #endregion PTZ

        /// <summary>
        /// Saves the shown picture under the Snapshots folder of the working directory.
        /// </summary>
        public void Snapshot()
        {
            if (CurrentCameraID == "")
                return;
            // CreateDirectory returns the existing folder if one is already there. The millisecond
            // timestamp keeps names distinct across rapid snapshots.
            string dir = Directory.CreateDirectory("Snapshots").FullName;
            string file = Path.Combine(dir, CurrentCameraID + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".jpg");
            // The log line records the file name and the success result reported by the panel.
            log.Info("TilePanel::Snapshot " + file + " saved: " + panel.SnapShot(file));
        }

        /// <summary>
        /// bySelection is true when the canvas mutes a tile that lost the selection; otherwise
        /// the choice is the user's and is restored when the tile is selected again.
        /// </summary>
        public void SetMute(bool mute, bool bySelection)
        {
            // A mute that comes from a selection change leaves userMute alone, so the user's
            // choice comes back on reselection.
            if (!bySelection)
                userMute = mute;
            Run(p => p.Mute(mute));
        }

        public void SetVolume(int volume)
        {
            // The volume is on a 0–100 scale and the panel takes 0–1; for example, 50 becomes 0.5.
            Run(p => p.SetVolume(volume / 100f));
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            SelectTile();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            LayoutTile();
        }

        /// <summary>
        /// A dropped event selects this tile first, so the canvas shows it here.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs e)
        {
            SelectTile();
            base.OnDragDrop(e);
            // Data that is not a DragObject raises nothing.
            DocumentTask.DragObject drop = e.Data.GetData(typeof(DocumentTask.DragObject)) as DocumentTask.DragObject;
            if (drop != null)
                DisplayEventEvent?.Invoke(drop.myEventField);
        }

        #endregion Methods
    }
}
