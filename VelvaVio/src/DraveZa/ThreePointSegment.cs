/*
 * Declares a class with two Point fields, a double and a bool, all private.
 */
using System.Windows;

namespace DraveZa
{
    public class ThreePointSegment
    {
        Point Source;
        Point Sink;
        double perpendicularPercentage;
        bool FixedVsRelative;




    }
}
