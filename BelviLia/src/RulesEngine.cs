/*
 * Declares RulesEngine, which has only a parameterless constructor and no state or behaviour.
 */
namespace BelviLia
{
  public class RulesEngine
  {
    public RulesEngine() { }
  }
}
