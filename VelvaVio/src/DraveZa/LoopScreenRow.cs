/*
 * Pairs a label with a source tag for one row, raising PropertyChanged named after each property
 * whenever it is set, so bound controls refresh.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace DraveZa
{
   public class LoopScreenRow : INotifyPropertyChanged
    {
        private string _Label;

        private Tag _sourceTag;
        public string Label
        {
            get { return _Label; }
            set
            {
                _Label = value;
                NotifyPropertyChanged("Label");
            }
        }
        public Tag SourceTag
        {
            get { return _sourceTag; }
            set
            {

                _sourceTag = value;

                NotifyPropertyChanged("SourceTag");
            }
        }

        /// <summary>
        /// Returns the tag's display name, or an empty string when no tag is set; the label plays
        /// no part in the result.
        /// </summary>
        public string getDescription()
        {
            string returnValue = "";
            if (SourceTag != null)
            {
                returnValue += SourceTag.DisplayName;
            }

            return returnValue;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Sends nothing when no handler is subscribed.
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
