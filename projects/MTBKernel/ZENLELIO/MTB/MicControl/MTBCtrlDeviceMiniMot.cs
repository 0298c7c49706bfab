/*
 * Exchanges bracketed string commands with a MiniMot controller over a CAN port. SendReadWS frames
 * each command with a fixed prefix byte, a "0", the channel number and square brackets, then
 * splits the reply into a command echo and a parameter. SendWS and GetApplicationVersion both go
 * through SendReadWS. Connect sets ']' as the port's termination character ahead of base.Connect,
 * which suits the bracketed reply frames. SendRead passes raw messages straight to the port, but
 * only when the device is read-write accessible.
 */
namespace ZENLELIO.MTB.MicControl
{
    using System;
    using ZENLELIO.MTB.Api;
    using BelbeNia;

    ///<summary> Device class</summary>  
    public class MTBCtrlDeviceMiniMot : MTBCtrlCanPortDevice
    {
        ///<summary>Constructor of the class.</summary>
        public MTBCtrlDeviceMiniMot(MTBCtrlRoot root)
            : base(root)
        {
            m_IsCan29 = false;
            m_ApplicationNameDefine = "WS";
            m_ApplicationName = "WS";
        }

        ///<summary>sends and receives data from the controler MiniMot.</summary> 
        public bool SendReadWS(short channelNumber, string send, out string readCmd, out string readParam)
        {
            readCmd = "";
            readParam = "";
            String answer;

            // For channel 1 and send "0VN", the frame is the prefix byte followed by "01[0VN]",
            // sent with a 1000 timeout. If that exchange fails, "[0ST]" is sent on the same
            // channel, its result is ignored, and false is returned.
            if (!m_CanPort.SendReadString("\x12" + "0" + channelNumber + "[" + send + "]", out answer, m_CanProcID, 1000))
            {
                m_CanPort.SendReadString("\x12" + "0" + channelNumber + "[0ST]", out answer, m_CanProcID, 1000);
                return false;
            }

            // Trimming strips spaces and brackets from both ends, so a reply "[0VN!abc]" becomes
            // "0VN!abc". Splitting on '!', '?' or '>' then gives "0VN" and "abc".
            answer = answer.Trim(new Char[] { ' ', '[', ']' });

            String[] list = answer.Split(new Char[] { '!', '?', '>' });

            // check if answer belongs to request
            String header = send.Substring(0, 3);
            // The first three characters of send must equal the echoed command, or the reply is
            // rejected. A send starting with "0po" skips this check. A send shorter than three
            // characters makes Substring throw.
            if (header != "0po" && header != list[0])
            {
                return false;
            }

            readCmd = list[0];
            // Only the first field after the command is kept, and any further fields are dropped.
            // A reply with no separator leaves readParam empty.
            if (list.Length > 1)
            {
                readParam = list[1];
            }
            return true;
        }

        ///<summary>send data to the controler MiniMot.</summary>
        public bool SendWS(short channelNumber, string send)
        {
            string readCmd = "";
            string readParam = "";
            return SendReadWS(channelNumber, send, out readCmd, out readParam);
        }


        ///<summary>Try to establish a connection to the Device.</summary> 
        public override bool Connect()
        {
            // The ']' terminator lets a read end at the closing bracket of a reply frame.
            m_CanPort.TerminationChar = (sbyte)']';
            m_CanPort.FormatFilter = CZCom_FormatFilter.CZCom_FormatFilter_String;
            return base.Connect();
        }

        /// <summary>Get Application name.</summary>
        /// <returns>Application name.</returns>
        public override string GetApplicationName()
        {
            // Each call replaces the "WS" name set in the constructor with "WSMiniMot".
            m_ApplicationName = "WSMiniMot";
            return m_ApplicationName;
        }

        /// <summary>
        /// Get Application Version
        /// </summary>
        public override string GetApplicationVersion()
        {
            // A version that has already been read is returned without contacting the device.
            // Failed reads leave the cache empty, so the next call queries the device again.
            if (this.m_ApplicationVersionString.Length > 0)
            {
                return this.m_ApplicationVersionString;
            }

            if ((m_Accessibility & MTBAccessibility.ReadWrite) == 0)
            {
                return "";
            }

            System.Threading.Thread.Sleep(70);

            string readCmd;
            string readParam;

            // ask the version number
            if (!SendReadWS(1, "0VN", out readCmd, out readParam))
            {
                return "";
            }

            // Drops the first three characters of the parameter; a parameter shorter than that
            // gives an empty string.
            if (readParam.Length < 3)
            {
                return "";
            }
            this.m_ApplicationVersionString = readParam.Remove(0, 3);

            return this.m_ApplicationVersionString;
        }


        public override bool SendRead(string message, out string answer)
        {
            if ((m_Accessibility & MTBAccessibility.ReadWrite) == 0)
            {
                answer = "";
                return false;
            }
            // Unlike SendReadWS, this call passes 0 as its final argument rather than 1000.
            return m_CanPort.SendReadString(message, out answer, m_CanProcID, 0);
        }

    }
}
