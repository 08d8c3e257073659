/*
 * Lists eight data types, from a single bit to a 32-bit float.
 */
namespace InteropTest
{
    public enum teDrawDataTypes
    {
        eBIT,
        eUINT8,
        eSINT8,
        eUINT16,
        eSINT16,
        eUINT32,
        eSINT32,
        eFLOAT
    }



}
