namespace Mirora.R3D.Core.PluginUtils
{
    /// <summary>
    /// How an action is carried out: by the operator alone, or followed through a plug-in (gesture
    /// recognition or a device of the middleware). Written by name in the action's "type"
    /// attribute; default zero is Manual.
    /// </summary>
    public enum ActionTypes : short
    {
        Manual = 0,
        Gesture = 1,
        Device = 2
    }
}

// Named by the using lines of Action; nothing of its own lives here yet.
namespace Mirora.R3D.Core.Edit
{
}
