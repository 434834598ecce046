namespace Mirora.R3D.Resource
{
    /// <summary>
    /// Reference to a resource of the repository by its ID, as layers and attached resources keep
    /// it.
    /// </summary>
    public class ResourceReference
    {
        public string ID { get; set; }
    }
}

// Named by the using lines of the player and edit classes; nothing of its own lives here yet.
namespace Mirora.R3D.Resource.OperativeProcedureObject
{
}
