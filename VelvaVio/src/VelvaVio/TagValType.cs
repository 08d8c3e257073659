namespace VelvaVio
{
    public enum TagValType
    {
        /// <summary>
        /// The value type index of a tag (Tag.valTypeIndex): 16-bit, 32-bit, float.
        /// </summary>
        short_signed = 0,
        Long_integer = 1,
        Float = 2
    }
}
