/*
 * Declares an internal class that has only an empty constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace InteropTest
{
    class SharedBlockLibrary
    {
        public SharedBlockLibrary()
        {
            

        }


    }
}
