/*
 * Names two serial device events by numeric code: connected and disconnected.
 */
using System.Management;


namespace USBSerial
{
    public enum SerialEventType
    {
        DeviceConnected = 2,
        DeviceDisconnected = 3,
    }
}
