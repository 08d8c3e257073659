namespace VelvaVio.NewFileStructure.Communication.Protocols.FCP
{
    public enum HardwareIDs : byte
    {
        /// <summary>
        /// Zero is IDInvalid, the value of an unset hardware ID byte.
        /// </summary>
        IDInvalid = 0,

        ID190872_1M = 1, // PCC4
        ID190875 = 2,    // PCC4 SIM
        ID190872_512K = 3, // FSCB
        ID190874 = 4,   // FSC
    }
}
