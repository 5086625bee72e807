/*
 * Connects to a Milestone video system through the VideoOS.Platform SDK behind the INVRProvider
 * interface. The expected call order is Initialize, RegisterServer, Login, then
 * FetchCamerasFromServer before any lookup by camera ID. Login opens a Central connection. Its
 * device events update each camera's link state in camerasStatus and raise CameraEvent.
 * FetchCamerasFromServer walks the configuration tree and fills the camera, name, microphone and
 * preset maps that the lookup, recording and preset methods read. Logout closes Central and
 * empties the status map.
 */
using System.Collections.Generic;
using System.Net;
using VideoPlusInterface;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;
using System;
using System.Linq;
using System.Reflection;
using VideoOS.Platform.SDK.Proxy.Central;
using VideoOS.Platform.Login;
using System.Diagnostics;
using DebuggerSupport;
using log4net;

namespace VPlusMilestoneImp
{
    public class MilestoneProvider : INVRProvider
    {
        
        /// <summary>
        /// Camera Items keyed by FQID.ObjectId as a string. FindAllCameras fills this map and
        /// nothing clears it, so entries accumulate across fetches.
        /// </summary>
        private Dictionary<string, Item> allCameras = new Dictionary<string, Item>();        
        /// <summary>
        /// Same keys as allCameras, mapped to each camera's display name, and exposed through
        /// CameraNames.
        /// </summary>
        private Dictionary<string, string> cameraNames = new Dictionary<string, string>();
        /// <summary>
        /// Camera ObjectId string mapped to its related microphone Item. When a camera has several
        /// related microphones, the last one found is kept.
        /// </summary>
        public Dictionary<string, Item> microphoneID = new Dictionary<string, Item>();
        /// <summary>
        /// Camera ObjectId string mapped to that camera's presets: preset ObjectIdString to the
        /// pair (preset name, preset FQID). Only cameras that have child items get an entry.
        /// </summary>
        private Dictionary<string, Dictionary<string, KeyValuePair<string, FQID>>> CameraPresets = new Dictionary<string,Dictionary<string,KeyValuePair<string,FQID>>>();
        /// <summary>
        /// Link state per Central device guid string. InitCentral fills it, device events update it
        /// and Logout empties it.
        /// </summary>
        private Dictionary<string, CameraStatus> camerasStatus = new Dictionary<string, CameraStatus>();
        private class CameraStatus
        {
            public string cameraID;
            public bool recording;
            public bool linked;
           
            public CameraStatus(string id, bool record, bool link)
            {                
                linked = link;
                recording= record;
                cameraID = id;
            }
        }
        private string hostManagementService;
        private Uri myURI;
        /// <summary>
        /// Reassigned for each camera with children in FindAllCameras, so after a fetch it refers
        /// to the preset map of the last such camera.
        /// </summary>
        private Dictionary<string, KeyValuePair<string, FQID>> myCameraPresets;
        private Central _central;
        private string ServerName;

        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Raised from _central_DeviceEvent with the event time, the camera guid and "SIGNAL START"
        /// or "SIGNAL STOP".
        /// </summary>
        public event CameraEventDelegate CameraEvent;

        public void Initialize()
        {
            log.Info("MilestoneProvider Initialze called,");
            // Sets up the SDK environment that RegisterServer and Login then call into.
            VideoOS.Platform.SDK.Environment.Initialize();
            log.Info("MilestoneProvider Initialzed");
        }

        public void SetConfiguration(Dictionary<string, string> configuration)
        {
           
        }

        private object PlaybackTimeChangedHandler(Message message, FQID dest, FQID sender)
        {
            DateTime currentServerTime = (DateTime)message.Data;

            if(sender.Kind == Kind.PlaybackController)
            {
                
            }
          
            return null;
        }

        public void RegisterServer(string IPAddress, string User, string Password, string Domain, string Authentication)
        {
            hostManagementService = "http://" + IPAddress;
            if (!hostManagementService.StartsWith("http://"))
            {
                hostManagementService = "http://" + hostManagementService;
            }
            // Login and Logout use this URI to address the same server.
            myURI = new Uri(hostManagementService);
            // Authentication must not be null, because ToLower is called on it. "basic" in any
            // case selects a Basic credential cache; any other value uses network credentials with
            // the given domain.
            if (Authentication.ToLower() == "basic")
            {
                CredentialCache myCache = VideoOS.Platform.Login.Util.BuildCredentialCache(myURI, User, Password, "Basic");
                VideoOS.Platform.SDK.Environment.AddServer(myURI, myCache, false);
            }
            else
            {
                NetworkCredential networkCredential = new NetworkCredential(User, Password, Domain);
                VideoOS.Platform.SDK.Environment.AddServer(myURI, networkCredential, false);
            }
        }

        public bool Login()
        {
            try
            {
                // Any exception from the SDK login or the settings lookup is caught below and
                // reported as false.
                VideoOS.Platform.SDK.Environment.Login(myURI, false);
                LoginSettings Settings = VideoOS.Platform.Login.LoginSettingsCache.GetLoginSettings(hostManagementService);

                bool Success = VideoOS.Platform.SDK.Environment.IsLoggedIn(myURI);
                if (Success)
                {
                    _central = new Central(EnvironmentManager.Instance.MasterSite.ServerId, 1237);
                    InitCentral();
                }
                return Success;
            }
            catch (Exception)
            {                
                return false;
            }
        }
     
        private void InitCentral()
        {
            // Handlers are attached before Open, so events raised while connecting reach them. The
            // interval is 0 while wiring and is set to 1 just before Open.
            _central.SystemInfoUpdateInterval = 0;
            _central.SystemStatusUpdated += new Central.SystemStatusEventHandler(_central_SystemStatusUpdated);
            _central.ConnectionStateChanged += new ConnectionStateChangedEventHandler(_central_ConnectionStateChanged);
            _central.DeviceEvent += new Central.DeviceEventHandler(_central_DeviceEvent);
            _central.CameraStatisticsUpdated += new Central.CameraStatisticsEventHandler(_central_CameraStatisticsUpdated);
            _central.SystemInfoUpdateInterval = 1;
            _central.Open();
            // Initial statuses are loaded only when Central is connected. Otherwise
            // camerasStatus stays empty and GetCameraStatus reports false for every camera.
            if (_central.ConnectionState == ConnectionState.Connected)
            {
                foreach (Central.CentralDevice CD in _central.Devices)
                {
                    string v = "InitialStatus";
                    // Only cameras are tracked. They start as not recording, and as linked unless
                    // the camera is not responding.
                    if (CD.DeviceType == DeviceType.Camera)
                    {
                        bool linked;
                        if (CD.DeviceStatus == DeviceStatus.CameraNotResponding)
                        {
                            linked = false;
                        }
                        else
                        {
                            linked = true;
                        }
                        // Add throws on a guid that is already present; inside Login that surfaces
                        // as a false result.
                        camerasStatus.Add(CD.guid.ToString(), new CameraStatus(CD.guid.ToString(), false, linked));
                        v += CD.Name;
                        log.Debug(v);
                    }
                }               
            }
        }

        void _central_CameraStatisticsUpdated(object sender, Central.CameraStatisticsEventArgs e)
        {
        }

        void _central_DeviceEvent(object sender, Central.DeviceEventArgs e)
        {
            string Device_Status = e.Status.ToString();
            string CameraID = e.Device.guid;
            log.Debug("_central_DeviceEvent:: " + e.Time + " " + CameraID + " " + Device_Status);
            string UEventStatus = "";
            // With no CameraEvent subscriber the event is only logged, and camerasStatus is not
            // updated either.
            if (CameraEvent != null)
            {
               // Matching uses the lowercased enum name. For example, CameraNotResponding becomes
               // "cameranotresponding" and raises SIGNAL STOP.
               switch (Device_Status.ToLower())
                {
                    // Motion marks the camera as linked again but raises no event.
                    case "motiondetected":
                        if (camerasStatus.ContainsKey(CameraID))
                        {
                            camerasStatus[CameraID].linked = true;
                        }
                       break;
                   case "cameranotresponding":
                        UEventStatus = "SIGNAL STOP";
                        if (camerasStatus.ContainsKey(CameraID))
                            camerasStatus[CameraID].linked = false;
                        break;
                    case "unitok":
                        UEventStatus = "SIGNAL START";
                        if (camerasStatus.ContainsKey(CameraID))
                            camerasStatus[CameraID].linked = true;
                        break;
                    default:
                        break;
               }
               // Statuses not listed leave UEventStatus empty and raise nothing. For an unknown
               // camera ID the status map is unchanged, but the event is still raised.
               if (UEventStatus != "")
                    CameraEvent.Invoke(this, e.Time, CameraID, UEventStatus);
            }
        }

        void _central_ConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            string Con_Status = e.ConnectionState.ToString();
        }

        void _central_SystemStatusUpdated(object sender, Central.SystemStatusEventArgs e)
        {
            return;
        }

        public bool Logout()
        {
            try
            {
                _central.Close();
                // Clearing here lets the next Login rebuild statuses with Add without hitting
                // duplicate keys.
                camerasStatus.Clear();
                VideoOS.Platform.SDK.Environment.Logout(myURI);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }        

        public IVideoPanel GenerateVideoPanel()
        {
            // Each call creates a new panel bound to this provider.
            return new MileStonePL(this);
        }

        /// <summary>
        /// Fetch Cameras from milestone server and create 
        /// Cammera ID-> Item mapping
        /// </summary>
        public void FetchCamerasFromServer()
        {
            //get all full hierarchy cameras from milestone
            List<Item> my_camera_list = Configuration.Instance.GetItemsByKind(Kind.Camera, ItemHierarchy.SystemDefined);
            // With no camera items nothing is fetched, and all maps stay as they were.
            if (my_camera_list.Count > 0)
            {

                // Only the first top-level camera item is walked. Its direct children of
                // Kind.Server with ServerType "XPE" or "XPCORS" are taken as recorders.
                Item item = Configuration.Instance.GetItemsByKind(Kind.Camera, ItemHierarchy.SystemDefined)[0];
                List<Item> children = item.GetChildren();
                List<Item> Recorder_items = new List<Item>();
                foreach (Item recorder in children)
                {
                    if (recorder.FQID.Kind == Kind.Server)
                    {
                        if ((recorder.FQID.ServerId.ServerType == "XPE") || (recorder.FQID.ServerId.ServerType == "XPCORS"))
                        {
                            Recorder_items.Add(recorder);
                        }
                    }
                }

                List<Item> Recorder_cameras;
                // Each recorder's subtree is scanned with that recorder's own server ID.
                // ServerName ends up holding the name of the last recorder in the list.
                foreach (Item recorder in Recorder_items)
                {
                    Recorder_cameras = recorder.GetChildren();
                    FindAllCameras(Recorder_cameras, recorder.FQID.ServerId.Id);
                    int len = allCameras.Count;
                    ServerName = recorder.Name;
                }

            }
            
        }

        // returns the ID/Name map for all cameras of server
        public Dictionary<string, string> CameraNames
        {            
            get
            {
                return cameraNames;
            }
        }

        // return a Item (Milestone Item, matching the camera ID
        public Item GetFQID(string CameraName)
        {
            // Throws KeyNotFoundException for an ID that FetchCamerasFromServer did not collect.
            // StartRecording and StopRecording both rely on this lookup.
            return allCameras[CameraName];
        }

        // builds a map based on all available cameras->Item mapping
        private void FindAllCameras(List<Item> items, Guid recorderGuid)
        {
                              
            foreach (Item tmpItem in items)
            {
                // An item counts as a camera only if it sits directly under the recorder being
                // scanned (ParentId matches) and is not itself a folder.
                if ((tmpItem.FQID.Kind == Kind.Camera) && (tmpItem.FQID.ParentId == recorderGuid) && (tmpItem.FQID.FolderType == FolderType.No))
                {                    
                    // A camera reached again, for example through another folder or a repeated
                    // fetch, is skipped. This also keeps CameraPresets.Add below from meeting a
                    // duplicate key.
                    if (!allCameras.ContainsKey(tmpItem.FQID.ObjectId.ToString()))
                    {                        
                        allCameras[tmpItem.FQID.ObjectId.ToString()] = tmpItem;                        
                        cameraNames[tmpItem.FQID.ObjectId.ToString()] = tmpItem.Name;
                        if (tmpItem.HasRelated== HasRelated.Yes )
                        {
                            List<Item> RelatedItems = tmpItem.GetRelated();
                            foreach (Item relatedItem in RelatedItems)
                            {
                                if (relatedItem.FQID.Kind == Kind.Microphone)
                                {
                                    microphoneID[tmpItem.FQID.ObjectId.ToString()] = relatedItem;
                                }
                            }
                        }
                        // A camera's child items are treated as its presets. A duplicate preset ID
                        // within one camera makes Add throw.
                        if (tmpItem.HasChildren == HasChildren.Yes)
                        {
                            myCameraPresets = new Dictionary<string, KeyValuePair<string, FQID>>();
                            List<Item> Cam_child = tmpItem.GetChildren();
                            foreach (Item preset in Cam_child)
                            {
                                string presetnumber = preset.FQID.ObjectIdString;
                                KeyValuePair<string, FQID> mypreset = new KeyValuePair<string, FQID>(preset.Name, preset.FQID);
                                myCameraPresets.Add(presetnumber, mypreset);
                            }
                            CameraPresets.Add(tmpItem.FQID.ObjectId.ToString() , myCameraPresets);
                        }
                      
                        
                        Console.WriteLine("    -> having Camera {0} ", tmpItem.FQID.ObjectId);
                        Console.WriteLine("                     {0}", tmpItem.Name);
                    }
                    
                }
                else
                {
                    // Folders are searched recursively with the same recorder guid. Non-folder
                    // items that are not matching cameras are ignored.
                    if (tmpItem.FQID.FolderType != FolderType.No)
                    {
                        FindAllCameras(tmpItem.GetChildren(), recorderGuid);
                    }
                }

            }

        }

        public FQID GetPresetFQID(string cameraID, string presetID)
        {
            Dictionary<string, KeyValuePair<string, FQID>> PresetMap=null;
            // Returns null when the camera has no presets or when the preset ID is unknown.
            if (CameraPresets.ContainsKey(cameraID))
            {
                PresetMap = CameraPresets[cameraID];
                if (PresetMap.ContainsKey(presetID))
                {
                    return PresetMap[presetID].Value;  //returns the FQID
                }
                else return null;
            }
            else
                return null;
        }
        /// <summary>
        /// Returns PresetID,PresetName
        /// </summary>
        /// <param name="cameraID"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetCameraPresets(string cameraID)
        {
            Dictionary<string, string> PresetList =new Dictionary<string,string>();
            // Indexes directly, so a camera without presets throws KeyNotFoundException; callers
            // check HasPresets first. Each call returns a new ID-to-name map.
            Dictionary<string, KeyValuePair<string, FQID>> Cam_Preset = CameraPresets[cameraID];
            foreach (KeyValuePair<string,KeyValuePair<string ,FQID>> Preset in Cam_Preset)
            {
                string PresetID = Preset.Key;
                KeyValuePair<string, FQID> pdata = Preset.Value;
                string PresetName = pdata.Key;
                PresetList.Add(PresetID, PresetName);
            }
            return PresetList;
        }

        public bool HasPresets(string CameraID)
        {
            // True only for cameras that had child items during the fetch.
            if (CameraPresets.ContainsKey(CameraID))
                return true;
            else return false;
        }
        public bool HasMicrophone(string cameraID)
        {
            
            if (microphoneID.ContainsKey(cameraID))
            {
                return true;
            }
            return false;
        }


        public void StartRecording(string CameraID)
        {
            // An unknown ID throws from GetFQID before any message is sent.
            Item AcuItem = GetFQID(CameraID);
            EnvironmentManager.Instance.SendMessage(new Message(VideoOS.Platform.Messaging.MessageId.Control.StartRecordingCommand), AcuItem.FQID);
        }

        public void StopRecording(string CameraID)
        {

            Item AcuItem = GetFQID(CameraID);
            EnvironmentManager.Instance.SendMessage(new Message(VideoOS.Platform.Messaging.MessageId.Control.StopRecordingCommand), AcuItem.FQID);
        }

        /// <summary>
        /// status takes the link state from camerasStatus and is false for unknown IDs. record is
        /// always set to false here.
        /// </summary>
        public void GetCameraStatus(string cameraID, ref bool record, ref bool status)
        {
            if (camerasStatus.ContainsKey(cameraID))
            {
                CameraStatus mystatus = camerasStatus[cameraID];
                status = mystatus.linked;
            }
            else
            {
                status = false;
            }
            record = false;
        }
    }
}
