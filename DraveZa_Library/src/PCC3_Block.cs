/*
 * Holds a function block: its definition data, per-instance values such as block number, RAM sizes
 * and comments, and lists of inputs, parameters and auxiliary outputs. Copy and Clone give a deep
 * copy whose lists and elements are new objects, so a template can be copied and edited without
 * changing the template itself. Element clones are shallow, but their fields are numbers and
 * immutable strings, so the copies do not share mutable state. The name passed to the constructor
 * becomes Fname and, with the prefix blck, IDName. The setters replace list references without
 * copying, so a list assigned from outside stays shared with its owner.
 */
using System;
using System.Collections.Generic;

namespace DraveZa_Library
{
    public class PCC3_Block : ICloneable
    {
        private Guid uniqueid;

        public string Fname;
        public string IDName;
        public string Comment;
        public string VisioComment;

        public UInt32 BlockNum;
        public UInt32 FuncNum;
        public UInt32 Icycle;
        public UInt32 VolRam;
        public UInt32 blVolRam;
        public UInt32 TempRam;
        public UInt32 numOfInputs;
        public UInt32 numOfParams;
        public UInt32 numOfConstants;

        public byte hidden;
        public byte single;

        public UInt32 AuxAnalogs;
        public UInt32 AuxDiscretes;

        public byte FType;

        public Guid UniqueID
        {
            // The ID is created lazily on first read. A copy made with Clone starts without an
            // ID and gets its own on first read.
            get { if (uniqueid == Guid.Empty)
                { uniqueid = Guid.NewGuid(); }
                return uniqueid; }
            set { if (uniqueid != value) { uniqueid = value; } }
        }

        private List<PCC3_Input> inputList = new List<PCC3_Input>();
        private List<PCC3_Param> paramList = new List<PCC3_Param>();
        private List<PCC3_Aux_Out> auxList = new List<PCC3_Aux_Out>();

        public List<PCC3_Input> InputList
        {
            get { return inputList; }
            set { if (inputList != value) { inputList = value; } }
        }
        public List<PCC3_Param> ParamList
        {
            get { return paramList; }
            set { if (paramList != value) { paramList = value; } }
        }
        public List<PCC3_Aux_Out> AuxOutList
        {
            get { return auxList; }
            set { if (auxList != value) { auxList = value; } }
        }

        public PCC3_Block(string name)
        {
            this.Fname   = name;
            this.IDName  = "blck" + name;
        }
        public PCC3_Block Copy() { return (PCC3_Block)this.Clone(); }
        public object Clone()
        {
            PCC3_Block copy = (PCC3_Block)this.MemberwiseClone();
            copy.uniqueid = Guid.Empty;
            copy.InputList   = new List<PCC3_Input>(this.InputList.Count);
            copy.ParamList   = new List<PCC3_Param>(this.ParamList.Count);
            copy.AuxOutList   = new List<PCC3_Aux_Out>(this.AuxOutList.Count);
            foreach (PCC3_Input val in this.InputList)
            {
                copy.InputList.Add((PCC3_Input)val.Clone());
            }
            foreach (PCC3_Param val in this.ParamList)
            {
                copy.ParamList.Add((PCC3_Param)val.Clone());
            }
            foreach (PCC3_Aux_Out val in this.AuxOutList)
            {
                copy.AuxOutList.Add((PCC3_Aux_Out)val.Clone());
            }
            return copy;
        }
    }
}
