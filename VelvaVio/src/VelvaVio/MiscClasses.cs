/*
 * Defines small bindable data holders for panel items. Each implements INotifyPropertyChanged so
 * that WPF bindings refresh when a setter changes state. The text setters share one character
 * filter: a value with any character outside the allowed set is dropped silently, with no event,
 * and the old text stays. Several classes have getDescription, which joins a number, the source
 * tag's display name and the texts into one comma-separated line, writing nothing for null parts.
 * PanelData groups fixed-size arrays of these holders next to channel arrays.
 */
using System;
using System.ComponentModel;
using System.Windows;
using VelvaVio.View;

/*
 * This file is intended to just containt all the small little classes that are necessary for the remainder of the program
 */

namespace VelvaVio
{
    /// <summary>
    /// Bindable push button: a number, a type, a source tag and four filtered message texts, each
    /// raising its own property name when set.
    /// </summary>
    class PushButton : INotifyPropertyChanged
    {
        private Tag source;
        public string Description {
            get { return description; }
            set
            {
                // Raises Description only on a real change, so assigning the same string again
                // fires no event.
                if (description != value)
                {
                    description = value;
                    NotifyPropertyChanged("Description");
                }

            }
        }

        public Tag SourceTag
        {
            get { return source; }
            set
            {
                // Unlike Description, this notifies on every assignment, even when the same tag is
                // set again.
                source = value;
                NotifyPropertyChanged("SourceTag");
            }
        }

        public buttonType Type { get { return type; } set { type = value; NotifyPropertyChanged("Type"); } }
        public byte ButtonNum { get { return buttonNum; } set { buttonNum = value; NotifyPropertyChanged("ButtonNum"); } }
        private string description;
        private byte buttonNum;
        private buttonType type;

        private string upperMessageOnHigh;
        public string UpperMessageOnHigh {
            get { return upperMessageOnHigh; } set
            {
                // Keeps the value only when the filter finds no disallowed character. For example,
                // "PUMP ON" is stored, but "PUMP:ON" is dropped because ':' is outside the set.
                // Assigning null throws, because ToString is called on the value before the check.
                if (!regex.IsMatch(value.ToString()))
                {
                    upperMessageOnHigh = value;
                    NotifyPropertyChanged("UpperMessageOnHigh");
                }
            }
        }
        private string lowerMessageOnHigh;
        public string LowerMessageOnHigh
        {
            get { return lowerMessageOnHigh; }
            set
            {
                if (!regex.IsMatch(value.ToString()))
                {
                    lowerMessageOnHigh = value;
                    NotifyPropertyChanged("LowerMessageOnHigh");
                }
            }
        }
        private string upperMessageOnLow;
        public string UpperMessageOnLow
        {
            get { return upperMessageOnLow; }
            set
            {
                if (!regex.IsMatch(value.ToString()))
                {
                    upperMessageOnLow = value;
                    NotifyPropertyChanged("UpperMessageOnLow");
                }
            }
        }
        private string lowerMessageOnLow;
        public string LowerMessageOnLow
        {
            get { return lowerMessageOnLow; }
            set
            {
                if (!regex.IsMatch(value.ToString()))
                {
                    lowerMessageOnLow = value;
                    NotifyPropertyChanged("LowerMessageOnLow");
                }
            }
        }

        /// <summary>
        /// Builds seven comma-separated fields in a fixed order: number, tag name, type, then the
        /// four messages. With ButtonNum 3, no tag, type T and only UpperMessageOnHigh "ON", the
        /// result is "3,,T,ON,,,". Messages cannot add extra commas, because the filter rejects
        /// ','.
        /// </summary>
        public string getDescription()
        {
            string result = "";
            result += ButtonNum.ToString();
            result += ",";
            if (SourceTag != null) { result += SourceTag.DisplayName; }
            result += ",";
            result += Type.ToString();
            result += ",";
            if (UpperMessageOnHigh != null) { result += UpperMessageOnHigh.ToString(); }
            result += ",";
            if (LowerMessageOnHigh != null) { result += LowerMessageOnHigh.ToString(); }
            result += ",";
            if (UpperMessageOnLow != null) { result += UpperMessageOnLow; }
            result += ",";
            if (LowerMessageOnLow != null) { result += LowerMessageOnLow; }
            return result;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no subscribers PropertyChanged is null, and the call does nothing.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        /// <summary>
        /// Matches any run of characters other than letters, digits, '_', '.', space, '%', '#',
        /// '$', '*', '/', '=' and '-'. Any match at all makes a setter reject the whole value. The
        /// trailing '-' is literal, not a range.
        /// </summary>
        System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(
            @"[^a-zA-Z0-9_. %#$*/=-]+");



    }

    /// <summary>
    /// Bindable LED: a number, a source tag, a description and a filtered message whose editability
    /// follows EnabledMessage.
    /// </summary>
    class LED : INotifyPropertyChanged
    {
        private Tag source;


        public bool EnabledMessage {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
                // IsReadOnly has no setter and is derived from this flag. Both names are raised so
                // that bindings on either stay in step.
                NotifyPropertyChanged("EnabledMessage");
                NotifyPropertyChanged("IsReadOnly");
            }
        }

        /// <summary>
        /// Always the inverse of EnabledMessage: disabling the message makes the field read-only.
        /// </summary>
        public bool IsReadOnly {
            get {
                return !EnabledMessage;
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                if (description != value)
                {
                    description = value;
                    NotifyPropertyChanged("Description");
                }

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

        public byte LedNum { get { return ledNum; } set { ledNum = value; NotifyPropertyChanged("LedNum"); } }
        public string Message
        {
            get { return message; }
            set
            {
                // Same filter rule as the push button texts: rejected text leaves the previous
                // message and raises nothing.
                if (!regex.IsMatch(value.ToString()))
                {


                    message = value;
                    NotifyPropertyChanged("Message");
                }
            }
        }
        private byte ledNum;
        private string message;
        private string description;
        private bool isEnabled;
        /// <summary>
        /// Three fields: LedNum 4 with no tag and message "OK" gives "4,,OK". The description is
        /// not included.
        /// </summary>
        public string getDescription()
        {
            string result = "";
            result += LedNum.ToString();
            result += ",";
            if (SourceTag != null) { result += SourceTag.DisplayName; }
            result += ",";
            if (Message != null) { result += Message.ToString(); }
            return result;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(
            @"[^a-zA-Z0-9_. %#$*/=-]+");
    }

    /// <summary>
    /// Bindable quick parameter: a number, a source tag and one filtered message.
    /// </summary>
    class QuickParams : INotifyPropertyChanged
    {
        private Tag source;
        public Tag SourceTag
        {
            get { return source; }
            set
            {
                source = value;
                NotifyPropertyChanged("SourceTag");
            }
        }
        public byte ParamNum { get { return paramNum; } set { paramNum = value; NotifyPropertyChanged("LedNum"); } }
        public string Message
        {
            get { return message; }
            set
            {
                if (!regex.IsMatch(value.ToString()))
                {
                    message = value;
                    NotifyPropertyChanged("Message");
                }
            }
        }
        private byte paramNum;
        private string message;
        /// <summary>
        /// Same three-field shape as the LED line. For example, ParamNum 2, tag name "X" and no
        /// message give "2,X,".
        /// </summary>
        public string getDescription()
        {
            string result = "";
            result += ParamNum.ToString();
            result += ",";
            if (SourceTag != null) { result += SourceTag.DisplayName; }
            result += ",";
            if (Message != null) { result += Message.ToString(); }
            return result;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(
            @"[^a-zA-Z0-9_. %#$*/=-]+");

    }




    /// <summary>
    /// Bindable row holding a filtered label and a source tag.
    /// </summary>
    public class LoopScreenRow : INotifyPropertyChanged
    {
        private string _Label;
        public string Label { get { return _Label; }
            set
            {
                // Filtered like the other texts, so a label with a disallowed character is
                // ignored.
                if (!regex.IsMatch(value.ToString()))
                {
                    _Label = value;
                    NotifyPropertyChanged("Label");
                }
            }
        }
        private Tag _sourceTag;
        public Tag SourceTag { get { return _sourceTag; } set { _sourceTag = value; NotifyPropertyChanged("SourceTag"); } }

        /// <summary>
        /// Returns only the tag's display name, or an empty string when no tag is set. The label is
        /// not part of the result.
        /// </summary>
        public string getDescription()
        {
            string result = "";
            if (SourceTag != null) { result += SourceTag.DisplayName; }
            return result;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(
            @"[^a-zA-Z0-9_. %#$*/=-]+");

    }

    /// <summary>
    /// Holds two filtered name texts. Each is changed and notified independently of the other.
    /// </summary>
    public class LoopScreenStrings : INotifyPropertyChanged
    {
        private string _loop1Name;
        private string _loop2Name;
        public string Loop1Name {
            get
            {
            return _loop1Name; }
            set
            {
                if (!regex.IsMatch(value.ToString()))
                {
                    _loop1Name = value;
                    NotifyPropertyChanged("Loop1Name");
                }
            }
        }
        public string Loop2Name { get { return _loop2Name; } set
            {
                if (!regex.IsMatch(value.ToString()))
                {
                    _loop2Name = value;
                    NotifyPropertyChanged("Loop2Name");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(
            @"[^a-zA-Z0-9_. %#$*/=-]+");

    }

    public class BargraphBlinker : INotifyPropertyChanged
    {
        private bool _bargraphBlink;
        /// <summary>
        /// Notifies on every assignment with no change check, so setting true twice raises two
        /// events.
        /// </summary>
        public bool BargraphBlink
        {
            get { return _bargraphBlink; }
            set
            {
                    _bargraphBlink = value;
                    NotifyPropertyChanged("BargraphBlink");
            }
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

    /// <summary>
    /// Groups fixed-length arrays of panel items: 10, 14, 4, 6 and 9 slots.
    /// </summary>
    class PanelData
    {
        /// <summary>
        /// Array creation fills every slot with null, so each element must be assigned before its
        /// members are used.
        /// </summary>
        DisChannel[] DisChannels = new DisChannel[10];
        AlmChannel[] AlmChannels = new AlmChannel[14];
        PushButton[] PushButtons = new PushButton[4];
        LED[] LEDs = new LED[6];
        QuickParams[] QuickParameters = new QuickParams[9];

        
    }
}
