/*
 * Groups shared enums with helpers that clean strings, either into identifier-style names or by
 * dropping whitespace characters.
 */
namespace DraveZa_Library
{
    public class Common
    {
        public enum eItemContext { eNone, eOffline, eOnline, eEditor }
        public enum eDecPtType { eLiteral, eItem }
        public enum eSwitchSetting { eNotReq, eSetToVariable, eSetToFixed }
        public enum eD4AHistorySel { eFixed, eVariable }

        public char[] whiteSpace;
        public Common()
        {
            whiteSpace = new char[] { ' ', '\t', '\r', '\n'};
        }

        /// <summary>
        /// Spaces become underscores before the final filter, which keeps only letters, digits and
        /// underscores; plus and minus signs are spelled out first so they survive. For example, "
        /// Temp +5 -A " trims to "Temp +5 -A", then becomes "Temp_+5_-A" and finally
        /// "Temp_POS5_NEGA".
        /// </summary>
        public string removeAllWhitespaceandIllegalCCharacters(string stringtochange)
        {
            stringtochange = stringtochange.Trim(this.whiteSpace);
            stringtochange = stringtochange.Replace(' '.ToString(), "_");
            stringtochange = stringtochange.Replace('\t'.ToString(), string.Empty);
            stringtochange = stringtochange.Replace('\r'.ToString(), string.Empty);
            stringtochange = stringtochange.Replace('\n'.ToString(), string.Empty);
            stringtochange = stringtochange.Replace("+", "POS");
            stringtochange = stringtochange.Replace("-", "NEG");

            stringtochange = new string(System.Array.FindAll(stringtochange.ToCharArray(),
                                                    (c => (char.IsLetterOrDigit(c)) || c == '_')));

            return stringtochange;
        }

        /// <summary>
        /// Removes space, tab, CR and LF anywhere in the string, not just at the ends, so "a b c"
        /// becomes "abc". Other whitespace, such as a non-breaking space, is kept.
        /// </summary>
        public string removeAllWhitespace(string stringtochange)
        {
            stringtochange = stringtochange.Trim(this.whiteSpace);
            stringtochange = stringtochange.Replace(' '.ToString(), string.Empty);
            stringtochange = stringtochange.Replace('\t'.ToString(), string.Empty);
            stringtochange = stringtochange.Replace('\r'.ToString(), string.Empty);
            stringtochange = stringtochange.Replace('\n'.ToString(), string.Empty);
            return stringtochange;
        }
    }
    
}
