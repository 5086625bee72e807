// Stands in for the VideoOS.Platform SDK core types (items, FQIDs, configuration, message delivery),
// answering from the simulated site in Site.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using VideoOS.Platform.Data;
using VideoOS.Platform.Messaging;

namespace VideoOS.Platform
{
    public static class Kind
    {
        public static readonly Guid Server = new Guid("5e000000-0000-0000-0000-000000000001");
        public static readonly Guid Camera = new Guid("5e000000-0000-0000-0000-000000000002");
        public static readonly Guid Microphone = new Guid("5e000000-0000-0000-0000-000000000003");
        public static readonly Guid Preset = new Guid("5e000000-0000-0000-0000-000000000004");
        public static readonly Guid PlaybackController = new Guid("5e000000-0000-0000-0000-000000000005");
    }

    public enum FolderType { No, SystemDefined, UserDefined }
    public enum HasChildren { No, Yes }
    public enum HasRelated { No, Yes }
    public enum ItemHierarchy { UserDefined, SystemDefined }
    public enum Mode { ClientLive, ClientPlayback }

    public class ServerId
    {
        public string ServerType { get; internal set; }
        public Guid Id { get; internal set; }
    }

    public class FQID
    {
        public ServerId ServerId { get; internal set; }
        public Guid ParentId { get; internal set; }
        public Guid ObjectId { get; internal set; }
        public string ObjectIdString => ObjectId.ToString();
        public Guid Kind { get; internal set; }
        public FolderType FolderType { get; internal set; }
    }

    public class Item
    {
        internal XElement Element;
        internal Item Parent;
        internal List<Item> Children, Related;
        public FQID FQID { get; internal set; }
        public string Name { get; internal set; }
        public ServerId ServerId => FQID.ServerId;
        public HasChildren HasChildren => Children.Count > 0 ? HasChildren.Yes : HasChildren.No;
        public HasRelated HasRelated => Related.Count > 0 ? HasRelated.Yes : HasRelated.No;
        public List<Item> GetChildren() => new List<Item>(Children);
        public List<Item> GetRelated() => new List<Item>(Related);
        internal IEnumerable<EventSequence> Sequences => Element.Elements("Sequence")
            .Select(s => new EventSequence { StartDateTime = (DateTime)s.Attribute("Start"), EndDateTime = (DateTime)s.Attribute("End") });
    }

    public class Configuration
    {
        public static readonly Configuration Instance = new Configuration();

        /// <summary>The site item, when the site holds items of that kind in the system hierarchy.</summary>
        public List<Item> GetItemsByKind(Guid kind, ItemHierarchy hierarchy)
        {
            var list = new List<Item>();
            if (hierarchy == ItemHierarchy.SystemDefined && SimulatedSite.Items.Values.Any(i => i.FQID.Kind == kind))
                list.Add(SimulatedSite.Root);
            return list;
        }
    }

    public class EnvironmentManager
    {
        public static readonly EnvironmentManager Instance = new EnvironmentManager();
        public Item MasterSite => SimulatedSite.Root;

        public void SendMessage(Message message, FQID destination)
        {
            ItemState state = SimulatedSite.State(destination);
            switch (message.MessageId)
            {
                case "SmartClient.PlaybackCommand": state.Command((PlaybackCommandData)message.Data); break;
                case MessageId.System.ModeChangeCommand: state.SetMode((Mode)message.Data); break;
                case "Control.PTZMoveCommand": state.Move((string)message.Data); break;
                case MessageId.Control.StartRecordingCommand: state.Recording = true; break;
                case MessageId.Control.StopRecordingCommand: state.Recording = false; break;
                case MessageId.Control.TriggerCommand:
                    Item preset = SimulatedSite.Items[destination.ObjectId];
                    SimulatedSite.State(preset.Parent.FQID).Preset = preset.Name;
                    break;
            }
        }

        /// <summary>Delivered before returning, so its effect is seen at once.</summary>
        public void PostMessage(Message message, FQID destination) => SendMessage(message, destination);
    }
}
