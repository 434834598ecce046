/// <summary>
/// Two toolbar placements; Top is 0, the default value.
/// </summary>
public enum UniWebViewToolbarPosition
{
    Top,
    Bottom
}
