using System;
using System.Collections.Generic;
using Mirora.R3D.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mirora.R3D.ViewChannel
{
    /// <summary>
    /// A View Channel message. Its wire form is a JSON object with the five IMessage fields, all
    /// required, the enums by name, e.g.
    /// {"Sender":"WS01","Receivers":["ALL"],"Severity":"INFORMATION","ContentType":"TEXT","Content":"hi"}.
    /// Messages sort by severity, CRITICAL first.
    /// </summary>
    [JsonObject(ItemRequired = Required.AllowNull)]
    public class VCMessage : IMessage, IComparable<VCMessage>
    {
        private static readonly JsonConverter[] _converters = new JsonConverter[] { new StringEnumConverter() };

        public VCMessage()
        {
        }

        public VCMessage(String sender, List<String> receivers, MessageSeverities severity, MessageContentTypes contentType, String content)
        {
            Sender = sender;
            Receivers = receivers;
            Severity = severity;
            ContentType = contentType;
            Content = content;
        }

        public String Sender { get; set; }
        public IList<String> Receivers { get; set; }
        public MessageSeverities Severity { get; set; }
        public MessageContentTypes ContentType { get; set; }
        public String Content { get; set; }

        public int CompareTo(VCMessage other)
        {
            return Severity.CompareTo(other.Severity);
        }

        /// <summary>
        /// The wire payload.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, _converters);
        }

        /// <summary>
        /// Reads a wire payload back; INVALID_PARAMETER with message left null when it is not one.
        /// </summary>
        public static MethodResult ParseMessage(String payload, out VCMessage message)
        {
            message = null;
            try
            {
                message = JsonConvert.DeserializeObject<VCMessage>(payload, _converters);
            }
            catch (Exception e)
            {
                return new MethodResult((Int32)ErrorCode.INVALID_PARAMETER, e.Message);
            }
            return message == null
                ? new MethodResult((Int32)ErrorCode.INVALID_PARAMETER, ErrorCode.INVALID_PARAMETER.ToDescriptionString())
                : new MethodResult((Int32)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
        }
    }
}
