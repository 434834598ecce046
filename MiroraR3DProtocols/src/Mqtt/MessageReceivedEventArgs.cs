using System;

namespace Mirora.R3D.Protocols.Mqtt
{
    /// <summary>
    /// A message received on a subscribed topic, its payload read as UTF-8 text.
    /// </summary>
    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(string topic, string message)
        {
            Topic = topic;
            Message = message;
        }

        public string Topic { get; private set; }

        public string Message { get; private set; }
    }
}
