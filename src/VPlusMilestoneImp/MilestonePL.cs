/*
 * Wraps one camera's video and audio as a panel that a host form controls through IVideoPanel.
 * AssignUserControlContainer, and SetConfiguration if used, must come before AssignCamera, which
 * reads the container's size and the settings while it builds the image viewer inside that
 * container. One playback controller is created on first use and is given to both the viewer and
 * the audio player, so every playback command sent as a message to that controller moves picture
 * and sound together. PTZ moves are posted to the camera item. Overlay ids are tracked so they can
 * be cleared later, and isLive tells Mute which audio mode to restart.
 */
namespace VPlusMilestoneImp
{
    using DebuggerSupport;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Forms;
    using VideoOS.Platform;
    using VideoOS.Platform.Client;
    using VideoOS.Platform.Data;
    using VideoOS.Platform.Messaging;
    using VideoPlusInterface;
    using Message = VideoOS.Platform.Messaging.Message;

    internal class MileStonePL : IVideoPanel
    {
        /// <summary>
        /// Stores the caller's dictionary itself. AssignCamera looks up its keys in lowercase, so a
        /// key must be stored in lowercase to be found.
        /// </summary>
        private Dictionary<string, string> settings;
        private string myConfiguration;
        private ImageViewerControl _imageViewerControl1;
        /// <summary>
        /// Created on the first AssignCamera and reused for every later camera, so GetPlaybackID
        /// keeps the same id across camera switches.
        /// </summary>
        private FQID _playbackControllerFQID;
        private AudioPlayerControl _audioPlayerControl;
        private MilestoneProvider myprovider;
        private Control _fatherControl;
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Holds the ids of the overlays set on the current viewer, with each id as both key and
        /// value. Close and RemoveOverlays empty it.
        /// </summary>
        private Dictionary<int, int> overlayExists = new Dictionary<int, int>();
        /// <summary>
        /// Backs the explicit IVideoPanel.EndOfRecording event, whose add and remove accessors just
        /// combine handlers into this delegate.
        /// </summary>
        public EventHandler EndOfRecordingHandler;
        public event EventHandler PanelSelected;
        public event EventHandler PanelDoubleClick;
        public event EventHandler MouseOverPictureOverlay;

        event EventHandler IVideoPanel.EndOfRecording
        {
            add
            {
                this.EndOfRecordingHandler += value;
            }
            remove
            {
                this.EndOfRecordingHandler -= value;
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException for any provider that is not a MilestoneProvider. A
        /// null provider passes the cast and is stored as null.
        /// </summary>
        public MileStonePL(INVRProvider provider)
        {
            this.myprovider = (MilestoneProvider)provider;
        }

        public void AssignUserControlContainer(Control fatherControl)
        {
            this._fatherControl = fatherControl;
        }

        public void SetConfiguration(Dictionary<string, string> configuration)
        {
            this.settings = configuration;
        }

        /// <summary>
        /// Replaces the current camera with a new viewer. The old viewer and audio are closed
        /// first. The new viewer is sized to the container, wired to the click, mouse and image
        /// events, initialized and connected. Audio is added when the camera has a microphone, and
        /// the panel ends in live mode. Apart from creating the viewer, every failure is caught and
        /// shown in a message box, which can leave the panel partly set up.
        /// </summary>
        public void AssignCamera(string CameraName)
        {
            Debugger.OutputDebugStringVarArg("MileStonePL::AssignCamera\n");
            // The previous viewer and audio control are closed and disposed before they are replaced.
            this.Close();
            if (this._imageViewerControl1 != null)
            {
                this._imageViewerControl1.Dispose();
            }
            if (this._audioPlayerControl != null)
            {
                this._audioPlayerControl.Dispose();
                this._audioPlayerControl = null;
            }
            this._imageViewerControl1 = ClientControl.Instance.GenerateImageViewerControl();
            try
            {
                if (this._playbackControllerFQID == null)
                {
                    // Only the first call creates a controller. Later cameras share it, so the
                    // playback commands below keep reaching whichever viewer is current.
                    this._playbackControllerFQID = ClientControl.Instance.GeneratePlaybackController();
                }
                this._imageViewerControl1.PlaybackControllerFQID = this._playbackControllerFQID;
                this._imageViewerControl1.Top = 1;
                this._imageViewerControl1.Left = 1;
                // Leaves a margin inside the container. For a 400 by 300 container, the viewer
                // becomes 394 by 294 at position (1,1). If no container was assigned, the
                // exception here is caught below.
                this._imageViewerControl1.Width = this._fatherControl.Width - 6;
                this._imageViewerControl1.Height = this._fatherControl.Height - 6;
                this._imageViewerControl1.EnableVisibleHeader = true;
                // Removes the previous viewer and audio control from the container before the new
                // viewer is added.
                this._fatherControl.Controls.Clear();
                // The provider resolves the camera name to an item whose FQID is used. If no item
                // comes back, the NullReferenceException is caught below.
                this._imageViewerControl1.CameraFQID = this.myprovider.GetFQID(CameraName).FQID;
                this._imageViewerControl1.EnableVisibleHeader = true;
                // The lookup key is "liveindicator". Convert.ToBoolean accepts "true" or "false"
                // in any case, and any other text throws FormatException, which lands in the catch
                // below.
                if ((this.settings != null) && this.settings.ContainsKey("LiveIndicator".ToLower()))
                {
                    this._imageViewerControl1.EnableVisibleLiveIndicator = Convert.ToBoolean(this.settings["LiveIndicator".ToLower()]);
                }
                this._imageViewerControl1.EnableMousePtzEmbeddedHandler = true;
                ((UserControl)this._fatherControl).Controls.Add(this._imageViewerControl1);
                this._imageViewerControl1.ClickEvent += new EventHandler(this._imageViewerControl1_ClickEvent);
                this._imageViewerControl1.DoubleClick += new EventHandler(this._imageViewerControl1_DoubleClick);
                this._imageViewerControl1.DoubleClickEvent += new EventHandler(this._imageViewerControl1_DoubleClickEvent);
                this._imageViewerControl1.MouseMove += new MouseEventHandler(this._imageViewerControl1_MouseMove);
                this._imageViewerControl1.ImageReceivedEvent += new EventHandler(this._imageViewerControl1_ImageReceivedEvent);
                // These later assignments override the mouse PTZ setting made above, so
                // mouse-controlled PTZ is off when Initialize runs.
                this._imageViewerControl1.EnableMouseControlledPtz = false;
                this._imageViewerControl1.EnableMousePtzEmbeddedHandler = false;
                this._imageViewerControl1.EnableLiveStreamInformation = true;
                this._imageViewerControl1.EnableNextImageReceivedEvent = true;
                this._imageViewerControl1.EnableRecordedImageDisplayedEvent = true;
                // Initialize must come before Connect. The viewer is selected once it is
                // connected.
                this._imageViewerControl1.Initialize();
                this._imageViewerControl1.Connect();
                this._imageViewerControl1.Selected = true;
                this._imageViewerControl1.RecordedImageReceivedEvent += new RecordedImageReceivedHandler(this._imageViewerControl1_RecordedImageReceivedEvent);
                if (this.myprovider.HasMicrophone(CameraName))
                {
                    // The audio control is bound to the same playback controller as the viewer, so
                    // it follows the same live or playback time.
                    this._audioPlayerControl = ClientControl.Instance.GenerateAudioPlayerControl();
                    this._fatherControl.Controls.Add(this._audioPlayerControl);
                    // microphoneID is indexed by camera name, the same key that HasMicrophone was
                    // asked about.
                    this._audioPlayerControl.MicrophoneFQID = this.myprovider.microphoneID[CameraName].FQID;
                    this._audioPlayerControl.PlaybackControllerFQID = this._playbackControllerFQID;
                    this._audioPlayerControl.Initialize();
                    this._audioPlayerControl.Connect();
                    this._audioPlayerControl.Volume = 1.0;
                }
                // Puts the shared controller into live mode and sets isLive, which Mute later
                // reads.
                this.Live();
            }
            catch (Exception ex)
            {
                MessageBox.Show("MilestonePL::AssignCAmera::" + ex.Message);
            }
        }

        private void _imageViewerControl1_RecordedImageReceivedEvent(object sender, RecordedImageReceivedEventArgs e)
        {
        }

        /// <summary>
        /// Returns the shared controller's ObjectId as text, or an empty string while no viewer has
        /// been created.
        /// </summary>
        public string GetPlaybackID()
        {
            if (this._imageViewerControl1 != null)
            {
                return this._imageViewerControl1.PlaybackControllerFQID.ObjectId.ToString();
            }
            return "";
        }

        private void _imageViewerControl1_ImageReceivedEvent(object sender, EventArgs e)
        {
        }

        private void _imageViewerControl1_MouseMove(object sender, MouseEventArgs e)
        {
            // Cursor.Position is in screen coordinates, so this 50 pixel test measures from the
            // screen's left edge, not from the viewer's.
            if (Cursor.Position.X > 50)
            {
                this._imageViewerControl1.Cursor = Cursors.Help;
            }
        }

        private void _imageViewerControl1_MouseHover(object sender, EventArgs e)
        {
            if (Cursor.Position.X > 50)
            {
                this._imageViewerControl1.Cursor = Cursors.Help;
            }
        }

        /// <summary>
        /// Raises PanelDoubleClick with the viewer as sender, and only when a handler is attached.
        /// </summary>
        private void _imageViewerControl1_DoubleClickEvent(object sender, EventArgs e)
        {
            if (this.PanelDoubleClick != null)
            {
                this.PanelDoubleClick(sender, e);
            }
        }

        private void _imageViewerControl1_DoubleClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Returns true only when a bitmap was obtained and saved to the given path. It returns
        /// false, and logs the reason, when no image is available or the save throws.
        /// </summary>
        public bool SnapShot(string fullFilenamePath)
        {
            bool saved = false;
            try
            {
                log.Debug("MilestonePL::SnapShot::Before GetSnapshotBitmap");
                System.Drawing.Bitmap snapshotBitmap = this.GetSnapshotBitmap();
                if (snapshotBitmap != null)
                {
                    log.Debug("MilestonePL::SnapShot::Before Save at:" + fullFilenamePath);
                    snapshotBitmap.Save(fullFilenamePath);
                    snapshotBitmap.Dispose();
                    saved = true;
                }
                else
                {
                    saved = false;
                }
            }
            catch (Exception exception)
            {
                log.Error("MilestonePL::Snapshot::" + exception.Message);
                saved = false;
            }
            return saved;
        }

        /// <summary>
        /// Returns null instead of throwing on any error, including when no viewer has been created
        /// yet.
        /// </summary>
        private System.Drawing.Bitmap GetSnapshotBitmap()
        {
            log.Debug("MilestonePL::GetSnapshotBitmap::Entered");
            try
            {
                return this._imageViewerControl1.GetCurrentDisplayedImageAsBitmap();
            }
            catch (Exception exception)
            {
                log.Error("MilestonePL::GetSnapshotBitmap::" + exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Closes the viewer and audio, and forgets the overlay ids because those overlays belonged
        /// to the closed viewer. It does nothing when no viewer exists.
        /// </summary>
        public void Close()
        {
            if (this._imageViewerControl1 != null)
            {
                this._imageViewerControl1.Close();
                if (this._audioPlayerControl != null)
                {
                    this._audioPlayerControl.Close();
                }
                this.overlayExists.Clear();
            }
        }

        /// <summary>
        /// Uses the same 6 pixel reduction as AssignCamera, so the viewer keeps its margin. Top and
        /// Left stay at 1.
        /// </summary>
        public void ResizeVideoScreen()
        {
            if (this._imageViewerControl1 != null)
            {
                this._imageViewerControl1.Width = this._fatherControl.Width - 6;
                this._imageViewerControl1.Height = this._fatherControl.Height - 6;
            }
        }

        private void _imageViewerControl1_ClickEvent(object sender, EventArgs e)
        {
            if (this.PanelSelected != null)
            {
                this.PanelSelected(sender, e);
            }
        }

        /// <summary>
        /// Stops the controller, switches it to playback mode, then plays forward at the given
        /// speed from the controller's current time. isLive is cleared so that Mute restarts audio
        /// in browse mode.
        /// </summary>
        public void Playback(double speed)
        {
            this.isLive = false;
            EnvironmentManager.Instance.SendMessage(new Message("SmartClient.PlaybackCommand", new PlaybackCommandData { Command = "PlayStop" }), this._playbackControllerFQID);
            EnvironmentManager.Instance.SendMessage(new Message(MessageId.System.ModeChangeCommand, VideoOS.Platform.Mode.ClientPlayback), this._playbackControllerFQID);
            EnvironmentManager.Instance.SendMessage(new Message("SmartClient.PlaybackCommand", new PlaybackCommandData
            {
                Command = "PlayForward",
                Speed = speed
            }), this._playbackControllerFQID);
        }

        /// <summary>
        /// Stops, switches to playback mode and jumps to startTime without resuming play, so the
        /// image at that time stays on screen. isLive is not changed here.
        /// </summary>
        public void Snapshot(DateTime startTime)
        {
            EnvironmentManager.Instance.SendMessage(new Message("SmartClient.PlaybackCommand", new PlaybackCommandData { Command = "PlayStop" }), this._playbackControllerFQID);
            EnvironmentManager.Instance.SendMessage(new Message(MessageId.System.ModeChangeCommand, VideoOS.Platform.Mode.ClientPlayback), this._playbackControllerFQID);
            EnvironmentManager.Instance.SendMessage(new Message("SmartClient.PlaybackCommand", new PlaybackCommandData
            {
                Command = "Goto",
                DateTime = startTime
            }), this._playbackControllerFQID);
        }

        /// <summary>
        /// Starts forward play at normal speed from startTime and reports true in every case.
        /// </summary>
        public bool PlayNextClosest(DateTime startTime)
        {
            this.Playback(startTime, 1.0);
            return true;
        }

        /// <summary>
        /// Does the same as Playback(speed) but jumps to startTime first. Application.DoEvents
        /// processes the queued window messages after the jump and again after the play command.
        /// </summary>
        public void Playback(DateTime startTime, double speed)
        {
            this.isLive = false;
            EnvironmentManager.Instance.SendMessage(new Message("SmartClient.PlaybackCommand", new PlaybackCommandData { Command = "PlayStop" }), this._playbackControllerFQID);
            EnvironmentManager.Instance.SendMessage(new Message(MessageId.System.ModeChangeCommand, VideoOS.Platform.Mode.ClientPlayback), this._playbackControllerFQID);
            EnvironmentManager.Instance.SendMessage(new Message("SmartClient.PlaybackCommand", new PlaybackCommandData
            {
                Command = "Goto",
                DateTime = startTime
            }), this._playbackControllerFQID);
            Application.DoEvents();
            EnvironmentManager.Instance.SendMessage(new Message("SmartClient.PlaybackCommand", new PlaybackCommandData
            {
                Command = "PlayForward",
                Speed = speed
            }), this._playbackControllerFQID);
            Application.DoEvents();
        }

        /// <summary>
        /// Stops, then plays in reverse at the given speed. It sends no mode change and leaves
        /// isLive as it was.
        /// </summary>
        public void Rewind(double speed)
        {
            EnvironmentManager.Instance.SendMessage(new Message("SmartClient.PlaybackCommand", new PlaybackCommandData { Command = "PlayStop" }), this._playbackControllerFQID);
            EnvironmentManager.Instance.SendMessage(new Message("SmartClient.PlaybackCommand", new PlaybackCommandData
            {
                Command = "PlayReverse",
                Speed = speed
            }), this._playbackControllerFQID);
        }

        /// <summary>
        /// Asks the shared controller to jump to the next recorded sequence.
        /// </summary>
        public void NextSequence()
        {
            EnvironmentManager.Instance.SendMessage(new Message("SmartClient.PlaybackCommand", new PlaybackCommandData { Command = "NextSequence" }), this._playbackControllerFQID);
        }

        /// <summary>
        /// Asks the shared controller to jump to the previous recorded sequence.
        /// </summary>
        public void PreviousSequence()
        {
            EnvironmentManager.Instance.SendMessage(new Message("SmartClient.PlaybackCommand", new PlaybackCommandData { Command = "PreviousSequence" }), this._playbackControllerFQID);
        }

        /// <summary>
        /// Stops the controller at its current time and leaves both the mode and isLive as they
        /// are.
        /// </summary>
        public void Pause()
        {
            EnvironmentManager.Instance.SendMessage(new Message("SmartClient.PlaybackCommand", new PlaybackCommandData { Command = "PlayStop" }), this._playbackControllerFQID);
        }

        /// <summary>
        /// Sets isLive, stops play, then switches the controller to live mode.
        /// </summary>
        public void Live()
        {
            this.isLive = true;
            EnvironmentManager.Instance.SendMessage(new Message("SmartClient.PlaybackCommand", new PlaybackCommandData { Command = "PlayStop" }), this._playbackControllerFQID);
            EnvironmentManager.Instance.SendMessage(new Message(MessageId.System.ModeChangeCommand, VideoOS.Platform.Mode.ClientLive), this._playbackControllerFQID);
        }

        /// <summary>
        /// PTZ moves are addressed to the current camera's FQID, not to the playback controller.
        /// Each of these methods needs a viewer, or it throws NullReferenceException.
        /// </summary>
        public void PTZ_Up()
        {
            Message message = new Message("Control.PTZMoveCommand", "Up");
            EnvironmentManager.Instance.PostMessage(message, this._imageViewerControl1.CameraFQID);
        }

        public void PTZ_Down()
        {
            Message message = new Message("Control.PTZMoveCommand", "Down");
            EnvironmentManager.Instance.PostMessage(message, this._imageViewerControl1.CameraFQID);
        }

        public void PTZ_Left()
        {
            Message message = new Message("Control.PTZMoveCommand", "Left");
            EnvironmentManager.Instance.PostMessage(message, this._imageViewerControl1.CameraFQID);
        }

        public void PTZ_Right()
        {
            Message message = new Message("Control.PTZMoveCommand", "Right");
            EnvironmentManager.Instance.PostMessage(message, this._imageViewerControl1.CameraFQID);
        }

        public void PTZ_UpLeft()
        {
            Message message = new Message("Control.PTZMoveCommand", "UpLeft");
            EnvironmentManager.Instance.PostMessage(message, this._imageViewerControl1.CameraFQID);
        }

        public void PTZ_UpRight()
        {
            Message message = new Message("Control.PTZMoveCommand", "UpRight");
            EnvironmentManager.Instance.PostMessage(message, this._imageViewerControl1.CameraFQID);
        }

        public void PTZ_DownLeft()
        {
            Message message = new Message("Control.PTZMoveCommand", "DownLeft");
            EnvironmentManager.Instance.PostMessage(message, this._imageViewerControl1.CameraFQID);
        }

        public void PTZ_DownRight()
        {
            Message message = new Message("Control.PTZMoveCommand", "DownRight");
            EnvironmentManager.Instance.PostMessage(message, this._imageViewerControl1.CameraFQID);
        }

        public void PTZ_ZoomIn()
        {
            Message message = new Message("Control.PTZMoveCommand", "ZoomIn");
            EnvironmentManager.Instance.PostMessage(message, this._imageViewerControl1.CameraFQID);
        }

        public void PTZ_ZoomOut()
        {
            Message message = new Message("Control.PTZMoveCommand", "ZoomOut");
            EnvironmentManager.Instance.PostMessage(message, this._imageViewerControl1.CameraFQID);
        }

        public void PTZ_PresetPosition(short position)
        {
            Message message = new Message(MessageId.Control.TriggerCommand);
        }

        /// <summary>
        /// The provider resolves the preset from both ids. Sending a trigger command to the preset
        /// item activates it. When no preset is found, nothing is sent.
        /// </summary>
        public void GotoPreset(string CameraID, string PresetID)
        {
            FQID presetFQID = this.myprovider.GetPresetFQID(CameraID, PresetID);
            if (presetFQID != null)
            {
                Message message = new Message(MessageId.Control.TriggerCommand);
                EnvironmentManager.Instance.SendMessage(message, presetFQID);
            }
        }

        /// <summary>
        /// Convert.ToInt16 limits ids to the range from -32768 to 32767. For example, "12" gives
        /// 12, while "abc" or "40000" throws, is logged, and sets no overlay. With a null bitmap
        /// nothing is drawn, but the id is still recorded.
        /// </summary>
        public void OverlayBitmap(System.Drawing.Bitmap bitmap, DockStyle VerticalDock, DockStyle horizonalDoc, string overlayID)
        {
            try
            {
                log.Verbose("Before  Convert");
                int id = Convert.ToInt16(overlayID);
                if (bitmap != null)
                {
                    log.Verbose("Before  ClearOverlay overlayID:" + id);
                    log.Verbose("Overlay overlayID:" + id);
                    bool scaleOverlay = false;
                    log.Debug("Scale OVerlay:" + scaleOverlay);
                    // The overlay is drawn unscaled and docked by the two given styles.
                    this._imageViewerControl1.SetOverlay(bitmap, id, false, false, scaleOverlay, 1.0, VerticalDock, horizonalDoc, 0.0, 0.0);
                }
                this.AddOverlay(id);
            }
            catch (Exception exception)
            {
                log.Error("OverlayBitmap::" + exception.Message);
            }
        }

        /// <summary>
        /// Clears each recorded overlay with the flag set to false, because removing entries from a
        /// Dictionary while it is being enumerated throws InvalidOperationException. The whole
        /// collection is emptied afterwards.
        /// </summary>
        public void RemoveOverlays()
        {
            if (this._imageViewerControl1 != null)
            {
                foreach (KeyValuePair<int, int> pair in this.overlayExists)
                {
                    this.RemoveOverlays(pair.Value, false);
                }
                this.overlayExists.Clear();
            }
        }

        /// <summary>
        /// Ids that were never recorded are ignored. A non-numeric id throws FormatException to the
        /// caller, because this method has no catch.
        /// </summary>
        public void RemoveOverlay(string overlayID)
        {
            int key = Convert.ToInt16(overlayID);
            if (this.overlayExists.ContainsKey(key))
            {
                this.overlayExists.Remove(key);
                this._imageViewerControl1.ClearOverlay(key);
            }
        }

        /// <summary>
        /// Adding an id that is already recorded changes nothing, so setting a new bitmap on the
        /// same id keeps one entry.
        /// </summary>
        private void AddOverlay(int overlayID)
        {
            log.Verbose("AddOverlay Entered, overlayID:" + overlayID);
            if (!this.overlayExists.ContainsKey(overlayID))
            {
                this.overlayExists.Add(overlayID, overlayID);
            }
        }

        /// <summary>
        /// Clears the overlay only if its id is recorded. The flag lets the enumerating caller keep
        /// the collection intact until its loop has finished.
        /// </summary>
        private void RemoveOverlays(int overlayID, bool deleteFromCollection = true)
        {
            if (this.overlayExists.ContainsKey(overlayID))
            {
                this._imageViewerControl1.ClearOverlay(overlayID);
                if (deleteFromCollection)
                {
                    this.overlayExists.Remove(overlayID);
                }
            }
        }

        /// <summary>
        /// Sets fixed limits: rewind starts at 1x with a maximum of 16x.
        /// </summary>
        public void GetRewindValues(ref double mdefaultValue, ref double maxRewind)
        {
            mdefaultValue = 1.0;
            maxRewind = 16.0;
        }

        /// <summary>
        /// Sets the same fixed limits for forward play: 1x by default and 16x at most.
        /// </summary>
        public void GetForwardValues(ref double defaultValue, ref double max)
        {
            defaultValue = 1.0;
            max = 16.0;
        }

        /// <summary>
        /// Doubles the speed without any limit here. Starting from 1, four steps give 2, 4, 8 and
        /// then the 16 reported as the maximum.
        /// </summary>
        public double IncreaseRewindSpeed(double currentSpeed)
        {
            return (currentSpeed * 2.0);
        }

        /// <summary>
        /// Doubles the forward speed in the same way and with no limit of its own.
        /// </summary>
        public double IncreaseForwardSpeed(double currentSpeed)
        {
            return (currentSpeed * 2.0);
        }

        /// <summary>
        /// Does nothing for cameras without a microphone. Unmuting also restarts the audio stream,
        /// live or browse according to isLive, while muting only sets the flag.
        /// </summary>
        public void Mute(bool shouldMute)
        {
            if (this._audioPlayerControl != null)
            {
                this._audioPlayerControl.Mute = shouldMute;
                if (!shouldMute)
                {
                    if (this.isLive)
                    {
                        this._audioPlayerControl.StartLive();
                    }
                    else
                    {
                        this._audioPlayerControl.StartBrowse();
                    }
                }
            }
        }

        /// <summary>
        /// The float is widened to the double property without any range check. AssignCamera starts
        /// the volume at 1.0.
        /// </summary>
        public void SetVolume(float volume)
        {
            if (this._audioPlayerControl != null)
            {
                this._audioPlayerControl.Volume = volume;
            }
        }

        /// <summary>
        /// Reports whether motion recording exists around time. Returns false when the camera item is
        /// not found, when the camera offers no motion sequence type, or when any call fails; the
        /// failure is also shown in a message box.
        /// </summary>
        public bool HasSequence(DateTime time)
        {
            // Sits outside the try block, so a panel with no camera throws NullReferenceException
            // to the caller. The item is looked up by the camera's ObjectId as text.
            Item device = this.myprovider.GetFQID(_imageViewerControl1.CameraFQID.ObjectId.ToString());

            // Only one data source is kept open. The previous one is closed, and the new one stays
            // open in the field after return.
            if (_dataSource != null)
            {
                _dataSource.Close();
                _dataSource = null;
            }
            bool found = false;

            try
            {
                if (device != null)
                {
                    _dataSource = new SequenceDataSource(device);
                    var list = _dataSource.GetTypes();
                    bool foundMotion = false;

                    // Scans every offered sequence type, and motion counts as found if any of them
                    // matches.
                    foreach (var t in list)
                    {
                        if (t.Id == VideoOS.Platform.Data.DataType.SequenceTypeGuids.MotionSequence)
                            foundMotion = true;
                    }

                    var bucketSize = TimeSpan.FromSeconds(5);
                    var bucketOffset = TimeSpan.FromSeconds(-10);

                    if (foundMotion)
                    {
                        // time is converted to UTC before querying; a DateTime of unspecified
                        // kind is treated as local by ToUniversalTime. The window arguments are 1
                        // second with up to 5 entries, and 5 seconds with up to 300 entries.
                        var sequenceData = _dataSource.GetData(time.ToUniversalTime(), TimeSpan.FromSeconds(1), 5, bucketSize, 300);

                        // Any entry in the result counts as motion near time. Casting the first
                        // entry throws InvalidCastException if it is not a SequenceData, which is
                        // caught below.
                        if (sequenceData.Count > 0)
                        {
                            var seq = (SequenceData)(sequenceData[0]);
                            found = true;
                        }
                        else
                        {
                            found = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                found = false;
            }

            return found;
        }

        /// <summary>
        /// Receives a batch of sequences, keeps each one in _cacheRecordings, and widens the cached
        /// time span to cover it. End times are clipped to now. For example, sequences from 09:50
        /// to 09:55 and from 10:00 to 10:05 local time give a span of 09:50 to 10:05. A batch that
        /// is not a SequenceData[] arrives as null, and the foreach then throws.
        /// </summary>
        private void SequenceRecordingsHandler(object objects, object syncState)
        {
            SequenceData[] data = objects as SequenceData[];

            foreach (SequenceData sequenceData in data)
            {
                _cacheRecordings.Add(sequenceData);
                DateTime startTime = sequenceData.EventSequence.StartDateTime.ToLocalTime();
                DateTime endTime = sequenceData.EventSequence.EndDateTime.ToLocalTime();
                if (endTime > DateTime.Now)
                {
                    endTime = DateTime.Now;
                }
                if (startTime < _startCache)
                {
                    _startCache = startTime;
                }
                if (endTime > _endCache)
                {
                    _endCache = endTime;
                }
            }
        }

        /// <summary>
        /// Widens the cached time span just as SequenceRecordingsHandler does, but does not store
        /// the sequences.
        /// </summary>
        private void SequenceHandler(object objects, object syncState)
        {
            SequenceData[] data = objects as SequenceData[];

            foreach (SequenceData sequenceData in data)
            {
                DateTime startTime = sequenceData.EventSequence.StartDateTime.ToLocalTime();
                DateTime endTime = sequenceData.EventSequence.EndDateTime.ToLocalTime();
                if (endTime > DateTime.Now)
                {
                    endTime = DateTime.Now;
                }
                if (startTime < _startCache)
                {
                    _startCache = startTime;
                }
                if (endTime > _endCache)
                {
                    _endCache = endTime;
                }
            }
        }

        /// <summary>
        /// These start at the extreme values, so the first sequence handled sets both ends of the
        /// span.
        /// </summary>
        DateTime _startCache = DateTime.MaxValue;
        DateTime _endCache = DateTime.MinValue;
        Collection<SequenceData> _cacheRecordings = new Collection<SequenceData>();
        SequenceDataSource _dataSource = null;
        object _syncState = new object();
        /// <summary>
        /// Starts true. Live sets it, the Playback methods clear it, and Mute reads it.
        /// </summary>
        private bool isLive = true;
    }
}
