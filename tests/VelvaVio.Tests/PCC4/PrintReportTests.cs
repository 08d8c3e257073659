using System.Runtime.CompilerServices;

namespace VelvaVio.Tests.PCC4
{
    // Convert formats a stored parameter (Value, InternalDecPt, InternalType, DisplayDecPt) for the
    // printed report; the report object is made without its constructor, which builds a FlowDocument.
    public class PrintReportTests
    {
        static string Convert(object value, int decPt, int dispDecPt)
        {
            var report = (PrintReport)RuntimeHelpers.GetUninitializedObject(typeof(PrintReport));
            return report.Convert(new object[] { value, decPt, "UINT16", dispDecPt });
        }

        [Fact]
        public void TheDecimalPointFollowsTheInternalDecimals()
        {
            Assert.Equal("12.34", Convert(1234, 2, 2));
            Assert.Equal("12.34", Convert(123456, 4, 2));
            Assert.Equal("12", Convert(1234, 2, 0));
            Assert.Equal("12.34", Convert(1234, 2, 3));
        }
    }
}
