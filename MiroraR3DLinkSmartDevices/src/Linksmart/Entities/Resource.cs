namespace Mirora.R3D.LinkSmartDevices.Linksmart.Entities
{
    /// <summary>
    /// An entry of the LinkSmart Resource Catalog.
    /// </summary>
    public class Resource : CatalogueEntry
    {
    }
}
