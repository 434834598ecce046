/// <summary>
/// Four inset adjustment choices; Automatic is 0 and so the default.
/// </summary>
public enum UniWebViewContentInsetAdjustmentBehavior
{
    Automatic,
    ScrollableAxes,
    Never,
    Always
}
