/*
 * Describes one numbered quick parameter with its source tag and message text, notifying bound
 * views on every setter call. getDescription flattens it into "number,tag name,message", the same
 * layout LED uses, without a description field.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace DraveZa
{
    class QuickParams : INotifyPropertyChanged
    {
        private Tag source;
        private byte paramNum;
        private string message;

        public Tag SourceTag
        {
            get { return source; }
            set
            {

                source = value;

                NotifyPropertyChanged("SourceTag");
            }
        }
        public byte ParamNum
        {
            get { return paramNum; }
            set
            {

                paramNum = value;

                NotifyPropertyChanged("ParamNum");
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
        /// A null tag or message leaves its field empty but keeps both commas, so the result always
        /// has three fields: ParamNum 7 with no tag and Message "Set" gives "7,,Set".
        /// </summary>
        public string getDescription()
        {
            string returnValue = "";

            // ParamNum is a byte, so the first field is a number from 0 to 255.
            returnValue += ParamNum.ToString();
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
