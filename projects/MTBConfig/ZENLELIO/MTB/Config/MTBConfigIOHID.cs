using System;
using BelbeNia;
using System.Globalization;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// This <see cref="MTBConfigIO"/> derived class is used to read directly from and write directly to the HID device.
    /// </summary>
    public class MTBConfigIOHID : MTBConfigIO
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:MTBConfigIOHID"/> class.
        /// </summary>
        /// <param name="port">The port.</param>
        /// <param name="procID">The process ID.</param>
        public MTBConfigIOHID(IPort port, short procID)
            : base(port, procID)
        {
        }

        /// <summary>
        /// Reads the specified command.
        /// </summary>
        /// <param name="cmd1">The command 1.</param>
        /// <returns></returns>
        public byte[] Read(byte cmd1)
        {
            // The single and double byte overloads only wrap their bytes into an array and share
            // the same read path and error handling.
            byte[] cmd = { cmd1 };
            return Read(cmd);
        }

        /// <summary>
        /// Reads the specified command.
        /// </summary>
        /// <param name="cmd1">The command 1.</param>
        /// <param name="cmd2">The command 2.</param>
        /// <returns></returns>
        public byte[] Read(byte cmd1, byte cmd2)
        {
            byte[] cmd = { cmd1, cmd2 };
            return Read(cmd);
        }

        /// <summary>
        /// Reads the specified command.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public byte[] Read(byte[] cmd)
        {
            object readBuff;

            // Waits at most 1000 for the reply; a false return from the port becomes an exception,
            // so callers never receive a partial buffer.
            if (!m_port.SendReadHID(cmd, out readBuff, 1000))
            {
                throw new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IOReadError"), cmd, 0));
            }

            // The port hands back the reply as an object; it is cast to a byte array without a
            // type check.
            return (byte[])readBuff;
        }

        /// <summary>
        /// Writes the specified command.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <exception cref="Exception"></exception>
        public void Write(byte[] cmd)
        {
            // Writes are sent with this instance's process ID, while reads do not pass it; the
            // command bytes go out unchanged.
            if (!m_port.Send(cmd, m_procID))
            {
                throw new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IOWriteError"), cmd, 0));
            }
        }
    }
}
