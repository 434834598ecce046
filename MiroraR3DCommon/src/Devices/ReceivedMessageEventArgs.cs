/*
 * Carries the sending device id and the message text, as public fields, to
 * MessagePublishedReceived handlers.
 */
using System;

namespace Mirora.R3D.Common.Devices
{
    public class ReceivedMessageEventArgs : EventArgs
    {
        public string DeviceId;
        public string Message;

        public ReceivedMessageEventArgs(string deviceId, string message)
        {
            DeviceId = deviceId;
            Message = message;
        }
    }
}
