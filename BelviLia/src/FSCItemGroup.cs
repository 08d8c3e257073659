namespace BelviLia
{
    /// <summary>
    /// A group of FSC items. Items and the definition hold lists and maps of groups; nothing
    /// reads a member of a group yet.
    /// </summary>
    public class FSCItemGroup
    {
    }
}
