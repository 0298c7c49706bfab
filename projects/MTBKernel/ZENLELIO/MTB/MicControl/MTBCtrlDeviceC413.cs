/*
 * Drives a controller on a CAN port with text commands. Every command goes through SendCmd or
 * SendReadCmd, which share one lock and add a newline to strings longer than one character. For
 * reads, those methods also trim spaces and newlines from the reply. Connect sets the port's
 * terminator to that same newline before connecting, then reads the identity fields that the
 * getters return.
 */
using System;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlDeviceC413 : MTBCtrlCanPortDevice
    {
        /// <summary>
        /// Shared by both send methods, so one caller's request and reply never interleave with
        /// another caller's traffic on the port.
        /// </summary>
        private Object m_MessageSynchronizer;

        public MTBCtrlDeviceC413(MTBCtrlRoot root)
            : base(root)
        {
            m_MessageSynchronizer = new Object();
            m_IsCan29 = false;
            m_ApplicationNameDefine = "C-413";
        }
        public bool SendReadCmd(string toSend, out string answer)
        {
            lock (m_MessageSynchronizer)
            {
                // One-character strings go out with no terminator, so single control codes stay
                // one character; "POS? 1 " becomes "POS? 1 \n".
                var sendString = toSend.Length > 1 ? toSend + "\n" : toSend;
                var readSuccess = m_CanPort.SendReadString(sendString, out answer, m_CanProcID, 1000);
                if (!readSuccess)
                {
                    // On failure the answer is returned untrimmed, as the port left it.
                    return false;
                }
                answer = answer.Trim(new char[] { ' ', '\n' });
                return readSuccess;
            }
        }

        public bool SendCmd(string toSend)
        {
            lock (m_MessageSynchronizer)
            {
                var sendString = toSend.Length > 1 ? toSend + "\n" : toSend;
                return m_CanPort.Send(sendString, m_CanProcID);
            }
        }

        private void ReadControllerInfo()
        {
            string resp;
            if (SendReadCmd("*IDN?", out resp))
            {
                // A reply "a,b,c,d" yields name b, serial c and version d; with fewer fields, the
                // missing values keep their earlier contents.
                string[] parts = resp.Split(',');
                if (parts.Length >= 2)
                {
                    m_ApplicationName = parts[1].Trim();
                }
                if (parts.Length >= 3)
                {
                    m_SerialNumber = parts[2].Trim();
                }
                if (parts.Length >= 4)
                {
                    m_ApplicationVersionString = parts[3].Trim();
                }
            }
        }

        public override bool Connect()
        {
            // Character 10 is the newline appended to outgoing commands, so replies are split on
            // the same terminator.
            m_CanPort.TerminationChar = 10;
            m_CanPort.FormatFilter = BelbeNia.CZCom_FormatFilter.CZCom_FormatFilter_Nothing;
            var result = base.Connect();
            if (result)
            {
                // Identity is queried only after a successful connect; a failed query leaves the
                // connect result unchanged.
                ReadControllerInfo();
            }
            return result;
        }

        public override String GetApplicationName()
        {
            return m_ApplicationName;
        }
        public override String GetApplicationVersion()
        {
            return m_ApplicationVersionString;
        }
        public override String GetSerialNumber()
        {
            return m_SerialNumber;
        }

        #region Can-Transfer

        public override bool Send(String message)
        {
            if (String.IsNullOrEmpty(message)) return false;
            // Refused when the accessibility has no read/write bits left after the lock flags are
            // masked out.
            if ((m_Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite) & ~MTBAccessibility.LockFlags) == MTBAccessibility.None) return false;

            return SendCmd(message);
        }
        public override bool SendRead(String message, out String answer)
        {
            // Set first, so early returns hand back an empty string rather than an unassigned
            // value.
            answer = String.Empty;
            if (String.IsNullOrEmpty(message)) return false;
            if ((m_Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite) & ~MTBAccessibility.LockFlags) == MTBAccessibility.None) return false;


            return SendReadCmd(message, out answer);
        }
        #endregion

    }
}
