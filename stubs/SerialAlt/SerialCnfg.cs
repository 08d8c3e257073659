// Stand-in for the outside SerialAlt library (not in the tree, not served by NuGet): the settings of
// one serial port, written from what SolreNia and VelvaVio set on it.
namespace SerialAlt
{
    /// <summary>
    /// Port name and timeouts in milliseconds. A send may take TxTmoConst plus TxTmoMulti per byte
    /// sent; a receive waits RxTmoConst plus RxTmoMulti per byte, counting the byte it waits for.
    /// Sums past int.MaxValue mean no limit. An RxTmoMulti of UInt32.MaxValue (the callers' choice)
    /// means a receive returns as soon as bytes arrive and gives up after RxTmoConst without any.
    /// </summary>
    public class SerialCnfg
    {
        public SerialCnfg(string portName)
        {
            PortName = portName;
        }

        public string PortName { get; set; }
        public uint RxTmoConst { get; set; } = 1000;
        public uint RxTmoMulti { get; set; }
        public uint TxTmoConst { get; set; } = 1000;
        public uint TxTmoMulti { get; set; }
    }
}
