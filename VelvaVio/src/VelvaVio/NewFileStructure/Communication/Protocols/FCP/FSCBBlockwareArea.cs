/*
 * Byte codes for FSCB blockware areas, sized for the one-byte Area field of the blockware
 * payloads. Values count up from ConfigInfo = 0, so DiscreteRemote is 18.
 */
namespace VelvaVio.NewFileStructure.Communication.Protocols.FCP
{
    public enum FSCBBlockwareArea : byte
    {
        ConfigInfo = 0,
        BlockwareName,
        BlockList,
        ModbusRegisters,
        ModbusCoils,
        AnalogRetentive,
        DiscreteRetentive,
        BlockInputs,
        AnalogRetentiveVolatile,
        DiscreteRetentiveVolatile,
        AnalogBroadcastList,
        DiscreteBroadcastList,
        RemoteAnalogNodeStartOffsets,
        RemoteDiscreteNodeStartOffsets,
        SystemParameters,
        AnalogOutputs,
        DiscreteOutputs,
        AnalogRemote,
        DiscreteRemote,
    }
}
