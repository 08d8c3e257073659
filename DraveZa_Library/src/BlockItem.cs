/*
 * Holds one block input or output as the definition describes it: default, limits, type, ids,
 * flags and the values the user set or the controller read. The item takes its Value from the
 * default at construction, and Clone gives each placed copy its own EnumGroupName list, so edits
 * to a placed item leave the definition untouched.
 */
using System;
using System.Collections.Generic;

namespace DraveZa_Library
{
    /// <summary>
    /// One input or output of a Block. MinLabel and MaxLabel keep the limits as written in the
    /// definition (e.g. "SHRT_MAX"); Min and Max hold them resolved to numbers.
    /// </summary>
    public class BlockItem : DingoItem
    {
        public string Default { get; set; }
        public string MinLabel { get; set; }
        public string Min { get; set; }
        public string MaxLabel { get; set; }
        public string Max { get; set; }
        public string InternalType { get; set; }
        public string DefaultTagType { get; set; }
        public string InorOut { get; set; }
        public string shortName { get; set; }
        public string DisplayLabel { get; set; }
        public string DisplayValue { get; set; }
        public string source;

        private string valueloc;
        private string _readValue;
        /// <summary>
        /// Setting Value raises no change notice, unlike readValue; the inequality check only skips
        /// assigning the same string again.
        /// </summary>
        public string Value
        {
            get { return this.valueloc; }
            set
            {
                if (this.valueloc != value)
                { this.valueloc = value; }
            }
        }
        public string readValue
        {
            get { return this._readValue; }
            // Notifies through OnPropertyChange only when the text actually differs, so writing
            // the same read value twice notifies once.
            set
            {
                if (this._readValue != value)
                {
                    _readValue = value;
                    OnPropertyChange("readValue");
                }
            }
        }

        public UInt16 itemID;
        public UInt16 LegacyInputID;
        public UInt16 LegacyParamID;
        public UInt16 TagReadDivisor;
        public UInt16 TagWriteMultiplier;
        public UInt16 InternalDecPt;
        public UInt16 DefaultTagDecPt;
        public UInt16 DisplayDecPt;
        public UInt16 TagBufferPosition;

        public bool ROIfNotInSM;
        public bool Retentive;
        public bool RetentiveOverridable;
        public bool ReadOnly;
        public bool Restricted;
        public bool Private;
        public bool Hidden;
        public bool Tagable;
        public bool EditableOnline;
        public bool Forceable;
        public bool displayInBlock { get; set; }
        public bool Volatile;

        public int inputNumber;
        public int parameterNumber;
        public int outputNumber;
        public int VolatileNum;
        public byte IsTagged;

        /// <summary>
        /// Each new item starts with its own empty list, which Clone replaces with a fresh copy.
        /// </summary>
        public List<string> EnumGroupName = new List<string>();
        public Block newOwner;

        public bool AutoConvertCreateTag;
        public int AutoConvertTagAddress;
        public bool AutoConvertCreateInputOffpage;
        public string AutoConvertInputOffpageSourceBlockName;
        public int AutoConvertInputOffpageSourceBlockNumber;
        public string AutoConvertInputOffpageSourceBlockOutputName;
        public int AutoConvertInputOffpageSourceReplacedBlockNumber;

        /// <summary>
        /// The item starts with its Value at the default.
        /// </summary>
        public BlockItem(String def, String minLabel, String min, String maxLabel, String max, String internalType)
        {
            Default = def;
            MinLabel = minLabel;
            Min = min;
            MaxLabel = maxLabel;
            Max = max;
            InternalType = internalType;
            Value = def;
        }

        /// <summary>
        /// Memberwise, with its own EnumGroupName list, so a placed item can change without
        /// touching the definition it was cloned from.
        /// </summary>
        public override object Clone()
        {
            // Strings and value fields are copied as they stand; newOwner in the copy still refers
            // to the same Block as the source item until it is set again.
            BlockItem copy = (BlockItem)this.MemberwiseClone();
            copy.EnumGroupName = new List<string>(this.EnumGroupName);
            return copy;
        }
    }
}
