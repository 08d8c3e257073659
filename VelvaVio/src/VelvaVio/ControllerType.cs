namespace VelvaVio
{
    public enum ControllerType:uint
    {
        /// <summary>
        /// PCC4 is 0 and FSC 1; PCC4 is the default for an unset field.
        /// </summary>
        PCC4, FSC,
        /// <summary>
        /// Other controllers Modbus_List names; their register and coil lists start at 3000.
        /// </summary>
        PAC, FlashPAC7,
        /// <summary>
        /// Older names of the PCC4 in the callers.
        /// </summary>
        PCCIV = PCC4, PCC = PCC4, PC4 = PCC4
    }
}
