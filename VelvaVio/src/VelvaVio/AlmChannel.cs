/*
 * Holds one alarm channel's settings (number, label, source tag, message and mode), raises
 * PropertyChanged from each setter, and flattens them into one comma-separated line through
 * getDescription.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace VelvaVio
{
    class AlmChannel
    {
        private alarmMode _modeEnum;
        private Byte _channelNum;
        private String _channelLabel;
        private Tag _sourceTag;
        private String _message;
        /// <summary>
        /// Matches any run of characters outside letters, digits, underscore, dot, space and % # $
        /// * / = -; a match means the text is rejected. A comma is outside the set, so accepted
        /// labels and messages cannot add fields to the description line.
        /// </summary>
        Regex regex = new Regex("[^a-zA-Z0-9_. %#$*/=-]+");
         
        public Byte ChannelNum
        {
            get { return _channelNum; }
            set { _channelNum = value; NotifyPropertyChanged("ChannelNum"); }
        }
        public String ChannelLabel
        {
            get { return _channelLabel; }
            // A rejected value is dropped silently: the old label stays and no notification is
            // raised.
            set { if (!regex.IsMatch(value.ToString())) { _channelLabel = value; NotifyPropertyChanged("ChannelLabel"); } }
        }
        public alarmMode AlarmMode
        {
            get { return _modeEnum; }
            set { _modeEnum = value; NotifyPropertyChanged("AlarmMode"); }
        }
        public Tag SourceTag
        {
            get { return _sourceTag; }
            set { _sourceTag = value; NotifyPropertyChanged("SourceTag"); }
        }
        public String Message
        {
            get { return _message; }
            set { if (!regex.IsMatch(value.ToString())) { _message = value; NotifyPropertyChanged("Message"); } }
        }


        //Get comma seperated value string without CR or LF
        public String getDescription(bool autoresetAlarms)
        {
            // Fields are joined in a fixed order, and a null label, tag or message leaves an empty
            // field. Example: channel 3, label "Pump", tag shown as "T1", message "High" and a
            // mode whose value is 1 give "3,Pump,T1,High,1" with autoreset, or "3,Pump,T1,High"
            // without it.
            String temp = "";
            temp += ChannelNum;
            temp += ",";
            if (ChannelLabel != null)
                temp += ChannelLabel.ToString();
            temp += ",";
            if (SourceTag != null)
                temp += SourceTag.DisplayName;
            temp += ",";
            if (Message != null)
                temp += Message;
            if (autoresetAlarms)
            {
                if (AlarmMode != null)
                    temp += ",";
                // The mode goes out as its numeric value, not its name.
                temp += Convert.ToInt16(AlarmMode).ToString();
            }
            return temp;
        }

        //Property related methods. No need to edit unless we are adding or modifying properties
        #region stuff
        /// <summary>
        /// The <c>PropertyChanged</c> event occurs when changing the value of a property.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This method is called by the Set accessor of each property.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
