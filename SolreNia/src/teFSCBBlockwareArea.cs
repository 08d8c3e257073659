using System;

namespace SolreNia
{
    // teFSCBBlockwareArea
    public enum teFSCBBlockwareArea : byte
    {
        /// <summary>
        /// Each area is named by its explicit byte value, contiguous from 0 to 14. Add new areas
        /// with unused numbers and keep existing ones, since renumbering changes which area every
        /// stored or compared value means.
        /// </summary>
        eAreaConfigInfo = 0,		        // rarequest/raresponse     Config information inside FSCB (Request)
        eAreaBlockwareName = 1,		// rarequest/raresponse     String of blockware name inside FSCB
        eAreaBlockList = 2,		        // rarequest/raresponse     List of contained blocklets inside FSCB
        eAreaModbusRegisters = 3,           // rarequest/raresponse/ramask
        eAreaModbusCoils = 4,               // rarequest/raresponse/rawmask
        eAreaAnalogRetentive = 5,           // rarequest/raresponse/ramask
        eAreaDiscreteRetentive = 6,         // rarequest/raresponse/rawmask
        eAreaBlockInputs = 7,               // rarequest/raresponse/rawmask/bmime/bmimec
        /// <summary>
        /// From here on, the operation tags after each member list no raresponse.
        /// </summary>
        eAreaAnalogRetentiveVolatile = 8,   // rarequest/ramask
        eAreaDiscreteRetentiveVolatile = 9, // rarequest/rawmask
        eAreaAnalogBroadcastList = 10,      // rarequest/ramask
        eAreaDiscreteBroadcastList = 11,    // rarequest/rawmask
        eAreaRemoteAnalogNodeStartOffsets  = 12,    // rarequest
        eAreaRemoteDiscreteNodeStartOffsets = 13,    // rarequest
        eAreaSystemParameters = 14,         // rarequest/raresponse     FSCB system parameters. Valid address range = 0x0000 to 0x0001.
    }
}
