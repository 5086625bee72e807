using System;
using System.Collections.Generic;
using DocumentTask;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// One access or alarm event as read from a grid row, or a live request from a tile's menu.
    /// </summary>
    public class EventFields
    {
        public EventType EventType;
        public EventSourceType EventSource;
        public string EventName;
        public string Cardholder_FirstName;
        public string Cardholder_LastName;
        public string Reader_Name;
        public string PhotoFilename;
        public DateTime EventDate;
        public int TrnType;
        public int CardholderID;
        public string AlarmName;
        public string InputName;
        public DateTime AlarmDate;
        public List<string> CameraUniqueID = new List<string>();
        public string PTZPreset = "";

        /// <summary>
        /// A copy of this event for one of its cameras.
        /// </summary>
        public EventFields ForCamera(string cameraID)
        {
            EventFields fields = (EventFields)MemberwiseClone();
            fields.CameraUniqueID = new List<string> { cameraID };
            return fields;
        }
    }
}
