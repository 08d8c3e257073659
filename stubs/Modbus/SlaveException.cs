// Stand-in for the Modbus library's SlaveException (an NModbus variant, not served by NuGet): the error a
// slave's exception reply turns into, with the members the program reads (PCCIV_NodeManager.ModbusErrorsAndTools, Examiner).
using System;

namespace Modbus
{
    public class SlaveException : Exception
    {
        public SlaveException(byte slaveExceptionCode)
            : base("Slave exception code " + slaveExceptionCode)
        {
            SlaveExceptionCode = slaveExceptionCode;
        }

        /// <summary>
        /// The code from the reply: 1-4 and 10 are Modbus's own, 13-29 the controller's config and
        /// tag errors, as PCCIV_NodeManager.ModbusErrorsAndTools lists them.
        /// </summary>
        public byte SlaveExceptionCode { get; private set; }

        /// <summary>
        /// Text a caller adds before showing the error (readConfigSerial sets it).
        /// </summary>
        public string ExtraMessage { get; set; } = "";
    }
}
