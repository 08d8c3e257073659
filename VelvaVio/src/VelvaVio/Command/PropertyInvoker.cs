/*
 * Reads and writes one named property of one object through reflection, typed as T.
 * PropertyToChange holds one of these so that Action can write a new or an old value.
 */
using System;


namespace VelvaVio.Command
{
    public class PropertyInvoker<T>
    {
        private System.Reflection.PropertyInfo propInfo;
        private Object obj;

        public PropertyInvoker(string PropertyName, object o)
        {
            obj = o;
            // Type.GetProperty returns null when no public property has that name, and later reads
            // or writes then throw NullReferenceException.
            propInfo = o.GetType().GetProperty(PropertyName);
        }

        public T Property
        {
            // The cast throws InvalidCastException when the stored value is not a T.
            get { return (T)propInfo.GetValue(obj, null); }
            set { propInfo.SetValue(obj, value, null); }

        }

        public T GetProperty()
        {
            return this.Property;
        }

        public void SetProperty(T value)
        {
            this.Property = value;
        }
    }
}
