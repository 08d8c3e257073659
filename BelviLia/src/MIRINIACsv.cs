/*
 * An empty class with only a parameterless constructor and no state.
 */
namespace BelviLia {
  public class MIRINIACsv {
    public MIRINIACsv() { }
  }
}
