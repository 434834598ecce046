/// <summary>
/// Transition edges, where None is 0 and the default value.
/// </summary>
public enum UniWebViewTransitionEdge
{
    None,
    Top,
    Left,
    Bottom,
    Right
}
