namespace Assets.Scripts.TelraVel
{
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Writes an enum as its name and reads it back from the name (or its number).
    /// </summary>
    public class StringValuedEnumConverter : StringEnumConverter
    {
    }
}
