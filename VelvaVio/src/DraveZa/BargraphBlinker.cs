/*
 * Holds a single blink flag and raises PropertyChanged on every assignment, so bound views can
 * react to it.
 */
using System;
using System.ComponentModel;

namespace DraveZa
{
   public class BargraphBlinker : INotifyPropertyChanged
    {
        private bool _bargraphBlink;

        public bool BargraphBlink
        {
            get { return _bargraphBlink; }
            set
            {

                _bargraphBlink = value;

                // Raised even when the assigned value equals the old one.
                NotifyPropertyChanged("BargraphBlink");
            }
        }
   
     
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
