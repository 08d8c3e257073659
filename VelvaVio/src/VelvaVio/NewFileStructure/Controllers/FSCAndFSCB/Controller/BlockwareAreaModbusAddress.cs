/*
 * Fixed Modbus address numbers for six FSC blockware areas, listed out of numeric order.
 */
namespace VelvaVio.NewFileStructure.Controllers.FSCAndFSCB.Controller
{
    public enum BlockwareAreaModbusAddress
    {
        AnalogOutputs = 1001,
        DiscreteOutputs = 1577,
        AnalogRetentive = 1257,
        DiscreteRetentive = 1641,
        AnalogRetentiveVolatile = 1513,
        DiscreteRetentiveVolatile = 1705,
    }
}
