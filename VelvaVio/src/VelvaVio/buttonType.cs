/*
 * Three button behaviours. MOM_HI is 0 and so the default value.
 */
namespace VelvaVio
{
    public enum buttonType
    {
        MOM_HI,
        MOM_LO,
        TOGGLE
    }
}
