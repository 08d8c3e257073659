/*
 * Byte codes for the application model reported in an ID response packet. Zero marks an invalid
 * model.
 */
namespace VelvaVio.NewFileStructure.Communication.Protocols.FCP
{
    public enum AppCodeModelIDs : byte
    {
        Invalid = 0,
        Test = 1,
        DBOARD = 2,
        TBOARD = 3,
        JCD4B = 4,
        JCFSCB = 5,
        JC10 = 10, 
        JC13 = 13, 
        JC15 = 15, 
        JC22 = 22, 
        JC23 = 23, 
        JC30 = 30, 
        JC33 = 33, 
    }
}
