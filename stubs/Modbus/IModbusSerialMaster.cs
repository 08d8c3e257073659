// Stand-in for the Modbus library's IModbusSerialMaster (an NModbus variant with this controller's config
// and temp-tag functions; not served by NuGet): the calls PCCIV_NodeManager, Examiner and WatchWindowPane
// make on the master that ModbusSerialMaster.CreateRtu gives them.
using System;

namespace Modbus.Device
{
    public interface IModbusSerialMaster : IDisposable
    {
        bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints);

        ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);

        void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data);

        void ConfigWriteInit(byte slaveAddress, ushort number, byte[] data);

        void ConfigDataPacket(byte slaveAddress, ushort number, byte[] data);

        void ConfigWriteFinished(byte slaveAddress, ushort number, byte[] data);

        ushort[] ConfigReadInit(byte slaveAddress, ushort number, byte[] data);

        ushort[] ConfigDataRead(byte slaveAddress, ushort number, ushort byteCount);

        void AddNewTempTag(byte slaveAddress, ushort address, byte[] tag);

        void FinishTempTag(byte slaveAddress, ushort number, bool flag);
    }
}
