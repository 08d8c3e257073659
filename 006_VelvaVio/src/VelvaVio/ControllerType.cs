namespace VelvaVio
{
    public enum ControllerType:uint
    {
        /// <summary>
        /// PCC4 is 0 and FSC 1; PCC4 is the default for an unset field.
        /// </summary>
        PCC4, FSC
    }
}
