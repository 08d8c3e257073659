/*
 * Signals a missing item by name; as a KeyNotFoundException subtype, handlers for that type catch
 * it too.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BelviLia
{
    public class ItemNotFoundException : System.Collections.Generic.KeyNotFoundException
    {
        public ItemNotFoundException(String name, Exception InnerException)
            : base(string.Format ("Item not found: {0}", name),
                InnerException)
        {
        }
    }
}
