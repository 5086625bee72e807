// Stands in for VideoOS.Platform.Messaging: the messages 004 sends to playback controllers, cameras and presets.
using System;

namespace VideoOS.Platform.Messaging
{
    public class Message
    {
        public Message(string messageId, object data = null)
        {
            MessageId = messageId;
            Data = data;
        }

        public string MessageId { get; }
        public object Data { get; }
    }

    public static class MessageId
    {
        public static class System
        {
            public const string ModeChangeCommand = "System.ModeChangeCommand";
        }

        public static class Control
        {
            public const string StartRecordingCommand = "Control.StartRecordingCommand";
            public const string StopRecordingCommand = "Control.StopRecordingCommand";
            public const string TriggerCommand = "Control.TriggerCommand";
        }
    }

    public class PlaybackCommandData
    {
        public string Command { get; set; }
        public double Speed { get; set; }
        public DateTime DateTime { get; set; }
    }
}
