// Stand-in for the Modbus library's SerialPortFixer, which getSerialPort (PCCIV_NodeManager.Upload) runs on a
// port's name before opening it.
namespace Modbus.Device
{
    public static class SerialPortFixer
    {
        /// <summary>
        /// Nothing to fix here: SerialAlt opens the port through System.IO.Ports, which sets the
        /// port's line and error handling itself each time it opens it.
        /// </summary>
        public static void Execute(string portName)
        {
        }
    }
}
