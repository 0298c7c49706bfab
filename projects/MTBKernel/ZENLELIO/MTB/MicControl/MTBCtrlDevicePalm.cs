/*
 * Drives a Palm controller over its CAN port and sets its application name. Connect sets the Palm
 * message format on the port, and SendRead sends a text command and returns the text answer, but
 * only when hardware or local control access is present. ReadVersionStrings sends one read request
 * and keeps the comma-separated fields of the answer. GetBIOSVersion and GetApplicationVersion
 * take the first run of digits from the second and third of those fields, and they cache the
 * result.
 */
using System;

using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// The control for a Palm device.
    /// </summary>
    public class MTBCtrlDevicePalm : MTBCtrlCanPortDevice
    {
        #region members

        /// <summary>
        /// Comma-separated fields of the version answer. The field is null until the first
        /// successful read; after that, no further read request is sent.
        /// </summary>
        private String[] m_VersionStrings ;

        #endregion

        #region constructors

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="root"></param>
        public MTBCtrlDevicePalm(MTBCtrlRoot root)
            : base(root)
        {
            m_IsCan29 = false;

            m_ApplicationNameDefine = "Palm";
            m_ApplicationName = "Palm"; 
        }

        #endregion


        /// <summary>
        /// Returns true at once when the fields are already held. Otherwise it sends the read
        /// request and splits the answer, so after a failed send the next call tries again.
        /// </summary>
        public bool ReadVersionStrings()
        {
            if(m_VersionStrings != null)
                return true;

            string answer;
            if(!SendRead("RR#", out answer))
                return false;

            // For example, an answer "a,b,c" gives three fields: index 1 feeds the BIOS version
            // and index 2 the application version.
            m_VersionStrings = answer.Split(new char[]{','});
            return true;

        }

        /// <summary>
        /// Connect
        /// </summary>
        /// <returns></returns>
        public override bool Connect()
        {
            // The format filter is set on the port before the base connection runs, so it is in
            // place for the new connection.
            m_CanPort.FormatFilter = CZCom_FormatFilter.CZCom_FormatFilter_Palm;
            return base.Connect();
        }

        /// <summary>
        /// the Application Name of the Application software
        /// </summary>
        /// <returns></returns>
        public override string GetApplicationName()
        {
            m_ApplicationName = "Palm"; 
            return m_ApplicationName;
        }

        /// <summary>
        /// Mainversion.Subversion.Patch
        /// </summary>
        /// <returns></returns>
        public override string GetApplicationVersion()
        {
            // A non-empty cached value is returned without any device access; an empty one causes
            // the fields to be parsed again.
            if (m_ApplicationVersionString.Length > 0)
            {
                return m_ApplicationVersionString;
            }

            if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
            {
                return string.Empty;
            }

            if(!ReadVersionStrings())
                return string.Empty;

            // With fewer than three fields nothing is parsed, and the still-empty cached value is
            // returned.
            if (m_VersionStrings.Length > 2)
            {
                int start = 0, end = 0;

                // The first loop skips leading non-digits and the second loop stops at the next
                // non-digit. For example, "V123b" gives start 1, end 4 and the result "123". A
                // field with no digits gives an empty string, so the next call parses again from
                // the held fields.
                for (; start < m_VersionStrings[2].Length && !Char.IsDigit(m_VersionStrings[2][start]); start++) ;
                end = start;
                for (; end < m_VersionStrings[2].Length && Char.IsDigit(m_VersionStrings[2][end]); end++) ;

                m_ApplicationVersionString = m_VersionStrings[2].Substring(start, end - start); 
            }

            return m_ApplicationVersionString;
        }

        /// <summary>
        /// Mainversion.Subversion.Patch
        /// </summary>
        /// <returns></returns>
        public override string GetBIOSVersion()
        {
            if (m_BiosVersionString.Length > 0)
            {
                return m_BiosVersionString;
            }

            if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
            {
                return string.Empty;
            }

            if(!ReadVersionStrings())
                return string.Empty;

            // The BIOS version needs at least two fields and is parsed from index 1 with the same
            // digit scan.
            if (m_VersionStrings.Length > 1)
            {
                int start = 0, end = 0;

                for (; start < m_VersionStrings[1].Length && !Char.IsDigit(m_VersionStrings[1][start]); start++) ;
                end = start;
                for (; end < m_VersionStrings[1].Length && Char.IsDigit(m_VersionStrings[1][end]); end++) ;

                m_BiosVersionString = m_VersionStrings[1].Substring(start, end - start);
            }

            return m_BiosVersionString;
        }

        public override bool SendRead(string message, out string answer)
        {
            // Without hardware or local control access nothing is sent, and the answer is empty
            // with a false result.
            if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
            {
                answer = String.Empty;
                return false;
            }

            return m_CanPort.SendReadString(message, out answer, m_CanProcID,0);
        }
    }
}
