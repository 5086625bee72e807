using System;
using System.Collections.Generic;

namespace VideoPlusInterface
{
    /// <summary>
    /// Raised by a provider when a camera's state changes, e.g. "RECORD START" or "SIGNAL STOP".
    /// </summary>
    public delegate void CameraEventDelegate(object sender, DateTime time, string cameraID, string eventStatus);

    /// <summary>
    /// The contract a VPlus&lt;Company&gt;Imp.dll plug-in implements for one video recorder system.
    /// </summary>
    public interface INVRProvider
    {
        event CameraEventDelegate CameraEvent;
        void Initialize();
        void SetConfiguration(Dictionary<string, string> configuration);
        void RegisterServer(string IPAddress, string User, string Password, string Domain, string Authentication);
        bool Login();
        bool Logout();
        IVideoPanel GenerateVideoPanel();
        void FetchCamerasFromServer();
        Dictionary<string, string> CameraNames { get; }
        Dictionary<string, string> GetCameraPresets(string cameraID);
        bool HasPresets(string CameraID);
        bool HasMicrophone(string camera);
        void StartRecording(string camera);
        void StopRecording(string camera);
        void GetCameraStatus(string cameraID, ref bool recordingState, ref bool connectionState);
    }
}
