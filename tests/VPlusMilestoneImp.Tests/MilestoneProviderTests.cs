/*
 * Tests the Milestone plug-in end to end against the simulated VideoOS site. Each test builds a
 * provider through Program.CreateProviderInstance and registers the site's address with a login.
 * It then checks results both through the provider's interfaces and through the simulated per-FQID
 * state that SimulatedSite.State exposes. Message boxes the plug-in raises are captured into a
 * static list by a WinForms timer and closed, so no test waits on a dialog. Test parallelization
 * is disabled because the simulated site, its states and the captured box texts are all static and
 * shared between tests.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.SDK.Proxy.Central;
using VideoPlusInterface;
using VPlusMilestoneImp;
using WindowsFormsApplication1;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VPlusMilestoneImp.Tests
{
    public class MilestoneProviderTests
    {
        // Cameras of VideoOSSite.xml, the stand-in's site.
        const string Entrance = "c0000000-0000-0000-0000-000000000001", Lobby = "c0000000-0000-0000-0000-000000000002", Yard = "c0000000-0000-0000-0000-000000000006";
        /// <summary>
        /// Texts of the message boxes closed by boxCloser. Provider clears this list before the
        /// plug-in is loaded, so a test sees only the boxes its own provider raised.
        /// </summary>
        static readonly List<string> boxes = new List<string>();
        readonly System.Windows.Forms.Timer boxCloser = new System.Windows.Forms.Timer { Interval = 50 };

        // Loads the plug-in as the program does; message boxes are recorded and closed so none blocks.
        INVRProvider Provider(string user = "admin", string password = "12345", string domain = "", string auth = "Basic")
        {
            // The handler depends on the forms implementation showing MessageBox as a nested
            // MessageBoxForm with a non-public msgbox_text field. Setting DialogResult and closing
            // the form ends the box's modal loop, so the plug-in call that showed the box returns.
            boxCloser.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().FullName == "System.Windows.Forms.MessageBox+MessageBoxForm").ToList())
                {
                    boxes.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                    f.DialogResult = DialogResult.OK;
                    f.Close();
                }
            };
            boxCloser.Start();
            boxes.Clear();
            // RegisterServer only stores the address and credentials; the tests call Login
            // themselves where they need it. The stub's Login succeeds only when the URI authority
            // equals the site's Address attribute and a site user matches the name, password,
            // scheme and domain.
            INVRProvider provider = Program.CreateProviderInstance("Milestone");
            provider.Initialize();
            provider.RegisterServer("127.0.0.1:8080", user, password, domain, auth);
            return provider;
        }

        static bool Linked(INVRProvider provider, string camera)
        {
            // Both flags start true, so the assertion proves the provider wrote false to
            // recording, while a provider that never set linked would still report true.
            bool recording = true, linked = true;
            provider.GetCameraStatus(camera, ref recording, ref linked);
            Assert.False(recording);
            return linked;
        }

        /// <summary>
        /// The third row differs from the second only in its domain, which the stub compares
        /// case-insensitively against the user's Domain attribute. The fourth row fails on its
        /// wrong password alone.
        /// </summary>
        [Theory]
        [InlineData("admin", "12345", "", "Basic", true)]
        [InlineData("operator", "op-pass", "SITE", "Negotiate", true)]
        [InlineData("operator", "op-pass", "OTHER", "Negotiate", false)]
        [InlineData("admin", "wrong", "", "basic", false)]
        public void RegisterServer_Login_Logout_check_the_site_users(string user, string password, string domain, string auth, bool ok)
        {
            INVRProvider provider = Provider(user, password, domain, auth);
            Assert.Equal(ok, provider.Login());
            Assert.Equal(ok, Linked(provider, Entrance));
            // Lobby stays unlinked even after a successful login. The last test links it by
            // setting its status to UnitOk.
            Assert.False(Linked(provider, Lobby));
            Assert.Equal(ok, provider.Logout());
            // Logout returns false when no login succeeded, and afterwards Entrance is reported
            // unlinked again.
            Assert.False(Linked(provider, Entrance));
        }

        [Fact]
        public void FetchCamerasFromServer_maps_cameras_of_XPE_and_XPCORS_recorders()
        {
            INVRProvider provider = Provider();
            provider.FetchCamerasFromServer();
            // The second fetch must neither throw nor add duplicates, since the assertion below
            // still expects exactly five names.
            provider.FetchCamerasFromServer();
            Assert.Equal(new[] { "Entrance", "Lobby", "Parking gate", "Ramp", "Yard" }, provider.CameraNames.Values.OrderBy(n => n));
            // Presets map the preset's Guid string to its name. In the stub, presets are children
            // of their camera.
            Assert.Equal(new Dictionary<string, string> { { "d0000000-0000-0000-0000-000000000001", "Door" }, { "d0000000-0000-0000-0000-000000000002", "Desk" } }, provider.GetCameraPresets(Entrance));
            Assert.False(provider.HasPresets(Lobby));
            // In the stub, microphones are Related items of their camera, not children.
            Assert.True(provider.HasMicrophone(Entrance) && provider.HasMicrophone(Yard));
            Assert.False(provider.HasMicrophone(Lobby));
        }

        [Fact]
        public void VideoPanel_drives_the_viewer_and_its_playback_controller()
        {
            INVRProvider provider = Provider();
            provider.FetchCamerasFromServer();
            var container = new UserControl { Width = 400, Height = 300 };
            IVideoPanel panel = provider.GenerateVideoPanel();
            panel.AssignUserControlContainer(container);
            panel.SetConfiguration(new Dictionary<string, string> { { "liveindicator", "true" } });
            panel.AssignCamera(Entrance);
            // Single() asserts that the panel added exactly one viewer and one audio player to the
            // container.
            var viewer = container.Controls.OfType<ImageViewerControl>().Single();
            var audio = container.Controls.OfType<AudioPlayerControl>().Single();
            ItemState controller = SimulatedSite.State(viewer.PlaybackControllerFQID);
            ItemState camera = SimulatedSite.State(((MilestoneProvider)provider).GetFQID(Entrance).FQID);
            Assert.True(viewer.EnableVisibleLiveIndicator);
            Assert.Equal(Mode.ClientLive, controller.Mode);

            var start = new DateTime(2024, 3, 1, 8, 0, 30, DateTimeKind.Utc);
            panel.Playback(start, 2.0);
            // The sleep lets time pass at speed 2, so Time = start + 2 × elapsed lies strictly
            // after start.
            Thread.Sleep(20);
            Assert.Equal(Mode.ClientPlayback, controller.Mode);
            Assert.Equal(2.0, controller.Speed);
            Assert.True(controller.Time > start);
            panel.Rewind(4.0);
            Assert.Equal(-4.0, controller.Speed);
            panel.Pause();
            Assert.Equal(0, controller.Speed);
            // After Pause the time stands near 08:00:30. NextSequence takes the earliest start
            // after it, 08:10:00, and PreviousSequence then takes the latest start before that,
            // 08:00:00. The starts come from the cameras that the viewer's Connect added to the
            // controller's state.
            panel.NextSequence();
            Assert.Equal(new DateTime(2024, 3, 1, 8, 10, 0, DateTimeKind.Utc), controller.Time);
            panel.PreviousSequence();
            Assert.Equal(new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Utc), controller.Time);
            Assert.True(panel.HasSequence(start));
            // Five minutes later, 08:05:30, is expected to fall inside no sequence of Entrance.
            Assert.False(panel.HasSequence(start.AddMinutes(5)));

            string file = Path.Combine(Path.GetTempPath(), "milestone-snapshot.png");
            Assert.True(panel.SnapShot(file));
            using (var image = new Bitmap(file))
                Assert.Equal(new Size(394, 294), image.Size);

            panel.PTZ_UpLeft();
            panel.PTZ_ZoomIn();
            // UpLeft adds −1 to Pan and +1 to Tilt, and ZoomIn adds +1 to Zoom. All three are kept
            // on the camera's state, not on the controller's.
            Assert.Equal(new[] { -1, 1, 1 }, new[] { camera.Pan, camera.Tilt, camera.Zoom });
            panel.GotoPreset(Entrance, "d0000000-0000-0000-0000-000000000002");
            // The trigger sets the preset name on the state of the preset's parent camera. It
            // follows the PTZ moves because each move clears Preset.
            Assert.Equal("Desk", camera.Preset);

            var red = new Bitmap(8, 8);
            using (Graphics g = Graphics.FromImage(red))
                g.Clear(Color.Red);
            panel.OverlayBitmap(red, DockStyle.Bottom, DockStyle.Right, "7");
            // At scale 1 the 8×8 image docked bottom-right in the 394×294 view covers x 386–393
            // and y 286–293, so pixel (390, 290) is red.
            Assert.Equal(Color.Red.ToArgb(), viewer.GetCurrentDisplayedImageAsBitmap().GetPixel(390, 290).ToArgb());
            panel.RemoveOverlay("7");
            Assert.NotEqual(Color.Red.ToArgb(), viewer.GetCurrentDisplayedImageAsBitmap().GetPixel(390, 290).ToArgb());

            panel.Mute(false);
            panel.SetVolume(0.5f);
            // The audio player follows the panel into playback mode, and 0.5f converts exactly to
            // the double 0.5.
            Assert.Equal(Mode.ClientPlayback, audio.Mode);
            Assert.Equal(0.5, audio.Volume);

            panel.AssignCamera(Lobby);
            // Reassigning a camera disposes the old viewer and audio player and closes the audio.
            // Lobby has no microphone, so no new player is added.
            Assert.True(viewer.IsDisposed && audio.IsDisposed && !audio.Connected);
            Assert.Empty(container.Controls.OfType<AudioPlayerControl>());
            Assert.False(panel.HasSequence(start));
            Assert.Empty(boxes);
            panel.AssignCamera("unknown");
            // An unknown camera id raises a single message box whose text starts with this prefix.
            Assert.StartsWith("MilestonePL::AssignCAmera::", boxes.Single());
        }

        [Fact]
        public void Recording_commands_and_device_events_reach_camera_and_status()
        {
            INVRProvider provider = Provider();
            // The stub's Central.Open connects only while some login holds, so device events need
            // this login.
            provider.Login();
            provider.FetchCamerasFromServer();
            var events = new List<string>();
            // Each event is recorded as the camera id followed by the status text the provider
            // reports.
            provider.CameraEvent += (sender, time, id, status) => events.Add(id + " " + status);
            ItemState camera = SimulatedSite.State(((MilestoneProvider)provider).GetFQID(Entrance).FQID);
            provider.StartRecording(Entrance);
            Assert.True(camera.Recording);
            provider.StopRecording(Entrance);
            Assert.False(camera.Recording);

            // SetDeviceStatus raises StatusChanged synchronously, so the provider has seen the
            // change before the next line runs.
            SimulatedSite.SetDeviceStatus(new Guid(Entrance), DeviceStatus.CameraNotResponding);
            Assert.False(Linked(provider, Entrance));
            SimulatedSite.SetDeviceStatus(new Guid(Entrance), DeviceStatus.MotionDetected);
            SimulatedSite.SetDeviceStatus(new Guid(Lobby), DeviceStatus.UnitOk);
            Assert.True(Linked(provider, Lobby));
            // Only the loss and the return of the signal produce events: the change to
            // MotionDetected adds no entry.
            Assert.Equal(new[] { Entrance + " SIGNAL STOP", Lobby + " SIGNAL START" }, events);
            // A camera in MotionDetected still counts as linked.
            Assert.True(Linked(provider, Entrance));
        }
    }
}
