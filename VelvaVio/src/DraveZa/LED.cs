/*
 * Describes one numbered LED entry: its tag, message and description, plus an enable flag. Every
 * setter stores the value and raises PropertyChanged with the property's name, so bindings
 * refresh. getDescription joins the number, the tag's display name and the message into one
 * comma-separated line.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace DraveZa
{
    class LED : INotifyPropertyChanged
    {
        private Tag source;
        private byte ledNum;
        private string message;
        private string description;

        private bool isEnabled;


        public bool EnabledMessage
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;
                NotifyPropertyChanged("EnabledMessage");
                // IsReadOnly is derived from the enable flag and has no setter, so its change is
                // announced here alongside EnabledMessage.
                NotifyPropertyChanged("IsReadOnly");
            }
        }

        public bool IsReadOnly
        {
            get { return !EnabledMessage; }
        }
        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                NotifyPropertyChanged("Description");
            }
        }
        public Tag SourceTag
        {
            get { return source; }
            set
            {

                source = value;

                NotifyPropertyChanged("SourceTag");
            }
        }
        public byte LedNum
        {
            get { return ledNum; }
            set
            {

                ledNum = value;

                NotifyPropertyChanged("LedNum");
            }
        }
        public string Message
        {
            get { return message; }
            set
            {

                message = value;

                NotifyPropertyChanged("Message");

            }
        }
        /// <summary>
        /// Always yields three comma-separated fields, leaving a field empty when its value is
        /// null: LedNum 3, a tag named "Pump" and Message "High" give "3,Pump,High", while no tag
        /// and no message give "3,,". Description is not included.
        /// </summary>
        public string getDescription()
        {
            string returnValue = "";

            returnValue += LedNum.ToString();
            returnValue += ",";
            if (SourceTag != null)
            {
                returnValue += SourceTag.DisplayName;
            }
            returnValue += ",";

            if (Message != null)
            {
                returnValue += Message.ToString();
            }
            return returnValue;
        }



        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
