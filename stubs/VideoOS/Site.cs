// Stands in for the NVR site behind the VideoOS.Platform SDK: one site read from VideoOSSite.xml beside
// this assembly, with the per-FQID state (playback, PTZ, preset, recording) the commands change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.SDK.Proxy.Central;

namespace VideoOS.Platform
{
    public static class SimulatedSite
    {
        static XElement data;
        static readonly Dictionary<Guid, ItemState> states = new Dictionary<Guid, ItemState>();
        internal static readonly Dictionary<Guid, Item> Items = new Dictionary<Guid, Item>();
        internal static readonly Dictionary<Guid, DeviceStatus> Statuses = new Dictionary<Guid, DeviceStatus>();
        internal static Item Root;
        internal static string Address => (string)data.Attribute("Address");
        internal static IEnumerable<XElement> Users => data.Elements("User");
        internal static event Action<Guid, DeviceStatus> StatusChanged;

        /// <summary>(Re)reads the site; every item, status and state starts anew.</summary>
        internal static void Load()
        {
            data = XElement.Load(Path.Combine(Path.GetDirectoryName(new Uri(typeof(SimulatedSite).Assembly.CodeBase).LocalPath), "VideoOSSite.xml"));
            Items.Clear();
            states.Clear();
            Statuses.Clear();
            Root = Build(data, null, null);
        }

        static Item Build(XElement e, Item parent, ServerId server)
        {
            string name = e.Name.LocalName;
            Guid id = (Guid)e.Attribute("Id"), parentId = server?.Id ?? Guid.Empty;
            bool isServer = name == "Site" || name == "Recorder";
            if (isServer)
                server = new ServerId { ServerType = (string)e.Attribute("Type"), Id = id };
            var item = new Item
            {
                Name = (string)e.Attribute("Name"), Element = e, Parent = parent,
                FQID = new FQID
                {
                    ServerId = server, ObjectId = id, ParentId = (Guid?)e.Attribute("Parent") ?? parentId,
                    Kind = name == "Microphone" ? Kind.Microphone : name == "Preset" ? Kind.Preset : isServer ? Kind.Server : Kind.Camera,
                    FolderType = name == "Folder" ? FolderType.UserDefined : FolderType.No
                }
            };
            Items[id] = item;
            if (name == "Camera" || name == "Microphone")
                Statuses[id] = (DeviceStatus)Enum.Parse(typeof(DeviceStatus), (string)e.Attribute("Status") ?? "UnitOk");
            item.Children = e.Elements().Where(c => new[] { "Recorder", "Folder", "Camera", "Preset" }.Contains(c.Name.LocalName)).Select(c => Build(c, item, server)).ToList();
            item.Related = e.Elements("Microphone").Select(c => Build(c, item, server)).ToList();
            return item;
        }

        /// <summary>The state kept for a camera, preset or playback controller.</summary>
        public static ItemState State(FQID fqid)
        {
            if (!states.TryGetValue(fqid.ObjectId, out ItemState state))
                states[fqid.ObjectId] = state = new ItemState();
            return state;
        }

        /// <summary>Changes a device's status, as the NVR would report it to the open Central clients.</summary>
        public static void SetDeviceStatus(Guid device, DeviceStatus status)
        {
            Statuses[device] = status;
            StatusChanged?.Invoke(device, status);
        }
    }

    public class ItemState
    {
        DateTime at = DateTime.UtcNow, since = DateTime.UtcNow;
        internal readonly List<Item> Cameras = new List<Item>();
        public Mode Mode { get; private set; } = Mode.ClientLive;
        /// <summary>Playback speed: negative plays in reverse, 0 is stopped.</summary>
        public double Speed { get; private set; }
        /// <summary>UTC time shown: now when live, else moving from the last position at Speed.</summary>
        public DateTime Time => Mode == Mode.ClientLive ? DateTime.UtcNow : at.AddTicks((long)((DateTime.UtcNow - since).Ticks * Speed));
        public bool Recording { get; internal set; }
        public int Pan { get; private set; }
        public int Tilt { get; private set; }
        public int Zoom { get; private set; }
        public string Preset { get; internal set; }

        internal void SetMode(Mode mode)
        {
            if (mode != Mode)
            {
                at = since = DateTime.UtcNow;
                Speed = 0;
            }
            Mode = mode;
        }

        internal void Command(PlaybackCommandData data)
        {
            DateTime time = Time;
            var starts = Cameras.SelectMany(c => c.Sequences).Select(s => s.StartDateTime).ToList();
            switch (data.Command)
            {
                case "PlayStop": Speed = 0; break;
                case "PlayForward": Speed = data.Speed; break;
                case "PlayReverse": Speed = -data.Speed; break;
                case "Goto": time = data.DateTime.ToUniversalTime(); break;
                case "NextSequence": time = starts.Where(s => s > time).DefaultIfEmpty(time).Min(); break;
                case "PreviousSequence": time = starts.Where(s => s < time).DefaultIfEmpty(time).Max(); break;
            }
            at = time;
            since = DateTime.UtcNow;
        }

        internal void Move(string direction)
        {
            Pan += direction.Contains("Right") ? 1 : direction.Contains("Left") ? -1 : 0;
            Tilt += direction.Contains("Up") ? 1 : direction.Contains("Down") ? -1 : 0;
            Zoom += direction == "ZoomIn" ? 1 : direction == "ZoomOut" ? -1 : 0;
            Preset = null;
        }
    }
}
