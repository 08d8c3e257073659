/*
 * Holds a whitespace character set and several enums; FSCConnection passes eSwitchSetting values
 * as the expected switch status codes.
 */
using System.Windows;

namespace BelviLia
{
    public class Common
	{
    public char[] whiteSpace = new char[] { ' ', '\t', '\r', '\n' };
    public enum eDecPtType { eLiteral, eItem }
    public enum eItemContext { eNone, eOffline, eOnline, eEditor }
		public enum eD4AHistorySel { eFixed, eVariable };
		public enum eSwitchSetting { eNotReq, eSetToVariable, eSetToFixed };
	}
}
