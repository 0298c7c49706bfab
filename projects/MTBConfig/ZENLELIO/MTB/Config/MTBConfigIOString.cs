/*
 * Wraps a port's string messaging for one processor ID: ReadString sends a command and returns the
 * reply, Write sends a command without waiting for one, and both turn a failed port call into an
 * exception whose message includes the command.
 */
using System;
using BelbeNia;
using System.Globalization;

namespace ZENLELIO.MTB.Config
{
    public class MTBConfigIOString : MTBConfigIO
    {
        public MTBConfigIOString(IPort port, short procID)
            : base(port, procID)
        {
        }

        public string ReadString(string cmd)
        {
            return ReadString(cmd, 1000); // default timeout 1 sec
        }

        public string ReadString(string cmd, Int32 timeout)
        {
            string data;
            //"[0VN]" - version model node
            if (!m_port.SendReadString(cmd, out data, 0, timeout))
                throw new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IOReadError"), cmd, 0));
            // Reached only when SendReadString reported success, and the reply is returned
            // unchanged.
            return data;
        }

        public void Write(string cmd)
        {
            if (!m_port.SendMessage(CZCom_MessageType.CZCom_MessageType_String, 0, 0, 0, 0, 0, 0, cmd))
                throw new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IOWriteError"), cmd, 0));
        }
    }
}
