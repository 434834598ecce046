/*
 * Lists source kinds, from video and thermal cameras to NONE, with a JSON converter attached.
 */
namespace Assets.Scripts.TelraVel
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    [JsonConverter(typeof(StringValuedEnumConverter))]
    public enum SourceEnum
    {
        VIDEOCAM,
        THERMOCAM,
        AUDIO,
        EXTERNAL,
        SENSORS,
        NONE
    }
}
