/*
 * Checks that a global ID can be generated while the current culture is German, whose date format
 * differs from the invariant one.
 */
using System.Globalization;

namespace VelvaVio.Tests.BelviLiaTests
{
    public class CompareVariablesTests
    {
        [Fact]
        public void GlobalIDIsMadeUnderACultureWithDottedDates()
        {
            CultureInfo saved = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                BelviLia.CompareVariables.genGlobalID();

                Assert.NotEqual(0, BelviLia.CompareVariables.newglobalID);
            }
            finally
            {
                // Restored in finally so that a failing assertion doesn't leave de-DE set for
                // later tests on this thread.
                CultureInfo.CurrentCulture = saved;
            }
        }
    }
}
