// Stands in for VideoOS.Platform.Client: the image viewer (a plain renderer of camera, mode, time, speed
// and overlays), the audio player and the playback controllers of the client.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using VideoOS.Platform.SDK.Proxy.Central;

namespace VideoOS.Platform.Client
{
    public delegate void RecordedImageReceivedHandler(object sender, RecordedImageReceivedEventArgs e);
    public class RecordedImageReceivedEventArgs : EventArgs { }

    public class ClientControl
    {
        public static readonly ClientControl Instance = new ClientControl();
        public ImageViewerControl GenerateImageViewerControl() => new ImageViewerControl();
        public AudioPlayerControl GenerateAudioPlayerControl() => new AudioPlayerControl();
        public FQID GeneratePlaybackController() => new FQID { Kind = Kind.PlaybackController, ObjectId = Guid.NewGuid() };
    }

    public class ImageViewerControl : UserControl
    {
        readonly Dictionary<int, Tuple<Bitmap, DockStyle, DockStyle, Point>> overlays = new Dictionary<int, Tuple<Bitmap, DockStyle, DockStyle, Point>>();
        readonly Timer timer = new Timer { Interval = 200 };
        Item camera;

        public FQID CameraFQID { get; set; }
        public FQID PlaybackControllerFQID { get; set; }
        public bool EnableVisibleHeader { get; set; }
        public bool EnableVisibleLiveIndicator { get; set; }
        public bool EnableMousePtzEmbeddedHandler { get; set; }
        public bool EnableMouseControlledPtz { get; set; }
        public bool EnableLiveStreamInformation { get; set; }
        public bool EnableNextImageReceivedEvent { get; set; }
        public bool EnableRecordedImageDisplayedEvent { get; set; }
        public bool Selected { get; set; }
        public event EventHandler ClickEvent;
        public event EventHandler DoubleClickEvent;
        public event EventHandler ImageReceivedEvent;
        public event RecordedImageReceivedHandler RecordedImageReceivedEvent;

        public void Initialize()
        {
            DoubleBuffered = true;
            timer.Tick += (s, e) => Invalidate();
        }

        /// <summary>Shows the camera through the playback controller, which then also plays its sequences.</summary>
        public void Connect()
        {
            camera = SimulatedSite.Items[CameraFQID.ObjectId];
            SimulatedSite.State(PlaybackControllerFQID).Cameras.Add(camera);
            timer.Start();
        }

        public void Close()
        {
            timer.Stop();
            SimulatedSite.State(PlaybackControllerFQID).Cameras.Remove(camera);
            camera = null;
            Invalidate();
        }

        public void SetOverlay(Bitmap bitmap, int id, bool option1, bool option2, bool scaleWithImage, double scale, DockStyle verticalDock, DockStyle horizontalDock, double offsetX, double offsetY)
        {
            overlays[id] = Tuple.Create(new Bitmap(bitmap, (int)(bitmap.Width * scale), (int)(bitmap.Height * scale)), verticalDock, horizontalDock, new Point((int)offsetX, (int)offsetY));
            Invalidate();
        }

        public void ClearOverlay(int id)
        {
            overlays.Remove(id);
            Invalidate();
        }

        /// <summary>What the viewer shows; null while no camera is connected.</summary>
        public Bitmap GetCurrentDisplayedImageAsBitmap()
        {
            if (camera == null)
                return null;
            var bitmap = new Bitmap(Math.Max(Width, 1), Math.Max(Height, 1));
            using (Graphics g = Graphics.FromImage(bitmap))
                Draw(g);
            return bitmap;
        }

        void Draw(Graphics g)
        {
            ItemState controller = SimulatedSite.State(PlaybackControllerFQID), cam = SimulatedSite.State(CameraFQID);
            bool live = controller.Mode == Mode.ClientLive;
            g.Clear(Color.FromArgb(30, 40, 50));
            var text = (EnableVisibleHeader ? camera.Name + "\n" : "")
                + (live ? "LIVE" : controller.Speed == 0 ? "PLAYBACK paused" : "PLAYBACK x" + controller.Speed) + "\n"
                + controller.Time.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") + "\n"
                + $"PTZ {cam.Pan} {cam.Tilt} {cam.Zoom} {cam.Preset}\n"
                + (cam.Recording ? "REC " : "") + (SimulatedSite.Statuses[camera.FQID.ObjectId] == DeviceStatus.CameraNotResponding ? "NO SIGNAL" : "");
            g.DrawString(text, Font, Brushes.White, 4, 4);
            if (live && EnableVisibleLiveIndicator)
                g.FillEllipse(Brushes.Red, Width - 16, 4, 10, 10);
            if (Selected)
                g.DrawRectangle(Pens.Yellow, 0, 0, Width - 1, Height - 1);
            foreach (var o in overlays.Values)
            {
                int x = o.Item3 == DockStyle.Left ? 0 : o.Item3 == DockStyle.Right ? Width - o.Item1.Width : (Width - o.Item1.Width) / 2;
                int y = o.Item2 == DockStyle.Top ? 0 : o.Item2 == DockStyle.Bottom ? Height - o.Item1.Height : (Height - o.Item1.Height) / 2;
                g.DrawImage(o.Item1, x + o.Item4.X, y + o.Item4.Y, o.Item1.Width, o.Item1.Height);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (Bitmap bitmap = GetCurrentDisplayedImageAsBitmap())
                if (bitmap != null)
                    e.Graphics.DrawImage(bitmap, 0, 0);
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            ClickEvent?.Invoke(this, e);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            DoubleClickEvent?.Invoke(this, e);
        }
    }

    public class AudioPlayerControl : UserControl
    {
        public AudioPlayerControl()
        {
            Size = Size.Empty;
        }

        public FQID MicrophoneFQID { get; set; }
        public FQID PlaybackControllerFQID { get; set; }
        /// <summary>
        /// Volume and Mute are only stored and no sound is played, unlike the SDK's player, which
        /// applies them to the audio it plays.
        /// </summary>
        public double Volume { get; set; }
        public bool Mute { get; set; }
        /// <summary>Live audio, or recorded audio following the playback controller.</summary>
        public Mode Mode { get; private set; } = Mode.ClientLive;
        public bool Connected { get; private set; }
        public void Initialize() { }
        public void Connect() => Connected = MicrophoneFQID != null;
        public void Close() => Connected = false;
        public void StartLive() => Mode = Mode.ClientLive;
        public void StartBrowse() => Mode = Mode.ClientPlayback;
    }
}
