/*
 * Records one reversible change: its value after and before, the PropertyInvoker that writes it,
 * and a PropertyType tag. Action reads these entries from AffectedProperties. It writes NewValue
 * when applying and OldValue when undoing, and for canvas actions it passes the stored
 * DesignerItem or Connection directly.
 */
using System;

namespace VelvaVio.Command
{
    public enum PropertyType : uint
    {
        eInt, eDouble, eString, eCoordinate, eBinding, eDesignerItem, eConnection, eConnectorOrientation
    };

    public class PropertyToChange<T>
    {
        private T newValue;
        private T oldValue;
        private PropertyInvoker<T> property;
        private PropertyType type;
        private PropertyToChange<T> next;

        public PropertyToChange<T> Next
        {
            get { return next; }
            set { next = value; }
        }
        public PropertyType Type
        {
            get { return type; }
            set { type = value; }
        }
        public PropertyInvoker<T> Property
        {
            get { return property; }
            set { property = value; }
        }
        public T NewValue
        {
            get { return newValue; }
            set { newValue = value; }
        }
        public T OldValue
        {
            get { return oldValue; }
            set { oldValue = value; }
        }

        /// <summary>
        /// Next is left null; only the four given values are stored.
        /// </summary>
        public PropertyToChange(PropertyType ttype, PropertyInvoker<T> prop, T newvalue, T oldvalue)
        {
            type = ttype;
            property = prop;
            newValue = newvalue;
            oldValue = oldvalue;
        }
    }
}
