// Stand-in for the outside SerialComms library: the serial-monitor link that PanelDataScreenViewModel's
// SerialMonitorVM creates (new SerialComms.SerialComms()) and calls nothing on. Its port lists come from
// System.IO.Ports in the view model itself.
namespace SerialComms
{
    public class SerialComms
    {
    }
}
