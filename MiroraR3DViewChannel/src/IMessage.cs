using System;
using System.Collections.Generic;

namespace Mirora.R3D.ViewChannel
{
    /// <summary>
    /// Message is standard message structure that used by View Channel.
    /// </summary>
    public interface IMessage
    {
        /// <summary>
        /// Sender is sender address.
        /// </summary>
        String Sender { get; set; }


        /// <summary>
        /// Receivers is all receiving nodes.
        /// </summary>
        IList<String> Receivers { get; set; }

        /// <summary>
        /// Severity is an indicator that shows how important the message.
        /// </summary>
        MessageSeverities Severity { get; set; }

        /// <summary>
        /// ContentType is message contents category.
        /// </summary>
        MessageContentTypes ContentType { get; set; }

        /// <summary>
        /// Content is real message value.
        /// </summary>
        String Content { get; set; }
    }

    /// <summary>
    /// An announcement uses ANNOUNCEMENT for both severity and content type. No ordering is given
    /// by the values beyond declaration order, CRITICAL being 0.
    /// </summary>
    public enum MessageSeverities
    {
        ///<summary>
        /// Message that have critical state.
        ///</summary>
        CRITICAL,
        ///<summary>
        /// Network state message.
        ///</summary>
        ANNOUNCEMENT,
        ///<summary>
        /// Important information, but not a fatal error.
        ///</summary>
        WARNING,
        ///<summary>
        /// General information.
        ///</summary>
        INFORMATION,
    }

    /// <summary>
    /// ANNOUNCEMENT content is the ';'-separated online/offline text. The other types carry their
    /// payload in the string Content, so binary media must be encoded into text by the sender.
    /// </summary>
    public enum MessageContentTypes
    {
        ///<summary>
        /// Announcement to identifying nodes.
        ///<para>Normally, used for Online/Offline Announcement.</para>
        ///</summary>
        ANNOUNCEMENT,
        ///<summary>
        /// Text message.
        ///</summary>
        TEXT,
        ///<summary>
        /// Image content.
        ///</summary>
        IMAGE,
        ///<summary>
        /// Audio content.
        ///</summary>
        AUDIO,
        ///<summary>
        /// Video content.
        ///</summary>
        VIDEO,
    }
}
