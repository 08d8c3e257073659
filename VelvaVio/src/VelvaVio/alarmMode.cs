/*
 * Two alarm reset modes. Manual_Reset is 0, so it is the default.
 */
namespace VelvaVio
{
    public enum alarmMode
    {
        Manual_Reset,
        Auto_Reset
    }
}
