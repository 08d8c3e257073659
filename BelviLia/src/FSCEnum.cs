/*
 * Models named integer enumerations: a group keeps an ordered list of entries whose values come
 * from their position when appended, and each entry keeps a reference back to its group.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using System.Resources;

namespace BelviLia
{
    public class FSCEnum
    {
        public int Value;
        public string Name;
        public string Description;
        public FSCEnumGroup Group;

        public FSCEnum(FSCEnumGroup group, string name, string desc, int val)
        {
            this.Value = val;
            this.Name = name;
            this.Description = desc;
            this.Group = group;
        }

        //this is basically here so the enums can be found and manipulated
        //when loaded into the item db and so forth
        public String Identifier
        {
            get
            {
                // Joins "e", the group name and the entry name, so group "Tank" with entry "Type"
                // gives "eTankType".
                return String.Format("e{0}{1}", this.Group.GroupName, this.Name);
            }
        }

        public string DisplayName
        {
            get
            {
                // Only null falls back to Name; an empty Description is returned as it is.
                if (this.Description == null)
                    return this.Name;
                else
                    return this.Description;
            }
        }
    }

    public class FSCEnumGroup
    {
        public String GroupName;

        public List<FSCEnum> Enums = new List<FSCEnum>();

        public FSCEnumGroup(string name)
        {
            this.GroupName = name;
        }

        public void AppendEnum(string key, string description)
        {
            // Value is the count before adding, so the first entry gets 0 and the second 1, which
            // lets GetEnum(int) find entries by value while entries are only appended.
            Enums.Add(new FSCEnum(this, key, description, Enums.Count));
        }

        public FSCEnum GetEnum(string name)
        {
            // A linear scan returns the first entry with that name, or null when none matches.
            foreach (FSCEnum e in Enums)
            {
                if (e.Name == name)
                    return e;
            }
            return null;
        }

        public FSCEnum GetEnum(int i)
        {
            return Enums[i];
        }
    }
}
