/*
 * Holds two loop names as bindable text; each setter stores its value and then raises
 * PropertyChanged with that property's name, including when the new value equals the old one.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace DraveZa
{
   public class LoopScreenStrings: INotifyPropertyChanged
    {
        private string _loop1Name;
        private string _loop2Name;

        public string Loop1Name
        {
            get { return _loop1Name; }
            set
            {

                _loop1Name = value;

                NotifyPropertyChanged("Loop1Name");
            }
        }
        public string Loop2Name
        {
            get { return _loop2Name; }
            set
            {

                _loop2Name = value;

                NotifyPropertyChanged("Loop2Name");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Callers pass the property name as a string, so a renamed property needs its string
        /// updated too, or bound views stop refreshing.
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
