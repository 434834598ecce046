/*
 * Lists the states a device status query can report back.
 */
namespace Mirora.R3D.Common.Devices
{
    public enum DeviceStatus
    {
        ONLINE, 
        OFFLINE,
        OK,
        ERROR
    }
}
