/*
 * Collects enumeration values under one group name, numbers them by insertion order, and finds
 * them by name or position.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace DraveZa_Library
{
    public class DingoEnumGroup
    {
        public string            GroupName;
        public List<DingoEnum>   Enums = new List<DingoEnum>();
        public DingoEnumGroup(string name)
        {
            GroupName = name;
        }

        /// <summary>
        /// Value is the count before adding, so values run 0, 1, 2 in append order and match list
        /// positions.
        /// </summary>
        public void AppendEnum(string key, string description)
        {
            Enums.Add(new DingoEnum(this, key, description, Enums.Count));
        }

        /// <summary>
        /// Returns the first match, or null when no name matches.
        /// </summary>
        public DingoEnum GetEnum(string name)
        {
            foreach (DingoEnum anEnum in Enums)
                if (anEnum.Name == name)
                    return anEnum;
            return null;
        }

        public DingoEnum GetEnum(int i)
        {
            return Enums[i];
        }



    }
}
