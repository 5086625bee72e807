/*
 * Declares what a host can ask of one video view: attach it to a container control, pick a camera,
 * switch between live and recorded playback and step through recorded sequences. It can also steer
 * a PTZ camera, lay bitmap overlays on the picture and control audio. Its events report selection,
 * double-clicks, hovering over an overlay and the end of a recording.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace VideoPlusInterface
{
    /// <summary>
    /// One video view of a provider, drawn inside the container control it is given.
    /// </summary>
    public interface IVideoPanel
    {
        event EventHandler PanelSelected;
        event EventHandler PanelDoubleClick;
        event EventHandler MouseOverPictureOverlay;
        event EventHandler EndOfRecording;

        void AssignUserControlContainer(Control fatherControl);
        void SetConfiguration(Dictionary<string, string> configuration);
        void AssignCamera(string CameraName);
        string GetPlaybackID();
        void Close();
        void ResizeVideoScreen();

        void Live();
        void Playback(double speed);
        void Playback(DateTime startTime, double speed);
        bool PlayNextClosest(DateTime startTime);
        void Snapshot(DateTime startTime);
        bool SnapShot(string fullFilenamePath);
        void Pause();
        void Rewind(double speed);
        void NextSequence();
        void PreviousSequence();
        bool HasSequence(DateTime time);
        /// <summary>
        /// Results come back through ref parameters, so callers must pass variables that are
        /// already assigned.
        /// </summary>
        void GetRewindValues(ref double defaultValue, ref double maxRewind);
        void GetForwardValues(ref double defaultValue, ref double max);
        double IncreaseRewindSpeed(double currentSpeed);
        double IncreaseForwardSpeed(double currentSpeed);

        void PTZ_Up();
        void PTZ_Down();
        void PTZ_Left();
        void PTZ_Right();
        void PTZ_UpLeft();
        void PTZ_UpRight();
        void PTZ_DownLeft();
        void PTZ_DownRight();
        void PTZ_ZoomIn();
        void PTZ_ZoomOut();
        void GotoPreset(string CameraID, string PresetID);

        /// <summary>
        /// overlayID is the handle that RemoveOverlay later takes; RemoveOverlays takes no ID.
        /// </summary>
        void OverlayBitmap(Bitmap bitmap, DockStyle VerticalDock, DockStyle horizonalDoc, string overlayID);
        void RemoveOverlay(string overlayID);
        void RemoveOverlays();

        void Mute(bool shouldMute);
        void SetVolume(float volume);
    }
}
