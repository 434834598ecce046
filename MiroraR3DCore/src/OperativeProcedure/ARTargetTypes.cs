namespace Mirora.R3D.Core.OperativeProcedure
{
    /// <summary>
    /// Tracking target kinds of an AR target; ARTarget infers them from a path's extension (.png,
    /// .jpg/.jpeg, .od).
    /// </summary>
    public enum ARTargetTypes : short
    {
        FrameMarker = 0,
        ImageTarget = 1,
        ObjectTarget = 2
    }
}
