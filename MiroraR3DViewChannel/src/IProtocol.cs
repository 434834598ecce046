/*
 * Transport contract: set up from string parameters, send either a ready IMessage or one built
 * from receivers, severity, type and text, then Dispose. Incoming messages and announcements
 * arrive through two separate events.
 */
using System;
using System.Collections.Generic;
using Mirora.R3D.Common;

namespace Mirora.R3D.ViewChannel
{
    interface IProtocol
    {
        MethodResult Initialize(IDictionary<String, String> parameters);
        MethodResult Dispose();
        MethodResult Send(IMessage message);
        MethodResult Send(IList<String> receiversAddresses, MessageSeverities severity, MessageContentTypes type, String content);
        event EventHandler<VCReceivedMessageEventArgs> MessageReceived;
        event EventHandler<VCReceivedMessageEventArgs> AnnouncementReceived;
    }

}
