/*
 * Sends a series of CAN11 queries over the port that an earlier scan stored at
 * connections[connectionUsed] and joins the replies with '/'. connectionUsed is read but not
 * changed.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
    public class AutoConfig_CAN11Inquire : AutoConfig_Base
    {
        public override string Scan(Collection<AutoConfigConnection> connections,  ref int connectionUsed, String[] parameters )
        {
            IPort port = connections[connectionUsed].Port;
            short procId = connections[connectionUsed].ProcID;

            // 1st param is id, it is sent with every following param
            // every following param is an inquire msg type
            Int16 id = Int16.Parse(parameters[0], CultureInfo.InvariantCulture);
            StringBuilder portInformation = new StringBuilder("");
            for (int i = 1; i < parameters.Length; i++)
            {
                String q = "";
                if (port.SendReadCan11Msg(id, (short)16, parameters[i], out q, procId))
                {
                    portInformation.Append(q);
                }

                portInformation.Append("/");
            }
            // Each query adds its reply, or nothing if it failed, and then a '/'. With
            // {"5","A","B"}, where A answers "x" and B fails, the builder holds "x//" and the trim
            // leaves "x/". At least one query must follow the id; otherwise the builder is empty
            // and Remove throws.
            portInformation.Remove(portInformation.Length - 1, 1);   // remove last '/'

            return portInformation.ToString();
        }
    }
}
