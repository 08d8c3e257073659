using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace VelvaVio
{
    /// <summary>
    /// Holds one display channel's settings. Each setter raises PropertyChanged, except where a
    /// value is rejected as noted below.
    /// </summary>
    public class DisChannel : INotifyPropertyChanged
    {

        private Byte _channelNum;
        private Tag _sourceTag;
        private Byte _decPt;
        private Int16 _zero;
        private Int16 _span;
        private String _message;
        /// <summary>
        /// Matches one or more characters outside letters, digits, underscore, dot, space and % # $
        /// * / = -. A comma can never pass, so the message stays a single field in getDescription.
        /// </summary>
        Regex regex = new Regex("[^a-zA-Z0-9_. %#$*/=-]+");

        public Byte ChannelNum
        {
            get { return _channelNum; }
            set { _channelNum = value; NotifyPropertyChanged("ChannelNum"); }
        }
        public Tag SourceTag
        {
            get { return _sourceTag; }
            set { _sourceTag = value; NotifyPropertyChanged("SourceTag"); }
        }
        public Byte DecPt
        {
            get { return _decPt; }
            // Values above 4 are ignored, yet the change is still notified, so a bound view reads
            // back the kept value.
            set { if (value >= 0 && value <= 4) { _decPt = value; } NotifyPropertyChanged("DecPt"); }
        }
        public Int16 Zero
        {
            get { return _zero; }
            set { _zero = value; NotifyPropertyChanged("Zero"); }
        }
        public Int16 Span
        {
            get { return _span; }
            set { _span = value; NotifyPropertyChanged("Span"); }
        }
        public String Message
        {
            get { return _message; }
            // Text containing any character the regex matches is dropped silently with no
            // notification. For example, "FAN ON" is kept and "FAN:ON" is not. A null value throws
            // on ToString.
            set { if (!regex.IsMatch(value.ToString())) { _message = value; NotifyPropertyChanged("Message"); } }
        }


        //Get comma seperated value string without CR or LF
        public String getDescription()
        {
            // Always six fields and five commas; a null tag or message leaves its field empty. For
            // example, channel 3, tag "T1", DecPt 1, Zero 0, Span 1000 and message "HI" give
            // "3,T1,1,0,1000,HI".
            String temp = "";
            temp += ChannelNum;
            temp += ",";
            if (SourceTag != null)
                temp += SourceTag.DisplayName;
            temp += ",";
            temp += DecPt;
            temp += ",";
            temp += Zero;
            temp += ",";
            temp += Span;
            temp += ",";
            if (Message != null)
                temp += Message;
            
            return temp;
        }

        //Get the channel number, source tag name and decimal point as bytes
        public byte[] getBytes()
        {
            // The layout is one byte for the channel number, the tag name in ASCII with no length
            // or terminator, then one byte for the decimal point. For example, channel 3, tag "T1"
            // and DecPt 1 give 4 bytes. SourceTag must be set. Characters outside ASCII are
            // encoded as '?'.
            List < byte > str = new List<byte>();
            str.Add(ChannelNum); 
            String newString = SourceTag.DisplayName;
            byte[] temp = System.Text.Encoding.ASCII.GetBytes(newString);
            for (int i = 0; i < temp.Length; i++)
            {
                str.Add(temp[i]);
            }
            str.Add(DecPt);
 
            return str.ToArray();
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
