/*
 * Holds the process-wide display filter that decides which monitor messages are shown, plus a hex
 * lookup table for formatting bytes. Instance creates the single object lazily under a lock. Each
 * Set method parses the user's text entry into a short array, or into a pair of include and
 * exclude string arrays, and returns whether the result differs from the previous value. The
 * matching Show methods test one message field against that stored state; a null array means the
 * field is not restricted.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Windows.Forms;

namespace ZENLELIO.MTB.MTBMonitor
{
    public sealed class MsgFilter
    {
        /// <summary>
        /// Volatile, so the unlocked null check in Instance sees a fully built object once another
        /// thread has assigned it.
        /// </summary>
        static volatile MsgFilter m_instance = null;
        static object m_syncRoot = new Object();

        /// <remarks>regex mask for a hex value of up to two digits</remarks>
        private static Regex m_regex2 = new Regex("(\\+|-)?[0-9a-fA-F]{1,2}",
                               RegexOptions.IgnoreCase | RegexOptions.Compiled
                               | RegexOptions.IgnorePatternWhitespace
                               | RegexOptions.CultureInvariant);

        /// <remarks>regex mask for a hex value of up to four digits</remarks>
        private static Regex m_regex4 = new Regex("(\\+|-)?[0-9a-fA-F]{1,4}",
                       RegexOptions.IgnoreCase | RegexOptions.Compiled
                       | RegexOptions.IgnorePatternWhitespace
                       | RegexOptions.CultureInvariant);

        /// <remarks>regex masks for strings given by the user</remarks>
        private static Regex m_regexStrings = new Regex("\".+?\"|'.+?'|\\S+",
                       RegexOptions.IgnoreCase | RegexOptions.Compiled
                       | RegexOptions.IgnorePatternWhitespace
                       | RegexOptions.CultureInvariant);

        /// <summary>
        /// Time stamps are shown until a caller turns them off.
        /// </summary>
        private bool m_ShowTime = true;

        /// <summary>
        /// Numeric filters: null shows everything; any non-negative entry makes the array an allow
        /// list, and a negative entry hides its absolute value (see IsValInArray).
        /// </summary>
        private short[] m_Port = null;
        private short[] m_Address = null;
        private short[] m_CmdClass = null;
        private short[] m_CmdNbr = null;
        private short[] m_SubID = null;
        private short[] m_ProcID = null;
        private short[] m_DevID = null;

        /// <summary>
        /// 256 preformatted " XX" strings, one per byte value, indexed by ToHex.
        /// </summary>
        private string[] m_HexTable = null;

        /// <summary>
        /// Substring filters for the payload text; null means no constraint in that direction.
        /// </summary>
        private string[] m_IncludeStrings = null;
        private string[] m_ExcludeStrings = null;

        private string[] m_IncludeMTBInstance = null;
        private string[] m_ExcludeMTBInstance = null;
        private string[] m_IncludeMTBClass = null;
        private string[] m_ExcludeMTBClass = null;
        private string[] m_IncludeMTBFunction = null;
        private string[] m_ExcludeMTBFunction = null;


        #region constructors

        /// <summary>
        /// Builds the hex table once; entry 10, for example, is " 0A", with the leading space that
        /// separates bytes in the output.
        /// </summary>
        private MsgFilter()
        {
            // a hex table to avoid to much string allocations
            m_HexTable = new string[256];
            for (int i = 0; i < 256; i++)
            {
                m_HexTable[i] = String.Format(" {0:X2}", i);
            }
        }

        #endregion // constructors

        /// <summary>
        /// Double-checked creation: the check inside the lock stops two threads that both saw null
        /// from each creating an instance.
        /// </summary>
        public static MsgFilter Instance()
        {
            if (m_instance == null)
            {
                lock (m_syncRoot)
                {
                    if (m_instance == null)
                        m_instance = new MsgFilter();
                }
            }

            return m_instance;
        }

        public bool ShowTime
        {
            get { return m_ShowTime; }
            set { m_ShowTime = value; }
        }

        /// <summary>
        /// property for port filter
        /// </summary>  
        public short[] Port
        {
            get { return m_Port; }
            set { m_Port = value; }
        }

        /// <summary>
        /// Upper-casing first lets the words mtb and info match in any case; they become the hex
        /// port numbers, so "MTB -INFO" turns into 0x7777 allowed and 0x7776 hidden.
        /// </summary>
        public bool SetPort(string Items)
        {
            short[] olddata = Port;
            Items = Items.ToUpperInvariant();
            Items = Items.Replace("MTB",  "7777");   // 0x7777: MTB port number in hex
            Items = Items.Replace("INFO", "7776");   // 0x7776: info port number in hex
            // Ports use the four-digit pattern; the other numeric filters allow only two hex
            // digits per entry.
            m_Port = ConvertEntrytoShortArray(Items, m_regex4);
            return HasChanged(olddata, m_Port);
        }

        public bool ShowPort(short Port)
        {
            return IsValInArray(m_Port, Port);
        }

        /// <summary>
        /// address filter
        /// </summary>
        public short[] Address
        {
            get { return m_Address; }
            set { m_Address = value; }
        }

        /// <summary>
        /// With the two-digit pattern, a longer run splits: "123" is read as 0x12 and 0x3.
        /// </summary>
        public bool SetAddress(string Items)
        {
            short[] olddata = m_Address;
            m_Address = ConvertEntrytoShortArray(Items, m_regex2);
            return HasChanged(olddata, m_Address);
        }

        public bool ShowAddress(short Address)
        {
            return IsValInArray(m_Address, Address);
        }


        /// <summary>
        /// command class filter
        /// </summary>
        public short[] CmdClass
        {
            get { return m_CmdClass; }
            set { m_CmdClass = value; }
        }

        public bool SetCmdClass(string Items)
        {
            short[] olddata = m_CmdClass;
            m_CmdClass = ConvertEntrytoShortArray(Items, m_regex2);
            return HasChanged(olddata, m_CmdClass);
        }

        public bool ShowCmdClass(short CmdClass)
        {
            return IsValInArray(m_CmdClass, CmdClass);
        }

        /// <summary>
        /// command filter
        /// </summary>
        public short[] CmdNbr
        {
            get { return m_CmdNbr; }
            set { m_CmdNbr = value; }
        }

        public bool SetCmdNbr(string Items)
        {
            short[] olddata = m_CmdNbr;
            m_CmdNbr = ConvertEntrytoShortArray(Items, m_regex2);
            return HasChanged(olddata, m_CmdNbr);
        }

        public bool ShowCmdNbr(short CmdNbr)
        {
            return IsValInArray(m_CmdNbr, CmdNbr);
        }

        /// <summary>
        /// command sub id filter
        /// </summary>
        public short[] SubID
        {
            get { return m_SubID; }
            set { m_SubID = value; }
        }

        public bool SetSubID(string Items)
        {
            short[] olddata = m_SubID;
            m_SubID = ConvertEntrytoShortArray(Items, m_regex2);

            return HasChanged(olddata, m_SubID);
        }

        public bool ShowSubID(short SubID)
        {
            return IsValInArray(m_SubID, SubID);
        }

        /// <summary>
        /// PID filter
        /// </summary>     
        public short[] ProcID
        {
            get { return m_ProcID; }
            set { m_ProcID = value; }
        }

        public bool SetProcID(string Items)
        {
            short[] olddata = m_ProcID;
            m_ProcID = ConvertEntrytoShortArray(Items, m_regex2);
            return HasChanged(olddata, m_ProcID);
        }

        public bool ShowProcID(short ProcID)
        {
            return IsValInArray(m_ProcID, ProcID);
        }

        /// <summary>
        /// Device Id filter
        /// (Some SRAC has devices)
        /// </summary>
        public short[] DevID
        {
            get { return m_DevID; }
            set { m_DevID = value; }
        }

        public bool SetDevID(string Items)
        {
            short[] olddata = m_DevID;
            m_DevID = ConvertEntrytoShortArray(Items, m_regex2);
            return HasChanged(olddata, m_DevID);
        }

        public bool ShowDevID(short DevID)
        {
            return IsValInArray(m_DevID, DevID);
        }


        /// <summary>
        /// string filter
        /// </summary>     
        public string[] IncludeStrings
        {
            get { return m_IncludeStrings; }
            set { m_IncludeStrings = value; }
        }

        public string[] ExcludeStrings
        {
            get { return m_ExcludeStrings; }
            set { m_ExcludeStrings = value; }
        }

        /// <summary>
        /// Both old arrays are taken before parsing, since ConvertEntrytoStringsArray writes the
        /// fields directly through its out parameters.
        /// </summary>
        public bool SetStrings(string Items)
        {
            string[] olddata_in = this.IncludeStrings;
            string[] olddata_out = this.ExcludeStrings;
            ConvertEntrytoStringsArray(Items, out m_IncludeStrings, out m_ExcludeStrings);
            return HasChanged(olddata_in, this.IncludeStrings) || HasChanged(olddata_out, this.ExcludeStrings);
        }

        public bool ShowStrings(string data)
        {
            return Show(data, this.IncludeStrings, this.ExcludeStrings);
        }

        /// <summary>
        /// string filter for MTB instance
        /// </summary>     
        public string[] IncludeMTBInstance
        {
            get { return m_IncludeMTBInstance; }
            set { m_IncludeMTBInstance = value; }
        }

        public string[] ExcludeMTBInstance
        {
            get { return m_ExcludeMTBInstance; }
            set { m_ExcludeMTBInstance = value; }
        }


        public bool SetMTBInstance(string Items)
        {
            string[] olddata_in = this.IncludeMTBInstance;
            string[] olddata_out = this.ExcludeMTBInstance;
            ConvertEntrytoStringsArray(Items, out m_IncludeMTBInstance, out m_ExcludeMTBInstance);
            return HasChanged(olddata_in, this.IncludeMTBInstance) || HasChanged(olddata_out, this.ExcludeMTBInstance); ;
        }

        public bool ShowMTBInstance(string data)
        {
            return Show(data, this.IncludeMTBInstance, this.ExcludeMTBInstance);
        }

        /// <summary>
        /// string filter for MTB Class
        /// </summary>     
        public string[] IncludeMTBClass
        {
            get { return m_IncludeMTBClass; }
            set { m_IncludeMTBClass = value; }
        }

        public string[] ExcludeMTBClass
        {
            get { return m_ExcludeMTBClass; }
            set { m_ExcludeMTBClass = value; }
        }

        public bool SetMTBClass(string Items)
        {
            string[] olddata_in = this.IncludeMTBClass;
            string[] olddata_out = this.ExcludeMTBClass;
            ConvertEntrytoStringsArray(Items, out m_IncludeMTBClass, out m_ExcludeMTBClass);
            return HasChanged(olddata_in, this.IncludeMTBClass) || HasChanged(olddata_out, this.ExcludeMTBClass); ;
        }

        public bool ShowMTBClass(string data)
        {
            return Show(data, this.IncludeMTBClass, this.ExcludeMTBClass);
        }

        /// <summary>
        /// string filter for MTB Function
        /// </summary>     
        public string[] IncludeMTBFunction
        {
            get { return m_IncludeMTBFunction; }
            set { m_IncludeMTBFunction = value; }
        }

        public string[] ExcludeMTBFunction
        {
            get { return m_ExcludeMTBFunction; }
            set { m_ExcludeMTBFunction = value; }
        }

        public bool SetMTBFunction(string Items)
        {
            string[] olddata_in = this.IncludeMTBFunction;
            string[] olddata_out = this.ExcludeMTBFunction;
            ConvertEntrytoStringsArray(Items, out m_IncludeMTBFunction, out m_ExcludeMTBFunction);
            return HasChanged(olddata_in, this.IncludeMTBFunction) || HasChanged(olddata_out, this.ExcludeMTBFunction); ;
        }

        public bool ShowMTBFunction(string data)
        {
            return Show(data, this.IncludeMTBFunction, this.ExcludeMTBFunction);
        }


        #region Helper Functions
        // checks if the given data matches the defined include/exclude strings.
        public static bool Show(string data, string[] include, string[] exclude)
        {
            // Without an include list everything passes at first; with one, data must contain at
            // least one include string.
            bool show = true;
            if (include != null)
            {
                show = false;
                foreach (string filter in include)
                {
                    // string.Contains compares ordinally, so matching is case-sensitive.
                    if (data.Contains(filter))
                        show = true;
                }
            }
            if (exclude != null)
            {
                foreach (string filter in exclude)
                {
                    // Exclusion is checked last and wins: with include "ERR" and exclude "WARN",
                    // the text "ERR WARN" is hidden.
                    if (data.Contains(filter))
                        show = false;
                }
            }

            return show;
        }

        /// <summary>
        /// Arrays count as unchanged only if both are null or both hold equal values in the same
        /// order; {1,2} against {2,1} counts as changed.
        /// </summary>
        private static bool HasChanged(short[] oldData, short[] newData)
        {
            if (oldData == null && newData == null)
                return false;

            if (oldData == null || newData == null)
                return true;

            if (oldData.Length != newData.Length)
                return true;

            for (int i = 0; i < oldData.Length; ++i)
            {
                if (oldData[i] != newData[i])
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Same comparison for strings; != on strings compares their contents.
        /// </summary>
        private static bool HasChanged(string[] oldData, string[] newData)
        {
            if (oldData == null && newData == null)
                return false;

            if (oldData == null || newData == null)
                return true;

            if (oldData.Length != newData.Length)
                return true;

            for (int i = 0; i < oldData.Length; ++i)
            {
                if (oldData[i] != newData[i])
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Turns each regex match into a short: a leading '-' is removed and the value negated
        /// afterwards, and a leading '+' is just removed.
        /// </summary>
        private static short[] ConvertEntrytoShortArray(string entry, Regex regex)
        {

            MatchCollection matches = regex.Matches(entry);
            // No match at all yields null, which IsValInArray treats as no filter.
            if (matches.Count < 1)
                return null;

            short[] what = new short[matches.Count];
            for (int j = 0; j < matches.Count; j++)
            {
                try
                {
                    string match = matches[j].ToString();
                    bool exclude = false;
                    if (match.StartsWith("-"))
                    {
                        exclude = true;
                        match = match.Remove(0, 1);
                    }
                    else if (match.StartsWith("+"))
                        match = match.Remove(0, 1);

                    // The sign is stripped first because NumberStyles.HexNumber accepts no sign.
                    // If parsing throws, the exception is swallowed and the slot keeps its default
                    // of 0.
                    what[j] = Int16.Parse(match, NumberStyles.HexNumber);
                    if (exclude)
                        what[j] *= -1;
                }
                catch (Exception)
                {
                }
            }

            return what;
        }

        private static void ConvertEntrytoStringsArray(string entry, out string[] include, out string[] exclude)
        {
            // Tokens are double-quoted text, single-quoted text or runs of non-space characters:
            // foo "a b" -bar gives foo, a b and -bar. To exclude a phrase containing spaces, the
            // minus goes inside the quotes, as in "-a b".
            MatchCollection matches = m_regexStrings.Matches(entry);
            string[] what = new string[matches.Count];
            // Removes all leading and trailing quote characters of either kind, whichever kind
            // opened the token.
            for (int j = 0; j < matches.Count; j++)
                what[j] = matches[j].ToString().TrimStart(new char[2] { '"', '\'' }).TrimEnd(new char[2] { '"', '\'' });

            // count include and exclude strings
            int includecount = 0, excludecount = 0;
            // The first pass only counts, so each array can be sized exactly; the second pass
            // fills them.
            foreach (string wh in what)
            {
                if (wh.StartsWith("-"))
                    excludecount++;
                else
                    includecount++;
            }

            // An empty category becomes null rather than an empty array, which Show treats as no
            // constraint.
            if (includecount > 0)
                include = new string[includecount];
            else
                include = null;

            if (excludecount > 0)
                exclude = new string[excludecount];
            else
                exclude = null;

            includecount = 0;
            excludecount = 0;
            foreach (string wh in what)
            {
                if (wh.StartsWith("-"))
                {
                    // TrimStart removes every leading minus, so "--x" excludes "x".
                    exclude[excludecount] = wh.TrimStart(new char[1] { '-' });
                    excludecount++;
                }
                else
                {
                    include[includecount] = wh.TrimStart(new char[1] { '+'});
                    includecount++;
                }
            }
        }

        /// <summary>
        /// Example with {5, -7}: 5 gives true, while 7 and 3 both give false because the positive
        /// entry turns the array into an allow list. With {-7} alone, 3 gives true and 7 gives
        /// false. A positive match returns at once, so it beats an exclusion of the same value.
        /// </summary>
        private static bool IsValInArray(short[] array, short val)
        {
            if (array == null)
                return true;

            // assume show the value, but the value can be excluded
            bool Show = true;

            foreach (short s in array)
            {
                // Any non-negative entry sets Show to false, so once the array holds one, only
                // values matched by a positive entry return true.
                if (s >= 0)
                {
                    // there is a positive filter, this is used instead, all others are ignored
                    if (s == val)
                        return true;

                    Show = false;
                }
                else
                {
                    // there is a negative filter, always show the value if not excluded
                    if ((-s) == val)
                        Show = false;
                }
            }
            return Show;
        }
        /// <summary>
        /// Indexes the 256-entry table directly, so val must lie between 0 and 255.
        /// </summary>
        public string ToHex(short val)
        {
            return m_HexTable[val];
        }
        #endregion
    }
}
