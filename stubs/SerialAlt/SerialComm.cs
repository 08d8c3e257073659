// Stand-in for the outside SerialAlt library (not in the tree, not served by NuGet): the base of its
// ports, as VelvaVio's Examiner casts to it.
namespace SerialAlt
{
    public abstract class SerialComm
    {
        /// <summary>
        /// Empty after a Send or Recv that went well; otherwise what went wrong. Send and Recv report
        /// here instead of throwing.
        /// </summary>
        public string Fault { get; protected set; } = "";

        public abstract bool IsOpen { get; }
    }
}
