/*
 * Abstract base for named definition items. Subclasses supply Clone, Copy returns that clone typed
 * as DingoItem, and OnPropertyChange raises PropertyChanged for listeners. ForceParse and
 * ParseDependencyList are overridable hooks whose defaults do nothing and yield an empty list.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.ComponentModel;

namespace DraveZa_Library
{
    public abstract class DingoItem : ICloneable, INotifyPropertyChanged
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public DingoItemSource Environment;

        /// <summary>
        /// ProcessBlockItem fills this from a block's SecurityLevel element.
        /// </summary>
        public string PasswordLevel;



        public abstract object Clone();

        public DingoItem Copy()
        {
            return (DingoItem)Clone();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public void OnPropertyChange(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        public virtual void ForceParse()
        {
        }

        public virtual IEnumerable<string> ParseDependencyList
        {
            get
            {
                return new List<string>();
            }
        }

    }
}
