namespace Mirora.R3D.LinkSmartDevices.Linksmart.Entities
{
    /// <summary>
    /// An entry of the LinkSmart Service Catalog.
    /// </summary>
    public class Service : CatalogueEntry
    {
    }
}
