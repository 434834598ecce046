namespace Mirora.R3D.LinkSmartDevices.Linksmart.Entities
{
    /// <summary>
    /// Kind of LinkSmart catalogue entry a data provider stands for.
    /// </summary>
    public enum LinkSmartType
    {
        Resource,
        Service,
        Device
    }
}
