/*
 * Holds one named value of an enumeration group, along with a derived identifier and display text.
 */
namespace DraveZa_Library
{
    public class DingoEnum
    {
        public int Value;
        // C define name
        public string Name;

        // english display string
        public string Description;
        public DingoEnum(DingoEnumGroup group, string name, string desc, int val)
        {
            Value = val;
            Name = name;
            Description = desc;
            Group = group;
        }
        /// <summary>
        /// Built as e, then the group name, then Name, so group Mode with Name AUTO gives
        /// eModeAUTO. Group must be set or this throws.
        /// </summary>
        public string Identifier
        {
            get
            {
                return $"e{Group.GroupName}{Name}";
            }
        }

        public DingoEnumGroup Group = null;
        /// <summary>
        /// Only a null Description falls back to Name; an empty Description is returned as is.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (Description == null)
                    return Name;
                else
                    return Description;
            }
        }

    }
}
