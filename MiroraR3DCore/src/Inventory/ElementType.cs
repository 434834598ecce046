namespace Mirora.R3D.Core.Inventory
{
    /// <summary>
    /// Kind of an inventory element, written by name in its "type" attribute. Backed by short;
    /// Unknown is -1 so default zero means Component.
    /// </summary>
    public enum ElementType : short
    {
        Unknown = -1,
        Component = 0,
        Equipment = 1,
        Tool = 2
    }
}
