namespace VelvaVio
{
    public enum TagSignType
    {
        /// <summary>
        /// The sign index of a tag (Tag.signIndex).
        /// </summary>
        unsigned = 0,
        signed = 1
    }
}
