/*
 * A report for a CSU on a string connection with carriage-return-terminated commands. It checks
 * communication with "VER ?" and then prints product ID, firmware version with build time, serial
 * number, system and maximum rotation speed, reading each value with its own query.
 */
using System;
using System.Text;
using System.Xml;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
    public class ReportWelbetorCSU : ReportBase
    {
        protected short m_mainNode;

        protected override bool Connect(XmlNode deviceNode, ref StringBuilder report)
        {
            // The last argument, 0x0D, equals the carriage-return code that ends each command sent
            // here.
            return ConnectFunction(deviceNode, ref report, CZCom_FormatFilter.CZCom_FormatFilter_String, 0x0D);
        }

        protected override bool CheckCommunication(XmlNode deviceNode, ref StringBuilder report)
        {
            try
            {
                var io = new MTBConfigIOString(m_port, m_procID);
                // The terminator is written here by hand, because this call does not go through
                // ReadCSUString.
                io.ReadString("VER ?\r");
            }
            catch (Exception)
            {
                if (m_port != null)
                {
                    var cache = new MTBConfigCanServerCache();
                    cache.ReleasePort(m_port);
                }
                report.Append("->No communication!\r\n");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each field is read separately, so one failed query puts an error text in its line but
        /// does not stop the report.
        /// </summary>
        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            base.GetAdditionalInformations(ref report);

            var io = new MTBConfigIOString(m_port, m_procID);

            report.AppendLine();
            
            // Device
            string productId = ReadCSUString(io, "PRODUCT_CSU ?");
            report.AppendLine("Product ID:          " + productId);

            string version = ReadCSUString(io, "VER ?");
            string buildtime = ReadCSUString(io, "BUILDTIME ?");
            report.AppendLine("Firmware Version:    " + version + "           from: " + buildtime);

            var serialNo = ReadCSUString(io, "SERIAL_CSU ?");
            report.AppendLine("Serial Number:       " + serialNo);

            var sys = ReadCSUString(io, "SYSTEM ?");
            report.AppendLine("System:              " + sys);

            var rotation = ReadCSUString(io, "MS_MAX ?");
            report.AppendLine("Max. Rotation Speed: " + rotation);

           
        }

        /// <summary>
        /// Appends "\r" to the query, so callers pass the bare command. Returns the reply, or an
        /// error text naming the query if the read throws.
        /// </summary>
        private static string ReadCSUString(MTBConfigIOString io, string question)
        {
            var ret = "";
            try
            {
                ret = io.ReadString(question + "\r");
                // A trailing ":A\r" is removed; for example, "1.2.3:A\r" becomes "1.2.3". Replies
                // without this suffix are returned unchanged.
                if (ret.EndsWith(":A\r"))
                {
                    ret = ret.Remove(ret.Length - 3);
                }
              
            }
            catch (Exception)
            {
                ret = "Error on inquiring: " + question;
            }

            return ret;
        }
    }
}
