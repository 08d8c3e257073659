/*
 * Declares an empty internal class that has no members or behaviour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DraveZa
{
    class DesignerItemModel
    {
    }

}
