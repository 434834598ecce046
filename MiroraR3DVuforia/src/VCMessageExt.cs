using System.Collections.Generic;
using Mirora.R3D.ViewChannel;

/// <summary>
/// A view-channel message as the app keeps it: the message received, its id in the app's list,
/// its sender's contact data and, for a media message, the downloaded file.
/// </summary>
public class VCMessageExt : VCMessage
{
    public VCMessageExt(VCMessage message, string id, string name, string description)
        : this(message, id, name, description, null)
    {
    }

    public VCMessageExt(VCMessage message, string id, string name, string description, string mediaPath)
        : base(message.Sender, message.Receivers == null ? null : new List<string>(message.Receivers), message.Severity, message.ContentType, message.Content)
    {
        Id = id;
        SenderName = name;
        SenderDescription = description;
        MediaPath = mediaPath;
    }

    /// <summary>
    /// The message's number in the app's list, as text.
    /// </summary>
    public string Id { get; private set; }

    public string SenderName { get; private set; }

    public string SenderDescription { get; private set; }

    /// <summary>
    /// The local copy of the media (in MediaCache); null for a text message.
    /// </summary>
    public string MediaPath { get; private set; }
}
