/*
 * Collects design errors, each tying a name and message to a DesignerItem, in a list that can tell
 * bound views when it changes.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using VelvaVio.View.DesignerCanvas;
 
 


namespace VelvaVio
{
    public class ErrorPoint
    {
        private string errorName;
        public string ErrorName { get { return errorName; } }
        
        private string errorMessage;
        public string ErrorMessage { get { return errorMessage; } }

        private DesignerItem errorTarget;
        public DesignerItem ErrorTarget { get { return errorTarget; } }
        
        public ErrorPoint(string name, string message, DesignerItem target)
        {
            this.errorTarget = target;
            this.errorName = name;
            this.errorMessage = message;
        }
        
    }

    /// <summary>
    /// Only AddOverride raises CollectionChanged, with a Reset action; items added or removed
    /// through the inherited List methods raise nothing.
    /// </summary>
    public class ErrorLog : List<ErrorPoint>, INotifyCollectionChanged
    {
        /// <summary>
        /// Starting with an empty delegate keeps the event non-null even with no subscribers.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged = delegate { };

        public void OnCollectionChanged(NotifyCollectionChangedAction action)
        {
            if (CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(action));
        }

        public void AddOverride(ErrorPoint eP)
        {
            this.Add(eP);            
            this.OnCollectionChanged(NotifyCollectionChangedAction.Reset);
        }

        /// <summary>
        /// Matches on target, name and message together, compared with ==, so the same message on a
        /// different item is a separate entry.
        /// </summary>
        public bool ContainsOverride(ErrorPoint check)
        {
            bool ret = false;
            foreach (ErrorPoint ep in this)
            {
                if (ep.ErrorTarget == check.ErrorTarget && ep.ErrorName == check.ErrorName && ep.ErrorMessage == check.ErrorMessage)
                {
                    ret = true;
                    return ret;
                }
            }
            return ret;
        }
    }
}
