using System;
using System.Collections.Generic;
using Mirora.R3D.Common;

namespace Mirora.R3D.ViewChannel
{
    /// <summary>
    /// Public entry point for sending and receiving View Channel messages.
    /// </summary>
    public interface IViewChannel
    {
        #region Methods

        /// <summary>
        /// Initialize View Channel with given parameters
        /// </summary>
        /// 
        /// <param name="parameters">A dictionary of parameters.
        /// 
        /// <para>parameters = {
        /// "name" = "Value",
        /// "description" = "Value",
        /// "address" = "Address"
        /// }</para>
        /// </param>
        /// 
        /// <returns>Result of method call with error codes if existing.</returns>
        MethodResult Initialize(Dictionary<String, String> parameters);
        /// <summary>
        /// Initialize must have succeeded first, otherwise this returns an error result.
        /// </summary>
        MethodResult Dispose();
        MethodResult SendMessage(IMessage message);
        /// <summary>
        /// Takes contacts, while the next overload takes plain address strings; both carry the same
        /// severity and content type.
        /// </summary>
        MethodResult SendMessage(List<IContact> receiversContacts, MessageSeverities severity, MessageContentTypes type, String content);
        MethodResult SendMessage(List<String> receiversAddresses, MessageSeverities severity, MessageContentTypes type, String content);
        /// <summary>
        /// Sends to every peer rather than to the message's listed receivers.
        /// </summary>
        MethodResult Broadcast(IMessage message);
        MethodResult Broadcast(MessageSeverities severity, MessageContentTypes contentType, String content);
        event EventHandler<VCReceivedMessageEventArgs> MessageReceived;
        #endregion

    }
}
