/*
 * Two lookup tables turn key codes into short display names: diKeyDefs maps DirectInput scan-code
 * integers and keyDefs maps Windows Forms Keys values. Both are public static Hashtables filled by
 * the instance constructor. The static generickbd field runs that constructor during type
 * initialization, so the tables are filled before any code reads them. Callers index the tables
 * directly, and a code with no entry yields null.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace TARS_Config
{
	/// <summary>
	/// Display names for DirectInput scan codes and Windows Forms keys
	/// </summary>
	public class Keyboard
	{
		/// <summary>
		/// Keys here are boxed Keys enum values. Looking up with a plain int of the same number
		/// finds nothing, because a boxed int never equals a boxed Keys. Only modifier,
		/// numeric-keypad, navigation, tilde and digit keys are listed, so letters and most other
		/// keys return null.
		/// </summary>
		public static Hashtable keyDefs;
		/// <summary>
		/// Keys here are boxed ints, so lookups must pass an int; a byte or Keys value with the
		/// same number misses.
		/// </summary>
		public static Hashtable diKeyDefs;

		/// <summary>
		/// Each call builds new tables and replaces the static references, so any instance created
		/// later discards the earlier tables along with any edits made to them.
		/// </summary>
		public Keyboard()
		{
			diKeyDefs = new Hashtable();
			diKeyDefs[1] = "ESC";
			diKeyDefs[2] = "1";
			diKeyDefs[3] = "2";
			diKeyDefs[4] = "3";
			diKeyDefs[5] = "4";
			diKeyDefs[6] = "5";
			diKeyDefs[7] = "6";
			diKeyDefs[8] = "7";
			diKeyDefs[9] = "8";
			diKeyDefs[10] = "9";
			diKeyDefs[11] = "0";
			diKeyDefs[12] = "-";
			diKeyDefs[13] = "=";
			diKeyDefs[14] = "BACK";
			diKeyDefs[15] = "TAB";
			diKeyDefs[16] = "Q";
			diKeyDefs[17] = "W";
			diKeyDefs[18] = "E";
			diKeyDefs[19] = "R";
			diKeyDefs[20] = "T";
			diKeyDefs[21] = "Y";
			diKeyDefs[22] = "U";
			diKeyDefs[23] = "I";
			diKeyDefs[24] = "O";
			diKeyDefs[25] = "P";
			diKeyDefs[26] = "[";
			diKeyDefs[27] = "]";
			diKeyDefs[28] = "RETURN";
			diKeyDefs[29] = "LCTRL";
			diKeyDefs[30] = "A";
			diKeyDefs[31] = "S";
			diKeyDefs[32] = "D";
			diKeyDefs[33] = "F";
			diKeyDefs[34] = "G";
			diKeyDefs[35] = "H";
			diKeyDefs[36] = "J";
			diKeyDefs[37] = "K";
			diKeyDefs[38] = "L";
			diKeyDefs[39] = ";";
			diKeyDefs[40] = "'";
			diKeyDefs[41] = "GRAVE";
			diKeyDefs[42] = "LSHIFT";
			diKeyDefs[43] = "\\";
			diKeyDefs[44] = "Z";
			diKeyDefs[45] = "X";
			diKeyDefs[46] = "C";
			diKeyDefs[47] = "V";
			diKeyDefs[48] = "B";
			diKeyDefs[49] = "N";
			diKeyDefs[50] = "M";
			diKeyDefs[51] = ",";
			diKeyDefs[52] = ".";
			diKeyDefs[53] = "/";
			diKeyDefs[54] = "RSHIFT";
			diKeyDefs[55] = "*";
			diKeyDefs[56] = "LALT";
			diKeyDefs[57] = "SPACE";
			diKeyDefs[58] = "CAP";
			diKeyDefs[59] = "F1";
			diKeyDefs[60] = "F2";
			diKeyDefs[61] = "F3";
			diKeyDefs[62] = "F4";
			diKeyDefs[63] = "F5";
			diKeyDefs[64] = "F6";
			diKeyDefs[65] = "F7";
			diKeyDefs[66] = "F8";
			diKeyDefs[67] = "F9";
			diKeyDefs[68] = "F10";
			diKeyDefs[69] = "NUMLOCK";
			diKeyDefs[70] = "SCROLL";
			diKeyDefs[71] = "NUM7";
			diKeyDefs[72] = "NUM8";
			diKeyDefs[73] = "NUM9";
			diKeyDefs[74] = "NUM-";
			diKeyDefs[75] = "NUM4";
			diKeyDefs[76] = "NUM5";
			diKeyDefs[77] = "NUM6";
			diKeyDefs[78] = "NUM+";
			diKeyDefs[79] = "NUM1";
			diKeyDefs[80] = "NUM2";
			diKeyDefs[81] = "NUM3";
			diKeyDefs[82] = "NUM0";
			diKeyDefs[83] = "NUM.";
			// Codes are sparse: 84, 85 and the other skipped numbers have no entry and read as
			// null.
			diKeyDefs[86] = "OEM102";
			diKeyDefs[87] = "F11";
			diKeyDefs[88] = "F12";
			diKeyDefs[100] = "F13";
			diKeyDefs[101] = "F14";
			diKeyDefs[102] = "F15";
			diKeyDefs[112] = "KANA";
			diKeyDefs[115] = "ABNT_C1";
			diKeyDefs[121] = "CONVERT";
			diKeyDefs[123] = "NOCONVERT";
			diKeyDefs[125] = "YEN";
			diKeyDefs[126] = "ABNT_C2";
			diKeyDefs[141] = "NUM=";
			diKeyDefs[144] = "PREVTRACK";
			diKeyDefs[145] = "AT";
			diKeyDefs[146] = "COLON";
			diKeyDefs[147] = "UNDERLINE";
			diKeyDefs[148] = "KANJI";
			diKeyDefs[149] = "STOP";
			diKeyDefs[150] = "AX";
			diKeyDefs[151] = "UNLABELED";
			diKeyDefs[153] = "NEXTTRACK";
			diKeyDefs[156] = "NUMPADENTER";
			diKeyDefs[157] = "RCONTROL";
			diKeyDefs[160] = "MUTE";
			diKeyDefs[161] = "CALCULATOR";
			diKeyDefs[162] = "PLAYPAUSE";
			diKeyDefs[164] = "MEDIASTOP";
			diKeyDefs[174] = "VOLUMEDOWN";
			diKeyDefs[176] = "VOLUMEUP";
			diKeyDefs[178] = "WEBHOME";
			diKeyDefs[179] = "NUM,";
			diKeyDefs[181] = "DIVIDE";
			diKeyDefs[183] = "SYSRQ";
			diKeyDefs[184] = "RMENU";
			diKeyDefs[197] = "PAUSE";
			diKeyDefs[199] = "HOME";
			diKeyDefs[200] = "UP";
			diKeyDefs[201] = "PRIOR";
			diKeyDefs[203] = "LEFT";
			diKeyDefs[205] = "RIGHT";
			diKeyDefs[207] = "END";
			diKeyDefs[208] = "DOWN";
			diKeyDefs[209] = "NEXT";
			diKeyDefs[210] = "INSERT";
			diKeyDefs[211] = "DELETE";
			diKeyDefs[219] = "LWIN";
			diKeyDefs[220] = "RWIN";
			diKeyDefs[221] = "APPS";
			diKeyDefs[222] = "POWER";
			diKeyDefs[223] = "SLEEP";
			diKeyDefs[227] = "WAKE";
			diKeyDefs[229] = "WEBSEARCH";
			diKeyDefs[230] = "WEBFAVORITES";
			diKeyDefs[231] = "WEBREFRESH";
			diKeyDefs[232] = "WEBSTOP";
			diKeyDefs[233] = "WEBFORWARD";
			diKeyDefs[234] = "WEBBACK";
			diKeyDefs[235] = "MYCOMPUTER";
			diKeyDefs[236] = "MAIL";
			diKeyDefs[237] = "MEDIASELECT";

			// Assigning through the indexer adds or overwrites, so a repeated key keeps its last
			// name instead of throwing as Add would.
			keyDefs = new Hashtable();
			keyDefs[Keys.LControlKey] = "LCTRL";
			keyDefs[Keys.RControlKey] = "RCTRL";
			keyDefs[Keys.RMenu] = "RALT";
			keyDefs[Keys.LMenu] = "LALT";
			keyDefs[Keys.LShiftKey] = "LSHIFT";
			keyDefs[Keys.RShiftKey] = "RSHIFT";
			keyDefs[Keys.RWin] = "RWIN";
			keyDefs[Keys.LWin] = "LWIN";
			// Keypad names carry a "Num " prefix so they differ from the top-row digits below,
			// which map to the bare "0" to "9".
			keyDefs[Keys.NumPad0] = "Num 0";
			keyDefs[Keys.NumPad1] = "Num 1";
			keyDefs[Keys.NumPad2] = "Num 2";
			keyDefs[Keys.NumPad3] = "Num 3";
			keyDefs[Keys.NumPad4] = "Num 4";
			keyDefs[Keys.NumPad5] = "Num 5";
			keyDefs[Keys.NumPad6] = "Num 6";
			keyDefs[Keys.NumPad7] = "Num 7";
			keyDefs[Keys.NumPad8] = "Num 8";
			keyDefs[Keys.NumPad9] = "Num 9";
			keyDefs[Keys.Multiply] = "Num *";
			keyDefs[Keys.Add] = "Num +";
			keyDefs[Keys.Divide] = "Num /";
			keyDefs[Keys.Subtract] = "Num -";
			keyDefs[Keys.Decimal] = "Num .";
			keyDefs[Keys.Insert] = "Ins";
			keyDefs[Keys.Prior] = "PgUp";
			keyDefs[Keys.Next] = "PgDown";
			keyDefs[Keys.Oemtilde] = "Tilde";
			keyDefs[Keys.D0] = "0";
			keyDefs[Keys.D1] = "1";
			keyDefs[Keys.D2] = "2";
			keyDefs[Keys.D3] = "3";
			keyDefs[Keys.D4] = "4";
			keyDefs[Keys.D5] = "5";
			keyDefs[Keys.D6] = "6";
			keyDefs[Keys.D7] = "7";
			keyDefs[Keys.D8] = "8";
			keyDefs[Keys.D9] = "9";
		}

		/// <summary>
		/// Its only role here is to trigger the constructor when the class is first used; the
		/// instance itself is never read.
		/// </summary>
		private static Keyboard generickbd = new Keyboard();
	}
}
