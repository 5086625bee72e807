/*
 * Drives a network video recorder through the CHCNetSDK native calls and exposes it as an
 * INVRProvider with a camera list, channel status, recording control, presets and a video panel.
 * The expected order is Initialize, then optionally SetConfiguration, then RegisterServer to store
 * address and credentials, then Login, which yields the m_lUserID session handle every later SDK
 * call uses. FetchCamerasFromServer fills cameraNames from the device info and the IP channel
 * configuration, then starts a timer that polls the device work state. Each poll compares channel
 * states with the cached camerasStatus and raises CameraEvent on changes, while GetCameraStatus
 * reads that cache.
 */
using System;
using System.Collections.Generic;
using VideoPlusInterface;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using PreviewDemo;
using System.Timers;
using log4net;
using System.Reflection;

namespace VideoPlusStubImp
{
    public class CompanyProvider : INVRProvider
    {
        private string m_IPAddress;
        private string m_User;
        private string m_Password;
        private string m_Domain;
        private string m_Authentication;
        private static readonly ILog log =
          LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Maps a channel number as a string to a display name: "CameraN" for analog channels and
        /// the IPv4 address for enabled IP channels.
        /// </summary>
        private Dictionary<string, string> cameraNames = new Dictionary<string, string>();

        #region 海康参数变量
        /// <summary>
        /// A value of -1 means no session; Login overwrites it with the SDK handle, which is
        /// negative on failure, and the recording actions only call the SDK when it is above -1.
        /// </summary>
        public int m_lUserID = -1;

        /// <summary>
        /// Filled by reference during Login; FetchCamerasFromServer reads byChanNum and byIPChanNum
        /// from it.
        /// </summary>
        public CHCNetSDK.NET_DVR_DEVICEINFO_V30 m_struDeviceInfo;
        /// <summary>
        /// Marshalled into an unmanaged buffer for the IP configuration query and read back from it
        /// on success.
        /// </summary>
        private CHCNetSDK.NET_DVR_IPPARACFG m_struIpParCfg;
        private CHCNetSDK.NET_DVR_DECODERCFG_V30 m_struDecoderCfg;
        private CHCNetSDK.NET_DVR_PTZ_POSITION lpPTZPosition;
        #endregion
        public void Initialize()
        {
            do
            {
                CHCNetSDK.NET_DVR_Init();
                bool result = CHCNetSDK.NET_DVR_SetConnectTime(75000, 5);
            } while (false);
        }

        /// <summary>
        /// Runs on the finalizer thread whenever the garbage collector collects the instance, and
        /// releases the SDK at that point.
        /// </summary>
        ~CompanyProvider()
        {
            CHCNetSDK.NET_DVR_Cleanup();
        }

        /// <summary>
        /// Null until SetConfiguration runs; keys are looked up in lower case, e.g.
        /// "camerasstatuspollingfrequency".
        /// </summary>
        Dictionary<string, string> settings = null;
        public void SetConfiguration(Dictionary<string, string> configuration)
        {
            settings = configuration;
        }
        public void RegisterServer(string IPAddress, string User, string Password, string Domain, string Authentication)
        {

            // An "host:port" string is split at the first colon. Without a colon the port stays 0,
            // and a port outside 0-65535 throws.
            int index = IPAddress.IndexOf(":");
            if (index > 0)
            {
                m_IPAddress = IPAddress.Substring(0, index);
                m_port = Convert.ToUInt16(IPAddress.Substring(index + 1));
            }
            else
            {
                m_IPAddress = IPAddress;
            }

            m_User = User;
            m_Password = Password;
            m_Domain = Domain;
            m_Authentication = Authentication;

        }

        /// <summary>
        /// Passed to the SDK login as is; it stays 0 when RegisterServer saw no port.
        /// </summary>
        private int m_port = 0;
        public bool Login()
        {
            bool result;
            uint dwReturned;

            try
            {
                // The session handle and the success flag come from the same call; a negative
                // handle means the login failed.
                m_lUserID = CHCNetSDK.NET_DVR_Login_V30(m_IPAddress, m_port, m_User, m_Password, ref m_struDeviceInfo);
                result = m_lUserID >= 0;//登录成功返回真
                dwReturned = CHCNetSDK.NET_DVR_GetLastError();//获得错误代码
            }
            catch (Exception ex)
            {
                dwReturned = CHCNetSDK.NET_DVR_GetLastError();
                result = false;
            }
            return result;
        }
        public bool Logout()
        {
            bool result;
            try
            {
                // Uses whatever handle is current; m_lUserID keeps its value after logout.
                result = CHCNetSDK.NET_DVR_Logout_V30(m_lUserID);
                //登出成功返回true，否则返回false
            }
            catch (Exception ex)
            {
                result = false;
            }
            return result;
        }

        public event CameraEventDelegate CameraEvent;

        /// <summary>
        /// Generates and returns a control that implements the pull provider interface.
        /// </summary>
        /// <returns></returns>
        public IVideoPanel GenerateVideoPanel()
        {
            return new CompanyVideoPanel(this);
        }

        public void FetchCamerasFromServer()
        {
            //Fetch all the cameras and their names        

            uint dwReturned;
            // One unmanaged buffer sized to the managed struct; it is freed at the end on both
            // branches.
            uint dwSize = (uint)Marshal.SizeOf(m_struIpParCfg);

            IntPtr ptrIpParCfg = Marshal.AllocHGlobal((Int32)dwSize);
            Marshal.StructureToPtr(m_struIpParCfg, ptrIpParCfg, false);

            dwReturned = 0;
            int i = 0;//通道
            cameraNames.Clear();

            if (m_struDeviceInfo.byChanNum > 0)//模拟通道
            {
                // With byChanNum 4 this adds keys "1" to "4" named "Camera1" to "Camera4".
                for (int j = 0; j < m_struDeviceInfo.byChanNum; j++)
                {
                    string m_chan = string.Format("Camera" + (j + 1));
                    cameraNames.Add((j + 1) + "", m_chan);
                }
            }
            //获取IP设备资源
            if (!(m_struDeviceInfo.byIPChanNum >= 0 &&
                  CHCNetSDK.NET_DVR_GetDVRConfig(m_lUserID, CHCNetSDK.NET_DVR_GET_IPPARACFG, i, ptrIpParCfg, dwSize, ref dwReturned)))
            {
                ;
            }
            else
            {
                // Only reached when the IP configuration query succeeded, so the buffer now holds
                // device data.
                m_struIpParCfg = (CHCNetSDK.NET_DVR_IPPARACFG)Marshal.PtrToStructure(ptrIpParCfg, typeof(CHCNetSDK.NET_DVR_IPPARACFG));
                for (int j = 0; j < CHCNetSDK.MAX_IP_DEVICE; j++)
                {
                    string rec = m_struIpParCfg.struIPDevInfo[j].struIP.sIpV4;
                    // Only enabled slots are listed; slot j = 0 gets key 1 + MAX_ANALOG_CHANNUM,
                    // following the analog numbering.
                    if (m_struIpParCfg.struIPDevInfo[j].dwEnable == 1)
                        cameraNames.Add((j + 1 + CHCNetSDK.MAX_ANALOG_CHANNUM) + "", rec);

                    //解码器参数
                    dwSize = (uint)Marshal.SizeOf(m_struDecoderCfg);

                    // The decoder config is requested for every IP slot, enabled or not, with a
                    // buffer allocated and freed within each iteration; m_struDecoderCfg keeps
                    // only the last slot's result.
                    IntPtr ptrDecoderCfg = Marshal.AllocHGlobal((Int32)dwSize);
                    Marshal.StructureToPtr(m_struDecoderCfg, ptrDecoderCfg, false);

                    dwReturned = 0;
                    i = CHCNetSDK.MAX_ANALOG_CHANNUM + 1 + j;
                    bool test = CHCNetSDK.NET_DVR_GetDVRConfig(m_lUserID, CHCNetSDK.NET_DVR_GET_DECODERCFG_V30, i, ptrDecoderCfg, dwSize, ref dwReturned);
                    uint lastError = CHCNetSDK.NET_DVR_GetLastError();
                    m_struDecoderCfg = (CHCNetSDK.NET_DVR_DECODERCFG_V30)Marshal.PtrToStructure(ptrDecoderCfg, typeof(CHCNetSDK.NET_DVR_DECODERCFG_V30));
                    Marshal.FreeHGlobal(ptrDecoderCfg);


                }
                // The first update adds a baseline entry for each listed channel without raising
                // events, so later ticks have something to compare against.
                UpdateCamerasStatus();
                // The handler is detached first, so calling FetchCamerasFromServer more than once
                // still polls once per tick.
                stateTimer.Elapsed -= new ElapsedEventHandler(stateTimer_Elapsed);
                stateTimer.Elapsed += new ElapsedEventHandler(stateTimer_Elapsed);
                // Defaults to 1000 ms; a configured value that is not a number makes
                // Convert.ToInt64 throw, and the timer rejects an interval of zero or less.
                Int64 cameraPollTimer = 1000;
                if (settings != null && settings.ContainsKey("CamerasStatusPollingFrequency".ToLower()))
                    cameraPollTimer = Convert.ToInt64(settings["CamerasStatusPollingFrequency".ToLower()]);
                stateTimer.Interval = cameraPollTimer;
                stateTimer.Enabled = true;
            }
            Marshal.FreeHGlobal(ptrIpParCfg);
        }

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so status updates and
        /// CameraEvent handlers run off the UI thread.
        /// </summary>
        System.Timers.Timer stateTimer = new System.Timers.Timer();
        void stateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            UpdateCamerasStatus();
        }

        Dictionary<string, CameraStatus> camerasStatus = new Dictionary<string, CameraStatus>();

        class CameraStatus
        {
            public int cameraID;
            public bool recording;
            public bool linked;
            /// <summary>
            /// The byte codes map as: signal 0 means linked, record 1 means recording; any other
            /// value means false.
            /// </summary>
            public CameraStatus(int id, byte record, byte link)
            {
                if (link == 0)
                    linked = true;
                else
                    linked = false;

                if (record == 1)
                    recording = true;
                else
                    recording = false;
                cameraID = id;
            }
        }
        private void UpdateCamerasStatus()
        {
            // The timer is disabled around the SDK query so a slow call cannot overlap the next
            // tick; re-enabling restarts the interval.
            stateTimer.Enabled = false;
            bool b;
            CHCNetSDK.NET_DVR_WORKSTATE_V30 WorkStat = new CHCNetSDK.NET_DVR_WORKSTATE_V30();
            b = CHCNetSDK.NET_DVR_GetDVRWorkState_V30(m_lUserID, ref WorkStat);
            // A failed query has no channel states; the last known status stays.
            if (b)
                UpdateCameraStatus(WorkStat.struChanStatic);
            stateTimer.Enabled = true;

        }

        private void UpdateCameraStatus(CHCNetSDK.NET_DVR_CHANNELSTATE_V30[] myChannels)
        {
            // Status slot i holds channel i+1 and gets key (i+1), the key format used for the
            // analog cameras ("1".."byChanNum") and the enabled IP cameras (from "33") in
            // FetchCamerasFromServer.
            // Walks every slot and keeps those of the listed cameras.
            for (Int16 i = 0; i < myChannels.Length; i++)
            {
                string cameraID = (i + 1).ToString();
                // Channels the device reports but that were not listed in cameraNames are neither
                // cached nor reported.
                if (!cameraNames.ContainsKey(cameraID)) continue;
                bool recordBefore = false;
                bool linkBefore = false;
                if (camerasStatus.ContainsKey(cameraID))
                {
                    CameraStatus status = camerasStatus[cameraID];
                    // Changes are only detected while a handler is attached; without one the cache
                    // is still updated, silently.
                    if (CameraEvent != null)
                    {
                        // For example, a cached recording of false and byRecordStatic 1 set
                        // recordBefore, which later raises "RECORD START".
                        if (status.recording != (myChannels[i].byRecordStatic == 1))
                            recordBefore = true;
                        if (status.linked != (myChannels[i].bySignalStatic == 0))
                            linkBefore = true;
                    }
                    status.linked = myChannels[i].bySignalStatic == 0;
                    status.recording = myChannels[i].byRecordStatic == 1;
                    // CameraStatus is a class, so the fields above already changed the cached
                    // object; this reassignment keeps the same reference.
                    camerasStatus[cameraID] = status;

                    // Events fire after the cache is updated, so a handler calling GetCameraStatus
                    // sees the new state.
                    if (recordBefore)
                        CameraEvent(this, System.DateTime.Now, cameraID, "RECORD " + (status.recording ? "START" : "STOP"));
                    if (linkBefore)
                        CameraEvent(this, System.DateTime.Now, cameraID, "SIGNAL " + (status.linked ? "START" : "STOP"));
                }
                else
                {
                    // The stored cameraID is the slot index i, not the dictionary key (i + 1).
                    camerasStatus.Add(cameraID, new CameraStatus(i, myChannels[i].byRecordStatic, myChannels[i].bySignalStatic));
                }
            }
        }
        #region Provider retrieval functions
        public Dictionary<string, string> CameraNames
        {
            get { return cameraNames; }
        }
        /// <summary>
        /// The same 16 presets, keyed and named "1" to "16", are returned for any camera id.
        /// </summary>
        public Dictionary<string, string> GetCameraPresets(string cameraID)
        {
            Dictionary<string, string> presets = new Dictionary<string, string>();
            for (int i = 1; i < 17; i++)
            {
                presets.Add(i.ToString(), i.ToString());
            }
            return presets;
        }
        public bool HasPresets(string CameraID)
        {
            return true;
        }
        #endregion

        #region Actions


        public void StopRecording(string camera)
        {
            // The camera id is the SDK channel, as in the status keys and the video panel.
            // Convert.ToInt16 throws on non-numeric input or values outside the Int16 range.
            int channelID = Convert.ToInt16(camera);
            var wintype = 0;
            bool bSuccess = false;

            // The SDK call is skipped before a successful login, and its result is not passed on.
            if (m_lUserID > -1)
                bSuccess = CHCNetSDK.NET_DVR_StopDVRRecord(m_lUserID, channelID);
        }
        public void StartRecording(string camera)
        {
            int channelID = Convert.ToInt16(camera);
            var wintype = 0;
            bool bSuccess = false;

            // wintype 0 is passed as the third SDK argument for every camera.
            if (m_lUserID > -1)
                bSuccess = CHCNetSDK.NET_DVR_StartDVRRecord(m_lUserID, channelID, wintype);
        }
        public bool HasMicrophone(string camera)
        {
            return true;
        }

        public void SetVolume(float value)
        {

        }
        public void Mute(bool toMute)
        {
        }
        #endregion

        /// <summary>
        /// The ref arguments are left untouched for a camera with no cached status, so the caller's
        /// initial values act as the default.
        /// </summary>
        public void GetCameraStatus(string cameraID, ref bool recordingState, ref bool connectionState)
        {
            if (camerasStatus.ContainsKey(cameraID))
            {
                CameraStatus st;
                st = camerasStatus[cameraID];
                recordingState = st.recording;
                connectionState = st.linked;
            }
        }
    }
}
