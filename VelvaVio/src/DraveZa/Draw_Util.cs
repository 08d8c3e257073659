/*
 * Three bindable settings types hold per-channel setup for display channels, alarm channels and
 * pushbuttons. Each property setter raises PropertyChanged with that property's name, so a bound
 * view re-reads the value. Each type flattens itself into one comma-separated line through
 * getDescription, which writes an empty column for a null tag, label or message instead of
 * failing. DisChannel can also pack its channel number, tag display name and decimal places into a
 * byte array. The types share no state, and no particular order of calls is needed.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows;
namespace DraveZa {
    /// <summary>
    /// DisChannel to store information on selected display channels to write to instruments
    /// Supports binding to tag
    /// </summary>
    public class DisChannel : System.ComponentModel.INotifyPropertyChanged {
        private byte _channelNum;
        private Tag _sourceTag;
        private byte _decPt;
        private short _zero;
        private short _span;
        private String _message;


        /// <summary>
        /// Raised by every setter through NotifyPropertyChanged, with the property name as it
        /// appears in the binding path.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public byte ChannelNum {
            get { return _channelNum; }
            set {
                _channelNum = value;
                NotifyPropertyChanged("ChannelNum");
            }
        }

        public Tag SourceTag {
            get { return _sourceTag; }
            set {
                _sourceTag = value;
                NotifyPropertyChanged("SourceTag");
            }
        }

        /// <summary>
        /// Decimal places shown for the channel, accepted only in the range 0 to 4.
        /// </summary>
        public byte DecPt {
            get { return _decPt; }
            set {
                // Out-of-range values such as 7 are dropped and the previous value is kept. The
                // notification below still fires, so a bound control re-reads the property and
                // shows the stored value again.
                if (value >= 0 && value <= 4) {
                    _decPt = value;
                    
                }
                NotifyPropertyChanged("DecPt");
            }
        }

        public short Zero {
            get { return _zero; }
            set {
                _zero = value;
                NotifyPropertyChanged("Zero");
            }
        }

        public short Span {
            get { return _span; }
            set {
                _span = value;
                NotifyPropertyChanged("Span");
            }
        }

        public String Message {
            get { return _message; }
            set {
                _message = value;
                NotifyPropertyChanged("Message");
            }
        }

        /// <summary>
        /// Columns are channel number, tag display name, decimal places, zero, span and message,
        /// always six. For example, channel 3, tag "T1", DecPt 2, Zero -100, Span 500 and a null
        /// message give "3,T1,2,-100,500,".
        /// </summary>
        public String getDescription() {
            String retStr = "";
            retStr += ChannelNum;
            retStr += ",";

            if (SourceTag != null) {
                retStr += SourceTag.DisplayName;
            }
            retStr += ",";
            retStr += DecPt;
            retStr += ",";
            retStr += Zero;
            retStr += ",";
            retStr += Span;
            retStr += ",";
            if (Message != null) {
                retStr += Message;
            }
            return retStr;
        }

        /// <summary>
        /// Layout is one byte of channel number, then the tag name's ASCII bytes with no length
        /// prefix or terminator, then one byte of decimal places. For example, channel 5, name "AB"
        /// and DecPt 1 give {5, 65, 66, 1}. Zero, Span and Message are not included.
        /// </summary>
        public byte[] getBytes() {
            List<byte> bytes = new List<byte>();
            bytes.Add(ChannelNum);
            // Unlike getDescription, this method reads SourceTag without a null check, so a tag
            // must be assigned before it is called.
            String name = SourceTag.DisplayName;
            // Encoding.ASCII replaces characters outside ASCII with '?', so each character of the
            // name becomes exactly one byte.
            byte[] nameBytes = System.Text.Encoding.ASCII.GetBytes(name);

            for (int i = 0; i < nameBytes.Length; i++) {
                bytes.Add(nameBytes[i]);
            }

            bytes.Add(DecPt);
            return bytes.ToArray();
        }

        /// <summary>
        /// The null check skips raising the event when nothing has subscribed, because invoking a
        /// null delegate would throw.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName) {
            if (PropertyChanged != null) {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }


    /// <summary>
    /// Class to represent a single alarm channel, mine the alarm messages and alarm mode and bind it and flags the GUI when it changes
    /// </summary>
    class AlmChannel {
        /// <summary>
        /// Backing value for AlarmMode; getDescription writes it as a number.
        /// </summary>
        private alarmMode _modeEnum;
        private byte _channelNum;
        private String _channelLabel;
        private Tag _sourceTag;
        private String _message;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public byte ChannelNum {
            get { return _channelNum; }
            set {
                _channelNum = value;
                NotifyPropertyChanged("ChannelNum");
            }
        }

        public String ChannelLabel {
            get { return _channelLabel; }
            set {
                _channelLabel = value;
                NotifyPropertyChanged("ChannelLabel");
            }
        }

        /// <summary>
        /// enum {Non-Latching,Latching,Latching/Acknowledging }
        /// </summary>
        public alarmMode AlarmMode {
            get { return _modeEnum; }
            set {
                _modeEnum = value;
                NotifyPropertyChanged("AlarmMode");
            }
        }


        public Tag SourceTag {
            get { return _sourceTag; }
            set {
                _sourceTag = value;
                NotifyPropertyChanged("SourceTag");
            }
        }

        public String Message {
            get { return _message; }
            set {
                _message = value;
                NotifyPropertyChanged("Message");
            }
        }

        /// <summary>
        /// formats the data in this instance as a line to be placed in the export file
        /// </summary>
        /// <returns></returns>

        public String getDescription(bool autoresetAlarms) {
            String retStr = "";
            retStr += ChannelNum;
            retStr += ",";
            if (ChannelLabel != null) {
                retStr += ChannelLabel.ToString();
            }
            retStr += ",";
            if (SourceTag != null) {
                retStr += SourceTag.DisplayName;
            }
            retStr += ",";
            if (Message != null) {
                retStr += Message;
            }
            if (autoresetAlarms) {
                retStr += ",";
                // Convert.ToInt16 turns the enum into its underlying integer, so the column holds
                // a number and not the member name.
                retStr += Convert.ToInt16(AlarmMode);
            }


            return retStr;
        }

        /// <summary>
        /// Same guarded raise as in DisChannel, so the event fires only when a handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName) {
            if (PropertyChanged != null) {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// This class stores information about pushbuttons on the GUI and supports binding in the ManageHMIButtonsWindow.xaml
    /// </summary>
    class PushButton {
        private Tag source;
        private String description;
        private byte buttonNum;
        private buttonType type;
        /// <summary>
        /// Four message texts, one pair per button state; each is written to its own column by
        /// getDescription.
        /// </summary>
        private String upperMessageOnHigh;
        private String lowerMessageOnHigh;
        private String upperMessageOnLow;
        private String lowerMessageOnLow;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public String Description {
            get {
                return this.description;
            }
            set {
                this.description = value;
                NotifyPropertyChanged("Description");
            }
        }

        public Tag SourceTag {
            get {
                return this.source;
            }
            set {
                // The tag is stored as given, and null is allowed; getDescription then leaves that
                // column empty.
                this.source = value;
                
                NotifyPropertyChanged("SourceTag");
            }
        }

        public buttonType Type {
            get {
                return this.type;
            }

            set {
                this.type = value;
                NotifyPropertyChanged("Type");
            }
        }

        public byte ButtonNum {
            get {
                return this.buttonNum;
            }
            set {
                this.buttonNum = value;
                NotifyPropertyChanged("ButtonNum");
            }
        }

        public String UpperMessageOnHigh {
            get {
                return this.upperMessageOnHigh;
            }
            set {
                this.upperMessageOnHigh = value;
                NotifyPropertyChanged("UpperMessageOnHigh");
            }
        }
        public String LowerMessageOnHigh {
            get {
                return this.lowerMessageOnHigh;
            }
            set {
                this.lowerMessageOnHigh = value;
                NotifyPropertyChanged("LowerMessageOnHigh");
            }
        }

        public String UpperMessageOnLow {
            get {
                return this.upperMessageOnLow;
            }
            set {
                this.upperMessageOnLow = value;
                NotifyPropertyChanged("UpperMessageOnLow");
            }
        }

        public String LowerMessageOnLow {
            get {
                return this.lowerMessageOnLow;
            }
            set {
                this.lowerMessageOnLow = value;
                NotifyPropertyChanged("LowerMessageOnLow");
            }
        }


        /// <summary>
        /// Writes seven columns: button number, tag display name, type, then the four messages in
        /// the order upper/lower on high and upper/lower on low. A null message still leaves its
        /// comma, so the column count stays fixed.
        /// </summary>
        public String getDescription() {
            String retStr = "";
            retStr += ButtonNum;
            retStr += ",";
            if (SourceTag != null) {
                retStr += SourceTag.DisplayName;
            }
            retStr += ",";
            // String concatenation writes the enum member name here, whereas AlmChannel writes its
            // mode as a number.
            retStr += Type;
            retStr += ",";
            if (UpperMessageOnHigh != null) {
                retStr += UpperMessageOnHigh;
            }
            retStr += ",";
            if (LowerMessageOnHigh != null) {
                retStr += LowerMessageOnHigh;
            }
            retStr += ",";
            if (UpperMessageOnLow != null) {
                retStr += UpperMessageOnLow;
            }
            retStr += ",";
            if (LowerMessageOnLow != null) {
                retStr += LowerMessageOnLow;
            }


            return retStr;
        }

        /// <summary>
        /// Same guarded raise as the other two types.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName) {
            if (PropertyChanged != null) {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
