/*
 * Reads one CAN 11 parameter a set number of times over the connection picked by connectionUsed
 * and returns the readings joined by slashes. The parameter number becomes a command prefix
 * letter, up to three set-up commands are sent, and then the reads follow, all while the port is
 * locked for procId. A failed send ends the sequence, and the readings gathered so far are still
 * returned. The optional sixth parameter then cuts the result down to a single character.
 */
namespace ZENLELIO.MTB.Config
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Text;
    using System.Windows.Forms;
    using BelbeNia;
    using ZENLELIO.MTB.MicControl;

    /// <summary>
    /// Scan for one CAN 11 service parameter
    /// </summary>
    public class AutoConfig_CAN11Param : AutoConfig_Base
    {
        /// <summary>Create instance</summary>
        public AutoConfig_CAN11Param()
        {
        }


        /// <summary>Scan connection</summary>
        /// <param name="connections">Connections</param>
        /// <param name="connectionUsed">Connection used</param>
        /// <param name="parameters">'Param' / 'Process' / 'Instance addr' / 'Count' / optional 'Idx' / optional 'Element'</param>
        /// <returns>Test result</returns>
        public override string Scan(Collection<AutoConfigConnection> connections, ref int connectionUsed, string[] parameters)
        {
            System.Text.StringBuilder result = new System.Text.StringBuilder("");
            short proc;
            IPort port;
            short procId;
            short param;
            string startPond;
            short instAdr;
            short count;
            short idx;

            port = connections[connectionUsed].Port;
            procId = connections[connectionUsed].ProcID;
            // All parameters are parsed before the port is locked, so malformed text throws to the
            // caller without the port ever being locked.
            param = short.Parse(parameters[0], CultureInfo.InvariantCulture);
            // Parameter 1 gives prefix "A", 2 gives "B", and so on; this letter starts every
            // command sent below.
            startPond = ((char)('A' + param - 1)).ToString();
            proc = short.Parse(parameters[1], CultureInfo.InvariantCulture);
            instAdr = short.Parse(parameters[2], CultureInfo.InvariantCulture);
            count = short.Parse(parameters[3], CultureInfo.InvariantCulture);
            // -1 marks a missing index; only an index above 0 is sent, so an index of 0 is also
            // skipped.
            idx = -1;
            if (parameters.Length > 4)
            {
                idx = short.Parse(parameters[4], CultureInfo.InvariantCulture);
            }
            port.LockPort(procId);
            try
            {
                if ((idx > 0) && (!port.Send(startPond + "PAX6," + idx.ToString(CultureInfo.InvariantCulture), procId)))
                {
                    // The throw only reaches the empty catch: the sequence stops, finally unlocks
                    // the port, and any text already appended is kept.
                    throw new Exception();
                }
                if (!port.Send(startPond + "PAX0," + proc.ToString(CultureInfo.InvariantCulture), procId))
                {
                    throw new Exception();
                }
                if (!port.Send(startPond + "PAX1," + instAdr.ToString(CultureInfo.InvariantCulture), procId))
                {
                    throw new Exception();
                }
                // With count 3 there are three reads and the result is "v1/v2/v3" once the
                // trailing slash is trimmed; a count of 0 or less sends only the set-up commands
                // and returns empty text.
                while (count-- > 0)
                {
                    string strval;

                    if (!port.SendReadCan11Msg(param, 0x10, "Ax", out strval, procId))
                    {
                        throw new Exception();
                    }
                    result.Append(strval);
                    result.Append("/");
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                port.UnLockPort(procId);
            }
            if (result.Length > 0)
            {
                // Drops the slash that follows the last reading.
                result.Remove(result.Length - 1, 1);
            }
            if (parameters.Length > 5)
            {
                // The optional element parameter picks one character of the result; the new
                // builder holds just that character.
                result = new System.Text.StringBuilder(result[int.Parse(parameters[5], CultureInfo.InvariantCulture)].ToString());
            }
            return result.ToString();
        }

    }
}
