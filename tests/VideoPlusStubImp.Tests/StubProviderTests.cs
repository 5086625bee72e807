/*
 * Exercises the provider returned by Program.CreateProviderInstance("Stub") against a simulated
 * DVR whose static state (CHCNetSDK.Players, RecordState, SignalState) the tests read and change
 * directly. Connect builds an initialised, registered provider and leaves the login to the caller.
 * Fetched also logs in and fetches the camera list with a given polling setting. WithPanel hosts a
 * video panel in a shown 320x240 form, assigns a camera, runs the test and closes the panel. Until
 * and MessageShown pump messages, so asynchronous callbacks and message boxes are handled while
 * the test waits.
 */
using System;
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
using VideoPlusInterface;
using WindowsFormsApplication1;
using Xunit;

// One class, so the tests, which share the one simulated DVR, run one after another.
public class StubProviderTests
{
    // Channel 1 records 2020-2030, channel 2 on 2024-05-01 08-12 and 13-18 (HCNetSDK.xml).
    static readonly DateTime T = new DateTime(2024, 5, 1, 10, 0, 0);

    /// <summary>
    /// Initialize, SetConfiguration and RegisterServer run in this order; the defaults are the
    /// address and password the login theory shows succeed.
    /// </summary>
    static INVRProvider Connect(Dictionary<string, string> cfg, string address = "127.0.0.1:8000", string password = "12345")
    {
        var provider = Program.CreateProviderInstance("Stub");
        provider.Initialize();
        provider.SetConfiguration(cfg);
        provider.RegisterServer(address, "admin", password, "", "");
        return provider;
    }

    static INVRProvider Fetched(string polling = "100")
    {
        var provider = Connect(new Dictionary<string, string> { ["camerasstatuspollingfrequency"] = polling });
        Assert.True(provider.Login());
        provider.FetchCamerasFromServer();
        return provider;
    }

    /// <summary>
    /// DoEvents lets UI-thread callbacks run while waiting; done is checked once more at the end,
    /// so a condition met right at the timeout still passes.
    /// </summary>
    static bool Until(Func<bool> done, int ms = 5000)
    {
        var watch = Stopwatch.StartNew();
        while (!done() && watch.ElapsedMilliseconds < ms) { Application.DoEvents(); Thread.Sleep(20); }
        return done();
    }

    /// <summary>
    /// Single throws unless exactly one stream is open, so every use also checks that earlier
    /// streams were closed.
    /// </summary>
    static CHCNetSDK.Player Stream() => CHCNetSDK.Players.Single();

    /// <summary>
    /// Settings are added only when given, so null tests the provider's defaults; the same
    /// dictionary configures both the provider and the panel.
    /// </summary>
    static void WithPanel(string camera, Action<IVideoPanel> test, string margin = null, string noRewind = null)
    {
        var cfg = new Dictionary<string, string>();
        if (margin != null) cfg["playbackmargin"] = margin;
        if (noRewind != null) cfg["disablevideorewindbuffer"] = noRewind;
        var provider = Connect(cfg);
        Assert.True(provider.Login());
        var panel = provider.GenerateVideoPanel();
        // The form is shown so the container has a window and a known 320x240 size for drawn
        // frames; Dock Fill makes the container that size.
        using (var form = new Form { ClientSize = new Size(320, 240) })
        {
            var box = new UserControl { Dock = DockStyle.Fill };
            form.Controls.Add(box);
            form.Show();
            panel.AssignUserControlContainer(box);
            panel.SetConfiguration(cfg);
            panel.AssignCamera(camera);
            // Closing in finally keeps a failed test's stream out of the next test's Stream()
            // call.
            try { test(panel); }
            finally { panel.Close(); }
        }
    }

    /// <summary>
    /// Returns the text of the last message box answered during action, or null if none appeared;
    /// the timer only fires while action pumps messages.
    /// </summary>
    static string MessageShown(Action action)
    {
        string text = null;
        using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
        {
            timer.Tick += (s, e) =>
            {
                foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().FullName == "System.Windows.Forms.MessageBox+MessageBoxForm").ToList())
                {
                    text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                    box.DialogResult = DialogResult.OK;
                    box.Close();
                }
            };
            timer.Start();
            action();
        }
        return text;
    }

    [Theory]
    [InlineData("127.0.0.1:8000", "12345", true)]
    [InlineData("127.0.0.1:8000", "54321", false)]
    [InlineData("127.0.0.1", "12345", false)]
    public void LoginNeedsTheDvrsAddressPortAndUser(string address, string password, bool ok)
    {
        // The third case leaves out the port and fails; Logout's result must follow Login's.
        var provider = Connect(new Dictionary<string, string>(), address, password);
        Assert.Equal(ok, provider.Login());
        Assert.Equal(ok, provider.Logout());
    }

    [Fact]
    public void FetchListsCamerasAndPollingReportsChangesOnly()
    {
        var events = new List<string>();
        var provider = Connect(new Dictionary<string, string> { ["camerasstatuspollingfrequency"] = "100" });
        Assert.True(provider.Login());
        provider.CameraEvent += (s, t, id, status) => { lock (events) events.Add(id + " " + status); };
        provider.FetchCamerasFromServer();
        // Channels 1 to 4 carry names, and channels 33 and 34 are listed under IP addresses; key
        // order is asserted too.
        Assert.Equal(new[] { "1", "2", "3", "4", "33", "34" }, provider.CameraNames.Keys);
        Assert.Equal(new[] { "Camera1", "Camera2", "Camera3", "Camera4", "192.168.1.64", "192.168.1.65" }, provider.CameraNames.Values);
        // Several polls happen during this wait; no events means a poll that finds no change, the
        // first one included, reports nothing.
        Thread.Sleep(400);
        lock (events) Assert.Empty(events);
        // The device: channel 33 starts recording and loses its signal, channel 34 stops and gets it back.
        CHCNetSDK.RecordState[32] = 1; CHCNetSDK.SignalState[32] = 1;
        CHCNetSDK.RecordState[33] = 0; CHCNetSDK.SignalState[33] = 0;
        // After four events the extra wait would catch any repeats; the events are sorted because
        // their arrival order is not fixed.
        Assert.True(Until(() => { lock (events) return events.Count >= 4; }));
        Thread.Sleep(400);
        lock (events)
            Assert.Equal(new[] { "33 RECORD START", "33 SIGNAL STOP", "34 RECORD STOP", "34 SIGNAL START" }, events.OrderBy(e => e));
    }

    [Fact]
    public void StartAndStopRecordingShowInCameraStatus()
    {
        var provider = Fetched();
        bool recording = false, linked = false;
        provider.StartRecording("33");
        // The status only changes once a poll sees the new state, so the test waits for it.
        Assert.True(Until(() => { provider.GetCameraStatus("33", ref recording, ref linked); return recording; }));
        provider.StopRecording("33");
        Assert.True(Until(() => { provider.GetCameraStatus("33", ref recording, ref linked); return !recording; }));
    }

    [Fact]
    public void PollingGoesOnAfterAFailedPoll()
    {
        var provider = Fetched();
        // Polls fail while logged out; recording showing after the new login proves polling
        // survived the failures.
        provider.Logout(); // the device answers no poll for a while
        Thread.Sleep(300);
        Assert.True(provider.Login());
        bool recording = false, linked = false;
        provider.StartRecording("33");
        Assert.True(Until(() => { provider.GetCameraStatus("33", ref recording, ref linked); return recording; }));
    }

    [Theory]
    [InlineData("33", false, true)]
    [InlineData("34", true, false)]
    [InlineData("1", true, true)]
    [InlineData("2", false, true)]
    public void CameraStatusComesFromTheCamerasChannel(string camera, bool recording, bool linked)
    {
        var provider = Fetched("1000");
        // Both flags start true, so a false in the expectation must have been written by
        // GetCameraStatus.
        bool rec = true, link = true;
        provider.GetCameraStatus(camera, ref rec, ref link);
        Assert.Equal((recording, linked), (rec, link));
    }

    [Fact]
    public void LiveShowsOverlaysAndDrivesTheCamera()
    {
        WithPanel("2", panel =>
        {
            // Red goes to the top-left and blue to the bottom-right; pixels (5,5) and (315,235) of
            // the 320x240 frame check both corners.
            panel.OverlayBitmap(new Bitmap(20, 20).Fill(Color.Red), DockStyle.Top, DockStyle.Left, "a");
            panel.OverlayBitmap(new Bitmap(20, 20).Fill(Color.Blue), DockStyle.Bottom, DockStyle.Right, "b");
            panel.Live();
            var live = Stream();
            // Camera "2" plays on channel 2.
            Assert.True(live.Live && live.Channel == 2);
            Assert.True(Until(() => live.Frame != null && live.Frame.GetPixel(5, 5).ToArgb() == Color.Red.ToArgb()
                && live.Frame.GetPixel(315, 235).ToArgb() == Color.Blue.ToArgb()));
            // Each panel PTZ method name maps to the command the live stream must receive.
            var moves = new Dictionary<string, uint>
            {
                ["PTZ_Up"] = CHCNetSDK.TILT_UP, ["PTZ_Down"] = CHCNetSDK.TILT_DOWN, ["PTZ_Left"] = CHCNetSDK.PAN_LEFT,
                ["PTZ_Right"] = CHCNetSDK.PAN_RIGHT, ["PTZ_UpLeft"] = CHCNetSDK.UP_LEFT, ["PTZ_UpRight"] = CHCNetSDK.UP_RIGHT,
                ["PTZ_DownLeft"] = CHCNetSDK.DOWN_LEFT, ["PTZ_DownRight"] = CHCNetSDK.DOWN_RIGHT,
                ["PTZ_ZoomIn"] = CHCNetSDK.ZOOM_IN, ["PTZ_ZoomOut"] = CHCNetSDK.ZOOM_OUT,
            };
            foreach (var move in moves)
            {
                // Calling by name lets one dictionary drive both the call and its check.
                typeof(IVideoPanel).GetMethod(move.Key).Invoke(panel, null);
                Assert.Equal(move.Value, live.Ptz);
            }
            panel.GotoPreset("2", "5");
            // Preset "0" is ignored, so the stream stays on preset 5.
            panel.GotoPreset("2", "0");
            Assert.Equal(5u, live.Preset);
            panel.Mute(false);
            panel.SetVolume(0.5f);
            Assert.True(live.Sound);
            // 0.5 of the 0-65535 range is 32767.5, truncated to 32767.
            Assert.Equal(32767, live.Volume);
            // Mute(false) while sound is on keeps it on; it is not a toggle.
            panel.Mute(false);
            Assert.True(live.Sound);
            panel.Mute(true);
            Assert.False(live.Sound);
            // During live view a .jpg path gives a JPEG file.
            Assert.Equal(ImageFormat.Jpeg, Saved(panel, "stub-live.jpg"));
            panel.Mute(false);
            // Stream() now finds only the new stream, which shows the old one was closed.
            panel.Live(); // the new stream starts without sound
            panel.Mute(false);
            Assert.True(Stream().Sound);
        });
    }

    /// <summary>
    /// The file is deleted first so a stale one cannot pass; the format is found by its RawFormat
    /// GUID, and Single fails if it is neither JPEG nor BMP.
    /// </summary>
    static ImageFormat Saved(IVideoPanel panel, string name)
    {
        var file = Path.GetFullPath(name);
        File.Delete(file);
        Assert.True(panel.SnapShot(file));
        using (var image = Image.FromFile(file)) return new[] { ImageFormat.Jpeg, ImageFormat.Bmp }.Single(f => f.Guid == image.RawFormat.Guid);
    }

    [Fact]
    public void PtzWithoutLiveVideoIsRefused()
    {
        // PTZ before Live is refused with a message box.
        WithPanel("2", panel => Assert.Equal("Fail to ptz control", MessageShown(panel.PTZ_Up)));
    }

    [Fact]
    public void PlaybackPausesResumesStepsSpeedAndSound()
    {
        WithPanel("2", panel =>
        {
            // Channel 2 records 08:00-12:00 and 13:00-18:00: 10:00 and 10:00:55 are inside, 12:30
            // falls in the gap.
            Assert.True(panel.HasSequence(T));
            Assert.False(panel.HasSequence(T.AddHours(2.5)));
            Assert.True(panel.HasSequence(T.AddSeconds(55)));
            var watch = Stopwatch.StartNew();
            panel.Playback(T, 1.0);
            // Playback returns well before 2 seconds.
            Assert.InRange(watch.ElapsedMilliseconds, 0, 1900); // the data callback signalled the start
            var play = Stream();
            panel.Pause();
            Assert.True(play.Paused);
            panel.Playback(1.0);
            Assert.False(play.Paused);
            panel.Playback(4.0);
            Assert.Equal(4, play.Speed);
            // The first rewind only turns the direction; the second steps the speed to 2.
            panel.Rewind(1.0);
            panel.Rewind(2.0);
            Assert.True(play.Reverse);
            Assert.Equal(2, play.Speed);
            panel.Mute(false);
            panel.SetVolume(0.25f);
            Assert.True(play.Sound);
            // 0.25 of 65535 is 16383.75, truncated to 16383.
            Assert.Equal(16383, play.Volume);
            panel.Mute(true);
            Assert.False(play.Sound);
            // During playback a .bmp path gives a BMP file.
            Assert.Equal(ImageFormat.Bmp, Saved(panel, "stub-play.bmp"));
        });
    }

    // Fast forward doubles or halves the speed one device step at a time and settles at or below the request.
    [Theory]
    [InlineData(4.0, 4.0)]
    [InlineData(3.0, 2.0)]
    [InlineData(0.5, 0.5)]
    public void SpeedMovesInDoublingSteps(double asked, double reached)
    {
        WithPanel("1", panel =>
        {
            panel.Playback(T, 1.0);
            panel.Playback(asked);
            // From 1x, 3.0 doubles to 2 and stops because 4 would exceed it; 0.5 halves once.
            Assert.Equal(reached, Stream().Speed);
        });
    }

    // Turning, resuming or reopening the stream starts from 1x, then steps to the request.
    [Theory]
    [InlineData("pause", 4.0, false)]
    [InlineData("rewind", 4.0, false)]
    [InlineData("play", 2.0, true)]
    [InlineData("stop", 1.0, true)]
    public void SpeedAfterAChangeOfDirectionIsTheRequest(string from, double speed, bool reverse)
    {
        WithPanel("1", panel =>
        {
            // Pausing, rewinding or closing first makes the requested speed apply from 1x; after a
            // plain forward playback, rewinding to 2 gives reverse 2x.
            panel.Playback(T, 1.0);
            if (from == "pause") panel.Pause();
            if (from == "rewind") panel.Rewind(1.0);
            if (from == "stop") panel.Close();
            if (reverse) panel.Rewind(speed); else panel.Playback(speed);
            Assert.Equal((reverse, speed), (Stream().Reverse, Stream().Speed));
        });
    }

    // The window is the margin either side of the time, from the time itself without a rewind
    // buffer, and up to now when playing the next closest recording.
    [Theory]
    [InlineData(null, null, false, -15, 15)]
    [InlineData("5", "true", false, 0, 5)]
    [InlineData("5", null, true, -5, 0)]
    public void PlaybackWindowFollowsTheSettings(string margin, string noRewind, bool nextClosest, int from, int to)
    {
        WithPanel("1", panel =>
        {
            // PlayNextClosest must find a recording on channel 1 at T.
            if (nextClosest) Assert.True(panel.PlayNextClosest(T)); else panel.Playback(T, 1.0);
            var play = Stream();
            // Default margin 15 minutes gives T-15 to T+15; margin 5 without a rewind buffer gives
            // T to T+5; the next-closest case gives T-5 to now.
            Assert.Equal(T.AddMinutes(from), play.Start);
            var stop = nextClosest ? DateTime.Now : T.AddMinutes(to);
            // Now is read after the provider set its stop time, so the range allows up to 30
            // seconds before it.
            Assert.InRange(play.Stop, stop.AddSeconds(-30), stop);
            Assert.InRange(play.Time, T, T.AddSeconds(10));
        }, margin, noRewind);
    }

    [Fact]
    public void PlaybackReachingTheEndRaisesEndOfRecording()
    {
        WithPanel("1", panel =>
        {
            bool ended = false;
            panel.EndOfRecording += (s, e) => ended = true;
            panel.Playback(T, 1.0);
            // The window is T to T+1 minute (margin 1, no rewind buffer); at 32x that minute plays
            // in about 1.9 seconds, well within the 10-second wait.
            panel.Playback(32.0);
            Assert.True(Until(() => ended, 10000));
            // Reaching the end also closes the stream.
            Assert.Empty(CHCNetSDK.Players);
        }, "1", "true");
    }

    [Fact]
    public void SnapshotStopsOnThePictureAtTheTime()
    {
        WithPanel("2", panel =>
        {
            panel.Snapshot(T);
            var still = Stream();
            // The still plays up to the time and then pauses.
            Assert.True(Until(() => still.Paused));
            Assert.InRange(still.Time, T, T.AddSeconds(5));
            // T+10h is 20:00, after channel 2's last recording ends at 18:00, so an error is
            // shown.
            Assert.StartsWith("Erorr:", MessageShown(() => panel.Snapshot(T.AddHours(10))));
            // 09:59 lies inside a recording, so there is no message; Stream() then finds the new
            // still's stream.
            Assert.Null(MessageShown(() => panel.Snapshot(T.AddMinutes(-1))));
            Assert.Equal(T.AddHours(1), Stream().Stop);
        });
    }

    [Fact]
    public void PlayGoesOnFromAStillShownAfterAPlayback()
    {
        WithPanel("2", panel =>
        {
            panel.Playback(T, 1.0);
            panel.Snapshot(T);
            Assert.True(Until(() => Stream().Paused));
            panel.Playback(1.0);
            // Playback from the paused still resumes at 1x.
            Assert.Equal((false, 1.0), (Stream().Paused, Stream().Speed));
        });
    }
}

static class BitmapExtensions
{
    /// <summary>
    /// Returns the same bitmap so the call can be passed straight into OverlayBitmap.
    /// </summary>
    public static Bitmap Fill(this Bitmap bitmap, Color color)
    {
        using (var g = Graphics.FromImage(bitmap)) g.Clear(color);
        return bitmap;
    }
}
